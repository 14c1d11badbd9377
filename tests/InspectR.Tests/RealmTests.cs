/*
 * Tests the data layer inside a started app; each run points the app's data folder at a new
 * temporary directory so it opens its own database. One test syncs, searches and updates orders
 * from the shared API server on a single-thread async context. Another checks the mapper's list
 * conversions, a third opens a file written with an older schema, and the last restarts the app
 * over the same data folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AndroidHost;
using Gallelio.InspectR.Extensions;
using Gallelio.InspectR.IoC;
using Gallelio.InspectR.Models.Realm;
using Gallelio.InspectR.Services;
using Gallelio.InspectR.Services.Abstract;
using Gallelio.InspectR.Services.Api;
using Gallelio.InspectR.Services.BackgroundTasks;
using Gallelio.InspectR.Services.Data;
using Gallelio.InspectR.Utility.Mapper;
using Nito.AsyncEx;
using Realms;
using Xunit;

namespace InspectR.Tests
{
    /// <summary>The data layer: orders synced from the web service into the Realm store, then found, searched and
    /// updated through OrdersRepository, with subscribers told; an older database file migrated by RealmProvider; a photo
    /// kept in the database file when the app is started again.</summary>
    [Collection("App")]
    public class RealmTests
    {
        private readonly ApiServerFixture server;

        public RealmTests(ApiServerFixture server) => this.server = server;

        [Fact]
        public void SyncedOrdersAreFoundSearchedAndUpdated()
        {
            // A new folder for each run gives the started app an empty database.
            Environment.SetEnvironmentVariable("INSPECTR_DATA_DIR", Directory.CreateTempSubdirectory().FullName);
            using Phone phone = Phone.Start();
            // AsyncContext.Run keeps every await on this one thread, so the thread-bound Realm
            // instance stays usable across them.
            AsyncContext.Run(async () =>
            {
                Assert.True(await Dependency.For<AuthApi>().GetAuthTokenCredentialsAsync("inspector1", "Welcome1!"));
                var repo = Dependency.For<OrdersRepository>();
                var changes = new List<ChangeSet>();
                using var subscription = repo.Subscribe((_, change, _) => changes.Add(change));

                await repo.SynchronizeAsync();
                // Refreshing brings this thread's Realm up to the synced writes before it is read.
                await repo.Realm.RefreshAsync();

                var orders = (await repo.AllOrders()).ToList();
                Assert.Equal(new[] { "A1001", "A1002", "A1003", "A1004" }, orders.Select(o => o.ConfirmationCode).OrderBy(c => c));
                // Realm's first notification reports the initial state with no ChangeSet; the
                // sync's four inserts come in the second.
                Assert.Null(changes[0]);
                Assert.Equal(4, changes[1].InsertedIndices.Length);
                var order = await repo.ByConfirmationCode("A1002");
                // Searching by one order's policy number finds that order alone.
                Assert.Equal(new[] { order }, repo.SearchOrders(orders, order.PolicyNumber));
                Assert.NotEmpty(order.PhotoLabels);

                // The server's copy changes, then only that order is fetched again.
                server.Data.Update("inspector1", "A1002", o => o.Json["insuredPresentationName"] = "Sam Renamed");
                var changed = new List<string>();
                order.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
                await repo.UpdateSingleItemAsync("A1002", false);
                await repo.Realm.RefreshAsync();

                Assert.Equal("Sam Renamed", repo.Realm.Find<Order>("A1002").InsuredPresentationName);
                Assert.Contains(nameof(order.InsuredPresentationName), changed);
                Assert.Equal(3, changes.Count);

                // An update that awaits an answer from a thread of its own (as a device's callback) goes on on the worker realm's thread.
                var waiting = new TaskCompletionSource();
                var answer = new TaskCompletionSource();
                var threads = new List<int>();
                // The callback records its thread and signals waiting. It then pauses on answer
                // until another thread completes it, and records its thread again.
                var update = repo.Realm.UpdateAsync<Order, string>("A1002", async o =>
                {
                    threads.Add(Environment.CurrentManagedThreadId);
                    waiting.SetResult();
                    await answer.Task;
                    threads.Add(Environment.CurrentManagedThreadId);
                    o.InspectorNotes = "Gate code 4411";
                });
                await waiting.Task;
                // LongRunning gives SetResult a thread of its own, so equal ids show the callback
                // resumed on its first thread and not on that one.
                await Task.Factory.StartNew(answer.SetResult, TaskCreationOptions.LongRunning);
                await update;
                Assert.Equal(threads[0], threads[1]);
                Assert.Equal("Gate code 4411", repo.Realm.Find<Order>("A1002").InspectorNotes);
            });
        }

        [Fact]
        public void ListsMapIntoEnumerableAndArrayDestinations()
        {
            // Each DateTime in the list must map to a DateTimeOffset with a zero offset, both for
            // the interface destination and for the array destination.
            var mapper = new Mapper(MapperUtil.BuildConfig());
            var days = new List<DateTime> { new DateTime(2026, 3, 5), new DateTime(2026, 3, 6) };
            var expected = days.Select(d => new DateTimeOffset(d, TimeSpan.Zero)).ToArray();

            Assert.Equal(expected, mapper.Map<IEnumerable<DateTimeOffset>>(days));
            Assert.Equal(expected, mapper.Map<DateTimeOffset[]>(days));
        }

        [Fact]
        public void AnOlderDatabaseIsMigratedWhenTheAppOpensIt()
        {
            string dataDirectory = Directory.CreateTempSubdirectory().FullName;
            Environment.SetEnvironmentVariable("INSPECTR_DATA_DIR", dataDirectory);
            // The database file an older app version left behind (schema version 1) in the app's files folder; the app
            // opens it with a configuration of its own, so it reads the file.
            var oldConfig = new RealmConfiguration(Path.Combine(Directory.CreateDirectory(Path.Combine(dataDirectory, "files")).FullName, "default_Production.realm")) { SchemaVersion = 1 };
            // The old Realm is disposed before the app starts, so only the app's own instance has
            // the file open.
            using (var old = Realm.GetInstance(oldConfig))
            {
                // A label from the old schema, with AlwaysShow left unset, on an order marked with
                // SystemVersion 1.
                old.Write(() => old.Add(new Order { ConfirmationCode = "M1", Flags = new OrderFlags { SystemVersion = 1 }, PhotoLabels = { new PhotoLabel { Key = "M1.27", Id = 27 } } }));
            }
            using Phone phone = Phone.Start();

            var label = Dependency.For<RealmProvider>().Instance.Find<PhotoLabel>("M1.27");

            // The migration that ran when the app opened the file set AlwaysShow on the existing
            // label.
            Assert.True(label.AlwaysShow);
        }

        [Fact]
        public void APhotoNotUploadedIsStillThereWhenTheAppIsStartedAgainAndIsThenSent()
        {
            string device = Directory.CreateTempSubdirectory().FullName, dataDirectory = Directory.CreateTempSubdirectory().FullName;
            File.Copy(Path.Combine(AppContext.BaseDirectory, "sample-photo.jpg"), Path.Combine(Directory.CreateDirectory(Path.Combine(device, "camera")).FullName, "shot.jpg"));
            File.WriteAllText(Path.Combine(device, "location.txt"), "39.8 -89.64");
            Environment.SetEnvironmentVariable("INSPECTR_DEVICE_DIR", device);
            // Both phones share dataDirectory, so the second starts on the database the first
            // left.
            using (Phone phone = Phones.StartPhone(dataDirectory))
            {
                Phones.SignIn(phone, "inspector1", "Welcome1!", "No");
                phone.WaitFor("4 of 4 orders shown");
                phone.Run("tap P-000-1003");
                phone.WaitFor("All Photos");
                phone.Run("tap Kitchen");
                phone.WaitFor("[Take Photo]");
                phone.Run("answer Take Photo");
                // Upload (1) shows the photo is stored and waiting; quit ends the app before any
                // upload.
                phone.WaitFor("Upload (1)");
                phone.Run("quit");
            }

            using (Phone phone = Phones.StartPhone(dataDirectory))
            {
                phone.WaitFor("4 of 4 orders shown");
                phone.Run("tap P-000-1003");
                // After the restart, the order still counts one photo to upload.
                phone.WaitFor("Upload (1)");
                // The cleanup an hour later keeps the files of the photo waiting for upload.
                string photos = Dependency.For<FileSystemService>().PrivatePhotosDirectory;
                string[] files = Directory.GetFiles(photos, "*", SearchOption.AllDirectories);
                foreach (string file in files)
                    File.SetLastWriteTimeUtc(file, DateTime.UtcNow.AddHours(-2));
                Dependency.Inject<CleanupPhotosTask>().ExecuteAsync().Wait();
                Assert.Equal(2, files.Count(File.Exists));

                // Sent by upload all, which, unlike the order's own Upload, asks for no network interface besides loopback.
                phone.Run("tap Menu");
                // The drawer's Ready to Upload item shows 1 before it is tapped.
                phone.WaitFor("#DrawerItemLabel \"Ready to Upload\"\n  Label \"1\"");
                phone.Run("tap Ready to Upload");
                phone.WaitFor("1 of 1 orders shown");
                // The same text as UploadAll in PhotoJobsTests.
                phone.Run("tap \U000F0552");
                phone.WaitFor("[Upload]");
                phone.Run("answer Upload");
                phone.WaitFor("Data Warning");
                phone.Run("answer Upload Anyways");
                phone.WaitFor("1 photos were successfully uploaded");
                OrderPhoto photo = Dependency.For<OrdersRepository>().Realm.Find<Order>("A1003").Photos.Single(p => p.Label.Name == "Kitchen");
                // The server holds the photo under the BfileId the record got from the upload.
                Assert.NotNull(server.Data.Photo(photo.BfileId));
            }
        }
    }
}
