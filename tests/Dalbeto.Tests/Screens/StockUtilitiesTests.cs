/*
 * Drives the stock utility tools end to end. Each test signs in through AppHost and opens a tool
 * from the /utilidades-stock page with OpenAsync. It sets the tool's inputs, either by raising
 * Radzen ValueChanged callbacks directly or through Choose, then presses the action button through
 * ClickAsync and reads the API server's Store. ClickAsync waits for the exact translated success
 * notice, formatted with the count the tool reports, so the store is read only after the save has
 * finished. Num parses each stored JSON value with the invariant culture, and Precio and Stock
 * build on it to read article prices and per-deposit stock rows.
 */
using System.Reflection;
using System.Text.Json.Nodes;
using Bunit;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Pages;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;
using Radzen;
using Radzen.Blazor;
using Xunit;

namespace Dalbeto.Tests.Screens;

/// <summary>The tools of /utilidades-stock, each opened from its card as a user would, used once,
/// and read back from the stand-in's store.</summary>
[Collection("App")]
public class StockUtilitiesTests
{
    /// <summary>
    /// Upper bound for every Until wait: the pages load their lists and save asynchronously, so
    /// each check is retried until it passes or this time runs out.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    [Fact]
    public async Task ImpStockExcel_sets_the_stock_of_the_sheet_articles_in_the_chosen_deposit()
    {
        var (api, scope, screens) = await AppHost.SignedInAsync();
        // The three declarations are disposed in reverse order: the rendered screens first, then
        // the service scope they were built from, and the API server last.
        await using var _ = api;
        using var __ = scope;
        await using var ___ = screens;
        var store = api.Services.GetRequiredService<ApiServer.Store>();
        // Index 1 picks the second Abrir button on the utilities page, since OpenAsync counts from
        // zero.
        var page = await OpenAsync<ImpStockExcel>(screens, 1);
        var deposito = page.FindComponent<RadzenDropDown<long>>();
        // Waiting for both deposits to load ensures the value 2 set below names an item the
        // dropdown already holds.
        page.Until(() => Assert.Equal(2, ((IEnumerable<DepositoDto>)deposito.Instance.Data).Count()), Wait);

        // The sheet's first row is the header; going by the asserts below, codes A001 and B001
        // resolve to articles 1 and 3.
        page.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(
            ArticlesScreensTests.Sheet(["Código", "Cantidad"], ["A001", "15"], ["B001", "8"]), "stock.xlsx"));
        // The deposit is chosen by invoking the dropdown's ValueChanged callback, as a user's pick
        // would, without clicking through its rendered list.
        await page.InvokeAsync(() => deposito.Instance.ValueChanged.InvokeAsync(2L));
        // The success notice carries the number of rows applied, here 2.
        await ClickAsync(page, "impArtExcel.importar", string.Format(AppHost.T("impStockExcel.hecho"), 2), scope);

