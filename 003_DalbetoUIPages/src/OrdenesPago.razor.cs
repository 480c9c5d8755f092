using Microsoft.AspNetCore.Components;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages;

/// <summary>
/// The payment orders (api/ordenes-pago), newest first, where OrdenPago returns once an order is
/// created or given up; each opens in /ver-movimiento, Agregar starts a new one.
/// </summary>
public partial class OrdenesPago
{
    [Inject] private ILocalizationService L { get; set; } = default!;
    [Inject] private NavigationManager NavigationManager { get; set; } = default!;
    [Inject] private IDataService DataService { get; set; } = default!;

    private List<VistaMovimientoDto> ordenes = new();
    private bool isLoading = true;

    protected override async Task OnInitializedAsync()
    {
        await L.InitializeAsync();
        ordenes = await DataService.GetAsync<List<VistaMovimientoDto>>("api/ordenes-pago") ?? new();
        isLoading = false;
    }
}
