/*
 * Loads the price lists for a picker, then posts the chosen list's id with a percentage to the
 * relativity endpoint. On success, it shows the integer the server returns formatted into the
 * message. On failure, it shows the server's error text, or a localized one when there is none.
 */
using Microsoft.AspNetCore.Components;
using Radzen;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages;

/// <summary>
/// Sets a price list's relativity percentage (its prices follow the articles' prices moved by it)
/// and marks the list's prices relative.
/// </summary>
[Route("/cambio-relatividad-precios")]
public partial class CambioRelatividadPrecios : ComponentBase
{
    [Inject] private ILocalizationService L { get; set; } = default!;
    [Inject] private NotificationService NotificationService { get; set; } = default!;
    [Inject] private IDataService DataService { get; set; } = default!;

    private List<LookupDto> listas = new();
    /// <summary>
    /// idLista starts at 0, so applying before a list is picked posts id 0.
    /// </summary>
    private long idLista;
    private decimal porcentaje;
    private bool isProcessing;

    protected override async Task OnInitializedAsync()
    {
        await L.InitializeAsync();
        listas = await DataService.GetAsync<List<LookupDto>>("api/lookup/listas-precios") ?? new();
    }

    private async Task AplicarClick()
    {
        isProcessing = true;
        var response = await DataService.PostAsync<ApiResponse<int>>("api/listas-precios/cambio-relatividad",
            new { idListaPrecios = idLista, porcentaje });
        isProcessing = false;
        // A null response counts as failure, so a call that returns nothing shows the localized
        // error message instead of throwing.
        NotificationService.Notify(response?.Success == true
            ? new NotificationMessage { Severity = NotificationSeverity.Success, Summary = L.T("cambioRelatividadPrecios.titulo"), Detail = string.Format(L.T("cambioRelatividadPrecios.hecho"), response.Data) }
            : new NotificationMessage { Severity = NotificationSeverity.Error, Summary = L.T("comun.error"), Detail = response?.Error ?? L.T("cambioRelatividadPrecios.error") });
    }
}
