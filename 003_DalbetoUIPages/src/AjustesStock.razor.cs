/*
 * Shows stock adjustment movements from the API in a filterable, sortable, paged grid and lets the
 * user view, print or delete one. The render tree is built by hand: a page title, a header row
 * with print and add buttons, and a grid whose last column holds view and delete buttons for each
 * row. OnInitializedAsync awaits the localization service's InitializeAsync before LoadData, and
 * LoadData replaces the vistaMovimientos list that the grid reads as its Data on each render.
 * Selecting a row stores selectedMovimiento, which only the print button uses, and a confirmed
 * delete reloads the list and clears that selection.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;
using Microsoft.JSInterop;

namespace Dalbeto.UI.Pages;

/// <summary>
/// The route attribute makes this component the page served at /ajustes-stock.
/// </summary>
[Route("/ajustes-stock")]
public class AjustesStock : ComponentBase
{
    /// <summary>
    /// Only ImprimirClick uses this, to call the browser's window.open.
    /// </summary>
    [Inject] private Microsoft.JSInterop.IJSRuntime JSRuntime { get; set; } = default!;
    /// <summary>
    /// Every visible label comes from L.T with a key, including the grid's filter and paging texts.
    /// </summary>
    [Inject] private ILocalizationService L { get; set; } = default!;
    [Inject] private NotificationService NotificationService { get; set; } = default!;
    [Inject] private DialogService DialogService { get; set; } = default!;
    [Inject] private NavigationManager NavigationManager { get; set; } = default!;
    [Inject] private IDataService DataService { get; set; } = default!;

    /// <summary>
    /// The grid's data source; LoadData assigns a new list instead of changing this one, and the
    /// grid picks it up on the next render.
    /// </summary>
    private List<VistaMovimientoDto> vistaMovimientos = new();
    /// <summary>
    /// Filled by the reference capture at the end of the grid's render code.
    /// </summary>
    private RadzenDataGrid<VistaMovimientoDto> grid0 = default!;
    /// <summary>
    /// Null until a row is selected; while null the print button does nothing, and it is reset to
    /// null after a delete.
    /// </summary>
    private VistaMovimientoDto? selectedMovimiento;
    /// <summary>
    /// Starts true because Blazor renders once when OnInitializedAsync first awaits, so the grid
    /// shows its loading state before data arrives.
    /// </summary>
    private bool isLoading = true;

    /// <summary>
    /// The integer passed to each builder call is a sequence number Blazor uses to diff renders;
    /// each must stay fixed for its position, and any new element needs a number not used elsewhere
    /// in this method.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        // PageTitle puts the localized title in the browser tab, and the same key is also shown as
        // the H1 heading below.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, L.T("ajustesStock.titulo"))));
        builder.CloseComponent();

        builder.OpenComponent<RadzenStack>(4);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<RadzenRow>(6);
            stack.AddComponentParameter(7, "AlignItems", AlignItems.Center);
            stack.AddAttribute(8, "ChildContent", (RenderFragment)(headerRow =>
            {
                headerRow.OpenComponent<RadzenColumn>(9);
                // In Radzen's 12-unit grid, Size 12 gives full width on small screens and SizeMD 6
                // splits the header in half from the medium breakpoint.
                headerRow.AddComponentParameter(10, "Size", (int?)12);
                headerRow.AddComponentParameter(11, "SizeMD", (int?)6);
                headerRow.AddAttribute(12, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenText>(13);
                    column.AddComponentParameter(14, "Text", L.T("ajustesStock.titulo"));
                    column.AddComponentParameter(15, "TextStyle", TextStyle.H3);
                    column.AddComponentParameter(16, "TagName", TagName.H1);
                    column.AddComponentParameter(17, "style", "margin: 0");
                    column.CloseComponent();
                }));
                headerRow.CloseComponent();

                headerRow.OpenComponent<RadzenColumn>(19);
                headerRow.AddComponentParameter(20, "Size", (int?)12);
                headerRow.AddComponentParameter(21, "SizeMD", (int?)6);
                headerRow.AddAttribute(22, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenStack>(23);
                    column.AddComponentParameter(24, "Orientation", Orientation.Horizontal);
                    column.AddComponentParameter(25, "AlignItems", AlignItems.Center);
                    column.AddComponentParameter(26, "JustifyContent", JustifyContent.End);
                    column.AddComponentParameter(27, "Gap", "0.5rem");
                    column.AddAttribute(28, "ChildContent", (RenderFragment)(buttons =>
                    {
                        buttons.OpenComponent<RadzenButton>(29);
                        buttons.AddComponentParameter(30, "Text", L.T("botones.imprimir"));
                        // Creating callbacks with this as receiver makes the component re-render
                        // after each handler finishes, which is how reloaded data and cleared
                        // selection become visible.
                        buttons.AddComponentParameter(31, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, ImprimirClick));
                        buttons.CloseComponent();

                        buttons.OpenComponent<RadzenButton>(33);
                        buttons.AddComponentParameter(34, "Text", L.T("botones.agregar"));
                        buttons.AddComponentParameter(35, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, AgregarClick));
                        buttons.CloseComponent();
                    }));
                    column.CloseComponent();
                }));
                headerRow.CloseComponent();
            }));
            stack.CloseComponent();

            stack.OpenComponent<RadzenRow>(37);
            stack.AddAttribute(38, "ChildContent", (RenderFragment)(gridRow =>
            {
                gridRow.OpenComponent<RadzenColumn>(39);
                gridRow.AddComponentParameter(40, "SizeMD", (int?)12);
                gridRow.AddAttribute(41, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenDataGrid<VistaMovimientoDto>>(42);
                    // These parameters swap the grid's built-in filter and operator captions for
                    // localized ones.
                    column.AddComponentParameter(43, "OrOperatorText", L.T("grid.o"));
                    column.AddComponentParameter(44, "AndOperatorText", L.T("grid.y"));
                    column.AddComponentParameter(45, "ContainsText", L.T("grid.contiene"));
                    column.AddComponentParameter(46, "EqualsText", L.T("grid.igual"));
                    column.AddComponentParameter(47, "NotEqualsText", L.T("grid.noEsIgual"));
                    column.AddComponentParameter(48, "StartsWithText", L.T("grid.comienzaCon"));
                    column.AddComponentParameter(49, "EndsWithText", L.T("grid.terminaCon"));
                    column.AddComponentParameter(50, "DoesNotContainText", L.T("grid.noContiene"));
                    column.AddComponentParameter(51, "IsNullText", L.T("grid.nulo"));
                    column.AddComponentParameter(52, "IsNotNullText", L.T("grid.noEsNulo"));
                    column.AddComponentParameter(53, "IsEmptyText", L.T("grid.estaVacio"));
                    column.AddComponentParameter(54, "IsNotEmptyText", L.T("grid.noEstaVacio"));
                    column.AddComponentParameter(55, "ClearFilterText", L.T("grid.limpiar"));
                    column.AddComponentParameter(56, "ApplyFilterText", L.T("grid.aplicar"));
                    column.AddComponentParameter(57, "FilterText", L.T("grid.filtro"));
                    column.AddComponentParameter(58, "LessThanText", L.T("grid.menorA"));
                    column.AddComponentParameter(59, "LessThanOrEqualsText", L.T("grid.menorOIgual"));
                    column.AddComponentParameter(60, "GreaterThanText", L.T("grid.mayorA"));
                    column.AddComponentParameter(61, "GreaterThanOrEqualsText", L.T("grid.mayorOIgual"));
                    column.AddComponentParameter(62, "ColumnWidth", "200px");
                    column.AddComponentParameter(63, "AllowFiltering", true);
                    column.AddComponentParameter(64, "FilterMode", FilterMode.SimpleWithMenu);
                    column.AddComponentParameter(65, "AllowPaging", true);
                    column.AddComponentParameter(66, "AllowSorting", true);
                    column.AddComponentParameter(67, "ShowPagingSummary", true);
                    // Page sizes the user may choose in the pager.
                    column.AddComponentParameter(68, "PageSizeOptions", (IEnumerable<int>)new[] { 5, 10, 20, 30 });
                    // Passes the list the field holds at render time, so reassigning
                    // vistaMovimientos in LoadData changes what the grid shows.
                    column.AddComponentParameter(69, "Data", (IEnumerable<VistaMovimientoDto>)vistaMovimientos);
                    // Row clicks report the row object to DataGrid0RowSelect, which keeps it for
                    // printing.
                    column.AddComponentParameter(70, "RowSelect", EventCallback.Factory.Create<VistaMovimientoDto>(this, DataGrid0RowSelect));
                    column.AddComponentParameter(71, "EmptyText", L.T("grid.sinRegistros"));
                    column.AddComponentParameter(72, "PageSizeText", L.T("grid.itemsPorPagina"));
                    column.AddComponentParameter(73, "PagingSummaryFormat", L.T("grid.paginaSummary"));
                    column.AddComponentParameter(74, "AllowVirtualization", true);
                    // Bound to the field, so the grid shows its loading indicator whenever a
                    // render happens while LoadData is running.
                    column.AddComponentParameter(75, "IsLoading", isLoading);
                    column.AddAttribute(76, "Columns", (RenderFragment)(columns =>
                    {
                        columns.OpenComponent<RadzenDataGridColumn<VistaMovimientoDto>>(77);
                        columns.AddComponentParameter(78, "Property", "Fecha");
                        columns.AddComponentParameter(79, "Title", L.T("formularios.fecha"));
                        // Shows the date as day/month/year, for example 05/03/2024.
                        columns.AddComponentParameter(80, "FormatString", "{0:dd/MM/yyyy}");
                        columns.CloseComponent();

                        columns.OpenComponent<RadzenDataGridColumn<VistaMovimientoDto>>(82);
                        columns.AddComponentParameter(83, "Property", "Tipo");
                        columns.AddComponentParameter(84, "Title", L.T("ajustesStock.tipo"));
                        columns.CloseComponent();

                        columns.OpenComponent<RadzenDataGridColumn<VistaMovimientoDto>>(86);
                        columns.AddComponentParameter(87, "Property", "Letra");
                        columns.AddComponentParameter(88, "Title", L.T("ajustesStock.letra"));
                        columns.CloseComponent();

                        columns.OpenComponent<RadzenDataGridColumn<VistaMovimientoDto>>(90);
                        columns.AddComponentParameter(91, "Property", "Pv");
                        columns.AddComponentParameter(92, "Title", L.T("ajustesStock.pv"));
                        // Pads the point-of-sale value to four digits, so 12 shows as 0012; a null
                        // Pv shows as a dash.
                        columns.AddAttribute(93, "Template", (RenderFragment<VistaMovimientoDto>)(item => cell =>
                            cell.AddContent(94, item.Pv?.ToString("0000") ?? "-")));
                        columns.CloseComponent();

                        columns.OpenComponent<RadzenDataGridColumn<VistaMovimientoDto>>(96);
                        columns.AddComponentParameter(97, "Property", "Numero");
                        columns.AddComponentParameter(98, "Title", L.T("ajustesStock.numero"));
                        // Pads the number to eight digits, so 345 shows as 00000345; a null Numero
                        // shows as a dash.
                        columns.AddAttribute(99, "Template", (RenderFragment<VistaMovimientoDto>)(item => cell =>
                            cell.AddContent(100, item.Numero?.ToString("00000000") ?? "-")));
                        columns.CloseComponent();

                        columns.OpenComponent<RadzenDataGridColumn<VistaMovimientoDto>>(102);
                        columns.AddComponentParameter(103, "Property", "Observacion");
                        columns.AddComponentParameter(104, "Title", L.T("formularios.observaciones"));
                        columns.CloseComponent();

                        columns.OpenComponent<RadzenDataGridColumn<VistaMovimientoDto>>(106);
                        columns.AddComponentParameter(107, "Property", "OpeNombre");
                        columns.AddComponentParameter(108, "Title", L.T("ajustesStock.usuario"));
                        columns.CloseComponent();

                        columns.OpenComponent<RadzenDataGridColumn<VistaMovimientoDto>>(110);
                        columns.AddComponentParameter(111, "Filterable", false);
                        columns.AddComponentParameter(112, "Sortable", false);
                        columns.AddComponentParameter(113, "Width", "120px");
                        columns.AddComponentParameter(114, "TextAlign", TextAlign.Center);
                        columns.AddComponentParameter(115, "Title", L.T("ajustesStock.acciones"));
                        // Each row's buttons capture that row's item in the lambda, so view and
                        // delete act on the clicked row regardless of which row is selected.
                        columns.AddAttribute(116, "Template", (RenderFragment<VistaMovimientoDto>)(item => cell =>
                        {
                            cell.OpenComponent<RadzenButton>(117);
                            cell.AddComponentParameter(118, "Icon", "visibility");
                            cell.AddComponentParameter(119, "ButtonStyle", ButtonStyle.Info);
                            cell.AddComponentParameter(120, "Size", ButtonSize.Small);
                            cell.AddComponentParameter(121, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => VerClick(item)));
                            cell.AddComponentParameter(122, "title", L.T("botones.ver"));
                            cell.AddComponentParameter(123, "Style", "margin-right: 4px");
                            cell.CloseComponent();

                            cell.OpenComponent<RadzenButton>(125);
                            cell.AddComponentParameter(126, "Icon", "delete");
                            cell.AddComponentParameter(127, "ButtonStyle", ButtonStyle.Danger);
                            cell.AddComponentParameter(128, "Size", ButtonSize.Small);
                            cell.AddComponentParameter(129, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => EliminarClick(item)));
                            cell.AddComponentParameter(130, "title", L.T("botones.eliminar"));
                            cell.CloseComponent();
                        }));
                        columns.CloseComponent();
                    }));
                    // Stores the rendered grid instance in grid0 each time it renders.
                    column.AddComponentReferenceCapture(131, value => grid0 = (RadzenDataGrid<VistaMovimientoDto>)value);
                    column.CloseComponent();
                }));
                gridRow.CloseComponent();
            }));
            stack.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Localization is awaited first so the texts L.T returns are in place before the data load and
    /// the renders that follow.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await L.InitializeAsync();
        await LoadData();
    }

    /// <summary>
    /// Fetches the list; a null response becomes an empty list so the grid shows its EmptyText,
    /// while an exception keeps the previous list and shows an error toast. The finally block
    /// clears isLoading on both paths.
    /// </summary>
    private async Task LoadData()
    {
        try
        {
            isLoading = true;
            var data = await DataService.GetAsync<List<VistaMovimientoDto>>("api/ajustesstock");
            vistaMovimientos = data ?? new List<VistaMovimientoDto>();
        }
        catch (Exception)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("ajustesStock.errorCargar")
            });
        }
        finally
        {
            isLoading = false;
        }
    }

    /// <summary>
    /// Only records the row; nothing is fetched until the print button is clicked.
    /// </summary>
    private void DataGrid0RowSelect(VistaMovimientoDto args)
    {
        selectedMovimiento = args;
    }

    /// <summary>
    /// Adding is done on a separate page; this one does not refresh when the user returns unless it
    /// is initialized again.
    /// </summary>
    private void AgregarClick(MouseEventArgs args)
    {
        NavigationManager.NavigateTo("/ajustes");
    }

    /// <summary>
    /// Opens the detail page by the row's Id, for example Id 42 goes to /ver-movimiento/42.
    /// </summary>
    private void VerClick(VistaMovimientoDto item)
    {
        NavigationManager.NavigateTo($"/ver-movimiento/{item.Id}");
    }

    /// <summary>
    /// Printing needs a selected row; without one the click does nothing and shows no message. It
    /// asks the API for the movement type of the selected Id and opens that type's report in a new
    /// tab. A response that is unsuccessful, lacks Data or has an empty report name also does
    /// nothing silently; only an exception raises the error toast.
    /// </summary>
    private async Task ImprimirClick(MouseEventArgs args)
    {
        if (selectedMovimiento is not null)
        {
            try
            {
                // The response is wrapped in ApiResponse, so Success and Data are checked before
                // NombreReporte is read.
                var response = await DataService.GetAsync<ApiResponse<AjusteTipoMovimientoDto>>($"api/ajustesstock/{selectedMovimiento.Id}/tipo-movimiento");

                if (response?.Success == true && response.Data != null)
                {
                    var nombreReporte = response.Data.NombreReporte;
                    if (!string.IsNullOrEmpty(nombreReporte))
                    {
                        // The report name is escaped for the query string, so a name like Ajuste
                        // Stock with Id 7 gives /reporte.html?nombre=Ajuste%20Stock&id=7.
                        var url = $"/reporte.html?nombre={Uri.EscapeDataString(nombreReporte)}&id={selectedMovimiento.Id}";
                        // The identifier open is resolved on window, so this calls
                        // window.open(url, "_blank") and opens a new tab.
                        await JSRuntime.InvokeVoidAsync("open", url, "_blank");
                    }
                }
            }
            catch (Exception)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("common.error"),
                    Detail = L.T("ajustesStock.errorTipoMov")
                });
            }
        }
    }

    /// <summary>
    /// DTO para obtener el tipo de movimiento con su NombreReporte
    /// </summary>
    public class AjusteTipoMovimientoDto
    {
        public long Id { get; set; }
        public string? Nombre { get; set; }
        /// <summary>
        /// The only member this page reads; null or empty means no report is opened.
        /// </summary>
        public string? NombreReporte { get; set; }
    }

    /// <summary>
    /// Asks for confirmation, deletes the row by Id, shows a success toast, reloads the list and
    /// clears the selection. The catch covers the dialog and the delete call, since LoadData
    /// handles its own errors; if the delete throws, the list is not reloaded and stays as it was.
    /// </summary>
    private async Task EliminarClick(VistaMovimientoDto item)
    {
        try
        {
            var confirm = await DialogService.Confirm(
                L.T("ajustesStock.confirmarEliminar"),
                L.T("ajustesStock.confirmarEliminacion"),
                new ConfirmOptions
                {
                    OkButtonText = L.T("botones.eliminar"),
                    CancelButtonText = L.T("common.cancelar")
                });

            // Confirm returns a nullable bool, and closing the dialog without choosing is not
            // true, so only an explicit OK deletes.
            if (confirm == true)
            {
                await DataService.DeleteAsync($"api/ajustesstock/{item.Id}");

                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Success,
                    Summary = L.T("common.exito"),
                    Detail = L.T("ajustesStock.eliminadoCorrectamente")
                });

                // The whole list is fetched again instead of removing the row locally; the
                // selection is cleared afterwards so printing cannot target the deleted Id.
                await LoadData();
                selectedMovimiento = null;
            }
        }
        catch (Exception)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("ajustesStock.errorEliminar")
            });
        }
    }
}
