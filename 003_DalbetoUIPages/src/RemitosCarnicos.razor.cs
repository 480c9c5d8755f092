/*
 * Blazor page code that loads RemitoCarnicoListDto rows from api/remitos-carnicos, optionally
 * narrowed by an estado query value, and offers row actions to view, emit, authorize, annul, query
 * and delete them. LoadRemitos is the only method that fills the remitos list and toggles
 * isLoading. Each action that gets a successful response calls it again so the grid shows the
 * server's current data. Emit, authorize, annul and delete first ask for confirmation, and every
 * API failure or thrown exception becomes a 4-second error notification instead of propagating.
 */
using Microsoft.AspNetCore.Components;
using Radzen;
using Radzen.Blazor;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages;

[Route("/remitos-carnicos")]
public partial class RemitosCarnicos : ComponentBase
{
    [Inject] private IGlobalStateService GlobalState { get; set; } = null!;
    [Inject] private DialogService DialogService { get; set; } = null!;
    [Inject] private NotificationService NotificationService { get; set; } = null!;
    [Inject] private NavigationManager NavigationManager { get; set; } = null!;
    [Inject] private IDataService DataService { get; set; } = null!;

    private RadzenDataGrid<RemitoCarnicoListDto> grid0 = null!;
    private List<RemitoCarnicoListDto> remitos = new();
    /// <summary>
    /// Starts true because the first render can happen before OnInitializedAsync finishes its load,
    /// so the page treats the data as still loading until LoadRemitos clears the flag.
    /// </summary>
    private bool isLoading = true;
    /// <summary>
    /// Null means no filter. FiltrarEstado sets it, and LoadRemitos reads it each time it builds
    /// the request URL.
    /// </summary>
    private string? estadoFiltro = null;

    protected override async Task OnInitializedAsync()
    {
        await LoadRemitos();
    }

    /// <summary>
    /// The filter is stored before the reload because LoadRemitos reads the field rather than
    /// taking a parameter. Passing null or an empty string clears the filter.
    /// </summary>
    private async Task FiltrarEstado(string? estado)
    {
        estadoFiltro = estado;
        await LoadRemitos();
    }

