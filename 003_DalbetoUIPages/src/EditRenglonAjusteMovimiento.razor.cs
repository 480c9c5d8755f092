/*
 * A Blazor page, built by hand in BuildRenderTree and typically shown in a Radzen dialog, that
 * edits the quantity of one line of a stock adjustment movement. On initialization it loads the
 * line through DataService, using IdMovimiento and IdRenglon in the URL. It then renders an image,
 * a read-only description and a numeric input bound to the cantidad field. Submitting rejects
 * quantities of zero or less, PUTs only the new quantity to the same URL and closes the dialog
 * with true on success. Cancel closes it with null. The isLoading, isSaving and errorVisible flags
 * are set by the async methods and read on the next render.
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

[Route("/edit-renglon-ajuste-movimiento")]
public class EditRenglonAjusteMovimiento : ComponentBase
{
    [Inject]
    ILocalizationService    L                 { get; set; } = default!;
    [Inject]
    NotificationService     NotificationService { get; set; } = default!;
    [Inject]
    DialogService           DialogService     { get; set; } = default!;
    [Inject]
    IDataService            DataService       { get; set; } = default!;

    [Parameter]
    public decimal IdMovimiento { get; set; }
    [Parameter]
    public decimal IdRenglon { get; set; }

    /// <summary>
    /// Stays null until a load succeeds with data, and the form is rendered only while it is
    /// non-null.
    /// </summary>
    private RenglonDetailDto?  renglon;
    /// <summary>
    /// The edited quantity is held apart from renglon.Cantidad, so typing never changes the loaded
    /// DTO, and only this value is sent on save.
    /// </summary>
    private decimal            cantidad;
    /// <summary>
    /// Starts true so the first render, which can occur before the load finishes, shows the
    /// progress bar rather than an empty page.
    /// </summary>
    private bool               isLoading  = true;
    private bool               isSaving;
    /// <summary>
    /// Set only by FormSubmit; it controls the alert that reports a quantity of zero or less.
    /// </summary>
    private bool               errorVisible;

    /// <summary>
    /// The integer arguments are fixed sequence numbers per call site, which Blazor's diff uses to
    /// match frames between renders, so they must not be computed or reordered at run time.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
            title.AddContent(2, L.T("ajustesStock.editarCantidad"))));
        builder.CloseComponent();

        builder.OpenComponent<RadzenColumn>(3);
        builder.AddAttribute(4, "SizeMD", 12);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)BuildContent);
        builder.CloseComponent();
    }

    private void BuildContent(RenderTreeBuilder builder)
    {
        // The alert is always emitted and shown or hidden through Visible, so it sits above the
        // progress bar or the form in both states.
        builder.OpenComponent<RadzenAlert>(0);
        builder.AddAttribute(1, "Shade", Shade.Lighter);
        builder.AddAttribute(2, "Variant", Variant.Flat);
        builder.AddAttribute(3, "Size", AlertSize.Small);
        builder.AddAttribute(4, "AlertStyle", AlertStyle.Danger);
        builder.AddAttribute(5, "Visible", errorVisible);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(alert =>
            alert.AddContent(7, L.T("ajustesStock.cantidadMayorCero"))));
        builder.CloseComponent();

        // Three outcomes: loading shows a progress bar, a loaded line shows the form, and a
        // finished load with no line shows only the (hidden) alert.
        if (isLoading)
        {
            builder.OpenComponent<RadzenProgressBar>(8);
            builder.AddAttribute(9, "Mode", ProgressBarMode.Indeterminate);
            builder.AddAttribute(10, "Style", "width: 100%");
            builder.CloseComponent();
        }
        else if (renglon != null)
        {
            builder.OpenComponent<RadzenTemplateForm<RenglonDetailDto>>(11);
            builder.AddAttribute(12, "Data", renglon);
            builder.AddAttribute(13, "Submit", EventCallback.Factory.Create<RenglonDetailDto>(this, FormSubmit));
            // The EditContext argument is ignored; the lambda just returns BuildForm as the form
            // body.
            builder.AddAttribute(14, "ChildContent", (RenderFragment<EditContext>)(context => BuildForm));
            builder.CloseComponent();
        }
    }

    private void BuildForm(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenRow>(0);
        builder.AddAttribute(1, "style", "margin-bottom: 1rem");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenComponent<RadzenColumn>(3);
            row.AddAttribute(4, "SizeMD", 4);
            row.AddAttribute(5, "Style", "text-align: center");
            row.AddAttribute(6, "ChildContent", (RenderFragment)(imageColumn =>
            {
                // The null-forgiving operator relies on BuildForm being reached only from the
                // renglon != null branch; no image element is emitted when Imagen is null or
                // empty.
                if (!string.IsNullOrEmpty(renglon!.Imagen))
                {
                    imageColumn.OpenComponent<RadzenImage>(7);
                    imageColumn.AddAttribute(8, "Style", "width: 191px; height: 160px; object-fit: contain");
                    imageColumn.AddAttribute(9, "Path", renglon.Imagen);
                    imageColumn.CloseComponent();
                }
            }));
            row.CloseComponent();

            row.OpenComponent<RadzenColumn>(10);
            row.AddAttribute(11, "SizeMD", 8);
            row.AddAttribute(12, "ChildContent", (RenderFragment)BuildDetailColumn);
            row.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<RadzenStack>(13);
        builder.AddAttribute(14, "Orientation", Orientation.Horizontal);
        builder.AddAttribute(15, "AlignItems", AlignItems.Center);
        builder.AddAttribute(16, "JustifyContent", JustifyContent.End);
        builder.AddAttribute(17, "Gap", "0.5rem");
        builder.AddAttribute(18, "Style", "margin-top: 20px");
        builder.AddAttribute(19, "ChildContent", (RenderFragment)(buttons =>
        {
            buttons.OpenComponent<RadzenButton>(20);
            buttons.AddAttribute(21, "ButtonStyle", ButtonStyle.Primary);
            // As a Submit-type button inside the template form, it triggers the form's Submit
            // callback, FormSubmit, instead of a Click handler.
            buttons.AddAttribute(22, "ButtonType", ButtonType.Submit);
            buttons.AddAttribute(23, "Icon", "save");
            buttons.AddAttribute(24, "Text", L.T("botones.guardar"));
            buttons.AddAttribute(25, "Variant", Variant.Flat);
            // Reflects isSaving, which FormSubmit sets around the PUT, so the button shows
            // BusyText while the request is in flight.
            buttons.AddAttribute(26, "IsBusy", isSaving);
            buttons.AddAttribute(27, "BusyText", L.T("botones.guardando"));
            buttons.CloseComponent();

            buttons.OpenComponent<RadzenButton>(28);
            buttons.AddAttribute(29, "ButtonStyle", ButtonStyle.Light);
            buttons.AddAttribute(30, "Text", L.T("common.cancelar"));
            buttons.AddAttribute(31, "Variant", Variant.Flat);
            buttons.AddAttribute(32, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelButtonClick));
            buttons.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildDetailColumn(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenRow>(0);
        builder.AddAttribute(1, "style", "margin-bottom: 1rem; margin-top: 20px; margin-left: 20px");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenComponent<RadzenTextArea>(3);
            row.AddAttribute(4, "style", "display: block; width: 100%");
            row.AddAttribute(5, "Value", renglon!.Descripcion);
            row.AddAttribute(6, "Name", "nombre");
            row.AddAttribute(7, "ReadOnly", true);
            row.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<RadzenRow>(8);
        builder.AddAttribute(9, "style", "margin-bottom: 1rem; margin-top: 20px; margin-left: 20px");
        builder.AddAttribute(10, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenComponent<RadzenColumn>(11);
            row.AddAttribute(12, "SizeMD", 3);
            row.AddAttribute(13, "ChildContent", (RenderFragment)(labelColumn =>
            {
                labelColumn.OpenComponent<RadzenLabel>(14);
                labelColumn.AddAttribute(15, "Text", L.T("ajustesStock.cantidad"));
                // Matches the numeric input's Name "cantidad", linking the label to that input.
                labelColumn.AddAttribute(16, "Component", "cantidad");
                labelColumn.AddAttribute(17, "style", "width: 100%");
                labelColumn.CloseComponent();
            }));
            row.CloseComponent();

            row.OpenComponent<RadzenColumn>(18);
            row.AddAttribute(19, "SizeMD", 9);
            row.AddAttribute(20, "ChildContent", (RenderFragment)(inputColumn =>
            {
                inputColumn.OpenComponent<RadzenNumeric<decimal>>(21);
                inputColumn.AddAttribute(22, "style", "display: block; width: 100%");
                inputColumn.AddAttribute(23, "Name", "cantidad");
                inputColumn.AddAttribute(24, "Value", cantidad);
                // Writes back into the page's cantidad field rather than into renglon, keeping the
                // DTO unchanged.
                inputColumn.AddAttribute(25, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => cantidad = value));
                // Gives the input the field identifier it needs to work inside the form's
                // EditContext along with Value and ValueChanged.
                inputColumn.AddAttribute(26, "ValueExpression", (Expression<Func<decimal>>)(() => cantidad));
                inputColumn.CloseComponent();
            }));
            row.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        // Localization is initialized first, then the line is loaded; both are awaited in that
        // order.
        await L.InitializeAsync();
        await LoadData();
    }

    private async Task LoadData()
    {
        try
        {
            isLoading = true;

            var response = await DataService.GetAsync<ApiResponse<RenglonDetailDto>>(
                $"api/ajustesstock/{IdMovimiento}/renglones/{IdRenglon}");

            // A null response, Success other than true or missing Data leaves renglon null, so no
            // form appears and no notification is raised; only an exception reaches the catch
            // block.
            if (response?.Success == true && response.Data != null)
            {
                renglon  = response.Data;
                // A missing quantity defaults to 1: Cantidad null gives cantidad 1, while Cantidad
                // 5 gives 5.
                cantidad = renglon.Cantidad ?? 1;
            }
        }
        catch (Exception)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary  = L.T("common.error"),
                Detail   = L.T("ajustesStock.errorCargarRenglon")
            });
        }
        finally
        {
            // Runs on success, failure and exception alike, so the progress bar never stays on
            // screen after the call ends.
            isLoading = false;
        }
    }

    private async Task FormSubmit()
    {
        // Rejects zero and negatives, for example 0 or -2, before any request; a fractional value
        // such as 0.5 passes.
        if (cantidad <= 0)
        {
            errorVisible = true;
            return;
        }

        // Clears an alert left by an earlier rejected attempt once the value is valid.
        errorVisible = false;

        try
        {
            isSaving = true;

            // The body carries only the quantity; the line is identified by the two ids in the
            // URL.
            var request = new { Cantidad = cantidad };

            var response = await DataService.PutAsync<ApiResponse>(
                $"api/ajustesstock/{IdMovimiento}/renglones/{IdRenglon}", request);

            if (response?.Success == true)
            {
                // Returns true to whoever opened the dialog, which lets it tell a saved edit from
                // the null that CancelButtonClick returns.
                DialogService.Close(true);
            }
            else
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary  = L.T("common.error"),
                    Detail   = response?.Error ?? L.T("ajustesStock.errorActualizarRenglon")
                });
            }
        }
        catch (Exception)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary  = L.T("common.error"),
                Detail   = L.T("ajustesStock.errorActualizarRenglon")
            });
        }
        finally
        {
            // Reset in finally so the save button leaves its busy state after success, failure or
            // an exception.
            isSaving = false;
        }
    }

    private void CancelButtonClick(MouseEventArgs args)
    {
        // Closing with null tells the caller nothing was saved.
        DialogService.Close(null);
    }

    /// <summary>
    /// The shape into which the GET response's Data is deserialized; the page reads Cantidad,
    /// Descripcion and Imagen from it.
    /// </summary>
    public class RenglonDetailDto
    {
        public decimal  Id           { get; set; }
        public decimal? IdArticulo   { get; set; }
        public decimal? Cantidad     { get; set; }
        public string?  Descripcion  { get; set; }
        public string?  Imagen       { get; set; }
    }
}
