/*
 * Drives the customer, supplier, current-account, receipt and payment-order screens with bUnit
 * against a back-end started per test, then checks either the rendered markup or the back-end's
 * Store directly. Every test follows the same setup order: start the API, open a service scope,
 * sign in through that scope, then build the screens context from it. The `await using` and
 * `using` declarations dispose in reverse order: screens first, then the scope, then the API.
 * Assertions run inside Until with a ten-second limit because pages load their data asynchronously
 * after the first render.
 */
using Blazored.LocalStorage;
using Bunit;
using Dalbeto.UI.Pages;
using Microsoft.Extensions.DependencyInjection;
using Radzen.Blazor;
using Xunit;

namespace Dalbeto.Tests.Screens;

/// <summary>
/// xUnit does not run tests of the same collection in parallel, so these tests never overlap with
/// others marked "App".
/// </summary>
[Collection("App")]
public class CustomersScreensTests
{
    [Fact]
    public async Task Clientes_lists_the_customers_the_back_end_holds()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        // Sign-in runs against the same scope that the screens context is built from on the next
        // line.
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);

        var page = screens.Render<Clientes>();

        page.Until(() => Assert.Contains("Juan Pérez", page.Markup), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task AddCliente_saves_the_new_customer_to_the_back_end()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);

        var page = screens.Render<AddCliente>();
        // Find throws when no element matches, so the test first waits until the form's input has
        // been rendered.
        page.Until(() => Assert.NotEmpty(page.FindAll("input[name=nombre]")), TimeSpan.FromSeconds(10));
        // Each Change raises that input's change event inside Act, so the bound value is updated
        // and the page re-renders before the next field is typed.
        page.Act(() => page.Find("input[name=nombre]").Change("Ferretería Sur"));
        page.Act(() => page.Find("input[name=localidad]").Change("Rosario"));
        page.Act(() => page.Find("form").Submit());

        // The Store comes from the API's own services, so the check reads what the back-end saved
        // rather than what the page shows.
        var store = api.Services.GetRequiredService<ApiServer.Store>();
        // The test never picks a customer type, so tipoCliente 1 is the value AddCliente sends
        // without being asked.
        page.Until(() => Assert.Contains(store.List("clientes"), c =>
            c["nombre"]?.GetValue<string>() == "Ferretería Sur" && c["localidad"]?.GetValue<string>() == "Rosario"
            && c["tipoCliente"]?.GetValue<decimal>() == 1), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task AddCliente_without_a_name_shows_the_required_message_and_saves_nothing()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);
        var store = api.Services.GetRequiredService<ApiServer.Store>();
        // Counted before rendering, so an unchanged count at the end proves nothing was added.
        var before = store.List("clientes").Count;

        var page = screens.Render<AddCliente>();
        page.Until(() => Assert.NotEmpty(page.FindAll("input[name=nombre]")), TimeSpan.FromSeconds(10));
        page.Act(() => page.Find("input[name=localidad]").Change("Rosario"));
        page.Act(() => page.Find("form").Submit());

        // Only the translated message is awaited; the count check after it relies on the
        // submission having been refused by the time the message shows.
        page.Until(() => Assert.Contains(AppHost.T("clientes.nombreRequerido"), page.Markup), TimeSpan.FromSeconds(10));
        Assert.Equal(before, store.List("clientes").Count);
    }

    [Fact]
    public async Task EditCli_with_a_CUIT_that_fails_its_check_digit_says_so_and_saves_nothing()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);
        // Radzen notifications appear in this separately rendered host, not in the page's own
        // markup.
        var notifications = screens.Render<RadzenNotification>();

        // Customer 2 is held with CUIT 27222333444, whose check digit should be 6.
        var page = screens.Render<EditCli>(p => p.Add(x => x.Id, 2L));
        page.Until(() => Assert.NotEmpty(page.FindAll("input[name=Telefono]")), TimeSpan.FromSeconds(10));
        // Only the phone changes; the CUIT already held is what fails validation on submit.
        page.Act(() => page.Find("input[name=Telefono]").Change("341-5558888"));
        page.Act(() => page.Find("form").Submit());

        notifications.Until(() => Assert.Contains(AppHost.T("clientes.cuitInvalido"), notifications.Markup), TimeSpan.FromSeconds(10));
        var store = api.Services.GetRequiredService<ApiServer.Store>();
        // The stored phone still holding its earlier number proves the edit was not saved.
        Assert.Equal("341-5550002", store.Get("clientes", 2)?["telefono"]?.GetValue<string>());
    }

    [Fact]
    public async Task Proveedores_adds_a_supplier_through_its_dialog_and_lists_it_with_the_others()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);
        // Dialogs opened by the page render into this host, so dialog fields are searched here and
        // not in the page.
        var dialogs = screens.Render<RadzenDialog>();

        var page = screens.Render<Proveedores>();
        page.Until(() => Assert.Contains("Distribuidora Norte SA", page.Markup), TimeSpan.FromSeconds(10));
        // Customers and suppliers share the "clientes" collection, as the check below shows; this
        // assertion proves the supplier list leaves customer records out.
        Assert.DoesNotContain("Juan Pérez", page.Markup);

        // Buttons are found by their translated caption through AppHost.T, so the test follows the
        // app's resource text.
        page.Act(() => page.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("botones.agregar"))).Click());
        dialogs.Until(() => Assert.NotEmpty(dialogs.FindAll("input[name=nombre]")), TimeSpan.FromSeconds(10));
        dialogs.Act(() => dialogs.Find("input[name=nombre]").Change("Molino del Sur"));
        dialogs.Act(() => dialogs.Find("form").Submit());

        var store = api.Services.GetRequiredService<ApiServer.Store>();
        page.Until(() => Assert.Contains("Molino del Sur", page.Markup), TimeSpan.FromSeconds(10));
        // tipoCliente 2 marks a supplier, the same value AddCliProv is expected to save further
        // down.
        Assert.Contains(store.List("clientes"), c => c["nombre"]?.GetValue<string>() == "Molino del Sur" && c["tipoCliente"]?.GetValue<decimal>() == 2);
    }

    [Fact]
    public async Task VistaCtasctes_lists_the_pending_entries_of_the_customer_kept_from_the_last_visit()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);
        // localStorage.getItem with this key answers "2", so the page starts on customer id 2 as
        // if it had been chosen on a previous visit.
        screens.JSInterop.Setup<string>("localStorage.getItem", "vistaCtasctes_clienteId").SetResult("2");

        var page = screens.Render<VistaCtasctes>();

        // María Gómez owes the 1500 of her budget (PR X 0001-00000001).
        page.Until(() =>
        {
            // FindComponent narrows the search to the grid typed with VistaCtascteDto, and
            // Assert.Single requires exactly one pending row there.
            var row = Assert.Single(page.FindComponent<RadzenDataGrid<Dalbeto.Shared.Models.DTOs.VistaCtascteDto>>().FindAll("tr.rz-data-row"));
            Assert.Contains("PR", row.TextContent);
            Assert.Contains("Admin", row.TextContent);
        }, TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task VistaCtasctesProv_lists_the_pending_entries_of_the_supplier_kept_from_the_last_visit()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);
        screens.JSInterop.Setup<string>("localStorage.getItem", "vistaCtasctesProv_proveedorId").SetResult("3");

        var page = screens.Render<VistaCtasctesProv>();

        page.Until(() =>
        {
            var row = Assert.Single(page.FindComponent<RadzenDataGrid<VistaCtasctesProv.VistaCtascteProvDto>>().FindAll("tr.rz-data-row"));
            // Removing both "." and "," lets the check pass whichever culture formats the amount:
            // "2.500,00" and "2,500.00" both become "250000", which contains "2500".
            Assert.Contains("2500", row.TextContent.Replace(".", "").Replace(",", ""));
        }, TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task Recibos_lists_the_receipts_and_deletes_the_confirmed_one_from_the_back_end()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);
        var dialogs = screens.Render<RadzenDialog>();

        var page = screens.Render<Recibos>();
        page.Until(() => Assert.Contains("Pago a cuenta", page.Markup), TimeSpan.FromSeconds(10));
        // "delete" matches the icon text inside the row's button; First takes the first receipt's
        // button.
        page.Act(() => page.FindAll("button").First(b => b.TextContent.Contains("delete")).Click());
        // The click sits inside Until because the confirmation dialog renders later, and First
        // throws until its button exists.
        dialogs.Until(() => dialogs.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("recibos.siEliminar"))).Click(), TimeSpan.FromSeconds(10));

        var store = api.Services.GetRequiredService<ApiServer.Store>();
        // An empty "recibos" list shows the only receipt was removed from the back-end.
        page.Until(() => Assert.Empty(store.List("recibos")), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task OrdenPago_without_supplier_and_reason_shows_its_message()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);

        var page = screens.Render<OrdenPago>();
        // Siguiente is pressed with no supplier or reason chosen.
        page.Until(() => page.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("botones.siguiente"))).Click(), TimeSpan.FromSeconds(10));

        page.Until(() => Assert.Contains(AppHost.T("ordenPago.errorCampos"), page.Markup), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task A_payment_order_paid_over_its_total_asks_about_the_change_and_is_created_with_its_payments()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);
        var dialogs = screens.Render<RadzenDialog>();
        // Local storage is taken from the same scope the screens use, so values written here are
        // the ones the pages read.
        var storage = scope.ServiceProvider.GetRequiredService<ILocalStorageService>();
        // What the earlier steps leave: supplier, reason and the total to pay.
        await storage.SetItemAsync("ordenpago_id_proveedor", 3m);
        await storage.SetItemAsStringAsync("ordenpago_motivo", "Pago factura enero");
        // Total and neto are both 1000, which the payment below overpays.
        await storage.SetItemAsync("ordenpago_total", 1000m);
        await storage.SetItemAsync("ordenpago_neto", 1000m);

        var pagos = screens.Render<PagosOrdenPago>();
        pagos.Until(() => Assert.NotEmpty(pagos.FindAll("input.rz-numeric-input")), TimeSpan.FromSeconds(10));
        // 1200 goes into the first amount field, 200 more than the 1000 total.
        pagos.Act(() => pagos.Find("input.rz-numeric-input").Change("1200"));
        pagos.Act(() => pagos.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("botones.seleccionar"))).Click());
        var store = api.Services.GetRequiredService<ApiServer.Store>();
        // Seleccionar stores the payment in the back-end's "pagos" list; exactly one entry is
        // required before finishing.
        pagos.Until(() => Assert.Single(store.List("pagos")), TimeSpan.FromSeconds(10));
        pagos.Until(() => Assert.DoesNotContain(AppHost.T("pagosRecibos.sinFormaPago"), pagos.Markup), TimeSpan.FromSeconds(10)); // read back
        pagos.Act(() => pagos.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("botones.finalizar"))).Click());
        // The 200 overpayment brings up a dialog asking what to do with it; the cash-change choice
        // is picked.
        dialogs.Until(() => dialogs.FindAll("button").First(b => b.TextContent.Contains("Vuelto en efectivo")).Click(), TimeSpan.FromSeconds(10));
        // The storage read is asynchronous, so Result blocks on it inside each Until retry until
        // the flag reads "1".
        pagos.Until(() => Assert.Equal("1", storage.GetItemAsStringAsync("ordenpago_ready").AsTask().Result), TimeSpan.FromSeconds(10));

        var orden = screens.Render<OrdenPago>();
        // OrdenPago asks for confirmation in a dialog, and pressing its OK button creates the
        // order.
        dialogs.Until(() => dialogs.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("common.ok"))).Click(), TimeSpan.FromSeconds(10));

        orden.Until(() =>
        {
            var creada = Assert.Single(store.List("ordenes-pago"));
            Assert.Equal("Pago factura enero", creada["motivo"]?.GetValue<string>());
            // importeEfectivo is the change: 1200 paid minus the 1000 total gives 200.
            Assert.Equal(200m, creada["importeEfectivo"]?.GetValue<decimal>());
            Assert.Equal("VUELTO", creada["opcionEfectivo"]?.GetValue<string>());
            // The single payment keeps the full 1200 that was paid, not the 1000 total.
            Assert.Equal(1200m, Assert.Single(creada["pagos"]!.AsArray())!["importe"]!.GetValue<decimal>());
        }, TimeSpan.FromSeconds(10));
        // Once the order holds the payments, the pending "pagos" list is empty.
        Assert.Empty(store.List("pagos"));
    }

    [Fact]
    public async Task VerProveedores_lists_the_suppliers_and_opens_the_chosen_one_for_editing()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);

        var page = screens.Render<VerProveedores>();
        page.Until(() => Assert.Contains("Distribuidora Norte SA", page.Markup), TimeSpan.FromSeconds(10));
        Assert.DoesNotContain("María Gómez", page.Markup);
        // First picks the edit button of the first row listed.
        page.Act(() => page.FindAll("button").First(b => b.TextContent.Contains("edit")).Click());

        // Suppliers are edited on the same edit-cli page as customers, here with id 3.
        Assert.EndsWith("/edit-cli/3", screens.Services.GetRequiredService<Microsoft.AspNetCore.Components.NavigationManager>().Uri);
    }

    [Fact]
    public async Task AddCliProv_asks_for_the_type_then_saves_the_new_supplier()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);
        var notifications = screens.Render<RadzenNotification>();
        var store = api.Services.GetRequiredService<ApiServer.Store>();
        // Counted first so the refused submission below can be shown to add nothing.
        var before = store.List("clientes").Count;

        var page = screens.Render<AddCliProv>();
        page.Until(() => Assert.NotEmpty(page.FindAll("input[name=Nombre]")), TimeSpan.FromSeconds(10));
        page.Act(() => page.Find("input[name=Nombre]").Change("Aserradero Oeste"));
        page.Act(() => page.Find("form").Submit());
        // A supplier saved without a type is refused with this notification.
        notifications.Until(() => Assert.Contains(AppHost.T("cliProv.tipoClienteInvalido"), notifications.Markup), TimeSpan.FromSeconds(10));
        Assert.Equal(before, store.List("clientes").Count);

        // Picking "Proveedor" in the type dropdown sets the type before the second submit.
        page.Act(() => page.FindAll("li.rz-dropdown-item").First(li => li.TextContent.Trim() == "Proveedor").Click());
        page.Act(() => page.Find("form").Submit());

        page.Until(() => Assert.Contains(store.List("clientes"), c =>
            c["nombre"]?.GetValue<string>() == "Aserradero Oeste" && c["tipoCliente"]?.GetValue<decimal>() == 2), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task ImpClientesExcel_reads_the_workbook_and_imports_new_customers_and_updates_those_found_by_code()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);
        // Row 1 holds the headers; row 2 has a code the back-end lacks and row 3 repeats code C001
        // with a new name and province.
        using var libro = new ClosedXML.Excel.XLWorkbook();
        var hoja = libro.AddWorksheet("Clientes");
        hoja.Cell(1, 1).Value = "Código"; hoja.Cell(1, 2).Value = "Nombre"; hoja.Cell(1, 3).Value = "Provincia";
        hoja.Cell(2, 1).Value = "C100"; hoja.Cell(2, 2).Value = "Kiosco Centro"; hoja.Cell(2, 3).Value = "Santa Fe";
        hoja.Cell(3, 1).Value = "C001"; hoja.Cell(3, 2).Value = "Juan Pérez e Hijos"; hoja.Cell(3, 3).Value = "Buenos Aires";
        using var xlsx = new MemoryStream();
        libro.SaveAs(xlsx);

        var page = screens.Render<ImpClientesExcel>();
        // UploadFiles hands the workbook bytes to InputFile as if the user had chosen the file.
        page.FindComponent<Microsoft.AspNetCore.Components.Forms.InputFile>().UploadFiles(InputFileContent.CreateFromBinary(xlsx.ToArray(), "clientes.xlsx"));
        // The column-number inputs only appear once the upload has been read, hence the retry; the
        // column fields are found at indices 0, 3 and 6.
        page.Until(() => page.FindAll("input.rz-numeric-input")[0].Change("1"), TimeSpan.FromSeconds(10)); // Código
        page.FindAll("input.rz-numeric-input")[3].Change("2"); // Nombre
        page.FindAll("input.rz-numeric-input")[6].Change("3"); // Provincia
        page.Act(() => page.FindAll("button").First(b => b.TextContent.Contains("Procesar")).Click());
        // Importar stays disabled until Procesar has worked through the sheet.
        page.Until(() => Assert.False(page.FindAll("button").First(b => b.TextContent.Contains("Importar")).HasAttribute("disabled")), TimeSpan.FromSeconds(10));
        page.Act(() => page.FindAll("button").First(b => b.TextContent.Contains("Importar")).Click());

        var store = api.Services.GetRequiredService<ApiServer.Store>();
        page.Until(() =>
        {
            var nuevo = Assert.Single(store.List("clientes"), c => c["codigo"]?.GetValue<string>() == "C100");
            Assert.Equal("Kiosco Centro", nuevo["nombre"]?.GetValue<string>());
            // The province name from the sheet is saved as an id, and the new row gets tipoCliente
            // 1.
            Assert.Equal(1, nuevo["idProvincia"]?.GetValue<long>());
            Assert.Equal(1, nuevo["tipoCliente"]?.GetValue<long>());
            // Record 1 is updated in place because its code matched, rather than imported a second
            // time.
            var existente = store.Get("clientes", 1);
            Assert.Equal("Juan Pérez e Hijos", existente?["nombre"]?.GetValue<string>());
            Assert.Equal(2, existente?["idProvincia"]?.GetValue<long>());
        }, TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task EditMastersProveedore_asks_for_the_code_then_saves_the_supplier_article_to_the_back_end()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);
        var notifications = screens.Render<RadzenNotification>();
        var store = api.Services.GetRequiredService<ApiServer.Store>();

        // The Id parameter here is a decimal, unlike the long used by EditCli.
        var page = screens.Render<EditMastersProveedore>(p => p.Add(x => x.Id, 1m));
        // The loaded code must be in the field before it is cleared, or the load could overwrite
        // the change.
        page.Until(() => Assert.Equal("DN-001", page.Find("input[name=codigo]").GetAttribute("value")), TimeSpan.FromSeconds(10));
        page.Act(() => page.Find("input[name=codigo]").Change(""));
        page.Act(() => page.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("botones.guardar"))).Click());
        notifications.Until(() => Assert.Contains(AppHost.T("mastersProveedores.debeIngresarCodigo"), notifications.Markup), TimeSpan.FromSeconds(10));
        // An empty code is refused and the stored code stays unchanged.
        Assert.Equal("DN-001", store.Get("proveedores/master", 1)?["codigo"]?.GetValue<string>());

        page.Act(() => page.Find("input[name=codigo]").Change("DN-002"));
        page.Act(() => page.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("botones.guardar"))).Click());

        // The second save with a filled code reaches the back-end.
        page.Until(() => Assert.Equal("DN-002", store.Get("proveedores/master", 1)?["codigo"]?.GetValue<string>()), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task EditCli_takes_the_location_picked_on_the_map_picker_and_saves_it()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);
        var dialogs = screens.Render<RadzenDialog>();

        var page = screens.Render<EditCli>(p => p.Add(x => x.Id, 1L));
        // The button captioned with the location_on icon opens the map picker dialog.
        page.Until(() => page.FindAll("button").First(b => b.TextContent.Contains("location_on")).Click(), TimeSpan.FromSeconds(10));
        // The picker shows the customer's address once it has loaded.
        dialogs.Until(() => Assert.Contains("San Martín 100, Rosario, Santa Fe", dialogs.Markup), TimeSpan.FromSeconds(10));
        // Typed as the user's culture writes numbers, as the numeric boxes read them.
        dialogs.Act(() => dialogs.Find("input[name=latitud]").Change((-32.9468m).ToString(System.Globalization.CultureInfo.CurrentCulture)));
        dialogs.Act(() => dialogs.Find("input[name=longitud]").Change((-60.6393m).ToString(System.Globalization.CultureInfo.CurrentCulture)));
        dialogs.Act(() => dialogs.FindAll("button").First(b => b.TextContent.Contains("Aceptar")).Click());
        // The dialog only fills the page; the coordinates reach the back-end when the page's form
        // is submitted.
        page.Act(() => page.Find("form").Submit());

        var store = api.Services.GetRequiredService<ApiServer.Store>();
        page.Until(() =>
        {
            var cliente = store.Get("clientes", 1);
            // Comparing decimals exactly proves the culture-formatted text was read back to the
            // same value.
            Assert.Equal(-32.9468m, cliente?["latitud"]?.GetValue<decimal>());
            Assert.Equal(-60.6393m, cliente?["longitud"]?.GetValue<decimal>());
        }, TimeSpan.FromSeconds(10));
    }
}
