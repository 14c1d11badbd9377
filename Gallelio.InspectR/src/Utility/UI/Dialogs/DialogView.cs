/*
 * Presents a content view as a modal dialog over the current page and hands back a typed result as
 * a task. ShowDialogAsync creates the pending result. ShowAsync wraps the view with a dimmed
 * backdrop in a DialogPage, animates it in and hands the page to the dialog presenter. The task
 * ends when a subclass calls SetResult or when Cancel runs. HideAsync then animates out, removes
 * the page and restores the flyout state that ShowAsync saved. The shown flag keeps show and hide
 * from each running twice in a row.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;

using Gallelio.InspectR.Extensions;
using Gallelio.InspectR.IoC;
using Gallelio.InspectR.Services.Abstract;

namespace Gallelio.InspectR.Utility.UI.Dialogs
{
    public class DialogViewBase : ContentView
    {
        public DialogViewBase()
        {
        }
    }

    public class DialogView<TResult> : DialogViewBase, IDialogView where TResult : DialogResult
    {
        /// <summary>
        /// Black at zero alpha, so blending toward the half-black backdrop changes only alpha and
        /// not hue.
        /// </summary>
        private static readonly Color TransparentBlack = Color.Black.WithAlpha(0);

        /// <summary>
        /// Resolved from the container on every access, not cached.
        /// </summary>
        protected IDialogPresenter DialogPresenter =>
            Dependency
                .For<IDialogPresenter>();

        /// <summary>
        /// Non-null only while a result is pending; a second ShowDialogAsync call awaits this same
        /// task instead of opening another dialog.
        /// </summary>
        private TaskCompletionSource<TResult> resultSource;
        private DialogPage dialogPage;

        private Page currentPage;
        private bool wasMasterDetailPresented;
        private bool wasMasterDetailGestureEnabled;

        private AbsoluteLayout wrapper;
        private BoxView backdrop;

        private bool shown;

        public event EventHandler Showing;
        public event EventHandler Shown;
        public event EventHandler Hiding;
        public event EventHandler Hidden;

        /// <summary>
        /// Starts invisible and lets input pass through; ShowAsync fades it in and enables input
        /// once all animations finish.
        /// </summary>
        public DialogView()
        {
            BackgroundColor = Color.Transparent;
            Opacity = 0;

            InputTransparent = true;
        }

        protected virtual async Task<TResult> ShowDialogAsync()
        {
            if (resultSource != null)
            {
                return await resultSource.Task;
            }

            resultSource = new TaskCompletionSource<TResult>();

            try
            {
                await ShowAsync();

                // Completes through SetResult, or throws TaskCanceledException after Cancel;
                // either way the finally block hides the dialog.
                return await resultSource.Task;
            }
            finally
            {
                resultSource = null;
                await HideAsync();
            }
        }

        protected void SetResult(TResult result)
        {
            // With no pending result this does nothing.
            resultSource?.SetResult(result);
            resultSource = null;
        }

        protected async Task ShowAsync()
        {
            if (shown)
            {
                return;
            }

            shown = true;

            var currentPage = Application.Current.GetCurrentPage();

            // If the current page is a multi-page container such as tabs, its selected child
            // becomes the dialog's anchor.
            if (currentPage is MultiPage<Page> multiPage)
            {
                currentPage = multiPage.CurrentPage;
            }

            // Closes an open flyout and disables its swipe gesture while the dialog is up,
            // remembering both so HideAsync can put them back.
            if (currentPage.HasParent<FlyoutPage>(out var masterDetailPage))
            {
                wasMasterDetailPresented = false;

                if (masterDetailPage.IsPresented && masterDetailPage.CanChangeIsPresented)
                {
                    masterDetailPage.IsPresented = false;
                    wasMasterDetailPresented = true;
                }

                wasMasterDetailGestureEnabled = masterDetailPage.IsGestureEnabled;
                masterDetailPage.IsGestureEnabled = false;
            }

            OnShowing();

            dialogPage = new DialogPage(this)
            {
                BackgroundColor = Color.Transparent,
                Visual = VisualMarker.Material,
            };

            // Stored only now; until here the local variable shadows this field.
            this.currentPage = currentPage;

            backdrop = new BoxView()
            {
                BackgroundColor = TransparentBlack,
            };

            wrapper = new AbsoluteLayout();

            // Proportional layout: the backdrop fills the page, and the view is centered at full
            // size.
            wrapper.Children.Add(backdrop,
                new Rectangle(0, 0, 1, 1),
                AbsoluteLayoutFlags.All);

            wrapper.Children.Add(this,
                new Rectangle(.5, .5, 1, 1),
                AbsoluteLayoutFlags.All);

            dialogPage.Content = wrapper;

            var showBackdropAnimation = backdrop.AnimateAsync("fadeIn",
                AnimateBackgroundColor(backdrop, TransparentBlack, Color.Black.WithAlpha(.5)),
                easing: Easing.CubicOut,
                length: 350);

            var showSelfFadeAnimation = this.FadeTo(1, 250);

            // Slides up from one page height below its resting place, going from
            // currentPage.Height to 0.
            var showSelfSlideAnimation = this.AnimateAsync("slideUp",
                AnimateTranslateY(currentPage.Height, 0),
                length: 350,
                easing: Easing.SpringOut);

            var showDialogTask = DialogPresenter.ShowDialogAsync(dialogPage, this.currentPage);

            // Input stays disabled until every animation and the presenter finish, so taps during
            // the transition pass through.
            await Task.WhenAll(showBackdropAnimation, showSelfFadeAnimation, showSelfSlideAnimation, showDialogTask);

            InputTransparent = false;

            OnShown();
        }

        protected async Task HideAsync()
        {
            if (shown)
            {
                shown = false;

                OnHiding();

                var hideBackdropAnimation = backdrop.AnimateAsync("fadeOut",
                    AnimateBackgroundColor(backdrop, backdrop.BackgroundColor, TransparentBlack),
                    easing: Easing.CubicIn,
                    length: 350);

                var hideSelfFadeAnimation = this.FadeTo(0, 250);

                var hideSelfSlideAnimation = this.AnimateAsync("slideDown",
                    AnimateTranslateY(0, currentPage.Height),
                    length: 350,
                    easing: Easing.SpringIn);

                await Task.WhenAll(hideBackdropAnimation, hideSelfFadeAnimation, hideSelfSlideAnimation);

                // The page is removed only after the exit animations end, so they stay visible.
                await DialogPresenter.HideDialogAsync(dialogPage, currentPage);

                InputTransparent = true;

                OnHidden();

                if (currentPage.HasParent<FlyoutPage>(out var masterDetailPage))
                {
                    if (masterDetailPage.CanChangeIsPresented)
                    {
                        masterDetailPage.IsPresented = wasMasterDetailPresented;
                    }

                    masterDetailPage.IsGestureEnabled = wasMasterDetailGestureEnabled;
                }

                dialogPage = null;
                currentPage = null;
                wrapper = null;
            }
        }

        public virtual bool OnBackButtonPressed()
        {
            return false;
        }

        /// <summary>
        /// Cancels the pending task, which makes ShowDialogAsync throw and then hide the dialog.
        /// </summary>
        public virtual void Cancel()
        {
            resultSource?.TrySetCanceled();
            resultSource = null;
        }

        protected virtual void OnShowing()
        {
            Showing?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnShown()
        {
            Shown?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnHiding()
        {
            Hiding?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnHidden()
        {
            Hidden?.Invoke(this, EventArgs.Empty);
        }

        private Animation AnimateTranslateY(double from, double to)
        {
            return new Animation(v => TranslationY = v, from, to);
        }

        /// <summary>
        /// The animation's progress v runs from 0 to 1 and is passed with both end colors to
        /// ColorUtilities.Blend on each frame.
        /// </summary>
        private Animation AnimateBackgroundColor(VisualElement element, Color from, Color to)
        {
            return new Animation(v => element.BackgroundColor = ColorUtilities.Blend(from, to, v));
        }
    }
}
