/*
 * Records a bank deposit across a round trip to the payments page. SiguienteClick checks that an
 * account is chosen, stores the account and note in local storage, clears the stored coupon ids,
 * deletes every pending payment movement and opens /pagos-deposito. When the page loads again with
 * deposito_ready set to "1", it removes that flag and posts the deposit with the stored account,
 * note and coupon ids. On success the stored keys are removed and it opens /depositos-bancarios;
 * otherwise the error is shown.
 */
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Radzen;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages;

/// <summary>
/// A bank deposit, in two passes: Siguiente keeps the account and note in local storage, empties
/// the pending payments and opens /pagos-deposito; back from it with deposito_ready = "1", the
/// page, once loaded, posts the deposit of the pending payments with the coupons CuponesDeposito kept
/// (deposito_cupones_ids).
/// </summary>
public partial class DepositoBancario
{
    [Inject] private ILocalizationService L { get; set; } = default!;
    [Inject] private ILocalStorageService LocalStorage { get; set; } = default!;
    [Inject] private NotificationService NotificationService { get; set; } = default!;
    [Inject] private NavigationManager NavigationManager { get; set; } = default!;
    [Inject] private IDataService DataService { get; set; } = default!;

    private List<CuentaBancariaDto> cuentas = new();
    private long? idCuenta;
    private string observacion = "";
    private bool errorVisible, isProcessing;
    private string errorMessage = "";

    protected override async Task OnInitializedAsync()
    {
        await L.InitializeAsync();
        cuentas = await DataService.GetAsync<List<CuentaBancariaDto>>("api/cuentasbancarias") ?? new();
        // These values are restored so that a deposit posted on return uses what was saved before
        // leaving; keys are only removed after a successful post, so values from an unfinished
        // deposit can still be here.
        idCuenta = await LocalStorage.GetItemAsync<long?>("deposito_bancario_cuenta");
        observacion = await LocalStorage.GetItemAsync<string>("deposito_bancario_observacion") ?? "";
        // Back from the payments with the account and note read above.
        if (await LocalStorage.GetItemAsStringAsync("deposito_ready") == "1")
        {
            // The flag is removed before posting, so a later load does not post again, even if
            // this attempt fails.
            await LocalStorage.RemoveItemAsync("deposito_ready");
            await ConfirmarDeposito();
        }
    }

    private async Task SiguienteClick()
    {
        // The message is set first and shown only when no account is chosen.
        errorMessage = L.T("depositoBancario.seleccioneCuenta");
        errorVisible = idCuenta == null;
        if (errorVisible) return;

        await LocalStorage.SetItemAsync("deposito_bancario_cuenta", idCuenta);
        await LocalStorage.SetItemAsync("deposito_bancario_observacion", observacion);
        // Clearing the coupons and deleting the pending payments makes the payments step start
        // empty, so only what is entered there goes into this deposit.
        await LocalStorage.RemoveItemAsync("deposito_cupones_ids");
        foreach (var pago in await DataService.GetAsync<List<PagosDeposito.VistaPagoMovimientoDto>>("api/pagos/movimientos") ?? new())
            await DataService.DeleteAsync($"api/pagos/{pago.Id}");
        NavigationManager.NavigateTo("/pagos-deposito");
    }

    private async Task ConfirmarDeposito()
    {
        isProcessing = true;
        // Rendering now shows the processing state while the post is awaited.
        StateHasChanged();
        try
        {
            var response = await DataService.PostAsync<ApiResponse<DepositoBancarioCreatedDto>>("api/depositosbancarios", new
            {
                IdCuentaBancaria = idCuenta,
                Observacion = observacion,
                CuponIds = await LocalStorage.GetItemAsync<List<long>>("deposito_cupones_ids") ?? new()
            });
            if (response?.Success == true && response.Data != null)
            {
                // Stored keys are cleared only on success; after a failure they stay and are read
                // again on the next load.
                foreach (var clave in new[] { "deposito_bancario_cuenta", "deposito_bancario_observacion", "deposito_cupones_ids" })
                    await LocalStorage.RemoveItemAsync(clave);
                NavigationManager.NavigateTo("/depositos-bancarios");
                // The success message formats in the new deposit's Numero.
                NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Success, Summary = L.T("depositoBancario.titulo"), Detail = string.Format(L.T("depositoBancario.exitoNro"), response.Data.Numero) });
                return;
            }
            errorMessage = response?.Error ?? L.T("depositoBancario.errorProcesar");
        }
        catch (Exception)
        {
            // A thrown exception shows the generic processing error, not the exception's message.
            errorMessage = L.T("depositoBancario.errorProcesar");
        }
        errorVisible = true;
        isProcessing = false;
        StateHasChanged();
    }
}
