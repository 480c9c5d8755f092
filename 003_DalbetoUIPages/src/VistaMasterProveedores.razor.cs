using Microsoft.AspNetCore.Components;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages
{
    /// <summary>
    /// A supplier's price list (Proveedores' "Ver lista"): the supplier's code and cost, in its
    /// currency, of each article it sells.
    /// </summary>
    [Route("/vista-master-proveedores/{Id:long}")]
    public partial class VistaMasterProveedores
    {
        [Inject] private ILocalizationService L { get; set; } = default!;
        [Inject] private NavigationManager NavigationManager { get; set; } = default!;
        [Inject] private IDataService DataService { get; set; } = default!;

        [Parameter] public long Id { get; set; }

        private ClienteDto? proveedor;
        private List<VistaListaPrecioDto> precios = new();
        private bool isLoading = true;

        protected override async Task OnInitializedAsync()
        {
            await L.InitializeAsync();
            proveedor = (await DataService.GetAsync<ApiResponse<ClienteDto>>($"api/clientes/{Id}"))?.Data;
            precios = await DataService.GetAsync<List<VistaListaPrecioDto>>($"api/proveedores/{Id}/lista") ?? new();
            isLoading = false;
        }
    }
}
