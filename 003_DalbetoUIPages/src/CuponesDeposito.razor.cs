/*
 * Lets the user pick pending coupons for a bank deposit and apply their total to a stored payment.
 * After the first render it initializes localization, reads the payment id from local storage and
 * loads pending coupons from the API. The add and remove handlers move a coupon between the
 * available and selected lists, recompute the total and reload both grids. The next step saves the
 * selected ids, updates the payment and marks it as done when an id is present, then navigates to
 * the deposit payments page.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;
using Blazored.LocalStorage;
using Microsoft.JSInterop;

namespace Dalbeto.UI.Pages;

public partial class CuponesDeposito
{
    private List<CuponPendienteDto> cuponesDisponibles = new();
    private List<CuponPendienteDto> cuponesSeleccionados = new();
    private RadzenDataGrid<CuponPendienteDto>? grid0;
    private RadzenDataGrid<CuponPendienteDto>? gridDisponibles;
    private bool isLoading = true;
    /// <summary>
    /// Sum of Importe over the selected coupons, with null amounts counted as zero. For example,
    /// coupons of 100 and null give 100.
    /// </summary>
    private decimal totalSeleccionado = 0;
    /// <summary>
    /// Read from local storage on the first render. A value of zero or less makes SiguienteClick
    /// skip both payment calls.
    /// </summary>
    private long idPago = 0;

    [Inject] private ILocalizationService L { get; set; } = default!;
    [Inject] private ILocalStorageService LocalStorage { get; set; } = default!;
    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
    [Inject] private NotificationService NotificationService { get; set; } = default!;
    [Inject] private DialogService DialogService { get; set; } = default!;
    [Inject] private NavigationManager NavigationManager { get; set; } = default!;
    [Inject] private IDataService DataService { get; set; } = default!;

    private bool canContinue => cuponesSeleccionados.Count > 0;

    private bool _initialized = false;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender && !_initialized)
        {
            _initialized = true;
            await L.InitializeAsync();
            idPago = await LocalStorage.GetItemAsync<long>("pago_cupones_deposito_id");
            await LoadCuponesDisponibles();
            // Needed because state changed inside OnAfterRenderAsync does not trigger another
            // render by itself.
            StateHasChanged();
        }
    }

    private async Task LoadCuponesDisponibles()
    {
        try
        {
            isLoading = true;
            var todos = await DataService.GetAsync<List<CuponPendienteDto>>("api/depositosbancarios/cupones-pendientes")
                        ?? new List<CuponPendienteDto>();

            // Excluir los que ya están seleccionados
            var idsSeleccionados = cuponesSeleccionados.Select(c => c.Id).ToHashSet();
            // Matching is by Id, so a coupon already selected is not shown in both grids after a
            // reload.
            cuponesDisponibles = todos.Where(c => !idsSeleccionados.Contains(c.Id)).ToList();
        }
        catch (Exception)
        {
            // On failure the available list keeps its previous contents, and the finally block
            // still clears the loading flag.
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("cuponesDeposito.errorCargar")
            });
        }
        finally
        {
            isLoading = false;
        }
    }

    private async Task AgregarClick(CuponPendienteDto cupon)
    {
        cuponesSeleccionados.Add(cupon);
        cuponesDisponibles.Remove(cupon);
        // The total is recomputed from the whole selected list rather than adjusted by this one
        // amount.
        totalSeleccionado = cuponesSeleccionados.Sum(c => c.Importe ?? 0);

        // Both grids are reloaded so each one reflects the coupon that just moved between the
        // lists.
        if (grid0 != null)
        {
            await grid0.Reload();
        }
        if (gridDisponibles != null)
        {
            await gridDisponibles.Reload();
        }
    }

    private async Task QuitarClick(MouseEventArgs args, CuponPendienteDto cupon)
    {
        cuponesSeleccionados.Remove(cupon);
        cuponesDisponibles.Add(cupon);
        // Re-sorting newest first puts a returned coupon back in date order instead of at the end.
        cuponesDisponibles = cuponesDisponibles.OrderByDescending(c => c.Fecha).ToList();
        totalSeleccionado = cuponesSeleccionados.Sum(c => c.Importe ?? 0);

        if (grid0 != null)
        {
            await grid0.Reload();
        }
        if (gridDisponibles != null)
        {
            await gridDisponibles.Reload();
        }
    }


    private void VerCuponesClick()
    {
        // Navegar a la pantalla de "Vista Cupones Tarjeta"
        NavigationManager.NavigateTo("/vista-cupones-tarjeta");
    }

    private async Task VolverClick()
    {
        await JSRuntime.InvokeVoidAsync("window.history.back");
    }

    private async Task SiguienteClick()
    {
        // Repeats the canContinue rule and warns the user instead of sending nothing.
        if (cuponesSeleccionados.Count == 0)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Warning,
                Summary = L.T("common.atencion"),
                Detail = L.T("cuponesDeposito.seleccionarAlMenos")
            });
            return;
        }

        try
        {
            // Guardar IDs de cupones seleccionados
            var ids = cuponesSeleccionados.Select(c => c.Id).ToList();
            // The ids are saved before any API call, so they stay stored even if a later call
            // fails.
            await LocalStorage.SetItemAsync("deposito_cupones_ids", ids);

            // Actualizar importe del pago con el total
            if (idPago > 0)
            {
                // The amount is updated before the payment is marked as done. If this call throws,
                // the mark call and the navigation are skipped.
                await DataService.PutAsync<ApiResponse>($"api/pagos/{idPago}/actualizar-importe", new
                {
                    importe = totalSeleccionado
                });
            }
            // Marcar pago como realizado
            if (idPago > 0)
            {
                await DataService.PutAsync<ApiResponse>($"api/pagos/{idPago}/marcar-realizado", null);
            }
            NavigationManager.NavigateTo("/pagos-deposito");
        }
        catch (Exception)
        {
            // Any exception in the try block lands here, including one from local storage, and the
            // user stays on this page.
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("cuponesDeposito.errorProcesar")
            });
        }
    }
}
