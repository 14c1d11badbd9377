using System.Reflection;
using Gallelio.InspectR.Extensions.Xaml;
using Gallelio.InspectR.Utility.UI.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Internals;

namespace Gallelio.InspectR.UI.Pages
{
    public partial class PhotoDetailsPage : ContentPage, Gallelio.InspectR.Utility.UI.IPushedPopped
    {
        private sealed partial class LabelItemTemplate
        {
            /// <summary>
            /// Builds one row by hand: a 48-high ripple frame that turns to the theme accent when
            /// the item is Selected.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var cell = new ViewCell();
                var nameScope = new NameScope();
                NameScope.SetNameScope(cell, nameScope);

                var frame = new RippleFrame
                {
                    Padding = new Thickness(0),
                    CornerRadius = 0f,
                    HasShadow = false,
                    BackgroundColor = Color.Transparent,
                    HeightRequest = 48
                };

                var frameSelectedTrigger = new DataTrigger(typeof(RippleFrame))
                {
                    Binding = new Binding("Selected"),
                    Value = "True"
                };
                var accentSetter = new Setter { Property = VisualElement.BackgroundColorProperty };
                // The resource is looked up once when the template is loaded, not per item, and
                // the trigger, frame and cell are passed so the lookup climbs from the setter
                // outward.
                accentSetter.Value = ((IMarkupExtension)new StaticResourceExtension { Key = "ThemeAccent" })
                    .ProvideValue(CreateServiceProvider(nameScope, typeof(Setter).GetRuntimeProperty("Value"), accentSetter, frameSelectedTrigger, frame, cell));
                frameSelectedTrigger.Setters.Add(accentSetter);
                frame.Triggers.Add(frameSelectedTrigger);

                var tapGesture = new TapGestureRecognizer();
                // Self is found through the name scope and parent chain, which is how a row inside
                // the list reaches the page's LabelItemTappedCommand instead of the item's own
                // binding context.
                var pageReference = ((IMarkupExtension)new ReferenceExtension { Name = "Self" })
                    .ProvideValue(CreateServiceProvider(nameScope, typeof(BindingExtension).GetRuntimeProperty("Source"), tapGesture, frame, cell));
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("LabelItemTappedCommand", source: pageReference));
                // The whole bound item is passed to the command, not just its Value, so the
                // command also receives the Selected flag.
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                frame.GestureRecognizers.Add(tapGesture);

                var layout = new StackLayout
                {
                    Padding = new Thickness(8, 4, 8, 4),
                    Spacing = 0
                };

                var nameLabel = new Label();
                // FallbackValue shows when Value.Name can't be resolved, for example a row whose
                // Value is null, so an empty entry still reads as a label.
                nameLabel.SetBinding(Label.TextProperty, new Binding("Value.Name") { FallbackValue = "No Label" });
                var primaryColor = ((IMarkupExtension<BindingBase>)new ThemeColorExtension { Key = "ThemeTextPrimary" })
                    .ProvideValue(CreateServiceProvider(nameScope, Label.TextColorProperty, nameLabel, layout, frame, cell));
                nameLabel.SetBinding(Label.TextColorProperty, primaryColor);
                nameLabel.FontSize = 16;
                nameLabel.FontAttributes = FontAttributes.Bold;
                var nameSelectedTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("Selected"),
                    Value = "True"
                };
                nameSelectedTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.White });
                nameLabel.Triggers.Add(nameSelectedTrigger);
                layout.Children.Add(nameLabel);

                var groupLabel = new Label();
                // The same null-Value row reads as the remove action, so the two fallbacks
                // together describe that entry.
                groupLabel.SetBinding(Label.TextProperty, new Binding("Value.GroupName") { FallbackValue = "Remove photo label" });
                var secondaryColor = new ColorExtension();
                // The secondary theme color is shown at half alpha, such as a full-strength gray
                // drawn at 0.5 opacity.
                secondaryColor.SetValue(ColorExtension.AlphaProperty, 0.5);
                var secondaryResource = ((IMarkupExtension)new StaticResourceExtension { Key = "ThemeTextSecondary" })
                    .ProvideValue(CreateServiceProvider(nameScope, typeof(BindingExtension).GetRuntimeProperty("Source"), secondaryColor, groupLabel, layout, frame, cell));
                secondaryColor.SetBinding(ColorExtension.BaseColorProperty, new Binding("Value", source: secondaryResource));
                var groupColor = ((IMarkupExtension<BindingBase>)secondaryColor)
                    .ProvideValue(CreateServiceProvider(nameScope, Label.TextColorProperty, groupLabel, layout, frame, cell));
                groupLabel.SetBinding(Label.TextColorProperty, groupColor);
                groupLabel.FontSize = 12;
                var groupSelectedTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("Selected"),
                    Value = "True"
                };
                // Selected group text stays translucent white over the accent, keeping it weaker
                // than the white name above it.
                groupSelectedTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.FromHex("#88ffffff") });
                groupLabel.Triggers.Add(groupSelectedTrigger);
                layout.Children.Add(groupLabel);

                frame.Content = layout;
                cell.View = frame;
                return cell;
            }

            private XamlServiceProvider CreateServiceProvider(NameScope nameScope, object targetProperty, params object[] targets)
            {
                // Each target comes first, innermost object first, followed by parentValues, so
                // the markup extensions see the same object-and-parents chain that XAML loading
                // would hand them; dropping parentValues would stop StaticResource and x:Reference
                // from searching past the cell.
                var objectAndParents = new object[targets.Length + parentValues.Length];
                targets.CopyTo(objectAndParents, 0);
                parentValues.CopyTo(objectAndParents, targets.Length);

                var valueTargetProvider = new SimpleValueTargetProvider(objectAndParents, targetProperty, nameScope);
                var serviceProvider = new XamlServiceProvider();
                serviceProvider.Add(typeof(IProvideValueTarget), valueTargetProvider);
                serviceProvider.Add(typeof(IReferenceProvider), valueTargetProvider);
                return serviceProvider;
            }
        }
    }
}
