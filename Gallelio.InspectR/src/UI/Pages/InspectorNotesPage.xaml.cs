/*
 * Edits an order's inspector notes on a modal page, using an editable copy in the view model while
 * the order keeps the stored value. Saving sends the notes to the orders API, writes them to the
 * order in Realm, shows a toast and pops the modal. Cancelling asks for confirmation only when the
 * copy differs from the stored notes.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Gallelio.InspectR.Extensions;
using Gallelio.InspectR.IoC;
using Gallelio.InspectR.Models.Realm;
using Gallelio.InspectR.Services.Abstract;
using Gallelio.InspectR.Services.Api;
using Gallelio.InspectR.Services.Data;
using Gallelio.InspectR.Utility;
using Realms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using View = Xamarin.Forms.View;

namespace Gallelio.InspectR.UI.Pages;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class InspectorNotesPage : ContentPage
{
  private readonly Order order;

  public InspectorNotesPage(Order order)
  {
    this.order = order;

    // The view model starts with the order's current notes, so edits leave the order unchanged
    // until a save.
    Model = new ViewModels.InspectorNotesViewModel
    {
      InspectorNotes = order.InspectorNotes,
    };

    BindingContext = Model;

    InitializeComponent();
  }

  protected OrdersApi OrdersApi =>
    Dependency.For<OrdersApi>();
  
  protected RealmProvider RealmProvider =>
    Dependency.For<RealmProvider>();

  protected IToastService Toasts =>
    Dependency.For<IToastService>();
  
  protected Realm Realm =>
    RealmProvider.Instance;

  public ViewModels.InspectorNotesViewModel Model { get; }
  
  /// <summary>
  /// This is a plain string comparison, so stored null notes against an edited empty string still
  /// count as dirty.
  /// </summary>
  protected bool IsDirty =>
    Model.InspectorNotes != order.InspectorNotes;

  private void EditorFocused(object? sender, FocusEventArgs e)
  {
    AsyncHelper.SafeAsyncVoid(async () =>
    {
      if (sender is not VisualElement element)
      {
        return;
      }

      // Waits 200 ms, then scrolls so the focused editor sits at the top of the scroll view.
      await Task.Delay(200);
      await ScrollView.ScrollToAsync(element, ScrollToPosition.Start, animated: false);
    }, true);
  }

  private void OnCancelClicked(object? sender, EventArgs e)
  {
    AsyncHelper.SafeAsyncVoid(async () =>
    {
      if (IsDirty)
      {
        var confirmMessage =
          $"You have unsaved changes. If you cancel, these changes will be lost. Are you sure you want to cancel editing?";

        // DisplayAlert returns true for "Yes, Cancel"; "Keep Editing" returns false and leaves the
        // page open.
        if (!await DisplayAlert("Unsaved Changes", confirmMessage, "Yes, Cancel", "Keep Editing"))
        {
          return;
        }
      }

      await Navigation.PopModalAsync();
    }, false);
  }

  private void OnSaveClicked(object? sender, EventArgs e)
  {
    AsyncHelper.SafeAsyncVoid(async () =>
    {
      await this.WithActivityMessageAsync("Saving notes...", async () =>
      {
        // The API call comes before the Realm write, so if it throws, the local order keeps its
        // old notes.
        await OrdersApi.UpdateInspectorNotes(order.ConfirmationCode, Model.InspectorNotes);
        Realm.Write(() => order.InspectorNotes = Model.InspectorNotes);
      });
      
      Toasts.ShowToast("Inspector notes saved successfully", ToastLength.Short);

      await Navigation.PopModalAsync();
    }, false);
  }
}
