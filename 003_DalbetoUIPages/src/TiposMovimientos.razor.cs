/*
 * Shows a localized, filterable, pageable and sortable Radzen data grid of movement types at
 * /tipos-movimientos, with a delete button per row, and builds its markup by hand in
 * BuildRenderTree. OnInitializedAsync first awaits localization, then checks a permission and
 * redirects if it is missing; otherwise LoadData fetches the list from the API into
 * tiposMovimientos. The render tree reads tiposMovimientos and isLoading, so whatever LoadData
 * leaves in them appears on the next render. A delete click asks for confirmation, sends a DELETE
 * request, reloads the list, and refreshes the grid through the grid0 reference captured during
 * rendering. Load and delete failures become error notifications instead of propagating.
 */
using Dalbeto.Shared.Models.DTOs;
using Radzen;
using Radzen.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages;

/// <summary>
/// The Route attribute makes this class a routable page even though it has no .razor markup of its
/// own.
/// </summary>
[Route("/tipos-movimientos")]
public class TiposMovimientos : ComponentBase
{
    [Inject]
    private IGlobalStateService GlobalState { get; set; } = default!;

    /// <summary>
    /// Every visible text comes from L.T, and OnInitializedAsync awaits L.InitializeAsync before it
    /// checks permissions or loads data.
    /// </summary>
    [Inject]
    private ILocalizationService L { get; set; } = default!;

    [Inject]
    private NotificationService NotificationService { get; set; } = default!;

    [Inject]
    private DialogService DialogService { get; set; } = default!;

    [Inject]
    private NavigationManager NavigationManager { get; set; } = default!;

    [Inject]
    private IDataService DataService { get; set; } = default!;

    /// <summary>
    /// Starts as an empty list so the grid has data before the first load finishes. LoadData
    /// replaces the reference rather than changing it in place, and the grid picks up the new list
    /// when the component renders again.
    /// </summary>
    private List<TipoMovimientoDto> tiposMovimientos = new List<TipoMovimientoDto>();
    /// <summary>
    /// Stays null until the first render runs the reference capture for the grid, so the delete
    /// handler checks it before calling Reload.
    /// </summary>
    private RadzenDataGrid<TipoMovimientoDto> grid0;
    /// <summary>
    /// Starts true so the first render, which happens before LoadData completes, shows the grid's
    /// loading indicator. LoadData resets it in its finally block, so a failed load never leaves
    /// the grid spinning.
    /// </summary>
    private bool isLoading = true;

