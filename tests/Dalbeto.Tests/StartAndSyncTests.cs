/*
 * Tests the app's start-up and data service end to end. Each test starts an API server through
 * AppHost, opens a service scope and signs in, then either renders screens with bUnit or calls the
 * data service directly. Results are checked in the server's Store, the local LocalDbContext or
 * the rendered markup. Polling with Until here and bUnit's Until absorbs the background work a
 * sign-in starts. The "App" collection keeps these tests from running in parallel with each other,
 * since they share AppHost's host and one API base URL.
 */
using System.Text.Json.Nodes;
using Bunit;
using Dalbeto.Maui;
using Dalbeto.Maui.Data;
using Dalbeto.UI.Pages;
using Dalbeto.UI.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Dalbeto.Tests;

/// <summary>The start and the data service as the app joins them: the sign-in gate of the
/// layout, the first reads after sign-in, the background syncs a sign-in starts, and the cached
/// lists after a save.</summary>
[Collection("App")]
public class StartAndSyncTests
{
    /// <summary>
    /// Upper bound for bUnit's Until waits on markup or navigation. A passing check returns at
    /// once.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Polls done about every 100 ms and stops at the first true or after seconds * 10 tries. For
    /// 60 that is at most 600 tries, a little over 60 s. It never throws on timeout, so callers
    /// assert afterwards.
    /// </summary>
    private static async Task Until(Func<Task<bool>> done, int seconds)
    {
        for (var i = 0; i < seconds * 10 && !await done(); i++) await Task.Delay(100);
    }

