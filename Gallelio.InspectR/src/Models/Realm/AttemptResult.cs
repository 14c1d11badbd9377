/*
 * Realm-persisted record with an integer primary key Id and a Name string.
 */
using Newtonsoft.Json;
using Realms;

namespace Gallelio.InspectR.Models.Realm
{
    public class AttemptResult : RealmObject
    {
        [PrimaryKey]
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
