/*
 * Realm migration from schema version 0 to 1 that runs three passes over the new realm. First it
 * rebuilds each order's PhotoLabels list from the old realm's RequiredImages collection. Next it
 * sets each order photo's ImageSource to a server thumbnail address or the local file path. Last
 * it marks every photo label as required. The label pass needs the label objects that are found by
 * key during the order pass.
 */
using System.Linq;
using Microsoft.Extensions.Options;
using Gallelio.InspectR.Extensions;
using Gallelio.InspectR.Models.Realm;
using Gallelio.InspectR.Options;
using Gallelio.InspectR.Utility;
using Realms;

namespace Gallelio.InspectR.Realms.Migrations
{
    [RealmMigration(0, 1)]
    public class MigratePhotoLabelsChange : IRealmMigration
    {
        private readonly ApiOptions apiOptions;

        public MigratePhotoLabelsChange(IOptions<ApiOptions> apiOptions)
        {
            // The options value is read once here, so BaseUrl is fixed for the life of this
            // migration instance.
            this.apiOptions = apiOptions.Value;
        }

        public void Migrate(Realm oldRealm, Realm newRealm)
        {
            MigrateOrders(oldRealm, newRealm);
            MigrateOrderPhotos(newRealm);
            MigratePhotoLabels(newRealm);
        }
        
        private void MigrateOrders(Realm oldRealm, Realm newRealm)
        {
            foreach (var order in newRealm.All<Order>())
            {
                // https://github.com/realm/realm-dotnet/issues/2741
                var oldOrder = oldRealm.Find("Order", order.ConfirmationCode);
                // The old order is read through the dynamic API by its ConfirmationCode key; if
                // RequiredImages is not a Realm collection, the order's labels are left unchanged.
                if (oldOrder.RequiredImages is IRealmCollection<dynamic> oldList)
                {
                    foreach (var item in oldList)
                    {
                        // Each old item's Key is cast to a string and used as the primary key to
                        // find the same label in the new realm, then linked to the order.
                        var label = newRealm.Find<PhotoLabel>((string) item.Key);
                        order.PhotoLabels.Add(label);
                    }
                }
            }
        }
        
        private void MigrateOrderPhotos(Realm newRealm)
        {
            // Calculate the ImageSource property from the old file path or (if uploaded) image uri
            foreach (var photo in newRealm.All<OrderPhoto>())
            {
                if (photo.HasBeenUploaded)
                {
                    // Uploaded photos point at the server: BaseUrl, a slash, then the thumb route
                    // built from the photo's BfileId.
                    photo.ImageSource = apiOptions.BaseUrl + "/" + Constants.Api.Routes.ImageThumb(photo.BfileId); 
                }
                else
                {
                    // Photos not yet uploaded keep their path relative to the photos directory as
                    // the source.
                    photo.ImageSource = photo.FilePath;
                }
            }
        }
        
        private void MigratePhotoLabels(Realm newRealm)
        {
            // Newly added; can default to true
            foreach (var label in newRealm.All<PhotoLabel>())
            {
                label.Required = true;
            }
        }
    }
}
