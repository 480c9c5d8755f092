/*
 * Collects the payments of a movement whose total arrives in the query string, keeping them in the
 * server's pending-payment list rather than in the page. Each add or delete goes to the API, and
 * then CargarPagos reads the list and its sum again, so pagos, totalPagos and the suggested amount
 * follow the server. Finishing reads once more and checks for an exact match before the server is
 * asked to close the payments. The server's answer picks the next page, and local storage carries
 * the handoff to it.
 */
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Radzen;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages;

/// <summary>
/// The payments step of a movement (a cash income or outflow, a receipt): payments are added to
/// the server's pending list until they make up the total. Finishing sends a withholding payment
/// to /cargar-retenciones (pago_retenciones_total / pago_retenciones_id); otherwise it sets
/// pagos_ready = 1 and pagos_origen and goes back to "/" + origen, whose page posts the movement
/// with the pending payments. clear=true starts from an empty list.
/// </summary>
public partial class PagosMovimientos
{
    [Inject] private ILocalizationService L { get; set; } = default!;
    [Inject] private ILocalStorageService LocalStorage { get; set; } = default!;
    [Inject] private NotificationService NotificationService { get; set; } = default!;
    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
    [Inject] private NavigationManager NavigationManager { get; set; } = default!;
    [Inject] private IDataService DataService { get; set; } = default!;

    /// <summary>The total as the caller wrote it, in the current culture.</summary>
    [Parameter, SupplyParameterFromQuery] public string? Total { get; set; }
    [Parameter, SupplyParameterFromQuery] public bool Clear { get; set; }
    [Parameter, SupplyParameterFromQuery] public string? Origen { get; set; }

    private List<PagosDeposito.TipoPagoDto> tiposPagos = new();
    private List<PagosDeposito.VistaPagoMovimientoDto> pagos = new();
    private decimal total, totalPagos, importe;
    private bool isProcessing, alertVisible;
    private string alertMessage = "";

    protected override async Task OnInitializedAsync()
    {
        await L.InitializeAsync();
        // Parsed in the current culture, as Recibo writes it, so "1234,5" is 1234.5 in a
        // comma-decimal culture; a missing or unreadable Total leaves total at 0.
        decimal.TryParse(Total, out total);
        tiposPagos = await DataService.GetAsync<List<PagosDeposito.TipoPagoDto>>("api/pagos/tipos-pago?filtro=R") ?? new();
        // Each pending payment is deleted one by one, so payments left from an earlier, unfinished
        // flow are not counted toward this total.
        if (Clear)
        {
            foreach (var pago in await DataService.GetAsync<List<PagosDeposito.VistaPagoMovimientoDto>>("api/pagos/movimientos") ?? new())
                await DataService.DeleteAsync($"api/pagos/{pago.Id}");
        }
        await CargarPagos();
    }

    private async Task CargarPagos()
    {
        pagos = await DataService.GetAsync<List<PagosDeposito.VistaPagoMovimientoDto>>("api/pagos/movimientos") ?? new();
        // A failed or empty answer counts as 0. For example, total 1000 and payments of 600
        // suggest 400; payments of 1200 suggest 0, not -200.
        totalPagos = (await DataService.GetAsync<ApiResponse<PagosDeposito.TotalPagosDto>>("api/pagos/total"))?.Data?.TotalPagos ?? 0;
        // The amount field suggests what is still missing.
        importe = Math.Max(total - totalPagos, 0);
    }

    private async Task AgregarPago(PagosDeposito.TipoPagoDto tipoPago)
    {
        alertVisible = false;
        try
        {
            // The response body is not read. Only an exception leads to the notification, and in
            // that case the list is not reloaded.
            await DataService.PostAsync<ApiResponse<decimal>>("api/pagos", new { IdTipoPago = tipoPago.Id, Importe = importe });
            await CargarPagos();
        }
        catch (Exception)
        {
            NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = L.T("common.error"), Detail = L.T("pagosRecibos.errorAgregarPago") });
        }
    }

    private async Task EliminarPago(PagosDeposito.VistaPagoMovimientoDto pago)
    {
        // Reloading after the delete raises the suggested amount by the removed payment.
        await DataService.DeleteAsync($"api/pagos/{pago.Id}");
        await CargarPagos();
    }

    private async Task FinalizarClick()
    {
        // Reading again first makes the check use the server's current payments, not the values
        // loaded before the last change.
        await CargarPagos();
        // The comparison is exact: with a total of 1000, payments of 999.99 or 1000.01 both fail.
        // An empty list fails even when the total is 0.
        if (!pagos.Any() || totalPagos != total)
        {
            alertMessage = L.T("pagosOrdenPago.pagosDebenCoincidir");
            alertVisible = true;
            return;
        }

        isProcessing = true;
        try
        {
            // isProcessing covers the whole request and is reset in finally on every path,
            // including the early return to withholdings.
            var response = await DataService.PostAsync<ApiResponse<PagosDeposito.FinalizarPagosResultDto>>("api/pagos/finalizar", new { });
            // Any answer without Success and Data leaves the page as it is, with no message.
            if (response?.Success == true && response.Data != null)
            {
                if (response.Data.RequiereRetenciones)
                {
                    await LocalStorage.SetItemAsync("pago_retenciones_total", response.Data.TotalRetenciones);
                    await LocalStorage.SetItemAsync("pago_retenciones_id", response.Data.IdRetenciones);
                    NavigationManager.NavigateTo("/cargar-retenciones");
                    return;
                }
                // Recibo reads pagos_ready as an int equal to 1 and pagos_origen as a string. With
                // Origen "recibo" this returns to "/recibo"; a null Origen goes to "/".
                await LocalStorage.SetItemAsync("pagos_ready", 1);
                await LocalStorage.SetItemAsync("pagos_origen", Origen);
                NavigationManager.NavigateTo("/" + Origen);
            }
        }
        catch (Exception)
        {
            NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = L.T("common.error"), Detail = L.T("pagosRecibos.errorFinalizarPagos") });
        }
        finally
        {
            isProcessing = false;
        }
    }

    private async Task CancelarClick()
    {
        // Going back leaves the pending payments on the server until a later start with clear=true
        // removes them.
        await JSRuntime.InvokeVoidAsync("window.history.back");
    }
}
