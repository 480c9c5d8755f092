/*
 * Backs a product search dialog that pages through results from an API endpoint and returns the
 * chosen row to its caller. OnInitializedAsync loads the first unfiltered page. The search button
 * and the Enter key reload page one with the typed query, and the load-more action fetches the
 * following page and appends it. currentPage and lastQuery are shared by both loading paths, so
 * load-more always continues the most recent search. Row selection only stores the item; the
 * dialog closes with that item on select, or with null on cancel.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages;

public partial class BuscarProductoWC
{
    [Inject]
    private ILocalizationService L { get; set; } = default!;

    [Inject]
    private NotificationService NotificationService { get; set; } = default!;

    [Inject]
    private DialogService DialogService { get; set; } = default!;

    [Inject]
    private IDataService DataService { get; set; } = default!;

    private string searchQuery = "";
    private List<WooCommerceItemDto> items = new();
    private WooCommerceItemDto? selectedItem;
    private bool isLoading = false;
    private bool isLoadingMore = false;
    private bool searchPerformed = false;
    private string? errorMessage;
    private int totalItems = 0;
    private int currentPage = 1;
    private const int PageSize = 20;
    private string? lastQuery;

    protected override async Task OnInitializedAsync()
    {
        await L.InitializeAsync();
        await CargarItems();
    }

    private async Task CargarItems(string? query = null)
    {
        try
        {
            isLoading = true;
            errorMessage = null;
            // Each new search restarts at page one. lastQuery is saved for CargarMasClick, and
            // clearing items before StateHasChanged empties the grid while the request runs.
            currentPage = 1;
            lastQuery = query;
            items.Clear();
            StateHasChanged();

            string endpoint;
            // A whitespace-only query counts as no filter: "  " gives products?page=1&per_page=20
            // with no search parameter.
            if (string.IsNullOrWhiteSpace(query))
            {
                // Cargar todos los productos
                endpoint = $"api/woocommerce/products?page={currentPage}&per_page={PageSize}";
            }
            else
            {
                // Buscar productos con query
                endpoint = $"api/woocommerce/products?search={Uri.EscapeDataString(query)}&page={currentPage}&per_page={PageSize}";
            }

            var response = await DataService.GetAsync<WooCommerceSearchResultDto>(endpoint);

            // On a null response or an Error text, items stay empty and totalItems and
            // searchPerformed keep their earlier values.
            if (response == null)
            {
                errorMessage = L.T("buscarProducto.sinRespuesta");
                return;
            }

            if (!string.IsNullOrEmpty(response.Error))
            {
                errorMessage = response.Error;
                return;
            }

            totalItems = response.Total;
            // This replaces the list instead of appending to it, and null Items becomes an empty
            // list.
            items = response.Items ?? new List<WooCommerceItemDto>();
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

    /// <summary>
    /// Only the Enter key starts a search; other keys are ignored.
    /// </summary>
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

            // The page number goes up before the request, so after the first load (page 1) this
            // asks for page=2.
            currentPage++;
            string endpoint;
            
            if (string.IsNullOrWhiteSpace(lastQuery))
            {
                // Cargar más productos de WooCommerce
                endpoint = $"api/woocommerce/products?page={currentPage}&per_page={PageSize}";
            }
            else
            {
                // Buscar más productos con query
                endpoint = $"api/woocommerce/products?search={Uri.EscapeDataString(lastQuery)}&page={currentPage}&per_page={PageSize}";
            }

            var response = await DataService.GetAsync<WooCommerceSearchResultDto>(endpoint);

            if (response?.Items != null && string.IsNullOrEmpty(response.Error))
            {
                items.AddRange(response.Items);
            }
            else
            {
                // Rolls the page back so the next attempt asks for the same page again; an API
                // error sets no errorMessage here.
                currentPage--;
            }
        }
        catch (Exception)
        {
            // An exception rolls the page back the same way and also shows a message.
            currentPage--;
            errorMessage = L.T("buscarProducto.errorCargarMas");
        }
        finally
        {
            isLoadingMore = false;
            StateHasChanged();
        }
    }

    private void OnRowSelect(WooCommerceItemDto item)
    {
        selectedItem = item;
    }

    private void CancelarClick()
    {
        DialogService.Close(null);
    }

    private void SeleccionarClick()
    {
        // With no selected row, the select action does nothing and the dialog stays open.
        if (selectedItem != null)
        {
            DialogService.Close(selectedItem);
        }
    }

    public class WooCommerceItemDto
    {
        public string? Id { get; set; }
        public string? Title { get; set; }
        public decimal? Price { get; set; }
        public int? AvailableQuantity { get; set; }
        public string? Status { get; set; }
        public string? Thumbnail { get; set; }
    }

    public class WooCommerceSearchResultDto
    {
        public List<WooCommerceItemDto>? Items { get; set; }
        /// <summary>
        /// Copied into totalItems by CargarItems; CargarMasClick does not read it.
        /// </summary>
        public int Total { get; set; }
        public bool HasMore { get; set; }
        public string? Error { get; set; }
    }
}
