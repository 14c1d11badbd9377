/*
 * Shows an order in a list cell and keeps its photo count current through Realm notifications on
 * the bound order's photos, held only while the cell has a parent. Attaching re-runs binding
 * setup, detaching disposes the subscription, and each binding change replaces it and raises
 * PhotoCount.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Realms;
using Gallelio.InspectR.Models.Realm;
using Gallelio.InspectR.Extensions;


namespace Gallelio.InspectR.UI.Controls.Order
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderListCell : ContentView
    {
        /// <summary>
        /// Disposed and cleared on detach and on every binding change, so at most one subscription
        /// is live.
        /// </summary>
        IDisposable orderPhotosSubscription;
        bool hasAppeared = false;

        public OrderListCell()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Zero when the binding context is not an Order.
        /// </summary>
        public int PhotoCount => (BindingContext as Gallelio.InspectR.Models.Realm.Order)?.Photos.Count ?? 0;

        protected override void OnParentSet()
        {
            base.OnParentSet();

            if (Parent == null)
            {
                orderPhotosSubscription?.Dispose();
                orderPhotosSubscription = null;

                hasAppeared = false;

                return;
            }

            hasAppeared = true;

            // The context may have been set before attachment, when no subscription was made, so
            // setup runs again here.
            OnBindingContextChanged();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            orderPhotosSubscription?.Dispose();
            orderPhotosSubscription = null;

            if (hasAppeared == true)
            {
                if (BindingContext is Gallelio.InspectR.Models.Realm.Order order)
                {
                    orderPhotosSubscription = order.Photos.SubscribeForNotifications(OnOrderPhotosChanged);
                }
            }

            OnPropertyChanged(nameof(PhotoCount));
        }

        void OnOrderPhotosChanged(IRealmCollection<OrderPhoto> sender, ChangeSet changes, Exception error)
        {
            // The error argument is ignored.
            if (changes.CollectionItselfDidChange() == true)
            {
                OnPropertyChanged(nameof(PhotoCount));
            }
        }

        public event EventHandler<OrderSelectedEventArgs> Tapped;

        void OrderListCell_Tapped(object sender, EventArgs e)
        {
            Tapped?.Invoke(this, new OrderSelectedEventArgs(BindingContext as Gallelio.InspectR.Models.Realm.Order));
        }
    }
}
