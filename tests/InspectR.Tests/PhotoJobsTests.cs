/*
 * Drives the app through its screen to test an order's photos: taking, importing, marking
 * unavailable, selecting, deleting, uploading and relabelling. OnOrder starts a phone on a fresh
 * data folder, with a device folder whose camera and gallery each hold the sample photo, then
 * signs in and opens an order. Helpers answer dialogs and poll the Realm records until a screen
 * action has reached them. One test changes the shared API server's data to make uploads fail.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using AndroidHost;
using Gallelio.InspectR.IoC;
using Gallelio.InspectR.Models.Realm;
using Gallelio.InspectR.Services;
using Gallelio.InspectR.Services.Abstract;
using Gallelio.InspectR.Services.Data;
using Gallelio.InspectR.UI.Controls.Order;
using Gallelio.InspectR.UI.Pages;
using ApiServer;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using static InspectR.Tests.Phones;

namespace InspectR.Tests
{
    /// <summary>The photo jobs: taking and adding photos, uploading them, and a photo's details, through the screen.</summary>
    [Collection("App")]
    public class PhotoJobsTests
    {
        /// <summary>
        /// Texts looked for on the screen and passed to tap; FirstPhotos counts Unavailable on the
        /// screen to tell when a label's button has changed.
        /// </summary>
        private const string Unavailable = "\U000F05DF", Delete = "\U000F01B4", UploadAll = "\U000F0552", SelectAll = "\U000F0486";

        private readonly ApiServerFixture server;

        public PhotoJobsTests(ApiServerFixture server) => this.server = server;

        /// <summary>A new phone whose device folder has a camera picture and a gallery picture, signed in and on the order's page.</summary>
        private static (Phone Phone, string Device) OnOrder(string user, string password, string policy, int orders)
        {
            // The device folder is set before the phone starts, so its camera and gallery read
            // these copies. It stays set after the helper returns, and each phone gets an empty
            // data folder of its own.
            string device = Directory.CreateTempSubdirectory().FullName;
            foreach (string folder in new[] { "camera", "gallery" })
                File.Copy(Path.Combine(AppContext.BaseDirectory, "sample-photo.jpg"), Path.Combine(Directory.CreateDirectory(Path.Combine(device, folder)).FullName, "shot.jpg"));
            Environment.SetEnvironmentVariable("INSPECTR_DEVICE_DIR", device);
            Phone phone = StartPhone(Directory.CreateTempSubdirectory().FullName);
            SignIn(phone, user, password, "No");
            // Waiting for the full orders count lets the first sync finish before an order is
            // tapped.
            phone.WaitFor($"{orders} of {orders} orders shown");
            phone.Run($"tap {policy}");
            phone.WaitFor("All Photos");
            return (phone, device);
        }

        /// <summary>
        /// Looks the order up again on each call, so every assertion and poll reads the current
        /// record.
        /// </summary>
        private static Order Order(string code) => Dependency.For<OrdersRepository>().Realm.Find<Order>(code);

        /// <summary>
        /// Polls for up to 15 seconds and fails if the condition never holds, which gives a screen
        /// action time to reach the database.
        /// </summary>
        private static void Until(Func<bool> condition) => Assert.True(SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(15)));

        /// <summary>Gives a label its first photos through its menu or its "unavailable" button, once its button shows them.</summary>
        private static void FirstPhotos(Phone phone, string tap, params string[] answers)
        {
            // Split yields one more part than there are matches: three Unavailable texts give four
            // parts, so comparing lengths is enough.
            int Buttons() => phone.Screen().Split(Unavailable).Length;
            int before = Buttons();
            phone.Run($"tap {tap}");
            foreach (string answer in answers)
            {
                // Each option is awaited in its bracketed screen form before it is chosen, so the
                // answers go in the order the dialogs ask.
                phone.WaitFor($"[{answer}]");
                phone.Run($"answer {answer}");
            }
            // Done once fewer Unavailable texts show, because the tapped label's button now shows
            // its photos.
            Until(() => Buttons() < before);
        }

        private static void AddUnavailable(Phone phone) => FirstPhotos(phone, Unavailable, "Yes");

        [Fact]
        public void PhotosAreTakenAddedFromTheGalleryMarkedUnavailableSelectedAndDeleted()
        {
            var (phone, device) = OnOrder("inspector1", "Welcome1!", "P-000-1001", 4);
            using (phone)
            {
                // Without a GPS fix no photo is taken.
                phone.Run("tap Front");
                phone.WaitFor("[Take Photo]");
                phone.Run("answer Take Photo");
                phone.WaitFor("Could Not Acquire Location");
                phone.Run("answer OK");
                // With location.txt written, the next attempt gets a fix, and the same taps now
                // take the Front photo.
                File.WriteAllText(Path.Combine(device, "location.txt"), "39.8 -89.64");
                FirstPhotos(phone, "Front", "Take Photo");
                AddUnavailable(phone);
                Assert.True(Order("A1001").PhotoLabels.Single(l => l.Name == "Kitchen").MainPhoto.IsSystemImage);
                Assert.Single(Directory.GetFiles(Path.Combine(device, "gallery"), "A1001_Exterior_Front_*.jpg"));

                // The gallery now also holds the camera's copy, whose name is taken: it is stored under a name of its own.
                phone.Run("tap All Photos");
                phone.WaitFor("Got It");
                phone.Run("tap Got It");
                Assert.True(Dependency.For<AppPreferencesService>().ShownPhotoGalleryOnboarding);
                phone.Run("tap SpeedDialButton");
                phone.Run("tap Add Photos from Gallery");
                // Front and the Kitchen placeholder, plus the gallery's two files (the sample copy
                // and the camera's copy), make four.
                Until(() => Order("A1001").Photos.Count == 4);
                string photos = Dependency.For<FileSystemService>().PrivatePhotosDirectory;
                // Path.Combine turns a null ThumbFilePath into the folder itself, which
                // File.Exists reports as false, so the wait lasts until every photo has a
                // thumbnail file.
                Until(() => Order("A1001").Photos.All(p => File.Exists(Path.Combine(photos, p.ThumbFilePath ?? ""))));
                Assert.Equal(4, Order("A1001").Photos.Select(p => p.FilePath).Distinct().Count());

                // Remembered before the delete, to check that the photo the long press selects is
                // the one removed.
                OrderPhoto first = Order("A1001").Photos.OrderBy(p => p.Sequence).First();
                // The tiles rebuilt after the import can be held once they are drawn (have their renderers).
                Until(() => { try { return phone.Run("longpress PhotoImageView") == null; } catch (InvalidOperationException) { return false; } });
                phone.WaitFor("1 photo selected");
                phone.Run($"tap {Delete}");
                phone.WaitFor("Are you sure you want to delete 1 photos?");
                phone.Run("answer Delete");
                Until(() => Order("A1001").Photos.Count == 3);
                Assert.DoesNotContain(first, Order("A1001").Photos);
                Assert.Equal(6, Directory.GetFiles(Path.Combine(photos, "A1001")).Length);
            }
        }

        [Fact]
        public void SelectAllLeavesUploadedPhotosOutAndTheGridFollowsTheScreensWidth()
        {
            var (phone, _) = OnOrder("inspector1", "Welcome1!", "P-000-1002", 4);
            using (phone)
            {
                // Kitchen gets a placeholder through its menu and AddUnavailable gives another
                // label one, next to the order's photo that is already uploaded.
                FirstPhotos(phone, "Kitchen", "Add Unavailable Photo", "Yes");
                AddUnavailable(phone);
                // Counted first, because Select All must pick exactly these, as the selected count
                // and the delete prompt then check.
                int local = Order("A1002").Photos.Count(p => !p.HasBeenUploaded);
                phone.Run("tap All Photos");
                phone.WaitFor("Got It");
                phone.Run("tap Got It");

                // Turned sideways, the tiles take fewer rows.
                var page = (PhotosPage)FormsScreen.PageOnTop;
                // Read on the main thread; tiles in one row share the Y of their AbsoluteLayout
                // bounds, so the distinct Y values count the rows.
                int Rows() => Device.InvokeOnMainThreadAsync(() => ((Layout<View>)page.FindByName<ScrollView>("PhotosViewWrapper").Content).Children
                    .OfType<PhotoTile>().Select(t => AbsoluteLayout.GetLayoutBounds(t).Y).Distinct().Count()).Result;
                int upright = Rows();
                // Swapping height and width gives the page a sideways shape; wider rows hold more
                // tiles, so fewer rows are needed.
                Device.InvokeOnMainThreadAsync(() => page.Layout(new Rectangle(0, 0, page.Height, page.Width))).Wait();
                Assert.True(Rows() < upright);

                Until(() => { try { return phone.Run("longpress Kitchen") == null; } catch (InvalidOperationException) { return false; } });
                phone.WaitFor("1 photo selected");
                phone.Run($"tap {SelectAll}");
                phone.WaitFor($"{local} photos selected");
                phone.Run($"tap {Delete}");
                phone.WaitFor($"Are you sure you want to delete {local} photos?");
                phone.Run("answer Delete");
                Until(() => Order("A1002").Photos.Count == 1);
                Assert.True(Order("A1002").Photos.Single().HasBeenUploaded);
            }
        }

        [Fact]
        public void AllPhotosReadyToUploadAreSentAfterTheDataWarningAndShowTheServersThumbnails()
        {
            var (phone, _) = OnOrder("inspector2", "Welcome2!", "P-000-2001", 1);
            using (phone)
            {
                // Every label the order still needs gets its "unavailable" placeholders, so the order is ready to upload.
                while (phone.Screen().Contains(Unavailable))
                    AddUnavailable(phone);
                // Realm objects are live, so this list later shows the same photos' upload state
                // without a new lookup.
                var local = Order("B2001").Photos.Where(p => !p.HasBeenUploaded).ToList();

                // Uploads the server refuses (the order is not the inspector's there) are not counted as sent.
                StoredOrder stored = server.Data.StoredOrders.Single(o => (string)o.Json["id"] == "B2001");
                // The owner is put back right after, before the screen's upload needs it.
                stored.User = "inspector3";
                var refused = Device.InvokeOnMainThreadAsync(() => Dependency.For<PhotoService>().UploadOrderPhotosAsync(Order("B2001"), FormsScreen.PageOnTop)).Result;
                stored.User = "inspector2";
                // Each refused photo comes back as one exception, and none counts as sent.
                Assert.Equal((0, local.Count), (refused.SuccessfulPhotos, refused.Exceptions.Count));
                Assert.DoesNotContain(local, p => p.HasBeenUploaded);
                phone.Run("tap Menu");
                phone.Run("tap Ready to Upload");
                phone.WaitFor("1 of 1 orders shown");

                // Cancelling the data warning sends nothing.
                phone.Run($"tap {UploadAll}");
                phone.WaitFor($"Are you sure you want to upload {local.Count} total photos for 1 orders?");
                phone.Run("answer Upload");
                phone.WaitFor("Data Warning");
                phone.Run("answer Cancel");
                Assert.DoesNotContain(local, p => p.HasBeenUploaded);

                phone.Run($"tap {UploadAll}");
                phone.WaitFor("[Upload]");
                phone.Run("answer Upload");
                phone.WaitFor("Data Warning");
                phone.Run("answer Upload Anyways");
                phone.WaitFor($"{local.Count} photos were successfully uploaded");
                phone.Run("answer OK");
                // With all its photos sent, the order leaves the Ready to Upload list.
                phone.WaitFor("0 of 0 orders shown");
                foreach (OrderPhoto photo in local)
                {
                    Assert.True(photo.HasBeenUploaded);
                    // After upload the local file path is cleared, and the thumbnail is the
                    // server's, found by BfileId.
                    Assert.Null(photo.FilePath);
                    Assert.Equal($"{ApiServerFixture.BaseUrl}/photos/{photo.BfileId}/thumb", photo.ThumbImageSource);
                    Assert.NotNull(server.Data.Photo(photo.BfileId));
                }
            }
        }

        [Fact]
        public void APhotosDetailsRelabelItShowItFullScreenAndDeleteIt()
        {
            var (phone, _) = OnOrder("inspector1", "Welcome1!", "P-000-1004", 4);
            using (phone)
            {
                FirstPhotos(phone, "Kitchen", "Add Unavailable Photo", "Yes");
                AddUnavailable(phone);
                AddUnavailable(phone);
                OrderPhoto kitchen = Order("A1004").PhotoLabels.Single(l => l.Name == "Kitchen").MainPhoto;
                // A page given only the order shows its first photo.
                Assert.Equal(Order("A1004").Photos.First().Id, Device.InvokeOnMainThreadAsync(() => new PhotoDetailsPage { Order = Order("A1004") }.SelectedPhoto?.Id).Result);
                // Numbered last (as a sync may renumber it), the first photo added is the carousel's last.
                Device.InvokeOnMainThreadAsync(() => Dependency.For<PhotosRepository>().Realm.Write(() => kitchen.Sequence = 10)).Wait();
                // [^2] is second from the end by Sequence: the photo just before Kitchen, which is
                // expected on screen once Kitchen is deleted.
                int beforeKitchen = Order("A1004").Photos.OrderBy(p => p.Sequence).ToList()[^2].Id;
                phone.Run("tap Kitchen");
                phone.WaitFor("[View Photo]");
                phone.Run("answer View Photo");
                phone.WaitFor("Search labels...");

                // The search keeps the photo's own label in the list.
                phone.Run("type \"Search labels...\" roo");
                phone.Run("back");
                // Front dropping out shows the filter on roo has applied; Kitchen stays although
                // it does not match, because it is the photo's own label.
                Until(() => !phone.Screen().Contains("Label \"Front\""));
                string labels = phone.Screen();
                Assert.Contains("Label \"Kitchen\"", labels);
                Assert.Contains("Label \"Roof\"", labels);
                phone.Run("tap Roof");
                Until(() => kitchen.Label?.Name == "Roof");

                phone.Run("tap PhotoImageView");
                // WaitFor returns the screen text once a title starting with A1004_ appears, and
                // that text must show the viewer's CachedImage.
                Assert.Contains("CachedImage #Image", phone.WaitFor("== A1004_"));
                Assert.True(File.Exists(((FileImageSource)((PhotoViewer)FormsScreen.PageOnTop).ImageSource).File));
                phone.Run("back");
                phone.WaitFor("Search labels...");

                phone.Run($"tap {Delete}");
                phone.WaitFor("Delete Photo:");
                phone.Run("answer Cancel");
                Assert.Equal(3, Order("A1004").Photos.Count);
                var details = (PhotoDetailsPage)FormsScreen.PageOnTop;
                // Deletes the shown photo three times, waiting each time for the count to fall to
                // the next value.
                foreach (int left in new[] { 2, 1, 0 })
                {
                    phone.Run($"tap {Delete}");
                    phone.WaitFor("Delete Photo:");
                    phone.Run("answer Delete");
                    Until(() => Order("A1004").Photos.Count == left);
                    // The carousel's last photo deleted, the one before it is shown.
                    if (left == 2)
                        Until(() => details.SelectedPhoto?.Id == beforeKitchen);
                }
                // With no photos left, the details page closes back to the order's page.
                phone.WaitFor("== P-000-1004 ==");
            }
        }
    }
}
