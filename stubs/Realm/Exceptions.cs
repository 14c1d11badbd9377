// Stands in for the Realm package's exceptions (Realms.Exceptions.RealmException, RealmInvalidObjectException).
using System;

namespace Realms.Exceptions
{
    public class RealmException : Exception
    {
        public RealmException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Thrown when an object that was removed from its Realm is read.
    /// </summary>
    public class RealmInvalidObjectException : RealmException
    {
        public RealmInvalidObjectException(string message) : base(message)
        {
        }
    }
}
