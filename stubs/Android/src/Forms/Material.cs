// Stands in for Xamarin.Forms.Material.Android (package Xamarin.Forms.Visual.Material): the Material renderers the Android head
// derives from, exported for Visual="Material" as the package does. Applying the theme sets the text, hint and
// box-stroke colours of the text input layout (the stroke from the Material primary colour).
using System.ComponentModel;
using Android.Content;
using Android.Content.Res;
using Xamarin.Forms;
using Xamarin.Forms.Material.Android;
using Xamarin.Forms.Platform.Android;
using AEditText = Android.Widget.EditText;

[assembly: ExportRenderer(typeof(Entry), typeof(MaterialEntryRenderer), new[] { typeof(VisualMarker.MaterialVisual) })]
[assembly: ExportRenderer(typeof(Editor), typeof(MaterialEditorRenderer), new[] { typeof(VisualMarker.MaterialVisual) })]
[assembly: ExportRenderer(typeof(Picker), typeof(MaterialPickerRenderer), new[] { typeof(VisualMarker.MaterialVisual) })]
[assembly: ExportRenderer(typeof(DatePicker), typeof(MaterialDatePickerRenderer), new[] { typeof(VisualMarker.MaterialVisual) })]
[assembly: ExportRenderer(typeof(TimePicker), typeof(MaterialTimePickerRenderer), new[] { typeof(VisualMarker.MaterialVisual) })]
[assembly: ExportRenderer(typeof(Button), typeof(MaterialButtonRenderer), new[] { typeof(VisualMarker.MaterialVisual) })]

namespace Xamarin.Forms.Material.Android
{
    public class MaterialFormsTextInputLayoutBase : Google.Android.Material.TextField.TextInputLayout
    {
        private static readonly Color PrimaryColor = Color.FromHex("#6200EE");

        public MaterialFormsTextInputLayoutBase(Context context) : base(context)
        {
            EditText = new FormsEditText(context);
            AddView(EditText);
        }

        public virtual void ApplyTheme(Color formsTextColor, Color formsPlaceHolderColor)
        {
            EditText.SetTextColor((formsTextColor.IsDefault ? Color.Black : formsTextColor).ToAndroid());
            EditText.SetHintTextColor((formsPlaceHolderColor.IsDefault ? Color.Gray : formsPlaceHolderColor).ToAndroid());
            SetBoxStrokeColorStateList(ColorStateList.ValueOf(PrimaryColor.ToAndroid()));
        }
    }

    public class MaterialFormsTextInputLayout : MaterialFormsTextInputLayoutBase
    {
        public MaterialFormsTextInputLayout(Context context) : base(context)
        {
        }
    }

    public class MaterialPickerTextInputLayout : MaterialFormsTextInputLayoutBase
    {
        public MaterialPickerTextInputLayout(Context context) : base(context)
        {
        }
    }

    public class MaterialEntryRenderer : EntryRendererBase<MaterialFormsTextInputLayout>
    {
        public MaterialEntryRenderer(Context context) : base(context)
        {
        }

        protected override AEditText EditText => Control?.EditText;

        protected override MaterialFormsTextInputLayout CreateNativeControl() => new MaterialFormsTextInputLayout(Context);

        protected override void UpdateColor() => UpdateTextColor(Element.TextColor);

        protected override void UpdateTextColor(Color color) => Control?.ApplyTheme(color, Element.PlaceholderColor);

        protected override void UpdatePlaceholderColor() => Control?.ApplyTheme(Element.TextColor, Element.PlaceholderColor);
    }

    public class MaterialEditorRenderer : EditorRendererBase<MaterialFormsTextInputLayout>
    {
        public MaterialEditorRenderer(Context context) : base(context)
        {
        }

        protected override AEditText EditText => Control?.EditText;

        protected override MaterialFormsTextInputLayout CreateNativeControl() => new MaterialFormsTextInputLayout(Context);

        protected virtual void ApplyTheme() => Control?.ApplyTheme(Element.TextColor, Element.PlaceholderColor);

        protected override void UpdateTextColor() => ApplyTheme();

        protected override void UpdatePlaceholderColor() => ApplyTheme();
    }

    public class MaterialPickerRenderer : Xamarin.Forms.Platform.Android.AppCompat.PickerRendererBase<MaterialPickerTextInputLayout>
    {
        public MaterialPickerRenderer(Context context) : base(context)
        {
        }

        protected override AEditText EditText => Control?.EditText;

        protected override MaterialPickerTextInputLayout CreateNativeControl() => new MaterialPickerTextInputLayout(Context);

        protected virtual void ApplyTheme() => Control?.ApplyTheme(Element.TextColor, Color.Default);

        protected override void UpdateTextColor() => ApplyTheme();
    }

    public class MaterialDatePickerRenderer : DatePickerRendererBase<MaterialPickerTextInputLayout>
    {
        public MaterialDatePickerRenderer(Context context) : base(context)
        {
        }

        protected override AEditText EditText => Control?.EditText;

        protected override MaterialPickerTextInputLayout CreateNativeControl() => new MaterialPickerTextInputLayout(Context);

        protected override void UpdateTextColor() => Control?.ApplyTheme(Element.TextColor, Color.Default);
    }

    public class MaterialTimePickerRenderer : TimePickerRendererBase<MaterialPickerTextInputLayout>
    {
        public MaterialTimePickerRenderer(Context context) : base(context)
        {
        }

        protected override AEditText EditText => Control?.EditText;

        protected override MaterialPickerTextInputLayout CreateNativeControl() => new MaterialPickerTextInputLayout(Context);

        protected override void UpdateTextColor() => Control?.ApplyTheme(Element.TextColor, Color.Default);
    }

    /// <summary>The button is itself the Material button view; setting Element raises OnElementChanged.</summary>
    public class MaterialButtonRenderer : Google.Android.Material.Button.MaterialButton, IVisualElementRenderer, IEffectControlProvider
    {
        private readonly RendererHelper helper;
        private Button element;

        public MaterialButtonRenderer(Context context) : base(context) => helper = new RendererHelper(this, OnElementPropertyChanged);

        protected Google.Android.Material.Button.MaterialButton Control => this;

        protected Button Element
        {
            get => element;
            set
            {
                if (element == value)
                    return;
                Button oldElement = element;
                element = value;
                OnElementChanged(new ElementChangedEventArgs<Button>(oldElement, element));
                helper.SetElement(element, this);
            }
        }

        VisualElement IVisualElementRenderer.Element => Element;

        global::Android.Views.View IVisualElementRenderer.View => this;

        void IVisualElementRenderer.SetElement(VisualElement element) => Element = (Button)element;

        /// <summary>
        /// Only Text is copied from the element here, on change and in OnElementPropertyChanged;
        /// the package's renderer also applies the button's other properties, such as its colours
        /// and font.
        /// </summary>
        protected virtual void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            if (e.NewElement != null)
                Text = e.NewElement.Text;
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == Button.TextProperty.PropertyName)
                Text = Element.Text;
        }

        void IEffectControlProvider.RegisterEffect(Effect effect)
        {
            if (effect is PlatformEffect platformEffect)
            {
                platformEffect.SetContainer(null);
                platformEffect.SetControl(this);
            }
        }
    }
}
