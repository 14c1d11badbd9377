/*
 * Makes a photo label selectable by wrapping it as the Value of the generic selectable helper.
 */
using Gallelio.InspectR.Models.Realm;
using Gallelio.InspectR.Utility;

namespace Gallelio.InspectR.Models.Helper
{
    public class SelectableLabel : Selectable<PhotoLabel>
    {
        public SelectableLabel() : base() { }
        public SelectableLabel(PhotoLabel label) : base()
        {
            Value = label;
        }
    }
}
