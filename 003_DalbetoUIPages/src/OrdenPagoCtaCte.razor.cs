using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages;

/// <summary>
/// The payment order's second step: the chosen supplier's (ordenpago_id_proveedor) pending
/// current-account entries. The chosen ones fill the amount, which may be changed (a payment on
/// account); Siguiente tells the back end which entries the order settles, keeps the amount as
/// ordenpago_total and ordenpago_neto and opens the order's payments.
/// </summary>
public partial class OrdenPagoCtaCte
{
    [Inject] private ILocalizationService L { get; set; } = default!;
    [Inject] private ILocalStorageService LocalStorage { get; set; } = default!;
    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
    [Inject] private NavigationManager NavigationManager { get; set; } = default!;
    [Inject] private IDataService DataService { get; set; } = default!;

    private List<VistaCtascteDto> pendientes = new();
    private IList<VistaCtascteDto> elegidas = new List<VistaCtascteDto>();
    private string motivo = "";
    private decimal importe;
    private bool errorVisible;

    protected override async Task OnInitializedAsync()
    {
        await L.InitializeAsync();
        var idProveedor = await LocalStorage.GetItemAsync<decimal>("ordenpago_id_proveedor");
        motivo = await LocalStorage.GetItemAsStringAsync("ordenpago_motivo") ?? "";
        pendientes = await DataService.GetAsync<List<VistaCtascteDto>>($"api/ordenes-pago/proveedor/{(long)idProveedor}/ctasctes") ?? new();
    }

    private void Sumar() => importe = elegidas.Sum(e => e.SaldoPendiente);

    private async Task SiguienteClick()
    {
        errorVisible = importe <= 0;
        if (errorVisible) return;
        await DataService.PostAsync<ApiResponse>("api/ordenes-pago/ctactes", new { Ids = elegidas.Select(e => e.Id).ToList() });
        await LocalStorage.SetItemAsync("ordenpago_total", importe);
        await LocalStorage.SetItemAsync("ordenpago_neto", importe);
        NavigationManager.NavigateTo("/pagos-ordenpago");
    }
}
