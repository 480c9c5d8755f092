/*
 * Shows one voucher, fetched through ApiRoutes.Movimientos.ById.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Radzen;
using Dalbeto.Shared.Constants;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages;

/// <summary>One voucher (sale, receipt, payment order, adjustment, cash movement, deposit...) with its lines and payments.</summary>
public partial class VerMovimiento
{
    [Inject] private ILocalizationService L { get; set; } = default!;
    [Inject] private NotificationService NotificationService { get; set; } = default!;
    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
    [Inject] private IDataService DataService { get; set; } = default!;

    [Parameter] public long Id { get; set; }

    private VerMovimientoDto? movimiento;

    /// <summary>
    /// Loading runs on each parameter set, so a new Id on the same page instance reloads the
    /// voucher.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        await L.InitializeAsync();
        // A failed or empty answer replaces the previous voucher with null before the error
        // notification.
        movimiento = (await DataService.GetAsync<ApiResponse<VerMovimientoDto>>(ApiRoutes.Movimientos.ById(Id)))?.Data;
        if (movimiento == null)
            NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = L.T("common.error"), Detail = L.T("verMovimiento.errorCargar") });
    }
}
