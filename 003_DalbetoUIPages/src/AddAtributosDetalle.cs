/*
 * Renders a dialog form that collects a name for a new detail entry under the attribute given by
 * id_atributo, then posts it to the API. BuildRenderTree builds the Radzen layout by hand. The
 * layout has an error alert driven by errorVisible, a template form bound to detalle with one
 * required name field, and save and cancel buttons. OnInitializedAsync prepares localized text and
 * copies the id parameter into the model. FormSubmit turns the model into a create DTO, posts it
 * and closes the dialog with true. If the post throws, it shows the alert instead, and cancel
 * closes the dialog with false.
 */
using System.Linq.Expressions;
using Dalbeto.Shared.Models.DTOs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Dalbeto.UI.Services;
using Radzen.Blazor;

#pragma warning disable 1591

namespace Dalbeto.UI.Pages
{
    public class AddAtributosDetalle : ComponentBase
    {
        [Inject]
        protected ILocalizationService L { get; set; } = null!;

        [Inject]
        protected NotificationService NotificationService { get; set; } = null!;

        [Inject]
        protected DialogService DialogService { get; set; } = null!;

        [Inject]
        protected IDataService DataService { get; set; } = null!;

        /// <summary>
        /// This id is copied into detalle only in OnInitializedAsync, which runs once per component
        /// instance. A later change to this parameter does not reach the model.
        /// </summary>
        [Parameter]
        public long id_atributo { get; set; }

        /// <summary>
        /// The text box writes into this same instance through its ValueChanged callback, so the
        /// form's Data and the submitted values stay in sync.
        /// </summary>
        protected DetalleFormModel detalle = new DetalleFormModel();
        /// <summary>
        /// Stays false until a post fails, and each submit resets it before trying again.
        /// </summary>
        protected bool errorVisible;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The sequence numbers are fixed literals so Blazor's diff can match frames across
            // renders. Keep them unique and increasing when editing this tree.
            builder.OpenComponent<RadzenColumn>(0);
            builder.AddComponentParameter(1, "SizeMD", (int?)12);
            builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<RadzenAlert>(3);
                column.AddComponentParameter(4, "Shade", Shade.Lighter);
                column.AddComponentParameter(5, "Variant", Variant.Flat);
                column.AddComponentParameter(6, "Size", AlertSize.Small);
                column.AddComponentParameter(7, "AlertStyle", AlertStyle.Danger);
                // This is read at render time. Because the handlers are created with this
                // component as receiver, Blazor re-renders after FormSubmit, so a change to
                // errorVisible shows up.
                column.AddComponentParameter(8, "Visible", errorVisible);
                column.AddComponentParameter(9, "ChildContent", (RenderFragment)(alert =>
                {
                    alert.AddContent(10, L.T("atributos.errorGuardar"));
                }));
                column.CloseComponent();

