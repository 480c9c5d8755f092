/*
 * Reads the payment's id, total and origin from local storage once, then works only through the
 * API. Each add or delete is followed by Cargar, which reads the page data again and suggests the
 * amount still missing. Siguiente closes the payment on the server and returns to the payments
 * page named by the origin.
 */
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages;

/// <summary>
/// The bank transfers that pay a pending payment (pago_transferencia_id) for its total
/// (pago_transferencia_total), as Cheques does for own cheques: once they add up to the total,
/// Siguiente marks the payment done and goes back to the payments of its origin
/// (pago_transferencia_origen).
/// </summary>
public partial class Transferencias
{
    [Inject] private ILocalizationService L { get; set; } = default!;
    [Inject] private ILocalStorageService LocalStorage { get; set; } = default!;
    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
    [Inject] private NavigationManager NavigationManager { get; set; } = default!;
    [Inject] private IDataService DataService { get; set; } = default!;

    private TransferenciaPageDataDto datos = new();
    private TransferenciaCreateDto nueva = new();
    private decimal total;
    private long idPago;
    private string origen = "";
    private bool errorVisible;

    protected override async Task OnInitializedAsync()
    {
        await L.InitializeAsync();
        // Absent keys give total 0, idPago 0 and an empty origin, and these values are used as
        // they are.
        total = await LocalStorage.GetItemAsync<decimal>("pago_transferencia_total");
        idPago = await LocalStorage.GetItemAsync<long>("pago_transferencia_id");
        origen = await LocalStorage.GetItemAsStringAsync("pago_transferencia_origen") ?? "";
        await Cargar();
    }

    private async Task Cargar()
    {
        datos = (await DataService.GetAsync<ApiResponse<TransferenciaPageDataDto>>($"api/transferencias/page-data?idPago={idPago}"))?.Data ?? new();
        // For example, a total of 5000 with 3200 already transferred suggests 1800; if the
        // transfers exceed the total, the suggestion is 0.
        nueva.Importe = Math.Max(total - datos.TotalTransferencias, 0);
    }

    private async Task AgregarClick()
    {
        // An IdCuenta of 0 means no account was chosen. The account, the transfer number and a
        // positive amount are all required.
        errorVisible = nueva.IdCuenta == 0 || string.IsNullOrWhiteSpace(nueva.NroTransferencia) || nueva.Importe <= 0;
        if (errorVisible) return;
        nueva.Origen = origen;
        await DataService.PostAsync<ApiResponse<long>>($"api/transferencias?idPago={idPago}", nueva);
        // The form is cleared but keeps the account, so the next transfer from it needs no new
        // choice. Cargar then refills the amount.
        nueva = new() { IdCuenta = nueva.IdCuenta };
        await Cargar();
    }

    private async Task EliminarClick(VistaTransferenciaDto transferencia)
    {
        await DataService.DeleteAsync($"api/transferencias/{transferencia.Id}");
        await Cargar();
    }

    private async Task SiguienteClick()
    {
        // The answer is not read. An origin of "ordenpago" returns to /pagos-ordenpago, the page
        // OrdenPagoCtaCte opens.
        await DataService.PutAsync<ApiResponse>($"api/pagos/{idPago}/marcar-realizado", null);
        NavigationManager.NavigateTo("/pagos-" + origen);
    }
}
