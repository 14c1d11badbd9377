using System;
using System.Collections.Generic;
using System.Linq;
using Gallelio.InspectR.Extensions;
using Gallelio.InspectR.Models.Realm;
using Gallelio.InspectR.Utility;
using Xamarin.Essentials;

namespace Gallelio.InspectR.ViewModels
{
    /// <summary>
    /// Form state for logging one contact attempt. Every property change except the validity flags
    /// and HasAnyData reruns Validate, so the flags always reflect the current input.
    /// </summary>
    public class AddAttemptViewModel : ViewModelBase
    {
        #region Private Fields

        private List<AttemptType> attemptTypes;
        private List<AttemptAction> attemptActions;
        private List<AttemptResult> attemptResults;
        private List<AttemptPhoneNumber> attemptPhoneNumbers;
        private Location location;
        private DateTime attemptDate = DateTime.Today;
        /// <summary>
        /// The attempt date and time are kept apart for the pickers and summed in Validate as
        /// AttemptDate + AttemptTime.
        /// </summary>
        private TimeSpan attemptTime = TimeSpanUtilities.CurrenTimeSpan;
        private bool attemptDateTimeDisabled;
        private AttemptType attemptType;
        private AttemptPhoneNumber numberCalled;
        private string numberCalledOther;
        private AttemptAction attemptAction;
        private string attemptOther;
        private AttemptResult attemptResult;
        private DateTime appointmentDate = DateTime.Today;
        /// <summary>
        /// One hour ahead, so a newly required appointment starts in the future. If CurrenTimeSpan
        /// is 23:30, this is 1.00:30, and Today plus that gives 00:30 the next day.
        /// </summary>
        private TimeSpan appointmentTime = TimeSpanUtilities.CurrenTimeSpan.Add(TimeSpan.FromHours(1));
        private string phoneNumberObtained;
        private string comments;
        private TimeSpan? phoneCallDuration;

        /// <summary>
        /// Setting the Required flags and IsValidOverall raises change events that come back into
        /// Validate. These two fields turn that re-entry into one deferred rerun instead of
        /// recursion.
        /// </summary>
        private bool isValidating;
        private bool revalidationRequired;

        private bool attemptDateTimeValid;
        private bool attemptTypeValid;
        private bool numberCalledValid;
        private bool attemptActionValid;
        private bool attemptOtherValid;
        private bool attemptResultValid;
        private bool appointmentDateTimeValid;
        private bool phoneNumberObtainedValid;

        private bool numberCalledRequired;
        private bool attemptOtherRequired;
        private bool appointmentDateTimeRequired;
        private bool phoneNumberObtainedRequired;

        private bool isValidOverall;
        private bool hasAnyData;

        #endregion

        #region Public Properties
        public List<AttemptType> AttemptTypes
        {
            get => attemptTypes;

            set => SetProperty(ref attemptTypes, value);
        }

        public List<AttemptAction> AttemptActions
        {
            get => attemptActions;

            set => SetProperty(ref attemptActions, value);
        }

        public List<AttemptResult> AttemptResults
        {
            get => attemptResults;

            set => SetProperty(ref attemptResults, value);
        }

        public List<AttemptPhoneNumber> AttemptPhoneNumbers
        {
            get => attemptPhoneNumbers;

            set => SetProperty(ref attemptPhoneNumbers, value);
        }

        public Location Location
        {
            get => location;

            set => SetProperty(ref location, value);
        }

        public DateTime AttemptDate
        {
            get => attemptDate;

            set => SetProperty(ref attemptDate, value);
        }

        public TimeSpan AttemptTime
        {
            get => attemptTime;

            set => SetProperty(ref attemptTime, value);
        }

        public bool AttemptDateTimeDisabled
        {
            get => attemptDateTimeDisabled;

            set => SetProperty(ref attemptDateTimeDisabled, value);
        }

        public AttemptType AttemptType
        {
            get => attemptType;

            set => SetProperty(ref attemptType, value);
        }

        public AttemptPhoneNumber NumberCalled
        {
            get => numberCalled;

            set => SetProperty(ref numberCalled, value);
        }

        public string NumberCalledOther
        {
            get => numberCalledOther;

            set => SetProperty(ref numberCalledOther, value);
        }

        public AttemptAction AttemptAction
        {
            get => attemptAction;

            set => SetProperty(ref attemptAction, value);
        }

        public string AttemptOther
        {
            get => attemptOther;

            set => SetProperty(ref attemptOther, value);
        }

        public AttemptResult AttemptResult
        {
            get => attemptResult;

            set => SetProperty(ref attemptResult, value);
        }

        public DateTime AppointmentDate
        {
            get => appointmentDate;

            set => SetProperty(ref appointmentDate, value);
        }

        public TimeSpan AppointmentTime
        {
            get => appointmentTime;

            set => SetProperty(ref appointmentTime, value);
        }

        public string PhoneNumberObtained
        {
            get => phoneNumberObtained;

            set => SetProperty(ref phoneNumberObtained, value);
        }

        public string Comments
        {
            get => comments;

            set => SetProperty(ref comments, value);
        }

        public TimeSpan? PhoneCallDuration
        {
            get => phoneCallDuration;

            set => SetProperty(ref phoneCallDuration, value);
        }

        public bool AttemptDateTimeValid
        {
            get => attemptDateTimeValid;

            set => SetProperty(ref attemptDateTimeValid, value);
        }

        public bool AttemptTypeValid
        {
            get => attemptTypeValid;

            set => SetProperty(ref attemptTypeValid, value);
        }

        public bool NumberCalledRequired
        {
            get => numberCalledRequired;

            set => SetProperty(ref numberCalledRequired, value);
        }

