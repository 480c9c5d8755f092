/*
 * Dialog form that edits the name of one payment-method category. On initialization it loads the
 * record by Id through the data service and copies its name into the nombre field, which the text
 * box binds two-way. Save checks the name, marks the form busy and sends a PUT with only the name.
 * It then either closes the dialog and returns the updated record, or shows the inline error
 * alert. Cancel closes the dialog with a null result, and every change to the shared errorVisible
 * and isSaving flags is followed by a re-render.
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

public class EditMediosPagosCategoria : ComponentBase
{
    [Inject]
    private ILocalizationService L { get; set; } = default!;

    [Inject]
    private NotificationService NotificationService { get; set; } = default!;

    [Inject]
    private DialogService DialogService { get; set; } = default!;

    [Inject]
    private IDataService DataService { get; set; } = default!;

    /// <summary>
    /// Record key, used in both the GET and the PUT URL. A value of zero or below skips loading, so
    /// the field starts empty.
    /// </summary>
    [Parameter]
    public decimal Id { get; set; }

    /// <summary>
    /// Current text of the name box. It starts empty so the bound text box never receives null, and
    /// it is what Save validates and sends.
    /// </summary>
    private string nombre = "";
    /// <summary>
    /// Feeds the Visible parameter of the danger alert. It is set when the PUT fails or throws, and
    /// cleared at the start of each save attempt.
    /// </summary>
    private bool errorVisible;
    /// <summary>
    /// True while a PUT is in flight. It is passed to the save button's IsBusy so the button shows
    /// the busy text.
    /// </summary>
    private bool isSaving;

    /// <summary>
    /// The markup is built by hand, and each sequence number is a constant tied to its call site so
    /// the renderer can match elements between renders. Gaps in the numbering do no harm as long as
    /// each number stays unique.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenStack>(0);
        builder.AddComponentParameter(1, "Gap", "1rem");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<RadzenAlert>(3);
            stack.AddComponentParameter(4, "Shade", Shade.Lighter);
            stack.AddComponentParameter(5, "Variant", Variant.Flat);
            stack.AddComponentParameter(6, "Size", AlertSize.Small);
            stack.AddComponentParameter(7, "AlertStyle", AlertStyle.Danger);
            // Read at render time, so the alert only appears or hides after a re-render.
            stack.AddComponentParameter(8, "Visible", errorVisible);
            stack.AddAttribute(9, "ChildContent", (RenderFragment)(alert =>
            {
                alert.AddContent(10, L.T("mediosPago.errorGuardar"));
            }));
            stack.CloseComponent();

            stack.OpenComponent<RadzenRow>(12);
            stack.AddComponentParameter(13, "style", "margin-bottom: 1rem");
            stack.AddAttribute(14, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenColumn>(15);
                // At medium width the label takes 3 of the 12 grid columns and the text box takes
                // the other 9.
                row.AddComponentParameter(16, "SizeMD", (int?)3);
                row.AddAttribute(17, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenLabel>(18);
                    column.AddComponentParameter(19, "Text", L.T("formularios.nombre"));
                    // Matches the text box Name below, which ties the label to that input.
                    column.AddComponentParameter(20, "Component", "nombre");
                    column.AddComponentParameter(21, "style", "width: 100%");
                    column.CloseComponent();
                }));
                row.CloseComponent();

                row.OpenComponent<RadzenColumn>(23);
                row.AddComponentParameter(24, "SizeMD", (int?)9);
                row.AddAttribute(25, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenTextBox>(26);
                    column.AddComponentParameter(27, "style", "display: block; width: 100%");
                    column.AddComponentParameter(28, "Name", "nombre");
                    column.AddComponentParameter(29, "Value", nombre);
                    // Writes each edit back into nombre. The callback is created on this
                    // component, so an edit also re-renders it.
                    column.AddComponentParameter(30, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { nombre = value; }));
                    // Identifies the bound field for the binding, together with Value and
                    // ValueChanged.
                    column.AddComponentParameter(31, "ValueExpression", (Expression<Func<string>>)(() => nombre));
                    column.CloseComponent();
                }));
                row.CloseComponent();
            }));
            stack.CloseComponent();

            stack.OpenComponent<RadzenStack>(33);
            stack.AddComponentParameter(34, "Orientation", Orientation.Horizontal);
            stack.AddComponentParameter(35, "AlignItems", AlignItems.Center);
            stack.AddComponentParameter(36, "JustifyContent", JustifyContent.End);
            stack.AddComponentParameter(37, "Gap", "0.5rem");
            stack.AddAttribute(38, "ChildContent", (RenderFragment)(buttons =>
            {
                buttons.OpenComponent<RadzenButton>(39);
                buttons.AddComponentParameter(40, "ButtonStyle", ButtonStyle.Primary);
                // Plain button type rather than submit, so saving runs only through the Click
                // handler.
                buttons.AddComponentParameter(41, "ButtonType", ButtonType.Button);
                buttons.AddComponentParameter(42, "Icon", "save");
                buttons.AddComponentParameter(43, "Text", L.T("botones.guardar"));
                buttons.AddComponentParameter(44, "Variant", Variant.Flat);
                buttons.AddComponentParameter(45, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, FormSubmit));
                buttons.AddComponentParameter(46, "IsBusy", isSaving);
                buttons.AddComponentParameter(47, "BusyText", L.T("botones.guardando"));
                buttons.CloseComponent();

                buttons.OpenComponent<RadzenButton>(49);
                buttons.AddComponentParameter(50, "ButtonStyle", ButtonStyle.Light);
                buttons.AddComponentParameter(51, "Text", L.T("common.cancelar"));
                buttons.AddComponentParameter(52, "Variant", Variant.Flat);
                buttons.AddComponentParameter(53, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelButtonClick));
                buttons.CloseComponent();
            }));
            stack.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        // Awaited before LoadData, so localization is ready before the load error notification can
        // use it.
        await L.InitializeAsync();
        await LoadData();
    }

    private async Task LoadData()
    {
        try
        {
            if (Id > 0)
            {
                var response = await DataService.GetAsync<ApiResponse<MediosPagosCategoriaDto>>($"api/mediospagoscategorias/{Id}");
                // A null response or one without Data leaves the name unchanged. A null Nombre
                // becomes an empty string.
                if (response?.Data != null)
                {
                    nombre = response.Data.Nombre ?? "";
                }
            }
        }
        catch (Exception)
        {
            // Any exception while loading becomes an error toast, and the form stays open with an
            // empty name.
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("common.errorCargarDatos")
            });
        }
    }

    private async Task FormSubmit()
    {
        // Whitespace-only input such as three spaces is rejected with a warning, and no request is
        // sent. Accepted text is sent without trimming.
        if (string.IsNullOrWhiteSpace(nombre))
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Warning,
                Summary = L.T("common.validacion"),
                Detail = L.T("mediosPago.debeIngresarNombre")
            });
            return;
        }

        try
        {
            isSaving = true;
            errorVisible = false;
            // Re-renders before the await so the busy button and the hidden alert show while the
            // request runs.
            StateHasChanged();

            // Solo actualizar el nombre
            var dto = new MediosPagosCategoriaUpdateDto
            {
                Nombre = nombre
            };

            var response = await DataService.PutAsync<ApiResponse>($"api/mediospagoscategorias/{Id}", dto);

            // Only an explicit Success of true counts. A null response or a Success of false shows
            // the alert and keeps the dialog open for another try.
            if (response?.Success == true)
            {
                // Hands the caller a DTO with this Id and the saved name.
                DialogService.Close(new MediosPagosCategoriaDto { Id = Id, Nombre = nombre });
            }
            else
            {
                errorVisible = true;
            }
        }
        catch (Exception)
        {
            // The exception is not rethrown; the alert is shown instead.
            errorVisible = true;
        }
        finally
        {
            // Runs after success, failure or exception, so the button never stays busy.
            isSaving = false;
            StateHasChanged();
        }
    }

    private void CancelButtonClick()
    {
        // A null result lets the caller tell a cancel apart from a save.
        DialogService.Close(null);
    }

    /// <summary>
    /// Used both to read the GET response data and as the dialog result.
    /// </summary>
    public class MediosPagosCategoriaDto
    {
        public decimal Id { get; set; }
        public string Nombre { get; set; } = null!;
    }

    public class MediosPagosCategoriaUpdateDto
    {
        public string Nombre { get; set; } = null!;
    }
}
