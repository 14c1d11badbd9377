using System;
using System.Collections;
using System.Globalization;
using Xamarin.Forms;

namespace Gallelio.InspectR.Converters
{
    /// <summary>
    /// Tells whether a collection is empty or not, as Mode asks; null counts as empty.
    /// </summary>
    public class CollectionConverter : IValueConverter
    {
        public CollectionConverterMode Mode { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var isEmpty = !(value is IEnumerable enumerable) || !enumerable.GetEnumerator().MoveNext();

            return Mode == CollectionConverterMode.Empty ? isEmpty : !isEmpty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
