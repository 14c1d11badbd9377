using System;
using System.IO;
using AndroidHost;
using ApiServer;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace InspectR.Tests
{
    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<ApiServerFixture>
    {
    }

    /// <summary>
    /// The stand-in web service, in-process on the configured address with the README's sample data (copied beside
    /// the test assembly by the build).
    /// </summary>
    public class ApiServerFixture : IDisposable
    {
        public const string BaseUrl = "http://127.0.0.1:5180";

        public WebApplication Server { get; } =
            ApiServer.Server.Start(new[] { "--urls", BaseUrl, Path.Combine(AppContext.BaseDirectory, "sample-data.json") });

        public ApiData Data => Server.Services.GetRequiredService<ApiData>();

        public void Dispose()
        {
            Server.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)Server).Dispose();
        }
    }

    /// <summary>The steps the app tests share: a phone on its own data folder, and a sign-in.</summary>
    public static class Phones
    {
        public static Phone StartPhone(string dataDirectory)
        {
            Environment.SetEnvironmentVariable("INSPECTR_DATA_DIR", dataDirectory);
            return Phone.Start();
        }

        public static void SignIn(Phone phone, string user, string password, string enableBiometrics)
        {
            phone.WaitFor("#LoginButton");
            phone.Run($"type Username {user}");
            phone.Run($"type Password {password}");
            phone.Run("tap LoginButton");
            phone.WaitFor("Enable Biometrics");
            phone.Run($"answer {enableBiometrics}");
        }
    }
}
