/*
 * Shows a single name field with Save and Cancel buttons, posts the typed name to
 * api/mediospagoscategorias, and closes the surrounding dialog with the record the server returns.
 * The render tree reads nombre, errorVisible and isSaving. The text box callback and FormSubmit
 * change these fields. FormSubmit flips them and calls StateHasChanged around its awaited post, so
 * the busy button and error alert track each stage of the request. The dialog is left only through
 * DialogService.Close, with the returned Data after a successful save or null on cancel.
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
    /// The render tree is built by hand in BuildRenderTree. Both actions end with
    /// DialogService.Close, so this component only works as content of a Radzen dialog.
    /// </summary>
    public class AddMediosPagosCategoria : ComponentBase
    {
        // ✅ Propiedades inyectadas
        [Inject] private ILocalizationService L { get; set; } = default!;
        [Inject] private NotificationService NotificationService { get; set; } = default!;
        [Inject] private DialogService DialogService { get; set; } = default!;
        [Inject] private IDataService DataService { get; set; } = default!;

        // ✅ Propiedades del componente
        private string nombre = "";
        /// <summary>
        /// Drives the danger alert. It is cleared at the start of each save attempt and set when
        /// the post reports failure or throws.
        /// </summary>
        private bool errorVisible;
        /// <summary>
        /// True only while a post is pending. It feeds the Save button's IsBusy, so the button
        /// shows the busy text instead of its label.
        /// </summary>
        private bool isSaving;

        // ✅ Clases anidadas locales con nombres únicos
        public class MediosPagosCategoriaDto
        {
            /// <summary>
            /// Shape of the Data inside the API response, which is also the value handed back
            /// through DialogService.Close. Id is a decimal here.
            /// </summary>
            public decimal Id { get; set; }
            public string? Nombre { get; set; }
        }
        
        /// <summary>
        /// Request body that carries nothing but the name the user typed.
        /// </summary>
        public class MediosPagosCategoriaCreateDto
        {
            public string? Nombre { get; set; }
        }

        /// <summary>
        /// Each sequence number is a fixed literal so Blazor's diff can match frames between
        /// renders. Numbering runs 0 to 49 through all nested fragments, and new elements need
        /// their own constant, unused numbers.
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
                // Visible is passed errorVisible on every render, so the alert stays in the tree
                // and only shows or hides when FormSubmit changes the flag and re-renders.
                stack.AddComponentParameter(8, "Visible", errorVisible);
                stack.AddAttribute(9, "ChildContent", (RenderFragment)(alert =>
                {
                    alert.AddContent(10, L.T("mediosPago.errorGuardar"));
                }));
                stack.CloseComponent();

                stack.OpenComponent<RadzenRow>(11);
                stack.AddComponentParameter(12, "style", "margin-bottom: 1rem");
                stack.AddAttribute(13, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenComponent<RadzenColumn>(14);
                    row.AddComponentParameter(15, "SizeMD", (int?)3);
                    row.AddAttribute(16, "ChildContent", (RenderFragment)(column =>
                    {
                        column.OpenComponent<RadzenLabel>(17);
                        column.AddComponentParameter(18, "Text", L.T("formularios.nombre"));
                        // Matches the text box Name below, tying the label to that input.
                        column.AddComponentParameter(19, "Component", "nombre");
                        column.AddComponentParameter(20, "style", "width: 100%");
                        column.CloseComponent();
                    }));
                    row.CloseComponent();

                    row.OpenComponent<RadzenColumn>(21);
                    row.AddComponentParameter(22, "SizeMD", (int?)9);
                    row.AddAttribute(23, "ChildContent", (RenderFragment)(column =>
                    {
                        column.OpenComponent<RadzenTextBox>(24);
                        column.AddComponentParameter(25, "style", "display: block; width: 100%");
                        column.AddComponentParameter(26, "Name", "nombre");
                        column.AddComponentParameter(27, "Value", nombre);
                        // Using this as receiver makes the component re-render after each change,
                        // keeping nombre and the displayed value in step.
                        column.AddComponentParameter(28, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { nombre = value; }));
                        // Completes the two-way binding with Value and ValueChanged by identifying
                        // nombre as the edited field.
                        column.AddComponentParameter(29, "ValueExpression", (Expression<Func<string>>)(() => nombre));
                        column.CloseComponent();
                    }));
                    row.CloseComponent();
                }));
                stack.CloseComponent();

                stack.OpenComponent<RadzenStack>(30);
                stack.AddComponentParameter(31, "Orientation", Orientation.Horizontal);
                stack.AddComponentParameter(32, "AlignItems", AlignItems.Center);
                stack.AddComponentParameter(33, "JustifyContent", JustifyContent.End);
                stack.AddComponentParameter(34, "Gap", "0.5rem");
                stack.AddAttribute(35, "ChildContent", (RenderFragment)(buttons =>
                {
                    buttons.OpenComponent<RadzenButton>(36);
                    buttons.AddComponentParameter(37, "ButtonStyle", ButtonStyle.Primary);
                    // ButtonType.Button means saving happens only through the Click callback,
                    // never through a form submit.
                    buttons.AddComponentParameter(38, "ButtonType", ButtonType.Button);
                    buttons.AddComponentParameter(39, "Icon", "save");
                    buttons.AddComponentParameter(40, "Text", L.T("botones.guardar"));
                    buttons.AddComponentParameter(41, "Variant", Variant.Flat);
                    buttons.AddComponentParameter(42, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, FormSubmit));
                    buttons.AddComponentParameter(43, "IsBusy", isSaving);
                    buttons.AddComponentParameter(44, "BusyText", L.T("botones.guardando"));
                    buttons.CloseComponent();

                    buttons.OpenComponent<RadzenButton>(45);
                    buttons.AddComponentParameter(46, "ButtonStyle", ButtonStyle.Light);
                    buttons.AddComponentParameter(47, "Text", L.T("common.cancelar"));
                    buttons.AddComponentParameter(48, "Variant", Variant.Flat);
                    buttons.AddComponentParameter(49, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelButtonClick));
                    buttons.CloseComponent();
                }));
                stack.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// If this await yields, Blazor renders once before it completes and again afterwards, so
        /// the L.T texts are read again once localization is initialized.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // ✅ Inicializar localización
            await L.InitializeAsync();
        }

        /// <summary>
        /// Runs on Save. An empty or whitespace-only name stops here with a warning toast before
        /// any state changes, so "   " never reaches the API. Any other text is posted untrimmed,
        /// so " Tarjeta " is sent with its spaces.
        /// </summary>
        private async Task FormSubmit()
        {
            // ✅ Validar nombre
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
                // Renders before the await so the busy button and hidden alert appear while the
                // request is pending.
                StateHasChanged();

                // ✅ Crear el objeto para enviar
                var newMedioPagoCategoria = new MediosPagosCategoriaCreateDto
                {
                    Nombre = nombre!
                };

                // ✅ Llamar a la API
                var response = await DataService.PostAsync<ApiResponse<MediosPagosCategoriaDto>>("api/mediospagoscategorias", newMedioPagoCategoria);

                // A null response and Success false both land in the failure branch.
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
                // The exception is discarded. The user sees only the generic alert text, with no
                // details.
                errorVisible = true;
            }
            finally
            {
                isSaving = false;
                // Runs on every path, including after Close, so isSaving never stays true after an
                // attempt.
                StateHasChanged();
            }
        }

        private void CancelButtonClick()
        {
            // Closes with null, which lets the opener tell a cancel apart from the Data returned
            // after a successful save.
            DialogService.Close(null);
        }
    }
}
