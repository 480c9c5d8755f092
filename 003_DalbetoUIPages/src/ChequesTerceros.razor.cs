using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages;

/// <summary>
/// The third-party cheques in hand (those /vista-cheques lists as available) that pay a pending
/// payment (pago_cheques_terceros_id; its total, pago_cheques_terceros_total, is 0 when the
/// payment was added without an amount). Siguiente hands the chosen cheques to the payment, makes
/// their sum its amount and marks it done, as CuponesDeposito does for coupons; for a payment
/// order it keeps their ids as ordenpago_cheques_terceros_ids. Then back to the payments of the
/// origin (pago_cheques_terceros_origen: ordenpago or deposito).
/// </summary>
public partial class ChequesTerceros
{
    [Inject] private ILocalizationService L { get; set; } = default!;
    [Inject] private ILocalStorageService LocalStorage { get; set; } = default!;
    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
    [Inject] private NavigationManager NavigationManager { get; set; } = default!;
    [Inject] private IDataService DataService { get; set; } = default!;

    private List<ChequeTerceroDto> cheques = new();
    private IList<ChequeTerceroDto> elegidos = new List<ChequeTerceroDto>();
    private decimal total;
    private long idPago;
    private string origen = "";

    protected override async Task OnInitializedAsync()
    {
        await L.InitializeAsync();
        total = await LocalStorage.GetItemAsync<decimal>("pago_cheques_terceros_total");
        idPago = await LocalStorage.GetItemAsync<long>("pago_cheques_terceros_id");
        origen = await LocalStorage.GetItemAsStringAsync("pago_cheques_terceros_origen") ?? "";
        cheques = await DataService.GetAsync<List<ChequeTerceroDto>>("api/cheques/terceros/disponibles") ?? new();
    }

    private async Task SiguienteClick()
    {
        var ids = elegidos.Select(c => c.Id).ToList();
        await DataService.PostAsync<ApiResponse>("api/cheques/terceros/asignar", new AsignarChequesDto { IdPago = idPago, ChequeIds = ids });
        await DataService.PutAsync<ApiResponse>($"api/pagos/{idPago}/actualizar-importe", new { importe = elegidos.Sum(c => c.Importe ?? 0) });
        await DataService.PutAsync<ApiResponse>($"api/pagos/{idPago}/marcar-realizado", null);
        if (origen == "ordenpago")
            await LocalStorage.SetItemAsync("ordenpago_cheques_terceros_ids", ids);
        NavigationManager.NavigateTo("/pagos-" + origen);
    }
}
