/*
 * Loads the active articles (baja=false) and lets the user pick some of them and a percentage. It
 * posts the chosen ids with that percentage to the price-update endpoint and reports the outcome
 * in a notification. On success, the message has the integer from the server formatted into it.
 */
using Microsoft.AspNetCore.Components;
using Radzen;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages;

/// <summary>
/// Raises (or, with a negative percentage, lowers) the prices of the chosen articles.
/// </summary>
[Route("/actualizar-precios")]
public partial class ActualizarPrecios : ComponentBase
{
    [Inject] private ILocalizationService L { get; set; } = default!;
    [Inject] private NotificationService NotificationService { get; set; } = default!;
    [Inject] private IDataService DataService { get; set; } = default!;

    private List<ArticuloDto> articulos = new();
    /// <summary>
    /// This starts empty, so applying with nothing picked posts an empty id list.
    /// </summary>
    private IEnumerable<long> seleccionados = [];
    private decimal porcentaje;
    private bool isProcessing;

    protected override async Task OnInitializedAsync()
    {
        await L.InitializeAsync();
        articulos = await DataService.GetAsync<List<ArticuloDto>>("api/articulos?baja=false") ?? new();
    }

    private async Task AplicarClick()
    {
        isProcessing = true;
        var response = await DataService.PostAsync<ApiResponse<int>>("api/articulos/actualizar-precios",
            new { idsArticulos = seleccionados, porcentaje });
        isProcessing = false;
        // A null response or Success false takes the error branch, which shows the server's Error
        // text before the localized fallback.
        NotificationService.Notify(response?.Success == true
            ? new NotificationMessage { Severity = NotificationSeverity.Success, Summary = L.T("menu.actualizarPrecios"), Detail = string.Format(L.T("actualizarPrecios.hecho"), response.Data) }
            : new NotificationMessage { Severity = NotificationSeverity.Error, Summary = L.T("comun.error"), Detail = response?.Error ?? L.T("actualizarPrecios.error") });
    }
}
