using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using Gallelio.InspectR.IoC;
using Gallelio.InspectR.Options;
using Gallelio.InspectR.Realms;
using Gallelio.InspectR.Services.Abstract;
using Realms;

namespace Gallelio.InspectR.Services.Data
{
    /// <summary>
    /// Opens the app's Realm database: one file per environment in the data directory, at the
    /// schema version of the newest migration. Opening an older file runs the migrations in order.
    /// </summary>
    public class RealmProvider
    {
        private readonly Lazy<RealmConfiguration> configuration;
        private readonly ThreadLocal<Realm> instances;

        public RealmProvider(
            FileSystemService fileSystem,
            IOptions<RealmOptions> realmOptions,
            IOptions<GeneralOptions> generalOptions)
        {
            configuration = new Lazy<RealmConfiguration>(() => BuildConfiguration(
                Path.Combine(fileSystem.DataDirectory, string.Format(realmOptions.Value.DbNameTemplate, generalOptions.Value.Environment))));
            instances = new ThreadLocal<Realm>(() => Realm.GetInstance(configuration.Value));
        }

        /// <summary>
        /// The calling thread's instance; a Realm instance must stay on the thread that opened it.
        /// </summary>
        public Realm Instance => instances.Value;

        /// <summary>
        /// Runs the work on a fresh instance, disposed afterwards; the caller refreshes its own
        /// instance to see what was written.
        /// </summary>
        public void WithInstance(Action<Realm> workFunction)
        {
            using var realm = Realm.GetInstance(configuration.Value);
            workFunction(realm);
        }

        public TResult WithInstance<TResult>(Func<Realm, TResult> workFunction)
        {
            using var realm = Realm.GetInstance(configuration.Value);
            return workFunction(realm);
        }

        public async Task WithInstanceAsync(Func<Realm, Task> workFunction)
        {
            using var realm = await Realm.GetInstanceAsync(configuration.Value);
            await workFunction(realm);
        }

        public async Task<TResult> WithInstanceAsync<TResult>(Func<Realm, Task<TResult>> workFunction)
        {
            using var realm = await Realm.GetInstanceAsync(configuration.Value);
            return await workFunction(realm);
        }

        /// <summary>
        /// The schema version is the highest ToSchemaVersion of the migrations. A file at an older
        /// version gets every migration from its version on, in FromSchemaVersion order.
        /// </summary>
        private static RealmConfiguration BuildConfiguration(string databasePath)
        {
            var migrations = typeof(RealmProvider).Assembly.GetTypes()
                .Select(type => (Type: type, Attribute: type.GetCustomAttribute<RealmMigrationAttribute>()))
                .Where(migration => migration.Attribute != null && typeof(IRealmMigration).IsAssignableFrom(migration.Type))
                .OrderBy(migration => migration.Attribute.FromSchemaVersion)
                .ToList();

            return new RealmConfiguration(databasePath)
            {
                SchemaVersion = migrations.Max(migration => migration.Attribute.ToSchemaVersion),
                MigrationCallback = (migration, oldSchemaVersion) =>
                {
                    foreach (var (type, _) in migrations.Where(m => m.Attribute.FromSchemaVersion >= oldSchemaVersion))
                    {
                        var realmMigration = (IRealmMigration)Dependency.Inject(type);
                        realmMigration.Migrate(migration.OldRealm, migration.NewRealm);
                    }
                }
            };
        }
    }
}
