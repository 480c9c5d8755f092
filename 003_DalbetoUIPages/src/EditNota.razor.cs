/*
 * Dialog form that edits the text of one note. On initialization it loads the note by Id and
 * copies its text into notaTexto, which the text area binds two-way. Save rejects blank text,
 * marks the form busy and sends a PUT carrying only the text. It then either closes the dialog and
 * returns the edited note, or shows the inline error alert. Cancel closes the dialog with a null
 * result.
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

public class EditNota : ComponentBase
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
    /// Note key, used in both the GET and the PUT URL. Values of zero or below skip loading, so the
    /// text starts empty.
    /// </summary>
    [Parameter]
    public decimal Id { get; set; }

    /// <summary>
    /// Current note text. It starts empty so the text area never receives null, and it is what Save
    /// validates and sends.
    /// </summary>
    private string notaTexto = "";
    /// <summary>
    /// Controls the danger alert. It is set on a failed or throwing PUT and cleared when a new save
    /// starts.
    /// </summary>
    private bool errorVisible;
    /// <summary>
    /// Mirrors an in-flight PUT into the save button's IsBusy.
    /// </summary>
    private bool isSaving;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenStack>(0);
        builder.AddComponentParameter(1, "Gap", "1rem");
        // Full height so the stack fills the space it is given.
        builder.AddComponentParameter(2, "Style", "height: 100%");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<RadzenAlert>(4);
            stack.AddComponentParameter(5, "Shade", Shade.Lighter);
            stack.AddComponentParameter(6, "Variant", Variant.Flat);
            stack.AddComponentParameter(7, "Size", AlertSize.Small);
            stack.AddComponentParameter(8, "AlertStyle", AlertStyle.Danger);
            stack.AddComponentParameter(9, "Visible", errorVisible);
            stack.AddAttribute(10, "ChildContent", (RenderFragment)(alert =>
            {
                alert.AddContent(11, L.T("notas.errorGuardar"));
            }));
            stack.CloseComponent();

            stack.OpenComponent<RadzenRow>(13);
            stack.AddComponentParameter(14, "style", "margin-bottom: 1rem");
            stack.AddAttribute(15, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenColumn>(16);
                row.AddComponentParameter(17, "SizeMD", (int?)12);
                row.AddAttribute(18, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenTextArea>(19);
                    column.AddComponentParameter(20, "Name", "nota");
                    column.AddComponentParameter(21, "Style", "width: 100%; height: 400px");
                    column.AddComponentParameter(22, "Placeholder", L.T("notas.escribaNota"));
                    column.AddComponentParameter(23, "Value", notaTexto);
                    // Copies each edit into notaTexto and re-renders this component.
                    column.AddComponentParameter(24, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { notaTexto = value; }));
                    // Identifies the bound field alongside Value and ValueChanged.
                    column.AddComponentParameter(25, "ValueExpression", (Expression<Func<string>>)(() => notaTexto));
                    column.CloseComponent();
                }));
                row.CloseComponent();
            }));
            stack.CloseComponent();

            stack.OpenComponent<RadzenStack>(27);
            stack.AddComponentParameter(28, "Orientation", Orientation.Horizontal);
            stack.AddComponentParameter(29, "AlignItems", AlignItems.Center);
            stack.AddComponentParameter(30, "JustifyContent", JustifyContent.End);
            stack.AddComponentParameter(31, "Gap", "0.5rem");
            stack.AddAttribute(32, "ChildContent", (RenderFragment)(buttons =>
            {
                buttons.OpenComponent<RadzenButton>(33);
                buttons.AddComponentParameter(34, "ButtonStyle", ButtonStyle.Primary);
                // Plain button type rather than submit, so saving runs only through the Click
                // handler.
                buttons.AddComponentParameter(35, "ButtonType", ButtonType.Button);
                buttons.AddComponentParameter(36, "Icon", "save");
                buttons.AddComponentParameter(37, "Text", L.T("botones.guardar"));
                buttons.AddComponentParameter(38, "Variant", Variant.Flat);
                buttons.AddComponentParameter(39, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, FormSubmit));
                buttons.AddComponentParameter(40, "IsBusy", isSaving);
                buttons.AddComponentParameter(41, "BusyText", L.T("botones.guardando"));
                buttons.CloseComponent();

                buttons.OpenComponent<RadzenButton>(43);
                buttons.AddComponentParameter(44, "ButtonStyle", ButtonStyle.Light);
                buttons.AddComponentParameter(45, "Text", L.T("common.cancelar"));
                buttons.AddComponentParameter(46, "Variant", Variant.Flat);
                buttons.AddComponentParameter(47, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelButtonClick));
                buttons.CloseComponent();
            }));
            stack.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        // Localization is awaited before the load, so the error notification texts are ready.
        await L.InitializeAsync();
        await LoadData();
    }

    private async Task LoadData()
    {
        try
        {
            if (Id > 0)
            {
                var response = await DataService.GetAsync<ApiResponse<NotaDto>>($"api/notas/{Id}");
                // A missing response or Data leaves the text empty, and a null Nota becomes an
                // empty string.
                if (response?.Data != null)
                {
                    notaTexto = response.Data.Nota ?? "";
                }
            }
        }
        catch (Exception)
        {
            // A load exception becomes an error toast, and the dialog stays usable with an empty
            // text.
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("notas.errorCargar")
            });
        }
    }

    private async Task FormSubmit()
    {
        // Blank or whitespace-only text gets a warning and no request. Other text is sent exactly
        // as typed, including surrounding spaces and line breaks.
        if (string.IsNullOrWhiteSpace(notaTexto))
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Warning,
                Summary = L.T("common.validacion"),
                Detail = L.T("notas.debeIngresarTexto")
            });
            return;
        }

        try
        {
            isSaving = true;
            errorVisible = false;
            // Re-renders before the await so the busy state shows during the request.
            StateHasChanged();

            // Solo actualizar el texto de la nota, NO fecha ni operador
            var dto = new NotaUpdateDto
            {
                Nota = notaTexto
            };

            var response = await DataService.PutAsync<ApiResponse>($"api/notas/{Id}", dto);

            // Anything other than an explicit Success of true, including a null response, shows
            // the alert and keeps the dialog open.
            if (response?.Success == true)
            {
                // Fecha and OperadorNombre are left null in the returned DTO, because only the
                // text was edited here.
                DialogService.Close(new NotaDto { Id = Id, Nota = notaTexto });
            }
            else
            {
                errorVisible = true;
            }
        }
        catch (Exception)
        {
            // Swallows the exception and shows the alert instead.
            errorVisible = true;
        }
        finally
        {
            // Always clears the busy flag and re-renders, whatever the outcome.
            isSaving = false;
            StateHasChanged();
        }
    }

    private void CancelButtonClick()
    {
        // A null result marks the dialog as cancelled for the caller.
        DialogService.Close(null);
    }

    /// <summary>
    /// Fecha and OperadorNombre can be read from the GET response, but the form only uses Nota.
    /// </summary>
    public class NotaDto
    {
        public decimal Id { get; set; }
        public string Nota { get; set; } = null!;
        public DateTime? Fecha { get; set; }
        public string? OperadorNombre { get; set; }
    }

    /// <summary>
    /// Request body for the PUT, so the text is the only field sent.
    /// </summary>
    public class NotaUpdateDto
    {
        public string Nota { get; set; } = null!;
    }
}
