/*
 * Checks the online store and marketplace screens against the API server that AppHost starts. It
 * covers the store setup page and its sections, the catalogue search pages and dialogs, image
 * search, importing a catalogue product, and the sync queues. Each test builds its own server,
 * signed-in scope and render context, drives a page with bUnit, and uses Until to wait for the
 * markup or the server's Store to change. Shows renders a page and waits for one text. Each test
 * ends with Settle, so background refreshes finish before the scope is disposed.
 */
using Bunit;
using Dalbeto.UI.Pages;
using Microsoft.Extensions.DependencyInjection;
using Radzen;
using Xunit;
using static Dalbeto.Tests.AppHost;

namespace Dalbeto.Tests.Screens;

[Collection("App")]
public class StoreScreensTests
{
    /// <summary>
    /// The longest time any Until keeps retrying its check.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    [Fact]
    public async Task ConfigurarCarrito_shows_the_store_setup_and_saves_it_with_a_default_address_for_a_too_short_one()
    {
        // Disposal runs in reverse order: the render context, then the scope, then the server;
        // Settle is awaited before any of them.
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        // Sign-in runs on the scope's services before the render context is built from that scope.
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);

        var page = screens.Render<ConfigurarCarrito>();
        // The section, text and payment names in the markup show the setup has loaded before
        // anything is edited.
        page.Until(() =>
        {
            Assert.Contains("Destacados", page.Markup);
            Assert.Contains("Cómo comprar", page.Markup);
            Assert.Contains("Tarjeta de débito", page.Markup);
        }, Wait);

        // The store alias input is found by its placeholder.
        page.Act(() => page.Find("input[placeholder='Ej: micomercio']").Change("mitienda"));
        // Only two characters go into the first text box, too short to keep; the save then stores
        // the default site address asserted below.
        page.FindAll("input.rz-textbox")[0].Change("ab");
        // The button is matched whether it shows the translated label or the bare key.
        page.Act(() => page.FindAll("button").Single(b => b.TextContent.Trim() is "Guardar" or "comun.guardar").Click());

