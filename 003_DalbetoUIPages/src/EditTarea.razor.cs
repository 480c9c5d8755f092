/*
 * Shows and saves an edit form for one task record, with the Blazor render tree built in code from
 * Radzen components. On initialization it fetches the operator list, the priority list and the
 * task with the given Id, then copies the task into a mutable form model held in the tarea field.
 * Small helpers return RenderFragments that lay out each labelled row and bind an input two-way to
 * that model through Value, ValueChanged and ValueExpression. Submitting sends the model as an
 * update DTO with a PUT and closes the dialog with the model; Cancel closes it with null; a failed
 * save shows an inline alert.
 */
using System;
using System.Collections;
using System.Linq.Expressions;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using Radzen;
using Radzen.Blazor;

using Dalbeto.UI.Services;
    using Dalbeto.Shared.Models.DTOs;
    using System.Collections.Generic;

namespace Dalbeto.UI.Pages
{
    public class EditTarea : ComponentBase
    {
        /// <summary>
        /// Used only to build the GET URL; the PUT uses tarea.Id, the Id copied from the loaded
        /// record.
        /// </summary>
        [Parameter]
        public long Id { get; set; }

        /// <summary>
        /// Sequence numbers restart at 0 inside each nested fragment because each lambda gets its
        /// own builder, but within one builder they must stay unique and fixed per call site so
        /// Blazor's diff can match frames between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenColumn>(0);
            builder.AddAttribute(1, "SizeMD", (int?)12);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<RadzenAlert>(0);
                content.AddAttribute(1, "Shade", Shade.Lighter);
                content.AddAttribute(2, "Variant", Variant.Flat);
                content.AddAttribute(3, "Size", AlertSize.Small);
                content.AddAttribute(4, "AlertStyle", AlertStyle.Danger);
                // Bound to errorVisible, so the alert appears on the re-render that follows a
                // failed FormSubmit and disappears once a later submit clears the flag.
                content.AddAttribute(5, "Visible", errorVisible);
                content.AddAttribute(6, "ChildContent", (RenderFragment)(alert => alert.AddContent(0, L.T("tareas.errorGuardar"))));
                content.CloseComponent();

