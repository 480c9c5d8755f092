/*
 * Hand-builds the render tree for a page at "/movimientos" that shows one cash register's
 * movements and totals. OnInitializedAsync prepares localization and then calls LoadData, which
 * fetches a summary from the API and fills the component's fields. BuildRenderTree reads those
 * fields to draw four parts: a header with the register number and dates, a warning alert, a
 * filterable movements grid with one extra column per payment type found in the data, and two
 * summary grids. Blazor can render the page before OnInitializedAsync finishes, so the fields
 * start empty and the main grid starts in its loading state until LoadData completes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages
{
    /// <summary>
    /// The page answers "/movimientos", and the optional "cajaId" query value is bound to the
    /// cajaId property below.
    /// </summary>
    [Microsoft.AspNetCore.Components.Route("/movimientos")]
    public class Movimientos : ComponentBase
    {
        /// <summary>
        /// Every visible label, column title and grid filter text is looked up through L.T with a
        /// key, so InitializeAsync is awaited before any data is loaded.
        /// </summary>
        [Inject]
        private ILocalizationService L { get; set; } = default!;
        [Inject]
        private NotificationService NotificationService { get; set; } = default!;
        [Inject]
        private NavigationManager NavigationManager { get; set; } = default!;

        /// <summary>
        /// When the query string has no "cajaId", this stays null and LoadData asks the API for the
        /// summary without a register id.
        /// </summary>
        [Parameter]
        [SupplyParameterFromQuery]
        public long? cajaId { get; set; }

        [Inject]
        private IDataService DataService { get; set; } = default!;

        /// <summary>
        /// Remains null until a load succeeds; while it is null, the right-hand header column
        /// renders nothing.
        /// </summary>
        private CajaInfoDto? caja;
        /// <summary>
        /// Set by the reference capture on the main grid each time it renders.
        /// </summary>
        private RadzenDataGrid<VistaMovimientoDto>? grid0;
        /// <summary>
        /// LoadData replaces the whole list rather than filling it, and the grid picks up the new
        /// reference on the next render.
        /// </summary>
        private List<VistaMovimientoDto> movimientos = new();
        /// <summary>
        /// Rows for the payment-type summary grid; the list is empty until a load succeeds.
        /// </summary>
        private List<TipoPagoResumenDto> tipoPagos = new();
        /// <summary>
        /// Rows for the voucher-type summary grid; the list is empty until a load succeeds.
        /// </summary>
        private List<TipoMovimientoResumenDto> tipoMovimientos = new();
        /// <summary>
        /// Holds the distinct, sorted keys of every movement's PagosPorTipo, and each key becomes
        /// one extra column in the main grid.
        /// </summary>
        private List<string> tiposPagoColumnas = new();
        /// <summary>
        /// Starts true so that a render happening before LoadData finishes shows the grid's loading
        /// indicator and not its empty text.
        /// </summary>
        private bool isLoading = true;
        /// <summary>
        /// When true, the warning alert is shown and the three grids are left out of the tree.
        /// </summary>
        private bool showNoCaja = false;

        /// <summary>
        /// Sequence numbers are fixed literals so Blazor's diff can match frames between renders,
        /// and they must stay unique and in increasing order within each builder. Inside the
        /// payment-type loop the same numbers are reused on every pass, and those columns are
        /// matched by position.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // PageTitle sets the browser document title from the same localized key used for the
            // grid heading.
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
            {
                title.AddContent(2, L.T("movimientos.titulo"));
            }));
            builder.CloseComponent();

            // The stack holds the header row and the alert every time; the grids and summaries are
            // added only when showNoCaja is false.
            builder.OpenComponent<RadzenStack>(4);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<RadzenRow>(6);
                stack.AddComponentParameter(7, "AlignItems", AlignItems.Center);
                stack.AddAttribute(8, "ChildContent", (RenderFragment)(headerRow =>
                {
                    headerRow.OpenComponent<RadzenColumn>(9);
                    headerRow.AddComponentParameter(10, "Size", (int?)12);
                    headerRow.AddComponentParameter(11, "SizeMD", (int?)6);
                    headerRow.AddAttribute(12, "ChildContent", (RenderFragment)(column =>
                    {
                        column.OpenComponent<RadzenText>(13);
                        column.AddComponentParameter(14, "Text", L.T("movimientos.resumenCaja"));
                        column.AddComponentParameter(15, "TextStyle", TextStyle.H3);
                        column.AddComponentParameter(16, "TagName", TagName.H1);
                        column.AddComponentParameter(17, "style", "margin: 0");
                        column.CloseComponent();
                    }));
                    headerRow.CloseComponent();

                    headerRow.OpenComponent<RadzenColumn>(19);
                    headerRow.AddComponentParameter(20, "Size", (int?)12);
                    headerRow.AddComponentParameter(21, "SizeMD", (int?)6);
                    headerRow.AddComponentParameter(22, "Style", "text-align: right");
                    headerRow.AddAttribute(23, "ChildContent", (RenderFragment)(column =>
                    {
                        // Until a load succeeds, caja is null and this column stays empty, which
                        // leaves the header with only the summary title.
                        if (caja != null)
                        {
                            column.OpenComponent<RadzenRow>(24);
                            column.AddComponentParameter(25, "AlignItems", AlignItems.Normal);
                            column.AddComponentParameter(26, "Style", "height: 100%; width: 100%");
                            column.AddComponentParameter(27, "JustifyContent", JustifyContent.End);
                            column.AddComponentParameter(28, "RowGap", "0");
                            column.AddAttribute(29, "ChildContent", (RenderFragment)(row =>
                            {
                                row.OpenComponent<RadzenText>(30);
                                // The "0" format prints the number with no decimals and no group
                                // separators, so 12 shows as "12".
                                row.AddComponentParameter(31, "Text", $"{L.T("movimientos.caja")}: {caja.Numero:0}");
                                row.AddComponentParameter(32, "TextStyle", TextStyle.H4);
                                row.CloseComponent();
                            }));
                            column.CloseComponent();

                            column.OpenComponent<RadzenRow>(34);
                            column.AddComponentParameter(35, "AlignItems", AlignItems.Center);
                            column.AddComponentParameter(36, "Style", "height: 100%; width: 100%");
                            column.AddComponentParameter(37, "JustifyContent", JustifyContent.End);
                            column.AddComponentParameter(38, "Gap", "");
                            column.AddComponentParameter(39, "RowGap", "");
                            column.AddAttribute(40, "ChildContent", (RenderFragment)(row =>
                            {
                                row.OpenComponent<RadzenText>(41);
                                // If FechaApertura is null, the null-conditional gives null, and
                                // concatenating it leaves the label followed by ": " with no date.
                                row.AddComponentParameter(42, "Text", L.T("movimientos.desde") + ": " + caja.FechaApertura?.ToString("dd/MM/yyyy HH:mm"));
                                row.AddComponentParameter(43, "TextStyle", TextStyle.Caption);
                                row.CloseComponent();
                            }));
                            column.CloseComponent();

                            // The "hasta" line is added only when a closing date exists, so a
                            // register still open shows only its opening date.
                            if (caja.FechaCierre.HasValue)
                            {
                                column.OpenComponent<RadzenRow>(44);
                                column.AddComponentParameter(45, "AlignItems", AlignItems.Center);
                                column.AddComponentParameter(46, "Style", "height: 100%; width: 100%");
                                column.AddComponentParameter(47, "JustifyContent", JustifyContent.End);
                                column.AddAttribute(48, "ChildContent", (RenderFragment)(row =>
                                {
                                    row.OpenComponent<RadzenText>(49);
                                    row.AddComponentParameter(50, "Text", L.T("movimientos.hasta") + ": " + caja.FechaCierre?.ToString("dd/MM/yyyy HH:mm"));
                                    row.AddComponentParameter(51, "TextStyle", TextStyle.Caption);
                                    row.CloseComponent();
                                }));
                                column.CloseComponent();
                            }
                        }
                    }));
                    headerRow.CloseComponent();
                }));
                stack.CloseComponent();

                // The alert component is always rendered, and its Visible flag follows showNoCaja,
                // so it appears after either failure path in LoadData.
                stack.OpenComponent<RadzenAlert>(53);
                stack.AddComponentParameter(54, "Shade", Shade.Darker);
                stack.AddComponentParameter(55, "Variant", Variant.Flat);
                stack.AddComponentParameter(56, "Size", AlertSize.Small);
                stack.AddComponentParameter(57, "AlertStyle", AlertStyle.Warning);
                stack.AddComponentParameter(58, "Visible", showNoCaja);
                stack.AddAttribute(59, "ChildContent", (RenderFragment)(alert =>
                {
                    alert.AddContent(60, L.T("movimientos.sinCajaAbierta"));
                }));
                stack.CloseComponent();

                // Leaving the grids out entirely, instead of hiding them, means an empty or failed
                // load shows just the header and the alert.
                if (!showNoCaja)
                {
                    stack.OpenComponent<RadzenRow>(61);
                    stack.AddAttribute(62, "ChildContent", (RenderFragment)(gridRow =>
                    {
                        gridRow.OpenComponent<RadzenColumn>(63);
                        gridRow.AddComponentParameter(64, "SizeMD", (int?)12);
                        gridRow.AddAttribute(65, "ChildContent", (RenderFragment)(column =>
                        {
                            column.OpenComponent<RadzenRow>(66);
                            column.AddComponentParameter(67, "AlignItems", AlignItems.Center);
                            column.AddAttribute(68, "ChildContent", (RenderFragment)(row =>
                            {
                                row.OpenComponent<RadzenText>(69);
                                row.AddComponentParameter(70, "Text", L.T("movimientos.titulo"));
                                row.AddComponentParameter(71, "TextStyle", TextStyle.H5);
                                row.AddComponentParameter(72, "TagName", TagName.H1);
                                row.AddComponentParameter(73, "style", "margin: 0");
                                row.CloseComponent();
                            }));
                            column.CloseComponent();

                            // The main grid does its paging, sorting and filtering in memory over
                            // the movimientos list, and every operator and paging text comes from
                            // localization.
                            column.OpenComponent<RadzenDataGrid<VistaMovimientoDto>>(75);
                            column.AddComponentParameter(76, "ColumnWidth", "200px");
                            column.AddComponentParameter(77, "AllowFiltering", true);
                            column.AddComponentParameter(78, "FilterMode", FilterMode.SimpleWithMenu);
                            column.AddComponentParameter(79, "AllowPaging", true);
                            column.AddComponentParameter(80, "AllowSorting", true);
                            column.AddComponentParameter(81, "ShowPagingSummary", true);
                            // Users can pick 5, 10, 20 or 30 rows per page.
                            column.AddComponentParameter(82, "PageSizeOptions", (IEnumerable<int>)new[] { 5, 10, 20, 30 });
                            column.AddComponentParameter(83, "Data", (IEnumerable<VistaMovimientoDto>)movimientos);
                            column.AddComponentParameter(84, "Style", "height: 100%");
                            column.AddComponentParameter(85, "OrOperatorText", L.T("grid.o"));
                            column.AddComponentParameter(86, "AndOperatorText", L.T("grid.y"));
                            column.AddComponentParameter(87, "ContainsText", L.T("grid.contiene"));
                            column.AddComponentParameter(88, "EqualsText", L.T("grid.igual"));
                            column.AddComponentParameter(89, "NotEqualsText", L.T("grid.noEsIgual"));
                            column.AddComponentParameter(90, "StartsWithText", L.T("grid.comienzaCon"));
                            column.AddComponentParameter(91, "EndsWithText", L.T("grid.terminaCon"));
                            column.AddComponentParameter(92, "DoesNotContainText", L.T("grid.noContiene"));
                            column.AddComponentParameter(93, "IsNullText", L.T("grid.nulo"));
                            column.AddComponentParameter(94, "IsNotNullText", L.T("grid.noEsNulo"));
                            column.AddComponentParameter(95, "IsEmptyText", L.T("grid.estaVacio"));
                            column.AddComponentParameter(96, "IsNotEmptyText", L.T("grid.noEstaVacio"));
                            column.AddComponentParameter(97, "ClearFilterText", L.T("grid.limpiar"));
                            column.AddComponentParameter(98, "ApplyFilterText", L.T("grid.aplicar"));
                            column.AddComponentParameter(99, "FilterText", L.T("grid.filtro"));
                            column.AddComponentParameter(100, "LessThanText", L.T("grid.menorA"));
                            column.AddComponentParameter(101, "LessThanOrEqualsText", L.T("grid.menorOIgual"));
                            column.AddComponentParameter(102, "GreaterThanText", L.T("grid.mayorA"));
                            column.AddComponentParameter(103, "GreaterThanOrEqualsText", L.T("grid.mayorOIgual"));
                            // The paging summary format string comes from localization, so its
                            // placeholders must match what RadzenDataGrid expects.
                            column.AddComponentParameter(104, "PagingSummaryFormat", L.T("grid.paginaSummary"));
                            column.AddComponentParameter(105, "PageSizeText", L.T("grid.itemsPorPagina"));
                            column.AddComponentParameter(106, "EmptyText", L.T("grid.sinRegistros"));
                            // Passing isLoading on each render lets the grid switch from its
                            // spinner to the rows once LoadData clears the flag.
                            column.AddComponentParameter(107, "IsLoading", isLoading);
                            column.AddAttribute(108, "Columns", (RenderFragment)(columns =>
                            {
                                columns.OpenComponent<RadzenDataGridColumn<VistaMovimientoDto>>(109);
                                columns.AddComponentParameter(110, "Property", "Fecha");
                                columns.AddComponentParameter(111, "Title", L.T("formularios.fecha"));
                                // Dates show day first with a 24-hour time, for example
                                // "05/03/2024 14:30".
                                columns.AddComponentParameter(112, "FormatString", "{0:dd/MM/yyyy HH:mm}");
                                columns.AddComponentParameter(113, "Width", "160px");
                                columns.CloseComponent();

                                columns.OpenComponent<RadzenDataGridColumn<VistaMovimientoDto>>(115);
                                columns.AddComponentParameter(116, "Property", "NombreComprobante");
                                columns.AddComponentParameter(117, "Title", L.T("movimientos.tipoComprobante"));
                                columns.AddComponentParameter(118, "Width", "150px");
                                columns.CloseComponent();

                                columns.OpenComponent<RadzenDataGridColumn<VistaMovimientoDto>>(120);
                                columns.AddComponentParameter(121, "Property", "Letra");
                                columns.AddComponentParameter(122, "Title", L.T("movimientos.letra"));
                                columns.AddComponentParameter(123, "Width", "50px");
                                columns.CloseComponent();

                                columns.OpenComponent<RadzenDataGridColumn<VistaMovimientoDto>>(125);
                                columns.AddComponentParameter(126, "Property", "Pv");
                                columns.AddComponentParameter(127, "Title", L.T("movimientos.pv"));
                                columns.AddComponentParameter(128, "Width", "80px");
                                // Pads the point-of-sale number to four digits, so 7 shows as
                                // "0007".
                                columns.AddComponentParameter(129, "FormatString", "{0:0000}");
                                columns.CloseComponent();

                                columns.OpenComponent<RadzenDataGridColumn<VistaMovimientoDto>>(131);
                                columns.AddComponentParameter(132, "Property", "Numero");
                                columns.AddComponentParameter(133, "Title", L.T("movimientos.numero"));
                                columns.AddComponentParameter(134, "Width", "100px");
                                // Pads the voucher number to eight digits, so 123 shows as
                                // "00000123".
                                columns.AddComponentParameter(135, "FormatString", "{0:00000000}");
                                columns.CloseComponent();

                                columns.OpenComponent<RadzenDataGridColumn<VistaMovimientoDto>>(137);
                                columns.AddComponentParameter(138, "Property", "Nombre");
                                columns.AddComponentParameter(139, "Title", L.T("movimientos.clienteProv"));
                                columns.CloseComponent();

                                columns.OpenComponent<RadzenDataGridColumn<VistaMovimientoDto>>(141);
                                columns.AddComponentParameter(142, "Property", "Total");
                                columns.AddComponentParameter(143, "Title", L.T("formularios.total"));
                                // A literal "$ " followed by N2, which uses the current culture's
                                // separators with two decimals; in an en-US culture, 1234.5
                                // becomes "$ 1,234.50".
                                columns.AddComponentParameter(144, "FormatString", "$ {0:N2}");
                                columns.AddComponentParameter(145, "TextAlign", TextAlign.End);
                                columns.AddComponentParameter(146, "Width", "120px");
                                columns.CloseComponent();

                                // Each pass adds one column titled with the payment-type key, and
                                // tp is a new variable on each iteration, so each cell template
                                // reads its own key.
                                foreach (var tp in tiposPagoColumnas)
                                {
                                    // These columns have no Property, so sorting and filtering are
                                    // turned off and the cell content comes only from the
                                    // Template.
                                    columns.OpenComponent<RadzenDataGridColumn<VistaMovimientoDto>>(147);
                                    columns.AddComponentParameter(148, "Title", tp);
                                    columns.AddComponentParameter(149, "Sortable", false);
                                    columns.AddComponentParameter(150, "Filterable", false);
                                    columns.AddComponentParameter(151, "TextAlign", TextAlign.End);
                                    columns.AddComponentParameter(152, "Width", "120px");
                                    columns.AddAttribute(153, "Template", (RenderFragment<VistaMovimientoDto>)(item => cell =>
                                    {
                                        // A movement with no PagosPorTipo dictionary, or without
                                        // this key, counts as 0, and a zero amount leaves the cell
                                        // blank instead of showing "$ 0.00".
                                        var importe = item.PagosPorTipo != null && item.PagosPorTipo.TryGetValue(tp, out var valor) ? valor : 0m;
                                        if (importe != 0m)
                                        {
                                            cell.OpenElement(154, "span");
                                            cell.AddContent(155, string.Format("$ {0:N2}", importe));
                                            cell.CloseElement();
                                        }
                                    }));
                                    columns.CloseComponent();
                                }

                                // Observaciones is added after the loop, so it always comes after
                                // the dynamic payment-type columns.
                                columns.OpenComponent<RadzenDataGridColumn<VistaMovimientoDto>>(156);
                                columns.AddComponentParameter(157, "Property", "Observacion");
                                columns.AddComponentParameter(158, "Title", L.T("formularios.observaciones"));
                                columns.CloseComponent();
                            }));
                            // Stores the rendered grid instance in grid0 each time this frame is
                            // applied.
                            column.AddComponentReferenceCapture(159, value => grid0 = (RadzenDataGrid<VistaMovimientoDto>)value);
                            column.CloseComponent();
                        }));
                        gridRow.CloseComponent();
                    }));
                    stack.CloseComponent();

                    stack.OpenComponent<RadzenRow>(160);
                    stack.AddAttribute(161, "ChildContent", (RenderFragment)(summaryRow =>
                    {
                        summaryRow.OpenComponent<RadzenColumn>(162);
                        summaryRow.AddComponentParameter(163, "SizeMD", (int?)6);
                        summaryRow.AddAttribute(164, "ChildContent", (RenderFragment)(column =>
                        {
                            column.OpenComponent<RadzenRow>(165);
                            column.AddComponentParameter(166, "Style", "margin-top: 20px");
                            column.AddAttribute(167, "ChildContent", (RenderFragment)(row =>
                            {
                                row.OpenComponent<RadzenText>(168);
                                row.AddComponentParameter(169, "Text", L.T("movimientos.resumenTipoPago"));
                                row.AddComponentParameter(170, "TextStyle", TextStyle.H5);
                                row.AddComponentParameter(171, "TagName", TagName.H1);
                                row.AddComponentParameter(172, "style", "margin: 0");
                                row.CloseComponent();
                            }));
                            column.CloseComponent();

                            // The payment-type summary grid has no paging, sorting or filtering
                            // and shows every row in tipoPagos.
                            column.OpenComponent<RadzenDataGrid<TipoPagoResumenDto>>(174);
                            column.AddComponentParameter(175, "Data", (IEnumerable<TipoPagoResumenDto>)tipoPagos);
                            column.AddComponentParameter(176, "EmptyText", L.T("grid.sinRegistros"));
                            column.AddAttribute(177, "Columns", (RenderFragment)(columns =>
                            {
                                columns.OpenComponent<RadzenDataGridColumn<TipoPagoResumenDto>>(178);
                                columns.AddComponentParameter(179, "Property", "Nombre");
                                columns.AddComponentParameter(180, "Title", L.T("movimientos.tipoPago"));
                                columns.CloseComponent();

                                columns.OpenComponent<RadzenDataGridColumn<TipoPagoResumenDto>>(182);
                                columns.AddComponentParameter(183, "Property", "Original");
                                columns.AddComponentParameter(184, "Title", L.T("movimientos.original"));
                                columns.AddComponentParameter(185, "Width", "120px");
                                // The Original cell is filled only when it differs from Importe,
                                // so with Importe 100 and Original 95 it shows 95, and with both
                                // at 100 it stays blank.
                                columns.AddAttribute(186, "Template", (RenderFragment<TipoPagoResumenDto>)(item => cell =>
                                {
                                    if (item.Importe != item.Original)
                                    {
                                        cell.OpenComponent<RadzenText>(187);
                                        // "{0:C2}" takes its currency symbol and separators from
                                        // the current culture, unlike the fixed "$ " prefix used
                                        // in the other money columns.
                                        cell.AddComponentParameter(188, "Text", string.Format("{0:C2}", item.Original));
                                        cell.AddComponentParameter(189, "TextAlign", TextAlign.End);
                                        cell.CloseComponent();
                                    }
                                }));
                                columns.CloseComponent();

                                columns.OpenComponent<RadzenDataGridColumn<TipoPagoResumenDto>>(191);
                                columns.AddComponentParameter(192, "Property", "Importe");
                                columns.AddComponentParameter(193, "Title", L.T("formularios.importe"));
                                columns.AddComponentParameter(194, "TextAlign", TextAlign.End);
                                columns.AddComponentParameter(195, "FormatString", "$ {0:N2}");
                                columns.AddComponentParameter(196, "Width", "120px");
                                columns.CloseComponent();
                            }));
                            column.CloseComponent();
                        }));
                        summaryRow.CloseComponent();

                        summaryRow.OpenComponent<RadzenColumn>(198);
                        summaryRow.AddComponentParameter(199, "SizeMD", (int?)6);
                        summaryRow.AddAttribute(200, "ChildContent", (RenderFragment)(column =>
                        {
                            column.OpenComponent<RadzenRow>(201);
                            column.AddComponentParameter(202, "Style", "margin-top: 20px");
                            column.AddAttribute(203, "ChildContent", (RenderFragment)(row =>
                            {
                                row.OpenComponent<RadzenText>(204);
                                row.AddComponentParameter(205, "Text", L.T("movimientos.resumenTipoComprobante"));
                                row.AddComponentParameter(206, "TextStyle", TextStyle.H5);
                                row.AddComponentParameter(207, "TagName", TagName.H1);
                                row.AddComponentParameter(208, "style", "margin: 0");
                                row.CloseComponent();
                            }));
                            column.CloseComponent();

                            // The voucher-type summary grid has the same plain setup and reads
                            // tipoMovimientos.
                            column.OpenComponent<RadzenDataGrid<TipoMovimientoResumenDto>>(210);
                            column.AddComponentParameter(211, "Data", (IEnumerable<TipoMovimientoResumenDto>)tipoMovimientos);
                            column.AddComponentParameter(212, "EmptyText", L.T("grid.sinRegistros"));
                            column.AddAttribute(213, "Columns", (RenderFragment)(columns =>
                            {
                                columns.OpenComponent<RadzenDataGridColumn<TipoMovimientoResumenDto>>(214);
                                columns.AddComponentParameter(215, "Property", "Nombre");
                                columns.AddComponentParameter(216, "Title", L.T("movimientos.tipoComprobante"));
                                columns.CloseComponent();

                                columns.OpenComponent<RadzenDataGridColumn<TipoMovimientoResumenDto>>(218);
                                columns.AddComponentParameter(219, "Property", "Importe");
                                columns.AddComponentParameter(220, "Title", L.T("formularios.importe"));
                                columns.AddComponentParameter(221, "TextAlign", TextAlign.End);
                                columns.AddComponentParameter(222, "FormatString", "$ {0:N2}");
                                columns.AddComponentParameter(223, "Width", "120px");
                                columns.CloseComponent();
                            }));
                            column.CloseComponent();
                        }));
                        summaryRow.CloseComponent();
                    }));
                    stack.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Localization is initialized first so that the notification texts in LoadData resolve
        /// through a ready service; Blazor re-renders once this method completes.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await L.InitializeAsync();
            await LoadData();
        }

        /// <summary>
        /// Fetches the summary, copies its parts into the page fields, and works out the dynamic
        /// columns. On a failed response or an exception, it shows the alert and a notification
        /// instead, and the earlier field values stay in place.
        /// </summary>
        private async Task LoadData()
        {
            try
            {
                // Both flags are reset at the start so a repeated call starts from the loading
                // state with the alert hidden.
                isLoading = true;
                showNoCaja = false;

                // With cajaId 42 this becomes "api/caja-movimientos/resumen?cajaId=42"; without
                // it, the server picks which register to summarize.
                var url = cajaId.HasValue
                    ? $"api/caja-movimientos/resumen?cajaId={cajaId.Value}"
                    : "api/caja-movimientos/resumen";

                // The null-conditional checks below also handle a null result from the data
                // service.
                var result = await DataService.GetAsync<ApiResponse<ResumenCajaDto>>(url);

                // Fields are updated only when the response reports success and carries data; any
                // other response goes to the warning branch.
                if (result?.Success == true && result.Data != null)
                {
                    caja = result.Data.Caja;
                    // The list references from the response are used directly, so the grids show
                    // exactly what the API returned.
                    movimientos = result.Data.Movimientos;
                    tipoPagos = result.Data.ResumenTipoPago;
                    tipoMovimientos = result.Data.ResumenTipoMovimiento;

                    // Skips movements with no PagosPorTipo, merges the keys from the rest, drops
                    // duplicates and sorts them with the default string comparer; keys "B", "A"
                    // and "B" give the columns "A" then "B".
                    tiposPagoColumnas = movimientos
                        .Where(m => m.PagosPorTipo != null)
                        .SelectMany(m => m.PagosPorTipo!.Keys)
                        .Distinct()
                        .OrderBy(n => n)
                        .ToList();
                }
                else
                {
                    // Detail uses the server's Error text when there is one and otherwise a
                    // localized message; the notification stays for 5000 milliseconds.
                    showNoCaja = true;
                    NotificationService.Notify(new NotificationMessage
                    {
                        Severity = NotificationSeverity.Warning,
                        Summary = L.T("movimientos.sinCaja"),
                        Detail = result?.Error ?? L.T("movimientos.sinCajaAbierta"),
                        Duration = 5000
                    });
                }
            }
            catch (Exception)
            {
                // Any exception during the request or while copying fields ends here and raises an
                // error notification with no Duration set, so the service's default applies.
                showNoCaja = true;
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("common.error"),
                    Detail = L.T("movimientos.errorCargar")
                });
            }
            finally
            {
                // Runs on every path, so the grid never stays in its loading state after a call,
                // even when an exception was caught.
                isLoading = false;
            }
        }
    }
}