        var store = api.Services.GetRequiredService<ApiServer.Store>();
        // The alias is polled for because the save is asynchronous; the site address is read only
        // once the alias has appeared.
        page.Until(() => Assert.Equal("mitienda", Field(store.Single("datos-comercio"), "aliasWeb")), Wait);
        Assert.Equal("https://tienda.example/", Field(store.Single("datos-comercio"), "urlSitio"));
        await Settle();
    }

    [Fact]
    public async Task ConfigurarCarrito_adds_a_section_only_with_a_name()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);
        var store = api.Services.GetRequiredService<ApiServer.Store>();
        var notifications = scope.ServiceProvider.GetRequiredService<NotificationService>();

        var page = screens.Render<ConfigurarCarrito>();
        page.Until(() => Assert.Contains("Agregar sección", page.Markup), Wait);
        page.Act(() =>
        {
            // SingleOrDefault with ?. clicks only when the button is present, and Find then throws
            // unless the name field is shown.
            page.FindAll("button").SingleOrDefault(b => b.TextContent.Contains("Agregar sección"))?.Click(); // unless a click before opened the form
            page.Find("input[placeholder='Nombre de la sección']");
        });

        // Left empty: the page's own warning, nothing sent.
        page.Act(() => page.FindAll("button").Single(b => b.TextContent.Trim() == "check").Click());
        page.Until(() => Assert.Contains(notifications.Messages.ToArray(), m => m.Detail == "Ingrese el nombre de la sección"), Wait);
        // The two existing sections are still the only ones, so nothing reached the server.
        Assert.Equal(2, store.List("datos-comercio/carrito/secciones").Count);

        page.Act(() => page.Find("input[placeholder='Nombre de la sección']").Change("Novedades"));
        page.Act(() => page.FindAll("button").Single(b => b.TextContent.Trim() == "check").Click());
        // The new section is first awaited in the store, then in the re-rendered page.
        page.Until(() => Assert.Contains(store.List("datos-comercio/carrito/secciones"), s => Field(s, "nombre") == "Novedades"), Wait);
        page.Until(() => Assert.Contains("Novedades", page.Markup), Wait);
        await Settle();
    }

    [Fact]
    public async Task BuscarProductoPS_lists_the_shop_catalogue_and_narrows_it_to_the_search()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);

        var page = screens.Render<BuscarProductoPS>();
        page.Until(() =>
        {
            Assert.Contains("Yerba mate 1 kg", page.Markup);
            Assert.Contains("Agua mineral 2 l", page.Markup);
        }, Wait);

        // Settling here lets the initial load's background refresh finish before the search starts
        // another read.
        await Settle();

        page.Act(() => page.Find("input.rz-textbox").Change("agua"));
        // The search button is matched on buscar, ignoring case.
        page.Act(() => page.FindAll("button").First(b => b.TextContent.Contains("buscar", StringComparison.OrdinalIgnoreCase)).Click());
        page.Until(() =>
        {
            Assert.Contains("Agua mineral 2 l", page.Markup);
            // The narrowed list must drop the yerba article.
            Assert.DoesNotContain("Yerba mate 1 kg", page.Markup);
        }, Wait);
        await Settle();
    }

    [Fact]
    public async Task Marketplace_search_pages_and_dialogs_list_their_catalogues()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);

        // All seven pages render into the same context, and each must show the same catalogue
        // item.
        Shows<BuscarProductoMLPage>(screens, "Té en saquitos x25");
        Shows<BuscarProductoPYPage>(screens, "Té en saquitos x25");
        Shows<BuscarProductoTNPage>(screens, "Té en saquitos x25");
        Shows<BuscarProductoWAPage>(screens, "Té en saquitos x25");
        Shows<BuscarProductoML>(screens, "Té en saquitos x25");
        Shows<BuscarProductoSF>(screens, "Té en saquitos x25");
        Shows<BuscarProductoWC>(screens, "Té en saquitos x25");
        await Settle();
    }

    [Fact]
    public async Task BuscarImagenML_finds_the_images_whose_title_matches()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);

        var page = screens.Render<BuscarImagenML>();
        // There is no wait before typing, because the search runs only on the click.
        page.Act(() => page.Find("input.rz-textbox").Change("yerba"));
        page.Act(() => page.FindAll("button").First(b => b.TextContent.Contains("Buscar")).Click());

        page.Until(() =>
        {
            Assert.Contains("Yerba mate 500 g", page.Markup);
            // Only titles that match yerba remain.
            Assert.DoesNotContain("Agua mineral 2 l", page.Markup);
        }, Wait);
        await Settle();
    }

    [Fact]
    public async Task BuscarProductoPYPage_imports_a_catalogue_product_as_a_new_article()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);
        var store = api.Services.GetRequiredService<ApiServer.Store>();

        var page = screens.Render<BuscarProductoPYPage>();
        // The catalogue row is found by its code; its content_copy button then imports the
        // product.
        page.Until(() => Assert.Contains("PY-502", page.Markup), Wait);
        page.FindAll("tr").First(r => r.TextContent.Contains("PY-502")).QuerySelectorAll("button")
            .First(b => b.TextContent.Contains("content_copy")).Click();

        page.Until(() =>
        {
            // Assert.Single with a predicate fails if no article, or more than one, carries the
            // imported code.
            var articulo = Assert.Single(store.List("articulos"), a => Field(a, "idPy") == "PY-502");
            Assert.Equal("Té en saquitos x25", Field(articulo, "nombre"));
        }, Wait);
        await Settle();
    }

    [Fact]
    public async Task Each_marketplace_sync_queue_lists_its_pending_entries()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);

        // Each queue page must show its own entry code.
        Shows<ColaSincronizacionML>(screens, "ML-1001");
        Shows<ColaSincronizacionPS>(screens, "PS-1001");
        Shows<ColaSincronizacionSF>(screens, "SF-1001");
        Shows<ColaSincronizacionTN>(screens, "TN-1001");
        Shows<ColaSincronizacionWC>(screens, "WC-1001");
        await Settle();
    }

    /// <summary>
    /// Renders into the shared context, where earlier renders stay alive.
    /// </summary>
    private static void Shows<TPage>(BunitContext screens, string text) where TPage : Microsoft.AspNetCore.Components.IComponent
    {
        var page = screens.Render<TPage>();
        // Fails after Wait if the text never appears.
        page.Until(() => Assert.Contains(text, page.Markup), Wait);
    }

    [Fact]
    public async Task ColaSincronizacionPY_shows_the_pending_entries_and_retries_a_failed_one()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);
        var store = api.Services.GetRequiredService<ApiServer.Store>();

        var page = screens.Render<ColaSincronizacionPY>();
        // The opening tab shows the Yerba mate entry but not the Té one.
        page.Until(() =>
        {
            Assert.Contains("Yerba mate 1 kg", page.Markup);
            Assert.DoesNotContain("Té en saquitos x25", page.Markup);
        }, Wait);

        // The second tab lists the failed entries with their error text.
        page.FindAll(".rz-tabview-nav button[role=tab]")[1].Click();
        page.Until(() => Assert.Contains("Producto no encontrado en el canal", page.Markup), Wait);
        // Requiring Closest("tr") keeps the click to a replay button inside a table row.
        page.Act(() => page.FindAll("button").First(b => b.TextContent.Trim() == "replay" && b.Closest("tr") != null).Click());

        // Retrying puts queue entry 2 back to PENDIENTE on the server.
        page.Until(() => Assert.Equal("PENDIENTE", Field(store.Get("cola-sincronizacion-py", 2), "estado")), Wait);
        await Settle();
    }

    /// <summary>
    /// Each local-first read also starts a background refresh on the scope's database context; it
    /// is given time to finish before the test disposes that scope.
    /// </summary>
    private static Task Settle() => Task.Delay(TimeSpan.FromSeconds(2));
}
