/*
 * Stores a photo label as a Realm object, with a key built per order so that the same label Id can
 * be stored once for each order.
 */
using Gallelio.InspectR.Utility;
using Realms;
using System.Linq;

namespace Gallelio.InspectR.Models.Realm
{
    [Preserve(AllMembers = true)]
    public class PhotoLabel : global::Realms.RealmObject
    {
        /// <summary>
        /// For an order code "A1" and a label Id of 7, the key is "A1.7".
        /// </summary>
        public static string KeyFor(PhotoLabel label, Order order) =>
            $"{order.ConfirmationCode}.{label.Id}";

        [PrimaryKey]
        public string Key { get; set; }
        [Indexed]
        public int Id { get; set; }
        public short Sequence { get; set; }
        public string Name { get; set; }
        public int GroupId { get; set; }
        public string GroupName { get; set; }
        public int RequiredCount { get; set; }
        public bool Required { get; set; }
        public bool AlwaysShow { get; set; }
        public OrderPhoto MainPhoto { get; set; }

        [Backlink(nameof(Order.PhotoLabels))]
        public IQueryable<Order> Orders { get; }

        [Backlink(nameof(OrderPhoto.Label))]
        public IQueryable<OrderPhoto> Photos { get; }

        /// <summary>
        /// Resolves the owning order through the backlink; it gives null when no order links the
        /// label, and SingleOrDefault throws when several orders do.
        /// </summary>
        public Order Order => Orders?.SingleOrDefault();

        [Preserve]
        public PhotoLabel() { }
    }
}
