using Microsoft.AspNetCore.Components;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages
{
    /// <summary>
    /// The parking lot: the vehicles in it, a new entry (plate and vehicle type; the server takes
    /// the time), and an exit that opens the invoicing screen to bill the stay
    /// (Facturacion.ProcesarParametrosEstacionamiento), which then takes the vehicle out.
    /// </summary>
    [Route("/estacionamiento")]
    public partial class Estacionamiento
    {
        [Inject] private ILocalizationService L { get; set; } = default!;
        [Inject] private NavigationManager NavigationManager { get; set; } = default!;
        [Inject] private IDataService DataService { get; set; } = default!;

        private List<VehiculoEstacionadoDto> vehiculos = new();
        private List<LookupDto> tipos = new();
        private IngresoDto ingreso = new();
        private bool isLoading = true;
        private string? error;

        protected override async Task OnInitializedAsync()
        {
            await L.InitializeAsync();
            tipos = await DataService.GetAsync<List<LookupDto>>("api/estacionamiento/tipos-vehiculo") ?? new();
            await LoadVehiculos();
        }

        private async Task LoadVehiculos()
        {
            isLoading = true;
            vehiculos = await DataService.GetAsync<List<VehiculoEstacionadoDto>>("api/estacionamiento") ?? new();
            isLoading = false;
        }

        private async Task IngresarSubmit()
        {
            error = null;
            if (string.IsNullOrWhiteSpace(ingreso.Patente))
            {
                error = L.T("estacionamiento.ingresePatente");
                return;
            }
            var response = await DataService.PostAsync<ApiResponse<VehiculoEstacionadoDto>>("api/estacionamiento", ingreso);
            if (response?.Success != true)
            {
                error = response?.Error ?? L.T("estacionamiento.errorIngresar");
                return;
            }
            ingreso = new() { IdArticuloVariacion = ingreso.IdArticuloVariacion };
            await LoadVehiculos();
        }

        /// <summary>
        /// The invoicing screen reads the entry as DateTime ticks of this terminal's clock and bills
        /// the vehicle type's article (the configured parking article when there is none).
        /// </summary>
        private void CobrarSalida(VehiculoEstacionadoDto vehiculo)
        {
            var url = $"/facturacion?estId={vehiculo.Id}&estPatente={Uri.EscapeDataString(vehiculo.Patente ?? "")}&estFecha={vehiculo.Fecha?.Ticks}";
            if (vehiculo.IdArticuloVariacion != null) url += $"&estIdArticulo={vehiculo.IdArticuloVariacion}";
            NavigationManager.NavigateTo(url);
        }

        public class IngresoDto
        {
            public string? Patente { get; set; }
            /// <summary>The vehicle type, whose id is the article its stay is billed by.</summary>
            public long? IdArticuloVariacion { get; set; }
        }

        public class VehiculoEstacionadoDto : IngresoDto
        {
            public long Id { get; set; }
            public DateTime? Fecha { get; set; }
            public string? TipoVehiculo { get; set; }
        }
    }
}
