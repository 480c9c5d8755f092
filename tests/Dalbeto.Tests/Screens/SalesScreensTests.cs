/*
 * Runs the sales screens against an in-process API host and asserts on markup and on the host's
 * Store. The screens covered are the movement lists, invoicing with its line, customer, variation
 * and table dialogs, rates, salespeople and quick customers. Most tests sign in, render one page
 * with bUnit, work its inputs, buttons and Radzen dropdowns, and wait for the record to reach the
 * Store. One test stops the host and invoices through IDataService alone. It checks that the sale
 * is kept in LocalDbContext as pending, then starts a new host at the same URL and runs
 * SyncManager to post it.
 */
using Bunit;
using Dalbeto.Maui;
using Dalbeto.Maui.Data;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Pages;
using Dalbeto.UI.Services;
using Microsoft.AspNetCore.Components;
using Radzen;
using Radzen.Blazor;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using static Dalbeto.Tests.AppHost;

namespace Dalbeto.Tests.Screens;

[Collection("App")]
public class SalesScreensTests
{
    [Fact]
    public async Task Movimientos_lists_the_open_cash_sessions_receipts_with_a_column_per_payment_method()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);

        // The page shows the receipts of the open cash session, with one column for each payment
        // method that has been used.
        var page = screens.Render<Movimientos>();

        page.Until(() =>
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
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);

        // Navigating before rendering puts cajaId=99 in the URI the page reads when it starts.
        // With no such session, it shows a Radzen alert and no receipts.
        screens.Services.GetRequiredService<NavigationManager>().NavigateTo("movimientos?cajaId=99");
        var page = screens.Render<Movimientos>();

        page.Until(() => Assert.Contains("rz-alert", page.Markup), TimeSpan.FromSeconds(10));
        Assert.DoesNotContain("Juan Pérez", page.Markup);
    }

    [Fact]
    public async Task VerImpuestoFactura_shows_the_taxes_of_the_invoice()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);

        // idMovimiento in the query picks the invoice whose taxes are listed: IVA 21% for 590.
        screens.Services.GetRequiredService<NavigationManager>().NavigateTo("ver-impuesto-factura?idMovimiento=1");
        var page = screens.Render<VerImpuestoFactura>();

        page.Until(() =>
        {
            Assert.Contains("IVA 21%", page.Markup);
            Assert.Contains("590", page.Markup);
        }, TimeSpan.FromSeconds(10));
    }

    /// <summary>Invoicing while the back end is down, through the calls the invoicing screen makes:
    /// HybridDataService keeps the lines, numbers and saves the sale locally, and the next sync posts it.</summary>
    [Fact]
    public async Task A_sale_invoiced_while_the_server_is_down_is_saved_locally_and_reaches_the_stand_in_on_the_next_sync()
    {
        // The host is not in an await using because it is stopped and disposed partway through.
        // url is read first so the same address can be served again later.
        var api = await AppHost.StartApiAsync();
        var url = AppSettings.ApiBaseUrl;
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        // The signed-in operator's claims into the global state (nothing in the app calls this yet).
        await scope.ServiceProvider.GetRequiredService<Dalbeto.Maui.Services.MauiGlobalStateService>().LoadFromStorage();
        // After these two calls nothing answers at url, so every data call below has to be served
        // locally by IDataService.
        await api.StopAsync();
        await api.DisposeAsync();
        var data = scope.ServiceProvider.GetRequiredService<IDataService>();

        // No lines yet: the sale is refused rather than saved at $ 0.
        await data.PutAsync<object>("api/ventas/facturacion/operador/cliente", new { idCliente = 1 });
        var vacia = await data.PostAsync<ApiResponse<GuardarFacturaResponseDto>>("api/ventas/facturacion/guardar", new { TipoMovimientoId = 1L, IdPuesto = 1L });
        Assert.False(vacia!.Success);
        Assert.Contains("no tiene ítems", vacia.Error);

        // A line of 2 units at a net of 2066.12 with IVA id 1. The totals come back from the local
        // service.
        var renglon = await data.PostAsync<ApiResponse<RenglonConTotalesDto>>("api/ventas/facturacion/renglones",
            new { idArticulo = 1L, descripcion = "Yerba mate 1 kg", cantidad = 2m, precio = 2500m, neto = 2066.12m, idIva = 1L, idDeposito = 1L });
        Assert.True(renglon!.Success);
        // 2 × 2066.12 = 4132.24, and × 1.21 = 4999.9104, compared exactly as a decimal.
        Assert.Equal(2 * 2066.12m * 1.21m, renglon.Data.Totales.Total); // net of both units plus IVA 21%

        var guardada = await data.PostAsync<ApiResponse<GuardarFacturaResponseDto>>("api/ventas/facturacion/guardar", new { TipoMovimientoId = 1L, IdPuesto = 1L });
        Assert.True(guardada!.Success, guardada.Error);
        var db = scope.ServiceProvider.GetRequiredService<LocalDbContext>();
        // The saved movement is read back from LocalDbContext by the id returned, and
        // PendienteSync marks it as waiting for the next sync.
        var mov = await db.Movimientos.FindAsync(guardada.Data.Id);
        Assert.True(mov!.PendienteSync);

        // A new host is built at the same address with its final slash trimmed, so the sync finds
        // a server where the offline client expects one.
        await using var again = ApiServer.Program.Build([], url.TrimEnd('/'));
        await again.StartAsync();
        // After SyncPendingChangesAsync, an empty GetPendingSyncItemsAsync shows that every
        // pending item went through.
        await scope.ServiceProvider.GetRequiredService<SyncManager>().SyncPendingChangesAsync();

        Assert.Empty(await db.GetPendingSyncItemsAsync());
        var store = again.Services.GetRequiredService<ApiServer.Store>();
        // The server's copy is found by the ServerId that the sync wrote into the local movement,
        // and it keeps the type and total.
        var enviado = Assert.Single(store.List("movimientos"), m => (long?)m["id"] == mov.ServerId);
        Assert.Equal(1, (long)enviado["tipoMovimientoId"]!);
        Assert.Equal(mov.Total, (decimal)enviado["total"]!);
        // The customer chosen offline by the PUT was also sent: operador 1 now has idCliente 1.
        Assert.Equal(1, (long)Assert.Single(store.List("operador"), o => (long?)o["id"] == 1)["idCliente"]!);
    }

    [Fact]
    public async Task AddCotizacione_saves_the_rate_to_the_stand_in_and_asks_for_the_currency_when_none_is_chosen()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);
        var store = api.Services.GetRequiredService<ApiServer.Store>();
        // antes is the count before the page opens, so the checks below do not depend on how many
        // rates already exist.
        var antes = store.List("cotizaciones").Count;

        // The page opens for currency 1, which it shows as Dólar.
        var page = screens.Render<AddCotizacione>(p => p.Add(x => x.IdMoneda, 1m));
        page.Until(() => Assert.Contains("Dólar", page.Markup), TimeSpan.FromSeconds(10));

        // Submitting with no second currency chosen shows an alert and posts nothing.
        page.Act(() => page.Find("form").Submit());
        page.Until(() => Assert.Contains("rz-alert", page.Markup));
        Assert.Equal(antes, store.List("cotizaciones").Count);

        var moneda = page.FindComponent<RadzenDropDown<decimal?>>();
        // The dropdown's value is set through its ValueChanged callback inside InvokeAsync, which
        // runs it on the renderer's dispatcher as a user's pick would be.
        await page.InvokeAsync(() => moneda.Instance.ValueChanged.InvokeAsync(2m));
        page.Act(() => page.Find("input[name=cotizacion]").Change("1250"));
        page.Act(() => page.Find("form").Submit());

        page.Until(() => Assert.Equal(antes + 1, store.List("cotizaciones").Count), TimeSpan.FromSeconds(10));
        // The new rate is the last row, and it carries the picked currency 2, the 1250 typed and
        // tipo "M".
        var nueva = store.List("cotizaciones").Last();
        Assert.Equal(2m, (decimal)nueva["idMonedaSecundaria"]!);
        Assert.Equal(1250m, (decimal)nueva["cotizacion"]!);
        Assert.Equal("M", (string?)nueva["tipo"]);
    }

    [Fact]
    public async Task AddPagosMovimiento_posts_the_payment_and_the_movement_list_shows_it_in_its_payment_column()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);
        var store = api.Services.GetRequiredService<ApiServer.Store>();

        // The page opens for movement 2 and payment type 2, so only the amount is typed.
        var page = screens.Render<AddPagosMovimiento>(p => p.Add(x => x.IdMovimiento, 2m).Add(x => x.IdTipoPago, 2m));
        page.Until(() => Assert.NotEmpty(page.FindAll("input[name=importe]")), TimeSpan.FromSeconds(10));
        page.Act(() => page.Find("input[name=importe]").Change("1100"));
        page.Act(() => page.Find("form").Submit());

        // The payment is found in pagos_movimientos by movement 2 and amount 1100.
        page.Until(() => Assert.Contains(store.List("pagos_movimientos"), r => (decimal?)r["idMovimiento"] == 2 && (decimal?)r["importe"] == 1100), TimeSpan.FromSeconds(10));
        var movimientos = screens.Render<Movimientos>();
        // Movimientos gives each used payment method a column, so payment type 2's name appearing
        // there shows the new payment is counted.
        var segundo = (string?)store.Get("tipos_pagos", 2)!["nombre"];
        movimientos.Until(() => Assert.Contains(segundo!, movimientos.Markup), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task AdminReportesMovimientos_lists_creates_and_requires_a_name()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);
        var store = api.Services.GetRequiredService<ApiServer.Store>();
        var L = scope.ServiceProvider.GetRequiredService<ILocalizationService>();
        var avisos = scope.ServiceProvider.GetRequiredService<NotificationService>();

        var page = screens.Render<AdminReportesMovimientos>();
        // "Ventas del día" is the report already held, and it is listed once loaded.
        page.Until(() => Assert.Contains("Ventas del día", page.Markup), TimeSpan.FromSeconds(10));

        // Nuevo and then Guardar with the name empty: a notice asks for the name, and the Store
        // still has its single report.
        await Boton(page, L.T("botones.nuevo")).ClickAsync(new());
        await Boton(page, L.T("botones.guardar")).ClickAsync(new());
        Assert.Contains(avisos.Messages.ToArray(), m => m.Detail == L.T("reportesMovimientos.nombreRequerido"));
        Assert.Single(store.List("reportes-movimientos"));

        var campos = page.FindComponents<RadzenTextBox>();
        // The name is the third text box from the end of the form, and ^3 counts from the last.
        campos[^3].Find("input").Change("Cierre de caja");
        Boton(page, L.T("botones.guardar")).Click();

        // The save drops the list kept locally, and the reload takes the stand-in's again.
        page.Until(() => Assert.Contains("Cierre de caja", page.Markup), TimeSpan.FromSeconds(10));
        Assert.Contains(store.List("reportes-movimientos"), r => (string?)r["nombre"] == "Cierre de caja");
    }

    [Fact]
    public async Task VistaRenglons_lists_the_lines_that_moved_the_article()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);

        // Lines are asked for article 1 in deposit 1.
        var page = screens.Render<VistaRenglons>(p => p.Add(x => x.IdArticulo, 1L).Add(x => x.IdDeposito, 1L));

        page.Until(() =>
        {
            Assert.Contains("Yerba mate 1 kg", page.Markup);
            Assert.Contains("Juan Pérez", page.Markup);
        }, TimeSpan.FromSeconds(10));
        // Lines of other articles, such as Agua mineral, are left out.
        Assert.DoesNotContain("Agua mineral", page.Markup);
    }

    [Fact]
    public async Task AgregarRenglonFacturacion_adds_the_line_at_the_list_price_and_VerPercepciones_shows_its_IVA_and_the_customers_perception()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);
        var store = api.Services.GetRequiredService<ApiServer.Store>();
        var L = scope.ServiceProvider.GetRequiredService<ILocalizationService>();

        // A quantity of 0 is refused: saving shows an alert and leaves nothing pending.
        var vacio = screens.Render<AgregarRenglonFacturacion>(p => p.Add(x => x.IdArticulo, 1L).Add(x => x.Cantidad, 0m));
        vacio.Until(() => Assert.Contains("Yerba mate 1 kg", vacio.Markup), TimeSpan.FromSeconds(10));
        await Boton(vacio, L.T("agregarRenglon.guardar")).ClickAsync(new());
        Assert.Contains("rz-alert", vacio.Markup);
        Assert.Empty(store.List("renglones_pendientes"));

        var page = screens.Render<AgregarRenglonFacturacion>(p => p.Add(x => x.IdArticulo, 1L).Add(x => x.Cantidad, 1m));
        // With a quantity of 1, the price field loads the list price, shown as 2.500.
        page.Until(() => Assert.Contains("2.500", page.Find("input.rz-spinner-input, .rz-numeric input").GetAttribute("value") ?? ""), TimeSpan.FromSeconds(10));
        Boton(page, L.T("agregarRenglon.guardar")).Click();
        page.Until(() => Assert.Single(store.List("renglones_pendientes")), TimeSpan.FromSeconds(10));
        var renglon = store.List("renglones_pendientes")[0];
        Assert.Equal(2500m, (decimal)renglon["precio"]!);
        // neto is the price without IVA: 2500 / 1.21 = 2066.115…, which rounds to 2066.12.
        Assert.Equal(Math.Round(2500m / 1.21m, 2), Math.Round((decimal)renglon["neto"]!, 2)); // the price carries IVA 21%

        // Customer 2 bears the IIBB perception (2.5% from a taxable 1000 on).
        await scope.ServiceProvider.GetRequiredService<IDataService>().PutAsync<object>("api/ventas/facturacion/operador/cliente", new { idCliente = 2 });
        var impuestos = screens.Render<VerPercepcionesFacturacion>(p => p.Add(x => x.IdCliente, 2L));
        // IVA is 2500 − 2066.12 = 433.88. The perception is 2.5% of the taxable 2066.12, which is
        // 51.653 and shows as 51,65; 2066.12 is above the 1000 threshold.
        impuestos.Until(() =>
        {
            Assert.Contains("IVA 21%", impuestos.Markup);
            Assert.Contains("433,88", impuestos.Markup);
            Assert.Contains("Percepción IIBB Santa Fe", impuestos.Markup);
            Assert.Contains("51,65", impuestos.Markup);
        }, TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task AgregarRenglon_posts_the_article_at_the_operators_list_price_and_refuses_a_zero_quantity()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        // The signed-in operator's claims into the global state (nothing in the app calls this yet).
        await scope.ServiceProvider.GetRequiredService<IGlobalStateService>().LoadFromStorage();
        await using var screens = AppHost.Screens(scope);
        var store = api.Services.GetRequiredService<ApiServer.Store>();

        // The page opens on article 2, Té en saquitos x25.
        var page = screens.Render<AgregarRenglon>(p => p.Add(x => x.Id, 2L));
        page.Until(() => Assert.Contains("Té en saquitos x25", page.Markup), TimeSpan.FromSeconds(10));
        page.Act(() => page.Find("input[name=cantidad]").Change("0"));
        page.Act(() => page.Find("form").Submit());
        page.Until(() => Assert.Contains("rz-alert", page.Markup));
        // A zero quantity gives an alert and posts no line.
        Assert.Empty(store.List("renglones"));

        page.Act(() => page.Find("input[name=cantidad]").Change("3"));
        page.Act(() => page.Find("form").Submit());
        page.Until(() => Assert.Single(store.List("renglones")), TimeSpan.FromSeconds(10));
        var renglon = store.List("renglones")[0];
        Assert.Equal(3m, (decimal)renglon["cantidad"]!);
        // The line takes article 2's own price, and idOperador is 1, the operator whose claims
        // were loaded above.
        Assert.Equal((decimal)store.Get("articulos", 2)!["precio"]!, (decimal)renglon["precio"]!);
        Assert.Equal(1m, (decimal)renglon["idOperador"]!);
    }

    [Fact]
    public async Task AddArtVen_gives_the_article_a_salesperson_and_asks_for_one_when_none_is_chosen()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);
        var store = api.Services.GetRequiredService<ApiServer.Store>();
        var L = scope.ServiceProvider.GetRequiredService<ILocalizationService>();
        var avisos = scope.ServiceProvider.GetRequiredService<NotificationService>();

        var page = screens.Render<AddArtVen>(p => p.Add(x => x.IdArticulo, 1L));
        // Saving before a salesperson is picked is refused with a notice.
        Boton(page, L.T("botones.guardar")).Click();
        page.Until(() => Assert.Contains(avisos.Messages.ToArray(), m => m.Detail == "Debe seleccionar un vendedor"));

        // The salesperson is picked through the same ValueChanged path a user's choice takes:
        // salesperson 2, with a 5% commission.
        await page.InvokeAsync(() => page.FindComponent<RadzenDropDown<long?>>().Instance.ValueChanged.InvokeAsync(2L));
        page.Act(() => page.Find("input[name=porcComision]").Change("5"));
        Boton(page, L.T("botones.guardar")).Click();

        page.Until(() => Assert.Single(store.List("articulos_vendedores")), TimeSpan.FromSeconds(10));
        var fila = store.List("articulos_vendedores")[0];
        Assert.Equal(1L, (long)fila["idArticulo"]!);
        Assert.Equal(2L, (long)fila["idVendedor"]!);
        Assert.Equal(5m, (decimal)fila["porcComision"]!);
    }

    [Fact]
    public async Task AddClienteRapido_requires_a_name_creates_a_quick_customer_and_edits_an_existing_one()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);
        var store = api.Services.GetRequiredService<ApiServer.Store>();

        var nuevo = screens.Render<AddClienteRapido>();
        // An empty form shows the required-field message, and the Store keeps its single customer.
        nuevo.Act(() => nuevo.Find("form").Submit());
        nuevo.Until(() => Assert.Contains(scope.ServiceProvider.GetRequiredService<ILocalizationService>().T("validacion.requerido"), nuevo.Markup));
        Assert.Single(store.List("reservas/clientes"));

        nuevo.Act(() => nuevo.Find("input[name=nombre]").Change("Pedro Gil"));
        // The second text box is the phone field.
        nuevo.FindComponents<RadzenTextBox>()[1].Find("input").Change("341-5550002");
        nuevo.Act(() => nuevo.Find("form").Submit());
        // The new customer carries both the name and the phone typed.
        nuevo.Until(() => Assert.Contains(store.List("reservas/clientes"), c => (string?)c["nombre"] == "Pedro Gil" && (string?)c["telefono"] == "341-5550002"), TimeSpan.FromSeconds(10));

        // Passing id (lowercase, as the page declares it) makes the page edit customer 1, which
        // loads as Lucía Fernández.
        var edicion = screens.Render<AddClienteRapido>(p => p.Add(x => x.id, 1L));
        edicion.Until(() => Assert.Equal("Lucía Fernández", edicion.Find("input[name=nombre]").GetAttribute("value")), TimeSpan.FromSeconds(10));
        edicion.Act(() => edicion.Find("input[name=nombre]").Change("Lucía Fernández Paz"));
        edicion.Act(() => edicion.Find("form").Submit());
        edicion.Until(() => Assert.Equal("Lucía Fernández Paz", (string?)store.Get("reservas/clientes", 1)!["nombre"]), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task BuscarClienteFacturacion_lists_the_customers_to_pick_from()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);

        // The picker needs no parameter and lists every customer once loaded.
        var page = screens.Render<BuscarClienteFacturacion>();

        page.Until(() =>
        {
            Assert.Contains("Juan Pérez", page.Markup);
            Assert.Contains("María Gómez", page.Markup);
        }, TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task SeleccionarVariacionFacturacion_adds_the_variation_of_the_chosen_size_at_its_price()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);
        var store = api.Services.GetRequiredService<ApiServer.Store>();
        var L = scope.ServiceProvider.GetRequiredService<ILocalizationService>();

        // Article 4 has size variations, and the quantity of 2 passed in is kept on the line.
        var page = screens.Render<SeleccionarVariacionFacturacion>(p => p.Add(x => x.IdArticulo, 4L).Add(x => x.Cantidad, 2m));
        page.Until(() => Assert.Contains("Talle", page.Markup), TimeSpan.FromSeconds(10));

        page.Act(() => page.FindAll("button").First(b => b.TextContent.Trim() == "L").Click());
        page.Until(() => Assert.Contains("Remera talle L", page.Markup), TimeSpan.FromSeconds(10));
        Boton(page, L.T("seleccionarVariacion.guardar")).Click();

        page.Until(() => Assert.Single(store.List("renglones_pendientes")), TimeSpan.FromSeconds(10));
        var renglon = store.List("renglones_pendientes")[0];
        // The pending line is for article 6, the variation picked, at that variation's price of
        // 8500 rather than under article 4.
        Assert.Equal(6L, (long)renglon["idArticulo"]!);
        Assert.Equal(8500m, (decimal)renglon["precio"]!);
        Assert.Equal(2m, (decimal)renglon["cantidad"]!);
    }

    /// <summary>The invoicing screen: a code read adds its article at the list price, and Finalizar
    /// (voucher type required) saves the invoice under the number it confirmed.</summary>
    [Fact]
    public async Task Facturacion_adds_the_article_of_a_code_and_finalizar_saves_the_invoice_with_its_line()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);
        var store = api.Services.GetRequiredService<ApiServer.Store>();
        var L = scope.ServiceProvider.GetRequiredService<ILocalizationService>();
        // numero is the next invoice number for idTipoMov 1 and pv 1: the highest such numero plus
        // one.
        var numero = store.List("movimientos").Where(m => (long?)m["idTipoMov"] == 1 && (long?)m["pv"] == 1).Max(m => (long)m["numero"]!) + 1;
        // The dialog host is rendered first so that the page's dialogs show inside it.
        var dialogs = screens.Render<RadzenDialog>();

        var page = screens.Render<Facturacion>();
        page.Until(() => page.Find("input[name=inputCode]").Change("A001"), TimeSpan.FromSeconds(10));
        // Reading code A001 adds its article at 2500. The total is compared using the page's own
        // format string and N2 formatting.
        page.Until(() => Assert.Contains(string.Format(L.T("facturacion.totalFormato"), 2500m.ToString("N2")), page.Markup), TimeSpan.FromSeconds(10));
        var linea = Assert.Single(store.List("renglones_pendientes"));
        Assert.Equal(2500m, (decimal)linea["precio"]!);

        Boton(page, L.T("facturacion.finalizar")).Click();
        // Confirming without a voucher type shows the selection message, and the line stays
        // pending.
        dialogs.Until(() => Boton(dialogs, L.T("facturacion.confirmar")).Click(), TimeSpan.FromSeconds(10));
        dialogs.Until(() => Assert.Contains(L.T("facturacion.seleccioneTipoComprobante"), dialogs.Markup));
        Assert.Single(store.List("renglones_pendientes"));

        // Voucher type 1 is picked, and the next question names "Factura B" with the number
        // computed above.
        await dialogs.InvokeAsync(() => dialogs.FindComponent<RadzenDropDown<long?>>().Instance.ValueChanged.InvokeAsync(1L));
        Boton(dialogs, L.T("facturacion.confirmar")).Click();
        var pregunta = string.Format(L.T("facturacion.confirmaComprobante"), "Factura B", numero);
        dialogs.Until(() => Assert.Contains(pregunta, dialogs.Markup), TimeSpan.FromSeconds(10));
        dialogs.Act(() => dialogs.FindAll("button").Last(b => b.TextContent.Contains(L.T("facturacion.confirmar"))).Click());

        // Saving moves the line out of renglones_pendientes into a movement with that number and a
        // total of 2500, and the shown total returns to 0.
        page.Until(() => Assert.Empty(store.List("renglones_pendientes")), TimeSpan.FromSeconds(10));
        var mov = Assert.Single(store.List("movimientos"), m => (long?)m["numero"] == numero && (long?)m["idTipoMov"] == 1);
        Assert.Equal(2500m, (decimal)mov["total"]!);
        // The invoice's line is stored in "renglon" under the new movement's id.
        Assert.Contains(store.List("renglon"), r => (long?)r["idMovimiento"] == (long?)mov["id"] && (string?)r["descripcion"] == "Yerba mate 1 kg");
        page.Until(() => Assert.Contains(string.Format(L.T("facturacion.totalFormato"), 0m.ToString("N2")), page.Markup), TimeSpan.FromSeconds(10));
    }

    /// <summary>An article on offer taken from the catalogue asks which price: with the cut it goes
    /// in at its offer price; a new quantity and the delete button reach the pending line.</summary>
    [Fact]
    public async Task Facturacion_catalogue_article_on_offer_can_take_its_cut_and_its_line_is_edited_and_removed()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);
        var store = api.Services.GetRequiredService<ApiServer.Store>();
        var L = scope.ServiceProvider.GetRequiredService<ILocalizationService>();
        var dialogs = screens.Render<RadzenDialog>();

        var page = screens.Render<Facturacion>();
        // A click on the article's picture adds it, as a double click on its row does.
        page.Until(() => page.FindComponent<RadzenDataGrid<ArticuloDto>>().FindAll("tr")
            .First(tr => tr.TextContent.Contains("Té en saquitos x25")).QuerySelector("div[style*=pointer]")!.Click(), TimeSpan.FromSeconds(10));
        // The offer dialog's "quita" button takes the cut, so the line goes in at 800.
        dialogs.Until(() => Boton(dialogs, L.T("facturacion.quita")).Click(), TimeSpan.FromSeconds(10));
        page.Until(() => Assert.Equal(800m, (decimal)Assert.Single(store.List("renglones_pendientes"))["precio"]!), TimeSpan.FromSeconds(10));

        var lineas = page.FindComponent<RadzenDataGrid<VistaRenglonFacturacionDto>>();
        // Typing 3 into the line's quantity updates the pending line, and the total becomes 800 ×
        // 3 = 2400.
        lineas.Until(() => lineas.Find(".rz-data-row .rz-numeric input").Change("3"), TimeSpan.FromSeconds(10));
        page.Until(() => Assert.Equal(3m, (decimal)store.List("renglones_pendientes")[0]["cantidad"]!), TimeSpan.FromSeconds(10));
        page.Until(() => Assert.Contains(string.Format(L.T("facturacion.totalFormato"), 2400m.ToString("N2")), page.Markup), TimeSpan.FromSeconds(10));

        // The delete button is found by its icon text.
        lineas.Until(() => lineas.FindAll("button").First(b => b.InnerHtml.Contains("delete")).Click());
        page.Until(() => Assert.Empty(store.List("renglones_pendientes")), TimeSpan.FromSeconds(10));
    }

    /// <summary>With tables on, a line read while a table is chosen belongs to that table: the
    /// invoice without a table does not show it.</summary>
    [Fact]
    public async Task Facturacion_bills_a_chosen_table_apart_from_the_invoice_without_one()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        // MainLayout loads the operator's claims (the seed company works with tables) before any screen.
        await scope.ServiceProvider.GetRequiredService<Dalbeto.Maui.Services.MauiGlobalStateService>().LoadFromStorage();
        await using var screens = AppHost.Screens(scope);
        var store = api.Services.GetRequiredService<ApiServer.Store>();
        var L = scope.ServiceProvider.GetRequiredService<ILocalizationService>();
        // total formats an amount the way the page shows its total.
        var total = (decimal t) => string.Format(L.T("facturacion.totalFormato"), t.ToString("N2"));

        var page = screens.Render<Facturacion>();
        // mesa1 is a function so the table tile is searched again after every render. It finds the
        // tile showing "4 " followed by the facturacion.pers text.
        var mesa1 = () => page.FindAll("div[style*=pointer]").First(d => d.TextContent.Contains("4 " + L.T("facturacion.pers")));
        page.Until(() => page.FindAll("button").First(b => b.TextContent.Contains("Mesa")).Click(), TimeSpan.FromSeconds(10));
        page.Until(() => mesa1(), TimeSpan.FromSeconds(10));
        // Choosing a table reloads its lines and totals; the code is read once that is done.
        await mesa1().ClickAsync(new());
        page.Until(() => Assert.Contains("Mesa 1", page.Markup), TimeSpan.FromSeconds(10));
        // The search box is shown through its button before the code can be typed.
        page.Act(() => page.FindAll("button").First(b => b.GetAttribute("title") == L.T("facturacion.mostrarBusqueda")).Click());
        page.Act(() => page.Find("input[name=inputCode]").Change("A001"));

        // The pending line carries idMesa 1, the table chosen.
        page.Until(() => Assert.Equal(1m, (decimal)Assert.Single(store.List("renglones_pendientes"))["idMesa"]!), TimeSpan.FromSeconds(10));
        page.Until(() => Assert.Contains(total(2500m), page.Markup), TimeSpan.FromSeconds(10));

        page.Act(() => page.FindAll("button").First(b => b.TextContent.Contains("Mesa")).Click());
        page.Until(() => mesa1(), TimeSpan.FromSeconds(10));
        // Picking the same table again shows the invoice without a table. Its total is 0, while
        // the table's line is still pending.
        await mesa1().ClickAsync(new());
        page.Until(() => Assert.Contains(total(0m), page.Markup), TimeSpan.FromSeconds(10));
        Assert.Single(store.List("renglones_pendientes"));
    }

    /// <summary>Scale labels (flag 20, PLU, value, check digit): a price label's amount is divided by
    /// the article's price, a weight label's value is the quantity.</summary>
    [Fact]
    public async Task Facturacion_reads_price_and_weight_scale_labels_as_quantities_of_the_plu_article()
    {
        await using var api = await AppHost.StartApiAsync();
        var store = api.Services.GetRequiredService<ApiServer.Store>();
        // The company's scale settings are flag 20, price labels, 2 price decimals and 3 weight
        // decimals. Article 1 gets code 00001 so that the label's PLU finds it.
        store.Update("datos-comercio", null, new System.Text.Json.Nodes.JsonObject
        {
            ["balanzaBanderaPesables"] = "20", ["balanzaTipoPesable"] = "PRECIO", ["balanzaDecimalesPrecio"] = 2, ["balanzaDecimalesPeso"] = 3
        });
        store.Update("articulos", 1, new System.Text.Json.Nodes.JsonObject { ["codigo"] = "00001" });
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);

        var precio = screens.Render<Facturacion>();
        // The label reads as 20, PLU 00001, value 01250 and check digit 5. With PRECIO the value
        // is 12.50, and 12.50 / 2500 = 0.005 units.
        precio.Until(() => precio.Find("input[name=inputCode]").Change("2000001012505"), TimeSpan.FromSeconds(10));
        precio.Until(() => Assert.Equal(0.005m, (decimal)Assert.Single(store.List("renglones_pendientes"))["cantidad"]!), TimeSpan.FromSeconds(10)); // $ 12,50 of a $ 2.500 article

        // Changed through the app's data service, which keeps its own copy of the company's data.
        await scope.ServiceProvider.GetRequiredService<IDataService>().PutAsync<ApiResponse<object>>("api/datos-comercio", new { balanzaTipoPesable = "PESO" });
        var peso = screens.Render<Facturacion>();
        // With PESO, the same value is a weight with 3 decimals, 1.250. [^1] takes the newest line
        // because the first one is still pending.
        peso.Until(() => peso.Find("input[name=inputCode]").Change("2000001012505"), TimeSpan.FromSeconds(10));
        peso.Until(() => Assert.Equal(1.25m, (decimal)store.List("renglones_pendientes")[^1]["cantidad"]!), TimeSpan.FromSeconds(10)); // 1,250 kg
    }

    /// <summary>A code nobody has warns and adds nothing; holding the invoice takes its lines away
    /// under the name given.</summary>
    [Fact]
    public async Task Facturacion_warns_of_an_unknown_code_and_holds_the_invoice_under_a_name()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);
        var store = api.Services.GetRequiredService<ApiServer.Store>();
        var L = scope.ServiceProvider.GetRequiredService<ILocalizationService>();
        var avisos = scope.ServiceProvider.GetRequiredService<NotificationService>();
        var dialogs = screens.Render<RadzenDialog>();

        var page = screens.Render<Facturacion>();
        page.Until(() => page.Find("input[name=inputCode]").Change("NO-EXISTE"), TimeSpan.FromSeconds(10));
        // The notice names the code that was read, through the codigoNoEncontrado format.
        page.Until(() => Assert.Contains(avisos.Messages.ToArray(), m => m.Detail == string.Format(L.T("facturacion.codigoNoEncontrado"), "NO-EXISTE")), TimeSpan.FromSeconds(10));
        Assert.Empty(store.List("renglones_pendientes"));

        page.Act(() => page.Find("input[name=inputCode]").Change("A001"));
        page.Until(() => Assert.Single(store.List("renglones_pendientes")), TimeSpan.FromSeconds(10));
        // The hold button is found by its title and opens a dialog asking for a name.
        page.Until(() => page.FindAll("button").First(b => b.GetAttribute("title") == L.T("facturacion.guardarEnEspera")).Click(), TimeSpan.FromSeconds(10));
        dialogs.Until(() => dialogs.Find("input[name=nombre]").Change("Mesa del fondo"), TimeSpan.FromSeconds(10));
        Boton(dialogs, L.T("facturacion.guardarEnEspera")).Click();

        // Once held, the invoice's lines leave renglones_pendientes and go into one espera record
        // under the name given.
        page.Until(() => Assert.Empty(store.List("renglones_pendientes")), TimeSpan.FromSeconds(10));
        var espera = Assert.Single(store.List("espera"));
        Assert.Equal("Mesa del fondo", (string?)espera["nombre"]);
        Assert.Single(espera["renglones"]!.AsArray());
    }
}