    [Fact]
    public async Task The_layout_shows_its_screens_only_to_a_signed_in_user_and_Salir_leads_to_login()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);
        var layoutWith = AppHost.Layout(screens, scope);
        var nav = screens.Services.GetRequiredService<NavigationManager>();
        // The content the layout would show. The checks look for its text to tell whether the gate
        // let it through.
        RenderFragment pantalla = b => b.AddMarkupContent(0, "<p>pantalla</p>");

        var layout = layoutWith(pantalla);
        layout.Until(() => Assert.Contains("pantalla", layout.Markup), Wait);
        // Clicks the first button whose text contains Salir. That ends the session, so the same
        // layout must drop the content.
        await layout.FindAll("button").First(b => b.TextContent.Contains("Salir")).ClickAsync(new());
        layout.Until(() => Assert.DoesNotContain("pantalla", layout.Markup), Wait);

        // A new layout rendered at "/" after signing out must send the user to /login instead of
        // showing the content.
        nav.NavigateTo("/");
        var again = layoutWith(pantalla);
        again.Until(() => Assert.EndsWith("/login", nav.Uri), Wait);
        Assert.DoesNotContain("pantalla", again.Markup);
    }

    [Fact]
    public async Task The_dashboard_shows_the_point_of_sale_on_its_first_load()
    {
        // A server whose reachability probe (GET /) takes a moment to answer, as over a network.
        await using var api = await AppHost.StartApiAsync(app =>
            app.Use(async (ctx, next) => { if (ctx.Request.Path == "/") await Task.Delay(500); await next(); }));
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await AppHost.ForgetCachedAnswersAsync(scope);
        await using var screens = AppHost.Screens(scope);

        // Written in full because the System namespace also has a type named Index.
        var index = screens.Render<Dalbeto.UI.Pages.Index>();

        index.Until(() => Assert.Contains("0001", index.Markup), Wait);
        await Task.Delay(1000); // background refreshes of the local copy end before the scope does
    }

    /// <summary>Stops the stand-in, posts a note through the scope's data service (it is queued),
    /// starts the stand-in again at the same address and waits up to 60 s for the note there.</summary>
    private static async Task AssertQueuedNoteReachesServerAsync(Microsoft.AspNetCore.Builder.WebApplication api, IServiceScope scope, string nota)
    {
        // Read before the server goes down. The restarted server must listen at exactly this
        // address for the queued note to reach it.
        var url = AppSettings.ApiBaseUrl;
        await api.StopAsync();
        await api.DisposeAsync();

        // The server is down here, so the post cannot be delivered. The test then expects the note
        // to be sent once the server is back.
        await scope.ServiceProvider.GetRequiredService<IDataService>().PostAsync<object>("api/notas", new { nota });
        // Same address with any trailing slash removed.
        await using var again = ApiServer.Program.Build([], url.TrimEnd('/'));
        await again.StartAsync();

        var store = again.Services.GetRequiredService<ApiServer.Store>();
        // Reads the store again on every call. A note without a "nota" field converts to null and
        // never matches.
        bool Llego() => store.List("notas").Any(n => (string?)n["nota"] == nota);
        await Until(() => Task.FromResult(Llego()), 60);
        Assert.True(Llego());
    }

    [Fact]
    public async Task A_note_queued_while_the_server_was_down_reaches_it_once_back_without_a_new_sign_in()
    {
        // Not declared with await using, because the helper stops and disposes this server itself.
        var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await AssertQueuedNoteReachesServerAsync(api, scope, "anotada sin servidor");
    }

    [Fact]
    public async Task After_a_restart_with_the_session_remembered_a_note_queued_while_the_server_was_down_reaches_it()
    {
        var api = await AppHost.StartApiAsync();
        // This scope is disposed right after signing in, so only what the sign-in stored outlives
        // it.
        using (var before = AppHost.Scope()) await AppHost.SignInAsync(before.ServiceProvider);
        using var scope = AppHost.Scope(); // the app opened again: the operator is only in storage
        // Confirms the restored session counts as signed in before anything is queued. Without
        // this, a failure could come from the missing session rather than from the queue.
        var auth = scope.ServiceProvider.GetRequiredService<Microsoft.AspNetCore.Components.Authorization.AuthenticationStateProvider>();
        Assert.True((await auth.GetAuthenticationStateAsync()).User.Identity?.IsAuthenticated);
        await AssertQueuedNoteReachesServerAsync(api, scope, "anotada tras reabrir");
    }

    [Fact]
    public async Task A_customer_renamed_on_the_server_reaches_the_local_table_through_the_Electric_shapes()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        scope.ServiceProvider.GetRequiredService<SyncManager>().StopAutoSync(); // only the shapes bring it

        // Changes only the server's copy of customer 1. The local table can learn of it only by
        // syncing.
        api.Services.GetRequiredService<ApiServer.Store>().Update("clientes", 1, new JsonObject { ["nombre"] = "Juan Pérez Renombrado" });

        async Task<string?> Local()
        {
            // A fresh scope for each poll gives a new context. AsNoTracking reads the row as the
            // database holds it now, not a copy cached earlier.
            using var other = AppHost.App.Services.CreateScope();
            var db = other.ServiceProvider.GetRequiredService<LocalDbContext>();
            return await db.CliProv.AsNoTracking().Where(c => c.Id == 1).Select(c => c.Nombre).FirstOrDefaultAsync();
        }
        // 95 s covers three 30 s reads plus a margin for the first one to start.
        await Until(async () => await Local() == "Juan Pérez Renombrado", 95); // the shapes are read every 30 s
        Assert.Equal("Juan Pérez Renombrado", await Local());
    }

    [Fact]
    public async Task A_customer_saved_in_EditCli_shows_changed_in_Clientes_on_the_next_visit()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        // Starts without cached answers, so the list shown first and the list shown after the save
        // both come from this test's data.
        await AppHost.ForgetCachedAnswersAsync(scope);
        await using var screens = AppHost.Screens(scope);
        var lista = screens.Render<Clientes>();
        // Waits for customer 1's current phone. This proves the list loaded before the edit.
        lista.Until(() => Assert.Contains("341-5550001", lista.Markup), Wait);

        // Opens the editor for the customer with Id 1. It waits until the form has drawn its
        // fields before typing.
        var edit = screens.Render<EditCli>(p => p.Add(x => x.Id, 1L));
        edit.Until(() => Assert.NotEmpty(edit.FindAll("input[name=Telefono]")), Wait);
        edit.Act(() => edit.Find("input[name=Telefono]").Change("341-5559999"));
        edit.Act(() => edit.Find("form").Submit());
        var store = api.Services.GetRequiredService<ApiServer.Store>();
        // Checks the server's Store for the new phone, because the submit finishes asynchronously.
        // The form field is Telefono, while the stored key is telefono.
        edit.Until(() => Assert.Equal("341-5559999", store.Get("clientes", 1)?["telefono"]?.GetValue<string>()), Wait);

        // A second render of Clientes in the same context stands for the next visit. It must show
        // the saved phone rather than the list read before the edit.
        var otraVez = screens.Render<Clientes>();
        otraVez.Until(() => Assert.Contains("341-5559999", otraVez.Markup), Wait);
        await Task.Delay(1000);
    }

    // Screens the menu reaches.

    [Fact]
    public async Task The_menu_leads_to_pages_only_and_Comprar_licencia_to_the_trial()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);

        // The body is empty, since only the menu's links are checked. Waiting for the facturacion
        // link means the menu has drawn.
        var layout = AppHost.Layout(screens, scope)(b => { });
        layout.Until(() => Assert.Contains("href=\"facturacion\"", layout.Markup), Wait);

        // Dialogs that take their data from the screen opening them, and the payment provider's return pages.
        foreach (var path in new[] { "add-cotizacione", "add-pagos-movimiento", "edit-renglon-ajuste-movimiento", "agregar-renglon-ajuste-edit-movimiento",
            "seleccionar-variacion-ajuste-edit-movimiento", "compra-licencia", "compra-licencia-pending", "compra-licencia-failure", "compra-licencia-success", "mp-pendiente" })
            Assert.DoesNotContain($"href=\"{path}\"", layout.Markup);
        // The license path the menu does offer is the trial.
        Assert.Contains("href=\"trial\"", layout.Markup);
    }

    [Fact]
    public async Task Estadisticas_draws_its_empty_option_lists_and_sends_an_operator_without_the_permission_away()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        // Operator 5678's category is denied "Estadisticas": the page stops before it builds its
        // option lists, as on a direct load before the texts are ready, and still renders.
        Assert.True((await scope.ServiceProvider.GetRequiredService<IAuthService>().ValidateOperador("5678")).Success);
        // Loads the stored state after validating operator 5678, so the page sees that operator's
        // category.
        await scope.ServiceProvider.GetRequiredService<IGlobalStateService>().LoadFromStorage();
        await using var screens = AppHost.Screens(scope);
        var nav = screens.Services.GetRequiredService<NavigationManager>();

        screens.Render<Estadisticas>();

        // Asserted right after the first render, with no wait, so the page must redirect while it
        // first renders.
        Assert.EndsWith("/no-autorizado", nav.Uri);
    }
}
