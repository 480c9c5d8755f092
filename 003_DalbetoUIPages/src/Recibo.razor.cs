/*
 * A receipt takes two visits to this page, and local storage is the only state carried between
 * them. On the first visit, SiguienteClick stores the customer, amount, note and chosen entry ids,
 * then leaves for the payments. On the second, OnInitializedAsync sees a ready flag, restores
 * those values and calls ConfirmarRecibo at once. The flags are cleared before posting; the stored
 * receipt values are cleared only after a successful post.
 */
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Radzen;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages;

/// <summary>
/// A new receipt, in two passes like IngresoCaja: the customer, the pending entries it pays (they
/// fill the amount, which may be changed: a payment on account) and a note are kept in local
/// storage and /pagos-movimientos takes its payments. Back from it (pagos_ready = 1 with
/// pagos_origen "recibo") or from /cargar-retenciones (recibo_ready = "1"), the receipt is posted
/// with the pending payments and withholdings, and the list of receipts opens.
/// </summary>
public partial class Recibo
{
    [Inject] private ILocalizationService L { get; set; } = default!;
    [Inject] private ILocalStorageService LocalStorage { get; set; } = default!;
    [Inject] private NotificationService NotificationService { get; set; } = default!;
    [Inject] private NavigationManager NavigationManager { get; set; } = default!;
    [Inject] private IDataService DataService { get; set; } = default!;

    private List<VistaClienteDropdownDto> clientes = new();
    private List<VistaCtascteDto> pendientes = new();
    private IList<VistaCtascteDto> elegidas = new List<VistaCtascteDto>();
    private long? idCliente;
    private decimal importe;
    private string observacion = "";
    private bool errorVisible, isProcessing;
    private string errorMessage = "";

    protected override async Task OnInitializedAsync()
    {
        await L.InitializeAsync();
        clientes = await DataService.GetAsync<List<VistaClienteDropdownDto>>("api/clientes/dropdown") ?? new();
        // On a fresh start these keys are absent and give null, 0 and "". If an earlier flow was
        // given up, its customer, amount and note come back.
        idCliente = await LocalStorage.GetItemAsync<long?>("recibo_cliente");
        importe = await LocalStorage.GetItemAsync<decimal?>("recibo_importe") ?? 0;
        observacion = await LocalStorage.GetItemAsync<string>("recibo_observacion") ?? "";
        // pagos_origen must be "recibo", so a pagos_ready flag set for another origin does not
        // post a receipt here.
        if (await LocalStorage.GetItemAsStringAsync("recibo_ready") == "1"
            || (await LocalStorage.GetItemAsync<int?>("pagos_ready") == 1 && await LocalStorage.GetItemAsync<string>("pagos_origen") == "recibo"))
        {
            // The flags are removed before posting, so reloading the page after a failed post
            // shows the form again instead of posting again.
            foreach (var clave in new[] { "recibo_ready", "pagos_ready", "pagos_origen" })
                await LocalStorage.RemoveItemAsync(clave);
            await ConfirmarRecibo();
        }
        else if (idCliente != null)
            await CargarPendientes();
    }

    private async Task CargarPendientes()
    {
        pendientes = await DataService.GetAsync<List<VistaCtascteDto>>($"api/clientes/{idCliente}/ctasctes") ?? new();
        // The choice is reset on each load, so entries of a previously selected customer cannot be
        // sent with another one.
        elegidas = new List<VistaCtascteDto>();
    }

    /// <summary>
    /// For example, chosen entries pending 300 and 150.50 set the amount to 450.50, which may then
    /// be lowered for a payment on account.
    /// </summary>
    private void Sumar() => importe = elegidas.Sum(e => e.SaldoPendiente);

    private async Task SiguienteClick()
    {
        // The message is picked before the check. A missing customer takes priority over a zero
        // amount.
        errorMessage = L.T(idCliente == null ? "ctasCtes.seleccioneCliente" : "caja.errorImporteMayorCero");
        errorVisible = idCliente == null || importe <= 0;
        if (errorVisible) return;

        await LocalStorage.SetItemAsync("recibo_cliente", idCliente);
        await LocalStorage.SetItemAsync("recibo_importe", importe);
        await LocalStorage.SetItemAsync("recibo_observacion", observacion);
        // Only the entry ids are kept; the amount travels as the payments page's total, and the
        // posted receipt body carries no amount.
        await LocalStorage.SetItemAsync("recibo_ctactes", elegidas.Select(e => e.Id).ToList());
        // The amount is formatted in the current culture, which is the same one PagosMovimientos
        // parses with. clear=true drops payments left from earlier flows.
        NavigationManager.NavigateTo($"/pagos-movimientos?total={importe}&clear=true&origen=recibo");
    }

    private async Task ConfirmarRecibo()
    {
        isProcessing = true;
        try
        {
            var response = await DataService.PostAsync<ApiResponse<CajaMovimientoResultDto>>("api/recibos", new
            {
                IdCliente = idCliente,
                Observacion = observacion,
                CtaCteIds = await LocalStorage.GetItemAsync<List<long>>("recibo_ctactes") ?? new()
            });
            if (response?.Success == true && response.Data != null)
            {
                // The stored receipt values are removed only here, so a failed post keeps them for
                // another attempt.
                foreach (var clave in new[] { "recibo_cliente", "recibo_importe", "recibo_observacion", "recibo_ctactes" })
                    await LocalStorage.RemoveItemAsync(clave);
                NavigationManager.NavigateTo("/recibos");
                NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Success, Summary = L.T("recibos.titulo"), Detail = string.Format(L.T("recibo.exitoNro"), response.Data.Numero) });
                return;
            }
            // The server's error text is preferred; the generic message is used when there is
            // none.
            errorMessage = response?.Error ?? L.T("recibo.errorProcesar");
        }
        catch (Exception)
        {
            errorMessage = L.T("recibo.errorProcesar");
        }
        // This point is reached only on failure. The success path returns while isProcessing is
        // still set, because the page is left.
        errorVisible = true;
        isProcessing = false;
    }
}
