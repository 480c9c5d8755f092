/*
 * Code-behind for a Blazor dialog that lists products from the api/mercadolibre/products endpoint,
 * filters them by a search term, pages through them and hands the chosen item back to whoever
 * opened the dialog. CargarItems starts a fresh listing on first load, on the search button or on
 * Enter. CargarMasClick appends later pages using the stored currentQuery and currentOffset. A
 * clicked row is kept in selectedItem until the dialog is closed with it or with null. The loading
 * flags and errorMessage only tell the markup what to show.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Dalbeto.UI.Services;
using Radzen;
using Radzen.Blazor;

namespace Dalbeto.UI.Pages
{
    public partial class BuscarProductoML : ComponentBase
    {
        [Inject] private ILocalizationService L { get; set; } = null!;
        [Inject] private NotificationService NotificationService { get; set; } = null!;
        [Inject] private DialogService DialogService { get; set; } = null!;
        [Inject] private IDataService DataService { get; set; } = null!;

        private string searchQuery = "";
        private List<MercadoLibreItemDto> items = new();
        private MercadoLibreItemDto selectedItem = null!;
        private bool isLoading = false;
        private bool isLoadingMore = false;
        private bool searchPerformed = false;
        private string? errorMessage = null;
        private int totalItems = 0;
        private int currentOffset = 0;
        private string? currentQuery = null;
        private const int PageSize = 20;

        protected override async Task OnInitializedAsync()
        {
            // Runs before the first load because every error message is looked up through L.T.
            await L.InitializeAsync();
            await CargarItems();
        }

        private async Task CargarItems(string? query = null)
        {
            try
            {
                isLoading = true;
                errorMessage = null;
                // Resetting the offset and storing the query here is what lets CargarMasClick
                // continue this same search from page one. The StateHasChanged call below shows
                // the loading state and empty list before the request is awaited.
                currentOffset = 0;
                currentQuery = query;
                items.Clear();
                StateHasChanged();

                string endpoint;
                // A null, empty or whitespace-only query leaves out the search parameter, so the
                // whole unfiltered list is requested.
                if (string.IsNullOrWhiteSpace(query))
                    endpoint = $"api/mercadolibre/products?offset={currentOffset}&limit={PageSize}";
                else
                    endpoint = $"api/mercadolibre/products?search={Uri.EscapeDataString(query)}&offset={currentOffset}&limit={PageSize}";

                var result = await DataService.GetAsync<MercadoLibreSearchResultDto>(endpoint);

                // On a null result, items stays empty and searchPerformed keeps its previous
                // value.
                if (result == null)
                {
                    errorMessage = L.T("buscarProducto.sinRespuesta");
                    return;
                }

                // A non-empty Error from the server is shown as it is, and Total and Items from
                // the same response are ignored.
                if (!string.IsNullOrEmpty(result.Error))
                {
                    errorMessage = result.Error;
                    return;
                }

                totalItems = result.Total;
                // Missing Items are treated as an empty page.
                items = result.Items ?? new List<MercadoLibreItemDto>();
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
                // The offset moves before the request and is not put back if it fails. For
                // example, the first click asks for offset 20, the second for 40.
                currentOffset += PageSize;

                string endpoint;
                // The endpoint is built from the query that produced the listed items, not from
                // the current search box text.
                if (string.IsNullOrWhiteSpace(currentQuery))
                    endpoint = $"api/mercadolibre/products?offset={currentOffset}&limit={PageSize}";
                else
                    endpoint = $"api/mercadolibre/products?search={Uri.EscapeDataString(currentQuery)}&offset={currentOffset}&limit={PageSize}";

                var result = await DataService.GetAsync<MercadoLibreSearchResultDto>(endpoint);

                // A null response or null Items leaves the list as it is. Error and Total from
                // this response are not read.
                if (result?.Items != null)
                {
                    items.AddRange(result.Items);
                }
            }
            catch (Exception)
            {
                errorMessage = L.T("buscarProducto.errorCargarMas");
            }
            finally
            {
                isLoadingMore = false;
                StateHasChanged();
            }
        }

        private void OnRowSelect(MercadoLibreItemDto item)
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
            // Does nothing until a row has been selected.
            if (selectedItem != null)
            {
                DialogService.Close(selectedItem);
            }
        }

        // DTOs
        public class MercadoLibreSearchResultDto
        {
            /// <summary>
            /// A non-empty Error makes CargarItems ignore the other fields.
            /// </summary>
            public List<MercadoLibreItemDto>? Items { get; set; }
            public int Total { get; set; }
            public string? Error { get; set; }
        }

        public class MercadoLibreItemDto
        {
            public string? Id { get; set; }
            public string? Title { get; set; }
            public decimal? Price { get; set; }
            public int? AvailableQuantity { get; set; }
            public string? Status { get; set; }
            public string? Thumbnail { get; set; }
        }
    }
}
