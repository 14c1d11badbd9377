using Gallelio.InspectR.ViewModels;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Gallelio.InspectR.UI.Pages
{
    /// <summary>
    /// Represents the add attempt page.
    /// </summary>
    public partial class AddAttemptPage : ContentPage
    {
        /// <summary>
        /// Bindable property used to update order using bindings.
        /// </summary>
        public static readonly BindableProperty OrderProperty = BindableProperty.Create("Order", typeof(Models.Realm.Order), typeof(AddAttemptPage), null, BindingMode.OneWay, null, OnOrderPropertyChanged, null, null, null);

        /// <summary>
        /// Gets the appointment date and time when an appointment is required.
        /// </summary>
        /// <returns>The combined appointment date and time, or null when no appointment is required.</returns>
        private DateTime? GetAppointmentDateTime()
        {
            if (Model.AppointmentDateTimeRequired)
            {
                // The time span is added to the date, so a date at midnight plus 14:30 gives 14:30
                // that day; spans of a day or more roll into later days.
                return new DateTime?(Model.AppointmentDate.Add(Model.AppointmentTime));
            }

            // For a nullable DateTime, default is null, so any picked date and time are ignored.
            return default;
        }
    }
}
