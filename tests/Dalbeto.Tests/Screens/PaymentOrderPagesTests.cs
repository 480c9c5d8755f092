/*
 * Walks the payment-order and receipt flows page by page: each test seeds or fills the earlier
 * steps, asserts the navigation target through NavigationManager, then renders that page itself,
 * because rendering one page never renders the next. Pages hand data to each other through local
 * storage and query strings, so the tests seed and read the same storage. WithApp builds the
 * shared setup, OrderPaidWith carries an order up to a chosen payment type's follow-up page and on
 * to creation, and the results are checked in the back-end Store. Field and Click come from
 * AppHost through the static using.
 */
using System.Text.Json.Nodes;
using Blazored.LocalStorage;
using Bunit;
using Dalbeto.UI.Pages;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Radzen.Blazor;
using Xunit;
using static Dalbeto.Tests.AppHost;

namespace Dalbeto.Tests.Screens;

/// <summary>The pages the payment-order and receipt screens open: the supplier's pending entries
/// (/ordenpago-ctacte), the list of payment orders (/ordenes-pago), own cheques (/cheques), transfers
/// (/transferencias), third-party cheques in hand (/cheques-terceros) and the new receipt (/recibo),
/// each reached from its caller.</summary>
[Collection("App")]
public class PaymentOrderPagesTests
{
    /// <summary>
    /// Shared time limit for every Until in this class.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    /// <summary>Waits until the page's loading has filled its (nth) amount field with that value.</summary>
    private static void Loaded<T>(IRenderedComponent<T> page, string value, int n = 0) where T : IComponent =>
        page.Until(() => Assert.EndsWith(value, page.FindAll("input.rz-numeric-input")[n].GetAttribute("value")), Wait);

    /// <summary>Types a value into the page's nth amount field, again if a render replaced it meanwhile.</summary>
    private static void Type<T>(IRenderedComponent<T> page, string value, int n = 0) where T : IComponent =>
        page.Until(() => page.FindAll("input.rz-numeric-input")[n].Change(value), Wait);

    /// <summary>
    /// Bundles what the tests need: the back-end store, the bUnit context, navigation and local
    /// storage.
    /// </summary>
    private sealed record App(ApiServer.Store Store, BunitContext Screens, NavigationManager Nav, ILocalStorageService Storage);

