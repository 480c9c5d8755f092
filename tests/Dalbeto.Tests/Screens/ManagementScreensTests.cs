/*
 * Exercises the management screens under bUnit against the in-process API: notes, tasks, route
 * sheets and their map, bookings, listings, statistics, delivery notes and the table designer.
 * Each test starts the API, signs in on a scope, renders pages from it, and checks results in the
 * API's Store or in the markup. Flows that open dialogs or notifications render RadzenDialog,
 * RadzenNotification or the app layout beforehand, so that what the services open has a host.
 * Every test ends with BackgroundRefreshAsync, so any refresh a read set off finishes before the
 * scope is disposed.
 */
using Bunit;
using Radzen.Blazor;
using Dalbeto.UI.Pages;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Dalbeto.Tests.Screens;

/// <summary>
/// Being in the App collection means xUnit runs these tests one at a time with the other tests in
/// that collection.
/// </summary>
[Collection("App")]
public class ManagementScreensTests
{
    [Fact]
    public async Task Notas_lists_the_notes_and_a_new_note_reaches_the_back_end()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);
        var store = api.Services.GetRequiredService<ApiServer.Store>();

        var page = screens.Render<Notas>();
        // A seeded note in the markup means the list has loaded from the back end.
        page.Until(() => Assert.Contains("Pedir yerba al proveedor", page.Markup), TimeSpan.FromSeconds(10));

        // The dialog is rendered on its own to test its validation and save.
        var dialog = screens.Render<NotaDialog>();
        // Saving with no text must be refused.
        dialog.Act(() => dialog.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("botones.guardar"))).Click());
        dialog.Until(() => Assert.Contains(AppHost.T("notas.debeIngresarTexto"), dialog.Markup));
        // The store still holds its two starting notes, so nothing was posted.
        Assert.Equal(2, store.List("notas").Count);

        dialog.Act(() => dialog.Find("textarea").Change("Llamar al técnico"));
        dialog.Act(() => dialog.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("botones.guardar"))).Click());
        // The saved note is found in the store by its text, polled because the save is
        // asynchronous.
        dialog.Until(() => Assert.Contains(store.List("notas"), n => n["nota"]?.ToString() == "Llamar al técnico"), TimeSpan.FromSeconds(10));
        await BackgroundRefreshAsync();
    }

    [Fact]
    public async Task Editing_and_deleting_a_note_in_the_app_s_layout_show_one_dialog_each_and_a_task_reaches_the_back_end()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);
        var store = api.Services.GetRequiredService<ApiServer.Store>();

        // The layout hosts the dialogs of the screens under it.
        var page = AppHost.Layout(screens, scope)(b => { b.OpenComponent<Notas>(0); b.CloseComponent(); });
        page.Until(() => Assert.Contains("Pedir yerba al proveedor", page.Markup), TimeSpan.FromSeconds(10));
        // The first button with "edit" in its text opens the edit dialog for the first note
        // listed.
        page.Act(() => page.FindAll("button").First(b => b.TextContent.Contains("edit")).Click());
        // The dialog's textarea is retried until the dialog has rendered inside the layout.
        page.Until(() => page.Find(".rz-dialog textarea").Change("Pedir yerba y azúcar"), TimeSpan.FromSeconds(10));
        // Exactly one dialog is open, so the layout hosts it once.
        Assert.Single(page.FindAll(".rz-dialog"));
        page.Act(() => page.FindAll(".rz-dialog button").First(b => b.TextContent.Contains(AppHost.T("botones.guardar"))).Click());
        // The grid shows the new text, and the store's note 1 holds it as well.
        page.Until(() => Assert.Contains("Pedir yerba y azúcar", page.Find(".rz-data-grid").TextContent), TimeSpan.FromSeconds(10));
        Assert.Equal("Pedir yerba y azúcar", store.Get("notas", 1)!["nota"]?.ToString());
        // Saving closes the dialog.
        page.Until(() => Assert.Empty(page.FindAll(".rz-dialog")));

        // The delete button is matched by "delete" in its text and opens a confirmation dialog.
        page.Act(() => page.FindAll("button").First(b => b.TextContent.Contains("delete")).Click());
        page.Until(() => Assert.Single(page.FindAll(".rz-dialog")), TimeSpan.FromSeconds(10));
        page.Act(() => page.FindAll(".rz-dialog button").First(b => b.TextContent.Contains(AppHost.T("botones.eliminar"))).Click());
        // Confirming removes note 1 from the store, and the dialog closes after that.
        page.Until(() => Assert.Null(store.Get("notas", 1)), TimeSpan.FromSeconds(10));
        page.Until(() => Assert.Empty(page.FindAll(".rz-dialog")));

        // Task 1 is opened for editing by its Id parameter.
        var tarea = screens.Render<EditTarea>(p => p.Add(x => x.Id, 1));
        tarea.Until(() => Assert.Contains("Contar la caja chica", tarea.Markup), TimeSpan.FromSeconds(10));
        tarea.Act(() => tarea.Find("textarea").Change("Contar la caja chica y la grande"));
        tarea.Act(() => tarea.Find("form").Submit());
        // The submitted text is checked on task 1 in the store.
        tarea.Until(() => Assert.Equal("Contar la caja chica y la grande", store.Get("tareas", 1)!["nota"]?.ToString()), TimeSpan.FromSeconds(10));
        await BackgroundRefreshAsync();
    }

    [Fact]
    public async Task AddTarea_posts_the_task_with_its_defaults_to_the_back_end()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);
        var store = api.Services.GetRequiredService<ApiServer.Store>();

        // The task form is rendered directly, with no parameters.
        var dialog = screens.Render<AddTarea>();
        // The form's model, dated today, replaces the empty one once the operators have loaded.
        dialog.Until(() => Assert.NotEmpty(dialog.Find("input[name=fecha]").GetAttribute("value") ?? ""), TimeSpan.FromSeconds(10));
        dialog.Act(() => dialog.Find("textarea").Change("Reponer bolsas"));
        dialog.Act(() => dialog.Find("form").Submit());

        // Only the text was typed, so the state Pendiente and the date must come from the form's
        // defaults.
        dialog.Until(() =>
        {
            var tarea = Assert.Single(store.List("tareas"), t => t["nota"]?.ToString() == "Reponer bolsas");
            Assert.Equal("Pendiente", tarea["estado"]?.ToString());
            Assert.NotNull(tarea["fecha"]);
        }, TimeSpan.FromSeconds(10));
        await BackgroundRefreshAsync();
    }

    [Fact]
    public async Task HojasRuta_lists_the_route_sheets_the_back_end_holds()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);

        // The list is rendered with no parameters and reads the back end's sheets.
        var page = screens.Render<HojasRuta>();

        // A seeded sheet's name in the markup confirms the list has loaded.
        page.Until(() => Assert.Contains("Reparto zona norte", page.Markup), TimeSpan.FromSeconds(10));
        await BackgroundRefreshAsync();
    }

    [Fact]
    public async Task EditHojaRuta_assigns_a_free_sale_and_MapaHojaRuta_draws_the_located_stops()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);
        var store = api.Services.GetRequiredService<ApiServer.Store>();

        // Sheet 2 offers only free sales. María Gómez is listed, and Juan Pérez, who appears on
        // sheet 1's map below, is not.
        var edit = screens.Render<EditHojaRuta>(p => p.Add(x => x.HojaRutaId, 2));
        edit.Until(() => Assert.Contains("María Gómez", edit.Markup), TimeSpan.FromSeconds(10));
        Assert.DoesNotContain("Juan Pérez", edit.Markup);
        // The first row of the first grid is ticked, and the chevron_right button moves it to the
        // sheet before the form is saved.
        edit.FindAll(".rz-data-grid")[0].QuerySelectorAll("tbody .rz-chkbox-box")[0].Click();
        edit.Act(() => edit.FindAll("button").First(b => b.TextContent.Contains("chevron_right")).Click());
        edit.Act(() => edit.Find("form").Submit());
        // The saved stop links sheet 2 to sale 2.
        edit.Until(() => Assert.Contains(store.List("hojasruta_paradas"),
            p => p["idHojaRuta"]?.ToString() == "2" && p["idMovimiento"]?.ToString() == "2"), TimeSpan.FromSeconds(10));
        // The sheet's stop count now reads 1.
        Assert.Equal(1, (int)store.Get("hojasruta", 2)!["cantParadas"]!);

        var map = screens.Render<MapaHojaRuta>(p => p.Add(x => x.HojaRutaId, 1));
        map.Until(() => Assert.Contains("Juan Pérez", map.Markup), TimeSpan.FromSeconds(10));
        // The map starts through JS interop after rendering, so the test polls up to 50 times at
        // 100 ms, five seconds in all, for the initMap call.
        for (var i = 0; i < 50 && screens.JSInterop.Invocations["mapHojaRuta.initMap"].Count == 0; i++) await Task.Delay(100);
        // The first argument of initMap is the clients to plot; exactly one is located, at
        // latitude -32.9468.
        var located = Assert.IsAssignableFrom<IEnumerable<Dalbeto.Shared.Models.DTOs.ClienteMapaDto>>(Assert.Single(screens.JSInterop.Invocations["mapHojaRuta.initMap"]).Arguments[0]);
        Assert.Equal(-32.9468m, Assert.Single(located).Latitud);
        await BackgroundRefreshAsync();
    }

    [Fact]
    public async Task EditReserva_asks_for_a_table_and_books_the_table_given()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);
        var store = api.Services.GetRequiredService<ApiServer.Store>();

        // With no table given, submitting must show the "choose a table" message.
        var sinMesa = screens.Render<EditReserva>();
        sinMesa.Until(() => sinMesa.Find("form"), TimeSpan.FromSeconds(10));
        sinMesa.Act(() => sinMesa.Find("form").Submit());
        sinMesa.Until(() => Assert.Contains(AppHost.T("reservas.debeSeleccionarMesa"), sinMesa.Markup));

        // The booking starts tomorrow at 21:00, and the stored start must parse back to this exact
        // time.
        var inicio = DateTime.Today.AddDays(1).AddHours(21);
        // Here table 2 and the start are passed in as parameters.
        var conMesa = screens.Render<EditReserva>(p => p.Add(x => x.id_mesa, 2).Add(x => x.fecha_inicial, inicio));
        conMesa.Until(() => conMesa.Find("form"), TimeSpan.FromSeconds(10));
        conMesa.Act(() => conMesa.Find("form").Submit());
        conMesa.Until(() =>
        {
            // Only one booking exists, so the first submit saved nothing.
            var reserva = Assert.Single(store.List("reservas"));
            Assert.Equal("2", reserva["idMesa"]?.ToString());
            Assert.Equal(inicio, DateTime.Parse(reserva["fechaInicio"]!.ToString()));
        }, TimeSpan.FromSeconds(10));
        await BackgroundRefreshAsync();
    }

    [Fact]
    public async Task Glistados_lists_the_groups_and_a_group_its_listings()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);

        var page = screens.Render<Glistados>();
        page.Until(() => Assert.Contains("Ventas", page.Markup), TimeSpan.FromSeconds(10));
        // Expanding the first group row shows the listings it holds.
        page.Act(() => page.Find(".rz-row-toggler").Click());
        page.Until(() => Assert.Contains("Ventas por día", page.Markup), TimeSpan.FromSeconds(10));
        await BackgroundRefreshAsync();
    }

    [Fact]
    public async Task Estadisticas_totals_the_sales_of_the_chosen_period()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);
        // The chart asks the browser for its size, as the web view answers it.
        screens.JSInterop.Setup<Radzen.Blazor.Rendering.Rect>("Radzen.createChart", _ => true).SetResult(new Radzen.Blazor.Rendering.Rect { Width = 600, Height = 400 });

        var page = screens.Render<Estadisticas>();
        page.Until(() => Assert.Contains(AppHost.T("estadisticas.totalPeriodo"), page.Markup), TimeSpan.FromSeconds(10));
        // The period starts at 01/01/2025 in the first date picker; the search then covers the
        // seeded sales.
        page.FindAll(".rz-datepicker input")[0].Change("01/01/2025");
        page.Act(() => page.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("estadisticas.buscar"))).Click());

        // The seed's two sales of 10/01/2025: 3400 and 1100.
        page.Until(() =>
        {
            var kpis = page.FindAll(".kpi-card").Select(c => c.TextContent).ToList();
            // 4500 is 3400 plus 1100, formatted with N0 in the current culture.
            Assert.Contains(kpis, k => k.Contains(AppHost.T("estadisticas.totalPeriodo")) && k.Contains(4500m.ToString("N0")));
            // Another card shows 2250, which is the 4500 total over the two sales.
            Assert.Contains(kpis, k => k.Contains(2250m.ToString("N0")));
        }, TimeSpan.FromSeconds(10));
        await BackgroundRefreshAsync();
    }

    [Fact]
    public async Task RemitosHarineros_emits_a_pending_delivery_note()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);
        var store = api.Services.GetRequiredService<ApiServer.Store>();
        // The dialog host is rendered first so the confirmation dialog has somewhere to open.
        var dialogs = screens.Render<RadzenDialog>();

        var page = screens.Render<RemitosHarineros>();
        page.Until(() => Assert.Contains("Panadería La Espiga", page.Markup), TimeSpan.FromSeconds(10));
        page.Act(() => page.Find("button[title=Emitir]").Click());
        // The confirmation is retried until the dialog's Emitir button exists.
        dialogs.Until(() => dialogs.FindAll("button").First(b => b.TextContent.Contains("Emitir")).Click());

        page.Until(() =>
        {
            // Note 1 moves to EMI, and once it is no longer pending its Emitir button disappears.
            Assert.Equal("EMI", store.Get("remitos-harineros", 1)!["estado"]?.ToString());
            Assert.Empty(page.FindAll("button[title=Emitir]"));
        }, TimeSpan.FromSeconds(10));
        await BackgroundRefreshAsync();
    }

    [Fact]
    public async Task RemitosCarnicos_lists_by_the_state_chosen()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);

        var page = screens.Render<RemitosCarnicos>();
        page.Until(() => Assert.Contains("Carnicería Don Pedro", page.Markup), TimeSpan.FromSeconds(10));
        // The state filter buttons are matched by their exact code. EMI hides the pending seeded
        // note, and PEM shows it again.
        page.Act(() => page.FindAll("button").First(b => b.TextContent.Trim() == "EMI").Click());
        page.Until(() => Assert.DoesNotContain("Carnicería Don Pedro", page.Markup), TimeSpan.FromSeconds(10));
        page.Act(() => page.FindAll("button").First(b => b.TextContent.Trim() == "PEM").Click());
        page.Until(() => Assert.Contains("Carnicería Don Pedro", page.Markup), TimeSpan.FromSeconds(10));
        await BackgroundRefreshAsync();
    }

    [Fact]
    public async Task DisenadorMesas_saves_the_floor_size_with_its_tables_and_a_new_floor()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);
        var store = api.Services.GetRequiredService<ApiServer.Store>();
        // Dialog and notification hosts are rendered so the new-floor dialog and the save notice
        // can appear.
        var dialogs = screens.Render<RadzenDialog>();
        var notifications = screens.Render<RadzenNotification>();

        var page = screens.Render<DisenadorMesas>();
        page.Until(() => Assert.Contains("Planta baja", page.Find(".piso-tab").TextContent), TimeSpan.FromSeconds(10));
        // The floor's first numeric input is set to a width of 1000.
        page.Act(() => page.Find(".rz-numeric input").Change("1000"));
        page.Act(() => page.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("disenadorMesas.guardarTodo"))).Click());
        page.Until(() =>
        {
            // Floor 1 stores the new width, and the notification confirms that everything was
            // saved.
            Assert.Equal("1000", store.Get("mesas_pisos", 1)!["ancho"]?.ToString());
            Assert.Contains(AppHost.T("disenadorMesas.todoGuardado"), notifications.Markup);
        }, TimeSpan.FromSeconds(10));

        page.Act(() => page.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("disenadorMesas.nuevoPiso"))).Click());
        // The dialog's input is retried until it opens, then takes the new floor's name.
        dialogs.Until(() => dialogs.Find("input").Change("Terraza"));
        dialogs.Act(() => dialogs.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("disenadorMesasDialogPiso.guardar"))).Click());

        page.Until(() => Assert.Contains(store.List("mesas_pisos"), p => p["nombre"]?.ToString() == "Terraza"), TimeSpan.FromSeconds(10));
        // The new floor is stored, and its tab becomes the active one.
        page.Until(() => Assert.Contains("Terraza", page.Find(".piso-tab.active").TextContent), TimeSpan.FromSeconds(10));
        await BackgroundRefreshAsync();
    }

    /// <summary>A local-first read also refreshes its copy from the server in the background (fire
    /// and forget) on the scope's database; the test waits for it before the scope is disposed.</summary>
    private static Task BackgroundRefreshAsync() => Task.Delay(TimeSpan.FromSeconds(1));
}
