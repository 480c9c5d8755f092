/*
 * Shows a Radzen dialog for searching PrestaShop products through IDataService, listing them in a
 * sortable grid and closing with the row the user picks. OnInitializedAsync prepares localization
 * and then loads the first unfiltered page. The search button or the Enter key calls CargarItems
 * with the typed text, which resets paging and remembers that text in loadedQuery, while
 * CargarMasClick fetches the next page for loadedQuery and appends it. The hand-built render tree
 * reads the shared state fields, so BuildContent shows, in priority order, a spinner, an error,
 * the grid or an empty-result notice. A row click stores selectedItem, which enables the Select
 * button that closes the dialog with that item; Cancel closes it with null.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using System.Net.Http.Json;
using System.Text.Json;
using Dalbeto.Shared;
using Dalbeto.UI;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages
{
    /// <summary>
    /// The results leave this component only through DialogService.Close, so the caller receives
    /// either the chosen PrestaShopItemDto or null.
    /// </summary>
    public class BuscarProductoPS : ComponentBase
    {
        /// <summary>
        /// Every visible label and message is looked up by key through L.T, which is why
        /// InitializeAsync runs before anything is loaded.
        /// </summary>
        [Inject] private ILocalizationService L { get; set; }
        [Inject] private NotificationService NotificationService { get; set; }
        [Inject] private DialogService DialogService { get; set; }
        [Inject] private IDataService DataService { get; set; }

        /// <summary>
        /// Holds the live text box value, updated on every keystroke, and is not sent to the server
        /// until a search is triggered.
        /// </summary>
        private string searchQuery = "";
        /// <summary>
        /// Holds the query of the last CargarItems call, so "load more" keeps paging the shown
        /// result set even if the text box has been edited since.
        /// </summary>
        private string? loadedQuery;
        /// <summary>
        /// While this is null the Select button is rendered disabled.
        /// </summary>
        private PrestaShopItemDto? selectedItem;
        /// <summary>
        /// Replaced by each new search and extended by each "load more", and passed to the grid as
        /// its Data.
        /// </summary>
        private List<PrestaShopItemDto> items = new();
        private bool isLoading = false;
        private bool isLoadingMore = false;
        /// <summary>
        /// Set only after a successful response, so the "no products" notice never appears before
        /// the first load finishes.
        /// </summary>
        private bool searchPerformed = false;
        /// <summary>
        /// When not null, the error alert is shown instead of the grid, even if items are already
        /// loaded.
        /// </summary>
        private string? errorMessage;
        /// <summary>
        /// The total reported by the server. While it exceeds items.Count, the "load more" button
        /// is shown.
        /// </summary>
        private int totalItems = 0;
        /// <summary>
        /// One-based page number, reset to 1 by every new search and advanced by CargarMasClick.
        /// </summary>
        private int currentPage = 1;
        /// <summary>
        /// Rows per request. For example, with a total of 45, the first load gives 20 rows, two
        /// more clicks give 20 and 5, and at 45 the button disappears.
        /// </summary>
        private const int PageSize = 20;

        /// <summary>
        /// Emits two stacks, the main content and a right-aligned row of action buttons. Sequence
        /// numbers restart in each RenderFragment because each fragment has its own builder.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenStack>(0);
            builder.AddComponentParameter(1, "Gap", "1rem");
            builder.AddAttribute(2, "ChildContent", new RenderFragment(BuildContent));
            builder.CloseComponent();

            builder.OpenComponent<RadzenStack>(3);
            builder.AddComponentParameter(4, "Orientation", Orientation.Horizontal);
            builder.AddComponentParameter(5, "JustifyContent", JustifyContent.End);
            builder.AddComponentParameter(6, "Gap", "0.5rem");
            builder.AddComponentParameter(7, "Style", "margin-top: 1rem");
            builder.AddAttribute(8, "ChildContent", new RenderFragment(BuildActionButtons));
            builder.CloseComponent();
        }

        private void BuildContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenRow>(0);
            builder.AddComponentParameter(1, "AlignItems", AlignItems.Center);
            builder.AddComponentParameter(2, "Gap", "0.5rem");
            builder.AddAttribute(3, "ChildContent", new RenderFragment(BuildSearchRow));
            builder.CloseComponent();

            // The loading spinner takes precedence over every other state, so a new search hides
            // the previous results until it ends.
            if (isLoading)
            {
                builder.OpenComponent<RadzenProgressBarCircular>(4);
                builder.AddComponentParameter(5, "ShowValue", false);
                builder.AddComponentParameter(6, "Mode", ProgressBarMode.Indeterminate);
                builder.AddComponentParameter(7, "Size", ProgressBarCircularSize.Medium);
                builder.CloseComponent();
            }
            else if (errorMessage != null)
            {
                builder.OpenComponent<RadzenAlert>(8);
                builder.AddComponentParameter(9, "AlertStyle", AlertStyle.Danger);
                builder.AddComponentParameter(10, "Variant", Variant.Flat);
                builder.AddComponentParameter(11, "Shade", Shade.Default);
                builder.AddAttribute(12, "ChildContent", new RenderFragment(content => content.AddContent(0, errorMessage)));
                builder.CloseComponent();
            }
            else if (items != null && items.Count > 0)
            {
                builder.OpenComponent<RadzenText>(13);
                builder.AddComponentParameter(14, "TextStyle", TextStyle.Caption);
                builder.AddAttribute(15, "ChildContent", new RenderFragment(content =>
                    content.AddContent(0, string.Format(L.T("buscarProducto.productosEncontrados"), totalItems))));
                builder.CloseComponent();

                builder.OpenComponent<RadzenDataGrid<PrestaShopItemDto>>(16);
                builder.AddComponentParameter(17, "Data", items);
                builder.AddComponentParameter(18, "AllowSorting", true);
                builder.AddComponentParameter(19, "Style", "height: 400px");
                builder.AddComponentParameter(20, "RowSelect", EventCallback.Factory.Create<PrestaShopItemDto>(this, OnRowSelect));
                builder.AddComponentParameter(21, "SelectionMode", DataGridSelectionMode.Single);
                builder.AddAttribute(22, "Columns", new RenderFragment(BuildColumns));
                builder.CloseComponent();

                // For example, totalItems 45 and 20 loaded rows means more pages exist, so the
                // button is rendered.
                if (totalItems > items.Count)
                {
                    builder.OpenComponent<RadzenStack>(23);
                    builder.AddComponentParameter(24, "Orientation", Orientation.Horizontal);
                    builder.AddComponentParameter(25, "JustifyContent", JustifyContent.Center);
                    builder.AddComponentParameter(26, "Gap", "0.5rem");
                    builder.AddAttribute(27, "ChildContent", new RenderFragment(content =>
                    {
                        content.OpenComponent<RadzenButton>(0);
                        content.AddComponentParameter(1, "Text", L.T("buscarProducto.cargarMas"));
                        content.AddComponentParameter(2, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CargarMasClick));
                        // IsBusy shows progress on the button itself while the next page is
                        // fetched, leaving the grid visible.
                        content.AddComponentParameter(3, "IsBusy", isLoadingMore);
                        content.AddComponentParameter(4, "Variant", Variant.Text);
                        content.CloseComponent();
                    }));
                    builder.CloseComponent();
                }
            }
            else if (searchPerformed)
            {
                builder.OpenComponent<RadzenAlert>(28);
                builder.AddComponentParameter(29, "AlertStyle", AlertStyle.Info);
                builder.AddComponentParameter(30, "Variant", Variant.Flat);
                builder.AddComponentParameter(31, "Shade", Shade.Default);
                builder.AddAttribute(32, "ChildContent", new RenderFragment(content => content.AddContent(0, L.T("buscarProducto.sinProductos"))));
                builder.CloseComponent();
            }
        }

        private void BuildSearchRow(RenderTreeBuilder builder)
        {
            // Supplies the binding expression that @bind-Value would otherwise generate, since
            // Value and ValueChanged are passed by hand here.
            Expression<Func<string>> searchExpression = () => searchQuery;

            builder.OpenComponent<RadzenColumn>(0);
            builder.AddComponentParameter(1, "Size", 10);
            builder.AddAttribute(2, "ChildContent", new RenderFragment(content =>
            {
                content.OpenComponent<RadzenTextBox>(0);
                content.AddComponentParameter(1, "Placeholder", L.T("buscarProducto.placeholder"));
                content.AddComponentParameter(2, "Style", "width: 100%");
                // Lets Enter start a search without clicking the button.
                content.AddComponentParameter(3, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnSearchKeyDown));
                content.AddComponentParameter(4, "Value", searchQuery);
                content.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, value => searchQuery = value));
                content.AddComponentParameter(6, "ValueExpression", searchExpression);
                // Immediate makes ValueChanged fire on each input instead of on blur, so
                // searchQuery is already current when Enter is pressed.
                content.AddComponentParameter(7, "Immediate", true);
                content.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<RadzenColumn>(3);
            builder.AddComponentParameter(4, "Size", 2);
            builder.AddAttribute(5, "ChildContent", new RenderFragment(content =>
            {
                content.OpenComponent<RadzenButton>(0);
                content.AddComponentParameter(1, "Icon", "search");
                content.AddComponentParameter(2, "Text", L.T("buscarProducto.buscar"));
                content.AddComponentParameter(3, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, BuscarClick));
                content.AddComponentParameter(4, "IsBusy", isLoading);
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// The grid resolves each Property string against PrestaShopItemDto by name, so these
        /// strings must match the DTO's property names exactly. Only the image column has sorting
        /// turned off.
        /// </summary>
        private void BuildColumns(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenDataGridColumn<PrestaShopItemDto>>(0);
            builder.AddComponentParameter(1, "Width", "60px");
            builder.AddComponentParameter(2, "Sortable", false);
            builder.AddAttribute(3, "Template", new RenderFragment<PrestaShopItemDto>(ImageTemplate));
            builder.CloseComponent();

            builder.OpenComponent<RadzenDataGridColumn<PrestaShopItemDto>>(4);
            builder.AddComponentParameter(5, "Property", "Id");
            builder.AddComponentParameter(6, "Title", L.T("buscarProducto.id"));
            builder.AddComponentParameter(7, "Width", "100px");
            builder.CloseComponent();

            builder.OpenComponent<RadzenDataGridColumn<PrestaShopItemDto>>(8);
            builder.AddComponentParameter(9, "Property", "Reference");
            builder.AddComponentParameter(10, "Title", L.T("buscarProducto.referencia"));
            builder.AddComponentParameter(11, "Width", "120px");
            builder.CloseComponent();

            builder.OpenComponent<RadzenDataGridColumn<PrestaShopItemDto>>(12);
            builder.AddComponentParameter(13, "Property", "Name");
            builder.AddComponentParameter(14, "Title", L.T("buscarProducto.nombre"));
            builder.CloseComponent();

            builder.OpenComponent<RadzenDataGridColumn<PrestaShopItemDto>>(15);
            builder.AddComponentParameter(16, "Property", "Price");
            builder.AddComponentParameter(17, "Title", L.T("buscarProducto.precio"));
            builder.AddComponentParameter(18, "Width", "120px");
            // N2 follows the current culture, so a price of 1234.5 renders as "$ 1,234.50" under
            // an English culture.
            builder.AddComponentParameter(19, "FormatString", "$ {0:N2}");
            builder.CloseComponent();

            builder.OpenComponent<RadzenDataGridColumn<PrestaShopItemDto>>(20);
            builder.AddComponentParameter(21, "Property", "Quantity");
            builder.AddComponentParameter(22, "Title", L.T("buscarProducto.stock"));
            builder.AddComponentParameter(23, "Width", "80px");
            builder.AddComponentParameter(24, "TextAlign", TextAlign.Center);
            builder.CloseComponent();

            builder.OpenComponent<RadzenDataGridColumn<PrestaShopItemDto>>(25);
            builder.AddComponentParameter(26, "Property", "Active");
            builder.AddComponentParameter(27, "Title", L.T("buscarProducto.estado"));
            builder.AddComponentParameter(28, "Width", "100px");
            builder.AddAttribute(29, "Template", new RenderFragment<PrestaShopItemDto>(StatusTemplate));
            builder.CloseComponent();
        }

        /// <summary>
        /// Leaves the cell empty when there is no image URL, instead of rendering a broken image.
        /// </summary>
        private RenderFragment ImageTemplate(PrestaShopItemDto item) => builder =>
        {
            if (!string.IsNullOrEmpty(item.ImageUrl))
            {
                builder.OpenComponent<RadzenImage>(0);
                builder.AddComponentParameter(1, "Path", item.ImageUrl);
                builder.AddComponentParameter(2, "Style", "width: 50px; height: 50px; object-fit: contain");
                builder.CloseComponent();
            }
        };

        /// <summary>
        /// Each branch uses its own sequence numbers, so the diff treats an active badge and an
        /// inactive badge as distinct frames.
        /// </summary>
        private RenderFragment StatusTemplate(PrestaShopItemDto item) => builder =>
        {
            if (item.Active)
            {
                builder.OpenComponent<RadzenBadge>(0);
                builder.AddComponentParameter(1, "BadgeStyle", BadgeStyle.Success);
                builder.AddComponentParameter(2, "Text", L.T("buscarProducto.activo"));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<RadzenBadge>(3);
                builder.AddComponentParameter(4, "BadgeStyle", BadgeStyle.Warning);
                builder.AddComponentParameter(5, "Text", L.T("buscarProducto.inactivo"));
                builder.CloseComponent();
            }
        };

        private void BuildActionButtons(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenButton>(0);
            builder.AddComponentParameter(1, "Text", L.T("buscarProducto.cancelar"));
            builder.AddComponentParameter(2, "ButtonStyle", ButtonStyle.Light);
            builder.AddComponentParameter(3, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelarClick));
            builder.CloseComponent();

            builder.OpenComponent<RadzenButton>(4);
            builder.AddComponentParameter(5, "Text", L.T("buscarProducto.seleccionar"));
            builder.AddComponentParameter(6, "ButtonStyle", ButtonStyle.Primary);
            builder.AddComponentParameter(7, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, SeleccionarClick));
            // Re-evaluated on each render, so the button becomes enabled once OnRowSelect stores a
            // row.
            builder.AddComponentParameter(8, "Disabled", selectedItem == null);
            builder.CloseComponent();
        }

        /// <summary>
        /// Localization must be ready first, because CargarItems renders labels and may set
        /// localized error messages.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await L.InitializeAsync();
            await CargarItems();
        }

        /// <summary>
        /// A null or whitespace query requests the unfiltered product list. Otherwise the name
        /// filter is URL-escaped, so "red mug" is sent as "red%20mug". The method always starts
        /// again from page 1 with an empty list.
        /// </summary>
        private async Task CargarItems(string? query = null)
        {
            try
            {
                isLoading = true;
                errorMessage = null;
                currentPage = 1;
                loadedQuery = query;
                items.Clear();
                // Renders the spinner before the request is awaited, since the UI would otherwise
                // keep showing stale results.
                StateHasChanged();

                var url = string.IsNullOrWhiteSpace(query)
                    ? $"api/prestashop/products?page={currentPage}&limit={PageSize}"
                    : $"api/prestashop/products?filter[name]={System.Uri.EscapeDataString(query)}&page={currentPage}&limit={PageSize}";

                var result = await DataService.GetAsync<PrestaShopSearchResultDto>(url);

                // On early returns items stays cleared and searchPerformed is left unchanged,
                // while the finally block still ends the loading state.
                if (result == null)
                {
                    errorMessage = L.T("buscarProducto.sinRespuesta");
                    return;
                }

                // A server-reported error text is shown as-is, not localized.
                if (!string.IsNullOrEmpty(result.Error))
                {
                    errorMessage = result.Error;
                    return;
                }

                totalItems = result.Total;
                // Replaces the list instead of appending to it, and a null Items becomes an empty
                // list so that later AddRange calls have a list to extend.
                items = result.Items ?? new List<PrestaShopItemDto>();
                searchPerformed = true;
            }
            catch (Exception ex)
            {
                // Any exception collapses into one localized message, and the exception detail is
                // not shown.
                errorMessage = L.T("buscarProducto.errorCargar");
            }
            finally
            {
                // Runs after the early returns as well, so the spinner cannot stay stuck on.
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
            if (args.Key == "Enter")
            {
                await CargarItems(searchQuery);
            }
        }

        /// <summary>
        /// Advances currentPage before the request and appends the returned page to items. A null
        /// result or null Items adds nothing and shows no message.
        /// </summary>
        private async Task CargarMasClick()
        {
            try
            {
                isLoadingMore = true;
                StateHasChanged();
                
                currentPage++;
                
                // Uses loadedQuery rather than searchQuery, so the new page belongs to the same
                // filter as the rows already shown.
                var url = string.IsNullOrWhiteSpace(loadedQuery)
                    ? $"api/prestashop/products?page={currentPage}&limit={PageSize}"
                    : $"api/prestashop/products?filter[name]={System.Uri.EscapeDataString(loadedQuery)}&page={currentPage}&limit={PageSize}";

                var result = await DataService.GetAsync<PrestaShopSearchResultDto>(url);
                
                if (result?.Items != null)
                {
                    items.AddRange(result.Items);
                }
            }
            catch (Exception ex)
            {
                // Because BuildContent checks errorMessage before items, this alert replaces the
                // grid until the next CargarItems call clears it.
                errorMessage = L.T("buscarProducto.errorCargarMas");
            }
            finally
            {
                isLoadingMore = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Called by the grid's RowSelect. The EventCallback re-renders the component afterwards,
        /// which enables the Select button.
        /// </summary>
        private void OnRowSelect(PrestaShopItemDto item)
        {
            selectedItem = item;
        }

        private void CancelarClick()
        {
            // Closing with null tells the opener that nothing was chosen.
            DialogService.Close(null);
        }

        private void SeleccionarClick()
        {
            // Guards against a click made before any row has been selected.
            if (selectedItem != null)
            {
                DialogService.Close(selectedItem);
            }
        }

        // DTOs internos
        public class PrestaShopSearchResultDto
        {
            /// <summary>
            /// May come back null, and both loaders handle that case.
            /// </summary>
            public List<PrestaShopItemDto> Items { get; set; }
            public int Total { get; set; }
            /// <summary>
            /// A non-empty value makes CargarItems show this text instead of the results.
            /// </summary>
            public string? Error { get; set; }
        }

        public class PrestaShopItemDto
        {
            public long Id { get; set; }
            public string? Reference { get; set; }
            public string? Name { get; set; }
            public decimal? Price { get; set; }
            public int? Quantity { get; set; }
            public bool Active { get; set; }
            public string? ImageUrl { get; set; }
        }
    }
}
