/*
 * A Material button with no shadow, a transparent background and a gray touch ripple.
 */
using System.ComponentModel;

using Xamarin.Forms;

namespace Gallelio.InspectR.Utility.UI.Controls
{
    [DesignTimeVisible(true)]
    public class FlatButton : MaterialButton
    {
        public FlatButton()
        {
            HasShadow = false;
            BackgroundColor = Color.Transparent;
            RippleColor = Color.Gray;
        }
    }
}
