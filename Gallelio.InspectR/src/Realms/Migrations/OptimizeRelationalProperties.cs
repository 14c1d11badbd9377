/*
 * Realm migration from schema version 3 to 4 that replaces stored ids with object links. Each
 * order photo's old LabelId is matched against its own order's PhotoLabels. Each photo label's old
 * MainPhotoId is looked up as an OrderPhoto primary key in the new realm. Records missing from the
 * old realm keep their default links.
 */
using System.Linq;
using Gallelio.InspectR.Models.Realm;
using Realms;

namespace Gallelio.InspectR.Realms.Migrations
{
    [RealmMigration(3, 4)]
    public class OptimizeRelationalProperties : IRealmMigration
    {
        public void Migrate(Realm oldRealm, Realm newRealm)
        {
            // Order.PhotoLabels --> OrderPhoto.Label
            foreach (var photo in newRealm.All<OrderPhoto>())
            {
                dynamic oldPhoto = oldRealm.Find("OrderPhoto", photo.Id);
                if (oldPhoto != null)
                {
                    int? labelId = oldPhoto.LabelId;
                    // SingleOrDefault gives null when the photo has no order, no labels or no
                    // match, and throws if two of the order's labels share the id.
                    photo.Label = photo.Order?.PhotoLabels?.SingleOrDefault(l => l.Id == labelId);
                }
            }
            
            // PhotoLabel.MainPhotoId --> PhotoLabel.MainPhoto
            foreach (var photoLabel in newRealm.All<PhotoLabel>())
            {
                // Access down-level model
                // https://github.com/realm/realm-dotnet/issues/2741
                dynamic oldPhotoLabel = oldRealm.Find("PhotoLabel", photoLabel.Key);
                if (oldPhotoLabel != null)
                {
                    int? mainPhotoId = oldPhotoLabel.MainPhotoId;
                    // A null MainPhotoId clears the link; otherwise the photo is looked up by that
                    // id in the new realm.
                    photoLabel.MainPhoto = mainPhotoId != null ? newRealm.Find<OrderPhoto>(mainPhotoId) : null;
                }
            }
        }
    }
}
