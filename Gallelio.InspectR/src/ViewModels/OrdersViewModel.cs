/*
 * Holds the state of the order list: the orders shown, the total order count, a search filter,
 * refreshing and order-loading flags, a refresh command and a keyboard service given at
 * construction. VisibleOrderCount is derived from Orders, so the Orders setter announces it too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Gallelio.InspectR.Extensions;
using Gallelio.InspectR.Models.Realm;
using Gallelio.InspectR.Services.Abstract;
using Gallelio.InspectR.Utility;
using Realms;
using Xamarin.Forms;

namespace Gallelio.InspectR.ViewModels
{
    public class OrdersViewModel : ViewModelBase
    {
        #region Private Fields

        private bool isRefreshing;
        private bool isLoadingOrder;
        private int totalOrderCount;
        private string searchFilter = "";
        /// <summary>
        /// Starts as an empty sequence, and the filter as an empty string, so count and filter
        /// reads work before any data is assigned.
        /// </summary>
        private IEnumerable<Order> orders = Enumerable.Empty<Order>();

        #endregion

        public EventCommand RefreshCommand { get; } = new EventCommand();

        public OrdersViewModel(IKeyboardService keyboardService)
        {
            Keyboard = keyboardService;
        }
        public IKeyboardService Keyboard { get; }

        #region Public Properties
        public bool IsRefreshing
        {
            get => isRefreshing;

            set => SetProperty(ref isRefreshing, value);
        }

        public bool IsLoadingOrder
        {
            get => isLoadingOrder;

            set => SetProperty(ref isLoadingOrder, value);
        }

        public string SearchFilter
        {
            get => searchFilter;
            set => SetProperty(ref searchFilter, value);
        }

        public IEnumerable<Order> Orders
        {
            get => orders;

            set
            {
                SetProperty(ref orders, value);
                OnPropertyChanged(nameof(VisibleOrderCount));
            }
        }

        /// <summary>
        /// Set apart from Orders, so it can differ from VisibleOrderCount, for example 40 in total
        /// while Orders holds 5.
        /// </summary>
        public int TotalOrderCount
        {
            get => totalOrderCount;

            set => SetProperty(ref totalOrderCount, value);
        }

        /// <summary>
        /// Enumerates Orders on each read, so a lazy query runs again every time; assigning null to
        /// Orders makes this read throw.
        /// </summary>
        public int VisibleOrderCount => Orders.Count();

        #endregion
    }
}
