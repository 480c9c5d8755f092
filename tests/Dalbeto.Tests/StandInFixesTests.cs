/*
 * Exercises screens whose calls to the API server's routes must return the right data. It covers a
 * cash payment line, a supplier sheet import, a profile save, route sheet saving and deletion, the
 * table designer, notes, the listings' print button, and the price page opened on its own. Most
 * tests get the server, signed-in scope and render context from AppHost.SignedInAsync and dispose
 * them at the end of one block. They then assert on the markup, the navigation address, JS calls,
 * or the server's Store read through StoreOf and Text. The last test builds a bare render context
 * instead, so nothing has loaded the texts before the page does.
 */
using Bunit;
using Dalbeto.UI.Pages;
using Dalbeto.UI.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Radzen.Blazor;
using Xunit;

namespace Dalbeto.Tests;

/// <summary>Routes of the stand-ins that the screens called and got nothing, or the wrong thing, from.</summary>
[Collection("App")]
public class StandInFixesTests
{
    /// <summary>
    /// Upper bound for each Until retry.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    /// <summary>
    /// The started server's Store, where saved records can be read back.
    /// </summary>
    private static ApiServer.Store StoreOf(WebApplication api) => api.Services.GetRequiredService<ApiServer.Store>();

    /// <summary>
    /// Reads a stored JSON value as text through the Store's own helper.
    /// </summary>
    private static string Text(System.Text.Json.Nodes.JsonNode node) => ApiServer.Store.Text(node);

    [Fact]
    public async Task PagosDeposito_adds_a_line_of_1000_in_cash_and_totals_it()
    {
        var (api, scope, screens) = await AppHost.SignedInAsync();
        // The three resources end with the block, in reverse order: screens, scope, then the
        // server.
        await using (api) using (scope) await using (screens)
        {
            var page = screens.Render<PagosDeposito>();
            // Until retries the typing until the numeric input exists, so it also waits for the
            // page to load.
            page.Until(() => page.Find(".rz-numeric input").Change("1000"), Wait);
            // The first payment type is Efectivo; picking it with an amount typed adds the line.
            await page.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("botones.seleccionar"))).ClickAsync(new());

