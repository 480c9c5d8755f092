/*
 * Runs a payment-entry page for a payment order. It reads the amount owed and the withheld amount
 * from browser local storage, loads payment types and the payment movements already recorded from
 * the API, and keeps a running difference between what has been paid and what is owed. Adding or
 * deleting a payment posts to the API, then reloads the movements and totals and resets the
 * suggested amount. Finishing re-reads the movements, checks the difference, may ask how to handle
 * change, then calls the finalize endpoint and, from its flags, stores hand-off values in local
 * storage and navigates to the next page.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;
using Blazored.LocalStorage;
using Radzen;
using Radzen.Blazor;

namespace Dalbeto.UI.Pages;

public partial class PagosOrdenPago
{
    [Inject] private ILocalizationService L { get; set; } = default!;
    [Inject] private ILocalStorageService LocalStorage { get; set; } = default!;
    [Inject] private NotificationService NotificationService { get; set; } = default!
;
    [Inject] private DialogService DialogService { get; set; } = default!;
    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
    [Inject] private NavigationManager NavigationManager { get; set; } = default!;
    [Inject] private IDataService DataService { get; set; } = default!;

    /// <summary>
    /// Never null: when the API returns null, an empty list is stored instead, so markup and LINQ
    /// calls can enumerate it safely.
    /// </summary>
    private List<TipoPagoDto> tiposPagos = new();
    private List<VistaPagoMovimientoDto> pagosMovimientos = new();
    /// <summary>
    /// Reloaded after each add or delete, but only when it is not null.
    /// </summary>
    private RadzenDataGrid<VistaPagoMovimientoDto> grid0 = default!;

    private bool isLoading = true;
    private string alertMessage = "";

    // State
    private decimal selectedTipoPagoId = 0;
    /// <summary>
    /// Stays null until a payment type is clicked; AddPayment does nothing while it is null, and
    /// the add button shows an alert instead.
    /// </summary>
    private TipoPagoDto? selectedTipoPago = null;
    /// <summary>
    /// Amount sent with the next posted payment. On load it is the outstanding amount when
    /// diferencia is negative, otherwise 0. After each add or delete it becomes -diferencia, which
    /// can be negative when the payments exceed what is owed.
    /// </summary>
    private decimal importe = 0;
    private decimal totalApagar = 0;
    private decimal totalRetenciones = 0;
    private decimal totalPagos = 0;
    /// <summary>
    /// Positive means overpaid (change is due); negative means still owed. Example: totalApagar
    /// 1000, totalRetenciones 100, totalPagos 600 gives 600 - 900 = -300, so the suggested importe
    /// is 300.
    /// </summary>
    private decimal diferencia = 0;
    /// <summary>
    /// Set to true only while the finalize request is in flight.
    /// </summary>
    private bool isProcessing = false;
    private bool alertVisible = false;

    // DTO Classes
    public class TipoPagoDto
    {
        public decimal Id { get; set; }
        public string? Nombre { get; set; }
        public string? Imagen { get; set; }
        public string? Tipo { get; set; }
        public decimal? IdAccion { get; set; }
        public decimal? IdMoneda { get; set; }
        public string? Accion { get; set; }
    }

    /// <summary>
    /// A movement whose Importe is null or 0 and whose Accion is card or third-party cheques counts
    /// as pending detail entry in FinalizarClick.
    /// </summary>
    public class VistaPagoMovimientoDto
    {
        public decimal Id { get; set; }
        public string? Nombre { get; set; }
        public string? Imagen { get; set; }
        public decimal? Importe { get; set; }
        public decimal? ImporteOriginal { get; set; }
        public decimal? Cotizacion { get; set; }
        public string? Accion { get; set; }
        public string? Realizado { get; set; }
    }

    public class TotalPagosDto
    {
        public decimal TotalPagos { get; set; }
    }

    /// <summary>
    /// One flag, id and total per payment kind. This page reads only the cheques, transfer and
    /// third-party cheques groups, checked in that order.
    /// </summary>
    public class FinalizarPagosResultDto
    {
        public bool RequiereMercadoPago { get; set; }
        public decimal IdMercadoPago { get; set; }
        public decimal TotalMercadoPago { get; set; }

        public bool RequiereCtaCte { get; set; }
        public decimal IdCtaCte { get; set; }
        public decimal TotalCtaCte { get; set; }

        public bool RequiereCheques { get; set; }
        public decimal IdCheques { get; set; }
        public decimal TotalCheques { get; set; }

        public bool RequiereTransferencia { get; set; }
        public decimal IdTransferencia { get; set; }
        public decimal TotalTransferencia { get; set; }

        public bool RequiereTarjetas { get; set; }
        public decimal IdTarjetas { get; set; }
        public decimal TotalTarjetas { get; set; }

        public bool RequierePayway { get; set; }
        public decimal IdPayway { get; set; }
        public decimal TotalPayway { get; set; }

        public bool RequiereRetenciones { get; set; }
        public decimal IdRetenciones { get; set; }
        public decimal TotalRetenciones { get; set; }

        public bool RequiereChequesTerceros { get; set; }
        public decimal IdChequesTerceros { get; set; }
        public decimal TotalChequesTerceros { get; set; }
    }

    protected override async Task OnInitializedAsync()
    {
        // Localization must be initialized before L.T is used by the load error message or any
        // alert.
        await L.InitializeAsync();
        await LoadPageData();
    }

    private async Task LoadPageData()
    {
        try
        {
            // The owed and withheld totals are read from storage before CalculateTotals runs,
            // because diferencia depends on them.
            isLoading = true;

            // Cargar totales desde LocalStorage
            totalApagar = await LocalStorage.GetItemAsync<decimal>("ordenpago_total");
            totalRetenciones = await LocalStorage.GetItemAsync<decimal>("ordenpago_total_retenciones");

            // Cargar tipos de pago
            var tipos = await DataService.GetAsync<List<TipoPagoDto>>("api/pagos/tipos-pago?filtro=P");
            tiposPagos = tipos ?? new List<TipoPagoDto>();

            // Cargar movimientos de pago desde la vista
            var movimientos = await DataService.GetAsync<List<VistaPagoMovimientoDto>>("api/pagos/movimientos");
            pagosMovimientos = movimientos ?? new List<VistaPagoMovimientoDto>();

            // Calcular totales
            await CalculateTotals();

            // Inicializar importe
            importe = diferencia < 0 ? diferencia * -1 : 0;
        }
        catch (Exception)
        {
            // Any failure in the sequence, including the totals call, produces one generic error.
            // Fields assigned before the failure keep their new values.
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("common.errorCargarDatos")
            });
        }
        finally
        {
            // Cleared even on failure, so the page never stays in its loading state.
            isLoading = false;
        }
    }

    /// <summary>
    /// Only totalPagos comes from the server; the other two operands are the values loaded from
    /// local storage.
    /// </summary>
    private async Task CalculateTotals()
    {
        // Total pagado
        var totalResponse = await DataService.GetAsync<ApiResponse<TotalPagosDto>>("api/pagos/total");
        // A null response or null Data counts as nothing paid.
        totalPagos = totalResponse?.Data?.TotalPagos ?? 0;

        // Diferencia = Total pagado - (Total a pagar - Retenciones)
        diferencia = totalPagos - (totalApagar - totalRetenciones);
    }

    /// <summary>
    /// Matches "Tarjetas" exactly and case-sensitively. Third-party cheques match on substrings,
    /// ignoring case, so "Cheques de Terceros" qualifies.
    /// </summary>
    private bool EsTarjetaOChequesTerceros(TipoPagoDto tipoPago)
    {
        return tipoPago.Accion == "Tarjetas" ||
               (tipoPago.Accion != null &&
                tipoPago.Accion.Contains("Cheques", StringComparison.OrdinalIgnoreCase) &&
                tipoPago.Accion.Contains("Terceros", StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Card and third-party cheque types are posted at once with amount 0, because their detail is
    /// entered elsewhere. Other types are posted only when importe is nonzero; otherwise the click
    /// just selects the type for the add button.
    /// </summary>
    private async Task TipoPagoClick(MouseEventArgs args, TipoPagoDto tipoPago)
    {
        selectedTipoPagoId = tipoPago.Id;
        selectedTipoPago = tipoPago;
        alertVisible = false;

        // Si es Tarjetas o Cheques de Terceros, abrir directamente
        if (EsTarjetaOChequesTerceros(tipoPago))
        {
            importe = 0;
            await AddPayment();
        }
        else if (importe != 0)
        {
            await AddPayment();
        }
    }

    /// <summary>
    /// Reuses the "select a payment method" message when no type is chosen.
    /// </summary>
    private async Task AddButtonClick(MouseEventArgs args)
    {
        if (selectedTipoPago == null)
        {
            alertMessage = L.T("pagosRecibos.seleccioneFormaPago");
            alertVisible = true;
            return;
        }

        await AddPayment();
    }

    private async Task AddPayment()
    {
        if (selectedTipoPago == null) return;

        try
        {
            // Request body holding the selected type id and the current importe.
            var accion = new
            {
                id = selectedTipoPago.Id,
                importe = importe
            };

            // The returned value is ignored; the reload below picks up the new movement.
            await DataService.PostAsync<ApiResponse<decimal>>("api/pagos", accion);

            // Recargar movimientos y totales
            var movimientos = await DataService.GetAsync<List<VistaPagoMovimientoDto>>("api/pagos/movimientos");
            pagosMovimientos = movimientos ?? new List<VistaPagoMovimientoDto>();

            await CalculateTotals();

            // Actualizar sugerencia de importe
            importe = diferencia * -1;

            // Refrescar grilla
            if (grid0 != null)
            {
                await grid0.Reload();
            }
        }
        catch (Exception)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("pagosRecibos.errorAgregarPago")
            });
        }
    }

    /// <summary>
    /// Deletes by movement id, then refreshes the movements, totals, suggestion and grid in the
    /// same way AddPayment does.
    /// </summary>
    private async Task DeletePagoClick(MouseEventArgs args, VistaPagoMovimientoDto pago)
    {
        try
        {
            await DataService.DeleteAsync($"api/pagos/{pago.Id}");

            // Recargar movimientos y totales
            var movimientos = await DataService.GetAsync<List<VistaPagoMovimientoDto>>("api/pagos/movimientos");
            pagosMovimientos = movimientos ?? new List<VistaPagoMovimientoDto>();

            await CalculateTotals();

            // Actualizar sugerencia de importe
            importe = diferencia * -1;

            // Refrescar grilla
            if (grid0 != null)
            {
                await grid0.Reload();
            }
        }
        catch (Exception)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("pagosRecibos.errorEliminarPago")
            });
        }
    }

    /// <summary>
    /// Resets only the amount; the selected payment type is kept.
    /// </summary>
    private async Task LimpiarClick(MouseEventArgs args)
    {
        importe = 0;
    }

    private async Task FinalizarClick(MouseEventArgs args)
    {
        // Validar que hay al menos un pago
        var movimientos = await DataService.GetAsync<List<VistaPagoMovimientoDto>>("api/pagos/movimientos");
        // Fetched fresh rather than trusting the cached list, so the checks see the server's
        // current state.
        pagosMovimientos = movimientos ?? new List<VistaPagoMovimientoDto>();

        var hayPagos = pagosMovimientos.Any();

        if (!hayPagos)
        {
            alertMessage = L.T("pagosRecibos.seleccioneFormaPago");
            alertVisible = true;
            return;
        }

        // Recomputed here so the checks below use the current server total.
        await CalculateTotals();

        // Validar que los pagos coincidan
        var hayTarjetasChequesTerceros = pagosMovimientos.Any(p =>
            (p.Importe == null || p.Importe == 0) &&
            p.Accion != null &&
            ((p.Accion.Contains("Cheques", StringComparison.OrdinalIgnoreCase) &&
              p.Accion.Contains("Terceros", StringComparison.OrdinalIgnoreCase)) ||
             p.Accion == "Tarjetas")
        );

        // The zero-amount card or third-party cheque entries found above suspend both difference
        // checks. Their amounts are settled on later pages, so an underpayment is allowed through.
        if (diferencia < 0 && !hayTarjetasChequesTerceros)
        {
            alertMessage = L.T("pagosOrdenPago.pagosDebenCoincidir");
            alertVisible = true;
            return;
        }

        // Si hay vuelto (diferencia positiva)
        if (diferencia > 0 && !hayTarjetasChequesTerceros)
        {
            // Only reached when overpaid. Example: owing 900 and paying 1000 opens the dialog with
            // Vuelto 100.
            var result = await DialogService.OpenAsync<VueltoOrdenPagoDialog>(
                L.T("pagosOrdenPago.vueltoTitulo"),
                new Dictionary<string, object>
                {
                    { "Vuelto", diferencia }
                },
                new DialogOptions
                {
                    Width = "450px",
                    Height = "280px"
                });

            // Guardar la opción de vuelto en LocalStorage
            if (result != null && !(result is bool))
            {
                // A null or bool dialog result is treated as a cancel, and the method returns
                // before finalizing. Any other result is stored as text together with the change
                // amount.
                var opcion = result.ToString();
                await LocalStorage.SetItemAsync("ordenpago_vuelto_importe", diferencia);
                await LocalStorage.SetItemAsStringAsync("ordenpago_vuelto_opcion", opcion);
            }
            else
            {
                return;
            }
        }

        // Set only after all validation has passed.
        isProcessing = true;

        try
        {
            // Finalizar pagos y detectar diferentes tipos
            var response = await DataService.PostAsync<ApiResponse<FinalizarPagosResultDto>>("api/pagos/finalizar", new { });

            // If the call is unsuccessful or returns no data, nothing is shown and the user stays
            // on the page.
            if (response?.Success == true && response.Data != null)
            {
                var resultado = response.Data;

                // Verificar si hay cheques que gestionar
                if (resultado.RequiereCheques)
                {
                    // At most one follow-up page per finalize. Cheques win even if the transfer or
                    // third-party flags are also set.
                    await LocalStorage.SetItemAsync("pago_cheques_total", resultado.TotalCheques);
                    await LocalStorage.SetItemAsync("pago_cheques_id", resultado.IdCheques);
                    await LocalStorage.SetItemAsStringAsync("pago_cheques_origen", "ordenpago");
                    NavigationManager.NavigateTo("/cheques", forceLoad: false);
                    return;
                }
                else if (resultado.RequiereTransferencia)
                {
                    // Writes the same transfer total and id under both ordenpago_ and pago_ keys.
                    await LocalStorage.SetItemAsync("ordenpago_total_transferencias", resultado.TotalTransferencia);
                    await LocalStorage.SetItemAsync("ordenpago_id_transferencias", resultado.IdTransferencia);
                    await LocalStorage.SetItemAsync("pago_transferencia_total", resultado.TotalTransferencia);
                    await LocalStorage.SetItemAsync("pago_transferencia_id", resultado.IdTransferencia);
                    await LocalStorage.SetItemAsStringAsync("pago_transferencia_origen", "ordenpago");
                    NavigationManager.NavigateTo("/transferencias", forceLoad: false);
                    return;
                }
                else if (resultado.RequiereChequesTerceros)
                {
                    // Third-party cheques are reached only when neither cheques nor transfers are
                    // required.
                    await LocalStorage.SetItemAsync("pago_cheques_terceros_total", resultado.TotalChequesTerceros);
                    await LocalStorage.SetItemAsync("pago_cheques_terceros_id", resultado.IdChequesTerceros);
                    await LocalStorage.SetItemAsStringAsync("pago_cheques_terceros_origen", "ordenpago");
                    NavigationManager.NavigateTo("/cheques-terceros", forceLoad: false);
                    return;
                }

                // Redirigir a ordenpago con flag ready=1
                await LocalStorage.SetItemAsStringAsync("ordenpago_ready", "1");
                // Reached when none of the three follow-up flags is set; the ready flag in storage
                // marks the order as ready for the order page.
                NavigationManager.NavigateTo("/ordenpago", forceLoad: false);
            }
        }
        catch (Exception)
        {
            // Covers the finalize call and the storage writes. Failures in the validation steps
            // above this try block are not caught here.
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("pagosRecibos.errorFinalizarPagos")
            });
        }
        finally
        {
            // Cleared on every path through the try block, including the early returns after
            // navigating.
            isProcessing = false;
        }
    }
    private async Task CancelarClick(MouseEventArgs args)
    {
        // Goes back through browser history via JS interop, without saving anything.
        await JSRuntime.InvokeVoidAsync("window.history.back");
    }
}