    private async Task LoadRemitos()
    {
        try
        {
            isLoading = true;
            var url = "api/remitos-carnicos";
            // An empty string counts as no filter, the same as null. For example, estadoFiltro
            // "EMI" gives api/remitos-carnicos?estado=EMI, while null gives just
            // api/remitos-carnicos.
            if (!string.IsNullOrEmpty(estadoFiltro))
                url += $"?estado={estadoFiltro}";

            var response = await DataService.GetAsync<ApiResponse<List<RemitoCarnicoListDto>>>(url);
            // Both a true Success and non-null Data are required. Any other response, including a
            // null one, empties the list so rows from an earlier filter are not left on screen.
            if (response?.Success == true && response.Data != null)
            {
                remitos = response.Data;
            }
            else
            {
                remitos = new List<RemitoCarnicoListDto>();
            }
        }
        catch (Exception ex)
        {
            // When an exception is thrown, remitos keeps whatever it held before, and the user
            // only sees the message.
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = "Error",
                Detail = ex.Message,
                Duration = 4000
            });
        }
        finally
        {
            // Runs in finally so the loading flag clears on success, on an unsuccessful response
            // and on an exception alike.
            isLoading = false;
        }
    }

    private void NuevoRemitoClick()
    {
        NavigationManager.NavigateTo("/remito-carnico");
    }

    private void VerClick(RemitoCarnicoListDto data)
    {
        NavigationManager.NavigateTo($"/remito-carnico/{data.Id}");
    }

    private async Task EmitirClick(RemitoCarnicoListDto data)
    {
        // Confirm yields a nullable bool, which is null when the dialog is closed without pressing
        // either button.
        var confirmed = await DialogService.Confirm(
            $"Emitir remito #{data.CodRemitoAfip}?",
            "Emitir Remito",
            new ConfirmOptions { OkButtonText = "Emitir", CancelButtonText = "Cancelar" });

        // Comparing with true covers both an explicit cancel (false) and a dismissed dialog
        // (null).
        if (confirmed != true) return;

        try
        {
            // The POST carries no body. The row is identified only by its Id in the path.
            var response = await DataService.PostAsync<ApiResponse<RemitoCarnicoDto>>(
                $"api/remitos-carnicos/{data.Id}/emitir");

            if (response?.Success == true)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Success,
                    Summary = "Emitido",
                    Detail = $"Remito emitido. Estado: {response.Data?.Estado}",
                    Duration = 4000
                });
                // The list is reloaded only on success, so a failed emit leaves the grid
                // unchanged.
                await LoadRemitos();
            }
            else
            {
                // Uses the server's Error text when there is one. It falls back to fixed text when
                // the response is null or has no Error.
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = "Error",
                    Detail = response?.Error ?? "Error al emitir",
                    Duration = 4000
                });
            }
        }
        catch (Exception ex)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = "Error",
                Detail = ex.Message,
                Duration = 4000
            });
        }
    }

    private async Task AutorizarClick(RemitoCarnicoListDto data)
    {
        var confirmed = await DialogService.Confirm(
            $"Autorizar remito #{data.CodRemitoAfip}?",
            "Autorizar Remito",
            new ConfirmOptions { OkButtonText = "Autorizar", CancelButtonText = "Cancelar" });

        if (confirmed != true) return;

        try
        {
            // The request always sends Estado "A", and this page offers no other value for
            // authorization.
            var request = new AutorizarRemitoCarnicoDto { Estado = "A" };
            var response = await DataService.PostAsync<ApiResponse<RemitoCarnicoDto>>(
                $"api/remitos-carnicos/{data.Id}/autorizar", request);

            if (response?.Success == true)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Success,
                    Summary = "Autorizado",
                    Detail = $"Remito autorizado. Cod.Aut: {response.Data?.CodAutorizacion}",
                    Duration = 4000
                });
                // A successful authorization shows the returned CodAutorizacion and then refreshes
                // the grid, so the row's new state comes from the server.
                await LoadRemitos();
            }
            else
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = "Error",
                    Detail = response?.Error ?? "Error al autorizar",
                    Duration = 4000
                });
            }
        }
        catch (Exception ex)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = "Error",
                Detail = ex.Message,
                Duration = 4000
            });
        }
    }

    private async Task AnularClick(RemitoCarnicoListDto data)
    {
        var confirmed = await DialogService.Confirm(
            $"Anular remito #{data.CodRemitoAfip}? Esta accion no se puede deshacer.",
            "Anular Remito",
            new ConfirmOptions { OkButtonText = "Anular", CancelButtonText = "Cancelar" });

        if (confirmed != true) return;

        try
        {
            // Like emit, annul posts with no body. The confirmation warns that it cannot be undone
            // before any request is made.
            var response = await DataService.PostAsync<ApiResponse<RemitoCarnicoDto>>(
                $"api/remitos-carnicos/{data.Id}/anular");

            if (response?.Success == true)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Success,
                    Summary = "Anulado",
                    Detail = "Remito anulado correctamente",
                    Duration = 4000
                });
                await LoadRemitos();
            }
            else
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = "Error",
                    Detail = response?.Error ?? "Error al anular",
                    Duration = 4000
                });
            }
        }
        catch (Exception ex)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = "Error",
                Detail = ex.Message,
                Duration = 4000
            });
        }
    }

    /// <summary>
    /// Unlike the state-changing actions, this one asks for no confirmation. It issues a GET and
    /// reloads the list on success so the rows pick up any state change the query reports.
    /// </summary>
    private async Task ConsultarClick(RemitoCarnicoListDto data)
    {
        try
        {
            var response = await DataService.GetAsync<ApiResponse<RemitoCarnicoDto>>(
                $"api/remitos-carnicos/{data.Id}/consultar");

            if (response?.Success == true)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Info,
                    Summary = "Consultado",
                    Detail = $"Estado actual: {response.Data?.Estado}",
                    Duration = 4000
                });
                await LoadRemitos();
            }
            else
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = "Error",
                    Detail = response?.Error ?? "Error al consultar",
                    Duration = 4000
                });
            }
        }
        catch (Exception ex)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = "Error",
                Detail = ex.Message,
                Duration = 4000
            });
        }
    }

    private async Task EliminarClick(RemitoCarnicoListDto data)
    {
        // This prompt identifies the row by Id, whereas the other confirmations use CodRemitoAfip.
        var confirmed = await DialogService.Confirm(
            $"Eliminar remito #{data.Id}? Esta accion no se puede deshacer.",
            "Eliminar Remito",
            new ConfirmOptions { OkButtonText = "Eliminar", CancelButtonText = "Cancelar" });

        if (confirmed != true) return;

        try
        {
            // DeleteAsync returns only a bool and no error text, so a failure is reported with a
            // fixed message.
            var success = await DataService.DeleteAsync($"api/remitos-carnicos/{data.Id}");

            if (success)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Success,
                    Summary = "Eliminado",
                    Detail = "Remito eliminado correctamente",
                    Duration = 4000
                });
                await LoadRemitos();
            }
            else
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = "Error",
                    Detail = "Error al eliminar el remito",
                    Duration = 4000
                });
            }
        }
        catch (Exception ex)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = "Error",
                Detail = ex.Message,
                Duration = 4000
            });
        }
    }

    /// <summary>
    /// Maps a state code to a badge style. Codes that share a style are grouped, so "PAD" and "PAT"
    /// both give Warning. Any code not listed falls back to Light, the same style as "PEM".
    /// </summary>
    private BadgeStyle GetEstadoBadgeStyle(string estado) => estado switch
    {
        "PEM" => BadgeStyle.Light,
        "PAD" or "PAT" => BadgeStyle.Warning,
        "EMI" => BadgeStyle.Info,
        "ACE" or "ACP" => BadgeStyle.Success,
        "ANU" => BadgeStyle.Danger,
        "NAC" => BadgeStyle.Danger,
        _ => BadgeStyle.Light
    };
}
