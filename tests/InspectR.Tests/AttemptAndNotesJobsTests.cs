/*
 * Drives the attempt and inspector-notes screens of order A1001 on a test phone and checks what
 * the test web service stored. The constructor points INSPECTR_DEVICE_DIR at a fresh folder before
 * the phone starts, signs inspector1 in without biometrics and opens the order, so every test
 * begins on its page. Dispose stops the phone and restores the variable. Files written into the
 * device folder, such as denied.txt and location.txt, change what the phone's device reports, and
 * results are read back from server.Data.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using AndroidHost;
using Xamarin.Essentials;
using Xunit;
using static InspectR.Tests.Phones;

namespace InspectR.Tests
{
    /// <summary>A phone call then an attempt, adding a contact attempt, and inspector notes, run on the phone as a user would.</summary>
    [Collection("App")]
    public class AttemptAndNotesJobsTests : IDisposable
    {
        private readonly ApiServerFixture server;
        /// <summary>
        /// Captured at construction, before the constructor overwrites the variable, so Dispose can
        /// put it back.
        /// </summary>
        private readonly string deviceBefore = Environment.GetEnvironmentVariable("INSPECTR_DEVICE_DIR");
        private readonly string device = Directory.CreateTempSubdirectory().FullName;
        private readonly Phone phone;

        public AttemptAndNotesJobsTests(ApiServerFixture server)
        {
            this.server = server;
            Environment.SetEnvironmentVariable("INSPECTR_DEVICE_DIR", device);
            phone = StartPhone(Directory.CreateTempSubdirectory().FullName);
            SignIn(phone, "inspector1", "Welcome1!", "No");
            phone.WaitFor("P-000-1001");
            phone.Run("tap P-000-1001");
            phone.WaitFor("(555) 010-1001");
        }

        public void Dispose()
        {
            phone.Dispose();
            Environment.SetEnvironmentVariable("INSPECTR_DEVICE_DIR", deviceBefore);
        }

        /// <summary>
        /// Gives the last attempt stored for A1001, or null if it has none; Single throws unless
        /// exactly one stored order has that id.
        /// </summary>
        private JsonObject LastAttempt => server.Data.StoredOrders.Single(o => (string)o.Json["id"] == "A1001").Attempts.LastOrDefault();

        [Fact]
        public async Task PhoneCallOpensTheAttemptPrefilledWithTheCall() => await Task.Run(() =>
        {
            // A refused phone permission places no call.
            File.WriteAllText(Path.Combine(device, "denied.txt"), "Phone");
            phone.Run("tap (555) 010-1001");
            phone.WaitFor("Permission Required");
            phone.Run("answer Cancel");
            // Removing the file lets the next tap place the call.
            File.Delete(Path.Combine(device, "denied.txt"));

            phone.Run("tap (555) 010-1001");
            phone.WaitFor("[call] (555) 010-1001");
            // The hangup command is expected to give back null, and ending the call leads straight
            // to the Add Attempt page.
            Assert.Null(phone.Run("hangup"));

            string screen = phone.WaitFor("== Add Attempt ==");
            Assert.Contains($"DatePicker = {DateTime.Today:d} (disabled)", screen);
            Assert.Contains("Picker \"Attempt Type\" = Phone Call", screen);
            Assert.Contains("Picker \"Number Called\" = Insured Phone", screen);
            // Only the prefix is checked, so any duration under ten seconds passes, e.g. 00:00:03.
            Assert.Contains("Call duration: 00:00:0", screen);
        });

        [Fact]
        public async Task AttemptIsValidatedThenSavedWhereThePhoneIs() => await Task.Run(() =>
        {
            File.WriteAllText(Path.Combine(device, "location.txt"), "41.5 -88.25");
            phone.Run("tap SpeedDialButton");
            phone.Run("tap Add Attempt");
            phone.WaitFor("== Add Attempt ==");

            // Saving the empty form first must be refused with the validation toast.
            phone.Run("tap Save");
            phone.WaitFor("[toast] Please correct any errors before saving the attempt");
            phone.Run("type \"Attempt Type\" Visit");
            phone.Run("type Action Other");
            phone.Run("type Result Call Back Later");
            Assert.Contains("Describe the action taken", phone.Screen());
            phone.Run("type \"Describe the action\" Left a card");

            phone.Run("tap Save");
            phone.WaitFor("[toast] Attempt saved successfully");
            JsonObject attempt = LastAttempt;
            // The chosen Visit, Other and Call Back Later are expected to be stored as type 3,
            // action 4 and result 2.
            Assert.Equal((3, 4, "Left a card", 2), ((int)attempt["typeId"], (int)attempt["actionId"], (string)attempt["actionOther"], (int)attempt["resultId"]));
            // The coordinates come from location.txt, written at the start of this test.
            Assert.Equal((41.5m, -88.25m), ((decimal)attempt["latitude"], (decimal)attempt["longitude"]));
        });

        [Fact]
        public async Task InspectorNotesAreSavedAndCopiedWithALongPress() => await Task.Run(async () =>
        {
            // A fresh Guid makes the text unique, so the server check and the screen waits cannot
            // match notes left by an earlier run.
            string notes = $"Side gate sticks {Guid.NewGuid():N}";
            phone.Run("tap SpeedDialButton");
            phone.Run("tap Inspector Notes");
            phone.WaitFor("CustomBorderEditor \"Inspector notes\"");
            phone.Run($"type \"Inspector notes\" {notes}");

            // Cancelling with unsaved changes asks first.
            phone.Run("tap \U000F0156");
            phone.WaitFor("Unsaved Changes");
            phone.Run("answer Keep Editing");
            phone.Run("tap Save");
            phone.WaitFor("[toast] Inspector notes saved successfully");
            Assert.Equal(notes, (string)server.Data.StoredOrders.Single(o => (string)o.Json["id"] == "A1001").Json["inspectorNotes"]);

            phone.WaitFor("Label \"Inspector Notes\"");
            phone.Run("tap Inspector Notes");
            phone.WaitFor(notes);
            Assert.Null(phone.Run($"longpress {notes}"));
            phone.WaitFor("[toast] Inspector notes copied to clipboard");
            Assert.Equal(notes, await Clipboard.GetTextAsync());

            // The speed dial's action is drawn over the notes' header and takes the tap.
            phone.Run("tap SpeedDialButton");
            phone.Run("tap Inspector Notes");
            phone.WaitFor($"CustomBorderEditor \"Inspector notes\" = {notes}");
        });
    }
}
