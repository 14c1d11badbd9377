// Stands in for the Realm package's Realms.Realm (an open database), Transaction, RealmConfiguration, Migration and
// ThreadSafeReference, over the RealmStore of the configuration's path, kept in the database file there.
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Realms.Exceptions;

namespace Realms
{
    public class Realm : IDisposable
    {
        internal readonly RealmStore store;
        private long seenVersion;
        private Transaction transaction;

        private Realm(RealmConfiguration config, RealmStore store)
        {
            Config = config;
            this.store = store;
            seenVersion = store.Version;
        }

        public RealmConfiguration Config { get; }

        /// <summary>
        /// Opens the database at the configuration's path, reading the file there when its store is new. A file of an
        /// older schema version is migrated first: the configuration's migration callback runs inside a write, and a
        /// failure leaves the data as it was.
        /// </summary>
        public static Realm GetInstance(RealmConfiguration config)
        {
            var store = RealmStore.For(config);
            var realm = new Realm(config, store);
            lock (store)
            {
                if (store.SchemaVersion == null && File.Exists(config.DatabasePath))
                    store.Load(realm);
                if (store.SchemaVersion > config.SchemaVersion)
                    throw new RealmException($"Provided schema version {config.SchemaVersion} is less than last set version {store.SchemaVersion}.");
                if (store.SchemaVersion < config.SchemaVersion)
                {
                    using (var migrationWrite = realm.BeginWrite())
                    {
                        config.MigrationCallback?.Invoke(new Migration(new Realm(config, store), realm), store.SchemaVersion.Value);
                        migrationWrite.Commit();
                    }
                }
                if (store.SchemaVersion != config.SchemaVersion)
                {
                    store.SchemaVersion = config.SchemaVersion;
                    store.Save();
                }
            }
            return realm;
        }

        public static Task<Realm> GetInstanceAsync(RealmConfiguration config) => Task.Run(() => GetInstance(config));

        /// <summary>
        /// A live query: each enumeration sees the objects stored at that moment.
        /// </summary>
        public IQueryable<T> All<T>() where T : RealmObject =>
            new RealmObject.Live(() => store.All(typeof(T))).Cast<T>().AsQueryable();

        public T Find<T>(string primaryKey) where T : RealmObject => (T)store.Find(typeof(T), primaryKey);

        public T Find<T>(long? primaryKey) where T : RealmObject => (T)store.Find(typeof(T), primaryKey);

        /// <summary>
        /// The object of the named class as a dynamic object, as a migration reads the old data.
        /// </summary>
        public dynamic Find(string className, string primaryKey) => FindDynamic(className, primaryKey);

        public dynamic Find(string className, long? primaryKey) => FindDynamic(className, primaryKey);

        private object FindDynamic(string className, object primaryKey)
        {
            var type = store.TypeNamed(className);
            var row = type == null ? null : store.Find(type, primaryKey);
            return row == null ? null : new DynamicRow(row);
        }

        public T Add<T>(T obj, bool update = false) where T : RealmObject
        {
            store.Add(obj, update, this);
            return obj;
        }

        public void Remove(RealmObject obj) => store.Remove(obj);

        public Transaction BeginWrite()
        {
            if (transaction != null)
                throw new RealmException("This Realm is already in a write transaction.");
            store.WriteLock.Wait();
            return transaction = new Transaction(this);
        }

        internal void EndWrite() => transaction = null;

        public void Write(Action action)
        {
            using (var write = BeginWrite())
            {
                action();
                write.Commit();
            }
        }

        /// <summary>
        /// Lets the change notifications already posted to this thread run first; true if the data changed since
        /// the last refresh of this instance.
        /// </summary>
        public async Task<bool> RefreshAsync()
        {
            await Task.Yield();
            var version = store.Version;
            var changed = version != seenVersion;
            seenVersion = version;
            return changed;
        }

        public T ResolveReference<T>(ThreadSafeReference.Object<T> reference) where T : RealmObject
        {
            var row = reference.Value.row;
            return row != null && !row.removed && row.realm.store == store ? (T)row : null;
        }

        public void Dispose() => transaction?.Dispose();

        /// <summary>
        /// A stored object read by property name. The store keeps one schema, the current model classes, so a
        /// property that an older schema had and the classes no longer have was never stored: it reads as null.
        /// </summary>
        private sealed class DynamicRow : DynamicObject
        {
            private readonly RealmObject row;

