/*
 * A Blazor page at /hojas-ruta, built in code with RenderTreeBuilder rather than markup, that
 * lists route sheets (HojaRutaDto) from api/hojasruta in a Radzen grid with filtering, sorting and
 * paging. OnInitializedAsync initializes localization and then calls LoadData, which fills
 * hojasRuta and clears isLoading. BuildRenderTree reads those fields plus selectedHojaRuta on
 * every render. Picking a row stores it through RowSelect, which enables the two print buttons and
 * the map button. Edit and delete act on each row's own item, and a confirmed delete calls the API
 * and then reloads both the list and the grid.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages
{
    [Route("/hojas-ruta")]
    public class HojasRuta : ComponentBase
    {
        /// <summary>
        /// Used only to call the browser's window.open, so the report pages open in a new tab.
        /// </summary>
        [Inject]
        private Microsoft.JSInterop.IJSRuntime JSRuntime { get; set; } = default!;

        /// <summary>
        /// Supplies every visible text through T(key). OnInitializedAsync awaits its
        /// InitializeAsync before loading data.
        /// </summary>
        [Inject]
        private ILocalizationService L { get; set; } = default!;

        /// <summary>
        /// Set by the reference capture at the end of the grid frame, so it is unset until the grid
        /// has rendered once. That is why the delete path checks it before calling Reload.
        /// </summary>
        private RadzenDataGrid<HojaRutaDto> grid0 = default!;
        /// <summary>
        /// Passed to the grid as Data. LoadData replaces the whole list and falls back to an empty
        /// list on a null result, so this field never holds null.
        /// </summary>
        private List<HojaRutaDto> hojasRuta = new();
        /// <summary>
        /// Changed only by RowSelect. While it is null, the two print buttons and the map button
        /// are rendered disabled, and their handlers also return early.
        /// </summary>
        private HojaRutaDto? selectedHojaRuta;
        /// <summary>
        /// Starts true because Blazor can render the page while OnInitializedAsync is still
        /// awaiting, and the grid should show its loading state until LoadData finishes.
        /// </summary>
        private bool isLoading = true;

        [Inject]
        private NotificationService NotificationService { get; set; } = default!;

        [Inject]
        private DialogService DialogService { get; set; } = default!;

        [Inject]
        private NavigationManager NavigationManager { get; set; } = default!;

        [Inject]
        private IDataService DataService { get; set; } = default!;

        /// <summary>
        /// Every sequence number here is a fixed literal, unique within the method and increasing
        /// in source order (0 to 141). Blazor's diff matches frames across renders by these
        /// numbers, so a new frame needs its own literal and must not use a computed value.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // PageTitle sets the browser tab title to the same localized text as the H1 heading
            // below.
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
            {
                title.AddContent(2, L.T("hojasRuta.titulo"));
            }));
            builder.CloseComponent();

            // The page is a vertical stack of two rows: a header with the title on the left and
            // the toolbar on the right, then a body holding a card with the grid.
            builder.OpenComponent<RadzenStack>(3);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(page =>
            {
                page.OpenComponent<RadzenRow>(5);
                page.AddComponentParameter(6, "AlignItems", AlignItems.Center);
                page.AddAttribute(7, "ChildContent", (RenderFragment)(header =>
                {
                    header.OpenComponent<RadzenColumn>(8);
                    // Size 12 gives each header column the full width on small screens. SizeMD 6
                    // splits the row in half from the medium breakpoint up.
                    header.AddComponentParameter(9, "Size", (int?)12);
                    header.AddComponentParameter(10, "SizeMD", (int?)6);
                    header.AddAttribute(11, "ChildContent", (RenderFragment)(left =>
                    {
                        left.OpenComponent<RadzenText>(12);
                        left.AddComponentParameter(13, "Text", L.T("hojasRuta.titulo"));
                        left.AddComponentParameter(14, "TextStyle", TextStyle.H3);
                        left.AddComponentParameter(15, "TagName", TagName.H1);
                        left.AddComponentParameter(16, "style", "margin: 0");
                        left.CloseComponent();
                    }));
                    header.CloseComponent();

                    header.OpenComponent<RadzenColumn>(17);
                    header.AddComponentParameter(18, "Size", (int?)12);
                    header.AddComponentParameter(19, "SizeMD", (int?)6);
                    header.AddAttribute(20, "ChildContent", (RenderFragment)(right =>
                    {
                        right.OpenComponent<RadzenStack>(21);
                        right.AddComponentParameter(22, "Orientation", Orientation.Horizontal);
                        right.AddComponentParameter(23, "AlignItems", AlignItems.Center);
                        right.AddComponentParameter(24, "JustifyContent", JustifyContent.End);
                        right.AddComponentParameter(25, "Gap", "0.3rem");
                        right.AddAttribute(26, "ChildContent", (RenderFragment)(toolbar =>
                        {
                            toolbar.OpenComponent<RadzenButton>(27);
                            toolbar.AddComponentParameter(28, "Icon", "add_circle_outline");
                            toolbar.AddComponentParameter(29, "Text", L.T("botones.agregar"));
                            // Passing this as the receiver makes the component re-render after the
                            // handler finishes. The same holds for every callback created here.
                            toolbar.AddComponentParameter(30, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, AddButtonClick));
                            toolbar.AddComponentParameter(31, "Variant", Variant.Flat);
                            toolbar.AddComponentParameter(32, "Size", ButtonSize.Small);
                            toolbar.CloseComponent();

                            toolbar.OpenComponent<RadzenButton>(33);
                            toolbar.AddComponentParameter(34, "Icon", "print");
                            toolbar.AddComponentParameter(35, "Text", L.T("botones.imprimir"));
                            toolbar.AddComponentParameter(36, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, ImprimirClick));
                            toolbar.AddComponentParameter(37, "Variant", Variant.Flat);
                            toolbar.AddComponentParameter(38, "Size", ButtonSize.Small);
                            // Evaluated on each render. After a row click, RowSelect's callback
                            // triggers a re-render, and this becomes false.
                            toolbar.AddComponentParameter(39, "Disabled", selectedHojaRuta == null);
                            toolbar.CloseComponent();

                            toolbar.OpenComponent<RadzenButton>(40);
                            toolbar.AddComponentParameter(41, "Icon", "print");
                            toolbar.AddComponentParameter(42, "Text", L.T("hojasRuta.imprimirHojaCarga"));
                            toolbar.AddComponentParameter(43, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, ImprimirHojaCargaClick));
                            toolbar.AddComponentParameter(44, "Variant", Variant.Flat);
                            toolbar.AddComponentParameter(45, "Size", ButtonSize.Small);
                            toolbar.AddComponentParameter(46, "Disabled", selectedHojaRuta == null);
                            toolbar.CloseComponent();

                            toolbar.OpenComponent<RadzenButton>(47);
                            toolbar.AddComponentParameter(48, "Icon", "map");
                            toolbar.AddComponentParameter(49, "Text", L.T("hojasRuta.verMapa"));
                            toolbar.AddComponentParameter(50, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, VerMapaClick));
                            toolbar.AddComponentParameter(51, "Variant", Variant.Flat);
                            toolbar.AddComponentParameter(52, "ButtonStyle", ButtonStyle.Info);
                            toolbar.AddComponentParameter(53, "Size", ButtonSize.Small);
                            toolbar.AddComponentParameter(54, "Disabled", selectedHojaRuta == null);
                            toolbar.CloseComponent();
                        }));
                        right.CloseComponent();
                    }));
                    header.CloseComponent();
                }));
                page.CloseComponent();

                page.OpenComponent<RadzenRow>(55);
                page.AddAttribute(56, "ChildContent", (RenderFragment)(body =>
                {
                    body.OpenComponent<RadzenColumn>(57);
                    body.AddComponentParameter(58, "SizeMD", (int?)12);
                    body.AddAttribute(59, "ChildContent", (RenderFragment)(column =>
                    {
                        column.OpenComponent<RadzenCard>(60);
                        column.AddAttribute(61, "ChildContent", (RenderFragment)(card =>
                        {
                            // The grid has filtering, sorting and paging on, and every operator,
                            // filter and paging label below comes from the localization service
                            // instead of Radzen's built-in text.
                            card.OpenComponent<RadzenDataGrid<HojaRutaDto>>(62);
                            card.AddComponentParameter(63, "ColumnWidth", "200px");
                            card.AddComponentParameter(64, "AllowFiltering", true);
                            card.AddComponentParameter(65, "FilterMode", FilterMode.SimpleWithMenu);
                            card.AddComponentParameter(66, "OrOperatorText", L.T("grid.o"));
                            card.AddComponentParameter(67, "AndOperatorText", L.T("grid.y"));
                            card.AddComponentParameter(68, "ContainsText", L.T("grid.contiene"));
                            card.AddComponentParameter(69, "EqualsText", L.T("grid.igual"));
                            card.AddComponentParameter(70, "NotEqualsText", L.T("grid.noEsIgual"));
                            card.AddComponentParameter(71, "StartsWithText", L.T("grid.comienzaCon"));
                            card.AddComponentParameter(72, "EndsWithText", L.T("grid.terminaCon"));
                            card.AddComponentParameter(73, "DoesNotContainText", L.T("grid.noContiene"));
                            card.AddComponentParameter(74, "IsNullText", L.T("grid.nulo"));
                            card.AddComponentParameter(75, "IsNotNullText", L.T("grid.noEsNulo"));
                            card.AddComponentParameter(76, "IsEmptyText", L.T("grid.estaVacio"));
                            card.AddComponentParameter(77, "IsNotEmptyText", L.T("grid.noEstaVacio"));
                            card.AddComponentParameter(78, "ClearFilterText", L.T("grid.limpiar"));
                            card.AddComponentParameter(79, "ApplyFilterText", L.T("grid.aplicar"));
                            card.AddComponentParameter(80, "FilterText", L.T("grid.filtro"));
                            card.AddComponentParameter(81, "LessThanText", L.T("grid.menorA"));
                            card.AddComponentParameter(82, "LessThanOrEqualsText", L.T("grid.menorOIgual"));
                            card.AddComponentParameter(83, "GreaterThanText", L.T("grid.mayorA"));
                            card.AddComponentParameter(84, "GreaterThanOrEqualsText", L.T("grid.mayorOIgual"));
                            card.AddComponentParameter(85, "AllowPaging", true);
                            card.AddComponentParameter(86, "AllowSorting", true);
                            card.AddComponentParameter(87, "ShowPagingSummary", true);
                            // The cast matches the parameter's IEnumerable<int> type. Users can
                            // choose 5, 10, 20 or 30 rows per page.
                            card.AddComponentParameter(88, "PageSizeOptions", (IEnumerable<int>)new[] { 5, 10, 20, 30 });
                            // This reads the current list reference on each render, so after
                            // LoadData swaps in a new list, the next render hands the grid the new
                            // data.
                            card.AddComponentParameter(89, "Data", (IEnumerable<HojaRutaDto>)hojasRuta);
                            card.AddComponentParameter(90, "RowSelect", EventCallback.Factory.Create<HojaRutaDto>(this, RowSelect));
                            card.AddComponentParameter(91, "EmptyText", L.T("grid.sinRegistros"));
                            // A localized format string that the grid fills with its own paging
                            // values for the summary line.
                            card.AddComponentParameter(92, "PagingSummaryFormat", L.T("grid.paginaSummary"));
                            card.AddComponentParameter(93, "PageSizeText", L.T("grid.itemsPorPagina"));
                            card.AddComponentParameter(94, "IsLoading", isLoading);
                            card.AddComponentParameter(95, "AllowVirtualization", true);
                            card.AddComponentParameter(96, "Style", "cursor: pointer;");
                            card.AddAttribute(97, "Columns", (RenderFragment)(columns =>
                            {
                                columns.OpenComponent<RadzenDataGridColumn<HojaRutaDto>>(98);
                                // The Property strings are resolved against HojaRutaDto by name,
                                // so renaming a DTO property requires changing the matching string
                                // here.
                                columns.AddComponentParameter(99, "Property", "Fecha");
                                columns.AddComponentParameter(100, "Title", L.T("hojasRuta.fecha"));
                                // Shows Fecha as day/month/year, for example 05/03/2024.
                                columns.AddComponentParameter(101, "FormatString", "{0:dd/MM/yyyy}");
                                columns.AddComponentParameter(102, "Width", "120px");
                                columns.CloseComponent();

                                columns.OpenComponent<RadzenDataGridColumn<HojaRutaDto>>(103);
                                columns.AddComponentParameter(104, "Property", "Pv");
                                columns.AddComponentParameter(105, "Title", L.T("hojasRuta.puntoVenta"));
                                columns.AddComponentParameter(106, "Width", "100px");
                                columns.CloseComponent();

                                columns.OpenComponent<RadzenDataGridColumn<HojaRutaDto>>(107);
                                columns.AddComponentParameter(108, "Property", "Numero");
                                columns.AddComponentParameter(109, "Title", L.T("hojasRuta.numero"));
                                columns.AddComponentParameter(110, "Width", "100px");
                                columns.CloseComponent();

                                columns.OpenComponent<RadzenDataGridColumn<HojaRutaDto>>(111);
                                columns.AddComponentParameter(112, "Property", "Observacion");
                                columns.AddComponentParameter(113, "Title", L.T("hojasRuta.observacion"));
                                columns.CloseComponent();

                                // This actions column has no Property, so filtering and sorting
                                // are turned off for it.
                                columns.OpenComponent<RadzenDataGridColumn<HojaRutaDto>>(114);
                                columns.AddComponentParameter(115, "Filterable", false);
                                columns.AddComponentParameter(116, "Sortable", false);
                                columns.AddComponentParameter(117, "Width", "90px");
                                columns.AddComponentParameter(118, "TextAlign", TextAlign.Center);
                                // RenderFragment<HojaRutaDto> runs once per row, and each button
                                // lambda below captures that row's hojaRutaItem rather than the
                                // selected row.
                                columns.AddAttribute(119, "Template", (RenderFragment<HojaRutaDto>)(hojaRutaItem => actions =>
                                {
                                    actions.OpenComponent<RadzenStack>(120);
                                    actions.AddComponentParameter(121, "Orientation", Orientation.Horizontal);
                                    actions.AddComponentParameter(122, "Gap", "2px");
                                    actions.AddAttribute(123, "ChildContent", (RenderFragment)(buttons =>
                                    {
                                        buttons.OpenComponent<RadzenButton>(124);
                                        buttons.AddComponentParameter(125, "Size", ButtonSize.ExtraSmall);
                                        buttons.AddComponentParameter(126, "Shade", Shade.Lighter);
                                        buttons.AddComponentParameter(127, "Variant", Variant.Text);
                                        // Editing navigates straight away and does not depend on
                                        // selectedHojaRuta.
                                        buttons.AddComponentParameter(128, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => EditarClick(hojaRutaItem)));
                                        // The stop-propagation attribute is aimed at keeping the
                                        // button's click from also reaching the row underneath.
                                        buttons.AddEventStopPropagationAttribute(129, "onclick", true);
                                        buttons.AddComponentParameter(130, "Icon", "edit");
                                        buttons.AddComponentParameter(131, "Style", "border-radius: 10px");
                                        buttons.CloseComponent();

                                        buttons.OpenComponent<RadzenButton>(132);
                                        buttons.AddComponentParameter(133, "Size", ButtonSize.ExtraSmall);
                                        buttons.AddComponentParameter(134, "ButtonStyle", ButtonStyle.Danger);
                                        buttons.AddComponentParameter(135, "Shade", Shade.Lighter);
                                        buttons.AddComponentParameter(136, "Variant", Variant.Flat);
                                        // The delete handler receives the row item directly, so a
                                        // row can be deleted without first being selected.
                                        buttons.AddComponentParameter(137, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => GridDeleteButtonClick(args, hojaRutaItem)));
                                        buttons.AddEventStopPropagationAttribute(138, "onclick", true);
                                        buttons.AddComponentParameter(139, "Icon", "delete");
                                        buttons.AddComponentParameter(140, "Style", "border-radius: 10px");
                                        buttons.CloseComponent();
                                    }));
                                    actions.CloseComponent();
                                }));
                                columns.CloseComponent();
                            }));
                            // Assigns grid0 when the grid instance is created. It sits after all
                            // of the grid's parameters and before CloseComponent, inside the
                            // grid's own open/close pair.
                            card.AddComponentReferenceCapture(141, value => grid0 = (RadzenDataGrid<HojaRutaDto>)value);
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
        /// Localization is awaited before LoadData, so an error notification raised while loading
        /// can use the translated texts.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await L.InitializeAsync();
            await LoadData();
        }

        /// <summary>
        /// Sets isLoading, fetches the full list, and stores an empty list when the service returns
        /// null. On an exception the previous list stays in place and an error toast is shown. The
        /// finally block always clears isLoading. LoadData does not call StateHasChanged itself, so
        /// the redraw comes from the lifecycle or from the event callback that called it.
        /// </summary>
        private async Task LoadData()
        {
            try
            {
                isLoading = true;
                // The relative path api/hojasruta is resolved by IDataService. The same base path
                // with /{Id} appended is used for deletion.
                var result = await DataService.GetAsync<List<HojaRutaDto>>("api/hojasruta");
                hojasRuta = result ?? new List<HojaRutaDto>();
            }
            catch (Exception)
            {
                // This only reports the failure. The exception is not rethrown, so callers such as
                // the delete handler carry on as though the reload had finished.
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("common.error"),
                    Detail = L.T("hojasRuta.errorCargar")
                });
            }
            finally
            {
                // Runs on success and on failure alike, so the grid never stays stuck in its
                // loading state.
                isLoading = false;
            }
        }

        void AddButtonClick(Microsoft.AspNetCore.Components.Web.MouseEventArgs args)
        {
            // Adding a new route sheet is done on a separate page, and this page keeps no state
            // for it.
            NavigationManager.NavigateTo($"/add-hoja-ruta");
        }

        void RowSelect(HojaRutaDto? args)
        {
            // A null argument clears the selection, which disables the selection-dependent toolbar
            // buttons on the next render.
            selectedHojaRuta = args;
        }

        void EditarClick(HojaRutaDto item)
        {
            // The item's Id becomes part of the edit route. For example, Id 15 leads to
            // /edit-hoja-ruta/15.
            NavigationManager.NavigateTo($"/edit-hoja-ruta/{item.Id}");
        }

        /// <summary>
        /// Opens the route sheet report for the selected row in a new tab. For example, Id 42 gives
        /// /reporte.html?nombre=hoja_ruta&amp;id=42. The null check repeats the button's Disabled
        /// condition.
        /// </summary>
        async Task ImprimirClick(Microsoft.AspNetCore.Components.Web.MouseEventArgs args)
        {
            if (selectedHojaRuta != null)
            {
                var url = $"/reporte.html?nombre=hoja_ruta&id={selectedHojaRuta.Id}";
                await JSRuntime.InvokeVoidAsync("open", url, "_blank");
            }
        }

        /// <summary>
        /// Same as ImprimirClick, but with nombre=hoja_carga. For example, Id 42 gives
        /// /reporte.html?nombre=hoja_carga&amp;id=42.
        /// </summary>
        async Task ImprimirHojaCargaClick(Microsoft.AspNetCore.Components.Web.MouseEventArgs args)
        {
            if (selectedHojaRuta != null)
            {
                var url = $"/reporte.html?nombre=hoja_carga&id={selectedHojaRuta.Id}";
                await JSRuntime.InvokeVoidAsync("open", url, "_blank");
            }
        }

        void VerMapaClick(Microsoft.AspNetCore.Components.Web.MouseEventArgs args)
        {
            if (selectedHojaRuta != null)
            {
                // Unlike the reports, the map opens inside the app through NavigationManager, in
                // the same tab, at /mapa-hoja-ruta/{Id}.
                NavigationManager.NavigateTo($"/mapa-hoja-ruta/{selectedHojaRuta.Id}");
            }
        }

        /// <summary>
        /// Asks for confirmation, then deletes through the API, reloads the list, refreshes the
        /// grid and reports success. Every step runs in order inside one try.
        /// </summary>
        async Task GridDeleteButtonClick(Microsoft.AspNetCore.Components.Web.MouseEventArgs args, HojaRutaDto hojaRutaItem)
        {
            try
            {
                var confirmed = await DialogService.Confirm(
                    L.T("hojasRuta.confirmarEliminar"),
                    L.T("hojasRuta.eliminar"),
                    new ConfirmOptions { OkButtonText = L.T("common.ok"), CancelButtonText = L.T("common.cancelar") });

                // Confirm returns bool?, which can be null when the dialog is closed without
                // picking either button. Only an explicit true goes ahead.
                if (confirmed == true)
                {
                    // The delete must finish before LoadData, or the reloaded list could still
                    // contain the removed row.
                    await DataService.DeleteAsync($"api/hojasruta/{hojaRutaItem.Id}");
                    await LoadData();
                    if (grid0 != null)
                    {
                        // Reload makes the grid re-read its Data and reapply its paging, sorting
                        // and filters after the list reference has changed.
                        await grid0.Reload();
                    }
                    // Shown only after the delete, the list reload and the grid refresh have all
                    // completed without throwing. A failure inside LoadData is caught there,
                    // though, so this message can follow that error toast.
                    NotificationService.Notify(new NotificationMessage
                    {
                        Severity = NotificationSeverity.Success,
                        Summary = L.T("common.exito"),
                        Detail = L.T("hojasRuta.eliminadaExito")
                    });
                }
            }
            catch (Exception)
            {
                // Catches exceptions thrown by the dialog, the delete call or the grid reload.
                // LoadData handles its own errors, so a failed reload shows the load message
                // instead of this one.
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("common.error"),
                    Detail = L.T("hojasRuta.errorEliminar")
                });
            }
        }
    }
}
