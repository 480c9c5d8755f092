/*
 * Drives the logistics pages end to end under bUnit against an in-process API host. Each test
 * starts the API, signs in on a service scope, builds the screens from that scope, and reads the
 * API's Store to check what a page posted. Each navigation is checked as a base-relative path, and
 * the page it leads to is then rendered explicitly. Page data loads asynchronously, so every check
 * that depends on loaded markup or a finished save polls through Until with the shared Wait.
 */
using System.Text.Json.Nodes;
using Bunit;
using Dalbeto.UI.Pages;
using Dalbeto.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Radzen.Blazor;
using Xunit;

namespace Dalbeto.Tests.Screens;

/// <summary>The pages the route-sheet, delivery-note and invoicing screens open: reached from their
/// caller, used as a user would, checked in the stand-in's store and on screen.</summary>
[Collection("App")]
public class LogisticsPagesTests
{
    /// <summary>
    /// Upper bound on every Until poll in this class; a condition still failing after ten seconds
    /// fails the test.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    /// <summary>Agregar opens the new sheet's form; the sheet takes the next number with its driver
    /// and vehicle, opens in the edit page, is listed and its edit is saved.</summary>
    [Fact]
    public async Task HojasRuta_agregar_creates_a_sheet_with_driver_and_vehicle_that_is_listed_and_edited()
    {
        // The API is started per test and disposed when the test ends, so the numbers asserted
        // below rest on the data it starts with.
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        // Sign-in runs on the same scope that the screens are built from, and it runs before any
        // page renders.
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);
        // The API's own store is read to check what the pages sent, apart from what the screens
        // show.
        var store = api.Services.GetRequiredService<ApiServer.Store>();
        // The navigation manager comes from the screens' services because that is the one the
        // pages navigate with.
        var nav = screens.Services.GetRequiredService<NavigationManager>();

