/*
 * Wraps one order for a list cell; the order starts as a new empty instance, so bindings see a
 * non-null order before one is assigned.
 */
using Gallelio.InspectR.Models.Realm;

namespace Gallelio.InspectR.ViewModels.Controls.Order
{
    public class OrderListCellViewModel : ViewModelBase
    {
        #region Private Fields
        
        private Models.Realm.Order order = new Models.Realm.Order();

        #endregion

        #region Public Properties

        public Models.Realm.Order Order
        {
            get => order;

            set => SetProperty(ref order, value);
        }
        #endregion
    }
}
