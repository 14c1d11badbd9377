/*
 * Tests AddAttemptViewModel validation and the FlatButton disabled style, both built directly with
 * no phone or server. Validate is called once at the start; after that, properties are set and the
 * validity flags are read at once.
 */
using System;
using Gallelio.InspectR.Models.Realm;
using Gallelio.InspectR.Utility;
using Gallelio.InspectR.Utility.UI.Controls;
using Gallelio.InspectR.ViewModels;
using Xunit;

namespace InspectR.Tests
{
    public class ViewModelTests
    {
        [Fact]
        public void AttemptValidationFollowsTypeActionAndResult()
        {
            var model = new AddAttemptViewModel();
            // With nothing set, the model is both invalid and empty.
            model.Validate();
            Assert.False(model.IsValidOverall);
            Assert.False(model.HasAnyData);

            // A phone call needs the number called, an "other" action its description, and result 8
            // the number obtained.
            model.AttemptType = new AttemptType { Id = 1 };
            // The first id in ActionsWithOther, so an "other" description becomes required.
            model.AttemptAction = new AttemptAction { Id = Constants.Attempt.ActionsWithOther[0] };
            model.AttemptResult = new AttemptResult { Id = 8 };
            Assert.True(model.HasAnyData);
            // The three fields required by this type, action and result are still unset, so all
            // three are invalid.
            Assert.False(model.NumberCalledValid || model.AttemptOtherValid || model.PhoneNumberObtainedValid);
            Assert.False(model.IsValidOverall);

            model.NumberCalled = new AttemptPhoneNumber { Id = 2 };
            model.AttemptOther = "Left a door hanger";
            model.PhoneNumberObtained = "630-555-0100";
            // Filling the three dependent fields makes the whole model valid.
            Assert.True(model.IsValidOverall);

            // An appointment (result 1) must lie in the future; an attempt must not.
            model.AttemptResult = new AttemptResult { Id = 1 };
            model.AppointmentDate = DateTime.Today.AddDays(-1);
            model.AttemptDate = DateTime.Today.AddDays(1);
            Assert.False(model.AppointmentDateTimeValid);
            Assert.False(model.AttemptDateTimeValid);
            Assert.False(model.IsValidOverall);
        }

        [Fact]
        public void AButtonIsInTheDisabledStyleClassOnlyWhileDisabled()
        {
            var button = new FlatButton { IsEnabled = false };
            // StyleClass is a collection that holds "IsDisabled" while the button is disabled.
            // Enabling the button removes the class again.
            Assert.Contains("IsDisabled", button.StyleClass);

            button.IsEnabled = true;
            Assert.DoesNotContain("IsDisabled", button.StyleClass);
        }
    }
}
