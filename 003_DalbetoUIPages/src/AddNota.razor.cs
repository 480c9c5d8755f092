/*
 * Shows a large text area with Save and Cancel buttons, posts the entered text to api/notas, and
 * closes the surrounding dialog with the note the server returns. The flow matches a simple create
 * dialog. The text area's callback updates notaTexto, and FormSubmit validates it and toggles
 * isSaving and errorVisible around the awaited post. Explicit StateHasChanged calls make the busy
 * button and error alert visible. The dialog ends only through DialogService.Close, with the
 * response Data on success or null on cancel.
 */
using System;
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

namespace Dalbeto.UI.Pages
{
    /// <summary>
    /// Hand-built component whose two buttons both finish with DialogService.Close, so it is usable
    /// only as dialog content.
    /// </summary>
    public class AddNota : ComponentBase
    {
        // ✅ Propiedades inyectadas
        [Inject] private ILocalizationService L { get; set; } = default!;
        [Inject] private NotificationService NotificationService { get; set; } = default!;
        [Inject] private DialogService DialogService { get; set; } = default!;
        [Inject] private IDataService DataService { get; set; } = default!;

        // ✅ Propiedades del componente
        private string notaTexto = "";
        /// <summary>
        /// Set when the post fails or throws, reset at the start of every save attempt.
        /// </summary>
        private bool errorVisible;
        /// <summary>
        /// Held true only for the duration of the request, and shown through the Save button's
        /// IsBusy.
        /// </summary>
        private bool isSaving;

        // ✅ Clases anidadas locales con nombres únicos
        public class NotaDto
        {
            /// <summary>
            /// Returned record handed back to the opener. Besides the text, it carries a long Id,
            /// an optional Fecha and OperadorNombre, which this component never reads.
            /// </summary>
            public long Id { get; set; }
            public string? Nota { get; set; }
            public DateTime? Fecha { get; set; }
            public string? OperadorNombre { get; set; }
        }
        
        /// <summary>
        /// The post sends only the note text.
        /// </summary>
        public class NotaCreateDto
        {
            public string? Nota { get; set; }
        }

        /// <summary>
        /// Sequence numbers 0 to 44 are constant literals across all nested fragments so Blazor can
        /// diff frames reliably. Any added element needs its own unused constant.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenStack>(0);
            builder.AddComponentParameter(1, "Gap", "1rem");
            // Full height lets the stack fill the dialog around the 400px text area.
            builder.AddComponentParameter(2, "Style", "height: 100%");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<RadzenAlert>(4);
                stack.AddComponentParameter(5, "Shade", Shade.Lighter);
                stack.AddComponentParameter(6, "Variant", Variant.Flat);
                stack.AddComponentParameter(7, "Size", AlertSize.Small);
                stack.AddComponentParameter(8, "AlertStyle", AlertStyle.Danger);
                // The alert is always rendered and toggled through Visible rather than added or
                // removed.
                stack.AddComponentParameter(9, "Visible", errorVisible);
                stack.AddAttribute(10, "ChildContent", (RenderFragment)(alert =>
                {
                    alert.AddContent(11, L.T("notas.errorGuardar"));
                }));
                stack.CloseComponent();

                stack.OpenComponent<RadzenRow>(12);
                stack.AddComponentParameter(13, "style", "margin-bottom: 1rem");
                stack.AddAttribute(14, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenComponent<RadzenColumn>(15);
                    row.AddComponentParameter(16, "SizeMD", (int?)12);
                    row.AddAttribute(17, "ChildContent", (RenderFragment)(column =>
                    {
                        column.OpenComponent<RadzenTextArea>(18);
                        column.AddComponentParameter(19, "Name", "nota");
                        column.AddComponentParameter(20, "Style", "width: 100%; height: 400px");
                        column.AddComponentParameter(21, "Placeholder", L.T("notas.escribaNota"));
                        column.AddComponentParameter(22, "Value", notaTexto);
                        // Created with this as receiver, so each edit re-renders the component and
                        // notaTexto stays in sync with the text area.
                        column.AddComponentParameter(23, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { notaTexto = value; }));
                        // Identifies notaTexto as the bound field, completing the
                        // Value/ValueChanged pair.
                        column.AddComponentParameter(24, "ValueExpression", (Expression<Func<string>>)(() => notaTexto));
                        column.CloseComponent();
                    }));
                    row.CloseComponent();
                }));
                stack.CloseComponent();

                stack.OpenComponent<RadzenStack>(25);
                stack.AddComponentParameter(26, "Orientation", Orientation.Horizontal);
                stack.AddComponentParameter(27, "AlignItems", AlignItems.Center);
                stack.AddComponentParameter(28, "JustifyContent", JustifyContent.End);
                stack.AddComponentParameter(29, "Gap", "0.5rem");
                stack.AddAttribute(30, "ChildContent", (RenderFragment)(buttons =>
                {
                    buttons.OpenComponent<RadzenButton>(31);
                    buttons.AddComponentParameter(32, "ButtonStyle", ButtonStyle.Primary);
                    // A plain Button type keeps saving tied to the Click callback alone.
                    buttons.AddComponentParameter(33, "ButtonType", ButtonType.Button);
                    buttons.AddComponentParameter(34, "Icon", "save");
                    buttons.AddComponentParameter(35, "Text", L.T("botones.guardar"));
                    buttons.AddComponentParameter(36, "Variant", Variant.Flat);
                    buttons.AddComponentParameter(37, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, FormSubmit));
                    buttons.AddComponentParameter(38, "IsBusy", isSaving);
                    buttons.AddComponentParameter(39, "BusyText", L.T("botones.guardando"));
                    buttons.CloseComponent();

                    buttons.OpenComponent<RadzenButton>(40);
                    buttons.AddComponentParameter(41, "ButtonStyle", ButtonStyle.Light);
                    buttons.AddComponentParameter(42, "Text", L.T("common.cancelar"));
                    buttons.AddComponentParameter(43, "Variant", Variant.Flat);
                    buttons.AddComponentParameter(44, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelButtonClick));
                    buttons.CloseComponent();
                }));
                stack.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// A yielding await means a first render happens before localization finishes, and another
        /// follows once it does.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // ✅ Inicializar localización
            await L.InitializeAsync();
        }

        /// <summary>
        /// Invoked by Save. Text that is empty or only whitespace, for example "\n  ", triggers a
        /// warning toast and returns before isSaving is touched. Otherwise the text is posted
        /// exactly as typed, including surrounding whitespace and line breaks.
        /// </summary>
        private async Task FormSubmit()
        {
            // ✅ Validar texto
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
                // Pushes the busy state to the screen before the request is awaited.
                StateHasChanged();

                // ✅ Crear el objeto para enviar
                var newNota = new NotaCreateDto
                {
                    Nota = notaTexto
                };

                // ✅ Llamar a la API
                var response = await DataService.PostAsync<ApiResponse<NotaDto>>("api/notas", newNota);

                // Treats a missing response the same as Success false.
                if (response?.Success == true)
                {
                    // ✅ Retornar la respuesta del POST
                    DialogService.Close(response.Data);
                }
                else
                {
                    errorVisible = true;
                }
            }
            catch (Exception)
            {
                // Swallows the exception. Only the generic error alert is shown.
                errorVisible = true;
            }
            finally
            {
                isSaving = false;
                // Always clears the busy state and re-renders, whether the dialog was closed, the
                // post failed, or it threw.
                StateHasChanged();
            }
        }

        private void CancelButtonClick()
        {
            // A null result separates cancel from a successful save, which returns the created
            // note.
            DialogService.Close(null);
        }
    }
}
