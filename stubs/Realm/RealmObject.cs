// Stands in for the Realm package's Realms.RealmObject: the base of every stored model. Woven models keep their
// stored values in the row through the Get*/Set* accessors; plain models keep them in their own properties, and
// this class does for them what the build-time weaver did (get-only lists filled, backlinks answered).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Realms.Exceptions;

namespace Realms
{
    public class RealmObject : INotifyPropertyChanged
    {
        private readonly List<(PropertyChangedEventHandler Handler, SynchronizationContext Context)> handlers =
            new List<(PropertyChangedEventHandler, SynchronizationContext)>();

        // The object that is the stored row; an object added over an existing row (update) shares it.
        internal RealmObject row;
        internal Realm realm;
        internal object key;
        internal bool removed;
        // Woven models' values and every model's lists, by property name; shared by all objects of one row.
        internal Dictionary<string, object> values;
        internal readonly List<WeakReference<RealmObject>> aliases = new List<WeakReference<RealmObject>>();

        protected RealmObject()
        {
            var schema = ObjectSchema.For(GetType());
            foreach (var list in schema.Lists)
                list.Field.SetValue(this, Activator.CreateInstance(typeof(List<>).MakeGenericType(list.ItemType)));
            foreach (var backlink in schema.Backlinks)
                backlink.Field.SetValue(this, Backlinks(backlink.ItemType, backlink.Source));
        }

        public bool IsManaged => row != null;

        public bool IsValid => row == null || !row.removed;

        public Realm Realm => realm;

        /// <summary>
        /// Each handler is called on the thread (synchronization context) that subscribed, as Realm does.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { lock (handlers) handlers.Add((value, SynchronizationContext.Current)); }
            remove
            {
                lock (handlers)
                {
                    var index = handlers.FindLastIndex(h => h.Handler == value);
                    if (index >= 0)
                        handlers.RemoveAt(index);
                }
            }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            var args = new PropertyChangedEventArgs(propertyName);
            (PropertyChangedEventHandler Handler, SynchronizationContext Context)[] current;
            lock (handlers)
                current = handlers.ToArray();
            foreach (var (handler, context) in current)
            {
                if (context == null || context == SynchronizationContext.Current)
                    handler(this, args);
                else
                    context.Post(_ => handler(this, args), null);
            }
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null) => OnPropertyChanged(propertyName);

        internal void NotifyChanged(string propertyName) => OnPropertyChanged(propertyName);

        internal IEnumerable<RealmObject> Accessors() =>
            new[] { this }.Concat(aliases.Select(a => a.TryGetTarget(out var o) ? o : null).Where(o => o != null));

        protected string GetStringValue(string propertyName) => Get<string>(propertyName);

        protected void SetStringValue(string propertyName, string value) => Set(propertyName, value);

        protected void SetStringValueUnique(string propertyName, string value) => SetUnique(propertyName, value);

        protected bool GetBooleanValue(string propertyName) => Get<bool>(propertyName);

        protected void SetBooleanValue(string propertyName, bool value) => Set(propertyName, value);

        protected DateTimeOffset? GetNullableDateTimeOffsetValue(string propertyName) => Get<DateTimeOffset?>(propertyName);

        protected void SetNullableDateTimeOffsetValue(string propertyName, DateTimeOffset? value) => Set(propertyName, value);

        protected RealmInteger<T> GetRealmIntegerValue<T>(string propertyName) where T : struct, IComparable<T>, IFormattable =>
            Get<T>(propertyName);

        protected void SetRealmIntegerValue<T>(string propertyName, RealmInteger<T> value) where T : struct, IComparable<T>, IFormattable =>
            Set(propertyName, (T)value);

        protected void SetRealmIntegerValueUnique<T>(string propertyName, RealmInteger<T> value) where T : struct, IComparable<T>, IFormattable =>
            SetUnique(propertyName, (T)value);

        protected IList<T> GetListValue<T>(string propertyName) where T : RealmObject => (IList<T>)ListFor(propertyName, typeof(T));

        protected T GetObjectValue<T>(string propertyName) where T : RealmObject => Get<T>(propertyName);

        /// <summary>
        /// Linking an unmanaged object adds it to the Realm first.
        /// </summary>
        protected void SetObjectValue<T>(string propertyName, T value) where T : RealmObject =>
            Set(propertyName, value == null ? null : value.row ?? realm.store.Add(value, false, realm));

        protected IQueryable<T> GetBacklinks<T>(string propertyName) where T : RealmObject =>
            (IQueryable<T>)Backlinks(typeof(T), GetType().GetProperty(propertyName).GetCustomAttributes(typeof(BacklinkAttribute), true)
                .Cast<BacklinkAttribute>().Single().Property);

        internal void CheckValid()
        {
            if (row.removed)
                throw new RealmInvalidObjectException($"This {GetType().Name} has been removed from the Realm.");
        }

        private T Get<T>(string propertyName)
        {
            CheckValid();
            lock (values)
                return values.TryGetValue(propertyName, out var value) ? (T)value : default;
        }

        private void Set(string propertyName, object value)
        {
            CheckValid();
            lock (values)
                values[propertyName] = value;
        }

        private void SetUnique(string propertyName, object value)
        {
            Set(propertyName, value);
            realm.store.Rekey(row, value);
        }

        /// <summary>
        /// The row's list for a property, made on first use; every object of the row gets the same list.
        /// </summary>
        internal IList ListFor(string propertyName, Type itemType)
        {
            lock (values)
            {
                if (!values.TryGetValue(propertyName, out var list))
                    values[propertyName] = list = Activator.CreateInstance(typeof(RealmList<>).MakeGenericType(itemType), row.realm);
                return (IList)list;
            }
        }

        /// <summary>
        /// A live query of the objects of type itemType whose property source links or lists this object.
        /// </summary>
        private object Backlinks(Type itemType, string source)
        {
            var property = itemType.GetProperty(source);
            IEnumerable<RealmObject> Query()
            {
                var self = row;
                if (self == null || self.removed)
                    yield break;
                foreach (var item in self.realm.store.All(itemType))
                {
                    var value = property.GetValue(item);
                    if (value == self || value is IList list && list.Contains(self))
                        yield return item;
                }
            }
            var typed = typeof(Enumerable).GetMethod(nameof(Enumerable.Cast)).MakeGenericMethod(itemType).Invoke(null, new object[] { new Live(Query) });
            return typeof(Queryable).GetMethods().First(m => m.Name == nameof(Queryable.AsQueryable) && m.IsGenericMethod)
                .MakeGenericMethod(itemType).Invoke(null, new[] { typed });
        }

        /// <summary>
        /// An enumerable that runs its query again on every enumeration.
        /// </summary>
        internal sealed class Live : IEnumerable
        {
            private readonly Func<IEnumerable<RealmObject>> query;

            public Live(Func<IEnumerable<RealmObject>> query) => this.query = query;

            public IEnumerator GetEnumerator() => query().GetEnumerator();
        }
    }
}
