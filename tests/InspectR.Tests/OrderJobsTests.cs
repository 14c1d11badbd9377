/*
 * Drives the flyout menu, the order lists and an order's page on test phones signed in against the
 * test web service. SignedIn gives each phone fresh device and data folders, signs inspector1 in
 * without biometrics and waits for the four orders to sync. Some tests change the server's stored
 * orders under a lock on server.Data and undo the change in a finally block, so other tests still
 * see the sample data. One test seeds local photos through the app's repositories.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using AndroidHost;
using ApiServer;
using Gallelio.InspectR.Extensions;
using Gallelio.InspectR.IoC;
using Gallelio.InspectR.Models.Realm;
using Gallelio.InspectR.Services.Data;
using Nito.AsyncEx;
using Xunit;
using static InspectR.Tests.Phones;

namespace InspectR.Tests
{
    /// <summary>The jobs of the flyout menu, the order lists and an order's page, driven through the screen as a user does.</summary>
    [Collection("App")]
    public class OrderJobsTests
    {
        private readonly ApiServerFixture server;

        public OrderJobsTests(ApiServerFixture server) => this.server = server;

        /// <summary>Signs inspector1 in on a new phone and waits for the synced list of their four orders.</summary>
        private static Phone SignedIn(string dataDirectory = null)
        {
            // Set before the phone starts, so each phone gets its own device folder.
            Environment.SetEnvironmentVariable("INSPECTR_DEVICE_DIR", Directory.CreateTempSubdirectory().FullName);
            Phone phone = StartPhone(dataDirectory ?? Directory.CreateTempSubdirectory().FullName);
            SignIn(phone, "inspector1", "Welcome1!", "No");
            phone.WaitFor("4 of 4 orders shown");
            return phone;
        }

        /// <summary>
        /// Builds the expected screen text for a menu item and its count badge. For example,
        /// Badge("Monday", 2) gives the item's label line followed by an indented Label "2".
        /// </summary>
        private static string Badge(string item, int count) => $"#DrawerItemLabel \"{item}\"\n  Label \"{count}\"";

        [Fact]
        public void TheMenuCountsEachListOpensTheChosenOneAndShowsItAgainNextStart()
        {
            // Kept for the second phone, which reopens the same data and must start on the list
            // chosen on the first.
            string dataDirectory = Directory.CreateTempSubdirectory().FullName;
            using (Phone phone = SignedIn(dataDirectory))
            {
                phone.Run("tap Menu");
                string menu = phone.WaitFor(Badge("Ready to Inspect", 3));
                foreach (string badge in new[] { Badge("All Orders", 4), Badge("In Progress", 0), Badge("Ready to Upload", 0), Badge("Monday", 2), Badge("Tuesday", 1) })
                    Assert.Contains(badge, menu);

                phone.Run("tap Monday");
                Assert.Contains("== Monday Queue ==", phone.WaitFor("2 of 2 orders shown"));
            }

            using (Phone phone = StartPhone(dataDirectory))
                phone.WaitFor("== Monday Queue ==");
        }

        [Fact]
        public void TheListsFilterByPhotosStillNeededOrNotUploadedAndSearchByTextOrKeyword()
        {
            using Phone phone = SignedIn();
            // A photo taken, not uploaded yet: A1001 still needs others (in progress), A1003 then has all it needs (to upload).
            Task.Run(() => AsyncContext.Run(async () =>
            {
                var orders = Dependency.For<OrdersRepository>();
                var photos = Dependency.For<PhotosRepository>();
                await orders.Realm.WriteTask(async () =>
                {
                    foreach (Order order in new[] { "A1001", "A1003" }.Select(code => orders.Realm.Find<Order>(code)))
                        await photos.AttachPhotoAsync(order, order.PhotoLabels.First(label => label.Name == "Front"), false);
                });
            })).Wait();

            phone.Run("tap Menu");
            // One order must now count as in progress and one as ready to upload, while ready to
            // inspect stays at three.
            string menu = phone.WaitFor(Badge("Ready to Upload", 1));
            Assert.Contains(Badge("In Progress", 1), menu);
            Assert.Contains(Badge("Ready to Inspect", 3), menu);
            phone.Run("tap Ready to Upload");
            string toUpload = phone.WaitFor("1 of 1 orders shown");
            Assert.Contains("P-000-1003", toUpload);
            Assert.Contains("MaterialButton", toUpload);

            phone.Run("tap Menu");
            phone.Run("tap All Orders");
            phone.WaitFor("== All Orders ==");
            // Each search gives the count shown out of four and the first policy listed. The
            // keyword NeedsAppointment matches two orders, while the plain word appointment
            // matches only one.
            foreach (var (search, shown, first) in new[] { ("appointment", 1, "P-000-1002"), ("NeedsAppointment", 2, "P-000-1001"), ("chatham", 1, "P-000-1003") })
            {
                phone.Run($"type SearchBox {search}");
                string screen = phone.WaitFor($"{shown} of 4 orders shown");
                Assert.Contains($"RippleFrame\n      Label \"{first}\"", screen);
            }
        }

        [Fact]
        public void TheOrderListSyncsOncePerInspectorSignedInRefreshesOnPullAndOpensAnOrder()
        {
            // A new run of the app, as a new process would be: its first sync is due again.
            typeof(RemoteRepositoryBase<Order, string>).GetField("synchronizedFor", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            using Phone phone = SignedIn();
            // The pause gives any repeated sync time to appear in the output before exactly one
            // GET orders call is required.
            Thread.Sleep(500);
            Assert.Single(phone.Output.Split('\n'), line => line.Contains("API call: GET orders"));
            Assert.Contains("== All Orders ==", phone.Screen());

            // Builds a fifth order for inspector1 from A1001's JSON, with a new id and policy
            // number.
            var added = new StoredOrder { User = "inspector1", Json = server.Data.Order("inspector1", "A1001").AsObject() };
            added.Json["id"] = "A1005";
            added.Json["policyNumberDisplay"] = "P-000-1005";
            lock (server.Data)
                server.Data.StoredOrders.Add(added);
            try
            {
                // A pull to refresh must fetch the added order, giving five of five.
                Assert.Null(phone.Run("pull"));
                Assert.Contains("P-000-1005", phone.WaitFor("5 of 5 orders shown"));
            }
            finally
            {
                lock (server.Data)
                    server.Data.StoredOrders.Remove(added);
            }

            // Another inspector signing in on the phone gets their own orders.
            phone.Run("tap Menu");
            phone.Run("tap Log Out");
            phone.WaitFor("Confirm Log-out");
            phone.Run("answer Log Out");
            phone.WaitFor("#LoginButton");
            phone.Run("type Username inspector2");
            phone.Run("type Password Welcome2!");
            phone.Run("tap LoginButton");
            // inspector2 has one order, so after the switch the list must show only theirs.
            phone.WaitFor("1 of 1 orders shown");
            phone.Run("tap P-000-2001");
            phone.WaitFor("Sam Ito");
        }

        [Fact]
        public void AnOrderShowsItsDataExpandersAndPhotoLabelsAndAnUnknownOneGoesBackWithAnError()
        {
            using Phone phone = SignedIn();
            phone.Run("tap P-000-1003");
            string order = phone.WaitFor("Chen Family Trust");
            // The expected lines include the Kitchen header and the Roof photo label with its two
            // required photos.
            foreach (string shown in new[] { "== P-000-1003 ==", "Policy P-000-1003", "Due 04/20/2027", "Upload (0)", "#Header \"Kitchen\"", "CachedImage #PhotoImageView\n  Label #Header \"Roof\"\n  Label \"2 Required\"" })
                Assert.Contains(shown, order);
            Assert.DoesNotContain("Hazard", order);
            // The notes text stays hidden until Inspector Notes is tapped.
            Assert.DoesNotContain("Gate code 4471.", order);
            phone.Run("tap Inspector Notes");
            phone.WaitFor("Gate code 4471.");
            // The first touch of the back key closes the keyboard left open by the sign-in.
            phone.Run("back");
            phone.Run("back");
            phone.WaitFor("== All Orders ==");

            StoredOrder a1004 = server.Data.StoredOrders.Single(o => (string)o.Json["id"] == "A1004");
            // Giving A1004 to another user stops the server returning it for inspector1, so
            // opening it must show the not-found error and go back to the list.
            lock (server.Data)
                a1004.User = "nobody";
            try
            {
                phone.Run("tap P-000-1004");
                phone.WaitFor("The requested order was not found in the system.");
                phone.Run("tap Close");
                phone.WaitFor("== All Orders ==");
            }
            finally
            {
                // Restored in the finally block so later tests still find A1004 under inspector1.
                lock (server.Data)
                    a1004.User = "inspector1";
            }
        }

        [Fact]
        public void TheAddressOpensTheMapsAtTheOrderElseAToastSaysItCouldNot()
        {
            using Phone phone = SignedIn();
            phone.Run("tap P-000-1003");
            phone.WaitFor("#AddressButton");
            phone.Run("tap AddressButton");
            phone.WaitFor("[map] opened at 39.676 -89.704");

            // With no_maps.txt in the device folder, no maps app can be opened, so the same tap
            // must end in the failure toast.
            File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("INSPECTR_DEVICE_DIR"), "no_maps.txt"), "");
            phone.Run("tap AddressButton");
            phone.WaitFor("[toast] Could not open map application");
            Assert.DoesNotContain("[map]", phone.Output);
        }
    }
}