            public DynamicRow(RealmObject row) => this.row = row;

            public override bool TryGetMember(GetMemberBinder binder, out object result)
            {
                result = row.GetType().GetProperty(binder.Name)?.GetValue(row);
                return true;
            }
        }
    }

    /// <summary>
    /// A write. Commit stores it in the file and makes it visible to listeners; disposing it uncommitted rolls every
    /// change back.
    /// </summary>
    public class Transaction : IDisposable
    {
        private readonly Realm realm;
        private readonly Dictionary<RealmObject, Dictionary<string, object>> before;
        internal readonly List<RealmObject> Added = new List<RealmObject>();
        internal readonly List<RealmObject> Removed = new List<RealmObject>();
        /// <summary>Objects that Add(update) made into another object of a stored row, with their values at that moment.</summary>
        internal readonly Dictionary<RealmObject, Dictionary<string, object>> AddedAliases = new Dictionary<RealmObject, Dictionary<string, object>>();
        private bool done;

        internal Transaction(Realm realm)
        {
            this.realm = realm;
            before = realm.store.All().ToDictionary(row => row, RealmStore.Snapshot);
            realm.store.Current = this;
        }

        public void Commit()
        {
            var changed = new Dictionary<RealmObject, List<string>>();
            foreach (var entry in before.Where(e => !e.Key.removed))
            {
                SyncAliases(entry.Key, entry.Value);
                var names = RealmStore.Changes(entry.Value, RealmStore.Snapshot(entry.Key));
                if (names.Count > 0)
                    changed[entry.Key] = names;
            }
            var anything = changed.Count > 0 || Added.Count > 0 || Removed.Count > 0;
            if (anything)
                realm.store.Save();
            End();
            if (!anything)
                return;
            realm.store.Version++;
            foreach (var entry in changed)
            {
                foreach (var accessor in entry.Key.Accessors())
                    entry.Value.ForEach(accessor.NotifyChanged);
            }
            Notifications.Publish(new HashSet<RealmObject>(changed.Keys));
        }

        public void Dispose()
        {
            if (done)
                return;
            foreach (var row in Added)
                realm.store.Detach(row);
            foreach (var row in Removed)
                realm.store.Attach(row);
            foreach (var entry in before)
            {
                RealmStore.Restore(entry.Key, entry.Value);
                SyncAliases(entry.Key, null);
            }
            End();
        }

        private void End()
        {
            done = true;
            realm.store.Current = null;
            realm.EndWrite();
            realm.store.WriteLock.Release();
        }

        /// <summary>
        /// Plain models keep their values in each object, so the objects of one row are brought together: a
        /// value written through another object of the row goes to the row, then the row's values to all of them.
        /// An object made part of the row in this write is compared with its values of that moment.
        /// </summary>
        private void SyncAliases(RealmObject row, Dictionary<string, object> snapshot)
        {
            var aliases = row.Accessors().Skip(1).ToList();
            var scalars = ObjectSchema.For(row.GetType()).Scalars;
            foreach (var property in scalars)
            {
                foreach (var alias in aliases)
                {
                    var value = property.GetValue(alias);
                    var start = snapshot != null && AddedAliases.TryGetValue(alias, out var added) ? added : snapshot;
                    if (start != null && !Equals(value, start[property.Name]) && Equals(property.GetValue(row), start[property.Name]))
                        property.SetValue(row, value);
                }
                foreach (var alias in aliases)
                    property.SetValue(alias, property.GetValue(row));
            }
        }
    }

    public class RealmConfiguration
    {
        public delegate void MigrationCallbackDelegate(Migration migration, ulong oldSchemaVersion);

        public RealmConfiguration(string optionalPath = null) => DatabasePath = optionalPath ?? "default.realm";

        public string DatabasePath { get; }

        public ulong SchemaVersion { get; set; }

        public MigrationCallbackDelegate MigrationCallback { get; set; }
    }

    public class Migration
    {
        internal Migration(Realm oldRealm, Realm newRealm)
        {
            OldRealm = oldRealm;
            NewRealm = newRealm;
        }

        public Realm OldRealm { get; }

        public Realm NewRealm { get; }
    }

    public abstract class ThreadSafeReference
    {
        public static Object<T> Create<T>(T value) where T : RealmObject => new Object<T>(value);

        public class Object<T> : ThreadSafeReference where T : RealmObject
        {
            internal Object(T value) => Value = value;

            internal T Value { get; }
        }
    }
}