                // Sequence numbers continue from 7 here because this form shares the content
                // builder with the alert above.
                content.OpenComponent<RadzenTemplateForm<TareaFormModel>>(7);
                content.AddAttribute(8, "Data", tarea);
                // Set to false when loading fails, because the catch in OnInitializedAsync sets
                // tarea to null.
                content.AddAttribute(9, "Visible", tarea != null);
                // The Func<Task> overload ignores the submitted model; FormSubmit reads the tarea
                // field directly.
                content.AddAttribute(10, "Submit", EventCallback.Factory.Create<TareaFormModel>(this, new Func<Task>(FormSubmit)));
                content.AddAttribute(11, "ChildContent", (RenderFragment<EditContext>)(context => form =>
                {
                    form.AddContent(0, FormRow(L.T("formularios.fecha"), "fecha",
                        DatePickerField("fecha", tarea.Fecha, value => tarea.Fecha = value, () => tarea.Fecha)));

                    // Both operator dropdowns draw on the same operadores list, store
                    // OperadorDto.Id and display Nombre.
                    form.AddContent(1, FormRow(L.T("tareas.operador"), "operador",
                        LongDropDownField(operadores, "Nombre", L.T("tareas.seleccionarOperador"),
                            tarea.IdOperador, value => tarea.IdOperador = value, () => tarea.IdOperador)));

                    form.AddContent(2, FormRow(L.T("tareas.para"), "operadorPara",
                        LongDropDownField(operadores, "Nombre", L.T("tareas.seleccionarOperador"),
                            tarea.IdOperadorPara, value => tarea.IdOperadorPara = value, () => tarea.IdOperadorPara)));

                    // Items are PrioridadDto; the selected Id is stored in tarea.Prioridad, while
                    // the Prioridad property supplies the visible text.
                    form.AddContent(3, FormRow(L.T("tareas.prioridad"), "prioridad",
                        LongDropDownField(prioridades, "Prioridad", L.T("tareas.seleccionarPrioridad"),
                            tarea.Prioridad, value => tarea.Prioridad = value, () => tarea.Prioridad)));

                    // Built inline instead of through LongDropDownField because the value is a
                    // string and the items are plain strings, so each item is both the value and
                    // the text and no Id or text property is needed.
                    form.AddContent(4, FormRow(L.T("tareas.estado"), "estado", estadoField =>
                    {
                        estadoField.OpenComponent<RadzenDropDown<string>>(0);
                        estadoField.AddAttribute(1, "Data", (IEnumerable)estados);
                        estadoField.AddAttribute(2, "Style", "width: 100%;");
                        estadoField.AddAttribute(3, "Value", tarea.Estado);
                        estadoField.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<string>(this, value => tarea.Estado = value));
                        estadoField.AddAttribute(5, "ValueExpression", (Expression<Func<string>>)(() => tarea.Estado));
                        estadoField.CloseComponent();
                    }));

                    form.AddContent(5, FormRow(L.T("tareas.nota"), "nota", notaField =>
                    {
                        notaField.OpenComponent<RadzenTextArea>(0);
                        notaField.AddAttribute(1, "style", "display: block; width: 100%");
                        notaField.AddAttribute(2, "Name", "nota");
                        notaField.AddAttribute(3, "Rows", 3);
                        notaField.AddAttribute(4, "Value", tarea.Nota);
                        notaField.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create<string>(this, value => tarea.Nota = value));
                        notaField.AddAttribute(6, "ValueExpression", (Expression<Func<string>>)(() => tarea.Nota));
                        notaField.CloseComponent();
                    }));

                    form.AddContent(6, FormRow(L.T("tareas.fechaFin"), "fechaFin",
                        DatePickerField("fechaFin", tarea.FechaFin, value => tarea.FechaFin = value, () => tarea.FechaFin)));

                    form.OpenComponent<RadzenStack>(7);
                    form.AddAttribute(8, "Orientation", Orientation.Horizontal);
                    form.AddAttribute(9, "AlignItems", AlignItems.Center);
                    form.AddAttribute(10, "JustifyContent", JustifyContent.End);
                    form.AddAttribute(11, "Gap", "0.5rem");
                    form.AddAttribute(12, "ChildContent", (RenderFragment)(buttons =>
                    {
                        buttons.OpenComponent<RadzenButton>(0);
                        buttons.AddAttribute(1, "ButtonStyle", ButtonStyle.Primary);
                        // This Submit-type button has no Click handler; it triggers the template
                        // form's Submit, which runs FormSubmit.
                        buttons.AddAttribute(2, "ButtonType", ButtonType.Submit);
                        buttons.AddAttribute(3, "Icon", "save");
                        buttons.AddAttribute(4, "Text", L.T("botones.guardar"));
                        buttons.AddAttribute(5, "Variant", Variant.Flat);
                        buttons.CloseComponent();

                        buttons.OpenComponent<RadzenButton>(6);
                        buttons.AddAttribute(7, "ButtonStyle", ButtonStyle.Light);
                        buttons.AddAttribute(8, "Text", L.T("common.cancelar"));
                        buttons.AddAttribute(9, "Variant", Variant.Flat);
                        // A plain button, not a submit button, so Cancel closes the dialog without
                        // sending the form.
                        buttons.AddAttribute(10, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelButtonClick));
                        buttons.CloseComponent();
                    }));
                    form.CloseComponent();
                }));
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Gives the label 4 of 12 columns and the field 8 on medium screens; component is passed
        /// as RadzenLabel's Component, which matches the Name given to the date pickers and the
        /// text area.
        /// </summary>
        private RenderFragment FormRow(string label, string component, RenderFragment field) => row =>
        {
            row.OpenComponent<RadzenRow>(0);
            row.AddAttribute(1, "style", "margin-bottom: 1rem");
            row.AddAttribute(2, "ChildContent", (RenderFragment)(columns =>
            {
                columns.OpenComponent<RadzenColumn>(0);
                columns.AddAttribute(1, "SizeMD", (int?)4);
                columns.AddAttribute(2, "ChildContent", (RenderFragment)(labelColumn =>
                {
                    labelColumn.OpenComponent<RadzenLabel>(0);
                    labelColumn.AddAttribute(1, "Text", label);
                    labelColumn.AddAttribute(2, "Component", component);
                    labelColumn.AddAttribute(3, "style", "width: 100%");
                    labelColumn.CloseComponent();
                }));
                columns.CloseComponent();

                // Numbered 3 to 5 because it shares the columns builder with the label column,
                // which used 0 to 2.
                columns.OpenComponent<RadzenColumn>(3);
                columns.AddAttribute(4, "SizeMD", (int?)8);
                columns.AddAttribute(5, "ChildContent", field);
                columns.CloseComponent();
            }));
            row.CloseComponent();
        };

        /// <summary>
        /// value is read when the fragment is created, and BuildRenderTree recreates the fragments
        /// on every render, so the picker always shows the model's current date; setValue writes
        /// the user's choice back to the model.
        /// </summary>
        private RenderFragment DatePickerField(string name, DateTime? value, Action<DateTime?> setValue, Expression<Func<DateTime?>> valueExpression) => picker =>
        {
            picker.OpenComponent<RadzenDatePicker<DateTime?>>(0);
            picker.AddAttribute(1, "style", "display: block; width: 100%");
            picker.AddAttribute(2, "Name", name);
            // Shows dates as two-digit day, two-digit month and four-digit year, separated by
            // slashes.
            picker.AddAttribute(3, "DateFormat", "dd/MM/yyyy");
            picker.AddAttribute(4, "Value", value);
            picker.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, setValue));
            picker.AddAttribute(6, "ValueExpression", valueExpression);
            picker.CloseComponent();
        };

        /// <summary>
        /// ValueProperty is fixed to Id, so every item in data needs an Id property holding the
        /// long? that is written through setValue; textProperty picks the property shown for each
        /// item.
        /// </summary>
        private RenderFragment LongDropDownField(IEnumerable data, string textProperty, string placeholder, long? value, Action<long?> setValue, Expression<Func<long?>> valueExpression) => dropDown =>
        {
            dropDown.OpenComponent<RadzenDropDown<long?>>(0);
            dropDown.AddAttribute(1, "Data", data);
            dropDown.AddAttribute(2, "ValueProperty", "Id");
            dropDown.AddAttribute(3, "TextProperty", textProperty);
            dropDown.AddAttribute(4, "Style", "width: 100%;");
            dropDown.AddAttribute(5, "Placeholder", placeholder);
            dropDown.AddAttribute(6, "Value", value);
            dropDown.AddAttribute(7, "ValueChanged", EventCallback.Factory.Create<long?>(this, setValue));
            dropDown.AddAttribute(8, "ValueExpression", valueExpression);
            dropDown.CloseComponent();
        };

        protected override async Task OnInitializedAsync()
        {
            // Awaited before the try block, so an exception from localization setup propagates and
            // is not turned into a notification.
            await L.InitializeAsync();
            try
            {
                // Started without await so the three requests overlap; only the task call returns
                // an ApiResponse wrapper, while the lists come back unwrapped.
                var operadoresTask = DataService.GetAsync<List<OperadorDto>>("api/operadores");
                var prioridadesTask = DataService.GetAsync<List<PrioridadDto>>("api/prioridades");
                var tareaTask = DataService.GetAsync<ApiResponse<TareaDto>>($"api/tareas/{Id}");
                
                // The three requests run at the same time. If any one throws, WhenAll rethrows,
                // none of the fields below are assigned, the lists keep their initial values,
                // and the catch hides the form.
                await Task.WhenAll(operadoresTask, prioridadesTask, tareaTask);
                
                // Result does not block here because WhenAll has already completed all three
                // tasks; a null response becomes an empty list so the dropdowns still get a
                // collection.
                operadores = operadoresTask.Result ?? new List<OperadorDto>();
                prioridades = prioridadesTask.Result ?? new List<PrioridadDto>();
                
                // If the response or its Data is null, tarea keeps its initial empty model with Id
                // 0, and the form stays visible with blank fields.
                var tareaData = tareaTask.Result?.Data;
                if (tareaData != null)
                {
                    // Edits made in the form change this model, not the fetched DTO.
                    tarea = new TareaFormModel
                    {
                        Id = tareaData.Id,
                        Fecha = tareaData.Fecha,
                        IdOperador = tareaData.IdOperador,
                        IdOperadorPara = tareaData.IdOperadorPara,
                        Nota = tareaData.Nota,
                        Prioridad = tareaData.Prioridad,
                        Estado = tareaData.Estado,
                        FechaFin = tareaData.FechaFin
                    };
                }
            }
            catch (Exception ex)
            {
                // The null-forgiving operator suppresses the nullable warning; the null value is
                // what sets the form's Visible to false.
                tarea = null!;
                NotificationService.Notify(NotificationSeverity.Error, ex.Message);
            }
        }

        /// <summary>
        /// Any exception from building the DTO or from the PUT is caught and only shows the alert;
        /// the dialog then stays open so the user can retry.
        /// </summary>
        async Task FormSubmit()
        {
            try
            {
                // Cleared first so a retry after a failed save hides the previous error.
                errorVisible = false;
                
                var updateDto = new TareaUpdateDto
                {
                    Id = tarea.Id,
                    Fecha = tarea.Fecha,
                    IdOperador = tarea.IdOperador,
                    IdOperadorPara = tarea.IdOperadorPara,
                    Nota = tarea.Nota,
                    Prioridad = tarea.Prioridad,
                    Estado = tarea.Estado,
                    FechaFin = tarea.FechaFin
                };
                
                // The response body is discarded; only whether PutAsync throws decides the
                // outcome.
                await DataService.PutAsync<object>($"api/tareas/{tarea.Id}", updateDto);
                // Passes the edited model to whoever opened the dialog; reached only when the PUT
                // did not throw.
                DialogService.Close(tarea);
            }
            catch (Exception)
            {
                errorVisible = true;
            }
        }

        private void CancelButtonClick(MouseEventArgs args)
        {
            // Closing with null lets the opener tell a cancel apart from a save, which closes with
            // the model.
            DialogService.Close(null);
        }

        /// <summary>
        /// Supplies every visible text through T(key); it must be initialized before those keys are
        /// read, which OnInitializedAsync does first.
        /// </summary>
        [Inject]
        private Dalbeto.UI.Services.ILocalizationService L { get; set; } = default!;

        [Inject]
        private NotificationService NotificationService { get; set; } = default!;
        [Inject]
        private DialogService DialogService { get; set; } = default!;
        [Inject]
        private IDataService DataService { get; set; } = default!;

        /// <summary>
        /// Start out empty so the dropdowns have data to bind to on the first render, before the
        /// requests finish.
        /// </summary>
        private List<OperadorDto> operadores = new();
        private List<PrioridadDto> prioridades = new();
        /// <summary>
        /// Fixed option list; the chosen string is stored in Estado exactly as written and sent
        /// as-is in the update.
        /// </summary>
        private List<string> estados = new() { "Pendiente", "En Progreso", "Completada", "Cancelada" };

        private bool errorVisible;

        /// <summary>
        /// Every field except Id is nullable, so an unselected dropdown, an empty date or empty
        /// text is held as null.
        /// </summary>
        public class TareaFormModel
        {
            public long Id { get; set; }
            public DateTime? Fecha { get; set; }
            public long? IdOperador { get; set; }
            public long? IdOperadorPara { get; set; }
            public string? Nota { get; set; }
            public long? Prioridad { get; set; }
            public string? Estado { get; set; }
            public DateTime? FechaFin { get; set; }
        }
        /// <summary>
        /// Starts as a non-null empty model because Blazor can render after the first await in
        /// OnInitializedAsync, and the form fragments read tarea's properties on every render.
        /// </summary>
        private TareaFormModel tarea = new();
    }
}
