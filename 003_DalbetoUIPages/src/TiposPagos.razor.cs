/*
 * Shows a page of payment types split across four tabs, each holding a paged, sortable grid with
 * an image column and a name column. On initialization the localization service is prepared, then
 * LoadData fetches the whole list from the data service and FiltrarTiposPagos rebuilds the four
 * per-tab lists from it. BuildRenderTree draws the page by hand and calls BuildTabItem once per
 * tab, passing that tab's list and a callback that stores the grid instance. The isLoading flag
 * and the tiposPagos list instance are shared between loading and rendering.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Radzen;
using Radzen.Blazor;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages;

[Route("/tipos-pagos")]
public class TiposPagos : ComponentBase
{
    [Inject]
    private UI.Services.ILocalizationService L { get; set; } = default!;

    [Inject]
    private IConfiguration Configuration { get; set; } = default!;

    [Inject]
    private NotificationService NotificationService { get; set; } = default!;

    [Inject]
    private NavigationManager NavigationManager { get; set; } = default!;

    [Inject]
    private IDataService DataService { get; set; } = default!;

    /// <summary>
    /// Each grid field is reassigned through the component reference capture in BuildTabItem every
    /// time its grid is rendered.
    /// </summary>
    private RadzenDataGrid<TiposPagoDto>? gridVentas;
    private RadzenDataGrid<TiposPagoDto>? gridRecibos;
    private RadzenDataGrid<TiposPagoDto>? gridOrdenes;
    private RadzenDataGrid<TiposPagoDto>? gridBancos;

    // Lista completa de TiposPago
    private List<TiposPagoDto> tiposPagos = new();

    // Listas filtradas por tipo
    private List<TiposPagoDto> tiposPagosVentas = new();
    private List<TiposPagoDto> tiposPagosRecibos = new();
    private List<TiposPagoDto> tiposPagosOrdenes = new();
    private List<TiposPagoDto> tiposPagosBancos = new();

    /// <summary>
    /// Starts true so the grids show their loading state on the first render, before LoadData has
    /// finished.
    /// </summary>
    private bool isLoading = true;

    // CDN URL para imágenes
    private string CdnUrl => Configuration?["CloudflareR2:PublicUrl"] ?? "";

    // Índice del tab seleccionado (0=Ventas, 1=Recibos, 2=Ordenes, 3=Bancos)
    private int selectedTabIndex = 0;

    /// <summary>
    /// Sequence numbers are fixed literals so that Blazor's diff can match frames between renders;
    /// tabs take 27 to 30, and BuildTabItem numbers its own frames inside a region.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, L.T("tiposPagos.titulo"))));
        builder.CloseComponent();

        builder.OpenComponent<RadzenStack>(3);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(stack =>
        {
            // Cabecera con el título
            stack.OpenComponent<RadzenRow>(5);
            stack.AddAttribute(6, "AlignItems", AlignItems.Center);
            stack.AddAttribute(7, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenColumn>(8);
                row.AddAttribute(9, "Size", 12);
                row.AddAttribute(10, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenText>(11);
                    column.AddAttribute(12, "Text", L.T("tiposPagos.titulo"));
                    column.AddAttribute(13, "TextStyle", TextStyle.H3);
                    column.AddAttribute(14, "TagName", TagName.H1);
                    column.AddAttribute(15, "style", "margin: 0");
                    column.CloseComponent();
                }));
                row.CloseComponent();
            }));
            stack.CloseComponent();

            // Tabs con un grid por tipo
            stack.OpenComponent<RadzenRow>(16);
            stack.AddAttribute(17, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenColumn>(18);
                row.AddAttribute(19, "Size", 12);
                row.AddAttribute(20, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenCard>(21);
                    column.AddAttribute(22, "ChildContent", (RenderFragment)(card =>
                    {
                        card.OpenComponent<RadzenTabs>(23);
                        // Keyed by the loaded list: RadzenTabs draws the selected tab's content
                        // before its items take their new content, so a load that only re-rendered
                        // it would leave the grids empty.
                        card.SetKey(tiposPagos);
                        card.AddAttribute(24, "SelectedIndex", selectedTabIndex);
                        // Writing the chosen index back means the selection survives when the
                        // keyed RadzenTabs is rebuilt after a load, because SelectedIndex is
                        // passed back in.
                        card.AddAttribute(25, "SelectedIndexChanged", EventCallback.Factory.Create<int>(this, value => selectedTabIndex = value));
                        card.AddAttribute(26, "Tabs", (RenderFragment)(tabs =>
                        {
                            // Each call hands over the list field's current instance, so the grids
                            // show whatever FiltrarTiposPagos last assigned.
                            BuildTabItem(tabs, 27, "tiposPagos.ventas", tiposPagosVentas, grid => gridVentas = grid);
                            BuildTabItem(tabs, 28, "tiposPagos.recibos", tiposPagosRecibos, grid => gridRecibos = grid);
                            BuildTabItem(tabs, 29, "tiposPagos.ordenesPago", tiposPagosOrdenes, grid => gridOrdenes = grid);
                            BuildTabItem(tabs, 30, "tiposPagos.bancos", tiposPagosBancos, grid => gridBancos = grid);
                        }));
                        card.CloseComponent();
                    }));
                    column.CloseComponent();
                }));
                row.CloseComponent();
            }));
            stack.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds one RadzenTabsItem wrapping a grid over data. Its column template turns each row's
    /// Imagen into a URL through GetImageUrl, and captureGrid receives the grid instance.
    /// </summary>
    private void BuildTabItem(RenderTreeBuilder builder, int sequence, string textKey, List<TiposPagoDto> data, Action<RadzenDataGrid<TiposPagoDto>> captureGrid)
    {
        // A region gives each of the four calls its own sequence space, so the repeated inner
        // numbers 0 to 27 do not clash between tabs.
        builder.OpenRegion(sequence);
        builder.OpenComponent<RadzenTabsItem>(0);
        builder.AddAttribute(1, "Text", L.T(textKey));
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(tab =>
        {
            tab.OpenComponent<RadzenDataGrid<TiposPagoDto>>(3);
            tab.AddAttribute(4, "ColumnWidth", "200px");
            tab.AddAttribute(5, "AllowFiltering", false);
            tab.AddAttribute(6, "AllowPaging", true);
            tab.AddAttribute(7, "AllowSorting", true);
            tab.AddAttribute(8, "ShowPagingSummary", true);
            tab.AddAttribute(9, "PageSizeOptions", (IEnumerable<int>)new[] { 5, 10, 20, 30 });
            tab.AddAttribute(10, "Data", (IEnumerable<TiposPagoDto>)data);
            tab.AddAttribute(11, "EmptyText", L.T("grid.sinRegistros"));
            tab.AddAttribute(12, "PageSizeText", L.T("grid.itemsPorPagina"));
            tab.AddAttribute(13, "PagingSummaryFormat", L.T("grid.paginaSummary"));
            tab.AddAttribute(14, "AllowVirtualization", true);
            // The same flag goes to all four grids, so every tab shows loading together.
            tab.AddAttribute(15, "IsLoading", isLoading);
            tab.AddAttribute(16, "Columns", (RenderFragment)(columns =>
            {
                columns.OpenComponent<RadzenDataGridColumn<TiposPagoDto>>(17);
                columns.AddAttribute(18, "Width", "80px");
                columns.AddAttribute(19, "Property", "Imagen");
                columns.AddAttribute(20, "Template", (RenderFragment<TiposPagoDto>)(tipoPago => cell =>
                {
                    cell.OpenComponent<RadzenImage>(21);
                    cell.AddAttribute(22, "Path", GetImageUrl(tipoPago.Imagen));
                    cell.AddAttribute(23, "class", "rz-gravatar");
                    cell.CloseComponent();
                }));
                columns.CloseComponent();

                columns.OpenComponent<RadzenDataGridColumn<TiposPagoDto>>(24);
                columns.AddAttribute(25, "Property", "Nombre");
                columns.AddAttribute(26, "Title", L.T("tiposPagos.descripcion"));
                columns.CloseComponent();
            }));
            // The cast is needed because the capture callback receives the reference as object.
            tab.AddComponentReferenceCapture(27, reference => captureGrid((RadzenDataGrid<TiposPagoDto>)reference));
            tab.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Localization is initialized before loading so that the error notification in LoadData gets
    /// translated text.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await L.InitializeAsync();
        await LoadData();
    }

    /// <summary>
    /// Maps a stored image value to a displayable path, for example "img//x.png" becomes
    /// "img/x.png", then "/img/x.png", then CdnUrl followed by "/img/x.png".
    /// </summary>
    private string GetImageUrl(string? imagePath)
    {
        // Null, empty and the placeholder name itself all return the placeholder file name as a
        // relative path.
        if (string.IsNullOrEmpty(imagePath) || imagePath == "sinimagen.png")
            return $"sinimagen.png";

        // Checked before the slash cleanup so that the "//" after the scheme of an absolute URL is
        // left intact.
        if (imagePath.StartsWith("http"))
            return imagePath;

        // Eliminar // duplicados si existen
        var cleanPath = imagePath.Replace("//", "/");

        // Asegurar que hay barra al inicio cuando concatenamos con CdnUrl
        if (!cleanPath.StartsWith("/"))
            cleanPath = "/" + cleanPath;

        // When the setting is absent, CdnUrl is empty and the root-relative path is returned on
        // its own.
        return CdnUrl + cleanPath;
    }

    /// <summary>
    /// On success tiposPagos becomes a new list instance, even when the service returns null, which
    /// changes the RadzenTabs key and forces the tabs to rebuild. On failure the previous list and
    /// filtered lists stay as they were.
    /// </summary>
    private async Task LoadData()
    {
        try
        {
            isLoading = true;
            var data = await DataService.GetAsync<List<TiposPagoDto>>($"api/tipospagos");
            tiposPagos = data ?? new List<TiposPagoDto>();
            FiltrarTiposPagos();
        }
        catch (Exception ex)
        {
            // The user sees a generic localized error; the exception details are not shown.
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("tiposPagos.errorCargar")
            });
        }
        finally
        {
            // Runs on success and on failure, so the grids never stay in the loading state.
            isLoading = false;
        }
    }

    /// <summary>
    /// A type may appear in several tabs: a Tipo of "VR" lands in both Ventas and Recibos. Entries
    /// with a null or empty Tipo appear in none.
    /// </summary>
    private void FiltrarTiposPagos()
    {
        // Contains with a string argument is ordinal and case-sensitive, so a lowercase "v" does
        // not match.
        tiposPagosVentas = tiposPagos.Where(t => !String.IsNullOrEmpty(t.Tipo) && t.Tipo.Contains("V")).ToList();
        tiposPagosRecibos = tiposPagos.Where(t => !String.IsNullOrEmpty(t.Tipo) && t.Tipo.Contains("R")).ToList();
        tiposPagosOrdenes = tiposPagos.Where(t => !String.IsNullOrEmpty(t.Tipo) && t.Tipo.Contains("P")).ToList();
        tiposPagosBancos = tiposPagos.Where(t => !String.IsNullOrEmpty(t.Tipo) && t.Tipo.Contains("B")).ToList();
    }
}
