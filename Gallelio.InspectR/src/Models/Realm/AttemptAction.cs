/*
 * Realm-persisted record pairing a Name with an integer Id that Realm keeps unique.
 */
using Newtonsoft.Json;
using Realms;

namespace Gallelio.InspectR.Models.Realm
{
    public class AttemptAction : RealmObject
    {
        [PrimaryKey]
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
