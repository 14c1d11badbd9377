using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Gallelio.InspectR.Converters
{
    /// <summary>
    /// Runs the value through each child converter in order, each one getting the result of the
    /// one before.
    /// </summary>
    [ContentProperty(nameof(Converters))]
    public class CompoundConverter : IValueConverter
    {
        public IList<IValueConverter> Converters { get; } = new List<IValueConverter>();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            Converters.Aggregate(value, (current, converter) => converter.Convert(current, targetType, parameter, culture));

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
