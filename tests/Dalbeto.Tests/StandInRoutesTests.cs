/*
 * Drives Blazor pages through bUnit against an API that AppHost starts for each test, then checks
 * both the rendered markup and the records in that API's Store. Each test starts the API, opens a
 * DI scope, signs in within it and builds the screens context from that scope, in that order, so
 * the pages call the API as a signed-in user. The Facturar helper makes an invoice through
 * /facturacion, and the dashboard and invoice VAT tests read that invoice back. Every wait uses
 * Until with one shared time limit, because the pages load their data asynchronously.
 */
using Bunit;
using Dalbeto.UI.Pages;
using Dalbeto.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Radzen;
using Radzen.Blazor;
using Xunit;
using static Dalbeto.Tests.AppHost;

namespace Dalbeto.Tests;

/// <summary>The screens whose stand-in routes answer from its records: the dashboard, Cierre Z,
/// a customer's perceptions and salespeople, the print lookups, the quantity offer, warehouse
/// stock, the VAT books and an invoice's VAT rows.</summary>
[Collection("App")]
public class StandInRoutesTests
{
    /// <summary>
    /// Upper bound for every Until loop below: the assertion inside is retried until it passes or
    /// this time runs out.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    /// <summary>An invoice made in /facturacion: A001 (2500, VAT 21% included) as a Factura B; its movement's id.</summary>
    private static long Facturar(BunitContext screens, ApiServer.Store store)
    {
        var L = AppHost.T;
        // Expected number of the new Factura B: one above the highest movement with idTipoMov 1
        // and pv 1. Max throws if no such movement exists.
        var numero = store.List("movimientos").Where(m => Field(m, "idTipoMov") == "1" && Field(m, "pv") == "1").Max(m => long.Parse(Field(m, "numero")!)) + 1;
        // The dialog host is rendered before the page so that dialogs opened through Radzen's
        // dialog service appear in its markup.
        var dialogs = screens.Render<RadzenDialog>();
        var page = screens.Render<Facturacion>();
        page.Until(() => page.Find("input[name=inputCode]").Change("A001"), Wait);
        // Waiting until exactly one pending row is in the store confirms that the scanned item
        // reached the back end before the invoice is finished.
        page.Until(() => Assert.Single(store.List("renglones_pendientes")), Wait);
        Boton(page, L("facturacion.finalizar")).Click();
        dialogs.Until(() => Boton(dialogs, L("facturacion.confirmar")).Click(), Wait);
        dialogs.Until(() => Assert.Contains(L("facturacion.seleccioneTipoComprobante"), dialogs.Markup), Wait);
        // The voucher-type dropdown is set by invoking its ValueChanged callback on the renderer's
        // dispatcher with id 1. The confirmation text checked next expects that id to be a Factura
        // B.
        dialogs.InvokeAsync(() => dialogs.FindComponent<RadzenDropDown<long?>>().Instance.ValueChanged.InvokeAsync(1L)).GetAwaiter().GetResult();
        Boton(dialogs, L("facturacion.confirmar")).Click();
        // The confirmation must name Factura B and the number computed above, which shows the page
        // picked the next number in sequence.
        dialogs.Until(() => Assert.Contains(string.Format(L("facturacion.confirmaComprobante"), "Factura B", numero), dialogs.Markup), Wait);
        // Takes the last Confirmar button in the markup, since earlier dialogs' buttons with the
        // same text can still be present.
        dialogs.Act(() => dialogs.FindAll("button").Last(b => b.TextContent.Contains(L("facturacion.confirmar"))).Click());
        // The pending rows are cleared once the invoice is saved, so an empty list marks
        // completion.
        page.Until(() => Assert.Empty(store.List("renglones_pendientes")), Wait);
        // Takes the last movement in the store's list as the one just created.
        return ApiServer.Store.IdOf(store.List("movimientos").Last())!.Value;
    }

