/*
 * Renders a read-only grid of tax lines for billing, with a close button, in a Radzen dialog.
 * OnInitializedAsync fetches the lines from the sales billing API, optionally filtered by table,
 * and scales their amounts by the discount percentage. It stores the result in the impuestos
 * field, which BuildRenderTree hands to the grid on the next render. Each column is built by
 * AgregarColumna, and its cell content comes from PlantillaTexto.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages;

public class VerPercepcionesFacturacion : ComponentBase
{
    [Parameter] public long IdCliente { get; set; }
    [Parameter] public long? IdMesa { get; set; }
    [Parameter] public decimal PorcentajeDescuento { get; set; }

    [Inject] private ILocalizationService L { get; set; } = null!;
    [Inject] private DialogService DialogService { get; set; } = null!;
    [Inject] private IDataService DataService { get; set; } = null!;

    private List<ImpuestoDto> impuestos = new();
    private bool isLoading = true;

    /// <summary>
    /// Injected as raw markup ahead of the grid; the grid-impuestos class set on the grid is what
    /// these rules target.
    /// </summary>
    private const string EstiloGrilla =
        "<style>\r\n    .grid-impuestos {\r\n        font-size: 14px !important;\r\n    }\r\n    .grid-impuestos th {\r\n        font-size: 32px !important;\r\n        font-family: Tahoma !important;\r\n        font-weight: 500 !important;\r\n    }\r\n</style>\r\n\r\n";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, EstiloGrilla);
        builder.OpenComponent<RadzenRow>(1);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(contenido =>
        {
            contenido.OpenComponent<RadzenRow>(3);
            contenido.AddAttribute(4, "Style", "width: 100%");
            contenido.AddAttribute(5, "ChildContent", (RenderFragment)(filaGrilla =>
            {
                filaGrilla.OpenComponent<RadzenCard>(6);
                filaGrilla.AddAttribute(7, "style", "height: 100%; padding: 0px; width: 100%");
                filaGrilla.AddAttribute(8, "ChildContent", (RenderFragment)(tarjeta =>
                {
                    tarjeta.OpenComponent<RadzenDataGrid<ImpuestoDto>>(9);
                    tarjeta.AddAttribute(10, "ColumnWidth", "200px");
                    tarjeta.AddAttribute(11, "AllowFiltering", false);
                    tarjeta.AddAttribute(12, "AllowPaging", false);
                    tarjeta.AddAttribute(13, "AllowSorting", true);
                    // The field is reassigned after loading, so the render that follows
                    // initialization passes the fetched list rather than the initial empty one.
                    tarjeta.AddAttribute(14, "Data", (IEnumerable<ImpuestoDto>)impuestos);
                    tarjeta.AddAttribute(15, "EmptyText", L.T("grid.sinRegistros"));
                    tarjeta.AddAttribute(16, "Style", "width: 100%");
                    tarjeta.AddAttribute(17, "AllowVirtualization", true);
                    tarjeta.AddAttribute(18, "class", "grid-impuestos");
                    tarjeta.AddAttribute(19, "Columns", (RenderFragment)(columnas =>
                    {
                        AgregarColumna(columnas, 20, "Nombre", L.T("verPercepcionesFacturacion.impuesto"), "200px",
                            PlantillaTexto(data => data.Nombre, false));
                        // A null amount is shown as zero. For example, 1234.5 is formatted as "$
                        // 1,234.50", using the current culture's separators.
                        AgregarColumna(columnas, 21, "Neto", L.T("verPercepcionesFacturacion.neto"), "150px",
                            PlantillaTexto(data => $"$ {data.Neto.GetValueOrDefault():#,##0.00}", true));
                        AgregarColumna(columnas, 22, "TotalImpuesto", L.T("verPercepcionesFacturacion.totalImpuesto"), "130px",
                            PlantillaTexto(data => $"$ {data.TotalImpuesto.GetValueOrDefault():#,##0.00}", true));
                        // This column is not adjusted by the discount, unlike Neto and
                        // TotalImpuesto.
                        AgregarColumna(columnas, 23, "MinimoImponible", L.T("verPercepcionesFacturacion.minimo"), "150px",
                            PlantillaTexto(data => $"$ {data.MinimoImponible.GetValueOrDefault():#,##0.00}", true));
                    }));
                    tarjeta.CloseComponent();
                }));
                filaGrilla.CloseComponent();
            }));
            contenido.CloseComponent();

            contenido.OpenComponent<RadzenRow>(24);
            contenido.AddAttribute(25, "Style", "width: 100%");
            contenido.AddAttribute(26, "JustifyContent", JustifyContent.End);
            contenido.AddAttribute(27, "ChildContent", (RenderFragment)(filaBotones =>
            {
                filaBotones.OpenComponent<RadzenButton>(28);
                filaBotones.AddAttribute(29, "Text", L.T("verPercepcionesFacturacion.cerrar"));
                filaBotones.AddAttribute(30, "Size", ButtonSize.Large);
                // Wiring the callback through this component lets the click trigger the
                // component's normal event handling before the dialog closes.
                filaBotones.AddAttribute(31, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CerrarClick));
                filaBotones.CloseComponent();
            }));
            contenido.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Wraps each column in its own region keyed by the caller's sequence number. This lets the
    /// inner sequence numbers 0 to 4 repeat for every column without confusing the renderer's
    /// diffing.
    /// </summary>
    private static void AgregarColumna(RenderTreeBuilder builder, int region, string propiedad, string titulo, string ancho, RenderFragment<ImpuestoDto> plantilla)
    {
        builder.OpenRegion(region);
        builder.OpenComponent<RadzenDataGridColumn<ImpuestoDto>>(0);
        builder.AddAttribute(1, "Property", propiedad);
        builder.AddAttribute(2, "Title", titulo);
        builder.AddAttribute(3, "Width", ancho);
        builder.AddAttribute(4, "Template", plantilla);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Builds a per-row cell template: the selector turns a row into its display string.
    /// Right-aligned columns get an inline text-align style, which is added after the TextAlign
    /// attribute.
    /// </summary>
    private static RenderFragment<ImpuestoDto> PlantillaTexto(Func<ImpuestoDto, string> texto, bool alinearDerecha) =>
        data => builder =>
        {
            builder.OpenComponent<RadzenText>(0);
            builder.AddAttribute(1, "Text", texto(data));
            builder.AddAttribute(2, "TextAlign", TextAlign.Start);
            builder.AddAttribute(3, "TextStyle", TextStyle.Body2);
            if (alinearDerecha)
            {
                builder.AddAttribute(4, "Style", "text-align: right");
            }
            builder.CloseComponent();
        };

    protected override async Task OnInitializedAsync()
    {
        // This sits outside the try, so a localization failure propagates instead of being logged.
        await L.InitializeAsync();

        try
        {
            isLoading = true;

            // With IdMesa 7 the request becomes "api/ventas/facturacion/impuestos?idMesa=7".
            // Without a table, no query string is sent.
            var endpoint = IdMesa is null
                ? "api/ventas/facturacion/impuestos"
                : $"api/ventas/facturacion/impuestos?idMesa={IdMesa.Value}";

            var impuestosData = await DataService.GetAsync<List<ImpuestoDto>>(endpoint);

            // A null response becomes an empty list, so the grid shows its empty-text message
            // instead of receiving null.
            impuestos = impuestosData ?? new List<ImpuestoDto>();

            // Si hay descuento aplicado, recalcular los valores
            if (PorcentajeDescuento > 0)
            {
                // A 10% discount gives a factor of 0.9. Neto 1234.567 then becomes 1111.1103,
                // which rounds to 1111.11. A 100% discount zeroes both amounts.
                var factorDescuento = 1 - (PorcentajeDescuento / 100);
                foreach (var impuesto in impuestos)
                {
                    // Math.Round on decimal uses round-half-to-even by default, so 0.125 becomes
                    // 0.12. Null amounts stay null and later display as zero.
                    impuesto.Neto = impuesto.Neto is null ? null : Math.Round(impuesto.Neto.Value * factorDescuento, 2);
                    impuesto.TotalImpuesto = impuesto.TotalImpuesto is null ? null : Math.Round(impuesto.TotalImpuesto.Value * factorDescuento, 2);
                }
            }
        }
        catch (Exception ex)
        {
            // On failure the grid keeps whatever list impuestos already held, which is the initial
            // empty list unless the fetch had already assigned one.
            Console.WriteLine($"Error loading impuestos: {ex.Message}");
        }
        finally
        {
            isLoading = false;
        }
    }

    private void CerrarClick()
    {
        // Closes the dialog without returning a result.
        DialogService.Close();
    }

    public class ImpuestoDto
    {
        public string Nombre { get; set; } = default!;
        public decimal? Neto { get; set; }
        public decimal? TotalImpuesto { get; set; }
        public decimal? MinimoImponible { get; set; }
        public decimal? Importe { get; set; }
    }
}
