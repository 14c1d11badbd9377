/*
 * Event data that carries one settable OrderPhoto to the event's handlers.
 */
using System;
using Gallelio.InspectR.Models.Realm;

namespace Gallelio.InspectR.UI.Pages
{
    public class PhotoTappedEventArgs : EventArgs
    {
        public OrderPhoto OrderPhoto { get; set; }
    }
}