            page.Until(() =>
            {
                // Exactly one payment line must exist.
                var pago = Assert.Single(StoreOf(api).List("pagos"));
                Assert.Equal("Efectivo", Text(pago["nombre"]));
                Assert.Equal(1000m, pago["importe"]!.GetValue<decimal>());
                // The total must appear as "$ " followed by 1000 formatted with two decimals in
                // the process default culture.
                Assert.Contains("$ " + 1000m.ToString("N2", System.Globalization.CultureInfo.DefaultThreadCurrentCulture), page.Markup);
            }, Wait);
        }
    }

    [Fact]
    public async Task ImpClientesExcel_stores_suppliers_imported_as_Proveedor_with_type_2()
    {
        var (api, scope, screens) = await AppHost.SignedInAsync();
        await using (api) using (scope) await using (screens)
        {
            // An in-memory workbook with a header row and one supplier row is built.
            using var libro = new ClosedXML.Excel.XLWorkbook();
            var hoja = libro.AddWorksheet("Proveedores");
            hoja.Cell(1, 1).Value = "Nombre";
            hoja.Cell(2, 1).Value = "Molino del Sur";
            using var xlsx = new MemoryStream();
            // Saving writes the xlsx bytes that ToArray later hands to the upload.
            libro.SaveAs(xlsx);

            var page = screens.Render<ImpClientesExcel>();
            page.FindComponent<Microsoft.AspNetCore.Components.Forms.InputFile>().UploadFiles(InputFileContent.CreateFromBinary(xlsx.ToArray(), "proveedores.xlsx"));
            // Retried until the column mapping inputs render after the upload; the fourth one is
            // pointed at column 1.
            page.Until(() => page.FindAll("input.rz-numeric-input")[3].Change("1"), Wait); // Nombre
            // The Proveedor item of the type dropdown is picked for the imported rows.
            page.Act(() => page.FindAll("li.rz-dropdown-item").First(li => li.TextContent.Trim() == "Proveedor").Click());
            page.Act(() => page.FindAll("button").First(b => b.TextContent.Contains("Procesar")).Click());
            // Importar is awaited until enabled after Procesar.
            page.Until(() => Assert.False(page.FindAll("button").First(b => b.TextContent.Contains("Importar")).HasAttribute("disabled")), Wait);
            page.Act(() => page.FindAll("button").First(b => b.TextContent.Contains("Importar")).Click());

            // The imported supplier must be stored with tipoCliente 2.
            page.Until(() => Assert.Equal("2",
                Text(Assert.Single(StoreOf(api).List("clientes"), c => Text(c["nombre"]) == "Molino del Sur")["tipoCliente"])), Wait);
        }
    }

    [Fact]
    public async Task EditarUsuario_saves_the_profile_and_the_user_still_signs_in()
    {
        var (api, scope, screens) = await AppHost.SignedInAsync();
        await using (api) using (scope) await using (screens)
        {
            var page = screens.Render<EditarUsuario>();
            // Waits for the profile form to render, then changes the name field.
            page.Until(() => page.Find("input[name=nombre]").Change("Usuaria Demo"), Wait);
            page.Act(() => page.Find("form").Submit());
            page.Until(() => Assert.Equal("Usuaria Demo", Text(StoreOf(api).Get("usuarios", 1)!["nombre"])), Wait);

            // A fresh login with the account's credentials must still succeed after the save.
            Assert.True((await scope.ServiceProvider.GetRequiredService<IAuthService>().Login("demo@dalbeto.test", "demo1234")).Success);
        }
    }

    [Fact]
    public async Task EditHojaRuta_saves_the_sheet_and_it_keeps_its_driver()
    {
        var (api, scope, screens) = await AppHost.SignedInAsync();
        await using (api) using (scope) await using (screens)
        {
            // Route sheet 2 is opened through the component's HojaRutaId parameter.
            var page = screens.Render<EditHojaRuta>(p => p.Add(x => x.HojaRutaId, 2));
            // The driver's name in the markup shows the sheet and its operators have loaded.
            page.Until(() => Assert.Contains("María Gómez", page.Markup), Wait);
            page.Act(() => page.Find("form").Submit());

            // A successful save navigates back to the /hojas-ruta list.
            page.Until(() => Assert.Equal("/hojas-ruta", new Uri(screens.Services.GetRequiredService<NavigationManager>().Uri).AbsolutePath), Wait);
            // The stored operator id stays 2.
            Assert.Equal("2", Text(StoreOf(api).Get("hojasruta", 2)!["idOperador"]));
        }
    }

    [Fact]
    public async Task DisenadorMesas_keeps_the_tables_on_their_floor_after_Guardar_todo_and_a_reload()
    {
        var (api, scope, screens) = await AppHost.SignedInAsync();
        await using (api) using (scope) await using (screens)
        {
            // Rendering the notification host lets the saved notice appear in its markup.
            var notifications = screens.Render<RadzenNotification>();
            var page = screens.Render<DisenadorMesas>();
            // Both tables must load before saving.
            page.Until(() => Assert.Equal(2, page.FindAll(".mesa-item").Count), Wait);
            await page.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("disenadorMesas.guardarTodo"))).ClickAsync(new());
            notifications.Until(() => Assert.Contains(AppHost.T("disenadorMesas.todoGuardado"), notifications.Markup), Wait);

            // Every stored table stays on floor 1.
            Assert.All(StoreOf(api).List("mesas"), m => Assert.Equal("1", Text(m["idPiso"])));
            // A second render loads again from the server and must show both tables.
            var reloaded = screens.Render<DisenadorMesas>();
            reloaded.Until(() => Assert.Equal(2, reloaded.FindAll(".mesa-item").Count), Wait);
        }
    }

    [Fact]
    public async Task Notas_shows_a_new_note_with_todays_date()
    {
        var (api, scope, screens) = await AppHost.SignedInAsync();
        await using (api) using (scope) await using (screens)
        {
            // Dialogs opened through the dialog service render inside this host.
            var dialogs = screens.Render<RadzenDialog>();
            var page = screens.Render<Notas>();
            page.Until(() => Assert.Contains("Pedir yerba al proveedor", page.Markup), Wait);
            page.Act(() => page.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("notas.nuevaNota"))).Click());
            // Retried until the new-note dialog shows its text area.
            dialogs.Until(() => dialogs.Find("textarea").Change("Llamar al técnico"), Wait);
            await dialogs.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("botones.guardar"))).ClickAsync(new());

            // The new note's row must show today's date as dd/MM/yyyy.
            page.Until(() => Assert.Contains(DateTime.Today.ToString("dd/MM/yyyy"),
                page.FindAll("tr").First(r => r.TextContent.Contains("Llamar al técnico")).TextContent), Wait);
        }
    }

    [Fact]
    public async Task HojasRuta_deleting_a_sheet_frees_its_sale_for_another_sheet()
    {
        var (api, scope, screens) = await AppHost.SignedInAsync();
        await using (api) using (scope) await using (screens)
        {
            var dialogs = screens.Render<RadzenDialog>();
            var page = screens.Render<HojasRuta>();
            page.Until(() => Assert.Contains("Reparto zona centro", page.Markup), Wait);
            // The delete icon in that sheet's row opens a confirmation.
            page.FindAll("tr").First(r => r.TextContent.Contains("Reparto zona centro"))
                .QuerySelectorAll("button").First(b => b.TextContent.Contains("delete")).Click();
            // Retried until the confirmation shows, then its OK button is clicked.
            dialogs.Until(() => dialogs.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("common.ok"))).Click(), Wait);
            page.Until(() => Assert.DoesNotContain("Reparto zona centro", page.Markup), Wait);

            // Sheet 1's only stop was the sale to Juan Pérez; sheet 2 can now take it.
            var edit = screens.Render<EditHojaRuta>(p => p.Add(x => x.HojaRutaId, 2));
            // The sale's client appearing in sheet 2's edit page shows the sale can be picked
            // again.
            edit.Until(() => Assert.Contains("Juan Pérez", edit.Markup), Wait);
        }
    }

    [Fact]
    public async Task Glistados_Imprimir_opens_the_report_page_for_that_listing()
    {
        var (api, scope, screens) = await AppHost.SignedInAsync();
        await using (api) using (scope) await using (screens)
        {
            var page = screens.Render<Glistados>();
            // Expands the grid row once it renders, so its listings appear.
            page.Until(() => page.Find(".rz-row-toggler").Click(), Wait);
            page.Until(() => Assert.Contains("Ventas por día", page.Markup), Wait);
            await page.FindAll("button").First(b => b.TextContent.Contains("print")).ClickAsync(new());
            // bUnit's JS interop records the open call; exactly one must be made, and its first
            // argument is the report address.
            var url = (string)Assert.Single(screens.JSInterop.Invocations["open"]).Arguments[0];
            Assert.StartsWith("/reporte.html?nombre=ventas_por_dia&id=", url);
        }
    }

    [Fact]
    public async Task Precios_opened_directly_shows_its_texts_through_EmptyLayout()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        // Navigation is attached to the scope, even though this test's context is not built by
        // AppHost.Screens.
        AppHost.AttachNavigation(scope.ServiceProvider);
        // As the web view hands the page to a fresh app: nothing has loaded the texts yet.
        await using var screens = new BunitContext();
        // Loose mode answers JS calls that have no setup instead of failing.
        screens.JSInterop.Mode = JSRuntimeMode.Loose;
        // The scope's HttpClient instance is registered directly in the new context.
        screens.Services.AddSingleton(scope.ServiceProvider.GetRequiredService<HttpClient>());
        // Any service not registered here is resolved from the scope's provider.
        screens.Services.AddFallbackServiceProvider(scope.ServiceProvider);

        // Renders Precios inside EmptyLayout, the way a page that uses that layout is wrapped.
        var page = screens.Render<LayoutView>(p => p
            .Add(x => x.Layout, typeof(Dalbeto.UI.Shared.EmptyLayout))
            .Add(x => x.ChildContent, b => { b.OpenComponent<Precios>(0); b.CloseComponent(); }));

        // Passes only once the translated hero title shows in the h1; nothing else in this context
        // loads the texts.
        page.Until(() => Assert.Contains(AppHost.T("precios.heroTitulo"), page.Find("h1").TextContent), Wait);
    }
}
