// Stands in for Xamarin.Forms.Platform.Android (the Android half of Xamarin.Forms, only built for MonoAndroid): the
// renderer and effect base classes that the Android head derives from, the renderer registry the host uses (Platform), the colour
// and size conversions, and ExportRendererAttribute. A renderer is an Android view; SetElement raises
// OnElementChanged (the native control is made there), then makes the renderer the element's effect control
// provider, so that Xamarin.Forms attaches the element's effects to it.
using System;
using System.ComponentModel;
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using AColor = Android.Graphics.Color;
using AView = Android.Views.View;

[assembly: ExportRenderer(typeof(Entry), typeof(EntryRenderer))]
[assembly: ExportRenderer(typeof(Editor), typeof(EditorRenderer))]
[assembly: ExportRenderer(typeof(Picker), typeof(PickerRenderer))]
[assembly: ExportRenderer(typeof(Frame), typeof(Xamarin.Forms.Platform.Android.FastRenderers.FrameRenderer))]
[assembly: ExportRenderer(typeof(NavigationPage), typeof(Xamarin.Forms.Platform.Android.AppCompat.NavigationPageRenderer))]
[assembly: ExportRenderer(typeof(ScrollView), typeof(ScrollViewRenderer))]

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }

        public ExportRendererAttribute(Type handler, Type target, Type[] supportedVisuals) : base(handler, target, supportedVisuals)
        {
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer : IRegisterable
    {
        VisualElement Element { get; }

        AView View { get; }

        void SetElement(VisualElement element);
    }

    public static class Platform
    {
        internal static readonly BindableProperty RendererProperty =
            BindableProperty.CreateAttached("Renderer", typeof(IVisualElementRenderer), typeof(Platform), null);

        public static IVisualElementRenderer GetRenderer(VisualElement bindable) => (IVisualElementRenderer)bindable.GetValue(RendererProperty);

        public static void SetRenderer(VisualElement bindable, IVisualElementRenderer value) => bindable.SetValue(RendererProperty, value);

        /// <summary>The renderer exported for the element's type and visual, else a plain one; it is given the element.</summary>
        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
        {
            IVisualElementRenderer renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(element, context)
                ?? new DefaultRenderer(context);
            renderer.SetElement(element);
            return renderer;
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    public static class ColorExtensions
    {
        public static AColor ToAndroid(this Color self) => new AColor(
            (byte)(255 * self.A) << 24 | (byte)(255 * self.R) << 16 | (byte)(255 * self.G) << 8 | (byte)(255 * self.B));
    }

    public static class ContextExtensions
    {
        /// <summary>The screen's density: 2.75 pixels a device-independent unit (a 1080 px wide phone).</summary>
        internal const float Density = 2.75f;

        /// <summary>
        /// The density is a fixed constant whatever the context, unlike Xamarin.Forms, which reads
        /// it from the context's display metrics; for example, 16 dp gives Math.Round(16 × 2.75) =
        /// 44 px.
        /// </summary>
        public static float ToPixels(this Context self, double dp) => (float)Math.Round(dp * Density);
    }

    public static class ElevationHelper
    {
        /// <summary>Applies the element's Android Elevation platform setting, when it has one.</summary>
        public static void SetElevation(AView view, VisualElement element)
        {
            if (view == null || element == null)
                return;
            float? elevation = PlatformConfiguration.AndroidSpecific.VisualElement.GetElevation(element);
            if (elevation.HasValue)
                view.Elevation = view.Context.ToPixels(elevation.Value);
        }
    }

    public abstract class PlatformEffect : PlatformEffect<global::Android.Views.ViewGroup, AView>
    {
    }

    public class FormsViewGroup : global::Android.Views.ViewGroup
    {
        public FormsViewGroup(Context context) : base(context)
        {
        }
    }

    public class FormsEditText : global::Android.Widget.EditText
    {
        public FormsEditText(Context context) : base(context)
        {
        }
    }

    /// <summary>Shared by the renderers: watches the element, registers its effects, and ties its focus to the native
    /// view's (Focus() focuses the view; the view gaining or losing focus sets IsFocused, raising Focused/Unfocused).</summary>
    internal sealed class RendererHelper
    {
        private readonly IEffectControlProvider renderer;
        private readonly PropertyChangedEventHandler onPropertyChanged;
        private VisualElement element;
        private AView focusView;

        public RendererHelper(IEffectControlProvider renderer, PropertyChangedEventHandler onPropertyChanged)
        {
            this.renderer = renderer;
            this.onPropertyChanged = onPropertyChanged;
        }

        public void SetElement(VisualElement newElement, AView newFocusView)
        {
            if (element != null)
            {
                element.PropertyChanged -= onPropertyChanged;
                element.FocusChangeRequested -= OnFocusChangeRequested;
                if (element.EffectControlProvider == renderer)
                    element.EffectControlProvider = null;
            }
            if (focusView != null)
                focusView.FocusChange -= OnFocusChange;
            element = newElement;
            focusView = newFocusView;
            if (focusView != null)
                focusView.FocusChange += OnFocusChange;
            if (element != null)
            {
                element.PropertyChanged += onPropertyChanged;
                element.FocusChangeRequested += OnFocusChangeRequested;
                element.EffectControlProvider = renderer;
            }
        }

        private void OnFocusChangeRequested(object sender, VisualElement.FocusRequestArgs e)
        {
            if (e.Focus)
                e.Result = focusView.RequestFocus();
            else
            {
                focusView.ClearFocus();
                e.Result = true;
            }
        }

        private void OnFocusChange(object sender, AView.FocusChangeEventArgs e) =>
            ((IElementController)element)?.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, e.HasFocus);
    }

    public abstract class VisualElementRenderer<TElement> : FormsViewGroup, IVisualElementRenderer, IEffectControlProvider
        where TElement : VisualElement
    {
        private readonly RendererHelper helper;

        protected VisualElementRenderer(Context context) : base(context) => helper = new RendererHelper(this, OnElementPropertyChanged);

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        AView IVisualElementRenderer.View => this;

        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

        public void SetElement(TElement element)
        {
            TElement oldElement = Element;
            Element = element;
            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, element));
            if (element != null)
            {
                UpdateBackgroundColor();
                ElevationHelper.SetElevation(this, element);
            }
            helper.SetElement(element, FocusView);
        }

        /// <summary>The view that takes the focus for the element: its native control when it has one.</summary>
        internal virtual AView FocusView => this;

        /// <summary>Lets go of the element without OnElementChanged, as a renderer disposed with its page does.</summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && Element != null)
            {
                helper.SetElement(null, null);
                Element = null;
            }
            base.Dispose(disposing);
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == VisualElement.BackgroundColorProperty.PropertyName)
                UpdateBackgroundColor();
        }

        protected virtual void UpdateBackgroundColor()
        {
            Color color = Element.BackgroundColor;
            Background = color.IsDefault ? null : new global::Android.Graphics.Drawables.ColorDrawable(color.ToAndroid());
        }

        void IEffectControlProvider.RegisterEffect(Effect effect)
        {
            if (effect is PlatformEffect platformEffect)
                OnRegisterEffect(platformEffect);
        }

        protected virtual void OnRegisterEffect(PlatformEffect effect) => effect.SetContainer(this);
    }

    /// <summary>The renderer of an element no renderer is exported for: the element's view with no native control.</summary>
    public class DefaultRenderer : VisualElementRenderer<VisualElement>
    {
        public DefaultRenderer(Context context) : base(context)
        {
        }

        /// <summary>A text input takes the focus (and the keyboard) in its own view.</summary>
        protected override void OnElementChanged(ElementChangedEventArgs<VisualElement> e) => Focusable = e.NewElement is InputView;
    }

    /// <summary>Scrolls where ScrollToAsync asks, within its content, and tells the scroll view where it is.</summary>
    public class ScrollViewRenderer : VisualElementRenderer<ScrollView>
    {
        public ScrollViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<ScrollView> e)
        {
            if (e.OldElement != null)
                e.OldElement.ScrollToRequested -= OnScrollToRequested;
            if (e.NewElement != null)
                e.NewElement.ScrollToRequested += OnScrollToRequested;
        }

        private void OnScrollToRequested(object sender, ScrollToRequestedEventArgs e)
        {
            var controller = (IScrollViewController)Element;
            Point to = e.Mode == ScrollToMode.Element ? controller.GetScrollPositionForElement((VisualElement)e.Element, e.Position) : new Point(e.ScrollX, e.ScrollY);
            // The request's animation flag is ignored and the position is set at once, clamped to
            // the content; Xamarin.Forms can animate the native scroll first. For example, with
            // content 1000 high, a view 600 high and a request for Y 900, Min(900, 400) gives 400
            // and Max(0, 400) keeps it.
            controller.SetScrolledPosition(Math.Max(0, Math.Min(to.X, Element.ContentSize.Width - Element.Width)),
                Math.Max(0, Math.Min(to.Y, Element.ContentSize.Height - Element.Height)));
            // ScrollFinished is sent straight away here, so an awaited ScrollToAsync completes on
            // the same call. In Xamarin.Forms it comes after the native scroll ends.
            controller.SendScrollFinished();
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView>
        where TView : View where TNativeView : AView
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        internal override AView FocusView => (Control as Google.Android.Material.TextField.TextInputLayout)?.EditText ?? (AView)Control ?? this;

        protected virtual TNativeView CreateNativeControl() => null;

        protected void SetNativeControl(TNativeView control)
        {
            if (Control != null)
                RemoveView(Control);
            Control = control;
            AddView(control);
        }

        /// <summary>The native control is made the first time the renderer gets an element.</summary>
        protected override void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
            base.OnElementChanged(e);
            // The base makes the native control itself from CreateNativeControl, once, on the
            // first non-null element. In Xamarin.Forms each concrete renderer calls
            // CreateNativeControl and SetNativeControl in its own OnElementChanged.
            if (e.NewElement != null && Control == null && CreateNativeControl() is TNativeView control)
                SetNativeControl(control);
        }

        protected override void OnRegisterEffect(PlatformEffect effect)
        {
            base.OnRegisterEffect(effect);
            effect.SetControl(Control);
        }
    }

    public abstract class EntryRendererBase<TControl> : ViewRenderer<Entry, TControl> where TControl : AView
    {
        protected EntryRendererBase(Context context) : base(context)
        {
        }

        protected abstract global::Android.Widget.EditText EditText { get; }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null)
                return;
            UpdateColor();
            UpdatePlaceholderColor();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == Entry.TextColorProperty.PropertyName)
                UpdateColor();
            else if (e.PropertyName == Entry.PlaceholderColorProperty.PropertyName)
                UpdatePlaceholderColor();
            base.OnElementPropertyChanged(sender, e);
        }

        protected abstract void UpdateColor();

        protected abstract void UpdateTextColor(Color color);

        protected abstract void UpdatePlaceholderColor();
    }

    public class EntryRenderer : EntryRendererBase<FormsEditText>
    {
        public EntryRenderer(Context context) : base(context)
        {
        }

        protected override global::Android.Widget.EditText EditText => Control;

        protected override FormsEditText CreateNativeControl() => new FormsEditText(Context);

        protected override void UpdateColor() => UpdateTextColor(Element.TextColor);

        /// <summary>
        /// A default colour becomes plain black here. Xamarin.Forms' entry renderer instead
        /// restores the text colour the EditText had from its theme.
        /// </summary>
        protected override void UpdateTextColor(Color color) => EditText.SetTextColor((color.IsDefault ? Color.Black : color).ToAndroid());

        /// <summary>
        /// A default placeholder colour becomes gray here. Xamarin.Forms restores the EditText's
        /// own theme hint colour.
        /// </summary>
        protected override void UpdatePlaceholderColor() =>
            EditText.SetHintTextColor((Element.PlaceholderColor.IsDefault ? Color.Gray : Element.PlaceholderColor).ToAndroid());
    }

    public abstract class EditorRendererBase<TControl> : ViewRenderer<Editor, TControl> where TControl : AView
    {
        protected EditorRendererBase(Context context) : base(context)
        {
        }

        protected abstract global::Android.Widget.EditText EditText { get; }

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null)
                return;
            UpdateTextColor();
            UpdatePlaceholderColor();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == Editor.TextColorProperty.PropertyName)
                UpdateTextColor();
            else if (e.PropertyName == Editor.PlaceholderColorProperty.PropertyName)
                UpdatePlaceholderColor();
            base.OnElementPropertyChanged(sender, e);
        }

        protected abstract void UpdateTextColor();

        protected abstract void UpdatePlaceholderColor();
    }

    public class EditorRenderer : EditorRendererBase<FormsEditText>
    {
        public EditorRenderer(Context context) : base(context)
        {
        }

        protected override global::Android.Widget.EditText EditText => Control;

        protected override FormsEditText CreateNativeControl() => new FormsEditText(Context);

        /// <summary>
        /// As with the entry, defaults map to black text and gray hints rather than the EditText's
        /// theme colours that Xamarin.Forms restores.
        /// </summary>
        protected override void UpdateTextColor() => EditText.SetTextColor((Element.TextColor.IsDefault ? Color.Black : Element.TextColor).ToAndroid());

        protected override void UpdatePlaceholderColor() =>
            EditText.SetHintTextColor((Element.PlaceholderColor.IsDefault ? Color.Gray : Element.PlaceholderColor).ToAndroid());
    }

    public class PickerRenderer : ViewRenderer<Picker, global::Android.Widget.EditText>
    {
        public PickerRenderer(Context context) : base(context)
        {
        }

        protected override global::Android.Widget.EditText CreateNativeControl() => new global::Android.Widget.EditText(Context);
    }

    public abstract class DatePickerRendererBase<TControl> : ViewRenderer<DatePicker, TControl> where TControl : AView
    {
        protected DatePickerRendererBase(Context context) : base(context)
        {
        }

        protected abstract global::Android.Widget.EditText EditText { get; }

        protected override void OnElementChanged(ElementChangedEventArgs<DatePicker> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
                UpdateTextColor();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == DatePicker.TextColorProperty.PropertyName)
                UpdateTextColor();
            base.OnElementPropertyChanged(sender, e);
        }

        protected abstract void UpdateTextColor();
    }

    public abstract class TimePickerRendererBase<TControl> : ViewRenderer<TimePicker, TControl> where TControl : AView
    {
        protected TimePickerRendererBase(Context context) : base(context)
        {
        }

        protected abstract global::Android.Widget.EditText EditText { get; }

        protected override void OnElementChanged(ElementChangedEventArgs<TimePicker> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
                UpdateTextColor();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == TimePicker.TextColorProperty.PropertyName)
                UpdateTextColor();
            base.OnElementPropertyChanged(sender, e);
        }

        protected abstract void UpdateTextColor();
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    public abstract class PickerRendererBase<TControl> : ViewRenderer<Picker, TControl> where TControl : AView
    {
        protected PickerRendererBase(Context context) : base(context)
        {
        }

        protected abstract global::Android.Widget.EditText EditText { get; }

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
                UpdateTextColor();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == Picker.TextColorProperty.PropertyName)
                UpdateTextColor();
            base.OnElementPropertyChanged(sender, e);
        }

        protected abstract void UpdateTextColor();
    }

    /// <summary>A navigation page with its toolbar (content insets 16 dp at each end, as the AppCompat default).</summary>
    public class NavigationPageRenderer : VisualElementRenderer<NavigationPage>
    {
        private AndroidX.AppCompat.Widget.Toolbar _toolbar;

        public NavigationPageRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<NavigationPage> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null || _toolbar != null)
                return;
            // This stub only adds a toolbar to the view. Xamarin.Forms' renderer also builds and
            // switches the views of the pages on the navigation stack.
            _toolbar = new AndroidX.AppCompat.Widget.Toolbar(Context);
            _toolbar.SetContentInsetsAbsolute((int)Context.ToPixels(16), (int)Context.ToPixels(16));
            AddView(_toolbar);
        }
    }
}

