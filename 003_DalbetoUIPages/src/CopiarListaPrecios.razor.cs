/*
 * Copies one price list's prices into another. It loads the price lists for choosing a source and
 * a destination, then posts both ids to the server and reports the count it returns or its error.
 */
using Microsoft.AspNetCore.Components;
using Radzen;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages;

/// <summary>
/// Copies the prices of one price list into another.
/// </summary>
[Route("/copiar-lista-precios")]
public partial class CopiarListaPrecios : ComponentBase
{
    [Inject] private ILocalizationService L { get; set; } = default!;
    [Inject] private NotificationService NotificationService { get; set; } = default!;
    [Inject] private IDataService DataService { get; set; } = default!;

    private List<LookupDto> listas = new();
    private long idOrigen;
    private long idDestino;
    private bool isProcessing;

    protected override async Task OnInitializedAsync()
    {
        await L.InitializeAsync();
        listas = await DataService.GetAsync<List<LookupDto>>("api/lookup/listas-precios") ?? new();
    }

    private async Task CopiarClick()
    {
        isProcessing = true;
        // idOrigen and idDestino are 0 until a list is chosen and are sent as they stand; the
        // reply's Data is the number the success message formats in.
        var response = await DataService.PostAsync<ApiResponse<int>>("api/listas-precios/copiar",
            new { idListaOrigen = idOrigen, idListaDestino = idDestino });
        isProcessing = false;
        // A null response counts as a failure, like Success false, and shows the fallback error
        // text.
        NotificationService.Notify(response?.Success == true
            ? new NotificationMessage { Severity = NotificationSeverity.Success, Summary = L.T("menu.copiarListaPrecios"), Detail = string.Format(L.T("copiarListaPrecios.hecho"), response.Data) }
            : new NotificationMessage { Severity = NotificationSeverity.Error, Summary = L.T("comun.error"), Detail = response?.Error ?? L.T("copiarListaPrecios.error") });
    }
}
