/*
 * A routed Blazor page that lists bank deposits in a Radzen data grid and lets the user add, open
 * or delete them. On initialization it awaits L.InitializeAsync and then LoadData, which fetches
 * the list from the API into the depositos field. That field is bound as the grid's Data, and
 * isLoading drives the grid's loading indicator. The header button navigates to a creation page,
 * and each row's buttons either navigate to a detail view or run a confirmed delete. After a
 * successful delete, LoadData runs again so the grid shows the server's current list.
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
/// The page answers only at this fixed path and takes no route parameters, so every instance shows
/// the full list.
/// </summary>
[Route("/depositos-bancarios")]
public class DepositosBancarios : ComponentBase
{
    /// <summary>
    /// L supplies every visible text through L.T keys, including the grid's filter labels, so
    /// adding a column or button means adding its key to the localization source as well.
    /// </summary>
    [Inject] private ILocalizationService L { get; set; } = default!;
    [Inject] private NotificationService NotificationService { get; set; } = default!;
    [Inject] private DialogService DialogService { get; set; } = default!;
    [Inject] private NavigationManager NavigationManager { get; set; } = default!;
    [Inject] private IDataService DataService { get; set; } = default!;

    /// <summary>
    /// Starts as an empty list so any render before the fetch finishes gives the grid a non-null
    /// Data. LoadData replaces this reference rather than filling it, so each render passes the
    /// latest instance.
    /// </summary>
    private List<DepositoBancarioDto> depositos = new();
    /// <summary>
    /// Filled by the reference capture on the grid once it has rendered, and null before that first
    /// render.
    /// </summary>
    private RadzenDataGrid<DepositoBancarioDto>? grid0;
    /// <summary>
    /// Set by OnRowSelect whenever the grid raises RowSelect.
    /// </summary>
    private DepositoBancarioDto? selectedDeposito;
    /// <summary>
    /// Starts true so the grid shows its loading state until the first LoadData call reaches its
    /// finally block.
    /// </summary>
    private bool isLoading = true;

    /// <summary>
    /// Hand-written render tree. The integer sequence numbers identify each call site to Blazor's
    /// diffing, so they must stay fixed and increasing through the method; reusing or reordering
    /// them can make the diff match the wrong nodes between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // PageTitle sets the browser document title to the same localized text as the heading.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, L.T("depositosBancarios.titulo"));
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n\r\n");

        // The outer stack holds two rows: a header with the title and add button, then the grid.
        builder.OpenComponent<RadzenStack>(4);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<RadzenRow>(6);
            stack.AddComponentParameter(7, "AlignItems", AlignItems.Center);
            stack.AddAttribute(8, "ChildContent", (RenderFragment)(headerRow =>
            {
                headerRow.OpenComponent<RadzenColumn>(9);
                // Size 12 gives full width on narrow screens, and SizeMD 6 makes each header
                // column half of the 12-unit row from the medium breakpoint up, so the title and
                // buttons sit side by side.
                headerRow.AddComponentParameter(10, "Size", 12);
                headerRow.AddComponentParameter(11, "SizeMD", 6);
                headerRow.AddAttribute(12, "ChildContent", (RenderFragment)(titleColumn =>
                {
                    titleColumn.OpenComponent<RadzenText>(13);
                    titleColumn.AddComponentParameter(14, "Text", L.T("depositosBancarios.titulo"));
                    titleColumn.AddComponentParameter(15, "TextStyle", TextStyle.H3);
                    titleColumn.AddComponentParameter(16, "TagName", TagName.H1);
                    titleColumn.AddComponentParameter(17, "style", "margin: 0");
                    titleColumn.CloseComponent();
                }));
                headerRow.CloseComponent();
                headerRow.AddMarkupContent(18, "\r\n        ");

                headerRow.OpenComponent<RadzenColumn>(19);
                headerRow.AddComponentParameter(20, "Size", 12);
                headerRow.AddComponentParameter(21, "SizeMD", 6);
                headerRow.AddAttribute(22, "ChildContent", (RenderFragment)(buttonColumn =>
                {
                    buttonColumn.OpenComponent<RadzenStack>(23);
                    buttonColumn.AddComponentParameter(24, "Orientation", Orientation.Horizontal);
                    buttonColumn.AddComponentParameter(25, "AlignItems", AlignItems.Center);
                    buttonColumn.AddComponentParameter(26, "JustifyContent", JustifyContent.End);
                    buttonColumn.AddComponentParameter(27, "Gap", "0.5rem");
                    buttonColumn.AddAttribute(28, "ChildContent", (RenderFragment)(buttons =>
                    {
                        buttons.OpenComponent<RadzenButton>(29);
                        buttons.AddComponentParameter(30, "Text", L.T("botones.agregar"));
                        // EventCallback.Factory with this as receiver makes the component
                        // re-render after AgregarClick runs.
                        buttons.AddComponentParameter(31, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, AgregarClick));
                        buttons.CloseComponent();
                    }));
                    buttonColumn.CloseComponent();
                }));
                headerRow.CloseComponent();
            }));
            stack.CloseComponent();
            stack.AddMarkupContent(32, "\r\n\r\n    ");

            stack.OpenComponent<RadzenRow>(33);
            stack.AddAttribute(34, "ChildContent", (RenderFragment)(gridRow =>
            {
                gridRow.OpenComponent<RadzenColumn>(35);
                gridRow.AddComponentParameter(36, "SizeMD", 12);
                gridRow.AddAttribute(37, "ChildContent", (RenderFragment)(gridColumn =>
                {
                    // The grid filters, sorts and pages in memory over the depositos list.
                    gridColumn.OpenComponent<RadzenDataGrid<DepositoBancarioDto>>(38);
                    gridColumn.AddComponentParameter(39, "ColumnWidth", "200px");
                    gridColumn.AddComponentParameter(40, "AllowFiltering", true);
                    gridColumn.AddComponentParameter(41, "FilterMode", FilterMode.SimpleWithMenu);
                    gridColumn.AddComponentParameter(42, "AllowPaging", true);
                    gridColumn.AddComponentParameter(43, "AllowSorting", true);
                    gridColumn.AddComponentParameter(44, "ShowPagingSummary", true);
                    // The cast to IEnumerable<int> makes the array match the parameter's declared
                    // type.
                    gridColumn.AddComponentParameter(45, "PageSizeOptions", (IEnumerable<int>)new[] { 5, 10, 20, 30 });
                    gridColumn.AddComponentParameter(46, "Data", (IEnumerable<DepositoBancarioDto>)depositos);
                    gridColumn.AddComponentParameter(47, "PageSizeText", L.T("grid.itemsPorPagina"));
                    gridColumn.AddComponentParameter(48, "PagingSummaryFormat", L.T("grid.paginaSummary"));
                    gridColumn.AddComponentParameter(49, "AllowVirtualization", true);
                    gridColumn.AddComponentParameter(50, "EmptyText", L.T("grid.sinRegistros"));
                    // Bound on every render, so the loading indicator follows the field's current
                    // value at render time.
                    gridColumn.AddComponentParameter(51, "IsLoading", isLoading);
                    // Row clicks pass the clicked DTO to OnRowSelect.
                    gridColumn.AddComponentParameter(52, "RowSelect", EventCallback.Factory.Create<DepositoBancarioDto>(this, OnRowSelect));
                    // The following parameters only replace the grid's built-in filter menu labels
                    // with localized text.
                    gridColumn.AddComponentParameter(53, "OrOperatorText", L.T("grid.o"));
                    gridColumn.AddComponentParameter(54, "AndOperatorText", L.T("grid.y"));
                    gridColumn.AddComponentParameter(55, "ContainsText", L.T("grid.contiene"));
                    gridColumn.AddComponentParameter(56, "EqualsText", L.T("grid.igual"));
                    gridColumn.AddComponentParameter(57, "NotEqualsText", L.T("grid.noEsIgual"));
                    gridColumn.AddComponentParameter(58, "StartsWithText", L.T("grid.comienzaCon"));
                    gridColumn.AddComponentParameter(59, "EndsWithText", L.T("grid.terminaCon"));
                    gridColumn.AddComponentParameter(60, "DoesNotContainText", L.T("grid.noContiene"));
                    gridColumn.AddComponentParameter(61, "IsNullText", L.T("grid.nulo"));
                    gridColumn.AddComponentParameter(62, "IsNotNullText", L.T("grid.noEsNulo"));
                    gridColumn.AddComponentParameter(63, "IsEmptyText", L.T("grid.estaVacio"));
                    gridColumn.AddComponentParameter(64, "IsNotEmptyText", L.T("grid.noEstaVacio"));
                    gridColumn.AddComponentParameter(65, "ClearFilterText", L.T("grid.limpiar"));
                    gridColumn.AddComponentParameter(66, "ApplyFilterText", L.T("grid.aplicar"));
                    gridColumn.AddComponentParameter(67, "FilterText", L.T("grid.filtro"));
                    gridColumn.AddComponentParameter(68, "LessThanText", L.T("grid.menorA"));
                    gridColumn.AddComponentParameter(69, "LessThanOrEqualsText", L.T("grid.menorOIgual"));
                    gridColumn.AddComponentParameter(70, "GreaterThanText", L.T("grid.mayorA"));
                    gridColumn.AddComponentParameter(71, "GreaterThanOrEqualsText", L.T("grid.mayorOIgual"));
                    gridColumn.AddAttribute(72, "Columns", (RenderFragment)(columns =>
                    {
                        columns.OpenComponent<RadzenDataGridColumn<DepositoBancarioDto>>(73);
                        columns.AddComponentParameter(74, "Filterable", false);
                        columns.AddComponentParameter(75, "Sortable", false);
                        columns.AddComponentParameter(76, "Width", "90px");
                        columns.AddComponentParameter(77, "TextAlign", TextAlign.Center);
                        // RenderFragment<T> is invoked once per row with that row's DTO. The
                        // lambdas below capture data, so each row's buttons act on their own
                        // deposit.
                        columns.AddAttribute(78, "Template", (RenderFragment<DepositoBancarioDto>)(data => actions =>
                        {
                            actions.OpenComponent<RadzenRow>(79);
                            actions.AddComponentParameter(80, "Style", "text-align: center");
                            actions.AddComponentParameter(81, "Gap", "2px");
                            actions.AddAttribute(82, "ChildContent", (RenderFragment)(actionButtons =>
                            {
                                actionButtons.OpenComponent<RadzenButton>(83);
                                actionButtons.AddComponentParameter(84, "Size", ButtonSize.ExtraSmall);
                                actionButtons.AddComponentParameter(85, "Shade", Shade.Default);
                                actionButtons.AddComponentParameter(86, "Variant", Variant.Outlined);
                                // The wrapping lambda discards the mouse arguments and passes the
                                // row's DTO to ViewClick.
                                actionButtons.AddComponentParameter(87, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs args) => ViewClick(data)));
                                // Stops the click from bubbling to the row, so pressing an action
                                // button is not also taken as a row click.
                                actionButtons.AddEventStopPropagationAttribute(88, "onclick", true);
                                actionButtons.AddComponentParameter(89, "Icon", "visibility");
                                actionButtons.AddComponentParameter(90, "Style", "border-radius: 10px");
                                actionButtons.AddComponentParameter(91, "title", L.T("botones.ver"));
                                actionButtons.CloseComponent();
                                actionButtons.AddMarkupContent(92, "\r\n                                ");

                                actionButtons.OpenComponent<RadzenButton>(93);
                                actionButtons.AddComponentParameter(94, "Size", ButtonSize.ExtraSmall);
                                actionButtons.AddComponentParameter(95, "ButtonStyle", ButtonStyle.Danger);
                                actionButtons.AddComponentParameter(96, "Shade", Shade.Default);
                                actionButtons.AddComponentParameter(97, "Variant", Variant.Outlined);
                                // DeleteClick returns a Task, and the EventCallback awaits it
                                // before the component re-renders.
                                actionButtons.AddComponentParameter(98, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs args) => DeleteClick(data)));
                                actionButtons.AddEventStopPropagationAttribute(99, "onclick", true);
                                actionButtons.AddComponentParameter(100, "Icon", "delete");
                                actionButtons.AddComponentParameter(101, "Style", "border-radius: 10px");
                                actionButtons.AddComponentParameter(102, "title", L.T("botones.eliminar"));
                                actionButtons.CloseComponent();
                            }));
                            actions.CloseComponent();
                        }));
                        columns.CloseComponent();
                        columns.AddMarkupContent(103, "\r\n                    ");

                        columns.OpenComponent<RadzenDataGridColumn<DepositoBancarioDto>>(104);
                        // Property strings must match DepositoBancarioDto property names exactly,
                        // because the grid resolves them by name for display, sorting and
                        // filtering.
                        columns.AddComponentParameter(105, "Property", "Fecha");
                        columns.AddComponentParameter(106, "Title", L.T("depositosBancarios.fecha"));
                        // {0:d} is the short date pattern of the current culture, so the shown
                        // format depends on the user's culture.
                        columns.AddComponentParameter(107, "FormatString", "{0:d}");
                        columns.AddComponentParameter(108, "Width", "120px");
                        columns.CloseComponent();
                        columns.AddMarkupContent(109, "\r\n                    ");

                        columns.OpenComponent<RadzenDataGridColumn<DepositoBancarioDto>>(110);
                        columns.AddComponentParameter(111, "Property", "Comprobante");
                        columns.AddComponentParameter(112, "Title", L.T("depositosBancarios.comprobante"));
                        columns.AddComponentParameter(113, "Width", "180px");
                        columns.CloseComponent();
                        columns.AddMarkupContent(114, "\r\n                    ");

                        columns.OpenComponent<RadzenDataGridColumn<DepositoBancarioDto>>(115);
                        columns.AddComponentParameter(116, "Property", "CuentaBancariaNombre");
                        columns.AddComponentParameter(117, "Title", L.T("depositosBancarios.cuentaBancaria"));
                        columns.CloseComponent();
                        columns.AddMarkupContent(118, "\r\n                    ");

                        columns.OpenComponent<RadzenDataGridColumn<DepositoBancarioDto>>(119);
                        columns.AddComponentParameter(120, "Property", "BancoNombre");
                        columns.AddComponentParameter(121, "Title", L.T("depositosBancarios.banco"));
                        columns.CloseComponent();
                        columns.AddMarkupContent(122, "\r\n                    ");

                        columns.OpenComponent<RadzenDataGridColumn<DepositoBancarioDto>>(123);
                        columns.AddComponentParameter(124, "Property", "Total");
                        columns.AddComponentParameter(125, "Title", L.T("depositosBancarios.total"));
                        // N2 gives two decimals with group separators in the current culture; for
                        // example, 1234.5 in en-US shows as "$ 1,234.50".
                        columns.AddComponentParameter(126, "FormatString", "$ {0:N2}");
                        columns.AddComponentParameter(127, "TextAlign", TextAlign.Right);
                        columns.AddComponentParameter(128, "Width", "150px");
                        columns.CloseComponent();
                        columns.AddMarkupContent(129, "\r\n                    ");

                        columns.OpenComponent<RadzenDataGridColumn<DepositoBancarioDto>>(130);
                        columns.AddComponentParameter(131, "Property", "Observacion");
                        columns.AddComponentParameter(132, "Title", L.T("depositosBancarios.observacion"));
                        columns.CloseComponent();
                        columns.AddMarkupContent(133, "\r\n                    ");

                        columns.OpenComponent<RadzenDataGridColumn<DepositoBancarioDto>>(134);
                        columns.AddComponentParameter(135, "Property", "Operador");
                        columns.AddComponentParameter(136, "Title", L.T("depositosBancarios.operador"));
                        columns.AddComponentParameter(137, "Width", "150px");
                        columns.CloseComponent();
                    }));
                    // Reference capture stores the rendered grid instance in grid0.
                    gridColumn.AddComponentReferenceCapture(138, value => grid0 = (RadzenDataGrid<DepositoBancarioDto>)value);
                    gridColumn.CloseComponent();
                }));
                gridRow.CloseComponent();
            }));
            stack.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Blazor renders once when this method first yields and again when it completes. The grid
    /// therefore appears in its loading state first and then with the fetched rows.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // Awaited before the data request, so the notifications LoadData may raise are built after
        // localization is initialized.
        await L.InitializeAsync();
        await LoadData();
    }

    /// <summary>
    /// Fetches all deposits and replaces the list. It does not call StateHasChanged, so the new
    /// data appears on the render that follows the awaiting lifecycle method or event handler.
    /// </summary>
    private async Task LoadData()
    {
        try
        {
            // Set again here because the delete path calls this method after isLoading has already
            // been cleared.
            isLoading = true;
            // A null response becomes an empty list, so the grid shows its empty text instead of
            // receiving null.
            depositos = await DataService.GetAsync<List<DepositoBancarioDto>>("api/depositosbancarios") ?? new();
        }
        catch (Exception)
        {
            // On failure the previous list stays in place and only a generic localized message is
            // shown; the exception details are discarded.
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("depositosBancarios.errorCargar")
            });
        }
        finally
        {
            // Runs on both success and failure, so the grid never stays stuck in the loading
            // state.
            isLoading = false;
        }
    }

    /// <summary>
    /// Only records the selection; no other state changes.
    /// </summary>
    private void OnRowSelect(DepositoBancarioDto item)
    {
        selectedDeposito = item;
    }

    /// <summary>
    /// Navigates to the detail route using the deposit's Id, so Id 42 leads to
    /// "/ver-movimiento/42".
    /// </summary>
    private void ViewClick(DepositoBancarioDto item)
    {
        NavigationManager.NavigateTo($"/ver-movimiento/{item.Id}");
    }

    /// <summary>
    /// Asks for confirmation, deletes on the server, confirms success and reloads. One catch covers
    /// both the dialog and the delete call.
    /// </summary>
    private async Task DeleteClick(DepositoBancarioDto item)
    {
        try
        {
            // Confirm returns a nullable bool once the dialog closes.
            var result = await DialogService.Confirm(
                L.T("depositosBancarios.confirmarEliminar"),
                L.T("depositosBancarios.confirmarEliminacion"),
                new ConfirmOptions
                {
                    OkButtonText = L.T("depositosBancarios.siAnular"),
                    CancelButtonText = L.T("common.cancelar")
                });

            // Comparing with true treats both false and null (a dialog closed without choosing) as
            // a cancel, so nothing is deleted in those cases.
            if (result == true)
            {
                // If this call throws, the success notification and the reload are skipped, and
                // the catch block shows the delete error instead.
                await DataService.DeleteAsync($"api/depositosbancarios/{item.Id}");
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Success,
                    Summary = L.T("common.exito"),
                    Detail = L.T("depositosBancarios.eliminadoCorrectamente")
                });
                // Reloading lets the grid reflect the server's list rather than a local removal.
                // Failures here are reported by LoadData's own catch, not by the catch below.
                await LoadData();
            }
        }
        catch (Exception)
        {
            // Reached when the dialog or the delete request throws; the list is left as it was.
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("depositosBancarios.errorEliminar")
            });
        }
    }

    /// <summary>
    /// Opens the single-deposit page with no Id in the route, unlike ViewClick.
    /// </summary>
    private void AgregarClick()
    {
        NavigationManager.NavigateTo("/deposito-bancario");
    }
}
