// Part of the Realm stand-in (the database file itself): the objects stored under one database path, kept as JSON in
// the file there and shared by the Realms opened on the path with one configuration. A configuration that opens the
// path anew (the app started again, in this process too) gets a store read from the file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Realms.Exceptions;

namespace Realms
{
    /// <summary>
    /// Holds each managed object in memory, in one list per model type plus an index from (type,
    /// primary key) to the object, and writes the database file only when Save runs, then in full,
    /// as one JSON document, whereas the Realm library keeps its data in its own binary file
    /// format.
    /// </summary>
    internal sealed class RealmStore
    {
        private static readonly Dictionary<string, RealmStore> Stores = new Dictionary<string, RealmStore>();

        private readonly Dictionary<Type, List<RealmObject>> tables = new Dictionary<Type, List<RealmObject>>();
        private readonly Dictionary<(Type, object), RealmObject> keys = new Dictionary<(Type, object), RealmObject>();

        /// <summary>One write at a time, as in Realm; a second writer waits.</summary>
        internal readonly SemaphoreSlim WriteLock = new SemaphoreSlim(1, 1);
        internal ulong? SchemaVersion;
        internal long Version;
        internal Transaction Current;
        private readonly RealmConfiguration config;
        private readonly object saving = new object();

        private RealmStore(RealmConfiguration config) => this.config = config;

        public static RealmStore For(RealmConfiguration config)
        {
            lock (Stores)
            {
                if (!Stores.TryGetValue(config.DatabasePath, out var store) || store.config != config)
                    Stores[config.DatabasePath] = store = new RealmStore(config);
                return store;
            }
        }

        /// <summary>
        /// Writes every object with its values to the file: a link or a list item as the index of its object.
        /// </summary>
        public void Save()
        {
            // Each Save rewrites the file from all stored objects at once, and this lock keeps two
            // saves from interleaving; the Realm library instead persists each committed write
            // transaction to its file by itself, with no separate save step.
            lock (saving)
            {
                var rows = All();
                var index = rows.Select((row, i) => (row, i)).ToDictionary(e => e.row, e => e.i);
                object Ref(object link) => link == null ? null : (object)index[((RealmObject)link).row];
                var objects = rows.Select(row => new
                {
                    Type = $"{row.GetType().FullName}, {row.GetType().Assembly.GetName().Name}",
                    Values = Snapshot(row).ToDictionary(e => e.Key, e => e.Value is object[] items ? items.Select(Ref).ToArray() : e.Value is RealmObject ? Ref(e.Value) : e.Value),
                });
                File.WriteAllText(config.DatabasePath, JsonConvert.SerializeObject(new { SchemaVersion, Objects = objects }));
            }
        }

