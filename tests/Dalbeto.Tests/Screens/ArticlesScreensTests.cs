using Bunit;
using Dalbeto.UI.Pages;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Dalbeto.Tests.Screens;

[Collection("App")]
public class ArticlesScreensTests
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    [Fact]
    public async Task Articulos_lists_the_articles_the_back_end_holds()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.App.Services.CreateScope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);

        var page = screens.Render<Articulos>();

        page.WaitForAssertion(() =>
        {
            Assert.Contains("Yerba mate 1 kg", page.Markup);
            Assert.Contains("Agua mineral 2 l", page.Markup);
        }, Wait);
    }

    [Fact]
    public async Task EditArticulo_saves_the_article_to_the_back_end_and_an_empty_name_stops_the_save()
    {
        await using var api = await AppHost.StartApiAsync();
        var store = api.Services.GetRequiredService<ApiServer.Store>();
        using var scope = AppHost.App.Services.CreateScope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);

        var page = screens.Render<EditArticulo>(p => p.Add(x => x.Id, 3L));
        page.WaitForAssertion(() => Assert.Equal("Agua mineral 2 l", page.Find("input[name=nombre]").GetAttribute("value")), Wait);

        page.Find("input[name=nombre]").Change("");
        page.Find("form").Submit();
        page.WaitForAssertion(() => Assert.Contains("formularios.campoRequerido", page.Markup), Wait);
        Assert.Equal("Agua mineral 2 l", store.Get("articulos", 3)!["nombre"]!.GetValue<string>());

        page.Find("input[name=nombre]").Change("Agua mineral 2,25 l");
        page.Find("form").Submit();
        page.WaitForAssertion(() => Assert.Equal("Agua mineral 2,25 l", store.Get("articulos", 3)!["nombre"]!.GetValue<string>()), Wait);
        Assert.Equal("B001", store.Get("articulos", 3)!["codigo"]!.GetValue<string>());
    }

    [Fact]
    public async Task Attribute_dialogs_create_and_edit_attributes_and_their_values_on_the_back_end()
    {
        await using var api = await AppHost.StartApiAsync();
        var store = api.Services.GetRequiredService<ApiServer.Store>();
        using var scope = AppHost.App.Services.CreateScope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);

        var add = screens.Render<AddAtributo>();
        add.Find("form").Submit();
        add.WaitForAssertion(() => Assert.Contains("formularios.campoRequerido", add.Markup), Wait);
        Assert.Equal(2, store.List("atributos").Count);
        add.Find("input[name=nombre]").Change("Material");
        add.Find("form").Submit();
        add.WaitForAssertion(() => Assert.Contains(store.List("atributos"), r => r["nombre"]?.GetValue<string>() == "Material"), Wait);

        var edit = screens.Render<EditAtributo>(p => p.Add(x => x.id, 2L));
        edit.WaitForAssertion(() => Assert.Equal("Talle", edit.Find("input[name=nombre]").GetAttribute("value")), Wait);
        edit.Find("input[name=nombre]").Change("Talle de ropa");
        edit.Find("form").Submit();
        edit.WaitForAssertion(() => Assert.Equal("Talle de ropa", store.Get("atributos", 2)!["nombre"]!.GetValue<string>()), Wait);

        var addDetalle = screens.Render<AddAtributosDetalle>(p => p.Add(x => x.id_atributo, 2L));
        addDetalle.Find("input[name=nombre]").Change("XL");
        addDetalle.Find("form").Submit();
        addDetalle.WaitForAssertion(() => Assert.Contains(store.List("atributos/detalles"),
            r => r["nombre"]?.GetValue<string>() == "XL" && r["idAtributo"]?.GetValue<long>() == 2), Wait);

        var editDetalle = screens.Render<EditAtributosDetalle>(p => p.Add(x => x.id, 2L));
        editDetalle.WaitForAssertion(() => Assert.Equal("Azul", editDetalle.Find("input[name=nombre]").GetAttribute("value")), Wait);
        editDetalle.Find("input[name=nombre]").Change("Azul marino");
        editDetalle.Find("form").Submit();
        editDetalle.WaitForAssertion(() =>
        {
            var row = store.Get("atributos/detalles", 2)!;
            Assert.Equal("Azul marino", row["nombre"]!.GetValue<string>());
            Assert.Equal(1, row["idAtributo"]!.GetValue<long>());
        }, Wait);
    }
}
