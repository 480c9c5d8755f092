/*
 * Renders an admin page for a synchronization queue whose entries carry a change type, a new
 * value, a status and a retry count, and lets the user refresh, retry or delete them through HTTP
 * calls on DataService. BuildRenderTree builds all the markup by hand, using local helper
 * functions for counter cards, tabs, grids and columns. Loading goes through CargarDatos, which
 * fetches the four status counts and then, through CargarTabActual, only the list for the selected
 * tab. tabIndex is the shared state that ties the tab strip to that fetch. Each action handler
 * asks for confirmation where it needs to, calls the API, shows a notification on success or on an
 * exception, and reloads through CargarDatos after a success.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using System.Text.Json;
using System.Text.Json.Serialization;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages
{
    /// <summary>
    /// The route attribute registers the component at this path without a Razor template, so all
    /// output comes from the BuildRenderTree override below.
    /// </summary>
    [Route("/cola-sincronizacion-tn")]
    public class ColaSincronizacionTN : ComponentBase
    {
        [Inject] private ILocalizationService L { get; set; } = null!;
        [Inject] private IGlobalStateService GlobalState { get; set; } = null!;
        [Inject] private NotificationService NotificationService { get; set; } = null!;
        [Inject] private DialogService DialogService { get; set; } = null!;
        [Inject] private NavigationManager NavigationManager { get; set; } = null!;
        [Inject] private IDataService DataService { get; set; } = null!;

        /// <summary>
        /// True only while CargarDatos runs, and drives IsBusy on the refresh button; TabChange and
        /// the action handlers never set it.
        /// </summary>
        private bool isLoading = false;
        /// <summary>
        /// Selects which list CargarTabActual fetches. The values 0, 1 and 2 map to the tabs in the
        /// order BuildRenderTree adds them (pending, error, completed), so reordering the tabs
        /// means changing that switch as well.
        /// </summary>
        private int tabIndex = 0;
        /// <summary>
        /// The four counts come from the counters endpoint, not from the list lengths, so they can
        /// differ from what a grid shows. cantidadErrores and cantidadCompletados also decide
        /// whether the bulk retry and clean-up buttons are visible.
        /// </summary>
        private int cantidadPendientes = 0;
        private int cantidadProcesando = 0;
        private int cantidadCompletados = 0;
        private int cantidadErrores = 0;
        /// <summary>
        /// One list per tab. Each is replaced with a new instance when its tab is loaded, and keeps
        /// its last fetched contents while another tab is active.
        /// </summary>
        private List<ColaSincronizacionTnDto> itemsPendientes = new();
        private List<ColaSincronizacionTnDto> itemsError = new();
        private List<ColaSincronizacionTnDto> itemsCompletados = new();

        /// <summary>
        /// Set by component reference capture once each grid renders; the null! initializer only
        /// silences the nullability warning until then.
        /// </summary>
        private RadzenDataGrid<ColaSincronizacionTnDto> gridPendientes = null!;
        private RadzenDataGrid<ColaSincronizacionTnDto> gridErrores = null!;
        private RadzenDataGrid<ColaSincronizacionTnDto> gridCompletados = null!;

        /// <summary>
        /// Builds the page in this order: title, header row with actions, counter row, tabs. The
        /// sequence numbers are literal constants, as the renderer's diffing expects, and the local
        /// helpers at the end reuse their own fixed numbers on every call.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            // PageTitle takes its text as a child fragment, so the string is wrapped in a
            // RenderFragment instead of being passed as an attribute.
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, L.T("colaSincronizacion.tituloTN"))));
            builder.CloseComponent();

            builder.OpenComponent<RadzenStack>(3);
            builder.AddAttribute(4, "Gap", "1rem");
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(page =>
            {
                // Encabezado con título y acciones
                page.OpenComponent<RadzenRow>(10);
                page.AddAttribute(11, "AlignItems", AlignItems.Center);
                page.AddAttribute(12, "JustifyContent", JustifyContent.SpaceBetween);
                page.AddAttribute(13, "ChildContent", (RenderFragment)(header =>
                {
                    header.OpenComponent<RadzenColumn>(14);
                    header.AddAttribute(15, "ChildContent", (RenderFragment)(titleColumn =>
                    {
                        titleColumn.OpenComponent<RadzenStack>(16);
                        titleColumn.AddAttribute(17, "Orientation", Orientation.Horizontal);
                        titleColumn.AddAttribute(18, "AlignItems", AlignItems.Center);
                        titleColumn.AddAttribute(19, "Gap", "0.5rem");
                        titleColumn.AddAttribute(20, "ChildContent", (RenderFragment)(titleStack =>
                        {
                            titleStack.OpenComponent<RadzenImage>(21);
                            titleStack.AddAttribute(22, "Path", "images/tiendanube-logo.png");
                            titleStack.AddAttribute(23, "Style", "height: 24px");
                            // onerror is not a component parameter. It is passed through as an
                            // HTML attribute and hides the image if the file fails to load.
                            titleStack.AddAttribute(24, "onerror", "this.style.display='none'");
                            titleStack.CloseComponent();

                            titleStack.OpenComponent<RadzenText>(25);
                            titleStack.AddAttribute(26, "Text", L.T("colaSincronizacion.titulo"));
                            titleStack.AddAttribute(27, "TextStyle", TextStyle.H5);
                            titleStack.AddAttribute(28, "Style", "margin: 0");
                            titleStack.CloseComponent();
                        }));
                        titleColumn.CloseComponent();
                    }));
                    header.CloseComponent();

                    header.OpenComponent<RadzenColumn>(29);
                    header.AddAttribute(30, "Style", "text-align: right");
                    header.AddAttribute(31, "ChildContent", (RenderFragment)(actionsColumn =>
                    {
                        actionsColumn.OpenComponent<RadzenStack>(32);
                        actionsColumn.AddAttribute(33, "Orientation", Orientation.Horizontal);
                        actionsColumn.AddAttribute(34, "Gap", "0.5rem");
                        actionsColumn.AddAttribute(35, "JustifyContent", JustifyContent.End);
                        actionsColumn.AddAttribute(36, "ChildContent", (RenderFragment)(actionsStack =>
                        {
                            actionsStack.OpenComponent<RadzenButton>(37);
                            actionsStack.AddAttribute(38, "Text", L.T("colaSincronizacion.actualizar"));
                            actionsStack.AddAttribute(39, "Icon", "refresh");
                            actionsStack.AddAttribute(40, "ButtonStyle", ButtonStyle.Light);
                            // EventCallback.Factory.Create with this as the receiver makes the
                            // component re-render after the handler's task completes.
                            actionsStack.AddAttribute(41, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, RecargarClick));
                            // The value is read at render time, so the busy state only shows
                            // during a load because CargarDatos calls StateHasChanged before its
                            // first await.
                            actionsStack.AddAttribute(42, "IsBusy", isLoading);
                            actionsStack.CloseComponent();

                            actionsStack.OpenComponent<RadzenButton>(43);
                            actionsStack.AddAttribute(44, "Text", L.T("colaSincronizacion.reintentarConError"));
                            actionsStack.AddAttribute(45, "Icon", "replay");
                            actionsStack.AddAttribute(46, "ButtonStyle", ButtonStyle.Warning);
                            actionsStack.AddAttribute(47, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, ReintentarErroresClick));
                            // Shown only when the counters report at least one error. For example,
                            // cantidadErrores of 0 hides the button even if itemsError still holds
                            // rows from an earlier fetch.
                            actionsStack.AddAttribute(48, "Visible", cantidadErrores > 0);
                            actionsStack.CloseComponent();

                            actionsStack.OpenComponent<RadzenButton>(49);
                            actionsStack.AddAttribute(50, "Text", L.T("colaSincronizacion.limpiarCompletados"));
                            actionsStack.AddAttribute(51, "Icon", "delete_sweep");
                            actionsStack.AddAttribute(52, "ButtonStyle", ButtonStyle.Danger);
                            actionsStack.AddAttribute(53, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, LimpiarCompletadosClick));
                            // Same rule for the clean-up button, keyed on the completed count.
                            actionsStack.AddAttribute(54, "Visible", cantidadCompletados > 0);
                            actionsStack.CloseComponent();
                        }));
                        actionsColumn.CloseComponent();
                    }));
                    header.CloseComponent();
                }));
                page.CloseComponent();

                // Contadores por estado
                page.OpenComponent<RadzenRow>(60);
                page.AddAttribute(61, "ChildContent", (RenderFragment)(counters =>
                {
                    // Each call adds a column of Size 3, so the four cards fill one 12-unit row.
                    Contador(counters, L.T("colaSincronizacion.pendientes"), cantidadPendientes, "color: var(--rz-info)");
                    Contador(counters, L.T("colaSincronizacion.procesando"), cantidadProcesando, "color: var(--rz-warning)");
                    Contador(counters, L.T("colaSincronizacion.completados"), cantidadCompletados, "color: var(--rz-success)");
                    Contador(counters, L.T("colaSincronizacion.conError"), cantidadErrores, "color: var(--rz-danger)");
                }));
                page.CloseComponent();

                // Pestañas con las grillas
                page.OpenComponent<RadzenTabs>(70);
                // Change runs TabChange to load the newly selected list. SelectedIndex and
                // SelectedIndexChanged below bind tabIndex both ways, and TabChange assigns it
                // too, so the fetch uses the new index whichever event runs first.
                page.AddAttribute(71, "Change", EventCallback.Factory.Create<int>(this, TabChange));
                page.AddAttribute(72, "SelectedIndex", tabIndex);
                page.AddAttribute(73, "SelectedIndexChanged", EventCallback.Factory.Create<int>(this, value => tabIndex = value));
                page.AddAttribute(74, "Tabs", (RenderFragment)(tabs =>
                {
                    // Pending tab, index 0. Its grid holds entries in both the PENDIENTE and
                    // PROCESANDO states, as fetched in CargarTabActual, and its only row action is
                    // delete.
                    Pestania(tabs, L.T("colaSincronizacion.pendientes"), tabPendientes =>
                        Grilla(tabPendientes, itemsPendientes, L.T("colaSincronizacion.sinPendientes"), columnasPendientes =>
                        {
                            // Property strings must match ColaSincronizacionTnDto property names
                            // exactly, because the grid binds each column by name.
                            Columna(columnasPendientes, "FechaCreacion", L.T("colaSincronizacion.fecha"), "150px", "{0:dd/MM/yyyy HH:mm}");
                            Columna(columnasPendientes, "ArticuloNombre", L.T("colaSincronizacion.articulo"));
                            Columna(columnasPendientes, "IdTn", "ID TN", "140px");
                            ColumnaTipo(columnasPendientes);
                            // N2 shows two decimals; for example, 1234.5 becomes 1,234.50 under an
                            // en-US culture.
                            Columna(columnasPendientes, "ValorNuevo", L.T("colaSincronizacion.valor"), "120px", "{0:N2}", TextAlign.End);
                            Columna(columnasPendientes, "Intentos", L.T("colaSincronizacion.intentos"), "80px", null, TextAlign.Center);
                            // item => cell => ... is a RenderFragment<T>. For each row, the outer
                            // lambda captures that row's item, so the button's handler acts on
                            // that row.
                            ColumnaAcciones(columnasPendientes, "60px", item => cell =>
                                Boton(cell, "delete", ButtonStyle.Danger, () => EliminarItemClick(item), "Eliminar"));
                        }, grid => gridPendientes = grid));

                    // Error tab, index 1. It adds the MensajeError column and a retry button next
                    // to delete.
                    Pestania(tabs, L.T("colaSincronizacion.conError"), tabErrores =>
                        Grilla(tabErrores, itemsError, L.T("colaSincronizacion.sinErrores"), columnasErrores =>
                        {
                            Columna(columnasErrores, "FechaCreacion", L.T("colaSincronizacion.fecha"), "150px", "{0:dd/MM/yyyy HH:mm}");
                            Columna(columnasErrores, "ArticuloNombre", L.T("colaSincronizacion.articulo"));
                            Columna(columnasErrores, "IdTn", "ID TN", "140px");
                            ColumnaTipo(columnasErrores);
                            Columna(columnasErrores, "ValorNuevo", L.T("colaSincronizacion.valor"), "120px", "{0:N2}", TextAlign.End);
                            Columna(columnasErrores, "Intentos", L.T("colaSincronizacion.intentos"), "80px", null, TextAlign.Center);
                            Columna(columnasErrores, "MensajeError", L.T("colaSincronizacion.error"));
                            ColumnaAcciones(columnasErrores, "100px", item => cell =>
                            {
                                // A horizontal stack keeps both buttons on one line inside the
                                // 100px column.
                                cell.OpenComponent<RadzenStack>(80);
                                cell.AddAttribute(81, "Orientation", Orientation.Horizontal);
                                cell.AddAttribute(82, "Gap", "0.25rem");
                                cell.AddAttribute(83, "ChildContent", (RenderFragment)(buttons =>
                                {
                                    Boton(buttons, "replay", ButtonStyle.Light, () => ReintentarItemClick(item), "Reintentar");
                                    Boton(buttons, "delete", ButtonStyle.Danger, () => EliminarItemClick(item), "Eliminar");
                                }));
                                cell.CloseComponent();
                            });
                        }, grid => gridErrores = grid));

                    // Completed tab, index 2. It also shows FechaProcesado and leaves out the
                    // retry count.
                    Pestania(tabs, L.T("colaSincronizacion.completados"), tabCompletados =>
                        Grilla(tabCompletados, itemsCompletados, L.T("colaSincronizacion.sinCompletados"), columnasCompletados =>
                        {
                            Columna(columnasCompletados, "FechaCreacion", L.T("colaSincronizacion.creado"), "150px", "{0:dd/MM/yyyy HH:mm}");
                            // FechaProcesado is nullable and uses the same day/month/year
                            // hour:minute format as the creation date.
                            Columna(columnasCompletados, "FechaProcesado", L.T("colaSincronizacion.procesado"), "150px", "{0:dd/MM/yyyy HH:mm}");
                            Columna(columnasCompletados, "ArticuloNombre", L.T("colaSincronizacion.articulo"));
                            Columna(columnasCompletados, "IdTn", "ID TN", "140px");
                            ColumnaTipo(columnasCompletados);
                            Columna(columnasCompletados, "ValorNuevo", L.T("colaSincronizacion.valor"), "120px", "{0:N2}", TextAlign.End);
                            ColumnaAcciones(columnasCompletados, "60px", item => cell =>
                                Boton(cell, "delete", ButtonStyle.Danger, () => EliminarItemClick(item), "Eliminar"));
                        }, grid => gridCompletados = grid));
                }));
                page.CloseComponent();
            }));
            builder.CloseComponent();

            // Draws one counter card, with the caption on top and the count below it in the given
            // colour style.
            void Contador(RenderTreeBuilder b, string titulo, int cantidad, string estilo)
            {
                b.OpenComponent<RadzenColumn>(100);
                b.AddAttribute(101, "Size", 3);
                b.AddAttribute(102, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenCard>(103);
                    column.AddAttribute(104, "ChildContent", (RenderFragment)(card =>
                    {
                        card.OpenComponent<RadzenStack>(105);
                        card.AddAttribute(106, "AlignItems", AlignItems.Center);
                        card.AddAttribute(107, "ChildContent", (RenderFragment)(stack =>
                        {
                            stack.OpenComponent<RadzenText>(108);
                            stack.AddAttribute(109, "Text", titulo);
                            stack.AddAttribute(110, "TextStyle", TextStyle.Caption);
                            stack.CloseComponent();

                            stack.OpenComponent<RadzenText>(111);
                            stack.AddAttribute(112, "Text", cantidad.ToString());
                            stack.AddAttribute(113, "TextStyle", TextStyle.H4);
                            stack.AddAttribute(114, "Style", estilo);
                            stack.CloseComponent();
                        }));
                        card.CloseComponent();
                    }));
                    column.CloseComponent();
                }));
                b.CloseComponent();
            }

            void Pestania(RenderTreeBuilder b, string texto, RenderFragment contenido)
            {
                b.OpenComponent<RadzenTabsItem>(120);
                b.AddAttribute(121, "Text", texto);
                b.AddAttribute(122, "ChildContent", contenido);
                b.CloseComponent();
            }

            // Renders one sortable grid, paged at 20 rows per page, over the given list. The list
            // is cast to IEnumerable to match the grid's Data parameter type. Because
            // CargarTabActual assigns a new list instead of changing the old one, the next render
            // hands the grid a new reference.
            void Grilla(RenderTreeBuilder b, List<ColaSincronizacionTnDto> datos, string textoVacio, RenderFragment columnas, Action<RadzenDataGrid<ColaSincronizacionTnDto>> referencia)
            {
                b.OpenComponent<RadzenDataGrid<ColaSincronizacionTnDto>>(130);
                b.AddAttribute(131, "Data", (IEnumerable<ColaSincronizacionTnDto>)datos);
                b.AddAttribute(132, "AllowSorting", true);
                b.AddAttribute(133, "AllowPaging", true);
                b.AddAttribute(134, "PageSize", 20);
                b.AddAttribute(135, "ShowPagingSummary", true);
                b.AddAttribute(136, "EmptyText", textoVacio);
                b.AddAttribute(137, "PagingSummaryFormat", L.T("colaSincronizacion.pagingSummary"));
                b.AddAttribute(138, "Columns", columnas);
                // Passes the grid instance to the caller's callback, which stores it in the
                // matching grid field.
                b.AddComponentReferenceCapture(139, value => referencia((RadzenDataGrid<ColaSincronizacionTnDto>)value));
                b.CloseComponent();
            }

            // Adds a bound column. Width, format and alignment are set only when given, so
            // otherwise the grid's defaults apply. Sequence numbers 143 to 145 stay fixed whether
            // or not each attribute is emitted.
            void Columna(RenderTreeBuilder b, string propiedad, string titulo, string? ancho = null, string? formato = null, TextAlign? alineacion = null)
            {
                b.OpenComponent<RadzenDataGridColumn<ColaSincronizacionTnDto>>(140);
                b.AddAttribute(141, "Property", propiedad);
                b.AddAttribute(142, "Title", titulo);
                if (ancho != null)
                {
                    b.AddAttribute(143, "Width", ancho);
                }
                if (formato != null)
                {
                    b.AddAttribute(144, "FormatString", formato);
                }
                if (alineacion != null)
                {
                    b.AddAttribute(145, "TextAlign", alineacion.Value);
                }
                b.CloseComponent();
            }

            void ColumnaTipo(RenderTreeBuilder b)
            {
                b.OpenComponent<RadzenDataGridColumn<ColaSincronizacionTnDto>>(150);
                b.AddAttribute(151, "Property", "TipoCambio");
                b.AddAttribute(152, "Title", L.T("colaSincronizacion.tipo"));
                b.AddAttribute(153, "Width", "100px");
                b.AddAttribute(154, "Template", (RenderFragment<ColaSincronizacionTnDto>)(item => cell =>
                {
                    // Exact, case-sensitive match. Only "STOCK" gets the info badge; any other
                    // value, including "stock" or null, shows the price badge.
                    if (item.TipoCambio == "STOCK")
                    {
                        cell.OpenComponent<RadzenBadge>(155);
                        cell.AddAttribute(156, "BadgeStyle", BadgeStyle.Info);
                        cell.AddAttribute(157, "Text", L.T("colaSincronizacion.stock"));
                        cell.CloseComponent();
                    }
                    else
                    {
                        cell.OpenComponent<RadzenBadge>(158);
                        cell.AddAttribute(159, "BadgeStyle", BadgeStyle.Primary);
                        cell.AddAttribute(160, "Text", L.T("colaSincronizacion.precio"));
                        cell.CloseComponent();
                    }
                }));
                b.CloseComponent();
            }

            // A column without a Property. Sorting is turned off because there is no field to sort
            // by, and the template draws the row's buttons.
            void ColumnaAcciones(RenderTreeBuilder b, string ancho, RenderFragment<ColaSincronizacionTnDto> plantilla)
            {
                b.OpenComponent<RadzenDataGridColumn<ColaSincronizacionTnDto>>(170);
                b.AddAttribute(171, "Width", ancho);
                b.AddAttribute(172, "Sortable", false);
                b.AddAttribute(173, "Template", plantilla);
                b.CloseComponent();
            }

            // Small icon button for a row action. The lowercase title is an HTML attribute that
            // supplies the hover text.
            void Boton(RenderTreeBuilder b, string icono, ButtonStyle estilo, Func<Task> click, string titulo)
            {
                b.OpenComponent<RadzenButton>(180);
                b.AddAttribute(181, "Icon", icono);
                b.AddAttribute(182, "ButtonStyle", estilo);
                b.AddAttribute(183, "Size", ButtonSize.Small);
                // Wrapping the Func<Task> with this as the receiver re-renders the page once the
                // action finishes.
                b.AddAttribute(184, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, click));
                b.AddAttribute(185, "title", titulo);
                b.CloseComponent();
            }
        }

        /// <summary>
        /// Blazor renders once while the first await is pending, so the page first appears with
        /// zero counts and empty lists. The initialization call is awaited before CargarDatos, so
        /// the first load starts only after it completes.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await L.InitializeAsync();
            await CargarDatos();
        }

        /// <summary>
        /// Sets isLoading and renders before the first await, so the refresh button shows as busy.
        /// Counts are fetched first, then the current tab's list. An exception from either shows a
        /// single error notification, and the finally block always clears isLoading. If the counts
        /// arrive but the list fetch fails, the counts are updated while the list keeps its old
        /// contents.
        /// </summary>
        private async Task CargarDatos()
        {
            isLoading = true;
            StateHasChanged();

            try
            {
                // Cargar contadores
                var contadores = await DataService.GetAsync<ContadoresDto>("api/cola-sincronizacion-tn/contadores");
                // A null response leaves all four counts at their previous values instead of
                // setting them to zero.
                if (contadores != null)
                {
                    cantidadPendientes = contadores.Pendientes;
                    cantidadProcesando = contadores.Procesando;
                    cantidadCompletados = contadores.Completados;
                    cantidadErrores = contadores.Errores;
                }

                // Cargar datos según tab seleccionado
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
        /// Fetches only the selected tab's list, filtered by the estado query parameter. A null
        /// response becomes an empty list, so a grid never receives null. Any tabIndex outside 0 to
        /// 2 fetches nothing. Exceptions propagate to the caller, which reports them.
        /// </summary>
        private async Task CargarTabActual()
        {
            switch (tabIndex)
            {
                case 0: // Pendientes
                    // The pending tab asks for two states in one request, separated by a comma.
                    var pendientes = await DataService.GetAsync<List<ColaSincronizacionTnDto>>("api/cola-sincronizacion-tn?estado=PENDIENTE,PROCESANDO");
                    itemsPendientes = pendientes ?? new List<ColaSincronizacionTnDto>();
                    break;
                case 1: // Con Error
                    var errores = await DataService.GetAsync<List<ColaSincronizacionTnDto>>("api/cola-sincronizacion-tn?estado=ERROR");
                    itemsError = errores ?? new List<ColaSincronizacionTnDto>();
                    break;
                case 2: // Completados
                    var completados = await DataService.GetAsync<List<ColaSincronizacionTnDto>>("api/cola-sincronizacion-tn?estado=COMPLETADO");
                    itemsCompletados = completados ?? new List<ColaSincronizacionTnDto>();
                    break;
            }
        }

        /// <summary>
        /// Unlike CargarDatos, this neither sets isLoading nor refreshes the counts. It stores the
        /// index, loads that tab's list and always re-renders, showing a notification if the fetch
        /// throws.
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
        /// Retries a single row without asking for confirmation. The decimal Id is cast to long for
        /// the request body, dropping any fraction (17.0 becomes 17). An Id outside the long range
        /// throws OverflowException, which the catch turns into the retry error notification. A
        /// null or unsuccessful response shows nothing and does not reload.
        /// </summary>
        private async Task ReintentarItemClick(ColaSincronizacionTnDto item)
        {
            try
            {
                var response = await DataService.PostAsync<ApiResponse>(
                    "api/cola-sincronizacion-tn/reintentar",
                    new { id = (long)item.Id });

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
        /// Retries every errored entry after confirmation. Confirm returns a nullable bool, so
        /// result == true treats both Cancel and closing the dialog (null) as no. The request is
        /// posted with a null body.
        /// </summary>
        private async Task ReintentarErroresClick()
        {
            var result = await DialogService.Confirm(
                L.T("colaSincronizacion.confirmarReintentarTodos"),
                L.T("colaSincronizacion.confirmar"),
                new ConfirmOptions { OkButtonText = L.T("colaSincronizacion.si"), CancelButtonText = L.T("colaSincronizacion.no") });

            if (result == true)
            {
                try
                {
                    var response = await DataService.PostAsync<ApiResponse>(
                        "api/cola-sincronizacion-tn/reintentar-todos",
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
        /// Deletes all completed entries after confirmation. DeleteAsync returns a bool here, and
        /// false ends the method with no notification and no reload.
        /// </summary>
        private async Task LimpiarCompletadosClick()
        {
            var result = await DialogService.Confirm(
                L.T("colaSincronizacion.confirmarEliminarCompletados"),
                L.T("colaSincronizacion.confirmar"),
                new ConfirmOptions { OkButtonText = L.T("colaSincronizacion.si"), CancelButtonText = L.T("colaSincronizacion.no") });

            if (result == true)
            {
                try
                {
                    var response = await DataService.DeleteAsync("api/cola-sincronizacion-tn/completados");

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
        /// Deletes one row from any of the three tabs. The confirmation text is built with
        /// string.Format, passing ArticuloNombre as argument 0, and a null name is inserted as an
        /// empty string. The route uses the same long cast of Id as the retry call, so the same
        /// overflow case ends in the delete error notification.
        /// </summary>
        private async Task EliminarItemClick(ColaSincronizacionTnDto item)
        {
            var result = await DialogService.Confirm(
                string.Format(L.T("colaSincronizacion.confirmarEliminarItem"), item.ArticuloNombre),
                L.T("colaSincronizacion.confirmarEliminacion"),
                new ConfirmOptions { OkButtonText = L.T("colaSincronizacion.si"), CancelButtonText = L.T("colaSincronizacion.no") });

            if (result == true)
            {
                try
                {
                    var success = await DataService.DeleteAsync($"api/cola-sincronizacion-tn/{(long)item.Id}");

                    if (success)
                    {
                        NotificationService.Notify(new NotificationMessage
                        {
                            Severity = NotificationSeverity.Success,
                            Summary = L.T("colaSincronizacion.eliminado"),
                            Detail = L.T("colaSincronizacion.registroEliminado"),
                            Duration = 3000
                        });

                        // CargarDatos refreshes the counts and the current tab's list, so the
                        // deleted row drops out of the grid and the counters update.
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
        /// Row model for all three grids, deserialized from the list endpoints. The grid columns
        /// name its properties as strings, so renaming a property means updating those strings. Id
        /// is decimal and is cast to long before it is sent back to the API.
        /// </summary>
        public class ColaSincronizacionTnDto
        {
            public decimal Id { get; set; }
            public decimal IdArticulo { get; set; }
            public string? ArticuloNombre { get; set; }
            public string? IdTn { get; set; }
            /// <summary>
            /// Compared against "STOCK" in the type column. The null! initializer only silences the
            /// nullability warning and does not stop the API from sending null.
            /// </summary>
            public string TipoCambio { get; set; } = null!;
            public decimal? ValorNuevo { get; set; }
            public DateTime FechaCreacion { get; set; }
            public DateTime? FechaProcesado { get; set; }
            /// <summary>
            /// Holds the status that the estado filter selects on; no grid column displays it.
            /// </summary>
            public string Estado { get; set; } = null!;
            public string? MensajeError { get; set; }
            public int Intentos { get; set; }
        }

        /// <summary>
        /// Response shape of the counters endpoint. CargarDatos copies each property into the
        /// matching cantidad field.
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
