/*
 * Shows a routed page that lists ImpuestoDto tax records in a filterable, sortable, paged Radzen
 * grid under a heading, with every visible label taken from the injected localization service. On
 * initialization the component first awaits the localization service's setup. LoadData then
 * fetches the list from "api/impuestos/percepciones" into the impuestos field. BuildRenderTree
 * reads impuestos and isLoading on every render, so the grid shows its loading state until
 * LoadData finishes. After that it shows the fetched rows, or the empty-list text after a failure,
 * which is also reported through a notification.
 */
namespace Dalbeto.UI.Pages
{
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using Radzen;
    using Radzen.Blazor;
    using Dalbeto.Shared.Models.DTOs;
    using Dalbeto.UI.Services;

    /// <summary>
    /// The framework fills the injected properties below before OnInitializedAsync runs, so both
    /// initialization and rendering can use them.
    /// </summary>
    [Route("/percepciones")]
    public class Percepciones : ComponentBase
    {
        /// <summary>
        /// Each label on the page, including the grid's filter texts and the error notification, is
        /// looked up through L.T by key.
        /// </summary>
        [Inject]
        private ILocalizationService L
        {
            get;
            set;
        }

        [Inject]
        private NotificationService NotificationService { get; set; }

        [Inject]
        private DialogService DialogService { get; set; }

        [Inject]
        private NavigationManager NavigationManager { get; set; }

        [Inject]
        private IDataService DataService { get; set; }

        /// <summary>
        /// Assigned by the reference capture in BuildRenderTree once the grid renders, so it stays
        /// null until the first render completes.
        /// </summary>
        private RadzenDataGrid<ImpuestoDto> grid0;
        /// <summary>
        /// Starts empty so the first render, which happens while OnInitializedAsync is still
        /// awaiting, binds the grid to a list rather than null; LoadData replaces this object
        /// instead of filling it.
        /// </summary>
        private List<ImpuestoDto> impuestos = new();
        /// <summary>
        /// Starts true so the very first render, before any data arrives, already shows the grid's
        /// loading indicator.
        /// </summary>
        private bool isLoading = true;

