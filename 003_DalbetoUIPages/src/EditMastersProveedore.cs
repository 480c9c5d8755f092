/*
 * Shows a form for editing one supplier master record's code, cost and currency, built by
 * hand-written render-tree code rather than markup. On initialization it waits for localization,
 * loads the active currency list and, when Id is positive, fetches the record and copies its
 * values into private fields. The inputs read those fields and write user edits back to them
 * through ValueChanged callbacks. Save checks the code, PUTs an update DTO to the Id-based URL,
 * and then either closes the hosting dialog with the returned data or shows an inline error alert.
 * Cancel closes the dialog with null.
 */
using System.Linq.Expressions;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages;

public class EditMastersProveedore : ComponentBase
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
    /// Key of the record being edited. It appears in both the GET and PUT URLs, but existing values
    /// are fetched only when it is greater than zero.
    /// </summary>
    [Parameter]
    public decimal Id { get; set; }

    /// <summary>
    /// Starts empty, so the currency dropdown has no options until LoadData replaces it.
    /// </summary>
    private List<MonedaDto> monedas = new();
    private string codigo = "";
    private decimal? costo;
    private decimal? idMoneda;
    /// <summary>
    /// Feeds the danger alert's Visible parameter. It is set after a failed save and cleared when a
    /// new save starts.
    /// </summary>
    private bool errorVisible;
    /// <summary>
    /// Feeds the save button's IsBusy parameter, so the button shows BusyText while the PUT is
    /// pending.
    /// </summary>
    private bool isSaving;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenStack>(0);
        builder.AddComponentParameter(1, "Gap", "1rem");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)BuildFormContent);
        builder.CloseComponent();
    }

    private void BuildFormContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenAlert>(0);
        builder.AddComponentParameter(1, "Shade", Shade.Lighter);
        builder.AddComponentParameter(2, "Variant", Variant.Flat);
        builder.AddComponentParameter(3, "Size", AlertSize.Small);
        builder.AddComponentParameter(4, "AlertStyle", AlertStyle.Danger);
        builder.AddComponentParameter(5, "Visible", errorVisible);
        // The alert always shows the same localized message; no detail from the server or the
        // exception reaches it.
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(alert => alert.AddContent(0, L.T("mastersProveedores.errorGuardar"))));
        builder.CloseComponent();

        // Each region gives BuildFieldRow's own sequence numbers, which start at 0, a separate
        // scope. The three rows therefore don't collide with each other or with this fragment's
        // numbers during diffing.
        builder.OpenRegion(7);
        BuildFieldRow(builder, L.T("formularios.codigo"), "codigo", BuildCodigoInput);
        builder.CloseRegion();

        builder.OpenRegion(8);
        BuildFieldRow(builder, L.T("mastersProveedores.costo"), "costo", BuildCostoInput);
        builder.CloseRegion();

        builder.OpenRegion(9);
        BuildFieldRow(builder, L.T("monedas.moneda"), "moneda", BuildMonedaInput);
        builder.CloseRegion();

        builder.OpenComponent<RadzenStack>(10);
        builder.AddComponentParameter(11, "Orientation", Orientation.Horizontal);
        builder.AddComponentParameter(12, "AlignItems", AlignItems.Center);
        builder.AddComponentParameter(13, "JustifyContent", JustifyContent.End);
        builder.AddComponentParameter(14, "Gap", "0.5rem");
        builder.AddAttribute(15, "ChildContent", (RenderFragment)BuildButtons);
        builder.CloseComponent();
    }

    /// <summary>
    /// Puts the label in a 3-of-12 column at medium width and the input in the remaining 9.
    /// componentName is passed as the label's Component so it can match an input's Name.
    /// </summary>
    private static void BuildFieldRow(RenderTreeBuilder builder, string labelText, string componentName, RenderFragment input)
    {
        builder.OpenComponent<RadzenRow>(0);
        builder.AddComponentParameter(1, "style", "margin-bottom: 1rem");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenComponent<RadzenColumn>(0);
            row.AddComponentParameter(1, "SizeMD", (int?)3);
            row.AddAttribute(2, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<RadzenLabel>(0);
                column.AddComponentParameter(1, "Text", labelText);
                column.AddComponentParameter(2, "Component", componentName);
                column.AddComponentParameter(3, "style", "width: 100%");
                column.CloseComponent();
            }));
            row.CloseComponent();

            // Sequence numbers continue from 3 inside the same row fragment, so the two columns
            // keep distinct positions.
            row.OpenComponent<RadzenColumn>(3);
            row.AddComponentParameter(4, "SizeMD", (int?)9);
            row.AddAttribute(5, "ChildContent", input);
            row.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildCodigoInput(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenTextBox>(0);
        builder.AddComponentParameter(1, "style", "display: block; width: 100%");
        builder.AddComponentParameter(2, "Name", "codigo");
        builder.AddComponentParameter(3, "Value", codigo);
        // ValueChanged plus ValueExpression is the pair that @bind-Value would generate. The
        // callback stores each edit in codigo, and the expression identifies that field to the
        // component.
        builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string>(this, value => codigo = value));
        builder.AddComponentParameter(5, "ValueExpression", (Expression<Func<string>>)(() => codigo));
        builder.CloseComponent();
    }

    private void BuildCostoInput(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenNumeric<decimal?>>(0);
        builder.AddComponentParameter(1, "style", "display: block; width: 100%");
        builder.AddComponentParameter(2, "Name", "costo");
        // N2 shows two decimal places, for example 12.5 displays as 12.50. A null cost leaves the
        // box empty.
        builder.AddComponentParameter(3, "Format", "N2");
        builder.AddComponentParameter(4, "Value", costo);
        builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, value => costo = value));
        builder.AddComponentParameter(6, "ValueExpression", (Expression<Func<decimal?>>)(() => costo));
        builder.CloseComponent();
    }

    private void BuildMonedaInput(RenderTreeBuilder builder)
    {
        // Each MonedaDto's Id becomes the selected value and its Nombre the shown text. The bound
        // idMoneda is matched against those Ids.
        builder.OpenComponent<RadzenDropDown<decimal?>>(0);
        builder.AddComponentParameter(1, "ValueProperty", "Id");
        builder.AddComponentParameter(2, "TextProperty", "Nombre");
        builder.AddComponentParameter(3, "Data", (System.Collections.IEnumerable)monedas);
        builder.AddComponentParameter(4, "Style", "width: 100%");
        builder.AddComponentParameter(5, "Value", idMoneda);
        builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, value => idMoneda = value));
        builder.AddComponentParameter(7, "ValueExpression", (Expression<Func<decimal?>>)(() => idMoneda));
        builder.CloseComponent();
    }

    private void BuildButtons(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenButton>(0);
        builder.AddComponentParameter(1, "ButtonStyle", ButtonStyle.Primary);
        // A plain button type means the click runs FormSubmit through the Click callback instead
        // of submitting an HTML form.
        builder.AddComponentParameter(2, "ButtonType", ButtonType.Button);
        builder.AddComponentParameter(3, "Icon", "save");
        builder.AddComponentParameter(4, "Text", L.T("botones.guardar"));
        builder.AddComponentParameter(5, "Variant", Variant.Flat);
        builder.AddComponentParameter(6, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, FormSubmit));
        builder.AddComponentParameter(7, "IsBusy", isSaving);
        builder.AddComponentParameter(8, "BusyText", L.T("botones.guardando"));
        builder.CloseComponent();

        builder.OpenComponent<RadzenButton>(9);
        builder.AddComponentParameter(10, "ButtonStyle", ButtonStyle.Light);
        builder.AddComponentParameter(11, "Text", L.T("common.cancelar"));
        builder.AddComponentParameter(12, "Variant", Variant.Flat);
        builder.AddComponentParameter(13, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelButtonClick));
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        // Awaited before LoadData so the texts used by LoadData's error notification come from
        // loaded translations.
        await L.InitializeAsync();
        await LoadData();
    }

    private async Task LoadData()
    {
        try
        {
            // Cargar monedas
            var monedasResult = await DataService.GetAsync<List<MonedaDto>>("api/monedas?baja=false");
            // A null response becomes an empty list, so the dropdown always receives non-null
            // Data.
            monedas = monedasResult ?? new List<MonedaDto>();

            // Cargar datos del master proveedor si existe
            if (Id > 0)
            {
                // The record comes wrapped in ApiResponse; only its Data is read here, and Success
                // is not checked.
                var result = await DataService.GetAsync<ApiResponse<MasterProveedorDto>>($"api/proveedores/master/{Id}");
                if (result?.Data != null)
                {
                    // A null code becomes an empty string, so the textbox and the save check both
                    // work with a string.
                    codigo = result.Data.Codigo ?? "";
                    costo = result.Data.Costo;
                    idMoneda = result.Data.IdMoneda;
                }
            }
        }
        catch (Exception)
        {
            // Any failure, in either request, produces this one generic notification. Fields
            // assigned before the failure keep their values.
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
        // Only the code is required. Cost and currency may be null and are sent as null, for
        // example a blank cost box sends Costo = null.
        if (string.IsNullOrWhiteSpace(codigo))
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Warning,
                Summary = L.T("common.validacion"),
                Detail = L.T("mastersProveedores.debeIngresarCodigo")
            });
            return;
        }

        try
        {
            isSaving = true;
            errorVisible = false;
            // Renders the busy button and the hidden alert before the PUT is awaited.
            StateHasChanged();

            var dto = new MasterProveedorUpdateDto
            {
                Codigo = codigo,
                Costo = costo,
                IdMoneda = idMoneda
            };

            // Sends only the three editable fields; the server's reply uses the same wrapper as
            // the load.
            var result = await DataService.PutAsync<ApiResponse<MasterProveedorDto>>($"api/proveedores/master/{Id}", dto);
            
            // A null result fails this test just as Success = false does, so both show the alert.
            if (result?.Success == true)
            {
                // Hands the saved record back to whoever opened the dialog, which can tell it
                // apart from the null that cancel returns.
                DialogService.Close(result.Data);
            }
            else
            {
                errorVisible = true;
            }
        }
        catch (Exception)
        {
            // Exceptions are handled like an unsuccessful response: the alert is shown and nothing
            // is rethrown.
            errorVisible = true;
        }
        finally
        {
            // Runs on every path, so the button leaves its busy state after success, failure or an
            // exception.
            isSaving = false;
            StateHasChanged();
        }
    }

    private void CancelButtonClick()
    {
        DialogService.Close(null);
    }

    /// <summary>
    /// Id and Nombre must keep these names, because the dropdown refers to them as the strings "Id"
    /// and "Nombre".
    /// </summary>
    public class MonedaDto
    {
        public decimal Id { get; set; }
        public string? Nombre { get; set; }
    }

    /// <summary>
    /// Shape of the record the API returns; this component reads only Codigo, Costo and IdMoneda
    /// from it.
    /// </summary>
    public class MasterProveedorDto
    {
        public decimal Id { get; set; }
        public decimal? IdArticulo { get; set; }
        public decimal? IdProveedor { get; set; }
        public string? Codigo { get; set; }
        public DateTime? Fecha { get; set; }
        public decimal? Costo { get; set; }
        public decimal? IdMoneda { get; set; }
    }

    /// <summary>
    /// Body of the PUT request, holding just the values the form lets the user change.
    /// </summary>
    public class MasterProveedorUpdateDto
    {
        public string? Codigo { get; set; }
        public decimal? Costo { get; set; }
        public decimal? IdMoneda { get; set; }
    }
}
