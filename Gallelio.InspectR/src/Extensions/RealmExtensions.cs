/*
 * Helpers for Realm transactions, running work on background threads, and updating a single object
 * looked up by primary key. The background helpers run the work on the thread pool with a realm
 * taken from RealmProvider, then refresh the caller's realm so it sees what was written. The async
 * variants wrap the work in AsyncContext, so its awaits resume on the same worker thread.
 */
using System;
using System.Threading.Tasks;
using Gallelio.InspectR.IoC;
using Gallelio.InspectR.Services.Data;
using Nito.AsyncEx;
using Realms;

namespace Gallelio.InspectR.Extensions
{
    public static class RealmExtensions
    {
        /// <summary>
        /// Only FormatException becomes false; for example, the int 7 gives 7L and true.
        /// </summary>
        private static bool CanBeInt64(object value, out long int64)
        {
            try
            {
                int64 = Convert.ToInt64(value);
                return true;
            }
            catch (FormatException)
            {
                int64 = 0;
                return false;
            }
        }

        private static T GetInstance<T, TKey>(Realm realm, TKey key) where T : RealmObject
        {
            // A string key always uses the string lookup, even "42"; other keys use a long key
            // when they convert, otherwise their ToString form.
            if (key as string == null && CanBeInt64(key, out var key64))
                return realm.Find<T>(key64);

            return realm.Find<T>(key.ToString());
        }

        /// <summary>
        /// True if any item was inserted, deleted or moved; changes that only modify items, or a
        /// null change set, give false.
        /// </summary>
        public static bool CollectionItselfDidChange(this ChangeSet changes) =>
            changes?.InsertedIndices?.Length > 0
            || changes?.DeletedIndices?.Length > 0
            || changes?.Moves?.Length > 0;

        /// <summary>
        /// Commits only after the awaited work completes; if it throws, disposing the uncommitted
        /// transaction rolls the writes back.
        /// </summary>
        public static async Task WriteTask(this Realm realm, Func<Task> workFunction)
        {
            using (var transaction = realm.BeginWrite())
            {
                await workFunction.Invoke();

                transaction.Commit();
            }
        }

        public static async Task<TResult> WriteTask<TResult>(this Realm realm, Func<Task<TResult>> workFunction)
        {
            using (var transaction = realm.BeginWrite())
            {
                var result = await workFunction.Invoke();

                transaction.Commit();

                return result;
            }
        }

        /// <summary>
        /// Refreshing after the worker finishes lets this realm see the worker's writes right away.
        /// </summary>
        public static async Task RunTask(this Realm realm, Action<Realm> workFunction)
        {
            await Task.Run(
                () => Dependency.For<RealmProvider>()
                    .WithInstance(workFunction)
            );

            await realm.RefreshAsync();
        }

        public static async Task<TResult> RunTask<TResult>(this Realm realm, Func<Realm, TResult> workFunction)
        {
            // ReSharper disable once MethodHasAsyncOverload - Method is not async
            var result = await Task.Run(
                () => Dependency.For<RealmProvider>()
                    .WithInstance(workFunction)
            );

            await realm.RefreshAsync();

            return result;
        }

        /// <summary>
        /// AsyncContext gives the pool thread a single-threaded context, so continuations of the
        /// async work come back to that thread.
        /// </summary>
        public static async Task RunTask(this Realm realm, Func<Realm, Task> workFunction)
        {
            await Task.Run(
                () => AsyncContext.Run(
                    async () => await Dependency.For<RealmProvider>()
                        .WithInstanceAsync(workFunction)
                )
            );

            await realm.RefreshAsync();
        }

        public static async Task<TResult> RunTask<TResult>(this Realm realm, Func<Realm, Task<TResult>> workFunction)
        {
            var result = await Task.Run(
                () => AsyncContext.Run(
                    async () => await Dependency.For<RealmProvider>().WithInstanceAsync(workFunction)
                )
            );

            await realm.RefreshAsync();

            return result;
        }

        /// <summary>
        /// Throws ArgumentNullException for a null key and InvalidOperationException if nothing
        /// matches; otherwise it runs the update in a write transaction on the caller's thread and
        /// returns the same live object.
        /// </summary>
        public static T Update<T, TKey>(this Realm realm, TKey key, Action<T> updateFunction)
            where T : RealmObject
        {
            if (key == null)
                throw new ArgumentNullException(nameof(key));

            var instance = GetInstance<T, TKey>(realm, key);

            if (instance == null)
                throw new InvalidOperationException(
                    $"Could not find object of type \"{typeof(T).FullName}\" with key \"{key}\""
                );

            realm.Write(() => updateFunction(instance));

            return instance;
        }

        /// <summary>
        /// Forwards to the overload below and drops the worker realm argument.
        /// </summary>
        public static Task<T> UpdateAsync<T, TKey>(this Realm realm, TKey key, Func<T, Task> updateFunction)
            where T : RealmObject =>
            realm.UpdateAsync<T, TKey>(
                key,
                (_, instance) => updateFunction(instance)
            );

        /// <summary>
        /// The object is passed to the worker thread as a ThreadSafeReference, because a Realm
        /// object cannot be used on another thread directly; AsyncContext keeps an updateFunction
        /// that awaits on that thread, with the worker realm and its transaction.
        /// </summary>
        public static async Task<T> UpdateAsync<T, TKey>(this Realm realm, TKey key, Func<Realm, T, Task> updateFunction)
            where T : RealmObject
        {
            if (key == null)
                throw new ArgumentNullException(nameof(key));

            var instance = GetInstance<T, TKey>(realm, key);

            if (instance == null)
                throw new InvalidOperationException(
                    $"Could not find object of type \"{typeof(T).FullName}\" with key \"{key}\""
                );

            // The reference is created on the caller's thread, before the object is handed to the
            // worker.
            var reference = ThreadSafeReference.Create(instance);

            await Task.Run(
                () => AsyncContext.Run(async () =>
                {
                    using (var workerRealm = await Realm.GetInstanceAsync(realm.Config))
                    {
                        // Resolving the reference yields the same record as a worker-owned object
                        // that is valid inside that realm.
                        var workerInstance = workerRealm.ResolveReference(reference);

                        using (var transaction = workerRealm.BeginWrite())
                        {
                            await updateFunction(workerRealm, workerInstance);

                            transaction.Commit();
                        }
                    }
                })
            );

            // Refreshing here is what makes the returned caller-thread instance show the worker's
            // committed changes.
            await realm.RefreshAsync();

            return instance;
        }
    }
}
