/*
 * Renders a page that shows one client's current-account movements between two dates, with a
 * header balance, a searchable client picker, date filters, pending/cancelled tabs and a grid.
 * BuildRenderTree assembles the UI from helper methods. OnInitializedAsync restores the client and
 * dates from browser localStorage, lets an idCliente query value override the stored client, and
 * then loads data. Change handlers for the picker, the date pickers and the tabs save their values
 * where relevant and reload through LoadCtasctes, while LoadSaldo refreshes the header balance.
 * The fields selectedClienteId, fechaDesde, fechaHasta and selectedTabIndex are the shared state
 * that every request URL is built from, and a client id that is null, zero or negative means
 * nothing is loaded.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Web;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages;

/// <summary>
/// Routable Blazor component built directly with RenderTreeBuilder rather than markup. Each grid
/// row has an eye button that fetches the entries related to that row and shows them in a dialog.
/// </summary>
[Route("/vista-ctasctes")]
public class VistaCtasctes : ComponentBase
{
    [Inject] private IJSRuntime JSRuntime { get; set; } = null!;

    /// <summary>
    /// Supplies every visible string through T(key). OnInitializedAsync awaits its InitializeAsync
    /// first, so the translated texts are ready before any data loads.
    /// </summary>
    [Inject] private ILocalizationService L { get; set; } = null!;

    [Inject] private NotificationService NotificationService { get; set; } = null!;

    [Inject] private DialogService DialogService { get; set; } = null!;

    [Inject] private NavigationManager NavigationManager { get; set; } = null!;

    /// <summary>
    /// Performs the typed GET calls against the relative API paths used in LoadClientes,
    /// LoadCtasctes, LoadSaldo and VerRelacionados.
    /// </summary>
    [Inject] private IDataService DataService { get; set; } = null!;

    /// <summary>
    /// Set by the reference capture in BuildGrilla each time the grid renders.
    /// </summary>
    private RadzenDataGrid<VistaCtascteDto>? grid0;
    /// <summary>
    /// Data source of the client picker. LoadClientes replaces it as a whole, and it stays empty if
    /// that call fails.
    /// </summary>
    private List<VistaClienteDropdownDto> clientes = new();
    /// <summary>
    /// Rows of the main grid. LoadCtasctes replaces the list, and OnClienteChange resets it to
    /// empty when no client is selected.
    /// </summary>
    private List<VistaCtascteDto> ctasctes = new();
    /// <summary>
    /// Passed to the grid's IsLoading; it is true only while LoadCtasctes waits for its request.
    /// </summary>
    private bool isLoading = false;
    /// <summary>
    /// Bound two-way to the picker. Null, zero and negative values all count as no client, so the
    /// handlers check HasValue and &gt; 0 before requesting anything.
    /// </summary>
    private long? selectedClienteId;

    // LocalStorage keys
    private const string LocalStorageKeyDesde = "vistaCtasctes_fechaDesde";
    /// <summary>
    /// OnFechaChange stores the dates under these keys as yyyy-MM-dd text, and start-up reads them
    /// back with DateTime.TryParse.
    /// </summary>
    private const string LocalStorageKeyHasta = "vistaCtasctes_fechaHasta";
    /// <summary>
    /// Holds the client id as decimal text. OnClienteChange removes it when the selection is
    /// cleared.
    /// </summary>
    private const string LocalStorageKeyCliente = "vistaCtasctes_clienteId";

    // Filtros de fecha - valores por defecto, se sobrescriben en OnInitializedAsync
    private DateTime fechaDesde = new(2000, 1, 1);
    /// <summary>
    /// Set when the component instance is created, so without a stored value the range ends at the
    /// moment the page was opened, time of day included.
    /// </summary>
    private DateTime fechaHasta = DateTime.Now;

    // Campo calculado del right panel
    private decimal saldo = 0;

    // Índice del tab seleccionado: 0 = Pendientes, 1 = Cancelados
    private int selectedTabIndex = 0;

    /// <summary>
    /// Adds the page title first, then one vertical stack whose sections appear in this call order.
    /// Each helper uses its own range of sequence numbers inside the stack's fragment (10s, 100s,
    /// 200s, 300s, 400s), which keeps them distinct so diffing can match frames between renders. A
    /// new section needs a range of its own.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, L.T("ctasCtes.titulo"))));
        builder.CloseComponent();

        builder.OpenComponent<RadzenStack>(3);
        builder.AddAttribute(4, "Gap", "1rem");
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
        {
            BuildEncabezado(content);
            BuildSelectorCliente(content);
            BuildFiltrosFecha(content);
            BuildTabs(content);
            BuildGrilla(content);
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The left half shows the heading and the right half shows the balance from the saldo field,
    /// so that text changes only after LoadSaldo updates the field and the page re-renders. Both
    /// columns take full width on small screens and half width from the MD breakpoint up.
    /// </summary>
    private void BuildEncabezado(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenRow>(10);
        builder.AddAttribute(11, "AlignItems", AlignItems.Center);
        builder.AddAttribute(12, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenComponent<RadzenColumn>(13);
            row.AddAttribute(14, "Size", 12);
            row.AddAttribute(15, "SizeMD", 6);
            row.AddAttribute(16, "ChildContent", (RenderFragment)(col =>
            {
                col.OpenComponent<RadzenText>(17);
                col.AddAttribute(18, "Text", L.T("ctasCtes.titulo"));
                col.AddAttribute(19, "TextStyle", TextStyle.H3);
                col.AddAttribute(20, "TagName", TagName.H1);
                col.AddAttribute(21, "style", "margin: 0");
                col.CloseComponent();
            }));
            row.CloseComponent();

            row.OpenComponent<RadzenColumn>(22);
            row.AddAttribute(23, "Size", 12);
            row.AddAttribute(24, "SizeMD", 6);
            row.AddAttribute(25, "ChildContent", (RenderFragment)(col =>
            {
                col.OpenComponent<RadzenStack>(26);
                col.AddAttribute(27, "Orientation", Orientation.Horizontal);
                col.AddAttribute(28, "AlignItems", AlignItems.Center);
                col.AddAttribute(29, "JustifyContent", JustifyContent.End);
                col.AddAttribute(30, "Gap", "0.5rem");
                col.AddAttribute(31, "ChildContent", (RenderFragment)(stack =>
                {
                    stack.OpenComponent<RadzenText>(32);
                    // The $ before the brace is literal text. For a saldo of 1234.5 under an en-US
                    // culture, N2 gives 1,234.50, so the line reads the label, a colon and
                    // $1,234.50; the separators follow the current culture.
                    stack.AddAttribute(33, "Text", $"{L.T("ctasCtes.saldo")}: ${saldo:N2}");
                    stack.AddAttribute(34, "TextStyle", TextStyle.H5);
                    stack.AddAttribute(35, "Style", "text-align: right");
                    stack.CloseComponent();
                }));
                col.CloseComponent();
            }));
            row.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The picker binds each client's Id as a nullable long and shows Nombre as its text. Filtering
    /// ignores case, and paging with virtualization shows 20 rows per page. The filter operator
    /// captions come from the shared grid.* translation keys.
    /// </summary>
    private void BuildSelectorCliente(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenRow>(100);
        builder.AddAttribute(101, "AlignItems", AlignItems.Center);
        builder.AddAttribute(102, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenComponent<RadzenColumn>(103);
            row.AddAttribute(104, "Size", 12);
            row.AddAttribute(105, "ChildContent", (RenderFragment)(col =>
            {
                col.OpenComponent<RadzenDropDownDataGrid<long?>>(106);
                col.AddAttribute(107, "ValueProperty", "Id");
                col.AddAttribute(108, "TextProperty", "Nombre");
                col.AddAttribute(109, "Data", clientes);
                col.AddAttribute(110, "AllowSorting", true);
                col.AddAttribute(111, "AllowPaging", true);
                col.AddAttribute(112, "AllowFiltering", true);
                col.AddAttribute(113, "FilterCaseSensitivity", FilterCaseSensitivity.CaseInsensitive);
                col.AddAttribute(114, "Style", "width: 100%;");
                col.AddAttribute(115, "Placeholder", L.T("ctasCtes.seleccioneCliente"));
                col.AddAttribute(116, "SearchTextPlaceholder", L.T("ctasCtes.buscar"));
                col.AddAttribute(117, "EmptyText", L.T("ctasCtes.sinResultados"));
                // OnClienteChange reads selectedClienteId instead of its argument, so it relies on
                // the ValueChanged callback below having already stored the new id.
                col.AddAttribute(118, "Change", EventCallback.Factory.Create<object>(this, OnClienteChange));
                col.AddAttribute(119, "AllowVirtualization", true);
                col.AddAttribute(120, "PageSize", 20);
                col.AddAttribute(121, "OrOperatorText", L.T("grid.o"));
                col.AddAttribute(122, "AndOperatorText", L.T("grid.y"));
                col.AddAttribute(123, "ContainsText", L.T("grid.contiene"));
                col.AddAttribute(124, "EqualsText", L.T("grid.igual"));
                col.AddAttribute(125, "NotEqualsText", L.T("grid.noEsIgual"));
                col.AddAttribute(126, "StartsWithText", L.T("grid.comienzaCon"));
                col.AddAttribute(127, "EndsWithText", L.T("grid.terminaCon"));
                col.AddAttribute(128, "DoesNotContainText", L.T("grid.noContiene"));
                col.AddAttribute(129, "IsNullText", L.T("grid.nulo"));
                col.AddAttribute(130, "IsNotNullText", L.T("grid.noEsNulo"));
                col.AddAttribute(131, "IsEmptyText", L.T("grid.estaVacio"));
                col.AddAttribute(132, "IsNotEmptyText", L.T("grid.noEstaVacio"));
                col.AddAttribute(133, "ClearFilterText", L.T("grid.limpiar"));
                col.AddAttribute(134, "ApplyFilterText", L.T("grid.aplicar"));
                col.AddAttribute(135, "Value", selectedClienteId);
                // This setter is what updates the field; Change only reacts to the new value.
                col.AddAttribute(136, "ValueChanged", EventCallback.Factory.Create<long?>(this, (long? value) => { selectedClienteId = value; }));
                col.AddAttribute(137, "ValueExpression", (Expression<Func<long?>>)(() => selectedClienteId));
                col.AddAttribute(138, "Columns", (RenderFragment)(columns =>
                {
                    AddColumnaCliente(columns, "Codigo", "clientes.codigo", "10em");
                    AddColumnaCliente(columns, "Nombre", "formularios.nombre", "20em");
                    AddColumnaCliente(columns, "DireccionCompleta", "formularios.direccion", "25em");
                    AddColumnaCliente(columns, "Telefono", "formularios.telefono", "15em");
                    AddColumnaCliente(columns, "DocumentoCompleto", "clientes.documento", null);
                    // Six list columns for the dropdown. The document column gets no width, so it
                    // takes the remaining space, and the balance uses N2.
                    AddColumnaCliente(columns, "Saldo", "ctasCtes.saldo", "10em", "{0:N2}");
                }));
                col.CloseComponent();
            }));
            row.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Width and FormatString are added only when given, so omitted values leave Radzen's defaults
    /// in place instead of passing null. Sequence numbers start at zero because each call builds
    /// inside the Columns fragment's builder.
    /// </summary>
    private void AddColumnaCliente(RenderTreeBuilder builder, string property, string tituloKey, string? width, string? formatString = null)
    {
        builder.OpenComponent<RadzenDropDownDataGridColumn>(0);
        builder.AddAttribute(1, "Property", property);
        builder.AddAttribute(2, "Title", L.T(tituloKey));
        if (width != null)
            builder.AddAttribute(3, "Width", width);
        if (formatString != null)
            builder.AddAttribute(4, "FormatString", formatString);
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds two columns, half width each from MD screens up, one per date. Each passes the same
    /// field three ways to AddFecha, so display, update and the value expression all point to it.
    /// </summary>
    private void BuildFiltrosFecha(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenRow>(200);
        builder.AddAttribute(201, "AlignItems", AlignItems.Center);
        builder.AddAttribute(202, "Style", "margin-top: 0.5rem; margin-bottom: 10px");
        builder.AddAttribute(203, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenComponent<RadzenColumn>(204);
            row.AddAttribute(205, "Size", 12);
            row.AddAttribute(206, "SizeMD", 6);
            row.AddAttribute(207, "ChildContent", (RenderFragment)(col =>
                AddFecha(col, "ctasCtes.desdeElDia", fechaDesde, value => fechaDesde = value, () => fechaDesde)));
            row.CloseComponent();

            row.OpenComponent<RadzenColumn>(208);
            row.AddAttribute(209, "Size", 12);
            row.AddAttribute(210, "SizeMD", 6);
            row.AddAttribute(211, "ChildContent", (RenderFragment)(col =>
                AddFecha(col, "ctasCtes.hastaElDia", fechaHasta, value => fechaHasta = value, () => fechaHasta)));
            row.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// value is the date to display, setValue is what ValueChanged calls to write the picked date
    /// back, and valueExpression names the bound field. All three must refer to the same field, or
    /// the picker shows one date and stores another.
    /// </summary>
    private void AddFecha(RenderTreeBuilder builder, string tituloKey, DateTime value, Action<DateTime> setValue, Expression<Func<DateTime>> valueExpression)
    {
        builder.OpenComponent<RadzenText>(0);
        builder.AddAttribute(1, "Text", L.T(tituloKey));
        builder.AddAttribute(2, "TextStyle", TextStyle.Subtitle2);
        builder.AddAttribute(3, "Style", "margin-bottom: 0.25rem;");
        builder.CloseComponent();

        builder.OpenComponent<RadzenDatePicker<DateTime>>(4);
        builder.AddAttribute(5, "Style", "max-width: 250px;");
        // Sets only the display format; saving and requests use yyyy-MM-dd separately.
        builder.AddAttribute(6, "DateFormat", "dd-MM-yyyy");
        // Both pickers share OnFechaChange. It reads both fields rather than the changed date, so
        // one handler saves and reloads the full range.
        builder.AddAttribute(7, "Change", EventCallback.Factory.Create<DateTime?>(this, OnFechaChange));
        builder.AddAttribute(8, "Value", value);
        builder.AddAttribute(9, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, setValue));
        builder.AddAttribute(10, "ValueExpression", valueExpression);
        builder.CloseComponent();
    }

    /// <summary>
    /// Tab 0 is Pendientes and tab 1 is Cancelados. The tabs have no content of their own; they
    /// only decide which rows LoadCtasctes asks for, and the grid is shown below them.
    /// </summary>
    private void BuildTabs(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenRow>(300);
        builder.AddAttribute(301, "Style", "margin-top: 1.5rem; margin-bottom: -1rem;");
        builder.AddAttribute(302, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenComponent<RadzenColumn>(303);
            row.AddAttribute(304, "Size", 12);
            row.AddAttribute(305, "ChildContent", (RenderFragment)(col =>
            {
                col.OpenComponent<RadzenTabs>(306);
                // The Change callback and the SelectedIndexChanged setter both write
                // selectedTabIndex. OnTabChange assigns it itself, so the reload sees the new
                // index whatever order the two run in.
                col.AddAttribute(307, "Change", EventCallback.Factory.Create<int>(this, OnTabChange));
                col.AddAttribute(308, "Style", "margin-bottom: 0;");
                col.AddAttribute(309, "SelectedIndex", selectedTabIndex);
                col.AddAttribute(310, "SelectedIndexChanged", EventCallback.Factory.Create<int>(this, (int value) => { selectedTabIndex = value; }));
                col.AddAttribute(311, "Tabs", (RenderFragment)(tabs =>
                {
                    tabs.OpenComponent<RadzenTabsItem>(312);
                    tabs.AddAttribute(313, "Text", L.T("ctasCtes.pendientes"));
                    tabs.CloseComponent();

                    tabs.OpenComponent<RadzenTabsItem>(314);
                    tabs.AddAttribute(315, "Text", L.T("ctasCtes.cancelados"));
                    tabs.CloseComponent();
                }));
                col.CloseComponent();
            }));
            row.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Main grid over ctasctes with menu filtering, sorting, virtualization and paging at sizes 5
    /// to 30. Because the rows are passed through Data, sorting, filtering and paging all work on
    /// the list already held in ctasctes.
    /// </summary>
    private void BuildGrilla(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenRow>(400);
        builder.AddAttribute(401, "Style", "margin-top: 0;");
        builder.AddAttribute(402, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenComponent<RadzenColumn>(403);
            row.AddAttribute(404, "SizeMD", 12);
            row.AddAttribute(405, "Style", "width: 100%");
            row.AddAttribute(406, "ChildContent", (RenderFragment)(col =>
            {
                col.OpenComponent<RadzenDataGrid<VistaCtascteDto>>(407);
                col.AddAttribute(408, "ColumnWidth", "200px");
                col.AddAttribute(409, "AllowFiltering", true);
                col.AddAttribute(410, "FilterMode", FilterMode.SimpleWithMenu);
                col.AddAttribute(411, "AllowPaging", true);
                col.AddAttribute(412, "AllowSorting", true);
                col.AddAttribute(413, "ShowPagingSummary", true);
                col.AddAttribute(414, "PageSizeOptions", new int[] { 5, 10, 20, 30 });
                col.AddAttribute(415, "Data", ctasctes);
                col.AddAttribute(416, "PageSizeText", L.T("grid.itemsPorPagina"));
                col.AddAttribute(417, "PagingSummaryFormat", L.T("grid.paginaSummary"));
                col.AddAttribute(418, "AllowVirtualization", true);
                col.AddAttribute(419, "EmptyText", L.T("grid.sinRegistros"));
                col.AddAttribute(420, "IsLoading", isLoading);
                col.AddAttribute(421, "OrOperatorText", L.T("grid.o"));
                col.AddAttribute(422, "AndOperatorText", L.T("grid.y"));
                col.AddAttribute(423, "ContainsText", L.T("grid.contiene"));
                col.AddAttribute(424, "EqualsText", L.T("grid.igual"));
                col.AddAttribute(425, "NotEqualsText", L.T("grid.noEsIgual"));
                col.AddAttribute(426, "StartsWithText", L.T("grid.comienzaCon"));
                col.AddAttribute(427, "EndsWithText", L.T("grid.terminaCon"));
                col.AddAttribute(428, "DoesNotContainText", L.T("grid.noContiene"));
                col.AddAttribute(429, "IsNullText", L.T("grid.nulo"));
                col.AddAttribute(430, "IsNotNullText", L.T("grid.noEsNulo"));
                col.AddAttribute(431, "IsEmptyText", L.T("grid.estaVacio"));
                col.AddAttribute(432, "IsNotEmptyText", L.T("grid.noEstaVacio"));
                col.AddAttribute(433, "ClearFilterText", L.T("grid.limpiar"));
                col.AddAttribute(434, "ApplyFilterText", L.T("grid.aplicar"));
                col.AddAttribute(435, "FilterText", L.T("grid.filtro"));
                col.AddAttribute(436, "LessThanText", L.T("grid.menorA"));
                col.AddAttribute(437, "LessThanOrEqualsText", L.T("grid.menorOIgual"));
                col.AddAttribute(438, "GreaterThanText", L.T("grid.mayorA"));
                col.AddAttribute(439, "GreaterThanOrEqualsText", L.T("grid.mayorOIgual"));
                // The method group becomes a RenderFragment, so BuildColumnasCtasctes rebuilds the
                // column set each time the grid renders.
                col.AddAttribute(440, "Columns", (RenderFragment)BuildColumnasCtasctes);
                col.AddComponentReferenceCapture(441, value => grid0 = (RadzenDataGrid<VistaCtascteDto>)value);
                col.CloseComponent();
            }));
            row.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Column order is the view button, the dates, cuota, the document's identity, a debe/haber
    /// split of Importe, the running balance and the operator. Both Importe columns sort by Importe
    /// but cannot be filtered, because their templates show a derived value.
    /// </summary>
    private void BuildColumnasCtasctes(RenderTreeBuilder columns)
    {
        columns.OpenComponent<RadzenDataGridColumn<VistaCtascteDto>>(500);
        columns.AddAttribute(501, "Width", "50px");
        columns.AddAttribute(502, "Sortable", false);
        columns.AddAttribute(503, "Filterable", false);
        columns.AddAttribute(504, "TextAlign", TextAlign.Center);
        // Per-row template. The button's click passes the row's DTO to VerRelacionados, which uses
        // its Id.
        columns.AddAttribute(505, "Template", (RenderFragment<VistaCtascteDto>)(item => cell =>
        {
            cell.OpenComponent<RadzenButton>(506);
            cell.AddAttribute(507, "Icon", "visibility");
            cell.AddAttribute(508, "ButtonStyle", ButtonStyle.Light);
            cell.AddAttribute(509, "Size", ButtonSize.Small);
            cell.AddAttribute(510, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => VerRelacionados(item)));
            cell.AddAttribute(511, "title", L.T("ctasCtes.verRelacionados"));
            cell.CloseComponent();
        }));
        columns.CloseComponent();

        AddColumna<VistaCtascteDto>(columns, "Fecha", "ctasCtes.fecha", "130px", "{0:d}");
        AddColumna<VistaCtascteDto>(columns, "FechaVencimiento", "ctasCtes.vencimiento", "130px", "{0:d}");
        // {0:0} shows the cuota with no decimals.
        AddColumna<VistaCtascteDto>(columns, "Cuota", "ctasCtes.cuota", "100px", "{0:0}", TextAlign.Center);
        AddColumna<VistaCtascteDto>(columns, "Tipo", "ctasCtes.tipo", "90px");
        AddColumna<VistaCtascteDto>(columns, "Letra", "ctasCtes.letra", "90px");
        // Pads to four digits, so 3 shows as 0003. Numero below pads to eight, so 123 shows as
        // 00000123.
        AddColumna<VistaCtascteDto>(columns, "Pv", "ctasCtes.pv", "80px", "{0:0000}");
        AddColumna<VistaCtascteDto>(columns, "Numero", "ctasCtes.numero", "110px", "{0:00000000}");

        columns.OpenComponent<RadzenDataGridColumn<VistaCtascteDto>>(520);
        columns.AddAttribute(521, "Property", "Importe");
        columns.AddAttribute(522, "Title", L.T("ctasCtes.debe"));
        columns.AddAttribute(523, "TextAlign", TextAlign.End);
        columns.AddAttribute(524, "Width", "120px");
        columns.AddAttribute(525, "Sortable", true);
        columns.AddAttribute(526, "Filterable", false);
        columns.AddAttribute(527, "Template", (RenderFragment<VistaCtascteDto>)(item => cell =>
        {
            // Negative amounts go to the debe column as their absolute value, so -150.5 shows as $
            // 150.50. A null Importe fails both this test and the one in the haber column, so that
            // row's cells in both columns are empty.
            if (item.Importe < 0)
            {
                cell.OpenElement(528, "span");
                cell.AddContent(529, "$ ");
                cell.AddContent(530, Math.Abs(item.Importe.GetValueOrDefault()).ToString("N2"));
                cell.CloseElement();
            }
        }));
        columns.CloseComponent();

        columns.OpenComponent<RadzenDataGridColumn<VistaCtascteDto>>(540);
        columns.AddAttribute(541, "Property", "Importe");
        columns.AddAttribute(542, "Title", L.T("ctasCtes.haber"));
        columns.AddAttribute(543, "TextAlign", TextAlign.End);
        columns.AddAttribute(544, "Width", "120px");
        columns.AddAttribute(545, "Sortable", true);
        columns.AddAttribute(546, "Filterable", false);
        columns.AddAttribute(547, "Template", (RenderFragment<VistaCtascteDto>)(item => cell =>
        {
            // Zero and positive amounts land here, so a zero entry shows as $ 0.00 under haber and
            // nothing under debe.
            if (item.Importe >= 0)
            {
                cell.OpenElement(548, "span");
                cell.AddContent(549, "$ ");
                cell.AddContent(550, item.Importe.GetValueOrDefault().ToString("N2"));
                cell.CloseElement();
            }
        }));
        columns.CloseComponent();

        // Shows the running balance as the API supplies it; this page does no adding up of its
        // own.
        AddColumna<VistaCtascteDto>(columns, "SaldoAcumuladoTotal", "ctasCtes.saldo", "120px", "$ {0:N2}", TextAlign.End);
        AddColumna<VistaCtascteDto>(columns, "Operador", "ctasCtes.operador");
    }

    /// <summary>
    /// Generic counterpart of AddColumnaCliente, used for both the main grid and the
    /// related-entries dialog. Property is a string path resolved against TItem, so the compiler
    /// does not check that the name exists on the DTO.
    /// </summary>
    private void AddColumna<TItem>(RenderTreeBuilder builder, string property, string tituloKey, string? width = null, string? formatString = null, TextAlign? textAlign = null)
    {
        builder.OpenComponent<RadzenDataGridColumn<TItem>>(0);
        builder.AddAttribute(1, "Property", property);
        builder.AddAttribute(2, "Title", L.T(tituloKey));
        if (formatString != null)
            builder.AddAttribute(3, "FormatString", formatString);
        if (textAlign.HasValue)
            builder.AddAttribute(4, "TextAlign", textAlign.Value);
        if (width != null)
            builder.AddAttribute(5, "Width", width);
        builder.CloseComponent();
    }

    /// <summary>
    /// Runs steps in a fixed order: translations, stored dates, stored client, the query override,
    /// then data. JS interop calls throw when no browser connection is available, for example
    /// during prerendering, and each catch then keeps the defaults.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // Cargar textos traducidos antes de inicializar componentes
        await L.InitializeAsync();

        // Restaurar filtros desde LocalStorage
        try
        {
            var storedDesde = await JSRuntime.InvokeAsync<string>("localStorage.getItem", LocalStorageKeyDesde);
            var storedHasta = await JSRuntime.InvokeAsync<string>("localStorage.getItem", LocalStorageKeyHasta);

            // An unparsable stored value is ignored silently, so only that bound keeps its
            // default.
            if (!string.IsNullOrEmpty(storedDesde) && DateTime.TryParse(storedDesde, out var parsedDesde))
                fechaDesde = parsedDesde;
            if (!string.IsNullOrEmpty(storedHasta) && DateTime.TryParse(storedHasta, out var parsedHasta))
                fechaHasta = parsedHasta;
        }
        catch
        {
            // Si falla, usar valores por defecto
        }

        // Restaurar cliente desde LocalStorage
        try
        {
            var storedCliente = await JSRuntime.InvokeAsync<string>("localStorage.getItem", LocalStorageKeyCliente);
            // The client follows the same rule: text that is not a whole number leaves
            // selectedClienteId null.
            if (!string.IsNullOrEmpty(storedCliente) && long.TryParse(storedCliente, out var parsedCliente))
                selectedClienteId = parsedCliente;
        }
        catch
        {
            // Si falla, continuar sin cliente seleccionado
        }

        // Leer idCliente del query param — tiene prioridad sobre LocalStorage
        var uri = new Uri(NavigationManager.Uri);
        var queryParams = HttpUtility.ParseQueryString(uri.Query);
        // A missing or non-numeric idCliente makes TryParse return false, so the stored client
        // stays. For example, ?idCliente=42 selects client 42 even if localStorage held another
        // id. The override is not written back to localStorage here.
        if (long.TryParse(queryParams["idCliente"], out var idClienteParam))
            selectedClienteId = idClienteParam;

        // Clients load whatever the selection is. Movements and then balance load, one after the
        // other, only for a positive id.
        await LoadClientes();
        if (selectedClienteId.HasValue && selectedClienteId.Value > 0)
        {
            await LoadCtasctes();
            await LoadSaldo();
        }
    }

    /// <summary>
    /// If the call fails, the list keeps its previous contents (empty at start-up) and an error
    /// notification is shown.
    /// </summary>
    private async Task LoadClientes()
    {
        try
        {
            var result = await DataService.GetAsync<List<VistaClienteDropdownDto>>("api/clientes/dropdown");
            clientes = result ?? new();
        }
        catch (Exception)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("ctasCtes.errorCargarClientes")
            });
        }
    }

    /// <summary>
    /// Saves the choice first, ignoring interop failures, then loads both movements and balance.
    /// Clearing the picker empties the grid and sets the balance to 0 without calling the API.
    /// </summary>
    private async Task OnClienteChange(object args)
    {
        // Guardar cliente en LocalStorage
        try
        {
            if (selectedClienteId.HasValue && selectedClienteId.Value > 0)
                await JSRuntime.InvokeVoidAsync("localStorage.setItem", LocalStorageKeyCliente, selectedClienteId.Value.ToString());
            else
                await JSRuntime.InvokeVoidAsync("localStorage.removeItem", LocalStorageKeyCliente);
        }
        catch
        {
        }

        if (selectedClienteId.HasValue && selectedClienteId.Value > 0)
        {
            await LoadCtasctes();
            await LoadSaldo();
        }
        else
        {
            ctasctes = new();
            saldo = 0;
        }
    }

    /// <summary>
    /// args is unused. Both current bounds are saved, and for a selected client only the movements
    /// reload, because LoadSaldo's request carries no dates.
    /// </summary>
    private async Task OnFechaChange(DateTime? args)
    {
        // Guardar fechas en LocalStorage
        try
        {
            await JSRuntime.InvokeVoidAsync("localStorage.setItem", LocalStorageKeyDesde, fechaDesde.ToString("yyyy-MM-dd"));
            await JSRuntime.InvokeVoidAsync("localStorage.setItem", LocalStorageKeyHasta, fechaHasta.ToString("yyyy-MM-dd"));
        }
        catch
        {
        }

        if (selectedClienteId.HasValue && selectedClienteId.Value > 0)
        {
            await LoadCtasctes();
        }
    }

    /// <summary>
    /// Reloads only the movements; the balance request does not depend on the tab.
    /// </summary>
    private async Task OnTabChange(int index)
    {
        selectedTabIndex = index;
        if (selectedClienteId.HasValue && selectedClienteId.Value > 0)
        {
            await LoadCtasctes();
        }
    }

    /// <summary>
    /// Builds the request from the shared state: the client id in the path, both dates as
    /// yyyy-MM-dd, and estado=true appended only on the Cancelados tab, while Pendientes sends no
    /// estado at all. For client 42 on tab 1, the URL ends in
    /// /42/ctasctes?fechaDesde=...&amp;fechaHasta=...&amp;estado=true. A null result becomes an
    /// empty list. On an exception the old rows stay and a notification is shown, and finally
    /// always clears isLoading.
    /// </summary>
    private async Task LoadCtasctes()
    {
        try
        {
            isLoading = true;
            var estadoParam = selectedTabIndex == 1 ? "&estado=true" : "";
            // The format specifiers inside the interpolation keep the query-string dates
            // independent of the current culture.
            var url = $"api/clientes/{selectedClienteId}/ctasctes?fechaDesde={fechaDesde:yyyy-MM-dd}&fechaHasta={fechaHasta:yyyy-MM-dd}{estadoParam}";
            var result = await DataService.GetAsync<List<VistaCtascteDto>>(url);
            ctasctes = result ?? new();
        }
        catch (Exception)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("ctasCtes.errorCargarCtasctes")
            });
        }
        finally
        {
            isLoading = false;
        }
    }

    /// <summary>
    /// Reads Data from the ApiResponse wrapper. A null response or any exception leaves saldo at 0,
    /// and unlike the other loaders it shows no notification.
    /// </summary>
    private async Task LoadSaldo()
    {
        try
        {
            var result = await DataService.GetAsync<Dalbeto.Shared.Models.DTOs.ApiResponse<decimal>>($"api/clientes/{selectedClienteId}/saldo-total");
            saldo = result?.Data ?? 0;
        }
        catch (Exception)
        {
            saldo = 0;
        }
    }

    /// <summary>
    /// Fetches the entries related to the clicked row by its Id. An empty or null result only shows
    /// an info notification and opens nothing.
    /// </summary>
    private async Task VerRelacionados(VistaCtascteDto item)
    {
        try
        {
            var response = await DataService.GetAsync<Dalbeto.Shared.Models.DTOs.ApiResponse<List<CtacteRelacionadoDto>>>($"api/ctas-ctes/relacionados/{item.Id}");
            var relacionados = response?.Data ?? new();

            if (relacionados.Count == 0)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Info,
                    Summary = L.T("common.info"),
                    Detail = L.T("ctasCtes.sinRelacionados")
                });
                return;
            }

            // The dialog body is a RenderFragment built by hand: a fixed grid of the related
            // entries without paging or sorting, followed by a right-aligned close button. The
            // lambda captures relacionados, so the dialog shows the list fetched in this call.
            await DialogService.OpenAsync(L.T("ctasCtes.comprobantesRelacionados"),
                (DialogService ds) => (RenderFragment)(dialog =>
                {
                    dialog.OpenComponent<RadzenStack>(0);
                    dialog.AddAttribute(1, "Gap", "1rem");
                    dialog.AddAttribute(2, "Style", "min-width: 500px;");
                    dialog.AddAttribute(3, "ChildContent", (RenderFragment)(stack =>
                    {
                        stack.OpenComponent<RadzenDataGrid<CtacteRelacionadoDto>>(4);
                        stack.AddAttribute(5, "Data", relacionados);
                        stack.AddAttribute(6, "AllowPaging", false);
                        stack.AddAttribute(7, "AllowSorting", false);
                        stack.AddAttribute(8, "Columns", (RenderFragment)(columns =>
                        {
                            AddColumna<CtacteRelacionadoDto>(columns, "Fecha", "ctasCtes.fecha", "100px", "{0:d}");
                            AddColumna<CtacteRelacionadoDto>(columns, "Tipo", "ctasCtes.tipo", "80px");
                            AddColumna<CtacteRelacionadoDto>(columns, "Letra", "ctasCtes.letra", "60px");
                            AddColumna<CtacteRelacionadoDto>(columns, "Pv", "ctasCtes.pv", "70px", "{0:0000}");
                            AddColumna<CtacteRelacionadoDto>(columns, "Numero", "ctasCtes.numero", "100px", "{0:00000000}");
                            AddColumna<CtacteRelacionadoDto>(columns, "Importe", "ctasCtes.importe", "120px", "$ {0:N2}", TextAlign.Right);
                        }));
                        stack.CloseComponent();

                        stack.OpenComponent<RadzenStack>(9);
                        stack.AddAttribute(10, "Orientation", Orientation.Horizontal);
                        stack.AddAttribute(11, "JustifyContent", JustifyContent.End);
                        stack.AddAttribute(12, "ChildContent", (RenderFragment)(buttons =>
                        {
                            buttons.OpenComponent<RadzenButton>(13);
                            buttons.AddAttribute(14, "Text", L.T("common.cerrar"));
                            // Closes through the DialogService instance passed to the fragment,
                            // which completes the awaited OpenAsync.
                            buttons.AddAttribute(15, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => ds.Close()));
                            buttons.AddAttribute(16, "ButtonStyle", ButtonStyle.Light);
                            buttons.CloseComponent();
                        }));
                        stack.CloseComponent();
                    }));
                    dialog.CloseComponent();
                }));
        }
        catch (Exception)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("ctasCtes.errorCargarRelacionados")
            });
        }
    }

    /// <summary>
    /// Shape of each related entry returned inside ApiResponse.Data. The property names must match
    /// the Property strings given to AddColumna in the dialog.
    /// </summary>
    public class CtacteRelacionadoDto
    {
        public long Id { get; set; }
        public DateTime? Fecha { get; set; }
        public string? Tipo { get; set; }
        public string? Letra { get; set; }
        public long? Pv { get; set; }
        public long? Numero { get; set; }
        public decimal? Importe { get; set; }
    }
}
