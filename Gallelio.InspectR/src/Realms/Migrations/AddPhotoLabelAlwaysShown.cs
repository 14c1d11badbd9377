/*
 * Realm migration from schema version 1 to 2 that sets AlwaysShow on every photo label.
 */
using System.Linq;
using Gallelio.InspectR.Models.Realm;
using Realms;

namespace Gallelio.InspectR.Realms.Migrations
{
    [RealmMigration(1, 2)]
    public class AddPhotoLabelAlwaysShown : IRealmMigration
    {
        private static readonly int[] AlwaysShownPhotoLabels = {27, 34};
        
        public void Migrate(Realm oldRealm, Realm newRealm)
        {
            foreach (var photoLabel in newRealm.All<PhotoLabel>())
            {
                // A label with no order yields null here, which is not equal to 1, so it counts as
                // not a system image.
                var isSystemImage = photoLabel.Order?.Flags.SystemVersion == 1;
                // AlwaysShow is true only when both hold: the order's system version is 1 and the
                // label id is in the fixed list.
                var isSystemPhotoToShow = isSystemImage && AlwaysShownPhotoLabels.Contains(photoLabel.Id);
                
                photoLabel.AlwaysShow = isSystemPhotoToShow;
            }
        }
    }
}
