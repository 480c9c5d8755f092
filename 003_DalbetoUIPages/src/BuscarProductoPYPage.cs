/*
 * Renders a page that lists products from the "api/pedidosya/products" endpoint, with paging, and
 * lets the user either link a listed product to an existing article, copy its data onto that
 * article, or create a new article from it. The route decides the mode: with no ArticuloId only
 * creation is offered, otherwise linking and copying target that article. On start the first page
 * loads with no search text. Search and load-more requests then update shared fields (items,
 * totalItems, currentOffset, lastQuery, loading flags, errorMessage), and each change is followed
 * by StateHasChanged so the render methods pick it up. Successful actions navigate to the article
 * edit page.
 */
using System.Linq.Expressions;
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
/// Both routes bind here, so the page opens either with no ArticuloId (import mode) or with one
/// taken from the path (link/copy mode).
/// </summary>
[Route("/buscar-producto-py")]
[Route("/buscar-producto-py/{ArticuloId}")]
public class BuscarProductoPYPage : ComponentBase
{
    /// <summary>
    /// Article that link and copy requests target; null or empty switches the page into import mode
    /// through esNuevo.
    /// </summary>
    [Parameter]
    public string? ArticuloId { get; set; }
    /// <summary>
    /// Filled from the "variacion" query string value; when present, successful actions return to
    /// this parent article's edit page instead of the article's own page.
    /// </summary>
    [SupplyParameterFromQuery(Name = "variacion")]
    public string? ArticuloPadreId { get; set; }

    /// <summary>
    /// True only when a parent id arrived in the query string; it picks the navigation target after
    /// linking or copying.
    /// </summary>
    private bool esVariacion => !string.IsNullOrEmpty(ArticuloPadreId);
    /// <summary>
    /// True when the route carried no article id; it hides the select button, changes the heading
    /// text and makes the copy button create a new article.
    /// </summary>
    private bool esNuevo => string.IsNullOrEmpty(ArticuloId);

    [Inject] private ILocalizationService L { get; set; } = default!;
    [Inject] private IGlobalStateService GlobalState { get; set; } = default!;
    [Inject] private NotificationService NotificationService { get; set; } = default!;
    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
    [Inject] private NavigationManager NavigationManager { get; set; } = default!;
    [Inject] private IDataService DataService { get; set; } = default!;

    private string searchQuery = "";
    /// <summary>
    /// Search text of the last executed load, kept apart from searchQuery so that "load more" keeps
    /// paging the same search even if the box has been edited since.
    /// </summary>
    private string? lastQuery;
    private bool isLoading = false;
    private bool isLoadingMore = false;
    /// <summary>
    /// Set only after a successful load, so the "no products" alert is not shown before anything
    /// has been fetched.
    /// </summary>
    private bool searchPerformed = false;
    /// <summary>
    /// Non-null shows an alert in place of the results; it is cleared at the start of every fresh
    /// load.
    /// </summary>
    private string? errorMessage = null;

    /// <summary>
    /// Rows shown in the grid; a fresh load replaces it and each "load more" appends to it.
    /// </summary>
    private List<PedidosYaItemDto> items = new();
    /// <summary>
    /// Total count reported by the server, compared with items.Count to decide whether more pages
    /// exist.
    /// </summary>
    private int totalItems = 0;
    /// <summary>
    /// Offset sent with the next request; reset to 0 by a fresh load and advanced by PageSize on
    /// each "load more".
    /// </summary>
    private int currentOffset = 0;
    private const int PageSize = 20;

    /// <summary>
    /// Builds the markup in code: the page title, then a stack holding the header, the search card
    /// and the results, in that order. Sequence numbers are fixed literals so Blazor's diffing can
    /// match each frame between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, L.T("buscarProductoPage.tituloPY"))));
        builder.CloseComponent();

