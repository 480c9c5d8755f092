/*
 * Renders a statistics page with three tabs (sales, purchases and profit) over one shared date
 * range. It fetches a summary and a grouped series from HTTP endpoints through DataService and
 * shows them as KPI cards, a Radzen chart and an optional data grid. OnInitializedAsync builds the
 * localized grouping options, checks the permission and calls LoadAll. Later loads come from the
 * search button or a tab change, both of which reload everything, and from the grouping, Top and
 * profit-grouping drop-downs, which reload only the series. All tabs share chartData, isLoading
 * and showDataGrid, while the Current* properties route reads and writes to per-tab fields by
 * selectedTab.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages;

/// <summary>
/// Page component whose selectedTab index decides which endpoint family is queried: 0 is sales
/// ("V"), 1 is purchases ("C") and 2 is profit. The layout is written as RenderTreeBuilder calls
/// whose sequence numbers are fixed literals per call site; the renderer's diff matches frames by
/// those numbers, so a new element needs its own unused constant, not a computed or shared one.
/// </summary>
[Route("/estadisticas")]
public class Estadisticas : ComponentBase
{
    // ═══════════════════════════════════════════
    // Injected Services
    // ═══════════════════════════════════════════
    [Inject] private ILocalizationService L { get; set; } = null!;
    [Inject] private IThemeService ThemeService { get; set; } = null!;
    /// <summary>
    /// Consulted once, in OnInitializedAsync, for the "Estadisticas" permission before any data is
    /// requested.
    /// </summary>
    [Inject] private IGlobalStateService GlobalState { get; set; } = null!;
    /// <summary>
    /// Shows the error toast raised when LoadAll fails; the narrower reloads swallow their
    /// exceptions and show nothing.
    /// </summary>
    [Inject] private NotificationService NotificationService { get; set; } = null!;
    [Inject] private DialogService DialogService { get; set; } = null!;
    [Inject] private Microsoft.JSInterop.IJSRuntime JSRuntime { get; set; } = null!;
    /// <summary>
    /// Used only for the redirect taken when the permission check fails.
    /// </summary>
    [Inject] private NavigationManager NavigationManager { get; set; } = null!;
    /// <summary>
    /// Every request goes through GetAsync&lt;T&gt; with a relative API path and a query string.
    /// Each caller treats a null result as "no data" and replaces it with an empty list or a fresh
    /// DTO, so the rendering code never sees null collections.
    /// </summary>
    [Inject] private IDataService DataService { get; set; } = null!;

    // ═══════════════════════════════════════════
    // State
    // ═══════════════════════════════════════════
    private int selectedTab = 0;
    /// <summary>
    /// True while any load is in flight. The chart card shows a spinner instead of the chart, and
    /// the search button is marked busy. Each load path sets it, calls StateHasChanged so the
    /// spinner appears before awaiting, and clears it in a finally block.
    /// </summary>
    private bool isLoading;
    /// <summary>
    /// Defaults the range to the first day of the current month; on the 17th of a month the initial
    /// query covers the 1st to the 17th.
    /// </summary>
    private DateTime fechaDesde = new(DateTime.Today.Year, DateTime.Today.Month, 1);
    /// <summary>
    /// Both dates are sent as yyyy-MM-dd with no time part; changing either one does not reload
    /// anything until the search button is pressed.
    /// </summary>
    private DateTime fechaHasta = DateTime.Today;

    /// <summary>
    /// Null until the first successful sales or purchases load, and the sales/purchases KPI row is
    /// hidden while it is null. It keeps the last loaded values if a later request fails.
    /// </summary>
    private EstadisticasResumenDto? resumen;
    /// <summary>
    /// One series shared by all three tabs, the chart and the grid. It is replaced wholesale by
    /// each load, so switching tabs shows the previous tab's rows until the new request completes.
    /// </summary>
    private List<EstadisticaItemDto> chartData = [];
    /// <summary>
    /// Holds the nested group/rubro response only while the grouping is "grupo-rubro"; every other
    /// load path resets it to an empty list.
    /// </summary>
    private List<EstadisticaGrupoRubroDto> grupoRubroData = [];

    /// <summary>
    /// Grouping key sent as the tipo query parameter on the sales tab; the values must match the
    /// Value strings in ventasTipoOptions.
    /// </summary>
    private string tipoVentas = "operador";
    /// <summary>
    /// Initial chart type for sales. AutoSelectChartType overwrites it whenever the grouping
    /// changes, and the chart-type buttons overwrite it manually.
    /// </summary>
    private string tipoChartVentas = "column";
    /// <summary>
    /// How many rows the sales endpoint is asked for; it must be one of topOptions for the
    /// drop-down to show it as selected.
    /// </summary>
    private int topVentas = 20;

    /// <summary>
    /// Purchases start grouped by supplier, which is the first entry of comprasTipoOptions.
    /// </summary>
    private string tipoCompras = "proveedor";
    private string tipoChartCompras = "bar";
    /// <summary>
    /// Top count for purchases, kept apart from topVentas so each tab remembers its own choice.
    /// </summary>
    private int topCompras = 20;
    /// <summary>
    /// Toggled by the "ver datos" button. It is not reset on tab change, so an open grid stays open
    /// when the user moves to another tab.
    /// </summary>
    private bool showDataGrid;

    // ═══════════════════════════════════════════
    // Utilidades tab state
    // ═══════════════════════════════════════════
    private UtilidadResumenDto? utilidadResumen;
    /// <summary>
    /// Grouping sent as agrupacion to the profit endpoint; it falls back to "dia" when the
    /// drop-down reports null.
    /// </summary>
    private string agrupacionUtilidades = "dia";
    /// <summary>
    /// Profit starts as an area chart; only column, line, area and bar buttons are offered on that
    /// tab.
    /// </summary>
    private string tipoChartUtilidades = "area";
    /// <summary>
    /// Derived in LoadAll from the current and previous period totals. It colors and signs the
    /// fourth sales/purchases KPI card and is not recalculated on the profit tab.
    /// </summary>
    private decimal variacionPorcentaje;

    /// <summary>
    /// Slice colors for the pie and donut charts only; the other chart types use a single fixed
    /// color per series.
    /// </summary>
    private string[] chartPalette = ["#4e79a7", "#f28e2b", "#e15759", "#76b7b2", "#59a14f",
        "#edc948", "#b07aa1", "#ff7c43", "#ffa600", "#003f5c", "#58508d", "#bc5090"];

    /// <summary>
    /// Tab 0 maps to "V" and every other index to "C". It feeds the resumen query and the
    /// ventas/compras path segment in LoadChartData, neither of which is reached on the profit tab
    /// through LoadAll.
    /// </summary>
    private string CurrentModelo => selectedTab == 0 ? "V" : "C";
    /// <summary>
    /// Routes the grouping to the sales field on tab 0 and to the purchases field on any other tab,
    /// so writes from the shared drop-down handler land in the right tab's state.
    /// </summary>
    private string CurrentTipo { get => selectedTab == 0 ? tipoVentas : tipoCompras; set { if (selectedTab == 0) tipoVentas = value; else tipoCompras = value; } }
    /// <summary>
    /// Three-way router: tab 0, tab 1 and tab 2 each keep their own chart type, so a chart chosen
    /// on one tab does not change another.
    /// </summary>
    private string CurrentChartType { get => selectedTab == 0 ? tipoChartVentas : selectedTab == 1 ? tipoChartCompras : tipoChartUtilidades; set { if (selectedTab == 0) tipoChartVentas = value; else if (selectedTab == 1) tipoChartCompras = value; else tipoChartUtilidades = value; } }
    /// <summary>
    /// Same two-way routing as CurrentTipo; the profit tab has no Top selector, so it never sets
    /// this property.
    /// </summary>
    private int CurrentTop { get => selectedTab == 0 ? topVentas : topCompras; set { if (selectedTab == 0) topVentas = value; else topCompras = value; } }

    /// <summary>An option of the grouping dropdowns: Radzen reads ValueProperty/TextProperty from
    /// the list's declared item type, so the lists are typed, not of object.</summary>
    private sealed class Opcion { public string Value { get; init; } = ""; public string Text { get; init; } = ""; }
    /// <summary>
    /// Filled in OnInitializedAsync after localization is ready; the drop-downs render empty until
    /// then.
    /// </summary>
    private List<Opcion> ventasTipoOptions = [];
    private List<Opcion> comprasTipoOptions = [];
    private List<Opcion> utilidadAgrupacionOptions = [];
    /// <summary>
    /// Choices for the Top drop-down; the drop-down is typed int, so OnTopChange receives a boxed
    /// int from it.
    /// </summary>
    private int[] topOptions = [5, 10, 15, 20, 30, 50];

    // ═══════════════════════════════════════════
    // Page Layout
    // ═══════════════════════════════════════════
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Sets the browser tab title from the same localized key as the visible heading.
        __builder.OpenComponent<PageTitle>(0);
        __builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, L.T("estadisticas.titulo"))));
        __builder.CloseComponent();

        // Header and date filters
        __builder.OpenComponent<RadzenStack>(3);
        __builder.AddAttribute(4, "Gap", "1rem");
        // Header block: a title row with the search button, then a row with the two date pickers.
        __builder.AddAttribute(5, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<RadzenRow>(6);
            stack.AddAttribute(7, "AlignItems", AlignItems.Center);
            stack.AddAttribute(8, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenColumn>(9);
                row.AddAttribute(10, "Size", 12);
                row.AddAttribute(11, "SizeMD", 6);
                row.AddAttribute(12, "ChildContent", (RenderFragment)(col =>
                {
                    col.OpenComponent<RadzenText>(13);
                    col.AddAttribute(14, "Text", L.T("estadisticas.titulo"));
                    col.AddAttribute(15, "TextStyle", TextStyle.H3);
                    col.AddAttribute(16, "TagName", TagName.H1);
                    col.AddAttribute(17, "style", "margin: 0");
                    col.CloseComponent();
                }));
                row.CloseComponent();

                row.OpenComponent<RadzenColumn>(18);
                row.AddAttribute(19, "Size", 12);
                row.AddAttribute(20, "SizeMD", 6);
                row.AddAttribute(21, "ChildContent", (RenderFragment)(col =>
                {
                    col.OpenComponent<RadzenStack>(22);
                    col.AddAttribute(23, "Orientation", Orientation.Horizontal);
                    col.AddAttribute(24, "AlignItems", AlignItems.Center);
                    col.AddAttribute(25, "JustifyContent", JustifyContent.End);
                    col.AddAttribute(26, "Gap", "0.5rem");
                    col.AddAttribute(27, "ChildContent", (RenderFragment)(actions =>
                    {
                        actions.OpenComponent<RadzenButton>(28);
                        actions.AddAttribute(29, "Text", L.T("estadisticas.buscar"));
                        actions.AddAttribute(30, "Icon", "search");
                        // Search reruns LoadAll for the current tab, which is the only way a date
                        // change reaches the server.
                        actions.AddAttribute(31, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAll));
                        actions.AddAttribute(32, "ButtonStyle", ButtonStyle.Primary);
                        actions.AddAttribute(33, "Size", ButtonSize.Small);
                        // Marks the button busy during any load, including the series-only reloads
                        // started by the drop-downs.
                        actions.AddAttribute(34, "IsBusy", isLoading);
                        actions.CloseComponent();
                    }));
                    col.CloseComponent();
                }));
                row.CloseComponent();
            }));
            stack.CloseComponent();

            stack.OpenComponent<RadzenRow>(35);
            stack.AddAttribute(36, "AlignItems", AlignItems.Center);
            stack.AddAttribute(37, "Style", "margin-top: 0.5rem; margin-bottom: 2.5rem");
            stack.AddAttribute(38, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenColumn>(39);
                row.AddAttribute(40, "Size", 12);
                row.AddAttribute(41, "SizeMD", 6);
                row.AddAttribute(42, "class", "stats-col-desde");
                row.AddAttribute(43, "ChildContent", (RenderFragment)(col =>
                {
                    col.OpenComponent<RadzenText>(44);
                    col.AddAttribute(45, "Text", L.T("estadisticas.desde"));
                    col.AddAttribute(46, "TextStyle", TextStyle.Subtitle2);
                    col.AddAttribute(47, "Style", "margin-bottom: 0.25rem;");
                    col.CloseComponent();

                    // The DateTime type argument makes the picker non-nullable, so the fields
                    // always hold a date.
                    col.OpenComponent<RadzenDatePicker<DateTime>>(48);
                    col.AddAttribute(49, "Style", "max-width: 250px;");
                    col.AddAttribute(50, "DateFormat", "dd/MM/yyyy");
                    col.AddAttribute(51, "Value", fechaDesde);
                    // Only stores the chosen date; the EventCallback re-renders the page but sends
                    // no request.
                    col.AddAttribute(52, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, (DateTime value) => { fechaDesde = value; }));
                    // Completes the Value/ValueChanged/ValueExpression triple that @bind-Value
                    // would produce, giving the picker an expression that identifies the bound
                    // field.
                    col.AddAttribute(53, "ValueExpression", (Expression<Func<DateTime>>)(() => fechaDesde));
                    col.CloseComponent();
                }));
                row.CloseComponent();

                row.OpenComponent<RadzenColumn>(54);
                row.AddAttribute(55, "Size", 12);
                row.AddAttribute(56, "SizeMD", 6);
                row.AddAttribute(57, "ChildContent", (RenderFragment)(col =>
                {
                    col.OpenComponent<RadzenText>(58);
                    col.AddAttribute(59, "Text", L.T("estadisticas.hasta"));
                    col.AddAttribute(60, "TextStyle", TextStyle.Subtitle2);
                    col.AddAttribute(61, "Style", "margin-bottom: 0.25rem;");
                    col.CloseComponent();

                    col.OpenComponent<RadzenDatePicker<DateTime>>(62);
                    col.AddAttribute(63, "Style", "max-width: 250px;");
                    col.AddAttribute(64, "DateFormat", "dd/MM/yyyy");
                    col.AddAttribute(65, "Value", fechaHasta);
                    col.AddAttribute(66, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, (DateTime value) => { fechaHasta = value; }));
                    col.AddAttribute(67, "ValueExpression", (Expression<Func<DateTime>>)(() => fechaHasta));
                    col.CloseComponent();
                }));
                row.CloseComponent();
            }));
            stack.CloseComponent();
        }));
        __builder.CloseComponent();

        // KPI cards for sales and purchases
        if (resumen != null && selectedTab < 2)
        {
            // Shown on tabs 0 and 1 once resumen is loaded. It holds four cards: period total,
            // number of documents, average per document and the change against the previous
            // period.
            __builder.OpenComponent<RadzenRow>(68);
            __builder.AddAttribute(69, "Gap", "12");
            __builder.AddAttribute(70, "Style", "margin: 16px 0");
            __builder.AddAttribute(71, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenColumn>(72);
                row.AddAttribute(73, "SizeSM", 6);
                row.AddAttribute(74, "SizeMD", 3);
                row.AddAttribute(75, "ChildContent", (RenderFragment)(col =>
                {
                    col.OpenComponent<RadzenCard>(76);
                    col.AddAttribute(77, "class", "kpi-card");
                    col.AddAttribute(78, "Style", "border-left-color: #4e79a7");
                    col.AddAttribute(79, "ChildContent", (RenderFragment)(card =>
                    {
                        card.OpenElement(80, "div");
                        card.AddAttribute(81, "class", "kpi-icon");
                        card.AddAttribute(82, "style", "background: #4e79a7");
                        card.OpenComponent<RadzenIcon>(83);
                        card.AddAttribute(84, "Icon", "payments");
                        card.CloseComponent();
                        card.CloseElement();

                        card.OpenElement(85, "div");
                        card.AddAttribute(86, "class", "kpi-label");
                        card.AddContent(87, L.T("estadisticas.totalPeriodo"));
                        card.CloseElement();

                        card.OpenElement(88, "div");
                        card.AddAttribute(89, "class", "kpi-value");
                        card.AddContent(90, "$");
                        // N0 rounds to a whole number with the current culture's group separators,
                        // so 1234567.6 shows as 1,234,568 in an English culture.
                        card.AddContent(91, resumen.TotalPeriodo.ToString("N0"));
                        card.CloseElement();
                    }));
                    col.CloseComponent();
                }));
                row.CloseComponent();

                row.OpenComponent<RadzenColumn>(92);
                row.AddAttribute(93, "SizeSM", 6);
                row.AddAttribute(94, "SizeMD", 3);
                row.AddAttribute(95, "ChildContent", (RenderFragment)(col =>
                {
                    col.OpenComponent<RadzenCard>(96);
                    col.AddAttribute(97, "class", "kpi-card");
                    col.AddAttribute(98, "Style", "border-left-color: #f28e2b");
                    col.AddAttribute(99, "ChildContent", (RenderFragment)(card =>
                    {
                        card.OpenElement(100, "div");
                        card.AddAttribute(101, "class", "kpi-icon");
                        card.AddAttribute(102, "style", "background: #f28e2b");
                        card.OpenComponent<RadzenIcon>(103);
                        card.AddAttribute(104, "Icon", "receipt_long");
                        card.CloseComponent();
                        card.CloseElement();

                        card.OpenElement(105, "div");
                        card.AddAttribute(106, "class", "kpi-label");
                        card.AddContent(107, L.T("estadisticas.cantidadComprobantes"));
                        card.CloseElement();

                        card.OpenElement(108, "div");
                        card.AddAttribute(109, "class", "kpi-value");
                        card.AddContent(110, resumen.CantidadComprobantes.ToString("N0"));
                        card.CloseElement();
                    }));
                    col.CloseComponent();
                }));
                row.CloseComponent();

                row.OpenComponent<RadzenColumn>(111);
                row.AddAttribute(112, "SizeSM", 6);
                row.AddAttribute(113, "SizeMD", 3);
                row.AddAttribute(114, "ChildContent", (RenderFragment)(col =>
                {
                    col.OpenComponent<RadzenCard>(115);
                    col.AddAttribute(116, "class", "kpi-card");
                    col.AddAttribute(117, "Style", "border-left-color: #59a14f");
                    col.AddAttribute(118, "ChildContent", (RenderFragment)(card =>
                    {
                        card.OpenElement(119, "div");
                        card.AddAttribute(120, "class", "kpi-icon");
                        card.AddAttribute(121, "style", "background: #59a14f");
                        card.OpenComponent<RadzenIcon>(122);
                        card.AddAttribute(123, "Icon", "analytics");
                        card.CloseComponent();
                        card.CloseElement();

                        card.OpenElement(124, "div");
                        card.AddAttribute(125, "class", "kpi-label");
                        card.AddContent(126, L.T("estadisticas.promedioComprobante"));
                        card.CloseElement();

                        card.OpenElement(127, "div");
                        card.AddAttribute(128, "class", "kpi-value");
                        card.AddContent(129, "$");
                        card.AddContent(130, resumen.PromedioComprobante.ToString("N0"));
                        card.CloseElement();
                    }));
                    col.CloseComponent();
                }));
                row.CloseComponent();

                row.OpenComponent<RadzenColumn>(131);
                row.AddAttribute(132, "SizeSM", 6);
                row.AddAttribute(133, "SizeMD", 3);
                row.AddAttribute(134, "ChildContent", (RenderFragment)(col =>
                {
                    col.OpenComponent<RadzenCard>(135);
                    col.AddAttribute(136, "class", "kpi-card");
                    // Green when the change is zero or positive and red when negative; the same
                    // test picks the icon background, the arrow icon and the text color below.
                    col.AddAttribute(137, "Style", "border-left-color: " + (variacionPorcentaje >= 0 ? "#2e7d32" : "#c62828"));
                    col.AddAttribute(138, "ChildContent", (RenderFragment)(card =>
                    {
                        card.OpenElement(139, "div");
                        card.AddAttribute(140, "class", "kpi-icon");
                        card.AddAttribute(141, "style", "background: " + (variacionPorcentaje >= 0 ? "#2e7d32" : "#c62828"));
                        card.OpenComponent<RadzenIcon>(142);
                        card.AddAttribute(143, "Icon", variacionPorcentaje >= 0 ? "trending_up" : "trending_down");
                        card.CloseComponent();
                        card.CloseElement();

                        card.OpenElement(144, "div");
                        card.AddAttribute(145, "class", "kpi-label");
                        card.AddContent(146, L.T("estadisticas.variacion"));
                        card.CloseElement();

                        card.OpenElement(147, "div");
                        card.AddAttribute(148, "class", "kpi-value");
                        card.AddAttribute(149, "style", "color: " + (variacionPorcentaje >= 0 ? "#2e7d32" : "#c62828"));
                        // A "+" is added only for non-negative values, because ToString already
                        // supplies the minus sign; a zero change therefore reads "+0.0%".
                        card.AddContent(150, variacionPorcentaje >= 0 ? "+" : "");
                        card.AddContent(151, variacionPorcentaje.ToString("N1"));
                        card.AddContent(152, "%");
                        card.CloseElement();
                    }));
                    col.CloseComponent();
                }));
                row.CloseComponent();
            }));
            __builder.CloseComponent();
        }

        // KPI cards for profit
        if (utilidadResumen != null && selectedTab == 2)
        {
            // Profit cards appear only on tab 2 and only after utilidadResumen is loaded. Their
            // labels are literal strings rather than localization keys.
            __builder.OpenComponent<RadzenRow>(153);
            __builder.AddAttribute(154, "Gap", "12");
            __builder.AddAttribute(155, "Style", "margin: 16px 0");
            __builder.AddAttribute(156, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenColumn>(157);
                row.AddAttribute(158, "SizeSM", 6);
                row.AddAttribute(159, "SizeMD", 3);
                row.AddAttribute(160, "ChildContent", (RenderFragment)(col =>
                {
                    col.OpenComponent<RadzenCard>(161);
                    col.AddAttribute(162, "class", "kpi-card");
                    col.AddAttribute(163, "Style", "border-left-color: #4e79a7");
                    col.AddAttribute(164, "ChildContent", (RenderFragment)(card =>
                    {
                        card.OpenElement(165, "div");
                        card.AddAttribute(166, "class", "kpi-icon");
                        card.AddAttribute(167, "style", "background: #4e79a7");
                        card.OpenComponent<RadzenIcon>(168);
                        card.AddAttribute(169, "Icon", "payments");
                        card.CloseComponent();
                        card.CloseElement();

                        card.OpenElement(170, "div");
                        card.AddAttribute(171, "class", "kpi-label");
                        card.AddContent(172, "Ventas (Neto + Exento)");
                        card.CloseElement();

                        card.OpenElement(173, "div");
                        card.AddAttribute(174, "class", "kpi-value");
                        card.AddContent(175, "$");
                        // TotalVentas, TotalCosto, Utilidad and MargenPorcentaje are shown as
                        // received; this page derives none of them.
                        card.AddContent(176, utilidadResumen.TotalVentas.ToString("N0"));
                        card.CloseElement();
                    }));
                    col.CloseComponent();
                }));
                row.CloseComponent();

                row.OpenComponent<RadzenColumn>(177);
                row.AddAttribute(178, "SizeSM", 6);
                row.AddAttribute(179, "SizeMD", 3);
                row.AddAttribute(180, "ChildContent", (RenderFragment)(col =>
                {
                    col.OpenComponent<RadzenCard>(181);
                    col.AddAttribute(182, "class", "kpi-card");
                    col.AddAttribute(183, "Style", "border-left-color: #e15759");
                    col.AddAttribute(184, "ChildContent", (RenderFragment)(card =>
                    {
                        card.OpenElement(185, "div");
                        card.AddAttribute(186, "class", "kpi-icon");
                        card.AddAttribute(187, "style", "background: #e15759");
                        card.OpenComponent<RadzenIcon>(188);
                        card.AddAttribute(189, "Icon", "production_quantity_limits");
                        card.CloseComponent();
                        card.CloseElement();

                        card.OpenElement(190, "div");
                        card.AddAttribute(191, "class", "kpi-label");
                        card.AddContent(192, "Costo");
                        card.CloseElement();

                        card.OpenElement(193, "div");
                        card.AddAttribute(194, "class", "kpi-value");
                        card.AddContent(195, "$");
                        card.AddContent(196, utilidadResumen.TotalCosto.ToString("N0"));
                        card.CloseElement();
                    }));
                    col.CloseComponent();
                }));
                row.CloseComponent();

                row.OpenComponent<RadzenColumn>(197);
                row.AddAttribute(198, "SizeSM", 6);
                row.AddAttribute(199, "SizeMD", 3);
                row.AddAttribute(200, "ChildContent", (RenderFragment)(col =>
                {
                    col.OpenComponent<RadzenCard>(201);
                    col.AddAttribute(202, "class", "kpi-card");
                    col.AddAttribute(203, "Style", "border-left-color: #59a14f");
                    col.AddAttribute(204, "ChildContent", (RenderFragment)(card =>
                    {
                        card.OpenElement(205, "div");
                        card.AddAttribute(206, "class", "kpi-icon");
                        card.AddAttribute(207, "style", "background: #59a14f");
                        card.OpenComponent<RadzenIcon>(208);
                        card.AddAttribute(209, "Icon", "trending_up");
                        card.CloseComponent();
                        card.CloseElement();

                        card.OpenElement(210, "div");
                        card.AddAttribute(211, "class", "kpi-label");
                        card.AddContent(212, "Utilidad");
                        card.CloseElement();

                        card.OpenElement(213, "div");
                        card.AddAttribute(214, "class", "kpi-value");
                        // The profit value turns red when negative; the minus sign comes from the
                        // N0 formatting.
                        card.AddAttribute(215, "style", "color: " + (utilidadResumen.Utilidad >= 0 ? "#2e7d32" : "#c62828"));
                        card.AddContent(216, "$");
                        card.AddContent(217, utilidadResumen.Utilidad.ToString("N0"));
                        card.CloseElement();
                    }));
                    col.CloseComponent();
                }));
                row.CloseComponent();

                row.OpenComponent<RadzenColumn>(218);
                row.AddAttribute(219, "SizeSM", 6);
                row.AddAttribute(220, "SizeMD", 3);
                row.AddAttribute(221, "ChildContent", (RenderFragment)(col =>
                {
                    col.OpenComponent<RadzenCard>(222);
                    col.AddAttribute(223, "class", "kpi-card");
                    col.AddAttribute(224, "Style", "border-left-color: #b07aa1");
                    col.AddAttribute(225, "ChildContent", (RenderFragment)(card =>
                    {
                        card.OpenElement(226, "div");
                        card.AddAttribute(227, "class", "kpi-icon");
                        card.AddAttribute(228, "style", "background: #b07aa1");
                        card.OpenComponent<RadzenIcon>(229);
                        card.AddAttribute(230, "Icon", "percent");
                        card.CloseComponent();
                        card.CloseElement();

                        card.OpenElement(231, "div");
                        card.AddAttribute(232, "class", "kpi-label");
                        card.AddContent(233, "Margen");
                        card.CloseElement();

                        card.OpenElement(234, "div");
                        card.AddAttribute(235, "class", "kpi-value");
                        card.AddAttribute(236, "style", "color: " + (utilidadResumen.MargenPorcentaje >= 0 ? "#2e7d32" : "#c62828"));
                        // Same sign convention as the variation card: "+" for zero or positive,
                        // otherwise the formatted value carries its own minus.
                        card.AddContent(237, utilidadResumen.MargenPorcentaje >= 0 ? "+" : "");
                        card.AddContent(238, utilidadResumen.MargenPorcentaje.ToString("N1"));
                        card.AddContent(239, "%");
                        card.CloseElement();
                    }));
                    col.CloseComponent();
                }));
                row.CloseComponent();
            }));
            __builder.CloseComponent();
        }

        // Tabs
        __builder.OpenComponent<RadzenTabs>(240);
        // Change triggers OnTabChange, which records the index and reloads both the summary and
        // the series for the new tab.
        __builder.AddAttribute(241, "Change", EventCallback.Factory.Create<int>(this, OnTabChange));
        __builder.AddAttribute(242, "Style", "margin-top: 8px");
        __builder.AddAttribute(243, "SelectedIndex", selectedTab);
        // Keeps selectedTab in step with the tab strip; OnTabChange also assigns it before
        // loading.
        __builder.AddAttribute(244, "SelectedIndexChanged", EventCallback.Factory.Create<int>(this, (int value) => { selectedTab = value; }));
        __builder.AddAttribute(245, "Tabs", (RenderFragment)(tabs =>
        {
            tabs.OpenComponent<RadzenTabsItem>(246);
            tabs.AddAttribute(247, "Text", L.T("estadisticas.ventas"));
            tabs.AddAttribute(248, "Icon", "sell");
            tabs.AddAttribute(249, "ChildContent", (RenderFragment)(tab =>
            {
                // Each tab draws the same three fragments; the argument only chooses which
                // grouping list the drop-down offers, while the selected value comes from
                // CurrentTipo.
                tab.AddContent(250, RenderControls("V"));
                tab.AddContent(251, RenderChart());
                tab.AddContent(252, RenderDataGrid());
            }));
            tabs.CloseComponent();

            tabs.OpenComponent<RadzenTabsItem>(253);
            tabs.AddAttribute(254, "Text", L.T("estadisticas.compras"));
            tabs.AddAttribute(255, "Icon", "shopping_cart");
            tabs.AddAttribute(256, "ChildContent", (RenderFragment)(tab =>
            {
                // The purchases tab reuses RenderChart and RenderDataGrid, which read the shared
                // chartData and CurrentChartType.
                tab.AddContent(257, RenderControls("C"));
                tab.AddContent(258, RenderChart());
                tab.AddContent(259, RenderDataGrid());
            }));
            tabs.CloseComponent();

            tabs.OpenComponent<RadzenTabsItem>(260);
            tabs.AddAttribute(261, "Text", "Utilidades");
            tabs.AddAttribute(262, "Icon", "trending_up");
            tabs.AddAttribute(263, "ChildContent", (RenderFragment)(tab =>
            {
                // The profit tab swaps in its own controls, with no Top selector and no pie or
                // donut buttons, but reuses the same chart and grid.
                tab.AddContent(264, RenderUtilidadControls());
                tab.AddContent(265, RenderChart());
                tab.AddContent(266, RenderDataGrid());
            }));
            tabs.CloseComponent();
        }));
        __builder.CloseComponent();
    }

    // ═══════════════════════════════════════════
    // Lifecycle
    // ═══════════════════════════════════════════
    protected override async Task OnInitializedAsync()
    {
        // Must finish before any L.T call below, so that the option texts are built from the
        // loaded translations.
        await L.InitializeAsync();

        // The Value strings are sent verbatim as the tipo query parameter and are matched by
        // AutoSelectChartType and IsTimeBased, so renaming one means changing it in all three
        // places.
        ventasTipoOptions =
        [
            new() { Value = "operador", Text = L.T("estadisticas.porOperador") },
            new() { Value = "articulo", Text = L.T("estadisticas.porArticulo") },
            new() { Value = "hora", Text = L.T("estadisticas.porHora") },
            new() { Value = "dia", Text = L.T("estadisticas.porDia") },
            new() { Value = "semana", Text = L.T("estadisticas.porSemana") },
            new() { Value = "mes", Text = L.T("estadisticas.porMes") },
            new() { Value = "cliente", Text = L.T("estadisticas.porCliente") },
            new() { Value = "mesa", Text = L.T("estadisticas.porMesa") },
            new() { Value = "comprobante", Text = L.T("estadisticas.porComprobante") },
            new() { Value = "tipopago", Text = L.T("estadisticas.porTipoPago") },
            new() { Value = "vendedor", Text = L.T("estadisticas.porVendedor") },
            new() { Value = "grupo", Text = L.T("estadisticas.porGrupo") },
            new() { Value = "grupo-rubro", Text = L.T("estadisticas.porGrupoRubro") },
        ];

        // A subset of the sales groupings plus "proveedor"; the shared keys such as "articulo" or
        // "grupo-rubro" go to the compras endpoints instead.
        comprasTipoOptions =
        [
            new() { Value = "proveedor", Text = L.T("estadisticas.porProveedor") },
            new() { Value = "articulo", Text = L.T("estadisticas.porArticulo") },
            new() { Value = "comprobante", Text = L.T("estadisticas.porComprobante") },
            new() { Value = "grupo", Text = L.T("estadisticas.porGrupo") },
            new() { Value = "grupo-rubro", Text = L.T("estadisticas.porGrupoRubro") },
            new() { Value = "dia", Text = L.T("estadisticas.porDia") },
            new() { Value = "semana", Text = L.T("estadisticas.porSemana") },
            new() { Value = "mes", Text = L.T("estadisticas.porMes") },
        ];

        // Groupings for the profit series, sent as agrupacion; "anio" appears only here.
        utilidadAgrupacionOptions =
        [
            new() { Value = "hora", Text = "Por Hora" },
            new() { Value = "dia", Text = "Por Día" },
            new() { Value = "semana", Text = "Por Semana" },
            new() { Value = "mes", Text = "Por Mes" },
            new() { Value = "anio", Text = "Por Año" },
        ];

        // Without the permission, the user is redirected and nothing is loaded. The options come
        // first: the page still renders once, and its drop-downs read Value and Text from the items.
        if (!GlobalState.TienePermiso("Estadisticas")) { NavigationManager.NavigateTo("/no-autorizado", false, false); return; }

        // Loads tab 0 (sales) on first entry, because selectedTab starts at 0.
        await LoadAll();
    }

    /// <summary>
    /// Loads both the summary and the series for the current tab, firing the two requests together
    /// and awaiting both. Any exception from either is caught here and shown as one error toast, so
    /// callers never see it. Because both tasks run to completion before the exception surfaces,
    /// chartData may already hold new rows while the summary keeps its previous value.
    /// </summary>
    private async Task LoadAll()
    {
        isLoading = true;
        // Forces a render so the spinner shows before the first await yields.
        StateHasChanged();
        try
        {
            // Tabs 0 and 1 share the summary endpoint and differ only by the modelo parameter; tab
            // 2 uses its own summary type and endpoint.
            if (selectedTab < 2)
            {
                var resumenTask = DataService.GetAsync<EstadisticasResumenDto>(
                    $"api/estadisticas/resumen?modelo={CurrentModelo}&desde={fechaDesde:yyyy-MM-dd}&hasta={fechaHasta:yyyy-MM-dd}");
                var chartTask = LoadChartData();
                // Both requests are in flight at once; awaiting resumenTask again afterwards just
                // reads its completed result.
                await Task.WhenAll(resumenTask, chartTask);

                // A null response becomes a zeroed DTO, so the KPI row still appears with zeros.
                resumen = await resumenTask ?? new();

                // Percent change against the previous period: with 200,000 before and 250,000 now,
                // (250,000 − 200,000) / 200,000 × 100 = 25. When the previous total is zero or
                // less, any positive current total counts as +100 and anything else as 0, which
                // avoids dividing by zero.
                variacionPorcentaje = resumen.TotalPeriodoAnterior > 0
                    ? ((resumen.TotalPeriodo - resumen.TotalPeriodoAnterior) / resumen.TotalPeriodoAnterior) * 100
                    : resumen.TotalPeriodo > 0 ? 100 : 0;
            }
            else
            {
                var resumenTask = DataService.GetAsync<UtilidadResumenDto>(
                    $"api/estadisticas/utilidades/resumen?desde={fechaDesde:yyyy-MM-dd}&hasta={fechaHasta:yyyy-MM-dd}");
                var chartTask = LoadUtilidadChartData();
                await Task.WhenAll(resumenTask, chartTask);

                // A null response becomes an empty UtilidadResumenDto, which shows the profit
                // cards with zero values.
                utilidadResumen = await resumenTask ?? new();
            }
        }
        catch (Exception)
        {
            // Shown for failures from either request; the user sees one generic message, and no
            // exception detail is shown.
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("estadisticas.errorCargarDatos")
            });
        }
        finally
        {
            // Runs on success and failure alike, so the spinner and busy button always clear.
            isLoading = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Fetches the series for the current tab's grouping into chartData. It is called from LoadAll
    /// and from the grouping and Top handlers, so it must not touch the summary. The V/C switch
    /// comes from CurrentModelo, so it must not be called on the profit tab, where CurrentModelo
    /// would point it at the purchases endpoint.
    /// </summary>
    private async Task LoadChartData()
    {
        var tipo = CurrentTipo;
        var entidad = CurrentModelo == "V" ? "ventas" : "compras";

        // "grupo-rubro" uses a dedicated endpoint with a nested response and no top parameter;
        // every other grouping goes through the generic endpoint.
        if (tipo == "grupo-rubro")
        {
            grupoRubroData = await DataService.GetAsync<List<EstadisticaGrupoRubroDto>>(
                $"api/estadisticas/{entidad}/grupo-rubro?desde={fechaDesde:yyyy-MM-dd}&hasta={fechaHasta:yyyy-MM-dd}") ?? [];
            // Flattens each group's rubros into one chart row per rubro, named "group > rubro": a
            // group "A" with rubros "x" (500) and "y" (200) yields rows "A > x" and "A > y".
            // Groups with no rubros contribute no rows, and no group-level row is added.
            chartData = grupoRubroData.SelectMany(g => g.Rubros.Select(r => new EstadisticaItemDto
            {
                Nombre = $"{g.Grupo} > {r.Nombre}",
                Total = r.Total,
                Cantidad = r.Cantidad
            })).ToList();
        }
        else
        {
            // The generic endpoint receives the grouping key and the tab's Top value, which is
            // sent even for time-based groupings where the Top selector is hidden.
            chartData = await DataService.GetAsync<List<EstadisticaItemDto>>(
                $"api/estadisticas/{entidad}?tipo={tipo}&desde={fechaDesde:yyyy-MM-dd}&hasta={fechaHasta:yyyy-MM-dd}&top={CurrentTop}") ?? [];
            // Clears any nested data left from an earlier "grupo-rubro" load, so grupoRubroData
            // only ever matches the current grouping.
            grupoRubroData = new();
        }
    }

    /// <summary>
    /// Handles the grouping drop-down: it stores the key, picks a fitting chart type and reloads
    /// only the series, leaving the KPI cards as they were.
    /// </summary>
    private async Task OnTipoChange(object value)
    {
        // A null selection falls back to "operador" on both sales and purchases tabs.
        CurrentTipo = value?.ToString() ?? "operador";
        // Runs before the reload, so the chart type changes even if the request then fails.
        AutoSelectChartType();
        isLoading = true; StateHasChanged();
        // Failures are swallowed without a toast; chartData then keeps its previous rows, since
        // the assignment happens only after a successful await.
        try { await LoadChartData(); } catch { } finally { isLoading = false; StateHasChanged(); }
    }

    /// <summary>
    /// Assigns the index before LoadAll, because LoadAll and the Current* properties read
    /// selectedTab to choose endpoints and fields.
    /// </summary>
    private async Task OnTabChange(int index) { selectedTab = index; await LoadAll(); }
    /// <summary>
    /// Ignores values that are not int, keeping the previous Top, but still reloads the series.
    /// Errors are swallowed the same way as in OnTipoChange.
    /// </summary>
    private async Task OnTopChange(object value) { if (value is int t) CurrentTop = t; isLoading = true; StateHasChanged(); try { await LoadChartData(); } catch { } finally { isLoading = false; StateHasChanged(); } }

    // ═══════════════════════════════════════════
    // Utilidades Tab Logic
    // ═══════════════════════════════════════════
    private async Task LoadUtilidadChartData()
    {
        // The profit series always arrives as EstadisticaItemDto rows, so the shared chart and
        // grid render it without conversion.
        chartData = await DataService.GetAsync<List<EstadisticaItemDto>>(
            $"api/estadisticas/utilidades?agrupacion={agrupacionUtilidades}&desde={fechaDesde:yyyy-MM-dd}&hasta={fechaHasta:yyyy-MM-dd}") ?? [];
        // Resets the nested data so a "grupo-rubro" result from a sales or purchases tab does not
        // survive on the profit tab.
        grupoRubroData = new();
    }

    private async Task OnAgrupacionChange(object value)
    {
        // A null selection falls back to "dia", the field's initial value.
        agrupacionUtilidades = value?.ToString() ?? "dia";
        isLoading = true; StateHasChanged();
        // Series-only reload: the profit KPI cards are not refreshed, and errors are ignored
        // silently.
        try { await LoadUtilidadChartData(); } catch { } finally { isLoading = false; StateHasChanged(); }
    }

    // ═══════════════════════════════════════════
    // Chart type auto + manual selection
    // ═══════════════════════════════════════════
    private void AutoSelectChartType()
    {
        // Maps the grouping to a default chart: time groupings get an area chart, document and
        // payment-type groupings a donut, group-based ones columns, and long name lists (article,
        // client, supplier) horizontal bars. Anything else, such as "operador", "mesa" or
        // "vendedor", falls to column. It writes through CurrentChartType, so on the profit tab it
        // would set the profit chart type.
        var tipo = CurrentTipo;
        CurrentChartType = tipo switch
        {
            "hora" or "dia" or "mes" or "semana" => "area",
            "comprobante" or "tipopago" => "donut",
            "grupo-rubro" or "grupo" => "column",
            "articulo" or "cliente" or "proveedor" => "bar",
            _ => "column"
        };
    }

    /// <summary>
    /// Only re-renders; the chart is redrawn from the existing chartData, so no request is made.
    /// </summary>
    private void SetChartType(string type) { CurrentChartType = type; StateHasChanged(); }

    /// <summary>
    /// True on the profit tab and for the hour, day, week and month groupings. It hides the Top
    /// selector, since those series are sequences rather than ranked lists.
    /// </summary>
    private bool IsTimeBased
    {
        get
        {
            if (selectedTab == 2) return true;
            var tipo = CurrentTipo;
            return tipo is "hora" or "dia" or "semana" or "mes";
        }
    }

    /// <summary>
    /// Recomputed on every read by summing all of chartData, not just the visible grid page, so
    /// each row's percentage is its share of the whole series.
    /// </summary>
    private decimal GrandTotal => chartData.Sum(x => x.Total);

    // ═══════════════════════════════════════════
    // Render Controls
    // ═══════════════════════════════════════════
    private RenderFragment RenderControls(string modelo) => __builder =>
    {
        // Controls row for sales and purchases: the grouping drop-down, six chart-type buttons
        // and, for non-time groupings, the Top selector. It wraps on narrow screens.
        __builder.OpenComponent<RadzenStack>(0);
        __builder.AddAttribute(1, "Orientation", Orientation.Horizontal);
        __builder.AddAttribute(2, "AlignItems", AlignItems.Center);
        __builder.AddAttribute(3, "Gap", "12");
        __builder.AddAttribute(4, "Style", "margin: 12px 0; flex-wrap: wrap");
        __builder.AddAttribute(5, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<RadzenDropDown<string>>(6);
            // The modelo argument only picks the option list. If it disagreed with selectedTab,
            // the list and the shown value would belong to different tabs.
            stack.AddAttribute(7, "Data", modelo == "V" ? ventasTipoOptions : comprasTipoOptions);
            stack.AddAttribute(8, "ValueProperty", "Value");
            stack.AddAttribute(9, "TextProperty", "Text");
            // Radzen matches this string against each Opcion.Value through ValueProperty to show
            // the selected text.
            stack.AddAttribute(10, "Value", CurrentTipo);
            stack.AddAttribute(11, "Change", EventCallback.Factory.Create<object>(this, OnTipoChange));
            stack.AddAttribute(12, "Style", "min-width: 200px");
            stack.CloseComponent();

            stack.OpenElement(13, "div");
            stack.AddAttribute(14, "class", "chart-type-group");

            // Plain buttons whose "active" class marks the current chart type; clicking one
            // changes only how the current data is drawn.
            stack.OpenElement(15, "button");
            stack.AddAttribute(16, "class", "chart-type-btn " + (CurrentChartType == "column" ? "active" : ""));
            stack.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetChartType("column")));
            stack.AddAttribute(18, "title", L.T("estadisticas.barrasVerticales"));
            stack.OpenComponent<RadzenIcon>(19);
            stack.AddAttribute(20, "Icon", "bar_chart");
            stack.CloseComponent();
            stack.CloseElement();

            stack.OpenElement(21, "button");
            stack.AddAttribute(22, "class", "chart-type-btn " + (CurrentChartType == "bar" ? "active" : ""));
            stack.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetChartType("bar")));
            stack.AddAttribute(24, "title", L.T("estadisticas.barrasHorizontales"));
            stack.OpenComponent<RadzenIcon>(25);
            stack.AddAttribute(26, "Icon", "swap_horiz");
            stack.CloseComponent();
            stack.CloseElement();

            stack.OpenElement(27, "button");
            stack.AddAttribute(28, "class", "chart-type-btn " + (CurrentChartType == "line" ? "active" : ""));
            stack.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetChartType("line")));
            stack.AddAttribute(30, "title", L.T("estadisticas.lineas"));
            stack.OpenComponent<RadzenIcon>(31);
            stack.AddAttribute(32, "Icon", "show_chart");
            stack.CloseComponent();
            stack.CloseElement();

            stack.OpenElement(33, "button");
            stack.AddAttribute(34, "class", "chart-type-btn " + (CurrentChartType == "area" ? "active" : ""));
            stack.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetChartType("area")));
            stack.AddAttribute(36, "title", L.T("estadisticas.area"));
            stack.OpenComponent<RadzenIcon>(37);
            stack.AddAttribute(38, "Icon", "area_chart");
            stack.CloseComponent();
            stack.CloseElement();

            stack.OpenElement(39, "button");
            stack.AddAttribute(40, "class", "chart-type-btn " + (CurrentChartType == "pie" ? "active" : ""));
            stack.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetChartType("pie")));
            stack.AddAttribute(42, "title", L.T("estadisticas.torta"));
            stack.OpenComponent<RadzenIcon>(43);
            stack.AddAttribute(44, "Icon", "pie_chart");
            stack.CloseComponent();
            stack.CloseElement();

            stack.OpenElement(45, "button");
            stack.AddAttribute(46, "class", "chart-type-btn " + (CurrentChartType == "donut" ? "active" : ""));
            stack.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetChartType("donut")));
            stack.AddAttribute(48, "title", L.T("estadisticas.dona"));
            stack.OpenComponent<RadzenIcon>(49);
            stack.AddAttribute(50, "Icon", "donut_large");
            stack.CloseComponent();
            stack.CloseElement();

            stack.CloseElement();

            // Evaluated per render, so switching to a time grouping removes the Top selector at
            // once.
            if (!IsTimeBased)
            {
                stack.OpenComponent<RadzenStack>(51);
                stack.AddAttribute(52, "Orientation", Orientation.Horizontal);
                stack.AddAttribute(53, "AlignItems", AlignItems.Center);
                stack.AddAttribute(54, "Gap", "4");
                stack.AddAttribute(55, "ChildContent", (RenderFragment)(top =>
                {
                    top.OpenComponent<RadzenText>(56);
                    top.AddAttribute(57, "Text", L.T("estadisticas.top"));
                    top.AddAttribute(58, "Style", "font-size: 13px; margin: 0");
                    top.CloseComponent();

                    // The int type argument matches the int array in topOptions, so Change
                    // delivers a boxed int that OnTopChange's pattern test accepts.
                    top.OpenComponent<RadzenDropDown<int>>(59);
                    top.AddAttribute(60, "Data", topOptions);
                    top.AddAttribute(61, "Value", CurrentTop);
                    top.AddAttribute(62, "Change", EventCallback.Factory.Create<object>(this, OnTopChange));
                    top.AddAttribute(63, "Style", "width: 70px");
                    top.CloseComponent();
                }));
                stack.CloseComponent();
            }
        }));
        __builder.CloseComponent();
    };

    private RenderFragment RenderUtilidadControls() => __builder =>
    {
        // Profit-tab controls: the grouping drop-down and four chart-type buttons. Pie and donut
        // are not offered here, although a donut or pie type could still be drawn if set another
        // way.
        __builder.OpenComponent<RadzenStack>(0);
        __builder.AddAttribute(1, "Orientation", Orientation.Horizontal);
        __builder.AddAttribute(2, "AlignItems", AlignItems.Center);
        __builder.AddAttribute(3, "Gap", "12");
        __builder.AddAttribute(4, "Style", "margin: 12px 0; flex-wrap: wrap");
        __builder.AddAttribute(5, "ChildContent", (RenderFragment)(stack =>
        {
            // Bound to agrupacionUtilidades directly rather than through a Current* property,
            // since only the profit tab uses it.
            stack.OpenComponent<RadzenDropDown<string>>(6);
            stack.AddAttribute(7, "Data", utilidadAgrupacionOptions);
            stack.AddAttribute(8, "ValueProperty", "Value");
            stack.AddAttribute(9, "TextProperty", "Text");
            stack.AddAttribute(10, "Value", agrupacionUtilidades);
            stack.AddAttribute(11, "Change", EventCallback.Factory.Create<object>(this, OnAgrupacionChange));
            stack.AddAttribute(12, "Style", "min-width: 200px");
            stack.CloseComponent();

            stack.OpenElement(13, "div");
            stack.AddAttribute(14, "class", "chart-type-group");

            // Same SetChartType path as the other tabs; CurrentChartType routes the write to
            // tipoChartUtilidades because selectedTab is 2.
            stack.OpenElement(15, "button");
            stack.AddAttribute(16, "class", "chart-type-btn " + (CurrentChartType == "column" ? "active" : ""));
            stack.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetChartType("column")));
            stack.AddAttribute(18, "title", L.T("estadisticas.barrasVerticales"));
            stack.OpenComponent<RadzenIcon>(19);
            stack.AddAttribute(20, "Icon", "bar_chart");
            stack.CloseComponent();
            stack.CloseElement();

            stack.OpenElement(21, "button");
            stack.AddAttribute(22, "class", "chart-type-btn " + (CurrentChartType == "line" ? "active" : ""));
            stack.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetChartType("line")));
            stack.AddAttribute(24, "title", L.T("estadisticas.lineas"));
            stack.OpenComponent<RadzenIcon>(25);
            stack.AddAttribute(26, "Icon", "show_chart");
            stack.CloseComponent();
            stack.CloseElement();

            stack.OpenElement(27, "button");
            stack.AddAttribute(28, "class", "chart-type-btn " + (CurrentChartType == "area" ? "active" : ""));
            stack.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetChartType("area")));
            stack.AddAttribute(30, "title", L.T("estadisticas.area"));
            stack.OpenComponent<RadzenIcon>(31);
            stack.AddAttribute(32, "Icon", "area_chart");
            stack.CloseComponent();
            stack.CloseElement();

            stack.OpenElement(33, "button");
            stack.AddAttribute(34, "class", "chart-type-btn " + (CurrentChartType == "bar" ? "active" : ""));
            stack.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetChartType("bar")));
            stack.AddAttribute(36, "title", L.T("estadisticas.barrasHorizontales"));
            stack.OpenComponent<RadzenIcon>(37);
            stack.AddAttribute(38, "Icon", "swap_horiz");
            stack.CloseComponent();
            stack.CloseElement();

            stack.CloseElement();
        }));
        __builder.CloseComponent();
    };

    // ═══════════════════════════════════════════
    // Render Chart Card
    // ═══════════════════════════════════════════
    private RenderFragment RenderChart() => __builder =>
    {
        // Chart card with three exclusive states: a spinner while loading, a placeholder when
        // chartData is empty, and otherwise the chart for CurrentChartType.
        __builder.OpenComponent<RadzenCard>(0);
        __builder.AddAttribute(1, "class", "chart-container");
        __builder.AddAttribute(2, "ChildContent", (RenderFragment)(card =>
        {
            // The loading state wins over the data, so stale rows are hidden during every reload.
            if (isLoading)
            {
                card.OpenElement(3, "div");
                card.AddAttribute(4, "class", "chart-loading");
                card.OpenComponent<RadzenProgressBarCircular>(5);
                card.AddAttribute(6, "ShowValue", false);
                card.AddAttribute(7, "Mode", ProgressBarMode.Indeterminate);
                card.AddAttribute(8, "Size", ProgressBarCircularSize.Medium);
                card.CloseComponent();
                card.CloseElement();
            }
            else if (!chartData.Any())
            {
                // Shown when the request returned no rows or failed, since every failure path
                // either leaves or sets an empty list.
                card.OpenElement(9, "div");
                card.AddAttribute(10, "class", "chart-empty");
                card.OpenComponent<RadzenIcon>(11);
                card.AddAttribute(12, "Icon", "insert_chart_outlined");
                card.AddAttribute(13, "Style", "font-size: 64px; opacity: 0.3");
                card.CloseComponent();
                card.OpenComponent<RadzenText>(14);
                card.AddAttribute(15, "Text", L.T("estadisticas.sinDatos"));
                card.AddAttribute(16, "Style", "opacity: 0.5; margin-top: 8px");
                card.CloseComponent();
                card.CloseElement();
            }
            else
            {
                // Each case uses its own range of sequence numbers, so the diff treats different
                // chart types as different frames. An unrecognized type leaves the card empty.
                switch (CurrentChartType)
                {
                    case "column":
                        // Every series binds Nombre as the category and Total as the value through
                        // property-name strings, so renaming those DTO members breaks the chart
                        // silently.
                        card.OpenComponent<RadzenChart>(17);
                        card.AddAttribute(18, "Style", "height: 400px");
                        card.AddAttribute(19, "ChildContent", (RenderFragment)(chart =>
                        {
                            chart.OpenComponent<RadzenColumnSeries<EstadisticaItemDto>>(20);
                            chart.AddAttribute(21, "Data", chartData);
                            chart.AddAttribute(22, "CategoryProperty", "Nombre");
                            chart.AddAttribute(23, "ValueProperty", "Total");
                            chart.AddAttribute(24, "Fill", "#4e79a7");
                            chart.AddAttribute(25, "Stroke", "#3a6590");
                            chart.AddAttribute(26, "StrokeWidth", 1d);
                            chart.CloseComponent();

                            chart.OpenComponent<RadzenCategoryAxis>(27);
                            chart.AddAttribute(28, "Padding", 20d);
                            chart.AddAttribute(29, "ChildContent", (RenderFragment)(axis =>
                            {
                                axis.OpenComponent<RadzenGridLines>(30);
                                axis.AddAttribute(31, "Visible", true);
                                axis.AddAttribute(32, "Stroke", "rgba(0,0,0,0.05)");
                                axis.AddAttribute(33, "StrokeWidth", 1d);
                                axis.CloseComponent();
                            }));
                            chart.CloseComponent();

                            chart.OpenComponent<RadzenValueAxis>(34);
                            chart.AddAttribute(35, "FormatString", "$ {0:N0}");
                            chart.AddAttribute(36, "ChildContent", (RenderFragment)(axis =>
                            {
                                axis.OpenComponent<RadzenGridLines>(37);
                                axis.AddAttribute(38, "Visible", true);
                                axis.AddAttribute(39, "Stroke", "rgba(0,0,0,0.08)");
                                axis.AddAttribute(40, "StrokeWidth", 1d);
                                axis.CloseComponent();
                            }));
                            chart.CloseComponent();

                            chart.OpenComponent<RadzenLegend>(41);
                            chart.AddAttribute(42, "Visible", false);
                            chart.CloseComponent();
                        }));
                        card.CloseComponent();
                        break;
                    case "bar":
                        card.OpenComponent<RadzenChart>(43);
                        // Height grows 32 px per row with a 300 px floor: 20 rows give 640 px,
                        // while 5 rows (160 px) stay at 300 px.
                        card.AddAttribute(44, "Style", $"height: {Math.Max(300, chartData.Count * 32)}px");
                        card.AddAttribute(45, "ChildContent", (RenderFragment)(chart =>
                        {
                            chart.OpenComponent<RadzenBarSeries<EstadisticaItemDto>>(46);
                            chart.AddAttribute(47, "Data", chartData);
                            chart.AddAttribute(48, "CategoryProperty", "Nombre");
                            chart.AddAttribute(49, "ValueProperty", "Total");
                            chart.AddAttribute(50, "Fill", "#f28e2b");
                            chart.AddAttribute(51, "Stroke", "#d57a1f");
                            chart.AddAttribute(52, "StrokeWidth", 1d);
                            chart.CloseComponent();

                            chart.OpenComponent<RadzenCategoryAxis>(53);
                            chart.AddAttribute(54, "Padding", 10d);
                            chart.CloseComponent();

                            chart.OpenComponent<RadzenValueAxis>(55);
                            chart.AddAttribute(56, "FormatString", "$ {0:N0}");
                            chart.AddAttribute(57, "ChildContent", (RenderFragment)(axis =>
                            {
                                axis.OpenComponent<RadzenGridLines>(58);
                                axis.AddAttribute(59, "Visible", true);
                                axis.AddAttribute(60, "Stroke", "rgba(0,0,0,0.08)");
                                axis.AddAttribute(61, "StrokeWidth", 1d);
                                axis.CloseComponent();
                            }));
                            chart.CloseComponent();

                            chart.OpenComponent<RadzenLegend>(62);
                            chart.AddAttribute(63, "Visible", false);
                            chart.CloseComponent();
                        }));
                        card.CloseComponent();
                        break;
                    case "line":
                        card.OpenComponent<RadzenChart>(64);
                        card.AddAttribute(65, "Style", "height: 400px");
                        card.AddAttribute(66, "ChildContent", (RenderFragment)(chart =>
                        {
                            chart.OpenComponent<RadzenLineSeries<EstadisticaItemDto>>(67);
                            chart.AddAttribute(68, "Data", chartData);
                            chart.AddAttribute(69, "CategoryProperty", "Nombre");
                            chart.AddAttribute(70, "ValueProperty", "Total");
                            chart.AddAttribute(71, "Stroke", "#e15759");
                            chart.AddAttribute(72, "StrokeWidth", 3d);
                            chart.AddAttribute(73, "Smooth", true);
                            chart.CloseComponent();

                            chart.OpenComponent<RadzenCategoryAxis>(74);
                            chart.AddAttribute(75, "Padding", 20d);
                            chart.AddAttribute(76, "ChildContent", (RenderFragment)(axis =>
                            {
                                axis.OpenComponent<RadzenGridLines>(77);
                                axis.AddAttribute(78, "Visible", true);
                                axis.AddAttribute(79, "Stroke", "rgba(0,0,0,0.05)");
                                axis.AddAttribute(80, "StrokeWidth", 1d);
                                axis.CloseComponent();
                            }));
                            chart.CloseComponent();

                            chart.OpenComponent<RadzenValueAxis>(81);
                            chart.AddAttribute(82, "FormatString", "$ {0:N0}");
                            chart.AddAttribute(83, "ChildContent", (RenderFragment)(axis =>
                            {
                                axis.OpenComponent<RadzenGridLines>(84);
                                axis.AddAttribute(85, "Visible", true);
                                axis.AddAttribute(86, "Stroke", "rgba(0,0,0,0.08)");
                                axis.AddAttribute(87, "StrokeWidth", 1d);
                                axis.CloseComponent();
                            }));
                            chart.CloseComponent();

                            chart.OpenComponent<RadzenLegend>(88);
                            chart.AddAttribute(89, "Visible", false);
                            chart.CloseComponent();
                        }));
                        card.CloseComponent();
                        break;
                    case "area":
                        card.OpenComponent<RadzenChart>(90);
                        card.AddAttribute(91, "Style", "height: 400px");
                        card.AddAttribute(92, "ChildContent", (RenderFragment)(chart =>
                        {
                            chart.OpenComponent<RadzenAreaSeries<EstadisticaItemDto>>(93);
                            chart.AddAttribute(94, "Data", chartData);
                            chart.AddAttribute(95, "CategoryProperty", "Nombre");
                            chart.AddAttribute(96, "ValueProperty", "Total");
                            chart.AddAttribute(97, "Stroke", "#59a14f");
                            chart.AddAttribute(98, "Fill", "rgba(89,161,79,0.25)");
                            chart.AddAttribute(99, "StrokeWidth", 3d);
                            chart.AddAttribute(100, "Smooth", true);
                            chart.CloseComponent();

                            chart.OpenComponent<RadzenCategoryAxis>(101);
                            chart.AddAttribute(102, "Padding", 20d);
                            chart.AddAttribute(103, "ChildContent", (RenderFragment)(axis =>
                            {
                                axis.OpenComponent<RadzenGridLines>(104);
                                axis.AddAttribute(105, "Visible", true);
                                axis.AddAttribute(106, "Stroke", "rgba(0,0,0,0.05)");
                                axis.AddAttribute(107, "StrokeWidth", 1d);
                                axis.CloseComponent();
                            }));
                            chart.CloseComponent();

                            chart.OpenComponent<RadzenValueAxis>(108);
                            chart.AddAttribute(109, "FormatString", "$ {0:N0}");
                            chart.AddAttribute(110, "ChildContent", (RenderFragment)(axis =>
                            {
                                axis.OpenComponent<RadzenGridLines>(111);
                                axis.AddAttribute(112, "Visible", true);
                                axis.AddAttribute(113, "Stroke", "rgba(0,0,0,0.08)");
                                axis.AddAttribute(114, "StrokeWidth", 1d);
                                axis.CloseComponent();
                            }));
                            chart.CloseComponent();

                            chart.OpenComponent<RadzenLegend>(115);
                            chart.AddAttribute(116, "Visible", false);
                            chart.CloseComponent();
                        }));
                        card.CloseComponent();
                        break;
                    case "pie":
                        card.OpenComponent<RadzenChart>(117);
                        card.AddAttribute(118, "Style", "height: 400px");
                        card.AddAttribute(119, "ChildContent", (RenderFragment)(chart =>
                        {
                            // Pie and donut charts have no axes or legend settings and color each
                            // slice from chartPalette.
                            chart.OpenComponent<RadzenPieSeries<EstadisticaItemDto>>(120);
                            chart.AddAttribute(121, "Data", chartData);
                            chart.AddAttribute(122, "CategoryProperty", "Nombre");
                            chart.AddAttribute(123, "ValueProperty", "Total");
                            chart.AddAttribute(124, "Fills", chartPalette);
                            chart.CloseComponent();
                        }));
                        card.CloseComponent();
                        break;
                    case "donut":
                        card.OpenComponent<RadzenChart>(125);
                        card.AddAttribute(126, "Style", "height: 400px");
                        card.AddAttribute(127, "ChildContent", (RenderFragment)(chart =>
                        {
                            // Donut is the chart AutoSelectChartType picks for "comprobante" and
                            // "tipopago".
                            chart.OpenComponent<RadzenDonutSeries<EstadisticaItemDto>>(128);
                            chart.AddAttribute(129, "Data", chartData);
                            chart.AddAttribute(130, "CategoryProperty", "Nombre");
                            chart.AddAttribute(131, "ValueProperty", "Total");
                            chart.AddAttribute(132, "Fills", chartPalette);
                            chart.CloseComponent();
                        }));
                        card.CloseComponent();
                        break;
                }
            }
        }));
        __builder.CloseComponent();
    };

    // ═══════════════════════════════════════════
    // Render Data Grid
    // ═══════════════════════════════════════════
    private RenderFragment RenderDataGrid() => __builder =>
    {
        // The toggle button appears only when there are rows; its label and icon follow
        // showDataGrid.
        if (chartData.Any())
        {
            __builder.OpenComponent<RadzenStack>(0);
            __builder.AddAttribute(1, "Style", "margin: 8px 0");
            __builder.AddAttribute(2, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<RadzenButton>(3);
                stack.AddAttribute(4, "Text", showDataGrid ? L.T("estadisticas.ocultarDatos") : L.T("estadisticas.verDatos"));
                stack.AddAttribute(5, "Icon", showDataGrid ? "expand_less" : "expand_more");
                stack.AddAttribute(6, "ButtonStyle", ButtonStyle.Light);
                stack.AddAttribute(7, "Size", ButtonSize.Small);
                // Flips the flag and re-renders. The flag is shared, so it also applies on the
                // other tabs.
                stack.AddAttribute(8, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => { showDataGrid = !showDataGrid; StateHasChanged(); }));
                stack.AddAttribute(9, "Style", "align-self: flex-start");
                stack.CloseComponent();
            }));
            __builder.CloseComponent();
        }

        // Both conditions are needed: showDataGrid can stay true after a reload returns no rows,
        // and then no grid is drawn.
        if (showDataGrid && chartData.Any())
        {
            __builder.OpenComponent<RadzenCard>(10);
            __builder.AddAttribute(11, "Style", "padding: 0; overflow: hidden; margin-bottom: 16px");
            __builder.AddAttribute(12, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<RadzenDataGrid<EstadisticaItemDto>>(13);
                // The explicit cast gives the Data attribute the IEnumerable<EstadisticaItemDto>
                // type the grid parameter declares.
                card.AddAttribute(14, "Data", (IEnumerable<EstadisticaItemDto>)chartData);
                card.AddAttribute(15, "AllowSorting", true);
                card.AddAttribute(16, "AllowPaging", true);
                // Sorting and paging run on the client over the already loaded rows; changing
                // pages sends no request.
                card.AddAttribute(17, "PageSize", 15);
                card.AddAttribute(18, "PagingSummaryFormat", L.T("grid.paginaSummary"));
                card.AddAttribute(19, "Style", "border: none");
                card.AddAttribute(20, "Columns", (RenderFragment)(columns =>
                {
                    columns.OpenComponent<RadzenDataGridColumn<EstadisticaItemDto>>(21);
                    columns.AddAttribute(22, "Property", "Nombre");
                    columns.AddAttribute(23, "Title", L.T("estadisticas.nombre"));
                    columns.AddAttribute(24, "Width", "40%");
                    columns.CloseComponent();

                    columns.OpenComponent<RadzenDataGridColumn<EstadisticaItemDto>>(25);
                    columns.AddAttribute(26, "Property", "Total");
                    columns.AddAttribute(27, "Title", L.T("estadisticas.total"));
                    // The grid shows totals with two decimals, while the cards and chart axes
                    // round to whole numbers.
                    columns.AddAttribute(28, "FormatString", "$ {0:N2}");
                    columns.AddAttribute(29, "TextAlign", TextAlign.Right);
                    columns.AddAttribute(30, "Width", "20%");
                    columns.CloseComponent();

                    columns.OpenComponent<RadzenDataGridColumn<EstadisticaItemDto>>(31);
                    columns.AddAttribute(32, "Property", "Cantidad");
                    columns.AddAttribute(33, "Title", L.T("estadisticas.cantidad"));
                    columns.AddAttribute(34, "TextAlign", TextAlign.Right);
                    columns.AddAttribute(35, "Width", "15%");
                    columns.CloseComponent();

                    columns.OpenComponent<RadzenDataGridColumn<EstadisticaItemDto>>(36);
                    columns.AddAttribute(37, "Title", L.T("estadisticas.porcentaje"));
                    columns.AddAttribute(38, "TextAlign", TextAlign.Right);
                    columns.AddAttribute(39, "Width", "25%");
                    // The percentage column has no bound property, so sorting is turned off for
                    // it.
                    columns.AddAttribute(40, "Sortable", false);
                    columns.AddAttribute(41, "Template", (RenderFragment<EstadisticaItemDto>)(item => cell =>
                    {
                        // Share of the whole series: a row of 250 in a series totalling 1,000
                        // gives 25. When the sum is zero or negative, every row shows 0.
                        var pct = GrandTotal > 0 ? item.Total / GrandTotal * 100 : 0;

                        cell.OpenElement(42, "div");
                        cell.AddAttribute(43, "class", "pct-cell");
                        cell.OpenElement(44, "div");
                        cell.AddAttribute(45, "class", "pct-bar-bg");
                        cell.OpenElement(46, "div");
                        cell.AddAttribute(47, "class", "pct-bar");
                        // The bar width is formatted with the invariant culture, so CSS always
                        // gets a dot decimal ("25.0%") even when the UI culture uses a comma.
                        cell.AddAttribute(48, "style", "width: " + pct.ToString("N1", System.Globalization.CultureInfo.InvariantCulture) + "%");
                        cell.CloseElement();
                        cell.CloseElement();
                        cell.OpenElement(49, "span");
                        cell.AddAttribute(50, "class", "pct-text");
                        // The visible text uses the current culture, so it may read "25,0" while
                        // the bar width uses "25.0".
                        cell.AddContent(51, pct.ToString("N1"));
                        cell.AddContent(52, "%");
                        cell.CloseElement();
                        cell.CloseElement();
                    }));
                    columns.CloseComponent();
                }));
                card.CloseComponent();
            }));
            __builder.CloseComponent();
        }
    };
}
