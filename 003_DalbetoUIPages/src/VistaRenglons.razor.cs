/*
 * Loads the stock rows (renglones) of one article in one depot from the API and shows them in a
 * tabbed view that supports deleting rows. The article and depot ids come from the route. When the
 * route values are zero, they come from query-string values, which OnInitializedAsync also parses
 * by hand from the current URI. LoadData builds the request URL from those ids, the nostock code
 * it receives and the currentTab field, so OnTabChange must set currentTab before loading.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages
{
    public partial class VistaRenglons
    {
        // Parámetros primarios: /vista-renglons/{IdArticulo}/{IdDeposito}
        [Parameter] public long IdArticulo { get; set; }
        [Parameter] public long IdDeposito { get; set; }

        // Parámetros de fallback: /vista-renglons?articuloId=X&depositoId=Y
        [SupplyParameterFromQuery(Name = "articuloId")] public long? ArticuloIdQuery { get; set; }
        [SupplyParameterFromQuery(Name = "depositoId")] public long? DepositoIdQuery { get; set; }

        // Helpers que resuelven el valor efectivo (ruta tiene prioridad sobre query params)
        private long _idArticulo => IdArticulo > 0 ? IdArticulo : ArticuloIdQuery ?? 0;
        private long _idDeposito => IdDeposito > 0 ? IdDeposito : DepositoIdQuery ?? 0;

        [Inject] private ILocalizationService L { get; set; } = default!;
        [Inject] private DialogService DialogService { get; set; } = default!;
        [Inject] private NotificationService NotificationService { get; set; } = default!;
        [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
        [Inject] private NavigationManager NavigationManager { get; set; } = default!;

        [Inject] private IDataService DataService { get; set; } = default!;

        private RadzenDataGrid<VistaRenglonCompletoDto> grid0 = default!;
        private RadzenDataGrid<VistaRenglonCompletoDto> grid1 = default!;
        private RadzenDataGrid<VistaRenglonCompletoDto> grid2 = default!;

        private List<VistaRenglonCompletoDto> renglones = new();
        private bool isLoading = true;
        private int currentTab;

        /// <summary>
        /// Null quantities count as zero: rows with 3, null and 2.5 total 5.5.
        /// </summary>
        private decimal TotalCantidad => renglones.Sum(r => r.Cantidad ?? 0);

        protected override async Task OnInitializedAsync()
        {
            await L.InitializeAsync();

            // Si los parámetros de ruta llegaron como 0 (escenario SPA), intentar extraer query params de la URI actual
            if (!ArticuloIdQuery.HasValue || !DepositoIdQuery.HasValue)
            {
                var uri = new Uri(NavigationManager.Uri);
                var query = uri.Query;
                if (!string.IsNullOrEmpty(query))
                {
                    foreach (var part in query.TrimStart('?').Split('&'))
                    {
                        // The limit of 2 keeps any further '=' inside the value. Parts without '='
                        // are skipped, keys must match exactly, values are not URL-decoded, and a
                        // value that fails to parse leaves the property unchanged.
                        var kv = part.Split('=', 2);
                        if (kv.Length == 2)
                        {
                            if (kv[0] == "articuloId" && long.TryParse(kv[1], out var artId)) ArticuloIdQuery = artId;
                            else if (kv[0] == "depositoId" && long.TryParse(kv[1], out var depId)) DepositoIdQuery = depId;
                        }
                    }
                }
            }

            // The first load runs while currentTab is still 0, so the request carries nostock=0.
            await LoadData(0);
        }

        /// <summary>
        /// Carga los renglones del artículo.
        /// nostock = -1 → todos sin filtro
        /// </summary>
        private async Task LoadData(int nostock)
        {
            try
            {
                isLoading = true;

                // Construir URL con o sin parámetro nostock según la pestaña
                var url = $"api/articulos/{_idArticulo}/renglones?idDeposito={_idDeposito}";
                // The filter is added only for a non-negative code on tabs 0 and 1. For example,
                // tab 1 sends &nostock=1, while tab 2 passes -1 and sends no filter.
                if (nostock >= 0 && currentTab < 2)
                    url += $"&nostock={nostock}";

                var result = await DataService.GetAsync<List<VistaRenglonCompletoDto>>(url);
                // A null response becomes an empty list. On an exception the previous rows stay
                // and only an error notification is shown.
                renglones = result ?? new List<VistaRenglonCompletoDto>();
            }
            catch
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("common.error"),
                    Detail = L.T("vistaRenglons.errorCargarDatos")
                });
            }
            finally
            {
                // Reset in finally so the loading state ends on both success and failure.
                isLoading = false;
            }
        }

        /// <summary>
        /// Se invoca al cambiar de pestaña. Recarga los datos según el filtro de la pestaña.
        /// </summary>
        private async Task OnTabChange(int tabIndex)
        {
            // Must be assigned before LoadData, which reads currentTab to decide on the filter. An
            // index outside 0 to 2 updates it without reloading.
            currentTab = tabIndex;
            switch (tabIndex)
            {
                case 0: await LoadData(0); break;
                case 1: await LoadData(1); break;
                case 2: await LoadData(-1); break;  // Todos, sin filtro nostock
            }
        }

        private async Task EliminarRenglon(VistaRenglonCompletoDto item)
        {
            try
            {
                var confirmed = await DialogService.Confirm(
                    L.T("vistaRenglons.confirmarEliminar"),
                    L.T("vistaRenglons.eliminar"),
                    new ConfirmOptions { CancelButtonText = L.T("common.cancelar"), OkButtonText = L.T("common.ok") });

                // Confirm returns a nullable bool, so only an explicit true proceeds, and
                // dismissing the dialog does nothing.
                if (confirmed == true)
                {
                    var deleted = await DataService.DeleteAsync($"api/articulos/renglones/{item.Id}");

                    // Recargar la grilla activa
                    await LoadData(currentTab == 2 ? -1 : currentTab);

                    NotificationService.Notify(new NotificationMessage
                    {
                        Severity = deleted ? NotificationSeverity.Success : NotificationSeverity.Error,
                        Summary = deleted ? L.T("common.exito") : L.T("common.error"),
                        Detail = deleted ? L.T("vistaRenglons.renglonEliminado") : L.T("vistaRenglons.errorEliminar")
                    });
                }
            }
            catch
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("common.error"),
                    Detail = L.T("vistaRenglons.errorEliminar")
                });
            }
        }

        private async Task VolverClick()
        {
            // Goes to the previous browser history entry through JavaScript interop.
            await JSRuntime.InvokeVoidAsync("window.history.back");
        }
    }
}
