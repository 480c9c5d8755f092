/*
 * Shows a read-only, filterable, sortable and paged Radzen grid of ImpuestoDto records fetched
 * from the "api/impuestos/retenciones" endpoint. The render tree is built by hand: BuildRenderTree
 * nests RenderHeader and RenderGridRow, which reach RenderGrid and then RenderColumns through
 * RenderFragment delegates. OnInitializedAsync initializes the localization service and then calls
 * LoadData. LoadData fills the impuestos and isLoading fields, which RenderGrid reads on the next
 * render. Every visible text comes from L.T keys.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using ImpuestoDto = Dalbeto.Shared.Models.DTOs.ImpuestoDto;
using Dalbeto.UI;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages
{
    /// <summary>
    /// Registers the component as a routable page at this path, so navigating there creates and
    /// renders it.
    /// </summary>
    [Route("/retenciones")]
    public class Retenciones : ComponentBase
    {
        [Inject] private ILocalizationService L { get; set; } = default!;
        [Inject] private NotificationService NotificationService { get; set; } = default!;
        [Inject] private DialogService DialogService { get; set; } = default!;
        [Inject] private NavigationManager NavigationManager { get; set; } = default!;
        [Inject] private IDataService DataService { get; set; } = default!;

        /// <summary>
        /// Set by the reference capture in RenderGrid once the grid is rendered, so it is null
        /// before the first render.
        /// </summary>
        private RadzenDataGrid<ImpuestoDto>? grid0;
        private List<ImpuestoDto> impuestos = new();
        /// <summary>
        /// Starts true because Blazor can render while OnInitializedAsync is still awaiting, so the
        /// grid shows its loading state instead of the empty text.
        /// </summary>
        private bool isLoading = true;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed literals so the diffing algorithm can match frames
            // between renders. Each nested RenderFragment gets its own numbering starting at 0.
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
            {
                title.AddContent(0, L.T("menu.retenciones"));
            }));
            builder.CloseComponent();

            builder.OpenComponent<RadzenStack>(2);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<RadzenRow>(0);
                stack.AddComponentParameter(1, "AlignItems", AlignItems.Center);
                // The method group is cast to RenderFragment so that RenderHeader is called with
                // the row's child builder.
                stack.AddAttribute(2, "ChildContent", (RenderFragment)RenderHeader);
                stack.CloseComponent();

                stack.OpenComponent<RadzenRow>(3);
                stack.AddAttribute(4, "ChildContent", (RenderFragment)RenderGridRow);
                stack.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void RenderHeader(RenderTreeBuilder header)
        {
            header.OpenComponent<RadzenColumn>(0);
            header.AddComponentParameter(1, "Size", 12);
            header.AddComponentParameter(2, "SizeMD", 6);
            header.AddAttribute(3, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<RadzenText>(0);
                column.AddComponentParameter(1, "Text", L.T("menu.retenciones"));
                column.AddComponentParameter(2, "TextStyle", TextStyle.H3);
                column.AddComponentParameter(3, "TagName", TagName.H1);
                column.AddComponentParameter(4, "style", "margin: 0");
                column.CloseComponent();
            }));
            header.CloseComponent();

            header.OpenComponent<RadzenColumn>(4);
            header.AddComponentParameter(5, "Size", 12);
            header.AddComponentParameter(6, "SizeMD", 6);
            header.AddAttribute(7, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<RadzenStack>(0);
                column.AddComponentParameter(1, "Orientation", Orientation.Horizontal);
                column.AddComponentParameter(2, "AlignItems", AlignItems.Center);
                column.AddComponentParameter(3, "JustifyContent", JustifyContent.End);
                column.AddComponentParameter(4, "Gap", "0.5rem");
                column.CloseComponent();
            }));
            header.CloseComponent();
        }

        private void RenderGridRow(RenderTreeBuilder row)
        {
            row.OpenComponent<RadzenColumn>(0);
            row.AddComponentParameter(1, "SizeMD", 12);
            row.AddAttribute(2, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<RadzenCard>(0);
                column.AddComponentParameter(1, "style", "height: 100%");
                column.AddAttribute(2, "ChildContent", (RenderFragment)RenderGrid);
                column.CloseComponent();
            }));
            row.CloseComponent();
        }

        private void RenderGrid(RenderTreeBuilder card)
        {
            card.OpenComponent<RadzenDataGrid<ImpuestoDto>>(0);
            card.AddComponentParameter(1, "ColumnWidth", "200px");
            card.AddComponentParameter(2, "AllowFiltering", true);
            card.AddComponentParameter(3, "FilterMode", FilterMode.SimpleWithMenu);
            card.AddComponentParameter(4, "AllowPaging", true);
            card.AddComponentParameter(5, "AllowSorting", true);
            card.AddComponentParameter(6, "ShowPagingSummary", true);
            card.AddComponentParameter(7, "PageSizeOptions", (IEnumerable<int>)new[] { 5, 10, 20, 30 });
            // Passes the current list reference. LoadData assigns a new list rather than mutating
            // this one, and the grid sees it on the re-render after initialization.
            card.AddComponentParameter(8, "Data", (IEnumerable<ImpuestoDto>)impuestos);
            card.AddComponentParameter(9, "PageSizeText", L.T("grid.itemsPorPagina"));
            card.AddComponentParameter(10, "PagingSummaryFormat", L.T("grid.paginaSummary"));
            card.AddComponentParameter(11, "AllowVirtualization", true);
            card.AddComponentParameter(12, "EmptyText", L.T("grid.sinRegistros"));
            // Read on each render, so the grid shows a spinner while this is true and rows or
            // EmptyText once it turns false.
            card.AddComponentParameter(13, "IsLoading", isLoading);
            card.AddAttribute(14, "Columns", (RenderFragment)RenderColumns);
            // Runs after the grid instance is created and stores it in grid0.
            card.AddComponentReferenceCapture(15, value => grid0 = (RadzenDataGrid<ImpuestoDto>)value);
            card.CloseComponent();
        }

        private void RenderColumns(RenderTreeBuilder columns)
        {
            columns.OpenComponent<RadzenDataGridColumn<ImpuestoDto>>(0);
            // Columns are bound by property name as a string, so this must match an ImpuestoDto
            // member exactly or the column cannot resolve its values.
            columns.AddComponentParameter(1, "Property", "Nombre");
            columns.AddComponentParameter(2, "Title", L.T("formularios.nombre"));
            columns.CloseComponent();

            columns.OpenComponent<RadzenDataGridColumn<ImpuestoDto>>(3);
            columns.AddComponentParameter(4, "Property", "Porcentaje");
            columns.AddComponentParameter(5, "Title", L.T("common.porcentaje"));
            columns.AddComponentParameter(6, "Width", "25%");
            // A value of 21 renders as "21.00 %". The decimal separator follows the current
            // culture, and the percent sign is literal text, so the value is not multiplied by
            // 100.
            columns.AddComponentParameter(7, "FormatString", "{0:0.00} %");
            columns.AddComponentParameter(8, "TextAlign", TextAlign.End);
            columns.CloseComponent();

            columns.OpenComponent<RadzenDataGridColumn<ImpuestoDto>>(9);
            columns.AddComponentParameter(10, "Property", "MinimoImponible");
            columns.AddComponentParameter(11, "Title", L.T("common.minimoImponible"));
            // N2 adds group separators and two decimals, so 1234.5 renders as "1,234.50" under an
            // en-US culture.
            columns.AddComponentParameter(12, "FormatString", "{0:N2}");
            columns.AddComponentParameter(13, "Width", "25%");
            columns.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            // Awaited first so the translations are available before LoadData can raise a
            // localized error notification.
            await L.InitializeAsync();

            // When this returns, Blazor renders again, picking up the loaded list and the cleared
            // loading flag.
            await LoadData();
        }

        private async Task LoadData()
        {
            try
            {
                isLoading = true;
                // A null response becomes an empty list on the next line, so the grid shows its
                // empty text instead of failing on null Data.
                var response = await DataService.GetAsync<List<ImpuestoDto>>("api/impuestos/retenciones");
                impuestos = response ?? new();
            }
            catch (Exception)
            {
                // Any exception from the request is handled here, and impuestos keeps its previous
                // value, which is the initial empty list on first load.
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("common.error"),
                    Detail = L.T("common.errorCargarDatos")
                });
            }
            finally
            {
                // Runs on success and on failure, so the loading indicator never stays on after a
                // failed request.
                isLoading = false;
            }
        }
    }
}