    /// <summary>Signs in against a fresh stand-in and runs the test over the app's screens.</summary>
    private static async Task WithApp(Func<App, Task> test)
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        // Unlike the tests in the customers class, this setup also calls ForgetCachedAnswersAsync
        // on the scope before the screens are built.
        await AppHost.ForgetCachedAnswersAsync(scope);
        await using var screens = AppHost.Screens(scope);
        await test(new App(api.Services.GetRequiredService<ApiServer.Store>(), screens, screens.Services.GetRequiredService<NavigationManager>(),
            scope.ServiceProvider.GetRequiredService<ILocalStorageService>()));
    }

    /// <summary>Siguiente on a follow-up page goes back to the order's payments.</summary>
    private static void Back<T>(App app, IRenderedComponent<T> page) where T : IComponent
    {
        // Click is the AppHost helper imported by the static using.
        Click(page, AppHost.T("botones.siguiente"));
        page.Until(() => Assert.EndsWith("/pagos-ordenpago", app.Nav.Uri), Wait);
    }

    /// <summary>Presses Finalizar once the page has read its payments back (the grid lists one), as
    /// a user sees them; earlier, its own reads may still see the list from before the payment.</summary>
    private static void Finalizar(IRenderedComponent<PagosOrdenPago> pagos)
    {
        pagos.Until(() => Assert.DoesNotContain(AppHost.T("pagosRecibos.sinFormaPago"), pagos.Markup), Wait);
        Click(pagos, AppHost.T("botones.finalizar"));
    }

    /// <summary>Back on the order's payments, Finalizar leads to the order, whose confirmation
    /// creates it; answers the order stored.</summary>
    private static JsonObject CreateOrder(App app)
    {
        // The dialog host is rendered before the pages so the order's confirmation dialog has
        // somewhere to appear.
        var dialogs = app.Screens.Render<RadzenDialog>();
        var pagos = app.Screens.Render<PagosOrdenPago>();
        Finalizar(pagos);
        pagos.Until(() => Assert.EndsWith("/ordenpago", app.Nav.Uri), Wait);
        // OrdenPago is rendered only after the Uri shows the navigation to it.
        var orden = app.Screens.Render<OrdenPago>();
        dialogs.Until(() => dialogs.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("common.ok"))).Click(), Wait);
        orden.Until(() => Assert.EndsWith("/ordenes-pago", app.Nav.Uri), Wait);
        // Exactly one order must exist in the back-end once the list page is reached.
        return Assert.Single(app.Store.List("ordenes-pago"));
    }

    /// <summary>An order of the given total to Distribuidora Norte paid with one payment type, whose
    /// follow-up page (ruta) opens from Finalizar; paso acts on it; answers the order created.</summary>
    private static async Task<JsonObject> OrderPaidWith(App app, string tipoPago, decimal total, string ruta, Func<Task> paso)
    {
        // Seeds what the earlier steps would leave: supplier 3, a reason, and total and neto equal
        // to the order total.
        await app.Storage.SetItemAsync("ordenpago_id_proveedor", 3m);
        await app.Storage.SetItemAsStringAsync("ordenpago_motivo", "Pago de mercadería");
        await app.Storage.SetItemAsync("ordenpago_total", total);
        await app.Storage.SetItemAsync("ordenpago_neto", total);
        var pagos = app.Screens.Render<PagosOrdenPago>();
        pagos.Until(() => Assert.NotEmpty(pagos.FindAll("div.rz-card")), Wait);
        // A payment type missing from the first page of cards is looked for one page further on.
        if (!pagos.Markup.Contains(tipoPago)) pagos.Find(".rz-pager-next").Click();
        // The card whose text names the payment type is taken, and its button selects it.
        pagos.Until(() => pagos.FindAll("div.rz-card").Last(c => c.TextContent.Contains(tipoPago)).QuerySelector("button")!.Click(), Wait);
        pagos.Until(() => Assert.Single(app.Store.List("pagos")), Wait);
        Finalizar(pagos);
        pagos.Until(() => Assert.EndsWith(ruta, app.Nav.Uri), Wait);
        // paso works on the follow-up page and must navigate back to the payments before the order
        // is created.
        await paso();
        return CreateOrder(app);
    }

    [Fact]
    public Task A_payment_order_takes_the_pending_entry_picked_as_its_total_settles_it_and_is_listed() => WithApp(async app =>
    {
        var orden = app.Screens.Render<OrdenPago>();
        // Waits for the textarea, which only renders after the page has loaded.
        orden.Until(() => orden.Find("textarea"), Wait);
        // Raising ValueChanged directly picks supplier 3 without opening the drop-down grid.
        await orden.InvokeAsync(() => orden.FindComponent<RadzenDropDownDataGrid<decimal?>>().Instance.ValueChanged.InvokeAsync(3m));
        orden.Act(() => orden.Find("textarea").Change("Pago factura enero"));
        Click(orden, AppHost.T("botones.siguiente"));
        orden.Until(() => Assert.EndsWith("/ordenpago-ctacte", app.Nav.Uri), Wait);

        var ctacte = app.Screens.Render<OrdenPagoCtaCte>();
        // Clicking the cell with the amount selects that pending entry.
        ctacte.Until(() => ctacte.FindAll("td").First(td => td.TextContent.Contains("2.500,00")).Click(), Wait);
        Click(ctacte, AppHost.T("botones.siguiente"));
        ctacte.Until(() => Assert.EndsWith("/pagos-ordenpago", app.Nav.Uri), Wait);
        // The selected entry's 2500 becomes the order total in storage.
        Assert.Equal(2500m, await app.Storage.GetItemAsync<decimal>("ordenpago_total"));

        var pagos = app.Screens.Render<PagosOrdenPago>();
        pagos.Until(() => Assert.Contains("$ 2.500,00", pagos.Markup), Wait);
        Click(pagos, AppHost.T("botones.seleccionar"));
        // Seleccionar records a payment for the full 2500.
        pagos.Until(() => Assert.Equal("2500", Field(Assert.Single(app.Store.List("pagos")), "importe")), Wait);
        var creada = CreateOrder(app);

        Assert.Equal(("2500", "2500", "Pago factura enero"), (Field(creada, "importeTotal"), Field(creada, "total"), Field(creada, "motivo")));
        var entrada = app.Store.Get("ctas-ctes", 2);
        // Entry 2 is marked settled, and idRecibo holds the new order's id.
        Assert.Equal(("true", Field(creada, "id")), (Field(entrada, "estado"), Field(entrada, "idRecibo")));
        // No unsettled entry of supplier 3 remains.
        Assert.DoesNotContain(app.Store.List("ctas-ctes"), c => Field(c, "idCliprov") == "3" && Field(c, "estado") != "true");
        var lista = app.Screens.Render<OrdenesPago>();
        lista.Until(() => Assert.Contains("Pago factura enero", lista.Markup), Wait);
        // The order number is zero-padded to eight digits, so numero 5 would be listed as
        // "0001-00000005".
        Assert.Contains($"0001-{long.Parse(Field(creada, "numero")!):00000000}", lista.Markup);
        Assert.Contains("Pago con cheque propio", lista.Markup);
    });

    [Fact]
    public Task An_own_cheque_entered_in_cheques_is_issued_with_the_order() => WithApp(async app =>
    {
        var creada = await OrderPaidWith(app, "Cheque propio", 2500, "/cheques", async () =>
        {
            var cheques = app.Screens.Render<Cheques>();
            Loaded(cheques, "2.500,00");
            // Raising ValueChanged with 1 picks the account the cheque is drawn on.
            await cheques.InvokeAsync(() => cheques.FindComponent<RadzenDropDown<long>>().Instance.ValueChanged.InvokeAsync(1L));
            cheques.Act(() => cheques.Find("input.rz-textbox").Change("00700002"));
            Click(cheques, AppHost.T("botones.agregar"));
            // Agregar stores the cheque in the pending "cheques" list for the full 2500.
            cheques.Until(() => Assert.Equal("2500", Field(Assert.Single(app.Store.List("cheques")), "importe")), Wait);
            Back(app, cheques);
        });

        var cheque = Assert.Single(app.Store.List("cheques/propios"), c => Field(c, "nroCheque") == "00700002");
        // The issued cheque is tied to the order's id and typed "OP".
        Assert.Equal((Field(creada, "id"), "Banco Nación", "2500", "OP"), (Field(cheque, "idMovimiento"), Field(cheque, "banco"), Field(cheque, "importe"), Field(cheque, "tipo")));
        // Pending cheques are moved into the order, leaving the list empty.
        Assert.Empty(app.Store.List("cheques"));
        Assert.Equal("Cheque propio", Field(Assert.Single(app.Store.List("pagos_movimientos"), p => Field(p, "idMovimiento") == Field(creada, "id")), "tipoPagoNombre"));
    });

    [Fact]
    public Task A_transfer_entered_in_transferencias_takes_the_order() => WithApp(async app =>
    {
        var creada = await OrderPaidWith(app, "Transferencia bancaria", 2500, "/transferencias", async () =>
        {
            var transferencias = app.Screens.Render<Transferencias>();
            Loaded(transferencias, "2.500,00");
            // Raising ValueChanged with 2 picks the account the transfer comes from.
            await transferencias.InvokeAsync(() => transferencias.FindComponent<RadzenDropDown<long>>().Instance.ValueChanged.InvokeAsync(2L));
            transferencias.Act(() => transferencias.Find("input.rz-textbox").Change("TRF-778"));
            Click(transferencias, AppHost.T("botones.agregar"));
            transferencias.Until(() => Assert.Contains("TRF-778", transferencias.Markup), Wait);
            Back(app, transferencias);
        });

        // The created transfer carries the order's id and the supplier's name.
        var transferencia = Assert.Single(app.Store.List("transferencias"));
        Assert.Equal(("TRF-778", "2500", "Caja de ahorro", Field(creada, "id"), "Distribuidora Norte SA"),
            (Field(transferencia, "nroTransferencia"), Field(transferencia, "importe"), Field(transferencia, "descripcion"), Field(transferencia, "idMovimiento"), Field(transferencia, "nombreCliente")));
    });

    [Fact]
    public Task A_third_party_cheque_picked_in_cheques_terceros_pays_the_order_and_shows_as_used() => WithApp(async app =>
    {
        var creada = await OrderPaidWith(app, "Cheque de terceros", 15000, "/cheques-terceros", () =>
        {
            var terceros = app.Screens.Render<ChequesTerceros>();
            // Clicking the row with cheque number 00012345 picks that cheque in hand.
            terceros.Until(() => terceros.FindAll("td").First(td => td.TextContent.Contains("00012345")).Click(), Wait);
            Back(app, terceros);
            return Task.CompletedTask;
        });

        // The order stores the chosen cheque as the JSON array [1].
        Assert.Equal("[1]", creada["chequesTercerosIds"]!.ToJsonString());
        Assert.Equal("15000", Field(Assert.Single(app.Store.List("pagos_movimientos"), p => Field(p, "idMovimiento") == Field(creada, "id")), "importe"));
        // No third-party cheque is left available once it has paid the order.
        Assert.Empty(app.Store.List("cheques/terceros/disponibles"));
        var vista = app.Screens.Render<VistaCheques>();
        // The used cheques tab lists the cheque with the order that used it.
        vista.Until(() => vista.FindAll("[role=tab]").First(t => t.TextContent.Contains(AppHost.T("vistaCheques.usados"))).Click(), Wait);
        vista.Until(() => Assert.Contains($"OP X 0001-{long.Parse(Field(creada, "numero")!):00000000}", vista.Markup), Wait);
        Assert.Contains("00012345", vista.Markup);
    });

    [Fact]
    public Task A_receipt_with_a_withholding_is_created_in_recibo_listed_and_lowers_the_customer_account() => WithApp(async app =>
    {
        var recibos = app.Screens.Render<Recibos>();
        Click(recibos, AppHost.T("botones.agregar"));
        Assert.EndsWith("/recibo", app.Nav.Uri);

        var recibo = app.Screens.Render<Recibo>();
        // The customer list must be loaded before a value is chosen from it.
        recibo.Until(() => Assert.NotEmpty(recibo.FindComponent<RadzenDropDown<long?>>().Instance.Data!.Cast<object>()), Wait);
        await recibo.InvokeAsync(() => recibo.FindComponent<RadzenDropDown<long?>>().Instance.ValueChanged.InvokeAsync(2L));
        // Customer 2's pending 1500 shows once the customer is chosen.
        recibo.Until(() => Assert.Contains("1.500,00", recibo.Markup), Wait);
        // The receipt is for 500 of the 1500 owed.
        Type(recibo, "500");
        Click(recibo, AppHost.T("common.siguiente"));
        // The receipt total travels to the payments page in the query string.
        recibo.Until(() => Assert.EndsWith("/pagos-movimientos?total=500&clear=true&origen=recibo", app.Nav.Uri), Wait);

        var pagos = app.Screens.Render<PagosMovimientos>();
        Loaded(pagos, "500,00");
        // 400 in cash leaves a difference of -100 against the 500 total.
        Type(pagos, "400");
        Click(pagos, "Efectivo");
        pagos.Until(() => Assert.Contains(AppHost.T("pagosOrdenPago.diferencia") + ": $ -100,00", pagos.Markup), Wait);
        Click(pagos, "Retenciones");
        // Retenciones covers the missing 100, bringing the difference to 0.
        pagos.Until(() => Assert.Contains(AppHost.T("pagosOrdenPago.diferencia") + ": $ 0,00", pagos.Markup), Wait);
        Click(pagos, AppHost.T("botones.finalizar"));
        pagos.Until(() => Assert.EndsWith("/cargar-retenciones", app.Nav.Uri), Wait);

        var retenciones = app.Screens.Render<CargarRetenciones>();
        // The third amount field (index 2) shows the 100 to be covered by withholdings.
        Loaded(retenciones, "100,00", 2);
        retenciones.Until(() => retenciones.FindAll("td").First(td => td.TextContent.Contains("Retención Ganancias")).Click(), Wait);
        Type(retenciones, "1");
        Type(retenciones, "123", 1);
        Click(retenciones, AppHost.T("cargarRetenciones.agregarRetencion"));
        Click(retenciones, AppHost.T("comun.siguiente"));
        retenciones.Until(() => Assert.EndsWith("/recibo", app.Nav.Uri), Wait);

        // Rendering Recibo again lets it finish the receipt and navigate to the list.
        app.Screens.Render<Recibo>().Until(() => Assert.EndsWith("/recibos", app.Nav.Uri), Wait);
        var nuevo = Assert.Single(app.Store.List("recibos"), r => Field(r, "numero") == "2");
        // Total 500 of which 100 is withholding.
        Assert.Equal(("María Gómez", "500", "100"), (Field(nuevo, "nombre"), Field(nuevo, "total"), Field(nuevo, "impuestos")));
        Assert.Equal("100", Field(Assert.Single(app.Store.List("movimientos_impuestos"), m => Field(m, "idMovimiento") == Field(nuevo, "id")), "importe"));
        // Two payments belong to the receipt: the cash and the withholding.
        Assert.Equal(2, app.Store.List("pagos_movimientos").Count(p => Field(p, "idMovimiento") == Field(nuevo, "id")));
        // Customer 2's unsettled entries now add up to 1000: the 1500 owed less the 500 receipt.
        Assert.Equal(1000m, app.Store.List("ctas-ctes").Where(c => Field(c, "idCliprov") == "2" && Field(c, "estado") != "true")
            .Sum(c => decimal.Parse(Field(c, "importe")!, System.Globalization.CultureInfo.InvariantCulture)));
        recibos = app.Screens.Render<Recibos>();
        // The new receipt number 2 is listed zero-padded to eight digits.
        recibos.Until(() => Assert.Contains("00000002", recibos.Markup), Wait);
    });
}
