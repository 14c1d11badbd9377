/*
 * Holds the app version string and the environment name as plain settings.
 */
namespace Gallelio.InspectR.Options
{
    public class GeneralOptions
    {
        public string AppVersion { get; set; }
        public string Environment { get; set; }
    }
}
