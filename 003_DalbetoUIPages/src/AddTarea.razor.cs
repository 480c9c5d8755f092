/*
 * Builds a Radzen form in code that creates a task record inside a dialog. On initialization it
 * loads localized text, fetches the operator and priority lists in parallel, and then seeds the
 * form model with the current local date and time and the first entry of the state list. Each
 * input writes straight into the shared tarea model through its ValueChanged callback, and the
 * error alert reads errorVisible at render time. Submitting copies the model into a
 * TareaCreateDto, posts it, and closes the dialog with the model as its result. A failed post
 * shows the alert instead, and Cancel closes the dialog with no result.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using Dalbeto.Shared.Models.DTOs;

namespace Dalbeto.UI.Pages;

/// <summary>
/// The layout comes from the overridden BuildRenderTree method, not from markup, so any change to
/// the form's fields or buttons is made there.
/// </summary>
public class AddTarea : ComponentBase
{
    [Inject]
    private Dalbeto.UI.Services.ILocalizationService L { get; set; } = default!;

    [Inject]
    private NotificationService NotificationService { get; set; } = default!;

    [Inject]
    private DialogService DialogService { get; set; } = default!;

    [Inject]
    private Dalbeto.UI.Services.IDataService DataService { get; set; } = default!;

    /// <summary>
    /// Starts empty, so the dropdowns have no options until the fetch completes. It stays empty if
    /// the fetch fails.
    /// </summary>
    private List<OperadorDto> operadores = new();
    private List<PrioridadDto> prioridades = new();
    /// <summary>
    /// Fixed, untranslated state values. The Estado dropdown binds the string itself, so the chosen
    /// entry is sent verbatim in the DTO. The default set during initialization matches the first
    /// entry.
    /// </summary>
    private List<string> estados = new() { "Pendiente", "En Progreso", "Completada", "Cancelada" };

    /// <summary>
    /// One mutable model shared by every input callback and read by FormSubmit. OnInitializedAsync
    /// replaces it once after a successful load. The bindings read the field at render time, so
    /// they follow the replacement.
    /// </summary>
    private TareaFormModel tarea = new();
    /// <summary>
    /// Controls whether the danger alert is visible. It is cleared at the start of each submit and
    /// set only when the submit throws.
    /// </summary>
    private bool errorVisible;

    /// <summary>
    /// Every property is nullable, so an input the user never touches leaves its field null. That
    /// null is copied unchanged into the DTO.
    /// </summary>
    public class TareaFormModel
    {
        public DateTime? Fecha { get; set; }
        public long? IdOperador { get; set; }
        public long? IdOperadorPara { get; set; }
        public string? Nota { get; set; }
        public long? Prioridad { get; set; }
        public string? Estado { get; set; }
        public DateTime? FechaFin { get; set; }
    }

    /// <summary>
    /// Each frame uses a literal sequence number that Blazor's diffing uses to match frames between
    /// renders. The numbers must stay constant for each call site and unique within this method, so
    /// a new element needs a number of its own.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenColumn>(0);
        builder.AddAttribute(1, "SizeMD", (int?)12);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<RadzenAlert>(3);
            content.AddAttribute(4, "Shade", Shade.Lighter);
            content.AddAttribute(5, "Variant", Variant.Flat);
            content.AddAttribute(6, "Size", AlertSize.Small);
            content.AddAttribute(7, "AlertStyle", AlertStyle.Danger);
            // Read during rendering, so a change to errorVisible appears on the rerender that
            // follows the submit callback.
            content.AddAttribute(8, "Visible", errorVisible);
            content.AddAttribute(9, "ChildContent", (RenderFragment)(alert =>
            {
                alert.AddContent(10, L.T("tareas.errorGuardar"));
            }));
            content.CloseComponent();

            content.OpenComponent<RadzenTemplateForm<TareaFormModel>>(11);
            content.AddAttribute(12, "Data", tarea);
            content.AddAttribute(13, "Visible", tarea != null);
            // The callback is created against this component, so the component rerenders once
            // FormSubmit finishes. That rerender is what shows or hides the alert.
            content.AddAttribute(14, "Submit", EventCallback.Factory.Create<TareaFormModel>(this, FormSubmit));
            // The EditContext handed to ChildContent is not used. Each field binds directly to the
            // tarea field instead.
            content.AddAttribute(15, "ChildContent", (RenderFragment<EditContext>)(context => form =>
            {
                // Fecha
                form.OpenComponent<RadzenRow>(16);
                form.AddAttribute(17, "style", "margin-bottom: 1rem");
                form.AddAttribute(18, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenComponent<RadzenColumn>(19);
                    row.AddAttribute(20, "SizeMD", (int?)4);
                    row.AddAttribute(21, "ChildContent", (RenderFragment)(column =>
                    {
                        column.OpenComponent<RadzenLabel>(22);
                        column.AddAttribute(23, "Text", L.T("formularios.fecha"));
                        // The Component value matches the date picker's Name "fecha", which ties
                        // the label to that input.
                        column.AddAttribute(24, "Component", "fecha");
                        column.AddAttribute(25, "style", "width: 100%");
                        column.CloseComponent();
                    }));
                    row.CloseComponent();
                    row.OpenComponent<RadzenColumn>(26);
                    row.AddAttribute(27, "SizeMD", (int?)8);
                    row.AddAttribute(28, "ChildContent", (RenderFragment)(column =>
                    {
                        column.OpenComponent<RadzenDatePicker<DateTime?>>(29);
                        column.AddAttribute(30, "style", "display: block; width: 100%");
                        column.AddAttribute(31, "Name", "fecha");
                        column.AddAttribute(32, "DateFormat", "dd/MM/yyyy");
                        column.AddAttribute(33, "Value", tarea.Fecha);
                        // Value, ValueChanged and ValueExpression together form one two-way
                        // binding, and all three must point at the same model property.
                        // ValueExpression names that property to the form's edit context.
                        column.AddAttribute(34, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => tarea.Fecha = value));
                        column.AddAttribute(35, "ValueExpression", (Expression<Func<DateTime?>>)(() => tarea.Fecha));
                        column.CloseComponent();
                    }));
                    row.CloseComponent();
                }));
                form.CloseComponent();

                // Operador
                form.OpenComponent<RadzenRow>(36);
                form.AddAttribute(37, "style", "margin-bottom: 1rem");
                form.AddAttribute(38, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenComponent<RadzenColumn>(39);
                    row.AddAttribute(40, "SizeMD", (int?)4);
                    row.AddAttribute(41, "ChildContent", (RenderFragment)(column =>
                    {
                        column.OpenComponent<RadzenLabel>(42);
                        column.AddAttribute(43, "Text", L.T("tareas.operador"));
                        column.AddAttribute(44, "Component", "operador");
                        column.AddAttribute(45, "style", "width: 100%");
                        column.CloseComponent();
                    }));
                    row.CloseComponent();
                    row.OpenComponent<RadzenColumn>(46);
                    row.AddAttribute(47, "SizeMD", (int?)8);
                    row.AddAttribute(48, "ChildContent", (RenderFragment)(column =>
                    {
                        column.OpenComponent<RadzenDropDown<long?>>(49);
                        // Both operator dropdowns share this list. The Id of the chosen item
                        // becomes the long? stored in the model, and Nombre is the text shown.
                        column.AddAttribute(50, "Data", (System.Collections.IEnumerable)operadores);
                        column.AddAttribute(51, "ValueProperty", "Id");
                        column.AddAttribute(52, "TextProperty", "Nombre");
                        column.AddAttribute(53, "Style", "width: 100%;");
                        column.AddAttribute(54, "Placeholder", L.T("tareas.seleccionarOperador"));
                        column.AddAttribute(55, "Value", tarea.IdOperador);
                        column.AddAttribute(56, "ValueChanged", EventCallback.Factory.Create<long?>(this, value => tarea.IdOperador = value));
                        column.AddAttribute(57, "ValueExpression", (Expression<Func<long?>>)(() => tarea.IdOperador));
                        column.CloseComponent();
                    }));
                    row.CloseComponent();
                }));
                form.CloseComponent();

                // Operador para
                form.OpenComponent<RadzenRow>(58);
                form.AddAttribute(59, "style", "margin-bottom: 1rem");
                form.AddAttribute(60, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenComponent<RadzenColumn>(61);
                    row.AddAttribute(62, "SizeMD", (int?)4);
                    row.AddAttribute(63, "ChildContent", (RenderFragment)(column =>
                    {
                        column.OpenComponent<RadzenLabel>(64);
                        column.AddAttribute(65, "Text", L.T("tareas.para"));
                        column.AddAttribute(66, "Component", "operadorPara");
                        column.AddAttribute(67, "style", "width: 100%");
                        column.CloseComponent();
                    }));
                    row.CloseComponent();
                    row.OpenComponent<RadzenColumn>(68);
                    row.AddAttribute(69, "SizeMD", (int?)8);
                    row.AddAttribute(70, "ChildContent", (RenderFragment)(column =>
                    {
                        column.OpenComponent<RadzenDropDown<long?>>(71);
                        // This uses the same source as the first operator dropdown, so the same
                        // operator can be picked for both fields. Nothing here compares the two
                        // values.
                        column.AddAttribute(72, "Data", (System.Collections.IEnumerable)operadores);
                        column.AddAttribute(73, "ValueProperty", "Id");
                        column.AddAttribute(74, "TextProperty", "Nombre");
                        column.AddAttribute(75, "Style", "width: 100%;");
                        column.AddAttribute(76, "Placeholder", L.T("tareas.seleccionarOperador"));
                        column.AddAttribute(77, "Value", tarea.IdOperadorPara);
                        column.AddAttribute(78, "ValueChanged", EventCallback.Factory.Create<long?>(this, value => tarea.IdOperadorPara = value));
                        column.AddAttribute(79, "ValueExpression", (Expression<Func<long?>>)(() => tarea.IdOperadorPara));
                        column.CloseComponent();
                    }));
                    row.CloseComponent();
                }));
                form.CloseComponent();

                // Prioridad
                form.OpenComponent<RadzenRow>(80);
                form.AddAttribute(81, "style", "margin-bottom: 1rem");
                form.AddAttribute(82, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenComponent<RadzenColumn>(83);
                    row.AddAttribute(84, "SizeMD", (int?)4);
                    row.AddAttribute(85, "ChildContent", (RenderFragment)(column =>
                    {
                        column.OpenComponent<RadzenLabel>(86);
                        column.AddAttribute(87, "Text", L.T("tareas.prioridad"));
                        column.AddAttribute(88, "Component", "prioridad");
                        column.AddAttribute(89, "style", "width: 100%");
                        column.CloseComponent();
                    }));
                    row.CloseComponent();
                    row.OpenComponent<RadzenColumn>(90);
                    row.AddAttribute(91, "SizeMD", (int?)8);
                    row.AddAttribute(92, "ChildContent", (RenderFragment)(column =>
                    {
                        column.OpenComponent<RadzenDropDown<long?>>(93);
                        column.AddAttribute(94, "Data", (System.Collections.IEnumerable)prioridades);
                        column.AddAttribute(95, "ValueProperty", "Id");
                        // Each priority is shown by its Prioridad property, but its Id is what
                        // goes into tarea.Prioridad. The model field therefore holds an id, not
                        // the label.
                        column.AddAttribute(96, "TextProperty", "Prioridad");
                        column.AddAttribute(97, "Style", "width: 100%;");
                        column.AddAttribute(98, "Placeholder", L.T("tareas.seleccionarPrioridad"));
                        column.AddAttribute(99, "Value", tarea.Prioridad);
                        column.AddAttribute(100, "ValueChanged", EventCallback.Factory.Create<long?>(this, value => tarea.Prioridad = value));
                        column.AddAttribute(101, "ValueExpression", (Expression<Func<long?>>)(() => tarea.Prioridad));
                        column.CloseComponent();
                    }));
                    row.CloseComponent();
                }));
                form.CloseComponent();

                // Estado
                form.OpenComponent<RadzenRow>(102);
                form.AddAttribute(103, "style", "margin-bottom: 1rem");
                form.AddAttribute(104, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenComponent<RadzenColumn>(105);
                    row.AddAttribute(106, "SizeMD", (int?)4);
                    row.AddAttribute(107, "ChildContent", (RenderFragment)(column =>
                    {
                        column.OpenComponent<RadzenLabel>(108);
                        column.AddAttribute(109, "Text", L.T("tareas.estado"));
                        column.AddAttribute(110, "Component", "estado");
                        column.AddAttribute(111, "style", "width: 100%");
                        column.CloseComponent();
                    }));
                    row.CloseComponent();
                    row.OpenComponent<RadzenColumn>(112);
                    row.AddAttribute(113, "SizeMD", (int?)8);
                    row.AddAttribute(114, "ChildContent", (RenderFragment)(column =>
                    {
                        // No ValueProperty or TextProperty is set because the items are plain
                        // strings, so each item is both displayed and stored as is.
                        column.OpenComponent<RadzenDropDown<string>>(115);
                        column.AddAttribute(116, "Data", (System.Collections.IEnumerable)estados);
                        column.AddAttribute(117, "Style", "width: 100%;");
                        column.AddAttribute(118, "Value", tarea.Estado);
                        column.AddAttribute(119, "ValueChanged", EventCallback.Factory.Create<string>(this, value => tarea.Estado = value));
                        // The null-forgiving operator only satisfies the Expression<Func<string>>
                        // type. The model property can still be null.
                        column.AddAttribute(120, "ValueExpression", (Expression<Func<string>>)(() => tarea.Estado!));
                        column.CloseComponent();
                    }));
                    row.CloseComponent();
                }));
                form.CloseComponent();

                // Nota
                form.OpenComponent<RadzenRow>(121);
                form.AddAttribute(122, "style", "margin-bottom: 1rem");
                form.AddAttribute(123, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenComponent<RadzenColumn>(124);
                    row.AddAttribute(125, "SizeMD", (int?)4);
                    row.AddAttribute(126, "ChildContent", (RenderFragment)(column =>
                    {
                        column.OpenComponent<RadzenLabel>(127);
                        column.AddAttribute(128, "Text", L.T("tareas.nota"));
                        column.AddAttribute(129, "Component", "nota");
                        column.AddAttribute(130, "style", "width: 100%");
                        column.CloseComponent();
                    }));
                    row.CloseComponent();
                    row.OpenComponent<RadzenColumn>(131);
                    row.AddAttribute(132, "SizeMD", (int?)8);
                    row.AddAttribute(133, "ChildContent", (RenderFragment)(column =>
                    {
                        column.OpenComponent<RadzenTextArea>(134);
                        column.AddAttribute(135, "style", "display: block; width: 100%");
                        column.AddAttribute(136, "Name", "nota");
                        // Shows three visible lines. The text itself is not limited by this
                        // setting.
                        column.AddAttribute(137, "Rows", 3);
                        column.AddAttribute(138, "Value", tarea.Nota);
                        column.AddAttribute(139, "ValueChanged", EventCallback.Factory.Create<string>(this, value => tarea.Nota = value));
                        // As with Estado, the null-forgiving operator only fits the expression
                        // type. Nota stays null until the user types something.
                        column.AddAttribute(140, "ValueExpression", (Expression<Func<string>>)(() => tarea.Nota!));
                        column.CloseComponent();
                    }));
                    row.CloseComponent();
                }));
                form.CloseComponent();

                // Fecha fin
                form.OpenComponent<RadzenRow>(141);
                form.AddAttribute(142, "style", "margin-bottom: 1rem");
                form.AddAttribute(143, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenComponent<RadzenColumn>(144);
                    row.AddAttribute(145, "SizeMD", (int?)4);
                    row.AddAttribute(146, "ChildContent", (RenderFragment)(column =>
                    {
                        column.OpenComponent<RadzenLabel>(147);
                        column.AddAttribute(148, "Text", L.T("tareas.fechaFin"));
                        column.AddAttribute(149, "Component", "fechaFin");
                        column.AddAttribute(150, "style", "width: 100%");
                        column.CloseComponent();
                    }));
                    row.CloseComponent();
                    row.OpenComponent<RadzenColumn>(151);
                    row.AddAttribute(152, "SizeMD", (int?)8);
                    row.AddAttribute(153, "ChildContent", (RenderFragment)(column =>
                    {
                        column.OpenComponent<RadzenDatePicker<DateTime?>>(154);
                        column.AddAttribute(155, "style", "display: block; width: 100%");
                        column.AddAttribute(156, "Name", "fechaFin");
                        // Both pickers use the same day/month/year display format. The two dates
                        // are set independently, and the form applies no ordering between them.
                        column.AddAttribute(157, "DateFormat", "dd/MM/yyyy");
                        column.AddAttribute(158, "Value", tarea.FechaFin);
                        column.AddAttribute(159, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => tarea.FechaFin = value));
                        column.AddAttribute(160, "ValueExpression", (Expression<Func<DateTime?>>)(() => tarea.FechaFin));
                        column.CloseComponent();
                    }));
                    row.CloseComponent();
                }));
                form.CloseComponent();

                // Botones
                form.OpenComponent<RadzenStack>(161);
                form.AddAttribute(162, "Orientation", Orientation.Horizontal);
                form.AddAttribute(163, "AlignItems", AlignItems.Center);
                form.AddAttribute(164, "JustifyContent", JustifyContent.End);
                form.AddAttribute(165, "Gap", "0.5rem");
                form.AddAttribute(166, "ChildContent", (RenderFragment)(stack =>
                {
                    stack.OpenComponent<RadzenButton>(167);
                    stack.AddAttribute(168, "ButtonStyle", ButtonStyle.Primary);
                    // A Submit-type button triggers the form's Submit callback instead of a click
                    // handler, so saving goes through FormSubmit.
                    stack.AddAttribute(169, "ButtonType", ButtonType.Submit);
                    stack.AddAttribute(170, "Icon", "save");
                    stack.AddAttribute(171, "Text", L.T("botones.guardar"));
                    stack.AddAttribute(172, "Variant", Variant.Flat);
                    stack.CloseComponent();
                    stack.OpenComponent<RadzenButton>(173);
                    stack.AddAttribute(174, "ButtonStyle", ButtonStyle.Light);
                    stack.AddAttribute(175, "Text", L.T("common.cancelar"));
                    stack.AddAttribute(176, "Variant", Variant.Flat);
                    // Cancel is an ordinary button with a Click handler, so it bypasses form
                    // submission entirely.
                    stack.AddAttribute(177, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelButtonClick));
                    stack.CloseComponent();
                }));
                form.CloseComponent();
            }));
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        // This call sits outside the try block, so a failure here is not caught and propagates out
        // of initialization, unlike the data loading below.
        await L.InitializeAsync();

        try
        {
            // Cargar datos para los dropdowns
            var operadoresTask = DataService.GetAsync<List<OperadorDto>>("api/operadores");
            var prioridadesTask = DataService.GetAsync<List<PrioridadDto>>("api/prioridades");

            // If either task faults, WhenAll rethrows and control jumps to the catch. That skips
            // both list assignments and the default model, leaving empty lists and a model with no
            // date or state.
            await Task.WhenAll(operadoresTask, prioridadesTask);

            // Reading Result here does not block because both tasks have already completed. A null
            // response becomes an empty list, so each dropdown still receives a collection.
            operadores = operadoresTask.Result ?? new List<OperadorDto>();
            prioridades = prioridadesTask.Result ?? new List<PrioridadDto>();

            // Inicializar valores por defecto
            tarea = new TareaFormModel
            {
                Fecha = DateTime.Now,
                Estado = "Pendiente"
            };
        }
        catch (Exception)
        {
            // Error loading initial data - continue with empty data
        }
    }

    /// <summary>
    /// Wired to the template form's Submit. It takes no parameter although the callback is typed
    /// for TareaFormModel, and it reads the model from the field instead.
    /// </summary>
    private async Task FormSubmit()
    {
        try
        {
            // Hidden first, so a retry after an earlier failure starts with the alert off. The
            // change appears on the rerender after the handler returns.
            errorVisible = false;
            
            // A field-by-field copy of the form model. A field added to TareaFormModel needs a
            // matching line here, or its value is never sent.
            var createDto = new TareaCreateDto
            {
                Fecha = tarea.Fecha,
                IdOperador = tarea.IdOperador,
                IdOperadorPara = tarea.IdOperadorPara,
                Nota = tarea.Nota,
                Prioridad = tarea.Prioridad,
                Estado = tarea.Estado,
                FechaFin = tarea.FechaFin
            };

            // The response is requested as object and then discarded. Only whether the call throws
            // affects what happens next.
            await DataService.PostAsync<object>("api/tareas", createDto);
            
            // Reached only when the post did not throw. The dialog closes and passes the form
            // model as its result, unlike the cancel path.
            DialogService.Close(tarea);
        }
        catch (Exception)
        {
            // Any exception from the post lands here. The dialog stays open with the entered
            // values intact, so the user can submit again.
            errorVisible = true;
        }
    }

    /// <summary>
    /// Closes the dialog without a result value. The save path, by contrast, passes the model.
    /// </summary>
    private void CancelButtonClick(MouseEventArgs args)
    {
        DialogService.Close();
    }
}
