/*
 * Marks a migration class with the Realm schema versions it upgrades from and to, as unsigned
 * 64-bit numbers; subclasses do not inherit the mark.
 */
using System;

namespace Gallelio.InspectR.Realms
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class RealmMigrationAttribute : Attribute
    {
        public ulong FromSchemaVersion { get; }
        public ulong ToSchemaVersion { get; }

        public RealmMigrationAttribute(ulong fromSchemaVersion, ulong toSchemaVersion)
        {
            FromSchemaVersion = fromSchemaVersion;
            ToSchemaVersion = toSchemaVersion;
        }
    }
}
