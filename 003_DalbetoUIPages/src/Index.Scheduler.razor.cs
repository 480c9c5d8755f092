/*
 * Handles the Index page's task scheduler: dialogs create or edit tasks, a PUT marks a task
 * finished, and render callbacks style appointments and slots. Each action handler waits for its
 * dialog or request, then calls schedulerActualizar to refill the shared tareasCalendario list
 * from the first day of the displayed month. It then focuses the scheduler element and reloads
 * tareasGrid last.
 */
using Microsoft.JSInterop;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using Dalbeto.Shared;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Extensions;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages;

public partial class Index
{
    private async Task AddTareaClick()
    {
        // Id 0 opens the detail dialog with no existing task; awaiting OpenAsync waits until the
        // dialog closes, so the refresh below sees any saved change.
        await DialogService.OpenAsync<TareaCalendarioDetalle>(L.T("index.tareaCalendarioEditar"), new Dictionary<string, object> { { "Id", 0L } }, new DialogOptions
        {
            Resizable = true,
            Draggable = true,
            Width = "35%"
        });

        await schedulerActualizar();

        FocusHelper.FocusElement ("schedulerTarea");

        await tareasGrid.Reload();
    }

    private async Task MarcarTareaCompletadaClick(TareaCalendarioDto tarea)
    {
        // The request has no body; the task id in the route is its only input.
        var response = await HttpService.PutAsync<TareaDto>($"api/shared/tareas/marcarFinalizada/{tarea.Id}",null);

        if (!response.Success)
        {
            NotificationService.Notify(NotificationSeverity.Error, L.T("error.titulo"), response.Message);
            // On failure the scheduler and grid are left as they were.
            return;
        }

        await schedulerActualizar();

        FocusHelper.FocusElement ("schedulerTarea");

        await tareasGrid.Reload();
    }

    private void FocusTime(){
        
        // A 150 ms delay gives the scheduler time to re-render before the script runs. It then
        // scrolls the last element whose class ends in "-day" to the centre of the view. The call
        // is not awaited.
        _ = JS.InvokeVoidAsync("eval", """
            setTimeout(() => {
                let el = document.getElementById('schedulerTarea');

                if (el) {
                    let nodes = el.querySelectorAll('[class$="-day"]');

                    if (nodes.length > 0) {
                        let hoy = nodes[nodes.length - 1];
                        hoy.scrollIntoView({ behavior: 'smooth', block: 'center' });
                    }
                }
            }, 150);
        """);
    }

    private async Task OnAppointmentSelect(Radzen.SchedulerAppointmentSelectEventArgs<TareaCalendarioDto> evento)
    {
        var tarea = evento.Data;
        await DialogService.OpenAsync<TareaCalendarioDetalle>(
            L.T("index.tareaCalendarioEditar"),
            new Dictionary<string, object> { { "Id", tarea.Id } },
            new DialogOptions
            {
                Resizable = true,
                Draggable = true,
                Width = "35%"
            });
        
        await schedulerActualizar();
        
        FocusHelper.FocusElement ("schedulerTarea");
        
        // FocusTime runs after the focus call, so its delayed scroll happens once focus is set.
        FocusTime ();

        await tareasGrid.Reload();
    }

    private void OnAppointmentRender(SchedulerAppointmentRenderEventArgs<TareaCalendarioDto> args)
    {
        // Month and year views keep their default appointment styling; every other view uses the
        // task's own colour with white text.
        if (scheduler.SelectedView.Text != "scheduler.month" && scheduler.SelectedView.Text != "scheduler.year")
            args.Attributes["style"] = $"background: {args.Data!.Color};color: white";
    }

    private async Task OnSlotSelect(SchedulerSlotSelectEventArgs args)
    {
        // RecordDate passes the clicked slot's start time so the new task is prefilled with it.
        await DialogService.OpenAsync<TareaCalendarioDetalle>(
            L.T("index.tareaCalendarioNueva"),
            new Dictionary<string, object> { { "Id", 0L }, { "RecordDate", args.Start } },
            new DialogOptions
            {
                Resizable = true,
                Draggable = true,
                Width = "35%"
            });
        
        await schedulerActualizar();
        
        FocusHelper.FocusElement ("schedulerTarea");
        
        FocusTime ();

        await tareasGrid.Reload();
    }

    private void OnSlotRender(Radzen.SchedulerSlotRenderEventArgs args)
    {
        // Only day and week views get the highlight, and only on the slot whose date and hour
        // match the local current time; at 14:25, for example, the 14:00 slot of today is shaded.
        if (args.View.Text == "scheduler.day")
        {
            if (args.Start.Date == DateTime.Now.Date && args.Start.Hour == DateTime.Now.Hour)
            {
                args.Attributes["style"] = "background: rgb(189,223,248,0.44)";
            }
        }

        if (args.View.Text == "scheduler.week")
        {
            if (args.Start.Date == DateTime.Now.Date && args.Start.Hour == DateTime.Now.Hour)
            {
                args.Attributes["style"] = "background: rgb(189,223,248,0.44)";
            }
        }
    }

    private async Task schedulerActualizar ()
    {
        // Builds an unpadded date string, so a CurrentDate in month 3 gives "year-3-01". The query
        // starts on day 1 of the displayed month, whatever day is selected.
        var fechaInicio = scheduler.CurrentDate.Year.ToString () + "-" + scheduler.CurrentDate.Month.ToString () + "-01";
        var response = await HttpService.GetAsync<List<TareaCalendarioDto>>($"api/shared/tareas/fechaInicio/{fechaInicio}");
        if (!response.Success)
        {
            NotificationService.Notify(NotificationSeverity.Error, L.T("error.titulo"), response.Message);
            return;
        }

        // The list is replaced only on success; on error the previously loaded tasks stay shown.
        tareasCalendario = response.Data!;
    }
}
