namespace Gallelio.InspectR.UI.Pages {
    using System;
    using Gallelio.InspectR.Extensions.Xaml;
    using Gallelio.InspectR.Utility.UI.Controls;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;
    using Xamarin.Forms.Xaml;
    
    
    public partial class Flyout : ContentPage, IDisposable {
        private sealed partial class DrawerItemTemplate {
            internal object LoadDataTemplate() {
                var frame = new RippleFrame();
                var titleLabel = new Label();
                var nameScope = new NameScope();
                // Each frame gets its own name scope so "DrawerItemLabel" is unique per instance
                // rather than clashing across repeated items.
                NameScope.SetNameScope(frame, nameScope);
                ((INameScope)nameScope).RegisterName("DrawerItemLabel", titleLabel);
                if (titleLabel.StyleId == null) {
                    titleLabel.StyleId = "DrawerItemLabel";
                }

                // Corner radius, padding and margin all derive from IsFullWidth through converters
                // looked up once when the template loads; a missing converter key throws
                // ArgumentException here, not at binding time.
                frame.SetBinding(Frame.CornerRadiusProperty, new Binding("IsFullWidth", converter: (IValueConverter)FindResource("DrawerItemCornerRadiusConverter")));
                frame.SetBinding(Layout.PaddingProperty, new Binding("IsFullWidth", converter: (IValueConverter)FindResource("DrawerItemPaddingConverter")));
                frame.SetBinding(View.MarginProperty, new Binding("IsFullWidth", converter: (IValueConverter)FindResource("DrawerItemMarginConverter")));
                frame.HeightRequest = 48.0;
                frame.BackgroundColor = Color.Transparent;

                // The trigger compares against the string "True"; the bound IsSelected value is
                // converted to that string for the match.
                var selectedFrameTrigger = new DataTrigger(typeof(RippleFrame)) {
                    Binding = new Binding("IsSelected"),
                    Value = "True"
                };
                // The highlight is the theme accent at 12% alpha, giving a faint tint behind the
                // selected entry.
                var accentColor = new ColorExtension();
                accentColor.SetValue(ColorExtension.AlphaProperty, 0.12);
                accentColor.BaseColor = (Color)FindResource("ThemeAccent");
                selectedFrameTrigger.Setters.Add(new Setter {
                    Property = VisualElement.BackgroundColorProperty,
                    Value = ((IMarkupExtension<BindingBase>)accentColor).ProvideValue(null)
                });
                frame.Triggers.Add(selectedFrameTrigger);

                var tapGesture = new TapGestureRecognizer();
                // The command comes from the page, not the item, and the item itself is passed as
                // the parameter so one page command serves every entry.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("DrawerItemCommand", source: FindReference("Page")));
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                frame.GestureRecognizers.Add(tapGesture);

                var content = new StackLayout {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(16.0, 0.0, 12.0, 0.0),
                    VerticalOptions = LayoutOptions.Center,
                    Spacing = 32.0
                };

                var icon = new Image {
                    VerticalOptions = LayoutOptions.Center
                };
                var iconSource = new FontImageSource {
                    FontFamily = (string)FindResource("MaterialIconFont")
                };
                iconSource.SetBinding(FontImageSource.GlyphProperty, new Binding("Icon"));
                // The icon colour follows the title label's TextColor, so the selected-state
                // trigger on the label recolours the icon as well without a trigger of its own.
                iconSource.SetBinding(FontImageSource.ColorProperty, new Binding("TextColor", source: titleLabel));
                iconSource.Size = 24.0;
                icon.Source = iconSource;
                content.Children.Add(icon);

                titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
                titleLabel.SetBinding(Label.TextColorProperty, ThemeColor("ThemeTextSecondary"));
                titleLabel.FontSize = 16.0;
                titleLabel.VerticalOptions = LayoutOptions.Center;
                var selectedTitleTrigger = new DataTrigger(typeof(Label)) {
                    Binding = new Binding("IsSelected"),
                    Value = "True"
                };
                selectedTitleTrigger.Setters.Add(new Setter {
                    Property = Label.TextColorProperty,
                    Value = ThemeColor("ThemeDependentAccent")
                });
                titleLabel.Triggers.Add(selectedTitleTrigger);
                content.Children.Add(titleLabel);

                var countLabel = new Label();
                // The counter binds through the item's Page property, so the count reflects the
                // target page rather than the item.
                countLabel.SetBinding(Label.TextProperty, new Binding("Page.DrawerItemCount"));
                countLabel.SetBinding(Label.TextColorProperty, ThemeColor("ThemeTextSecondary"));
                countLabel.FontSize = 12.0;
                // FallbackValue "False" hides the counter when the Page path cannot be resolved.
                countLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Page.HasDrawerItemCount") { FallbackValue = "False" });
                countLabel.VerticalOptions = LayoutOptions.Center;
                // EndAndExpand pushes the counter to the right edge of the row after icon and
                // title.
                countLabel.HorizontalOptions = LayoutOptions.EndAndExpand;
                var selectedCountTrigger = new DataTrigger(typeof(Label)) {
                    Binding = new Binding("IsSelected"),
                    Value = "True"
                };
                selectedCountTrigger.Setters.Add(new Setter {
                    Property = Label.TextColorProperty,
                    Value = ThemeColor("ThemeDependentAccent")
                });
                countLabel.Triggers.Add(selectedCountTrigger);
                content.Children.Add(countLabel);

                frame.Content = content;
                return frame;
            }

            /// <summary>
            /// Turns a theme key into a binding so colours update when the theme changes instead of
            /// being fixed at load.
            /// </summary>
            private static BindingBase ThemeColor(string key) {
                var extension = new ThemeColorExtension {
                    Key = key
                };
                return ((IMarkupExtension<BindingBase>)extension).ProvideValue(null);
            }

            /// <summary>
            /// Searches parentValues in order, so the first element or dictionary holding the key
            /// wins, and application resources are only consulted when none of them has it.
            /// </summary>
            private object FindResource(string key) {
                object resource;
                foreach (var value in parentValues) {
                    if (value is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out resource)) {
                        return resource;
                    }
                    if (value is ResourceDictionary dictionary && dictionary.TryGetValue(key, out resource)) {
                        return resource;
                    }
                }
                var application = Application.Current;
                if (application != null && application.Resources != null && application.Resources.TryGetValue(key, out resource)) {
                    return resource;
                }
                throw new ArgumentException($"StaticResource not found for key {key}");
            }

            /// <summary>
            /// Resolves a x:Reference-style name through the name scopes of parentValues; the first
            /// match wins and no match throws, so the template can only load where a "Page" is
            /// registered.
            /// </summary>
            private object FindReference(string name) {
                foreach (var value in parentValues) {
                    if (value is BindableObject bindable) {
                        var found = NameScope.GetNameScope(bindable)?.FindByName(name);
                        if (found != null) {
                            return found;
                        }
                    }
                }
                throw new ArgumentException($"Can not find the object referenced by {name}");
            }
        }
    }
}
