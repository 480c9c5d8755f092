/*
 * Signs in through the Ingresar screen, which bUnit renders against a started API. The account and
 * its single company are chosen first through IAuthService, and the global state is cleared. A
 * wrong key must then show the refusal text. The right key must leave a positive operator id in
 * the global state.
 */
using Bunit;
using Dalbeto.UI.Pages;
using Dalbeto.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Dalbeto.Tests.Screens;

[Collection("App")]
public class SignInScreensTests
{
    [Fact]
    public async Task Ingresar_signs_the_operator_in_through_the_app_and_a_wrong_key_is_refused()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        var auth = scope.ServiceProvider.GetRequiredService<IAuthService>();
        Assert.True((await auth.Login("demo@dalbeto.test", "demo1234")).Success);
        Assert.True((await auth.SelectEmpresa(Assert.Single(await auth.GetEmpresas()).Id)).Success);
        var global = scope.ServiceProvider.GetRequiredService<IGlobalStateService>();
        await global.Clear(); // no operator claims left from an earlier sign-in
        await using var screens = AppHost.Screens(scope);

        var page = screens.Render<Ingresar>();
        page.Until(() => page.Find("input[type=password]").Change("9999"), TimeSpan.FromSeconds(10));
        page.Until(() => page.Find("button.rz-primary").Click(), TimeSpan.FromSeconds(10));
        page.Until(() => Assert.Contains(AppHost.T("ingresar.contrasenaIncorrecta"), page.Markup), TimeSpan.FromSeconds(10));

        page.Until(() => page.Find("input[type=password]").Change("1234"), TimeSpan.FromSeconds(10));
        page.Until(() => page.Find("button.rz-primary").Click(), TimeSpan.FromSeconds(10));

        // The operator's claims reach the app's storage, where the global state loads them from.
        for (var i = 0; i < 100 && global.OperadorId == 0; i++) { await Task.Delay(100); await global.LoadFromStorage(); }
        Assert.True(global.OperadorId > 0);
    }
}
