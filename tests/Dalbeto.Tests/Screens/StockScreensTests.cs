/*
 * Renders the stock and purchase screens with bUnit against a started API, then checks both the
 * rendered markup and the records in the API's Store. Each test starts the API, opens a scope,
 * signs in, forgets cached answers and builds the screens from that scope before it renders
 * anything. Tests that confirm an action render a RadzenDialog first, so the dialogs the pages
 * open show up in its markup. Three private helpers do the shared steps: picking a deposit from a
 * list, pressing a dialog button by its text, and reading an article's stock in deposit 1 from the
 * Store.
 */
using Bunit;
using Dalbeto.UI.Pages;
using Microsoft.Extensions.DependencyInjection;
using Radzen;
using Radzen.Blazor;
using Xunit;
using static Dalbeto.Tests.AppHost;

namespace Dalbeto.Tests.Screens;

[Collection("App")]
public class StockScreensTests
{
    [Fact]
    public async Task AjustesStock_and_ConsultaCompras_list_the_adjustments_and_purchases_the_back_end_holds()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await AppHost.ForgetCachedAnswersAsync(scope);
        await using var screens = AppHost.Screens(scope);

        var ajustes = screens.Render<AjustesStock>();
        ajustes.Until(() => Assert.Contains("Rotura de envase", ajustes.Markup), TimeSpan.FromSeconds(10));
        // Checked without waiting, because it relies on appearing in the same render as the text
        // awaited above. The purchase number below is checked the same way.
        Assert.Contains("0007", ajustes.Markup);
        var compras = screens.Render<ConsultaCompras>();
        compras.Until(() => Assert.Contains("Distribuidora del Norte", compras.Markup), TimeSpan.FromSeconds(10));
        Assert.Contains("00004521", compras.Markup);
    }

    [Fact]
    public async Task An_adjustment_and_a_purchase_are_deleted_only_after_confirming()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await AppHost.ForgetCachedAnswersAsync(scope);
        await using var screens = AppHost.Screens(scope);
        var store = api.Services.GetRequiredService<ApiServer.Store>();
        // Rendered before the pages, because the confirmation boxes they open appear in this
        // component's markup and not in the page's.
        var dialog = screens.Render<RadzenDialog>();

        var ajustes = screens.Render<AjustesStock>();
        ajustes.Until(() => Assert.Contains("Rotura de envase", ajustes.Markup), TimeSpan.FromSeconds(10));
        ajustes.Act(() => ajustes.Find($"button[title='{AppHost.T("botones.eliminar")}']").Click());
        dialog.Until(() => Assert.Contains(AppHost.T("ajustesStock.confirmarEliminar"), dialog.Markup), TimeSpan.FromSeconds(5));
        // The adjustment is still in the Store while the confirmation is showing, so pressing the
        // delete button alone removes nothing.
        Assert.Single(store.List("ajustesstock"));
        Confirm(dialog, AppHost.T("botones.eliminar"));
        ajustes.Until(() => Assert.DoesNotContain("Rotura de envase", ajustes.Markup), TimeSpan.FromSeconds(10));
        Assert.Empty(store.List("ajustesstock"));

        var compras = screens.Render<ConsultaCompras>();
        compras.Until(() => Assert.Contains("Distribuidora del Norte", compras.Markup), TimeSpan.FromSeconds(10));
        compras.Act(() => compras.Find($"button[title='{AppHost.T("consultaCompras.eliminar")}']").Click());
        // No separate wait for the question is needed here, because Confirm itself waits until the
        // confirm text is shown.
        Confirm(dialog, AppHost.T("consultaCompras.eliminar"));
        compras.Until(() => Assert.DoesNotContain("Distribuidora del Norte", compras.Markup), TimeSpan.FromSeconds(10));
        Assert.Empty(store.List("compras"));
    }

    [Fact]
    public async Task VerImpuestosCompra_lists_the_purchase_taxes_and_the_utilities_open_their_tools()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await AppHost.ForgetCachedAnswersAsync(scope);
        await using var screens = AppHost.Screens(scope);
        // Taken from the same services the rendered pages use, so nav.Uri shows where their
        // buttons navigated.
        var nav = screens.Services.GetRequiredService<Microsoft.AspNetCore.Components.NavigationManager>();

        var impuestos = screens.Render<VerImpuestosCompra>();
        impuestos.Until(() => Assert.Contains("IVA 21% compras", impuestos.Markup), TimeSpan.FromSeconds(10));
        // Checked directly once the tax name has rendered.
        Assert.Contains("$ 8.400,00", impuestos.Markup);

        var compras = screens.Render<UtilidadesCompras>();
        // The first button whose text contains the open label is the one expected to go to the
        // customer import screen.
        await compras.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("botones.abrir"))).ClickAsync(new());
        Assert.EndsWith("/imp-clientes-excel", nav.Uri);

        var stock = screens.Render<UtilidadesStock>();
        // ElementAt is zero-based, so this clicks the sixth open button on UtilidadesStock.
        await stock.FindAll("button").Where(b => b.TextContent.Contains(AppHost.T("botones.abrir"))).ElementAt(5).ClickAsync(new());
        Assert.EndsWith("/puesta-cero-stock", nav.Uri);
    }

    [Fact]
    public async Task AgregarRenglonAjuste_rejects_a_zero_quantity_and_sends_lines_of_a_new_adjustment_to_the_temporary_ones()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await AppHost.ForgetCachedAnswersAsync(scope);
        await using var screens = AppHost.Screens(scope);
        var store = api.Services.GetRequiredService<ApiServer.Store>();
        // Finds the save button by its translated text rather than by a CSS class.
        void Guardar(IRenderedComponent<AgregarRenglonAjuste> dialogo) =>
            dialogo.Act(() => dialogo.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("agregarRenglon.guardar"))).Click());

        // No adjustment yet (and ids up to 1): the line goes to the temporary lines.
        var nueva = screens.Render<AgregarRenglonAjuste>(p => p.Add(x => x.IdArticulo, 1m).Add(x => x.IdDeposito, 1m));
        nueva.Until(() => Assert.Contains(AppHost.T("agregarRenglon.guardar"), nueva.Markup), TimeSpan.FromSeconds(10));
        nueva.Act(() => nueva.Find("input.rz-numeric-input").Change("0"));
        Guardar(nueva);
        // A quantity of 0 must show the quantity error, and nothing may be posted to the temporary
        // lines.
        nueva.Until(() => Assert.Contains(AppHost.T("agregarRenglon.errorCantidad"), nueva.Markup), TimeSpan.FromSeconds(5));
        Assert.Empty(store.List("ajustesstock/renglones-temp"));
        nueva.Act(() => nueva.Find("input.rz-numeric-input").Change("3"));
        Guardar(nueva);
        // Field values compare as text, so the quantity 3 entered above is matched as "3". The
        // description comes from article 1.
        nueva.Until(() => Assert.Contains(store.List("ajustesstock/renglones-temp"), r =>
            Field(r, "idArticulo") == "1" && Field(r, "cantidad") == "3" && Field(r, "descripcion") == "Yerba mate 1 kg"), TimeSpan.FromSeconds(10));

        // An existing adjustment (id 2): the line goes to its lines.
        var existente = screens.Render<AgregarRenglonAjuste>(p => p.Add(x => x.IdArticulo, 2m).Add(x => x.IdDeposito, 1m).Add(x => x.IdMovimiento, 2m));
        existente.Until(() => Assert.Contains(AppHost.T("agregarRenglon.guardar"), existente.Markup), TimeSpan.FromSeconds(10));
        existente.Act(() => existente.Find("input.rz-numeric-input").Change("2"));
        Guardar(existente);
        existente.Until(() => Assert.Contains(store.List("ajustesstock/2/renglones"), r => Field(r, "idArticulo") == "2"), TimeSpan.FromSeconds(10));
        // The temporary lines still hold only the line from the first dialog. This shows that
        // giving an IdMovimiento sends the line to that adjustment instead.
        Assert.Single(store.List("ajustesstock/renglones-temp"));
    }

    [Fact]
    public async Task ReacomodarStock_recomputes_the_deposit_stock_from_the_lines_of_stock_moving_movements()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await AppHost.ForgetCachedAnswersAsync(scope);
        await using var screens = AppHost.Screens(scope);
        var store = api.Services.GetRequiredService<ApiServer.Store>();

        var dialog = screens.Render<RadzenDialog>();
        var page = screens.Render<ReacomodarStock>();
        // Chooses the deposit by its visible name, then starts the recompute, which must be
        // confirmed in the dialog.
        ChooseDeposit(page, "Depósito central");
        page.Act(() => page.FindAll("button").First(b => b.TextContent.Contains("Reacomodar Stock")).Click());
        Confirm(dialog, "Sí, reacomodar");

        // The seed's sale (type 1: moves stock, subtracts) sold one of articles 1 and 2; the quote
        // (type 2) moves none, so article 3 ends at 0.
        page.Until(() => Assert.Equal("-1", Stock(store, 1)), TimeSpan.FromSeconds(10));
        Assert.Equal("-1", Stock(store, 2));
        Assert.Equal("0", Stock(store, 3));
        var notifications = scope.ServiceProvider.GetRequiredService<NotificationService>();
        Assert.Contains(notifications.Messages.ToArray(), m => m.Severity == NotificationSeverity.Success && m.Detail.Contains("5 actualizados, 0 creados")); // the five stock rows of deposit 1
    }

    [Fact]
    public async Task PuestaCeroStock_zeroes_the_stock_of_the_chosen_deposit_only_after_confirming()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await AppHost.ForgetCachedAnswersAsync(scope);
        await using var screens = AppHost.Screens(scope);
        var store = api.Services.GetRequiredService<ApiServer.Store>();

        var dialog = screens.Render<RadzenDialog>();
        var page = screens.Render<PuestaCeroStock>();
        ChooseDeposit(page, "Depósito central");
        page.Act(() => page.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("puestaCeroStock.ponerCeroStock"))).Click());
        dialog.Until(() => Assert.Contains(AppHost.T("puestaCeroStock.siPonerCero"), dialog.Markup), TimeSpan.FromSeconds(5));
        Assert.Equal("40", Stock(store, 1)); // nothing posted before the confirmation
        Confirm(dialog, AppHost.T("puestaCeroStock.siPonerCero"));

        // Waits for article 1 to reach 0 after the confirmation. Articles 2 and 3 of the same
        // deposit are then expected at 0 too.
        page.Until(() => Assert.Equal("0", Stock(store, 1)), TimeSpan.FromSeconds(10));
        Assert.All(new[] { 2, 3 }, id => Assert.Equal("0", Stock(store, id)));
    }

    [Fact]
    public async Task EditRenglonAjusteMovimiento_rejects_a_zero_quantity_and_saves_a_new_one()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await AppHost.ForgetCachedAnswersAsync(scope);
        await using var screens = AppHost.Screens(scope);
        var store = api.Services.GetRequiredService<ApiServer.Store>();

        var page = screens.Render<EditRenglonAjusteMovimiento>(p => p.Add(x => x.IdMovimiento, 1m).Add(x => x.IdRenglon, 1m));
        // The line's article name shows that the stored line has loaded into the form.
        page.Until(() => Assert.Contains("Té en saquitos x25", page.Markup), TimeSpan.FromSeconds(10));

        page.Act(() => page.Find("input.rz-numeric-input").Change("0"));
        page.Act(() => page.Find("form").Submit());
        page.Until(() => Assert.Contains(AppHost.T("ajustesStock.cantidadMayorCero"), page.Markup), TimeSpan.FromSeconds(5));
        // After the rejected 0, the stored line keeps its quantity of 2, so a failed validation
        // posts nothing.
        Assert.Equal("2", Field(store.List("ajustesstock/1/renglones").Single(), "cantidad"));

        page.Act(() => page.Find("input.rz-numeric-input").Change("5"));
        page.Act(() => page.Find("form").Submit());
        page.Until(() => Assert.Equal("5", Field(store.List("ajustesstock/1/renglones").Single(), "cantidad")), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task AgregarRenglonAjusteEditMovimiento_shows_the_article_stock_and_adds_the_line_to_the_adjustment()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await AppHost.ForgetCachedAnswersAsync(scope);
        await using var screens = AppHost.Screens(scope);
        var store = api.Services.GetRequiredService<ApiServer.Store>();

        var page = screens.Render<AgregarRenglonAjusteEditMovimiento>(p => p
            .Add(x => x.IdMovimiento, 1m).Add(x => x.IdArticulo, 3m).Add(x => x.IdDeposito, 1m).Add(x => x.Cantidad, 4m));
        // Article 3 holds 60 in deposit 1, so the badge tells the stock instead of "no stock".
        page.Until(() => Assert.Contains(AppHost.T("agregarRenglon.existencia").Split('{')[0], page.Markup), TimeSpan.FromSeconds(10));
        Assert.DoesNotContain(AppHost.T("agregarRenglon.sinExistencias"), page.Markup);

        page.Act(() => page.Find("form").Submit());
        // Besides the article and quantity, the saved line must carry article 3's name in its
        // observacion field.
        page.Until(() => Assert.Contains(store.List("ajustesstock/1/renglones"), r =>
            Field(r, "idArticulo") == "3" && Field(r, "cantidad") == "4" && Field(r, "observacion") == "Agua mineral 2 l"), TimeSpan.FromSeconds(10));
        var notifications = scope.ServiceProvider.GetRequiredService<NotificationService>();
        // A save that worked must also raise no error notification.
        Assert.DoesNotContain(notifications.Messages.ToArray(), m => m.Severity == NotificationSeverity.Error);
    }

    /// <summary>
    /// Waits up to ten seconds for the name to render, then clicks the first list item whose text
    /// contains it. If several items match, the earliest one is picked.
    /// </summary>
    private static void ChooseDeposit<T>(IRenderedComponent<T> page, string nombre) where T : Microsoft.AspNetCore.Components.IComponent
    {
        page.Until(() => Assert.Contains(nombre, page.Markup), TimeSpan.FromSeconds(10));
        page.Act(() => page.FindAll("li").First(li => li.TextContent.Contains(nombre)).Click());
    }

    /// <summary>
    /// Waits up to five seconds for the button text, then clicks the first button in the dialog
    /// that contains it. The wait covers a dialog that has not opened yet.
    /// </summary>
    private static void Confirm(IRenderedComponent<RadzenDialog> dialog, string okText)
    {
        dialog.Until(() => Assert.Contains(okText, dialog.Markup), TimeSpan.FromSeconds(5));
        dialog.Act(() => dialog.FindAll("button").First(b => b.TextContent.Contains(okText)).Click());
    }

    /// <summary>
    /// Returns the stock field, as text, of the one stock row for this article in deposit 1, for
    /// example "40" or "-1". Single throws when no row or more than one row matches, and that fails
    /// the test.
    /// </summary>
    private static string Stock(ApiServer.Store store, int idArticulo) =>
        ApiServer.Store.Text(ApiServer.Store.Prop(store.List("stock").Single(s =>
            ApiServer.Store.Text(ApiServer.Store.Prop(s, "idArticulo")) == idArticulo.ToString() &&
            ApiServer.Store.Text(ApiServer.Store.Prop(s, "idDeposito")) == "1"), "stock"));
}
