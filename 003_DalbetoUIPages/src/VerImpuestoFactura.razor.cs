/*
 * A Blazor page that shows the invoice taxes for a movement, a table, or both, in a sortable grid
 * with no paging. The query-string parameters feed LoadData, which builds the API URL, fetches the
 * list through the data service and stores it in the field the grid is bound to. The render tree
 * is built by hand: BuildRenderTree nests rows, a card, the grid and its columns through
 * RenderFragment callbacks. Initialization awaits localization before loading the data. The Close
 * button asks the dialog service to close the open dialog.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using Dalbeto.UI.Services;
using Dalbeto.Shared.Models.DTOs;

namespace Dalbeto.UI.Pages;

[Route("/ver-impuesto-factura")]
public class VerImpuestoFactura : ComponentBase
{
    /// <summary>Movimiento cuyos impuestos de factura se consultan.</summary>
    [Parameter]
    [SupplyParameterFromQuery]
    public decimal? IdMovimiento { get; set; }

    /// <summary>Mesa cuyos impuestos de factura se consultan.</summary>
    [Parameter]
    [SupplyParameterFromQuery]
    public decimal? IdMesa { get; set; }

    [Inject]
    private ILocalizationService L { get; set; } = null!;
    [Inject]
    private NotificationService NotificationService { get; set; } = null!;
    [Inject]
    private DialogService DialogService { get; set; } = null!;
    [Inject]
    private IDataService DataService { get; set; } = null!;

    /// <summary>
    /// Set by the reference capture in BuildGrid once the grid renders, so it is null until the
    /// first render.
    /// </summary>
    private RadzenDataGrid<ImpuestoFacturaDto> grid0 = null!;
    private List<ImpuestoFacturaDto> impuestos = new();
    /// <summary>
    /// Starts true so that renders before the awaited load finishes show the grid's loading state
    /// instead of its empty text.
    /// </summary>
    private bool isLoading = true;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", new RenderFragment(titulo => titulo.AddContent(2, L.T("verImpuestoFactura.titulo"))));
        builder.CloseComponent();
        // Defines the grid-impuestos class that BuildGrid puts on the grid.
        builder.AddMarkupContent(3, "<style>\r\n    .grid-impuestos {\r\n        font-size: 14px !important;\r\n    }\r\n</style>\r\n");
        builder.OpenComponent<RadzenRow>(4);
        builder.AddAttribute(5, "ChildContent", new RenderFragment(BuildContenido));
        builder.CloseComponent();
    }

    private void BuildContenido(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenRow>(0);
        builder.AddAttribute(1, "Style", "width: 100%");
        builder.AddAttribute(2, "ChildContent", new RenderFragment(BuildTarjetaGrid));
        builder.CloseComponent();
        builder.OpenComponent<RadzenRow>(3);
        builder.AddAttribute(4, "Style", "width: 100%; margin-top: 10px");
        builder.AddAttribute(5, "JustifyContent", JustifyContent.End);
        builder.AddAttribute(6, "ChildContent", new RenderFragment(BuildBotones));
        builder.CloseComponent();
    }

    private void BuildTarjetaGrid(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenCard>(0);
        builder.AddAttribute(1, "Style", "height: 100%; padding: 0px; width: 100%");
        builder.AddAttribute(2, "ChildContent", new RenderFragment(BuildGrid));
        builder.CloseComponent();
    }

    private void BuildGrid(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenDataGrid<ImpuestoFacturaDto>>(0);
        // Because the grid receives the list field itself, LoadData must replace that field and
        // let the page re-render before new rows appear.
        builder.AddAttribute(1, "Data", impuestos);
        builder.AddAttribute(2, "AllowFiltering", false);
        builder.AddAttribute(3, "AllowPaging", false);
        builder.AddAttribute(4, "AllowSorting", true);
        builder.AddAttribute(5, "EmptyText", L.T("verImpuestoFactura.sinImpuestos"));
        builder.AddAttribute(6, "Style", "width: 100%");
        builder.AddAttribute(7, "IsLoading", isLoading);
        builder.AddAttribute(8, "class", "grid-impuestos");
        builder.AddAttribute(9, "Columns", new RenderFragment(BuildColumnas));
        builder.AddComponentReferenceCapture(10, value => grid0 = (RadzenDataGrid<ImpuestoFacturaDto>)value);
        builder.CloseComponent();
    }

    private void BuildColumnas(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenDataGridColumn<ImpuestoFacturaDto>>(0);
        builder.AddAttribute(1, "Property", "Nombre");
        builder.AddAttribute(2, "Title", L.T("verImpuestoFactura.impuesto"));
        builder.AddAttribute(3, "Width", "200px");
        // The template only displays the name; the Property attribute is still what the grid uses
        // when sorting this column.
        builder.AddAttribute(4, "Template", new RenderFragment<ImpuestoFacturaDto>(data => texto =>
        {
            texto.OpenComponent<RadzenText>(0);
            texto.AddAttribute(1, "Text", data.Nombre);
            texto.AddAttribute(2, "TextAlign", TextAlign.Justify);
            texto.AddAttribute(3, "TextStyle", TextStyle.Body2);
            texto.CloseComponent();
        }));
        builder.CloseComponent();

        // Each amount column takes sequence numbers secuencia to secuencia+4, so the starts 10, 20
        // and 30 give 10–14, 20–24 and 30–34, which stay distinct and increasing after the first
        // column's 0–4. C2 formats each amount as currency with two decimals in the current
        // culture.
        AddColumnaImporte(builder, 10, "Neto", "verImpuestoFactura.neto", "150px", data => $"{data.Neto:C2}");
        AddColumnaImporte(builder, 20, "TotalImpuesto", "verImpuestoFactura.totalImpuesto", "130px", data => $"{data.TotalImpuesto:C2}");
        AddColumnaImporte(builder, 30, "MinimoImponible", "verImpuestoFactura.minimo", "150px", data => $"{data.MinimoImponible:C2}");
    }

    /// <summary>
    /// Adds one right-aligned money column. The column sorts on propiedad, and its cells show the
    /// string that importe returns.
    /// </summary>
    private void AddColumnaImporte(RenderTreeBuilder builder, int secuencia, string propiedad, string claveTitulo, string ancho, Func<ImpuestoFacturaDto, string> importe)
    {
        builder.OpenComponent<RadzenDataGridColumn<ImpuestoFacturaDto>>(secuencia);
        builder.AddAttribute(secuencia + 1, "Property", propiedad);
        builder.AddAttribute(secuencia + 2, "Title", L.T(claveTitulo));
        builder.AddAttribute(secuencia + 3, "Width", ancho);
        builder.AddAttribute(secuencia + 4, "Template", new RenderFragment<ImpuestoFacturaDto>(data => texto =>
        {
            texto.OpenComponent<RadzenText>(0);
            texto.AddAttribute(1, "Text", importe(data));
            texto.AddAttribute(2, "TextAlign", TextAlign.JustifyAll);
            texto.AddAttribute(3, "TextStyle", TextStyle.Body2);
            // display:block makes the right alignment apply across the whole cell width rather
            // than only the text's own inline box.
            texto.AddAttribute(4, "Style", "text-align: right; display: block");
            texto.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildBotones(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenButton>(0);
        builder.AddAttribute(1, "Text", L.T("verImpuestoFactura.cerrar"));
        builder.AddAttribute(2, "Size", ButtonSize.Large);
        // Passing this as the receiver makes the component re-render after the click is handled.
        builder.AddAttribute(3, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CerrarClick));
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        // Awaited first so the localized texts used during the load, including the error
        // notification, come from the initialized service.
        await L.InitializeAsync();
        await LoadData();
    }

    private async Task LoadData()
    {
        try
        {
            isLoading = true;

            // Siempre se consulta por API para reflejar lo último guardado.
            var url = "api/movimientos/impuestos-factura";
            var queryParts = new List<string>();
            // Each parameter is added only when present, for example 5 and 7 give
            // "api/movimientos/impuestos-factura?idMovimiento=5&idMesa=7", and neither gives the
            // bare URL.
            if (IdMovimiento.HasValue) queryParts.Add($"idMovimiento={IdMovimiento.Value}");
            if (IdMesa.HasValue) queryParts.Add($"idMesa={IdMesa.Value}");
            if (queryParts.Any()) url += "?" + string.Join("&", queryParts);
            // A null response becomes an empty list, so the grid shows its empty-data text.
            impuestos = await DataService.GetAsync<List<ImpuestoFacturaDto>>(url) ?? new List<ImpuestoFacturaDto>();
        }
        catch (Exception)
        {
            // Any failure is handled here and not rethrown, so the list keeps its previous
            // contents, which is empty on first load.
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("verImpuestoFactura.errorCargar")
            });
        }
        finally
        {
            // Runs on both success and failure, so the grid always leaves its loading state once
            // initialization ends.
            isLoading = false;
        }
    }

    private void CerrarClick()
    {
        // Null is passed as the dialog's result.
        DialogService.Close(null);
    }
}