        /// <summary>
        /// Each builder call carries a sequence number that the renderer uses to match nodes
        /// between renders, so every call site must keep a constant number that grows in source
        /// order.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sets the browser tab title from the same key as the visible heading.
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
            {
                title.AddContent(2, L.T("percepciones.titulo"));
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\r\n");

            builder.OpenComponent<RadzenStack>(4);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(page =>
            {
                page.OpenComponent<RadzenRow>(6);
                page.AddComponentParameter(7, "AlignItems", AlignItems.Center);
                page.AddAttribute(8, "ChildContent", (RenderFragment)(header =>
                {
                    // Size 12 makes each header column full width on small screens, and SizeMD 6
                    // splits the row into halves from the medium breakpoint up.
                    header.OpenComponent<RadzenColumn>(9);
                    header.AddComponentParameter(10, "Size", (int?)12);
                    header.AddComponentParameter(11, "SizeMD", (int?)6);
                    header.AddAttribute(12, "ChildContent", (RenderFragment)(column =>
                    {
                        column.OpenComponent<RadzenText>(13);
                        column.AddComponentParameter(14, "Text", L.T("percepciones.titulo"));
                        column.AddComponentParameter(15, "TextStyle", TextStyle.H3);
                        column.AddComponentParameter(16, "TagName", TagName.H1);
                        column.AddComponentParameter(17, "style", "margin: 0");
                        column.CloseComponent();
                    }));
                    header.CloseComponent();
                    header.AddMarkupContent(18, "\r\n        ");

                    header.OpenComponent<RadzenColumn>(19);
                    header.AddComponentParameter(20, "Size", (int?)12);
                    header.AddComponentParameter(21, "SizeMD", (int?)6);
                    header.AddAttribute(22, "ChildContent", (RenderFragment)(column =>
                    {
                        column.OpenComponent<RadzenStack>(23);
                        column.AddComponentParameter(24, "Orientation", Orientation.Horizontal);
                        column.AddComponentParameter(25, "AlignItems", AlignItems.Center);
                        column.AddComponentParameter(26, "JustifyContent", JustifyContent.End);
                        column.AddComponentParameter(27, "Gap", "0.5rem");
                        column.CloseComponent();
                    }));
                    header.CloseComponent();
                }));
                page.CloseComponent();
                page.AddMarkupContent(28, "\r\n    ");

                page.OpenComponent<RadzenRow>(29);
                page.AddAttribute(30, "ChildContent", (RenderFragment)(body =>
                {
                    body.OpenComponent<RadzenColumn>(31);
                    body.AddComponentParameter(32, "SizeMD", (int?)12);
                    body.AddAttribute(33, "ChildContent", (RenderFragment)(column =>
                    {
                        column.OpenComponent<RadzenCard>(34);
                        column.AddComponentParameter(35, "style", "height: 100%");
                        column.AddAttribute(36, "ChildContent", (RenderFragment)(card =>
                        {
                            // Data and IsLoading are read from the fields at render time, so the
                            // render after LoadData swaps the list passes the new rows and the
                            // cleared loading flag to the grid.
                            card.OpenComponent<RadzenDataGrid<ImpuestoDto>>(37);
                            card.AddComponentParameter(38, "ColumnWidth", "200px");
                            card.AddComponentParameter(39, "AllowFiltering", true);
                            card.AddComponentParameter(40, "FilterMode", FilterMode.SimpleWithMenu);
                            card.AddComponentParameter(41, "AllowPaging", true);
                            card.AddComponentParameter(42, "AllowSorting", true);
                            card.AddComponentParameter(43, "ShowPagingSummary", true);
                            // Page sizes the user can pick from the pager, shown with the
                            // localized PageSizeText label.
                            card.AddComponentParameter(44, "PageSizeOptions", (IEnumerable<int>)new[] { 5, 10, 20, 30 });
                            card.AddComponentParameter(45, "Data", (IEnumerable<ImpuestoDto>)impuestos);
                            card.AddComponentParameter(46, "PageSizeText", L.T("grid.itemsPorPagina"));
                            card.AddComponentParameter(47, "PagingSummaryFormat", L.T("grid.paginaSummary"));
                            card.AddComponentParameter(48, "AllowVirtualization", true);
                            card.AddComponentParameter(49, "EmptyText", L.T("grid.sinRegistros"));
                            card.AddComponentParameter(50, "IsLoading", isLoading);
                            // The operator and filter-menu captions below replace the grid's
                            // built-in texts with localized ones, one key per caption.
                            card.AddComponentParameter(51, "OrOperatorText", L.T("grid.o"));
                            card.AddComponentParameter(52, "AndOperatorText", L.T("grid.y"));
                            card.AddComponentParameter(53, "ContainsText", L.T("grid.contiene"));
                            card.AddComponentParameter(54, "EqualsText", L.T("grid.igual"));
                            card.AddComponentParameter(55, "NotEqualsText", L.T("grid.noEsIgual"));
                            card.AddComponentParameter(56, "StartsWithText", L.T("grid.comienzaCon"));
                            card.AddComponentParameter(57, "EndsWithText", L.T("grid.terminaCon"));
                            card.AddComponentParameter(58, "DoesNotContainText", L.T("grid.noContiene"));
                            card.AddComponentParameter(59, "IsNullText", L.T("grid.nulo"));
                            card.AddComponentParameter(60, "IsNotNullText", L.T("grid.noEsNulo"));
                            card.AddComponentParameter(61, "IsEmptyText", L.T("grid.estaVacio"));
                            card.AddComponentParameter(62, "IsNotEmptyText", L.T("grid.noEstaVacio"));
                            card.AddComponentParameter(63, "ClearFilterText", L.T("grid.limpiar"));
                            card.AddComponentParameter(64, "ApplyFilterText", L.T("grid.aplicar"));
                            card.AddComponentParameter(65, "FilterText", L.T("grid.filtro"));
                            card.AddComponentParameter(66, "LessThanText", L.T("grid.menorA"));
                            card.AddComponentParameter(67, "LessThanOrEqualsText", L.T("grid.menorOIgual"));
                            card.AddComponentParameter(68, "GreaterThanText", L.T("grid.mayorA"));
                            card.AddComponentParameter(69, "GreaterThanOrEqualsText", L.T("grid.mayorOIgual"));
                            card.AddAttribute(70, "Columns", (RenderFragment)(columns =>
                            {
                                columns.OpenComponent<RadzenDataGridColumn<ImpuestoDto>>(71);
                                // Each Property string must match an ImpuestoDto member name,
                                // because these strings are not checked when the code is built.
                                columns.AddComponentParameter(72, "Property", "Nombre");
                                columns.AddComponentParameter(73, "Title", L.T("formularios.nombre"));
                                columns.CloseComponent();
                                columns.AddMarkupContent(74, "\r\n                        ");

                                columns.OpenComponent<RadzenDataGridColumn<ImpuestoDto>>(75);
                                columns.AddComponentParameter(76, "Property", "Porcentaje");
                                columns.AddComponentParameter(77, "Title", L.T("percepciones.porcentaje"));
                                columns.AddComponentParameter(78, "Width", "25%");
                                // The literal % in a custom numeric format multiplies the value by
                                // 100, so a stored 0.035 displays as "3.50 %" and a stored 21
                                // displays as "2100.00 %".
                                columns.AddComponentParameter(79, "FormatString", "{0:0.00} %");
                                columns.AddComponentParameter(80, "TextAlign", TextAlign.End);
                                columns.CloseComponent();
                                columns.AddMarkupContent(81, "\r\n                        ");

                                columns.OpenComponent<RadzenDataGridColumn<ImpuestoDto>>(82);
                                columns.AddComponentParameter(83, "Property", "MinimoImponible");
                                columns.AddComponentParameter(84, "Title", L.T("percepciones.minimoImponible"));
                                // N2 adds group separators and two decimals, so 1234.5 shows as
                                // "1,234.50" under an en-US culture; the separators follow the
                                // current culture.
                                columns.AddComponentParameter(85, "FormatString", "{0:N2}");
                                columns.AddComponentParameter(86, "Width", "25%");
                                columns.CloseComponent();
                            }));
                            // Stores the grid instance in grid0 each time the renderer attaches
                            // this component.
                            card.AddComponentReferenceCapture(87, value => grid0 = (RadzenDataGrid<ImpuestoDto>)value);
                            card.CloseComponent();
                        }));
                        column.CloseComponent();
                    }));
                    body.CloseComponent();
                }));
                page.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// The first render happens at the first incomplete await here, with isLoading true and an
        /// empty list; Blazor renders again once this task completes.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // Awaited before LoadData, so the setup has finished before LoadData's error branch
            // looks up its texts.
            await L.InitializeAsync();
            await LoadData();
        }

        private async Task LoadData()
        {
            try
            {
                // Setting the flag here lets any call of LoadData show the loader, not only the
                // first call after construction.
                isLoading = true;
                // A null result becomes an empty list, so the grid shows its EmptyText instead of
                // receiving null.
                var result = await DataService.GetAsync<List<ImpuestoDto>>("api/impuestos/percepciones");
                impuestos = result ?? new();
            }
            catch (Exception)
            {
                // Any exception is caught and reported here without being rethrown, so
                // initialization still completes; impuestos keeps its previous value, which is the
                // empty list on the first load.
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("common.error"),
                    Detail = L.T("percepciones.errorCargar")
                });
            }
            finally
            {
                // Runs on both success and failure, so the loader always turns off; in this call
                // path the rerender comes from the framework after OnInitializedAsync returns.
                isLoading = false;
            }
        }
    }
}
