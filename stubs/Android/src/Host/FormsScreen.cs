// Stands in for what Xamarin.Forms' Android platform puts on the phone's screen: the pages shown (Appearing and
// Disappearing as their views come and go, a renderer with its effects for each element) and the alert dialogs
// open over them. stubs/AndroidHost prints it and works it with a finger.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public static class FormsScreen
    {
        private static readonly List<ScreenDialog> dialogs = new List<ScreenDialog>();
        private static readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> itemViews = new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();
        private static readonly ConditionalWeakTable<ListView, Dictionary<object, Cell>> listCells = new ConditionalWeakTable<ListView, Dictionary<object, Cell>>();
        private static List<Page> shown = new List<Page>();

        /// <summary>Raised on the main thread when the page on top changes or a dialog opens or closes.</summary>
        public static event Action Changed;

        public static Context Context { get; private set; }

        /// <summary>The page the user looks at: the top modal page, inside it the current page of each navigation page,
        /// the detail of a flyout page (its flyout while presented).</summary>
        public static Page PageOnTop { get; private set; }

        /// <summary>Open dialogs, the newest last.</summary>
        public static IReadOnlyList<ScreenDialog> Dialogs => dialogs;

        /// <summary>The elements the screen shows under an element: its children, a list's cells, a cell's view, the
        /// views an items view makes for its items, a page's title view in the navigation bar. Pages inside it are shown on their own.</summary>
        public static IEnumerable<Element> ChildrenOf(Element element) => element switch
        {
            ContentPage page when NavigationPage.GetTitleView(page) is View titleView => new Element[] { titleView }.Concat(((IElementController)page).LogicalChildren),
            ListView list when list.CachingStrategy == ListViewCachingStrategy.RetainElement => ((ITemplatedItemsView<Cell>)list).TemplatedItems,
            ListView list => ListCells(list),
            TableView table => table.Root.SelectMany(section => section),
            ViewCell cell => new Element[] { cell.View },
            ItemsView items => ItemViews(items),
            Page page when !(page is ContentPage) => Enumerable.Empty<Element>(),
            _ => ((IElementController)element).LogicalChildren.Where(child => !(child is Page))
        };

        internal static void Show(Context activity)
        {
            Context = activity;
            shown = new List<Page>();
            PageOnTop = null;
            dialogs.Clear();
            ((global::Android.App.Activity)activity).Window.DecorView.ViewTreeObserver.AddOnGlobalLayoutListener(new GlobalLayoutListener(() =>
            {
                if (Context == activity)
                    foreach (Page page in shown)
                        page.Layout(new Rectangle(Point.Zero, VisibleSize()));
            }));
            Looper.MainLooper.AddIdleHandler(() =>
            {
                Refresh();
                return Context == activity;
            });
        }

        internal static void Open(ScreenDialog dialog)
        {
            dialog.Closed += () =>
            {
                dialogs.Remove(dialog);
                Changed?.Invoke();
            };
            dialogs.Add(dialog);
            Changed?.Invoke();
        }

        /// <summary>What a layout pass does on a device: pages that left the screen disappear, new ones are laid out and
        /// appear, every element shown gets its renderer.</summary>
        private static void Refresh()
        {
            var pages = new List<Page>();
            Page top = Visit(Application.Current?.MainPage?.Navigation.ModalStack.LastOrDefault() ?? Application.Current?.MainPage, pages);
            foreach (Page page in shown.Except(pages))
            {
                page.SendDisappearing();
                // A page taken out of its navigation for good has its renderers disposed, which detaches their effects.
                if (page.Parent == null)
                    DetachRenderers(page);
            }
            foreach (Page page in pages)
                AttachRenderers(page);
            foreach (Page page in pages.Except(shown))
            {
                page.Layout(new Rectangle(Point.Zero, VisibleSize()));
                page.SendAppearing();
            }
            shown = pages;
            if (top != PageOnTop)
            {
                PageOnTop = top;
                Changed?.Invoke();
            }
        }

        private static Page Visit(Page page, List<Page> pages)
        {
            if (page == null)
                return null;
            pages.Add(page);
            switch (page)
            {
                case FlyoutPage flyoutPage:
                    Page flyout = Visit(flyoutPage.Flyout, pages);
                    Page detail = Visit(flyoutPage.Detail, pages);
                    return flyoutPage.IsPresented ? flyout : detail;
                case NavigationPage navigationPage:
                    return Visit(navigationPage.CurrentPage, pages);
                case IPageContainer<Page> container:
                    return Visit(container.CurrentPage, pages);
                default:
                    return page;
            }
        }

        private static void AttachRenderers(Element element)
        {
            if (element is VisualElement visual && Platform.GetRenderer(visual) == null)
            {
                Platform.SetRenderer(visual, Platform.CreateRendererWithContext(visual, Context));
                visual.IsPlatformEnabled = true;
            }
            foreach (Element child in ChildrenOf(element).ToList())
                AttachRenderers(child);
        }

        /// <summary>The screen, less the keyboard when the app asks Android to resize its window above it (WindowSoftInputModeAdjust.Resize).</summary>
        private static Size VisibleSize()
        {
            Size screen = Device.Info.ScaledScreenSize;
            if (Application.Current == null || PlatformConfiguration.AndroidSpecific.Application.GetWindowSoftInputModeAdjust(Application.Current)
                != PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Resize)
                return screen;
            var frame = new global::Android.Graphics.Rect();
            ((global::Android.App.Activity)Context).Window.DecorView.GetWindowVisibleDisplayFrame(frame);
            return new Size(screen.Width, Math.Min(screen.Height, (frame.Bottom - frame.Top) / Device.Info.ScalingFactor));
        }

        private sealed class GlobalLayoutListener : Java.Lang.Object, global::Android.Views.ViewTreeObserver.IOnGlobalLayoutListener
        {
            private readonly Action onGlobalLayout;

            public GlobalLayoutListener(Action onGlobalLayout) => this.onGlobalLayout = onGlobalLayout;

            public void OnGlobalLayout() => onGlobalLayout();
        }

        private static void DetachRenderers(Element element)
        {
            if (element is VisualElement visual && Platform.GetRenderer(visual) != null)
            {
                visual.EffectControlProvider = null;
                Platform.SetRenderer(visual, null);
            }
            foreach (Element child in ChildrenOf(element).ToList())
                DetachRenderers(child);
        }

        // As the Android adapter does: one view from the item template for each item, its binding context the item.
        private static IEnumerable<Element> ItemViews(ItemsView itemsView) =>
            KeptForItems(itemViews.GetOrCreateValue(itemsView), itemsView.ItemsSource ?? Array.Empty<object>(), (index, item) =>
            {
                DataTemplate template = itemsView.ItemTemplate?.SelectDataTemplate(item, itemsView);
                View view = template?.CreateContent() as View ?? new Label { Text = item?.ToString() };
                view.BindingContext = item;
                itemsView.AddLogicalChild(view);
                return view;
            }, itemsView.RemoveLogicalChild);

        // As the Android adapter does for a list that recycles its cells (Xamarin.Forms keeps none then): one cell for
        // each item, bound to it. A list that retains its cells keeps them itself.
        private static IEnumerable<Element> ListCells(ListView list) =>
            KeptForItems(listCells.GetOrCreateValue(list), ((ITemplatedItemsList<Cell>)list.TemplatedItems).ListProxy,
                list.TemplatedItems.ActivateContent, ((IItemsView<Cell>)list).UnhookContent);

        /// <summary>The elements kept for the items, in their order: one made for an item that has none, the one of an
        /// item that is gone dropped.</summary>
        private static IEnumerable<Element> KeptForItems<TElement>(Dictionary<object, TElement> kept, System.Collections.IEnumerable itemsSource,
            Func<int, object, TElement> make, Action<TElement> drop) where TElement : Element
        {
            List<object> items = itemsSource.Cast<object>().ToList();
            foreach (object gone in kept.Keys.Except(items).ToList())
            {
                drop(kept[gone]);
                kept.Remove(gone);
            }
            for (int index = 0; index < items.Count; index++)
                if (!kept.ContainsKey(items[index]))
                    kept[items[index]] = make(index, items[index]);
            return items.Select(item => kept[item]);
        }
    }

    /// <summary>An alert, action sheet or prompt open on the screen, answered with the text of one of its buttons (a
    /// prompt: with the text typed, or its cancel button).</summary>
    public sealed class ScreenDialog
    {
        private readonly Action<string> setResult;

        internal ScreenDialog(string title, string message, IEnumerable<string> buttons, Action<string> setResult)
        {
            Title = title;
            Message = message;
            Buttons = buttons.Where(button => button != null).ToList();
            this.setResult = setResult;
        }

        internal event Action Closed;

        public string Title { get; }
        public string Message { get; }
        public IReadOnlyList<string> Buttons { get; }
        public bool IsPrompt { get; internal set; }
        public string Placeholder { get; internal set; }
        public string Text { get; internal set; }

        /// <summary>Closes the dialog with the answer given (null: dismissed with the back key).</summary>
        public void Answer(string answer)
        {
            Closed?.Invoke();
            setResult(answer);
        }
    }
}
