/*
 * Holds the Realm database file name template, whose {0} placeholder defaults to
 * "default_{0}.realm".
 */
namespace Gallelio.InspectR.Options
{
    public class RealmOptions
    {
        public string DbNameTemplate { get; set; } = "default_{0}.realm";
    }
}
