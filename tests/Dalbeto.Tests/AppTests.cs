/*
 * Checks the app's dependency wiring and its offline reads. One test reflects over every concrete
 * Blazor component in the UI and MAUI assemblies and collects the types of their [Inject]
 * properties. It asserts that each type resolves from a scope AppHost builds. The other test
 * caches a JSON answer in LocalDbContext and points the API base address where no server answers.
 * It then expects IDataService to report offline and still return the cached rows.
 */
using System.Reflection;
using System.Text.Json;
using Dalbeto.Maui;
using Dalbeto.Maui.Data;
using Dalbeto.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Dalbeto.Tests;

[Collection("App")]
public class AppTests
{
    [Fact]
    public void Every_service_the_screens_inject_resolves_from_MauiProgram()
    {
        using var scope = AppHost.Scope();
        AppHost.AttachNavigation(scope.ServiceProvider);
        // Both assemblies are scanned so that screens in the shared UI library and in the MAUI app
        // are covered. Abstract bases are left out because they can't be instantiated.
        var components = typeof(Dalbeto.UI._Imports).Assembly.GetTypes()
            .Concat(typeof(MauiProgram).Assembly.GetTypes())
            .Where(t => typeof(ComponentBase).IsAssignableFrom(t) && !t.IsAbstract);
        var injected = components
            .SelectMany(t => t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            .Where(p => p.GetCustomAttribute<InjectAttribute>() != null)
            .Select(p => p.PropertyType)
            .Distinct()
            .ToList();

        // Without this check, finding no injected property at all would let the Empty check below
        // pass on nothing.
        Assert.NotEmpty(injected);
        var missing = injected.Where(t => scope.ServiceProvider.GetService(t) == null).Select(t => t.FullName).ToList();
        Assert.Empty(missing);
    }

    [Fact]
    public async Task HybridDataService_reads_the_local_copy_when_the_server_is_down()
    {
        _ = AppHost.App;
        // The GetAsync call below cannot reach this address, so its answer can only come from the
        // row cached just before.
        AppSettings.ApiBaseUrl = "http://127.0.0.1:9/";
        using var scope = AppHost.Scope();
        var db = scope.ServiceProvider.GetRequiredService<LocalDbContext>();
        await db.CacheDataAsync("api/monedas", "[{\"id\":7,\"nombre\":\"Peso\"}]");

        var data = scope.ServiceProvider.GetRequiredService<IDataService>();
        var monedas = await data.GetAsync<List<JsonElement>>("api/monedas");

        Assert.False(data.IsOnline);
        Assert.Equal(7, Assert.Single(monedas!).GetProperty("id").GetInt32());
    }
}
