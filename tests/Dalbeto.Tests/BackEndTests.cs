/*
 * Exercises the client services against a running ApiServer that each test starts through AppHost.
 * The tests cover sign-in with the seeded demo account and a full sync that must fill four local
 * tables. A third test queues a write made while the server is down and replays it to a server
 * built again at the same address. The "App" collection makes xUnit run these tests one after
 * another and not in parallel. That matters because AppSettings.ApiBaseUrl is static and shared.
 */
using Dalbeto.Maui;
using Dalbeto.Maui.Data;
using Dalbeto.UI.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Dalbeto.Tests;

[Collection("App")]
public class BackEndTests
{
    [Fact]
    public async Task Login_accepts_the_seed_user_and_refuses_a_wrong_password()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        var auth = scope.ServiceProvider.GetRequiredService<IAuthService>();

        var wrong = await auth.Login("demo@dalbeto.test", "otra");
        Assert.False(wrong.Success);

        var ok = await auth.Login("demo@dalbeto.test", "demo1234");
        Assert.True(ok.Success);
        Assert.False(string.IsNullOrEmpty(ok.Token));
    }

    [Fact]
    public async Task Full_sync_fills_the_local_tables_after_signing_in()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        var auth = scope.ServiceProvider.GetRequiredService<IAuthService>();
        var login = await auth.Login("demo@dalbeto.test", "demo1234");
        // Passing login.Error as the message shows the server's reason if sign-in fails.
        Assert.True(login.Success, login.Error);
        var empresa = Assert.Single(await auth.GetEmpresas());
        Assert.True((await auth.SelectEmpresa(empresa.Id)).Success);
        Assert.True((await auth.ValidateOperador("1234")).Success);

        // Signing in the operator already starts a full sync in the background; this call returns
        // at once while it runs, so wait for it to end.
        var sync = scope.ServiceProvider.GetRequiredService<SyncManager>();
        await sync.FullSyncAsync();
        // Polls at most 300 × 100 ms, about 30 seconds, and stops as soon as IsSyncing turns
        // false. On timeout the count check below still runs and reports the failure.
        for (var i = 0; i < 300 && sync.IsSyncing; i++) await Task.Delay(100);

        var db = scope.ServiceProvider.GetRequiredService<LocalDbContext>();
        var counts = new[] { await db.CliProv.CountAsync(), await db.Monedas.CountAsync(), await db.Operadores.CountAsync(), await db.Articulos.CountAsync() };
        // Each of the four tables must hold at least one row; a zero means that table got nothing
        // from the sync.
        Assert.DoesNotContain(0, counts);
    }

    [Fact]
    public async Task A_write_made_while_the_server_is_down_is_queued_and_sent_on_the_next_sync()
    {
        // There is no await using here because the server is stopped and disposed by hand partway
        // through. url is kept so that a second server can listen at the same address.
        var api = await AppHost.StartApiAsync();
        var url = AppSettings.ApiBaseUrl;
        using var scope = AppHost.Scope();
        var auth = scope.ServiceProvider.GetRequiredService<IAuthService>();
        Assert.True((await auth.Login("demo@dalbeto.test", "demo1234")).Success);
        var sync = scope.ServiceProvider.GetRequiredService<SyncManager>();
        for (var i = 0; i < 300 && sync.IsSyncing; i++) await Task.Delay(100); // the sync Login starts
        await api.StopAsync();
        await api.DisposeAsync();

        var data = scope.ServiceProvider.GetRequiredService<IDataService>();
        // With no server the POST cannot be sent, and the test goes on without an exception. The
        // next assertion expects the request to sit in the local queue, with its endpoint and
        // method.
        await data.PostAsync<object>("api/notas", new { nota = "anotada sin servidor" });
        var db = scope.ServiceProvider.GetRequiredService<LocalDbContext>();
        Assert.Contains(await db.GetPendingSyncItemsAsync(), i => i.Endpoint == "api/notas" && i.Method == "POST");

        // The saved base address is passed without its trailing slash, so the new server listens
        // where the client already points.
        await using var again = ApiServer.Program.Build([], url.TrimEnd('/'));
        await again.StartAsync();
        await sync.SyncPendingChangesAsync();

        // After SyncPendingChangesAsync has replayed the queue, no item for api/notas may remain
        // in it.
        Assert.DoesNotContain(await db.GetPendingSyncItemsAsync(), i => i.Endpoint == "api/notas");
        var store = again.Services.GetRequiredService<ApiServer.Store>();
        // Store rows are read by field name, and the cast takes the nota field as text.
        Assert.Contains(store.List("notas"), n => (string?)n["nota"] == "anotada sin servidor");
    }
}
