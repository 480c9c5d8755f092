/*
 * Builds a routed Blazor page in C# instead of markup. It lists tax entries of type "N" in a
 * paged, sortable, filterable Radzen grid with localized labels. OnInitializedAsync first
 * initializes the localization service and then calls LoadData, which fetches the list through the
 * data service. BuildRenderTree composes the page title, a header row and the grid, and the grid
 * reads the shared impuestos list and isLoading flag. Those two fields are the only state linking
 * loading to rendering.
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
    [Route("/conceptos-no-gravados")]
    public class ConceptosNoGravados : ComponentBase
    {
        [Inject]
        protected ILocalizationService L { get; set; } = default!;
        [Inject]
        protected NotificationService NotificationService { get; set; } = default!;
        [Inject]
        protected DialogService DialogService { get; set; } = default!;
        [Inject]
        protected NavigationManager NavigationManager { get; set; } = default!;
        [Inject]
        protected IDataService DataService { get; set; } = default!;

        /// <summary>
        /// Set by the reference capture in BuildGrid once the grid component exists, so it is null
        /// before the first render.
        /// </summary>
        RadzenDataGrid<ImpuestoDto> grid0;

        /// <summary>
        /// Starts as an empty list so the grid's Data parameter has a list to show before LoadData
        /// finishes.
        /// </summary>
        private List<ImpuestoDto> impuestos = new List<ImpuestoDto>();
        /// <summary>
        /// Starts true because the first render can run while OnInitializedAsync is still awaiting,
        /// and the grid then shows its loading state.
        /// </summary>
        private bool isLoading = true;

        /// <summary>
        /// Sequence numbers are literals that rise through the whole tree so Blazor's diffing can
        /// match frames between renders. The title uses 0–4, BuildHeader uses 10–30 and BuildGrid
        /// uses 40–92, so the ranges never overlap.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            // PageTitle takes its text as a ChildContent fragment, and the same localized key also
            // serves as the visible heading in BuildHeader.
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, L.T("conceptosNoGravados.titulo"))));
            builder.CloseComponent();

            builder.OpenComponent<RadzenStack>(3);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(stack =>
            {
                BuildHeader(stack);
                BuildGrid(stack);
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds a row with two columns: Size 12 stacks them full width on small screens, and
        /// SizeMD 6 puts them side by side from medium width up.
        /// </summary>
        private void BuildHeader(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenRow>(10);
            builder.AddAttribute(11, "AlignItems", AlignItems.Center);
            builder.AddAttribute(12, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenColumn>(13);
                row.AddAttribute(14, "Size", (int?)12);
                row.AddAttribute(15, "SizeMD", (int?)6);
                row.AddAttribute(16, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenText>(17);
                    column.AddAttribute(18, "Text", L.T("conceptosNoGravados.titulo"));
                    column.AddAttribute(19, "TextStyle", TextStyle.H3);
                    column.AddAttribute(20, "TagName", TagName.H1);
                    column.AddAttribute(21, "style", "margin: 0");
                    column.CloseComponent();
                }));
                row.CloseComponent();

                row.OpenComponent<RadzenColumn>(22);
                row.AddAttribute(23, "Size", (int?)12);
                row.AddAttribute(24, "SizeMD", (int?)6);
                row.AddAttribute(25, "ChildContent", (RenderFragment)(column =>
                {
                    // This stack gets layout attributes but no ChildContent, so it renders as an
                    // empty horizontal container aligned to the column's end.
                    column.OpenComponent<RadzenStack>(26);
                    column.AddAttribute(27, "Orientation", Orientation.Horizontal);
                    column.AddAttribute(28, "AlignItems", AlignItems.Center);
                    column.AddAttribute(29, "JustifyContent", JustifyContent.End);
                    column.AddAttribute(30, "Gap", "0.5rem");
                    column.CloseComponent();
                }));
                row.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildGrid(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenRow>(40);
            builder.AddAttribute(41, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenColumn>(42);
                row.AddAttribute(43, "SizeMD", (int?)12);
                row.AddAttribute(44, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenCard>(45);
                    column.AddAttribute(46, "style", "height: 100%");
                    column.AddAttribute(47, "ChildContent", (RenderFragment)(card =>
                    {
                        // Parameter names are passed as strings, so each must match a
                        // RadzenDataGrid parameter exactly or rendering fails at runtime.
                        card.OpenComponent<RadzenDataGrid<ImpuestoDto>>(48);
                        card.AddAttribute(49, "ColumnWidth", "200px");
                        card.AddAttribute(50, "AllowFiltering", true);
                        card.AddAttribute(51, "FilterMode", FilterMode.SimpleWithMenu);
                        card.AddAttribute(52, "AllowPaging", true);
                        card.AddAttribute(53, "AllowSorting", true);
                        card.AddAttribute(54, "ShowPagingSummary", true);
                        card.AddAttribute(55, "PageSizeOptions", (IEnumerable<int>)new[] { 5, 10, 20, 30 });
                        // The cast fixes the attribute value's type to the grid's IEnumerable
                        // parameter. LoadData assigns a new list rather than filling this one, so
                        // the grid sees the new data on the next render.
                        card.AddAttribute(56, "Data", (IEnumerable<ImpuestoDto>)impuestos);
                        card.AddAttribute(57, "PageSizeText", L.T("grid.itemsPorPagina"));
                        card.AddAttribute(58, "PagingSummaryFormat", L.T("grid.paginaSummary"));
                        card.AddAttribute(59, "AllowVirtualization", true);
                        card.AddAttribute(60, "EmptyText", L.T("grid.sinRegistros"));
                        // Read on each render, so the loading indicator follows whatever value the
                        // field has when the tree is rebuilt.
                        card.AddAttribute(61, "IsLoading", isLoading);
                        // The localized strings below replace the grid's built-in filter-menu and
                        // operator labels.
                        card.AddAttribute(62, "OrOperatorText", L.T("grid.o"));
                        card.AddAttribute(63, "AndOperatorText", L.T("grid.y"));
                        card.AddAttribute(64, "ContainsText", L.T("grid.contiene"));
                        card.AddAttribute(65, "EqualsText", L.T("grid.igual"));
                        card.AddAttribute(66, "NotEqualsText", L.T("grid.noEsIgual"));
                        card.AddAttribute(67, "StartsWithText", L.T("grid.comienzaCon"));
                        card.AddAttribute(68, "EndsWithText", L.T("grid.terminaCon"));
                        card.AddAttribute(69, "DoesNotContainText", L.T("grid.noContiene"));
                        card.AddAttribute(70, "IsNullText", L.T("grid.nulo"));
                        card.AddAttribute(71, "IsNotNullText", L.T("grid.noEsNulo"));
                        card.AddAttribute(72, "IsEmptyText", L.T("grid.estaVacio"));
                        card.AddAttribute(73, "IsNotEmptyText", L.T("grid.noEstaVacio"));
                        card.AddAttribute(74, "ClearFilterText", L.T("grid.limpiar"));
                        card.AddAttribute(75, "ApplyFilterText", L.T("grid.aplicar"));
                        card.AddAttribute(76, "FilterText", L.T("grid.filtro"));
                        card.AddAttribute(77, "LessThanText", L.T("grid.menorA"));
                        card.AddAttribute(78, "LessThanOrEqualsText", L.T("grid.menorOIgual"));
                        card.AddAttribute(79, "GreaterThanText", L.T("grid.mayorA"));
                        card.AddAttribute(80, "GreaterThanOrEqualsText", L.T("grid.mayorOIgual"));
                        card.AddAttribute(81, "Columns", (RenderFragment)(columns =>
                        {
                            columns.OpenComponent<RadzenDataGridColumn<ImpuestoDto>>(82);
                            // Property is a string path resolved against ImpuestoDto at runtime;
                            // renaming the DTO property without updating it breaks sorting,
                            // filtering and display for the column.
                            columns.AddAttribute(83, "Property", "Nombre");
                            columns.AddAttribute(84, "Title", L.T("formularios.nombre"));
                            columns.AddAttribute(85, "Width", "70%");
                            columns.CloseComponent();

                            columns.OpenComponent<RadzenDataGridColumn<ImpuestoDto>>(86);
                            columns.AddAttribute(87, "Property", "Porcentaje");
                            columns.AddAttribute(88, "Title", L.T("conceptosNoGravados.porcentaje"));
                            columns.AddAttribute(89, "Width", "30%");
                            // The value fills {0} with two decimals; for example, 16 becomes
                            // "16.00 %", with the decimal separator taken from the current
                            // culture.
                            columns.AddAttribute(90, "FormatString", "{0:0.00} %");
                            columns.AddAttribute(91, "TextAlign", TextAlign.End);
                            columns.CloseComponent();
                        }));
                        // Stores the live grid instance in grid0 after the component is created.
                        card.AddComponentReferenceCapture(92, value => grid0 = (RadzenDataGrid<ImpuestoDto>)value);
                        card.CloseComponent();
                    }));
                    column.CloseComponent();
                }));
                row.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Localization is awaited before loading so the error notification's texts can be resolved
        /// if the fetch fails. Blazor re-renders after this method completes, and that render shows
        /// the loaded data.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await L.InitializeAsync();
            await LoadData();
        }

        /// <summary>
        /// Not called anywhere except during initialization here. If it were called elsewhere, it
        /// would not trigger a re-render by itself, because it never calls StateHasChanged.
        /// </summary>
        private async Task LoadData()
        {
            try
            {
                isLoading = true;

                // The query asks for entries whose tipo is N. A null response becomes an empty
                // list, so the grid shows its empty text instead of failing.
                var result = await DataService.GetAsync<List<ImpuestoDto>>("api/impuestos?tipo=N");
                impuestos = result ?? new List<ImpuestoDto>();
            }
            catch (Exception)
            {
                // Every exception is caught and shown as a notification. impuestos keeps its
                // previous value, which is the initial empty list on first load.
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("common.error"),
                    Detail = L.T("conceptosNoGravados.errorCargar")
                });
            }
            finally
            {
                // Runs on success and failure alike, so the grid never stays stuck in its loading
                // state.
                isLoading = false;
            }
        }
    }
}
