using Bunit;
using Dalbeto.UI.Pages;
using Microsoft.Extensions.DependencyInjection;
using Radzen;
using Radzen.Blazor;
using Xunit;

namespace Dalbeto.Tests.Screens;

/// <summary>
/// The collection runs these tests one at a time; all of them share AppHost's single app and the
/// static API address that each StartApiAsync overwrites, so parallel tests would reach each
/// other's back ends.
/// </summary>
[Collection("App")]
public class ArticlesScreensTests
{
    /// <summary>
    /// Bound passed to every Until; a slow sync or load fails the test after ten seconds.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    [Fact]
    public async Task Articulos_lists_the_articles_the_back_end_holds()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);
        // The dialog host is rendered before the page so that dialogs the page opens have
        // somewhere to render; the test reads and clicks in them through this component.
        var dialogs = screens.Render<RadzenDialog>();

        var page = screens.Render<Articulos>();

        page.Until(() =>
        {
            Assert.Contains("Yerba mate 1 kg", page.Markup);
            Assert.Contains("Agua mineral 2 l", page.Markup);
            // The deposit dropdown's Data is cast to the DTO list; names are compared in order.
            var depositos = (IEnumerable<Dalbeto.Shared.Models.DTOs.DepositoDto>)page.FindComponent<RadzenDropDown<long>>().Instance.Data;
            Assert.Equal(["Depósito central", "Salón"], depositos.Select(d => d.Nombre));
        }, Wait);

        // Mark all with the Bebidas group chosen marks that group's articles only.
        var store = api.Services.GetRequiredService<ApiServer.Store>();
        // Button titles are looked up with AppHost.T, so the test follows the app's own texts and
        // not a hard-coded language.
        page.Act(() => page.Find($"button[title='{AppHost.T("articulos.grupos")}']").Click());
        dialogs.Until(() => dialogs.FindAll("button").First(b => b.TextContent.Contains("Bebidas")).Click(), Wait);
        // Waiting for the non-beverage article to leave the list confirms the group filter applied
        // before the mark-all click below.
        page.Until(() => Assert.DoesNotContain("Yerba mate 1 kg", page.Markup), Wait);
        page.Act(() => page.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("articulos.marcarDesmarcar"))).Click());
        // Article 3, in the chosen group, is marked; article 1, filtered out, keeps no marca
        // field, so Field returns null.
        page.Until(() => Assert.Equal("true", AppHost.Field(store.Get("articulos", 3), "marca")), Wait);
        Assert.Null(AppHost.Field(store.Get("articulos", 1), "marca"));
    }

    [Fact]
    public async Task EditArticulo_saves_the_article_to_the_back_end_and_an_empty_name_stops_the_save()
    {
        await using var api = await AppHost.StartApiAsync();
        var store = api.Services.GetRequiredService<ApiServer.Store>();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);

        var page = screens.Render<EditArticulo>(p => p.Add(x => x.Id, 3L));
        page.Until(() => Assert.Equal("Agua mineral 2 l", page.Find("input[name=nombre]").GetAttribute("value")), Wait);

        page.Act(() => page.Find("input[name=nombre]").Change(""));
        page.Act(() => page.Find("form").Submit());
        // An empty name shows the required-field message, and the store's name is unchanged, so
        // the invalid form sent nothing.
        page.Until(() => Assert.Contains(AppHost.T("formularios.campoRequerido"), page.Markup), Wait);
        Assert.Equal("Agua mineral 2 l", store.Get("articulos", 3)!["nombre"]!.GetValue<string>());

        page.Act(() => page.Find("input[name=nombre]").Change("Agua mineral 2,25 l"));
        page.Act(() => page.Find("form").Submit());
        page.Until(() => Assert.Equal("Agua mineral 2,25 l", store.Get("articulos", 3)!["nombre"]!.GetValue<string>()), Wait);
        // The code is unchanged after the save, which shows the edit sends the article's other
        // fields as they were loaded.
        Assert.Equal("B001", store.Get("articulos", 3)!["codigo"]!.GetValue<string>());
    }

    [Fact]
    public async Task Attribute_dialogs_create_and_edit_attributes_and_their_values_on_the_back_end()
    {
        await using var api = await AppHost.StartApiAsync();
        var store = api.Services.GetRequiredService<ApiServer.Store>();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);

        var add = screens.Render<AddAtributo>();
        // A dialog renders again once its texts load; the first event goes to the element then on screen.
        add.Until(() => add.Find("form").Submit(), Wait);
        add.Until(() => Assert.Contains(AppHost.T("formularios.campoRequerido"), add.Markup), Wait);
        // The store still holds its two seed attributes after the invalid submit.
        Assert.Equal(2, store.List("atributos").Count);
        add.Act(() => add.Find("input[name=nombre]").Change("Material"));
        add.Act(() => add.Find("form").Submit());
        add.Until(() => Assert.Contains(store.List("atributos"), r => r["nombre"]?.GetValue<string>() == "Material"), Wait);

        // The parameter name id is used as the component declares it.
        var edit = screens.Render<EditAtributo>(p => p.Add(x => x.id, 2L));
        edit.Until(() => Assert.Equal("Talle", edit.Find("input[name=nombre]").GetAttribute("value")), Wait);
        edit.Act(() => edit.Find("input[name=nombre]").Change("Talle de ropa"));
        edit.Act(() => edit.Find("form").Submit());
        edit.Until(() => Assert.Equal("Talle de ropa", store.Get("atributos", 2)!["nombre"]!.GetValue<string>()), Wait);

        // The new value must be saved under attribute 2, the id_atributo passed in.
        var addDetalle = screens.Render<AddAtributosDetalle>(p => p.Add(x => x.id_atributo, 2L));
        addDetalle.Until(() => addDetalle.Find("input[name=nombre]").Change("XL"), Wait);
        addDetalle.Act(() => addDetalle.Find("form").Submit());
        addDetalle.Until(() => Assert.Contains(store.List("atributos/detalles"),
            r => r["nombre"]?.GetValue<string>() == "XL" && r["idAtributo"]?.GetValue<long>() == 2), Wait);

        // Detail 2 ("Azul") belongs to attribute 1; the check below confirms the edit keeps that
        // parent.
        var editDetalle = screens.Render<EditAtributosDetalle>(p => p.Add(x => x.id, 2L));
        editDetalle.Until(() => Assert.Equal("Azul", editDetalle.Find("input[name=nombre]").GetAttribute("value")), Wait);
        editDetalle.Act(() => editDetalle.Find("input[name=nombre]").Change("Azul marino"));
        editDetalle.Act(() => editDetalle.Find("form").Submit());
        editDetalle.Until(() =>
        {
            var row = store.Get("atributos/detalles", 2)!;
            Assert.Equal("Azul marino", row["nombre"]!.GetValue<string>());
            Assert.Equal(1, row["idAtributo"]!.GetValue<long>());
        }, Wait);
    }

    [Fact]
    public async Task RubrosArticulos_lists_a_groups_rubros_and_the_group_and_rubro_dialogs_save_to_the_back_end()
    {
        await using var api = await AppHost.StartApiAsync();
        var store = api.Services.GetRequiredService<ApiServer.Store>();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);

        // Group 2 shows its own rubro and not group 1's, so the list is filtered by GrupoId.
        var rubros = screens.Render<RubrosArticulos>(p => p.Add(x => x.GrupoId, 2L));
        rubros.Until(() =>
        {
            Assert.Contains("Gaseosas", rubros.Markup);
            Assert.DoesNotContain("Infusiones", rubros.Markup);
        }, Wait);

        var add = screens.Render<AddRubrosArticulo>(p => p.Add(x => x.IdGrupo, 2L));
        // The dialog renders again when its groups arrive; the change goes to the input then on screen.
        add.Until(() => add.Find("input[name=nombre]").Change("Aguas"), Wait);
        add.Act(() => add.Find("form").Submit());
        add.Until(() => Assert.Contains(store.List("rubros_articulos"),
            r => r["nombre"]?.GetValue<string>() == "Aguas" && r["idGrupo"]?.GetValue<long>() == 2), Wait);

        // Rubro 1 and group 2 are seed rows; each edit must reach the store under the same id.
        var editRubro = screens.Render<EditRubrosArticulo>(p => p.Add(x => x.id, 1L));
        editRubro.Until(() => Assert.Equal("Infusiones", editRubro.Find("input[name=nombre]").GetAttribute("value")), Wait);
        editRubro.Act(() => editRubro.Find("input[name=nombre]").Change("Yerbas e infusiones"));
        editRubro.Act(() => editRubro.Find("form").Submit());
        editRubro.Until(() => Assert.Equal("Yerbas e infusiones", store.Get("rubros_articulos", 1)!["nombre"]!.GetValue<string>()), Wait);

        var editGrupo = screens.Render<EditGruposArticulo>(p => p.Add(x => x.id, 2L));
        editGrupo.Until(() => Assert.Equal("Bebidas", editGrupo.Find("input[name=nombre]").GetAttribute("value")), Wait);
        editGrupo.Act(() => editGrupo.Find("input[name=nombre]").Change("Bebidas sin alcohol"));
        editGrupo.Act(() => editGrupo.Find("form").Submit());
        editGrupo.Until(() => Assert.Equal("Bebidas sin alcohol", store.Get("grupos_articulos", 2)!["nombre"]!.GetValue<string>()), Wait);
    }

    [Fact]
    public async Task BuscarArticulosAlquiler_finds_the_rental_articles_and_hands_the_chosen_one_back()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);
        // Navigating before render puts search=andamio in the address the page reads on its first
        // load.
        screens.Services.GetRequiredService<Microsoft.AspNetCore.Components.NavigationManager>().NavigateTo("/buscararticulosalquiler?search=andamio");

        var page = screens.Render<BuscarArticulosAlquiler>();
        page.Until(() =>
        {
            Assert.Contains("Andamio tubular", page.Markup);
            Assert.DoesNotContain("Hormigonera", page.Markup);
        }, Wait);

        // ClickAsync is awaited, so the click handler's storage writes are done before they are
        // read without waiting.
        await page.FindAll("button").First(b => b.TextContent.Contains("Seleccionar")).ClickAsync(new());
        var storage = scope.ServiceProvider.GetRequiredService<Blazored.LocalStorage.ILocalStorageService>();
        // The chosen article is handed back through these local-storage keys: a ready flag, its id
        // and its price.
        Assert.Equal("1", await storage.GetItemAsStringAsync("alquiler_art_ready"));
        Assert.Equal(101L, await storage.GetItemAsync<long>("alquiler_art_id"));
        Assert.Equal(3500m, await storage.GetItemAsync<decimal>("alquiler_art_precio"));
    }

    [Fact]
    public async Task ImportarFotosArticulos_sends_the_barcode_articles_without_photo_and_logs_each_result()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);
        // The scope's NotificationService is the instance the page posts its notices to; its
        // Messages are checked by Detail.
        var notifications = scope.ServiceProvider.GetRequiredService<NotificationService>();
        var page = screens.Render<ImportarFotosArticulos>();
        // The page renders again once its texts load; each event goes to the element then on screen.
        void Iniciar() => page.Until(() => page.FindAll("button").First(b => b.TextContent.Contains("Iniciar")).Click(), Wait);
        // Prefijo sets the name prefix; like Iniciar it retries until the element on screen takes
        // the event.
        void Prefijo(string text) => page.Until(() => page.Find("input[name=prefijo]").Change(text), Wait);

        // A name prefix no such article has: the page's own message, nothing processed.
        Prefijo("Yerba");
        // No article matches this prefix, so the only expected outcome is the page's own notice.
        Iniciar();
        page.Until(() => Assert.Contains(notifications.Messages.ToArray(), m => m.Detail == "No se encontraron artículos sin foto con código de barras"), Wait);

        // This prefix reaches a barcode article; its result line appears in the log and A001 does
        // not.
        Prefijo("galle");
        Iniciar();
        page.Until(() => Assert.Contains("[7790001000012] Sin foto", page.Markup), Wait);
        Assert.DoesNotContain("A001", page.Markup);
    }

    [Fact]
    public async Task ImpArtExcel_reads_the_mapped_columns_of_a_sheet_and_updates_the_costs_of_the_articles_found_by_code()
    {
        await using var api = await AppHost.StartApiAsync();
        var store = api.Services.GetRequiredService<ApiServer.Store>();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);
        var notifications = scope.ServiceProvider.GetRequiredService<NotificationService>();
        var page = screens.Render<ImpArtExcel>();
        // The last decimal dropdown holds the price lists; two entries mean the page has loaded
        // before any click.
        page.Until(() => Assert.Equal(2, ((IEnumerable<ImpArtExcel.ListaPrecioLookupDto>)page.FindComponents<RadzenDropDown<decimal?>>().Last().Instance.Data).Count()), Wait);

        // Nothing processed yet: the page's own message, nothing sent.
        page.Until(() => page.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("impArtExcel.importar"))).Click(), Wait);
        // Importing before processing only posts the must-process notice.
        page.Until(() => Assert.Contains(notifications.Messages.ToArray(), m => m.Detail == AppHost.T("impArtExcel.debeProcesar")), Wait);

        // Columns A (code), B (name), C (cost); the code column is mapped in lower case.
        page.FindComponent<Microsoft.AspNetCore.Components.Forms.InputFile>().UploadFiles(InputFileContent.CreateFromBinary(
            Sheet(["A001", "Yerba mate 1 kg", "1950.5"], ["ZZ99", "No existe", "10"], ["B001", "Agua mineral 2 l", "sin dato"]), "costos.xlsx"));
        // The code column is given in lower case ("a"), which the page must match to column A; C
        // maps the cost.
        page.Act(() => page.Find("input[placeholder=A]").Change("a"));
        page.Act(() => page.Find("input[placeholder=C]").Change("C"));
        page.Act(() => page.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("impArtExcel.procesar"))).Click());
        // The unknown code ZZ99 still shows among the processed rows.
        page.Until(() => Assert.Contains("ZZ99", page.Markup), Wait);

        page.Act(() => page.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("impArtExcel.importar"))).Click());
        page.Until(() => Assert.Contains(notifications.Messages.ToArray(), m => m.Detail == AppHost.T("impArtExcel.importacionExitosa")), Wait);
        // A001's cost is taken from its cell, 1950.5.
        Assert.Equal(1950.5m, store.Get("articulos", 1)!["costo"]!.GetValue<decimal>());
        // The assertion expects 700 for B001, whose cost cell holds non-numeric text.
        Assert.Equal(700m, store.Get("articulos", 3)!["costo"]!.GetValue<decimal>());
    }

    /// <summary>A one-sheet .xlsx whose rows hold the given cells as inline strings from column A on.</summary>
    internal static byte[] Sheet(params string[][] rows)
    {
        // The archive must be disposed before ToArray so the zip's directory is written; the using
        // block below ends first.
        using var ms = new MemoryStream();
        // Only the one worksheet entry is written, cells as inline strings, so no shared-strings
        // part is needed.
        using (var zip = new System.IO.Compression.ZipArchive(ms, System.IO.Compression.ZipArchiveMode.Create))
        using (var w = new StreamWriter(zip.CreateEntry("xl/worksheets/sheet1.xml").Open()))
            w.Write("<worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"><sheetData>" + string.Concat(rows.Select((r, i) =>
                $"<row r=\"{i + 1}\">" + string.Concat(r.Select((v, j) => $"<c r=\"{(char)('A' + j)}{i + 1}\" t=\"inlineStr\"><is><t>{v}</t></is></c>")) + "</row>"))
                + "</sheetData></worksheet>");
        // Cell references use 'A' + j: row index 0, column 2 gives "C1"; this spans columns A to
        // Z.
        return ms.ToArray();
    }

    [Fact]
    public async Task EspecificarPercepcionArticulos_offers_the_stand_in_taxes_by_type_and_sends_the_chosen_pair()
    {
        await using var api = await AppHost.StartApiAsync();
        var store = api.Services.GetRequiredService<ApiServer.Store>();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);
        var notifications = scope.ServiceProvider.GetRequiredService<NotificationService>();

        var page = screens.Render<EspecificarPercepcionArticulos>();
        // Selector 0 is the perception picker and 1 the IVA picker, as the data checks below show.
        RadzenDropDownDataGrid<long> Selector(int i) => page.FindComponents<RadzenDropDownDataGrid<long>>()[i].Instance;
        string[] Nombres(int i) => ((IEnumerable<EspecificarPercepcionArticulos.ImpuestoDto>)Selector(i).Data).Select(t => t.Nombre!).ToArray();
        page.Until(() =>
        {
            Assert.Equal(["Percepción IIBB Santa Fe"], Nombres(0));
            Assert.Equal(["IVA 21%", "IVA 10,5%"], Nombres(1));
        }, Wait);

        // Only the perception chosen: the page's own message, nothing sent.
        await page.InvokeAsync(() => Selector(0).ValueChanged.InvokeAsync(3L));
        // The click is awaited, so the notice and the empty store are checked at once.
        await page.Find("button").ClickAsync(new());
        Assert.Contains(notifications.Messages.ToArray(), m => m.Detail == AppHost.T("especificarPercepcion.debeSeleccionarImpuestos"));
        Assert.Empty(store.List("especificar_percepciones"));

        await page.InvokeAsync(() => Selector(1).ValueChanged.InvokeAsync(1L));
        // With both taxes chosen, exactly one record must be sent, carrying the pair and marcar
        // true.
        page.Act(() => page.Find("button").Click());
        page.Until(() =>
        {
            var sent = Assert.Single(store.List("especificar_percepciones"));
            // Ids are read as decimals, matching how the page sends them.
            Assert.Equal(3m, sent["idPercepcion"]!.GetValue<decimal>());
            Assert.Equal(1m, sent["idIva"]!.GetValue<decimal>());
            Assert.True(sent["marcar"]!.GetValue<bool>());
            Assert.Contains(notifications.Messages.ToArray(), m => m.Detail == AppHost.T("especificarPercepcion.procesoExitoso"));
        }, Wait);
    }

    [Fact]
    public async Task Precios_shows_the_plan_amounts_the_back_end_sets_and_zero_when_it_does_not_answer()
    {
        await using (var api = await AppHost.StartApiAsync())
        {
            // The page formats in the culture the app sets for its threads (MauiProgram).
            var culture = System.Globalization.CultureInfo.DefaultThreadCurrentCulture;
            // Amounts are formatted with that culture's N0 so the expected text uses its group
            // separator.
            string servidor = 15000m.ToString("N0", culture), terminal = 4500m.ToString("N0", culture);
            using var scope = AppHost.Scope();
            await using var screens = PreciosScreens(scope);
            var page = screens.Render<Precios>();
            page.Until(() =>
            {
                // Three prices: the first is $0, the other two the server amount; the terminal
                // amount appears elsewhere on the page.
                Assert.Equal(["$0", "$" + servidor, "$" + servidor], page.FindAll(".price").Select(p => p.TextContent));
                Assert.Contains(terminal, page.Markup);
            }, Wait);
        }

        using (var scope = AppHost.Scope())
        {
            await using var screens = PreciosScreens(scope);
            var page = screens.Render<Precios>();
            page.Until(() => Assert.All(page.FindAll(".price"), p => Assert.Equal("$0", p.TextContent)), Wait);
        }
    }

    /// <summary>bUnit puts a placeholder HttpClient ahead of the app's; Precios gets the app's, as in the web view.</summary>
    private static BunitContext PreciosScreens(IServiceScope scope)
    {
        var screens = AppHost.Screens(scope);
        // Registering the scope's HttpClient in bUnit's container makes it win over bUnit's
        // placeholder, which would otherwise be resolved before the fallback provider.
        screens.Services.AddSingleton(scope.ServiceProvider.GetRequiredService<HttpClient>());
        return screens;
    }
}
