using System;

namespace Gallelio.InspectR.UI.Controls.Order
{
    /// <summary>
    /// Event payload for a tap on an order in the list; carries the tapped order.
    /// </summary>
    public class OrderSelectedEventArgs : EventArgs
    {
        public OrderSelectedEventArgs(Models.Realm.Order order)
        {
            Order = order;
        }

        public Models.Realm.Order Order { get; }
    }
}
