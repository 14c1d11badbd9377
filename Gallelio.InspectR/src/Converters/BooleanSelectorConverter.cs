/*
 * Maps a bound bool onto one of two values of any type T set in XAML; only a boxed true selects
 * ValueWhenTrue.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Gallelio.InspectR.Converters
{
    /// <summary>
    /// Picks ValueWhenTrue for true and ValueWhenFalse for anything else.
    /// </summary>
    public class BooleanSelectorConverter<T> : IValueConverter
    {
        public T ValueWhenTrue { get; set; }

        public T ValueWhenFalse { get; set; }

        /// <summary>
        /// A null value, the string "true" or a non-bool value all give ValueWhenFalse.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is bool b && b ? ValueWhenTrue : ValueWhenFalse;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
