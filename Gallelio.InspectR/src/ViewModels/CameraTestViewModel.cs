/*
 * Holds two bindable values for a camera test screen: whether to save to the gallery and the image
 * to show, each stored through the base setter.
 */
using Xamarin.Forms;

namespace Gallelio.InspectR.ViewModels
{
    public class CameraTestViewModel : ViewModelBase
    {
        private bool saveToGallery;
        private ImageSource imageSource;

        public bool SaveToGallery
        {
            get => saveToGallery;

            set => SetProperty(ref saveToGallery, value);
        }

        public ImageSource ImageSource
        {
            get => imageSource;

            set => SetProperty(ref imageSource, value);
        }
    }
}