        builder.OpenComponent<RadzenStack>(4);
        builder.AddComponentParameter(5, "Gap", "1rem");
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(stack =>
        {
            RenderEncabezado(stack);
            RenderBuscador(stack);
            RenderResultados(stack);
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Header row with the logo and heading on the left and a back button on the right.
    /// </summary>
    private void RenderEncabezado(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenRow>(7);
        builder.AddComponentParameter(8, "AlignItems", AlignItems.Center);
        builder.AddComponentParameter(9, "JustifyContent", JustifyContent.SpaceBetween);
        builder.AddAttribute(10, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenComponent<RadzenColumn>(11);
            row.AddAttribute(12, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<RadzenStack>(13);
                column.AddComponentParameter(14, "Orientation", Orientation.Horizontal);
                column.AddComponentParameter(15, "AlignItems", AlignItems.Center);
                column.AddComponentParameter(16, "Gap", "0.5rem");
                column.AddAttribute(17, "ChildContent", (RenderFragment)(titleStack =>
                {
                    titleStack.OpenComponent<RadzenImage>(18);
                    titleStack.AddComponentParameter(19, "Path", "images/pedidosya-logo.png");
                    titleStack.AddComponentParameter(20, "Style", "height: 24px");
                    // Inline script that hides the logo if the image fails to load, so a missing
                    // file leaves no broken-image icon.
                    titleStack.AddComponentParameter(21, "onerror", "this.style.display='none'");
                    titleStack.CloseComponent();

                    titleStack.OpenComponent<RadzenText>(23);
                    // The heading reads "import" in import mode and the regular title when an
                    // article id was supplied.
                    titleStack.AddComponentParameter(24, "Text", esNuevo ? L.T("buscarProductoPage.importarPY") : L.T("buscarProductoPage.tituloPY"));
                    titleStack.AddComponentParameter(25, "TextStyle", TextStyle.H5);
                    titleStack.AddComponentParameter(26, "Style", "margin: 0");
                    titleStack.CloseComponent();
                }));
                column.CloseComponent();
            }));
            row.CloseComponent();

            row.OpenComponent<RadzenColumn>(28);
            row.AddComponentParameter(29, "Style", "text-align: right");
            row.AddAttribute(30, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<RadzenButton>(31);
                column.AddComponentParameter(32, "Text", L.T("buscarProductoPage.volver"));
                column.AddComponentParameter(33, "Icon", "arrow_back");
                column.AddComponentParameter(34, "ButtonStyle", ButtonStyle.Light);
                column.AddComponentParameter(35, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, VolverClick));
                column.CloseComponent();
            }));
            row.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Search card: a text box taking ten of twelve columns and a search button taking two.
    /// </summary>
    private void RenderBuscador(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenCard>(37);
        builder.AddAttribute(38, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<RadzenRow>(39);
            card.AddComponentParameter(40, "AlignItems", AlignItems.Center);
            card.AddComponentParameter(41, "Gap", "0.5rem");
            card.AddAttribute(42, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenColumn>(43);
                row.AddComponentParameter(44, "Size", 10);
                row.AddAttribute(45, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenTextBox>(46);
                    column.AddComponentParameter(47, "Placeholder", L.T("buscarProductoPage.placeholder"));
                    column.AddComponentParameter(48, "Style", "width: 100%");
                    // Enter in the box starts a search through OnSearchKeyDown, as an alternative
                    // to the button.
                    column.AddComponentParameter(49, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnSearchKeyDown));
                    column.AddComponentParameter(50, "Value", searchQuery);
                    // Value, ValueChanged and ValueExpression together form a two-way binding of
                    // the box to searchQuery.
                    column.AddComponentParameter(51, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => searchQuery = value));
                    column.AddComponentParameter(52, "ValueExpression", (Expression<Func<string>>)(() => searchQuery));
                    // Immediate updates searchQuery on every keystroke, so the Enter handler reads
                    // the text just typed rather than a stale value.
                    column.AddComponentParameter(53, "Immediate", true);
                    column.CloseComponent();
                }));
                row.CloseComponent();

                row.OpenComponent<RadzenColumn>(54);
                row.AddComponentParameter(55, "Size", 2);
                row.AddAttribute(56, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenButton>(57);
                    column.AddComponentParameter(58, "Icon", "search");
                    column.AddComponentParameter(59, "Text", L.T("buscarProductoPage.buscar"));
                    column.AddComponentParameter(60, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, BuscarClick));
                    // The button shows its busy state while a fresh load runs.
                    column.AddComponentParameter(61, "IsBusy", isLoading);
                    column.AddComponentParameter(62, "Style", "width: 100%");
                    column.CloseComponent();
                }));
                row.CloseComponent();
            }));
            card.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Shows exactly one state, checked in priority order: spinner while loading, then the error
    /// alert, then the grid, then the "no products" alert if a search ran; with none of these it
    /// renders nothing.
    /// </summary>
    private void RenderResultados(RenderTreeBuilder builder)
    {
        if (isLoading)
        {
            builder.OpenComponent<RadzenStack>(63);
            builder.AddComponentParameter(64, "AlignItems", AlignItems.Center);
            builder.AddComponentParameter(65, "JustifyContent", JustifyContent.Center);
            builder.AddComponentParameter(66, "Style", "padding: 2rem");
            builder.AddAttribute(67, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<RadzenProgressBarCircular>(68);
                stack.AddComponentParameter(69, "ShowValue", false);
                stack.AddComponentParameter(70, "Mode", ProgressBarMode.Indeterminate);
                stack.AddComponentParameter(71, "Size", ProgressBarCircularSize.Medium);
                stack.CloseComponent();

                stack.OpenComponent<RadzenText>(73);
                stack.AddComponentParameter(74, "Text", L.T("buscarProductoPage.cargando"));
                stack.AddComponentParameter(75, "TextStyle", TextStyle.Caption);
                stack.CloseComponent();
            }));
            builder.CloseComponent();
        }
        else if (errorMessage != null)
        {
            builder.OpenComponent<RadzenAlert>(76);
            builder.AddComponentParameter(77, "AlertStyle", AlertStyle.Danger);
            builder.AddComponentParameter(78, "Variant", Variant.Flat);
            builder.AddComponentParameter(79, "Shade", Shade.Default);
            builder.AddAttribute(80, "ChildContent", (RenderFragment)(alert => alert.AddContent(81, errorMessage)));
            builder.CloseComponent();
        }
        else if (items != null && items.Count > 0)
        {
            // The count text formats totalItems from the server, not the number of loaded rows, so
            // 45 matches with 20 shown reads as 45.
            builder.OpenComponent<RadzenText>(82);
            builder.AddComponentParameter(83, "TextStyle", TextStyle.Caption);
            builder.AddAttribute(84, "ChildContent", (RenderFragment)(text =>
                text.AddContent(85, string.Format(L.T("buscarProductoPage.productosEncontrados"), totalItems))));
            builder.CloseComponent();

            // Single-row selection grid, sortable but not filterable; its columns come from
            // RenderColumnas.
            builder.OpenComponent<RadzenDataGrid<PedidosYaItemDto>>(86);
            builder.AddComponentParameter(87, "Data", (IEnumerable<PedidosYaItemDto>)items);
            builder.AddComponentParameter(88, "AllowSorting", true);
            builder.AddComponentParameter(89, "AllowFiltering", false);
            builder.AddComponentParameter(90, "Style", "min-height: 400px");
            builder.AddComponentParameter(91, "SelectionMode", DataGridSelectionMode.Single);
            builder.AddAttribute(92, "Columns", (RenderFragment)RenderColumnas);
            builder.CloseComponent();

            // "Load more" appears only while rows remain: with 45 total, it shows at 20 and 40
            // loaded rows and disappears once all 45 are in.
            if (totalItems > items.Count)
            {
                builder.OpenComponent<RadzenStack>(157);
                builder.AddComponentParameter(158, "Orientation", Orientation.Horizontal);
                builder.AddComponentParameter(159, "JustifyContent", JustifyContent.Center);
                builder.AddComponentParameter(160, "Gap", "0.5rem");
                builder.AddAttribute(161, "ChildContent", (RenderFragment)(stack =>
                {
                    stack.OpenComponent<RadzenButton>(162);
                    stack.AddComponentParameter(163, "Text", L.T("buscarProductoPage.cargarMas"));
                    stack.AddComponentParameter(164, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CargarMasClick));
                    stack.AddComponentParameter(165, "IsBusy", isLoadingMore);
                    stack.AddComponentParameter(166, "Variant", Variant.Text);
                    stack.CloseComponent();
                }));
                builder.CloseComponent();
            }
        }
        else if (searchPerformed)
        {
            // Reached when the last load succeeded but returned no rows.
            builder.OpenComponent<RadzenAlert>(167);
            builder.AddComponentParameter(168, "AlertStyle", AlertStyle.Info);
            builder.AddComponentParameter(169, "Variant", Variant.Flat);
            builder.AddComponentParameter(170, "Shade", Shade.Default);
            builder.AddAttribute(171, "ChildContent", (RenderFragment)(alert => alert.AddContent(172, L.T("buscarProductoPage.sinProductos"))));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Defines the grid columns in order: image, id, name, price, section, status and actions.
    /// </summary>
    private void RenderColumnas(RenderTreeBuilder columns)
    {
        columns.OpenComponent<RadzenDataGridColumn<PedidosYaItemDto>>(93);
        columns.AddComponentParameter(94, "Width", "90px");
        columns.AddComponentParameter(95, "Sortable", false);
        columns.AddComponentParameter(96, "Title", "");
        columns.AddComponentParameter(97, "TextAlign", TextAlign.Center);
        // The image cell stays empty when ImageUrl is null or empty.
        columns.AddAttribute(98, "Template", (RenderFragment<PedidosYaItemDto>)(item => cell =>
        {
            if (!string.IsNullOrEmpty(item.ImageUrl))
            {
                cell.OpenElement(99, "img");
                cell.AddAttribute(100, "src", item.ImageUrl);
                cell.AddAttribute(101, "style", "width: 60px; height: 60px; object-fit: contain; border-radius: 4px; display: block; margin: 0 auto");
                cell.CloseElement();
            }
        }));
        columns.CloseComponent();

        columns.OpenComponent<RadzenDataGridColumn<PedidosYaItemDto>>(103);
        // Property strings must match PedidosYaItemDto property names, since the grid resolves
        // them by name for display and sorting.
        columns.AddComponentParameter(104, "Property", "Id");
        columns.AddComponentParameter(105, "Title", L.T("buscarProductoPage.id"));
        columns.AddComponentParameter(106, "Width", "140px");
        columns.CloseComponent();

        columns.OpenComponent<RadzenDataGridColumn<PedidosYaItemDto>>(108);
        columns.AddComponentParameter(109, "Property", "Name");
        columns.AddComponentParameter(110, "Title", L.T("buscarProductoPage.nombre"));
        columns.CloseComponent();

        columns.OpenComponent<RadzenDataGridColumn<PedidosYaItemDto>>(112);
        columns.AddComponentParameter(113, "Property", "Price");
        columns.AddComponentParameter(114, "Title", L.T("buscarProductoPage.precio"));
        columns.AddComponentParameter(115, "Width", "120px");
        // Price is shown with two decimals after a "$ " prefix, for example 1234.5 as "$ 1,234.50"
        // under a culture using comma grouping.
        columns.AddComponentParameter(116, "FormatString", "$ {0:N2}");
        columns.CloseComponent();

        columns.OpenComponent<RadzenDataGridColumn<PedidosYaItemDto>>(118);
        columns.AddComponentParameter(119, "Property", "Section");
        columns.AddComponentParameter(120, "Title", L.T("buscarProductoPage.seccion"));
        columns.AddComponentParameter(121, "Width", "150px");
        columns.CloseComponent();

        columns.OpenComponent<RadzenDataGridColumn<PedidosYaItemDto>>(123);
        columns.AddComponentParameter(124, "Property", "Enabled");
        columns.AddComponentParameter(125, "Title", L.T("buscarProductoPage.estado"));
        columns.AddComponentParameter(126, "Width", "100px");
        columns.AddAttribute(127, "Template", (RenderFragment<PedidosYaItemDto>)(item => cell =>
        {
            // Enabled picks a success badge for active products and a warning badge for inactive
            // ones.
            if (item.Enabled)
            {
                cell.OpenComponent<RadzenBadge>(128);
                cell.AddComponentParameter(129, "BadgeStyle", BadgeStyle.Success);
                cell.AddComponentParameter(130, "Text", L.T("buscarProductoPage.activo"));
                cell.CloseComponent();
            }
            else
            {
                cell.OpenComponent<RadzenBadge>(131);
                cell.AddComponentParameter(132, "BadgeStyle", BadgeStyle.Warning);
                cell.AddComponentParameter(133, "Text", L.T("buscarProductoPage.inactivo"));
                cell.CloseComponent();
            }
        }));
        columns.CloseComponent();

        columns.OpenComponent<RadzenDataGridColumn<PedidosYaItemDto>>(135);
        columns.AddComponentParameter(136, "Width", "90px");
        columns.AddComponentParameter(137, "Sortable", false);
        columns.AddComponentParameter(138, "Title", "");
        columns.AddAttribute(139, "Template", (RenderFragment<PedidosYaItemDto>)(item => cell =>
        {
            cell.OpenComponent<RadzenStack>(140);
            cell.AddComponentParameter(141, "Orientation", Orientation.Horizontal);
            cell.AddComponentParameter(142, "Gap", "0.25rem");
            cell.AddAttribute(143, "ChildContent", (RenderFragment)(actions =>
            {
                // The select button needs an existing article to link to, so it appears only when
                // the route carried an article id.
                if (!esNuevo)
                {
                    actions.OpenComponent<RadzenButton>(144);
                    actions.AddComponentParameter(145, "Icon", "check");
                    actions.AddComponentParameter(146, "ButtonStyle", ButtonStyle.Primary);
                    actions.AddComponentParameter(147, "Size", ButtonSize.Small);
                    actions.AddComponentParameter(148, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => SeleccionarItem(item)));
                    actions.AddComponentParameter(149, "title", "Seleccionar");
                    actions.CloseComponent();
                }

                actions.OpenComponent<RadzenButton>(150);
                actions.AddComponentParameter(151, "Icon", "content_copy");
                actions.AddComponentParameter(152, "ButtonStyle", ButtonStyle.Primary);
                actions.AddComponentParameter(153, "Size", ButtonSize.Small);
                actions.AddComponentParameter(154, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => CopiarItem(item)));
                // Only the row whose Id equals itemCopiando shows a busy copy button while that
                // request runs.
                actions.AddComponentParameter(155, "IsBusy", itemCopiando == item.Id);
                actions.AddComponentParameter(156, "title", "Copiar a nuevo articulo");
                actions.CloseComponent();
            }));
            cell.CloseComponent();
        }));
        columns.CloseComponent();
    }

    /// <summary>
    /// The first load has no search text, so the page opens showing the first unfiltered page.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await L.InitializeAsync();
        await CargarItems();
    }

    /// <summary>
    /// Starts a fresh listing: resets paging, stores the query for later pages, clears current
    /// rows, and renders once so the spinner appears before the request. A null response or one
    /// with an Error string ends early with errorMessage set; the finally block still clears
    /// isLoading and re-renders.
    /// </summary>
    private async Task CargarItems(string? query = null)
    {
        try
        {
            isLoading = true;
            errorMessage = null;
            currentOffset = 0;
            lastQuery = query;
            items.Clear();
            StateHasChanged();

            // A blank or whitespace query omits the search parameter; other text is URL-escaped so
            // spaces and symbols survive the query string.
            var url = string.IsNullOrWhiteSpace(query)
                ? $"api/pedidosya/products?offset={currentOffset}&limit={PageSize}"
                : $"api/pedidosya/products?search={Uri.EscapeDataString(query)}&offset={currentOffset}&limit={PageSize}";

            var response = await DataService.GetAsync<PedidosYaSearchResultDto>(url);

            if (response == null)
            {
                errorMessage = L.T("buscarProductoPage.sinRespuesta");
                isLoading = false;
                return;
            }

            if (!string.IsNullOrEmpty(response.Error))
            {
                errorMessage = response.Error;
                isLoading = false;
                return;
            }

            // searchPerformed is set only on this success path, so failed loads never show the "no
            // products" alert.
            totalItems = response.Total;
            // A null Items list becomes an empty list, which makes the "no products" alert show
            // instead of the grid.
            items = response.Items ?? new();
            searchPerformed = true;
        }
        catch (Exception)
        {
            // Any exception becomes a generic localized error and the results area shows it as an
            // alert.
            errorMessage = L.T("buscarProductoPage.errorCargar");
        }
        finally
        {
            isLoading = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Searches with the current text box value, which also becomes lastQuery for paging.
    /// </summary>
    private async Task BuscarClick()
    {
        await CargarItems(searchQuery);
    }

    private async Task OnSearchKeyDown(KeyboardEventArgs args)
    {
        if (args.Key == "Enter")
            await CargarItems(searchQuery);
    }

    /// <summary>
    /// Fetches the next page for lastQuery and appends it to items; a fresh load is not triggered,
    /// so existing rows stay visible. For example, the first click requests offset 20 and the
    /// second offset 40, each with limit 20.
    /// </summary>
    private async Task CargarMasClick()
    {
        try
        {
            isLoadingMore = true;
            StateHasChanged();

            // The offset is advanced before the request so it names the page being fetched.
            currentOffset += PageSize;
            var url = string.IsNullOrWhiteSpace(lastQuery)
                ? $"api/pedidosya/products?offset={currentOffset}&limit={PageSize}"
                : $"api/pedidosya/products?search={Uri.EscapeDataString(lastQuery)}&offset={currentOffset}&limit={PageSize}";

            var response = await DataService.GetAsync<PedidosYaSearchResultDto>(url);

            // Rows are appended only when the response has an Items list; a null response adds
            // nothing and shows no message.
            if (response?.Items != null)
                items.AddRange(response.Items);
        }
        catch (Exception)
        {
            // Because the results block checks errorMessage before items, this error replaces the
            // grid with an alert until the next fresh load clears it.
            errorMessage = L.T("buscarProductoPage.errorCargarMas");
        }
        finally
        {
            // Cleared in finally so the button leaves its busy state whether or not the request
            // succeeded.
            isLoadingMore = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Links the chosen product to the route's article by posting its id to the article's
    /// "vincular-py" endpoint; reachable only when an article id exists, since the select button is
    /// hidden otherwise.
    /// </summary>
    private async Task SeleccionarItem(PedidosYaItemDto item)
    {
        try
        {
            var result = await DataService.PostAsync<ApiResponse>(
                $"api/articulos/{ArticuloId}/vincular-py", new { pedidosYaId = item.Id });

            if (result?.Success == true)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Success,
                    Summary = L.T("buscarProductoPage.vinculado"),
                    Detail = string.Format(L.T("buscarProductoPage.vinculadoA"), item.Id),
                    Duration = 3000
                });
                // A variation returns to its parent's edit page with tab=2 and vid set to the
                // variation id; a plain article returns to its own edit page.
                if (esVariacion)
                    NavigationManager.NavigateTo($"/edit-articulo/{ArticuloPadreId}?tab=2&vid={ArticuloId}");
                else
                    NavigationManager.NavigateTo($"/edit-articulo/{ArticuloId}");
            }
            else
            {
                // A server-supplied Error text is shown when present, otherwise a localized
                // fallback.
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("common.error"),
                    Detail = result?.Error ?? L.T("buscarProductoPage.errorVincular")
                });
            }
        }
        catch (Exception)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("buscarProductoPage.errorVincularProducto")
            });
        }
    }

    /// <summary>
    /// Id of the product whose copy or import request is running, used to show the busy state on
    /// that row's button.
    /// </summary>
    private string? itemCopiando = null;

    /// <summary>
    /// In import mode it creates a new article from the product; otherwise it copies the product's
    /// data onto the route's article. Busy state is set and rendered before the request and cleared
    /// in finally whatever the outcome.
    /// </summary>
    private async Task CopiarItem(PedidosYaItemDto item)
    {
        try
        {
            itemCopiando = item.Id;
            StateHasChanged();

            // Import mode posts to "importar-py" and needs the created article's id in Data to
            // navigate to it.
            if (esNuevo)
            {
                var result = await DataService.PostAsync<ApiResponse<ArticuloCreatedDto>>(
                    "api/articulos/importar-py", new { pedidosYaId = item.Id });

                if (result?.Success == true && result.Data != null)
                {
                    NotificationService.Notify(new NotificationMessage
                    {
                        Severity = NotificationSeverity.Success,
                        Summary = L.T("buscarProductoPage.articuloCreado"),
                        Detail = string.Format(L.T("buscarProductoPage.articuloCreadoDetalle"), item.Name),
                        Duration = 4000
                    });
                    // The created Id arrives as a decimal and is cast to long for the URL, so 57
                    // becomes "/edit-articulo/57" without a decimal point.
                    NavigationManager.NavigateTo($"/edit-articulo/{(long)result.Data.Id}");
                }
                else
                {
                    NotificationService.Notify(new NotificationMessage
                    {
                        Severity = NotificationSeverity.Error,
                        Summary = L.T("common.error"),
                        Detail = result?.Error ?? L.T("buscarProductoPage.errorCrearArticulo")
                    });
                }
            }
            else
            {
                // Link/copy mode posts the product id to the route article's "copiar-py" endpoint.
                var result = await DataService.PostAsync<ApiResponse>(
                    $"api/articulos/{ArticuloId}/copiar-py", new { pedidosYaId = item.Id });

                if (result?.Success == true)
                {
                    NotificationService.Notify(new NotificationMessage
                    {
                        Severity = NotificationSeverity.Success,
                        Summary = L.T("buscarProductoPage.datosCopiados"),
                        Detail = string.Format(L.T("buscarProductoPage.datoscopiadosDetalle"), item.Name),
                        Duration = 3000
                    });
                    // Navigation follows the same variation rule as linking.
                    if (esVariacion)
                        NavigationManager.NavigateTo($"/edit-articulo/{ArticuloPadreId}?tab=2&vid={ArticuloId}");
                    else
                        NavigationManager.NavigateTo($"/edit-articulo/{ArticuloId}");
                }
                else
                {
                    NotificationService.Notify(new NotificationMessage
                    {
                        Severity = NotificationSeverity.Error,
                        Summary = L.T("common.error"),
                        Detail = result?.Error ?? L.T("buscarProductoPage.errorCopiarDatos")
                    });
                }
            }
        }
        catch (Exception)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("buscarProductoPage.errorProcesar")
            });
        }
        finally
        {
            // Cleared even after a successful navigation so the button never remains stuck busy.
            itemCopiando = null;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Goes back through the browser history via JS interop instead of a fixed route, returning to
    /// whichever page opened this one.
    /// </summary>
    private async Task VolverClick()
    {
        await JSRuntime.InvokeVoidAsync("window.history.back");
    }

    /// <summary>
    /// Row shape read from the products endpoint; property names must stay in step with the grid's
    /// Property strings.
    /// </summary>
    public class PedidosYaItemDto
    {
        public string Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Nullable, so a product without a price still deserializes.
        /// </summary>
        public decimal? Price { get; set; }
        public string Section { get; set; }
        public bool Enabled { get; set; }
        public string? ImageUrl { get; set; }
    }

    /// <summary>
    /// Response envelope: one page of Items, the overall Total for paging, and an optional Error
    /// that the page shows instead of results.
    /// </summary>
    public class PedidosYaSearchResultDto
    {
        public List<PedidosYaItemDto> Items { get; set; }
        public int Total { get; set; }
        public string? Error { get; set; }
    }

    public class ArticuloCreatedDto
    {
        /// <summary>
        /// Decimal here, converted to long when building the edit-page URL after an import.
        /// </summary>
        public decimal Id { get; set; }
    }
}
