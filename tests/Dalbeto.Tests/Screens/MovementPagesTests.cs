/*
 * Runs the cash income, cash outflow, bank deposit and movement-view screens with bUnit against an
 * in-process API host, and checks both the rendered markup and the records in the host's Store.
 * Each test starts its own host, signs in inside a fresh service scope and builds the screens
 * context from that scope, so every screen it renders shares that scope's services and local
 * storage. A click only changes NavigationManager.Uri. The test asserts the new URI and then
 * renders the page it names itself, since bUnit does not route. Screens pass data to each other
 * through the URI query and through local storage keys such as pagos_ready and
 * pago_retenciones_id.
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

/// <summary>The pages the cash, deposit and movement screens open: the payments step of a movement
/// (/pagos-movimientos), the cash outflow (/egreso-caja), the bank deposit (/deposito-bancario) and
/// the view of one movement (/ver-movimiento/{id}), each reached from its caller.</summary>
[Collection("App")]
public class MovementPagesTests
{
    /// <summary>
    /// Upper bound for every Until wait here. The screens fetch from the API asynchronously, so a
    /// check made right after a render would usually run before the data arrives.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    /// <summary>The payments step has loaded once its amount offers what is still missing.</summary>
    private static IRenderedComponent<PagosMovimientos> RenderPagos(BunitContext screens)
    {
        var pagos = screens.Render<PagosMovimientos>();
        // The amount input holds zero until the step has worked out what is still missing, so this
        // waits until the value stops matching the zero pattern. "0", "0.00" or "0,00" keep it
        // waiting, and "1500" ends it. A missing value attribute counts as "0".
        pagos.Until(() => Assert.DoesNotMatch("^0([.,]0+)?$", pagos.Find("input.rz-numeric-input").GetAttribute("value") ?? "0"), Wait);
        return pagos;
    }

    [Fact]
    public async Task A_cash_income_goes_through_its_payments_step_and_is_listed_with_them()
    {
        // The order is needed: the host must be running before sign-in, and the screens context is
        // made from the same scope so the screens get its signed-in services and local storage.
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await AppHost.ForgetCachedAnswersAsync(scope);
        await using var screens = AppHost.Screens(scope);
        // The Store is taken from the API host's own container, so the assertions read what
        // actually reached the host.
        var store = api.Services.GetRequiredService<ApiServer.Store>();
        var nav = screens.Services.GetRequiredService<NavigationManager>();
        var storage = scope.ServiceProvider.GetRequiredService<ILocalStorageService>();
        // A payment left pending by an abandoned step; clear=true starts without it.
        store.Add("pagos", new JsonObject { ["idTipoPago"] = 3, ["nombre"] = "Transferencia", ["importe"] = 99 });

        var ingreso = screens.Render<IngresoCaja>();
        // The description is typed inside Until because the textarea exists only once the form has
        // rendered.
        ingreso.Until(() => ingreso.Find("textarea").Change("Aporte para cambio"), Wait);
        ingreso.Act(() => ingreso.Find("input.rz-numeric-input").Change("1500"));
        // Next passes the amount to the payments step in the query: total, clear=true to drop
        // leftover payments, and origen, the screen that Finalizar returns to.
        ingreso.Act(() => ingreso.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("common.siguiente"))).Click());
        ingreso.Until(() => Assert.EndsWith("/pagos-movimientos?total=1500&clear=true&origen=ingreso-caja", nav.Uri), Wait);

        var pagos = RenderPagos(screens);
        // The leftover payment of 99 is gone once the step has loaded, which is what clear=true
        // asks for.
        pagos.Until(() => Assert.Empty(store.List("pagos")), Wait);
        // The amount offered is what is still missing: the whole total.
        Click(pagos, "Efectivo");
        pagos.Until(() => Assert.Contains(AppHost.T("pagosOrdenPago.diferencia") + ": $ 0,00", pagos.Markup), Wait);
        // The cash line was stored at 1500, the whole total, because nothing had been paid yet.
        Assert.Contains(store.List("pagos"), p => Field(p, "importe") == "1500");
        Click(pagos, AppHost.T("botones.finalizar"));
        pagos.Until(() => Assert.EndsWith("/ingreso-caja", nav.Uri), Wait);
        // Finalizar leaves pagos_ready = 1 in local storage for the income screen rendered next,
        // and that screen then asks for confirmation.
        Assert.Equal(1, await storage.GetItemAsync<int?>("pagos_ready"));

        // Radzen dialogs show only inside a rendered RadzenDialog, so the host is rendered before
        // the screen that opens one.
        var dialog = screens.Render<RadzenDialog>();
        ingreso = screens.Render<IngresoCaja>();
        dialog.Until(() => dialog.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("common.confirmar"))).Click(), Wait);
        ingreso.Until(() => Assert.EndsWith("/ingresos-cajas", nav.Uri), Wait);
        // The movement is found by its description. Tipo "I" marks an income, and its total is the
        // 1500 typed.
        var mov = Assert.Single(store.List("caja-movimientos"), m => Field(m, "observacion") == "Aporte para cambio");
        Assert.Equal(("I", "1500"), (Field(mov, "tipo"), Field(mov, "total")));
        // The payment line is tied to the movement through idMovimiento. The scratch "pagos"
        // collection is empty again once the movement is saved.
        var pago = Assert.Single(store.List("pagos_movimientos"), p => Field(p, "idMovimiento") == Field(mov, "id"));
        Assert.Equal(("Efectivo", "1500"), (Field(pago, "tipoPagoNombre"), Field(pago, "importe")));
        Assert.Empty(store.List("pagos"));

        // The saved income must appear both in the income list and in the general cash movements
        // list.
        var lista = screens.Render<IngresosCaja>();
        lista.Until(() => Assert.Contains("Aporte para cambio", lista.Markup), Wait);
        var caja = screens.Render<CajaMovimientos>();
        caja.Until(() => Assert.Contains("Aporte para cambio", caja.Markup), Wait);
    }

    [Fact]
    public async Task The_payments_step_sends_a_withholding_to_its_loading_page()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await AppHost.ForgetCachedAnswersAsync(scope);
        await using var screens = AppHost.Screens(scope);
        var store = api.Services.GetRequiredService<ApiServer.Store>();
        var nav = screens.Services.GetRequiredService<NavigationManager>();
        var storage = scope.ServiceProvider.GetRequiredService<ILocalStorageService>();

        // The step is opened straight by URI rather than from a receipt. With origen=recibo,
        // Finalizar sends a withholding to its loading page.
        nav.NavigateTo("pagos-movimientos?total=200&clear=true&origen=recibo");
        var pagos = RenderPagos(screens);
        // Choosing the withholdings type covers the whole 200, so the difference drops to zero.
        Click(pagos, "Retenciones");
        pagos.Until(() => Assert.Contains(AppHost.T("pagosOrdenPago.diferencia") + ": $ 0,00", pagos.Markup), Wait);
        Click(pagos, AppHost.T("botones.finalizar"));

        pagos.Until(() => Assert.EndsWith("/cargar-retenciones", nav.Uri), Wait);
        // The withholdings page gets the total and the payment line's id through local storage.
        // The line itself stays in "pagos", which is why index 0 is there to read.
        Assert.Equal(200m, await storage.GetItemAsync<decimal>("pago_retenciones_total"));
        Assert.Equal(ApiServer.Store.IdOf(store.List("pagos")[0]), await storage.GetItemAsync<long>("pago_retenciones_id"));
    }

    [Fact]
    public async Task A_cash_outflow_from_the_cash_movements_is_listed_there_as_an_outflow()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await AppHost.ForgetCachedAnswersAsync(scope);
        await using var screens = AppHost.Screens(scope);
        var store = api.Services.GetRequiredService<ApiServer.Store>();
        var nav = screens.Services.GetRequiredService<NavigationManager>();

        var caja = screens.Render<CajaMovimientos>();
        // The outflow button is the one whose icon text is "remove". It is clicked inside Until
        // because the buttons appear only after the movements load. The click navigates at once,
        // so the URI is checked without waiting.
        caja.Until(() => caja.FindAll("button").First(b => b.InnerHtml.Contains(">remove<")).Click(), Wait);
        Assert.EndsWith("/egreso-caja", nav.Uri);

        var egreso = screens.Render<EgresoCaja>();
        egreso.Until(() => egreso.Find("textarea").Change("Pago al fletero"), Wait);
        egreso.Act(() => egreso.Find("input.rz-numeric-input").Change("300"));
        egreso.Act(() => egreso.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("common.siguiente"))).Click());
        egreso.Until(() => Assert.EndsWith("/pagos-movimientos?total=300&clear=true&origen=egreso-caja", nav.Uri), Wait);

        var pagos = RenderPagos(screens);
        Click(pagos, "Efectivo");
        pagos.Until(() => Assert.Contains(AppHost.T("pagosOrdenPago.diferencia") + ": $ 0,00", pagos.Markup), Wait);
        Click(pagos, AppHost.T("botones.finalizar"));
        pagos.Until(() => Assert.EndsWith("/egreso-caja", nav.Uri), Wait);

        // The dialog and notification hosts are rendered before the outflow screen. On its return
        // from payments, that screen asks for confirmation and then reports success.
        var dialog = screens.Render<RadzenDialog>();
        var avisos = screens.Render<RadzenNotification>();
        screens.Render<EgresoCaja>();
        dialog.Until(() => dialog.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("common.confirmar"))).Click(), Wait);
        // The success text carries a number, so only its part before the first placeholder brace
        // is compared. For a text like "Saved {0}", only "Saved " is sought.
        avisos.Until(() => Assert.Contains(AppHost.T("egresoCaja.exitoNro").Split('{')[0], avisos.Markup), Wait);
        Assert.EndsWith("/caja-movimientos", nav.Uri);
        // Tipo "E" marks an outflow, and exactly one exists: the one just made.
        var mov = Assert.Single(store.List("caja-movimientos"), m => Field(m, "tipo") == "E");
        Assert.Equal(("300", "Pago al fletero"), (Field(mov, "total"), Field(mov, "observacion")));

        caja = screens.Render<CajaMovimientos>();
        caja.Until(() => Assert.Contains("Pago al fletero", caja.Markup), Wait);
        // The outflows filter hides "Cambio inicial" and keeps the new outflow listed.
        caja.Act(() => caja.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("caja.egresos"))).Click());
        caja.Until(() => Assert.DoesNotContain("Cambio inicial", caja.Markup), Wait);
        Assert.Contains("Pago al fletero", caja.Markup);
    }

    [Fact]
    public async Task A_bank_deposit_of_cash_and_a_coupon_is_created_from_the_deposits_and_listed()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await AppHost.ForgetCachedAnswersAsync(scope);
        await using var screens = AppHost.Screens(scope);
        var store = api.Services.GetRequiredService<ApiServer.Store>();
        var nav = screens.Services.GetRequiredService<NavigationManager>();
        // A card sale's coupon of 1000, not yet deposited.
        var cupon = store.Add("cupones_tarjetas", new JsonObject
        {
            ["nombre"] = "Visa", ["nombreCliprov"] = "María Gómez", ["nroCupon"] = "0002", ["nroLote"] = "12", ["importe"] = 1000,
            ["fecha"] = "2025-01-11T10:00:00", ["estado"] = false, ["tipo"] = "FA", ["letra"] = "B", ["pv"] = 1, ["numero"] = 3, ["baja"] = false
        });

        var depositos = screens.Render<DepositosBancarios>();
        // Agregar navigates synchronously, so the URI is checked right after the click.
        Click(depositos, AppHost.T("botones.agregar"));
        Assert.EndsWith("/deposito-bancario", nav.Uri);

        var form = screens.Render<DepositoBancario>();
        // The bank account is picked by clicking its item in the list, and the click is retried
        // until the accounts have loaded.
        form.Until(() => form.FindAll("li").First(li => li.TextContent.Contains("Cuenta corriente")).Click(), Wait);
        form.Act(() => form.Find("textarea").Change("Depósito de la tarde"));
        form.Act(() => form.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("common.siguiente"))).Click());
        form.Until(() => Assert.EndsWith("/pagos-deposito", nav.Uri), Wait);

        var pagos = screens.Render<PagosDeposito>();
        // Pagar waits for the amount input and types 1000 into it, then presses the button of the
        // last card whose text names the payment type.
        void Pagar(string tipo)
        {
            pagos.Until(() => pagos.Find("input.rz-numeric-input").Change("1000"), Wait);
            pagos.FindAll("div.rz-card").Last(c => c.TextContent.Contains(tipo)).QuerySelector("button")!.Click();
        }
        // Each line is added once the screen shows the total with the line before.
        Pagar("Efectivo");
        pagos.Until(() => Assert.Contains("$ 1.000,00", pagos.Markup), Wait);
        // A card line goes in at 0 whatever is typed: its amount comes from the coupons chosen next.
        Pagar("Visa");
        // Two lines in "pagos" show that the card line was accepted even though it went in at 0.
        pagos.Until(() => Assert.Equal(2, store.List("pagos").Count), Wait);
        Click(pagos, AppHost.T("botones.finalizar"));
        // Because the payments include a card line, Finalizar goes to coupon selection instead of
        // back to the deposit.
        pagos.Until(() => Assert.EndsWith("/cupones-deposito", nav.Uri), Wait);

        var cupones = screens.Render<CuponesDeposito>();
        // The coupon numbered 0002, added above, is chosen with the button in its row.
        cupones.Until(() => cupones.FindAll("tr").First(r => r.TextContent.Contains("0002")).QuerySelector("button")!.Click(), Wait);
        Click(cupones, AppHost.T("botones.siguiente"));
        cupones.Until(() => Assert.EndsWith("/pagos-deposito", nav.Uri), Wait);

        // Back from the coupons, the payments page is rendered again, and this time Finalizar
        // returns to the deposit form.
        pagos = screens.Render<PagosDeposito>();
        Click(pagos, AppHost.T("botones.finalizar"));
        pagos.Until(() => Assert.EndsWith("/deposito-bancario", nav.Uri), Wait);

        var avisos = screens.Render<RadzenNotification>();
        screens.Render<DepositoBancario>();
        avisos.Until(() => Assert.Contains(AppHost.T("depositoBancario.exitoNro").Split('{')[0], avisos.Markup), Wait);
        Assert.EndsWith("/depositos-bancarios", nav.Uri);
        // The total of 2000 is the cash 1000 plus the coupon's 1000, which filled the card line.
        var deposito = Assert.Single(store.List("depositosbancarios"), d => Field(d, "observacion") == "Depósito de la tarde");
        Assert.Equal(("2000", "Cuenta corriente"), (Field(deposito, "total"), Field(deposito, "cuentaBancariaNombre")));
        // There is one payment line per method, and both are linked to the deposit's id.
        Assert.Equal(2, store.List("pagos_movimientos").Count(p => Field(p, "idMovimiento") == Field(deposito, "id")));
        // Depositing sets the coupon's estado from false to true.
        Assert.Equal("true", Field(store.Get("cupones_tarjetas", ApiServer.Store.IdOf(cupon)!.Value), "estado"));

        depositos = screens.Render<DepositosBancarios>();
        depositos.Until(() => Assert.Contains("Depósito de la tarde", depositos.Markup), Wait);
    }

    [Fact]
    public async Task The_eye_of_a_receipt_an_adjustment_and_a_cheque_shows_that_movement_with_its_lines_and_payments()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await AppHost.ForgetCachedAnswersAsync(scope);
        await using var screens = AppHost.Screens(scope);

        // Each list is rendered and handed to AppHost.Ver with its view button's label. The
        // returned page must then show that movement's party, lines or payments.
        var recibo = AppHost.Ver(screens, screens.Render<Recibos>(), AppHost.T("botones.ver"));
        recibo.Until(() => Assert.Contains("María Gómez", recibo.Markup), Wait);
        Assert.Contains("0001-00000001", recibo.Markup);
        Assert.Contains("Efectivo", recibo.Markup);

        var ajuste = AppHost.Ver(screens, screens.Render<AjustesStock>(), AppHost.T("botones.ver"));
        ajuste.Until(() => Assert.Contains("Té en saquitos x25", ajuste.Markup), Wait);
        Assert.Contains("Rotura de envase", ajuste.Markup);

        // The cheques list labels its view button with its own key, vistaCheques.verMovimiento,
        // not botones.ver.
        var cheque = AppHost.Ver(screens, screens.Render<VistaCheques>(), AppHost.T("vistaCheques.verMovimiento"));
        cheque.Until(() => Assert.Contains("Cheque de terceros", cheque.Markup), Wait);
        Assert.Contains("Juan Pérez", cheque.Markup);
    }
}
