/*
 * Holds the state of a single order page: the order, loading and refreshing flags, photo button
 * size and two commands. IsOrderReady combines the order with the loading flag, so the setters of
 * both announce it again.
 */
using System.Runtime.CompilerServices;
using Gallelio.InspectR.Models.Realm;
using Gallelio.InspectR.Utility;
using Realms;
using Xamarin.Forms;

namespace Gallelio.InspectR.ViewModels
{
    public class OrderPageViewModel : ViewModelBase
    {
        public EventCommand RefreshCommand { get; } = new EventCommand();
        public EventCommand PhoneNumberCommand { get; } = new EventCommand();

        #region Private Fields

        private bool isRefreshing;
        private bool isLoading;
        private Order order;
        private double photoButtonWidth;
        private double photoButtonHeight;

        #endregion

        #region Public Properties
        public bool IsRefreshing
        {
            get => isRefreshing;

            set => SetProperty(ref isRefreshing, value);
        }

        public bool IsLoading
        {
            get => isLoading;

            set
            {
                SetProperty(ref isLoading, value);
                // Setting IsLoading to true sets RefreshCommand.Enabled to false, and setting it
                // back to false restores it; this runs even when the value did not change.
                OnPropertyChanged(nameof(IsOrderReady));

                RefreshCommand.Enabled = !value;
            }
        }

        public Order Order
        {
            get => order;

            set
            {
                SetProperty(ref order, value);
                OnPropertyChanged(nameof(IsOrderReady));
            }
        }

        public double PhotoButtonWidth
        {
            get => photoButtonWidth;

            set => SetProperty(ref photoButtonWidth, value);
        }

        public double PhotoButtonHeight
        {
            get => photoButtonHeight;

            set => SetProperty(ref photoButtonHeight, value);
        }

        /// <summary>
        /// True only with an order present and no load running; a non-null Order with IsLoading
        /// true gives false.
        /// </summary>
        public bool IsOrderReady => Order != null && !IsLoading;
        #endregion
    }
}
