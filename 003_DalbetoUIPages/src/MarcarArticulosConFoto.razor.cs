/*
 * Sets the internet and kiosk flags on articles that have a photo. The two chosen values are
 * posted to the server, and the count or error in its reply is shown as a notification.
 */
using Microsoft.AspNetCore.Components;
using Radzen;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages;

/// <summary>
/// Switches the online-store (Internet) and kiosk flags of every article that has a photo.
/// </summary>
[Route("/marcar-articulos-con-foto")]
public partial class MarcarArticulosConFoto : ComponentBase
{
    [Inject] private ILocalizationService L { get; set; } = default!;
    [Inject] private NotificationService NotificationService { get; set; } = default!;
    [Inject] private IDataService DataService { get; set; } = default!;

    /// <summary>
    /// Both flags start false, so applying without changing them sends false for each.
    /// </summary>
    private bool internet;
    private bool kiosko;
    private bool isProcessing;

    protected override Task OnInitializedAsync() => L.InitializeAsync();

    private async Task AplicarClick()
    {
        isProcessing = true;
        var response = await DataService.PostAsync<ApiResponse<int>>("api/articulos/marcar-con-foto", new { internet, kiosko });
        isProcessing = false;
        // A null reply, like Success false, shows the fallback error text; the success text
        // formats in the count from Data.
        NotificationService.Notify(response?.Success == true
            ? new NotificationMessage { Severity = NotificationSeverity.Success, Summary = L.T("marcarArticulosConFoto.titulo"), Detail = string.Format(L.T("marcarArticulosConFoto.hecho"), response.Data) }
            : new NotificationMessage { Severity = NotificationSeverity.Error, Summary = L.T("comun.error"), Detail = response?.Error ?? L.T("marcarArticulosConFoto.error") });
    }
}
