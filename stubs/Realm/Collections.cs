// Stands in for the Realm package's collections and their notifications: Realms.IRealmCollection<T>, the managed
// list behind IList<T> properties, ChangeSet, NotificationCallbackDelegate<T> and
// CollectionExtensions.SubscribeForNotifications.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;

namespace Realms
{
    public interface IRealmCollection<out T> : IReadOnlyList<T>
    {
    }

    public delegate void NotificationCallbackDelegate<in T>(IRealmCollection<T> sender, ChangeSet changes, Exception error);

    /// <summary>
    /// What a commit did to a collection: indices of removed items in the old collection, of added items in the new
    /// one, and the items that changed place.
    /// </summary>
    public class ChangeSet
    {
        internal ChangeSet(int[] insertedIndices, int[] deletedIndices, Move[] moves)
        {
            InsertedIndices = insertedIndices;
            DeletedIndices = deletedIndices;
            Moves = moves;
        }

        public int[] InsertedIndices { get; }

        public int[] DeletedIndices { get; }

        public Move[] Moves { get; }

        public struct Move
        {
            internal Move(int from, int to)
            {
                From = from;
                To = to;
            }

            public int From { get; }

            public int To { get; }
        }
    }

    internal interface IRealmList
    {
        object[] Snapshot();

        void Reset(object[] items);

        void RemoveAll(object item);
    }

    /// <summary>
    /// A managed object's list. Objects put in it are added to the Realm; enumerating it reads a copy, so a write on
    /// another thread does not break a reader.
    /// </summary>
    internal sealed class RealmList<T> : Collection<T>, IEnumerable<T>, IRealmCollection<T>, IRealmList where T : RealmObject
    {
        private readonly Realm realm;

        public RealmList(Realm realm) => this.realm = realm;

        protected override void InsertItem(int index, T item)
        {
            item = item == null ? null : (T)(item.row ?? realm.store.Add(item, false, realm));
            lock (Items)
                base.InsertItem(index, item);
        }

        protected override void SetItem(int index, T item)
        {
            item = item == null ? null : (T)(item.row ?? realm.store.Add(item, false, realm));
            lock (Items)
                base.SetItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            lock (Items)
                base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            lock (Items)
                base.ClearItems();
        }

        public object[] Snapshot()
        {
            lock (Items)
                return Items.Cast<object>().ToArray();
        }

        public void Reset(object[] items)
        {
            lock (Items)
            {
                base.ClearItems();
                foreach (T item in items)
                    base.InsertItem(Count, item);
            }
        }

        public void RemoveAll(object item)
        {
            lock (Items)
            {
                if (item is T typed)
                {
                    while (base.Items.Remove(typed))
                    {
                    }
                }
            }
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator() => Snapshot().Cast<T>().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => Snapshot().GetEnumerator();
    }

    public static class CollectionExtensions
    {
        /// <summary>
        /// The callback runs first with the list as it is (changes null), then after each commit that adds, removes,
        /// moves or changes an item of the list, on the subscribing thread, once the commit is done. Dispose the token to stop.
        /// </summary>
        public static IDisposable SubscribeForNotifications<T>(this IList<T> list, NotificationCallbackDelegate<T> callback) =>
            Notifications.Subscribe(() => list, callback);

        /// <summary>
        /// The callback runs first with the results as they are (changes null), then after each commit that changes
        /// them, on the subscribing thread.
        /// </summary>
        public static IDisposable SubscribeForNotifications<T>(this IQueryable<T> query, NotificationCallbackDelegate<T> callback) =>
            Notifications.Subscribe(() => query, callback);
    }

    internal static class Notifications
    {
        private static readonly List<ISubscription> Subscriptions = new List<ISubscription>();

        private interface ISubscription
        {
            void Check(HashSet<RealmObject> changed);
        }

        public static IDisposable Subscribe<T>(Func<IEnumerable<T>> source, NotificationCallbackDelegate<T> callback)
        {
            var subscription = new Subscription<T>(source, callback);
            lock (Subscriptions)
                Subscriptions.Add(subscription);
            return subscription;
        }

        /// <summary>
        /// Called after a commit, with the rows whose values it changed.
        /// </summary>
        public static void Publish(HashSet<RealmObject> changed)
        {
            lock (Subscriptions)
            {
                foreach (var subscription in Subscriptions.ToList())
                    subscription.Check(changed);
            }
        }

        private sealed class Subscription<T> : ISubscription, IDisposable
        {
            private readonly Func<IEnumerable<T>> source;
            private readonly NotificationCallbackDelegate<T> callback;
            private readonly SynchronizationContext context = SynchronizationContext.Current;
            private T[] last;
            private bool disposed;

            public Subscription(Func<IEnumerable<T>> source, NotificationCallbackDelegate<T> callback)
            {
                this.source = source;
                this.callback = callback;
                last = source().ToArray();
                // As Realm does, a first notification brings the results as they are, with no changes.
                Deliver(new Results(last), null, null);
            }

            public void Check(HashSet<RealmObject> changed)
            {
                T[] now;
                try
                {
                    now = source().ToArray();
                }
                catch (Exception e)
                {
                    Deliver(null, null, e);
                    return;
                }
                var old = last;
                last = now;
                var deleted = Enumerable.Range(0, old.Length).Where(i => !now.Contains(old[i])).ToArray();
                var inserted = Enumerable.Range(0, now.Length).Where(i => !old.Contains(now[i])).ToArray();
                var keptOld = Enumerable.Range(0, old.Length).Except(deleted).ToArray();
                var keptNew = Enumerable.Range(0, now.Length).Except(inserted).ToArray();
                var moves = Enumerable.Range(0, keptNew.Length)
                    .Where(k => !Equals(old[keptOld[k]], now[keptNew[k]]))
                    .Select(k => new ChangeSet.Move(Array.IndexOf(old, now[keptNew[k]]), keptNew[k])).ToArray();
                var modified = now.Any(item => item is RealmObject o && o.row != null && changed.Contains(o.row));
                if (deleted.Length + inserted.Length + moves.Length > 0 || modified)
                    Deliver(new Results(now), new ChangeSet(inserted, deleted, moves), null);
            }

            private void Deliver(IRealmCollection<T> sender, ChangeSet changes, Exception error)
            {
                // As Realm does, the callback runs later on the subscribing thread's loop, after the write is done, unless the token is
                // disposed by then.
                if (context == null)
                    callback(sender, changes, error);
                else
                    context.Post(_ => { if (!disposed) callback(sender, changes, error); }, null);
            }

            public void Dispose()
            {
                disposed = true;
                lock (Subscriptions)
                    Subscriptions.Remove(this);
            }

            private sealed class Results : ReadOnlyCollection<T>, IRealmCollection<T>
            {
                public Results(IList<T> items) : base(items)
                {
                }
            }
        }
    }
}
