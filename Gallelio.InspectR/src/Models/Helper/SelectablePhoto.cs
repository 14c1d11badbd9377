/*
 * Makes an order photo selectable by wrapping it as the Value of the generic selectable helper.
 */
using Gallelio.InspectR.Models.Realm;
using Gallelio.InspectR.Utility;

namespace Gallelio.InspectR.Models.Helper
{
    public class SelectablePhoto : Selectable<OrderPhoto>
    {
        public SelectablePhoto() : base() { }
        public SelectablePhoto(OrderPhoto photo) : base()
        {
            Value = photo;
        }
    }
}
