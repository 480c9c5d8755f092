/*
 * Shows a grid of remitos fetched from "api/remitos-harineros", optionally filtered by an estado
 * code, and drives actions on a single remito. LoadRemitos is the one path that fills the shared
 * remitos list and toggles isLoading. FiltrarEstado changes the filter and reloads. Emitir,
 * Autorizar, Anular and Eliminar first ask for confirmation; they and Consultar then call an
 * id-specific endpoint, show a notification and reload the whole list when the call succeeds.
 * GetEstadoBadgeStyle maps each row's estado code to a badge color.
 */
using Microsoft.AspNetCore.Components;
using Radzen.Blazor;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages
{
    [Route("/remitos-harineros")]
    public partial class RemitosHarineros : ComponentBase
    {
        [Inject] private IGlobalStateService GlobalState { get; set; } = null!;
        [Inject] private Radzen.DialogService DialogService { get; set; } = null!;
        [Inject] private Radzen.NotificationService NotificationService { get; set; } = null!;
        [Inject] private NavigationManager NavigationManager { get; set; } = null!;
        [Inject] private IDataService DataService { get; set; } = null!;

        /// <summary>
        /// Rows bound to the grid. LoadRemitos replaces the list as a whole rather than editing it.
        /// It is never null: it starts empty and is reset to an empty list when the API reports
        /// failure.
        /// </summary>
        private List<RemitoHarineroListDto> remitos = new();
        private RadzenDataGrid<RemitoHarineroListDto> grid0 = null!;
        /// <summary>
        /// Starts true so that the first render, which happens while OnInitializedAsync is still
        /// awaiting the fetch, already shows the loading state.
        /// </summary>
        private bool isLoading = true;
        /// <summary>
        /// Null or empty means no filter. It is read only by LoadRemitos when it builds the URL.
        /// </summary>
        private string? estadoFiltro;

        protected override async Task OnInitializedAsync()
        {
            await LoadRemitos();
        }

        /// <summary>
        /// The filter must be stored before the reload, because LoadRemitos reads the field rather
        /// than taking a parameter. Passing null clears the filter.
        /// </summary>
        private async Task FiltrarEstado(string? estado)
        {
            estadoFiltro = estado;
            await LoadRemitos();
        }

        /// <summary>
        /// Every action calls this after it succeeds, so the grid always shows server state rather
        /// than a row patched locally.
        /// </summary>
        private async Task LoadRemitos()
        {
            try
            {
                isLoading = true;
                var url = "api/remitos-harineros";
                // For example, estado "EMI" produces "api/remitos-harineros?estado=EMI", while
                // null or "" leaves the base URL with no query string.
                if (!string.IsNullOrEmpty(estadoFiltro))
                {
                    url += $"?estado={estadoFiltro}";
                }

                var result = await DataService.GetAsync<ApiResponse<List<RemitoHarineroListDto>>>(url);
                // A null response, Success false, or missing Data all empty the grid instead of
                // leaving rows from the previous filter on screen.
                if (result?.Success == true && result.Data != null)
                {
                    remitos = result.Data;
                }
                else
                {
                    remitos = new List<RemitoHarineroListDto>();
                }
            }
            catch (Exception ex)
            {
                // On an exception the list is not touched, so the rows from the last successful
                // load stay visible under the error notification.
                NotificationService.Notify(new Radzen.NotificationMessage
                {
                    Severity = Radzen.NotificationSeverity.Error,
                    Summary = "Error",
                    Detail = ex.Message,
                    Duration = 4000
                });
            }
            finally
            {
                // Runs on success, failure and exception alike, so the loading indicator cannot
                // stay stuck on.
                isLoading = false;
            }
        }

        private void NuevoRemitoClick()
        {
            NavigationManager.NavigateTo("/remito-harinero");
        }

        private void VerClick(RemitoHarineroListDto data)
        {
            NavigationManager.NavigateTo($"/remito-harinero/{data.Id}");
        }

        /// <summary>
        /// The confirmation text shows CodRemitoAfip, but the request is addressed by Id. On
        /// success the notification shows the estado returned by the server.
        /// </summary>
        private async Task EmitirClick(RemitoHarineroListDto data)
        {
            var confirm = await DialogService.Confirm(
                $"Emitir remito #{data.CodRemitoAfip}?",
                "Emitir Remito",
                new Radzen.ConfirmOptions { OkButtonText = "Emitir", CancelButtonText = "Cancelar" });

            // Confirm yields a nullable bool, and closing the dialog without choosing gives null.
            // Comparing with != true treats both null and false as cancel.
            if (confirm != true) return;

            try
            {
                // Posts with no body; the target remito is identified by the route alone.
                var result = await DataService.PostAsync<ApiResponse<RemitoHarineroDto>>($"api/remitos-harineros/{data.Id}/emitir", null);
                if (result?.Success == true)
                {
                    NotificationService.Notify(new Radzen.NotificationMessage
                    {
                        Severity = Radzen.NotificationSeverity.Success,
                        Summary = "Emitido",
                        Detail = $"Remito emitido. Estado: {result.Data?.Estado}",
                        Duration = 4000
                    });
                    await LoadRemitos();
                }
                else
                {
                    // When the response is null there is no Error text to show, so the fixed
                    // fallback message is used instead.
                    NotificationService.Notify(new Radzen.NotificationMessage
                    {
                        Severity = Radzen.NotificationSeverity.Error,
                        Summary = "Error",
                        Detail = result?.Error ?? "Error al emitir",
                        Duration = 4000
                    });
                }
            }
            catch (Exception ex)
            {
                NotificationService.Notify(new Radzen.NotificationMessage
                {
                    Severity = Radzen.NotificationSeverity.Error,
                    Summary = "Error",
                    Detail = ex.Message,
                    Duration = 4000
                });
            }
        }

        /// <summary>
        /// Same confirm, post, notify and reload sequence as EmitirClick, but it sends a body and
        /// reports the Ctg value from the returned remito.
        /// </summary>
        private async Task AutorizarClick(RemitoHarineroListDto data)
        {
            var confirm = await DialogService.Confirm(
                $"Autorizar remito #{data.CodRemitoAfip}?",
                "Autorizar Remito",
                new Radzen.ConfirmOptions { OkButtonText = "Autorizar", CancelButtonText = "Cancelar" });

            if (confirm != true) return;

            try
            {
                // The estado sent is always the fixed value "A". This page offers no way to choose
                // another value.
                var dto = new AutorizarRemitoDto { Estado = "A" };
                var result = await DataService.PostAsync<ApiResponse<RemitoHarineroDto>>(
                    $"api/remitos-harineros/{data.Id}/autorizar", dto);

                if (result?.Success == true)
                {
                    NotificationService.Notify(new Radzen.NotificationMessage
                    {
                        Severity = Radzen.NotificationSeverity.Success,
                        Summary = "Autorizado",
                        Detail = $"Remito autorizado. CTG: {result.Data?.Ctg}",
                        Duration = 4000
                    });
                    await LoadRemitos();
                }
                else
                {
                    NotificationService.Notify(new Radzen.NotificationMessage
                    {
                        Severity = Radzen.NotificationSeverity.Error,
                        Summary = "Error",
                        Detail = result?.Error ?? "Error al autorizar",
                        Duration = 4000
                    });
                }
            }
            catch (Exception ex)
            {
                NotificationService.Notify(new Radzen.NotificationMessage
                {
                    Severity = Radzen.NotificationSeverity.Error,
                    Summary = "Error",
                    Detail = ex.Message,
                    Duration = 4000
                });
            }
        }

        /// <summary>
        /// Same flow as the other actions. The dialog warns that the action cannot be undone, and
        /// the body is a freshly constructed AnularRemitoDto with no fields set here.
        /// </summary>
        private async Task AnularClick(RemitoHarineroListDto data)
        {
            var confirm = await DialogService.Confirm(
                $"Anular remito #{data.CodRemitoAfip}? Esta accion no se puede deshacer.",
                "Anular Remito",
                new Radzen.ConfirmOptions { OkButtonText = "Anular", CancelButtonText = "Cancelar" });

            if (confirm != true) return;

            try
            {
                var dto = new AnularRemitoDto();
                var result = await DataService.PostAsync<ApiResponse<RemitoHarineroDto>>(
                    $"api/remitos-harineros/{data.Id}/anular", dto);

                if (result?.Success == true)
                {
                    NotificationService.Notify(new Radzen.NotificationMessage
                    {
                        Severity = Radzen.NotificationSeverity.Success,
                        Summary = "Anulado",
                        Detail = "Remito anulado correctamente",
                        Duration = 4000
                    });
                    await LoadRemitos();
                }
                else
                {
                    NotificationService.Notify(new Radzen.NotificationMessage
                    {
                        Severity = Radzen.NotificationSeverity.Error,
                        Summary = "Error",
                        Detail = result?.Error ?? "Error al anular",
                        Duration = 4000
                    });
                }
            }
            catch (Exception ex)
            {
                NotificationService.Notify(new Radzen.NotificationMessage
                {
                    Severity = Radzen.NotificationSeverity.Error,
                    Summary = "Error",
                    Detail = ex.Message,
                    Duration = 4000
                });
            }
        }

        /// <summary>
        /// Asks for no confirmation because it only issues a GET. It still reloads the list on
        /// success, since the shown estado may differ from the cached rows.
        /// </summary>
        private async Task ConsultarClick(RemitoHarineroListDto data)
        {
            try
            {
                var result = await DataService.GetAsync<ApiResponse<RemitoHarineroDto>>($"api/remitos-harineros/{data.Id}/consultar");
                if (result?.Success == true)
                {
                    NotificationService.Notify(new Radzen.NotificationMessage
                    {
                        Severity = Radzen.NotificationSeverity.Info,
                        Summary = "Consultado",
                        Detail = $"Estado actual: {result.Data?.Estado}",
                        Duration = 4000
                    });
                    await LoadRemitos();
                }
                else
                {
                    NotificationService.Notify(new Radzen.NotificationMessage
                    {
                        Severity = Radzen.NotificationSeverity.Error,
                        Summary = "Error",
                        Detail = result?.Error ?? "Error al consultar",
                        Duration = 4000
                    });
                }
            }
            catch (Exception ex)
            {
                NotificationService.Notify(new Radzen.NotificationMessage
                {
                    Severity = Radzen.NotificationSeverity.Error,
                    Summary = "Error",
                    Detail = ex.Message,
                    Duration = 4000
                });
            }
        }

        /// <summary>
        /// Unlike the other actions, the prompt identifies the remito by Id rather than
        /// CodRemitoAfip.
        /// </summary>
        private async Task EliminarClick(RemitoHarineroListDto data)
        {
            var confirm = await DialogService.Confirm(
                $"Eliminar remito #{data.Id}? Esta accion no se puede deshacer.",
                "Eliminar Remito",
                new Radzen.ConfirmOptions { OkButtonText = "Eliminar", CancelButtonText = "Cancelar" });

            if (confirm != true) return;

            try
            {
                // DeleteAsync returns only a bool, so a failure carries no server message and a
                // fixed error text is shown.
                var result = await DataService.DeleteAsync($"api/remitos-harineros/{data.Id}");
                if (result)
                {
                    NotificationService.Notify(new Radzen.NotificationMessage
                    {
                        Severity = Radzen.NotificationSeverity.Success,
                        Summary = "Eliminado",
                        Detail = "Remito eliminado correctamente",
                        Duration = 4000
                    });
                    await LoadRemitos();
                }
                else
                {
                    NotificationService.Notify(new Radzen.NotificationMessage
                    {
                        Severity = Radzen.NotificationSeverity.Error,
                        Summary = "Error",
                        Detail = "Error al eliminar el remito",
                        Duration = 4000
                    });
                }
            }
            catch (Exception ex)
            {
                NotificationService.Notify(new Radzen.NotificationMessage
                {
                    Severity = Radzen.NotificationSeverity.Error,
                    Summary = "Error",
                    Detail = ex.Message,
                    Duration = 4000
                });
            }
        }

        /// <summary>
        /// Maps estado codes to badge colors. Codes that share a color, such as PAD and PAT, or ACE
        /// and ACP, look identical in the grid. Any code not listed, including unexpected server
        /// values, falls back to Light, the same style as PEM.
        /// </summary>
        private Radzen.BadgeStyle GetEstadoBadgeStyle(string estado)
        {
            return estado switch
            {
                "PEM" => Radzen.BadgeStyle.Light,
                "PAD" => Radzen.BadgeStyle.Warning,
                "PAT" => Radzen.BadgeStyle.Warning,
                "EMI" => Radzen.BadgeStyle.Info,
                "ACE" => Radzen.BadgeStyle.Success,
                "ACP" => Radzen.BadgeStyle.Success,
                "ANU" => Radzen.BadgeStyle.Danger,
                "NAC" => Radzen.BadgeStyle.Danger,
                _ => Radzen.BadgeStyle.Light
            };
        }
    }
}
