/*
 * Renders a Radzen form for creating or editing a single table reservation, loads clients and
 * tables from the API after the first render, and sends the result back through the dialog
 * service. While loading is pending only an error alert and a spinner are drawn; once
 * `_dataLoaded` is set, the form is built from the shared `reserva` model plus the separate
 * `duracionMinutos` field. On submit, the end time is derived from start plus duration and either
 * PUT or POSTed depending on `esEdicion`. Cancelling calls a DELETE endpoint, and every successful
 * path closes the dialog with a result object.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Text.Json;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages
{
    /// <summary>
    /// The parameters below are not in the route template, so they only get values when the
    /// component is rendered or opened with them, for example as dialog parameters.
    /// </summary>
    [Route("/edit-reserva")]
    public class EditReserva : ComponentBase
    {
        /// <summary>
        /// Form model bound by every input. It is replaced wholesale in OnAfterRenderAsync, so the
        /// inputs must not be rendered before `_dataLoaded` is true.
        /// </summary>
        private ReservaFormDto reserva = new();
        /// <summary>
        /// Filled from the API on first render and used both as the table dropdown source and to
        /// look up the displayed table number.
        /// </summary>
        private List<MesaSimpleDto> mesas = new();
        /// <summary>
        /// Client dropdown source. It falls back to an empty list when the API returns null.
        /// </summary>
        private List<ClienteSimpleDto> clientes = new();
        /// <summary>
        /// Text shown in the danger alert; only meaningful while `errorVisible` is true.
        /// </summary>
        private string mensajeError = "";
        private bool errorVisible = false;
        /// <summary>
        /// True when an existing reservation id was passed. It decides PUT versus POST, whether the
        /// status field is shown and whether the cancel button appears.
        /// </summary>
        private bool esEdicion = false;
        /// <summary>
        /// True only for a new reservation without a preselected table; otherwise the table is
        /// shown as read-only text from `nombreMesa`.
        /// </summary>
        private bool mostrarSelectorMesa = false;
        private string nombreMesa = "";
        /// <summary>
        /// Duration kept outside the model, because ReservaFormDto has no end time. It must match a
        /// `Minutos` value in `duraciones` to appear selected; the default of 60 maps to the
        /// one-hour entry.
        /// </summary>
        private int duracionMinutos = 60;
        /// <summary>
        /// Guards both the one-time load in OnAfterRenderAsync and the switch from spinner to form
        /// in BuildContent.
        /// </summary>
        private bool _dataLoaded = false;

        // ✅ PARÁMETROS
        [Parameter]
        public long id { get; set; }

        /// <summary>
        /// Table id chosen before opening; any value above zero skips the table selector for new
        /// reservations.
        /// </summary>
        [Parameter]
        public long id_mesa { get; set; }

        /// <summary>
        /// Optional start time for a new reservation; when null, the next full hour is used
        /// instead.
        /// </summary>
        [Parameter]
        public DateTime? fecha_inicial { get; set; }

        // ✅ VISTA
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, L.T("reservas.titulo"))));
            builder.CloseComponent();

            // Full-width column at the medium breakpoint that wraps the alert and either the form
            // or the spinner.
            builder.OpenComponent<RadzenColumn>(3);
            builder.AddComponentParameter(4, "SizeMD", (int?)12);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)BuildContent);
            builder.CloseComponent();
        }

        /// <summary>
        /// Sequence numbers 0 to 15 here are fixed per element so the renderer can diff the alert,
        /// form and spinner branches correctly across renders.
        /// </summary>
        private void BuildContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenAlert>(0);
            builder.AddComponentParameter(1, "Shade", Shade.Lighter);
            builder.AddComponentParameter(2, "Variant", Variant.Flat);
            builder.AddComponentParameter(3, "Size", AlertSize.Small);
            builder.AddComponentParameter(4, "AlertStyle", AlertStyle.Danger);
            // Visibility is driven by `errorVisible`, which FormSubmit resets at the start of each
            // attempt.
            builder.AddComponentParameter(5, "Visible", errorVisible);
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(alert => alert.AddContent(7, mensajeError)));
            builder.CloseComponent();

            // The form is built only after the data load, so the inputs never bind to the
            // placeholder model created at field initialisation.
            if (_dataLoaded)
            {
                builder.OpenComponent<RadzenTemplateForm<ReservaFormDto>>(8);
                builder.AddComponentParameter(9, "Data", reserva);
                // Passing `this` as the receiver makes Blazor re-render this component after
                // FormSubmit finishes, which is how error-state changes reach the screen without
                // an explicit StateHasChanged.
                builder.AddComponentParameter(10, "Submit", EventCallback.Factory.Create<ReservaFormDto>(this, FormSubmit));
                // The EditContext argument is ignored; the method group BuildFormFields is used
                // directly as the form's child fragment.
                builder.AddAttribute(11, "ChildContent", (RenderFragment<EditContext>)(context => BuildFormFields));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<RadzenProgressBarCircular>(12);
                builder.AddComponentParameter(13, "ShowValue", false);
                builder.AddComponentParameter(14, "Mode", ProgressBarMode.Indeterminate);
                builder.AddComponentParameter(15, "Size", ProgressBarCircularSize.Medium);
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Each row is added through AddFieldRow with its own region sequence (0 to 8), so the
        /// inner sequence numbers of every field fragment can restart at 0 without colliding. The
        /// button stack follows at 9 in the same builder.
        /// </summary>
        private void BuildFormFields(RenderTreeBuilder builder)
        {
            if (mostrarSelectorMesa)
            {
                // Editable table choice. Region 0 and region 1 are distinct, so switching between
                // selector and read-only text is treated as a different subtree rather than an
                // update.
                AddFieldRow(builder, 0, L.T("reservas.mesa"), "id_mesa", field =>
                {
                    field.OpenComponent<RadzenDropDown<long>>(0);
                    field.AddComponentParameter(1, "Data", mesas);
                    field.AddComponentParameter(2, "TextProperty", "Numero");
                    field.AddComponentParameter(3, "ValueProperty", "Id");
                    field.AddComponentParameter(4, "Style", "width: 100%");
                    field.AddComponentParameter(5, "Placeholder", L.T("reservas.seleccioneMesa"));
                    field.AddComponentParameter(6, "Value", reserva.IdMesa);
                    // Writes straight into the model. An unselected dropdown leaves IdMesa at 0,
                    // which FormSubmit rejects.
                    field.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<long>(this, value => reserva.IdMesa = value));
                    // ValueExpression identifies the bound model member for the form's
                    // EditContext; each input below repeats the same Value, ValueChanged and
                    // ValueExpression triple.
                    field.AddComponentParameter(8, "ValueExpression", (Expression<Func<long>>)(() => reserva.IdMesa));
                    field.CloseComponent();
                });
            }
            else
            {
                // Read-only table display; a null component name means the label gets no target
                // input.
                AddFieldRow(builder, 1, L.T("reservas.mesa"), null, field =>
                {
                    field.OpenComponent<RadzenText>(0);
                    field.AddComponentParameter(1, "Text", nombreMesa);
                    field.AddComponentParameter(2, "TextStyle", TextStyle.Body1);
                    field.AddComponentParameter(3, "Style", "font-weight: 600");
                    field.CloseComponent();
                });
            }

            AddFieldRow(builder, 2, L.T("reservas.fechaHora"), "fecha_inicio", field =>
            {
                // Start date and time in 24-hour format; the end time is never edited directly.
                field.OpenComponent<RadzenDatePicker<DateTime>>(0);
                field.AddComponentParameter(1, "ShowTime", true);
                field.AddComponentParameter(2, "DateFormat", "dd/MM/yyyy HH:mm");
                field.AddComponentParameter(3, "Style", "width: 200px; max-width: 100%");
                field.AddComponentParameter(4, "HourFormat", "24");
                field.AddComponentParameter(5, "Value", reserva.FechaInicio);
                field.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, value => reserva.FechaInicio = value));
                field.AddComponentParameter(7, "ValueExpression", (Expression<Func<DateTime>>)(() => reserva.FechaInicio));
                field.CloseComponent();
            });

            AddFieldRow(builder, 3, L.T("reservas.duracion"), "duracion", field =>
            {
                field.OpenComponent<RadzenDropDown<int>>(0);
                // Duration options come from `duraciones`, with Minutos as the bound value and
                // Texto as the shown label.
                field.AddComponentParameter(1, "Data", duraciones);
                field.AddComponentParameter(2, "TextProperty", "Texto");
                field.AddComponentParameter(3, "ValueProperty", "Minutos");
                field.AddComponentParameter(4, "Style", "width: 100%");
                field.AddComponentParameter(5, "Value", duracionMinutos);
                // Changes only `duracionMinutos`; the model's FechaInicio is untouched until
                // FormSubmit adds the minutes.
                field.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<int>(this, value => duracionMinutos = value));
                field.AddComponentParameter(7, "ValueExpression", (Expression<Func<int>>)(() => duracionMinutos));
                field.CloseComponent();
            });

            AddFieldRow(builder, 4, L.T("reservas.cantidadPersonas"), "cantidad_personas", field =>
            {
                field.OpenComponent<RadzenNumeric<int>>(0);
                // Restricts the party size to between 1 and 100 in the numeric input itself.
                field.AddComponentParameter(1, "Min", (decimal?)1m);
                field.AddComponentParameter(2, "Max", (decimal?)100m);
                field.AddComponentParameter(3, "Style", "width: 100%");
                field.AddComponentParameter(4, "Value", reserva.CantidadPersonas);
                field.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<int>(this, value => reserva.CantidadPersonas = value));
                field.AddComponentParameter(6, "ValueExpression", (Expression<Func<int>>)(() => reserva.CantidadPersonas));
                field.CloseComponent();
            });

            AddFieldRow(builder, 5, L.T("reservas.cliente"), "id_cliente", field =>
            {
                // Nullable value type so clearing the selection sets IdCliente to null, leaving
                // the reservation without a client.
                field.OpenComponent<RadzenDropDown<long?>>(0);
                field.AddComponentParameter(1, "Data", clientes);
                field.AddComponentParameter(2, "TextProperty", "Nombre");
                field.AddComponentParameter(3, "ValueProperty", "Id");
                field.AddComponentParameter(4, "Style", "width: 100%");
                field.AddComponentParameter(5, "AllowClear", true);
                // Case-insensitive filtering over the client names, set by TextProperty "Nombre".
                field.AddComponentParameter(6, "AllowFiltering", true);
                field.AddComponentParameter(7, "FilterCaseSensitivity", FilterCaseSensitivity.CaseInsensitive);
                field.AddComponentParameter(8, "Placeholder", L.T("reservas.opcionalBuscarCliente"));
                field.AddComponentParameter(9, "Value", reserva.IdCliente);
                field.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<long?>(this, value => reserva.IdCliente = value));
                field.AddComponentParameter(11, "ValueExpression", (Expression<Func<long?>>)(() => reserva.IdCliente));
                field.CloseComponent();
            });

            AddFieldRow(builder, 6, L.T("reservas.telefono"), "telefono", field =>
            {
                field.OpenComponent<RadzenTextBox>(0);
                field.AddComponentParameter(1, "Style", "width: 100%");
                field.AddComponentParameter(2, "Placeholder", L.T("reservas.telefonoContacto"));
                field.AddComponentParameter(3, "Value", reserva.Telefono);
                field.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string>(this, value => reserva.Telefono = value));
                field.AddComponentParameter(5, "ValueExpression", (Expression<Func<string?>>)(() => reserva.Telefono));
                field.CloseComponent();
            });

            // Status is editable only on existing reservations; a new reservation is posted
            // without any status value.
            if (esEdicion)
            {
                AddFieldRow(builder, 7, L.T("reservas.estado"), "estado", field =>
                {
                    field.OpenComponent<RadzenDropDown<string>>(0);
                    // Offers the fixed `estados` strings, whose "cancelada" value also controls
                    // the cancel button.
                    field.AddComponentParameter(1, "Data", estados);
                    field.AddComponentParameter(2, "Style", "width: 100%");
                    field.AddComponentParameter(3, "Value", reserva.Estado);
                    field.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string>(this, value => reserva.Estado = value));
                    field.AddComponentParameter(5, "ValueExpression", (Expression<Func<string>>)(() => reserva.Estado));
                    field.CloseComponent();
                });
            }

            AddFieldRow(builder, 8, L.T("reservas.notas"), "notas", field =>
            {
                field.OpenComponent<RadzenTextArea>(0);
                field.AddComponentParameter(1, "Style", "width: 100%; height: 80px");
                field.AddComponentParameter(2, "Placeholder", L.T("reservas.observacionesAdicionales"));
                field.AddComponentParameter(3, "Value", reserva.Notas);
                field.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string>(this, value => reserva.Notas = value));
                field.AddComponentParameter(5, "ValueExpression", (Expression<Func<string?>>)(() => reserva.Notas));
                field.CloseComponent();
            });

            // Action bar right-aligned below the fields: save always, cancel-reservation
            // conditionally, close always.
            builder.OpenComponent<RadzenStack>(9);
            builder.AddComponentParameter(10, "Orientation", Orientation.Horizontal);
            builder.AddComponentParameter(11, "AlignItems", AlignItems.Center);
            builder.AddComponentParameter(12, "JustifyContent", JustifyContent.End);
            builder.AddComponentParameter(13, "Gap", "0.5rem");
            builder.AddComponentParameter(14, "Style", "margin-top: 20px");
            builder.AddAttribute(15, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<RadzenButton>(0);
                stack.AddComponentParameter(1, "ButtonStyle", ButtonStyle.Primary);
                // Submit type, so clicking it goes through the form's Submit callback rather than
                // a Click handler.
                stack.AddComponentParameter(2, "ButtonType", ButtonType.Submit);
                stack.AddComponentParameter(3, "Icon", "save");
                stack.AddComponentParameter(4, "Text", L.T("botones.guardar"));
                stack.AddComponentParameter(5, "Variant", Variant.Flat);
                stack.AddComponentParameter(6, "Size", ButtonSize.Medium);
                stack.CloseComponent();

                // The cancel button is hidden for new reservations and for ones already in the
                // "cancelada" state.
                if (esEdicion && reserva.Estado != "cancelada")
                {
                    stack.OpenComponent<RadzenButton>(7);
                    stack.AddComponentParameter(8, "ButtonStyle", ButtonStyle.Danger);
                    stack.AddComponentParameter(9, "Icon", "event_busy");
                    stack.AddComponentParameter(10, "Text", L.T("reservas.cancelarReserva"));
                    stack.AddComponentParameter(11, "Variant", Variant.Flat);
                    stack.AddComponentParameter(12, "Size", ButtonSize.Medium);
                    stack.AddComponentParameter(13, "Style", "white-space: nowrap");
                    stack.AddComponentParameter(14, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelarReserva));
                    stack.CloseComponent();
                }

                stack.OpenComponent<RadzenButton>(15);
                stack.AddComponentParameter(16, "ButtonStyle", ButtonStyle.Light);
                stack.AddComponentParameter(17, "Icon", "close");
                stack.AddComponentParameter(18, "Text", L.T("botones.cerrar"));
                stack.AddComponentParameter(19, "Variant", Variant.Flat);
                stack.AddComponentParameter(20, "Size", ButtonSize.Medium);
                // Closes without saving; see CancelButtonClick for the dialog result.
                stack.AddComponentParameter(21, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelButtonClick));
                stack.CloseComponent();
            }));
            builder.CloseComponent();
        }

        // Fila con etiqueta a la izquierda y campo a la derecha
        private static void AddFieldRow(RenderTreeBuilder builder, int sequence, string label, string? component, RenderFragment field)
        {
            // The region scopes the sequence numbers below, letting every row use 0 to 5
            // internally no matter how many rows are added.
            builder.OpenRegion(sequence);
            builder.OpenComponent<RadzenRow>(0);
            builder.AddComponentParameter(1, "style", "margin-bottom: 1rem");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenColumn>(0);
                row.AddComponentParameter(1, "SizeMD", (int?)4);
                row.AddAttribute(2, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenLabel>(0);
                    column.AddComponentParameter(1, "Text", label);
                    // The label's Component parameter is set only when a name is given; the
                    // read-only table row passes null.
                    if (component != null)
                    {
                        column.AddComponentParameter(2, "Component", component);
                    }
                    column.CloseComponent();
                }));
                row.CloseComponent();

                row.OpenComponent<RadzenColumn>(3);
                row.AddComponentParameter(4, "SizeMD", (int?)8);
                // The caller's field fragment fills the wider 8-of-12 column next to the 4-of-12
                // label column.
                row.AddAttribute(5, "ChildContent", field);
                row.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        // ✅ CARGAR IDIOMA
        protected override async Task OnInitializedAsync()
        {
            await L.InitializeAsync();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Loading happens once after the first render, so that first render always shows the
            // spinner.
            if (firstRender && !_dataLoaded)
            {
                try
                {
                    // Clients and tables are fetched one after the other; tables must be loaded
                    // before the branches below look up the table number.
                    var clientesResponse = await DataService.GetAsync<List<ClienteSimpleDto>>("api/reservas/clientes");
                    clientes = clientesResponse ?? new List<ClienteSimpleDto>();

                    var mesasResponse = await DataService.GetAsync<List<MesaSimpleDto>>("api/reservas/mesas");
                    mesas = mesasResponse ?? new List<MesaSimpleDto>();

                    // An id above zero switches to edit mode and loads the stored reservation;
                    // zero or negative starts a new one.
                    if (id > 0)
                    {
                        esEdicion = true;
                        var response = await DataService.GetAsync<ApiResponse<ReservaDto>>($"api/reservas/{id}");
                        // When the response has no data, edit mode is already set but `reserva`
                        // keeps its earlier value and the form is still shown.
                        if (response?.Data != null)
                        {
                            var r = response.Data;
                            reserva = new ReservaFormDto
                            {
                                Id = r.Id,
                                IdMesa = r.IdMesa,
                                FechaInicio = r.FechaInicio,
                                IdCliente = r.IdCliente,
                                CantidadPersonas = r.CantidadPersonas,
                                Estado = r.Estado ?? "pendiente",
                                Telefono = r.Telefono,
                                Notas = r.Notas
                            };
                            // Duration is derived from the stored interval, truncated to whole
                            // minutes; for example 20:00 to 21:30 gives 90, which matches the "1
                            // hora 30 min" option.
                            duracionMinutos = (int)(r.FechaFin - r.FechaInicio).TotalMinutes;

                            // Obtener el número de la mesa
                            var mesa = mesas.FirstOrDefault(m => m.Id == r.IdMesa);
                            // Falls back to "Mesa " plus the id when the table is not in the
                            // loaded list or has no number.
                            nombreMesa = mesa?.Numero ?? $"Mesa {r.IdMesa}";
                        }
                    }
                    else
                    {
                        esEdicion = false;

                        // Inicializar nueva reserva
                        reserva = new ReservaFormDto
                        {
                            CantidadPersonas = 2,
                            Estado = "pendiente"
                        };

                        // A preselected table fixes IdMesa and hides the selector, so the user
                        // cannot change it in this dialog.
                        if (id_mesa > 0)
                        {
                            // Mesa ya seleccionada
                            reserva.IdMesa = id_mesa;
                            var mesa = mesas.FirstOrDefault(m => m.Id == id_mesa);
                            nombreMesa = mesa?.Numero ?? $"Mesa {id_mesa}";
                            mostrarSelectorMesa = false;
                        }
                        else
                        {
                            // No hay mesa seleccionada, mostrar selector
                            mostrarSelectorMesa = true;
                        }

                        // Establecer fecha
                        if (fecha_inicial.HasValue)
                        {
                            // A supplied start time is used as is; no rounding is applied.
                            reserva.FechaInicio = fecha_inicial.Value;
                        }
                        else
                        {
                            var now = DateTime.Now;
                            // Rounds up to the next full hour: at 14:37 this gives today at 15:00,
                            // and at 23:10 AddHours(24) gives midnight of the following day.
                            reserva.FechaInicio = now.Date.AddHours(now.Hour + 1);
                        }
                    }

                    _dataLoaded = true;
                    // Needed because OnAfterRenderAsync does not trigger a render on its own;
                    // without it the spinner would stay until some other event.
                    StateHasChanged();
                }
                catch (Exception ex)
                {
                    // On any load failure `_dataLoaded` stays false, so the spinner remains and
                    // only a notification is shown.
                    Console.WriteLine($"Error cargando datos: {ex.Message}");
                    NotificationService.Notify(new NotificationMessage
                    {
                        Summary = "Error",
                        Severity = NotificationSeverity.Error,
                        Detail = L.T("reservas.errorCargarDatos")
                    });
                }
            }
        }

        /// <summary>
        /// Validates the table and start time locally, builds an anonymous payload with the
        /// computed end time and sends it. On success it notifies and closes the dialog with the
        /// returned ReservaDto; on failure it only shows the alert and leaves the dialog open.
        /// </summary>
        private async Task FormSubmit()
        {
            // Clears the previous error first, so a successful retry does not keep showing an old
            // message.
            errorVisible = false;

            // A value of 0 means no table was picked, because the dropdown's default for `long` is
            // 0.
            if (reserva.IdMesa == 0)
            {
                mensajeError = L.T("reservas.debeSeleccionarMesa");
                errorVisible = true;
                return;
            }

            // Allows a five-minute grace period: with a 10:00 start, submitting at 10:04 passes
            // but 10:06 fails. The check applies in edit mode too.
            if (reserva.FechaInicio < DateTime.Now.AddMinutes(-5))
            {
                mensajeError = L.T("reservas.fechaNoPasado");
                errorVisible = true;
                return;
            }

            // End time is start plus the chosen duration: 20:00 with 90 gives 21:30, and 1440
            // gives the same time on the next day.
            var fechaFin = reserva.FechaInicio.AddMinutes(duracionMinutos);

            try
            {
                if (esEdicion)
                {
                    // The edit payload includes `estado`, unlike the create payload below; the
                    // camelCase member names become the JSON field names.
                    var dto = new
                    {
                        idMesa = reserva.IdMesa,
                        fechaInicio = reserva.FechaInicio,
                        fechaFin = fechaFin,
                        idCliente = reserva.IdCliente,
                        cantidadPersonas = reserva.CantidadPersonas,
                        estado = reserva.Estado,
                        telefono = reserva.Telefono,
                        notas = reserva.Notas
                    };

                    // Updates by the id held in the model, which was copied from the loaded
                    // reservation.
                    var result = await DataService.PutAsync<ApiResponse<ReservaDto>>($"api/reservas/{reserva.Id}", dto);
                    if (result?.Success == true)
                    {
                        NotificationService.Notify(new NotificationMessage
                        {
                            Severity = NotificationSeverity.Success,
                            Summary = L.T("reservas.reservaActualizada"),
                            Detail = L.T("reservas.reservaActualizadaDetalle")
                        });
                        // The dialog result is the server's updated ReservaDto, which may be null
                        // if the response had no data.
                        DialogService.Close(result.Data);
                    }
                    else
                    {
                        // Prefers the server's error text and falls back to the generic localized
                        // message; this also covers a null response.
                        mensajeError = result?.Error ?? L.T("reservas.errorGuardar");
                        errorVisible = true;
                    }
                }
                else
                {
                    // The create payload has no id or status, leaving the initial status to the
                    // server.
                    var dto = new
                    {
                        idMesa = reserva.IdMesa,
                        fechaInicio = reserva.FechaInicio,
                        fechaFin = fechaFin,
                        idCliente = reserva.IdCliente,
                        cantidadPersonas = reserva.CantidadPersonas,
                        telefono = reserva.Telefono,
                        notas = reserva.Notas
                    };

                    var result = await DataService.PostAsync<ApiResponse<ReservaDto>>("api/reservas", dto);
                    if (result?.Success == true)
                    {
                        NotificationService.Notify(new NotificationMessage
                        {
                            Severity = NotificationSeverity.Success,
                            Summary = L.T("reservas.reservaCreada"),
                            Detail = L.T("reservas.reservaCreadaDetalle")
                        });
                        // Returns the created ReservaDto to the opener as the dialog result.
                        DialogService.Close(result.Data);
                    }
                    else
                    {
                        mensajeError = result?.Error ?? L.T("reservas.errorGuardar");
                        errorVisible = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the call are shown with their message appended to the localized
                // save-error text.
                mensajeError = $"{L.T("reservas.errorGuardar")}: {ex.Message}";
                errorVisible = true;
            }
        }

        /// <summary>
        /// Asks for confirmation and then calls the DELETE endpoint for this reservation. On
        /// success it marks the local model as "cancelada" and closes the dialog with it.
        /// </summary>
        private async Task CancelarReserva()
        {
            var confirm = await DialogService.Confirm(
                L.T("reservas.confirmarCancelar"),
                L.T("reservas.cancelarReserva"),
                new ConfirmOptions
                {
                    OkButtonText = L.T("reservas.siCancelar"),
                    CancelButtonText = L.T("botones.no")
                });

            // Radzen's Confirm returns a nullable bool; comparing with true treats both "No" and
            // dismissing the dialog as a refusal.
            if (confirm == true)
            {
                try
                {
                    // DeleteAsync reports only success or failure as a bool, so no server error
                    // text is available in the failure branch.
                    var result = await DataService.DeleteAsync($"api/reservas/{reserva.Id}");
                    if (result)
                    {
                        NotificationService.Notify(new NotificationMessage
                        {
                            Severity = NotificationSeverity.Warning,
                            Summary = L.T("reservas.reservaCancelada"),
                            Detail = L.T("reservas.reservaCanceladaDetalle")
                        });
                        reserva.Estado = "cancelada";
                        // Unlike FormSubmit, the dialog result here is the ReservaFormDto itself,
                        // so callers receive a different type on cancellation.
                        DialogService.Close(reserva);
                    }
                    else
                    {
                        mensajeError = L.T("reservas.errorCancelar");
                        errorVisible = true;
                    }
                }
                catch (Exception ex)
                {
                    mensajeError = $"{L.T("reservas.errorCancelar")}: {ex.Message}";
                    errorVisible = true;
                }
            }
        }

        // Clase auxiliar para duraciones
        public class DuracionItem
        {
            /// <summary>
            /// Minutes value bound to `duracionMinutos`; Texto is only the label shown in the
            /// dropdown.
            /// </summary>
            public int Minutos { get; set; }
            public string Texto { get; set; } = "";
        }

        /// <summary>
        /// Fixed duration choices in minutes; 1440 is a full 24 hours from the start time, not the
        /// rest of the calendar day.
        /// </summary>
        private List<DuracionItem> duraciones = new()
        {
            new DuracionItem { Minutos = 30, Texto = "30 minutos" },
            new DuracionItem { Minutos = 60, Texto = "1 hora" },
            new DuracionItem { Minutos = 90, Texto = "1 hora 30 min" },
            new DuracionItem { Minutos = 120, Texto = "2 horas" },
            new DuracionItem { Minutos = 180, Texto = "3 horas" },
            new DuracionItem { Minutos = 240, Texto = "4 horas" },
            new DuracionItem { Minutos = 1440, Texto = "Todo el dia" }
        };

        private void CancelButtonClick()
        {
            // Closing with null lets the opener tell a dismissal apart from a saved or cancelled
            // reservation.
            DialogService.Close(null);
        }

        /// <summary>
        /// Status values offered in edit mode; "cancelada" is the same literal checked for the
        /// cancel button and set by CancelarReserva.
        /// </summary>
        private List<string> estados = new() { "pendiente", "confirmada", "completada", "cancelada" };

        // ✅ INYECCIONES
        [Inject]
        private ILocalizationService L { get; set; } = null!;

        [Inject]
        private NotificationService NotificationService { get; set; } = null!;

        /// <summary>
        /// Used both to close the hosting dialog with a result and to show the cancellation
        /// confirmation.
        /// </summary>
        [Inject]
        private DialogService DialogService { get; set; } = null!;

        [Inject]
        private IJSRuntime JSRuntime { get; set; } = null!;

        [Inject]
        private NavigationManager NavigationManager { get; set; } = null!;

        [Inject]
        private IDataService DataService { get; set; } = null!;

        #region DTOs

        /// <summary>
        /// Form-bound model with no end time; the end is computed from FechaInicio and
        /// `duracionMinutos` on submit. Estado defaults to "pendiente", matching the fallback used
        /// when loading.
        /// </summary>
        public class ReservaFormDto
        {
            public long Id { get; set; }
            public long IdMesa { get; set; }
            public DateTime FechaInicio { get; set; }
            public long? IdCliente { get; set; }
            public int CantidadPersonas { get; set; }
            public string Estado { get; set; } = "pendiente";
            public string? Telefono { get; set; }
            public string? Notas { get; set; }
        }

        /// <summary>
        /// Server-side reservation shape with explicit camelCase JSON names. FechaFin is read when
        /// loading to rebuild the duration.
        /// </summary>
        public class ReservaDto
        {
            [System.Text.Json.Serialization.JsonPropertyName("id")]
            public long Id { get; set; }
            [System.Text.Json.Serialization.JsonPropertyName("idMesa")]
            public long IdMesa { get; set; }
            [System.Text.Json.Serialization.JsonPropertyName("fechaInicio")]
            public DateTime FechaInicio { get; set; }
            [System.Text.Json.Serialization.JsonPropertyName("fechaFin")]
            public DateTime FechaFin { get; set; }
            [System.Text.Json.Serialization.JsonPropertyName("idCliente")]
            public long? IdCliente { get; set; }
            [System.Text.Json.Serialization.JsonPropertyName("cantidadPersonas")]
            public int CantidadPersonas { get; set; }
            [System.Text.Json.Serialization.JsonPropertyName("estado")]
            public string? Estado { get; set; }
            [System.Text.Json.Serialization.JsonPropertyName("telefono")]
            public string? Telefono { get; set; }
            [System.Text.Json.Serialization.JsonPropertyName("notas")]
            public string? Notas { get; set; }
            [System.Text.Json.Serialization.JsonPropertyName("numeroMesa")]
            public string? NumeroMesa { get; set; }
            [System.Text.Json.Serialization.JsonPropertyName("nombreCliente")]
            public string? NombreCliente { get; set; }
        }

        /// <summary>
        /// Response envelope: Success decides the outcome, Error is shown to the user on failure,
        /// and Data carries the reservation.
        /// </summary>
        public class ApiResponse<T>
        {
            [System.Text.Json.Serialization.JsonPropertyName("success")]
            public bool Success { get; set; }
            [System.Text.Json.Serialization.JsonPropertyName("error")]
            public string? Error { get; set; }
            [System.Text.Json.Serialization.JsonPropertyName("data")]
            public T? Data { get; set; }
        }

        /// <summary>
        /// Table entry for the dropdown and the label lookup: Id is the bound value and Numero is
        /// the shown text.
        /// </summary>
        public class MesaSimpleDto
        {
            [System.Text.Json.Serialization.JsonPropertyName("id")]
            public long Id { get; set; }
            [System.Text.Json.Serialization.JsonPropertyName("numero")]
            public string? Numero { get; set; }
        }

        /// <summary>
        /// Client entry for the optional client dropdown: Id is the bound value and Nombre is the
        /// shown and filtered text.
        /// </summary>
        public class ClienteSimpleDto
        {
            [System.Text.Json.Serialization.JsonPropertyName("id")]
            public long Id { get; set; }
            [System.Text.Json.Serialization.JsonPropertyName("nombre")]
            public string? Nombre { get; set; }
            [System.Text.Json.Serialization.JsonPropertyName("telefono")]
            public string? Telefono { get; set; }
        }

        #endregion
    }
}
