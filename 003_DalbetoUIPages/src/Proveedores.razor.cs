/*
 * Blazor page that lists suppliers in a Radzen grid and builds all of its markup by hand in
 * BuildRenderTree. On start it loads localization and checks a permission, redirecting away if the
 * permission is missing. Otherwise LoadData sends two requests to the clientes API, identical
 * except for tipoCliente 2 and 3, and merges the results sorted by name. The search box, the add,
 * edit and delete dialogs all end by calling LoadData again. The row last opened for editing is
 * remembered and used by the price-list button, and the export button only shows a notification.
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
    /// The class has no Razor markup, so this attribute alone registers the route, and rendering
    /// comes entirely from BuildRenderTree.
    /// </summary>
    [Route("/proveedores")]
    public class Proveedores : ComponentBase
    {
        /// <summary>
        /// Used only for the permission check in OnInitializedAsync.
        /// </summary>
        [Inject]
        private IGlobalStateService GlobalState { get; set; } = null!;

        /// <summary>
        /// Supplies every visible string through T. Blazor can render while OnInitializedAsync is
        /// still awaiting, so T may be called before InitializeAsync completes, and the text is
        /// read again on later renders.
        /// </summary>
        [Inject]
        private ILocalizationService L { get; set; } = null!;

        [Inject]
        NotificationService NotificationService { get; set; } = null!;

        [Inject]
        DialogService DialogService { get; set; } = null!;

        [Inject]
        NavigationManager NavigationManager { get; set; } = null!;

        [Inject]
        IDataService DataService { get; set; } = null!;

        /// <summary>
        /// Replaced by a new list on every successful LoadData and passed to the grid's Data, so
        /// the grid shows the new list on the next render.
        /// </summary>
        private List<ClienteDto> proveedores = new();
        /// <summary>
        /// Assigned by the component reference capture during rendering, so it is null until the
        /// grid has rendered once, which is why every use checks for null.
        /// </summary>
        private RadzenDataGrid<ClienteDto> grid0 = null!;
        /// <summary>
        /// Raw text from the search box. An empty value means no search parameter is sent.
        /// </summary>
        private string search = "";
        /// <summary>
        /// Starts true so the grid shows its loading state until the first LoadData finishes.
        /// </summary>
        private bool isLoading = true;
        /// <summary>
        /// Set only in EditRow and read in VerListaClick. Nothing in this class resets it, so it
        /// keeps the last row opened for editing across reloads.
        /// </summary>
        private ClienteDto? selectedProveedor = null;

        /// <summary>
        /// Sequence numbers are fixed literals so the renderer can match frames between renders.
        /// The tree is a page title, then a stack holding a header row, a button column, the search
        /// box and the grid row.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder =>
            {
                titleBuilder.AddContent(2, L.T("proveedores.titulo"));
            }));
            builder.CloseComponent();

            builder.OpenComponent<RadzenStack>(3);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(stackBuilder =>
            {
                stackBuilder.OpenComponent<RadzenRow>(5);
                stackBuilder.AddAttribute(6, "AlignItems", AlignItems.Center);
                stackBuilder.AddAttribute(7, "ChildContent", (RenderFragment)(rowBuilder =>
                {
                    rowBuilder.OpenComponent<RadzenColumn>(8);
                    rowBuilder.AddAttribute(9, "Size", 12);
                    rowBuilder.AddAttribute(10, "SizeMD", 6);
                    rowBuilder.AddAttribute(11, "ChildContent", (RenderFragment)(columnBuilder =>
                    {
                        columnBuilder.OpenComponent<RadzenText>(12);
                        columnBuilder.AddAttribute(13, "Text", L.T("proveedores.titulo"));
                        columnBuilder.AddAttribute(14, "TextStyle", TextStyle.H3);
                        columnBuilder.AddAttribute(15, "TagName", TagName.H1);
                        columnBuilder.AddAttribute(16, "style", "margin: 0; width: 100%");
                        columnBuilder.CloseComponent();
                    }));
                    rowBuilder.CloseComponent();
                }));
                stackBuilder.CloseComponent();

                // This column is opened directly on the stack after the header row is closed, so
                // it is a sibling of that row, not inside it.
                stackBuilder.OpenComponent<RadzenColumn>(17);
                stackBuilder.AddAttribute(18, "Size", 12);
                stackBuilder.AddAttribute(19, "SizeMD", 6);
                stackBuilder.AddAttribute(20, "Style", "text-align: right");
                stackBuilder.AddAttribute(21, "ChildContent", (RenderFragment)(columnBuilder =>
                {
                    columnBuilder.OpenComponent<RadzenSplitButton>(22);
                    columnBuilder.AddAttribute(23, "Icon", "get_app");
                    columnBuilder.AddAttribute(24, "Text", L.T("botones.exportar"));
                    // ExportClick accepts a null item and falls back to "xlsx" in that case.
                    columnBuilder.AddAttribute(25, "Click", EventCallback.Factory.Create<RadzenSplitButtonItem>(this, ExportClick));
                    columnBuilder.AddAttribute(26, "Variant", Variant.Flat);
                    columnBuilder.AddAttribute(27, "Shade", Shade.Default);
                    columnBuilder.AddAttribute(28, "Style", "margin-top: 5px");
                    columnBuilder.AddAttribute(29, "ChildContent", (RenderFragment)(itemsBuilder =>
                    {
                        itemsBuilder.OpenComponent<RadzenSplitButtonItem>(30);
                        itemsBuilder.AddAttribute(31, "Text", "Excel");
                        // This Value is the text ExportClick inserts into its message.
                        itemsBuilder.AddAttribute(32, "Value", "xlsx");
                        itemsBuilder.CloseComponent();

                        itemsBuilder.OpenComponent<RadzenSplitButtonItem>(33);
                        itemsBuilder.AddAttribute(34, "Text", "CSV");
                        itemsBuilder.AddAttribute(35, "Value", "csv");
                        itemsBuilder.CloseComponent();
                    }));
                    columnBuilder.CloseComponent();

                    columnBuilder.OpenComponent<RadzenButton>(36);
                    columnBuilder.AddAttribute(37, "Text", L.T("proveedores.listaPreciosProveedor"));
                    columnBuilder.AddAttribute(38, "Variant", Variant.Flat);
                    columnBuilder.AddAttribute(39, "Icon", "visibility");
                    columnBuilder.AddAttribute(40, "Style", "margin-top: 5px");
                    // Works only after a row has been selected, because VerListaClick reads
                    // selectedProveedor.
                    columnBuilder.AddAttribute(41, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, VerListaClick));
                    columnBuilder.CloseComponent();

                    columnBuilder.OpenComponent<RadzenButton>(42);
                    columnBuilder.AddAttribute(43, "Icon", "add_circle_outline");
                    columnBuilder.AddAttribute(44, "Text", L.T("botones.agregar"));
                    columnBuilder.AddAttribute(45, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, AddButtonClick));
                    columnBuilder.AddAttribute(46, "Variant", Variant.Flat);
                    columnBuilder.AddAttribute(47, "Style", "margin-top: 5px");
                    columnBuilder.CloseComponent();
                }));
                stackBuilder.CloseComponent();

                stackBuilder.OpenComponent<RadzenTextBox>(48);
                stackBuilder.AddAttribute(49, "Placeholder", L.T("clientes.buscarPlaceholder"));
                stackBuilder.AddAttribute(50, "style", "display: block; width: 100%");
                // Each input event runs Search, so every keystroke resets the page and issues two
                // API requests.
                stackBuilder.AddAttribute(51, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, Search));
                stackBuilder.CloseComponent();

                stackBuilder.OpenComponent<RadzenRow>(52);
                stackBuilder.AddAttribute(53, "ChildContent", (RenderFragment)(rowBuilder =>
                {
                    rowBuilder.OpenComponent<RadzenColumn>(54);
                    rowBuilder.AddAttribute(55, "SizeMD", 12);
                    rowBuilder.AddAttribute(56, "ChildContent", (RenderFragment)(columnBuilder =>
                    {
                        columnBuilder.OpenComponent<RadzenDataGrid<ClienteDto>>(57);
                        columnBuilder.AddAttribute(58, "ColumnWidth", "200px");
                        columnBuilder.AddAttribute(59, "AllowFiltering", true);
                        columnBuilder.AddAttribute(60, "FilterMode", FilterMode.SimpleWithMenu);
                        columnBuilder.AddAttribute(61, "AllowPaging", true);
                        columnBuilder.AddAttribute(62, "AllowSorting", true);
                        columnBuilder.AddAttribute(63, "ShowPagingSummary", true);
                        columnBuilder.AddAttribute(64, "PageSizeOptions", new int[] { 5, 10, 20, 30 });
                        columnBuilder.AddAttribute(65, "Data", proveedores);
                        // Selecting a row opens the edit dialog directly and also records the row
                        // for the price-list button.
                        columnBuilder.AddAttribute(66, "RowSelect", EventCallback.Factory.Create<ClienteDto>(this, EditRow));
                        columnBuilder.AddAttribute(67, "EmptyText", L.T("tablas.sinRegistros"));
                        columnBuilder.AddAttribute(68, "PagingSummaryFormat", L.T("articulos.paginaSummary"));
                        columnBuilder.AddAttribute(69, "PageSizeText", L.T("articulos.itemsPorPagina"));
                        columnBuilder.AddAttribute(70, "AllowVirtualization", true);
                        columnBuilder.AddAttribute(71, "IsLoading", isLoading);
                        columnBuilder.AddAttribute(72, "Columns", (RenderFragment)(columnsBuilder =>
                        {
                            // AddColumn uses three sequence numbers per column, so starts step by
                            // 3. For example, 73 takes 73, 74 and 75, and the next column starts
                            // at 76. The eleven columns end at 105, and the delete column starts
                            // at 106.
                            AddColumn(columnsBuilder, 73, "Nombre", "formularios.nombre");
                            AddColumn(columnsBuilder, 76, "Codigo", "formularios.codigo");
                            AddColumn(columnsBuilder, 79, "Direccion", "formularios.direccion");
                            AddColumn(columnsBuilder, 82, "ProvinciaNombre", "clientes.provincia");
                            AddColumn(columnsBuilder, 85, "Localidad", "clientes.localidad");
                            AddColumn(columnsBuilder, 88, "Cp", "formularios.codigoPostal");
                            AddColumn(columnsBuilder, 91, "Telefono", "formularios.telefono");
                            AddColumn(columnsBuilder, 94, "TipoDocNombre", "proveedores.tipoDocumento");
                            AddColumn(columnsBuilder, 97, "NroDocumento", "clientes.numDoc");
                            AddColumn(columnsBuilder, 100, "ContribuyenteNombre", "proveedores.tipoContribuyente");
                            AddColumn(columnsBuilder, 103, "ListaPreciosNombre", "proveedores.listaPrecio");

                            // Has no Property, so filtering and sorting are turned off and the
                            // content comes only from the template.
                            columnsBuilder.OpenComponent<RadzenDataGridColumn<ClienteDto>>(106);
                            columnsBuilder.AddAttribute(107, "Filterable", false);
                            columnsBuilder.AddAttribute(108, "Sortable", false);
                            columnsBuilder.AddAttribute(109, "Width", "70px");
                            columnsBuilder.AddAttribute(110, "TextAlign", TextAlign.Center);
                            columnsBuilder.AddAttribute(111, "Template", (RenderFragment<ClienteDto>)(provItem => templateBuilder =>
                            {
                                templateBuilder.OpenComponent<RadzenButton>(112);
                                templateBuilder.AddAttribute(113, "ButtonStyle", ButtonStyle.Danger);
                                templateBuilder.AddAttribute(114, "Icon", "delete");
                                templateBuilder.AddAttribute(115, "Size", ButtonSize.Medium);
                                templateBuilder.AddAttribute(116, "Shade", Shade.Default);
                                templateBuilder.AddAttribute(117, "Variant", Variant.Flat);
                                // The lambda captures provItem, so each row's button deletes the
                                // record rendered in that row.
                                templateBuilder.AddAttribute(118, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => GridDeleteButtonClick(args, provItem)));
                                // Stops the click from bubbling up to the row, so pressing delete
                                // does not also select the row and open the edit dialog.
                                templateBuilder.AddEventStopPropagationAttribute(119, "onclick", true);
                                templateBuilder.CloseComponent();
                            }));
                            columnsBuilder.CloseComponent();
                        }));
                        // Keeps grid0 pointing at the live grid instance after each render.
                        columnBuilder.AddComponentReferenceCapture(120, value => grid0 = (RadzenDataGrid<ClienteDto>)value);
                        columnBuilder.CloseComponent();
                    }));
                    rowBuilder.CloseComponent();
                }));
                stackBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Uses sequence, sequence+1 and sequence+2. Callers must leave a gap of at least three
        /// between consecutive calls, or sequence numbers collide.
        /// </summary>
        private void AddColumn(RenderTreeBuilder builder, int sequence, string property, string titleKey)
        {
            builder.OpenComponent<RadzenDataGridColumn<ClienteDto>>(sequence);
            builder.AddAttribute(sequence + 1, "Property", property);
            builder.AddAttribute(sequence + 2, "Title", L.T(titleKey));
            builder.CloseComponent();
        }

        /// <summary>
        /// Order matters: localization first, then the permission check, and data is loaded only
        /// when the permission is present.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await L.InitializeAsync();

            // The permission name is compared as this exact string.
            if (!GlobalState.TienePermiso("Modificacion de Proveedores"))
            {
                NavigationManager.NavigateTo("/no-autorizado");
                // Returning here skips LoadData, so isLoading stays true and the list stays empty.
                return;
            }

            await LoadData();
        }

        private async Task LoadData()
        {
            try
            {
                isLoading = true;
                // The search text is URL-escaped and appended to both queries. For example, "a b"
                // becomes "&search=a%20b", while an empty search adds nothing.
                var searchParam = string.IsNullOrEmpty(search) ? "" : $"&search={Uri.EscapeDataString(search)}";

                // Only the Data list of the paginated result is used, and the other fields are
                // ignored.
                var proveedoresFijosResult = await DataService.GetAsync<PaginatedResult<ClienteDto>>($"api/clientes?tipoCliente=2&baja=false{searchParam}");
                // A null result or null Data counts as an empty list, so one empty call does not
                // fail the whole load.
                var proveedoresFijos = proveedoresFijosResult?.Data ?? new List<ClienteDto>();

                // Sent only after the first request completes, so the two calls run one after the
                // other.
                var proveedoresOcasionalesResult = await DataService.GetAsync<PaginatedResult<ClienteDto>>($"api/clientes?tipoCliente=3&baja=false{searchParam}");
                var proveedoresOcasionales = proveedoresOcasionalesResult?.Data ?? new List<ClienteDto>();

                // Both lists are concatenated and ordered by Nombre. The field is assigned only
                // after both requests succeed, so a failure in either one leaves the previous list
                // in place.
                proveedores = proveedoresFijos.Concat(proveedoresOcasionales).OrderBy(p => p.Nombre).ToList();
            }
            catch (Exception)
            {
                // Any failure in either request ends up here. The user sees a localized error and
                // the grid keeps its earlier rows.
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = "Error",
                    Detail = L.T("proveedores.errorCargarDatos")
                });
            }
            finally
            {
                // Runs on success and failure alike, so the grid never stays stuck in its loading
                // state after a load attempt.
                isLoading = false;
            }
        }

        private async Task Search(ChangeEventArgs args)
        {
            // The interpolation turns a null value into an empty string, so search is never null.
            search = $"{args.Value}";
            if (grid0 != null)
            {
                // Moves back to the first page before reloading, so a narrower result does not
                // leave the grid on a page past the end.
                await grid0.GoToPage(0);
            }
            await LoadData();
        }

        async Task AddButtonClick(MouseEventArgs args)
        {
            // Awaits until the dialog closes, then reloads whatever the dialog returned, including
            // when it was cancelled.
            await DialogService.OpenAsync<AddProv>(L.T("proveedores.agregando"), null, new DialogOptions() { Width = "700px", Height = "90vh", Resizable = true, Draggable = true });
            await LoadData();
            // Actualizar el grid
            if (grid0 != null)
            {
                // Runs after LoadData has replaced the list, so the grid reloads with the new
                // data.
                await grid0.Reload();
            }
        }

        async Task EditRow(ClienteDto args)
        {
            selectedProveedor = args;
            // Only the id is passed, so the dialog works from that id rather than from this row
            // object. Afterwards only LoadData runs, with no explicit grid reload.
            await DialogService.OpenAsync<EditCli>(L.T("proveedores.editando"), new Dictionary<string, object> { { "id", args.Id } }, new DialogOptions() { Width = "700px", Height = "90vh", Resizable = true, Draggable = true });
            await LoadData();
        }

        async Task GridDeleteButtonClick(MouseEventArgs args, ClienteDto proveedor)
        {
            try
            {
                // Confirm returns a nullable bool. Comparing with true treats a dismissed dialog
                // (null) the same as cancel.
                if (await DialogService.Confirm(L.T("mensajes.confirmarEliminar"), L.T("proveedores.eliminarRegistro"), new ConfirmOptions() { CancelButtonText = L.T("botones.cancelar"), OkButtonText = L.T("botones.aceptar") }) == true)
                {
                    // If the delete call throws, the catch below shows the delete error. LoadData
                    // handles its own exceptions, so a failed reload shows the load error instead.
                    await DataService.DeleteAsync($"api/clientes/{proveedor.Id}");
                    await LoadData();
                    // Actualizar el grid
                    if (grid0 != null)
                    {
                        await grid0.Reload();
                    }
                }
            }
            catch (Exception)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = "Error",
                    Detail = L.T("proveedores.errorEliminar")
                });
            }
        }

        async Task ExportClick(RadzenSplitButtonItem? args)
        {
            // No file is produced here, only an info notification. The localized format string
            // gets the chosen item's Value, or "xlsx" when no item is given.
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Info,
                Summary = L.T("botones.exportar"),
                Detail = string.Format(L.T("proveedores.exportandoA"), args?.Value ?? "xlsx")
            });
        }

        void VerListaClick(MouseEventArgs args)
        {
            // selectedProveedor is set only by EditRow, so without a prior row selection the user
            // gets a warning instead of navigation.
            if (selectedProveedor != null)
            {
                NavigationManager.NavigateTo($"/vista-master-proveedores/{selectedProveedor.Id}");
            }
            else
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Warning,
                    Summary = L.T("formularios.seleccione"),
                    Detail = L.T("proveedores.seleccioneProveedor")
                });
            }
        }
    }
}
