/*
 * Formats bound values into Template with the binding's culture, for both single bindings and
 * MultiBindings.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Gallelio.InspectR.Converters
{
    /// <summary>
    /// Formats the value, or each value of a MultiBinding in order, into Template.
    /// </summary>
    public class StringFormatConverter : IValueConverter, IMultiValueConverter
    {
        public string Template { get; set; }

        /// <summary>
        /// The single value fills {0}; for example, "{0} items" with 3 gives "3 items".
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => string.Format(culture, Template, value);

        /// <summary>
        /// The array fills the placeholders in order: "{0} of {1}" with [3, 5] gives "3 of 5".
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) => string.Format(culture, Template, values);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
