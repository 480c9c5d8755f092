/*
 * Walks the article, stock-adjustment, purchase, supplier, dashboard and tax screens with bUnit
 * against a running ApiServer, after signing in through AppHost. Where a page opens dialogs, a
 * RadzenDialog host is rendered first and shares the scope's DialogService. Each such test drives
 * the page and its dialogs as two rendered components. Dropdown choices are made by invoking the
 * component's ValueChanged callback rather than through its popup. Results are checked in the
 * server's Store through Field, in the navigation address and in the lists rendered afterwards.
 */
using Bunit;
using Dalbeto.UI.Pages;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Radzen;
using Radzen.Blazor;
using Xunit;
using static Dalbeto.Tests.AppHost;

namespace Dalbeto.Tests.Screens;

/// <summary>The pages the articles, stock-adjustment, purchases, supplier, dashboard and tax screens
/// open: reached from their caller, used as a user would, checked in the stand-in's store and on screen.</summary>
[Collection("App")]
public class ArticlePurchasePagesTests
{
    /// <summary>
    /// Upper bound for each Until loop, which retries its assertion or action until it passes or
    /// this time runs out.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    [Fact]
    public async Task Articulos_agregar_creates_an_article_that_the_list_then_shows()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);
        var store = api.Services.GetRequiredService<ApiServer.Store>();
        var nav = screens.Services.GetRequiredService<NavigationManager>();

        // Articulos hides its Agregar on the MAUI platform (the app's), so the page is opened at the
        // address that button goes to: EditArticulo without an id.
        Assert.Contains(typeof(EditArticulo).GetCustomAttributes(typeof(RouteAttribute), false), r => ((RouteAttribute)r).Template == "/add-articulo");
        var alta = screens.Render<EditArticulo>();
        // Setting the name is retried until the input exists, which is when the form has rendered.
        alta.Until(() => alta.Find("input[name=nombre]").Change("Café 500 g"), Wait);
        Assert.Contains(AppHost.T("articulos.nuevoArticulo"), alta.Markup);
        alta.Act(() => alta.Find("input[name=codigo]").Change("CAF500"));
        alta.Act(() => alta.Find("form").Submit());

        // Saving leads to articulos with a query string whose selectedId is the new article's id,
        // as checked two lines below.
        alta.Until(() => Assert.StartsWith("articulos?", nav.ToBaseRelativePath(nav.Uri)), Wait);
        // Assert.Single also fails if more than one Café 500 g row exists.
        var cafe = Assert.Single(store.List("articulos"), a => Field(a, "nombre") == "Café 500 g");
        Assert.Equal("CAF500", Field(cafe, "codigo"));
        Assert.EndsWith($"selectedId={cafe["id"]}", nav.Uri);
        var listada = screens.Render<Articulos>();
        listada.Until(() => Assert.Contains("Café 500 g", listada.Markup), Wait);
    }

    [Fact]
    public async Task AjustesStock_agregar_saves_an_adjustment_whose_lines_move_the_deposit_stock()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await AppHost.ForgetCachedAnswersAsync(scope);
        await scope.ServiceProvider.GetRequiredService<Dalbeto.UI.Services.IGlobalStateService>().LoadFromStorage(); // as the app's layout does
        await using var screens = AppHost.Screens(scope);
        var store = api.Services.GetRequiredService<ApiServer.Store>();
        var nav = screens.Services.GetRequiredService<NavigationManager>();
        // Rendered before the page so that the dialogs the page opens through DialogService appear
        // in this host, where the test fills them.
        var dialogs = screens.Render<RadzenDialog>();

        var lista = screens.Render<AjustesStock>();
        lista.Until(() => Assert.Contains("Rotura de envase", lista.Markup), Wait);
        await lista.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("botones.agregar"))).ClickAsync(new());
        Assert.Equal("ajustes", nav.ToBaseRelativePath(nav.Uri));

        var page = screens.Render<Ajustes>();
        page.Until(() => Assert.Contains("Yerba mate 1 kg", page.Markup), Wait);
        Assert.Equal("Depósito central", page.Find(".rz-dropdown-label").TextContent.Trim()); // the operator's deposit
        async Task Agregar(long idArticulo)
        {
            // The second dropdown takes the article, and its ValueChanged is invoked inside the
            // renderer through InvokeAsync.
            await page.InvokeAsync(() => page.FindComponents<RadzenDropDown<long?>>()[1].Instance.ValueChanged.InvokeAsync(idArticulo));
            page.Act(() => page.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("agregarRenglon.titulo")) && !b.HasAttribute("disabled")).Click()); // its handler waits for the dialog
        }

        // +5 of Yerba: a plain article's line dialog.
        await Agregar(1);
        // The quantity input exists only once the dialog has opened, so the change is retried.
        dialogs.Until(() => dialogs.Find("input[name=cantidad]").Change("5"), Wait);
        dialogs.Act(() => dialogs.Find("form").Submit());
        page.Until(() => Assert.Contains("Yerba mate 1 kg", page.Find("table").TextContent), Wait);

        // 2 of the Remera in size M: the variation dialog, then the line is marked to subtract.
        await Agregar(4);
        // The size button M picks the variation, and the dialog then names Remera talle M.
        dialogs.Until(() => dialogs.FindAll("button").First(b => b.TextContent.Trim() == "M").Click(), Wait);
        dialogs.Until(() => Assert.Contains("Remera talle M", dialogs.Markup), Wait);
        // The variation's stock lookup re-renders the dialog meanwhile.
        dialogs.Until(() => dialogs.Find("input[name=cantidad]").Change("2"), Wait);
        dialogs.Until(() => dialogs.Find("form").Submit(), Wait);
        page.Until(() => Assert.Contains("Remera talle M", page.Find("table").TextContent), Wait);
        // Change(true) on the checkbox at index 1 is what turns the Remera's 2 into -2 in the
        // table.
        await page.InvokeAsync(() => page.FindComponents<RadzenCheckBox<bool>>()[1].Instance.Change.InvokeAsync(true));
        page.Until(() => Assert.Contains("-2", page.Find("table").TextContent), Wait);

        page.Act(() => page.Find("input[name=observacion]").Change("Recuento de enero"));
        await page.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("botones.guardar"))).ClickAsync(new());
        // Saving returns to the adjustments list, and the Store is checked only after that.
        page.Until(() => Assert.Equal("ajustes-stock", nav.ToBaseRelativePath(nav.Uri)), Wait);

        var ajuste = Assert.Single(store.List("ajustesstock"), a => Field(a, "observacion") == "Recuento de enero");
        Assert.Equal(("1", "8"), (Field(ajuste, "pv"), Field(ajuste, "numero")));
        // The adjustment's lines are listed under its own id; there must be two, one per line
        // added.
        Assert.Equal(2, store.List($"ajustesstock/{ajuste["id"]}/renglones").Count);
        // Yerba, article 1, must stand at 45 in deposit 1 after its +5 line, so the deposit held
        // 40 before.
        Assert.Equal(45m, StockUtilitiesTests.Stock(store, 1, 1));
        Assert.Equal(10m, StockUtilitiesTests.Stock(store, 5, 1));
        var listado = screens.Render<AjustesStock>();
        listado.Until(() => Assert.Contains("Recuento de enero", listado.Markup), Wait);

        // Its 👁 shows it, the subtracted line with its sign; the seed deposit's 👁 still shows that deposit.
        var vista = Ver(screens, listado, AppHost.T("botones.ver"), "Recuento de enero");
        vista.Until(() => Assert.Contains("Remera talle M", vista.Markup), Wait);
        Assert.Contains("Recuento de enero", vista.Markup);
        Assert.Contains(vista.FindAll("td"), td => td.TextContent.Trim() == "-2");
        var deposito = Ver(screens, screens.Render<DepositosBancarios>(), AppHost.T("botones.ver"), "Depósito del día");
        deposito.Until(() => Assert.Contains("Depósito del día", deposito.Markup), Wait);
        Assert.DoesNotContain("Recuento de enero", deposito.Markup);
    }

    [Fact]
    public async Task ConsultaCompras_agregar_saves_a_purchase_of_two_lines_with_its_taxes_that_is_listed()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await AppHost.ForgetCachedAnswersAsync(scope);
        await scope.ServiceProvider.GetRequiredService<Dalbeto.UI.Services.IGlobalStateService>().LoadFromStorage(); // as the app's layout does
        await using var screens = AppHost.Screens(scope);
        var store = api.Services.GetRequiredService<ApiServer.Store>();
        var nav = screens.Services.GetRequiredService<NavigationManager>();
        var dialogs = screens.Render<RadzenDialog>();

        var lista = screens.Render<ConsultaCompras>();
        lista.Until(() => Assert.Contains("Distribuidora del Norte", lista.Markup), Wait);
        await lista.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("consultaCompras.agregar"))).ClickAsync(new());
        Assert.Equal("compras", nav.ToBaseRelativePath(nav.Uri));

        var page = screens.Render<Compras>();
        page.Until(() => Assert.Contains("Distribuidora Norte SA", page.Markup), Wait);
        var listas = page.FindComponents<RadzenDropDown<long?>>(); // supplier, type, deposit, article
        // Supplier 3 is chosen through the first dropdown, and the Store must record it as
        // idCliProv 3.
        await page.InvokeAsync(() => listas[0].Instance.ValueChanged.InvokeAsync(3L));
        page.Act(() => page.Find("input[name=pv]").Change("3"));
        page.Act(() => page.Find("input[name=numero]").Change("4522"));
        // Two lines: article 1, the yerba, ×10 and article 3, the water, ×6.
        foreach (var (idArticulo, cantidad) in new[] { (1L, "10"), (3L, "6") })
        {
            await page.InvokeAsync(() => listas[3].Instance.ValueChanged.InvokeAsync(idArticulo));
            // The button is enabled once the deposits have loaded and the article is chosen; it is
            // clicked once, and again only if no dialog opened.
            dialogs.Until(() =>
            {
                if (dialogs.FindAll(".rz-dialog").Count == 0)
                    page.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("facturacion.agregarItem")) && !b.HasAttribute("disabled")).Click();
                dialogs.Find("input[name=cantidad]").Change(cantidad);
            }, TimeSpan.FromSeconds(30));
            // Saving the line closes its dialog. Waiting until the cantidad input is gone keeps
            // the next article from filling the old dialog.
            await dialogs.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("agregarRenglon.guardar"))).ClickAsync(new());
            dialogs.Until(() => Assert.Empty(dialogs.FindAll("input[name=cantidad]")), Wait);
        }
        // Yerba at the supplier's cost (850), water at its own (700), and their 21% VAT.
        page.Until(() => Assert.Contains("$ 15.367,00", page.Markup), Wait);
        await page.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("botones.guardar"))).ClickAsync(new());
        page.Until(() => Assert.Equal("consulta-compras", nav.ToBaseRelativePath(nav.Uri)), Wait);

        var compra = Assert.Single(store.List("movimientos"), m => Field(m, "tipoMov") == "C" && Field(m, "numero") == "4522");
        // Fields are compared as text. idCliProv 3 is the supplier chosen above, and pv and numero
        // are the typed values.
        Assert.Equal(("3", "3", "4522", "15367"), (Field(compra, "idCliProv"), Field(compra, "pv"), Field(compra, "numero"), Field(compra, "total")));
        // The Store must list the two lines in the order they were added, each with its own cost.
        Assert.Equal(["850", "700"], store.List("renglon").Where(r => Field(r, "idMovimiento") == Field(compra, "id")).Select(r => Field(r, "costo")));
        var iva = Assert.Single(store.List("movimientos_impuestos"), i => Field(i, "idMovimiento") == Field(compra, "id"));
        // Worked: 10 × 850 = 8500 and 6 × 700 = 4200 give a net of 12700. 21% of that is 2667, and
        // 12700 + 2667 = 15367, the total checked above.
        Assert.Equal(("1", "12700", "2667"), (Field(iva, "idImpuesto"), Field(iva, "neto"), Field(iva, "importe")));
        var listado = screens.Render<ConsultaCompras>();
        // The list shows the number zero-padded to eight digits, so 4522 appears as 00004522.
        listado.Until(() => Assert.Contains("00004522", listado.Markup), Wait);
        Assert.Contains("Distribuidora Norte SA", listado.Markup);
    }

    [Fact]
    public async Task Proveedores_ver_lista_shows_the_supplier_costs_of_its_articles()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);
        var nav = screens.Services.GetRequiredService<NavigationManager>();
        var dialogs = screens.Render<RadzenDialog>();

        var lista = screens.Render<Proveedores>();
        // "Ver lista" opens the list of the supplier last opened from its row.
        lista.Until(() => lista.FindAll("tr").First(tr => tr.TextContent.Contains("Distribuidora Norte SA")).Click(), Wait);
        dialogs.Until(() => Assert.Contains(AppHost.T("proveedores.editando"), dialogs.Markup), Wait);
        // The edit dialog opened by the row click is closed inside the renderer through
        // InvokeAsync before Ver lista is pressed.
        await dialogs.InvokeAsync(() => scope.ServiceProvider.GetRequiredService<DialogService>().Close());
        await lista.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("proveedores.listaPreciosProveedor"))).ClickAsync(new());
        // Ver lista opens the list of supplier 3, the row clicked last.
        Assert.Equal("vista-master-proveedores/3", nav.ToBaseRelativePath(nav.Uri));

        var page = screens.Render<VistaMasterProveedores>(p => p.Add(x => x.Id, 3L));
        page.Until(() => Assert.Contains("Yerba mate 1 kg", page.Find("table").TextContent), Wait);
        Assert.Contains("Distribuidora Norte SA", page.Markup);
        Assert.Contains("DN-001", page.Markup);
        // 850 is the supplier's cost for the yerba, the same cost the purchase test expects on its
        // line.
        Assert.Contains("$ 850,00", page.Markup);
    }

    [Fact]
    public async Task The_dashboard_customers_figure_opens_the_customers_and_the_tax_screens_go_back_to_the_dashboard()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);
        var nav = screens.Services.GetRequiredService<NavigationManager>();

        var index = screens.Render<Dalbeto.UI.Pages.Index>();
        // The customers figure is a span.kpi-change found by its translated label, and a click on
        // it goes to clientes.
        index.Until(() => index.FindAll("span.kpi-change").First(s => s.TextContent.Contains(AppHost.T("index.clientes"))).Click(), Wait);
        Assert.Equal("clientes", nav.ToBaseRelativePath(nav.Uri));

        // Volver first moves to /clientes so that the back button's move to the home page shows as
        // a change in the address.
        async Task Volver<T>() where T : IComponent
        {
            nav.NavigateTo("/clientes");
            var page = screens.Render<T>();
            // The back button is found by its icon text arrow_back.
            await page.FindAll("button").First(b => b.TextContent.Contains("arrow_back")).ClickAsync(new());
            Assert.Equal("", nav.ToBaseRelativePath(nav.Uri));
        }
        await Volver<AdminImpuestos>();
        await Volver<AdminReportesMovimientos>();
    }
}
