/*
 * Blazor page that lists cash-box income movements from the API in a Radzen grid, open only to
 * users with the "Ver Cajas Diarias" permission. OnInitializedAsync loads localization, checks the
 * permission, then calls LoadData, which fills movimientos and toggles isLoading. A selected row
 * is stored in selectedMovimiento for ImprimirClick. On MAUI it calls a print service; on web it
 * looks up a report name and opens reporte.html in a new tab. EliminarClick asks for confirmation,
 * deletes the movement, clears the selection, and reloads both the list and the grid.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages;

[Route("/ingresos-cajas")]
public partial class IngresosCaja : ComponentBase
{
    [Inject]
    private IGlobalStateService GlobalState { get; set; } = null!;

    [Inject]
    private Microsoft.JSInterop.IJSRuntime JSRuntime { get; set; } = null!;

    [Inject]
    private ILocalizationService L { get; set; } = null!;

    [Inject]
    private NotificationService NotificationService { get; set; } = null!;

    [Inject]
    private DialogService DialogService { get; set; } = null!;

    [Inject]
    private NavigationManager NavigationManager { get; set; } = null!;

    [Inject]
    private IDataService DataService { get; set; } = null!;

    private List<VistaMovimientoDto> movimientos = new();
    private RadzenDataGrid<VistaMovimientoDto>? grid0;
    private VistaMovimientoDto? selectedMovimiento;
    private bool isLoading = true;

    protected override async Task OnInitializedAsync()
    {
        // Awaited ahead of the permission check and loading, so every later L.T lookup runs after
        // initialization.
        await L.InitializeAsync();
        // Without the permission the page redirects and returns before any data is requested.
        if(!GlobalState.TienePermiso("Ver Cajas Diarias")){
            NavigationManager.NavigateTo("/no-autorizado", false);
        return;
        }
        await LoadData();
    }

    private async Task LoadData()
    {
        try
        {
            isLoading = true;
            var result = await DataService.GetAsync<List<VistaMovimientoDto>>("api/movimientos/ingresos-caja");
            // A null result becomes an empty list, so the grid never binds to null.
            movimientos = result ?? new List<VistaMovimientoDto>();
        }
        catch (Exception )
        {
            // On failure movimientos keeps its previous contents, and only this notification is
            // shown.
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("caja.errorCargarDatos")
            });
        }
        finally
        {
            // The finally block clears the loading flag on both success and error.
            isLoading = false;
        }
    }

    private void DataGrid0RowSelect(VistaMovimientoDto args)
    {
        selectedMovimiento = args;
    }

    private void AgregarClick()
    {
        NavigationManager.NavigateTo("/ingreso-caja", false);
    }

    private void VerClick(VistaMovimientoDto item)
    {
       NavigationManager.NavigateTo($"/ver-movimiento/{item.Id}", false);
    }

    private async Task ImprimirClick()
    {
        // With no selected row the method does nothing.
        if (selectedMovimiento != null)
        {
            try
            {
                if (GlobalState.IsMauiPlatform)
                {
                    // A false result shows a warning, while a true result shows no message.
                    var printResult = await DataService.PrintIngEgrAsync(selectedMovimiento.Id);
                    if (!printResult)
                    {
                        NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Warning, Summary = L.T("caja.imprimir"), Detail = "No se pudo imprimir" });
                    }
                }
                else
                {
                    // Para web, obtener la información del tipo de movimiento
                    var tipoMovimientoInfo = await DataService.GetAsync<ApiResponse<TipoMovimientoInfoDto>>($"api/ventas/{selectedMovimiento.Id}/tipo-movimiento");
                    
                    // The report opens only when the response succeeded, carries Data and has a
                    // non-empty NombreReporte; otherwise nothing happens and no message is shown.
                    if (tipoMovimientoInfo?.Success == true && tipoMovimientoInfo.Data != null)
                    {
                        var nombreReporte = tipoMovimientoInfo.Data.NombreReporte;
                        
                        if (!string.IsNullOrEmpty(nombreReporte))
                        {
                            // The report name is URL-escaped; for example, name "Ingreso Caja"
                            // with Id 5 gives /reporte.html?nombre=Ingreso%20Caja&id=5.
                            var url = $"/reporte.html?nombre={Uri.EscapeDataString(nombreReporte)}&id={selectedMovimiento.Id}";
                            // Invokes the browser's window.open with target _blank, so the report
                            // appears in a new tab.
                            await JSRuntime.InvokeVoidAsync("open", url, "_blank");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception from either print path shows its message for 10000 ms, which is 10
                // seconds.
                NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = "Error Print", Detail = ex.Message, Duration = 10000 });
            }
        }
    }

    private async Task EliminarClick(VistaMovimientoDto item)
    {
        try
        {
            var confirmed = await DialogService.Confirm(
                L.T("caja.confirmarEliminarIngreso"),
                L.T("caja.confirmarEliminacion"),
                new ConfirmOptions() { OkButtonText = L.T("botones.eliminar"), CancelButtonText = L.T("common.cancelar") });

            // Confirm returns a bool?, so comparing with true treats a dismissed dialog (null) the
            // same as cancel.
            if (confirmed == true)
            {
                var result = await DataService.DeleteAsync($"api/movimientos/{item.Id}");
                if (result)
                {
                    NotificationService.Notify(new NotificationMessage
                    {
                        Severity = NotificationSeverity.Success,
                        Summary = L.T("common.exito"),
                        Detail = L.T("caja.ingresoEliminado")
                    });

                    // The selection is cleared so that ImprimirClick cannot act on the deleted
                    // movement.
                    selectedMovimiento = null;
                    await LoadData();
                    if (grid0 != null)
                    {
                        // Reloading after the list is replaced makes the grid show the refreshed
                        // rows.
                        await grid0.Reload();
                    }
                }
            }
        }
        catch (Exception )
        {
            // Only exceptions reach here; a false result from DeleteAsync shows no message at all.
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("caja.errorEliminarIngreso")
            });
        }
    }
}
