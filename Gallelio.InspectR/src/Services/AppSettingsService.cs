using Gallelio.InspectR.IO;
using Microsoft.Extensions.Configuration;

namespace Gallelio.InspectR.Services
{
    /// <summary>
    /// Loads appsettings.json embedded as a manifest resource under the Gallelio.InspectR prefix;
    /// optional: false makes a missing resource fail construction.
    /// </summary>
    public class AppSettingsService
    {
        public AppSettingsService()
        {
            var appSettingsFileProvider = new ManifestStreamFileProvider(typeof(AppSettingsService).Assembly, "Gallelio.InspectR");

            Configuration = new ConfigurationBuilder()
                .AddJsonFile(appSettingsFileProvider, "appsettings.json", optional: false, reloadOnChange: false)
                .Build();
        }

        public IConfiguration Configuration { get; }
    }
}
