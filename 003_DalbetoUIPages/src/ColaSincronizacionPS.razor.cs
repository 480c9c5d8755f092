/*
 * Renders, in C# rather than Razor markup, an admin page for the entries served by the
 * "api/cola-sincronizacion-ps" endpoints. The page has a header with refresh and bulk-action
 * buttons, four counter cards and three tabbed grids. On initialization the localization service
 * is prepared first, then CargarDatos fetches the counters plus only the list behind the selected
 * tab; changing tab fetches that tab's list on demand. Every action that changes data (retry one,
 * retry all errors, delete one, purge completed) calls the API and, only on a successful result,
 * runs CargarDatos again so counters and the visible list refresh together. The private fields are
 * the state shared between the loaders and the render methods: counters drive button visibility
 * and card numbers, the lists feed the grids, and tabIndex decides which list gets fetched.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages;

[Route("/cola-sincronizacion-ps")]
public class ColaSincronizacionPS : ComponentBase
{
    /// <summary>
    /// Composite format string handed to the date columns as FormatString: day/month/year followed
    /// by 24-hour hour and minutes.
    /// </summary>
    private const string FormatoFecha = "{0:dd/MM/yyyy HH:mm}";

    /// <summary>
    /// Source of every visible text through T(key); InitializeAsync is awaited in
    /// OnInitializedAsync before any data is loaded.
    /// </summary>
    [Inject] private ILocalizationService L { get; set; } = null!;
    [Inject] private IGlobalStateService GlobalState { get; set; } = null!;
    [Inject] private NotificationService NotificationService { get; set; } = null!;
    [Inject] private DialogService DialogService { get; set; } = null!;
    [Inject] private NavigationManager NavigationManager { get; set; } = null!;
    [Inject] private IDataService DataService { get; set; } = null!;

    /// <summary>
    /// True while CargarDatos runs; it is bound to the refresh button's IsBusy so the button shows
    /// progress during a reload.
    /// </summary>
    private bool isLoading;
    /// <summary>
    /// Selected tab: 0 is pending, 1 is errors, 2 is completed. This numbering must match both the
    /// order of the RenderTab calls and the cases in CargarTabActual.
    /// </summary>
    private int tabIndex = 0;
    /// <summary>
    /// The four counters come only from the contadores endpoint, not from the list sizes, so they
    /// can be shown even for tabs whose list was never loaded.
    /// </summary>
    private int cantidadPendientes = 0;
    private int cantidadProcesando = 0;
    private int cantidadCompletados = 0;
    private int cantidadErrores = 0;

    /// <summary>
    /// Only the list behind the current tab is refreshed on each load; the other two keep whatever
    /// they last received, or stay empty until their tab is first opened.
    /// </summary>
    private List<ColaSincronizacionPsDto> itemsPendientes = new();
    private List<ColaSincronizacionPsDto> itemsError = new();
    private List<ColaSincronizacionPsDto> itemsCompletados = new();

    /// <summary>
    /// Assigned through the reference-capture callbacks passed to RenderTab, so each grid field
    /// points at the component instance rendered for its tab.
    /// </summary>
    private RadzenDataGrid<ColaSincronizacionPsDto>? gridPendientes;
    private RadzenDataGrid<ColaSincronizacionPsDto>? gridErrores;
    private RadzenDataGrid<ColaSincronizacionPsDto>? gridCompletados;

    /// <summary>
    /// Emits the page title, then a stack holding the header, the counter row and the tabs, in that
    /// order. Each nested RenderFragment gets its own builder, which is why sequence numbers
    /// restart at 0 inside every lambda.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titulo => titulo.AddContent(0, L.T("colaSincronizacion.tituloPS"))));
        builder.CloseComponent();

        builder.OpenComponent<RadzenStack>(2);
        builder.AddComponentParameter(3, "Gap", "1rem");
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(pagina =>
        {
            RenderCabecera(pagina);
            RenderContadores(pagina);
            RenderTabs(pagina);
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds a two-column row: the logo and title on the left, and the action buttons
    /// right-aligned on the right.
    /// </summary>
    private void RenderCabecera(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenRow>(0);
        builder.AddComponentParameter(1, "AlignItems", AlignItems.Center);
        builder.AddComponentParameter(2, "JustifyContent", JustifyContent.SpaceBetween);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(fila =>
        {
            fila.OpenComponent<RadzenColumn>(0);
            fila.AddAttribute(1, "ChildContent", (RenderFragment)(columna =>
            {
                columna.OpenComponent<RadzenStack>(0);
                columna.AddComponentParameter(1, "Orientation", Orientation.Horizontal);
                columna.AddComponentParameter(2, "AlignItems", AlignItems.Center);
                columna.AddComponentParameter(3, "Gap", "0.5rem");
                columna.AddAttribute(4, "ChildContent", (RenderFragment)(pila =>
                {
                    pila.OpenComponent<RadzenImage>(0);
                    pila.AddComponentParameter(1, "Path", "images/prestashop-logo.png");
                    pila.AddComponentParameter(2, "Style", "height: 24px");
                    // If the image file cannot be loaded, this inline handler hides the element
                    // instead of showing a broken image beside the title.
                    pila.AddComponentParameter(3, "onerror", "this.style.display='none'");
                    pila.CloseComponent();

                    pila.OpenComponent<RadzenText>(4);
                    pila.AddComponentParameter(5, "Text", L.T("colaSincronizacion.titulo"));
                    pila.AddComponentParameter(6, "TextStyle", TextStyle.H5);
                    pila.AddComponentParameter(7, "Style", "margin: 0");
                    pila.CloseComponent();
                }));
                columna.CloseComponent();
            }));
            fila.CloseComponent();

            fila.OpenComponent<RadzenColumn>(2);
            fila.AddComponentParameter(3, "Style", "text-align: right");
            fila.AddAttribute(4, "ChildContent", (RenderFragment)(columna =>
            {
                columna.OpenComponent<RadzenStack>(0);
                columna.AddComponentParameter(1, "Orientation", Orientation.Horizontal);
                columna.AddComponentParameter(2, "Gap", "0.5rem");
                columna.AddComponentParameter(3, "JustifyContent", JustifyContent.End);
                columna.AddAttribute(4, "ChildContent", (RenderFragment)(pila =>
                {
                    pila.OpenComponent<RadzenButton>(0);
                    pila.AddComponentParameter(1, "Text", L.T("colaSincronizacion.actualizar"));
                    pila.AddComponentParameter(2, "Icon", "refresh");
                    pila.AddComponentParameter(3, "ButtonStyle", ButtonStyle.Light);
                    // EventCallback created with this as receiver, so the component re-renders
                    // after RecargarClick completes.
                    pila.AddComponentParameter(4, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, RecargarClick));
                    // Reflects isLoading at render time; CargarDatos calls StateHasChanged after
                    // changing the flag so the busy state appears and clears.
                    pila.AddComponentParameter(5, "IsBusy", isLoading);
                    pila.CloseComponent();

                    pila.OpenComponent<RadzenButton>(6);
                    pila.AddComponentParameter(7, "Text", L.T("colaSincronizacion.reintentarConError"));
                    pila.AddComponentParameter(8, "Icon", "replay");
                    pila.AddComponentParameter(9, "ButtonStyle", ButtonStyle.Warning);
                    pila.AddComponentParameter(10, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, ReintentarErroresClick));
                    // Visibility depends on the error counter, not on itemsError, so the button
                    // appears even if the error tab has not been opened yet.
                    pila.AddComponentParameter(11, "Visible", cantidadErrores > 0);
                    pila.CloseComponent();

                    pila.OpenComponent<RadzenButton>(12);
                    pila.AddComponentParameter(13, "Text", L.T("colaSincronizacion.limpiarCompletados"));
                    pila.AddComponentParameter(14, "Icon", "delete_sweep");
                    pila.AddComponentParameter(15, "ButtonStyle", ButtonStyle.Danger);
                    pila.AddComponentParameter(16, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, LimpiarCompletadosClick));
                    // Shown only when the counters report at least one completed entry.
                    pila.AddComponentParameter(17, "Visible", cantidadCompletados > 0);
                    pila.CloseComponent();
                }));
                columna.CloseComponent();
            }));
            fila.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// One row with the four status cards in a fixed order: pending, processing, completed, error,
    /// each in its own theme colour.
    /// </summary>
    private void RenderContadores(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenRow>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(fila =>
        {
            RenderContador(fila, "colaSincronizacion.pendientes", cantidadPendientes, "color: var(--rz-info)");
            RenderContador(fila, "colaSincronizacion.procesando", cantidadProcesando, "color: var(--rz-warning)");
            RenderContador(fila, "colaSincronizacion.completados", cantidadCompletados, "color: var(--rz-success)");
            RenderContador(fila, "colaSincronizacion.conError", cantidadErrores, "color: var(--rz-danger)");
        }));
        builder.CloseComponent();
    }

    private void RenderContador(RenderTreeBuilder builder, string clave, int cantidad, string estilo)
    {
        builder.OpenComponent<RadzenColumn>(0);
        // Size 3 in the 12-column Radzen grid, so the four cards (4 × 3 = 12) fill exactly one
        // row.
        builder.AddComponentParameter(1, "Size", (int?)3);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(columna =>
        {
            columna.OpenComponent<RadzenCard>(0);
            columna.AddAttribute(1, "ChildContent", (RenderFragment)(tarjeta =>
            {
                tarjeta.OpenComponent<RadzenStack>(0);
                tarjeta.AddComponentParameter(1, "AlignItems", AlignItems.Center);
                tarjeta.AddAttribute(2, "ChildContent", (RenderFragment)(pila =>
                {
                    pila.OpenComponent<RadzenText>(0);
                    pila.AddComponentParameter(1, "Text", L.T(clave));
                    pila.AddComponentParameter(2, "TextStyle", TextStyle.Caption);
                    pila.CloseComponent();

                    pila.OpenComponent<RadzenText>(3);
                    // The count is rendered as plain text with culture-default formatting, e.g. 0
                    // when the endpoint reported nothing.
                    pila.AddComponentParameter(4, "Text", cantidad.ToString());
                    pila.AddComponentParameter(5, "TextStyle", TextStyle.H4);
                    pila.AddComponentParameter(6, "Style", estilo);
                    pila.CloseComponent();
                }));
                tarjeta.CloseComponent();
            }));
            columna.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderTabs(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenTabs>(0);
        // Change invokes TabChange, which stores the new index and loads that tab's list;
        // SelectedIndexChanged keeps tabIndex bound in the same way.
        builder.AddComponentParameter(1, "Change", EventCallback.Factory.Create<int>(this, TabChange));
        builder.AddComponentParameter(2, "SelectedIndex", tabIndex);
        builder.AddComponentParameter(3, "SelectedIndexChanged", EventCallback.Factory.Create<int>(this, (int valor) => tabIndex = valor));
        builder.AddAttribute(4, "Tabs", (RenderFragment)(tabs =>
        {
            // The call order defines the tab indexes 0, 1 and 2 that CargarTabActual switches on.
            // The column methods are passed as method groups, which convert to RenderFragment
            // because they take a RenderTreeBuilder.
            RenderTab(tabs, "colaSincronizacion.pendientes", itemsPendientes, "colaSincronizacion.sinPendientes",
                RenderColumnasPendientes, grid => gridPendientes = grid);
            RenderTab(tabs, "colaSincronizacion.conError", itemsError, "colaSincronizacion.sinErrores",
                RenderColumnasErrores, grid => gridErrores = grid);
            RenderTab(tabs, "colaSincronizacion.completados", itemsCompletados, "colaSincronizacion.sinCompletados",
                RenderColumnasCompletados, grid => gridCompletados = grid);
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders one tab containing a sortable, paged grid over datos. The key arguments are
    /// localization keys for the tab caption and for the empty-grid text.
    /// </summary>
    private void RenderTab(RenderTreeBuilder builder, string clave, List<ColaSincronizacionPsDto> datos, string claveVacio,
        RenderFragment columnas, Action<RadzenDataGrid<ColaSincronizacionPsDto>> asignarGrid)
    {
        builder.OpenComponent<RadzenTabsItem>(0);
        builder.AddComponentParameter(1, "Text", L.T(clave));
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(contenido =>
        {
            contenido.OpenComponent<RadzenDataGrid<ColaSincronizacionPsDto>>(0);
            // Gets the list reference that is current at render time. The loaders replace the list
            // objects rather than filling them, so the next render passes the new instance to the
            // grid.
            contenido.AddComponentParameter(1, "Data", datos);
            contenido.AddComponentParameter(2, "AllowSorting", true);
            contenido.AddComponentParameter(3, "AllowPaging", true);
            // Paging is done client-side over the loaded list, 20 rows per page.
            contenido.AddComponentParameter(4, "PageSize", 20);
            contenido.AddComponentParameter(5, "ShowPagingSummary", true);
            contenido.AddComponentParameter(6, "EmptyText", L.T(claveVacio));
            contenido.AddComponentParameter(7, "PagingSummaryFormat", L.T("colaSincronizacion.pagingSummary"));
            contenido.AddAttribute(8, "Columns", columnas);
            // The capture delivers an object, so it is cast to the concrete grid type before being
            // handed to the caller's setter.
            contenido.AddComponentReferenceCapture(9, referencia => asignarGrid((RadzenDataGrid<ColaSincronizacionPsDto>)referencia));
            contenido.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Columns for the pending tab; only the trash button is offered, inside a 60px column. The "ID
    /// PS" caption is a literal and is not localized.
    /// </summary>
    private void RenderColumnasPendientes(RenderTreeBuilder builder)
    {
        RenderColumna(builder, "FechaCreacion", L.T("colaSincronizacion.fecha"), "150px", FormatoFecha);
        RenderColumna(builder, "ArticuloNombre", L.T("colaSincronizacion.articulo"));
        RenderColumna(builder, "IdPs", "ID PS", "140px");
        RenderColumnaTipo(builder);
        // "{0:N2}" prints two decimals with group separators, e.g. 1234.5 becomes "1,234.50" under
        // an English culture.
        RenderColumna(builder, "ValorNuevo", L.T("colaSincronizacion.valor"), "120px", "{0:N2}", TextAlign.End);
        RenderColumna(builder, "Intentos", L.T("colaSincronizacion.intentos"), "80px", alineacion: TextAlign.Center);
        // The curried lambda item => acciones => … is the RenderFragment<T> form: for each row
        // item it returns a fragment that writes that row's buttons.
        RenderColumnaAcciones(builder, "60px", item => acciones => RenderBotonEliminar(acciones, item));
    }

    /// <summary>
    /// Same columns as the pending tab plus the error message, with a wider actions column that
    /// holds both a retry button and a delete button.
    /// </summary>
    private void RenderColumnasErrores(RenderTreeBuilder builder)
    {
        RenderColumna(builder, "FechaCreacion", L.T("colaSincronizacion.fecha"), "150px", FormatoFecha);
        RenderColumna(builder, "ArticuloNombre", L.T("colaSincronizacion.articulo"));
        RenderColumna(builder, "IdPs", "ID PS", "140px");
        RenderColumnaTipo(builder);
        RenderColumna(builder, "ValorNuevo", L.T("colaSincronizacion.valor"), "120px", "{0:N2}", TextAlign.End);
        RenderColumna(builder, "Intentos", L.T("colaSincronizacion.intentos"), "80px", alineacion: TextAlign.Center);
        RenderColumna(builder, "MensajeError", L.T("colaSincronizacion.error"));
        RenderColumnaAcciones(builder, "100px", item => acciones =>
        {
            acciones.OpenComponent<RadzenStack>(0);
            acciones.AddComponentParameter(1, "Orientation", Orientation.Horizontal);
            acciones.AddComponentParameter(2, "Gap", "0.25rem");
            acciones.AddAttribute(3, "ChildContent", (RenderFragment)(pila =>
            {
                // Retries only this row; the tooltip text "Reintentar" is a literal rather than a
                // localization key.
                RenderBoton(pila, "replay", ButtonStyle.Light, () => ReintentarItemClick(item), "Reintentar");
                RenderBotonEliminar(pila, item);
            }));
            acciones.CloseComponent();
        });
    }

    /// <summary>
    /// The completed tab adds the processed date and drops the attempts column; "creado" replaces
    /// "fecha" as the caption of the first column.
    /// </summary>
    private void RenderColumnasCompletados(RenderTreeBuilder builder)
    {
        RenderColumna(builder, "FechaCreacion", L.T("colaSincronizacion.creado"), "150px", FormatoFecha);
        RenderColumna(builder, "FechaProcesado", L.T("colaSincronizacion.procesado"), "150px", FormatoFecha);
        RenderColumna(builder, "ArticuloNombre", L.T("colaSincronizacion.articulo"));
        RenderColumna(builder, "IdPs", "ID PS", "140px");
        RenderColumnaTipo(builder);
        RenderColumna(builder, "ValorNuevo", L.T("colaSincronizacion.valor"), "120px", "{0:N2}", TextAlign.End);
        RenderColumnaAcciones(builder, "60px", item => acciones => RenderBotonEliminar(acciones, item));
    }

    /// <summary>
    /// Property must equal a property name of ColaSincronizacionPsDto exactly, since the grid binds
    /// by that string. Optional settings are left out when null so the grid's defaults apply. Each
    /// parameter keeps a fixed sequence number even when others are skipped, as Blazor's diffing
    /// requires.
    /// </summary>
    private static void RenderColumna(RenderTreeBuilder builder, string propiedad, string titulo,
        string? ancho = null, string? formato = null, TextAlign? alineacion = null)
    {
        builder.OpenComponent<RadzenDataGridColumn<ColaSincronizacionPsDto>>(0);
        builder.AddComponentParameter(1, "Property", propiedad);
        builder.AddComponentParameter(2, "Title", titulo);
        if (ancho != null)
        {
            builder.AddComponentParameter(3, "Width", ancho);
        }
        if (formato != null)
        {
            builder.AddComponentParameter(4, "FormatString", formato);
        }
        if (alineacion != null)
        {
            builder.AddComponentParameter(5, "TextAlign", alineacion.Value);
        }
        builder.CloseComponent();
    }

    /// <summary>
    /// The type column uses a template instead of the raw value. It is still bound to TipoCambio,
    /// so sorting works on the underlying string.
    /// </summary>
    private void RenderColumnaTipo(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenDataGridColumn<ColaSincronizacionPsDto>>(0);
        builder.AddComponentParameter(1, "Property", "TipoCambio");
        builder.AddComponentParameter(2, "Title", L.T("colaSincronizacion.tipo"));
        builder.AddComponentParameter(3, "Width", "100px");
        builder.AddAttribute(4, "Template", (RenderFragment<ColaSincronizacionPsDto>)(item => celda =>
        {
            // Plain == comparison: only the exact, case-sensitive value "STOCK" gets the info
            // badge; any other value, including null, falls into the price badge.
            if (item.TipoCambio == "STOCK")
            {
                celda.OpenComponent<RadzenBadge>(0);
                celda.AddComponentParameter(1, "BadgeStyle", BadgeStyle.Info);
                celda.AddComponentParameter(2, "Text", L.T("colaSincronizacion.stock"));
                celda.CloseComponent();
            }
            else
            {
                // The else branch uses its own sequence numbers (3–5) so the two alternative
                // badges never share sequence positions.
                celda.OpenComponent<RadzenBadge>(3);
                celda.AddComponentParameter(4, "BadgeStyle", BadgeStyle.Primary);
                celda.AddComponentParameter(5, "Text", L.T("colaSincronizacion.precio"));
                celda.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Creates a column with no bound Property, so sorting is disabled explicitly; plantilla
    /// supplies the per-row content.
    /// </summary>
    private static void RenderColumnaAcciones(RenderTreeBuilder builder, string ancho, RenderFragment<ColaSincronizacionPsDto> plantilla)
    {
        builder.OpenComponent<RadzenDataGridColumn<ColaSincronizacionPsDto>>(0);
        builder.AddComponentParameter(1, "Width", ancho);
        builder.AddComponentParameter(2, "Sortable", false);
        builder.AddAttribute(3, "Template", plantilla);
        builder.CloseComponent();
    }

    /// <summary>
    /// Shared by all three tabs; the confirmation and deletion logic lives in EliminarItemClick.
    /// </summary>
    private void RenderBotonEliminar(RenderTreeBuilder builder, ColaSincronizacionPsDto item)
    {
        RenderBoton(builder, "delete", ButtonStyle.Danger, () => EliminarItemClick(item), "Eliminar");
    }

    /// <summary>
    /// Small icon-only button; titulo goes into the lowercase "title" parameter as the hover text,
    /// and accion runs on click with this component as the callback receiver.
    /// </summary>
    private void RenderBoton(RenderTreeBuilder builder, string icono, ButtonStyle estilo, Func<Task> accion, string titulo)
    {
        builder.OpenComponent<RadzenButton>(0);
        builder.AddComponentParameter(1, "Icon", icono);
        builder.AddComponentParameter(2, "ButtonStyle", estilo);
        builder.AddComponentParameter(3, "Size", ButtonSize.Small);
        builder.AddComponentParameter(4, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, accion));
        builder.AddComponentParameter(5, "title", titulo);
        builder.CloseComponent();
    }

    /// <summary>
    /// Localization is initialized before loading so that the notification texts produced by
    /// CargarDatos can be resolved.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await L.InitializeAsync();
        await CargarDatos();
    }

    /// <summary>
    /// Sets the busy flag and renders it immediately, then loads the counters followed by the
    /// current tab. Any exception from either call produces one generic error notification. The
    /// finally block always clears the flag and re-renders, even after a failure.
    /// </summary>
    private async Task CargarDatos()
    {
        isLoading = true;
        StateHasChanged();

        try
        {
            // Cargar contadores
            var contadores = await DataService.GetAsync<ContadoresDto>("api/cola-sincronizacion-ps/contadores");
            // A null response leaves all four counters at their previous values instead of zeroing
            // them. If the counters succeed but the tab load then throws, the new counters remain
            // alongside the old list.
            if (contadores != null)
            {
                cantidadPendientes = contadores.Pendientes;
                cantidadProcesando = contadores.Procesando;
                cantidadCompletados = contadores.Completados;
                cantidadErrores = contadores.Errores;
            }

            // Cargar datos según el tab actual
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
        finally
        {
            isLoading = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Fetches only the list for tabIndex and has no error handling of its own; CargarDatos and
    /// TabChange catch its exceptions. An index outside 0–2 fetches nothing.
    /// </summary>
    private async Task CargarTabActual()
    {
        switch (tabIndex)
        {
            case 0: // Pendientes
                // The pending tab asks for both PENDIENTE and PROCESANDO, so entries being
                // processed appear here even though the cards count them separately.
                var pendientes = await DataService.GetAsync<List<ColaSincronizacionPsDto>>(
                    "api/cola-sincronizacion-ps?estado=PENDIENTE,PROCESANDO");
                // A null response becomes an empty list, so the grid shows its empty text rather
                // than keeping stale rows.
                itemsPendientes = pendientes ?? new List<ColaSincronizacionPsDto>();
                break;

            case 1: // Con Error
                var errores = await DataService.GetAsync<List<ColaSincronizacionPsDto>>(
                    "api/cola-sincronizacion-ps?estado=ERROR");
                itemsError = errores ?? new List<ColaSincronizacionPsDto>();
                break;

            case 2: // Completados
                var completados = await DataService.GetAsync<List<ColaSincronizacionPsDto>>(
                    "api/cola-sincronizacion-ps?estado=COMPLETADO");
                itemsCompletados = completados ?? new List<ColaSincronizacionPsDto>();
                break;
        }
    }

    /// <summary>
    /// Reloads only the selected tab's list, not the counters, and does not set isLoading.
    /// StateHasChanged runs after both success and failure.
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
        StateHasChanged();
    }

    private async Task RecargarClick()
    {
        await CargarDatos();
    }

    /// <summary>
    /// Posts the row id, cast from decimal to long, to the single-retry endpoint. Only a response
    /// with Success == true shows the three-second success toast and triggers a full reload. A null
    /// or unsuccessful response does nothing visible, and an exception shows the retry error.
    /// </summary>
    private async Task ReintentarItemClick(ColaSincronizacionPsDto item)
    {
        try
        {
            var resultado = await DataService.PostAsync<ApiResponse>(
                "api/cola-sincronizacion-ps/reintentar", new { id = (long)item.Id });

            if (resultado?.Success == true)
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

    private async Task ReintentarErroresClick()
    {
        // Confirm returns a nullable bool; the == true check treats closing the dialog (null) the
        // same as pressing No.
        var confirmar = await DialogService.Confirm(
            L.T("colaSincronizacion.confirmarReintentarTodos"),
            L.T("colaSincronizacion.confirmar"),
            new ConfirmOptions
            {
                OkButtonText = L.T("colaSincronizacion.si"),
                CancelButtonText = L.T("colaSincronizacion.no")
            });

        if (confirmar == true)
        {
            try
            {
                var resultado = await DataService.PostAsync<ApiResponse>(
                    "api/cola-sincronizacion-ps/reintentar-todos", null);

                if (resultado?.Success == true)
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
    /// Asks for confirmation, then deletes all completed entries. DeleteAsync returns a bool, and
    /// false means no toast and no reload, just as with a declined dialog.
    /// </summary>
    private async Task LimpiarCompletadosClick()
    {
        var confirmar = await DialogService.Confirm(
            L.T("colaSincronizacion.confirmarEliminarCompletados"),
            L.T("colaSincronizacion.confirmar"),
            new ConfirmOptions
            {
                OkButtonText = L.T("colaSincronizacion.si"),
                CancelButtonText = L.T("colaSincronizacion.no")
            });

        if (confirmar == true)
        {
            try
            {
                var resultado = await DataService.DeleteAsync("api/cola-sincronizacion-ps/completados");

                if (resultado)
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
    /// Used by every tab. The localized confirmation template is filled through string.Format, with
    /// {0} replaced by the row's ArticuloNombre. After a true delete result the whole page reloads,
    /// so the counters drop as well.
    /// </summary>
    private async Task EliminarItemClick(ColaSincronizacionPsDto item)
    {
        var confirmar = await DialogService.Confirm(
            string.Format(L.T("colaSincronizacion.confirmarEliminarItem"), item.ArticuloNombre),
            L.T("colaSincronizacion.confirmarEliminacion"),
            new ConfirmOptions
            {
                OkButtonText = L.T("colaSincronizacion.si"),
                CancelButtonText = L.T("colaSincronizacion.no")
            });

        if (confirmar == true)
        {
            try
            {
                // The id is cast to long for the URL, so the route segment never carries a decimal
                // point.
                var resultado = await DataService.DeleteAsync($"api/cola-sincronizacion-ps/{(long)item.Id}");

                if (resultado)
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

    /// <summary>
    /// Row model for all three grids, nested in the page. The column Property strings refer to
    /// these property names. Estado holds the values used in the list queries (PENDIENTE,
    /// PROCESANDO, ERROR, COMPLETADO), and FechaProcesado and ValorNuevo may be null.
    /// </summary>
    public class ColaSincronizacionPsDto
    {
        public decimal Id { get; set; }
        public decimal IdArticulo { get; set; }
        public string ArticuloNombre { get; set; }
        public string IdPs { get; set; }
        public string TipoCambio { get; set; }
        public decimal? ValorNuevo { get; set; }
        public DateTime FechaCreacion { get; set; }
        public DateTime? FechaProcesado { get; set; }
        public string Estado { get; set; }
        public string MensajeError { get; set; }
        public int Intentos { get; set; }
    }

    /// <summary>
    /// Shape of the contadores response; each field feeds the counter of the same meaning in
    /// CargarDatos.
    /// </summary>
    public class ContadoresDto
    {
        public int Pendientes { get; set; }
        public int Procesando { get; set; }
        public int Completados { get; set; }
        public int Errores { get; set; }
    }
}
