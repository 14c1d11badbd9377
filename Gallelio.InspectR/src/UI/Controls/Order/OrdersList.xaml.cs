using Gallelio.InspectR.Models.Realm;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Gallelio.InspectR.UI.Controls.Order
{

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OrdersList : ContentView
	{
		public static readonly BindableProperty OrdersProperty = BindableProperty.Create("Orders", typeof(IEnumerable<Models.Realm.Order>), typeof(OrdersList), null, BindingMode.OneWay, null, OrdersPropertyChanged);
		/// <summary>
		/// Two-way because the RefreshView sets this to true when the user pulls. The host has to
		/// set it back to false to end the refresh.
		/// </summary>
		public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create("IsRefreshing", typeof(bool), typeof(OrdersList), null, BindingMode.TwoWay, null);
		public static readonly BindableProperty RefreshCommandProperty = BindableProperty.Create("RefreshCommand", typeof(ICommand), typeof(OrdersList), null, BindingMode.OneWay, null);
		public static readonly BindableProperty NoOrdersTextProperty = BindableProperty.Create("NoOrdersText", typeof(string), typeof(OrdersList), "No Orders", BindingMode.OneWay, null);
		/// <summary>
		/// Each cell binds its IsEnabled to this through a FindAncestor lookup.
		/// </summary>
		public static readonly BindableProperty ListItemsEnabledProperty = BindableProperty.Create("ListItemsEnabled", typeof(bool), typeof(OrdersList), true, BindingMode.OneWay, null);

		public event EventHandler<OrderSelectedEventArgs> OrderSelected;

		/// <summary>
		/// Gets and sets the enumerable of orders which should be displayed in the list.
		/// </summary>
		public IEnumerable<Models.Realm.Order> Orders
		{
			get
			{
				return (IEnumerable<Models.Realm.Order>)GetValue(OrdersProperty);
			}
			set
			{
				SetValue(OrdersProperty, value);
			}
		}
		private static void OrdersPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var self = bindable as OrdersList;
			if (self == null)
			{
				return;
			}

			self.OnOrdersChanged(oldValue as IEnumerable<Models.Realm.Order>, newValue as IEnumerable<Models.Realm.Order>);
		}

		/// <summary>
		/// Gets or sets whether the list is active to signal the hosting application should update the list of orders with new data.
		/// </summary>
		public bool IsRefreshing
		{
			get
			{
				return (bool)GetValue(IsRefreshingProperty);
			}
			set
			{
				SetValue(IsRefreshingProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets the command which should be executed on a refresh request.
		/// </summary>
		public ICommand RefreshCommand
		{
			get
			{
				return (ICommand)GetValue(RefreshCommandProperty);
			}
			set
			{
				SetValue(RefreshCommandProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets the string which will be displayed on a label if there are no orders to display.
		/// </summary>
		public string NoOrdersText
		{
			get
			{
				return (string)GetValue(NoOrdersTextProperty);
			}
			set
			{
				SetValue(NoOrdersTextProperty, value);
			}
		}

		public bool ListItemsEnabled
		{
			get
			{
				return (bool)GetValue(ListItemsEnabledProperty);
			}
			set
			{
				SetValue(ListItemsEnabledProperty, value);
			}
		}

		public OrdersList()
		{
			InitializeComponent();
		}

		protected override void OnParentSet()
		{
			base.OnParentSet();

			// Detached, the list stops listening to its collection; attached again, it listens again.
			if (Parent == null)
			{
				OnOrdersChanged(Orders, null);
			}
			else
			{
				OnOrdersChanged(Orders, Orders);
			}
		}

		private void OnOrdersChanged(IEnumerable<Models.Realm.Order> oldOrders, IEnumerable<Models.Realm.Order> newOrders)
		{
			// The old collection is unsubscribed before the new one is subscribed, so a replaced
			// collection can no longer change the label. Plain enumerables without change
			// notifications only update the label when the property is reassigned.
			var oldCollectionChanged = oldOrders as INotifyCollectionChanged;
			if (oldCollectionChanged != null)
			{
				oldCollectionChanged.CollectionChanged -= OnOrdersCollectionChanged;
			}

			var newCollectionChanged = newOrders as INotifyCollectionChanged;
			if (newCollectionChanged != null)
			{
				newCollectionChanged.CollectionChanged += OnOrdersCollectionChanged;
			}

			UpdateNoOrdersLabel();
		}

		private void OnOrdersCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			UpdateNoOrdersLabel();
		}

		private void UpdateNoOrdersLabel()
		{
			// Null counts as empty. The label is only faded, never removed, and it is
			// input-transparent, so it does not take taps meant for the list beneath it.
			NoOrdersLabel.Opacity = Orders == null || !Orders.Any() ? 1 : 0;
		}

		private void OrderListCell_Tapped(object sender, OrderSelectedEventArgs e)
		{
			// The cell's event args are forwarded unchanged, with this list as the sender.
			OrderSelected?.Invoke(this, e);
		}
	}
}
