/*
 * Blazor page that lists the companies returned by the auth service, lets the user pick one, and
 * submits that choice before sending them to the login page. Startup initializes localization
 * first, then loads the list. Clicking an item only marks it, while the direct path marks it and
 * submits at once. The isLoading flag is shared by loading and submitting, so a submit does
 * nothing until the list has loaded and cannot start while another is in progress.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Dalbeto.UI.Services;
using Dalbeto.Shared.Models.Auth;

namespace Dalbeto.UI.Pages;

public partial class SelectEmpresa : ComponentBase
{
    [Inject] private NotificationService NotificationService { get; set; } = null!;
    [Inject] private DialogService DialogService { get; set; } = null!;
    [Inject] private NavigationManager NavigationManager { get; set; } = null!;
    [Inject] private ILocalizationService L { get; set; } = null!;
    [Inject] private IGlobalStateService GlobalState { get; set; } = null!;
    [Inject] private IAuthService AuthService { get; set; } = null!;

    private List<EmpresaDto> empresas = new();
    private EmpresaDto? selectedEmpresa;
    /// <summary>
    /// Starts true so that submissions are blocked before the first load finishes.
    /// </summary>
    private bool isLoading = true;

    protected override async Task OnInitializedAsync()
    {
        // Inicializar localización
        await L.InitializeAsync();

        await LoadEmpresas();
    }

    private async Task LoadEmpresas()
    {
        try
        {
            isLoading = true;

            var result = await AuthService.GetEmpresas();
            // A null result becomes an empty list, so the rest of the page never sees null.
            empresas = result ?? new List<EmpresaDto>();

            // Si hay solo una empresa, seleccionarla automáticamente
            if (empresas.Count == 1)
            {
                // With exactly one company it is preselected, but nothing is submitted until
                // SeleccionarClick runs.
                selectedEmpresa = empresas[0];
            }
        }
        catch (Exception)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = "Error",
                Detail = L.T("auth.errorCargarEmpresas")
            });
        }
        finally
        {
            isLoading = false;
        }
    }

    private void SelectEmpresaItem(EmpresaDto empresa)
    {
        selectedEmpresa = empresa;
    }

    private async Task SeleccionarEmpresaDirecto(EmpresaDto empresa)
    {
        selectedEmpresa = empresa;
        await SeleccionarClick();
    }

    private async Task SeleccionarClick()
    {
        if (selectedEmpresa == null || isLoading) return;

        try
        {
            isLoading = true;
            // Re-renders now so the busy state appears before awaiting the server call.
            StateHasChanged();

            var result = await AuthService.SelectEmpresa(selectedEmpresa.Id);

            // forceLoad makes this a full page reload rather than client-side routing.
            if (result.Success)
            {
                // Redirigir a login para autenticar en la empresa seleccionada
                NavigationManager.NavigateTo("/login", forceLoad: true);
            }
            else
            {
                // The server's error text is shown if present, otherwise the localized fallback.
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = "Error",
                    Detail = result.Error ?? L.T("auth.errorSeleccionarEmpresa")
                });
            }
        }
        catch (Exception)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = "Error",
                Detail = L.T("auth.errorSeleccionarEmpresa")
            });
        }
        finally
        {
            isLoading = false;
        }
    }

    private void AgregarEmpresa()
    {
        // Plain client-side navigation, unlike the forced reload after a successful selection.
        NavigationManager.NavigateTo("/add-datos-comercio", forceLoad: false, replace: false);
    }
}