        // The Salón deposit now holds them; each article's stock is the sum over its deposits.
        Assert.Equal(15m, Stock(store, 1, 2));
        Assert.Equal(8m, Stock(store, 3, 2));
        // Totals of 55 and 68, with 15 and 8 now in deposit 2, mean articles 1 and 3 hold 40 and
        // 60 in their other deposits.
        Assert.Equal(55m, Num(store.Get("articulos", 1)!["stock"]));
        Assert.Equal(68m, Num(store.Get("articulos", 3)!["stock"]));
    }

    [Fact]
    public async Task ActualizarPrecios_raises_the_prices_of_the_chosen_articles_by_the_percentage()
    {
        var (api, scope, screens) = await AppHost.SignedInAsync();
        await using var _ = api;
        using var __ = scope;
        await using var ___ = screens;
        var store = api.Services.GetRequiredService<ApiServer.Store>();
        var page = await OpenAsync<ActualizarPrecios>(screens, 2);
        var articulos = page.FindComponent<RadzenDropDown<IEnumerable<long>>>();
        // All 8 articles must be listed before Choose looks for their items.
        page.Until(() => Assert.Equal(8, ((IEnumerable<ArticuloDto>)articulos.Instance.Data).Count()), Wait);

        Choose(articulos, "Yerba mate 1 kg", "Té en saquitos x25");
        // The page's single numeric field takes the percentage; 10 asks for a 10% rise.
        await page.InvokeAsync(() => page.FindComponent<RadzenNumeric<decimal>>().Instance.ValueChanged.InvokeAsync(10m));
        await ClickAsync(page, "botones.aplicar", string.Format(AppHost.T("actualizarPrecios.hecho"), 2), scope);

        // 2750 is 2500 × 1.10, where 2500 is article 1's general-list price that the copy test
        // below reads; article 2 likewise reaches 990.
        Assert.Equal(2750m, Precio(store, 1));
        Assert.Equal(990m, Precio(store, 2));
        // Article 3 was not chosen, so its price must stay unchanged.
        Assert.Equal(1100m, Precio(store, 3));
    }

    [Fact]
    public async Task CopiarListaPrecios_gives_the_target_list_the_prices_of_the_source_list()
    {
        var (api, scope, screens) = await AppHost.SignedInAsync();
        await using var _ = api;
        using var __ = scope;
        await using var ___ = screens;
        var store = api.Services.GetRequiredService<ApiServer.Store>();
        var page = await OpenAsync<CopiarListaPrecios>(screens, 3);
        // In render order, the first dropdown is the source list and the second is the target.
        var listas = page.FindComponents<RadzenDropDown<long>>();
        page.Until(() => Assert.Equal(2, ((IEnumerable<LookupDto>)listas[0].Instance.Data).Count()), Wait);

        // Lista general (the articles' prices) into Mayorista (10% below them).
        await page.InvokeAsync(() => listas[0].Instance.ValueChanged.InvokeAsync(1L));
        await page.InvokeAsync(() => listas[1].Instance.ValueChanged.InvokeAsync(2L));
        // The notice must report 8 prices copied.
        await ClickAsync(page, "copiarListaPrecios.copiar", string.Format(AppHost.T("copiarListaPrecios.hecho"), 8), scope);

        // Only the target list's rows are kept; 8 of them means every copied price landed there.
        var mayorista = store.List("precios").Where(p => Num(p["idListaPrecios"]) == 2).ToList();
        Assert.Equal(8, mayorista.Count);
        // After the copy, the target holds the general prices themselves, for example 2500 for
        // article 1, no longer 10% below them.
        Assert.Equal(2500m, Num(mayorista.Single(p => Num(p["idArticulo"]) == 1)["precio"]));
        Assert.Equal(8500m, Num(mayorista.Single(p => Num(p["idArticulo"]) == 6)["precio"]));
    }

    [Fact]
    public async Task CambioTasaIva_moves_the_chosen_articles_to_the_new_rate()
    {
        var (api, scope, screens) = await AppHost.SignedInAsync();
        await using var _ = api;
        using var __ = scope;
        await using var ___ = screens;
        var store = api.Services.GetRequiredService<ApiServer.Store>();
        var page = await OpenAsync<CambioTasaIva>(screens, 8);
        var tasas = page.FindComponents<RadzenDropDown<long>>();
        // The first dropdown holds the current rate, and its two options must load in this order
        // before the value 1 is set.
        page.Until(() => Assert.Equal(["IVA 21%", "IVA 10,5%"], ((IEnumerable<ImpuestoDto>)tasas[0].Instance.Data).Select(t => t.Nombre)), Wait);

        // Choosing the current rate makes the page load the articles that carry it, which is why
        // the article list is awaited only afterwards.
        await page.InvokeAsync(() => tasas[0].Instance.ValueChanged.InvokeAsync(1L));
        var articulos = page.FindComponent<RadzenDropDown<IEnumerable<long>>>();
        // All 8 articles start on the first rate.
        page.Until(() => Assert.Equal(8, ((IEnumerable<ArticuloDto>)articulos.Instance.Data).Count()), Wait);
        Choose(articulos, "Yerba mate 1 kg", "Agua mineral 2 l");
        // The second dropdown sets the rate the chosen articles move to.
        await page.InvokeAsync(() => tasas[1].Instance.ValueChanged.InvokeAsync(2L));
        await ClickAsync(page, "botones.aplicar", string.Format(AppHost.T("cambioTasaIva.hecho"), 2), scope);

        // Articles 1 and 3 were the two chosen; article 2 was not chosen and keeps the first rate.
        Assert.Equal(["IVA 10,5%", "IVA 21%", "IVA 10,5%"], new long[] { 1, 2, 3 }.Select(id => store.Get("articulos", id)!["ivaNombre"]!.GetValue<string>()));
        // The stored rate id changes along with the displayed name.
        Assert.Equal(2m, Num(store.Get("articulos", 3)!["idIva"]));
        // The moved articles leave the 21% list.
        page.Until(() => Assert.Equal(6, ((IEnumerable<ArticuloDto>)articulos.Instance.Data).Count()), Wait);
    }

    [Fact]
    public async Task MarcarArticulosConFoto_switches_the_store_and_kiosk_flags_of_the_articles_with_a_photo()
    {
        var (api, scope, screens) = await AppHost.SignedInAsync();
        await using var _ = api;
        using var __ = scope;
        await using var ___ = screens;
        var store = api.Services.GetRequiredService<ApiServer.Store>();
        var page = await OpenAsync<MarcarArticulosConFoto>(screens, 9);

        // Both switches are turned on, so both flags are written.
        var switches = page.FindComponents<RadzenSwitch>();
        await page.InvokeAsync(() => switches[0].Instance.ValueChanged.InvokeAsync(true));
        await page.InvokeAsync(() => switches[1].Instance.ValueChanged.InvokeAsync(true));
        // The notice count 2 matches the two articles that have a photo.
        await ClickAsync(page, "botones.aplicar", string.Format(AppHost.T("marcarArticulosConFoto.hecho"), 2), scope);

        // The seed's photos are those of articles 2 and 3.
        foreach (var id in new long[] { 2, 3 })
        {
            Assert.True(store.Get("articulos", id)!["internet"]!.GetValue<bool>());
            Assert.True(store.Get("articulos", id)!["kiosko"]!.GetValue<bool>());
        }
        // Article 1 has no photo and is left as it was: internet stays false and kiosko is still
        // absent, so the JsonObject indexer returns null.
        Assert.False(store.Get("articulos", 1)!["internet"]!.GetValue<bool>());
        Assert.Null(store.Get("articulos", 1)!["kiosko"]);
    }

    [Fact]
    public async Task CambioRelatividadPrecios_sets_the_list_percentage_and_marks_its_prices_relative()
    {
        var (api, scope, screens) = await AppHost.SignedInAsync();
        await using var _ = api;
        using var __ = scope;
        await using var ___ = screens;
        var store = api.Services.GetRequiredService<ApiServer.Store>();
        // A fixed price is put on list 2 before the page opens, so the test can see the tool turn
        // it relative.
        var fijo = store.Add("precios", new JsonObject { ["idArticulo"] = 1, ["idListaPrecios"] = 2, ["precio"] = 2000, ["idMoneda"] = 1, ["relativo"] = false });
        var page = await OpenAsync<CambioRelatividadPrecios>(screens, 10);
        var lista = page.FindComponent<RadzenDropDown<long>>();
        // Both price lists must be loaded before the value 2 is set.
        page.Until(() => Assert.Equal(2, ((IEnumerable<LookupDto>)lista.Instance.Data).Count()), Wait);

        await page.InvokeAsync(() => lista.Instance.ValueChanged.InvokeAsync(2L));
        // A negative percentage is accepted and stored as given.
        await page.InvokeAsync(() => page.FindComponent<RadzenNumeric<decimal>>().Instance.ValueChanged.InvokeAsync(-15m));
        await ClickAsync(page, "botones.aplicar", string.Format(AppHost.T("cambioRelatividadPrecios.hecho"), 1), scope);

        Assert.Equal(-15m, Num(store.Get("listas_precios", 2)!["porcentaje"]));
        // List 1 keeps a zero percentage, so only the chosen list is touched.
        Assert.Equal(0m, Num(store.Get("listas_precios", 1)!["porcentaje"]));
        // IdOf returns the id the store assigned on Add, which is used to read that exact price
        // back.
        Assert.True(store.Get("precios", ApiServer.Store.IdOf(fijo)!.Value)!["relativo"]!.GetValue<bool>());
    }

    /// <summary>Clicks the n-th Abrir of /utilidades-stock and renders the page the address it went to
    /// routes to, which must be T.</summary>
    private static async Task<IRenderedComponent<T>> OpenAsync<T>(BunitContext screens, int herramienta) where T : IComponent
    {
        // Each call renders a fresh UtilidadesStock in the shared context.
        var utilidades = screens.Render<UtilidadesStock>();
        // ElementAt throws if fewer buttons match, so an out-of-range index fails the test.
        await utilidades.FindAll("button").Where(b => b.TextContent.Contains(AppHost.T("botones.abrir"))).ElementAt(herramienta).ClickAsync(new());
        var nav = screens.Services.GetRequiredService<NavigationManager>();
        // The navigated base-relative path, with a leading slash added, must equal T's route
        // template; this check holds only for templates without parameters.
        Assert.Equal(typeof(T).GetCustomAttribute<RouteAttribute>()!.Template, "/" + nav.ToBaseRelativePath(nav.Uri));
        // bUnit does no routing, so once the address has been checked the target page is rendered
        // directly.
        return screens.Render<T>();
    }

    /// <summary>Clicks the named items of a list of articles, as a user picks them.</summary>
    private static void Choose(IRenderedComponent<RadzenDropDown<IEnumerable<long>>> articulos, params string[] nombres)
    {
        foreach (var nombre in nombres)
            articulos.Act(() => articulos.FindAll("li").First(li => li.TextContent.Trim() == nombre).Click());
        // The selection is confirmed by its count only; Value stays null until something is
        // picked.
        articulos.Until(() => Assert.Equal(nombres.Length, articulos.Instance.Value?.Count()), Wait);
    }

    /// <summary>Clicks the button once it is enabled and waits for the success notice.</summary>
    private static async Task ClickAsync<T>(IRenderedComponent<T> page, string boton, string hecho, IServiceScope scope) where T : IComponent
    {
        // The notices are read from the scope passed in.
        var notifications = scope.ServiceProvider.GetRequiredService<NotificationService>();
        // A local function rather than one lookup, because each re-render replaces the elements
        // and a held reference would go stale.
        AngleSharp.Dom.IElement Boton() => page.FindAll("button").First(b => b.TextContent.Contains(AppHost.T(boton)));
        // Waiting for the button to be enabled means the inputs set earlier have been taken in by
        // the page.
        page.Until(() => Assert.False(Boton().HasAttribute("disabled")), Wait);
        await Boton().ClickAsync(new());
        // ToArray takes a snapshot of the messages before they are searched.
        page.Until(() => Assert.Contains(notifications.Messages.ToArray(), m => m.Detail == hecho), Wait);
    }

    /// <summary>
    /// Parses the node's text with the invariant culture, so the decimal separator is '.' whatever
    /// the current culture.
    /// </summary>
    private static decimal Num(JsonNode? value) => decimal.Parse(ApiServer.Store.Text(value)!, System.Globalization.CultureInfo.InvariantCulture);

    private static decimal Precio(ApiServer.Store store, long id) => Num(store.Get("articulos", id)!["precio"]);

    /// <summary>
    /// Single throws unless exactly one stock row matches the article and deposit pair.
    /// </summary>
    internal static decimal Stock(ApiServer.Store store, long idArticulo, long idDeposito) =>
        Num(store.List("stock").Single(s => Num(s["idArticulo"]) == idArticulo && Num(s["idDeposito"]) == idDeposito)["stock"]);
}
