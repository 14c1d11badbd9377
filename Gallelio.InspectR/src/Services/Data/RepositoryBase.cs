using System;
using Gallelio.InspectR.IoC;
using Realms;

namespace Gallelio.InspectR.Services.Data
{
    /// <summary>
    /// Base of the repositories over the Realm objects of type T, keyed by TKey. Repositories are
    /// made per use, so Realm is the instance of the thread the repository is used on.
    /// </summary>
    public abstract class RepositoryBase<T, TKey> where T : RealmObject
    {
        public Realm Realm => Dependency.For<RealmProvider>().Instance;

        /// <summary>
        /// The callback runs after each change to the stored objects of type T, until the returned
        /// token is disposed.
        /// </summary>
        public IDisposable Subscribe(NotificationCallbackDelegate<T> callback)
            => Realm.All<T>().SubscribeForNotifications(callback);
    }
}