    [Fact]
    public async Task Dashboard_shows_todays_and_the_months_sales_summed_from_the_movements()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);
        // The chart's JS call is answered with a fixed size so that the dashboard charts can
        // render under bUnit's JS interop.
        screens.JSInterop.Setup<Radzen.Blazor.Rendering.Rect>("Radzen.createChart", _ => true).SetResult(new Radzen.Blazor.Rendering.Rect { Width = 600, Height = 400 });
        // Both KPI totals are expected to be exactly 2500, so no other seeded sale may fall within
        // today or this month.
        Facturar(screens, api.Services.GetRequiredService<ApiServer.Store>());

        var index = screens.Render<Dalbeto.UI.Pages.Index>();
        index.Until(() =>
        {
            var kpis = index.FindAll(".kpi-card").Select(c => c.TextContent).ToList();
            // The amount is formatted with N0 in the current culture, the same format the KPI card
            // is expected to show.
            Assert.Contains(kpis, k => k.Contains(AppHost.T("index.ventasHoy")) && k.Contains("$" + 2500m.ToString("N0")));
            Assert.Contains(kpis, k => k.Contains(AppHost.T("index.ventasMes")) && k.Contains("$" + 2500m.ToString("N0")));
            Assert.Contains("Yerba mate 1 kg", index.Markup); // the month's top article
        }, Wait);
    }

    [Fact]
    public async Task Cierre_Z_with_no_row_selected_closes_the_open_session_on_the_back_end_and_opens_its_group_s_next_one()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);
        var store = api.Services.GetRequiredService<ApiServer.Store>();
        var dialogs = screens.Render<RadzenDialog>();

        var page = screens.Render<Cajas>();
        // A cell reading 2 means the sessions grid has loaded its data.
        page.Until(() => Assert.Contains(page.FindAll("tr.rz-data-row td"), td => td.TextContent.Trim() == "2"), Wait);
        Boton(page, AppHost.T("caja.cierreZ")).Click();
        // Answers the Cierre Z prompt with the Sí button.
        dialogs.Until(() => Boton(dialogs, AppHost.T("common.si")).Click(), Wait);

        // The close shows up on the back end as a fechaCierre on the cajas record with id 2.
        page.Until(() => Assert.NotNull(ApiServer.Store.Prop(store.Get("cajas", 2), "fechaCierre")), Wait);
        page.Until(() => Assert.Contains(DateTime.Today.ToString("dd/MM/yyyy"), page.Markup), Wait);
        // After the close, exactly one session is left without fechaCierre, and that one is the
        // session just opened.
        var nueva = Assert.Single(store.List("cajas"), c => ApiServer.Store.Prop(c, "fechaCierre") == null);
        // The new session takes number 3 and keeps agrupadorCaja 1.
        Assert.Equal(("3", "1"), (AppHost.Field(nueva, "numero"), AppHost.Field(nueva, "agrupadorCaja")));
        // The grid reloads and lists session 3 with Salón in its row.
        page.Until(() => Assert.Contains(page.FindAll("tr.rz-data-row"), tr => tr.QuerySelector("td")?.TextContent.Trim() == "3" && tr.TextContent.Contains("Salón")), Wait);
    }

    [Fact]
    public async Task EditCli_shows_the_customers_perception_and_salesperson_and_the_toggles_change_them()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await AppHost.ForgetCachedAnswersAsync(scope);
        await using var screens = AppHost.Screens(scope);
        var store = api.Services.GetRequiredService<ApiServer.Store>();

        var page = screens.Render<EditCli>(p => p.Add(x => x.Id, 2L));
        page.Until(() => page.FindAll("[role=tab]").First(t => t.TextContent.Contains(AppHost.T("percepciones.titulo"))).Click(), Wait);
        // The toggle in the Percepción IIBB Santa Fe row starts at S. Clicking it must set seCobra
        // on cliprov_ret record 1 to N.
        page.Until(() => Assert.Equal("S", page.FindAll("tr").First(r => r.TextContent.Contains("Percepción IIBB Santa Fe")).QuerySelector(".rz-button-text")!.TextContent), Wait);
        page.FindAll("tr").First(r => r.TextContent.Contains("Percepción IIBB Santa Fe")).QuerySelector("button")!.Click();
        page.Until(() => Assert.Equal("N", Field(store.Get("cliprov_ret", 1), "seCobra")), Wait);

        // Act runs the tab click inside the renderer and lets it re-render before the next query.
        page.Act(() => page.FindAll("[role=tab]").First(t => t.TextContent.Contains(AppHost.T("vendedores.titulo"))).Click());
        page.Until(() => Assert.Equal("SI", page.FindAll("tr").First(r => r.TextContent.Contains("Ana Díaz")).QuerySelector(".rz-button-text")!.TextContent), Wait);
        // Clicking Carlos Ruiz's toggle must add a cliprov_ven row that links customer 2 to
        // salesperson 1.
        page.FindAll("tr").First(r => r.TextContent.Contains("Carlos Ruiz")).QuerySelector("button")!.Click();
        page.Until(() => Assert.Contains(store.List("cliprov_ven"), v => Field(v, "idCliprov") == "2" && Field(v, "idVendedor") == "1"), Wait);
        // Clicking Ana Díaz's toggle, which showed SI, must remove the link between customer 2 and
        // salesperson 2.
        page.FindAll("tr").First(r => r.TextContent.Contains("Ana Díaz")).QuerySelector("button")!.Click();
        page.Until(() => Assert.DoesNotContain(store.List("cliprov_ven"), v => Field(v, "idCliprov") == "2" && Field(v, "idVendedor") == "2"), Wait);
    }

    [Fact]
    public async Task Imprimir_in_receipts_and_stock_adjustments_opens_the_report_of_the_selected_voucher()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await AppHost.ForgetCachedAnswersAsync(scope);
        await using var screens = AppHost.Screens(scope);

        // Renders page T, selects the first grid cell containing fila, presses Imprimir, and waits
        // for a JS open call whose first argument is exactly url.
        void Imprime<T>(string fila, string url) where T : IComponent
        {
            var page = screens.Render<T>();
            page.Until(() => page.FindAll("tr.rz-data-row td").First(td => td.TextContent.Contains(fila)).Click(), Wait);
            Boton(page, AppHost.T("botones.imprimir")).Click();
            page.Until(() => Assert.Contains(screens.JSInterop.Invocations, i => i.Identifier == "open" && (string?)i.Arguments[0] == url), Wait);
        }

        // The report URL carries the report name and the id of the selected record: receipt 3 and
        // stock adjustment 4.
        Imprime<Recibos>("María Gómez", "/reporte.html?nombre=recibo&id=3");
        Imprime<AjustesStock>("Rotura de envase", "/reporte.html?nombre=ajuste-stock&id=4");
    }

    [Fact]
    public async Task A_quantity_offer_discounts_the_variation_line_from_its_minimum()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);
        var store = api.Services.GetRequiredService<ApiServer.Store>();

        // The seed's 3x2 on Remera talle M: three units pay two.
        var page = screens.Render<SeleccionarVariacionFacturacion>(p => p.Add(x => x.IdArticulo, 4L).Add(x => x.Cantidad, 3m));
        // Chooses size M among the variation buttons.
        page.Until(() => page.FindAll("button").First(b => b.TextContent.Trim() == "M").Click(), Wait);
        page.Until(() => Assert.Contains("Remera talle M", page.Markup), Wait);
        Boton(page, AppHost.T("seleccionarVariacion.guardar")).Click();

        // The discount is stored as a percentage with six decimals: one free unit out of three is
        // 1/3, which gives 33.333333.
        page.Until(() => Assert.Equal("33.333333", Field(Assert.Single(store.List("renglones_pendientes")), "descuento")), Wait);
    }

    [Fact]
    public async Task Articulos_shows_the_stock_of_the_chosen_warehouse_and_the_offers_filter_only_articles_on_offer()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);

        var page = screens.Render<Articulos>();
        // Choosing Salón makes the grid show stock for that warehouse.
        page.Until(() => page.FindAll("li").First(li => li.TextContent.Contains("Salón")).Click(), Wait);
        page.Until(() =>
        {
            // In Salón, the Galletitas de agua row shows 30 and the Yerba mate 1 kg row must not
            // contain 40.
            Assert.Contains("30", page.FindAll("tr").First(r => r.TextContent.Contains("Galletitas de agua")).TextContent);
            Assert.DoesNotContain("40", page.FindAll("tr").First(r => r.TextContent.Contains("Yerba mate 1 kg")).TextContent);
        }, Wait);
        // With the offers filter on, Yerba mate 1 kg must disappear and Té en saquitos x25 must
        // stay.
        Boton(page, AppHost.T("articulos.ofertas")).Click();
        page.Until(() =>
        {
            Assert.DoesNotContain("Yerba mate 1 kg", page.Markup);
            Assert.Contains("Té en saquitos x25", page.Markup);
        }, Wait);
        // The chosen warehouse is kept in local storage under depositoSeleccionadoArticulos, and
        // it is removed here so the selection does not stay stored.
        await scope.ServiceProvider.GetRequiredService<Blazored.LocalStorage.ILocalStorageService>().RemoveItemAsync("depositoSeleccionadoArticulos");
    }

    [Fact]
    public async Task Recalcular_precios_takes_the_supplier_cost_in_dollars_at_todays_rate()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);
        var store = api.Services.GetRequiredService<ApiServer.Store>();
        var dialogs = screens.Render<RadzenDialog>();

        var page = screens.Render<UtilidadesStock>();
        // This button is found by its literal text, not by a translated key.
        page.Until(() => Boton(page, "Recalcular").Click(), Wait);
        // The dialog's own Recalcular button is the last button with that text in the markup.
        dialogs.Until(() => dialogs.FindAll("button").Last(b => b.TextContent.Contains("Recalcular")).Click(), Wait);

        // Agua mineral: its supplier's 0.60 US$ at 1200 is a cost of 720 (was 700); the price keeps its markup.
        page.Until(() => Assert.Equal(720m, decimal.Parse(Field(store.Get("articulos", 3), "costo")!, System.Globalization.CultureInfo.InvariantCulture)), Wait);
        // The price changes along with the cost so that the markup is kept, and it is stored with
        // two decimals.
        Assert.Equal("1131.43", Field(store.Get("articulos", 3), "precio"));
        // Article 1's price must stay at 2500.
        Assert.Equal("2500", Field(store.Get("articulos", 1), "precio"));
    }

    [Fact]
    public async Task Libro_IVA_digital_builds_the_lines_of_the_sales_and_purchases_of_the_range()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);

        // Renders the export page and enters 01-01-2025 and 31-01-2025 in its two date pickers. It
        // then generates, downloads and returns the text passed as the second argument of the last
        // downloadTextFile JS call.
        string Descarga<T>(string generar, string descargar) where T : IComponent
        {
            var page = screens.Render<T>();
            page.Until(() => Assert.Equal(2, page.FindAll(".rz-datepicker input").Count), Wait);
            page.FindAll(".rz-datepicker input")[0].Change("01-01-2025");
            page.FindAll(".rz-datepicker input")[1].Change("31-01-2025");
            Boton(page, AppHost.T(generar)).Click();
            page.Until(() => Boton(page, AppHost.T(descargar)).Click(), Wait);
            return (string)screens.JSInterop.Invocations.Last(i => i.Identifier == "downloadTextFile").Arguments[1]!;
        }

        // The seed's January invoice (Factura B 0001-00000001 to DNI 30111222) and purchase (Factura A 0003-00004521 from CUIT 30712345678).
        var ventas = Descarga<ExportLibroIvaDigital>("libroIvaDigital.generar", "libroIvaDigital.descargarCbte").Split("\r\n", StringSplitOptions.RemoveEmptyEntries);
        var venta = Assert.Single(ventas);
        // Each line has a fixed width: 266 characters for a sales line and 325 for a purchase
        // line.
        Assert.Equal(266, venta.Length);
        // The line begins with the date 2025-01-10 as yyyyMMdd, then a three-digit field, point of
        // sale 00001, and the voucher number padded to 20 digits.
        Assert.StartsWith("20250110" + "006" + "00001" + "00000000000000000001", venta);
        // The buyer's number 30111222, left-padded with zeros, runs straight into the name.
        Assert.Contains("9600000000000030111222Juan Pérez", venta);

        var compras = Descarga<ExportLibroIvaDigitalCompras>("libroIvaDigitalCompras.generar", "libroIvaDigitalCompras.descargarCbte").Split("\r\n", StringSplitOptions.RemoveEmptyEntries);
        var compra = Assert.Single(compras);
        Assert.Equal(325, compra.Length);
        // The purchase line follows the same layout: 2025-01-08, a three-digit field, point of
        // sale 00003 and number 4521 padded to 20 digits.
        Assert.StartsWith("20250108" + "001" + "00003" + "00000000000000004521", compra);
        Assert.Contains("8000000000030712345678Distribuidora Norte SA", compra);
    }

    [Fact]
    public async Task VerImpuestoFactura_shows_the_VAT_of_an_invoice_just_made()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);
        var id = Facturar(screens, api.Services.GetRequiredService<ApiServer.Store>());

        var nav = screens.Services.GetRequiredService<NavigationManager>();
        // The page takes the movement id from the idMovimiento query parameter, so the URI must be
        // set before rendering.
        nav.NavigateTo(nav.GetUriWithQueryParameter("idMovimiento", id));
        var page = screens.Render<VerImpuestoFactura>();
        // 2500 with VAT 21% included: net 2066.12, VAT 433.88.
        page.Until(() =>
        {
            Assert.Contains("IVA 21%", page.Markup);
            // 2500 / 1.21 = 2066.115…, which rounds to 2066.12, and 2500 − 2066.12 = 433.88. The
            // amount is compared as C2 text in the current culture.
            Assert.Contains($"{433.88m:C2}", page.Markup);
        }, Wait);
    }
}
