/*
 * Severity of API messages, serialized as names; Debug is -1, so Information is 0.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Gallelio.InspectR.Models.Api
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ApiMessageSeverity
    {
        Debug = -1,
        Information,
        Warning,
        Error,
        Critical
    }
}
