/*
 * Shows a routed Blazor page for a synchronization queue, built directly in C# render-tree code
 * rather than markup. The page has a header with refresh, retry-all and clean-completed buttons,
 * four counter cards, and three tabbed grids for pending, failed and completed entries.
 * OnInitializedAsync and every successful action call CargarDatos, which first reads the counters
 * endpoint and then, through CargarTabActual, fetches only the list for the tab that tabIndex
 * selects. TabChange loads a tab's list when the user switches to it. The counters decide which
 * header buttons are visible, and the lists feed the grids.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages;

/// <summary>
/// The Route attribute makes this component a routable page at this path; without it the class
/// could only be rendered as a child component.
/// </summary>
[Route("/cola-sincronizacion-sf")]
public class ColaSincronizacionSF : ComponentBase
{
    /// <summary>
    /// The framework assigns these injected properties before OnInitializedAsync runs; the null!
    /// initializers only silence nullable warnings and are never read as null in normal use.
    /// </summary>
    [Inject] private ILocalizationService L { get; set; } = null!;
    [Inject] private IGlobalStateService GlobalState { get; set; } = null!;
    [Inject] private NotificationService NotificationService { get; set; } = null!;
    [Inject] private DialogService DialogService { get; set; } = null!;
    [Inject] private NavigationManager NavigationManager { get; set; } = null!;
    [Inject] private IDataService DataService { get; set; } = null!;

    /// <summary>
    /// Composite format passed to Radzen as FormatString for date columns: day/month/year with a
    /// 24-hour clock, minutes and no seconds.
    /// </summary>
    private const string FormatoFecha = "{0:dd/MM/yyyy HH:mm}";

    // Datos
    private List<ColaSincronizacionSfDto> itemsPendientes = new();
    /// <summary>
    /// CargarTabActual replaces each list whole and never edits it in place, and only while that
    /// list's tab is selected; the other lists keep whatever they held after their last load.
    /// </summary>
    private List<ColaSincronizacionSfDto> itemsError = new();
    private List<ColaSincronizacionSfDto> itemsCompletados = new();

    // Estados
    private bool isLoading = false;
    /// <summary>
    /// Selected tab: 0 = pending, 1 = error, 2 = completed. This order must match the tab order in
    /// RenderPestanas and the switch cases in CargarTabActual, or a tab would show data fetched for
    /// another state.
    /// </summary>
    private int tabIndex = 0;
    /// <summary>
    /// The counters endpoint fills these four values, separately from the lists. They drive the
    /// counter cards and the Visible flags of the retry-all and clean buttons.
    /// </summary>
    private int cantidadPendientes = 0;
    private int cantidadProcesando = 0;
    private int cantidadCompletados = 0;
    private int cantidadErrores = 0;

    // Grids
    private RadzenDataGrid<ColaSincronizacionSfDto> gridPendientes = null!;
    /// <summary>
    /// Assigned through component reference capture when each grid renders, so a field stays null
    /// until its tab's grid has been rendered at least once.
    /// </summary>
    private RadzenDataGrid<ColaSincronizacionSfDto> gridErrores = null!;
    private RadzenDataGrid<ColaSincronizacionSfDto> gridCompletados = null!;

    /// <summary>
    /// Each helper is wrapped in its own region, so the helper can number its frames from 0 without
    /// clashing with sequence numbers used here or in the other helpers.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // PageTitle sets the browser document title to the text from the
        // "colaSincronizacion.tituloSF" key.
        builder.OpenComponent<PageTitle>(0);
        builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(titulo => titulo.AddContent(2, L.T("colaSincronizacion.tituloSF"))));
        builder.CloseComponent();

        builder.OpenComponent<RadzenStack>(3);
        builder.AddComponentParameter(4, "Gap", "1rem");
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(contenido =>
        {
            contenido.OpenRegion(6);
            RenderEncabezado(contenido);
            contenido.CloseRegion();

            contenido.OpenRegion(7);
            RenderContadores(contenido);
            contenido.CloseRegion();

            contenido.OpenRegion(8);
            RenderPestanas(contenido);
            contenido.CloseRegion();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Two-column header row: the logo and title on the left, and the action buttons on the right,
    /// pushed apart by SpaceBetween.
    /// </summary>
    private void RenderEncabezado(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenRow>(0);
        builder.AddComponentParameter(1, "AlignItems", AlignItems.Center);
        builder.AddComponentParameter(2, "JustifyContent", JustifyContent.SpaceBetween);
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(fila =>
        {
            fila.OpenComponent<RadzenColumn>(4);
            fila.AddComponentParameter(5, "ChildContent", (RenderFragment)(columna =>
            {
                columna.OpenComponent<RadzenStack>(6);
                columna.AddComponentParameter(7, "Orientation", Orientation.Horizontal);
                columna.AddComponentParameter(8, "AlignItems", AlignItems.Center);
                columna.AddComponentParameter(9, "Gap", "0.5rem");
                columna.AddComponentParameter(10, "ChildContent", (RenderFragment)(pila =>
                {
                    pila.OpenComponent<RadzenImage>(11);
                    pila.AddComponentParameter(12, "Path", "images/shopify-logo.png");
                    pila.AddComponentParameter(13, "Style", "height: 24px");
                    pila.AddComponentParameter(14, "onerror", "this.style.display='none'");
                    pila.CloseComponent();

                    pila.OpenComponent<RadzenText>(15);
                    pila.AddComponentParameter(16, "Text", L.T("colaSincronizacion.titulo"));
                    pila.AddComponentParameter(17, "TextStyle", TextStyle.H5);
                    pila.AddComponentParameter(18, "Style", "margin: 0");
                    pila.CloseComponent();
                }));
                columna.CloseComponent();
            }));
            fila.CloseComponent();

            fila.OpenComponent<RadzenColumn>(19);
            fila.AddComponentParameter(20, "Style", "text-align: right");
            fila.AddComponentParameter(21, "ChildContent", (RenderFragment)(columna =>
            {
                columna.OpenComponent<RadzenStack>(22);
                columna.AddComponentParameter(23, "Orientation", Orientation.Horizontal);
                columna.AddComponentParameter(24, "Gap", "0.5rem");
                columna.AddComponentParameter(25, "JustifyContent", JustifyContent.End);
                columna.AddComponentParameter(26, "ChildContent", (RenderFragment)(botones =>
                {
                    botones.OpenComponent<RadzenButton>(27);
                    botones.AddComponentParameter(28, "Text", L.T("colaSincronizacion.actualizar"));
                    botones.AddComponentParameter(29, "Icon", "refresh");
                    botones.AddComponentParameter(30, "ButtonStyle", ButtonStyle.Light);
                    // IsBusy reads isLoading at render time. The spinner appears only because
                    // CargarDatos calls StateHasChanged before its first await.
                    botones.AddComponentParameter(31, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, RecargarClick));
                    botones.AddComponentParameter(32, "IsBusy", isLoading);
                    botones.CloseComponent();

                    botones.OpenComponent<RadzenButton>(33);
                    botones.AddComponentParameter(34, "Text", L.T("colaSincronizacion.reintentarConError"));
                    botones.AddComponentParameter(35, "Icon", "replay");
                    botones.AddComponentParameter(36, "ButtonStyle", ButtonStyle.Warning);
                    botones.AddComponentParameter(37, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, ReintentarErroresClick));
                    // The retry-all button is hidden when the last counters reported zero errors.
                    // If the counters request returned null, the previous count still decides.
                    botones.AddComponentParameter(38, "Visible", cantidadErrores > 0);
                    botones.CloseComponent();

                    botones.OpenComponent<RadzenButton>(39);
                    botones.AddComponentParameter(40, "Text", L.T("colaSincronizacion.limpiarCompletados"));
                    botones.AddComponentParameter(41, "Icon", "delete_sweep");
                    botones.AddComponentParameter(42, "ButtonStyle", ButtonStyle.Danger);
                    botones.AddComponentParameter(43, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, LimpiarCompletadosClick));
                    // Like the retry-all button, this one depends only on the stored completed
                    // count, not on the completed list, which may not have been loaded yet.
                    botones.AddComponentParameter(44, "Visible", cantidadCompletados > 0);
                    botones.CloseComponent();
                }));
                columna.CloseComponent();
            }));
            fila.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds a single row holding one card per queue state, each coloured by a Radzen theme CSS
    /// variable.
    /// </summary>
    private void RenderContadores(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenRow>(0);
        builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(fila =>
        {
            // Each card gets its own sequence (2 to 5), which RenderTarjetaContador uses for a
            // region, so all four calls to one helper keep distinct, stable positions in the tree.
            RenderTarjetaContador(fila, 2, L.T("colaSincronizacion.pendientes"), cantidadPendientes, "color: var(--rz-info)");
            RenderTarjetaContador(fila, 3, L.T("colaSincronizacion.procesando"), cantidadProcesando, "color: var(--rz-warning)");
            RenderTarjetaContador(fila, 4, L.T("colaSincronizacion.completados"), cantidadCompletados, "color: var(--rz-success)");
            RenderTarjetaContador(fila, 5, L.T("colaSincronizacion.conError"), cantidadErrores, "color: var(--rz-danger)");
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Static because it needs no instance state; title, count and style are captured by the nested
    /// fragments. Size 3 on a 12-column Radzen row makes the four cards fill one row.
    /// </summary>
    private static void RenderTarjetaContador(RenderTreeBuilder builder, int secuencia, string titulo, int cantidad, string estilo)
    {
        builder.OpenRegion(secuencia);
        builder.OpenComponent<RadzenColumn>(0);
        builder.AddComponentParameter(1, "Size", 3);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(columna =>
        {
            columna.OpenComponent<RadzenCard>(3);
            columna.AddComponentParameter(4, "ChildContent", (RenderFragment)(tarjeta =>
            {
                tarjeta.OpenComponent<RadzenStack>(5);
                tarjeta.AddComponentParameter(6, "AlignItems", AlignItems.Center);
                tarjeta.AddComponentParameter(7, "ChildContent", (RenderFragment)(pila =>
                {
                    pila.OpenComponent<RadzenText>(8);
                    pila.AddComponentParameter(9, "Text", titulo);
                    pila.AddComponentParameter(10, "TextStyle", TextStyle.Caption);
                    pila.CloseComponent();

                    pila.OpenComponent<RadzenText>(11);
                    pila.AddComponentParameter(12, "Text", cantidad.ToString());
                    pila.AddComponentParameter(13, "TextStyle", TextStyle.H4);
                    pila.AddComponentParameter(14, "Style", estilo);
                    pila.CloseComponent();
                }));
                tarjeta.CloseComponent();
            }));
            columna.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Binds the tab index two ways and also hooks Change, which triggers the data load for the new
    /// tab.
    /// </summary>
    private void RenderPestanas(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenTabs>(0);
        // Change runs TabChange, which fetches the newly selected tab's list; SelectedIndexChanged
        // below only stores the index.
        builder.AddComponentParameter(1, "Change", EventCallback.Factory.Create<int>(this, TabChange));
        builder.AddComponentParameter(2, "SelectedIndex", tabIndex);
        // Keeps tabIndex in sync with the tabs component so re-renders pass back the same
        // SelectedIndex instead of resetting the selection.
        builder.AddComponentParameter(3, "SelectedIndexChanged", EventCallback.Factory.Create<int>(this, new Action<int>(value => tabIndex = value)));
        builder.AddComponentParameter(4, "Tabs", (RenderFragment)(pestanas =>
        {
            pestanas.OpenComponent<RadzenTabsItem>(5);
            pestanas.AddComponentParameter(6, "Text", L.T("colaSincronizacion.pendientes"));
            // Each tab passes its own list, empty-state text, column builder and a setter that
            // stores the grid reference in the matching field.
            pestanas.AddComponentParameter(7, "ChildContent", (RenderFragment)(contenido =>
                RenderGrid(contenido, itemsPendientes, L.T("colaSincronizacion.sinPendientes"), ColumnasPendientes, grid => gridPendientes = grid)));
            pestanas.CloseComponent();

            pestanas.OpenComponent<RadzenTabsItem>(8);
            pestanas.AddComponentParameter(9, "Text", L.T("colaSincronizacion.conError"));
            pestanas.AddComponentParameter(10, "ChildContent", (RenderFragment)(contenido =>
                RenderGrid(contenido, itemsError, L.T("colaSincronizacion.sinErrores"), ColumnasErrores, grid => gridErrores = grid)));
            pestanas.CloseComponent();

            pestanas.OpenComponent<RadzenTabsItem>(11);
            pestanas.AddComponentParameter(12, "Text", L.T("colaSincronizacion.completados"));
            pestanas.AddComponentParameter(13, "ChildContent", (RenderFragment)(contenido =>
                RenderGrid(contenido, itemsCompletados, L.T("colaSincronizacion.sinCompletados"), ColumnasCompletados, grid => gridCompletados = grid)));
            pestanas.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Shared grid builder: sorting and paging are done by Radzen over the whole list already in
    /// memory, 20 rows per page. For example, 45 rows give pages of 20, 20 and 5.
    /// </summary>
    private void RenderGrid(RenderTreeBuilder builder, List<ColaSincronizacionSfDto> datos, string textoVacio, RenderFragment columnas, Action<RadzenDataGrid<ColaSincronizacionSfDto>> capturarReferencia)
    {
        builder.OpenComponent<RadzenDataGrid<ColaSincronizacionSfDto>>(0);
        builder.AddComponentParameter(1, "Data", datos);
        builder.AddComponentParameter(2, "AllowSorting", true);
        builder.AddComponentParameter(3, "AllowPaging", true);
        builder.AddComponentParameter(4, "PageSize", 20);
        builder.AddComponentParameter(5, "ShowPagingSummary", true);
        builder.AddComponentParameter(6, "EmptyText", textoVacio);
        builder.AddComponentParameter(7, "PagingSummaryFormat", L.T("colaSincronizacion.pagingSummary"));
        builder.AddComponentParameter(8, "Columns", columnas);
        // The reference arrives as an object and is cast to the typed grid before being handed to
        // the caller's setter.
        builder.AddComponentReferenceCapture(9, referencia => capturarReferencia((RadzenDataGrid<ColaSincronizacionSfDto>)referencia));
        builder.CloseComponent();
    }

    /// <summary>
    /// Pending-tab columns in display order; each passes its own sequence, which RenderColumna
    /// turns into a region.
    /// </summary>
    private void ColumnasPendientes(RenderTreeBuilder builder)
    {
        RenderColumna(builder, 0, "FechaCreacion", L.T("colaSincronizacion.fecha"), "150px", FormatoFecha);
        RenderColumna(builder, 1, "ArticuloNombre", L.T("colaSincronizacion.articulo"));
        RenderColumna(builder, 2, "IdSf", "ID SF", "140px");
        RenderColumnaTipo(builder, 3);
        // "{0:N2}" shows two decimals with group separators from the current culture; for example
        // 1234.5 becomes "1,234.50" under en-US.
        RenderColumna(builder, 4, "ValorNuevo", L.T("colaSincronizacion.valor"), "120px", "{0:N2}", TextAlign.End);
        RenderColumna(builder, 5, "Intentos", L.T("colaSincronizacion.intentos"), "80px", alineacion: TextAlign.Center);
        RenderColumnaEliminar(builder, 6);
    }

    /// <summary>
    /// Same columns as the pending tab, plus the error message and a column with per-row retry and
    /// delete buttons.
    /// </summary>
    private void ColumnasErrores(RenderTreeBuilder builder)
    {
        RenderColumna(builder, 0, "FechaCreacion", L.T("colaSincronizacion.fecha"), "150px", FormatoFecha);
        RenderColumna(builder, 1, "ArticuloNombre", L.T("colaSincronizacion.articulo"));
        RenderColumna(builder, 2, "IdSf", "ID SF", "140px");
        RenderColumnaTipo(builder, 3);
        RenderColumna(builder, 4, "ValorNuevo", L.T("colaSincronizacion.valor"), "120px", "{0:N2}", TextAlign.End);
        RenderColumna(builder, 5, "Intentos", L.T("colaSincronizacion.intentos"), "80px", alineacion: TextAlign.Center);
        RenderColumna(builder, 6, "MensajeError", L.T("colaSincronizacion.error"));
        RenderColumnaAccionesError(builder, 7);
    }

    /// <summary>
    /// The completed tab adds the processed date and leaves out the attempts count, since these
    /// rows are finished.
    /// </summary>
    private void ColumnasCompletados(RenderTreeBuilder builder)
    {
        RenderColumna(builder, 0, "FechaCreacion", L.T("colaSincronizacion.creado"), "150px", FormatoFecha);
        RenderColumna(builder, 1, "FechaProcesado", L.T("colaSincronizacion.procesado"), "150px", FormatoFecha);
        RenderColumna(builder, 2, "ArticuloNombre", L.T("colaSincronizacion.articulo"));
        RenderColumna(builder, 3, "IdSf", "ID SF", "140px");
        RenderColumnaTipo(builder, 4);
        RenderColumna(builder, 5, "ValorNuevo", L.T("colaSincronizacion.valor"), "120px", "{0:N2}", TextAlign.End);
        RenderColumnaEliminar(builder, 6);
    }

    /// <summary>
    /// Builds one bound column. The optional parameters are only emitted when given, so omitted
    /// ones keep Radzen's defaults.
    /// </summary>
    private static void RenderColumna(RenderTreeBuilder builder, int secuencia, string propiedad, string titulo, string? ancho = null, string? formato = null, TextAlign? alineacion = null)
    {
        builder.OpenRegion(secuencia);
        builder.OpenComponent<RadzenDataGridColumn<ColaSincronizacionSfDto>>(0);
        builder.AddComponentParameter(1, "Property", propiedad);
        builder.AddComponentParameter(2, "Title", titulo);
        // Sequence numbers 3, 4 and 5 stay fixed even when a parameter is skipped. Blazor needs
        // each source position to keep one number for diffing, and skipping a frame is allowed.
        if (ancho != null)
            builder.AddComponentParameter(3, "Width", ancho);
        if (formato != null)
            builder.AddComponentParameter(4, "FormatString", formato);
        if (alineacion.HasValue)
            builder.AddComponentParameter(5, "TextAlign", alineacion.Value);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// The column stays bound to TipoCambio so sorting works, while the Template replaces the raw
    /// text with a badge.
    /// </summary>
    private void RenderColumnaTipo(RenderTreeBuilder builder, int secuencia)
    {
        builder.OpenRegion(secuencia);
        builder.OpenComponent<RadzenDataGridColumn<ColaSincronizacionSfDto>>(0);
        builder.AddComponentParameter(1, "Property", "TipoCambio");
        builder.AddComponentParameter(2, "Title", L.T("colaSincronizacion.tipo"));
        builder.AddComponentParameter(3, "Width", "100px");
        builder.AddComponentParameter(4, "Template", (RenderFragment<ColaSincronizacionSfDto>)(item => celda =>
        {
            // Exact, case-sensitive match. A null value, a lower-case "stock" or any other value
            // fall into the price branch and show the Primary badge.
            var esStock = item.TipoCambio == "STOCK";
            celda.OpenComponent<RadzenBadge>(5);
            celda.AddComponentParameter(6, "BadgeStyle", esStock ? BadgeStyle.Info : BadgeStyle.Primary);
            celda.AddComponentParameter(7, "Text", L.T(esStock ? "colaSincronizacion.stock" : "colaSincronizacion.precio"));
            celda.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Unbound action column with sorting turned off, since it has no Property to sort by.
    /// </summary>
    private void RenderColumnaEliminar(RenderTreeBuilder builder, int secuencia)
    {
        builder.OpenRegion(secuencia);
        builder.OpenComponent<RadzenDataGridColumn<ColaSincronizacionSfDto>>(0);
        builder.AddComponentParameter(1, "Width", "60px");
        builder.AddComponentParameter(2, "Sortable", false);
        // The template lambda runs once per row, so each button captures its own item and deletes
        // exactly that entry.
        builder.AddComponentParameter(3, "Template", (RenderFragment<ColaSincronizacionSfDto>)(item => celda =>
            RenderBotonAccion(celda, 4, "delete", ButtonStyle.Danger, () => EliminarItemClick(item), "Eliminar")));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// The error tab gets a horizontal pair of buttons per row: retry, then delete.
    /// </summary>
    private void RenderColumnaAccionesError(RenderTreeBuilder builder, int secuencia)
    {
        builder.OpenRegion(secuencia);
        builder.OpenComponent<RadzenDataGridColumn<ColaSincronizacionSfDto>>(0);
        builder.AddComponentParameter(1, "Width", "100px");
        builder.AddComponentParameter(2, "Sortable", false);
        builder.AddComponentParameter(3, "Template", (RenderFragment<ColaSincronizacionSfDto>)(item => celda =>
        {
            celda.OpenComponent<RadzenStack>(4);
            celda.AddComponentParameter(5, "Orientation", Orientation.Horizontal);
            celda.AddComponentParameter(6, "Gap", "0.25rem");
            celda.AddComponentParameter(7, "ChildContent", (RenderFragment)(acciones =>
            {
                RenderBotonAccion(acciones, 8, "replay", ButtonStyle.Light, () => ReintentarItemClick(item), "Reintentar");
                RenderBotonAccion(acciones, 9, "delete", ButtonStyle.Danger, () => EliminarItemClick(item), "Eliminar");
            }));
            celda.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Builds a small icon-only button. The region lets callers place several buttons with
    /// different sequences in one fragment.
    /// </summary>
    private void RenderBotonAccion(RenderTreeBuilder builder, int secuencia, string icono, ButtonStyle estilo, Func<Task> accion, string titulo)
    {
        builder.OpenRegion(secuencia);
        builder.OpenComponent<RadzenButton>(0);
        builder.AddComponentParameter(1, "Icon", icono);
        builder.AddComponentParameter(2, "ButtonStyle", estilo);
        builder.AddComponentParameter(3, "Size", ButtonSize.Small);
        // Passing this as receiver makes Blazor re-render the page after the async handler
        // finishes, on top of the StateHasChanged calls inside CargarDatos.
        builder.AddComponentParameter(4, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, accion));
        // The tooltip text is passed as a lowercase "title" attribute and uses a literal string,
        // not an L.T key.
        builder.AddComponentParameter(5, "title", titulo);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// L.InitializeAsync is awaited first so that any L.T calls made while loading and notifying
    /// come after it has completed.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await L.InitializeAsync();
        await CargarDatos();
    }

    /// <summary>
    /// Full reload: counters first, then the selected tab's list, with a busy flag around both.
    /// </summary>
    private async Task CargarDatos()
    {
        isLoading = true;
        // Renders immediately so the refresh button shows as busy before the first network await.
        StateHasChanged();

        try
        {
            var contadores = await DataService.GetAsync<ContadoresDto>("api/cola-sincronizacion-sf/contadores");
            // A null response leaves the previous counts unchanged instead of zeroing them.
            if (contadores != null)
            {
                cantidadPendientes = contadores.Pendientes;
                cantidadProcesando = contadores.Procesando;
                cantidadCompletados = contadores.Completados;
                cantidadErrores = contadores.Errores;
            }

            // Only the selected tab's list is fetched; lists for other tabs are loaded when the
            // user switches to them.
            await CargarTabActual();
        }
        catch (Exception)
        {
            // A failure in either request ends up here with one generic message. Counts assigned
            // before a failing list request stay updated.
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("colaSincronizacion.errorCargarDatos")
            });
        }
        finally
        {
            // Runs on both success and failure, so the busy state always clears and the page
            // re-renders.
            isLoading = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Picks the endpoint query from tabIndex. Any value other than 0, 1 or 2 fetches nothing and
    /// leaves all lists as they are.
    /// </summary>
    private async Task CargarTabActual()
    {
        switch (tabIndex)
        {
            case 0: // Pendientes
                // The pending tab asks for two states at once, so entries currently being
                // processed also appear under "pendientes".
                var pendientes = await DataService.GetAsync<List<ColaSincronizacionSfDto>>("api/cola-sincronizacion-sf?estado=PENDIENTE,PROCESANDO");
                // A null response becomes an empty list, so the grid shows its EmptyText instead
                // of holding null data.
                itemsPendientes = pendientes ?? new List<ColaSincronizacionSfDto>();
                break;
            case 1: // Errores
                var errores = await DataService.GetAsync<List<ColaSincronizacionSfDto>>("api/cola-sincronizacion-sf?estado=ERROR");
                itemsError = errores ?? new List<ColaSincronizacionSfDto>();
                break;
            case 2: // Completados
                var completados = await DataService.GetAsync<List<ColaSincronizacionSfDto>>("api/cola-sincronizacion-sf?estado=COMPLETADO");
                itemsCompletados = completados ?? new List<ColaSincronizacionSfDto>();
                break;
        }
    }

    /// <summary>
    /// Sets tabIndex itself before loading, so the fetch does not depend on whether
    /// SelectedIndexChanged has already run. It has its own catch because it does not go through
    /// CargarDatos, and it does not toggle isLoading.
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
        // Re-renders so the fetched list reaches its grid; this also runs after a failed load.
        StateHasChanged();
    }

    /// <summary>
    /// Wired to the refresh button: reloads counters plus the current tab.
    /// </summary>
    private async Task RecargarClick()
    {
        await CargarDatos();
    }

    /// <summary>
    /// Retries one entry without asking for confirmation. Only a response whose Success is true
    /// shows the success notice and reloads.
    /// </summary>
    private async Task ReintentarItemClick(ColaSincronizacionSfDto item)
    {
        try
        {
            // The decimal Id is cast to long: a fractional part is dropped (42.0m becomes 42), and
            // a value out of the long range throws OverflowException, which the catch below turns
            // into the retry error notice.
            var request = new { Id = (long)item.Id };
            var response = await DataService.PostAsync<ApiResponse>("api/cola-sincronizacion-sf/reintentar", request);
            
            // A null response or Success false passes through silently, with no message and no
            // reload.
            if (response?.Success == true)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Success,
                    Summary = L.T("colaSincronizacion.reintentando"),
                    Detail = L.T("colaSincronizacion.itemAgregadoCola"),
                    Duration = 3000
                });
                // Reloading refreshes both the counters and the current tab's rows once the server
                // accepted the retry.
                await CargarDatos();
            }
        }
        catch (Exception)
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
    /// Asks for confirmation, then asks the server to retry every failed entry in one request.
    /// </summary>
    private async Task ReintentarErroresClick()
    {
        var confirmar = await DialogService.Confirm(
            L.T("colaSincronizacion.confirmarReintentarTodos"),
            L.T("colaSincronizacion.confirmar"),
            new ConfirmOptions { OkButtonText = L.T("colaSincronizacion.si"), CancelButtonText = L.T("colaSincronizacion.no") });

        // Confirm yields a nullable bool; comparing with true treats a dismissed dialog (null) the
        // same as "no".
        if (confirmar == true)
        {
            try
            {
                // This endpoint takes no body, so null is posted.
                var response = await DataService.PostAsync<ApiResponse>("api/cola-sincronizacion-sf/reintentar-todos", null);
                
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
            catch (Exception)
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
    /// Deletes all completed entries in one request after confirmation, then reloads on success.
    /// </summary>
    private async Task LimpiarCompletadosClick()
    {
        var confirmar = await DialogService.Confirm(
            L.T("colaSincronizacion.confirmarEliminarCompletados"),
            L.T("colaSincronizacion.confirmar"),
            new ConfirmOptions { OkButtonText = L.T("colaSincronizacion.si"), CancelButtonText = L.T("colaSincronizacion.no") });

        if (confirmar == true)
        {
            try
            {
                // DeleteAsync reports success as a bool; false leads to no message and no reload,
                // and only an exception shows the error notice.
                var success = await DataService.DeleteAsync("api/cola-sincronizacion-sf/completados");
                
                if (success)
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
            catch (Exception)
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
    /// Used by the pending, error and completed grids alike. It confirms, deletes by Id and reloads
    /// the counters and the current tab.
    /// </summary>
    private async Task EliminarItemClick(ColaSincronizacionSfDto item)
    {
        // string.Format puts the article name into the localized template's placeholder; a null
        // ArticuloNombre is inserted as an empty string.
        var confirmar = await DialogService.Confirm(
            string.Format(L.T("colaSincronizacion.confirmarEliminarItem"), item.ArticuloNombre),
            L.T("colaSincronizacion.confirmarEliminacion"),
            new ConfirmOptions { OkButtonText = L.T("colaSincronizacion.si"), CancelButtonText = L.T("colaSincronizacion.no") });

        if (confirmar == true)
        {
            try
            {
                // Same decimal-to-long cast as in the retry request; an overflow is caught below
                // and shown as the delete error notice.
                var success = await DataService.DeleteAsync($"api/cola-sincronizacion-sf/{(long)item.Id}");
                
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
            catch (Exception)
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

    // Clase para recibir el DTO desde la API
    public class ColaSincronizacionSfDto
    {
        /// <summary>
        /// Kept as decimal to match the API payload; request code casts it to long before sending.
        /// </summary>
        public decimal Id { get; set; }
        public decimal IdArticulo { get; set; }
        public string? ArticuloNombre { get; set; }
        public string IdSf { get; set; } = null!;
        /// <summary>
        /// Only the value "STOCK" selects the stock badge; every other value, including null, is
        /// shown as a price change.
        /// </summary>
        public string? TipoCambio { get; set; }
        /// <summary>
        /// Nullable; formatted with N2 in the grids.
        /// </summary>
        public decimal? ValorNuevo { get; set; }
        public DateTime FechaCreacion { get; set; }
        /// <summary>
        /// Nullable; shown only in the completed grid.
        /// </summary>
        public DateTime? FechaProcesado { get; set; }
        public string? Estado { get; set; }
        /// <summary>
        /// Displayed only in the error tab's grid.
        /// </summary>
        public string? MensajeError { get; set; }
        /// <summary>
        /// Shown in the pending and error grids, centred.
        /// </summary>
        public int Intentos { get; set; }
    }

    // Clase para recibir los contadores desde la API
    public class ContadoresDto
    {
        /// <summary>
        /// Each value is copied one-to-one into the matching cantidad field in CargarDatos.
        /// </summary>
        public int Pendientes { get; set; }
        public int Procesando { get; set; }
        public int Completados { get; set; }
        public int Errores { get; set; }
    }
}