                column.OpenComponent<RadzenTemplateForm<DetalleFormModel>>(11);
                column.AddComponentParameter(12, "Data", detalle);
                column.AddComponentParameter(13, "Visible", detalle != null);
                // Radzen raises Submit only after the form's validators pass, so the required
                // validator below keeps empty names from reaching FormSubmit.
                column.AddComponentParameter(14, "Submit", EventCallback.Factory.Create<DetalleFormModel>(this, FormSubmit));
                column.AddComponentParameter(15, "ChildContent", (RenderFragment<EditContext>)(context => form =>
                {
                    form.OpenComponent<RadzenRow>(16);
                    form.AddComponentParameter(17, "style", "margin-bottom: 1rem");
                    form.AddComponentParameter(18, "ChildContent", (RenderFragment)(row =>
                    {
                        row.OpenComponent<RadzenColumn>(19);
                        row.AddComponentParameter(20, "SizeMD", (int?)3);
                        row.AddComponentParameter(21, "ChildContent", (RenderFragment)(labelColumn =>
                        {
                            labelColumn.OpenComponent<RadzenLabel>(22);
                            labelColumn.AddComponentParameter(23, "Text", L.T("formularios.nombre"));
                            // The string "nombre" ties this label, the text box Name and the
                            // validator Component together. All three must match.
                            labelColumn.AddComponentParameter(24, "Component", "nombre");
                            labelColumn.AddComponentParameter(25, "style", "width: 100%");
                            labelColumn.CloseComponent();
                        }));
                        row.CloseComponent();

                        row.OpenComponent<RadzenColumn>(26);
                        row.AddComponentParameter(27, "SizeMD", (int?)9);
                        row.AddComponentParameter(28, "ChildContent", (RenderFragment)(inputColumn =>
                        {
                            inputColumn.OpenComponent<RadzenTextBox>(29);
                            inputColumn.AddComponentParameter(30, "style", "display: block; width: 100%");
                            inputColumn.AddComponentParameter(31, "Name", "nombre");
                            inputColumn.AddComponentParameter(32, "Value", detalle.Nombre);
                            inputColumn.AddComponentParameter(33, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { detalle.Nombre = value; }));
                            // ValueExpression lets the form's EditContext identify the bound
                            // field, which the required validator relies on.
                            inputColumn.AddComponentParameter(34, "ValueExpression", (Expression<Func<string>>)(() => detalle.Nombre));
                            inputColumn.CloseComponent();

                            inputColumn.OpenComponent<RadzenRequiredValidator>(35);
                            inputColumn.AddComponentParameter(36, "Text", L.T("formularios.campoRequerido"));
                            inputColumn.AddComponentParameter(37, "Component", "nombre");
                            inputColumn.CloseComponent();
                        }));
                        row.CloseComponent();
                    }));
                    form.CloseComponent();

                    form.OpenComponent<RadzenStack>(38);
                    form.AddComponentParameter(39, "Orientation", Orientation.Horizontal);
                    form.AddComponentParameter(40, "AlignItems", AlignItems.Center);
                    form.AddComponentParameter(41, "JustifyContent", JustifyContent.End);
                    form.AddComponentParameter(42, "Gap", "0.5rem");
                    form.AddComponentParameter(43, "ChildContent", (RenderFragment)(stack =>
                    {
                        stack.OpenComponent<RadzenButton>(44);
                        stack.AddComponentParameter(45, "ButtonStyle", ButtonStyle.Primary);
                        // As a submit button it goes through form validation and the Submit
                        // callback rather than a click handler.
                        stack.AddComponentParameter(46, "ButtonType", ButtonType.Submit);
                        stack.AddComponentParameter(47, "Icon", "save");
                        stack.AddComponentParameter(48, "Text", L.T("botones.guardar"));
                        stack.AddComponentParameter(49, "Variant", Variant.Flat);
                        stack.CloseComponent();

                        stack.OpenComponent<RadzenButton>(50);
                        stack.AddComponentParameter(51, "ButtonStyle", ButtonStyle.Light);
                        stack.AddComponentParameter(52, "Text", L.T("common.cancelar"));
                        stack.AddComponentParameter(53, "Variant", Variant.Flat);
                        // This is a plain button, not a submit button, so cancelling skips
                        // validation.
                        stack.AddComponentParameter(54, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelButtonClick));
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
            // Copying here seeds the model before the user can submit, so the DTO carries the
            // parent attribute's id.
            detalle.IdAtributo = id_atributo;
        }

        protected async Task FormSubmit()
        {
            try
            {
                // Clears an alert left by an earlier failure so a successful retry does not keep
                // showing it.
                errorVisible = false;
                var dto = new AtributoDetalleCreateDto
                {
                    IdAtributo = detalle.IdAtributo,
                    Nombre     = detalle.Nombre
                };
                // The response is discarded. Only an exception from the call is treated as
                // failure.
                await DataService.PostAsync<object>("api/atributos/detalles", dto);
                // Passing true lets the opener of the dialog know that a detail was created.
                DialogService.Close(true);
            }
            catch (Exception)
            {
                // The dialog stays open, so the user can edit and submit again.
                errorVisible = true;
            }
        }

        protected void CancelButtonClick()
        {
            // Passing false tells the opener that nothing was saved.
            DialogService.Close(false);
        }

        /// <summary>
        /// A form-only model kept separate from the create DTO. FormSubmit maps its two fields
        /// across.
        /// </summary>
        public class DetalleFormModel
        {
            public long IdAtributo { get; set; }
            /// <summary>
            /// The empty default gives the text box a non-null value and makes the required
            /// validator see an empty field until the user types.
            /// </summary>
            public string Nombre { get; set; } = "";
        }
    }
}
