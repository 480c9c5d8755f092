using Bunit;
using Dalbeto.UI.Pages;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Dalbeto.Tests.Screens;

[Collection("App")]
public class CustomersScreensTests
{
    [Fact]
    public async Task Clientes_lists_the_customers_the_back_end_holds()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.App.Services.CreateScope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);

        var page = screens.Render<Clientes>();

        page.WaitForAssertion(() => Assert.Contains("Juan Pérez", page.Markup), TimeSpan.FromSeconds(10));
    }
}
