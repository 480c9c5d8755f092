using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages;

/// <summary>
/// The own cheques that pay a pending payment (pago_cheques_id) for its total (pago_cheques_total):
/// each is kept on the back end for that payment. Once they add up to the total, Siguiente marks
/// the payment done and goes back to the payments of its origin (pago_cheques_origen), whose
/// Finalizar then moves on.
/// </summary>
public partial class Cheques
{
    [Inject] private ILocalizationService L { get; set; } = default!;
    [Inject] private ILocalStorageService LocalStorage { get; set; } = default!;
    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
    [Inject] private NavigationManager NavigationManager { get; set; } = default!;
    [Inject] private IDataService DataService { get; set; } = default!;

    private ChequePageDataDto datos = new();
    private ChequeCreateDto nuevo = new() { Fecha = DateTime.Today, FechaCobro = DateTime.Today, Propio = true };
    private decimal total;
    private long idPago;
    private string origen = "";
    private bool errorVisible;

    protected override async Task OnInitializedAsync()
    {
        await L.InitializeAsync();
        total = await LocalStorage.GetItemAsync<decimal>("pago_cheques_total");
        idPago = await LocalStorage.GetItemAsync<long>("pago_cheques_id");
        origen = await LocalStorage.GetItemAsStringAsync("pago_cheques_origen") ?? "";
        await Cargar();
    }

    private async Task Cargar()
    {
        datos = (await DataService.GetAsync<ApiResponse<ChequePageDataDto>>($"api/cheques/page-data?idPago={idPago}"))?.Data ?? new();
        nuevo.Importe = Math.Max(total - datos.TotalCheques, 0);
    }

    private async Task AgregarClick()
    {
        errorVisible = nuevo.IdCuentaBancaria == 0 || string.IsNullOrWhiteSpace(nuevo.NroCheque) || nuevo.Importe <= 0;
        if (errorVisible) return;
        nuevo.IdPago = idPago;
        await DataService.PostAsync<ApiResponse<long>>("api/cheques", nuevo);
        nuevo = new() { IdCuentaBancaria = nuevo.IdCuentaBancaria, Fecha = nuevo.Fecha, FechaCobro = nuevo.FechaCobro, Propio = true };
        await Cargar();
    }

    private async Task EliminarClick(ChequeDto cheque)
    {
        await DataService.DeleteAsync($"api/cheques/{cheque.Id}");
        await Cargar();
    }

    private async Task SiguienteClick()
    {
        await DataService.PutAsync<ApiResponse>($"api/pagos/{idPago}/marcar-realizado", null);
        NavigationManager.NavigateTo("/pagos-" + origen);
    }
}
