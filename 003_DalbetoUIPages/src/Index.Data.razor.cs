/*
 * Loads and manages the dashboard page's data. On initialization it prepares the localizer, then
 * fetches puestos, stats, summary, certificate status, notes and pending tasks in parallel. It
 * then picks the active puesto, writes it to GlobalState and local storage, and renders before
 * waiting on the slower external quotes. Notes and tasks are each kept as a full list plus a
 * filtered list bound to a grid, and tasks also feed the calendar list. The add, edit, delete and
 * search handlers either refetch from the API or refilter the full list. After loading,
 * subscription fee generation runs without being awaited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Radzen;
using Radzen.Blazor;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages
{
    public partial class Index : ComponentBase
    {
        /// <summary>
        /// The theme check is a substring match on the current theme name, and each color property
        /// below picks its light or dark value from it. They are recomputed on every read, so a
        /// theme switch takes effect on the next render.
        /// </summary>
        private bool EsTemaOscuro => ThemeService.CurrentTheme.Contains("dark");
        private string ColorElectronica => EsTemaOscuro ? "#64b5f6" : "#1565c0";
        private string ColorFiscal => EsTemaOscuro ? "#81c784" : "#2e7d32";
        private string ColorNoFiscal => EsTemaOscuro ? "#ffb74d" : "#e65100";

        /// <summary>
        /// The localizer must be initialized before LoadData, because LoadData builds the quotes
        /// URL from L.CurrentLanguage.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            Console.WriteLine("[Index] OnInitializedAsync starting");
            await L.InitializeAsync();
            await LoadData();
            Console.WriteLine("[Index] OnInitializedAsync completed");
        }

        private async Task LoadData()
        {
            Console.WriteLine("[Index] LoadData starting");

            try
            {
                // Datos pesados (cotizaciones, noticias) se cargan despues
                var cotizacionesTask = DataService.GetAsync<CotizacionesExternasDto>(
                    $"api/dashboard/cotizaciones-externas?idioma={L.CurrentLanguage}");

                // The quotes request started above is left out of the WhenAll below and awaited
                // only after the first render, so its latency never delays the main dashboard
                // data.
                var puestosTask = DataService.GetAsync<List<PuestoDto>>("api/puestos");
                var statsTask = DataService.GetAsync<DashboardStatsDto>("api/dashboard/stats");
                var resumenTask = DataService.GetAsync<DashboardResumenDto>("api/dashboard/resumen");
                var certificadoTask = DataService.GetAsync<CertificadoStatusDto>("api/dashboard/certificado-status");
                var notasTask = DataService.GetAsync<List<NotaDto>>("api/notas");
                var tareasTask = DataService.GetAsync<List<TareaCalendarioDto>>("api/dashboard/tareas-pendientes");

                // If any of the six requests throws, control jumps straight to the catch. None of
                // the fields below are assigned, no puesto is selected, and the quotes task is
                // never awaited in that call.
                await Task.WhenAll(puestosTask, statsTask, resumenTask, certificadoTask, notasTask, tareasTask);

                var puestosResult = await puestosTask;
                // A null result is replaced with an empty list or a default DTO, so the later
                // Count, Any and First calls do not hit null.
                puestos = puestosResult ?? new List<PuestoDto>();

                var statsResult = await statsTask;
                stats = statsResult ?? new DashboardStatsDto();

                var resumenResult = await resumenTask;
                resumen = resumenResult ?? new DashboardResumenDto();

                var notasResult = await notasTask;
                notas = notasResult ?? new List<NotaDto>();

                var tareasResult = await tareasTask;
                tareas = tareasResult ?? new List<TareaCalendarioDto>();

                // The filtered lists and the calendar list start out as the same list instances as
                // the full lists; no copy is made.
                notasFiltradas = notas;
                tareasFiltradas = tareas;
                tareasCalendario = tareas;

                // Alerta de certificado digital por vencer/vencido
                var certificadoResult = await certificadoTask;
                // When the certificate status comes back null, the alert fields keep whatever
                // values they already had.
                if (certificadoResult is not null)
                {
                    mostrarAlertaCertificado = certificadoResult.MostrarAlerta;
                    fechaVencimientoCertificado = certificadoResult.FechaVencimiento;
                }

                var puestoGuardado = await LocalStorage.GetItemAsync<long?>("selected_puesto_id");
                Console.WriteLine($"Index LoadData - puestoGuardado from localStorage: {puestoGuardado}, GlobalState.PuestoId: {GlobalState.PuestoId}");

                long? puestoFromOperador = null;
                // The operator's puesto id is matched against Id first, then LegacyId, then Pv,
                // and the first hit wins. For example, pvId 7 with no puesto whose Id is 7 but one
                // whose LegacyId is 7 yields that puesto's Id. An id of zero or less is skipped.
                if (GlobalState.PuestoVentaId.HasValue && GlobalState.PuestoVentaId.Value > 0)
                {
                    var pvId = GlobalState.PuestoVentaId.Value;
                    var puestoMatch = puestos.FirstOrDefault(p => p.Id == pvId)
                        ?? puestos.FirstOrDefault(p => p.LegacyId == pvId)
                        ?? puestos.FirstOrDefault(p => p.Pv == pvId);
                    if (puestoMatch is not null)
                        puestoFromOperador = puestoMatch.Id;
                    Console.WriteLine($"Index LoadData - PuestoVentaId del JWT: {pvId}, match: {puestoFromOperador}");
                }

                // The selection priority is: the stored id if it still exists among the puestos,
                // then the operator match, then GlobalState.PuestoId if it exists, then the first
                // puesto. For example, stored 12 missing from the list and operator match 5 gives
                // 5, which is saved and posted. With an empty puesto list and no match,
                // selectedPuesto is left unchanged.
                if (puestoGuardado.HasValue && puestoGuardado.Value > 0 &&
                    puestos.Any(p => p.Id == puestoGuardado.Value))
                {
                    selectedPuesto = puestoGuardado.Value;
                    GlobalState.PuestoId = puestoGuardado.Value;
                    var puestoSeleccionado = puestos.First(p => p.Id == puestoGuardado.Value);
                    // A null AgrupadoCaja is stored as 0.
                    GlobalState.AgrupadoCaja = puestoSeleccionado.AgrupadoCaja ?? 0;
                    Console.WriteLine($"Index LoadData - Usando localStorage: {puestoGuardado.Value}");
                }
                else if (puestoFromOperador.HasValue)
                {
                    selectedPuesto = puestoFromOperador.Value;
                    GlobalState.PuestoId = puestoFromOperador.Value;
                    var puestoSeleccionado = puestos.First(p => p.Id == puestoFromOperador.Value);
                    GlobalState.AgrupadoCaja = puestoSeleccionado.AgrupadoCaja ?? 0;
                    await LocalStorage.SetItemAsync("selected_puesto_id", puestoFromOperador.Value);
                    Console.WriteLine($"Index LoadData - Usando operador.id_pv: {puestoFromOperador.Value}");
                    // The server is told about the change without awaiting, so its response and
                    // any error are ignored. The stored-id branch and the GlobalState branch send
                    // no such request.
                    _ = DataService.PostAsync<ApiResponse<PuestoDto>>("api/dashboard/cambiar-puesto", new { puestoId = puestoFromOperador.Value });
                }
                else if (GlobalState.PuestoId > 0 && puestos.Any(p => p.Id == GlobalState.PuestoId))
                {
                    selectedPuesto = GlobalState.PuestoId;
                    await LocalStorage.SetItemAsync("selected_puesto_id", GlobalState.PuestoId);
                    // This branch keeps GlobalState.AgrupadoCaja as it was and only copies the id
                    // into local storage.
                    Console.WriteLine($"Index LoadData - Usando GlobalState: {GlobalState.PuestoId}");
                }
                else if (puestos.Any())
                {
                    var primerPuesto = puestos.First();
                    selectedPuesto = primerPuesto.Id;
                    GlobalState.PuestoId = primerPuesto.Id;
                    GlobalState.AgrupadoCaja = primerPuesto.AgrupadoCaja ?? 0;
                    await LocalStorage.SetItemAsync("selected_puesto_id", primerPuesto.Id);
                    Console.WriteLine($"Index LoadData - Usando primer puesto: {primerPuesto.Id}");
                    _ = DataService.PostAsync<ApiResponse<PuestoDto>>("api/dashboard/cambiar-puesto", new { puestoId = primerPuesto.Id });
                }

                Console.WriteLine($"[Index] Datos críticos cargados - puestos: {puestos.Count}, notas: {notas.Count}");

                // The first render happens here, with the critical data only; the quotes follow in
                // a second render.
                StateHasChanged();

                // Cotizaciones y noticias se cargan al final (son datos externos lentos)
                var cotizacionesResult = await cotizacionesTask;
                // A null quotes result falls back to an empty DTO.
                cotizaciones = cotizacionesResult ?? new CotizacionesExternasDto();
                Console.WriteLine("[Index] Cotizaciones cargadas");

                StateHasChanged();
            }
            catch (Exception ex)
            {
                // Only the message is logged. The user gets no notification, and fields not yet
                // assigned keep their earlier values.
                Console.WriteLine($"[Index] Error loading dashboard: {ex.Message}");
            }

            // Auto-generar cuotas de suscripciones (no bloqueante)
            _ = AutoGenerarCuotasSuscripciones();

            Console.WriteLine("[Index] LoadData finished");
        }

        /// <summary>
        /// A fee-generation request is posted only when the commerce data call succeeds and its
        /// auto-generate flag is true. A notification shows only when at least one fee was
        /// generated. Because this runs after LoadData has returned, it calls StateHasChanged
        /// itself. Any exception is swallowed.
        /// </summary>
        private async Task AutoGenerarCuotasSuscripciones()
        {
            try
            {
                var datosComercio = await DataService.GetAsync<ApiResponse<DatosComercioDto>>("api/datos-comercio");
                if (datosComercio?.Success == true && datosComercio.Data?.SuscripcionesAutoGenerar == true)
                {
                    var response = await DataService.PostAsync<ApiResponse<GenerarCuotasResultDto>>("api/suscripciones/generar-cuotas", new { });
                    if (response?.Success == true && response.Data?.CantidadGenerada > 0)
                    {
                        Console.WriteLine($"[Index] Auto-generadas {response.Data.CantidadGenerada} cuota(s) de suscripciones");
                        NotificationService.Notify(new NotificationMessage
                        {
                            Severity = NotificationSeverity.Success,
                            Summary = "Suscripciones",
                            Detail = $"Se generaron {response.Data.CantidadGenerada} cuota(s) automáticamente",
                            Duration = 8000
                        });
                        StateHasChanged();
                    }
                }
            }
            catch
            {
                // No bloquear la carga del dashboard por error en la generación automática
            }
        }

        /// <summary>
        /// The dropdown passes an object, and any value that is not a long is ignored. Local
        /// storage and GlobalState.PuestoId are updated before the server call. If that call fails,
        /// AgrupadoCaja keeps its previous value while PuestoId already holds the new one.
        /// </summary>
        private async Task OnPuestoChange(object value)
        {
            if (value is long puestoId)
            {
                selectedPuesto = puestoId;
                await LocalStorage.SetItemAsync("selected_puesto_id", puestoId);
                GlobalState.PuestoId = puestoId;
                var response = await DataService.PostAsync<ApiResponse<PuestoDto>>("api/dashboard/cambiar-puesto", new { puestoId });
                if (response?.Success == true && response.Data is not null)
                {
                    GlobalState.AgrupadoCaja = response.Data.AgrupadoCaja ?? 0;
                }
            }
        }

        private async Task SearchNotas(ChangeEventArgs args)
        {
            // A null change value becomes an empty string, so a cleared box restores the full
            // list.
            searchNotas = args.Value?.ToString() ?? "";
            if (string.IsNullOrWhiteSpace(searchNotas))
            {
                notasFiltradas = notas;
            }
            else
            {
                // The match is a case-insensitive substring test on the note text, and a null Nota
                // never matches. For example, "pago" matches "Pago pendiente".
                notasFiltradas = notas.Where(n =>
                    (n.Nota?.Contains(searchNotas, StringComparison.OrdinalIgnoreCase) ?? false)
                ).ToList();
            }
            // Jumping back to the first page keeps a shorter filtered result from landing on an
            // empty page past its end.
            if (notasGrid is not null)
            {
                await notasGrid.GoToPage(0);
            }
        }

        private async Task SearchTareas(ChangeEventArgs args)
        {
            searchTareas = args.Value?.ToString() ?? "";
            if (string.IsNullOrWhiteSpace(searchTareas))
            {
                tareasFiltradas = tareas;
            }
            else
            {
                // A task matches when either its Nota or its Estado contains the search text,
                // ignoring case.
                tareasFiltradas = tareas.Where(t =>
                    (t.Nota?.Contains(searchTareas, StringComparison.OrdinalIgnoreCase) ?? false)
                    || (t.Estado?.Contains(searchTareas, StringComparison.OrdinalIgnoreCase) ?? false)
                ).ToList();
            }
            if (tareasGrid is not null)
            {
                await tareasGrid.GoToPage(0);
            }
        }

        private async Task AddNotaClick()
        {
            // Any non-null dialog result triggers a full refetch of the notes. A null result, for
            // example when the dialog is closed without a value, changes nothing.
            var result = await DialogService.OpenAsync<AddNotaDialog>(L.T("index.agregandoNota"), new Dictionary<string, object>(),
                new DialogOptions { Width = "500px", Height = "400px" });

            if (result != null)
            {
                var notasResult = await DataService.GetAsync<List<NotaDto>>("api/notas");
                notas = notasResult ?? new List<NotaDto>();
                notasFiltradas = notas;
                StateHasChanged();
            }
        }

        private async Task EditNotaRow(DataGridRowMouseEventArgs<NotaDto> args)
        {
            // The row's Id is handed to the edit dialog as its "Id" parameter.
            var parameters = new Dictionary<string, object> { { "Id", args.Data.Id } };
            var result = await DialogService.OpenAsync<EditNota>(L.T("index.editandoNota"), parameters,
                new DialogOptions { Width = "500px", Height = "400px" });

            if (result != null)
            {
                var notasResult = await DataService.GetAsync<List<NotaDto>>("api/notas");
                notas = notasResult ?? new List<NotaDto>();
                notasFiltradas = notas;
                StateHasChanged();
            }
        }

        private async Task DeleteNotaClick(NotaDto nota)
        {
            var confirmed = await DialogService.Confirm(
                L.T("index.confirmarEliminarNota"),
                L.T("index.eliminarRegistro"),
                new ConfirmOptions { CancelButtonText = L.T("common.cancelar"), OkButtonText = L.T("common.ok") });

            // Confirm returns a nullable bool, and only an explicit true proceeds. Closing the
            // dialog counts as a cancel.
            if (confirmed == true)
            {
                // DeleteAsync reports success as a bool. On true the notes are refetched before
                // the success notification.
                var success = await DataService.DeleteAsync($"api/notas/{nota.Id}");
                if (success)
                {
                    var notasResult = await DataService.GetAsync<List<NotaDto>>("api/notas");
                    notas = notasResult ?? new List<NotaDto>();
                    notasFiltradas = notas;
                    NotificationService.Notify(new NotificationMessage
                    {
                        Severity = NotificationSeverity.Success,
                        Summary = L.T("common.eliminado"),
                        Detail = L.T("index.notaEliminada")
                    });
                }
                else
                {
                    NotificationService.Notify(new NotificationMessage
                    {
                        Severity = NotificationSeverity.Error,
                        Summary = L.T("common.error"),
                        Detail = L.T("index.errorEliminarNota")
                    });
                }
            }
        }

        private async Task EditTareaRow(DataGridRowMouseEventArgs<TareaCalendarioDto> args)
        {
            // The task list is reloaded whatever the dialog returns, unlike the note dialogs,
            // which reload only on a non-null result.
            await DialogService.OpenAsync<TareaCalendarioDetalle>(
                L.T("index.tareaCalendarioEditar"),
                new Dictionary<string, object> { { "Id", args.Data.Id } },
                new DialogOptions
                {
                    Resizable = true,
                    Draggable = true,
                    Width = "35%"
                });

            await ReloadTareas();
        }

        private async Task DeleteTareaClick(TareaCalendarioDto tarea)
        {
            var confirmed = await DialogService.Confirm(
                L.T("index.confirmarEliminarTarea"),
                L.T("index.eliminarRegistro"),
                new ConfirmOptions { CancelButtonText = L.T("common.cancelar"), OkButtonText = L.T("common.ok") });

            if (confirmed == true)
            {
                // The delete goes to the tasks endpoint, while the reload reads the dashboard's
                // pending-tasks endpoint.
                var success = await DataService.DeleteAsync($"api/tareas/{tarea.Id}");
                if (success)
                {
                    await ReloadTareas();
                    NotificationService.Notify(new NotificationMessage
                    {
                        Severity = NotificationSeverity.Success,
                        Summary = L.T("common.eliminado"),
                        Detail = L.T("index.tareaEliminada")
                    });
                }
                else
                {
                    NotificationService.Notify(new NotificationMessage
                    {
                        Severity = NotificationSeverity.Error,
                        Summary = L.T("common.error"),
                        Detail = L.T("index.errorEliminarTarea")
                    });
                }
            }
        }

        /// <summary>
        /// Replaces both the full and the filtered task lists with a fresh fetch, and waits for the
        /// scheduler refresh before re-rendering. tareasCalendario is not reassigned here.
        /// </summary>
        private async Task ReloadTareas()
        {
            // The pending list feeds the grid; the calendar reloads the month it shows.
            var tareasResult = await DataService.GetAsync<List<TareaCalendarioDto>>("api/dashboard/tareas-pendientes");
            // A null result becomes an empty list, so the grid shows no rows instead of failing.
            tareas = tareasResult ?? new List<TareaCalendarioDto>();
            tareasFiltradas = tareas;
            await schedulerActualizar();
            StateHasChanged();
        }
    }
}
