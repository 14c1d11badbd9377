using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Gallelio.InspectR.IoC;
using Realms;

namespace Gallelio.InspectR.Services.Data
{
    /// <summary>
    /// A repository whose objects come from the server. The store is synchronized once per run of
    /// the app and signed-in user, and again whenever SynchronizeAsync is called.
    /// </summary>
    public abstract class RemoteRepositoryBase<T, TKey> : RepositoryBase<T, TKey> where T : RealmObject
    {
        // Static, so every repository instance of this type shares it: the user whose objects are stored.
        private static string synchronizedFor;

        private static readonly PropertyInfo PrimaryKey = typeof(T).GetProperties()
            .Single(property => property.IsDefined(typeof(PrimaryKeyAttribute)));

        public bool NeedsUpdate => synchronizedFor != Dependency.For<AuthStorage>().LastSignedInUsername;

        // The sync under way, which callers that ask meanwhile share: a second one would open a
        // second write on the same Realm.
        private static Task running;

        /// <summary>
        /// Stores every object the server returns, then removes the stored objects it no longer
        /// returned.
        /// </summary>
        public async Task SynchronizeAsync()
        {
            var sync = running ??= SynchronizeOnceAsync();
            try
            {
                await sync;
            }
            finally
            {
                if (running == sync)
                {
                    running = null;
                }
            }
        }

        private async Task SynchronizeOnceAsync()
        {
            var user = Dependency.For<AuthStorage>().LastSignedInUsername;
            var fetchedKeys = new HashSet<object>();

            await foreach (var item in FetchObjectsAsync())
            {
                if (item != null)
                {
                    fetchedKeys.Add(PrimaryKey.GetValue(item));
                }
            }

            Realm.Write(() =>
            {
                foreach (var item in Realm.All<T>().ToList().Where(i => !fetchedKeys.Contains(PrimaryKey.GetValue(i))))
                {
                    // Listeners are told before the object becomes unreadable.
                    (item as INotifyOnDelete)?.WillDelete();
                    Realm.Remove(item);
                }
            });

            synchronizedFor = user;
        }

        public async Task UpdateIfNeededAsync()
        {
            if (NeedsUpdate)
            {
                await SynchronizeAsync();
            }
        }

        /// <summary>
        /// Fetches every object from the server and stores each one as it is yielded.
        /// </summary>
        protected abstract IAsyncEnumerable<T> FetchObjectsAsync();

        /// <summary>
        /// Fetches one object from the server and stores it; null when the server has none.
        /// </summary>
        protected abstract Task<T> FetchSingleObjectAsync(TKey key);
    }
}
