/*
 * Stores a supplement's Id and Name as a Realm object with no primary key.
 */
using Realms;

namespace Gallelio.InspectR.Models.Realm
{
    [Preserve(AllMembers = true)]
    public class Supplement : global::Realms.RealmObject
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