namespace Xamarin.Forms.Platform.Android.FastRenderers
{
    public class FrameRenderer : AndroidX.CardView.Widget.CardView, IVisualElementRenderer, IEffectControlProvider
    {
        private readonly RendererHelper helper;
        private Frame element;

        public FrameRenderer(Context context) : base(context) => helper = new RendererHelper(this, OnElementPropertyChanged);

        protected Frame Element
        {
            get => element;
            set
            {
                if (element == value)
                    return;
                Frame oldElement = element;
                element = value;
                OnElementChanged(new ElementChangedEventArgs<Frame>(oldElement, element));
                helper.SetElement(element, this);
            }
        }

        VisualElement IVisualElementRenderer.Element => Element;

        AView IVisualElementRenderer.View => this;

        void IVisualElementRenderer.SetElement(VisualElement element) => Element = (Frame)element;

        /// <summary>
        /// Empty here, so the card shows none of the frame's properties. Xamarin.Forms' frame
        /// renderer applies the frame's background, corner radius, border and shadow when the
        /// element changes.
        /// </summary>
        protected virtual void OnElementChanged(ElementChangedEventArgs<Frame> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        void IEffectControlProvider.RegisterEffect(Effect effect)
        {
            if (effect is PlatformEffect platformEffect)
                platformEffect.SetContainer(this);
        }
    }
}
