/*
 * Registered as the Realm migration from schema version 5 to 6; Migrate copies or changes no data.
 */
using Realms;

namespace Gallelio.InspectR.Realms.Migrations
{
    [RealmMigration(5, 6)]
    public class AddOrderPhotoSystemImageIndicator : IRealmMigration
    {
        public void Migrate(Realm oldRealm, Realm newRealm)
        {
            
        }
    }
}
