/*
 * Realm-persisted record of a name and phone number string, linked to one Address object.
 */
using Newtonsoft.Json;
using Realms;

namespace Gallelio.InspectR.Models.Realm
{
    public class Agent : RealmObject
    {
        public string PhoneNumber { get; set; }

        public string Name { get; set; }

        public Address Address { get; set; }
    }
}
