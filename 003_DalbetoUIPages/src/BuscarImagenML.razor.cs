/*
 * A Blazor dialog that searches images through the api/articulos/buscar-imagenes-ml endpoint, lets
 * the user pick one and closes the dialog with the chosen image URL, or with null on cancel. Both
 * Enter and the search button lead into CargarItems, which starts a new search and resets paging.
 * CargarMasClick then appends further pages, reusing the lastQuery and currentOffset that
 * CargarItems left behind. Failures are not rethrown; they set errorMessage for the markup to
 * show.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Dalbeto.Shared.Models;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages
{
    public partial class BuscarImagenML
    {
        [Inject] private ILocalizationService L { get; set; }
        [Inject] private NotificationService NotificationService { get; set; }
        [Inject] private DialogService DialogService { get; set; }
        [Inject] private IDataService DataService { get; set; }

        private string searchQuery = "";
        /// <summary>
        /// Load-more pages use this stored query, so editing the search box after a search does not
        /// change which results are appended.
        /// </summary>
        private string lastQuery = "";
        private List<MlImageSearchItemDto> items = new List<MlImageSearchItemDto>();
        private MlImageSearchItemDto? selectedItem = null;
        private bool isLoading = false;
        private bool isLoadingMore = false;
        private bool searchPerformed = false;
        private string? errorMessage = null;
        private int totalItems = 0;
        /// <summary>
        /// Reset to 0 by each new search and advanced by PageSize on each load-more, giving offsets
        /// 0, 20, 40 and so on.
        /// </summary>
        private int currentOffset = 0;
        private const int PageSize = 20;

        /// <summary>
        /// The selected item gets a primary-coloured border and every other item a base-300 one, so
        /// only the border changes with selection.
        /// </summary>
        private string GetItemStyle(bool isSelected)
        {
            return $"cursor: pointer; padding: 4px; border-radius: var(--rz-border-radius); " +
                   $"border: 2px solid {(isSelected ? "var(--rz-primary)" : "var(--rz-base-300)")}; " +
                   $"background: var(--rz-base-200);";
        }

        private void SelectItem(MlImageSearchItemDto item)
        {
            selectedItem = item;
        }

        private async Task BuscarClick()
        {
            if (string.IsNullOrWhiteSpace(searchQuery))
                return;

            await CargarItems(searchQuery);
        }

        private async Task OnSearchKeyDown(KeyboardEventArgs args)
        {
            if (args.Key == "Enter" && !string.IsNullOrWhiteSpace(searchQuery))
            {
                await CargarItems(searchQuery);
            }
        }

        private async Task CargarItems(string query)
        {
            try
            {
                isLoading = true;
                errorMessage = null;
                currentOffset = 0;
                lastQuery = query;
                selectedItem = null;
                items.Clear();
                // This render runs before the await, so the cleared list and loading state show
                // while the request is pending.
                StateHasChanged();

                var url = $"api/articulos/buscar-imagenes-ml?q={Uri.EscapeDataString(query)}&offset={currentOffset}&limit={PageSize}";

                var response = await DataService.GetAsync<ApiResponse<MlImageSearchResultDto>>(url);

                // A null response, Success false, or missing Data all count as failure. The
                // server's Error text is shown when present, otherwise a fixed message, and
                // searchPerformed keeps its earlier value.
                if (response == null || !response.Success || response.Data == null)
                {
                    errorMessage = response?.Error ?? "Sin respuesta del servidor";
                    return;
                }

                totalItems = response.Data.Total;
                // This replaces the list rather than filling it, and a null Items becomes an empty
                // list.
                items = response.Data.Items ?? new List<MlImageSearchItemDto>();
                searchPerformed = true;
            }
            catch (Exception)
            {
                errorMessage = "Error al buscar imágenes";
            }
            finally
            {
                isLoading = false;
                StateHasChanged();
            }
        }

        private async Task CargarMasClick()
        {
            try
            {
                isLoadingMore = true;
                StateHasChanged();

                // The offset moves forward before the request and stays moved even if the request
                // fails or returns nothing.
                currentOffset += PageSize;
                var url = $"api/articulos/buscar-imagenes-ml?q={Uri.EscapeDataString(lastQuery)}&offset={currentOffset}&limit={PageSize}";

                var response = await DataService.GetAsync<ApiResponse<MlImageSearchResultDto>>(url);
                // An unsuccessful response adds nothing and sets no errorMessage.
                if (response?.Success == true)
                {
                    if (response.Data?.Items != null)
                    {
                        items.AddRange(response.Data.Items);
                    }
                }
            }
            catch (Exception)
            {
                errorMessage = "Error al cargar más imágenes";
            }
            finally
            {
                isLoadingMore = false;
                StateHasChanged();
            }
        }

        private void CancelarClick()
        {
            // The caller receives null as the dialog result.
            DialogService.Close(null);
        }

        private void SeleccionarClick()
        {
            // With nothing selected the click does nothing and the dialog stays open.
            if (selectedItem != null)
            {
                DialogService.Close(selectedItem.ImageUrl);
            }
        }

        public class MlImageSearchItemDto
        {
            public string? Id { get; set; }
            public string? Title { get; set; }
            public string? Thumbnail { get; set; }
            public string? ImageUrl { get; set; }
        }

        public class MlImageSearchResultDto
        {
            public int Total { get; set; }
            public List<MlImageSearchItemDto> Items { get; set; } = new List<MlImageSearchItemDto>();
        }
    }
}
