using System;
using System.Globalization;
using System.IO;
using Gallelio.InspectR.IoC;
using Gallelio.InspectR.Services.Abstract;
using Xamarin.Forms;

namespace Gallelio.InspectR.Converters
{
    /// <summary>
    /// Turns a photo's stored source string into an ImageSource: a web address becomes a
    /// UriImageSource, anything else a file path (a relative one lies in the private photos directory).
    /// </summary>
    public class ImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => ConvertImageSource(value as string);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();

        public static object ConvertImageSource(string source)
        {
            if (string.IsNullOrEmpty(source))
                return null;

            if (Uri.TryCreate(source, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                return ImageSource.FromUri(uri);

            return ImageSource.FromFile(Path.Combine(Dependency.For<FileSystemService>().PrivatePhotosDirectory, source));
        }
    }
}
