using Microsoft.AspNetCore.Components;
using Radzen;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages;

/// <summary>
/// Adds a company of the signed-in user from its commercial data (api/datos-comercio). The server
/// gives it its first operator, an administrator, and mails the user that operator's key; the page
/// then goes back to the company list, where the new company is picked.
/// </summary>
public partial class AddDatosComercio
{
    [Inject] private ILocalizationService L { get; set; } = default!;
    [Inject] private NotificationService NotificationService { get; set; } = default!;
    [Inject] private NavigationManager NavigationManager { get; set; } = default!;
    [Inject] private IDataService DataService { get; set; } = default!;

    private readonly DatosComercioUpdateDto datos = new();
    private bool isSaving;
    private bool errorVisible;

    protected override async Task OnInitializedAsync() => await L.InitializeAsync();

    private async Task GuardarAsync()
    {
        isSaving = true;
        errorVisible = false;
        var respuesta = await DataService.PostAsync<ApiResponse<long>>("api/datos-comercio", datos);
        isSaving = false;
        if (respuesta?.Success != true)
        {
            errorVisible = true;
            return;
        }
        NotificationService.Notify(new NotificationMessage
        {
            Severity = NotificationSeverity.Success,
            Summary = L.T("common.exito"),
            Detail = L.T("addDatosComercio.empresaCreada")
        });
        NavigationManager.NavigateTo("/select-empresa");
    }
}
