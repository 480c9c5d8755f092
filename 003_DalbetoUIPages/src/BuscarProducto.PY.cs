/*
 * A Blazor dialog body, built by hand with a RenderTreeBuilder from Radzen components, that lets
 * the user page through and search a product list from a backend endpoint and hand one chosen row
 * back to whoever opened the dialog. On initialization it loads the first page with no search
 * term. The search button or the Enter key reloads from offset zero with the typed text, and the
 * load-more button appends the next page using the query remembered from the last full load. The
 * body shows one state at a time: a spinner while loading, an error alert, the results grid, or a
 * no-results alert once a load has succeeded. Picking a grid row enables the select button, which
 * closes the dialog with that item; cancel closes it with null.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using Dalbeto.UI.Services;
using System.Linq.Expressions;
using System.Net.Http;

namespace Dalbeto.UI.Pages;

public class BuscarProductoPY : ComponentBase
{
    [Inject] private ILocalizationService L { get; set; } = default!;
    [Inject] private NotificationService NotificationService { get; set; } = default!;
    [Inject] private DialogService DialogService { get; set; } = default!;
    [Inject] private IDataService DataService { get; set; } = default!;

    /// <summary>
    /// Bound to the text box; it is read only when a search is triggered, so typing alone never
    /// fetches.
    /// </summary>
    private string searchQuery = "";
    /// <summary>
    /// The query the current list was loaded with; load-more reads this rather than searchQuery, so
    /// text edited but not yet searched does not change which result set gets extended.
    /// </summary>
    private string? lastQuery = null;
    /// <summary>
    /// Replaced by each full load and extended in place by each load-more.
    /// </summary>
    private List<PedidosYaItemDto> items = new();
    private PedidosYaItemDto? selectedItem;
    private bool isLoading = false;
    private bool isLoadingMore = false;
    /// <summary>
    /// Set only after a successful full load, so the no-results alert appears only when a load
    /// really returned zero items.
    /// </summary>
    private bool searchPerformed = false;
    private string? errorMessage = null;
    /// <summary>
    /// Server-reported count across all pages; compared with items.Count to decide whether more
    /// pages exist.
    /// </summary>
    private int totalItems = 0;
    private int currentOffset = 0;
    /// <summary>
    /// Page step for the offset: pages start at 0, 20, 40 and so on.
    /// </summary>
    private const int PageSize = 20;

    // DTO para la respuesta de PedidosYa
    public class PedidosYaItemDto
    {
        public string? Id { get; set; }

        public string? Name { get; set; }

        public decimal? Price { get; set; }

        public bool Enabled { get; set; }

        public string? ImageUrl { get; set; }
    }

    /// <summary>
    /// Items holds one page, Total the count for the whole query, and a non-empty Error is shown to
    /// the user verbatim instead of the grid.
    /// </summary>
    public class PedidosYaSearchResultDto
    {
        public List<PedidosYaItemDto>? Items { get; set; }

        public int Total { get; set; }

        public string? Error { get; set; }
    }

    /// <summary>
    /// Sequence numbers are fixed per call site so Blazor's diffing matches the same element across
    /// renders; the if/else chain below picks exactly one body state.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenStack>(0);
        builder.AddAttribute(1, "Gap", "1rem");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<RadzenRow>(3);
            content.AddAttribute(4, "AlignItems", AlignItems.Center);
            content.AddAttribute(5, "Gap", "0.5rem");
            content.AddAttribute(6, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenColumn>(7);
                row.AddAttribute(8, "Size", (int?)10);
                row.AddAttribute(9, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenTextBox>(10);
                    column.AddAttribute(11, "Placeholder", L.T("buscarProducto.placeholder"));
                    column.AddAttribute(12, "Style", "width: 100%");
                    // Pressing Enter in the box runs the same search as the button.
                    column.AddAttribute(13, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnSearchKeyDown));
                    column.AddAttribute(14, "Value", searchQuery);
                    column.AddAttribute(15, "ValueChanged", EventCallback.Factory.Create<string>(this, value => searchQuery = value));
                    column.AddAttribute(16, "ValueExpression", (Expression<Func<string>>)(() => searchQuery));
                    // Immediate updates searchQuery on every keystroke, so the value is already
                    // current when the Enter handler reads it.
                    column.AddAttribute(107, "Immediate", true);
                    column.CloseComponent();
                }));
                row.CloseComponent();

                row.OpenComponent<RadzenColumn>(17);
                row.AddAttribute(18, "Size", (int?)2);
                row.AddAttribute(19, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenButton>(20);
                    column.AddAttribute(21, "Icon", "search");
                    column.AddAttribute(22, "Text", L.T("buscarProducto.buscar"));
                    column.AddAttribute(23, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, BuscarClick));
                    // Shows the button as busy during a full load only; load-more has its own
                    // flag.
                    column.AddAttribute(24, "IsBusy", isLoading);
                    column.CloseComponent();
                }));
                row.CloseComponent();
            }));
            content.CloseComponent();

            // Order matters: loading hides any error or stale grid, and an error hides the grid.
            if (isLoading)
            {
                content.OpenComponent<RadzenProgressBarCircular>(25);
                content.AddAttribute(26, "ShowValue", false);
                content.AddAttribute(27, "Mode", ProgressBarMode.Indeterminate);
                content.AddAttribute(28, "Size", ProgressBarCircularSize.Medium);
                content.CloseComponent();
            }
            else if (errorMessage != null)
            {
                content.OpenComponent<RadzenAlert>(29);
                content.AddAttribute(30, "AlertStyle", AlertStyle.Danger);
                content.AddAttribute(31, "Variant", Variant.Flat);
                content.AddAttribute(32, "Shade", Shade.Darker);
                content.AddAttribute(33, "ChildContent", (RenderFragment)(alert =>
                {
                    alert.AddContent(34, errorMessage);
                }));
                content.CloseComponent();
            }
            else if (items != null && items.Count > 0)
            {
                // The caption shows the server total, not the number of rows loaded so far.
                content.OpenComponent<RadzenText>(35);
                content.AddAttribute(36, "TextStyle", TextStyle.Caption);
                content.AddAttribute(37, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddContent(38, string.Format(L.T("buscarProducto.productosEncontrados"), totalItems));
                }));
                content.CloseComponent();

                content.OpenComponent<RadzenDataGrid<PedidosYaItemDto>>(39);
                content.AddAttribute(40, "Data", (IEnumerable<PedidosYaItemDto>)items);
                content.AddAttribute(41, "AllowSorting", true);
                content.AddAttribute(42, "Style", "height: 400px");
                // Single selection raises RowSelect with the clicked item, which feeds the select
                // button.
                content.AddAttribute(43, "RowSelect", EventCallback.Factory.Create<PedidosYaItemDto>(this, OnRowSelect));
                content.AddAttribute(44, "SelectionMode", DataGridSelectionMode.Single);
                content.AddAttribute(45, "Columns", (RenderFragment)(columns =>
                {
                    columns.OpenComponent<RadzenDataGridColumn<PedidosYaItemDto>>(46);
                    columns.AddAttribute(47, "Width", "60px");
                    columns.AddAttribute(48, "Sortable", false);
                    columns.AddAttribute(49, "Template", (RenderFragment<PedidosYaItemDto>)(item => cell =>
                    {
                        // Rows without an image URL get an empty cell rather than a broken image.
                        if (!string.IsNullOrEmpty(item.ImageUrl))
                        {
                            cell.OpenComponent<RadzenImage>(50);
                            cell.AddAttribute(51, "Path", item.ImageUrl);
                            cell.AddAttribute(52, "Style", "width: 50px; height: 50px; object-fit: contain");
                            cell.CloseComponent();
                        }
                    }));
                    columns.CloseComponent();

                    columns.OpenComponent<RadzenDataGridColumn<PedidosYaItemDto>>(53);
                    columns.AddAttribute(54, "Property", "Id");
                    columns.AddAttribute(55, "Title", L.T("buscarProducto.id"));
                    columns.AddAttribute(56, "Width", "100px");
                    columns.CloseComponent();

                    columns.OpenComponent<RadzenDataGridColumn<PedidosYaItemDto>>(57);
                    columns.AddAttribute(58, "Property", "Name");
                    columns.AddAttribute(59, "Title", L.T("buscarProducto.nombre"));
                    columns.CloseComponent();

                    columns.OpenComponent<RadzenDataGridColumn<PedidosYaItemDto>>(60);
                    columns.AddAttribute(61, "Property", "Price");
                    columns.AddAttribute(62, "Title", L.T("buscarProducto.precio"));
                    columns.AddAttribute(63, "Width", "120px");
                    // For example, a price of 1234.5 renders as "$ 1,234.50", with separators
                    // following the current culture.
                    columns.AddAttribute(64, "FormatString", "$ {0:N2}");
                    columns.CloseComponent();

                    columns.OpenComponent<RadzenDataGridColumn<PedidosYaItemDto>>(65);
                    columns.AddAttribute(66, "Property", "Enabled");
                    columns.AddAttribute(67, "Title", L.T("buscarProducto.estado"));
                    columns.AddAttribute(68, "Width", "100px");
                    columns.AddAttribute(69, "Template", (RenderFragment<PedidosYaItemDto>)(item => cell =>
                    {
                        // Enabled picks a success badge, otherwise a warning badge.
                        if (item.Enabled)
                        {
                            cell.OpenComponent<RadzenBadge>(70);
                            cell.AddAttribute(71, "BadgeStyle", BadgeStyle.Success);
                            cell.AddAttribute(72, "Text", L.T("buscarProducto.activo"));
                            cell.CloseComponent();
                        }
                        else
                        {
                            cell.OpenComponent<RadzenBadge>(73);
                            cell.AddAttribute(74, "BadgeStyle", BadgeStyle.Warning);
                            cell.AddAttribute(75, "Text", L.T("buscarProducto.inactivo"));
                            cell.CloseComponent();
                        }
                    }));
                    columns.CloseComponent();
                }));
                content.CloseComponent();

                // Example: total 45 with 20 loaded shows the button; after two more pages, 45 are
                // loaded and it disappears.
                if (totalItems > items.Count)
                {
                    content.OpenComponent<RadzenStack>(76);
                    content.AddAttribute(77, "Orientation", Orientation.Horizontal);
                    content.AddAttribute(78, "JustifyContent", JustifyContent.Center);
                    content.AddAttribute(79, "Gap", "0.5rem");
                    content.AddAttribute(80, "ChildContent", (RenderFragment)(more =>
                    {
                        more.OpenComponent<RadzenButton>(81);
                        more.AddAttribute(82, "Text", L.T("buscarProducto.cargarMas"));
                        more.AddAttribute(83, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CargarMasClick));
                        more.AddAttribute(84, "IsBusy", isLoadingMore);
                        more.AddAttribute(85, "Variant", Variant.Text);
                        more.CloseComponent();
                    }));
                    content.CloseComponent();
                }
            }
            else if (searchPerformed)
            {
                // Reached only when not loading, there is no error, the list is empty and a load
                // has succeeded.
                content.OpenComponent<RadzenAlert>(86);
                content.AddAttribute(87, "AlertStyle", AlertStyle.Info);
                content.AddAttribute(88, "Variant", Variant.Flat);
                content.AddAttribute(89, "Shade", Shade.Darker);
                content.AddAttribute(90, "ChildContent", (RenderFragment)(alert =>
                {
                    alert.AddContent(91, L.T("buscarProducto.sinProductos"));
                }));
                content.CloseComponent();
            }
        }));
        builder.CloseComponent();

        // The footer sits outside the main stack, so cancel and select stay visible in every
        // state.
        builder.OpenComponent<RadzenStack>(92);
        builder.AddAttribute(93, "Orientation", Orientation.Horizontal);
        builder.AddAttribute(94, "JustifyContent", JustifyContent.End);
        builder.AddAttribute(95, "Gap", "0.5rem");
        builder.AddAttribute(96, "Style", "margin-top: 1rem");
        builder.AddAttribute(97, "ChildContent", (RenderFragment)(buttons =>
        {
            buttons.OpenComponent<RadzenButton>(98);
            buttons.AddAttribute(99, "Text", L.T("buscarProducto.cancelar"));
            buttons.AddAttribute(100, "ButtonStyle", ButtonStyle.Light);
            buttons.AddAttribute(101, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelarClick));
            buttons.CloseComponent();

            buttons.OpenComponent<RadzenButton>(102);
            buttons.AddAttribute(103, "Text", L.T("buscarProducto.seleccionar"));
            buttons.AddAttribute(104, "ButtonStyle", ButtonStyle.Primary);
            buttons.AddAttribute(105, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, SeleccionarClick));
            // Stays disabled until a row has been picked.
            buttons.AddAttribute(106, "Disabled", selectedItem == null);
            buttons.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        // This is awaited before the first fetch; that fetch passes no query, so it lists from
        // offset 0 without a search filter.
        await L.InitializeAsync();
        await CargarItems();
    }

    /// <summary>
    /// Resets paging to offset 0, records the query for later load-more calls and empties the list
    /// before fetching. A null response or a non-empty Error sets errorMessage and returns early,
    /// leaving items empty and totalItems unchanged.
    /// </summary>
    private async Task CargarItems(string? query = null)
    {
        try
        {
            isLoading = true;
            errorMessage = null;
            currentOffset = 0;
            lastQuery = query;
            items.Clear();
            // Rendering before the await makes the spinner appear while the request is in flight.
            StateHasChanged();

            // A null, empty or whitespace-only query drops the search parameter; other text is
            // percent-encoded, so "café con leche" is sent as "caf%C3%A9%20con%20leche".
            string endpoint = string.IsNullOrWhiteSpace(query) 
                ? $"api/pedidosya/products?offset={currentOffset}&limit={PageSize}"
                : $"api/pedidosya/products?search={Uri.EscapeDataString(query)}&offset={currentOffset}&limit={PageSize}";

            var result = await DataService.GetAsync<PedidosYaSearchResultDto>(endpoint);

            if (result == null)
            {
                errorMessage = L.T("buscarProducto.sinRespuesta");
                return;
            }

            if (!string.IsNullOrEmpty(result.Error))
            {
                errorMessage = result.Error;
                return;
            }

            totalItems = result.Total;
            // A missing Items list becomes empty, so the render's Count check never sees null.
            items = result.Items ?? new List<PedidosYaItemDto>();
            searchPerformed = true;
        }
        catch (Exception)
        {
            // Any exception from the call or the deserialization becomes one generic message.
            errorMessage = L.T("buscarProducto.errorCargar");
        }
        finally
        {
            // Runs on the early returns too, so the spinner always clears and the component
            // re-renders.
            isLoading = false;
            StateHasChanged();
        }
    }

    private async Task BuscarClick()
    {
        await CargarItems(searchQuery);
    }

    private async Task OnSearchKeyDown(KeyboardEventArgs args)
    {
        // Only Enter triggers a search; other keys just edit the text.
        if (args.Key == "Enter")
        {
            await CargarItems(searchQuery);
        }
    }

    /// <summary>
    /// Advances the offset by one page and requests it with lastQuery, then appends the returned
    /// items. Only Items is read from the response; a null response or null Items leaves the list
    /// as it was.
    /// </summary>
    private async Task CargarMasClick()
    {
        try
        {
            isLoadingMore = true;
            StateHasChanged();

            // Example: after the first page (offset 0), this requests offset 20, which holds the
            // 21st to 40th items.
            currentOffset += PageSize;
            
            string endpoint = string.IsNullOrWhiteSpace(lastQuery)
                ? $"api/pedidosya/products?offset={currentOffset}&limit={PageSize}"
                : $"api/pedidosya/products?search={Uri.EscapeDataString(lastQuery)}&offset={currentOffset}&limit={PageSize}";

            var result = await DataService.GetAsync<PedidosYaSearchResultDto>(endpoint);

            if (result?.Items != null)
            {
                items.AddRange(result.Items);
            }
        }
        catch (Exception)
        {
            // errorMessage ranks above the grid in the render chain, so this alert replaces the
            // loaded rows.
            errorMessage = L.T("buscarProducto.errorCargarMas");
        }
        finally
        {
            isLoadingMore = false;
            StateHasChanged();
        }
    }

    private void OnRowSelect(PedidosYaItemDto item)
    {
        // The EventCallback re-renders the component afterwards, which enables the select button.
        selectedItem = item;
    }

    private void CancelarClick()
    {
        // Closing with null tells the caller that nothing was chosen.
        DialogService.Close(null);
    }

    private void SeleccionarClick()
    {
        // Retorna el item seleccionado a la página padre
        if (selectedItem != null)
        {
            // The caller receives the selected item object itself as the dialog result.
            DialogService.Close(selectedItem);
        }
    }
}
