/*
 * A Blazor page at /recibos that lists receipt movements in a Radzen data grid, with its whole UI
 * built by hand in BuildRenderTree instead of Razor markup. On initialization it awaits
 * localization setup, then LoadData fetches the rows into the recibos list, which the grid binds
 * to along with the isLoading flag. Selecting a row stores it in selectedRecibo, and the header
 * print button needs that selection before it can fetch a report name and open the report in a new
 * browser tab. Per-row buttons either navigate to a view page or delete the movement after a
 * confirmation dialog and then reload the list. Header labels, grid texts and notifications all
 * come from L.T keys.
 */
using System;
using System.Collections.Generic;
using System.Net.Http.Json;
using System.Threading.Tasks;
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
/// The Route attribute is what the router reads, so this component answers at /recibos even without
/// a .razor markup file.
/// </summary>
[Route("/recibos")]
public class Recibos : ComponentBase
{
    /// <summary>
    /// Assigned by the component reference capture inside the grid fragment each time the grid is
    /// rendered, so it is null until the first render completes.
    /// </summary>
    private RadzenDataGrid<VistaMovimientoDto> grid0 = null!;
    /// <summary>
    /// LoadData replaces this reference rather than mutating it; each render passes the current
    /// reference as the grid's Data, so a re-render after reassignment shows the new rows. It never
    /// becomes null, because a null response falls back to an empty list.
    /// </summary>
    private List<VistaMovimientoDto> recibos = new();
    /// <summary>
    /// Starts true so the first render, which can run before OnInitializedAsync finishes, shows the
    /// grid's loading state instead of the empty text.
    /// </summary>
    private bool isLoading = true;
    /// <summary>
    /// Null until the user clicks a row; ImprimirClick reads it and refuses to print while it is
    /// null.
    /// </summary>
    private VistaMovimientoDto? selectedRecibo;

    [Inject]
    private IJSRuntime JSRuntime { get; set; } = default!;

    [Inject]
    private ILocalizationService L { get; set; } = default!;

    [Inject]
    private NotificationService NotificationService { get; set; } = default!;

    [Inject]
    private DialogService DialogService { get; set; } = default!;

    [Inject]
    private NavigationManager NavigationManager { get; set; } = default!;

    [Inject]
    private IDataService DataService { get; set; } = default!;

    /// <summary>
    /// Every AddAttribute and OpenComponent call carries a hard-coded sequence number that Blazor
    /// uses to diff renders, so numbers must stay fixed per source position and increase through
    /// the method; new elements need fresh literal numbers, never computed ones. The tree is a
    /// PageTitle followed by a stack holding a header row (title column and buttons column) and a
    /// grid row.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        // PageTitle takes its text through ChildContent, so the localized title is added inside a
        // RenderFragment rather than as a plain attribute.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, L.T("recibos.titulo"))));
        builder.CloseComponent();

