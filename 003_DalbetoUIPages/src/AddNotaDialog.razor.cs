/*
 * Renders a dialog for writing one note and posting it to the API, closing the dialog with the
 * saved note when the call succeeds. BuildRenderTree draws an error alert, a form bound to the
 * nota field with a text area, and save and cancel buttons. Submitting the form runs FormSubmit,
 * and cancelling closes the dialog with a null result. The handlers and the render tree share the
 * errorVisible and saving fields: the handlers set them, and the next render shows the alert or
 * the busy save button. Localized text is read through L, whose InitializeAsync is awaited when
 * the component initializes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using System.Linq.Expressions;
using System.Text.Json;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages;

public partial class AddNotaDialog : ComponentBase
{
    [Inject]
    private ILocalizationService L { get; set; } = null!;
    [Inject]
    private NotificationService NotificationService { get; set; } = null!;

    [Inject]
    private DialogService DialogService { get; set; } = null!;

    [Inject]
    private IDataService DataService { get; set; } = null!;
    
    /// <summary>
    /// The form instance is edited in place by the text area's ValueChanged callback, and this same
    /// object is what gets posted.
    /// </summary>
    private NotaCreateDto nota = new();
    /// <summary>
    /// Set by FormSubmit on empty input, on a rejected response or on an exception; nothing here
    /// sets it back to false.
    /// </summary>
    private bool errorVisible;
    /// <summary>
    /// True only while the POST is in flight, so the save button renders as busy during the await.
    /// </summary>
    private bool saving = false;

    /// <summary>
    /// Sequence numbers are fixed literals because Blazor's diffing matches frames by these numbers
    /// between renders, so they must not be computed at runtime.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenColumn>(0);
        builder.AddAttribute(1, "SizeMD", (int?)12);
        builder.AddAttribute(2, "Style", "height: 100%");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(column =>
        {
            column.OpenComponent<RadzenAlert>(4);
            column.AddAttribute(5, "Shade", Shade.Lighter);
            column.AddAttribute(6, "Variant", Variant.Flat);
            column.AddAttribute(7, "Size", AlertSize.Small);
            column.AddAttribute(8, "AlertStyle", AlertStyle.Danger);
            // The alert always shows the same generic save-error text; the API's error detail goes
            // only to the notification toast.
            column.AddAttribute(9, "Visible", errorVisible);
            column.AddAttribute(10, "ChildContent", (RenderFragment)(alert =>
            {
                alert.AddContent(11, L.T("notas.errorGuardar"));
            }));
            column.CloseComponent();

            column.OpenComponent<RadzenTemplateForm<NotaCreateDto>>(13);
            column.AddAttribute(14, "Data", nota);
            // The form raises Submit after its own validation passes; FormSubmit ignores the DTO
            // argument and reads the nota field directly.
            column.AddAttribute(15, "Submit", EventCallback.Factory.Create<NotaCreateDto>(this, FormSubmit));
            column.AddAttribute(16, "ChildContent", (RenderFragment<EditContext>)(context => form =>
            {
                form.OpenComponent<RadzenRow>(17);
                form.AddAttribute(18, "Style", "margin-bottom: 1rem");
                form.AddAttribute(19, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenComponent<RadzenColumn>(20);
                    row.AddAttribute(21, "SizeMD", (int?)12);
                    row.AddAttribute(22, "ChildContent", (RenderFragment)(cell =>
                    {
                        cell.OpenComponent<RadzenTextArea>(23);
                        cell.AddAttribute(24, "Style", "width: 100%; height: 250px");
                        cell.AddAttribute(25, "Placeholder", L.T("notas.escribaNota"));
                        cell.AddAttribute(26, "Value", nota.Nota);
                        cell.AddAttribute(27, "ValueChanged", EventCallback.Factory.Create<string>(this, value =>
                        {
                            nota.Nota = value;
                        }));
                        // ValueExpression lets the form's EditContext identify the bound field for
                        // validation messages.
                        cell.AddAttribute(28, "ValueExpression", (Expression<Func<string>>)(() => nota.Nota));
                        cell.CloseComponent();
                    }));
                    row.CloseComponent();
                }));
                form.CloseComponent();

                form.OpenComponent<RadzenStack>(30);
                form.AddAttribute(31, "Orientation", Orientation.Horizontal);
                form.AddAttribute(32, "AlignItems", AlignItems.Center);
                form.AddAttribute(33, "JustifyContent", JustifyContent.End);
                form.AddAttribute(34, "Gap", "0.5rem");
                form.AddAttribute(35, "ChildContent", (RenderFragment)(stack =>
                {
                    stack.OpenComponent<RadzenButton>(36);
                    stack.AddAttribute(37, "ButtonStyle", ButtonStyle.Primary);
                    stack.AddAttribute(38, "ButtonType", ButtonType.Submit);
                    stack.AddAttribute(39, "Icon", "save");
                    stack.AddAttribute(40, "Text", L.T("botones.guardar"));
                    stack.AddAttribute(41, "Variant", Variant.Flat);
                    // Reflects the saving flag at render time; Blazor re-renders after the
                    // handler's first await, so the busy text appears while the request runs.
                    stack.AddAttribute(42, "IsBusy", saving);
                    stack.AddAttribute(43, "BusyText", L.T("botones.guardando"));
                    stack.CloseComponent();

                    stack.OpenComponent<RadzenButton>(45);
                    stack.AddAttribute(46, "ButtonStyle", ButtonStyle.Light);
                    stack.AddAttribute(47, "Text", L.T("common.cancelar"));
                    stack.AddAttribute(48, "Variant", Variant.Flat);
                    stack.AddAttribute(49, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelButtonClick));
                    stack.CloseComponent();
                }));
                form.CloseComponent();
            }));
            column.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        await L.InitializeAsync();
    }

    private async Task FormSubmit()
    {
        // Whitespace-only text counts as empty, for example "   ", and is rejected without calling
        // the API.
        if (string.IsNullOrWhiteSpace(nota.Nota))
        {
            errorVisible = true;
            return;
        }

        try
        {
            saving = true;
            var response = await DataService.PostAsync<ApiResponse<NotaDto>>("api/notas", nota);

            // A null response and an explicit Success of false both take the error branch.
            if (response?.Success == true)
            {
                // Passes the saved note back as the dialog result to whoever opened it.
                DialogService.Close(response.Data);
            }
            else
            {
                errorVisible = true;
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("common.error"),
                    Detail = response?.Error ?? L.T("notas.errorGuardar")
                });
            }
        }
        catch (Exception ex)
        {
            errorVisible = true;
            // Exceptions only show the alert and write to the console; no toast is raised here.
            Console.WriteLine($@"Error: {ex.Message}");
        }

        finally
        {
            // Runs on success, failure and exception alike, so the button never stays busy.
            saving = false;
        }
    }

    private void CancelButtonClick()
    {
        // A null result lets the opener tell cancellation apart from a saved note.
        DialogService.Close(null);
    }
}
