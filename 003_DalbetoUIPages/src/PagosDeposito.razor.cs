/*
 * Builds, entirely in C# render-tree code, a page where the user assembles the payments for a
 * deposit and sees the movements and total the server keeps for them. On initialisation it loads
 * the payment types, the current movements and the server-computed total, and shows only a
 * progress bar until that finishes. Clicking a payment type, or pressing OK, posts one payment.
 * Deleting a grid row removes one. Both then re-read the movement list and the total from the
 * server instead of changing them locally. Finalizar re-checks that movements exist, posts the
 * finalisation, stores the returned id and total in local storage, and navigates to a follow-up
 * page chosen from the result flags. The render methods read the private fields directly, so each
 * handler changes those fields and the next render shows the change.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Blazored.LocalStorage;
using Radzen;
using Radzen.Blazor;
using System.Linq.Expressions;
using System.Net.Http.Json;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages;

/// <summary>
/// Routable component with no markup template; BuildRenderTree below is its whole view, and each
/// field it reads is reflected on the re-render that follows an event handler.
/// </summary>
[Route("/pagos-deposito")]
public class PagosDeposito : ComponentBase
{
    /// <summary>
    /// Called with a key string for each rendered caption and message; OnInitializedAsync awaits
    /// its InitializeAsync before any data is loaded.
    /// </summary>
    [Inject] private ILocalizationService L { get; set; } = default!;
    /// <summary>
    /// Only written in FinalizarClick, to hand the finalisation result's id and total (or a ready
    /// flag) to the page navigated to next.
    /// </summary>
    [Inject] private ILocalStorageService LocalStorage { get; set; } = default!;
    [Inject] private NotificationService NotificationService { get; set; } = default!;
    [Inject] private DialogService DialogService { get; set; } = default!;
    /// <summary>
    /// Used only by CancelarClick, to invoke window.history.back in the browser.
    /// </summary>
    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
    [Inject] private NavigationManager NavigationManager { get; set; } = default!;
    /// <summary>
    /// Every server call goes through this; a null result from GetAsync is replaced with an empty
    /// list so the render code never sees null collections.
    /// </summary>
    [Inject] private IDataService DataService { get; set; } = default!;

    /// <summary>
    /// Set by the component reference capture in RenderResumen, so it stays unassigned until the
    /// grid has rendered once; AddPayment and DeletePagoClick check it for null before calling
    /// Reload.
    /// </summary>
    private RadzenDataGrid<VistaPagoMovimientoDto> grid0 = default!;
    /// <summary>
    /// Payment types shown in the data list; replaced only by LoadPageData.
    /// </summary>
    private List<TipoPagoDto> tiposPagos = new();
    /// <summary>
    /// Mirror of the server's movement list; replaced wholesale after every load, add, delete and
    /// at the start of FinalizarClick, never edited item by item.
    /// </summary>
    private List<VistaPagoMovimientoDto> pagosMovimientos = new();
    /// <summary>
    /// 0 until a type is clicked; each card compares its own Id with this to choose between the
    /// select and the selected button.
    /// </summary>
    private long selectedTipoPagoId = 0;
    /// <summary>
    /// Null until a type is clicked; AddButtonClick and AddPayment both refuse to post while it is
    /// null, and it stays set after a payment is added.
    /// </summary>
    private TipoPagoDto? selectedTipoPago = null;
    /// <summary>
    /// Amount bound to the numeric input; reset to 0 after a successful load, add or delete, by the
    /// clear button, and forced to 0 before posting a card or third-party-cheque type.
    /// </summary>
    private decimal importe = 0;
    /// <summary>
    /// Taken from the server's total endpoint by CalculateTotals rather than summed from
    /// pagosMovimientos; falls back to 0 when the response or its Data is null.
    /// </summary>
    private decimal totalPagos = 0;
    /// <summary>
    /// Starts true so the very first render, before OnInitializedAsync completes, shows only the
    /// heading and the progress bar.
    /// </summary>
    private bool isLoading = true;
    /// <summary>
    /// Bound to IsBusy on the Finalizar button so it shows the busy text while the finalise request
    /// is pending.
    /// </summary>
    private bool isProcessing = false;
    /// <summary>
    /// Controls the warning in the toolbar; set by AddButtonClick and FinalizarClick, cleared
    /// whenever a payment type is clicked.
    /// </summary>
    private bool alertVisible = false;
    private string alertMessage = "";

    /// <summary>
    /// Sequence numbers are literals local to each builder or nested fragment, so they restart at 0
    /// inside every lambda; the renderer relies on them staying constant between renders to diff
    /// the tree.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, L.T("pagosDeposito.titulo"))));
        builder.CloseComponent();

        builder.OpenComponent<RadzenStack>(2);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)RenderPageContent);
        builder.CloseComponent();
    }

    private void RenderPageContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenRow>(0);
        builder.AddAttribute(1, "AlignItems", AlignItems.Center);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenComponent<RadzenColumn>(0);
            row.AddAttribute(1, "Size", (int?)12);
            row.AddAttribute(2, "SizeMD", (int?)6);
            row.AddAttribute(3, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<RadzenText>(0);
                column.AddAttribute(1, "Text", L.T("pagosDeposito.titulo"));
                column.AddAttribute(2, "TextStyle", TextStyle.H3);
                column.AddAttribute(3, "TagName", TagName.H1);
                column.AddAttribute(4, "style", "margin: 0");
                column.CloseComponent();
            }));
            row.CloseComponent();
        }));
        builder.CloseComponent();

        // While loading, return after the progress bar so the toolbar, type list and summary are
        // absent; grid0 therefore is not captured until the first render after loading ends.
        if (isLoading)
        {
            builder.OpenComponent<RadzenProgressBar>(3);
            builder.AddAttribute(4, "Mode", ProgressBarMode.Indeterminate);
            builder.AddAttribute(5, "Style", "width: 100%; margin-top: 20px");
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<RadzenRow>(6);
        builder.AddAttribute(7, "AlignItems", AlignItems.Center);
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenComponent<RadzenColumn>(0);
            row.AddAttribute(1, "Size", (int?)12);
            row.AddAttribute(2, "SizeMD", (int?)6);
            row.AddAttribute(3, "ChildContent", (RenderFragment)RenderToolbar);
            row.CloseComponent();
        }));
        builder.CloseComponent();

        // Two columns side by side on medium screens and stacked below that: the payment-type
        // panel on the left, the total, grid and action buttons on the right.
        builder.OpenComponent<RadzenRow>(9);
        builder.AddAttribute(10, "Style", "width: 100%");
        builder.AddAttribute(11, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenComponent<RadzenColumn>(0);
            row.AddAttribute(1, "SizeMD", (int?)6);
            row.AddAttribute(2, "SizeSM", (int?)12);
            row.AddAttribute(3, "Size", (int?)12);
            row.AddAttribute(4, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<RadzenPanel>(0);
                column.AddAttribute(1, "HeaderTemplate", (RenderFragment)RenderPanelHeader);
                column.AddAttribute(2, "ChildContent", (RenderFragment)RenderTiposPago);
                column.CloseComponent();
            }));
            row.CloseComponent();

            row.OpenComponent<RadzenColumn>(5);
            row.AddAttribute(6, "SizeMD", (int?)6);
            row.AddAttribute(7, "Style", "height: 100%");
            row.AddAttribute(8, "Size", (int?)12);
            row.AddAttribute(9, "ChildContent", (RenderFragment)RenderResumen);
            row.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderToolbar(RenderTreeBuilder builder)
    {
        // The alert stays in the tree on every render and only its Visible attribute changes, so
        // its message text is always alertMessage's current value.
        builder.OpenComponent<RadzenAlert>(0);
        builder.AddAttribute(1, "AlertStyle", AlertStyle.Warning);
        builder.AddAttribute(2, "Text", alertMessage);
        builder.AddAttribute(3, "Visible", alertVisible);
        builder.AddAttribute(4, "AllowClose", false);
        builder.CloseComponent();

        builder.OpenComponent<RadzenStack>(5);
        builder.AddAttribute(6, "Orientation", Orientation.Horizontal);
        builder.AddAttribute(7, "AlignItems", AlignItems.Center);
        builder.AddAttribute(8, "JustifyContent", JustifyContent.Start);
        builder.AddAttribute(9, "Gap", "0.5rem");
        builder.AddAttribute(10, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<RadzenNumeric<decimal>>(0);
            stack.AddAttribute(1, "Format", "N2");
            stack.AddAttribute(2, "Value", importe);
            // Together with ValueExpression this is the hand-written form of @bind-Value: typing
            // writes importe, and the next render passes it back through Value.
            stack.AddAttribute(3, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => { importe = value; }));
            stack.AddAttribute(4, "ValueExpression", (Expression<Func<decimal>>)(() => importe));
            stack.CloseComponent();

            stack.OpenComponent<RadzenButton>(5);
            stack.AddAttribute(6, "Icon", "add_circle_outline");
            stack.AddAttribute(7, "Text", "OK");
            // OK posts importe for the already-selected type via AddButtonClick, which warns
            // instead when no type is selected.
            stack.AddAttribute(8, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, AddButtonClick));
            stack.AddAttribute(9, "Variant", Variant.Flat);
            stack.CloseComponent();

            stack.OpenComponent<RadzenButton>(10);
            stack.AddAttribute(11, "Icon", "delete");
            stack.AddAttribute(12, "Text", "");
            stack.AddAttribute(13, "Variant", Variant.Flat);
            // Icon-only button that clears the typed amount; it makes no server call and leaves
            // existing movements untouched.
            stack.AddAttribute(14, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, LimpiarClick));
            stack.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderPanelHeader(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenText>(0);
        builder.AddAttribute(1, "TextStyle", TextStyle.H6);
        builder.AddAttribute(2, "Class", "rz-display-flex rz-align-items-center rz-m-0");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(header =>
        {
            header.OpenComponent<RadzenIcon>(0);
            header.AddAttribute(1, "Icon", "account_balance");
            header.AddAttribute(2, "class", "rz-mr-1");
            header.CloseComponent();
            header.OpenElement(3, "b");
            header.AddContent(4, L.T("pagosDeposito.formasDePago"));
            header.CloseElement();
        }));
        builder.CloseComponent();
    }

    private void RenderTiposPago(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenCard>(0);
        builder.AddAttribute(1, "Style", "padding: 10px");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(card =>
        {
            // Shows five types per page; each item is drawn by RenderTipoPago, which captures that
            // item so its click handlers know which type was chosen.
            card.OpenComponent<RadzenDataList<TipoPagoDto>>(0);
            card.AddAttribute(1, "WrapItems", true);
            card.AddAttribute(2, "PageSize", 5);
            card.AddAttribute(3, "PagerHorizontalAlign", HorizontalAlign.Left);
            card.AddAttribute(4, "ShowPagingSummary", true);
            card.AddAttribute(5, "Data", (IEnumerable<TipoPagoDto>)tiposPagos);
            card.AddAttribute(6, "Template", (RenderFragment<TipoPagoDto>)RenderTipoPago);
            card.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Returns the template for one type. The image and the select button both call TipoPagoClick
    /// with this item. Two rows with complementary Visible conditions swap the select button for a
    /// selected badge, so after clicking the card whose Id is 7, that card shows the badge and
    /// every card with another Id shows the select button.
    /// </summary>
    private RenderFragment RenderTipoPago(TipoPagoDto tipoPago) => builder =>
    {
        builder.OpenComponent<RadzenCard>(0);
        builder.AddAttribute(1, "Style", "width: 30%; padding: 5px");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<RadzenRow>(0);
            card.AddAttribute(1, "Style", "width: 100%; height: 20px");
            card.AddAttribute(2, "JustifyContent", JustifyContent.Center);
            card.AddAttribute(3, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenText>(0);
                row.AddAttribute(1, "TextStyle", TextStyle.Subtitle2);
                row.AddAttribute(2, "Class", "rz-mb-0");
                row.AddAttribute(3, "Style", "width: 100%; text-align: center");
                row.AddAttribute(4, "ChildContent", (RenderFragment)(text => text.AddContent(0, tipoPago.Nombre)));
                row.CloseComponent();
                row.AddMarkupContent(5, "<hr style=\"border: none; background-color: var(--rz-text-disabled-color); height: 1px; margin: 1rem 0;\">");
            }));
            card.CloseComponent();

            card.OpenComponent<RadzenRow>(4);
            card.AddAttribute(5, "Style", "width: 100%; margin-top: 5px");
            card.AddAttribute(6, "JustifyContent", JustifyContent.Center);
            card.AddAttribute(7, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenImage>(0);
                row.AddAttribute(1, "Path", tipoPago.Imagen);
                row.AddAttribute(2, "Style", "width: 64px; height: 62px");
                row.AddAttribute(3, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => TipoPagoClick(args, tipoPago)));
                row.AddAttribute(4, "class", "rz-gravatar");
                row.CloseComponent();
            }));
            card.CloseComponent();

            card.OpenComponent<RadzenStack>(8);
            card.AddAttribute(9, "Style", "width: 100%; margin-top: 10px");
            card.AddAttribute(10, "JustifyContent", JustifyContent.Center);
            card.AddAttribute(11, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<RadzenRow>(0);
                stack.AddAttribute(1, "JustifyContent", JustifyContent.Center);
                stack.AddAttribute(2, "Visible", selectedTipoPagoId != tipoPago.Id);
                stack.AddAttribute(3, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenComponent<RadzenButton>(0);
                    row.AddAttribute(1, "Text", L.T("botones.seleccionar"));
                    row.AddAttribute(2, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => TipoPagoClick(args, tipoPago)));
                    row.AddAttribute(3, "Style", "width: 100px");
                    row.AddAttribute(4, "Size", ButtonSize.ExtraSmall);
                    row.CloseComponent();
                }));
                stack.CloseComponent();

                stack.OpenComponent<RadzenRow>(4);
                stack.AddAttribute(5, "JustifyContent", JustifyContent.Center);
                stack.AddAttribute(6, "Visible", selectedTipoPagoId == tipoPago.Id);
                stack.AddAttribute(7, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenComponent<RadzenButton>(0);
                    row.AddAttribute(1, "Text", L.T("botones.seleccionado"));
                    // The selected badge has no Click handler, so clicking the chosen type again
                    // is only possible through its image.
                    row.AddAttribute(2, "Style", "background-color: #fe9300; width: 100px");
                    row.AddAttribute(3, "Size", ButtonSize.ExtraSmall);
                    row.CloseComponent();
                }));
                stack.CloseComponent();
            }));
            card.CloseComponent();
        }));
        builder.CloseComponent();
    };

    private void RenderResumen(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenCard>(0);
        builder.AddAttribute(1, "Style", "width: 100%");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<RadzenRow>(0);
            card.AddAttribute(1, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenColumn>(0);
                row.AddAttribute(1, "Style", "width: 50%");
                row.AddAttribute(2, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenText>(0);
                    column.AddAttribute(1, "Text", L.T("pagosDeposito.totalDeposito"));
                    column.AddAttribute(2, "TextStyle", TextStyle.H5);
                    column.AddAttribute(3, "Style", "width: 100%");
                    column.CloseComponent();
                }));
                row.CloseComponent();

                row.OpenComponent<RadzenColumn>(3);
                row.AddAttribute(4, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenText>(0);
                    // Total rendered as "$ " plus N2, e.g. 1234.5 becomes "$ 1,234.50" under a
                    // culture that groups with commas and uses a dot for decimals.
                    column.AddAttribute(1, "Text", $"$ {totalPagos:N2}");
                    column.AddAttribute(2, "TextAlign", TextAlign.End);
                    column.AddAttribute(3, "TextStyle", TextStyle.H5);
                    column.CloseComponent();
                }));
                row.CloseComponent();
            }));
            card.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<RadzenDataGrid<VistaPagoMovimientoDto>>(3);
        // The list instance is replaced rather than mutated by the handlers, so each render hands
        // the grid the current list.
        builder.AddAttribute(4, "Data", (IEnumerable<VistaPagoMovimientoDto>)pagosMovimientos);
        builder.AddAttribute(5, "EmptyText", L.T("pagosDeposito.sinPagos"));
        // Virtualization with paging off keeps every movement in one scrolling list.
        builder.AddAttribute(6, "AllowVirtualization", true);
        builder.AddAttribute(7, "AllowColumnResize", false);
        builder.AddAttribute(8, "AllowFiltering", false);
        builder.AddAttribute(9, "AllowPaging", false);
        builder.AddAttribute(10, "Columns", (RenderFragment)RenderGridColumns);
        // Captures the grid instance into grid0 on each render where the grid exists.
        builder.AddComponentReferenceCapture(11, value => grid0 = (RadzenDataGrid<VistaPagoMovimientoDto>)value);
        builder.CloseComponent();

        builder.OpenComponent<RadzenRow>(12);
        builder.AddAttribute(13, "JustifyContent", JustifyContent.End);
        builder.AddAttribute(14, "Style", "margin-top: 20px");
        builder.AddAttribute(15, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenComponent<RadzenButton>(0);
            row.AddAttribute(1, "Text", L.T("botones.finalizar"));
            row.AddAttribute(2, "Size", ButtonSize.Large);
            // FinalizarClick validates and finalises; the button is shown busy while isProcessing
            // is true.
            row.AddAttribute(3, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, FinalizarClick));
            row.AddAttribute(4, "IsBusy", isProcessing);
            row.AddAttribute(5, "BusyText", L.T("botones.procesando"));
            row.CloseComponent();

            row.OpenComponent<RadzenButton>(6);
            row.AddAttribute(7, "Text", L.T("botones.cancelar"));
            row.AddAttribute(8, "Size", ButtonSize.Large);
            // Cancel only goes back in browser history; it does not delete the movements already
            // posted.
            row.AddAttribute(9, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelarClick));
            row.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The Property strings are resolved against VistaPagoMovimientoDto by name, so renaming Nombre
    /// or Importe there without updating these strings breaks the columns.
    /// </summary>
    private void RenderGridColumns(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenDataGridColumn<VistaPagoMovimientoDto>>(0);
        builder.AddAttribute(1, "Property", "Imagen");
        builder.AddAttribute(2, "Title", L.T("grid.imagen"));
        builder.AddAttribute(3, "Width", "80px");
        // The image column uses a template so the cell shows the picture at pago.Imagen instead of
        // the path text.
        builder.AddAttribute(4, "Template", (RenderFragment<VistaPagoMovimientoDto>)(pago => cell =>
        {
            cell.OpenComponent<RadzenImage>(0);
            cell.AddAttribute(1, "Path", pago.Imagen);
            cell.AddAttribute(2, "class", "rz-gravatar");
            cell.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<RadzenDataGridColumn<VistaPagoMovimientoDto>>(5);
        builder.AddAttribute(6, "Property", "Nombre");
        builder.AddAttribute(7, "Title", L.T("grid.nombre"));
        builder.AddAttribute(8, "Width", "200px");
        builder.CloseComponent();

        builder.OpenComponent<RadzenDataGridColumn<VistaPagoMovimientoDto>>(9);
        builder.AddAttribute(10, "Property", "Importe");
        builder.AddAttribute(11, "Title", L.T("grid.importe"));
        // Same "$ " plus N2 pattern as the total, so row amounts and the total line up visually.
        builder.AddAttribute(12, "FormatString", "$ {0:N2}");
        builder.AddAttribute(13, "TextAlign", TextAlign.End);
        builder.AddAttribute(14, "Width", "100px");
        builder.CloseComponent();

        builder.OpenComponent<RadzenDataGridColumn<VistaPagoMovimientoDto>>(15);
        builder.AddAttribute(16, "Filterable", false);
        builder.AddAttribute(17, "Sortable", false);
        builder.AddAttribute(18, "Width", "70px");
        builder.AddAttribute(19, "TextAlign", TextAlign.Center);
        builder.AddAttribute(20, "Template", (RenderFragment<VistaPagoMovimientoDto>)(pago => cell =>
        {
            cell.OpenComponent<RadzenButton>(0);
            cell.AddAttribute(1, "ButtonStyle", ButtonStyle.Danger);
            cell.AddAttribute(2, "Icon", "delete");
            cell.AddAttribute(3, "Size", ButtonSize.Medium);
            cell.AddAttribute(4, "Shade", Shade.Default);
            cell.AddAttribute(5, "Variant", Variant.Flat);
            // Each row's delete button captures its own movement, so DeletePagoClick receives the
            // row's Id.
            cell.AddAttribute(6, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => DeletePagoClick(args, pago)));
            // Stops the click from propagating past the button to the grid row.
            cell.AddEventStopPropagationAttribute(7, "onclick", true);
            cell.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Awaits InitializeAsync first, so every T lookup in LoadPageData and in the renders that
    /// follow comes after it.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await L.InitializeAsync();
        await LoadPageData();
    }

    /// <summary>
    /// Runs the three requests in sequence; an exception at any step skips the rest and shows one
    /// error notification. finally always clears isLoading, so the page renders even after a
    /// failure. If the movements call throws, tiposPagos keeps the list just loaded and
    /// pagosMovimientos keeps its previous value (empty on first load).
    /// </summary>
    private async Task LoadPageData()
    {
        try
        {
            isLoading = true;

            // The filtro value is passed to the server as is; this page does no filtering of its
            // own.
            var tiposPagosResponse = await DataService.GetAsync<List<TipoPagoDto>>("api/pagos/tipos-pago?filtro=B");
            tiposPagos = tiposPagosResponse ?? new List<TipoPagoDto>();

            var pagosResponse = await DataService.GetAsync<List<VistaPagoMovimientoDto>>("api/pagos/movimientos");
            pagosMovimientos = pagosResponse ?? new List<VistaPagoMovimientoDto>();

            // The total comes from a separate request, so it reflects the server's sum at that
            // moment.
            await CalculateTotals();

            importe = 0;
        }
        catch (Exception)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("common.errorCargarDatos")
            });
        }
        finally
        {
            isLoading = false;
        }
    }

    /// <summary>
    /// Reads the total out of the ApiResponse wrapper; a null response or null Data gives 0.
    /// Exceptions are not caught here, so they reach the calling method's catch block.
    /// </summary>
    private async Task CalculateTotals()
    {
        var totalResponse = await DataService.GetAsync<ApiResponse<TotalPagosDto>>("api/pagos/total");
        totalPagos = totalResponse?.Data?.TotalPagos ?? 0;
    }

    /// <summary>
    /// True when Accion is exactly "Tarjetas" (case-sensitive), or when it contains both "Cheques"
    /// and "Terceros" in any case and order. So "cheques de terceros" matches, "tarjetas" does not,
    /// "Cheques" alone does not, and a null Accion gives false.
    /// </summary>
    private bool EsTarjetaOChequesTerceros(TipoPagoDto tipoPago)
    {
        return tipoPago.Accion == "Tarjetas" ||
               (tipoPago.Accion?.Contains("Cheques", StringComparison.OrdinalIgnoreCase) == true &&
                tipoPago.Accion?.Contains("Terceros", StringComparison.OrdinalIgnoreCase) == true);
    }

    /// <summary>
    /// Records the selection and hides any warning. Card and third-party-cheque types are posted at
    /// once with amount 0. Other types are posted only when importe is non-zero, so typing 150 then
    /// clicking a type posts 150 and resets the field, while clicking with 0 just selects the type
    /// and waits for OK.
    /// </summary>
    private async Task TipoPagoClick(MouseEventArgs args, TipoPagoDto tipoPago)
    {
        selectedTipoPagoId = tipoPago.Id;
        selectedTipoPago = tipoPago;

        alertVisible = false;

        if (EsTarjetaOChequesTerceros(tipoPago))
        {
            // Zeroes the typed amount so these types are always posted with 0, whatever was in the
            // field.
            importe = 0m;
            await AddPayment();
        }
        else if (importe != 0m)
        {
            await AddPayment();
        }
    }

    /// <summary>
    /// Guards only the selection, not the amount, so OK with importe at 0 still posts a zero
    /// payment for the chosen type.
    /// </summary>
    private async Task AddButtonClick(MouseEventArgs args)
    {
        if (selectedTipoPago == null)
        {
            alertMessage = L.T("pagosDeposito.seleccioneFormaPago");
            alertVisible = true;
            return;
        }

        await AddPayment();
    }

    /// <summary>
    /// Posts the selected type's Id and the current importe as an anonymous object. It then reloads
    /// movements and the total from the server, resets importe, and reloads the grid. On any
    /// exception a notification is shown, and importe and the current lists are left as they were.
    /// </summary>
    private async Task AddPayment()
    {
        if (selectedTipoPago == null) return;

        try
        {
            var request = new { IdTipoPago = selectedTipoPago.Id, Importe = importe };
            var result = await DataService.PostAsync<ApiResponse<decimal>>("api/pagos", request);

            var pagosResponse = await DataService.GetAsync<List<VistaPagoMovimientoDto>>("api/pagos/movimientos");
            pagosMovimientos = pagosResponse ?? new List<VistaPagoMovimientoDto>();

            await CalculateTotals();

            importe = 0;

            // grid0 is unset until the grid first renders, hence the check before Reload.
            if (grid0 != null)
                await grid0.Reload();
        }
        catch (Exception)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("pagosDeposito.errorAgregarPago")
            });
        }
    }

    /// <summary>
    /// Deletes by the row's Id, then refreshes movements, total and grid the same way AddPayment
    /// does, also clearing any typed amount. A failure at any step shows the delete error, and the
    /// lists stay as they were before the failed step.
    /// </summary>
    private async Task DeletePagoClick(MouseEventArgs args, VistaPagoMovimientoDto pago)
    {
        try
        {
            await DataService.DeleteAsync($"api/pagos/{pago.Id}");

            var pagosResponse = await DataService.GetAsync<List<VistaPagoMovimientoDto>>("api/pagos/movimientos");
            pagosMovimientos = pagosResponse ?? new List<VistaPagoMovimientoDto>();

            await CalculateTotals();

            importe = 0;

            if (grid0 != null)
                await grid0.Reload();
        }
        catch (Exception)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("pagosDeposito.errorEliminarPago")
            });
        }
    }

    private async Task LimpiarClick(MouseEventArgs args)
    {
        importe = 0;
    }

    /// <summary>
    /// Re-reads movements from the server before deciding, so the empty check reflects server state
    /// rather than the local list. A failed read shows the error and stops before isProcessing is
    /// set.
    /// </summary>
    private async Task FinalizarClick(MouseEventArgs args)
    {
        try
        {
            var pagosResponse = await DataService.GetAsync<List<VistaPagoMovimientoDto>>("api/pagos/movimientos");
            pagosMovimientos = pagosResponse ?? new List<VistaPagoMovimientoDto>();
        }
        catch (Exception)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("pagosDeposito.errorFinalizarPagos")
            });
            return;
        }

        // With no movements it shows the warning, reusing the same select-a-payment-type message
        // that AddButtonClick uses, and does not call the finalise endpoint.
        if (!pagosMovimientos.Any())
        {
            alertMessage = L.T("pagosDeposito.seleccioneFormaPago");
            alertVisible = true;
            return;
        }

        isProcessing = true;

        try
        {
            // The finalise request sends an empty JSON object, so the server works from the
            // movements it already holds.
            var response = await DataService.PostAsync<ApiResponse<FinalizarPagosResultDto>>("api/pagos/finalizar", new { });

            // When Success is not true or Data is null, the page stays where it is without a
            // notification, and finally still clears isProcessing.
            if (response?.Success == true && response.Data != null)
            {
                var result = response.Data;

                // Third-party cheques are checked before cards, so when both flags are true only
                // the cheques page is reached; the other Requiere flags are not read here and lead
                // to the deposit branch.
                if (result.RequiereChequesTerceros)
                {
                    await LocalStorage.SetItemAsync("pago_cheques_terceros_total", result.TotalChequesTerceros);
                    await LocalStorage.SetItemAsync("pago_cheques_terceros_id", result.IdChequesTerceros);
                    // The origin is stored as a raw string with SetItemAsStringAsync, unlike the
                    // id and total, which go through SetItemAsync.
                    await LocalStorage.SetItemAsStringAsync("pago_cheques_terceros_origen", "deposito");
                    // The overload with forceLoad false and replace false navigates inside the app
                    // and adds a history entry.
                    NavigationManager.NavigateTo("/cheques-terceros", false, false);
                }
                else if (result.RequiereTarjetas)
                {
                    await LocalStorage.SetItemAsync("pago_cupones_deposito_total", result.TotalTarjetas);
                    await LocalStorage.SetItemAsync("pago_cupones_deposito_id", result.IdTarjetas);
                    NavigationManager.NavigateTo("/cupones-deposito", false, false);
                }
                else
                {
                    // Sets a ready flag as the raw string "1" before moving to the bank deposit
                    // page.
                    await LocalStorage.SetItemAsStringAsync("deposito_ready", "1");
                    NavigationManager.NavigateTo("/deposito-bancario", false, false);
                }
            }
        }
        catch (Exception)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("pagosDeposito.errorFinalizarPagos")
            });
        }
        finally
        {
            // Runs after navigation as well as after failures, so the busy state never sticks on
            // the button.
            isProcessing = false;
        }
    }

    private async Task CancelarClick(MouseEventArgs args)
    {
        // Calls the browser's history.back through JS interop; nothing is sent to the server.
        await JSRuntime.InvokeVoidAsync("window.history.back");
    }

    // DTOs
    public class TipoPagoDto
    {
        /// <summary>
        /// Compared with selectedTipoPagoId and sent as IdTipoPago; Nombre and Imagen fill the
        /// card, and Accion is the only field whose text changes behaviour, through
        /// EsTarjetaOChequesTerceros.
        /// </summary>
        public long Id { get; set; }
        public string Nombre { get; set; } = null!;
        public string Imagen { get; set; } = null!;
        public string Tipo { get; set; } = null!;
        public long? IdAccion { get; set; }
        public long? IdMoneda { get; set; }
        public string? Accion { get; set; }
    }

    /// <summary>
    /// One server-side movement; Id builds the delete URL, and Imagen, Nombre and Importe feed the
    /// grid columns by property name.
    /// </summary>
    public class VistaPagoMovimientoDto
    {
        public long Id { get; set; }
        public string Nombre { get; set; } = null!;
        public string Imagen { get; set; } = null!;
        public decimal? Importe { get; set; }
        public decimal? ImporteOriginal { get; set; }
        public decimal? Cotizacion { get; set; }
        public string Accion { get; set; } = null!;
        public string? Realizado { get; set; }
    }

    /// <summary>
    /// Arrives as the Data of an ApiResponse from the total endpoint.
    /// </summary>
    public class TotalPagosDto
    {
        public decimal TotalPagos { get; set; }
    }

    /// <summary>
    /// One flag, id and total triple per payment kind. FinalizarClick reads only the
    /// third-party-cheque and card triples; every other triple is deserialised but not used to
    /// choose a page.
    /// </summary>
    public class FinalizarPagosResultDto
    {
        public bool RequiereMercadoPago { get; set; }
        public long IdMercadoPago { get; set; }
        public decimal TotalMercadoPago { get; set; }
        public bool RequiereCtaCte { get; set; }
        public long IdCtaCte { get; set; }
        public decimal TotalCtaCte { get; set; }
        public bool RequiereCheques { get; set; }
        public long IdCheques { get; set; }
        public decimal TotalCheques { get; set; }
        public bool RequiereTransferencia { get; set; }
        public long IdTransferencia { get; set; }
        public decimal TotalTransferencia { get; set; }
        public bool RequiereTarjetas { get; set; }
        public long IdTarjetas { get; set; }
        public decimal TotalTarjetas { get; set; }
        public bool RequierePayway { get; set; }
        public long IdPayway { get; set; }
        public decimal TotalPayway { get; set; }
        public bool RequiereRetenciones { get; set; }
        public long IdRetenciones { get; set; }
        public decimal TotalRetenciones { get; set; }
        public bool RequiereChequesTerceros { get; set; }
        public long IdChequesTerceros { get; set; }
        public decimal TotalChequesTerceros { get; set; }
    }
}
