/*
 * Renders a form for creating a payment method, with a name, an image text and a category, and
 * saves it through the data service. The UI is built in code through BuildRenderTree. The input
 * fields write straight into private fields that FormSubmit later reads. On start-up, localization
 * is initialized, a category passed in by the parent is applied and the category list is loaded. A
 * successful POST closes the surrounding Radzen dialog with the created item, and Cancel closes it
 * with null.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Dalbeto.UI.Services;
using Dalbeto.Shared.Models.DTOs;

namespace Dalbeto.UI.Pages
{
    /// <summary>
    /// Rendering and FormSubmit share the private fields below, so a value typed into an input is
    /// exactly what gets posted.
    /// </summary>
    public class AddMediosPago : ComponentBase
    {
        /// <summary>
        /// Every visible text goes through L, so InitializeAsync is awaited before anything else in
        /// OnInitializedAsync.
        /// </summary>
        [Inject]
        private ILocalizationService L { get; set; } = default!;

        [Inject]
        private NotificationService NotificationService { get; set; } = default!;

        [Inject]
        private DialogService DialogService { get; set; } = default!;

        [Inject]
        private IDataService DataService { get; set; } = default!;

        /// <summary>
        /// Only a value greater than 0 counts: it preselects the category and locks the dropdown.
        /// Null, 0 or a negative value leaves the choice free.
        /// </summary>
        [Parameter]
        public decimal? IdCategoria { get; set; }

        /// <summary>
        /// Starts as an empty list, so a render that happens before LoadData finishes shows an
        /// empty dropdown rather than failing on null.
        /// </summary>
        private List<MediosPagosCategoriaDto> categorias = new();
        private string nombre = "";
        private string imagen = "";
        /// <summary>
        /// This is the bound dropdown value sent on save. It can end up null because the dropdown
        /// allows clearing and no check requires a category.
        /// </summary>
        private decimal? idCategoria;
        /// <summary>
        /// Controls the danger alert. It is reset at the start of each save attempt and set again
        /// only on failure.
        /// </summary>
        private bool errorVisible = false;
        private bool isSaving = false;
        /// <summary>
        /// Computed once in OnInitializedAsync. Later changes to IdCategoria do not re-enable or
        /// re-disable the dropdown.
        /// </summary>
        private bool hasIdCategoriaValue = false;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Nested RenderFragment lambdas each get their own builder and sequence space, so
            // restarting at 0 inside them is valid. Within one builder the numbers must stay fixed
            // constants so the diffing can match frames between renders.
            builder.OpenComponent<RadzenStack>(0);
            builder.AddComponentParameter(1, "Gap", "1rem");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<RadzenAlert>(0);
                stack.AddComponentParameter(1, "Shade", Shade.Lighter);
                stack.AddComponentParameter(2, "Variant", Variant.Flat);
                stack.AddComponentParameter(3, "Size", AlertSize.Small);
                stack.AddComponentParameter(4, "AlertStyle", AlertStyle.Danger);
                stack.AddComponentParameter(5, "Visible", errorVisible);
                stack.AddAttribute(6, "ChildContent", (RenderFragment)(alert =>
                {
                    alert.AddContent(0, L.T("mediosPago.errorGuardar"));
                }));
                stack.CloseComponent();

                // BuildFieldRow uses sequence, sequence+1 and sequence+2 of the stack builder.
                // Rows therefore start at 10, 20 and 30, and the button stack at 40, so no two
                // frames in this builder share a number.
                BuildFieldRow(stack, 10, L.T("formularios.nombre"), "nombre", column =>
                {
                    column.OpenComponent<RadzenTextBox>(0);
                    column.AddComponentParameter(1, "style", "display: block; width: 100%");
                    column.AddComponentParameter(2, "Name", "nombre");
                    column.AddComponentParameter(3, "Value", nombre);
                    // This is manual two-way binding. ValueChanged stores the typed text, and
                    // ValueExpression tells the Radzen component which field it is bound to.
                    column.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string>(this, value => nombre = value));
                    column.AddComponentParameter(5, "ValueExpression", (Expression<Func<string>>)(() => nombre));
                    column.CloseComponent();
                });

                BuildFieldRow(stack, 20, L.T("mediosPago.imagen"), "imagen", column =>
                {
                    column.OpenComponent<RadzenTextBox>(0);
                    column.AddComponentParameter(1, "style", "display: block; width: 100%");
                    column.AddComponentParameter(2, "Name", "imagen");
                    column.AddComponentParameter(3, "Value", imagen);
                    column.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string>(this, value => imagen = value));
                    column.AddComponentParameter(5, "ValueExpression", (Expression<Func<string>>)(() => imagen));
                    column.CloseComponent();
                });

                BuildFieldRow(stack, 30, L.T("mediosPago.categoria"), "categoria", column =>
                {
                    column.OpenComponent<RadzenDropDown<decimal?>>(0);
                    // Radzen reads Nombre for the display text and Id for the value from each
                    // MediosPagosCategoriaDto. The decimal Id fills the decimal? value.
                    column.AddComponentParameter(1, "Data", (System.Collections.IEnumerable)categorias);
                    column.AddComponentParameter(2, "TextProperty", "Nombre");
                    column.AddComponentParameter(3, "ValueProperty", "Id");
                    column.AddComponentParameter(4, "AllowClear", true);
                    // Locked when the parent supplied a valid category, so the preselected
                    // idCategoria cannot be changed.
                    column.AddComponentParameter(5, "Disabled", hasIdCategoriaValue);
                    column.AddComponentParameter(6, "Placeholder", L.T("mediosPago.seleccionarCategoria"));
                    column.AddComponentParameter(7, "style", "display: block; width: 100%");
                    column.AddComponentParameter(8, "Name", "categoria");
                    column.AddComponentParameter(9, "Value", idCategoria);
                    column.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, value => idCategoria = value));
                    column.AddComponentParameter(11, "ValueExpression", (Expression<Func<decimal?>>)(() => idCategoria));
                    column.CloseComponent();
                });

                stack.OpenComponent<RadzenStack>(40);
                stack.AddComponentParameter(41, "Orientation", Orientation.Horizontal);
                stack.AddComponentParameter(42, "AlignItems", AlignItems.Center);
                stack.AddComponentParameter(43, "JustifyContent", JustifyContent.End);
                stack.AddComponentParameter(44, "Gap", "0.5rem");
                stack.AddAttribute(45, "ChildContent", (RenderFragment)(buttons =>
                {
                    buttons.OpenComponent<RadzenButton>(0);
                    buttons.AddComponentParameter(1, "ButtonStyle", ButtonStyle.Primary);
                    // A plain button, not a submit, so saving starts only through the Click
                    // callback below.
                    buttons.AddComponentParameter(2, "ButtonType", ButtonType.Button);
                    buttons.AddComponentParameter(3, "Icon", "save");
                    buttons.AddComponentParameter(4, "Text", L.T("botones.guardar"));
                    buttons.AddComponentParameter(5, "Variant", Variant.Flat);
                    buttons.AddComponentParameter(6, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, FormSubmit));
                    // While isSaving is true, the button shows BusyText. This keeps the user from
                    // starting a second save mid-request.
                    buttons.AddComponentParameter(7, "IsBusy", isSaving);
                    buttons.AddComponentParameter(8, "BusyText", L.T("botones.guardando"));
                    buttons.CloseComponent();

                    buttons.OpenComponent<RadzenButton>(10);
                    buttons.AddComponentParameter(11, "ButtonStyle", ButtonStyle.Light);
                    buttons.AddComponentParameter(12, "Text", L.T("common.cancelar"));
                    buttons.AddComponentParameter(13, "Variant", Variant.Flat);
                    buttons.AddComponentParameter(14, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelButtonClick));
                    buttons.CloseComponent();
                }));
                stack.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Lays out one label and input row. The label takes 3 of 12 columns from medium screens
        /// up, and the input takes the other 9. The label's Component value matches the input's
        /// Name, which ties the label to its field.
        /// </summary>
        private static void BuildFieldRow(RenderTreeBuilder builder, int sequence, string labelText, string component, RenderFragment input)
        {
            builder.OpenComponent<RadzenRow>(sequence);
            builder.AddComponentParameter(sequence + 1, "style", "margin-bottom: 1rem");
            builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenColumn>(0);
                row.AddComponentParameter(1, "SizeMD", (int?)3);
                row.AddAttribute(2, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenLabel>(0);
                    column.AddComponentParameter(1, "Text", labelText);
                    column.AddComponentParameter(2, "Component", component);
                    column.AddComponentParameter(3, "style", "width: 100%");
                    column.CloseComponent();
                }));
                row.CloseComponent();

                row.OpenComponent<RadzenColumn>(3);
                row.AddComponentParameter(4, "SizeMD", (int?)9);
                row.AddAttribute(5, "ChildContent", input);
                row.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Localization comes first because LoadData's error notification uses translated texts.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await L.InitializeAsync();

            // Check if we have a valid IdCategoria (greater than 0)
            hasIdCategoriaValue = IdCategoria.HasValue && IdCategoria.Value > 0;

            // Si hay un IdCategoria del padre, lo establecemos y deshabilitamos el dropdown
            if (hasIdCategoriaValue)
            {
                idCategoria = IdCategoria;
            }

            await LoadData();
        }

        /// <summary>
        /// A null response becomes an empty list. If the call throws, an error notification is
        /// shown and the list keeps its previous contents, which are empty on first load.
        /// </summary>
        private async Task LoadData()
        {
            try
            {
                // Cargar categorías
                var categoriasData = await DataService.GetAsync<List<MediosPagosCategoriaDto>>("api/mediospagoscategorias");
                categorias = categoriasData ?? new List<MediosPagosCategoriaDto>();
            }
            catch (Exception)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("common.error"),
                    Detail = L.T("mediosPago.errorCargarCategorias")
                });
            }
        }

        /// <summary>
        /// Validates the name, marks the form busy, and posts a MediosPagoCreateDto. On success it
        /// closes the dialog. On a failed response or an exception it shows the alert and keeps the
        /// dialog open with the entered values.
        /// </summary>
        private async Task FormSubmit()
        {
            // Empty or whitespace-only names such as "  " are rejected with a warning. Imagen and
            // the category are not checked, so they may be sent empty or null.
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
                // Re-renders now so the busy button and hidden alert show while the POST is still
                // pending, not only after it returns.
                StateHasChanged();

                var model = new MediosPagoCreateDto
                {
                    Nombre = nombre,
                    Imagen = imagen,
                    IdCategoria = idCategoria
                };

                var response = await DataService.PostAsync<ApiResponse<MediosPagoDto>>("api/mediospagos", model);

                // A null response and Success false are both treated as failures.
                if (response?.Success == true)
                {
                    // Hands the created item back to whatever opened the dialog.
                    DialogService.Close(response.Data);
                }
                else
                {
                    errorVisible = true;
                }
            }
            catch (Exception)
            {
                errorVisible = true;
            }
            finally
            {
                isSaving = false;
                // Runs after success, failure or exception, so the button never stays stuck in its
                // busy state.
                StateHasChanged();
            }
        }

        private void CancelButtonClick()
        {
            // A null result tells the opener that nothing was created.
            DialogService.Close(null);
        }

        /// <summary>
        /// Category rows loaded from the categories endpoint. Its property names must stay Id and
        /// Nombre, because the dropdown refers to them by name.
        /// </summary>
        public class MediosPagosCategoriaDto
        {
            public decimal Id { get; set; }
            public string Nombre { get; set; }
        }

        /// <summary>
        /// The created payment method, as carried in the Data of the ApiResponse returned by the
        /// POST.
        /// </summary>
        public class MediosPagoDto
        {
            public decimal Id { get; set; }
            public decimal? IdCategoria { get; set; }
            public string Nombre { get; set; }
            public string Imagen { get; set; }
            public string CategoriaNombre { get; set; }
        }

        /// <summary>
        /// Request body for the POST. IdCategoria is nullable, so a payment method can be created
        /// without a category.
        /// </summary>
        public class MediosPagoCreateDto
        {
            public decimal? IdCategoria { get; set; }
            public string Nombre { get; set; }
            public string Imagen { get; set; }
        }
    }
}
