/*
 * Realm-persisted record of a Name keyed by an integer Id, unique per Realm.
 */
using Newtonsoft.Json;
using Realms;

namespace Gallelio.InspectR.Models.Realm
{
    public class AttemptPhoneNumber : RealmObject
    {
        [PrimaryKey]
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