        builder.OpenComponent<RadzenStack>(4);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<RadzenRow>(6);
            stack.AddAttribute(7, "AlignItems", AlignItems.Center);
            stack.AddAttribute(8, "ChildContent", (RenderFragment)(headerRow =>
            {
                headerRow.OpenComponent<RadzenColumn>(9);
                // Size 12 with SizeMD 6 makes each header column full width on small screens and
                // half width from the medium breakpoint up.
                headerRow.AddAttribute(10, "Size", (int?)12);
                headerRow.AddAttribute(11, "SizeMD", (int?)6);
                headerRow.AddAttribute(12, "ChildContent", (RenderFragment)(titleColumn =>
                {
                    titleColumn.OpenComponent<RadzenText>(13);
                    titleColumn.AddAttribute(14, "Text", L.T("recibos.titulo"));
                    titleColumn.AddAttribute(15, "TextStyle", TextStyle.H3);
                    titleColumn.AddAttribute(16, "TagName", TagName.H1);
                    titleColumn.AddAttribute(17, "style", "margin: 0");
                    titleColumn.CloseComponent();
                }));
                headerRow.CloseComponent();

                headerRow.OpenComponent<RadzenColumn>(19);
                headerRow.AddAttribute(20, "Size", (int?)12);
                headerRow.AddAttribute(21, "SizeMD", (int?)6);
                headerRow.AddAttribute(22, "ChildContent", (RenderFragment)(buttonsColumn =>
                {
                    buttonsColumn.OpenComponent<RadzenStack>(23);
                    buttonsColumn.AddAttribute(24, "Orientation", Orientation.Horizontal);
                    buttonsColumn.AddAttribute(25, "AlignItems", AlignItems.Center);
                    buttonsColumn.AddAttribute(26, "JustifyContent", JustifyContent.End);
                    buttonsColumn.AddAttribute(27, "Gap", "0.5rem");
                    buttonsColumn.AddAttribute(28, "ChildContent", (RenderFragment)(buttons =>
                    {
                        buttons.OpenComponent<RadzenButton>(29);
                        buttons.AddAttribute(30, "Text", L.T("botones.imprimir"));
                        // Creating the callback with this as receiver makes Blazor re-render this
                        // component after the handler finishes, which also applies to the async
                        // ImprimirClick once its Task completes.
                        buttons.AddAttribute(31, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, ImprimirClick));
                        buttons.CloseComponent();

                        buttons.OpenComponent<RadzenButton>(33);
                        buttons.AddAttribute(34, "Text", L.T("botones.agregar"));
                        buttons.AddAttribute(35, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, AgregarClick));
                        buttons.CloseComponent();
                    }));
                    buttonsColumn.CloseComponent();
                }));
                headerRow.CloseComponent();
            }));
            stack.CloseComponent();

            stack.OpenComponent<RadzenRow>(37);
            stack.AddAttribute(38, "ChildContent", (RenderFragment)(gridRow =>
            {
                gridRow.OpenComponent<RadzenColumn>(39);
                gridRow.AddAttribute(40, "SizeMD", (int?)12);
                gridRow.AddAttribute(41, "ChildContent", (RenderFragment)(gridColumn =>
                {
                    // Filtering, sorting and paging all run in the grid over the in-memory recibos
                    // list.
                    gridColumn.OpenComponent<RadzenDataGrid<VistaMovimientoDto>>(42);
                    gridColumn.AddAttribute(43, "ColumnWidth", "200px");
                    gridColumn.AddAttribute(44, "AllowFiltering", true);
                    gridColumn.AddAttribute(45, "FilterMode", FilterMode.SimpleWithMenu);
                    gridColumn.AddAttribute(46, "AllowPaging", true);
                    gridColumn.AddAttribute(47, "AllowSorting", true);
                    gridColumn.AddAttribute(48, "ShowPagingSummary", true);
                    // The cast to IEnumerable<int> matches the parameter type exactly, since
                    // AddAttribute passes objects and the component assigns them by type.
                    gridColumn.AddAttribute(49, "PageSizeOptions", (IEnumerable<int>)new int[] { 5, 10, 20, 30 });
                    gridColumn.AddAttribute(50, "Data", (IEnumerable<VistaMovimientoDto>)recibos);
                    gridColumn.AddAttribute(51, "PageSizeText", L.T("grid.itemsPorPagina"));
                    gridColumn.AddAttribute(52, "PagingSummaryFormat", L.T("grid.paginaSummary"));
                    gridColumn.AddAttribute(53, "AllowVirtualization", true);
                    gridColumn.AddAttribute(54, "EmptyText", L.T("grid.sinRegistros"));
                    // Reflects the field's value at render time, so the spinner only changes when
                    // a render happens after isLoading is set.
                    gridColumn.AddAttribute(55, "IsLoading", isLoading);
                    // Fires with the clicked row's item; OnRowSelect only records it for printing.
                    gridColumn.AddAttribute(56, "RowSelect", EventCallback.Factory.Create<VistaMovimientoDto>(this, OnRowSelect));
                    // These attributes replace every built-in filter menu label with a localized
                    // text.
                    gridColumn.AddAttribute(57, "OrOperatorText", L.T("grid.o"));
                    gridColumn.AddAttribute(58, "AndOperatorText", L.T("grid.y"));
                    gridColumn.AddAttribute(59, "ContainsText", L.T("grid.contiene"));
                    gridColumn.AddAttribute(60, "EqualsText", L.T("grid.igual"));
                    gridColumn.AddAttribute(61, "NotEqualsText", L.T("grid.noEsIgual"));
                    gridColumn.AddAttribute(62, "StartsWithText", L.T("grid.comienzaCon"));
                    gridColumn.AddAttribute(63, "EndsWithText", L.T("grid.terminaCon"));
                    gridColumn.AddAttribute(64, "DoesNotContainText", L.T("grid.noContiene"));
                    gridColumn.AddAttribute(65, "IsNullText", L.T("grid.nulo"));
                    gridColumn.AddAttribute(66, "IsNotNullText", L.T("grid.noEsNulo"));
                    gridColumn.AddAttribute(67, "IsEmptyText", L.T("grid.estaVacio"));
                    gridColumn.AddAttribute(68, "IsNotEmptyText", L.T("grid.noEstaVacio"));
                    gridColumn.AddAttribute(69, "ClearFilterText", L.T("grid.limpiar"));
                    gridColumn.AddAttribute(70, "ApplyFilterText", L.T("grid.aplicar"));
                    gridColumn.AddAttribute(71, "FilterText", L.T("grid.filtro"));
                    gridColumn.AddAttribute(72, "LessThanText", L.T("grid.menorA"));
                    gridColumn.AddAttribute(73, "LessThanOrEqualsText", L.T("grid.menorOIgual"));
                    gridColumn.AddAttribute(74, "GreaterThanText", L.T("grid.mayorA"));
                    gridColumn.AddAttribute(75, "GreaterThanOrEqualsText", L.T("grid.mayorOIgual"));
                    gridColumn.AddAttribute(76, "Columns", (RenderFragment)(columns =>
                    {
                        columns.OpenComponent<RadzenDataGridColumn<VistaMovimientoDto>>(77);
                        columns.AddAttribute(78, "Filterable", false);
                        columns.AddAttribute(79, "Sortable", false);
                        columns.AddAttribute(80, "Width", "90px");
                        columns.AddAttribute(81, "TextAlign", TextAlign.Center);
                        // Template is a RenderFragment<VistaMovimientoDto>: data is the row being
                        // drawn and actions is its builder, so each row's lambdas capture their
                        // own row item.
                        columns.AddAttribute(82, "Template", (RenderFragment<VistaMovimientoDto>)(data => actions =>
                        {
                            actions.OpenComponent<RadzenRow>(83);
                            actions.AddAttribute(84, "Style", "text-align: center");
                            actions.AddAttribute(85, "Gap", "2px");
                            actions.AddAttribute(86, "ChildContent", (RenderFragment)(actionButtons =>
                            {
                                actionButtons.OpenComponent<RadzenButton>(87);
                                actionButtons.AddAttribute(88, "Size", ButtonSize.ExtraSmall);
                                actionButtons.AddAttribute(89, "Shade", Shade.Default);
                                actionButtons.AddAttribute(90, "Variant", Variant.Text);
                                actionButtons.AddAttribute(91, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => ViewClick(data)));
                                // Stops the button's DOM click from bubbling to the enclosing row
                                // element, so pressing view or delete does not also act as a row
                                // click.
                                actionButtons.AddEventStopPropagationAttribute(92, "onclick", true);
                                actionButtons.AddAttribute(93, "Icon", "edit");
                                actionButtons.AddAttribute(94, "Style", "border-radius: 10px");
                                actionButtons.AddAttribute(95, "title", L.T("botones.ver"));
                                actionButtons.CloseComponent();

                                actionButtons.OpenComponent<RadzenButton>(97);
                                actionButtons.AddAttribute(98, "Size", ButtonSize.ExtraSmall);
                                actionButtons.AddAttribute(99, "ButtonStyle", ButtonStyle.Danger);
                                actionButtons.AddAttribute(100, "Shade", Shade.Default);
                                actionButtons.AddAttribute(101, "Variant", Variant.Text);
                                actionButtons.AddAttribute(102, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => DeleteClick(data)));
                                actionButtons.AddEventStopPropagationAttribute(103, "onclick", true);
                                actionButtons.AddAttribute(104, "Icon", "delete");
                                actionButtons.AddAttribute(105, "Style", "border-radius: 10px");
                                actionButtons.AddAttribute(106, "title", L.T("botones.eliminar"));
                                actionButtons.CloseComponent();
                            }));
                            actions.CloseComponent();
                        }));
                        columns.CloseComponent();

                        columns.OpenComponent<RadzenDataGridColumn<VistaMovimientoDto>>(108);
                        // Property strings are resolved by name against VistaMovimientoDto for
                        // display, sort and filter, so renaming a DTO property requires changing
                        // these literals too.
                        columns.AddAttribute(109, "Property", "Fecha");
                        columns.AddAttribute(110, "Title", L.T("formularios.fecha"));
                        // {0:d} is the short date pattern of the current culture, so the shown
                        // layout follows the UI culture.
                        columns.AddAttribute(111, "FormatString", "{0:d}");
                        columns.AddAttribute(112, "Width", "120px");
                        columns.CloseComponent();

                        columns.OpenComponent<RadzenDataGridColumn<VistaMovimientoDto>>(114);
                        columns.AddAttribute(115, "Property", "TipoMov");
                        columns.AddAttribute(116, "Title", L.T("recibos.tipo"));
                        columns.AddAttribute(117, "Width", "100px");
                        columns.CloseComponent();

                        columns.OpenComponent<RadzenDataGridColumn<VistaMovimientoDto>>(119);
                        columns.AddAttribute(120, "Property", "Pv");
                        columns.AddAttribute(121, "Title", L.T("recibos.pv"));
                        columns.AddAttribute(122, "Width", "100px");
                        // Zero-pads to four digits, for example a Pv of 3 shows as 0003.
                        columns.AddAttribute(123, "FormatString", "{0:0000}");
                        columns.CloseComponent();

                        columns.OpenComponent<RadzenDataGridColumn<VistaMovimientoDto>>(125);
                        columns.AddAttribute(126, "Property", "Numero");
                        columns.AddAttribute(127, "Title", L.T("recibos.numero"));
                        columns.AddAttribute(128, "Width", "120px");
                        // Zero-pads to eight digits, for example a Numero of 1234 shows as
                        // 00001234.
                        columns.AddAttribute(129, "FormatString", "{0:00000000}");
                        columns.CloseComponent();

                        columns.OpenComponent<RadzenDataGridColumn<VistaMovimientoDto>>(131);
                        columns.AddAttribute(132, "Property", "Nombre");
                        columns.AddAttribute(133, "Title", L.T("formularios.nombre"));
                        columns.CloseComponent();

                        columns.OpenComponent<RadzenDataGridColumn<VistaMovimientoDto>>(135);
                        columns.AddAttribute(136, "Property", "Total");
                        columns.AddAttribute(137, "Title", L.T("formularios.total"));
                        // N2 gives grouping and two decimals, for example 1234.5 shows as $
                        // 1,234.50 under an en-US culture; separators follow the current culture.
                        columns.AddAttribute(138, "FormatString", "$ {0:N2}");
                        columns.AddAttribute(139, "TextAlign", TextAlign.Right);
                        columns.CloseComponent();

                        columns.OpenComponent<RadzenDataGridColumn<VistaMovimientoDto>>(141);
                        columns.AddAttribute(142, "Property", "Neto");
                        columns.AddAttribute(143, "Title", L.T("recibos.neto"));
                        columns.AddAttribute(144, "FormatString", "$ {0:N2}");
                        columns.AddAttribute(145, "TextAlign", TextAlign.Right);
                        columns.CloseComponent();

                        columns.OpenComponent<RadzenDataGridColumn<VistaMovimientoDto>>(147);
                        columns.AddAttribute(148, "Property", "Impuestos");
                        columns.AddAttribute(149, "Title", L.T("recibos.impuestos"));
                        columns.AddAttribute(150, "FormatString", "$ {0:N2}");
                        columns.AddAttribute(151, "TextAlign", TextAlign.Right);
                        columns.CloseComponent();

                        columns.OpenComponent<RadzenDataGridColumn<VistaMovimientoDto>>(153);
                        columns.AddAttribute(154, "Property", "Observacion");
                        columns.AddAttribute(155, "Title", L.T("formularios.observaciones"));
                        columns.CloseComponent();

                        columns.OpenComponent<RadzenDataGridColumn<VistaMovimientoDto>>(157);
                        columns.AddAttribute(158, "Property", "OpeNombre");
                        columns.AddAttribute(159, "Title", L.T("recibos.operador"));
                        columns.CloseComponent();
                    }));
                    // Runs when the grid instance is created and stores it in grid0.
                    gridColumn.AddComponentReferenceCapture(160, value => grid0 = (RadzenDataGrid<VistaMovimientoDto>)value);
                    gridColumn.CloseComponent();
                }));
                gridRow.CloseComponent();
            }));
            stack.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Blazor renders once as soon as the first awaited call yields, so BuildRenderTree and its L.T
    /// lookups can run before both awaits complete; another render follows when this method returns
    /// with the loaded data.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await L.InitializeAsync();
        await LoadData();
    }

    /// <summary>
    /// Sets isLoading, fetches the list and clears isLoading in finally, so the flag is reset
    /// whether the call succeeds, returns null or throws. On an exception the previous recibos list
    /// is kept and only an error notification is shown. It does not call StateHasChanged itself and
    /// relies on its caller's lifecycle or event callback to trigger the re-render.
    /// </summary>
    private async Task LoadData()
    {
        try
        {
            isLoading = true;
            var response = await DataService.GetAsync<List<VistaMovimientoDto>>("api/movimientos/recibos");
            // A null response becomes an empty list, so the grid shows its EmptyText instead of
            // failing on null data.
            recibos = response ?? new List<VistaMovimientoDto>();
        }
        catch (Exception)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("recibos.errorCargar")
            });
        }
        finally
        {
            isLoading = false;
        }
    }

    private void OnRowSelect(VistaMovimientoDto item)
    {
        selectedRecibo = item;
    }

    private void ViewClick(VistaMovimientoDto item)
    {
        // The explicit decimal-to-long conversion truncates toward zero, so an Id of 42 becomes
        // /ver-movimiento/42; an Id outside the long range throws OverflowException.
        NavigationManager.NavigateTo($"/ver-movimiento/{(long)item.Id}");
    }

    private async Task DeleteClick(VistaMovimientoDto item)
    {
        try
        {
            // The localized template receives one formatted argument built from Pv and Numero, for
            // example Pv 3 and Numero 1234 give 0003-00001234; a null Pv or Numero interpolates as
            // an empty string.
            var confirmed = await DialogService.Confirm(
                string.Format(L.T("recibos.confirmarEliminar"), $"{item.Pv:0000}-{item.Numero:00000000}"),
                L.T("recibos.confirmarEliminacion"),
                new ConfirmOptions
                {
                    OkButtonText = L.T("recibos.siEliminar"),
                    CancelButtonText = L.T("common.cancelar")
                });

            // Confirm yields a nullable bool that is null when the dialog closes without a choice,
            // so comparing with true treats that case as a cancel.
            if (confirmed == true)
            {
                // Deletion goes to api/recibos by id, while the list comes from
                // api/movimientos/recibos.
                await DataService.DeleteAsync($"api/recibos/{(long)item.Id}");
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Success,
                    Summary = L.T("common.exito"),
                    Detail = L.T("recibos.eliminadoCorrectamente")
                });
                // Reloading after the success notice removes the deleted row from the grid. If
                // DeleteAsync throws, the success notice and the reload are skipped and the catch
                // shows the error text.
                await LoadData();
            }
        }
        catch (Exception)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("recibos.errorEliminar")
            });
        }
    }

    /// <summary>
    /// Needs a selected row; it fetches the movement-type information for that row's id and, when a
    /// report name comes back, opens the report page in a new tab through JavaScript.
    /// </summary>
    private async Task ImprimirClick()
    {
        if (selectedRecibo == null)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Warning,
                Summary = L.T("common.aviso"),
                Detail = L.T("recibos.seleccioneParaImprimir")
            });
            return;
        }

        try
        {
            // The response is wrapped in ApiResponse, so both the Success flag and Data must be
            // checked before use.
            var response = await DataService.GetAsync<ApiResponse<TipoMovimientoInfoDto>>($"api/ventas/{(long)selectedRecibo.Id}/tipo-movimiento");
            // A null response, a false Success or null Data leaves the method without opening
            // anything and without any notification.
            if (response?.Success == true && response.Data != null)
            {
                var nombreReporte = response.Data.NombreReporte;
                // An empty or null report name also ends silently with nothing opened.
                if (!string.IsNullOrEmpty(nombreReporte))
                {
                    // EscapeDataString keeps spaces, ampersands and similar characters in the
                    // report name from breaking the query string, for example a name of Recibo A
                    // becomes Recibo%20A.
                    var url = $"/reporte.html?nombre={Uri.EscapeDataString(nombreReporte)}&id={(long)selectedRecibo.Id}";
                    // The identifier "open" is resolved against window, so this calls window.open
                    // with the URL and the _blank target to open a new tab.
                    await JSRuntime.InvokeVoidAsync("open", url, "_blank");
                }
            }
        }
        catch
        {
            // Any failure of the fetch or the JavaScript call reuses the same load-error text as
            // LoadData.
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("recibos.errorCargar")
            });
        }
    }

    private void AgregarClick()
    {
        // Leaves the list and routes to /recibo; no data is passed along.
        NavigationManager.NavigateTo("/recibo");
    }

    /// <summary>
    /// Row shape for the grid; property names must match the Property strings of the grid columns,
    /// and numeric fields are decimals, so Id is cast to long wherever it goes into a URL.
    /// </summary>
    public class VistaMovimientoDto
    {
        /// <summary>
        /// Non-nullable, unlike the other numeric fields, because every navigation, delete and
        /// print URL is built from it.
        /// </summary>
        public decimal Id { get; set; }
        public DateTime? Fecha { get; set; }
        public string? TipoMov { get; set; }
        public decimal? Pv { get; set; }
        public decimal? Numero { get; set; }
        public string? Nombre { get; set; }
        public decimal? Neto { get; set; }
        public decimal? Impuestos { get; set; }
        public decimal? Total { get; set; }
        public string? Observacion { get; set; }
        public string? OpeNombre { get; set; }
    }
}
