/*
 * Shared Newtonsoft.Json settings that map property names to camelCase, so a property OrderId is
 * written as orderId.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Gallelio.InspectR.Utility
{
    public static class JsonUtility
    {
        public static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        };
    }
}
