/*
 * Shows a Blazor dialog for editing a subscription's plan, end date and note, using Radzen
 * components built by hand in BuildRenderTree. OnInitializedAsync copies the incoming parameters
 * into private fields and then loads the plan list for the dropdown. Each input writes its own
 * field back through a ValueChanged callback, so the fields always hold the edited values. Save
 * closes the dialog through DialogService with an EditarSuscripcionDto built from those fields.
 * Cancel closes it with null, which lets the caller tell the two outcomes apart.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages;

public class EditarSuscripcionDialog : ComponentBase
{
    /// <summary>
    /// The rules are scoped under .suscripcion-dialog, so they only reach the wrapper div rendered
    /// below. They keep the date picker's input and trigger on one flexible row, and float its
    /// popup just under the input with a high z-index so it sits above the dialog content.
    /// </summary>
    private const string Estilos = """
        <style>
            .suscripcion-dialog .rz-datepicker {
                position: relative !important;
                display: flex !important;
                max-width: 200px !important;
                box-sizing: border-box !important;
            }

            .suscripcion-dialog .rz-datepicker .rz-inputtext {
                flex: 1 !important;
                min-width: 0 !important;
                width: auto !important;
            }

            .suscripcion-dialog .rz-datepicker .rz-datepicker-trigger {
                flex-shrink: 0 !important;
            }

            .suscripcion-dialog .rz-datepicker-popup-container {
                position: absolute !important;
                top: 100% !important;
                left: 0 !important;
                z-index: 9999 !important;
                max-width: 280px !important;
            }
        </style>
        """;

    [Inject] private ILocalizationService L { get; set; } = null!;
    [Inject] private NotificationService NotificationService { get; set; } = null!;
    [Inject] private DialogService DialogService { get; set; } = null!;
    [Inject] private IDataService DataService { get; set; } = null!;

    /// <summary>
    /// These are starting values only. They are read once in OnInitializedAsync, so later changes
    /// to them do not reach the fields being edited.
    /// </summary>
    [Parameter] public long IdPlanActual { get; set; }
    [Parameter] public DateTime? FechaFinActual { get; set; }
    [Parameter] public string? ObservacionActual { get; set; }

    /// <summary>
    /// Starts empty, so the dropdown has no options until the request returns. It stays empty if
    /// the request throws.
    /// </summary>
    private List<PlanSuscripcionDto> planes = new();
    private long idPlan;
    private DateTime? fechaFin;
    private string? observacion;

    private static string Etiqueta(string texto) =>
        $"<p style=\"font-weight: 500; margin: 0 0 4px 0\">{texto}</p>";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The sequence numbers are literal and fixed so the renderer can match each frame between
        // renders. When inserting frames, keep every number unique and unchanged for its position.
        builder.AddMarkupContent(0, Estilos);

        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "suscripcion-dialog");
        builder.AddAttribute(3, "style", "min-width: 400px;");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "style", "margin-bottom: 12px;");
        builder.AddMarkupContent(6, Etiqueta("Plan"));
        // TextProperty and ValueProperty are given as the names Nombre and Id on
        // PlanSuscripcionDto. The dropdown therefore shows each plan's name and binds its long Id
        // to idPlan.
        builder.OpenComponent<RadzenDropDown<long>>(7);
        builder.AddComponentParameter(8, "Data", planes);
        builder.AddComponentParameter(9, "TextProperty", "Nombre");
        builder.AddComponentParameter(10, "ValueProperty", "Id");
        builder.AddComponentParameter(11, "Style", "width: 100%");
        builder.AddComponentParameter(12, "AllowFiltering", true);
        builder.AddComponentParameter(13, "FilterCaseSensitivity", FilterCaseSensitivity.CaseInsensitive);
        builder.AddComponentParameter(14, "FilterOperator", StringFilterOperator.Contains);
        builder.AddComponentParameter(15, "Value", idPlan);
        // Value, ValueChanged and ValueExpression together give the same binding as @bind-Value.
        // The callback stores the new value, and the expression identifies the bound field.
        builder.AddComponentParameter(16, "ValueChanged",
            EventCallback.Factory.Create<long>(this, value => { idPlan = value; }));
        builder.AddComponentParameter(17, "ValueExpression", (Expression<Func<long>>)(() => idPlan));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "style", "margin-bottom: 12px;");
        builder.AddMarkupContent(20, Etiqueta("Fecha Fin"));
        builder.OpenComponent<RadzenDatePicker<DateTime?>>(21);
        builder.AddComponentParameter(22, "DateFormat", "dd/MM/yyyy");
        // With typing disabled, a date can only be picked from the popup. A null value shows the
        // placeholder and means no end date.
        builder.AddComponentParameter(23, "AllowInput", false);
        builder.AddComponentParameter(24, "Placeholder", "Sin fecha fin");
        builder.AddComponentParameter(25, "Style", "display: block; max-width: 200px");
        builder.AddComponentParameter(26, "Value", fechaFin);
        builder.AddComponentParameter(27, "ValueChanged",
            EventCallback.Factory.Create<DateTime?>(this, value => { fechaFin = value; }));
        builder.AddComponentParameter(28, "ValueExpression", (Expression<Func<DateTime?>>)(() => fechaFin));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "style", "margin-bottom: 12px;");
        builder.AddMarkupContent(31, Etiqueta("Observación"));
        builder.OpenComponent<RadzenTextArea>(32);
        builder.AddComponentParameter(33, "Style", "width: 100%");
        builder.AddComponentParameter(34, "Rows", 2);
        builder.AddComponentParameter(35, "Value", observacion);
        builder.AddComponentParameter(36, "ValueChanged",
            EventCallback.Factory.Create<string>(this, value => { observacion = value; }));
        // The null-forgiving operator only silences the nullable warning; observacion can still be
        // null here.
        builder.AddComponentParameter(37, "ValueExpression", (Expression<Func<string>>)(() => observacion!));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(38, "div");
        builder.AddAttribute(39, "style", "display: flex; justify-content: flex-end; gap: 8px; margin-top: 16px;");
        builder.OpenComponent<RadzenButton>(40);
        builder.AddComponentParameter(41, "Text", "Guardar");
        builder.AddComponentParameter(42, "Icon", "save");
        builder.AddComponentParameter(43, "ButtonStyle", ButtonStyle.Primary);
        builder.AddComponentParameter(44, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, GuardarClick));
        builder.CloseComponent();
        builder.OpenComponent<RadzenButton>(45);
        builder.AddComponentParameter(46, "Text", "Cancelar");
        builder.AddComponentParameter(47, "ButtonStyle", ButtonStyle.Light);
        builder.AddComponentParameter(48, "Variant", Variant.Flat);
        builder.AddComponentParameter(49, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelarClick));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// L is awaited first, and only then are the fields seeded from the parameters and the plans
    /// requested.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await L.InitializeAsync();
        idPlan = IdPlanActual;
        fechaFin = FechaFinActual;
        observacion = ObservacionActual;

        try
        {
            // A null response becomes an empty list, so the dropdown's Data is never null.
            var result = await DataService.GetAsync<List<PlanSuscripcionDto>>("api/suscripciones/planes");
            planes = result ?? new List<PlanSuscripcionDto>();
        }
        catch
        {
            // silent fail for planes list
        }
    }

    /// <summary>
    /// Returns the current field values, whether or not the user changed them.
    /// </summary>
    void GuardarClick()
    {
        DialogService.Close(new EditarSuscripcionDto
        {
            IdPlan = idPlan,
            FechaFin = fechaFin,
            Observacion = observacion
        });
    }

    void CancelarClick()
    {
        // The null result is how the caller recognises a cancelled edit.
        DialogService.Close(null);
    }
}
