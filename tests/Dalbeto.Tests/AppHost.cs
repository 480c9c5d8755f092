using Xunit;
using Dalbeto.Maui;

namespace Dalbeto.Tests;

/// <summary>
/// The app as MauiProgram builds it, once per test run, over a temporary data folder with the
/// Essentials stand-in installed. Tests that use it run one at a time (collection "App").
/// </summary>
public static class AppHost
{
    private static readonly Lazy<MauiApp> _app = new(() =>
    {
        var dir = Path.Combine(Path.GetTempPath(), "dalbeto-tests-" + Guid.NewGuid().ToString("N"));
        Dalbeto.Standins.Essentials.Install(dir);
        return MauiProgram.CreateMauiApp();
    });

    public static MauiApp App => _app.Value;

    /// <summary>Starts the back-end stand-in on a free loopback port and points the app at it.</summary>
    public static async Task<Microsoft.AspNetCore.Builder.WebApplication> StartApiAsync()
    {
        _ = App; // CreateMauiApp sets ApiBaseUrl from appsettings.json; point it here afterwards
        var api = ApiServer.Program.Build([], "http://127.0.0.1:0");
        await api.StartAsync();
        AppSettings.ApiBaseUrl = api.Urls.First().TrimEnd('/') + "/";
        return api;
    }
}

[CollectionDefinition("App", DisableParallelization = true)]
public class AppCollection { }
