using Gallelio.InspectR.Extensions;
using Gallelio.InspectR.Services.Data;
using Realms;
using System;
using System.Collections.Generic;

namespace Gallelio.InspectR.Models.Realm
{
    /// <summary>
    /// Deleting lets listeners react before the object is removed and its properties become
    /// unreadable.
    /// </summary>
    public class Order : RealmObject, INotifyOnDelete
    {
        /// <summary>
        /// The confirmation code identifies the order; adding a second object with the same code
        /// fails unless the write updates the existing one.
        /// </summary>
        [PrimaryKey]
        public string ConfirmationCode { get; set; }
        public string User { get; set; }
        public string PolicyNumber { get; set; }
        public string PolicyNumberDisplay { get; set; }
        public string AgentPhoneNumber { get; set; }
        public string InsuredName { get; set; }
        public string InsuredPresentationName { get; set; }
        public string InsuredRank { get; set; }
        public string InsuredSuffix { get; set; }
        public string InsuredTitle { get; set; }

        /// <summary>
        /// First and preferred phone number. Formerly InsuredPhone (primary).
        /// </summary>
        public string InsuredPhoneNumber { get; set; }

        /// <summary>
        /// Second and alternate phone number. Formerly InsuredPhone2 (secondary).
        /// </summary>
        public string InsuredPhoneNumber2 { get; set; }

        /// <summary>
        /// The name of the phone number provider that supplied the first phone number. It is
        /// typically used to determine the significance of the two phone numbers. It often 
        /// implies a 'Mobile' and 'Home' phone number. Formerly InsuredPhoneFrom (primary).
        /// </summary>
        public string PhoneNumberObtained1 { get; set; }

        /// <summary>
        /// The name of the phone number provider that supplied the second phone number. It is
        /// typically used to determine the significance of the two phone numbers. It often 
        /// implies a 'Mobile' and 'Home' phone number. Formerly InsuredPhoneFrom (primary).
        /// </summary>
        public string PhoneNumberObtained2 { get; set; }

        public string AccountInstructions { get; set; }
        public string SpecialInstructions { get; set; }
        public int? DailyQueueId { get; set; }
        public int? DailyQueueSequence { get; set; }
        public DateTimeOffset DueDate { get; set; }
        public int RemotePhotoCount { get; set; }
        public bool IsStub { get; set; }
        public string InspectorNotes { get; set; }
        public Address Address { get; set; }
        public Agent Agent { get; set; }
        public OrderMetadata Metadata { get; set; }
        public OrderFlags Flags { get; set; }
        /// <summary>
        /// The lists have getters only because Realm supplies and manages the list instances; add
        /// and remove items instead of replacing them.
        /// </summary>
        public IList<PhotoLabel> PhotoLabels { get; }
        public IList<OrderPhoto> Photos { get; }
        /// <summary>
        /// Ignored members are not stored by Realm and are computed on each read. Comparing by day
        /// means an order due today is not past due until the next UTC day.
        /// </summary>
        [Ignored]
        public bool IsPastDue => DueDate.DayOf() < DateTimeOffset.UtcNow.DayOf();
        [Ignored]
        public bool HasInspectorNotes => !InspectorNotes.IsNullOrEmpty();
        [Ignored]
        public bool HasAccountInstructions => !AccountInstructions.IsNullOrEmpty();
        [Ignored]
        public bool HasSpecialInstructions => !SpecialInstructions.IsNullOrEmpty();
        /// <summary>
        /// A null Flags or null SupplementsOrdered makes the lifted comparison false, so either
        /// counts as having no supplements.
        /// </summary>
        [Ignored]
        public bool HasSupplements => Flags?.SupplementsOrdered?.Count > 0;
        [Ignored]
        public bool HasAppointment => Flags?.AppointmentDateTime != null;

        /// <inheritdoc />
        protected override void OnPropertyChanged(string propertyName)
        {
            // The base call must run first so the stored property's own notice goes out before its
            // derived one.
            base.OnPropertyChanged(propertyName);

            // Realm raises change notices only for stored properties, so each computed flag is
            // re-raised here when its source changes; otherwise bound views would keep a stale
            // value.
            if (propertyName == nameof(Order.DueDate))
                RaisePropertyChanged(nameof(Order.IsPastDue));

            if (propertyName == nameof(Order.InspectorNotes))
                RaisePropertyChanged(nameof(Order.HasInspectorNotes));

            if (propertyName == nameof(Order.AccountInstructions))
                RaisePropertyChanged(nameof(Order.HasAccountInstructions));

            if (propertyName == nameof(Order.SpecialInstructions))
                RaisePropertyChanged(nameof(Order.HasSpecialInstructions));

            if (propertyName == nameof(Order.Flags))
            {
                RaisePropertyChanged(nameof(Order.HasSupplements));
                RaisePropertyChanged(nameof(Order.HasAppointment));
            }
        }

        /// <inheritdoc />
        public event EventHandler Deleting;

        /// <inheritdoc />
        public void WillDelete()
            => Deleting?.Invoke(this, EventArgs.Empty);
    }
}
