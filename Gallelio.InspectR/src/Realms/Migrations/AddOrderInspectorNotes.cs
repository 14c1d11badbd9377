/*
 * Registered as the Realm migration from schema version 4 to 5; Migrate copies or changes no data.
 */
using Realms;

namespace Gallelio.InspectR.Realms.Migrations
{
    [RealmMigration(4, 5)]
    public class AddOrderInspectorNotes : IRealmMigration
    {
        public void Migrate(Realm oldRealm, Realm newRealm)
        {
            
        }
    }
}