        public bool NumberCalledValid
        {
            get => numberCalledValid;

            set => SetProperty(ref numberCalledValid, value);
        }

        public bool AttemptActionValid
        {
            get => attemptActionValid;

            set => SetProperty(ref attemptActionValid, value);
        }

        public bool AttemptOtherRequired
        {
            get => attemptOtherRequired;

            set => SetProperty(ref attemptOtherRequired, value);
        }

        public bool AttemptOtherValid
        {
            get => attemptOtherValid;

            set => SetProperty(ref attemptOtherValid, value);
        }

        public bool AttemptResultValid
        {
            get => attemptResultValid;

            set => SetProperty(ref attemptResultValid, value);
        }

        public bool AppointmentDateTimeRequired
        {
            get => appointmentDateTimeRequired;

            set => SetProperty(ref appointmentDateTimeRequired, value);
        }

        public bool AppointmentDateTimeValid
        {
            get => appointmentDateTimeValid;

            set => SetProperty(ref appointmentDateTimeValid, value);
        }

        public bool PhoneNumberObtainedRequired
        {
            get => phoneNumberObtainedRequired;

            set => SetProperty(ref phoneNumberObtainedRequired, value);
        }

        public bool PhoneNumberObtainedValid
        {
            get => phoneNumberObtainedValid;

            set => SetProperty(ref phoneNumberObtainedValid, value);
        }

        public bool IsValidOverall
        {
            get => isValidOverall;

            set => SetProperty(ref isValidOverall, value);
        }

        public bool HasAnyData
        {
            get => hasAnyData;

            set => SetProperty(ref hasAnyData, value);
        }

        #endregion

        #region Public Methods
        public void Validate()
        {
            if (isValidating)
            {
                // Called from an event raised by the pass in progress. The rerun waits until that
                // pass ends.
                revalidationRequired = true;
                return;
            }
            isValidating = true;
            // Reset and then ORed from each field below. Comments, Location, the dates and
            // PhoneCallDuration never count toward it. NumberCalled, AttemptOther and
            // PhoneNumberObtained count only while they are required.
            HasAnyData = false;
            // Check that a date was provided.
            // The attempt may not be in the future. Exactly now is still valid.
            AttemptDateTimeValid = attemptDate.Add(attemptTime) <= DateTime.Now;
            // Check that a type was provided.
            AttemptTypeValid = AttemptType != null;

            // Check if number called is required due to type.
            NumberCalledRequired = AttemptType?.Id == 1;
            HasAnyData |= AttemptType != null; // If something is provided somewhere, we have some data.
            if (NumberCalledRequired) // If it is required,
            {
                NumberCalledValid = NumberCalled != null; // Check that it was provided.
                HasAnyData |= NumberCalled != null; // If something is provided somewhere, we have some data.
            }
            else NumberCalledValid = true; // We'll say it's automatically good, as it won't be validated anyway.

            // Check that an action was chosen.
            AttemptActionValid = AttemptAction != null;

            // Check if other action description is required.
            AttemptOtherRequired = Constants.Attempt.ActionsWithOther.Contains(AttemptAction?.Id ?? -1);
            HasAnyData |= AttemptAction != null; // If something is provided somewhere, we have some data.
            if (AttemptOtherRequired) // If a comment is required,
            {
                AttemptOtherValid = !AttemptOther.IsNullOrWhiteSpace(); // Check that it wasn't empty.
                HasAnyData |= !AttemptOther.IsNullOrWhiteSpace(); // If something is provided somewhere, we have some data.
            }
            else AttemptOtherValid = true; // We'll say it's automatically good, as it won't be validated anyway.

            // Check that a result was chosen.
            AttemptResultValid = AttemptResult != null;

            // Check if appointment date and time is required due to result type.
            AppointmentDateTimeRequired = AttemptResult?.Id == 1;
            HasAnyData |= AttemptResult != null; // If something is provided somewhere, we have some data.
            if (AppointmentDateTimeRequired) // If it is required,
            {
                // Combine appointment date with its time, and make sure it's in the future.
                AppointmentDateTimeValid = appointmentDate.Add(appointmentTime) > DateTime.Now;
            }
            else AppointmentDateTimeValid = true; // We'll say it's automatically good, as it won't be validated anyway.

            // Check if phone number obtained is required due to result type.
            PhoneNumberObtainedRequired = AttemptResult?.Id == 8;
            if (PhoneNumberObtainedRequired) // If it is required,
            {
                PhoneNumberObtainedValid = !PhoneNumberObtained.IsNullOrWhiteSpace(); // Check that it wasn't empty.
                HasAnyData |= !PhoneNumberObtained.IsNullOrWhiteSpace(); // If something is provided somewhere, we have some data.
            }
            else PhoneNumberObtainedValid = true; // We'll say it's automatically good, as it won't be validated anyway.

            // Check that everything is OK!
            IsValidOverall = AttemptDateTimeValid && AttemptTypeValid && NumberCalledValid && AttemptActionValid && AttemptOtherValid &&
                AttemptResultValid && AppointmentDateTimeValid && PhoneNumberObtainedValid;

            isValidating = false;

            // The rerun happens at most once per request. It ends because the second pass writes
            // the same values, SetProperty raises nothing, and no new request is made.
            if (revalidationRequired)
            {
                revalidationRequired = false;
                Validate();
            }
        }
        #endregion

        /// <summary>
        /// propertyName must not be null, because EndsWith would throw. The default "" does not end
        /// with "Valid", so it triggers validation.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = "")
        {
            base.OnPropertyChanged(propertyName);
            // It should suffice just to check the property names, as we'll return early for other
            // property changed events.
            if (!propertyName.EndsWith("Valid") && propertyName != nameof(HasAnyData))
            {
                Validate();
            }
        }
    }
}
