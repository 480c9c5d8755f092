/*
 * Blazor page for a queue of per-article stock and price changes, showing four status counters
 * above three tabbed grids: pending or processing, failed, and completed entries. On load, and
 * after every successful action, CargarDatos fetches the counters and then only the list for the
 * selected tab through IDataService. Switching tabs fetches that tab's list alone, so the other
 * two lists keep whatever they last held. Retry, retry-all, clear-completed and delete actions
 * confirm where shown, call the API, report the outcome through notifications and reload. The
 * markup is built by hand in BuildRenderTree from small helpers, each wrapped in its own render
 * region so that its sequence numbers can restart at zero.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using Dalbeto.UI.Services;
using Dalbeto.Shared.Models.DTOs;

namespace Dalbeto.UI.Pages;

/// <summary>
/// A plain ComponentBase that overrides BuildRenderTree supplies the whole UI in code, so no Razor
/// markup is involved in what this page renders.
/// </summary>
[Route("/cola-sincronizacion-wc")]
public class ColaSincronizacionWC : ComponentBase
{
    /// <summary>
    /// Composite format string applied by the grid to the date columns: day/month/year followed by
    /// 24-hour hours and minutes.
    /// </summary>
    private const string FormatoFecha = "{0:dd/MM/yyyy HH:mm}";

    /// <summary>
    /// Localization service: T(key) returns the text for a key, and it is initialized in
    /// OnInitializedAsync before any data is loaded.
    /// </summary>
    [Inject] private ILocalizationService L { get; set; } = default!;
    [Inject] private IGlobalStateService GlobalState { get; set; } = default!;
    [Inject] private NotificationService NotificationService { get; set; } = default!;
    [Inject] private DialogService DialogService { get; set; } = default!;
    [Inject] private NavigationManager NavigationManager { get; set; } = default!;
    [Inject] private IDataService DataService { get; set; } = default!;

    /// <summary>
    /// One list per tab. Each list is replaced only when its own tab is loaded, so a list for a tab
    /// that is not selected can be older than the counters.
    /// </summary>
    private List<ColaSincronizacionWcDto> itemsPendientes = new();
    private List<ColaSincronizacionWcDto> itemsError = new();
    private List<ColaSincronizacionWcDto> itemsCompletados = new();

    /// <summary>
    /// True while CargarDatos runs; it drives the busy state of the refresh button.
    /// </summary>
    private bool isLoading = false;
    /// <summary>
    /// Selected tab: 0 pending, 1 errors, 2 completed. These values must stay in step with the tab
    /// order in BuildPestanas and the switch in CargarTabActual.
    /// </summary>
    private int tabIndex = 0;
    /// <summary>
    /// Counters come from a separate endpoint and not from the lists, so they cover every status,
    /// including processing, even when that tab's list has not been fetched.
    /// </summary>
    private int cantidadPendientes;
    private int cantidadProcesando;
    private int cantidadCompletados;
    private int cantidadErrores;

    /// <summary>
    /// Filled by the reference capture in BuildGrid each time the matching grid renders.
    /// </summary>
    private RadzenDataGrid<ColaSincronizacionWcDto>? gridPendientes;
    private RadzenDataGrid<ColaSincronizacionWcDto>? gridErrores;
    private RadzenDataGrid<ColaSincronizacionWcDto>? gridCompletados;

    protected override async Task OnInitializedAsync()
    {
        // Awaited first so that localized texts are ready before loading starts and any error
        // notification is built.
        await L.InitializeAsync();
        await CargarDatos();
    }

    /// <summary>
    /// Full refresh: counters first, then the current tab's list. Any exception from either call
    /// ends in a single error notification, and the loading flag is cleared either way.
    /// </summary>
    private async Task CargarDatos()
    {
        isLoading = true;
        // Forces a render now so the refresh button shows as busy while the HTTP calls are
        // awaited.
        StateHasChanged();

        try
        {
            // Cargar contadores
            var contadoresResponse = await DataService.GetAsync<ContadoresDto>(
                "api/cola-sincronizacion-wc/contadores");

            // With a null response the counters keep their previous values rather than dropping to
            // zero.
            if (contadoresResponse != null)
            {
                cantidadPendientes = contadoresResponse.Pendientes;
                cantidadProcesando = contadoresResponse.Procesando;
                cantidadCompletados = contadoresResponse.Completados;
                cantidadErrores = contadoresResponse.Errores;
            }

            // Cargar datos del tab actual
            await CargarTabActual();
        }
        catch (Exception ex)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("colaSincronizacion.errorCargarDatos")
            });
        }
        finally
        {
            // Runs on failure as well, so the busy state can never stay stuck after an exception.
            isLoading = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Fetches only the list for tabIndex. A null response becomes an empty list so the grid shows
    /// its empty text, and an index outside 0–2 fetches nothing. Exceptions are left for the caller
    /// to handle.
    /// </summary>
    private async Task CargarTabActual()
    {
        switch (tabIndex)
        {
            case 0: // Pendientes
                // The pending tab asks for both PENDIENTE and PROCESANDO, so entries still being
                // worked on appear together with those waiting.
                var pendientesResponse = await DataService.GetAsync<List<ColaSincronizacionWcDto>>(
                    "api/cola-sincronizacion-wc?estado=PENDIENTE,PROCESANDO");
                itemsPendientes = pendientesResponse ?? new List<ColaSincronizacionWcDto>();
                break;

            case 1: // Errores
                var erroresResponse = await DataService.GetAsync<List<ColaSincronizacionWcDto>>(
                    "api/cola-sincronizacion-wc?estado=ERROR");
                itemsError = erroresResponse ?? new List<ColaSincronizacionWcDto>();
                break;

            case 2: // Completados
                var completadosResponse = await DataService.GetAsync<List<ColaSincronizacionWcDto>>(
                    "api/cola-sincronizacion-wc?estado=COMPLETADO");
                itemsCompletados = completadosResponse ?? new List<ColaSincronizacionWcDto>();
                break;
        }
    }

    /// <summary>
    /// Handler for the tabs' Change event. It stores the new index before loading, because
    /// CargarTabActual reads tabIndex. It does not set isLoading and does not refresh the counters.
    /// </summary>
    private async Task TabChange(int index)
    {
        tabIndex = index;
        try
        {
            await CargarTabActual();
        }
        catch (Exception)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("colaSincronizacion.errorCargarDatos")
            });
        }
        // Re-renders after the await so the freshly loaded list, or the unchanged one after an
        // error, appears in the grid.
        StateHasChanged();
    }

    private async Task RecargarClick()
    {
        await CargarDatos();
    }

    /// <summary>
    /// Asks the API to requeue one entry. Only a response whose Success is true triggers a success
    /// notification and a full reload; a null or unsuccessful response changes nothing and shows
    /// nothing.
    /// </summary>
    private async Task ReintentarItemClick(ColaSincronizacionWcDto item)
    {
        try
        {
            // Id is a decimal in the DTO and is cast to long for the request body. Any fractional
            // part is dropped, and a value out of the long range throws inside this try, which
            // leads to the error notification.
            var response = await DataService.PostAsync<ApiResponse>(
                "api/cola-sincronizacion-wc/reintentar", new { Id = (long)item.Id });

            if (response?.Success == true)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Success,
                    Summary = L.T("colaSincronizacion.reintentando"),
                    Detail = L.T("colaSincronizacion.itemAgregadoCola"),
                    Duration = 3000
                });

                await CargarDatos();
            }
        }
        catch (Exception ex)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("colaSincronizacion.errorReintentar")
            });
        }
    }

    /// <summary>
    /// Asks for confirmation, then requeues every failed entry with one request that has no body.
    /// The header button that calls this is visible only while the error counter is above zero.
    /// </summary>
    private async Task ReintentarErroresClick()
    {
        var result = await DialogService.Confirm(
            L.T("colaSincronizacion.confirmarReintentarTodos"),
            L.T("colaSincronizacion.confirmar"),
            new ConfirmOptions
            {
                OkButtonText = L.T("colaSincronizacion.si"),
                CancelButtonText = L.T("colaSincronizacion.no")
            });

        // Confirm yields a nullable bool, so comparing with true treats both cancel and a dialog
        // closed without a choice as a no.
        if (result == true)
        {
            try
            {
                var response = await DataService.PostAsync<ApiResponse>(
                    "api/cola-sincronizacion-wc/reintentar-todos", null);

                if (response?.Success == true)
                {
                    NotificationService.Notify(new NotificationMessage
                    {
                        Severity = NotificationSeverity.Success,
                        Summary = L.T("colaSincronizacion.reintentando"),
                        Detail = L.T("colaSincronizacion.todosAgregadosCola"),
                        Duration = 3000
                    });

                    await CargarDatos();
                }
            }
            catch (Exception ex)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("common.error"),
                    Detail = L.T("colaSincronizacion.errorReintentar")
                });
            }
        }
    }

    /// <summary>
    /// Deletes every completed entry after confirmation. DeleteAsync returns a bool, and only true
    /// leads to the success message and a reload.
    /// </summary>
    private async Task LimpiarCompletadosClick()
    {
        var result = await DialogService.Confirm(
            L.T("colaSincronizacion.confirmarEliminarCompletados"),
            L.T("colaSincronizacion.confirmar"),
            new ConfirmOptions
            {
                OkButtonText = L.T("colaSincronizacion.si"),
                CancelButtonText = L.T("colaSincronizacion.no")
            });

        if (result == true)
        {
            try
            {
                var response = await DataService.DeleteAsync(
                    "api/cola-sincronizacion-wc/completados");

                if (response)
                {
                    NotificationService.Notify(new NotificationMessage
                    {
                        Severity = NotificationSeverity.Success,
                        Summary = L.T("colaSincronizacion.limpiado"),
                        Detail = L.T("colaSincronizacion.itemsEliminados"),
                        Duration = 3000
                    });

                    await CargarDatos();
                }
            }
            catch (Exception ex)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("common.error"),
                    Detail = L.T("colaSincronizacion.errorLimpiar")
                });
            }
        }
    }

    /// <summary>
    /// Deletes a single entry, from any tab, after a confirmation whose text is the localized
    /// template formatted with the article name as argument {0}.
    /// </summary>
    private async Task EliminarItemClick(ColaSincronizacionWcDto item)
    {
        var result = await DialogService.Confirm(
            string.Format(L.T("colaSincronizacion.confirmarEliminarItem"), item.ArticuloNombre),
            L.T("colaSincronizacion.confirmarEliminacion"),
            new ConfirmOptions
            {
                OkButtonText = L.T("colaSincronizacion.si"),
                CancelButtonText = L.T("colaSincronizacion.no")
            });

        if (result == true)
        {
            try
            {
                // The id goes into the URL path after the same truncating cast to long used by the
                // retry request.
                var success = await DataService.DeleteAsync(
                    $"api/cola-sincronizacion-wc/{(long)item.Id}");

                if (success)
                {
                    NotificationService.Notify(new NotificationMessage
                    {
                        Severity = NotificationSeverity.Success,
                        Summary = L.T("colaSincronizacion.eliminado"),
                        Detail = L.T("colaSincronizacion.registroEliminado"),
                        Duration = 3000
                    });

                    await CargarDatos();
                }
            }
            catch (Exception ex)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("common.error"),
                    Detail = L.T("colaSincronizacion.errorEliminar")
                });
            }
        }
    }

    // Maquetación
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sets the browser page title through the framework's PageTitle component.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, L.T("colaSincronizacion.tituloWC"))));
        builder.CloseComponent();

        // A vertical stack with a 1rem gap holds the header, the counter cards and the tabs, in
        // that order.
        builder.OpenComponent<RadzenStack>(3);
        builder.AddAttribute(4, "Gap", "1rem");
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
            AgregarEnRegiones(content, BuildEncabezado, BuildResumen, BuildPestanas)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Wraps each fragment in a region keyed by its position, i = 0, 1, 2 and so on. The diff
    /// algorithm treats each region as a separate sequence space, so every helper can number its
    /// frames from 0 without clashing with its siblings.
    /// </summary>
    private static void AgregarEnRegiones(RenderTreeBuilder builder, params RenderFragment[] partes)
    {
        for (var i = 0; i < partes.Length; i++)
        {
            builder.OpenRegion(i);
            partes[i](builder);
            builder.CloseRegion();
        }
    }

    /// <summary>
    /// Header row: logo and title on the left, action buttons aligned right. The two buttons that
    /// act on failed or completed entries depend on the counters, so they appear or disappear after
    /// each CargarDatos.
    /// </summary>
    private void BuildEncabezado(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenRow>(0);
        builder.AddAttribute(1, "AlignItems", AlignItems.Center);
        builder.AddAttribute(2, "JustifyContent", JustifyContent.SpaceBetween);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenComponent<RadzenColumn>(4);
            row.AddAttribute(5, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<RadzenStack>(6);
                column.AddAttribute(7, "Orientation", Orientation.Horizontal);
                column.AddAttribute(8, "AlignItems", AlignItems.Center);
                column.AddAttribute(9, "Gap", "0.5rem");
                column.AddAttribute(10, "ChildContent", (RenderFragment)(stack =>
                {
                    stack.OpenComponent<RadzenImage>(11);
                    stack.AddAttribute(12, "Path", "images/woocommerce-logo.png");
                    stack.AddAttribute(13, "Style", "height: 24px");
                    stack.AddAttribute(14, "onerror", "this.style.display='none'");
                    stack.CloseComponent();

                    stack.OpenComponent<RadzenText>(15);
                    stack.AddAttribute(16, "Text", L.T("colaSincronizacion.titulo"));
                    stack.AddAttribute(17, "TextStyle", TextStyle.H5);
                    stack.AddAttribute(18, "Style", "margin: 0");
                    stack.CloseComponent();
                }));
                column.CloseComponent();
            }));
            row.CloseComponent();

            row.OpenComponent<RadzenColumn>(19);
            row.AddAttribute(20, "Style", "text-align: right");
            row.AddAttribute(21, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<RadzenStack>(22);
                column.AddAttribute(23, "Orientation", Orientation.Horizontal);
                column.AddAttribute(24, "Gap", "0.5rem");
                column.AddAttribute(25, "JustifyContent", JustifyContent.End);
                column.AddAttribute(26, "ChildContent", (RenderFragment)(stack =>
                {
                    stack.OpenComponent<RadzenButton>(27);
                    stack.AddAttribute(28, "Text", L.T("colaSincronizacion.actualizar"));
                    stack.AddAttribute(29, "Icon", "refresh");
                    stack.AddAttribute(30, "ButtonStyle", ButtonStyle.Light);
                    stack.AddAttribute(31, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, RecargarClick));
                    // Bound to isLoading so the refresh button shows a busy state during a full
                    // reload.
                    stack.AddAttribute(32, "IsBusy", isLoading);
                    stack.CloseComponent();

                    stack.OpenComponent<RadzenButton>(33);
                    stack.AddAttribute(34, "Text", L.T("colaSincronizacion.reintentarConError"));
                    stack.AddAttribute(35, "Icon", "replay");
                    stack.AddAttribute(36, "ButtonStyle", ButtonStyle.Warning);
                    stack.AddAttribute(37, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, ReintentarErroresClick));
                    // Hidden while the error counter is zero, even if the errors list still holds
                    // older rows.
                    stack.AddAttribute(38, "Visible", cantidadErrores > 0);
                    stack.CloseComponent();

                    stack.OpenComponent<RadzenButton>(39);
                    stack.AddAttribute(40, "Text", L.T("colaSincronizacion.limpiarCompletados"));
                    stack.AddAttribute(41, "Icon", "delete_sweep");
                    stack.AddAttribute(42, "ButtonStyle", ButtonStyle.Danger);
                    stack.AddAttribute(43, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, LimpiarCompletadosClick));
                    // Shown only while at least one completed entry is counted.
                    stack.AddAttribute(44, "Visible", cantidadCompletados > 0);
                    stack.CloseComponent();
                }));
                column.CloseComponent();
            }));
            row.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Four counter cards in one row. Each card takes 3 of the grid's 12 columns, so 4 × 3 fills
    /// the row exactly.
    /// </summary>
    private void BuildResumen(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenRow>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(row => AgregarEnRegiones(row,
            b => BuildTarjeta(b, L.T("colaSincronizacion.pendientes"), cantidadPendientes, "color: var(--rz-info)"),
            b => BuildTarjeta(b, L.T("colaSincronizacion.procesando"), cantidadProcesando, "color: var(--rz-warning)"),
            b => BuildTarjeta(b, L.T("colaSincronizacion.completados"), cantidadCompletados, "color: var(--rz-success)"),
            b => BuildTarjeta(b, L.T("colaSincronizacion.conError"), cantidadErrores, "color: var(--rz-danger)"))));
        builder.CloseComponent();
    }

    /// <summary>
    /// Static because it uses only its arguments. The lambdas capture titulo, cantidad and estilo
    /// for each render, and the count is shown as plain text styled with the given colour.
    /// </summary>
    private static void BuildTarjeta(RenderTreeBuilder builder, string titulo, int cantidad, string estilo)
    {
        builder.OpenComponent<RadzenColumn>(0);
        builder.AddAttribute(1, "Size", (int?)3);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(column =>
        {
            column.OpenComponent<RadzenCard>(3);
            column.AddAttribute(4, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<RadzenStack>(5);
                card.AddAttribute(6, "AlignItems", AlignItems.Center);
                card.AddAttribute(7, "ChildContent", (RenderFragment)(stack =>
                {
                    stack.OpenComponent<RadzenText>(8);
                    stack.AddAttribute(9, "Text", titulo);
                    stack.AddAttribute(10, "TextStyle", TextStyle.Caption);
                    stack.CloseComponent();

                    stack.OpenComponent<RadzenText>(11);
                    stack.AddAttribute(12, "Text", cantidad.ToString());
                    stack.AddAttribute(13, "TextStyle", TextStyle.H4);
                    stack.AddAttribute(14, "Style", estilo);
                    stack.CloseComponent();
                }));
                card.CloseComponent();
            }));
            column.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Tab strip whose three items must follow the order 0 pending, 1 errors, 2 completed that
    /// CargarTabActual switches on.
    /// </summary>
    private void BuildPestanas(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenTabs>(0);
        // Change runs TabChange, which stores the index and loads that tab's list.
        builder.AddAttribute(1, "Change", EventCallback.Factory.Create<int>(this, TabChange));
        builder.AddAttribute(2, "SelectedIndex", tabIndex);
        // Two-way binding of the selected index, so tabIndex stays correct even when it is set
        // outside Change.
        builder.AddAttribute(3, "SelectedIndexChanged", EventCallback.Factory.Create<int>(this, value => tabIndex = value));
        builder.AddAttribute(4, "Tabs", (RenderFragment)(tabs => AgregarEnRegiones(tabs,
            b => BuildPestana(b, L.T("colaSincronizacion.pendientes"),
                tab => BuildGrid(tab, itemsPendientes, L.T("colaSincronizacion.sinPendientes"),
                    ColumnasPendientes, grid => gridPendientes = grid)),
            b => BuildPestana(b, L.T("colaSincronizacion.conError"),
                tab => BuildGrid(tab, itemsError, L.T("colaSincronizacion.sinErrores"),
                    ColumnasErrores, grid => gridErrores = grid)),
            b => BuildPestana(b, L.T("colaSincronizacion.completados"),
                tab => BuildGrid(tab, itemsCompletados, L.T("colaSincronizacion.sinCompletados"),
                    ColumnasCompletados, grid => gridCompletados = grid)))));
        builder.CloseComponent();
    }

    /// <summary>
    /// One tab item with a title; its content is the grid fragment passed in by BuildPestanas.
    /// </summary>
    private static void BuildPestana(RenderTreeBuilder builder, string titulo, RenderFragment contenido)
    {
        builder.OpenComponent<RadzenTabsItem>(0);
        builder.AddAttribute(1, "Text", titulo);
        builder.AddAttribute(2, "ChildContent", contenido);
        builder.CloseComponent();
    }

    /// <summary>
    /// Sortable grid paged 20 rows at a time, with a localized paging summary and empty text. The
    /// capturar callback hands the rendered grid instance to whichever field the caller chose.
    /// </summary>
    private void BuildGrid(RenderTreeBuilder builder, List<ColaSincronizacionWcDto> datos, string textoVacio,
        RenderFragment columnas, Action<RadzenDataGrid<ColaSincronizacionWcDto>> capturar)
    {
        builder.OpenComponent<RadzenDataGrid<ColaSincronizacionWcDto>>(0);
        // The list is passed as IEnumerable, the element type the grid's Data parameter is
        // declared with.
        builder.AddAttribute(1, "Data", (IEnumerable<ColaSincronizacionWcDto>)datos);
        builder.AddAttribute(2, "AllowSorting", true);
        builder.AddAttribute(3, "AllowPaging", true);
        builder.AddAttribute(4, "PageSize", 20);
        builder.AddAttribute(5, "ShowPagingSummary", true);
        builder.AddAttribute(6, "EmptyText", textoVacio);
        builder.AddAttribute(7, "PagingSummaryFormat", L.T("colaSincronizacion.pagingSummary"));
        builder.AddAttribute(8, "Columns", columnas);
        // Reference capture runs after render and stores the live grid instance through the
        // caller's setter.
        builder.AddComponentReferenceCapture(9, value => capturar((RadzenDataGrid<ColaSincronizacionWcDto>)value));
        builder.CloseComponent();
    }

    /// <summary>
    /// Pending tab columns: creation date, article, external id, change type, new value, attempts,
    /// and a narrow column holding only the delete button.
    /// </summary>
    private void ColumnasPendientes(RenderTreeBuilder builder) => AgregarEnRegiones(builder,
        b => BuildColumna(b, "FechaCreacion", L.T("colaSincronizacion.fecha"), "150px", FormatoFecha),
        b => BuildColumna(b, "ArticuloNombre", L.T("colaSincronizacion.articulo")),
        b => BuildColumna(b, "IdWc", "ID WC", "140px"),
        BuildColumnaTipo,
        b => BuildColumna(b, "ValorNuevo", L.T("colaSincronizacion.valor"), "120px", "{0:N2}", TextAlign.End),
        b => BuildColumna(b, "Intentos", L.T("colaSincronizacion.intentos"), "80px", alineacion: TextAlign.Center),
        b => BuildColumnaAcciones(b, "60px", BotonEliminar));

    /// <summary>
    /// Same columns as the pending tab plus the error message. The action column is widened to
    /// 100px because it holds two buttons, retry and delete.
    /// </summary>
    private void ColumnasErrores(RenderTreeBuilder builder) => AgregarEnRegiones(builder,
        b => BuildColumna(b, "FechaCreacion", L.T("colaSincronizacion.fecha"), "150px", FormatoFecha),
        b => BuildColumna(b, "ArticuloNombre", L.T("colaSincronizacion.articulo")),
        b => BuildColumna(b, "IdWc", "ID WC", "140px"),
        BuildColumnaTipo,
        b => BuildColumna(b, "ValorNuevo", L.T("colaSincronizacion.valor"), "120px", "{0:N2}", TextAlign.End),
        b => BuildColumna(b, "Intentos", L.T("colaSincronizacion.intentos"), "80px", alineacion: TextAlign.Center),
        b => BuildColumna(b, "MensajeError", L.T("colaSincronizacion.error")),
        b => BuildColumnaAcciones(b, "100px", BotonesError));

    /// <summary>
    /// Completed tab shows both creation and processing dates and has no attempts column.
    /// FechaProcesado is nullable, so rows without a value show an empty cell.
    /// </summary>
    private void ColumnasCompletados(RenderTreeBuilder builder) => AgregarEnRegiones(builder,
        b => BuildColumna(b, "FechaCreacion", L.T("colaSincronizacion.creado"), "150px", FormatoFecha),
        b => BuildColumna(b, "FechaProcesado", L.T("colaSincronizacion.procesado"), "150px", FormatoFecha),
        b => BuildColumna(b, "ArticuloNombre", L.T("colaSincronizacion.articulo")),
        b => BuildColumna(b, "IdWc", "ID WC", "140px"),
        BuildColumnaTipo,
        b => BuildColumna(b, "ValorNuevo", L.T("colaSincronizacion.valor"), "120px", "{0:N2}", TextAlign.End),
        b => BuildColumnaAcciones(b, "60px", BotonEliminar));

    /// <summary>
    /// Generic bound column. Optional width, format and alignment are added only when given, so the
    /// grid's defaults apply otherwise. Their sequence numbers stay fixed at 3, 4 and 5 even when
    /// some are skipped, which keeps the diff consistent between renders.
    /// </summary>
    private static void BuildColumna(RenderTreeBuilder builder, string propiedad, string titulo,
        string? ancho = null, string? formato = null, TextAlign? alineacion = null)
    {
        builder.OpenComponent<RadzenDataGridColumn<ColaSincronizacionWcDto>>(0);
        builder.AddAttribute(1, "Property", propiedad);
        builder.AddAttribute(2, "Title", titulo);
        if (ancho != null)
        {
            builder.AddAttribute(3, "Width", ancho);
        }
        if (formato != null)
        {
            builder.AddAttribute(4, "FormatString", formato);
        }
        if (alineacion != null)
        {
            builder.AddAttribute(5, "TextAlign", alineacion.Value);
        }
        builder.CloseComponent();
    }

    /// <summary>
    /// Change-type column rendered as a badge instead of the raw text. The comparison is exact and
    /// case-sensitive, so any value other than "STOCK", including null, is shown as a price badge.
    /// </summary>
    private void BuildColumnaTipo(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenDataGridColumn<ColaSincronizacionWcDto>>(0);
        builder.AddAttribute(1, "Property", "TipoCambio");
        builder.AddAttribute(2, "Title", L.T("colaSincronizacion.tipo"));
        builder.AddAttribute(3, "Width", "100px");
        builder.AddAttribute(4, "Template", (RenderFragment<ColaSincronizacionWcDto>)(item => badge =>
        {
            if (item.TipoCambio == "STOCK")
            {
                // The two branches use distinct sequence numbers, 5 and 8, so the renderer does
                // not confuse a stock badge with a price badge when a row's type changes.
                badge.OpenComponent<RadzenBadge>(5);
                badge.AddAttribute(6, "BadgeStyle", BadgeStyle.Info);
                badge.AddAttribute(7, "Text", L.T("colaSincronizacion.stock"));
                badge.CloseComponent();
            }
            else
            {
                badge.OpenComponent<RadzenBadge>(8);
                badge.AddAttribute(9, "BadgeStyle", BadgeStyle.Primary);
                badge.AddAttribute(10, "Text", L.T("colaSincronizacion.precio"));
                badge.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Column with no bound property and sorting turned off; each cell is produced by the per-row
    /// template passed in.
    /// </summary>
    private static void BuildColumnaAcciones(RenderTreeBuilder builder, string ancho, RenderFragment<ColaSincronizacionWcDto> acciones)
    {
        builder.OpenComponent<RadzenDataGridColumn<ColaSincronizacionWcDto>>(0);
        builder.AddAttribute(1, "Width", ancho);
        builder.AddAttribute(2, "Sortable", false);
        builder.AddAttribute(3, "Template", acciones);
        builder.CloseComponent();
    }

    /// <summary>
    /// Template for a single delete button. The lambda captures the row, so the click deletes that
    /// specific entry.
    /// </summary>
    private RenderFragment BotonEliminar(ColaSincronizacionWcDto item) =>
        builder => BuildBoton(builder, "delete", ButtonStyle.Danger, () => EliminarItemClick(item), "Eliminar");

    /// <summary>
    /// Template for failed rows: a small horizontal stack with retry and then delete. The delete
    /// fragment is reused as-is and given its own region.
    /// </summary>
    private RenderFragment BotonesError(ColaSincronizacionWcDto item) => builder =>
    {
        builder.OpenComponent<RadzenStack>(0);
        builder.AddAttribute(1, "Orientation", Orientation.Horizontal);
        builder.AddAttribute(2, "Gap", "0.25rem");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(stack => AgregarEnRegiones(stack,
            b => BuildBoton(b, "replay", ButtonStyle.Light, () => ReintentarItemClick(item), "Reintentar"),
            BotonEliminar(item))));
        builder.CloseComponent();
    };

    /// <summary>
    /// Small icon-only button. Creating the callback with this as receiver makes the page re-render
    /// once the async action finishes. The lowercase title is passed as an ordinary attribute, not
    /// a component parameter, as hover text.
    /// </summary>
    private void BuildBoton(RenderTreeBuilder builder, string icono, ButtonStyle estilo, Func<Task> accion, string titulo)
    {
        builder.OpenComponent<RadzenButton>(0);
        builder.AddAttribute(1, "Icon", icono);
        builder.AddAttribute(2, "ButtonStyle", estilo);
        builder.AddAttribute(3, "Size", ButtonSize.Small);
        builder.AddAttribute(4, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, accion));
        builder.AddAttribute(5, "title", titulo);
        builder.CloseComponent();
    }

    // DTOs
    public class ColaSincronizacionWcDto
    {
        /// <summary>
        /// Identifiers arrive as decimals; the retry and delete requests cast Id to long before
        /// sending it.
        /// </summary>
        public decimal Id { get; set; }
        public decimal IdArticulo { get; set; }
        public string? ArticuloNombre { get; set; }
        public string? IdWc { get; set; }
        /// <summary>
        /// Compared only against "STOCK" in the type column; every other value is displayed as
        /// price.
        /// </summary>
        public string? TipoCambio { get; set; }
        public decimal? ValorNuevo { get; set; }
        public DateTime FechaCreacion { get; set; }
        public DateTime? FechaProcesado { get; set; }
        /// <summary>
        /// Status value matched by the queries in CargarTabActual: PENDIENTE, PROCESANDO, ERROR or
        /// COMPLETADO.
        /// </summary>
        public string? Estado { get; set; }
        public string? MensajeError { get; set; }
        public int Intentos { get; set; }
    }

    /// <summary>
    /// Shape of the counters response, with one count per status shown in the summary cards.
    /// </summary>
    public class ContadoresDto
    {
        public int Pendientes { get; set; }
        public int Procesando { get; set; }
        public int Completados { get; set; }
        public int Errores { get; set; }
    }
}