        /// <summary>
        /// Reads the objects of the file into the store, managed by realm.
        /// </summary>
        public void Load(Realm realm)
        {
            var file = JsonConvert.DeserializeObject<JObject>(File.ReadAllText(config.DatabasePath), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
            SchemaVersion = (ulong)file["SchemaVersion"];
            var objects = (JArray)file["Objects"];
            var rows = objects.Select(o => (RealmObject)Activator.CreateInstance(Type.GetType((string)o["Type"], true))).ToList();
            RealmObject Row(JToken token) => token.Type == JTokenType.Null ? null : rows[(int)token];
            for (var i = 0; i < rows.Count; i++)
            {
                var row = rows[i];
                var type = row.GetType();
                var schema = ObjectSchema.For(type);
                row.row = row;
                row.realm = realm;
                row.values = new Dictionary<string, object>();
                foreach (var entry in (JObject)objects[i]["Values"])
                {
                    var property = type.GetProperty(entry.Key);
                    var propertyType = property.PropertyType;
                    if (propertyType.IsGenericType && propertyType.GetGenericTypeDefinition() == typeof(IList<>))
                    {
                        ((IRealmList)row.ListFor(entry.Key, propertyType.GetGenericArguments()[0])).Reset(entry.Value.Select(Row).ToArray());
                        continue;
                    }
                    var value = typeof(RealmObject).IsAssignableFrom(propertyType) ? Row(entry.Value) : entry.Value.ToObject(propertyType);
                    if (schema.Helper == null)
                        property.SetValue(row, value);
                    else
                        row.values[entry.Key] = value;
                }
                foreach (var (name, field, itemType) in schema.Lists)
                    field.SetValue(row, row.ListFor(name, itemType));
                if (!tables.TryGetValue(type, out var table))
                    tables[type] = table = new List<RealmObject>();
                table.Add(row);
                if (schema.PrimaryKey != null)
                    keys[(type, row.key = Normalize(schema.PrimaryKey.GetValue(row)))] = row;
            }
        }

        private static object Normalize(object key) => key == null || key is string ? key : (object)Convert.ToInt64(key);

        public RealmObject[] All(Type type)
        {
            lock (tables)
                return tables.TryGetValue(type, out var table) ? table.ToArray() : new RealmObject[0];
        }

        public RealmObject[] All()
        {
            lock (tables)
                return tables.Values.SelectMany(t => t).ToArray();
        }

        public Type TypeNamed(string className)
        {
            lock (tables)
                return tables.Keys.FirstOrDefault(t => t.Name == className);
        }

        public RealmObject Find(Type type, object key)
        {
            lock (tables)
                return keys.TryGetValue((type, Normalize(key)), out var row) ? row : null;
        }

        /// <summary>
        /// Makes obj managed and returns its row: a new row, or with update the row of the same primary key, whose
        /// values obj then overwrites. Linked and listed objects are added too.
        /// </summary>
        public RealmObject Add(RealmObject obj, bool update, Realm realm)
        {
            if (obj.row != null)
                return obj.row;
            if (Current == null)
                throw new RealmException("Cannot modify managed objects outside of a write transaction.");
            var type = obj.GetType();
            var schema = ObjectSchema.For(type);
            object key = null;
            var hasKey = schema.Helper?.TryGetPrimaryKeyValue(obj, out key) ?? schema.PrimaryKey != null;
            if (schema.Helper == null && hasKey)
                key = schema.PrimaryKey.GetValue(obj);
            RealmObject existing = hasKey ? Find(type, key) : null;
            if (existing != null && !update)
                throw new RealmException($"A {type.Name} with primary key '{key}' already exists.");

            obj.realm = realm;
            if (existing == null)
            {
                obj.row = obj;
                obj.values = new Dictionary<string, object>();
                obj.key = Normalize(key);
                if (hasKey && schema.Helper != null)
                    obj.values[schema.PrimaryKey.Name] = key;
                lock (tables)
                {
                    if (!tables.TryGetValue(type, out var table))
                        tables[type] = table = new List<RealmObject>();
                    table.Add(obj);
                    if (hasKey)
                        keys[(type, obj.key)] = obj;
                }
                Current.Added.Add(obj);
            }
            else
            {
                obj.row = existing;
                obj.values = existing.values;
                existing.aliases.RemoveAll(alias => !alias.TryGetTarget(out _));
                existing.aliases.Add(new WeakReference<RealmObject>(obj));
            }

            if (schema.Helper != null)
            {
                schema.Helper.CopyToRealm(obj, update, false);
                return obj.row;
            }
            foreach (var property in schema.Scalars)
            {
                var value = property.GetValue(obj);
                if (value is RealmObject link)
                    property.SetValue(obj, value = Add(link, update, realm));
                if (existing != null && property != schema.PrimaryKey)
                    property.SetValue(existing, value);
            }
            if (existing != null)
                Current.AddedAliases[obj] = Snapshot(obj);
            foreach (var (name, field, itemType) in schema.Lists)
            {
                var items = (IList)field.GetValue(obj);
                var list = obj.row.ListFor(name, itemType);
                if (items != list)
                {
                    var copy = items.Cast<RealmObject>().ToList();
                    list.Clear();
                    foreach (var item in copy)
                        list.Add(Add(item, update, realm));
                }
                field.SetValue(obj, list);
            }
            return obj.row;
        }

        /// <summary>
        /// Removes the row; links to it become null and lists drop it, as in Realm.
        /// </summary>
        public void Remove(RealmObject obj)
        {
            var row = obj.row ?? throw new RealmException("Only objects managed by a Realm can be removed.");
            if (Current == null)
                throw new RealmException("Cannot modify managed objects outside of a write transaction.");
            Detach(row);
            Current.Removed.Add(row);
            foreach (var other in All())
            {
                lock (other.values)
                {
                    foreach (var entry in other.values.ToList())
                    {
                        if (entry.Value == row)
                            other.values[entry.Key] = null;
                        else if (entry.Value is IRealmList list)
                            list.RemoveAll(row);
                    }
                }
                foreach (var property in ObjectSchema.For(other.GetType()).Scalars)
                {
                    if (!property.PropertyType.IsValueType && property.GetValue(other) == row)
                        property.SetValue(other, null);
                }
            }
        }

        public void Detach(RealmObject row)
        {
            lock (tables)
            {
                tables[row.GetType()].Remove(row);
                if (ObjectSchema.For(row.GetType()).PrimaryKey != null)
                    keys.Remove((row.GetType(), row.key));
            }
            row.removed = true;
        }

        public void Attach(RealmObject row)
        {
            lock (tables)
            {
                tables[row.GetType()].Add(row);
                if (ObjectSchema.For(row.GetType()).PrimaryKey != null)
                    keys[(row.GetType(), row.key)] = row;
            }
            row.removed = false;
        }

        /// <summary>
        /// A woven model's primary key was set on the managed object.
        /// </summary>
        public void Rekey(RealmObject row, object key)
        {
            key = Normalize(key);
            lock (tables)
            {
                if (keys.TryGetValue((row.GetType(), key), out var other) && other != row)
                    throw new RealmException($"A {row.GetType().Name} with primary key '{key}' already exists.");
                keys.Remove((row.GetType(), row.key));
                keys[(row.GetType(), row.key = key)] = row;
            }
        }

        /// <summary>
        /// The row's stored values by property name; lists as arrays of their items.
        /// </summary>
        public static Dictionary<string, object> Snapshot(RealmObject row)
        {
            var snapshot = new Dictionary<string, object>();
            lock (row.values)
            {
                foreach (var entry in row.values)
                    snapshot[entry.Key] = entry.Value is IRealmList list ? list.Snapshot() : entry.Value;
            }
            foreach (var property in ObjectSchema.For(row.GetType()).Scalars)
                snapshot[property.Name] = property.GetValue(row);
            return snapshot;
        }

        public static void Restore(RealmObject row, Dictionary<string, object> snapshot)
        {
            var scalars = ObjectSchema.For(row.GetType()).Scalars;
            lock (row.values)
            {
                foreach (var name in row.values.Keys.Except(snapshot.Keys).ToList())
                    row.values.Remove(name);
                foreach (var entry in snapshot)
                {
                    if (entry.Value is object[] items)
                        ((IRealmList)row.values[entry.Key]).Reset(items);
                    else if (scalars.All(p => p.Name != entry.Key))
                        row.values[entry.Key] = entry.Value;
                }
            }
            foreach (var property in scalars)
                property.SetValue(row, snapshot[property.Name]);
        }

        /// <summary>
        /// The names whose values differ between two snapshots.
        /// </summary>
        public static List<string> Changes(Dictionary<string, object> before, Dictionary<string, object> after) =>
            after.Keys.Where(name =>
            {
                before.TryGetValue(name, out var old);
                var now = after[name];
                // A list first read inside the write is new but empty: no change.
                return now is object[] items
                    ? !(old is object[] oldItems ? items.SequenceEqual(oldItems) : items.Length == 0)
                    : !Equals(old, now);
            }).ToList();
    }
}
