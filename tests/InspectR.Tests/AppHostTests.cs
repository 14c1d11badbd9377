using System;
using System.IO;
using AndroidHost;
using Xunit;

namespace InspectR.Tests
{
    /// <summary>The start as on a device: the host launches 002's MainLauncher activity, which starts the app on its first page.</summary>
    [Collection("App")]
    public class AppHostTests
    {
        [Fact]
        public void AppStartsOnTheSignInPage()
        {
            Environment.SetEnvironmentVariable("INSPECTR_DATA_DIR", Directory.CreateTempSubdirectory().FullName);
            using Phone phone = Phone.Start();

            string screen = phone.WaitFor("#LoginButton");

            Assert.Contains("Entry #Username", screen);
        }
    }
}