        var lista = screens.Render<HojasRuta>();
        // A seeded sheet appearing means the list has loaded, so the Agregar button, found by its
        // localized caption, is present.
        lista.Until(() => Assert.Contains("Reparto zona norte", lista.Markup), Wait);
        await lista.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("botones.agregar"))).ClickAsync(new());
        // The click only changes the URI, so the form page is rendered explicitly next.
        Assert.Equal("add-hoja-ruta", nav.ToBaseRelativePath(nav.Uri));

        var alta = screens.Render<AddHojaRuta>();
        // A vehicle description in the markup means the drop-down options have loaded before a
        // choice is made.
        alta.Until(() => Assert.Contains("Fiat Fiorino AB123CD", alta.Markup), Wait);
        // The first two long? drop-downs, in render order, are taken as driver and vehicle.
        var (chofer, vehiculo) = (alta.FindComponents<RadzenDropDown<long?>>()[0], alta.FindComponents<RadzenDropDown<long?>>()[1]);
        // ValueChanged runs on the renderer's dispatcher, as a user's pick would, choosing id 2
        // for the driver and then for the vehicle.
        await alta.InvokeAsync(() => chofer.Instance.ValueChanged.InvokeAsync(2L));
        await alta.InvokeAsync(() => vehiculo.Instance.ValueChanged.InvokeAsync(2L));
        alta.Act(() => alta.Find("textarea[name=observacion]").Change("Reparto zona sur"));
        alta.Act(() => alta.Find("form").Submit());

        // Saving navigates to the new sheet's edit page, whose id is only known once the sheet is
        // read back from the store.
        alta.Until(() => Assert.StartsWith("edit-hoja-ruta/", nav.ToBaseRelativePath(nav.Uri)), Wait);
        var hoja = Assert.Single(store.List("hojasruta"), h => (string?)h["observacion"] == "Reparto zona sur");
        Assert.Equal($"edit-hoja-ruta/{hoja["id"]}", nav.ToBaseRelativePath(nav.Uri));
        // Point of sale 1 and number 3 come from the server, since neither was typed on the form.
        Assert.Equal((1L, 3L), ((long)hoja["pv"]!, (long)hoja["numero"]!));
        // The store holds the driver's name and the vehicle's description resolved from the two
        // ids chosen.
        Assert.Equal(("Caja", "Renault Kangoo AC456EF"), ((string?)hoja["choferNombre"], (string?)hoja["vehiculoDescripcion"]));

        var listada = screens.Render<HojasRuta>();
        listada.Until(() => Assert.Contains("Reparto zona sur", listada.Markup), Wait);
        var edicion = screens.Render<EditHojaRuta>(p => p.Add(x => x.HojaRutaId, (long)hoja["id"]!));
        // The change is retried inside Until because the textarea exists only after the sheet has
        // loaded.
        edicion.Until(() => edicion.Find("textarea[name=observacion]").Change("Reparto zona sur y oeste"), Wait);
        edicion.Act(() => edicion.Find("form").Submit());
        // The edit is confirmed in the store by the sheet's id, not on screen.
        edicion.Until(() => Assert.Equal("Reparto zona sur y oeste", (string?)store.Get("hojasruta", (long)hoja["id"]!)!["observacion"]), Wait);
    }

    /// <summary>Nuevo Remito opens the meat note's form with the company as the goods' holder; the
    /// note saved is pending under the next number of its point of sale, listed, and opens read-only.</summary>
    [Fact]
    public async Task RemitosCarnicos_nuevo_creates_a_pending_note_that_is_listed_and_opened()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);
        var store = api.Services.GetRequiredService<ApiServer.Store>();
        var nav = screens.Services.GetRequiredService<NavigationManager>();

        var lista = screens.Render<RemitosCarnicos>();
        lista.Until(() => Assert.Contains("Carnicería Don Pedro", lista.Markup), Wait);
        await lista.FindAll("button").First(b => b.TextContent.Contains("Nuevo Remito")).ClickAsync(new());
        Assert.Equal("remito-carnico", nav.ToBaseRelativePath(nav.Uri));

        var alta = screens.Render<RemitoCarnico>();
        // The holder's business name is prefilled from the company, and waiting for it means the
        // form has loaded before any field is typed.
        alta.Until(() => Assert.Equal("Comercio Demo SRL", alta.Find("input[name=razonSocialTitular]").GetAttribute("value")), Wait);
        alta.Act(() => alta.Find("input[name=puntoVenta]").Change("1"));
        alta.Act(() => alta.Find("input[name=patente]").Change("AD789GH"));
        alta.Act(() => alta.Find("input[name=cuitReceptor]").Change("30712345674"));
        alta.Act(() => alta.Find("input[name=razonSocialReceptor]").Change("Frigorífico del Sur"));
        alta.Act(() => alta.Find("input[name=descripcion]").Change("Media res"));
        alta.Act(() => alta.Find("input[name=peso]").Change("180"));
        alta.Act(() => alta.Find("form").Submit());

        // Saving a note returns to the list rather than opening an edit page.
        alta.Until(() => Assert.Equal("remitos-carnicos", nav.ToBaseRelativePath(nav.Uri)), Wait);
        var remito = Assert.Single(store.List("remitos-carnicos"), r => (string?)r["razonSocialReceptor"] == "Frigorífico del Sur");
        // The state is PEM, the number is 2 under point of sale 1, and the holder's number is the
        // company's, since no holder number was typed.
        Assert.Equal(("PEM", 2L, 20123456786L), ((string?)remito["estado"], (long)remito["nroRemito"]!, (long)remito["cuitTitularMercaderia"]!));
        // The typed weight of 180 is stored on the first goods line.
        Assert.Equal(180m, (decimal)remito["mercaderias"]![0]!["peso"]!);

        var listado = screens.Render<RemitosCarnicos>();
        // The row is found by the receiver's name, and the click is retried until the row has
        // rendered.
        listado.Until(() => listado.FindAll("tr").First(tr => tr.TextContent.Contains("Frigorífico del Sur")).QuerySelector("button[title='Ver detalle']")!.Click(), Wait);
        Assert.Equal($"remito-carnico/{remito["id"]}", nav.ToBaseRelativePath(nav.Uri));
        var vista = screens.Render<RemitoCarnico>(p => p.Add(x => x.Id, (long)remito["id"]!));
        // The header pads the point of sale to four digits and the number to eight, so 1 and 2
        // show as 0001-00000002, followed by the state.
        vista.Until(() => Assert.Contains("# 0001-00000002 · PEM", vista.Markup), Wait);
        Assert.Equal("Media res", vista.Find("input[name=descripcion]").GetAttribute("value"));
        // The opened note is read-only through a disabled fieldset.
        Assert.NotNull(vista.Find("fieldset").GetAttribute("disabled"));
    }

    /// <summary>The same for flour: the company sends, the note is numbered, listed and opened.</summary>
    [Fact]
    public async Task RemitosHarineros_nuevo_creates_a_pending_note_that_is_listed_and_opened()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);
        var store = api.Services.GetRequiredService<ApiServer.Store>();
        var nav = screens.Services.GetRequiredService<NavigationManager>();

        var lista = screens.Render<RemitosHarineros>();
        lista.Until(() => Assert.Contains("Panadería La Espiga", lista.Markup), Wait);
        await lista.FindAll("button").First(b => b.TextContent.Contains("Nuevo Remito")).ClickAsync(new());
        Assert.Equal("remito-harinero", nav.ToBaseRelativePath(nav.Uri));

        var alta = screens.Render<RemitoHarinero>();
        // Here the company is the sender, prefilled on the form rather than typed.
        alta.Until(() => Assert.Equal("Comercio Demo SRL", alta.Find("input[name=razonSocialRemitente]").GetAttribute("value")), Wait);
        alta.Act(() => alta.Find("input[name=puntoVenta]").Change("1"));
        alta.Act(() => alta.Find("input[name=cuitDestinatario]").Change("30712345674"));
        alta.Act(() => alta.Find("input[name=razonSocialDestinatario]").Change("Molino San José"));
        alta.Act(() => alta.Find("input[name=pesoNeto]").Change("25000"));
        alta.Act(() => alta.Find("form").Submit());

        alta.Until(() => Assert.Equal("remitos-harineros", nav.ToBaseRelativePath(nav.Uri)), Wait);
        var remito = Assert.Single(store.List("remitos-harineros"), r => (string?)r["razonSocialDestinatario"] == "Molino San José");
        // The sender's number stored is the company's, and the state and number follow the same
        // rule as the meat note.
        Assert.Equal(("PEM", 2L, 20123456786L), ((string?)remito["estado"], (long)remito["nroRemito"]!, (long)remito["cuitRemitente"]!));

        var listado = screens.Render<RemitosHarineros>();
        listado.Until(() => listado.FindAll("tr").First(tr => tr.TextContent.Contains("Molino San José")).QuerySelector("button[title='Ver detalle']")!.Click(), Wait);
        Assert.Equal($"remito-harinero/{remito["id"]}", nav.ToBaseRelativePath(nav.Uri));
        var vista = screens.Render<RemitoHarinero>(p => p.Add(x => x.Id, (long)remito["id"]!));
        vista.Until(() => Assert.Contains("# 0001-00000002 · PEM", vista.Markup), Wait);
        Assert.Equal("Molino San José", vista.Find("input[name=razonSocialDestinatario]").GetAttribute("value"));
    }

    /// <summary>The invoicing screen's parking button opens the lot. A car that came in 90 minutes
    /// ago is billed at the Auto tariff's hourly price (1000) for the first hour plus each started
    /// quarter after it: 90 minutes and some seconds bill as 91, three quarters of 250, 1750. A car
    /// just in is within the tariff's minimum and pays its flag-drop price, 400. Billing takes each
    /// car out of the lot.</summary>
    [Fact]
    public async Task Estacionamiento_exit_is_billed_in_facturacion_at_the_tariff_and_within_the_minimum_at_the_flag_drop()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);
        var store = api.Services.GetRequiredService<ApiServer.Store>();
        var nav = screens.Services.GetRequiredService<NavigationManager>();
        // The localization service of the signed-in scope supplies the title that the parking
        // button is matched by.
        var L = scope.ServiceProvider.GetRequiredService<ILocalizationService>();

        var caja = screens.Render<Facturacion>();
        // The button is found by its title attribute, and the click is retried until Facturacion
        // has rendered it.
        caja.Until(() => caja.FindAll("button").First(b => b.GetAttribute("title") == L.T("estacionamiento.configuracion")).Click(), Wait);
        Assert.Equal("estacionamiento", nav.ToBaseRelativePath(nav.Uri));

        var lote = screens.Render<Estacionamiento>();
        // The plate is typed in lower case, and the table check below expects AB123CD.
        lote.Until(() => lote.Find("input[name=patente]").Change("ab123cd"), Wait);
        // Vehicle type 8 is chosen, and the stored entry comes back with tipoVehiculo Auto.
        await lote.InvokeAsync(() => lote.FindComponent<RadzenDropDown<long?>>().Instance.ValueChanged.InvokeAsync(8L));
        lote.Act(() => lote.Find("form").Submit());
        lote.Until(() => Assert.Contains("AB123CD", lote.Find("table").TextContent), Wait);
        // The lot holds only this entry, so Single finds it.
        var auto = Assert.Single(store.List("estacionamiento"));
        Assert.Equal("Auto", (string?)auto["tipoVehiculo"]);
        // The entry is backdated 90 minutes through the store. The "s" format writes a local time
        // with no offset, which matches DateTime.Now.
        store.Update("estacionamiento", (long)auto["id"]!, new JsonObject { ["fecha"] = DateTime.Now.AddMinutes(-90).ToString("s") });
        // The entry's list reload re-renders the form meanwhile.
        lote.Until(() => lote.Find("input[name=patente]").Change("AC456EF"), Wait);
        // Submit is retried too, since the form can be rebuilt between finding it and submitting
        // it.
        lote.Until(() => lote.Find("form").Submit(), Wait);
        lote.Until(() => Assert.Contains("AC456EF", lote.Find("table").TextContent), Wait);

        // Each plate is billed on a freshly rendered lot page and paired with the amount it must
        // come to.
        foreach (var (patente, importe) in new[] { ("AB123CD", 1750m), ("AC456EF", 400m) })
        {
            var salida = screens.Render<Estacionamiento>();
            salida.Until(() => salida.FindAll("tr").First(tr => tr.TextContent.Contains(patente)).QuerySelector("button")!.Click(), Wait);
            // The row's button leads to Facturacion with the entry's id in the estId query.
            Assert.StartsWith("facturacion?estId=", nav.ToBaseRelativePath(nav.Uri));
            var factura = screens.Render<Facturacion>();
            // Rendering Facturacion with that query bills the entry, so the test waits until the
            // plate is gone from the store.
            factura.Until(() => Assert.DoesNotContain(store.List("estacionamiento"), e => (string?)e["patente"] == patente), Wait);
            // The newest pending line is the one just billed.
            var linea = store.List("renglones_pendientes").Last();
            Assert.Contains(patente, (string?)linea["descripcion"]);
            // The price is the billed amount, and idArticulo matches the vehicle type 8 chosen at
            // entry.
            Assert.Equal((importe, 8L), ((decimal)linea["precio"]!, (long)linea["idArticulo"]!));
        }
    }
}
