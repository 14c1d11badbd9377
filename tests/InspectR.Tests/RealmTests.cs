using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AndroidHost;
using Gallelio.InspectR.IoC;
using Gallelio.InspectR.Models.Realm;
using Gallelio.InspectR.Services.Api;
using Gallelio.InspectR.Services.Data;
using Nito.AsyncEx;
using Realms;
using Xunit;

namespace InspectR.Tests
{
    /// <summary>The data layer: orders synced from the web service into the Realm store, then found, searched and
    /// updated through OrdersRepository, with subscribers told; an older database migrated by RealmProvider.</summary>
    [Collection("App")]
    public class RealmTests
    {
        private readonly ApiServerFixture server;

        public RealmTests(ApiServerFixture server) => this.server = server;

        [Fact]
        public void SyncedOrdersAreFoundSearchedAndUpdated()
        {
            Environment.SetEnvironmentVariable("INSPECTR_DATA_DIR", Directory.CreateTempSubdirectory().FullName);
            using Phone phone = Phone.Start();
            AsyncContext.Run(async () =>
            {
                Assert.True(await Dependency.For<AuthApi>().GetAuthTokenCredentialsAsync("inspector1", "Welcome1!"));
                var repo = Dependency.For<OrdersRepository>();
                var changes = new List<ChangeSet>();
                using var subscription = repo.Subscribe((_, change, _) => changes.Add(change));

                await repo.SynchronizeAsync();
                await repo.Realm.RefreshAsync();

                var orders = (await repo.AllOrders()).ToList();
                Assert.Equal(new[] { "A1001", "A1002", "A1003", "A1004" }, orders.Select(o => o.ConfirmationCode).OrderBy(c => c));
                Assert.Equal(4, changes.Single().InsertedIndices.Length);
                var order = await repo.ByConfirmationCode("A1002");
                Assert.Equal(new[] { order }, repo.SearchOrders(orders, order.PolicyNumber));
                Assert.NotEmpty(order.PhotoLabels);

                server.Data.Update("inspector1", "A1002", o => o.Json["insuredPresentationName"] = "Sam Renamed");
                var changed = new List<string>();
                order.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
                await repo.UpdateSingleItemAsync("A1002", false);
                await repo.Realm.RefreshAsync();

                Assert.Equal("Sam Renamed", repo.Realm.Find<Order>("A1002").InsuredPresentationName);
                Assert.Contains(nameof(order.InsuredPresentationName), changed);
                Assert.Equal(2, changes.Count);
            });
        }

        [Fact]
        public void AnOlderDatabaseIsMigratedWhenTheAppOpensIt()
        {
            string dataDirectory = Directory.CreateTempSubdirectory().FullName;
            Environment.SetEnvironmentVariable("INSPECTR_DATA_DIR", dataDirectory);
            // The database an older app version left behind (schema version 1) in the app's files folder.
            var oldConfig = new RealmConfiguration(Path.Combine(dataDirectory, "files", "default_Production.realm")) { SchemaVersion = 1 };
            using (var old = Realm.GetInstance(oldConfig))
            {
                old.Write(() => old.Add(new Order { ConfirmationCode = "M1", Flags = new OrderFlags { SystemVersion = 1 }, PhotoLabels = { new PhotoLabel { Key = "M1.27", Id = 27 } } }));
            }
            using Phone phone = Phone.Start();

            var label = Dependency.For<RealmProvider>().Instance.Find<PhotoLabel>("M1.27");

            Assert.True(label.AlwaysShow);
        }
    }
}
