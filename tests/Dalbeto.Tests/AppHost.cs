using Bunit;
using Xunit;
using Dalbeto.Maui;
using Dalbeto.UI.Services;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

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

    /// <summary>A scope of the app's container. The data service refreshes its local copy in the
    /// background on the scope's database context (the app keeps one scope for its whole life), so
    /// disposing it first lets a refresh under way finish.</summary>
    public static IServiceScope Scope() => new SettlingScope(App.Services.CreateScope());

    private sealed class SettlingScope(IServiceScope inner) : IServiceScope
    {
        public IServiceProvider ServiceProvider => inner.ServiceProvider;

        public void Dispose()
        {
            Thread.Sleep(300);
            Task.Run(async () => { using (await Dalbeto.Maui.Data.DbLock.AcquireAsync()) { } }).GetAwaiter().GetResult();
            // A background read outside the lock may still hold a statement of the context, which
            // then closes under it; the app itself never disposes its scope.
            try { inner.Dispose(); } catch (ObjectDisposedException) { }
        }
    }

    /// <summary>Starts the back-end stand-in on a free loopback port and points the app at it;
    /// configure, if given, gets the stand-in before it starts (to add a middleware).</summary>
    public static async Task<Microsoft.AspNetCore.Builder.WebApplication> StartApiAsync(Action<Microsoft.AspNetCore.Builder.WebApplication>? configure = null)
    {
        _ = App; // CreateMauiApp sets ApiBaseUrl from appsettings.json; point it here afterwards
        var api = ApiServer.Program.Build([], "http://127.0.0.1:0");
        configure?.Invoke(api);
        await api.StartAsync();
        AppSettings.ApiBaseUrl = api.Urls.First().TrimEnd('/') + "/";
        AppSettings.ElectricUrl = api.Urls.First().TrimEnd('/'); // the stand-in serves the shapes too
        return api;
    }

    /// <summary>Signs in the stand-in's seed user, company and operator 1234, as the login screens do,
    /// and waits for the sync that follows.</summary>
    public static async Task SignInAsync(IServiceProvider services)
    {
        var auth = services.GetRequiredService<IAuthService>();
        Assert.True((await auth.Login("demo@dalbeto.test", "demo1234")).Success);
        Assert.True((await auth.SelectEmpresa(Assert.Single(await auth.GetEmpresas()).Id)).Success);
        Assert.True((await auth.ValidateOperador("1234")).Success);
        // Signing in the operator starts a full sync in the background; the screens read its copy.
        var sync = services.GetRequiredService<Dalbeto.Maui.Data.SyncManager>();
        await sync.FullSyncAsync();
        for (var i = 0; i < 300 && sync.IsSyncing; i++) await Task.Delay(100);
    }

    /// <summary>A fresh stand-in, a scope signed in on it (<see cref="SignInAsync"/>) and the
    /// screens over that scope.</summary>
    public static async Task<(Microsoft.AspNetCore.Builder.WebApplication Api, IServiceScope Scope, BunitContext Screens)> SignedInAsync()
    {
        var api = await StartApiAsync();
        var scope = Scope();
        await SignInAsync(scope.ServiceProvider);
        return (api, scope, Screens(scope));
    }

    /// <summary>Each test starts its own stand-in, so the answers the app cached from an earlier
    /// test's back end (a list emptied by a delete there) are dropped before the screens read.</summary>
    public static async Task ForgetCachedAnswersAsync(IServiceScope scope)
    {
        var db = scope.ServiceProvider.GetRequiredService<Dalbeto.Maui.Data.LocalDbContext>();
        using var dbLock = await Dalbeto.Maui.Data.DbLock.AcquireAsync(); // the background syncs write under it
        await db.CachedData.ExecuteDeleteAsync();
        db.ChangeTracker.Clear();
    }

    /// <summary>A field of a stand-in's row as text (<see cref="ApiServer.Store.Text"/>), its name
    /// matched ignoring case.</summary>
    public static string? Field(JsonObject? row, string key) => ApiServer.Store.Text(ApiServer.Store.Prop(row, key));

    /// <summary>The text the screens show for a key, from the app's own localization service.</summary>
    public static string T(string key)
    {
        using var scope = App.Services.CreateScope();
        var l = scope.ServiceProvider.GetRequiredService<ILocalizationService>();
        Task.Run(l.InitializeAsync).GetAwaiter().GetResult(); // off the test's sync context
        return l.T(key);
    }

    /// <summary>Attaches the app's NavigationManager to the page's address, as the web view does
    /// before any component runs.</summary>
    public static void AttachNavigation(IServiceProvider services) =>
        typeof(NavigationManager).GetMethod("Initialize", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!
            .Invoke(services.GetRequiredService<NavigationManager>(), ["http://0.0.0.1/", "http://0.0.0.1/"]);

    /// <summary>Waits until the assertion passes: checked after each render of the page, as bUnit's
    /// WaitForAssertion does, and also every 200 ms, since what a test waits for (the back end's
    /// records, the address, a notice) may change with no render of the page after it.</summary>
    public static void Until<T>(this IRenderedComponent<T> page, Action assertion, TimeSpan? timeout = null) where T : IComponent
    {
        var end = DateTime.UtcNow + (timeout ?? TimeSpan.FromSeconds(10));
        while (true)
        {
            try { page.WaitForAssertion(assertion, TimeSpan.FromMilliseconds(200)); return; }
            catch (Bunit.Extensions.WaitForHelpers.WaitForFailedException) when (DateTime.UtcNow < end) { }
        }
    }

    /// <summary>Finds an element and acts on it, again after a render in between (a load finishing)
    /// left the element's handler stale or the element not there yet.</summary>
    public static void Act<T>(this IRenderedComponent<T> page, Action act) where T : IComponent => page.Until(act);

    /// <summary>Clicks the first button whose text contains text, waiting (up to 10 s) for it as
    /// <see cref="Until"/> does.</summary>
    public static void Click<T>(IRenderedComponent<T> page, string text) where T : IComponent =>
        page.Until(() => page.FindAll("button").First(b => b.TextContent.Contains(text)).Click(), TimeSpan.FromSeconds(10));

    /// <summary>The first button of the page whose text contains texto, as rendered now.</summary>
    public static AngleSharp.Dom.IElement Boton<T>(IRenderedComponent<T> page, string texto) where T : IComponent =>
        page.FindAll("button").First(b => b.TextContent.Contains(texto));

    /// <summary>The app's layout around a screen; it reads the sign-in from the app's own provider,
    /// as in the web view.</summary>
    public static Func<RenderFragment, IRenderedComponent<Dalbeto.Maui.Shared.MainLayout>> Layout(BunitContext screens, IServiceScope scope)
    {
        screens.Services.AddScoped(_ => scope.ServiceProvider.GetRequiredService<Microsoft.AspNetCore.Components.Authorization.AuthenticationStateProvider>());
        screens.Services.AddScoped(_ => scope.ServiceProvider.GetRequiredService<Microsoft.AspNetCore.Authorization.IAuthorizationService>());
        return body => screens.Render<Dalbeto.Maui.Shared.MainLayout>(p => p.Add(x => x.Body, body));
    }

    /// <summary>Clicks the 👁 (the button titled title) of the list's first row, or of the first row
    /// holding fila, and renders the voucher view it navigates to.</summary>
    public static IRenderedComponent<Dalbeto.UI.Pages.VerMovimiento> Ver<T>(BunitContext screens, IRenderedComponent<T> lista, string title, string? fila = null) where T : IComponent
    {
        var nav = screens.Services.GetRequiredService<NavigationManager>();
        lista.Until(() => lista.FindAll("tr").Where(tr => fila == null || tr.TextContent.Contains(fila))
            .SelectMany(tr => tr.QuerySelectorAll($"button[title='{title}']")).First().Click(), TimeSpan.FromSeconds(10));
        return screens.Render<Dalbeto.UI.Pages.VerMovimiento>(p => p.Add(x => x.Id, long.Parse(nav.Uri.Split('/').Last())));
    }

    /// <summary>A bUnit context whose services come from the app's container (scope), as the web view
    /// hands them to the screens; bUnit adds only the renderer's own (JS runtime, navigation).</summary>
    public static BunitContext Screens(IServiceScope scope)
    {
        AttachNavigation(scope.ServiceProvider);
        // The sign-in screens have loaded the texts before any other screen opens.
        Task.Run(scope.ServiceProvider.GetRequiredService<ILocalizationService>().InitializeAsync).GetAwaiter().GetResult();
        var ctx = new BunitContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.AddFallbackServiceProvider(scope.ServiceProvider);
        return ctx;
    }
}

[CollectionDefinition("App", DisableParallelization = true)]
public class AppCollection { }
