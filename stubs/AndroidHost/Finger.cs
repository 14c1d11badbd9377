// Stands in for the user's finger on the phone's screen: taps, long presses, typing, the back key and the answers
// given to dialogs, delivered to the elements of the page on top as Android's views deliver them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Android.Content;
using Android.Hardware;
using Android.Views.InputMethods;

namespace AndroidHost
{
    internal static class Finger
    {
        /// <summary>The elements on screen whose x:Name, AutomationId or text is the one given (case ignored), in screen order.</summary>
        public static IEnumerable<object> Find(Page page, string target)
        {
            bool matches(string s) => string.Equals(s, target, StringComparison.OrdinalIgnoreCase);
            return ScreenText.BarItems(page).Where(item => item == ScreenText.MenuButton ? matches("Menu") : matches(((ToolbarItem)item).Text))
                // A switch has no text of its own: the eye finds it by the text in its row.
                .Concat(ScreenText.Visible(page).Where(e => e is Switch && e.Parent is Layout row && ScreenText.Visible(row).Any(l => matches(ScreenText.TextOf(l)))))
                .Concat(ScreenText.Visible(page).Where(e => matches(e.StyleId) || matches(e.AutomationId) || matches(ScreenText.TextOf(e))));
        }

        /// <summary>A touch goes to the element under the finger, or the first element holding it that reacts to touches.</summary>
        private static Element Receiver(object found, Func<Element, bool> reacts)
        {
            for (Element element = found as Element; element != null && !(element is Page); element = element.Parent)
                if (reacts(element))
                    return element;
            return null;
        }

        /// <summary>Whether an element is drawn over another: below the layout holding both, its branch comes later and lies
        /// over the other's area (both in an absolute layout, or in the same cell of a grid).</summary>
        private static bool DrawnOver(Element over, Element under)
        {
            var underAndHolders = new List<Element>();
            for (Element element = under; element != null; element = element.Parent)
                underAndHolders.Add(element);
            Element branch = over;
            while (branch.Parent != null && !underAndHolders.Contains(branch.Parent))
                branch = branch.Parent;
            if (branch.Parent == null)
                return false;
            Element other = underAndHolders[underAndHolders.IndexOf(branch.Parent) - 1];
            return branch.Parent is AbsoluteLayout
                || branch.Parent is Grid && Grid.GetRow(branch) == Grid.GetRow(other) && Grid.GetColumn(branch) == Grid.GetColumn(other);
        }

