/*
 * Renders an admin page, built entirely in C# render-tree code, that monitors a server-side
 * synchronization queue with four counters by state and three tabbed grids for pending, failed and
 * completed entries. Data comes in through CargarDatos, which fetches the counters and then only
 * the list for the tab held in tabIndex. Switching tabs loads that tab's list without refreshing
 * the counters. Row and toolbar actions (retry one, retry all failed, delete one, clear completed)
 * call the API through IDataService, and on a successful response they reload through CargarDatos.
 * The fragment methods read the shared count and list fields on every render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages
{
    /// <summary>
    /// Routable at this path; with no markup, everything visible comes from the BuildRenderTree
    /// override below.
    /// </summary>
    [Route("/cola-sincronizacion-py")]
    public class ColaSincronizacionPY : ComponentBase
    {
        /// <summary>
        /// True only while CargarDatos runs; it drives the busy state of the refresh button.
        /// </summary>
        private bool isLoading = false;
        /// <summary>
        /// Index of the selected tab: 0 pending, 1 failed, 2 completed. CargarTabActual switches on
        /// it and loads nothing for any other value.
        /// </summary>
        private int tabIndex = 0;
        /// <summary>
        /// The counts come from the counters endpoint, not from list lengths, so CargarDatos
        /// refreshes all four whichever tab is loaded. Completados and Errores also decide whether
        /// the clear and retry-all buttons are visible.
        /// </summary>
        private int cantidadPendientes = 0;
        private int cantidadProcesando = 0;
        private int cantidadCompletados = 0;
        private int cantidadErrores = 0;

        /// <summary>
        /// One list per tab. Each is replaced only when its own tab is loaded, so an inactive tab
        /// keeps what it last held, which is empty until it is first visited.
        /// </summary>
        private List<ColaSincronizacionPyDto> itemsPendientes = new();
        private List<ColaSincronizacionPyDto> itemsError = new();
        private List<ColaSincronizacionPyDto> itemsCompletados = new();

        /// <summary>
        /// Set by the reference captures in AgregarPestana once the grids render; null! only
        /// silences the nullable warning, so they are null before that.
        /// </summary>
        private RadzenDataGrid<ColaSincronizacionPyDto> gridPendientes = null!;
        private RadzenDataGrid<ColaSincronizacionPyDto> gridErrores = null!;
        private RadzenDataGrid<ColaSincronizacionPyDto> gridCompletados = null!;

        [Inject]
        private ILocalizationService L { get; set; } = default!;

        [Inject]
        private IGlobalStateService GlobalState { get; set; } = default!;

        [Inject]
        private NotificationService NotificationService { get; set; } = default!;

        [Inject]
        private DialogService DialogService { get; set; } = default!;

        [Inject]
        private NavigationManager NavigationManager { get; set; } = default!;

        [Inject]
        private IDataService DataService { get; set; } = default!;

        /// <summary>
        /// Top-level render: sets the browser title through PageTitle and wraps the rest in a
        /// stack. Sequence numbers are hard-coded literals so each call site keeps the same number
        /// across renders, which the diff relies on to match frames.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            var tituloPagina = L.T("colaSincronizacion.tituloPY");
            // The localized title is read once per render and captured by this fragment.
            RenderFragment titulo = title => title.AddContent(0, tituloPagina);

            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", titulo);
            builder.CloseComponent();

            builder.OpenComponent<RadzenStack>(2);
            builder.AddComponentParameter(3, "Gap", "1rem");
            builder.AddAttribute(4, "ChildContent", ContenidoPagina());
            builder.CloseComponent();
        }

        /// <summary>
        /// Header, counter row and tabs, each built by its own fragment method that runs when the
        /// parent component renders its content.
        /// </summary>
        private RenderFragment ContenidoPagina() => builder =>
        {
            // Encabezado con título y acciones
            builder.OpenComponent<RadzenRow>(0);
            builder.AddComponentParameter(1, "AlignItems", AlignItems.Center);
            builder.AddComponentParameter(2, "JustifyContent", JustifyContent.SpaceBetween);
            builder.AddAttribute(3, "ChildContent", Encabezado());
            builder.CloseComponent();

            // Contadores por estado
            builder.OpenComponent<RadzenRow>(4);
            builder.AddAttribute(5, "ChildContent", Contadores());
            builder.CloseComponent();

            // Pestañas con los registros
            builder.OpenComponent<RadzenTabs>(6);
            // Change triggers the load for the newly chosen tab, while the SelectedIndex and
            // SelectedIndexChanged pair keeps tabIndex bound to the tabs component. Both handlers
            // assign the same index.
            builder.AddComponentParameter(7, "Change", EventCallback.Factory.Create<int>(this, TabChange));
            builder.AddComponentParameter(8, "SelectedIndex", tabIndex);
            builder.AddComponentParameter(9, "SelectedIndexChanged", EventCallback.Factory.Create<int>(this, value => { tabIndex = value; }));
            builder.AddAttribute(10, "Tabs", Pestanas());
            builder.CloseComponent();
        };

        private RenderFragment Encabezado() => builder =>
        {
            builder.OpenComponent<RadzenColumn>(0);
            builder.AddAttribute(1, "ChildContent", Titulo());
            builder.CloseComponent();

            builder.OpenComponent<RadzenColumn>(2);
            // Right-aligns the action buttons in the second column, opposite the title.
            builder.AddComponentParameter(3, "Style", "text-align: right");
            builder.AddAttribute(4, "ChildContent", Acciones());
            builder.CloseComponent();
        };

        /// <summary>
        /// Logo followed by the localized heading, laid out horizontally and vertically centered.
        /// </summary>
        private RenderFragment Titulo() => builder =>
        {
            RenderFragment contenido = stack =>
            {
                stack.OpenComponent<RadzenImage>(0);
                stack.AddComponentParameter(1, "Path", "images/pedidosya-logo.png");
                stack.AddComponentParameter(2, "Style", "height: 24px");
                // Inline handler that hides the logo element when the image file fails to load,
                // instead of leaving a broken image.
                stack.AddComponentParameter(3, "onerror", "this.style.display='none'");
                stack.CloseComponent();

                stack.OpenComponent<RadzenText>(4);
                stack.AddComponentParameter(5, "Text", L.T("colaSincronizacion.titulo"));
                stack.AddComponentParameter(6, "TextStyle", TextStyle.H5);
                stack.AddComponentParameter(7, "Style", "margin: 0");
                stack.CloseComponent();
            };

            builder.OpenComponent<RadzenStack>(0);
            builder.AddComponentParameter(1, "Orientation", Orientation.Horizontal);
            builder.AddComponentParameter(2, "AlignItems", AlignItems.Center);
            builder.AddComponentParameter(3, "Gap", "0.5rem");
            builder.AddAttribute(4, "ChildContent", contenido);
            builder.CloseComponent();
        };

        /// <summary>
        /// Toolbar: refresh is always shown. Retry-all and clear-completed appear only when their
        /// counters are above zero, so with zero errors there is nothing to retry from the header.
        /// </summary>
        private RenderFragment Acciones() => builder =>
        {
            RenderFragment botones = stack =>
            {
                stack.OpenComponent<RadzenButton>(0);
                stack.AddComponentParameter(1, "Text", L.T("colaSincronizacion.actualizar"));
                stack.AddComponentParameter(2, "Icon", "refresh");
                stack.AddComponentParameter(3, "ButtonStyle", ButtonStyle.Light);
                stack.AddComponentParameter(4, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, RecargarClick));
                // CargarDatos calls StateHasChanged before its first await, so this busy state
                // shows as soon as a reload starts.
                stack.AddComponentParameter(5, "IsBusy", isLoading);
                stack.CloseComponent();

                stack.OpenComponent<RadzenButton>(6);
                stack.AddComponentParameter(7, "Text", L.T("colaSincronizacion.reintentarConError"));
                stack.AddComponentParameter(8, "Icon", "replay");
                stack.AddComponentParameter(9, "ButtonStyle", ButtonStyle.Warning);
                stack.AddComponentParameter(10, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, ReintentarErroresClick));
                stack.AddComponentParameter(11, "Visible", cantidadErrores > 0);
                stack.CloseComponent();

                stack.OpenComponent<RadzenButton>(12);
                stack.AddComponentParameter(13, "Text", L.T("colaSincronizacion.limpiarCompletados"));
                stack.AddComponentParameter(14, "Icon", "delete_sweep");
                stack.AddComponentParameter(15, "ButtonStyle", ButtonStyle.Danger);
                stack.AddComponentParameter(16, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, LimpiarCompletadosClick));
                stack.AddComponentParameter(17, "Visible", cantidadCompletados > 0);
                stack.CloseComponent();
            };

            builder.OpenComponent<RadzenStack>(0);
            builder.AddComponentParameter(1, "Orientation", Orientation.Horizontal);
            builder.AddComponentParameter(2, "Gap", "0.5rem");
            builder.AddComponentParameter(3, "JustifyContent", JustifyContent.End);
            builder.AddAttribute(4, "ChildContent", botones);
            builder.CloseComponent();
        };

        /// <summary>
        /// Four counter cards. The second argument becomes the region sequence that keeps each
        /// card's inner sequence numbers apart.
        /// </summary>
        private RenderFragment Contadores() => builder =>
        {
            AgregarContador(builder, 0, "colaSincronizacion.pendientes", cantidadPendientes, "color: var(--rz-info)");
            AgregarContador(builder, 1, "colaSincronizacion.procesando", cantidadProcesando, "color: var(--rz-warning)");
            AgregarContador(builder, 2, "colaSincronizacion.completados", cantidadCompletados, "color: var(--rz-success)");
            AgregarContador(builder, 3, "colaSincronizacion.conError", cantidadErrores, "color: var(--rz-danger)");
        };

        /// <summary>
        /// Adds one counter card with the caption on top and the number below in the given color.
        /// OpenRegion lets every card reuse inner sequence numbers starting at 0. Without the
        /// region, the four sibling cards would repeat the same numbers and the renderer could pair
        /// the wrong frames when diffing.
        /// </summary>
        private void AgregarContador(RenderTreeBuilder builder, int secuencia, string clave, int cantidad, string estilo)
        {
            var etiqueta = L.T(clave);

            RenderFragment textos = stack =>
            {
                stack.OpenComponent<RadzenText>(0);
                stack.AddComponentParameter(1, "Text", etiqueta);
                stack.AddComponentParameter(2, "TextStyle", TextStyle.Caption);
                stack.CloseComponent();

                stack.OpenComponent<RadzenText>(3);
                stack.AddComponentParameter(4, "Text", cantidad.ToString());
                stack.AddComponentParameter(5, "TextStyle", TextStyle.H4);
                stack.AddComponentParameter(6, "Style", estilo);
                stack.CloseComponent();
            };

            RenderFragment tarjeta = card =>
            {
                card.OpenComponent<RadzenStack>(0);
                card.AddComponentParameter(1, "AlignItems", AlignItems.Center);
                card.AddAttribute(2, "ChildContent", textos);
                card.CloseComponent();
            };

            RenderFragment columna = column =>
            {
                column.OpenComponent<RadzenCard>(0);
                column.AddAttribute(1, "ChildContent", tarjeta);
                column.CloseComponent();
            };

            builder.OpenRegion(secuencia);
            builder.OpenComponent<RadzenColumn>(0);
            // Size 3 out of the 12-column row, so the four cards fill exactly one row (4 × 3 =
            // 12).
            builder.AddComponentParameter(1, "Size", 3);
            builder.AddAttribute(2, "ChildContent", columna);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// The tabs come in a fixed order that matches tabIndex values 0, 1 and 2 in
        /// CargarTabActual. Reordering them here without changing that switch would load the wrong
        /// list into a tab.
        /// </summary>
        private RenderFragment Pestanas() => builder =>
        {
            AgregarPestana(builder, 0, "colaSincronizacion.pendientes", itemsPendientes, "colaSincronizacion.sinPendientes",
                ColumnasPendientes(), grid => gridPendientes = grid);
            AgregarPestana(builder, 1, "colaSincronizacion.conError", itemsError, "colaSincronizacion.sinErrores",
                ColumnasErrores(), grid => gridErrores = grid);
            AgregarPestana(builder, 2, "colaSincronizacion.completados", itemsCompletados, "colaSincronizacion.sinCompletados",
                ColumnasCompletados(), grid => gridCompletados = grid);
        };

        /// <summary>
        /// Adds one tab holding a sortable, paged grid over the given list. The empty text and
        /// paging summary are localized before the fragment is built. asignarGrid stores the
        /// rendered grid instance into the caller's field.
        /// </summary>
        private void AgregarPestana(RenderTreeBuilder builder, int secuencia, string clave, List<ColaSincronizacionPyDto> datos,
            string claveVacio, RenderFragment columnas, Action<RadzenDataGrid<ColaSincronizacionPyDto>> asignarGrid)
        {
            var textoVacio = L.T(claveVacio);
            var resumenPaginas = L.T("colaSincronizacion.pagingSummary");

            RenderFragment contenido = tab =>
            {
                tab.OpenComponent<RadzenDataGrid<ColaSincronizacionPyDto>>(0);
                // The list reference is captured when Pestanas runs. Because CargarTabActual
                // assigns new lists, the next render rebuilds this fragment and passes the new
                // reference to the grid.
                tab.AddComponentParameter(1, "Data", datos);
                tab.AddComponentParameter(2, "AllowSorting", true);
                tab.AddComponentParameter(3, "AllowPaging", true);
                // Twenty rows per page: for example, 45 entries give three pages, the last of them
                // holding 5.
                tab.AddComponentParameter(4, "PageSize", 20);
                tab.AddComponentParameter(5, "ShowPagingSummary", true);
                tab.AddComponentParameter(6, "EmptyText", textoVacio);
                tab.AddComponentParameter(7, "PagingSummaryFormat", resumenPaginas);
                tab.AddAttribute(8, "Columns", columnas);
                // The capture delivers an object, hence the cast before it is handed to the field
                // setter.
                tab.AddComponentReferenceCapture(9, value => asignarGrid((RadzenDataGrid<ColaSincronizacionPyDto>)value));
                tab.CloseComponent();
            };

            builder.OpenRegion(secuencia);
            builder.OpenComponent<RadzenTabsItem>(0);
            builder.AddComponentParameter(1, "Text", L.T(clave));
            builder.AddAttribute(2, "ChildContent", contenido);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Pending-tab columns. Each Property string names a DTO property the column binds to, so
        /// renaming a DTO property means updating these strings too.
        /// </summary>
        private RenderFragment ColumnasPendientes() => builder =>
        {
            // Shows day, month and four-digit year, then hours and minutes on a 24-hour clock.
            AgregarColumna(builder, 0, "FechaCreacion", L.T("colaSincronizacion.fecha"), "150px", "{0:dd/MM/yyyy HH:mm}");
            AgregarColumna(builder, 1, "ArticuloNombre", L.T("colaSincronizacion.articulo"));
            // The header for this column is a fixed label rather than a localized key.
            AgregarColumna(builder, 2, "IdPy", "ID PY", "140px");
            AgregarColumnaTipo(builder, 3);
            // N2 gives two decimals with culture-dependent grouping, so 1234.5 shows as 1,234.50
            // under an English culture.
            AgregarColumna(builder, 4, "ValorNuevo", L.T("colaSincronizacion.valor"), "120px", "{0:N2}", TextAlign.End);
            AgregarColumna(builder, 5, "Intentos", L.T("colaSincronizacion.intentos"), "80px", null, TextAlign.Center);
            // Pending rows offer only delete. The template closes over each row's item, so a click
            // acts on that entry.
            AgregarColumnaAcciones(builder, 6, "60px", item => celda =>
                AgregarBoton(celda, 0, "delete", ButtonStyle.Danger, () => EliminarItemClick(item), "Eliminar"));
        };

        /// <summary>
        /// The failed tab adds the error-message column and a retry button beside delete.
        /// </summary>
        private RenderFragment ColumnasErrores() => builder =>
        {
            AgregarColumna(builder, 0, "FechaCreacion", L.T("colaSincronizacion.fecha"), "150px", "{0:dd/MM/yyyy HH:mm}");
            AgregarColumna(builder, 1, "ArticuloNombre", L.T("colaSincronizacion.articulo"));
            AgregarColumna(builder, 2, "IdPy", "ID PY", "140px");
            AgregarColumnaTipo(builder, 3);
            AgregarColumna(builder, 4, "ValorNuevo", L.T("colaSincronizacion.valor"), "120px", "{0:N2}", TextAlign.End);
            AgregarColumna(builder, 5, "Intentos", L.T("colaSincronizacion.intentos"), "80px", null, TextAlign.Center);
            AgregarColumna(builder, 6, "MensajeError", L.T("colaSincronizacion.error"));
            // Two buttons sit side by side here, which is why this column is 100px wide while the
            // single-button columns are 60px.
            AgregarColumnaAcciones(builder, 7, "100px", item => celda =>
            {
                RenderFragment botones = stack =>
                {
                    AgregarBoton(stack, 0, "replay", ButtonStyle.Light, () => ReintentarItemClick(item), "Reintentar");
                    AgregarBoton(stack, 1, "delete", ButtonStyle.Danger, () => EliminarItemClick(item), "Eliminar");
                };

                celda.OpenComponent<RadzenStack>(0);
                celda.AddComponentParameter(1, "Orientation", Orientation.Horizontal);
                celda.AddComponentParameter(2, "Gap", "0.25rem");
                celda.AddAttribute(3, "ChildContent", botones);
                celda.CloseComponent();
            });
        };

        /// <summary>
        /// The completed tab shows both creation and processing times and leaves out the attempts
        /// and error columns.
        /// </summary>
        private RenderFragment ColumnasCompletados() => builder =>
        {
            AgregarColumna(builder, 0, "FechaCreacion", L.T("colaSincronizacion.creado"), "150px", "{0:dd/MM/yyyy HH:mm}");
            AgregarColumna(builder, 1, "FechaProcesado", L.T("colaSincronizacion.procesado"), "150px", "{0:dd/MM/yyyy HH:mm}");
            AgregarColumna(builder, 2, "ArticuloNombre", L.T("colaSincronizacion.articulo"));
            AgregarColumna(builder, 3, "IdPy", "ID PY", "140px");
            AgregarColumnaTipo(builder, 4);
            AgregarColumna(builder, 5, "ValorNuevo", L.T("colaSincronizacion.valor"), "120px", "{0:N2}", TextAlign.End);
            AgregarColumnaAcciones(builder, 6, "60px", item => celda =>
                AgregarBoton(celda, 0, "delete", ButtonStyle.Danger, () => EliminarItemClick(item), "Eliminar"));
        };

        /// <summary>
        /// Adds a bound column. Width, format and alignment are set only when given, so omitted
        /// ones fall back to the grid's defaults. Each optional parameter keeps its own fixed
        /// sequence number even when an earlier one is skipped, which keeps frame matching stable.
        /// </summary>
        private static void AgregarColumna(RenderTreeBuilder builder, int secuencia, string propiedad, string titulo,
            string? ancho = null, string? formato = null, TextAlign? alineacion = null)
        {
            builder.OpenRegion(secuencia);
            builder.OpenComponent<RadzenDataGridColumn<ColaSincronizacionPyDto>>(0);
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
            builder.CloseRegion();
        }

        /// <summary>
        /// Column bound to TipoCambio that shows a badge template instead of the raw value.
        /// </summary>
        private void AgregarColumnaTipo(RenderTreeBuilder builder, int secuencia)
        {
            // Both labels are looked up once per column build rather than once per row.
            var textoStock = L.T("colaSincronizacion.stock");
            var textoPrecio = L.T("colaSincronizacion.precio");

            RenderFragment<ColaSincronizacionPyDto> plantilla = item => celda =>
            {
                // Exact, case-sensitive match: only "STOCK" gets the info badge. Every other
                // value, null included, is labeled as a price change.
                if (item.TipoCambio == "STOCK")
                {
                    celda.OpenComponent<RadzenBadge>(0);
                    celda.AddComponentParameter(1, "BadgeStyle", BadgeStyle.Info);
                    celda.AddComponentParameter(2, "Text", textoStock);
                    celda.CloseComponent();
                }
                else
                {
                    // Each branch uses distinct sequence numbers, so when a row switches badge
                    // kind the diff sees a replaced component rather than changed parameters.
                    celda.OpenComponent<RadzenBadge>(3);
                    celda.AddComponentParameter(4, "BadgeStyle", BadgeStyle.Primary);
                    celda.AddComponentParameter(5, "Text", textoPrecio);
                    celda.CloseComponent();
                }
            };

            builder.OpenRegion(secuencia);
            builder.OpenComponent<RadzenDataGridColumn<ColaSincronizacionPyDto>>(0);
            builder.AddComponentParameter(1, "Property", "TipoCambio");
            builder.AddComponentParameter(2, "Title", L.T("colaSincronizacion.tipo"));
            builder.AddComponentParameter(3, "Width", "100px");
            builder.AddAttribute(4, "Template", plantilla);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Unbound action column: no Property is set, and sorting is turned off because there is no
        /// value to sort by.
        /// </summary>
        private static void AgregarColumnaAcciones(RenderTreeBuilder builder, int secuencia, string ancho,
            RenderFragment<ColaSincronizacionPyDto> plantilla)
        {
            builder.OpenRegion(secuencia);
            builder.OpenComponent<RadzenDataGridColumn<ColaSincronizacionPyDto>>(0);
            builder.AddComponentParameter(1, "Width", ancho);
            builder.AddComponentParameter(2, "Sortable", false);
            builder.AddAttribute(3, "Template", plantilla);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Small icon-only button. The click is wrapped in an EventCallback tied to this component,
        /// so Blazor re-renders the page once the returned task completes.
        /// </summary>
        private void AgregarBoton(RenderTreeBuilder builder, int secuencia, string icono, ButtonStyle estilo,
            Func<Task> click, string titulo)
        {
            builder.OpenRegion(secuencia);
            builder.OpenComponent<RadzenButton>(0);
            builder.AddComponentParameter(1, "Icon", icono);
            builder.AddComponentParameter(2, "ButtonStyle", estilo);
            builder.AddComponentParameter(3, "Size", ButtonSize.Small);
            builder.AddComponentParameter(4, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, click));
            // Lowercase title is passed through as the HTML tooltip attribute, giving the
            // icon-only button hover text.
            builder.AddComponentParameter(5, "title", titulo);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Localization setup is awaited before CargarDatos, so the first load starts only after it
        /// completes.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await L.InitializeAsync();
            await CargarDatos();
        }

        /// <summary>
        /// Refreshes the counters, then the current tab's list. Both calls share one try, so a
        /// failure in either shows a single error notification, and the list step is skipped if the
        /// counters call throws.
        /// </summary>
        private async Task CargarDatos()
        {
            // StateHasChanged runs before the first await so the busy state renders right away.
            isLoading = true;
            StateHasChanged();

            try
            {
                // Obtener contadores desde la API dedicada PY
                var contadores = await DataService.GetAsync<ContadoresDto>("api/cola-sincronizacion-py/contadores");
                // A null response keeps the previous counts instead of zeroing them.
                if (contadores != null)
                {
                    cantidadPendientes = contadores.Pendientes;
                    cantidadProcesando = contadores.Procesando;
                    cantidadCompletados = contadores.Completados;
                    cantidadErrores = contadores.Errores;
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
                // Runs on success and failure alike, so the busy state is always cleared.
                isLoading = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Loads only the list for the selected tab; the other lists keep their last contents.
        /// </summary>
        private async Task CargarTabActual()
        {
            switch (tabIndex)
            {
                case 0: // Pendientes
                    // The pending tab asks for two states in one request, so its rows cover both
                    // the Pendientes and the Procesando counters.
                    var pendientes = await DataService.GetAsync<List<ColaSincronizacionPyDto>>("api/cola-sincronizacion-py?estado=PENDIENTE,PROCESANDO");
                    // A null response becomes an empty list, so the grid shows its empty text
                    // instead of the previous rows.
                    itemsPendientes = pendientes ?? new List<ColaSincronizacionPyDto>();
                    break;
                case 1: // Con error
                    var errores = await DataService.GetAsync<List<ColaSincronizacionPyDto>>("api/cola-sincronizacion-py?estado=ERROR");
                    itemsError = errores ?? new List<ColaSincronizacionPyDto>();
                    break;
                case 2: // Completados
                    var completados = await DataService.GetAsync<List<ColaSincronizacionPyDto>>("api/cola-sincronizacion-py?estado=COMPLETADO");
                    itemsCompletados = completados ?? new List<ColaSincronizacionPyDto>();
                    break;
            }
        }

        /// <summary>
        /// Handler for the tabs' Change event. It loads the chosen tab's list but leaves the
        /// counters untouched.
        /// </summary>
        private async Task TabChange(int index)
        {
            // Set before loading because CargarTabActual picks the endpoint from tabIndex.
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
            // Re-renders whether or not the load failed.
            StateHasChanged();
        }

        private async Task RecargarClick()
        {
            await CargarDatos();
        }

        /// <summary>
        /// Retries one failed entry by id and, on a successful response, reloads the counters and
        /// the current tab. A null response, or Success other than true, ends with no notification
        /// at all.
        /// </summary>
        private async Task ReintentarItemClick(ColaSincronizacionPyDto item)
        {
            try
            {
                // The decimal Id is converted to long for the request body. An explicit
                // decimal-to-long conversion drops any fraction, so 42.0 becomes 42.
                var result = await DataService.PostAsync<ApiResponse>(
                    "api/cola-sincronizacion-py/reintentar",
                    new { Id = (long)item.Id });

                if (result?.Success == true)
                {
                    NotificationService.Notify(new NotificationMessage
                    {
                        Severity = NotificationSeverity.Success,
                        Summary = L.T("colaSincronizacion.reintentando"),
                        Detail = L.T("colaSincronizacion.itemAgregadoCola"),
                        Duration = 3000
                    });

                    // Reloads so the counters and the open tab show the server's state after the
                    // retry request.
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
        /// Bulk retry of every failed entry, asked for through a confirmation dialog first.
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

            // Confirm yields a nullable bool; comparing with true treats both No and a dismissed
            // dialog as cancel.
            if (result == true)
            {
                try
                {
                    // No request body is sent; the endpoint path alone names the operation.
                    var response = await DataService.PostAsync<ApiResponse>(
                        "api/cola-sincronizacion-py/reintentar-todos",
                        null);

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
        /// Clears completed entries after confirmation. DeleteAsync reports success as a bool, and
        /// only true leads to the success notice and reload.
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
                    var success = await DataService.DeleteAsync("api/cola-sincronizacion-py/completados");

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
        /// Deletes one entry from any tab after a confirmation that names its article.
        /// </summary>
        private async Task EliminarItemClick(ColaSincronizacionPyDto item)
        {
            // The localized prompt serves as a format string, and the article name fills its {0}
            // placeholder.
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
                    // The id goes into the path as a long, so an entry with Id 42 is deleted at
                    // api/cola-sincronizacion-py/42.
                    var success = await DataService.DeleteAsync($"api/cola-sincronizacion-py/{(long)item.Id}");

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

        // DTOs locales para PY
        public class ColaSincronizacionPyDto
        {
            /// <summary>
            /// Ids are decimal here and are converted to long whenever they are sent to the API.
            /// </summary>
            public decimal Id { get; set; }
            public decimal IdArticulo { get; set; }
            public string ArticuloNombre { get; set; }
            public string IdPy { get; set; }
            /// <summary>
            /// Compared against "STOCK" to pick the badge; any other value is shown as a price
            /// change.
            /// </summary>
            public string TipoCambio { get; set; }
            public decimal? ValorNuevo { get; set; }
            public DateTime FechaCreacion { get; set; }
            public DateTime? FechaProcesado { get; set; }
            /// <summary>
            /// Not shown as a column; which tab a row appears in follows from the state filter used
            /// to fetch it.
            /// </summary>
            public string Estado { get; set; }
            public string? MensajeError { get; set; }
            public int Intentos { get; set; }
        }

        /// <summary>
        /// Shape of the counters response. Each field feeds one counter card, and Completados and
        /// Errores also control toolbar button visibility.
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
