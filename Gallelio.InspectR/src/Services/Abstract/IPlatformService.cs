/*
 * Supplies a unique device identifier string and a way to quit the application. Quitting is marked
 * obsolete, with an App Store warning.
 */
using System;

namespace Gallelio.InspectR.Services.Abstract
{
    public interface IPlatformService
    {
        string GetDeviceUniqueId();
        
        [Obsolete("Do not use QuitApplication() in an iOS application or it will not be allowed on the App Store")]
        void QuitApplication();
    }
}
