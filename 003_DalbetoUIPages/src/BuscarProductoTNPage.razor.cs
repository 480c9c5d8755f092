/*
 * Blazor page that searches the Tiendanube product catalog through the app's API and then either
 * links a chosen product to an article, copies its data into that article, or creates a new
 * article from it. On start it loads the first unfiltered page. A search replaces the list and
 * resets paging, while "load more" appends later pages for the query saved at the last search. The
 * route ArticuloId and the optional "variacion" query value pick the endpoint and the page shown
 * after success. Busy flags are set before each request and cleared in finally blocks, and
 * StateHasChanged refreshes the view around the awaits.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using System.Collections.Generic;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages;

[Route("/buscar-producto-tn")]
[Route("/buscar-producto-tn/{ArticuloId}")]
public partial class BuscarProductoTNPage : ComponentBase
{
    [Inject] private ILocalizationService L { get; set; } = null!;
    [Inject] private IGlobalStateService GlobalState { get; set; } = null!;
    [Inject] private NotificationService NotificationService { get; set; } = null!;
    [Inject] private IJSRuntime JSRuntime { get; set; } = null!;
    [Inject] private NavigationManager NavigationManager { get; set; } = null!;
    [Inject] private IDataService DataService { get; set; } = null!;

    /// <summary>ID del artículo padre (null en modo nuevo)</summary>
    [Parameter] public string? ArticuloId { get; set; }

    /// <summary>ID del artículo padre cuando ArticuloId es una variación (query string ?variacion=)</summary>
    [SupplyParameterFromQuery(Name = "variacion")]
    public string? ArticuloPadreId { get; set; }

    /// <summary>Indica si el ArticuloId actual es una variación</summary>
    private bool esVariacion => !string.IsNullOrEmpty(ArticuloPadreId);

    /// <summary>
    /// isLoading covers a fresh search and isLoadingMore only appended pages. searchPerformed
    /// becomes true only after a successful response, so a failed first load leaves it false.
    /// </summary>
    private bool isLoading = false;
    private bool isLoadingMore = false;
    private bool searchPerformed = false;
    private string? errorMessage = null;

    private string searchQuery = "";
    /// <summary>
    /// Holds the query of the last fresh search, so CargarMasClick keeps paging the same results
    /// even if searchQuery has been edited since.
    /// </summary>
    private string? lastQuery;
    private List<TiendanubeItemDto> items = new();
    /// <summary>
    /// One-based page counter, reset to 1 by each fresh search and advanced by each load-more.
    /// </summary>
    private int currentPage = 1;
    private int totalItems = 0;
    private const int PageSize = 20;
    /// <summary>
    /// Id of the product whose copy or import request is running, or null when none is.
    /// </summary>
    private long? itemCopiando = null;

    /// <summary>Indica si es modo nuevo (sin ArticuloId)</summary>
    private bool esNuevo => string.IsNullOrEmpty(ArticuloId);

    /// <summary>
    /// Localization is initialized before the first load, since CargarItems may call L.T for its
    /// error texts.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await L.InitializeAsync();
        await CargarItems();
    }

    // ==================== DATOS ====================

    private async Task CargarItems(string? query = null)
    {
        try
        {
            // The list is cleared and the view refreshed before the request, so old results vanish
            // and the loading state shows while it runs.
            isLoading = true;
            errorMessage = null;
            currentPage = 1;
            lastQuery = query;
            items.Clear();
            StateHasChanged();

            // A null or whitespace-only query means no filter. Otherwise the query is escaped; for
            // example "taza roja" gives q=taza%20roja&page=1&per_page=20.
            var url = string.IsNullOrWhiteSpace(query)
                ? $"api/tiendanube/products?page={currentPage}&per_page={PageSize}"
                : $"api/tiendanube/products?q={Uri.EscapeDataString(query)}&page={currentPage}&per_page={PageSize}";

            var result = await DataService.GetAsync<TiendanubeSearchResultDto>(url);

            // A null result or a non-empty Error ends early with a message. In that case items
            // stays empty and totalItems and searchPerformed keep their earlier values.
            if (result == null)
            {
                errorMessage = L.T("buscarProductoPage.sinRespuesta");
                return;
            }

            if (!string.IsNullOrEmpty(result.Error))
            {
                errorMessage = result.Error;
                return;
            }

            totalItems = result.Total;
            // A null Items becomes an empty list so the view can always enumerate it.
            items = result.Items ?? new List<TiendanubeItemDto>();
            searchPerformed = true;
        }
        catch (Exception)
        {
            errorMessage = L.T("buscarProductoPage.errorCargar");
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
            await CargarItems(searchQuery);
    }

    private async Task CargarMasClick()
    {
        try
        {
            isLoadingMore = true;
            StateHasChanged();

            // The page is advanced before the request. For example, after the first load this asks
            // for page=2, and those items (21 to 40) are appended after the first 20.
            currentPage++;
            var url = string.IsNullOrWhiteSpace(lastQuery)
                ? $"api/tiendanube/products?page={currentPage}&per_page={PageSize}"
                : $"api/tiendanube/products?q={Uri.EscapeDataString(lastQuery)}&page={currentPage}&per_page={PageSize}";

            var result = await DataService.GetAsync<TiendanubeSearchResultDto>(url);

            // A null result or null Items leaves the list unchanged and shows no message.
            if (result?.Items != null)
                items.AddRange(result.Items);
        }
        catch (Exception)
        {
            errorMessage = L.T("buscarProductoPage.errorCargarMas");
        }
        finally
        {
            isLoadingMore = false;
            StateHasChanged();
        }
    }

    // ==================== ACCIONES ====================

    private async Task SeleccionarItem(TiendanubeItemDto item)
    {
        try
        {
            // Links the Tiendanube product to the article in the route. A response without Success
            // true gives no notification and no navigation.
            var response = await DataService.PostAsync<ApiResponse>(
                $"api/articulos/{ArticuloId}/vincular-tn", new { ProductId = item.Id });

            if (response?.Success == true)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Success,
                    Summary = L.T("buscarProductoPage.vinculado"),
                    Detail = string.Format(L.T("buscarProductoPage.vinculadoA"), item.Id),
                    Duration = 3000
                });
                // For a variation the user returns to the parent's edit page with tab=2 and vid
                // set. For example, ArticuloPadreId 10 and ArticuloId 25 give
                // /edit-articulo/10?tab=2&vid=25.
                if (esVariacion)
                {
                    NavigationManager.NavigateTo($"/edit-articulo/{ArticuloPadreId}?tab=2&vid={ArticuloId}", false, false);
                }
                else
                {
                    NavigationManager.NavigateTo($"/edit-articulo/{ArticuloId}", false, false);
                }
            }
        }
        catch (Exception)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("buscarProductoPage.errorVincularProducto")
            });
        }
    }

    private async Task CopiarItem(TiendanubeItemDto item)
    {
        try
        {
            // Set before the request so the view can mark this item as busy. The finally block
            // clears it whatever the outcome.
            itemCopiando = item.Id;
            StateHasChanged();

            // In new mode the import endpoint creates an article from the product. The returned
            // decimal Id is cast to long for the route, so 123m becomes /edit-articulo/123.
            if (esNuevo)
            {
                // Modo nuevo: crear articulo a partir del producto de TN
                var createResponse = await DataService.PostAsync<ApiResponse<ArticuloCreatedDto>>(
                    "api/articulos/importar-tn", new { ProductId = item.Id });

                if (createResponse?.Success == true && createResponse.Data != null)
                {
                    NotificationService.Notify(new NotificationMessage
                    {
                        Severity = NotificationSeverity.Success,
                        Summary = L.T("buscarProductoPage.articuloCreado"),
                        Detail = string.Format(L.T("buscarProductoPage.articuloCreadoDetalle"), item.Name),
                        Duration = 4000
                    });

                    NavigationManager.NavigateTo($"/edit-articulo/{(long)createResponse.Data.Id}", false, false);
                }
            }
            else
            {
                // Modo edicion: copiar datos al articulo existente
                var response = await DataService.PostAsync<ApiResponse>(
                    $"api/articulos/{ArticuloId}/copiar-tn", new { ProductId = item.Id });

                if (response?.Success == true)
                {
                    NotificationService.Notify(new NotificationMessage
                    {
                        Severity = NotificationSeverity.Success,
                        Summary = L.T("buscarProductoPage.datosCopiados"),
                        Detail = string.Format(L.T("buscarProductoPage.datoscopiadosDetalle"), item.Name),
                        Duration = 3000
                    });

                    if (esVariacion)
                    {
                        NavigationManager.NavigateTo($"/edit-articulo/{ArticuloPadreId}?tab=2&vid={ArticuloId}", false, false);
                    }
                    else
                    {
                        NavigationManager.NavigateTo($"/edit-articulo/{ArticuloId}", false, false);
                    }
                }
            }
        }
        catch (Exception)
        {
            // Any exception from the import or copy request shows one generic error notification.
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("buscarProductoPage.errorProcesar")
            });
        }
        finally
        {
            itemCopiando = null;
            StateHasChanged();
        }
    }

    private async Task VolverClick()
    {
        // Uses browser history instead of NavigationManager, so the user returns to whatever page
        // they came from.
        await JSRuntime.InvokeVoidAsync("window.history.back");
    }

    // ==================== DTOs ====================

    public class TiendanubeItemDto
    {
        /// <summary>
        /// Tiendanube product id, sent as ProductId to the link, copy and import endpoints.
        /// </summary>
        public long Id { get; set; }
        public string? Name { get; set; }
        public decimal? Price { get; set; }
        public int? Stock { get; set; }
        public bool Published { get; set; }
        public string? ImageUrl { get; set; }
    }

    public class TiendanubeSearchResultDto
    {
        /// <summary>
        /// A non-empty Error is shown to the user as-is by CargarItems. Total is stored but not
        /// used when paging.
        /// </summary>
        public List<TiendanubeItemDto>? Items { get; set; }
        public int Total { get; set; }
        public string? Error { get; set; }
    }

    public class ArticuloCreatedDto
    {
        /// <summary>
        /// Decimal as returned by the import endpoint. CopiarItem casts it to long when building
        /// the edit route.
        /// </summary>
        public decimal Id { get; set; }
    }
}
