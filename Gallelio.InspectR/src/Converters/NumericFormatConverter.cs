using System;
using System.Globalization;
using Xamarin.Forms;

namespace Gallelio.InspectR.Converters
{
    /// <summary>
    /// Formats a number with NoneFormat for 0, SingularFormat for 1 and PluralFormat otherwise;
    /// a missing number is taken as FallbackValue.
    /// </summary>
    public class NumericFormatConverter : IValueConverter
    {
        public object FallbackValue { get; set; }

        public string NoneFormat { get; set; }

        public string SingularFormat { get; set; }

        public string PluralFormat { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var number = System.Convert.ToDouble(value ?? FallbackValue, CultureInfo.InvariantCulture);

            var format = number == 0 ? NoneFormat : number == 1 ? SingularFormat : PluralFormat;

            return string.Format(culture, format, value ?? FallbackValue);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