    /// <summary>
    /// Each sequence number is a fixed literal that Blazor's diffing uses to match frames between
    /// renders. They must stay unique and must not be computed at run time, or updates may be
    /// applied to the wrong elements.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // PageTitle sets the browser document title from the same localized key used for the
        // visible heading.
        builder.OpenComponent<Microsoft.AspNetCore.Components.Web.PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder =>
        {
            titleBuilder.AddContent(2, L.T("tiposMovimientos.titulo"));
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n");

        builder.OpenComponent<RadzenStack>(4);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(stackBuilder =>
        {
            stackBuilder.OpenComponent<RadzenRow>(6);
            stackBuilder.AddComponentParameter(7, "AlignItems", AlignItems.Center);
            stackBuilder.AddAttribute(8, "ChildContent", (RenderFragment)(headerRowBuilder =>
            {
                // At Size 12 and SizeMD 6, the two header columns stack on small screens and sit
                // side by side from the MD breakpoint up.
                headerRowBuilder.OpenComponent<RadzenColumn>(9);
                headerRowBuilder.AddComponentParameter(10, "Size", (int?)12);
                headerRowBuilder.AddComponentParameter(11, "SizeMD", (int?)6);
                headerRowBuilder.AddAttribute(12, "ChildContent", (RenderFragment)(titleColumnBuilder =>
                {
                    titleColumnBuilder.OpenComponent<RadzenText>(13);
                    titleColumnBuilder.AddComponentParameter(14, "Text", L.T("tiposMovimientos.titulo"));
                    titleColumnBuilder.AddComponentParameter(15, "TextStyle", TextStyle.H3);
                    titleColumnBuilder.AddComponentParameter(16, "TagName", TagName.H1);
                    titleColumnBuilder.AddComponentParameter(17, "style", "margin: 0");
                    titleColumnBuilder.CloseComponent();
                }));
                headerRowBuilder.CloseComponent();
                headerRowBuilder.AddMarkupContent(18, "\r\n        ");
                // This second header column is given no ChildContent, so it renders empty and only
                // takes up layout space.
                headerRowBuilder.OpenComponent<RadzenColumn>(19);
                headerRowBuilder.AddComponentParameter(20, "Size", (int?)12);
                headerRowBuilder.AddComponentParameter(21, "SizeMD", (int?)6);
                headerRowBuilder.CloseComponent();
            }));
            stackBuilder.CloseComponent();
            stackBuilder.AddMarkupContent(22, "\r\n    ");

            stackBuilder.OpenComponent<RadzenRow>(23);
            stackBuilder.AddAttribute(24, "ChildContent", (RenderFragment)(gridRowBuilder =>
            {
                gridRowBuilder.OpenComponent<RadzenColumn>(25);
                gridRowBuilder.AddComponentParameter(26, "SizeMD", (int?)12);
                gridRowBuilder.AddAttribute(27, "ChildContent", (RenderFragment)(columnBuilder =>
                {
                    columnBuilder.OpenComponent<RadzenCard>(28);
                    columnBuilder.AddComponentParameter(29, "style", "height: 100%");
                    columnBuilder.AddAttribute(30, "ChildContent", (RenderFragment)(cardBuilder =>
                    {
                        cardBuilder.OpenComponent<RadzenDataGrid<TipoMovimientoDto>>(31);
                        cardBuilder.AddComponentParameter(32, "ColumnWidth", "200px");
                        cardBuilder.AddComponentParameter(33, "AllowFiltering", true);
                        cardBuilder.AddComponentParameter(34, "FilterMode", FilterMode.SimpleWithMenu);
                        cardBuilder.AddComponentParameter(35, "AllowPaging", true);
                        cardBuilder.AddComponentParameter(36, "AllowSorting", true);
                        cardBuilder.AddComponentParameter(37, "ShowPagingSummary", true);
                        // These are the page sizes offered in the pager dropdown. The PageSizeText
                        // and PagingSummaryFormat below are localized strings handed to the grid
                        // as they are.
                        cardBuilder.AddComponentParameter(38, "PageSizeOptions", (IEnumerable<int>)new int[] { 5, 10, 20, 30 });
                        // Passes whichever list instance tiposMovimientos holds at render time.
                        // After LoadData swaps in a new list, the next render passes the new one.
                        cardBuilder.AddComponentParameter(39, "Data", (IEnumerable<TipoMovimientoDto>)tiposMovimientos);
                        cardBuilder.AddComponentParameter(40, "PageSizeText", L.T("grid.itemsPorPagina"));
                        cardBuilder.AddComponentParameter(41, "PagingSummaryFormat", L.T("grid.paginaSummary"));
                        cardBuilder.AddComponentParameter(42, "AllowVirtualization", true);
                        cardBuilder.AddComponentParameter(43, "EmptyText", L.T("grid.sinRegistros"));
                        // isLoading is read at render time, so the indicator changes only when the
                        // component re-renders after LoadData updates the flag.
                        cardBuilder.AddComponentParameter(44, "IsLoading", isLoading);
                        // All the filter operator and button labels below come from the shared
                        // grid.* localization keys, so the filter menu follows the active
                        // language.
                        cardBuilder.AddComponentParameter(45, "OrOperatorText", L.T("grid.o"));
                        cardBuilder.AddComponentParameter(46, "AndOperatorText", L.T("grid.y"));
                        cardBuilder.AddComponentParameter(47, "ContainsText", L.T("grid.contiene"));
                        cardBuilder.AddComponentParameter(48, "EqualsText", L.T("grid.igual"));
                        cardBuilder.AddComponentParameter(49, "NotEqualsText", L.T("grid.noEsIgual"));
                        cardBuilder.AddComponentParameter(50, "StartsWithText", L.T("grid.comienzaCon"));
                        cardBuilder.AddComponentParameter(51, "EndsWithText", L.T("grid.terminaCon"));
                        cardBuilder.AddComponentParameter(52, "DoesNotContainText", L.T("grid.noContiene"));
                        cardBuilder.AddComponentParameter(53, "IsNullText", L.T("grid.nulo"));
                        cardBuilder.AddComponentParameter(54, "IsNotNullText", L.T("grid.noEsNulo"));
                        cardBuilder.AddComponentParameter(55, "IsEmptyText", L.T("grid.estaVacio"));
                        cardBuilder.AddComponentParameter(56, "IsNotEmptyText", L.T("grid.noEstaVacio"));
                        cardBuilder.AddComponentParameter(57, "ClearFilterText", L.T("grid.limpiar"));
                        cardBuilder.AddComponentParameter(58, "ApplyFilterText", L.T("grid.aplicar"));
                        cardBuilder.AddComponentParameter(59, "FilterText", L.T("grid.filtro"));
                        cardBuilder.AddComponentParameter(60, "LessThanText", L.T("grid.menorA"));
                        cardBuilder.AddComponentParameter(61, "LessThanOrEqualsText", L.T("grid.menorOIgual"));
                        cardBuilder.AddComponentParameter(62, "GreaterThanText", L.T("grid.mayorA"));
                        cardBuilder.AddComponentParameter(63, "GreaterThanOrEqualsText", L.T("grid.mayorOIgual"));
                        // Each Property value is a string and must match a property name on
                        // TipoMovimientoDto, because the grid resolves it by name for display,
                        // sorting and filtering.
                        cardBuilder.AddAttribute(64, "Columns", (RenderFragment)(columnsBuilder =>
                        {
                            columnsBuilder.OpenComponent<RadzenDataGridColumn<TipoMovimientoDto>>(65);
                            columnsBuilder.AddComponentParameter(66, "Property", "TipoMov");
                            columnsBuilder.AddComponentParameter(67, "Title", L.T("tiposMovimientos.tipoMov"));
                            // Only this column and the delete column set a Width; the others use
                            // the grid's ColumnWidth of 200px.
                            columnsBuilder.AddComponentParameter(68, "Width", "100px");
                            columnsBuilder.CloseComponent();
                            columnsBuilder.AddMarkupContent(69, "\r\n                        ");

                            columnsBuilder.OpenComponent<RadzenDataGridColumn<TipoMovimientoDto>>(70);
                            columnsBuilder.AddComponentParameter(71, "Property", "Nombre");
                            columnsBuilder.AddComponentParameter(72, "Title", L.T("formularios.nombre"));
                            columnsBuilder.CloseComponent();
                            columnsBuilder.AddMarkupContent(73, "\r\n                        ");

                            columnsBuilder.OpenComponent<RadzenDataGridColumn<TipoMovimientoDto>>(74);
                            columnsBuilder.AddComponentParameter(75, "Property", "Modelo");
                            columnsBuilder.AddComponentParameter(76, "Title", L.T("tiposMovimientos.modelo"));
                            columnsBuilder.CloseComponent();
                            columnsBuilder.AddMarkupContent(77, "\r\n                        ");

                            columnsBuilder.OpenComponent<RadzenDataGridColumn<TipoMovimientoDto>>(78);
                            columnsBuilder.AddComponentParameter(79, "Property", "TipoComprobante");
                            columnsBuilder.AddComponentParameter(80, "Title", L.T("tiposMovimientos.tipoComprobante"));
                            columnsBuilder.CloseComponent();
                            columnsBuilder.AddMarkupContent(81, "\r\n                        ");

                            columnsBuilder.OpenComponent<RadzenDataGridColumn<TipoMovimientoDto>>(82);
                            columnsBuilder.AddComponentParameter(83, "Property", "LetraComprobante");
                            columnsBuilder.AddComponentParameter(84, "Title", L.T("tiposMovimientos.letraComprobante"));
                            columnsBuilder.CloseComponent();
                            columnsBuilder.AddMarkupContent(85, "\r\n                        ");

                            columnsBuilder.OpenComponent<RadzenDataGridColumn<TipoMovimientoDto>>(86);
                            columnsBuilder.AddComponentParameter(87, "Property", "MueveCaja");
                            columnsBuilder.AddComponentParameter(88, "Title", L.T("tiposMovimientos.mueveCaja"));
                            columnsBuilder.CloseComponent();
                            columnsBuilder.AddMarkupContent(89, "\r\n                        ");

                            columnsBuilder.OpenComponent<RadzenDataGridColumn<TipoMovimientoDto>>(90);
                            columnsBuilder.AddComponentParameter(91, "Property", "MueveStock");
                            columnsBuilder.AddComponentParameter(92, "Title", L.T("tiposMovimientos.mueveStock"));
                            columnsBuilder.CloseComponent();
                            columnsBuilder.AddMarkupContent(93, "\r\n                        ");

                            columnsBuilder.OpenComponent<RadzenDataGridColumn<TipoMovimientoDto>>(94);
                            columnsBuilder.AddComponentParameter(95, "Property", "Resta");
                            columnsBuilder.AddComponentParameter(96, "Title", L.T("tiposMovimientos.resta"));
                            columnsBuilder.CloseComponent();

                            // The delete column is added only when GlobalState says the app is not
                            // running on the MAUI platform, so on MAUI this page offers no delete
                            // action.
                            if (!GlobalState.IsMauiPlatform)
                            {
                                columnsBuilder.OpenComponent<RadzenDataGridColumn<TipoMovimientoDto>>(97);
                                columnsBuilder.AddComponentParameter(98, "Filterable", false);
                                columnsBuilder.AddComponentParameter(99, "Sortable", false);
                                columnsBuilder.AddComponentParameter(100, "Width", "70px");
                                columnsBuilder.AddComponentParameter(101, "TextAlign", TextAlign.Center);
                                // The template runs once per row, and the lambda captures
                                // tipoItem, so each button deletes the record shown in its own
                                // row.
                                columnsBuilder.AddAttribute(102, "Template", (RenderFragment<TipoMovimientoDto>)(tipoItem => itemBuilder =>
                                {
                                    itemBuilder.OpenComponent<RadzenButton>(103);
                                    itemBuilder.AddComponentParameter(104, "ButtonStyle", ButtonStyle.Danger);
                                    itemBuilder.AddComponentParameter(105, "Icon", "delete");
                                    itemBuilder.AddComponentParameter(106, "Size", ButtonSize.Medium);
                                    itemBuilder.AddComponentParameter(107, "Shade", Shade.Lighter);
                                    itemBuilder.AddComponentParameter(108, "Variant", Variant.Flat);
                                    // Creating the callback with this as receiver makes Blazor
                                    // re-render this component after GridDeleteButtonClick
                                    // completes, so the reloaded list and the cleared loading flag
                                    // appear.
                                    itemBuilder.AddComponentParameter(109, "Click",
                                        EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, args => GridDeleteButtonClick(args, tipoItem)));
                                    // Stops the click from bubbling from the button to the grid
                                    // row underneath.
                                    Microsoft.AspNetCore.Components.Web.WebRenderTreeBuilderExtensions.AddEventStopPropagationAttribute(itemBuilder, 110, "onclick", true);
                                    itemBuilder.CloseComponent();
                                }));
                                columnsBuilder.CloseComponent();
                            }
                        }));
                        // Stores the rendered grid instance so the delete handler can call Reload
                        // on it.
                        cardBuilder.AddComponentReferenceCapture(111, value => grid0 = (RadzenDataGrid<TipoMovimientoDto>)value);
                        cardBuilder.CloseComponent();
                    }));
                    columnBuilder.CloseComponent();
                }));
                gridRowBuilder.CloseComponent();
            }));
            stackBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The order matters: localization must be ready before the permission check and before any
    /// error notification uses L.T, and the data load happens only after access is allowed.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await L.InitializeAsync();

        // The permission is matched by this exact name. Without it the user is redirected, and the
        // return skips the API call completely.
        if (!GlobalState.TienePermiso("Modificacion de Tipos de Movimientos"))
        {
            // The arguments are forceLoad false, for in-app navigation without a full page reload,
            // and replace false, which adds a new history entry.
            NavigationManager.NavigateTo("/no-autorizado", false, false);
            return;
        }

        await LoadData();
    }

    private async Task LoadData()
    {
        try
        {
            isLoading = true;
            // A null response is replaced with an empty list, so the grid shows its EmptyText
            // instead of failing on null data.
            var listado = await DataService.GetAsync<List<TipoMovimientoDto>>("api/tiposmovimientos");
            tiposMovimientos = listado ?? new List<TipoMovimientoDto>();
        }
        catch (Exception)
        {
            // On failure tiposMovimientos keeps its previous contents, empty on the first load.
            // The exception is not rethrown and only appears as a notification.
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("tiposMovimientos.errorCargar")
            });
        }
        finally
        {
            // The flag is cleared on both success and failure, so the grid leaves its loading
            // state either way.
            isLoading = false;
        }
    }

    private async Task GridDeleteButtonClick(Microsoft.AspNetCore.Components.Web.MouseEventArgs args, TipoMovimientoDto tipo)
    {
        try
        {
            // Confirm returns a nullable bool. Closing the dialog without choosing gives null,
            // which the result == true test treats the same as cancel.
            var result = await DialogService.Confirm(
                L.T("tiposMovimientos.confirmarEliminar"),
                L.T("tiposMovimientos.eliminarRegistro"),
                new ConfirmOptions { CancelButtonText = L.T("common.cancelar"), OkButtonText = L.T("common.ok") });

            if (result == true)
            {
                // The record is addressed by its Id in the URL. Nothing is removed locally; the
                // grid changes only through the reload that follows.
                await DataService.DeleteAsync($"api/tiposmovimientos/{tipo.Id}");
                // The list is fetched again from the server after the delete, so the grid shows
                // the server's view of the data. LoadData reports its own failures, so a failed
                // reload shows the load error, not the delete error.
                await LoadData();
                if (grid0 != null)
                {
                    // Reload makes the grid re-evaluate its paging, sorting and filtering against
                    // the list that LoadData has just replaced.
                    await grid0.Reload();
                }
            }
        }
        catch (Exception)
        {
            // Reached when the confirm dialog, the DELETE request or the grid reload throws.
            // Because the list is reloaded only after a successful delete, a failed delete leaves
            // the grid showing the old rows.
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("tiposMovimientos.errorEliminar")
            });
        }
    }
}
