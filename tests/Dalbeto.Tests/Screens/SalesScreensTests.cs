using Bunit;
using Dalbeto.UI.Pages;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Dalbeto.Tests.Screens;

[Collection("App")]
public class SalesScreensTests
{
    [Fact]
    public async Task Movimientos_lists_the_open_cash_sessions_receipts_with_a_column_per_payment_method()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.App.Services.CreateScope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);

        var page = screens.Render<Movimientos>();

        page.WaitForAssertion(() =>
        {
            Assert.Contains("Juan Pérez", page.Markup);
            Assert.Contains("María Gómez", page.Markup);
            // Seed: only receipt 1 has a payment (Efectivo 3400), so Efectivo gets a column.
            Assert.Contains("Efectivo", page.Markup);
        }, TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task Movimientos_of_a_session_that_does_not_exist_shows_the_no_session_warning()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.App.Services.CreateScope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);

        screens.Services.GetRequiredService<NavigationManager>().NavigateTo("movimientos?cajaId=99");
        var page = screens.Render<Movimientos>();

        page.WaitForAssertion(() => Assert.Contains("rz-alert", page.Markup), TimeSpan.FromSeconds(10));
        Assert.DoesNotContain("Juan Pérez", page.Markup);
    }

    [Fact]
    public async Task VerImpuestoFactura_shows_the_taxes_of_the_invoice()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.App.Services.CreateScope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);

        screens.Services.GetRequiredService<NavigationManager>().NavigateTo("ver-impuesto-factura?idMovimiento=1");
        var page = screens.Render<VerImpuestoFactura>();

        page.WaitForAssertion(() =>
        {
            Assert.Contains("IVA 21%", page.Markup);
            Assert.Contains("590", page.Markup);
        }, TimeSpan.FromSeconds(10));
    }
}
