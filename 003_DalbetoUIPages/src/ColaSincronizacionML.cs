/*
 * Renders an admin page for a synchronization queue whose entries carry an article, a change type,
 * a new value and a retry count, split into pending, error and completed states. BuildRenderTree
 * builds the whole UI by hand with RenderTreeBuilder: a header with action buttons, four counter
 * cards and three tabs, each tab holding a grid. The shared helpers wrap their output in regions
 * so each one can number its frames from zero. On load and after every successful action,
 * CargarDatos fetches the counters and then only the list for the tab in tabIndex, while a tab
 * switch fetches just that tab's list. Every action asks for confirmation through DialogService
 * where needed, calls an endpoint through DataService, reports the outcome with
 * NotificationService and reloads on success.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages
{
    /// <summary>
    /// Routable page component whose displayed values all live in the private fields below, so any
    /// change reaches the screen only through a re-render.
    /// </summary>
    [Route("/cola-sincronizacion-ml")]
    public class ColaSincronizacionML : ComponentBase
    {
        [Inject] private Microsoft.AspNetCore.Components.NavigationManager NavigationManager { get; set; } = default!;
        [Inject] private DialogService DialogService { get; set; } = default!;
        [Inject] private NotificationService NotificationService { get; set; } = default!;
        [Inject] private Dalbeto.UI.Services.IDataService DataService { get; set; } = default!;
        /// <summary>
        /// L supplies every visible string through T(key), and OnInitializedAsync awaits its
        /// InitializeAsync before the first data load.
        /// </summary>
        [Inject] private Dalbeto.UI.Services.ILocalizationService L { get; set; } = default!;
        [Inject] private Dalbeto.UI.Services.IGlobalStateService GlobalState { get; set; } = default!;

        // Estado
        private bool isLoading = false;
        /// <summary>
        /// Selected tab, where 0 is pending, 1 is error and 2 is completed; CargarTabActual reads
        /// it to choose which list to fetch, and the tabs component is bound to it in both
        /// directions.
        /// </summary>
        private int tabIndex = 0;

        // Contadores
        private int cantidadPendientes = 0;
        /// <summary>
        /// Totals for the four counter cards, copied from ContadoresDto in CargarDatos; they are
        /// separate from the list lengths, and the error and completed totals also decide whether
        /// the bulk retry and clean buttons are visible.
        /// </summary>
        private int cantidadProcesando = 0;
        private int cantidadCompletados = 0;
        private int cantidadErrores = 0;

        // Datos
        private List<ColaSincronizacionDto> itemsPendientes = new();
        /// <summary>
        /// Each list backs one tab's grid; CargarTabActual replaces only the active tab's list, so
        /// the other lists keep whatever they last held, which is empty until that tab is first
        /// loaded.
        /// </summary>
        private List<ColaSincronizacionDto> itemsError = new();
        private List<ColaSincronizacionDto> itemsCompletados = new();

        // Grids
        private RadzenDataGrid<ColaSincronizacionDto>? gridPendientes;
        /// <summary>
        /// Grid instances handed over by the reference capture in Grilla during rendering; they
        /// stay null until the grids have rendered once.
        /// </summary>
        private RadzenDataGrid<ColaSincronizacionDto>? gridErrores;
        private RadzenDataGrid<ColaSincronizacionDto>? gridCompletados;

        /// <summary>
        /// Top-level layout: the page title, then a vertical stack holding header, counters and
        /// tabs. Sequence numbers are fixed literals so the renderer can match frames between
        /// renders, and each nested fragment numbers from zero because it runs on its own builder.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, L.T("colaSincronizacion.tituloML"))));
            builder.CloseComponent();

            builder.OpenComponent<RadzenStack>(2);
            builder.AddAttribute(3, "Gap", "1rem");
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(content =>
            {
                content.AddContent(0, Encabezado);
                content.AddContent(1, Contadores);
                content.AddContent(2, Pestanas);
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Header row with the logo and title on the left and the action buttons on the right; the
        /// button states come from isLoading and the counts as they are at render time.
        /// </summary>
        private RenderFragment Encabezado => builder =>
        {
            builder.OpenComponent<RadzenRow>(0);
            builder.AddAttribute(1, "AlignItems", AlignItems.Center);
            builder.AddAttribute(2, "JustifyContent", JustifyContent.SpaceBetween);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenColumn>(0);
                row.AddAttribute(1, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenStack>(0);
                    column.AddAttribute(1, "Orientation", Orientation.Horizontal);
                    column.AddAttribute(2, "AlignItems", AlignItems.Center);
                    column.AddAttribute(3, "Gap", "0.5rem");
                    column.AddAttribute(4, "ChildContent", (RenderFragment)(stack =>
                    {
                        stack.OpenComponent<RadzenImage>(0);
                        stack.AddAttribute(1, "Path", "https://http2.mlstatic.com/frontend-assets/ml-web-navigation/ui-navigation/5.21.11/mercadolibre/logo__small.png");
                        stack.AddAttribute(2, "Style", "height: 24px");
                        stack.CloseComponent();

                        stack.OpenComponent<RadzenText>(3);
                        stack.AddAttribute(4, "Text", L.T("colaSincronizacion.titulo"));
                        stack.AddAttribute(5, "TextStyle", TextStyle.H5);
                        stack.AddAttribute(6, "Style", "margin: 0");
                        stack.CloseComponent();
                    }));
                    column.CloseComponent();
                }));
                row.CloseComponent();

                row.OpenComponent<RadzenColumn>(2);
                row.AddAttribute(3, "Style", "text-align: right");
                row.AddAttribute(4, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenStack>(0);
                    column.AddAttribute(1, "Orientation", Orientation.Horizontal);
                    column.AddAttribute(2, "Gap", "0.5rem");
                    column.AddAttribute(3, "JustifyContent", JustifyContent.End);
                    column.AddAttribute(4, "ChildContent", (RenderFragment)(stack =>
                    {
                        stack.OpenComponent<RadzenButton>(0);
                        stack.AddAttribute(1, "Text", L.T("colaSincronizacion.actualizar"));
                        stack.AddAttribute(2, "Icon", "refresh");
                        stack.AddAttribute(3, "ButtonStyle", ButtonStyle.Light);
                        // Refresh reloads the counters and the active tab, and IsBusy follows
                        // isLoading so the button shows busy while CargarDatos runs.
                        stack.AddAttribute(4, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, RecargarClick));
                        stack.AddAttribute(5, "IsBusy", isLoading);
                        stack.CloseComponent();

                        stack.OpenComponent<RadzenButton>(6);
                        stack.AddAttribute(7, "Text", L.T("colaSincronizacion.reintentarConError"));
                        stack.AddAttribute(8, "Icon", "replay");
                        stack.AddAttribute(9, "ButtonStyle", ButtonStyle.Info);
                        stack.AddAttribute(10, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, ReintentarErroresClick));
                        // Bulk retry is shown only when the counters report errors, so Errores 0
                        // hides it and 3 shows it.
                        stack.AddAttribute(11, "Visible", cantidadErrores > 0);
                        stack.CloseComponent();

                        stack.OpenComponent<RadzenButton>(12);
                        stack.AddAttribute(13, "Text", L.T("colaSincronizacion.limpiarCompletados"));
                        stack.AddAttribute(14, "Icon", "delete_sweep");
                        stack.AddAttribute(15, "ButtonStyle", ButtonStyle.Warning);
                        stack.AddAttribute(16, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, LimpiarCompletadosClick));
                        // Clearing completed entries is shown only when the completed counter is
                        // above zero.
                        stack.AddAttribute(17, "Visible", cantidadCompletados > 0);
                        stack.CloseComponent();
                    }));
                    column.CloseComponent();
                }));
                row.CloseComponent();
            }));
            builder.CloseComponent();
        };

        /// <summary>
        /// Counter row built from four TarjetaContador calls; the sequences 0 to 3 passed to each
        /// call keep the cards apart in the diff.
        /// </summary>
        private RenderFragment Contadores => builder =>
        {
            builder.OpenComponent<RadzenRow>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(row =>
            {
                TarjetaContador(row, 0, L.T("colaSincronizacion.pendientes"), cantidadPendientes, "color: var(--rz-info)");
                TarjetaContador(row, 1, L.T("colaSincronizacion.procesando"), cantidadProcesando, "color: var(--rz-warning)");
                TarjetaContador(row, 2, L.T("colaSincronizacion.completados"), cantidadCompletados, "color: var(--rz-success)");
                TarjetaContador(row, 3, L.T("colaSincronizacion.conError"), cantidadErrores, "color: var(--rz-danger)");
            }));
            builder.CloseComponent();
        };

        /// <summary>
        /// Emits one card with a caption and a large number inside a region, so its inner sequence
        /// numbers can start again at 0 without clashing with the caller's or with the other cards.
        /// Size 3 on the 12-column row lets four cards fill one row. The number comes from
        /// cantidad.ToString(), so 0 renders as "0", and estilo sets only the colour of that
        /// number.
        /// </summary>
        private static void TarjetaContador(RenderTreeBuilder builder, int sequence, string titulo, int cantidad, string estilo)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<RadzenColumn>(0);
            builder.AddAttribute(1, "Size", 3);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<RadzenCard>(0);
                column.AddAttribute(1, "ChildContent", (RenderFragment)(card =>
                {
                    card.OpenComponent<RadzenStack>(0);
                    card.AddAttribute(1, "AlignItems", AlignItems.Center);
                    card.AddAttribute(2, "ChildContent", (RenderFragment)(stack =>
                    {
                        stack.OpenComponent<RadzenText>(0);
                        stack.AddAttribute(1, "Text", titulo);
                        stack.AddAttribute(2, "TextStyle", TextStyle.Caption);
                        stack.CloseComponent();

                        stack.OpenComponent<RadzenText>(3);
                        stack.AddAttribute(4, "Text", cantidad.ToString());
                        stack.AddAttribute(5, "TextStyle", TextStyle.H4);
                        stack.AddAttribute(6, "Style", estilo);
                        stack.CloseComponent();
                    }));
                    card.CloseComponent();
                }));
                column.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Tab strip bound to tabIndex. SelectedIndexChanged only stores the new index, while
        /// Change runs TabChange, which stores it as well and loads that tab's data.
        /// </summary>
        private RenderFragment Pestanas => builder =>
        {
            builder.OpenComponent<RadzenTabs>(0);
            builder.AddAttribute(1, "Change", EventCallback.Factory.Create<int>(this, TabChange));
            builder.AddAttribute(2, "SelectedIndex", tabIndex);
            builder.AddAttribute(3, "SelectedIndexChanged", EventCallback.Factory.Create<int>(this, value => tabIndex = value));
            builder.AddAttribute(4, "Tabs", (RenderFragment)(tabs =>
            {
                // Each tab gets a grid over its own list, a localized empty text, a column set and
                // a callback that stores the grid instance in the matching field; the lists are
                // read from the fields each time this runs, so a newly assigned list is picked up
                // on the next render.
                Pestana(tabs, 0, L.T("colaSincronizacion.pendientes"),
                    Grilla(itemsPendientes, L.T("colaSincronizacion.sinPendientes"), ColumnasPendientes, grid => gridPendientes = grid));
                Pestana(tabs, 1, L.T("colaSincronizacion.conError"),
                    Grilla(itemsError, L.T("colaSincronizacion.sinErrores"), ColumnasErrores, grid => gridErrores = grid));
                Pestana(tabs, 2, L.T("colaSincronizacion.completados"),
                    Grilla(itemsCompletados, L.T("colaSincronizacion.sinCompletados"), ColumnasCompletados, grid => gridCompletados = grid));
            }));
            builder.CloseComponent();
        };

        /// <summary>
        /// Wraps one tab item in a region keyed by the caller's sequence, as TarjetaContador does,
        /// so the three tabs number their inner frames independently.
        /// </summary>
        private static void Pestana(RenderTreeBuilder builder, int sequence, string titulo, RenderFragment contenido)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<RadzenTabsItem>(0);
            builder.AddAttribute(1, "Text", titulo);
            builder.AddAttribute(2, "ChildContent", contenido);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Builds a sortable, paged grid over the list it receives. PageSize 20 means, for example,
        /// that 45 rows show as three pages of 20, 20 and 5, and the paging summary text is taken
        /// from localization.
        /// </summary>
        private RenderFragment Grilla(List<ColaSincronizacionDto> datos, string textoVacio, RenderFragment columnas, Action<RadzenDataGrid<ColaSincronizacionDto>> referencia) => builder =>
        {
            builder.OpenComponent<RadzenDataGrid<ColaSincronizacionDto>>(0);
            builder.AddAttribute(1, "Data", (IEnumerable<ColaSincronizacionDto>)datos);
            builder.AddAttribute(2, "AllowSorting", true);
            builder.AddAttribute(3, "AllowPaging", true);
            builder.AddAttribute(4, "PageSize", 20);
            builder.AddAttribute(5, "ShowPagingSummary", true);
            builder.AddAttribute(6, "EmptyText", textoVacio);
            builder.AddAttribute(7, "PagingSummaryFormat", L.T("colaSincronizacion.pagingSummary"));
            builder.AddAttribute(8, "Columns", columnas);
            // Reference capture passes the created grid to the caller's callback, which stores it
            // in gridPendientes, gridErrores or gridCompletados.
            builder.AddComponentReferenceCapture(9, value => referencia((RadzenDataGrid<ColaSincronizacionDto>)value));
            builder.CloseComponent();
        };

        /// <summary>
        /// Pending tab columns; the final column has no property or title, cannot be sorted and
        /// only hosts the delete button. The ID ML title is a literal, unlike the localized titles.
        /// </summary>
        private RenderFragment ColumnasPendientes => builder =>
        {
            // The date format gives two-digit day, two-digit month, four-digit year and 24-hour
            // time.
            Columna(builder, 0, "FechaCreacion", L.T("colaSincronizacion.fecha"), "150px", "{0:dd/MM/yyyy HH:mm}");
            Columna(builder, 1, "ArticuloNombre", L.T("colaSincronizacion.articulo"), null);
            Columna(builder, 2, "IdMl", "ID ML", "140px");
            Columna(builder, 3, "TipoCambio", L.T("colaSincronizacion.tipo"), "100px", template: TipoTemplate);
            // N2 shows two decimals with group separators, so 1234.5 appears as 1,234.50 under an
            // en-US culture.
            Columna(builder, 4, "ValorNuevo", L.T("colaSincronizacion.valor"), "120px", "{0:N2}", TextAlign.End);
            Columna(builder, 5, "Intentos", L.T("colaSincronizacion.intentos"), "80px", alineacion: TextAlign.Center);
            Columna(builder, 6, null, null, "60px", template: EliminarTemplate, ordenable: false);
        };

        /// <summary>
        /// Same columns as the pending tab plus MensajeError, and the action column is wider
        /// because it holds both a retry button and a delete button.
        /// </summary>
        private RenderFragment ColumnasErrores => builder =>
        {
            Columna(builder, 0, "FechaCreacion", L.T("colaSincronizacion.fecha"), "150px", "{0:dd/MM/yyyy HH:mm}");
            Columna(builder, 1, "ArticuloNombre", L.T("colaSincronizacion.articulo"), null);
            Columna(builder, 2, "IdMl", "ID ML", "140px");
            Columna(builder, 3, "TipoCambio", L.T("colaSincronizacion.tipo"), "100px", template: TipoTemplate);
            Columna(builder, 4, "ValorNuevo", L.T("colaSincronizacion.valor"), "120px", "{0:N2}", TextAlign.End);
            Columna(builder, 5, "Intentos", L.T("colaSincronizacion.intentos"), "80px", alineacion: TextAlign.Center);
            Columna(builder, 6, "MensajeError", L.T("colaSincronizacion.error"), null);
            Columna(builder, 7, null, null, "100px", template: AccionesErrorTemplate, ordenable: false);
        };

        /// <summary>
        /// Completed tab columns show both creation and processing times and leave out the retry
        /// count.
        /// </summary>
        private RenderFragment ColumnasCompletados => builder =>
        {
            Columna(builder, 0, "FechaCreacion", L.T("colaSincronizacion.creado"), "150px", "{0:dd/MM/yyyy HH:mm}");
            Columna(builder, 1, "FechaProcesado", L.T("colaSincronizacion.procesado"), "150px", "{0:dd/MM/yyyy HH:mm}");
            Columna(builder, 2, "ArticuloNombre", L.T("colaSincronizacion.articulo"), null);
            Columna(builder, 3, "IdMl", "ID ML", "140px");
            Columna(builder, 4, "TipoCambio", L.T("colaSincronizacion.tipo"), "100px", template: TipoTemplate);
            Columna(builder, 5, "ValorNuevo", L.T("colaSincronizacion.valor"), "120px", "{0:N2}", TextAlign.End);
            Columna(builder, 6, null, null, "60px", template: EliminarTemplate, ordenable: false);
        };

        /// <summary>
        /// Adds one grid column inside a region. Each optional attribute is written only when
        /// supplied, so omitted ones keep the column's own defaults. Every attribute keeps a fixed
        /// sequence number even when earlier ones are skipped, which keeps frames aligned across
        /// renders. Sortable is written only to turn sorting off. propiedad must match a
        /// ColaSincronizacionDto property name, because the grid binds the column by that name.
        /// </summary>
        private static void Columna(RenderTreeBuilder builder, int sequence, string? propiedad, string? titulo, string? ancho,
            string? formato = null, TextAlign? alineacion = null, RenderFragment<ColaSincronizacionDto>? template = null, bool ordenable = true)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<RadzenDataGridColumn<ColaSincronizacionDto>>(0);
            if (propiedad != null) builder.AddAttribute(1, "Property", propiedad);
            if (titulo != null) builder.AddAttribute(2, "Title", titulo);
            if (ancho != null) builder.AddAttribute(3, "Width", ancho);
            if (formato != null) builder.AddAttribute(4, "FormatString", formato);
            if (alineacion != null) builder.AddAttribute(5, "TextAlign", alineacion.Value);
            if (!ordenable) builder.AddAttribute(6, "Sortable", false);
            if (template != null) builder.AddAttribute(7, "Template", template);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Badge for the change type: only the exact, case-sensitive value "STOCK" gets the info
        /// badge, and every other value, including "stock" or null, gets the price badge. The two
        /// branches use different sequence numbers, so a row whose type changes gets its badge
        /// replaced rather than patched.
        /// </summary>
        private RenderFragment<ColaSincronizacionDto> TipoTemplate => item => builder =>
        {
            if (item.TipoCambio == "STOCK")
            {
                builder.OpenComponent<RadzenBadge>(0);
                builder.AddAttribute(1, "BadgeStyle", BadgeStyle.Info);
                builder.AddAttribute(2, "Text", L.T("colaSincronizacion.stock"));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<RadzenBadge>(3);
                builder.AddAttribute(4, "BadgeStyle", BadgeStyle.Primary);
                builder.AddAttribute(5, "Text", L.T("colaSincronizacion.precio"));
                builder.CloseComponent();
            }
        };

        /// <summary>
        /// Per-row delete button; the lambda captures this row's item, so the click hands that
        /// exact entry to EliminarItemClick, which asks for confirmation first. The title attribute
        /// is passed through with fixed, non-localized text.
        /// </summary>
        private RenderFragment<ColaSincronizacionDto> EliminarTemplate => item => builder =>
        {
            builder.OpenComponent<RadzenButton>(0);
            builder.AddAttribute(1, "Icon", "delete");
            builder.AddAttribute(2, "ButtonStyle", ButtonStyle.Warning);
            builder.AddAttribute(3, "Size", ButtonSize.Small);
            builder.AddAttribute(4, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => EliminarItemClick(item)));
            builder.AddAttribute(5, "title", "Eliminar");
            builder.CloseComponent();
        };

        /// <summary>
        /// Error rows get two small buttons side by side, one to retry only this item and one to
        /// delete it, and both capture the row's item.
        /// </summary>
        private RenderFragment<ColaSincronizacionDto> AccionesErrorTemplate => item => builder =>
        {
            builder.OpenComponent<RadzenStack>(0);
            builder.AddAttribute(1, "Orientation", Orientation.Horizontal);
            builder.AddAttribute(2, "Gap", "0.25rem");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<RadzenButton>(0);
                stack.AddAttribute(1, "Icon", "replay");
                stack.AddAttribute(2, "ButtonStyle", ButtonStyle.Light);
                stack.AddAttribute(3, "Size", ButtonSize.Small);
                stack.AddAttribute(4, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => ReintentarItemClick(item)));
                stack.AddAttribute(5, "title", "Reintentar");
                stack.CloseComponent();

                stack.OpenComponent<RadzenButton>(6);
                stack.AddAttribute(7, "Icon", "delete");
                stack.AddAttribute(8, "ButtonStyle", ButtonStyle.Warning);
                stack.AddAttribute(9, "Size", ButtonSize.Small);
                stack.AddAttribute(10, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => EliminarItemClick(item)));
                stack.AddAttribute(11, "title", "Eliminar");
                stack.CloseComponent();
            }));
            builder.CloseComponent();
        };

        protected override async Task OnInitializedAsync()
        {
            await L.InitializeAsync();
            await CargarDatos();
        }

        /// <summary>
        /// Sets isLoading and re-renders first so the refresh button shows busy, then fetches the
        /// counters and the active tab. An exception from either request ends in a single error
        /// notification. The finally block always clears isLoading and re-renders, even on failure.
        /// If the counters response is null the previous counts stay and the list is still loaded.
        /// </summary>
        private async Task CargarDatos()
        {
            isLoading = true;
            StateHasChanged();

            try
            {
                // Cargar contadores
                var contadores = await DataService.GetAsync<ContadoresDto>("api/cola-sincronizacion-ml/contadores");
                if (contadores != null)
                {
                    cantidadPendientes = contadores.Pendientes;
                    cantidadProcesando = contadores.Procesando;
                    cantidadCompletados = contadores.Completados;
                    cantidadErrores = contadores.Errores;
                }

                // Cargar datos segun tab activo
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
                isLoading = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Fetches only the list for tabIndex, and the pending tab asks for both PENDIENTE and
        /// PROCESANDO in one request. A null response becomes an empty list, so the grids never
        /// bind to null. An index other than 0, 1 or 2 fetches nothing. Exceptions are not caught
        /// here and reach the caller, which handles them.
        /// </summary>
        private async Task CargarTabActual()
        {
            switch (tabIndex)
            {
                case 0: // Pendientes
                    var pendientes = await DataService.GetAsync<List<ColaSincronizacionDto>>("api/cola-sincronizacion-ml?estado=PENDIENTE,PROCESANDO");
                    itemsPendientes = pendientes ?? new List<ColaSincronizacionDto>();
                    break;
                case 1: // Errores
                    var errores = await DataService.GetAsync<List<ColaSincronizacionDto>>("api/cola-sincronizacion-ml?estado=ERROR");
                    itemsError = errores ?? new List<ColaSincronizacionDto>();
                    break;
                case 2: // Completados
                    var completados = await DataService.GetAsync<List<ColaSincronizacionDto>>("api/cola-sincronizacion-ml?estado=COMPLETADO");
                    itemsCompletados = completados ?? new List<ColaSincronizacionDto>();
                    break;
            }
        }

        /// <summary>
        /// Stores the index before loading because CargarTabActual reads tabIndex. Only the list is
        /// reloaded, so the counters keep their values from the last CargarDatos. On failure it
        /// notifies and leaves that tab's previous list in place.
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

        /// <summary>
        /// Full reload of the counters and the active tab, the same path used after every
        /// successful action.
        /// </summary>
        private async Task RecargarClick()
        {
            await CargarDatos();
        }

        /// <summary>
        /// Retries one entry without confirmation by posting its Id cast to long: an Id of 42 is
        /// sent as 42, a fractional part is truncated, and an Id outside the long range throws
        /// OverflowException, which the catch turns into an error notification. Only a response
        /// with Success true shows the success message and reloads, so a null or unsuccessful
        /// response shows nothing.
        /// </summary>
        private async Task ReintentarItemClick(ColaSincronizacionDto item)
        {
            try
            {
                var response = await DataService.PostAsync<Dalbeto.Shared.Models.DTOs.ApiResponse>($"api/cola-sincronizacion-ml/reintentar", new { id = (long)item.Id });
                if (response?.Success ?? false)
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
        /// Confirm returns a nullable bool, and comparing it with true treats a dismissed dialog,
        /// which gives null, the same as No. The retry-all request is posted with a null body.
        /// </summary>
        private async Task ReintentarErroresClick()
        {
            var confirm = await DialogService.Confirm(
                L.T("colaSincronizacion.confirmarReintentarTodos"),
                 L.T("colaSincronizacion.confirmar"),
                new ConfirmOptions
                {
                    OkButtonText = L.T("colaSincronizacion.si"),
                    CancelButtonText = L.T("colaSincronizacion.no")
                });

            if (confirm == true)
            {
                try
                {
                    var response = await DataService.PostAsync<Dalbeto.Shared.Models.DTOs.ApiResponse>($"api/cola-sincronizacion-ml/reintentar-todos", null);
                    if (response?.Success ?? false)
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
        /// Removes all completed entries in one DELETE after confirmation; the bool returned by
        /// DeleteAsync decides whether to notify and reload, so a false result produces no message.
        /// </summary>
        private async Task LimpiarCompletadosClick()
        {
            var confirm = await DialogService.Confirm(
                L.T("colaSincronizacion.confirmarEliminarCompletados"),
                L.T("colaSincronizacion.confirmar"),
                new ConfirmOptions
                {
                    OkButtonText = L.T("colaSincronizacion.si"),
                    CancelButtonText = L.T("colaSincronizacion.no")
                });

            if (confirm == true)
            {
                try
                {
                    var success = await DataService.DeleteAsync($"api/cola-sincronizacion-ml/completados");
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
        /// The confirmation text is built with string.Format, which puts the article name wherever
        /// the localized text has {0}, and a null name fills that place with an empty string. The
        /// entry is then deleted through its Id cast to long in the URL, with the same truncation
        /// and overflow rules as in ReintentarItemClick.
        /// </summary>
        private async Task EliminarItemClick(ColaSincronizacionDto item)
        {
            var confirm = await DialogService.Confirm(
                string.Format(L.T("colaSincronizacion.confirmarEliminarItem"), item.ArticuloNombre),
                L.T("colaSincronizacion.confirmarEliminacion"),
                new ConfirmOptions
                {
                    OkButtonText = L.T("colaSincronizacion.si"),
                    CancelButtonText = L.T("colaSincronizacion.no")
                });

            if (confirm == true)
            {
                try
                {
                    var success = await DataService.DeleteAsync($"api/cola-sincronizacion-ml/{(long)item.Id}");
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

        /// <summary>
        /// Row shape for the queue lists, filled from the list endpoints by DataService.GetAsync;
        /// the grids bind to its properties by name. Id and IdArticulo are decimals, and Id is cast
        /// to long whenever it is sent back. Estado and IdArticulo appear in no grid column.
        /// </summary>
        public class ColaSincronizacionDto
        {
            public decimal Id { get; set; }
            public decimal IdArticulo { get; set; }
            public string ArticuloNombre { get; set; } = default!;
            public string IdMl { get; set; } = default!;
            public string TipoCambio { get; set; } = default!;
            public decimal? ValorNuevo { get; set; }
            public DateTime FechaCreacion { get; set; }
            public DateTime? FechaProcesado { get; set; }
            public string Estado { get; set; } = default!;
            public string? MensajeError { get; set; }
            public int Intentos { get; set; }
        }

        /// <summary>
        /// Four totals returned by the counters endpoint, copied one-to-one into the page's count
        /// fields by CargarDatos.
        /// </summary>
        public class ContadoresDto
        {
            public int Pendientes { get; set; }
            public int Procesando { get; set; }
            public int Completados { get; set; }
            public int Errores { get; set; }
        }
    }
}
