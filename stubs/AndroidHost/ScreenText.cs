// Stands in for the phone's display, read as text: the page on top (title, menu button, toolbar items, each visible
// element with its kind, x:Name, AutomationId, text and value), then the dialogs open over it.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace AndroidHost
{
    /// <summary>
    /// Renders the page on top as indented text and gives the finger its lookups of what the screen
    /// shows. Of writes a heading with the title, or the page's type name when the title is empty,
    /// then the bar items: the menu button only while the holding flyout is closed, then the
    /// toolbar items of the page and each page above it. After that come the element tree, the
    /// extra lines and FormsScreen's dialogs. Visible and Describe both drop a hidden element
    /// together with everything below it. Line skips containers that take no tap, empty labels and
    /// BoxViews, and the children of a skipped element stay at its depth.
    /// </summary>
    internal static class ScreenText
    {
        /// <summary>Stands for the flyout's menu button in the navigation bar.</summary>
        public static readonly object MenuButton = "Menu";

        public static string Of(Page page, IEnumerable<string> extraLines)
        {
            var text = new StringBuilder();
            if (page == null)
                return text.AppendLine("(nothing on screen)").ToString();
            text.AppendLine($"== {(string.IsNullOrEmpty(page.Title) ? page.GetType().Name : page.Title)} ==");
            foreach (object item in BarItems(page))
                text.AppendLine(item == MenuButton ? "Menu" : Line((ToolbarItem)item));
            Describe(page, 0, text);
            foreach (string line in extraLines)
                text.AppendLine(line);
            foreach (ScreenDialog dialog in FormsScreen.Dialogs)
                text.AppendLine($"[{(dialog.IsPrompt ? "prompt" : "dialog")}] {dialog.Title}{(dialog.Message == null ? "" : $": {dialog.Message}")}"
                    + (dialog.IsPrompt ? $" (placeholder \"{dialog.Placeholder}\", text \"{dialog.Text}\")" : "")
                    + string.Concat(dialog.Buttons.Select(button => $" [{button}]")));
            return text.ToString();
        }

        /// <summary>The menu button, when a flyout page holds the page, and the toolbar items of the page and the pages holding it.</summary>
        public static IEnumerable<object> BarItems(Page page)
        {
            var items = new List<object>();
            if (FlyoutHolding(page)?.IsPresented == false)
                items.Add(MenuButton);
            for (Page p = page; p != null; p = p.Parent as Page)
                items.AddRange(p.ToolbarItems);
            return items;
        }

        /// <summary>The flyout page whose detail holds the page, if any.</summary>
        public static FlyoutPage FlyoutHolding(Page page)
        {
            for (Page p = page; p != null; p = p.Parent as Page)
                if (p.Parent is FlyoutPage flyoutPage && flyoutPage.Detail == p)
                    return flyoutPage;
            return null;
        }

        /// <summary>The visible elements of an element, in screen order.</summary>
        public static IEnumerable<Element> Visible(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                yield break;
            yield return element;
            foreach (Element child in FormsScreen.ChildrenOf(element))
                foreach (Element shown in Visible(child))
                    yield return shown;
        }

        public static string TextOf(Element element) => element switch
        {
            Label label => label.FormattedText?.ToString() ?? label.Text,
            // A button drawn as an icon alone reads as its glyph.
            Button button => string.IsNullOrEmpty(button.Text) && button.ImageSource is FontImageSource icon ? icon.Glyph : button.Text,
            Entry entry => entry.Placeholder,
            Editor editor => editor.Placeholder,
            SearchBar searchBar => searchBar.Placeholder,
            Picker picker => picker.Title,
            TextCell cell => cell.Text,
            SwitchCell cell => cell.Text,
            EntryCell cell => cell.Label,
            MenuItem item => item.Text,
            _ => null
        };

        private static string ValueOf(Element element) => element switch
        {
            Entry entry when entry.IsPassword => new string('*', entry.Text?.Length ?? 0),
            InputView input => input.Text ?? "",
            Switch toggle => toggle.IsToggled ? "on" : "off",
            CheckBox checkBox => checkBox.IsChecked ? "checked" : "unchecked",
            Picker picker => picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : picker.SelectedItem?.ToString() ?? "",
            DatePicker datePicker => datePicker.Date.ToString(datePicker.Format),
            TimePicker timePicker => timePicker.Time.ToString(),
            Slider slider => slider.Value.ToString(),
            Stepper stepper => stepper.Value.ToString(),
            ProgressBar progressBar => progressBar.Progress.ToString("P0"),
            ActivityIndicator indicator => indicator.IsRunning ? "running" : null,
            Image image => image.Source is FileImageSource file ? file.File : image.Source is UriImageSource uri ? uri.Uri?.ToString() : null,
            TextCell cell => cell.Detail,
            SwitchCell cell => cell.On ? "on" : "off",
            EntryCell cell => cell.Text ?? "",
            _ => null
        };

        public static bool IsTappable(Element element) =>
            element is Button || element is ImageButton || element is Switch || element is CheckBox || element is Cell || element is MenuItem
            || element is View view && (view.GestureRecognizers.OfType<TapGestureRecognizer>().Any()
                || view.Parent is SelectableItemsView items && items.SelectionMode != SelectionMode.None);

        public static string Line(Element element)
        {
            string text = TextOf(element), value = ValueOf(element);
            bool container = element is Layout || element is ContentView || element is ScrollView || element is Page || element is ViewCell
                || element is Frame || element is RefreshView;
            if (container ? !IsTappable(element) : element is Label && string.IsNullOrEmpty(text) || element is BoxView)
                return null;
            var line = new StringBuilder(element.GetType().Name);
            if (!string.IsNullOrEmpty(element.StyleId))
                line.Append(" #").Append(element.StyleId);
            if (!string.IsNullOrEmpty(element.AutomationId) && element.AutomationId != element.StyleId)
                line.Append(" @").Append(element.AutomationId);
            if (!string.IsNullOrEmpty(text))
                line.Append(" \"").Append(text).Append('"');
            if (value != null)
                line.Append(" = ").Append(value);
            if (element is VisualElement visual && !visual.IsEnabled || element is MenuItem item && !item.IsEnabled)
                line.Append(" (disabled)");
            return line.ToString();
        }

        private static void Describe(Element element, int depth, StringBuilder text)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            string line = Line(element);
            if (line != null)
                text.Append(' ', depth * 2).AppendLine(line);
            foreach (Element child in FormsScreen.ChildrenOf(element))
                Describe(child, line != null ? depth + 1 : depth, text);
        }
    }
}
