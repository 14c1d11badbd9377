using Xamarin.Forms;

namespace Gallelio.InspectR.Utility
{
    /// <summary>
    /// Represents a <see cref="BindableObject"/> that can wrap another value and allows it to be selected.
    /// </summary>
    /// <example>
    /// The following example demonstrates how to manipulate the <see cref="Selected"/> and <see cref="Value"/> properties:
    /// <code language="xaml">
    /// &lt;utilities:Selectable x:TypeArguments="x:String" Selected="True" Value="Hello This is a test."/&gt;
    /// </code>
    /// </example>
    /// <typeparam name="T">The type of <see cref="Value"/> to manage.</typeparam>
    [ContentProperty(nameof(Value))]
    public class Selectable<T> : BindableObject
    {
        /// <summary>
        /// Both properties bind TwoWay by default, so selection changes in the UI write back to the
        /// source.
        /// </summary>
        public static readonly BindableProperty SelectedProperty =
            BindableProperty.Create("Selected", typeof(bool), typeof(Selectable<T>),
            defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create("Value", typeof(T), typeof(Selectable<T>),
            defaultBindingMode: BindingMode.TwoWay);

        public bool Selected
        {
            get { return (bool)GetValue(SelectedProperty); }
            set { SetValue(SelectedProperty, value); }
        }

        public T Value
        {
            get { return (T)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Converting a null Selectable to T throws NullReferenceException.
        /// </summary>
        public static implicit operator T(Selectable<T> selectable) => selectable.Value;
        /// <summary>
        /// Each conversion creates a new wrapper that starts unselected.
        /// </summary>
        public static implicit operator Selectable<T>(T value) => new Selectable<T> { Value = value };
    }
}
