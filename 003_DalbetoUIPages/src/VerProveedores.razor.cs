/*
 * Blazor page that lists active clients with tipoCliente 2 and 3 in a Radzen grid, with
 * server-side search, plus edit, delete and account actions on each row. BuildRenderTree reads the
 * fields proveedores, isLoading and selectedProveedor. Every handler is wrapped in an
 * EventCallback whose receiver is this component, so the page re-renders after a handler changes
 * those fields. OnInitializedAsync awaits L.InitializeAsync and then LoadData, which fills
 * proveedores from two API queries. Search reruns LoadData on every input event, and loadVersion
 * makes sure only the newest load publishes its rows. A row chosen by click or double click is
 * written to browser localStorage by SeleccionarClick before it navigates back in history.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages;

/// <summary>
/// Routable page at /verproveedores whose markup is produced in C# by BuildRenderTree. The integers
/// passed to every builder call are sequence numbers, which Blazor uses to match frames between
/// renders. Each number must stay fixed for its source position, so new calls need fresh numbers
/// rather than a renumbering of the existing ones.
/// </summary>
[Route("/verproveedores")]
public class VerProveedores : ComponentBase
{
    [Inject]
    private ILocalizationService L { get; set; } = null!;

    /// <summary>
    /// Used only for the browser calls in SeleccionarClick and VolverClick, which write
    /// localStorage and go back in history.
    /// </summary>
    [Inject]
    private IJSRuntime JSRuntime { get; set; } = null!;

    /// <summary>
    /// Shows the error and success toasts raised by LoadData and EliminarProveedor.
    /// </summary>
    [Inject]
    private NotificationService NotificationService { get; set; } = null!;

    /// <summary>
    /// Supplies the confirmation dialog that EliminarProveedor awaits before it sends any delete
    /// request.
    /// </summary>
    [Inject]
    private DialogService DialogService { get; set; } = null!;

    /// <summary>
    /// Target of the add, edit and account handlers; the edit and account routes are built from the
    /// row's Id.
    /// </summary>
    [Inject]
    private NavigationManager NavigationManager { get; set; } = null!;

    /// <summary>
    /// Runs the list queries in LoadData and the delete call in EliminarProveedor, all against the
    /// api/clientes endpoint.
    /// </summary>
    [Inject]
    private IDataService DataService { get; set; } = null!;

    /// <summary>
    /// Rows the grid shows. It starts empty so the grid has a non-null Data source on the first
    /// render, before LoadData finishes. LoadData replaces the whole list, while EliminarProveedor
    /// removes single entries from it.
    /// </summary>
    private List<ClienteDto> proveedores = new();
    /// <summary>
    /// Grid instance set by the reference capture in BuildRenderTree. It is null until the grid has
    /// rendered once, which is why Search and EliminarProveedor check it before calling GoToPage or
    /// Reload.
    /// </summary>
    private RadzenDataGrid<ClienteDto>? grid0;
    /// <summary>
    /// Starts true so that the first render, which can happen while OnInitializedAsync is still
    /// awaiting, shows the grid's loading state rather than the empty-list text.
    /// </summary>
    private bool isLoading = true;
    /// <summary>
    /// Row chosen by a click or double click. The Seleccionar button stays disabled while this is
    /// null, and a successful delete of a row with the same Id resets it.
    /// </summary>
    private ClienteDto? selectedProveedor;
    /// <summary>
    /// Current search text. Null, empty or whitespace means LoadData sends no search parameter.
    /// </summary>
    private string? search = "";
    /// <summary>
    /// Incremented at the start of every LoadData call. A call writes its results and clears
    /// isLoading only if no newer call started while it was awaiting.
    /// </summary>
    private int loadVersion;

    /// <summary>
    /// Builds, in order: the page title, a header row with the heading and the add button, the
    /// search box, and a row holding the grid with its footer buttons. Values such as isLoading and
    /// selectedProveedor are read on each render, so they take effect only after a re-render.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // PageTitle sets the browser tab text to the same localized heading that is shown on the
        // page.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, L.T("verProveedores.titulo"));
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n");

        builder.OpenComponent<RadzenStack>(4);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<RadzenRow>(6);
            stack.AddComponentParameter(7, "AlignItems", AlignItems.Center);
            stack.AddAttribute(8, "ChildContent", (RenderFragment)(header =>
            {
                // Size 12 together with SizeMD 6 puts the title and the actions side by side on
                // medium screens and wider, and stacks them on smaller ones.
                header.OpenComponent<RadzenColumn>(9);
                header.AddComponentParameter(10, "Size", 12);
                header.AddComponentParameter(11, "SizeMD", 6);
                header.AddAttribute(12, "ChildContent", (RenderFragment)(titleColumn =>
                {
                    titleColumn.OpenComponent<RadzenText>(13);
                    titleColumn.AddComponentParameter(14, "Text", L.T("verProveedores.titulo"));
                    titleColumn.AddComponentParameter(15, "TextStyle", TextStyle.H3);
                    titleColumn.AddComponentParameter(16, "TagName", TagName.H1);
                    titleColumn.AddComponentParameter(17, "style", "margin: 0");
                    titleColumn.CloseComponent();
                }));
                header.CloseComponent();
                header.AddMarkupContent(18, "\r\n        ");

                header.OpenComponent<RadzenColumn>(19);
                header.AddComponentParameter(20, "Size", 12);
                header.AddComponentParameter(21, "SizeMD", 6);
                header.AddAttribute(22, "ChildContent", (RenderFragment)(actionsColumn =>
                {
                    actionsColumn.OpenComponent<RadzenStack>(23);
                    actionsColumn.AddComponentParameter(24, "Orientation", Orientation.Horizontal);
                    actionsColumn.AddComponentParameter(25, "AlignItems", AlignItems.Center);
                    // JustifyContent.End pushes the add button to the right edge of its half of
                    // the header.
                    actionsColumn.AddComponentParameter(26, "JustifyContent", JustifyContent.End);
                    actionsColumn.AddComponentParameter(27, "Gap", "0.5rem");
                    actionsColumn.AddAttribute(28, "ChildContent", (RenderFragment)(actions =>
                    {
                        actions.OpenComponent<RadzenButton>(29);
                        actions.AddComponentParameter(30, "Icon", "add_circle_outline");
                        actions.AddComponentParameter(31, "Text", L.T("verProveedores.agregar"));
                        // AddButtonClick only navigates away; it does not reload this page's list.
                        actions.AddComponentParameter(32, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, AddButtonClick));
                        actions.AddComponentParameter(33, "Variant", Variant.Flat);
                        actions.CloseComponent();
                    }));
                    actionsColumn.CloseComponent();
                }));
                header.CloseComponent();
            }));
            stack.CloseComponent();
            stack.AddMarkupContent(34, "\r\n    ");

            stack.OpenComponent<RadzenTextBox>(35);
            stack.AddComponentParameter(36, "Placeholder", L.T("verProveedores.buscar"));
            stack.AddComponentParameter(37, "style", "display: block; width: 100%");
            // Bound to the native oninput event, so Search and a full server reload run on each
            // keystroke, not when the box loses focus. Because loads can overlap this way,
            // loadVersion is needed to stop an older response from overwriting newer results.
            stack.AddComponentParameter(38, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, Search));
            stack.CloseComponent();
            stack.AddMarkupContent(39, "\r\n    ");

            stack.OpenComponent<RadzenRow>(40);
            stack.AddAttribute(41, "ChildContent", (RenderFragment)(gridRow =>
            {
                gridRow.OpenComponent<RadzenColumn>(42);
                gridRow.AddComponentParameter(43, "SizeMD", 12);
                gridRow.AddAttribute(44, "ChildContent", (RenderFragment)(gridColumn =>
                {
                    // The long run of Text parameters gives localized labels for the filter menus,
                    // paging summary, page-size picker and empty state. The behavior settings come
                    // after them.
                    gridColumn.OpenComponent<RadzenDataGrid<ClienteDto>>(45);
                    gridColumn.AddComponentParameter(46, "OrOperatorText", L.T("grid.o"));
                    gridColumn.AddComponentParameter(47, "AndOperatorText", L.T("grid.y"));
                    gridColumn.AddComponentParameter(48, "ContainsText", L.T("grid.contiene"));
                    gridColumn.AddComponentParameter(49, "EqualsText", L.T("grid.igual"));
                    gridColumn.AddComponentParameter(50, "NotEqualsText", L.T("grid.noEsIgual"));
                    gridColumn.AddComponentParameter(51, "StartsWithText", L.T("grid.comienzaCon"));
                    gridColumn.AddComponentParameter(52, "EndsWithText", L.T("grid.terminaCon"));
                    gridColumn.AddComponentParameter(53, "DoesNotContainText", L.T("grid.noContiene"));
                    gridColumn.AddComponentParameter(54, "IsNullText", L.T("grid.nulo"));
                    gridColumn.AddComponentParameter(55, "IsNotNullText", L.T("grid.noEsNulo"));
                    gridColumn.AddComponentParameter(56, "IsEmptyText", L.T("grid.estaVacio"));
                    gridColumn.AddComponentParameter(57, "IsNotEmptyText", L.T("grid.noEstaVacio"));
                    gridColumn.AddComponentParameter(58, "ClearFilterText", L.T("grid.limpiar"));
                    gridColumn.AddComponentParameter(59, "ApplyFilterText", L.T("grid.aplicar"));
                    gridColumn.AddComponentParameter(60, "FilterText", L.T("grid.filtro"));
                    gridColumn.AddComponentParameter(61, "LessThanText", L.T("grid.menorA"));
                    gridColumn.AddComponentParameter(62, "LessThanOrEqualsText", L.T("grid.menorOIgual"));
                    gridColumn.AddComponentParameter(63, "GreaterThanText", L.T("grid.mayorA"));
                    gridColumn.AddComponentParameter(64, "GreaterThanOrEqualsText", L.T("grid.mayorOIgual"));
                    // Default width for columns that do not set their own Width.
                    gridColumn.AddComponentParameter(65, "ColumnWidth", "200px");
                    gridColumn.AddComponentParameter(66, "AllowFiltering", true);
                    // This filtering, sorting and paging run inside the grid over the rows already
                    // loaded in proveedores. They are separate from the search text, which is sent
                    // to the server by LoadData.
                    gridColumn.AddComponentParameter(67, "FilterMode", FilterMode.SimpleWithMenu);
                    gridColumn.AddComponentParameter(68, "AllowPaging", true);
                    gridColumn.AddComponentParameter(69, "AllowSorting", true);
                    gridColumn.AddComponentParameter(70, "ShowPagingSummary", true);
                    gridColumn.AddComponentParameter(71, "PageSizeOptions", (IEnumerable<int>)new[] { 5, 10, 20, 30 });
                    // After LoadData assigns a new list, the next render passes it in here.
                    // EliminarProveedor instead removes an entry from the current list and calls
                    // Reload.
                    gridColumn.AddComponentParameter(72, "Data", (IEnumerable<ClienteDto>)proveedores);
                    // Fires when a row is selected by a click and only stores the row. The
                    // re-render that follows enables the Seleccionar button.
                    gridColumn.AddComponentParameter(73, "RowSelect", EventCallback.Factory.Create<ClienteDto>(this, OnRowSelect));
                    // A double click both selects the row and completes the selection in one step.
                    gridColumn.AddComponentParameter(74, "RowDoubleClick", EventCallback.Factory.Create<DataGridRowMouseEventArgs<ClienteDto>>(this, OnRowDoubleClick));
                    gridColumn.AddComponentParameter(75, "EmptyText", L.T("grid.sinRegistros"));
                    gridColumn.AddComponentParameter(76, "PagingSummaryFormat", L.T("grid.paginaSummary"));
                    gridColumn.AddComponentParameter(77, "PageSizeText", L.T("grid.itemsPorPagina"));
                    gridColumn.AddComponentParameter(78, "AllowVirtualization", true);
                    // The loading indicator follows isLoading as of the latest render, so it
                    // changes only when the page re-renders after LoadData sets or clears the
                    // flag.
                    gridColumn.AddComponentParameter(79, "IsLoading", isLoading);
                    gridColumn.AddAttribute(80, "Columns", (RenderFragment)(columns =>
                    {
                        columns.OpenComponent<RadzenDataGridColumn<ClienteDto>>(81);
                        // Property strings must match ClienteDto property names exactly, because
                        // the grid looks them up by name for display, sorting and filtering; a
                        // misspelled name is not caught at compile time.
                        columns.AddComponentParameter(82, "Property", "Nombre");
                        columns.AddComponentParameter(83, "Title", L.T("verProveedores.nombre"));
                        columns.CloseComponent();
                        columns.AddMarkupContent(84, "\r\n                    ");

                        columns.OpenComponent<RadzenDataGridColumn<ClienteDto>>(85);
                        columns.AddComponentParameter(86, "Property", "Codigo");
                        columns.AddComponentParameter(87, "Title", L.T("verProveedores.codigo"));
                        columns.AddComponentParameter(88, "Width", "120px");
                        columns.CloseComponent();
                        columns.AddMarkupContent(89, "\r\n                    ");

                        columns.OpenComponent<RadzenDataGridColumn<ClienteDto>>(90);
                        columns.AddComponentParameter(91, "Property", "Direccion");
                        columns.AddComponentParameter(92, "Title", L.T("verProveedores.direccion"));
                        columns.CloseComponent();
                        columns.AddMarkupContent(93, "\r\n                    ");

                        columns.OpenComponent<RadzenDataGridColumn<ClienteDto>>(94);
                        columns.AddComponentParameter(95, "Property", "Saldo");
                        columns.AddComponentParameter(96, "Title", L.T("verProveedores.saldo"));
                        columns.AddComponentParameter(97, "FormatString", "$ {0:N2}");
                        columns.AddComponentParameter(98, "TextAlign", TextAlign.End);
                        columns.AddComponentParameter(99, "Width", "120px");
                        // The template supplies the cell content. A null or zero Saldo shows
                        // nothing, a positive one is red and a negative one is green, formatted
                        // with C2, the current culture's currency format with two decimals. For
                        // example, Saldo 1500.5 renders as a red currency amount ending in .50,
                        // and -20 renders as a green one.
                        columns.AddAttribute(100, "Template", (RenderFragment<ClienteDto>)(proveedor => saldoCell =>
                        {
                            if (proveedor.Saldo.HasValue && proveedor.Saldo != 0)
                            {
                                saldoCell.OpenElement(101, "span");
                                saldoCell.AddAttribute(102, "style", proveedor.Saldo > 0 ? "color: red" : "color: green");
                                saldoCell.AddContent(103, proveedor.Saldo?.ToString("C2"));
                                saldoCell.CloseElement();
                            }
                        }));
                        columns.CloseComponent();
                        columns.AddMarkupContent(104, "\r\n                    ");

                        columns.OpenComponent<RadzenDataGridColumn<ClienteDto>>(105);
                        columns.AddComponentParameter(106, "Filterable", false);
                        columns.AddComponentParameter(107, "Sortable", false);
                        columns.AddComponentParameter(108, "Width", "45px");
                        columns.AddComponentParameter(109, "TextAlign", TextAlign.Center);
                        // The account button appears only under the same condition as the coloured
                        // amount, a non-null and non-zero Saldo, so rows without a balance get an
                        // empty cell.
                        columns.AddAttribute(110, "Template", (RenderFragment<ClienteDto>)(proveedor => ctaCteCell =>
                        {
                            if (proveedor.Saldo.HasValue && proveedor.Saldo != 0)
                            {
                                ctaCteCell.OpenComponent<RadzenButton>(111);
                                ctaCteCell.AddComponentParameter(112, "Size", ButtonSize.Small);
                                ctaCteCell.AddComponentParameter(113, "Shade", Shade.Default);
                                ctaCteCell.AddComponentParameter(114, "Variant", Variant.Text);
                                // The lambda captures this row's proveedor, so each button opens
                                // the account view for its own row.
                                ctaCteCell.AddComponentParameter(115, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs args) => VerCtaCteClick(proveedor)));
                                // Stopping propagation keeps this click from also reaching the
                                // grid row's own click handling, so pressing the button does not
                                // change the selection.
                                ctaCteCell.AddEventStopPropagationAttribute(116, "onclick", true);
                                ctaCteCell.AddComponentParameter(117, "Icon", "visibility");
                                ctaCteCell.AddComponentParameter(118, "Style", "border-radius: 10px");
                                ctaCteCell.AddComponentParameter(119, "title", L.T("verProveedores.verCtaCte"));
                                ctaCteCell.CloseComponent();
                            }
                        }));
                        columns.CloseComponent();
                        columns.AddMarkupContent(120, "\r\n                    ");

                        columns.OpenComponent<RadzenDataGridColumn<ClienteDto>>(121);
                        columns.AddComponentParameter(122, "Property", "ProvinciaNombre");
                        columns.AddComponentParameter(123, "Title", L.T("verProveedores.provincia"));
                        columns.AddComponentParameter(124, "Width", "150px");
                        columns.CloseComponent();
                        columns.AddMarkupContent(125, "\r\n                    ");

                        columns.OpenComponent<RadzenDataGridColumn<ClienteDto>>(126);
                        columns.AddComponentParameter(127, "Property", "Localidad");
                        columns.AddComponentParameter(128, "Title", L.T("verProveedores.localidad"));
                        columns.AddComponentParameter(129, "Width", "150px");
                        columns.CloseComponent();
                        columns.AddMarkupContent(130, "\r\n                    ");

                        columns.OpenComponent<RadzenDataGridColumn<ClienteDto>>(131);
                        columns.AddComponentParameter(132, "Property", "Cp");
                        columns.AddComponentParameter(133, "Title", L.T("verProveedores.cp"));
                        columns.AddComponentParameter(134, "Width", "80px");
                        columns.CloseComponent();
                        columns.AddMarkupContent(135, "\r\n                    ");

                        columns.OpenComponent<RadzenDataGridColumn<ClienteDto>>(136);
                        columns.AddComponentParameter(137, "Property", "Telefono");
                        columns.AddComponentParameter(138, "Title", L.T("verProveedores.telefono"));
                        columns.AddComponentParameter(139, "Width", "120px");
                        columns.CloseComponent();
                        columns.AddMarkupContent(140, "\r\n                    ");

                        columns.OpenComponent<RadzenDataGridColumn<ClienteDto>>(141);
                        columns.AddComponentParameter(142, "Property", "TipoDocNombre");
                        columns.AddComponentParameter(143, "Title", L.T("verProveedores.tipoDoc"));
                        columns.AddComponentParameter(144, "Width", "100px");
                        columns.CloseComponent();
                        columns.AddMarkupContent(145, "\r\n                    ");

                        columns.OpenComponent<RadzenDataGridColumn<ClienteDto>>(146);
                        columns.AddComponentParameter(147, "Property", "NroDocumento");
                        columns.AddComponentParameter(148, "Title", L.T("verProveedores.nroDoc"));
                        columns.AddComponentParameter(149, "Width", "120px");
                        columns.CloseComponent();
                        columns.AddMarkupContent(150, "\r\n                    ");

                        columns.OpenComponent<RadzenDataGridColumn<ClienteDto>>(151);
                        columns.AddComponentParameter(152, "Property", "ContribuyenteNombre");
                        columns.AddComponentParameter(153, "Title", L.T("verProveedores.contribuyente"));
                        columns.AddComponentParameter(154, "Width", "150px");
                        columns.CloseComponent();
                        columns.AddMarkupContent(155, "\r\n                    ");

                        columns.OpenComponent<RadzenDataGridColumn<ClienteDto>>(156);
                        columns.AddComponentParameter(157, "Filterable", false);
                        columns.AddComponentParameter(158, "Sortable", false);
                        columns.AddComponentParameter(159, "Width", "120px");
                        columns.AddComponentParameter(160, "TextAlign", TextAlign.Center);
                        // Edit and delete buttons are rendered for every row, unlike the account
                        // button, which depends on the balance.
                        columns.AddAttribute(161, "Template", (RenderFragment<ClienteDto>)(proveedor => actionsCell =>
                        {
                            actionsCell.OpenComponent<RadzenStack>(162);
                            actionsCell.AddComponentParameter(163, "Orientation", Orientation.Horizontal);
                            actionsCell.AddComponentParameter(164, "Gap", "0.25rem");
                            actionsCell.AddComponentParameter(165, "JustifyContent", JustifyContent.End);
                            actionsCell.AddAttribute(166, "ChildContent", (RenderFragment)(rowButtons =>
                            {
                                rowButtons.OpenComponent<RadzenButton>(167);
                                rowButtons.AddComponentParameter(168, "ButtonStyle", ButtonStyle.Primary);
                                rowButtons.AddComponentParameter(169, "Icon", "edit");
                                rowButtons.AddComponentParameter(170, "Size", ButtonSize.Medium);
                                rowButtons.AddComponentParameter(171, "Shade", Shade.Default);
                                rowButtons.AddComponentParameter(172, "Variant", Variant.Flat);
                                // Opens the /edit-cli route with this row's Id.
                                rowButtons.AddComponentParameter(173, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs args) => EditarProveedor(proveedor)));
                                rowButtons.AddEventStopPropagationAttribute(174, "onclick", true);
                                rowButtons.AddComponentParameter(175, "title", L.T("verProveedores.editar"));
                                rowButtons.CloseComponent();
                                rowButtons.AddMarkupContent(176, "\r\n                                ");

                                rowButtons.OpenComponent<RadzenButton>(177);
                                rowButtons.AddComponentParameter(178, "ButtonStyle", ButtonStyle.Danger);
                                rowButtons.AddComponentParameter(179, "Icon", "delete");
                                rowButtons.AddComponentParameter(180, "Size", ButtonSize.Medium);
                                rowButtons.AddComponentParameter(181, "Shade", Shade.Default);
                                rowButtons.AddComponentParameter(182, "Variant", Variant.Flat);
                                rowButtons.AddComponentParameter(183, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs args) => EliminarProveedor(proveedor)));
                                // Stops propagation just as the edit button does, so the
                                // confirmation dialog opens without the row being selected first.
                                rowButtons.AddEventStopPropagationAttribute(184, "onclick", true);
                                rowButtons.AddComponentParameter(185, "title", L.T("verProveedores.eliminar"));
                                rowButtons.CloseComponent();
                            }));
                            actionsCell.CloseComponent();
                        }));
                        columns.CloseComponent();
                    }));
                    // Runs on each render and keeps grid0 pointing at the current grid instance.
                    gridColumn.AddComponentReferenceCapture(186, value => grid0 = (RadzenDataGrid<ClienteDto>)value);
                    gridColumn.CloseComponent();
                    gridColumn.AddMarkupContent(187, "\r\n\r\n            ");

                    // Footer sits inside the same column as the grid, aligned to the right and
                    // spaced below it.
                    gridColumn.OpenComponent<RadzenRow>(188);
                    gridColumn.AddComponentParameter(189, "JustifyContent", JustifyContent.End);
                    gridColumn.AddComponentParameter(190, "Style", "margin-top: 20px; width: 100%");
                    gridColumn.AddAttribute(191, "ChildContent", (RenderFragment)(footer =>
                    {
                        footer.OpenComponent<RadzenButton>(192);
                        footer.AddComponentParameter(193, "Text", L.T("verProveedores.seleccionar"));
                        footer.AddComponentParameter(194, "Size", ButtonSize.Large);
                        footer.AddComponentParameter(195, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, SeleccionarClick));
                        // Evaluated on each render, so the button becomes enabled once a row click
                        // has set selectedProveedor and triggered the re-render.
                        footer.AddComponentParameter(196, "Disabled", selectedProveedor == null);
                        footer.CloseComponent();
                        footer.AddMarkupContent(197, "\r\n                ");

                        footer.OpenComponent<RadzenButton>(198);
                        footer.AddComponentParameter(199, "Text", L.T("verProveedores.volver"));
                        footer.AddComponentParameter(200, "Size", ButtonSize.Large);
                        // Leaves the page without writing any selection.
                        footer.AddComponentParameter(201, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, VolverClick));
                        footer.AddComponentParameter(202, "Style", "margin-left: 8px");
                        footer.CloseComponent();
                    }));
                    gridColumn.CloseComponent();
                }));
                gridRow.CloseComponent();
            }));
            stack.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        // Awaited before LoadData, so it completes before the first fetch and before LoadData's
        // catch builds its error texts.
        await L.InitializeAsync();
        await LoadData();
    }

    /// <summary>
    /// Fetches the rows with tipoCliente 2 and then those with tipoCliente 3, both with baja=false
    /// and the same optional search. It appends the second set after the first and sorts the
    /// combined list by Nombre before publishing it. The two requests run one after the other, and
    /// a null response or null Data from either one simply adds no rows.
    /// </summary>
    private async Task LoadData()
    {
        // Example: typing "a" and then "ab" quickly starts version 1 and then version 2. If
        // version 1 finishes last, version == loadVersion is false for it, so its rows and its
        // isLoading reset are dropped and the "ab" results remain.
        var version = ++loadVersion;
        try
        {
            // Set before the first await so the grid shows its loading state across both requests.
            isLoading = true;

            // Example: "San José" becomes "&search=San%20Jos%C3%A9", appended after baja=false in
            // both URLs. Null, empty or whitespace text adds nothing, so the unfiltered list is
            // requested.
            string searchParam = !string.IsNullOrWhiteSpace(search) ? $"&search={Uri.EscapeDataString(search)}" : "";

            // Obtener proveedores (TipoCliente=2) y ambos (TipoCliente=3)
            var responseProveedores = await DataService.GetPaginatedAsync<ClienteDto>($"api/clientes?tipoCliente=2&baja=false{searchParam}");
            var responseAmbos = await DataService.GetPaginatedAsync<ClienteDto>($"api/clientes?tipoCliente=3&baja=false{searchParam}");

            var allProveedores = new List<ClienteDto>();
            
            if (responseProveedores?.Data != null)
            {
                allProveedores.AddRange(responseProveedores.Data);
            }
            
            if (responseAmbos?.Data != null)
            {
                allProveedores.AddRange(responseAmbos.Data);
            }

            // OrderBy is stable, so entries with equal Nombre keep tipoCliente 2 rows ahead of
            // tipoCliente 3 rows. The default string comparer sorts a null Nombre first.
            if (version == loadVersion) proveedores = allProveedores.OrderBy(p => p.Nombre).ToList();
        }
        catch (Exception)
        {
            // One catch covers both requests, so a failure in the second discards the rows already
            // read from the first. The current proveedores list is left as it was.
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("verProveedores.errorCargar")
            });
        }
        finally
        {
            // Only the newest call clears the flag, so an older call that finishes first does not
            // hide the indicator while the newer load is still running.
            if (version == loadVersion) isLoading = false;
        }
    }

    /// <summary>
    /// Runs for every input event, and a null value becomes an empty string, which LoadData treats
    /// as no filter. After the load, the grid returns to the first page so a shorter result set is
    /// not viewed from a page beyond its end.
    /// </summary>
    private async Task Search(ChangeEventArgs args)
    {
        search = args.Value?.ToString() ?? "";
        await LoadData();
        if (grid0 != null) await grid0.GoToPage(0);
    }

    /// <summary>
    /// Only records the row; the automatic re-render updates the Seleccionar button.
    /// </summary>
    private void OnRowSelect(ClienteDto proveedor)
    {
        selectedProveedor = proveedor;
    }

    /// <summary>
    /// Rows without data are ignored. Otherwise the row is selected and then goes through the same
    /// path as pressing Seleccionar.
    /// </summary>
    private async Task OnRowDoubleClick(DataGridRowMouseEventArgs<ClienteDto> args)
    {
        if (args.Data != null)
        {
            selectedProveedor = args.Data;
            await SeleccionarClick();
        }
    }

    /// <summary>
    /// Opens the /add-cli-prov route.
    /// </summary>
    private void AddButtonClick()
    {
        NavigationManager.NavigateTo($"/add-cli-prov");
    }

    private void EditarProveedor(ClienteDto proveedor)
    {
        NavigationManager.NavigateTo($"/edit-cli/{proveedor.Id}");
    }

    /// <summary>
    /// Asks for confirmation with the row's Nombre inserted into the localized message through
    /// string.Format, and deletes only if the dialog returns true. Confirm gives a nullable bool,
    /// so cancelling or closing the dialog in any other way does nothing.
    /// </summary>
    private async Task EliminarProveedor(ClienteDto proveedor)
    {
        var result = await DialogService.Confirm(
            string.Format(L.T("verProveedores.confirmarEliminar"), proveedor.Nombre),
            L.T("verProveedores.confirmarEliminacion"),
            new ConfirmOptions
            {
                OkButtonText = L.T("verProveedores.eliminar"),
                CancelButtonText = L.T("common.cancelar")
            });

        if (result == true)
        {
            try
            {
                // A false result and a thrown exception both show the same delete error and leave
                // the list unchanged.
                var success = await DataService.DeleteAsync($"api/clientes/{proveedor.Id}");
                if (success)
                {
                    // Removes the row locally instead of calling LoadData, so no extra list
                    // requests are made. Remove finds the entry through ClienteDto's equality.
                    proveedores.Remove(proveedor);
                    // Compares by Id rather than by instance, so the selection is cleared even
                    // when it holds a different object for the same record.
                    if (selectedProveedor?.Id == proveedor.Id)
                        selectedProveedor = null;

                    NotificationService.Notify(new NotificationMessage
                    {
                        Severity = NotificationSeverity.Success,
                        Summary = L.T("common.exito"),
                        Detail = L.T("verProveedores.proveedorEliminado")
                    });
                    
                    // Reload makes the grid recompute its rows, paging and counts from the
                    // shortened list.
                    if (grid0 != null) await grid0.Reload();
                }
                else
                {
                    NotificationService.Notify(new NotificationMessage
                    {
                        Severity = NotificationSeverity.Error,
                        Summary = L.T("common.error"),
                        Detail = L.T("verProveedores.errorEliminar")
                    });
                }
            }
            catch (Exception)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("common.error"),
                    Detail = L.T("verProveedores.errorEliminar")
                });
            }
        }
    }

    /// <summary>
    /// Opens /vista-ctasctes with the row's Id as the idCliente query value.
    /// </summary>
    private void VerCtaCteClick(ClienteDto proveedor)
    {
        NavigationManager.NavigateTo($"/vista-ctasctes?idCliente={proveedor.Id}");
    }

    /// <summary>
    /// Does nothing when no row is selected. Example: a row with Id 42 and a null Nombre stores
    /// "42" under selected_proveedor_id and "" under selected_proveedor_nombre, then goes back. The
    /// three JS calls are awaited in order, so both keys are written before history.back leaves the
    /// page.
    /// </summary>
    private async Task SeleccionarClick()
    {
        if (selectedProveedor != null)
        {
            // Store the selected supplier's ID and name in localStorage
            await JSRuntime.InvokeVoidAsync("localStorage.setItem", "selected_proveedor_id", selectedProveedor.Id.ToString());
            await JSRuntime.InvokeVoidAsync("localStorage.setItem", "selected_proveedor_nombre", selectedProveedor.Nombre ?? "");
            await JSRuntime.InvokeVoidAsync("window.history.back");
        }
    }

    /// <summary>
    /// Goes back without touching localStorage, so any previously stored selected_proveedor values
    /// stay as they were.
    /// </summary>
    private async Task VolverClick()
    {
        await JSRuntime.InvokeVoidAsync("window.history.back");
    }
}
