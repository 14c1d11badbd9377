using System.Linq;
using Autofac;
using FFImageLoading.Svg.Forms;
using Gallelio.InspectR.Converters;
using Gallelio.InspectR.Effects;
using Gallelio.InspectR.UI.Dialogs;
using Gallelio.InspectR.Utility;
using Gallelio.InspectR.Utility.UI.Controls;
using Gallelio.InspectR.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Gallelio.InspectR.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage, IApplicationEventHandler
    {
        private LoginPage Self;
        private ScrollView ScrollView;
        private StackLayout MainStack;
        private Frame LoginFrame;
        private Entry Username;
        private Entry Password;
        private Frame UnavailableFrame;
        private Button LoginButton;

        public void HandleApplicationEvent(ApplicationEventContext context)
        {
            switch (context.Event)
            {
                case ApplicationEvent.SessionEnded:
                    // A session ending while this page is loaded runs the view model's log-out
                    // command. ViewModel is assumed to be set by this point.
                    ViewModel!.LogOutCommand.Execute(null);
                    break;
            }
        }

        private void InitializeComponent()
        {
            Self = this;

            Resources = new ResourceDictionary
            {
                { "OpacityConverter", new BooleanSelectorConverter<double> { ValueWhenFalse = 0d, ValueWhenTrue = 1d } },
                { "BiometricIconConverter", new BooleanSelectorConverter<string> { ValueWhenFalse = "\uDB80\uDE37", ValueWhenTrue = "\uDB83\uDC7B" } },
                {
                    "BiometricTooltipConverter", new BooleanSelectorConverter<string>
                    {
                        ValueWhenFalse = "Sign in with biometrics",
                        ValueWhenTrue = Device.RuntimePlatform == Device.iOS ? "Sign in with Face ID" : "Sign in with face recognition"
                    }
                }
            };

            Visual = VisualMarker.Material;
            NavigationPage.SetHasNavigationBar(this, false);
            SetValue(NavBar.ColorProperty, FindResource<Color>("ThemePrimary"));
            Padding = new Thickness(0);

            var background = new Image
            {
                Aspect = Aspect.AspectFill,
                Source = "background.jpg"
            };
            AbsoluteLayout.SetLayoutBounds(background, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(background, AbsoluteLayoutFlags.All);

            var logo = new SvgCachedImage
            {
                HorizontalOptions = LayoutOptions.Center,
                Source = "MillenniumLogoText.svg",
                WidthRequest = 300,
                Margin = new Thickness(0, 80, 0, 0)
            };

            // Sign-in form
            var signInTitle = new Label
            {
                Text = "Sign In",
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.White,
                FontSize = 26
            };

            var signInHint = new Label
            {
                Text = "Use your MAPS credentials.",
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, -5, 0, 10),
                TextColor = Color.White,
                FontSize = 16
            };

            Username = new Entry
            {
                Placeholder = "Username",
                PlaceholderColor = Color.FromHex("#33FFFFFF"),
                Keyboard = Keyboard.Email,
                TextColor = Color.White,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Entry)),
                ReturnType = ReturnType.Next,
                BackgroundColor = FindResource<Color>("ThemePrimary")
            };
            Username.SetBinding(Entry.TextProperty, "Username");
            Username.SetValue(AutoFill.TypeProperty, AutofillContentType.Username);
            AbsoluteLayout.SetLayoutBounds(Username, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(Username, AbsoluteLayoutFlags.All);
            Username.TextChanged += OnInputChanged;

            var biometricButton = new IconButton
            {
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.White
            };
            biometricButton.SetBinding(VisualElement.OpacityProperty, new Binding("BiometricAuthAvailable", converter: FindResource<IValueConverter>("OpacityConverter")));
            biometricButton.SetBinding(IconButton.IconProperty, new Binding("BiometricAuthIsFacialRecognition", converter: FindResource<IValueConverter>("BiometricIconConverter")));
            biometricButton.SetValue(IconButton.IconSizeProperty, 32d);
            biometricButton.SetBinding(Tooltip.TooltipTextProperty, new Binding("BiometricAuthIsFacialRecognition", converter: FindResource<IValueConverter>("BiometricTooltipConverter")));
            AbsoluteLayout.SetLayoutBounds(biometricButton, new Rectangle(1, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(biometricButton, AbsoluteLayoutFlags.PositionProportional);
            biometricButton.Clicked += OnFingerprintButtonClicked;

            var usernameRow = new AbsoluteLayout
            {
                Children = { Username, biometricButton }
            };

            Password = new Entry
            {
                Placeholder = "Password",
                PlaceholderColor = Color.FromHex("#33FFFFFF"),
                IsPassword = true,
                TextColor = Color.White,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Entry)),
                ReturnType = ReturnType.Done,
                BackgroundColor = FindResource<Color>("ThemePrimary")
            };
            Password.SetBinding(Entry.TextProperty, "Password");
            Password.SetValue(AutoFill.TypeProperty, AutofillContentType.Password);
            Password.TextChanged += OnInputChanged;

            var forgotPasswordButton = new FlatButton
            {
                CornerRadius = 0,
                Text = "Problems signing in?",
                TextColor = Color.White,
                ImageSource = CreateIcon("\uDB80\uDF3F")
            };
            forgotPasswordButton.Clicked += OnForgotPasswordClicked;

            LoginFrame = CreateOverlayFrame(new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    signInTitle,
                    signInHint,
                    usernameRow,
                    Password,
                    forgotPasswordButton,
                    CreateHelpAndSupportButton(),
                    CreateVersionRow()
                }
            });
            LoginFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("AppUnavailable", converter: FindResource<IValueConverter>("InvertConverter")));

            // Service unavailable notice
            var unavailableTitle = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.White,
                FontSize = 26
            };
            unavailableTitle.SetBinding(Label.TextProperty, "UnavailableTitle");

            var unavailableMessage = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 4, 0, 12),
                TextColor = Color.White,
                FontSize = 16
            };
            unavailableMessage.SetBinding(Label.TextProperty, "UnavailableMessage");

            var unavailableActionButton = new FlatButton
            {
                CornerRadius = 0,
                TextColor = Color.White,
                ImageSource = CreateIcon("\uDB81\uDC93")
            };
            unavailableActionButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("UnavailableAction", converter: FindResource<IValueConverter>("NotNullConverter")));
            unavailableActionButton.SetBinding(Button.TextProperty, "UnavailableAction.ActionText");
            unavailableActionButton.SetBinding(Button.CommandProperty, "UnavailableAction.Command");
            unavailableActionButton.SetBinding(Button.CommandParameterProperty, "UnavailableAction.CommandParameter");

            UnavailableFrame = CreateOverlayFrame(new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    unavailableTitle,
                    unavailableMessage,
                    unavailableActionButton,
                    CreateHelpAndSupportButton(),
                    CreateVersionRow()
                }
            });
            UnavailableFrame.SetBinding(VisualElement.IsVisibleProperty, "AppUnavailable");

            LoginButton = new Button
            {
                Text = "Sign In",
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Button)),
                BackgroundColor = Color.FromHex("#51688F"),
                HeightRequest = 60,
                Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(10, 20, 10, 0) : new Thickness(0, 20, 0, 0),
                CornerRadius = Device.RuntimePlatform == Device.iOS ? 8 : 0
            };
            LoginButton.SetBinding(VisualElement.IsEnabledProperty, "CanLogIn");
            LoginButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("AppUnavailable", converter: FindResource<IValueConverter>("InvertConverter")));
            LoginButton.Clicked += OnLoginButtonClicked;

            MainStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 10,
                Children = { logo, LoginFrame, UnavailableFrame, LoginButton }
            };

            ScrollView = new ScrollView
            {
                Content = MainStack
            };
            AbsoluteLayout.SetLayoutBounds(ScrollView, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(ScrollView, AbsoluteLayoutFlags.All);

            Content = new AbsoluteLayout
            {
                Children = { background, ScrollView }
            };
        }

        private T FindResource<T>(string key)
        {
            // Looks in the page's own dictionary first, then the application's, so a page-level
            // key wins over an app-wide one with the same name. A missing key returns default, for
            // example Color.Default or null, instead of throwing.
            if (Resources.TryGetValue(key, out var value) || Application.Current.Resources.TryGetValue(key, out value))
                return (T)value;
            return default;
        }

        /// <summary>
        /// The sign-in form and the unavailable notice share this frame style, and AppUnavailable
        /// shows exactly one of them at a time.
        /// </summary>
        private static Frame CreateOverlayFrame(View content)
        {
            return new Frame
            {
                BackgroundColor = Color.FromHex("#BF043055"),
                Margin = new Thickness(10),
                HasShadow = false,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Content = content
            };
        }

        private FontImageSource CreateIcon(string glyph)
        {
            return new FontImageSource
            {
                FontFamily = FindResource<string>("MaterialIconFont"),
                Glyph = glyph,
                Color = Color.White,
                Size = 20
            };
        }

        /// <summary>
        /// Each call builds a new button, because a view can have only one parent and both frames
        /// need their own copy.
        /// </summary>
        private FlatButton CreateHelpAndSupportButton()
        {
            var button = new FlatButton
            {
                CornerRadius = 0,
                Text = "Help & Support",
                TextColor = Color.White,
                ImageSource = CreateIcon("\uDB80\uDED7")
            };
            button.Clicked += OnHelpAndSupportClicked;
            return button;
        }

        /// <summary>
        /// The negative bottom margin pulls the row 10 units into the frame's padding.
        /// </summary>
        private StackLayout CreateVersionRow()
        {
            var versionLabel = new Label
            {
                TextColor = Color.FromHex("#55FFFFFF"),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center
            };
            // The source is the page itself, not the BindingContext, so AppVersionString and
            // EnvironmentString are looked up on LoginPage.
            versionLabel.SetBinding(Label.TextProperty, new Binding("AppVersionString", source: this));

            var environmentLabel = new Label
            {
                TextColor = Color.FromHex("#55FFFFFF"),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            environmentLabel.SetBinding(Label.TextProperty, new Binding("EnvironmentString", source: this));

            return new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 0, 0, -10),
                Children = { versionLabel, environmentLabel }
            };
        }
    }
}
