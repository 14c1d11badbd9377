using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Gallelio.InspectR.Converters.Multi
{
    /// <summary>
    /// Gives the first value of the MultiBinding that is not null.
    /// </summary>
    public class CoalesceConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) => values?.FirstOrDefault(value => value != null);

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
