using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Gallelio.InspectR.Converters.Multi
{
    /// <summary>
    /// Combines the MultiBinding's values with And or Or; a value that is not a bool counts as
    /// false.
    /// </summary>
    public class BooleanLogicConverter : IMultiValueConverter
    {
        public BooleanOperation Mode { get; set; }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null)
                return false;

            return Mode == BooleanOperation.And
                ? values.All(value => value is bool b && b)
                : values.Any(value => value is bool b && b);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
