/*
 * Turns a bound value into a bool by comparing it with ComparisonValue. Convert checks the null
 * modes first and then coerces a text ComparisonValue to the value's type through CoerceTo. It
 * settles EqualTo with Equals and the ordering modes with the invariant comparer.
 */
using System;
using System.Collections;
using System.Globalization;
using Xamarin.Forms;

namespace Gallelio.InspectR.Converters
{
    /// <summary>
    /// Compares the value with ComparisonValue as ComparisonMode says. A ComparisonValue given as
    /// text in XAML is first converted to the value's type, so "0" compares with an int.
    /// </summary>
    public class ComparisonConverter : BindableObject, IValueConverter
    {
        /// <summary>
        /// Bindable, so ComparisonValue can come from a binding instead of fixed XAML text.
        /// </summary>
        public static readonly BindableProperty ComparisonValueProperty = BindableProperty.Create(
            nameof(ComparisonValue),
            typeof(object),
            typeof(ComparisonConverter));

        public ComparisonMode ComparisonMode { get; set; }

        public object ComparisonValue
        {
            get => GetValue(ComparisonValueProperty);
            set => SetValue(ComparisonValueProperty, value);
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The null checks run before coercion, so ComparisonValue is never read or parsed for
            // them.
            switch (ComparisonMode)
            {
                case ComparisonMode.IsNull:
                    return value == null;
                case ComparisonMode.IsNotNull:
                    return value != null;
            }

            var comparisonValue = CoerceTo(ComparisonValue, value);

            // Equals on boxed values is type-sensitive, which is why coercion comes first: "0"
            // against an int 0 becomes 0 and gives true.
            if (ComparisonMode == ComparisonMode.EqualTo)
                return Equals(value, comparisonValue);

            // Ordering comparisons are false when either side is missing.
            if (value == null || comparisonValue == null)
                return false;

            // The invariant comparer needs IComparable values of compatible types and throws
            // ArgumentException otherwise.
            var order = Comparer.DefaultInvariant.Compare(value, comparisonValue);

            switch (ComparisonMode)
            {
                case ComparisonMode.GreaterThan:
                    return order > 0;
                case ComparisonMode.GreaterThanOrEqualTo:
                    return order >= 0;
                case ComparisonMode.LessThan:
                    return order < 0;
                case ComparisonMode.LessThanOrEqualTo:
                    return order <= 0;
                default:
                    throw new NotSupportedException($"{nameof(ComparisonMode)} {ComparisonMode} is not supported");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();

        private static object CoerceTo(object comparisonValue, object value)
        {
            // Coercion is skipped when ComparisonValue is not text, when the value is null, or
            // when the value is already a string.
            if (!(comparisonValue is string text) || value == null || value is string)
                return comparisonValue;

            var type = value.GetType();

            // Enums parse by member name, and other types convert invariantly, so "2.5" against a
            // double gives 2.5. Text that cannot convert throws.
            return type.IsEnum ? Enum.Parse(type, text) : System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
