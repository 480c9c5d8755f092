/*
 * A routed Blazor page that lists card coupons in two tabs, one for coupons not yet deposited and
 * one for deposited ones. Its markup is built in code instead of a Razor template. On start it
 * waits for the localization service and then loads the list for the selected tab. Changing tabs
 * reloads that tab's list from the API, with an estado value taken from the tab index. Both grids
 * share one loading flag, and each row's delete button asks for confirmation, deletes through the
 * data service, reloads the current tab and reports the outcome.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages
{
    /// <summary>
    /// Because the page derives from ComponentBase and overrides BuildRenderTree, this Route
    /// attribute is what makes it reachable at its URL.
    /// </summary>
    [Route("/vista-cupones-tarjeta")]
    public class VistaCuponesTarjeta : ComponentBase
    {
        /// <summary>
        /// The framework sets these injected properties before OnInitializedAsync runs, and the
        /// null! initializers only silence nullable warnings.
        /// </summary>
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
        /// Each tab's grid binds to its own list; LoadData swaps in a new list object, so the grid
        /// receives a new Data reference on the next render.
        /// </summary>
        private List<VistaCuponTarjetaDto> cuponesSinDepositar = new();
        private List<VistaCuponTarjetaDto> cuponesDepositados = new();
        /// <summary>
        /// Set by the reference-capture callback in BuildGrid after the grid renders, and null
        /// until then.
        /// </summary>
        private RadzenDataGrid<VistaCuponTarjetaDto> gridSinDepositar = null!;
        private RadzenDataGrid<VistaCuponTarjetaDto> gridDepositados = null!;
        /// <summary>
        /// Index 0 is the not-deposited tab; LoadData treats every other index as the deposited
        /// tab.
        /// </summary>
        private int selectedTab = 0;
        /// <summary>
        /// Starts true so both grids show their loading state on the first render, before the
        /// initial load finishes.
        /// </summary>
        private bool isLoading = true;

        /// <summary>
        /// Each RenderFragment lambda gets its own builder, so sequence numbers restart at 0 inside
        /// it. Within a builder they must stay fixed literals so the renderer can diff frames
        /// between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            // The browser title and the H1 heading below use the same localization key.
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, L.T("vistaCuponesTarjeta.titulo"))));
            builder.CloseComponent();

            builder.OpenComponent<RadzenStack>(3);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<RadzenRow>(5);
                stack.AddComponentParameter(6, "AlignItems", AlignItems.Center);
                stack.AddAttribute(7, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenComponent<RadzenColumn>(8);
                    row.AddComponentParameter(9, "Size", (int?)12);
                    row.AddComponentParameter(10, "SizeMD", (int?)12);
                    row.AddAttribute(11, "ChildContent", (RenderFragment)(column =>
                    {
                        column.OpenComponent<RadzenText>(12);
                        column.AddComponentParameter(13, "Text", L.T("vistaCuponesTarjeta.titulo"));
                        column.AddComponentParameter(14, "TextStyle", TextStyle.H3);
                        column.AddComponentParameter(15, "TagName", TagName.H1);
                        column.AddComponentParameter(16, "style", "margin: 0");
                        column.CloseComponent();
                    }));
                    row.CloseComponent();
                }));
                stack.CloseComponent();

                stack.OpenComponent<RadzenRow>(17);
                stack.AddAttribute(18, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenComponent<RadzenColumn>(19);
                    row.AddComponentParameter(20, "SizeMD", (int?)12);
                    row.AddAttribute(21, "ChildContent", (RenderFragment)(column =>
                    {
                        column.OpenComponent<RadzenCard>(22);
                        column.AddComponentParameter(23, "style", "height: 100%");
                        // The card's content is the method group BuildTabs, cast to
                        // RenderFragment.
                        column.AddAttribute(24, "ChildContent", (RenderFragment)BuildTabs);
                        column.CloseComponent();
                    }));
                    row.CloseComponent();
                }));
                stack.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildTabs(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenTabs>(0);
            // Change runs OnTabChange, which reloads data for the new tab. SelectedIndexChanged
            // separately keeps selectedTab in step, so SelectedIndex is correct on re-render.
            builder.AddComponentParameter(1, "Change", EventCallback.Factory.Create<int>(this, OnTabChange));
            builder.AddComponentParameter(2, "SelectedIndex", selectedTab);
            builder.AddComponentParameter(3, "SelectedIndexChanged", EventCallback.Factory.Create<int>(this, value => { selectedTab = value; }));
            builder.AddAttribute(4, "Tabs", (RenderFragment)(tabs =>
            {
                tabs.OpenComponent<RadzenTabsItem>(5);
                tabs.AddComponentParameter(6, "Text", L.T("vistaCuponesTarjeta.sinDepositar"));
                // Both tabs share BuildGrid; the list and the field setter passed in decide which
                // data and reference belong to this tab.
                tabs.AddAttribute(7, "ChildContent", (RenderFragment)(content =>
                    BuildGrid(content, cuponesSinDepositar, grid => gridSinDepositar = grid)));
                tabs.CloseComponent();

                tabs.OpenComponent<RadzenTabsItem>(8);
                tabs.AddComponentParameter(9, "Text", L.T("vistaCuponesTarjeta.depositados"));
                tabs.AddAttribute(10, "ChildContent", (RenderFragment)(content =>
                    BuildGrid(content, cuponesDepositados, grid => gridDepositados = grid)));
                tabs.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Emits one configured RadzenDataGrid for the given list. The captureGrid callback stores
        /// the rendered instance in the caller's chosen field.
        /// </summary>
        private void BuildGrid(RenderTreeBuilder builder, List<VistaCuponTarjetaDto> data, Action<RadzenDataGrid<VistaCuponTarjetaDto>> captureGrid)
        {
            builder.OpenComponent<RadzenDataGrid<VistaCuponTarjetaDto>>(0);
            builder.AddComponentParameter(1, "ColumnWidth", "200px");
            builder.AddComponentParameter(2, "AllowFiltering", true);
            builder.AddComponentParameter(3, "FilterMode", FilterMode.SimpleWithMenu);
            builder.AddComponentParameter(4, "AllowPaging", true);
            builder.AddComponentParameter(5, "AllowSorting", true);
            builder.AddComponentParameter(6, "ShowPagingSummary", true);
            // Page sizes offered in the pager dropdown; the translated PageSizeText and
            // PagingSummaryFormat below label the pager.
            builder.AddComponentParameter(7, "PageSizeOptions", new[] { 5, 10, 20, 30 });
            builder.AddComponentParameter(8, "Data", data);
            builder.AddComponentParameter(9, "PageSizeText", L.T("grid.itemsPorPagina"));
            builder.AddComponentParameter(10, "PagingSummaryFormat", L.T("grid.paginaSummary"));
            builder.AddComponentParameter(11, "AllowVirtualization", true);
            builder.AddComponentParameter(12, "EmptyText", L.T("grid.sinRegistros"));
            // This reads the shared isLoading flag, so a load for either tab marks both grids as
            // loading.
            builder.AddComponentParameter(13, "IsLoading", isLoading);
            builder.AddAttribute(14, "Columns", (RenderFragment)BuildColumns);
            // The renderer passes the component as object, so it is cast back to the grid type
            // before being handed on.
            builder.AddComponentReferenceCapture(15, value => captureGrid((RadzenDataGrid<VistaCuponTarjetaDto>)value));
            builder.CloseComponent();
        }

        /// <summary>
        /// Radzen binds each column by its Property string, so these names must match
        /// VistaCuponTarjetaDto property names exactly. Under an en-US culture, Pv 7 shows as 0007,
        /// Numero 123 as 00000123 and Importe 1234.5 as $ 1,234.50.
        /// </summary>
        private void BuildColumns(RenderTreeBuilder builder)
        {
            AddColumn(builder, "Fecha", "vistaCuponesTarjeta.fecha", format: "{0:d}", width: "120px");
            AddColumn(builder, "Nombre", "vistaCuponesTarjeta.tarjeta");
            AddColumn(builder, "NroCupon", "vistaCuponesTarjeta.cupon", width: "120px");
            AddColumn(builder, "NroLote", "vistaCuponesTarjeta.lote", width: "120px");
            AddColumn(builder, "Importe", "vistaCuponesTarjeta.importe", format: "$ {0:N2}", align: TextAlign.End);
            AddColumn(builder, "Tipo", "vistaCuponesTarjeta.tipo", width: "100px");
            AddColumn(builder, "Letra", "vistaCuponesTarjeta.letra", width: "100px");
            AddColumn(builder, "Pv", "vistaCuponesTarjeta.pv", format: "{0:0000}", width: "100px");
            AddColumn(builder, "Numero", "vistaCuponesTarjeta.numero", format: "{0:00000000}", width: "120px");
            AddColumn(builder, "NombreCliprov", "vistaCuponesTarjeta.cliente");

            // A final unbound action column holding a per-row delete button. Filtering and sorting
            // are turned off because it has no Property.
            builder.OpenComponent<RadzenDataGridColumn<VistaCuponTarjetaDto>>(10);
            builder.AddComponentParameter(11, "Filterable", false);
            builder.AddComponentParameter(12, "Sortable", false);
            builder.AddComponentParameter(13, "Width", "60px");
            builder.AddComponentParameter(14, "TextAlign", TextAlign.Center);
            // The template runs once per row; each button's click closure captures that row's
            // item.
            builder.AddAttribute(15, "Template", (RenderFragment<VistaCuponTarjetaDto>)(item => button =>
            {
                button.OpenComponent<RadzenButton>(16);
                button.AddComponentParameter(17, "ButtonStyle", ButtonStyle.Danger);
                button.AddComponentParameter(18, "Icon", "delete");
                button.AddComponentParameter(19, "Size", ButtonSize.Small);
                button.AddComponentParameter(20, "Shade", Shade.Lighter);
                button.AddComponentParameter(21, "Variant", Variant.Flat);
                button.AddComponentParameter(22, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => EliminarCupon(item)));
                // This stops the click from bubbling past the button to handlers on the enclosing
                // row.
                button.AddEventStopPropagationAttribute(23, "onclick", true);
                button.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Format, width and alignment are emitted only when supplied, so the grid's defaults apply
        /// to any argument left null.
        /// </summary>
        private void AddColumn(RenderTreeBuilder builder, string property, string titleKey, string? format = null, string? width = null, TextAlign? align = null)
        {
            builder.OpenComponent<RadzenDataGridColumn<VistaCuponTarjetaDto>>(0);
            builder.AddComponentParameter(1, "Property", property);
            builder.AddComponentParameter(2, "Title", L.T(titleKey));
            if (format != null)
                builder.AddComponentParameter(3, "FormatString", format);
            if (width != null)
                builder.AddComponentParameter(4, "Width", width);
            if (align.HasValue)
                builder.AddComponentParameter(5, "TextAlign", align.Value);
            builder.CloseComponent();
        }

        /// <summary>
        /// Localization is initialized before the first load, so the translated notification texts
        /// LoadData may show are available.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await L.InitializeAsync();
            await LoadData();
        }

        /// <summary>
        /// Sets selectedTab before loading, because LoadData derives the estado query value from
        /// it.
        /// </summary>
        private async Task OnTabChange(int index)
        {
            selectedTab = index;
            await LoadData();
        }

        private async Task LoadData()
        {
            try
            {
                isLoading = true;
                // Tab 0 maps to estado=0 and any other tab to estado=1. For example, selecting the
                // second tab requests api/tarjetas/cupones?estado=1.
                int estado = selectedTab == 0 ? 0 : 1;
                
                var result = await DataService.GetAsync<List<VistaCuponTarjetaDto>>($"api/tarjetas/cupones?estado={estado}");
                
                // Only the list behind the tab this load was started for is replaced, so the other
                // tab keeps its last load until it is selected again. A null result becomes an
                // empty list so the grid shows its EmptyText.
                if (estado == 0)
                    cuponesSinDepositar = result ?? new();
                else
                    cuponesDepositados = result ?? new();
            }
            catch (Exception)
            {
                // On any failure the affected list keeps its previous contents, and only an error
                // notification is shown.
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("common.error"),
                    Detail = L.T("vistaCuponesTarjeta.errorCargarDatos")
                });
            }
            finally
            {
                // Runs on success and failure alike, so the grids never stay stuck in the loading
                // state.
                isLoading = false;
            }
        }

        /// <summary>
        /// Deletes the clicked coupon by its Id after the user confirms, then refreshes the visible
        /// tab.
        /// </summary>
        private async Task EliminarCupon(VistaCuponTarjetaDto item)
        {
            try
            {
                // Confirm yields a nullable bool; closing the dialog without choosing gives null.
                bool? confirmed = await DialogService.Confirm(
                    L.T("vistaCuponesTarjeta.confirmarEliminar"),
                    L.T("vistaCuponesTarjeta.eliminar"),
                    new ConfirmOptions 
                    { 
                        OkButtonText = L.T("common.ok"),
                        CancelButtonText = L.T("common.cancelar")
                    });

                // Only an explicit OK continues; cancel or dismiss returns without any
                // notification.
                if (confirmed == true)
                {
                    // The list is reloaded whatever DeleteAsync returned, and the reload uses the
                    // tab selected now.
                    var deleted = await DataService.DeleteAsync($"api/tarjetas/cupones/{item.Id}");
                    await LoadData();
                    // LoadData catches its own exceptions, so this result notification still
                    // appears after a failed reload, alongside LoadData's error notification.
                    NotificationService.Notify(new NotificationMessage
                    {
                        Severity = deleted ? NotificationSeverity.Success : NotificationSeverity.Error,
                        Summary = deleted ? L.T("common.exito") : L.T("common.error"),
                        Detail = deleted ? L.T("vistaCuponesTarjeta.cuponEliminado") : L.T("vistaCuponesTarjeta.errorEliminar")
                    });
                }
            }
            catch (Exception)
            {
                // Reached when the confirm dialog or the delete call throws; in that case no
                // reload is attempted.
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("common.error"),
                    Detail = L.T("vistaCuponesTarjeta.errorEliminar")
                });
            }
        }
    }
}
