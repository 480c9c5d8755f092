/*
 * Code-behind for a Blazor page that edits floors and the tables placed on them. On start it loads
 * the floors, the tables of one selected floor and a list of articles through IDataService. Mouse
 * handlers move or resize a table on a canvas, snapping to a 20 px grid, and save it when the
 * button is released. With a palette shape chosen, a click on the canvas creates a new table, and
 * dialogs create, rename and delete floors. The shared fields pisoSeleccionado, mesasDelPiso and
 * mesaSeleccionada link all handlers, and a drag needs a mouse-down handler to fill the start
 * fields before OnCanvasMouseMove can use them.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using System.Net.Http.Json;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages;

[Route("/disenador-mesas")]
public partial class DisenadorMesas { private string textoMesaSingular => GlobalState.TextoMesas.EndsWith("s", StringComparison.OrdinalIgnoreCase)
        ? GlobalState.TextoMesas.Substring(0, GlobalState.TextoMesas.Length - 1)
        : GlobalState.TextoMesas; //================================================================================
    // DISENADOR VISUAL DE MESAS / PISOS
    //================================================================================

    [Inject] private ILocalizationService L { get; set; } = default!;
    /// <summary>
    /// Supplies TextoMesas, from which textoMesaSingular drops one trailing "s" in any case, so
    /// "Mesas" gives "Mesa"; a value without that ending is used unchanged.
    /// </summary>
    [Inject] private IGlobalStateService GlobalState { get; set; } = default!;
    /// <summary>
    /// Shows success, warning and error messages to the user; failures while loading articles or
    /// saving a drag go only to the console instead.
    /// </summary>
    [Inject] private NotificationService NotificationService { get; set; } = default!;
    /// <summary>
    /// Opens the floor-name dialog, whose result is the typed name, and the yes/no confirmations
    /// before deleting a floor or a table.
    /// </summary>
    [Inject] private DialogService DialogService { get; set; } = default!;
    /// <summary>
    /// Carries every HTTP call; a null result from GetAsync is turned into an empty list by each
    /// loader.
    /// </summary>
    [Inject] private IDataService DataService { get; set; } = default!;

    // Estado
    private List<MesaPisoDto> pisos = new();
    /// <summary>
    /// The floor whose tables are in mesasDelPiso; its Ancho and Alto set the upper bound of a
    /// drag, and GuardarTodo saves it.
    /// </summary>
    private MesaPisoDto? pisoSeleccionado;
    /// <summary>
    /// Replaced by a new list on every CargarMesasDelPiso; drags and the property panel edit its
    /// objects in place, so any unsaved edit is dropped by a reload.
    /// </summary>
    private List<MesaDto> mesasDelPiso = new();
    /// <summary>
    /// Points at an object inside mesasDelPiso, so after a reload it must be looked up again by Id,
    /// as AplicarCambiosMesa does, or it keeps a detached object.
    /// </summary>
    private MesaDto? mesaSeleccionada;
    /// <summary>
    /// Set by a mouse-down on a table or its resize handle and cleared on mouse-up; while it is
    /// non-null, each canvas mouse move changes this table.
    /// </summary>
    private MesaDto? mesaArrastrando;
    /// <summary>
    /// Chooses in OnCanvasMouseMove between changing size and changing position.
    /// </summary>
    private bool isResizing = false;

    // Posicion inicial del arrastre
    private double dragStartX;
    /// <summary>
    /// Pointer position in client coordinates at mouse-down; moves are measured as ClientX/ClientY
    /// differences from here, so the canvas origin does not matter.
    /// </summary>
    private double dragStartY;
    /// <summary>
    /// Table position at mouse-down, with 0 for a null position; only OnMesaMouseDown sets these.
    /// </summary>
    private int mesaStartX;
    private int mesaStartY;
    /// <summary>
    /// Table size at mouse-down, defaulting to 80 by 60 like GetMesaEstilo; only OnResizeMouseDown
    /// sets these.
    /// </summary>
    private int mesaStartWidth;
    private int mesaStartHeight;

    // Contador para nuevas mesas
    private int contadorNuevaMesa = 1;

    // Paleta de formas
    private List<string> formasMesa = new() { "rectangular", "circular", "cuadrada" };

    // Forma seleccionada de la paleta (para crear nueva mesa con click)
    private string? formaPaletaSeleccionada = null;

    // Colores predefinidos para las mesas
    private List<string> coloresMesa = new()
    {
        "#ffffff", "#6c757d", "#28a745", "#dc3545", "#007bff", "#ffc107",
        "#17a2b8", "#6f42c1", "#fd7e14", "#e83e8c", "#20c997", "#343a40",
        "#000000", "#795548"
    };

    // Colores predefinidos para el fondo del piso
    private List<string> coloresPiso = new()
    {
        "#ffffff", "#f8f9fa", "#e9ecef", "#d6d8db",
        "#000000",
        "#d4edda", // Verde claro
        "#cce5ff", // Azul claro
        "#fff3cd", // Amarillo claro
        "#f8d7da", // Rojo claro
    };

    // Articulos disponibles para reserva de mesa
    private List<ArticuloSimpleDto> articulosDisponibles = new();



    /// <summary>
    /// Steps run one after another: localization first, so that L.T has texts for any error
    /// message, then floors (which also loads the first floor's tables), then articles.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await L.InitializeAsync();
        await CargarPisos();
        await CargarArticulos();
    }

    private async Task CargarArticulos()
    {
        try
        {
            // A failure here is only logged, and articulosDisponibles keeps its previous value,
            // empty on the first load.
            var result = await DataService.GetAsync<List<ArticuloSimpleDto>>("api/articulos/simple");
            articulosDisponibles = result ?? new List<ArticuloSimpleDto>();
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error cargando articulos: " + ex.Message);
        }
    }


    private async Task CargarPisos()
    {
        try
        {
            var result = await DataService.GetAsync<List<MesaPisoDto>>("api/mesas/pisos");
            // A null response gives an empty floor list, which leaves pisoSeleccionado null after
            // the lookup below.
            pisos = result ?? new List<MesaPisoDto>();

            // A kept selection is resolved again by Id to the reloaded instance. A floor is picked
            // only when none is selected or the selected one no longer exists.
            if (pisoSeleccionado != null)
            {
                var idPisoSeleccionado = pisoSeleccionado.Id;
                // Becomes null when the selected floor is gone from the reloaded list, which then
                // lets the next check pick another floor.
                pisoSeleccionado = pisos.FirstOrDefault(p => p.Id == idPisoSeleccionado);
            }
            if (pisos.Any() && pisoSeleccionado == null)
            {
                // Only this branch loads tables; when the kept selection still exists they are not
                // reloaded here, so callers such as AgregarPiso and EliminarPiso call
                // CargarMesasDelPiso themselves.
                pisoSeleccionado = pisos.First();
                await CargarMesasDelPiso();
            }
        }
        catch (Exception)
        {
            // On failure pisos and the selection keep their previous values.
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("disenadorMesas.errorCargarPisos")
            });
        }
    }

    private async Task CargarMesasDelPiso()
    {
        // Without a floor the canvas is emptied rather than keeping the tables of a previous
        // floor.
        if (pisoSeleccionado == null)
        {
            mesasDelPiso = new();
            return;
        }

        try
        {
            // The decimal Id is formatted with the invariant culture so the URL never gets a comma
            // as decimal separator under a culture that uses one.
            var result = await DataService.GetAsync<List<MesaDto>>($"api/mesas/piso/{pisoSeleccionado.Id.ToString(System.Globalization.CultureInfo.InvariantCulture)}");
            mesasDelPiso = result ?? new List<MesaDto>();

            if (mesasDelPiso.Any())
            {
                // Finds the highest number after a leading "M"; a suffix that does not parse
                // counts as 0 and other names are ignored. For M1, M7, Mx and B3 the maximum is 7,
                // so the next table is named M8.
                var ultimoNumero = mesasDelPiso
                    .Where(m => m.Numero?.StartsWith("M") == true)
                    .Select(m => int.TryParse(m.Numero!.Substring(1), out int n) ? n : 0)
                    .DefaultIfEmpty(0)
                    .Max();
                // The counter is set only when the floor has tables, so opening an empty floor
                // keeps the counter from the floor shown before.
                contadorNuevaMesa = ultimoNumero + 1;
            }
        }
        catch (Exception)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("disenadorMesas.errorCargarMesas")
            });
        }
    }

    private async Task SeleccionarPiso(MesaPisoDto piso)
    {
        pisoSeleccionado = piso;
        // Cleared before loading so the property panel never shows a table from the floor left
        // behind.
        mesaSeleccionada = null;
        await CargarMesasDelPiso();
        StateHasChanged();
    }

    private void SeleccionarFormaPaleta(string forma)
    {
        // Toggle: si ya esta seleccionada, deseleccionar
        formaPaletaSeleccionada = formaPaletaSeleccionada == forma ? null : forma;
        // While a shape stays chosen, the next click on the canvas creates a table of that shape
        // instead of clearing the selection.
        StateHasChanged();
    }

    // ==================== CRUD PISOS ====================

    private async Task AgregarPiso()
    {
        // The dialog is prefilled with the default name; a null or empty result is taken as a
        // cancel.
        var nombre = await DialogService.OpenAsync<DisenadorMesasDialogPiso>(
            L.T("disenadorMesas.nuevoPiso"),
            new Dictionary<string, object> { { "Nombre", L.T("disenadorMesas.nuevoPiso") } },
            new DialogOptions { Width = "400px", Height = "200px" });

        if (string.IsNullOrEmpty(nombre)) return; // Cancelado

        try
        {
            // 800 by 600 are the same floor sizes assumed by the drag bounds when a floor has no
            // size.
            var dto = new MesaPisoCreateDto { Nombre = nombre, Ancho = 800, Alto = 600 };
            var response = await DataService.PostAsync<ApiResponse<MesaPisoDto>>("api/mesas/pisos", dto);

            if (response?.Success == true)
            {
                await CargarPisos();
                // The last floor in the reloaded list is taken as the one just created, and its
                // tables are then loaded.
                pisoSeleccionado = pisos.LastOrDefault();
                await CargarMesasDelPiso();
                StateHasChanged();
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Success,
                    Summary = L.T("disenadorMesas.pisoCreado"),
                    Detail = $"{L.T("disenadorMesas.pisoCreado")}: {nombre}"
                });
            }
        }
        catch (Exception)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("disenadorMesas.errorCrearPiso")
            });
        }
    }

    private async Task EditarPiso(MesaPisoDto piso)
    {
        // Prefilled with the current name, or empty when the floor has none.
        var nombre = await DialogService.OpenAsync<DisenadorMesasDialogPiso>(
            L.T("disenadorMesas.editarPiso"),
            new Dictionary<string, object> { { "Nombre", piso.Nombre ?? "" } },
            new DialogOptions { Width = "400px", Height = "200px" });

        if (string.IsNullOrEmpty(nombre)) return; // Cancelado

        try
        {
            var dto = new MesaPisoUpdateDto { Nombre = nombre };
            var response = await DataService.PutAsync<ApiResponse<MesaPisoDto>>($"api/mesas/pisos/{piso.Id.ToString(System.Globalization.CultureInfo.InvariantCulture)}", dto);

            if (response?.Success == true)
            {
                // CargarPisos finds the selection again by Id, so the renamed floor stays
                // selected.
                await CargarPisos();
                StateHasChanged();
            }
        }
        catch (Exception)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("disenadorMesas.errorActualizarPiso")
            });
        }
    }

    private async Task EliminarPiso(MesaPisoDto piso)
    {
        Console.WriteLine($"EliminarPiso: Iniciando eliminacion de piso Id={piso.Id}, Nombre={piso.Nombre}");
        // Confirm returns a nullable bool; only an explicit true goes on to delete, so closing the
        // dialog does nothing.
        var confirm = await DialogService.Confirm(
            $"{L.T("disenadorMesas.confirmarEliminarPiso")} '{piso.Nombre}'?",
            L.T("disenadorMesas.eliminarPiso"),
            new ConfirmOptions
            {
                CancelButtonText = L.T("common.cancelar"),
                OkButtonText = L.T("botones.eliminar")
            });

        Console.WriteLine($"EliminarPiso: Confirmado={confirm}");
        if (confirm == true)
        {
            try
            {
                var pisoId = piso.Id.ToString(System.Globalization.CultureInfo.InvariantCulture);
                Console.WriteLine($"EliminarPiso: Llamando DELETE api/mesas/pisos/{pisoId}");
                // DeleteAsync reports success as a bool; on false nothing is reloaded and no
                // message is shown.
                var deleted = await DataService.DeleteAsync($"api/mesas/pisos/{pisoId}");
                Console.WriteLine($"EliminarPiso: deleted={deleted}");
                if (deleted)
                {
                    await CargarPisos();
                    // Whatever CargarPisos kept, the first floor is selected after a delete, or
                    // null when none remain, in which case CargarMesasDelPiso empties the canvas.
                    pisoSeleccionado = pisos.FirstOrDefault();
                    await CargarMesasDelPiso();
                    StateHasChanged();
                    NotificationService.Notify(new NotificationMessage
                    {
                        Severity = NotificationSeverity.Info,
                        Summary = L.T("disenadorMesas.pisoEliminado"),
                        Detail = L.T("disenadorMesas.pisoEliminado")
                    });
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"EliminarPiso: Exception={ex.Message}");
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("common.error"),
                    Detail = L.T("disenadorMesas.errorEliminarPiso")
                });
            }
        }
    }

    // ==================== MESAS EN EL CANVAS ====================

    private async Task OnCanvasMouseDown(MouseEventArgs e)
    {
        // Si hay una forma seleccionada en la paleta, crear la mesa
        if (!string.IsNullOrEmpty(formaPaletaSeleccionada) && pisoSeleccionado != null)
        {
            // Coordenadas relativas al canvas
            var x = e.OffsetX;
            var y = e.OffsetY;
            // Only reached when a shape is chosen and a floor is selected; a chosen shape with no
            // floor falls to the deselect branch below.
            await CrearNuevaMesaEnPosicion(x, y);
        }
        else
        {
            // Click en area vacia - deseleccionar
            mesaSeleccionada = null;
            // Also runs when the click lands on an empty spot with no shape chosen, closing the
            // property panel.
            StateHasChanged();
        }
    }

    private void OnMesaMouseDown(MouseEventArgs e, MesaDto mesa)
    {
        // Selects the table and starts a move, storing the pointer and the table's current
        // position as the origin for OnCanvasMouseMove.
        mesaSeleccionada = mesa;
        mesaArrastrando = mesa;
        isResizing = false;
        dragStartX = e.ClientX;
        dragStartY = e.ClientY;
        mesaStartX = mesa.PosicionX ?? 0;
        mesaStartY = mesa.PosicionY ?? 0;
        StateHasChanged();
    }

    /// <summary>
    /// Starts a resize; only the size is stored because a resize leaves PosicionX and PosicionY as
    /// they are.
    /// </summary>
    private void OnResizeMouseDown(MouseEventArgs e, MesaDto mesa)
    {
        mesaSeleccionada = mesa;
        mesaArrastrando = mesa;
        isResizing = true;
        dragStartX = e.ClientX;
        dragStartY = e.ClientY;
        mesaStartWidth = mesa.Ancho ?? 80;
        mesaStartHeight = mesa.Alto ?? 60;
        StateHasChanged();
    }

    private void OnCanvasMouseMove(MouseEventArgs e)
    {
        // Moves without a pressed table or handle do nothing.
        if (mesaArrastrando == null) return;

        // Distance the pointer has travelled since mouse-down, applied to the start values and
        // never to the running ones, so rounding does not build up.
        var deltaX = e.ClientX - dragStartX;
        var deltaY = e.ClientY - dragStartY;

        if (isResizing)
        {
            // Redimensionar
            var nuevoAncho = Math.Max(40, mesaStartWidth + (int)deltaX);
            // Width and height have a floor of 40 and then round down to a multiple of 20: a start
            // width of 100 with delta 37 gives 137 and then 120; with delta -90 it gives 40.
            var nuevoAlto = Math.Max(40, mesaStartHeight + (int)deltaY);
            // Snap a grid de 20px
            nuevoAncho = nuevoAncho / 20 * 20;
            nuevoAlto = nuevoAlto / 20 * 20;
            if (nuevoAncho < 40) nuevoAncho = 40;
            if (nuevoAlto < 40) nuevoAlto = 40;
            mesaArrastrando.Ancho = nuevoAncho;
            mesaArrastrando.Alto = nuevoAlto;
        }
        else
        {
            // Mover
            var nuevoX = mesaStartX + (int)deltaX;
            // New position before snapping: start X 100 with delta 57 gives 157, which snaps to
            // 140.
            var nuevoY = mesaStartY + (int)deltaY;
            // Snap a grid de 20px
            nuevoX = nuevoX / 20 * 20;
            // Integer division truncates toward zero, so -30 becomes -20, which the next lower
            // bound then turns into 0.
            nuevoY = nuevoY / 20 * 20;
            // Limitar a los bordes del canvas
            if (nuevoX < 0) nuevoX = 0;
            if (nuevoY < 0) nuevoY = 0;
            // Limitar maximo usando el ancho/alto actual del piso
            if (pisoSeleccionado != null)
            {
                // The right and bottom bounds keep the whole table inside the floor: an 800 wide
                // floor and a 100 wide table give at most 700. This bound is not snapped, so a
                // table at the edge can sit off the grid.
                var maxX = (pisoSeleccionado.Ancho ?? 800) - (mesaArrastrando.Ancho ?? 80);
                var maxY = (pisoSeleccionado.Alto ?? 600) - (mesaArrastrando.Alto ?? 60);
                if (nuevoX > maxX) nuevoX = maxX;
                if (nuevoY > maxY) nuevoY = maxY;
            }
            // Only the object in memory changes during a move; the server is updated on mouse-up.
            mesaArrastrando.PosicionX = nuevoX;
            mesaArrastrando.PosicionY = nuevoY;
        }

        StateHasChanged();
    }

    private async Task OnCanvasMouseUp(MouseEventArgs e)
    {
        // Sends the position and size of the dragged table as it is, even when the pointer did not
        // move, so a plain click on a table also sends a PUT.
        if (mesaArrastrando != null)
        {
            try
            {
                var updateDto = new MesaUpdateDto
                {
                    PosicionX = mesaArrastrando.PosicionX,
                    PosicionY = mesaArrastrando.PosicionY,
                    Ancho = mesaArrastrando.Ancho,
                    Alto = mesaArrastrando.Alto
                };

                var mesaId = mesaArrastrando.Id.ToString(System.Globalization.CultureInfo.InvariantCulture);
                await DataService.PutAsync<ApiResponse<MesaDto>>($"api/mesas/{mesaId}", updateDto);
            }
            catch (Exception ex)
            {
                // A failed save is only logged; the table keeps its new place on screen but not on
                // the server.
                Console.WriteLine("Error guardando mesa: " + ex.Message);
            }

            // Cleared whether or not the save worked, which ends the drag.
            mesaArrastrando = null;
            isResizing = false;
            StateHasChanged();
        }
    }

    private async Task CrearNuevaMesaEnPosicion(double x, double y)
    {
        // Nothing is created without a floor to place the table on.
        if (pisoSeleccionado == null) return;

        // Ajustar a grid de 20px
        var posX = (int)x / 20 * 20;
        // The click point is truncated to an int first and then rounded down to the grid: 157.6
        // becomes 157 and then 140.
        var posY = (int)y / 20 * 20;

        // The counter is incremented when the name is built, before the POST, so a failed create
        // still uses up a number. Circular and square tables start at 80 by 80, any other shape at
        // 100 by 60, all with capacity 4 and a grey color.
        var dto = new MesaCreateDto
        {
            Numero = $"M{contadorNuevaMesa++}",
            IdPiso = pisoSeleccionado.Id,
            PosicionX = posX,
            PosicionY = posY,
            Ancho = formaPaletaSeleccionada == "circular" ? 80 : (formaPaletaSeleccionada == "cuadrada" ? 80 : 100),
            Alto = formaPaletaSeleccionada == "circular" ? 80 : (formaPaletaSeleccionada == "cuadrada" ? 80 : 60),
            Forma = formaPaletaSeleccionada,
            Capacidad = 4,
            Rotacion = 0,
            Color = "#6c757d"
        };

        Console.WriteLine($"CrearNuevaMesaEnPosicion: Numero={dto.Numero}, IdPiso={dto.IdPiso}, X={posX}, Y={posY}, Forma={formaPaletaSeleccionada}");

        try
        {
            var response = await DataService.PostAsync<ApiResponse<MesaDto>>("api/mesas", dto);
            Console.WriteLine($"CrearNuevaMesaEnPosicion: response null?={response==null}, Success={response?.Success}, Data null?={response?.Data==null}");
            if (response?.Success == true)
            {
                // The reload recomputes the name counter from the server list; the last table in
                // that list is taken as the new one and selected.
                await CargarMesasDelPiso();
                mesaSeleccionada = mesasDelPiso.LastOrDefault();
                // Clearing the palette means the next canvas click deselects instead of creating
                // another table.
                formaPaletaSeleccionada = null; // Deseleccionar la paleta
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Success,
                    Summary = L.T("disenadorMesas.mesaCreada"),
                    Detail = $"{L.T("disenadorMesas.mesaCreada")}: {dto.Numero}"
                });
                StateHasChanged();
            }
            else
            {
                // Covers both a null response and Success false, showing the server's Error text
                // as a warning.
                Console.WriteLine($"CrearNuevaMesaEnPosicion: Error={response?.Error}");
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Warning,
                    Summary = L.T("common.aviso"),
                    Detail = $"{L.T("disenadorMesas.errorCrearMesa")}: {response?.Error}"
                });
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"CrearNuevaMesaEnPosicion: Exception={ex.Message}");
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = $"{L.T("disenadorMesas.errorCrearMesa")}: {ex.Message}"
            });
        }
    }

    private async Task AplicarCambiosMesa()
    {
        // Without a selected table there is nothing to save.
        if (mesaSeleccionada == null) return;

        try
        {
            // Sends the fields edited in the property panel; position and floor are not set here
            // and are saved by the drag handler or GuardarTodo.
            var dto = new MesaUpdateDto
            {
                Numero = mesaSeleccionada.Numero,
                Capacidad = mesaSeleccionada.Capacidad,
                Forma = mesaSeleccionada.Forma,
                Ancho = mesaSeleccionada.Ancho,
                Alto = mesaSeleccionada.Alto,
                Rotacion = mesaSeleccionada.Rotacion,
                Color = mesaSeleccionada.Color,
                IdArticuloReserva = mesaSeleccionada.IdArticuloReserva
            };

            var mesaId = mesaSeleccionada.Id.ToString(System.Globalization.CultureInfo.InvariantCulture);
            var response = await DataService.PutAsync<ApiResponse<MesaDto>>($"api/mesas/{mesaId}", dto);
            if (response?.Success == true)
            {
                // The Id is kept before the reload because the reload replaces every table object.
                var idMesa = mesaSeleccionada?.Id;
                await CargarMesasDelPiso();
                // Points the selection at the reloaded object, or null if the table is no longer
                // in the list.
                mesaSeleccionada = mesasDelPiso.FirstOrDefault(m => m.Id == idMesa);
                StateHasChanged();
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Success,
                    Summary = L.T("disenadorMesas.mesaActualizada"),
                    Detail = L.T("disenadorMesas.cambiosGuardados")
                });
            }
        }
        catch (Exception)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("disenadorMesas.errorActualizarMesa")
            });
        }
    }

    private async Task EliminarMesaSeleccionada()
    {
        if (mesaSeleccionada == null) return;

        var confirm = await DialogService.Confirm(
            $"{L.T("disenadorMesas.confirmarEliminarMesa")} '{mesaSeleccionada.Numero}'?",
            L.T("disenadorMesas.eliminarMesa"),
            new ConfirmOptions
            {
                CancelButtonText = L.T("common.cancelar"),
                OkButtonText = L.T("botones.eliminar")
            });

        if (confirm == true)
        {
            try
            {
                var mesaId = mesaSeleccionada.Id.ToString(System.Globalization.CultureInfo.InvariantCulture);
                var deleted = await DataService.DeleteAsync($"api/mesas/{mesaId}");
                if (deleted)
                {
                    // Cleared before the reload so the deleted table cannot stay selected.
                    mesaSeleccionada = null;
                    await CargarMesasDelPiso();
                    StateHasChanged();
                    NotificationService.Notify(new NotificationMessage
                    {
                        Severity = NotificationSeverity.Info,
                        Summary = L.T("disenadorMesas.mesaEliminada"),
                        Detail = L.T("disenadorMesas.mesaEliminada")
                    });
                }
            }
            catch (Exception)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("common.error"),
                    Detail = L.T("disenadorMesas.errorEliminarMesa")
                });
            }
        }
    }

    /// <summary>
    /// True while GuardarTodo runs; the finally block resets it even after a failure.
    /// </summary>
    private bool isSaving = false;

    private async Task GuardarTodo()
    {
        try
        {
            isSaving = true;
            // Renders once with isSaving set before the first await.
            StateHasChanged();

            // Guardar piso (ancho, alto, color)
            if (pisoSeleccionado != null)
            {
                var pisoDto = new MesaPisoUpdateDto
                {
                    Nombre = pisoSeleccionado.Nombre,
                    Ancho = pisoSeleccionado.Ancho,
                    Alto = pisoSeleccionado.Alto,
                    Color = pisoSeleccionado.Color
                };
                var pisoId = pisoSeleccionado.Id.ToString(System.Globalization.CultureInfo.InvariantCulture);
                var pisoResponse = await DataService.PutAsync<ApiResponse<MesaPisoDto>>($"api/mesas/pisos/{pisoId}", pisoDto);
                // The floor must save before the tables are sent; a failure jumps to the catch and
                // shows the server's Error text.
                if (pisoResponse?.Success != true) throw new InvalidOperationException(pisoResponse?.Error);
            }

            // Guardar todas las mesas del piso (usando endpoint batch)
            if (mesasDelPiso != null && mesasDelPiso.Any())
            {
                // Every table of the floor goes in one list with its Id and position, so edits not
                // yet saved one by one are stored together.
                var mesasDto = mesasDelPiso.Select(m => new MesaUpdateDto
                {
                    Id = m.Id,
                    Numero = m.Numero,
                    PosicionX = m.PosicionX,
                    PosicionY = m.PosicionY,
                    Ancho = m.Ancho,
                    Alto = m.Alto,
                    Forma = m.Forma,
                    Capacidad = m.Capacidad,
                    Rotacion = m.Rotacion,
                    Color = m.Color,
                    IdArticuloReserva = m.IdArticuloReserva
                }).ToList();

                var batchResponse = await DataService.PutAsync<ApiResponse>("api/mesas/batch", mesasDto);
                // Thrown without a message, so the error shown uses the exception's default text.
                if (batchResponse?.Success != true) throw new InvalidOperationException();
            }

            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Success,
                Summary = L.T("disenadorMesas.guardado"),
                Detail = L.T("disenadorMesas.todoGuardado")
            });
        }
        catch (Exception ex)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("disenadorMesas.errorGuardar") + ": " + ex.Message
            });
        }
        finally
        {
            isSaving = false;
            // Renders again with isSaving false after success or failure.
            StateHasChanged();
        }
    }

    private string GetMesaClase(MesaDto mesa)
    {
        // CSS class taken from the shape, "rectangular" when none is set.
        return $"mesa-{mesa.Forma ?? "rectangular"}";
    }

    private string GetMesaEstilo(MesaDto mesa)
    {
        // Inline style in pixels with the same 80 by 60 default size as the drag code; a color
        // applies to background and border, and a rotation only when it is non-zero.
        var estilo = $"left: {mesa.PosicionX ?? 0}px; top: {mesa.PosicionY ?? 0}px; ";
        estilo += $"width: {mesa.Ancho ?? 80}px; height: {mesa.Alto ?? 60}px; ";
        if (!string.IsNullOrEmpty(mesa.Color))
            estilo += $"background-color: {mesa.Color}; border-color: {mesa.Color}; ";
        if (mesa.Rotacion.HasValue && mesa.Rotacion.Value != 0)
            estilo += $"transform: rotate({mesa.Rotacion}deg); ";
        return estilo;
    }

    // ==================== DTOs ====================

    public class MesaPisoDto
    {
        /// <summary>
        /// Decimal key, formatted with the invariant culture wherever it goes into a URL.
        /// </summary>
        public decimal Id { get; set; }
        public string? Nombre { get; set; }
        public int? Ancho { get; set; }
        public int? Alto { get; set; }
        public string? Color { get; set; }
        public bool Baja { get; set; }
    }

    public class MesaPisoCreateDto
    {
        /// <summary>
        /// Never null; AgregarPiso only posts a non-empty name.
        /// </summary>
        public string Nombre { get; set; } = "";
        public int? Ancho { get; set; }
        public int? Alto { get; set; }
        public string? Color { get; set; }
    }

    public class MesaPisoUpdateDto
    {
        public string? Nombre { get; set; }
        public int? Ancho { get; set; }
        public int? Alto { get; set; }
        public string? Color { get; set; }
    }

    public class MesaDto
    {
        /// <summary>
        /// Used to find a table again after reloads and to build its update URL.
        /// </summary>
        public decimal Id { get; set; }
        public string? Numero { get; set; }
        public decimal? IdPiso { get; set; }
        public int? PosicionX { get; set; }
        public int? PosicionY { get; set; }
        public int? Ancho { get; set; }
        public int? Alto { get; set; }
        public string? Forma { get; set; }
        public int? Capacidad { get; set; }
        public int? Rotacion { get; set; }
        public string? Color { get; set; }
        public bool? Baja { get; set; }
        /// <summary>
        /// Article linked to the table, sent by AplicarCambiosMesa and GuardarTodo; MesaCreateDto
        /// has no such field, so a new table starts without one.
        /// </summary>
        public long? IdArticuloReserva { get; set; }
    }

    public class MesaCreateDto
    {
        /// <summary>
        /// Fields sent when a table is created; Numero follows the "M" plus counter pattern from
        /// CrearNuevaMesaEnPosicion.
        /// </summary>
        public string? Numero { get; set; }
        public decimal? IdPiso { get; set; }
        public int? PosicionX { get; set; }
        public int? PosicionY { get; set; }
        public int? Ancho { get; set; }
        public int? Alto { get; set; }
        public string? Forma { get; set; }
        public int? Capacidad { get; set; }
        public int? Rotacion { get; set; }
        public string? Color { get; set; }
    }

    public class MesaUpdateDto
    {
        /// <summary>
        /// Only the batch save in GuardarTodo fills Id; single-table PUTs carry the Id in the URL
        /// instead.
        /// </summary>
        public decimal? Id { get; set; }
        public string? Numero { get; set; }
        public decimal? IdPiso { get; set; }
        public int? PosicionX { get; set; }
        public int? PosicionY { get; set; }
        public int? Ancho { get; set; }
        public int? Alto { get; set; }
        public string? Forma { get; set; }
        public int? Capacidad { get; set; }
        public int? Rotacion { get; set; }
        public string? Color { get; set; }
        public long? IdArticuloReserva { get; set; }
    }
}
