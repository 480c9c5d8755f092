/*
 * Records a cash outflow across a round trip to the payments page. SiguienteClick checks the
 * reason and amount, stores them in local storage and opens /pagos-movimientos with the amount as
 * the total, clear=true and origen=egreso-caja. On the first render after returning, with
 * pagos_ready 1 and pagos_origen egreso-caja, it removes both flags and, once the user confirms,
 * posts the outflow with the reason, amount and stored point of sale. On success the stored reason
 * and amount are cleared and it opens /caja-movimientos; otherwise the error stays on screen.
 */
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Radzen;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages;

/// <summary>
/// A cash outflow, in two passes like IngresoCaja: Siguiente keeps the reason and amount in local
/// storage and opens the payments step; back from it with pagos_ready = 1 and pagos_origen =
/// "egreso-caja", the first render posts the outflow after a confirmation.
/// </summary>
public partial class EgresoCaja
{
    [Inject] private ILocalizationService L { get; set; } = default!;
    [Inject] private ILocalStorageService LocalStorage { get; set; } = default!;
    [Inject] private NotificationService NotificationService { get; set; } = default!;
    [Inject] private DialogService DialogService { get; set; } = default!;
    [Inject] private NavigationManager NavigationManager { get; set; } = default!;
    [Inject] private IDataService DataService { get; set; } = default!;

    private string motivo = "";
    private decimal importe;
    private bool errorVisible, isProcessing;
    private string errorMessage = "";

    protected override async Task OnInitializedAsync()
    {
        await L.InitializeAsync();
        // The values from an earlier Siguiente are restored, so a confirmation after the payments
        // step uses them.
        motivo = await LocalStorage.GetItemAsync<string>("egreso_caja_motivo") ?? "";
        importe = await LocalStorage.GetItemAsync<decimal?>("egreso_caja_importe") ?? 0;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The check runs on the first render only, so it happens once per visit; the origin check
        // keeps a payments step started from another screen from triggering this post.
        if (firstRender && await LocalStorage.GetItemAsync<int?>("pagos_ready") == 1
            && await LocalStorage.GetItemAsync<string>("pagos_origen") == "egreso-caja")
        {
            // Both flags are removed before the dialog opens, so a cancel or a failed post does
            // not trigger again on the next visit.
            await LocalStorage.RemoveItemAsync("pagos_ready");
            await LocalStorage.RemoveItemAsync("pagos_origen");
            await ConfirmarEgreso();
        }
    }

    private async Task SiguienteClick()
    {
        // A blank reason is reported ahead of the amount: when both are missing, the message asks
        // for the reason.
        errorVisible = string.IsNullOrWhiteSpace(motivo) || importe <= 0;
        errorMessage = L.T(string.IsNullOrWhiteSpace(motivo) ? "caja.errorMotivoRequerido" : "caja.errorImporteMayorCero");
        if (errorVisible) return;

        await LocalStorage.SetItemAsync("egreso_caja_motivo", motivo);
        await LocalStorage.SetItemAsync("egreso_caja_importe", importe);
        // For example, an importe of 1500 gives
        // /pagos-movimientos?total=1500&clear=true&origen=egreso-caja; the decimal is formatted
        // with the current culture.
        NavigationManager.NavigateTo($"/pagos-movimientos?total={importe}&clear=true&origen=egreso-caja");
    }

    private async Task ConfirmarEgreso()
    {
        // Anything but an explicit confirm, including closing the dialog (null), returns here
        // without posting, and the stored reason and amount remain.
        if (await DialogService.Confirm(string.Format(L.T("egresoCaja.confirmarPorMonto"), importe), L.T("caja.egreso"),
                new ConfirmOptions { CancelButtonText = L.T("common.cancelar"), OkButtonText = L.T("common.confirmar") }) != true)
            return;

        isProcessing = true;
        StateHasChanged();
        try
        {
            var response = await DataService.PostAsync<ApiResponse<CajaMovimientoResultDto>>("api/caja-movimientos/egreso", new CajaMovimientoCreateDto
            {
                Motivo = motivo,
                Importe = importe,
                IdPuesto = await LocalStorage.GetItemAsync<long?>("selected_puesto_id")
            });
            if (response?.Success == true && response.Data != null)
            {
                await LocalStorage.RemoveItemAsync("egreso_caja_motivo");
                await LocalStorage.RemoveItemAsync("egreso_caja_importe");
                NavigationManager.NavigateTo("/caja-movimientos");
                NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Success, Summary = L.T("caja.egreso"), Detail = string.Format(L.T("egresoCaja.exitoNro"), response.Data.Numero) });
                return;
            }
            // A null response or one without Data falls back to the generic processing error.
            errorMessage = response?.Error ?? L.T("egresoCaja.errorProcesar");
        }
        catch (Exception)
        {
            errorMessage = L.T("egresoCaja.errorProcesar");
        }
        // Only a failure reaches this point: the error shows and the processing state ends,
        // because success returns earlier after navigating.
        errorVisible = true;
        isProcessing = false;
        StateHasChanged();
    }
}
