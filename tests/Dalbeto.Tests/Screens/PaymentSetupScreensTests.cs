/*
 * Checks the payment setup screens against an in-process API host: payment methods and their
 * categories, currencies and rates, taxes, withholdings and movement types. The tests cover lists
 * showing the host's rows, tabs splitting rows by type, forms posting to the host's Store, and
 * empty names being refused with a notice. Open renders a page from a Type and named parameters,
 * so one Theory can run the same steps over several screens. Holds reads the Store directly to
 * tell whether a saved row reached the back end.
 */
using System.Text.Json.Nodes;
using Blazored.LocalStorage;
using Bunit;
using Dalbeto.UI.Pages;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Radzen;
using Xunit;

namespace Dalbeto.Tests.Screens;

/// <summary>
/// xUnit runs the tests of one collection one at a time, so tests sharing the App collection never
/// overlap, even though each starts its own host.
/// </summary>
[Collection("App")]
public class PaymentSetupScreensTests
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    /// <summary>
    /// The render tree is built by hand because the component type is known only at run time. Each
    /// parameter value must have the type the page declares, which is why some Ids below are passed
    /// as 1m and others as 1L.
    /// </summary>
    private static IRenderedComponent<IComponent> Open(BunitContext screens, Type screen, params (string Name, object Value)[] parameters) =>
        screens.Render(b =>
        {
            b.OpenComponent(0, screen);
            foreach (var (name, value) in parameters) b.AddComponentParameter(1, name, value);
            b.CloseComponent();
        });

    /// <summary>
    /// True when any row of the collection has a field whose text equals value. An empty collection
    /// gives false.
    /// </summary>
    private static bool Holds(ApiServer.Store store, string collection, string field, string value) =>
        store.List(collection).Any(r => ApiServer.Store.Text(r[field]) == value);

    /// <summary>
    /// Each case names a screen and a row that the screen must show once its list has loaded.
    /// </summary>
    [Theory]
    [InlineData(typeof(MediosPago), "Tarjeta de débito")]
    [InlineData(typeof(MediosPagosCategoria), "Tarjetas")]
    [InlineData(typeof(Monedas), "Dólar")]
    [InlineData(typeof(Percepciones), "Percepción IIBB Santa Fe")]
    [InlineData(typeof(Retenciones), "Retención Ganancias")]
    [InlineData(typeof(ConceptosNoGravados), "Concepto no gravado")]
    [InlineData(typeof(TiposMovimientos), "Factura A compra")]
    public async Task The_list_shows_the_rows_the_back_end_holds(Type screen, string row)
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);

        var page = Open(screens, screen);

        page.Until(() => Assert.Contains(row, page.Markup), Wait);
    }

    // Taxes and payment types are split into tabs by their type letters; the first tab shows its
    // rows as soon as they have loaded.
    [Theory]
    [InlineData(typeof(AdminImpuestos), "IVA 10,5%", "adminImpuestos.tipoR", "Retención Ganancias", "IVA 21%")]
    [InlineData(typeof(TiposPagos), "Transferencia", "tiposPagos.recibos", "Transferencia", "Visa")]
    public async Task A_tab_lists_the_rows_of_its_type(Type screen, string firstTabRow, string tab, string row, string otherType)
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);
        var page = Open(screens, screen);
        page.Until(() => Assert.Contains(firstTabRow, page.Markup), Wait);

        // Single requires exactly one tab whose caption holds the tab's text. No match, or more
        // than one, fails the test.
        page.Act(() => page.FindAll("[role=tab]").Single(t => t.TextContent.Contains(AppHost.T(tab))).Click());

        page.Until(() => Assert.Contains(row, page.Markup), Wait);
        // The other type's row is gone, which shows the tab filters the rows. For TiposPagos,
        // "Transferencia" shows in the receipts tab and "Visa" does not.
        Assert.DoesNotContain(otherType, page.Markup);
    }

    /// <summary>
    /// The screens label their add button with different keys, so each case names its key and the
    /// Store collection the new row lands in.
    /// </summary>
    [Theory]
    [InlineData(typeof(MediosPagosCategoria), "comun.agregar", "mediospagoscategorias")]
    [InlineData(typeof(MediosPago), "botones.agregar", "medios_pagos")]
    [InlineData(typeof(AdminImpuestos), "botones.agregar", "impuestos")]
    public async Task An_added_row_reaches_the_back_end_and_the_list(Type screen, string addButton, string collection)
    {
        await using var api = await AppHost.StartApiAsync();
        var store = api.Services.GetRequiredService<ApiServer.Store>();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);
        var page = Open(screens, screen);
        page.Until(() => page.FindAll("button").First(b => b.TextContent.Contains(AppHost.T(addButton))).Click(), Wait);

        // The name input appears only once the add form has opened.
        page.Until(() => page.Find("input[name=nombre]").Change("Nuevo registro"), Wait);
        page.Act(() => page.Find("form").Submit());

        // The row is checked first in the Store and then among the list's cells, so both the post
        // and the refreshed list are covered.
        page.Until(() => Assert.True(Holds(store, collection, "nombre", "Nuevo registro")), Wait);
        page.Until(() => Assert.Contains(page.FindAll("td"), td => td.TextContent.Contains("Nuevo registro")), Wait);
    }

    // In the app (a MAUI platform) the currency screen is read-only: picking a currency shows its rates.
    [Fact]
    public async Task Monedas_shows_the_rates_of_the_picked_currency()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);
        var page = Open(screens, typeof(Monedas));

        // Clicking Dólar's cell selects it. Its two rates then appear in the page's number format,
        // and no add icon is offered.
        page.Until(() => page.FindAll("td").First(td => td.TextContent.Contains("Dólar")).Click(), Wait);

        page.Until(() => Assert.Contains("1.150,00", page.Markup), Wait);
        Assert.Contains("1.200,00", page.Markup);
        Assert.DoesNotContain("add_circle_outline", page.Markup);
    }

    [Fact]
    public async Task AdminImpuestos_without_a_name_warns_and_sends_nothing()
    {
        await using var api = await AppHost.StartApiAsync();
        var store = api.Services.GetRequiredService<ApiServer.Store>();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);
        var notices = scope.ServiceProvider.GetRequiredService<NotificationService>();
        var page = Open(screens, typeof(AdminImpuestos));
        // The add form is opened and then submitted with its name left empty.
        page.Until(() => page.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("botones.agregar"))).Click(), Wait);

        page.Act(() => page.Find("form").Submit());

        // The warning arrives as a notification whose detail is the field's label followed by " es
        // requerido", and the page also shows its save error.
        page.Until(() => Assert.Contains(notices.Messages.ToArray(), m => m.Detail == AppHost.T("adminImpuestos.nombre") + " es requerido"), Wait);
        Assert.Contains(AppHost.T("adminImpuestos.errorGuardar"), page.Markup);
        // The Store still holds five impuestos, so the empty form posted nothing.
        Assert.Equal(5, store.List("impuestos").Count);
    }

    // A payment order's withholdings: each needs tax, certificate branch and number, and an amount
    // (prefilled with what is still due); Next shows once they add up to the amount due.
    [Fact]
    public async Task CargarRetenciones_loads_a_withholding_on_the_back_end()
    {
        await using var api = await AppHost.StartApiAsync();
        var store = api.Services.GetRequiredService<ApiServer.Store>();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        // The amount due reaches the page through local storage, so it is set before the screens
        // context is created.
        await scope.ServiceProvider.GetRequiredService<ILocalStorageService>().SetItemAsync("pago_retenciones_total", 500m);
        await using var screens = AppHost.Screens(scope);
        var page = Open(screens, typeof(CargarRetenciones));
        page.Until(() => Assert.Contains("Retención Ganancias", page.Markup), Wait);
        // Only withholding taxes are offered: Retención Ganancias is listed and IVA 21% is not.
        Assert.DoesNotContain("IVA 21%", page.Markup);

        page.Act(() => page.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("cargarRetenciones.agregarRetencion"))).Click());
        // Adding before a tax is chosen shows the review-data warning and posts nothing.
        page.Until(() => Assert.Contains(AppHost.T("cargarRetenciones.reviseDatos"), page.Markup), Wait);

        page.Act(() => page.FindAll("td").First(td => td.TextContent.Contains("Retención Ganancias")).Click());
        // The two numeric inputs are, in order, the certificate branch and the certificate number.
        page.FindAll("input.rz-numeric-input")[0].Change("1");
        page.FindAll("input.rz-numeric-input")[1].Change("123");
        page.Act(() => page.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("cargarRetenciones.agregarRetencion"))).Click());

        page.Until(() => Assert.Single(store.List("ordenes-pago/movimientos-impuestos")), Wait);
        var cargada = store.List("ordenes-pago/movimientos-impuestos")[0];
        Assert.Equal("Retención Ganancias", ApiServer.Store.Text(cargada["nombreImpuesto"]));
        // The amount is the 500 prefilled as still due: the 500 total minus nothing loaded yet.
        Assert.Equal("500", ApiServer.Store.Text(cargada["importe"]));
        // With withholdings of 500 against 500 due, Next is offered and the total line reads $
        // 500,00.
        page.Until(() => Assert.Contains(AppHost.T("comun.siguiente"), page.Markup), Wait);
        Assert.Contains(AppHost.T("cargarRetenciones.totalRetenciones") + ": $ 500,00", page.Markup);
    }

    [Fact]
    public async Task The_add_and_edit_dialogs_save_to_the_back_end()
    {
        await using var api = await AppHost.StartApiAsync();
        var store = api.Services.GetRequiredService<ApiServer.Store>();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);
        var notices = scope.ServiceProvider.GetRequiredService<NotificationService>();

        // The add dialog first refuses a save without a name and shows a notice, then saves
        // "Mercado Pago" once a name is typed.
        var medio = Open(screens, typeof(AddMediosPago));
        medio.Until(() => medio.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("botones.guardar"))).Click(), Wait);
        medio.Until(() => Assert.Contains(notices.Messages.ToArray(), m => m.Detail == AppHost.T("mediosPago.debeIngresarNombre")), Wait);
        medio.Until(() => medio.Find("input[name=nombre]").Change("Mercado Pago"), Wait);
        medio.Act(() => medio.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("botones.guardar"))).Click());
        medio.Until(() => Assert.True(Holds(store, "medios_pagos", "nombre", "Mercado Pago")), Wait);

        // The edit dialogs load their row by Id before showing it. Payment methods and categories
        // take a decimal Id, and the rate editor takes a long.
        var edicion = Open(screens, typeof(EditMediosPago), ("Id", 1m));
        edicion.Until(() => Assert.Equal("Efectivo", edicion.Find("input[name=nombre]").GetAttribute("value")), Wait);
        edicion.Until(() => edicion.Find("input[name=nombre]").Change("Efectivo en caja"), Wait);
        edicion.Act(() => edicion.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("botones.guardar"))).Click());
        edicion.Until(() => Assert.Equal("Efectivo en caja", ApiServer.Store.Text(store.Get("medios_pagos", 1)!["nombre"])), Wait);

        var nueva = Open(screens, typeof(AddMediosPagosCategoria));
        nueva.Until(() => nueva.Find("input[name=nombre]").Change("Billeteras"), Wait);
        nueva.Act(() => nueva.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("botones.guardar"))).Click());
        nueva.Until(() => Assert.True(Holds(store, "mediospagoscategorias", "nombre", "Billeteras")), Wait);

        var categoria = Open(screens, typeof(EditMediosPagosCategoria), ("Id", 2m));
        categoria.Until(() => Assert.Equal("Tarjetas", categoria.Find("input[name=nombre]").GetAttribute("value")), Wait);
        categoria.Until(() => categoria.Find("input[name=nombre]").Change("Tarjetas y billeteras"), Wait);
        // This button is matched on "guardar" ignoring case, rather than on the botones.guardar
        // text.
        categoria.Act(() => categoria.FindAll("button").First(b => b.TextContent.Contains("guardar", StringComparison.OrdinalIgnoreCase)).Click());
        categoria.Until(() => Assert.Equal("Tarjetas y billeteras", ApiServer.Store.Text(store.Get("mediospagoscategorias", 2)!["nombre"])), Wait);

        var cotizacion = Open(screens, typeof(EditCotizacion), ("Id", 1L));
        // The test waits for the rate field, changes it to 1300 and submits. Rate row 1 in the
        // Store then holds 1300.
        cotizacion.Until(() => Assert.NotNull(cotizacion.Find("input[name=cotizacion]")), Wait);
        cotizacion.Until(() => cotizacion.Find("input[name=cotizacion]").Change("1300"), Wait);
        cotizacion.Act(() => cotizacion.Find("form").Submit());
        cotizacion.Until(() => Assert.Equal("1300", ApiServer.Store.Text(store.Get("cotizaciones", 1)!["cotizacion"])), Wait);
    }
}
