/*
 * Renders a form for adding one payment to a movement and posts it to the API, closing the dialog
 * with the saved record on success. The caller can pass IdMovimiento and IdTipoPago;
 * SetParametersAsync copies them into a fresh PagosMovimientoDto before the base class applies
 * parameters, and a supplied payment type also locks the drop-down. OnInitializedAsync first
 * initializes localization and then loads the payment-type lookup that fills the drop-down. The
 * form binds the amount and the payment type to the DTO, and FormSubmit posts it, showing the
 * error alert on any failure. The nested DTO classes give the form and the lookup their data
 * shapes.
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

[Route("/add-pagos-movimiento")]
public partial class AddPagosMovimiento : ComponentBase
{
    [Inject]
    private ILocalizationService L { get; set; } = null!;

    [Inject]
    private NotificationService NotificationService { get; set; } = null!;

    [Inject]
    private DialogService DialogService { get; set; } = null!;

    [Inject]
    private NavigationManager NavigationManager { get; set; } = null!;

    [Inject]
    private IDataService DataService { get; set; } = null!;

    /// <summary>
    /// Replaced with a new instance on every SetParametersAsync call, so values typed before a
    /// parameter update are lost.
    /// </summary>
    private PagosMovimientoDto pagosMovimiento = new();
    /// <summary>
    /// Set to true when the save fails or throws; nothing here clears it.
    /// </summary>
    private bool errorVisible;

    // Datos para lookups
    private List<TipoPagoLookupDto> tiposPagos = new();

    [Parameter]
    public decimal? IdMovimiento { get; set; }

    [Parameter]
    public decimal? IdTipoPago { get; set; }

    // Flag para saber si tenemos un valor para el DropDown
    private bool hasIdTipoPagoValue = false;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, L.T("pagosMovimientos.titulo"));
        }));
        builder.CloseComponent();

        builder.OpenComponent<RadzenColumn>(4);
        builder.AddAttribute(5, "SizeMD", (int?)12);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(column =>
        {
            column.OpenComponent<RadzenAlert>(7);
            column.AddAttribute(8, "Shade", Shade.Lighter);
            column.AddAttribute(9, "Variant", Variant.Flat);
            column.AddAttribute(10, "Size", AlertSize.Small);
            column.AddAttribute(11, "AlertStyle", AlertStyle.Danger);
            column.AddAttribute(12, "Visible", errorVisible);
            column.AddAttribute(13, "ChildContent", (RenderFragment)(alert =>
            {
                alert.AddContent(14, L.T("pagosMovimientos.errorGuardar"));
            }));
            column.CloseComponent();

            column.OpenComponent<RadzenTemplateForm<PagosMovimientoDto>>(16);
            column.AddAttribute(17, "Data", pagosMovimiento);
            // The DTO is created at field initialization and in every SetParametersAsync, so this
            // condition holds whenever the component renders.
            column.AddAttribute(18, "Visible", pagosMovimiento != null);
            column.AddAttribute(19, "Submit", EventCallback.Factory.Create<PagosMovimientoDto>(this, FormSubmit));
            column.AddAttribute(20, "ChildContent", (RenderFragment<EditContext>)(context => form =>
            {
                form.OpenComponent<RadzenRow>(21);
                form.AddAttribute(22, "style", "margin-bottom: 1rem");
                form.AddAttribute(23, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenComponent<RadzenColumn>(24);
                    row.AddAttribute(25, "SizeMD", (int?)3);
                    row.AddAttribute(26, "ChildContent", (RenderFragment)(cell =>
                    {
                        cell.OpenComponent<RadzenLabel>(27);
                        cell.AddAttribute(28, "Text", L.T("formularios.importe"));
                        // Matches the Name of the numeric input below, which ties this label to
                        // that input.
                        cell.AddAttribute(29, "Component", "importe");
                        cell.AddAttribute(30, "style", "width: 100%");
                        cell.CloseComponent();
                    }));
                    row.CloseComponent();

                    row.OpenComponent<RadzenColumn>(32);
                    row.AddAttribute(33, "SizeMD", (int?)9);
                    row.AddAttribute(34, "ChildContent", (RenderFragment)(cell =>
                    {
                        // A nullable decimal lets the amount stay empty until the user enters it.
                        cell.OpenComponent<RadzenNumeric<decimal?>>(35);
                        cell.AddAttribute(36, "Style", "display: block; width: 100%");
                        cell.AddAttribute(37, "Name", "importe");
                        cell.AddAttribute(38, "Value", pagosMovimiento.Importe);
                        cell.AddAttribute(39, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, value =>
                        {
                            pagosMovimiento.Importe = value;
                        }));
                        cell.AddAttribute(40, "ValueExpression", (Expression<Func<decimal?>>)(() => pagosMovimiento.Importe));
                        cell.CloseComponent();
                    }));
                    row.CloseComponent();
                }));
                form.CloseComponent();

                form.OpenComponent<RadzenRow>(42);
                form.AddAttribute(43, "style", "margin-bottom: 1rem");
                form.AddAttribute(44, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenComponent<RadzenColumn>(45);
                    row.AddAttribute(46, "SizeMD", (int?)3);
                    row.AddAttribute(47, "ChildContent", (RenderFragment)(cell =>
                    {
                        cell.OpenComponent<RadzenLabel>(48);
                        cell.AddAttribute(49, "Text", L.T("pagosMovimientos.tipoPago"));
                        cell.AddAttribute(50, "Component", "TiposPago");
                        cell.AddAttribute(51, "style", "width: 100%");
                        cell.CloseComponent();
                    }));
                    row.CloseComponent();

                    row.OpenComponent<RadzenColumn>(53);
                    row.AddAttribute(54, "SizeMD", (int?)9);
                    row.AddAttribute(55, "ChildContent", (RenderFragment)(cell =>
                    {
                        // Options come from tiposPagos: each item shows Nombre and selects its Id,
                        // so the bound value is a TipoPagoLookupDto Id.
                        cell.OpenComponent<RadzenDropDown<decimal?>>(56);
                        cell.AddAttribute(57, "Data", tiposPagos);
                        cell.AddAttribute(58, "TextProperty", "Nombre");
                        cell.AddAttribute(59, "ValueProperty", "Id");
                        // Clearing the selection sets IdTipoPago back to null.
                        cell.AddAttribute(60, "AllowClear", true);
                        // A preset payment type stays fixed; the user cannot change what the
                        // caller passed.
                        cell.AddAttribute(61, "Disabled", hasIdTipoPagoValue);
                        cell.AddAttribute(62, "Placeholder", L.T("pagosMovimientos.seleccionarTipoPago"));
                        cell.AddAttribute(63, "Style", "display: block; width: 100%");
                        cell.AddAttribute(64, "Name", "id_tipo_pago");
                        cell.AddAttribute(65, "Value", pagosMovimiento.IdTipoPago);
                        cell.AddAttribute(66, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, value =>
                        {
                            pagosMovimiento.IdTipoPago = value;
                        }));
                        cell.AddAttribute(67, "ValueExpression", (Expression<Func<decimal?>>)(() => pagosMovimiento.IdTipoPago));
                        cell.CloseComponent();
                    }));
                    row.CloseComponent();
                }));
                form.CloseComponent();

                form.OpenComponent<RadzenStack>(69);
                form.AddAttribute(70, "Orientation", Orientation.Horizontal);
                form.AddAttribute(71, "AlignItems", AlignItems.Center);
                form.AddAttribute(72, "JustifyContent", JustifyContent.End);
                form.AddAttribute(73, "Gap", "0.5rem");
                form.AddAttribute(74, "ChildContent", (RenderFragment)(stack =>
                {
                    stack.OpenComponent<RadzenButton>(75);
                    stack.AddAttribute(76, "ButtonStyle", ButtonStyle.Primary);
                    stack.AddAttribute(77, "ButtonType", ButtonType.Submit);
                    stack.AddAttribute(78, "Icon", "save");
                    stack.AddAttribute(79, "Text", L.T("botones.guardar"));
                    stack.AddAttribute(80, "Variant", Variant.Flat);
                    stack.CloseComponent();

                    stack.OpenComponent<RadzenButton>(82);
                    stack.AddAttribute(83, "ButtonStyle", ButtonStyle.Light);
                    stack.AddAttribute(84, "Text", L.T("common.cancelar"));
                    stack.AddAttribute(85, "Variant", Variant.Flat);
                    stack.AddAttribute(86, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelButtonClick));
                    stack.CloseComponent();
                }));
                form.CloseComponent();
            }));
            column.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Localization must finish first, because LoadData's error toast reads its text through L.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await L.InitializeAsync();
        await LoadData();
    }

    /// <summary>
    /// Runs before every parameter application, including the first, so the DTO is prefilled before
    /// OnInitializedAsync and the first render.
    /// </summary>
    public override async Task SetParametersAsync(ParameterView parameters)
    {
        pagosMovimiento = new PagosMovimientoDto();

        // A parameter that is missing or null leaves the DTO field at null; for example
        // IdMovimiento = 5 gives pagosMovimiento.IdMovimiento = 5.
        if (parameters.TryGetValue<decimal?>(nameof(IdMovimiento), out var idMovimientoParam) && idMovimientoParam.HasValue)
        {
            pagosMovimiento.IdMovimiento = idMovimientoParam;
        }

        if (parameters.TryGetValue<decimal?>(nameof(IdTipoPago), out var idTipoPagoParam) && idTipoPagoParam.HasValue)
        {
            pagosMovimiento.IdTipoPago = idTipoPagoParam;
            hasIdTipoPagoValue = true;
        }

        // The base call assigns the parameter properties and, on the first call, triggers
        // initialization.
        await base.SetParametersAsync(parameters);
    }

    private async Task LoadData()
    {
        try
        {
            var response = await DataService.GetAsync<List<TipoPagoLookupDto>>("api/lookup/tipos-pagos");
            // A null response turns into an empty list, so the drop-down never receives null.
            tiposPagos = response ?? new List<TipoPagoLookupDto>();
        }
        catch (Exception)
        {
            // On an exception tiposPagos keeps its previous value, which is the empty list on the
            // first load, and a toast reports the failure.
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("common.errorCargarDatos")
            });
        }
    }


    /// <summary>
    /// Posts the DTO without checking fields here; whatever the form holds, including null amount
    /// or type, is sent.
    /// </summary>
    private async Task FormSubmit()
    {
        try
        {
            var response = await DataService.PostAsync<ApiResponse<PagosMovimientoDto>>("api/pagos-movimientos", pagosMovimiento);

            // A null response and Success == false both show the alert.
            if (response?.Success == true)
            {
                // Returns the saved record from the API as the dialog result.
                DialogService.Close(response.Data);
            }
            else
            {
                errorVisible = true;
            }
        }
        catch (Exception)
        {
            // Exceptions only raise the alert; unlike the load error, no toast is shown.
            errorVisible = true;
        }
    }

    /// <summary>
    /// A null dialog result tells the opener nothing was saved.
    /// </summary>
    private void CancelButtonClick() => DialogService.Close(null);

    /// <summary>
    /// The form model and the POST body; Id is never set by the form, so it keeps its default of 0.
    /// </summary>
    public class PagosMovimientoDto
    {
        public decimal Id { get; set; }
        public decimal? IdMovimiento { get; set; }
        public decimal? IdTipoPago { get; set; }
        public decimal? Importe { get; set; }
    }

    // Clases DTO para lookups
    public class TipoPagoLookupDto
    {
        public decimal Id { get; set; }
        public string Nombre { get; set; } = null!;
    }
}
