/*
 * Migrates data from the old Realm into the new Realm.
 */
namespace Gallelio.InspectR.Realms
{
    public interface IRealmMigration
    {
        void Migrate(global::Realms.Realm oldRealm, global::Realms.Realm newRealm);
    }
}
