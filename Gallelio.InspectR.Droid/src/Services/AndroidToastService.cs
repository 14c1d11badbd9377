using Android.App;
using Android.Widget;
using Gallelio.InspectR.Services.Abstract;
using ToastLength = Gallelio.InspectR.Services.Abstract.ToastLength;

namespace Gallelio.InspectR.Droid.Services {
    /// <inheritdoc cref="IToastService"/>
    public class AndroidToastService : IToastService {
        private readonly Activity activity;

        /// <summary>
        /// Initializes a new instance of the <see cref="AndroidToastService"/> class.
        /// </summary>
        /// <param name="activity">The device context associated with this activity</param>
        public AndroidToastService(Activity activity) {
            this.activity = activity;
        }

        /// <inheritdoc />
        public void ShowToast(string message, ToastLength length = ToastLength.Short) {
            var toastLength = length == ToastLength.Short ? global::Android.Widget.ToastLength.Short : global::Android.Widget.ToastLength.Long;

            Toast.MakeText(activity, message, toastLength)?.Show();
        }
    }
}
