/*
 * Shows a dialog form for renaming one attribute detail, built by hand as a render tree of Radzen
 * components. After localization is ready, LoadData fetches the detail for the id parameter and
 * copies it into the form model. Only a successful load sets the loaded flag that reveals the
 * form. Saving sends the model back with a PUT and closes the dialog with true whenever the call
 * returns. An exception instead shows the inline danger alert and keeps the dialog open, and
 * Cancel closes it with false.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages;

public class EditAtributosDetalle : ComponentBase
{
    [Inject] private ILocalizationService L { get; set; } = null!;
    [Inject] NotificationService NotificationService { get; set; } = null!;
    [Inject] DialogService DialogService { get; set; } = null!;
    [Inject] private IDataService DataService { get; set; } = null!;

    [Parameter] public long id { get; set; }
    private bool errorVisible;
    /// <summary>
    /// Replaced as a whole by LoadData; until then it holds Id 0, IdAtributo 0 and an empty name.
    /// </summary>
    private DetalleFormModel detalle = new();
    /// <summary>
    /// Set only after a successful load, so a failed or empty reply leaves the form hidden while
    /// the alert area stays in place.
    /// </summary>
    private bool loaded;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals in rising source order, as Blazor's diffing needs;
        // keep them constant when editing the tree.
        builder.OpenComponent<RadzenColumn>(0);
        builder.AddAttribute(1, "SizeMD", 12);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(column =>
        {
            column.OpenComponent<RadzenAlert>(3);
            column.AddAttribute(4, "Shade", Shade.Lighter);
            column.AddAttribute(5, "Variant", Variant.Flat);
            column.AddAttribute(6, "Size", AlertSize.Small);
            column.AddAttribute(7, "AlertStyle", AlertStyle.Danger);
            column.AddAttribute(8, "Visible", errorVisible);
            column.AddAttribute(9, "ChildContent", (RenderFragment)(alert =>
                alert.AddContent(10, L.T("atributos.errorGuardar"))));
            column.CloseComponent();
            column.AddMarkupContent(11, "\r\n    ");

            column.OpenComponent<RadzenTemplateForm<DetalleFormModel>>(12);
            column.AddAttribute(13, "Data", detalle);
            // With detalle never null here, loaded alone decides visibility. Each render rereads
            // it, so the form appears on the render after LoadData completes.
            column.AddAttribute(14, "Visible", detalle != null && loaded);
            // Submit fires only after the required validator passes. Using this as receiver
            // re-renders the component after FormSubmit, which is how errorVisible reaches the
            // alert.
            column.AddAttribute(15, "Submit", EventCallback.Factory.Create<DetalleFormModel>(this, FormSubmit));
            column.AddAttribute(16, "ChildContent", (RenderFragment<EditContext>)(context => form =>
            {
                form.OpenComponent<RadzenRow>(17);
                form.AddAttribute(18, "style", "margin-bottom: 1rem");
                form.AddAttribute(19, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenComponent<RadzenColumn>(20);
                    row.AddAttribute(21, "SizeMD", 3);
                    row.AddAttribute(22, "ChildContent", (RenderFragment)(labelColumn =>
                    {
                        labelColumn.OpenComponent<RadzenLabel>(23);
                        labelColumn.AddAttribute(24, "Text", L.T("formularios.nombre"));
                        labelColumn.AddAttribute(25, "Component", "nombre");
                        labelColumn.AddAttribute(26, "style", "width: 100%");
                        labelColumn.CloseComponent();
                    }));
                    row.CloseComponent();
                    row.AddMarkupContent(27, "\r\n            ");

                    row.OpenComponent<RadzenColumn>(28);
                    row.AddAttribute(29, "SizeMD", 9);
                    row.AddAttribute(30, "ChildContent", (RenderFragment)(inputColumn =>
                    {
                        inputColumn.OpenComponent<RadzenTextBox>(31);
                        inputColumn.AddAttribute(32, "style", "display: block; width: 100%");
                        inputColumn.AddAttribute(33, "Name", "nombre");
                        inputColumn.AddAttribute(34, "Value", detalle.Nombre);
                        inputColumn.AddAttribute(35, "ValueChanged",
                            EventCallback.Factory.Create<string>(this, value => detalle.Nombre = value));
                        inputColumn.AddAttribute(36, "ValueExpression",
                            (Expression<Func<string>>)(() => detalle.Nombre));
                        inputColumn.CloseComponent();
                        inputColumn.AddMarkupContent(37, "\r\n                ");

                        inputColumn.OpenComponent<RadzenRequiredValidator>(38);
                        inputColumn.AddAttribute(39, "Text", L.T("formularios.campoRequerido"));
                        // Matches the text box's Name, so both strings must change together.
                        inputColumn.AddAttribute(40, "Component", "nombre");
                        inputColumn.CloseComponent();
                    }));
                    row.CloseComponent();
                }));
                form.CloseComponent();
                form.AddMarkupContent(41, "\r\n        ");

                form.OpenComponent<RadzenStack>(42);
                form.AddAttribute(43, "Orientation", Orientation.Horizontal);
                form.AddAttribute(44, "AlignItems", AlignItems.Center);
                form.AddAttribute(45, "JustifyContent", JustifyContent.End);
                form.AddAttribute(46, "Gap", "0.5rem");
                form.AddAttribute(47, "ChildContent", (RenderFragment)(stack =>
                {
                    stack.OpenComponent<RadzenButton>(48);
                    stack.AddAttribute(49, "ButtonStyle", ButtonStyle.Primary);
                    stack.AddAttribute(50, "ButtonType", ButtonType.Submit);
                    stack.AddAttribute(51, "Icon", "save");
                    stack.AddAttribute(52, "Text", L.T("botones.guardar"));
                    stack.AddAttribute(53, "Variant", Variant.Flat);
                    stack.CloseComponent();
                    stack.AddMarkupContent(54, "\r\n            ");

                    stack.OpenComponent<RadzenButton>(55);
                    stack.AddAttribute(56, "ButtonStyle", ButtonStyle.Light);
                    stack.AddAttribute(57, "Text", L.T("common.cancelar"));
                    stack.AddAttribute(58, "Variant", Variant.Flat);
                    stack.AddAttribute(59, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelButtonClick));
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
        // Localization is awaited before loading so the notification texts built with L.T come
        // from a ready service.
        await L.InitializeAsync();
        await LoadData();
    }

    private async Task LoadData()
    {
        try
        {
            // Any reply without Success true and non-null Data leaves loaded false with no
            // notification; only an exception raises one.
            var response = await DataService.GetAsync<ApiResponse<AtributoDetalleDto>>(
                $"api/atributos/detalles/{id}");
            if (response?.Success == true && response.Data != null)
            {
                // A null IdAtributo from the server becomes 0 here, and that 0 is what a later
                // save sends back.
                detalle = new DetalleFormModel
                {
                    Id = response.Data.Id,
                    IdAtributo = response.Data.IdAtributo ?? 0,
                    Nombre = response.Data.Nombre ?? ""
                };
                loaded = true;
            }
        }
        catch (Exception)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("atributos.errorCargar")
            });
        }
    }

    private async Task FormSubmit()
    {
        try
        {
            // Cleared before the request so a new attempt starts without the previous alert.
            errorVisible = false;
            // The reply is typed as object and not inspected, so any return without an exception
            // counts as saved. The route uses the id parameter while the body carries the loaded
            // Id and IdAtributo.
            var response = await DataService.PutAsync<object>(
                $"api/atributos/detalles/{id}",
                new AtributoDetalleUpdateDto
                {
                    Id = detalle.Id,
                    IdAtributo = detalle.IdAtributo,
                    Nombre = detalle.Nombre
                });
            DialogService.Close(true);
        }
        catch (Exception)
        {
            // Only a thrown exception reaches this alert; the dialog stays open for another try.
            errorVisible = true;
        }
    }

    private void CancelButtonClick()
    {
        // False tells the opener nothing was saved.
        DialogService.Close(false);
    }

    /// <summary>
    /// Form-bound copy of the detail. IdAtributo is carried through unchanged from load to save,
    /// since the form has no field for it.
    /// </summary>
    public class DetalleFormModel
    {
        public long Id { get; set; }
        public long IdAtributo { get; set; }
        public string Nombre { get; set; } = "";
    }
}
