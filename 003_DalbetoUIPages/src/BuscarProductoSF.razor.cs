/*
 * Lets a user search products through an API endpoint, page through the results and pick one, then
 * closes the dialog with the chosen item. On first render it sets up localization and loads an
 * unfiltered first page. A search click or Enter reloads from scratch with the typed query. "Load
 * more" reuses the stored query and page cursor to append the next page. A row selection is kept
 * until the select button returns it, while cancel returns null.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages
{
    public partial class BuscarProductoSF
    {
        [Inject] private ILocalizationService L { get; set; }
        [Inject] private NotificationService NotificationService { get; set; }
        [Inject] private DialogService DialogService { get; set; }
        [Inject] private IDataService DataService { get; set; }

        private string searchQuery = "";
        private string? lastQuery;
        private List<ShopifyItemDto> items = new();
        private ShopifyItemDto? selectedItem;
        private bool isLoading;
        private bool isLoadingMore;
        private bool searchPerformed;
        private string? errorMessage;
        private int totalItems;
        private bool hasMoreItems;
        private string? pageInfo;

        private const int PageSize = 20;

        protected override async Task OnInitializedAsync()
        {
            // Initialized before the first load so any error message produced by L.T can be
            // resolved.
            await L.InitializeAsync();
            await CargarItems();
        }

        private async Task CargarItems(string? query = null)
        {
            try
            {
                isLoading = true;
                errorMessage = null;
                pageInfo = null;
                // Remembered so later pages follow the filter of the last search, even if
                // searchQuery changes afterwards.
                lastQuery = query;
                items.Clear();
                // Renders the emptied list and loading flag before the request is awaited.
                StateHasChanged();

                // A blank or whitespace query gives an unfiltered list; for example "red mug"
                // becomes title=red%20mug&limit=20.
                var url = string.IsNullOrWhiteSpace(query)
                    ? $"api/shopify/products?limit={PageSize}"
                    : $"api/shopify/products?title={Uri.EscapeDataString(query)}&limit={PageSize}";

                var result = await DataService.GetAsync<ShopifySearchResultDto>(url);

                // On a null result or a reported error the method returns early with the list
                // still empty, but the finally block still clears isLoading.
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
                // The list is replaced rather than refilled, and a missing Items becomes an empty
                // list.
                items = result.Items ?? new List<ShopifyItemDto>();
                hasMoreItems = result.HasMore;
                pageInfo = result.PageInfo;
                searchPerformed = true;
            }
            catch (Exception)
            {
                errorMessage = L.T("buscarProducto.errorCargar");
            }
            finally
            {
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

        private async Task CargarMasClick()
        {
            try
            {
                isLoadingMore = true;
                StateHasChanged();

                // Construir URL con page_info para la siguiente página
                var url = !string.IsNullOrWhiteSpace(lastQuery)
                    ? $"api/shopify/products?title={Uri.EscapeDataString(lastQuery)}&limit={PageSize}&page_info={Uri.EscapeDataString(pageInfo ?? "")}"
                    : $"api/shopify/products?limit={PageSize}&page_info={Uri.EscapeDataString(pageInfo ?? "")}";

                var result = await DataService.GetAsync<ShopifySearchResultDto>(url);

                // When the response or its Items is null, nothing is appended and hasMoreItems and
                // pageInfo keep their previous values.
                if (result?.Items != null)
                {
                    items.AddRange(result.Items);
                    hasMoreItems = result.HasMore;
                    pageInfo = result.PageInfo;
                }
            }
            catch (Exception)
            {
                // Items already loaded stay in the list, and only the message is set.
                errorMessage = L.T("buscarProducto.errorCargarMas");
            }
            finally
            {
                isLoadingMore = false;
                StateHasChanged();
            }
        }

        private void OnRowSelect(ShopifyItemDto item)
        {
            selectedItem = item;
        }

        private void CancelarClick()
        {
            // Closing with null lets the caller tell a cancel apart from a selection.
            DialogService.Close(null);
        }

        private void SeleccionarClick()
        {
            // With no row selected the click does nothing and the dialog stays open.
            if (selectedItem != null)
            {
                DialogService.Close(selectedItem);
            }
        }

        public class ShopifyItemDto
        {
            public long Id { get; set; }
            public string? Title { get; set; }
            public decimal? Price { get; set; }
            public int? InventoryQuantity { get; set; }
            public string? Status { get; set; }
            public string? ImageUrl { get; set; }
        }

        public class ShopifySearchResultDto
        {
            public List<ShopifyItemDto>? Items { get; set; }
            public int Total { get; set; }
            public bool HasMore { get; set; }
            /// <summary>
            /// Cursor sent back as page_info on the next "load more" request.
            /// </summary>
            public string? PageInfo { get; set; }
            public string? Error { get; set; }
        }
    }
}