        public static string Tap(Page page, string target)
        {
            bool reacts(Element e) => ScreenText.IsTappable(e) || e is InputView;
            List<object> reached = Find(page, target).Where(f => f == ScreenText.MenuButton || Receiver(f, reacts) != null).ToList();
            // Of the same text shown twice, the one drawn over the other is the one the finger meets.
            object found = reached.FirstOrDefault();
            foreach (object next in reached.Skip(1))
                if (next is Element over && found is Element under && DrawnOver(over, under))
                    found = next;
            if (found == ScreenText.MenuButton)
            {
                ScreenText.FlyoutHolding(page).IsPresented = true;
                return null;
            }
            if (found == null)
                return Find(page, target).Any() ? $"'{target}' does not react to a tap" : $"no '{target}' on screen";
            for (Element element = (Element)found; element != null; element = element.Parent)
            {
                if (element is VisualElement visual && !visual.IsEnabled || element is MenuItem disabled && !disabled.IsEnabled)
                    return $"'{target}' is disabled";
                if (!reacts(element))
                    continue;
                switch (element)
                {
                    case MenuItem item:
                        ((IMenuItemController)item).Activate();
                        return null;
                    case IButtonController button:
                        button.SendClicked();
                        return null;
                    case Switch toggle:
                        toggle.IsToggled = !toggle.IsToggled;
                        return null;
                    case CheckBox checkBox:
                        checkBox.IsChecked = !checkBox.IsChecked;
                        return null;
                    case SwitchCell switchCell:
                        switchCell.On = !switchCell.On;
                        return null;
                    case Cell cell when cell.Parent is ListView list:
                        list.NotifyRowTapped(((ITemplatedItemsView<Cell>)list).TemplatedItems.IndexOf(cell), cell);
                        return null;
                    case Cell cell:
                        typeof(Cell).GetMethod("OnTapped", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(cell, null);
                        return null;
                    case View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                        foreach (TapGestureRecognizer tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                            tap.SendTapped(view);
                        return null;
                    case View view when view.Parent is SelectableItemsView items && items.SelectionMode != SelectionMode.None:
                        if (items.SelectionMode == SelectionMode.Single)
                            items.SelectedItem = view.BindingContext;
                        else if (!items.SelectedItems.Remove(view.BindingContext))
                            items.SelectedItems.Add(view.BindingContext);
                        return null;
                    case InputView input:
                        input.Focus();
                        return null;
                }
            }
            return null;
        }

        /// <summary>Pulls a list down: the refresh view or pull-to-refresh list holding the element (without a name: the first on screen) refreshes.</summary>
        public static string Pull(Page page, string target)
        {
            bool reacts(Element e) => e is RefreshView view && view.IsEnabled || e is ListView list && list.IsPullToRefreshEnabled && list.IsEnabled;
            Element pulled = target.Length == 0 ? ScreenText.Visible(page).FirstOrDefault(reacts)
                : Find(page, target).Select(found => Receiver(found, reacts)).FirstOrDefault(holder => holder != null);
            switch (pulled)
            {
                case RefreshView refreshView:
                    refreshView.IsRefreshing = true;
                    return null;
                case ListView list:
                    list.IsRefreshing = true;
                    ((IListViewController)list).SendRefreshing();
                    return null;
                default:
                    return $"nothing on screen to pull down{(target.Length == 0 ? "" : $" at '{target}'")}";
            }
        }

        public static string Type(Page page, string target, string text)
        {
            bool matches(string s) => string.Equals(s, target, StringComparison.OrdinalIgnoreCase);
            Element field = ScreenText.Visible(page).FirstOrDefault(e => (e is InputView || e is EntryCell || e is Picker)
                && (matches(e.StyleId) || matches(e.AutomationId) || matches(ScreenText.TextOf(e))));
            switch (field)
            {
                case null:
                    return $"no field '{target}' on screen";
                case VisualElement visual when !visual.IsEnabled || visual is InputView { IsReadOnly: true }:
                    return $"'{target}' is disabled";
                case InputView input:
                    input.Focus();
                    // Touching the field focuses its view and brings up the soft keyboard.
                    Android.Views.View view = Platform.GetRenderer(input).View;
                    view.RequestFocus();
                    ((InputMethodManager)FormsScreen.Context.GetSystemService(Context.InputMethodService)).ShowSoftInput(view, ShowFlags.Implicit);
                    input.Text = input.MaxLength >= 0 && text.Length > input.MaxLength ? text.Substring(0, input.MaxLength) : text;
                    return null;
                // A picker's list dialog: the item touched is chosen.
                case Picker picker:
                    int index = picker.Items.IndexOf(text);
                    if (index < 0)
                        return $"no item '{text}' in '{target}' ({string.Join(", ", picker.Items)})";
                    picker.SelectedIndex = index;
                    return null;
                default:
                    ((EntryCell)field).Text = text;
                    return null;
            }
        }

        /// <summary>Holds the element down: the first element from it upwards, or lying under it, with a long-press effect
        /// gets a long click on its native view.</summary>
        public static string LongPress(Page page, string target)
        {
            // A routing effect (as the XAML adds it) has no resolve id of its own: its class names it.
            bool reacts(Element e) => e.Effects.Any(effect => (effect.ResolveId ?? effect.GetType().Name).EndsWith("LongPressEffect"));
            VisualElement pressed = Find(page, target)
                .Select(found => Receiver(found, e => ScreenText.Visible(e).Any(reacts)))
                .Where(holder => holder != null)
                .Select(holder => ScreenText.Visible(holder).First(reacts) as VisualElement)
                .FirstOrDefault();
            if (pressed == null)
                return $"no '{target}' on screen that reacts to a long press";
            Platform.GetRenderer(pressed).View.PerformLongClick();
            return null;
        }

        /// <summary>The back key: hides the keyboard, else closes the dialog on top or the open flyout, else goes to the pages (a modal page that does not take it is
        /// closed); false when nothing takes it, so the app goes to the background.</summary>
        public static bool Back()
        {
            var keyboard = (InputMethodManager)FormsScreen.Context.GetSystemService(Context.InputMethodService);
            if (keyboard.HideSoftInputFromWindow(((Android.App.Activity)FormsScreen.Context).Window.DecorView.WindowToken, HideSoftInputFlags.None))
                return true;
            if (FormsScreen.Dialogs.Count > 0)
            {
                FormsScreen.Dialogs.Last().Answer(null);
                return true;
            }
            // An open drawer is closed by the back key before the pages hear of it.
            if (FormsScreen.PageOnTop?.Parent is FlyoutPage flyoutPage && flyoutPage.IsPresented)
            {
                flyoutPage.IsPresented = false;
                return true;
            }
            Page main = Application.Current?.MainPage;
            Page modal = main?.Navigation.ModalStack.LastOrDefault();
            if (modal != null && !modal.SendBackButtonPressed())
                main.Navigation.PopModalAsync();
            return modal != null || main != null && main.SendBackButtonPressed();
        }

        public static string Answer(string answer)
        {
            ScreenDialog dialog = FormsScreen.Dialogs.LastOrDefault();
            if (dialog == null && FingerprintSensor.Prompt != null && string.Equals(answer, "Cancel", StringComparison.OrdinalIgnoreCase))
                return FingerprintSensor.Cancel() ? null : "no dialog open";
            if (dialog == null)
                return "no dialog open";
            string button = dialog.Buttons.FirstOrDefault(b => string.Equals(b, answer, StringComparison.OrdinalIgnoreCase));
            if (button == null && !dialog.IsPrompt)
                return $"no button '{answer}' (buttons: {string.Join(", ", dialog.Buttons)})";
            // A prompt takes the text typed; its accept button alone keeps the text it opened with.
            dialog.Answer(!dialog.IsPrompt || button == dialog.Buttons.Last() ? button : button != null ? dialog.Text ?? "" : answer);
            return null;
        }
    }
}
