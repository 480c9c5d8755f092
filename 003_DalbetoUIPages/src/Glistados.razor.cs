/*
 * A Blazor page at /glistados that builds its markup in code. It shows a Radzen grid of report
 * groups. Expanding a group row shows a nested grid of that group's reports, with a print button
 * on each report. On initialization it loads localized strings and then fetches the groups.
 * Expanding a row fetches that group's reports and stores them on the row object, and the nested
 * grid reads them from there. Load failures become error notifications instead of exceptions.
 * Print opens a report page in a new browser tab, passing the report name and the global company
 * id in the query string.
 */
using Radzen;
using Radzen.Blazor;
using System.Net.Http.Json;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dalbeto.UI.Pages
{
    [Route("/glistados")]
    public class Glistados : ComponentBase
    {
        [Inject]
        private IJSRuntime JSRuntime { get; set; } = null!;
        
        [Inject]
        private ILocalizationService L { get; set; } = null!;

        [Inject]
        private IGlobalStateService GlobalState { get; set; } = null!;

        [Inject]
        private NotificationService NotificationService { get; set; } = null!;

        [Inject]
        private NavigationManager NavigationManager { get; set; } = null!;

        [Inject]
        private IDataService DataService { get; set; } = null!;

        /// <summary>
        /// Starts as an empty list so the grid has data to bind before the fetch finishes. LoadData
        /// replaces it as a whole and turns a null response into an empty list, so it never becomes
        /// null.
        /// </summary>
        List<GlistadoDto> glistados = new List<GlistadoDto>();
        /// <summary>
        /// Starts true so the first render, which happens before OnInitializedAsync finishes, shows
        /// the grid's loading indicator.
        /// </summary>
        bool isLoading = true;
        private RadzenDataGrid<GlistadoDto> grid0;
        /// <summary>
        /// Every expanded row renders its own nested grid, and each one's reference capture assigns
        /// this same field. With several rows expanded, it points to the most recently captured
        /// grid.
        /// </summary>
        private RadzenDataGrid<ListadoDto> ListadosDataGrid;

        /// <summary>
        /// The numeric arguments are Blazor sequence numbers. The diffing algorithm matches output
        /// across renders by them, so each call must keep a fixed number that does not depend on
        /// data.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, L.T("glistados.titulo"))));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\r\n");
            builder.OpenComponent<RadzenStack>(4);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)BuildPageContent);
            builder.CloseComponent();
        }

        private void BuildPageContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenRow>(6);
            builder.AddComponentParameter(7, "AlignItems", AlignItems.Center);
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenColumn>(9);
                // On Radzen's 12-column layout this is full width on small screens and half width
                // from the medium breakpoint up.
                row.AddComponentParameter(10, "Size", (int?)12);
                row.AddComponentParameter(11, "SizeMD", (int?)6);
                row.AddAttribute(12, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenText>(13);
                    column.AddComponentParameter(14, "Text", L.T("glistados.titulo"));
                    column.AddComponentParameter(15, "TextStyle", TextStyle.H3);
                    column.AddComponentParameter(16, "TagName", TagName.H1);
                    column.AddComponentParameter(17, "style", "margin: 0");
                    column.CloseComponent();
                }));
                row.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(18, "\r\n    ");
            builder.OpenComponent<RadzenRow>(19);
            builder.AddAttribute(20, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenColumn>(21);
                row.AddComponentParameter(22, "SizeMD", (int?)12);
                row.AddAttribute(23, "ChildContent", (RenderFragment)BuildGlistadosGrid);
                row.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildGlistadosGrid(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenDataGrid<GlistadoDto>>(24);
            builder.AddComponentParameter(25, "ColumnWidth", "200px");
            builder.AddComponentParameter(26, "AllowFiltering", true);
            builder.AddComponentParameter(27, "FilterMode", FilterMode.SimpleWithMenu);
            builder.AddComponentParameter(28, "AllowPaging", true);
            builder.AddComponentParameter(29, "AllowSorting", true);
            builder.AddComponentParameter(30, "ShowPagingSummary", true);
            builder.AddComponentParameter(31, "PageSizeOptions", new int[] { 5, 10, 20, 30 });
            // Binds the current list instance. When LoadData assigns a new list, the grid picks it
            // up on the re-render that follows OnInitializedAsync.
            builder.AddComponentParameter(32, "Data", glistados);
            builder.AddComponentParameter(33, "PageSizeText", L.T("paginacion.itemsPorPagina"));
            builder.AddComponentParameter(34, "PagingSummaryFormat", L.T("paginacion.formato"));
            // Radzen raises this when the user expands a row. Because the callback is created with
            // this component as receiver, the page re-renders once GetChildData completes, so the
            // nested grid shows the fetched reports.
            builder.AddComponentParameter(35, "RowExpand", EventCallback.Factory.Create<GlistadoDto>(this, GetChildData));
            builder.AddComponentParameter(36, "EmptyText", L.T("formularios.sinRegistros"));
            builder.AddComponentParameter(37, "IsLoading", isLoading);
            builder.AddAttribute(38, "Columns", (RenderFragment)(columns =>
            {
                columns.OpenComponent<RadzenDataGridColumn<GlistadoDto>>(39);
                // Radzen resolves this string as a property name of GlistadoDto, so it must match
                // that property exactly.
                columns.AddComponentParameter(40, "Property", "Nombre");
                columns.AddComponentParameter(41, "Title", L.T("glistados.grupoReportes"));
                columns.CloseComponent();
            }));
            // Radzen renders this fragment as the expanded-row content and passes in the row's
            // item. The item flows to BuildGlistadoTemplate and then to BuildListadosGrid.
            builder.AddAttribute(42, "Template", (RenderFragment<GlistadoDto>)(glistado => template => BuildGlistadoTemplate(template, glistado)));
            builder.AddComponentReferenceCapture(93, value => grid0 = (RadzenDataGrid<GlistadoDto>)value);
            builder.CloseComponent();
        }

        private void BuildGlistadoTemplate(RenderTreeBuilder builder, GlistadoDto glistado)
        {
            builder.OpenComponent<RadzenStack>(43);
            builder.AddComponentParameter(44, "Class", "rz-my-8");
            builder.AddAttribute(45, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<RadzenRow>(46);
                stack.AddComponentParameter(47, "Gap", "0");
                stack.AddComponentParameter(48, "AlignItems", AlignItems.Center);
                stack.AddAttribute(49, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenComponent<RadzenColumn>(50);
                    row.AddComponentParameter(51, "Size", (int?)12);
                    row.AddComponentParameter(52, "SizeMD", (int?)6);
                    row.AddAttribute(53, "ChildContent", (RenderFragment)(column =>
                    {
                        column.OpenComponent<RadzenText>(54);
                        column.AddComponentParameter(55, "Visible", glistado != null);
                        column.AddComponentParameter(56, "Text", glistado.Nombre);
                        column.AddComponentParameter(57, "TextStyle", TextStyle.H4);
                        column.AddComponentParameter(58, "TagName", TagName.H2);
                        column.AddComponentParameter(59, "style", "margin: 0");
                        column.CloseComponent();
                    }));
                    row.CloseComponent();
                }));
                stack.CloseComponent();
                stack.AddMarkupContent(60, "\r\n                        ");
                // The nested grid is written with the same stack builder, directly after the
                // heading row. Its sequence numbers continue from this method's numbers.
                BuildListadosGrid(stack, glistado);
            }));
            builder.CloseComponent();
        }

        private void BuildListadosGrid(RenderTreeBuilder builder, GlistadoDto glistado)
        {
            builder.OpenComponent<RadzenDataGrid<ListadoDto>>(61);
            builder.AddComponentParameter(62, "ColumnWidth", "200px");
            builder.AddComponentParameter(63, "Visible", glistado != null);
            builder.AddComponentParameter(64, "AllowFiltering", true);
            builder.AddComponentParameter(65, "FilterMode", FilterMode.SimpleWithMenu);
            builder.AddComponentParameter(66, "AllowPaging", true);
            builder.AddComponentParameter(67, "AllowSorting", true);
            builder.AddComponentParameter(68, "ShowPagingSummary", true);
            builder.AddComponentParameter(69, "PageSizeOptions", new int[] { 5, 10, 20, 30 });
            // Reads Listados from the row object as it is now. GetChildData overwrites it in place
            // after the row expands, so the next render shows the fetched list.
            builder.AddComponentParameter(70, "Data", glistado?.Listados);
            builder.AddComponentParameter(71, "EmptyText", L.T("glistados.sinReportesEnGrupo"));
            builder.AddComponentParameter(72, "Class", "grid-hover-rows");
            builder.AddAttribute(73, "Columns", (RenderFragment)(columns =>
            {
                columns.OpenComponent<RadzenDataGridColumn<ListadoDto>>(74);
                columns.AddComponentParameter(75, "Property", "Nombre");
                columns.AddComponentParameter(76, "Title", L.T("glistados.reporte"));
                columns.CloseComponent();
                columns.AddMarkupContent(77, "\r\n                                ");
                columns.OpenComponent<RadzenDataGridColumn<ListadoDto>>(78);
                columns.AddComponentParameter(79, "Filterable", false);
                columns.AddComponentParameter(80, "Sortable", false);
                columns.AddComponentParameter(81, "Width", "70px");
                columns.AddComponentParameter(82, "TextAlign", TextAlign.Center);
                // Builds one cell per report. Each lambda captures that row's listado, so every
                // button prints its own report.
                columns.AddAttribute(83, "Template", (RenderFragment<ListadoDto>)(listado => cell =>
                {
                    cell.OpenComponent<RadzenButton>(84);
                    cell.AddComponentParameter(85, "ButtonStyle", ButtonStyle.Light);
                    cell.AddComponentParameter(86, "Icon", "print");
                    cell.AddComponentParameter(87, "Size", ButtonSize.Medium);
                    cell.AddComponentParameter(88, "Shade", Shade.Default);
                    cell.AddComponentParameter(89, "Variant", Variant.Flat);
                    // The mouse arguments are ignored. Only the captured listado is passed on.
                    cell.AddComponentParameter(90, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<MouseEventArgs, Task>(args => ListadoSelectClick(listado))));
                    // Stops the click from propagating, so pressing print is not also handled by
                    // the surrounding grid row.
                    cell.AddEventStopPropagationAttribute(91, "onclick", true);
                    cell.CloseComponent();
                }));
                columns.CloseComponent();
            }));
            builder.AddComponentReferenceCapture(92, value => ListadosDataGrid = (RadzenDataGrid<ListadoDto>)value);
            builder.CloseComponent();
        }

        /// <summary>
        /// Localization is awaited first. L.T in later renders and in LoadData's error notification
        /// then has its strings ready.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await L.InitializeAsync();
            await LoadData();
        }

        private async Task LoadData()
        {
            try
            {
                // Setting the flag again matters only if LoadData is called after the first load.
                // The initial value already covers the first render.
                isLoading = true;
                var result = await DataService.GetAsync<List<GlistadoDto>>("api/glistados");
                glistados = result ?? new List<GlistadoDto>();
            }
            catch (Exception)
            {
                NotificationService.Notify(new NotificationMessage 
                { 
                    Severity = NotificationSeverity.Error, 
                    Summary = L.T("notificaciones.error"), 
                    Detail = L.T("notificaciones.errorCargarDatos") 
                });
            }
            finally
            {
                // Runs on success and on failure, so the loading indicator always clears.
                // OnInitializedAsync's completion triggers the re-render that shows this.
                isLoading = false;
            }
        }

        /// <summary>
        /// Runs on every expand and does not check for reports already loaded. It changes the
        /// passed row object instead of replacing it in glistados. A null response leaves the
        /// existing Listados unchanged, and failures only notify.
        /// </summary>
        async Task GetChildData(GlistadoDto glistado)
        {
            try
            {
                // For example, a group with Id 7 requests "api/glistados/7/listados".
                var result = await DataService.GetAsync<List<ListadoDto>>($"api/glistados/{glistado.Id}/listados");

                if (result != null)
                {
                    glistado.Listados = result;
                }
            }
            catch (Exception)
            {
                NotificationService.Notify(new NotificationMessage 
                { 
                    Severity = NotificationSeverity.Error, 
                    Summary = L.T("notificaciones.error"), 
                    Detail = L.T("glistados.errorCargarListados") 
                });
            }
        }

        /// <summary>
        /// Uses NombreListado, not the Nombre shown in the grid column. A null or empty value makes
        /// the click do nothing.
        /// </summary>
        private async Task ListadoSelectClick(ListadoDto listado)
        {
            if (!string.IsNullOrEmpty(listado.NombreListado))
            {
                // For example, NombreListado " Ventas Mes " with EmpresaId 3 gives
                // "/reporte.html?nombre=Ventas%20Mes&id=3". The value is trimmed first and then
                // escaped, so spaces and reserved characters cannot break the query string.
                var url = $"/reporte.html?nombre={Uri.EscapeDataString(listado.NombreListado.Trim())}&id={GlobalState.EmpresaId}";
                // Calls the browser's window.open through JS interop. The "_blank" target opens
                // the report in a new tab or window and leaves this page in place.
                await JSRuntime.InvokeVoidAsync("open", url, "_blank");
            }
        }
    }
}
