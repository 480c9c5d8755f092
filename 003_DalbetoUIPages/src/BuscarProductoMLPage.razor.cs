/*
 * Renders a page that lists marketplace listings from the server's products endpoint and lets the
 * user search and page through them. It then either links a listing to an existing article or
 * creates a new article from it. The route decides the mode: with no ArticuloId the page imports
 * listings as new articles; otherwise it links or copies listing data onto that article, and a
 * "variacion" query value marks that article as a variation of a parent. CargarItems does a fresh
 * load that resets paging and remembers the query, and CargarMasClick appends further pages of
 * that same query. The render methods read the shared loading, error and item fields, so each
 * handler sets them and calls StateHasChanged around its awaits to show progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using Dalbeto.UI.Services;
using Dalbeto.Shared.Models.DTOs;

namespace Dalbeto.UI.Pages
{
    /// <summary>
    /// Two routes share this page: without an ArticuloId segment the page is in import mode
    /// (esNuevo), with one it works on that article.
    /// </summary>
    [Route("/buscar-producto-ml")]
    [Route("/buscar-producto-ml/{ArticuloId}")]
    public class BuscarProductoMLPage : ComponentBase
    {
        /// <summary>
        /// Every visible label goes through L.T, so L must be initialized before the first load;
        /// OnInitializedAsync awaits that first.
        /// </summary>
        [Inject] private ILocalizationService L { get; set; } = default!;
        [Inject] private IGlobalStateService GlobalState { get; set; } = default!;
        [Inject] private NotificationService NotificationService { get; set; } = default!;
        [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
        [Inject] private NavigationManager NavigationManager { get; set; } = default!;
        [Inject] private IDataService DataService { get; set; } = default!;

        /// <summary>
        /// Null or empty means no article is being edited, which turns on import mode and hides the
        /// link button in each row.
        /// </summary>
        [Parameter] public string? ArticuloId { get; set; }
        /// <summary>
        /// Read from the "variacion" query value; when present, the article in ArticuloId is
        /// treated as a variation of this parent article, which changes where the page redirects
        /// after success.
        /// </summary>
        [SupplyParameterFromQuery(Name = "variacion")] public string? ArticuloPadreId { get; set; }

        private bool esVariacion => !string.IsNullOrEmpty(ArticuloPadreId);
        private bool esNuevo => string.IsNullOrEmpty(ArticuloId);

        /// <summary>
        /// Bound live to the search box; a search only reads it when the button is clicked or Enter
        /// is pressed.
        /// </summary>
        private string searchQuery = "";
        /// <summary>
        /// The query of the last full load, kept apart from searchQuery so that "load more" keeps
        /// paging the results on screen even if the user has since edited the box.
        /// </summary>
        private string? consultaCargada;
        private List<MercadoLibreItemDto> items = new();
        /// <summary>
        /// Holds the grid's single-row selection; only the grid's ValueChanged callback writes it.
        /// </summary>
        private IList<MercadoLibreItemDto>? selectedItems;
        private bool isLoading = false;
        private bool isLoadingMore = false;
        private bool searchPerformed = false;
        private string? errorMessage;
        /// <summary>
        /// Total match count reported by the server for the loaded query; comparing it with
        /// items.Count decides whether the "load more" button appears.
        /// </summary>
        private int totalItems = 0;
        /// <summary>
        /// Offset of the last page requested; reset to 0 by every full load and advanced by
        /// PageSize on each "load more".
        /// </summary>
        private int currentOffset = 0;
        private const int PageSize = 20;
        /// <summary>
        /// Id of the row whose copy or import request is running, so only that row's copy button
        /// shows as busy; null when nothing is running.
        /// </summary>
        private string? itemCopiando;

        // Classes
        public class MercadoLibreItemDto
        {
            /// <summary>
            /// Defaults to an empty string so Id is never null when used in URLs, payloads or the
            /// busy check.
            /// </summary>
            public string Id { get; set; } = "";
            public string? Title { get; set; }
            public decimal? Price { get; set; }
            public int? AvailableQuantity { get; set; }
            public string? Status { get; set; }
            public string? Thumbnail { get; set; }
        }

        /// <summary>
        /// Shape of the products response; a non-empty Error is treated as a failure even though a
        /// response arrived, and Total counts all matches, not just the returned Items.
        /// </summary>
        public class MercadoLibreSearchResultDto
        {
            public List<MercadoLibreItemDto>? Items { get; set; }
            public int Total { get; set; }
            public string? Error { get; set; }
        }

        /// <summary>
        /// Result of an import; Id is a decimal and is cast to long before it goes into the edit
        /// route.
        /// </summary>
        public class ArticuloCreatedDto
        {
            public decimal Id { get; set; }
        }

        /// <summary>
        /// Builds the page by hand instead of from markup; sequence numbers are fixed constants so
        /// Blazor's diff can match elements across renders, and they must stay unique within each
        /// builder.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(b => b.AddContent(0, L.T("buscarProductoPage.tituloML"))));
            builder.CloseComponent();

            builder.OpenComponent<RadzenStack>(2);
            builder.AddAttribute(3, "Gap", "1rem");
            builder.AddAttribute(4, "ChildContent", (RenderFragment)BuildContenido);
            builder.CloseComponent();
        }

        /// <summary>
        /// Shows exactly one state below the search card, in priority order: spinner while loading,
        /// then the error, then results, then an empty-result notice. Before any successful load,
        /// nothing is shown there. The branches use distinct sequence numbers so the diff can tell
        /// them apart.
        /// </summary>
        private void BuildContenido(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenRow>(0);
            builder.AddAttribute(1, "AlignItems", AlignItems.Center);
            builder.AddAttribute(2, "JustifyContent", JustifyContent.SpaceBetween);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)BuildEncabezado);
            builder.CloseComponent();

            builder.OpenComponent<RadzenCard>(4);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)BuildBuscador);
            builder.CloseComponent();

            if (isLoading)
            {
                builder.OpenComponent<RadzenStack>(6);
                builder.AddAttribute(7, "AlignItems", AlignItems.Center);
                builder.AddAttribute(8, "JustifyContent", JustifyContent.Center);
                builder.AddAttribute(9, "Style", "padding: 2rem");
                builder.AddAttribute(10, "ChildContent", (RenderFragment)(b =>
                {
                    b.OpenComponent<RadzenProgressBarCircular>(0);
                    b.AddAttribute(1, "ShowValue", false);
                    b.AddAttribute(2, "Mode", ProgressBarMode.Indeterminate);
                    b.AddAttribute(3, "Size", ProgressBarCircularSize.Medium);
                    b.CloseComponent();

                    b.OpenComponent<RadzenText>(4);
                    b.AddAttribute(5, "Text", L.T("buscarProductoPage.cargando"));
                    b.AddAttribute(6, "TextStyle", TextStyle.Caption);
                    b.CloseComponent();
                }));
                builder.CloseComponent();
            }
            else if (errorMessage != null)
            {
                // Shows the text left in errorMessage, which is either a localized message or the
                // server's own Error string.
                builder.OpenComponent<RadzenAlert>(11);
                builder.AddAttribute(12, "AlertStyle", AlertStyle.Danger);
                builder.AddAttribute(13, "Variant", Variant.Flat);
                builder.AddAttribute(14, "Shade", Shade.Default);
                builder.AddAttribute(15, "ChildContent", (RenderFragment)(b => b.AddContent(0, errorMessage)));
                builder.CloseComponent();
            }
            else if (items != null && items.Count > 0)
            {
                // The count shown is the server's total, not the number of rows loaded so far.
                builder.OpenComponent<RadzenText>(16);
                builder.AddAttribute(17, "TextStyle", TextStyle.Caption);
                builder.AddAttribute(18, "ChildContent", (RenderFragment)(b =>
                    b.AddContent(0, string.Format(L.T("buscarProductoPage.productosEncontrados"), totalItems))));
                builder.CloseComponent();

                // The grid is fed the same list object that "load more" appends to.
                builder.OpenComponent<RadzenDataGrid<MercadoLibreItemDto>>(19);
                builder.AddAttribute(20, "Data", (IEnumerable<MercadoLibreItemDto>)items);
                builder.AddAttribute(21, "AllowSorting", true);
                builder.AddAttribute(22, "AllowFiltering", false);
                builder.AddAttribute(23, "Style", "min-height: 400px");
                builder.AddAttribute(24, "SelectionMode", DataGridSelectionMode.Single);
                builder.AddAttribute(25, "Value", selectedItems);
                // Keeps selectedItems in sync with the grid so the selection survives re-renders.
                builder.AddAttribute(26, "ValueChanged", EventCallback.Factory.Create<IList<MercadoLibreItemDto>>(this, value => selectedItems = value));
                builder.AddAttribute(27, "Columns", (RenderFragment)BuildColumnas);
                builder.CloseComponent();

                // For example, with 45 total matches the first page loads 20 rows and the button
                // shows; after two more pages items.Count reaches 45 and it disappears.
                if (totalItems > items.Count)
                {
                    builder.OpenComponent<RadzenStack>(28);
                    builder.AddAttribute(29, "Orientation", Orientation.Horizontal);
                    builder.AddAttribute(30, "JustifyContent", JustifyContent.Center);
                    builder.AddAttribute(31, "Gap", "0.5rem");
                    builder.AddAttribute(32, "ChildContent", (RenderFragment)(b =>
                    {
                        b.OpenComponent<RadzenButton>(0);
                        b.AddAttribute(1, "Text", L.T("buscarProductoPage.cargarMas"));
                        b.AddAttribute(2, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CargarMasClick));
                        // Marks only this button busy while further pages load, leaving the grid
                        // visible.
                        b.AddAttribute(3, "IsBusy", isLoadingMore);
                        b.AddAttribute(4, "Variant", Variant.Text);
                        b.CloseComponent();
                    }));
                    builder.CloseComponent();
                }
            }
            else if (searchPerformed)
            {
                // Only reached after a successful load returned no items; searchPerformed is never
                // set by a failed load.
                builder.OpenComponent<RadzenAlert>(33);
                builder.AddAttribute(34, "AlertStyle", AlertStyle.Info);
                builder.AddAttribute(35, "Variant", Variant.Flat);
                builder.AddAttribute(36, "Shade", Shade.Default);
                builder.AddAttribute(37, "ChildContent", (RenderFragment)(b => b.AddContent(0, L.T("buscarProductoPage.sinProductos"))));
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Header row: marketplace logo and mode-dependent title on the left, back button on the
        /// right.
        /// </summary>
        private void BuildEncabezado(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenColumn>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(b =>
            {
                b.OpenComponent<RadzenStack>(0);
                b.AddAttribute(1, "Orientation", Orientation.Horizontal);
                b.AddAttribute(2, "AlignItems", AlignItems.Center);
                b.AddAttribute(3, "Gap", "0.5rem");
                b.AddAttribute(4, "ChildContent", (RenderFragment)(c =>
                {
                    c.OpenComponent<RadzenImage>(0);
                    c.AddAttribute(1, "Path", "https://http2.mlstatic.com/frontend-assets/ml-web-navigation/ui-navigation/5.21.11/mercadolibre/logo__small.png");
                    c.AddAttribute(2, "Style", "height: 24px");
                    c.CloseComponent();

                    c.OpenComponent<RadzenText>(3);
                    // Import mode gets its own title; otherwise the page's general title is
                    // reused.
                    c.AddAttribute(4, "Text", esNuevo ? L.T("buscarProductoPage.importarML") : L.T("buscarProductoPage.tituloML"));
                    c.AddAttribute(5, "TextStyle", TextStyle.H5);
                    c.AddAttribute(6, "Style", "margin: 0");
                    c.CloseComponent();
                }));
                b.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<RadzenColumn>(2);
            builder.AddAttribute(3, "Style", "text-align: right");
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(b =>
            {
                b.OpenComponent<RadzenButton>(0);
                b.AddAttribute(1, "Text", L.T("buscarProductoPage.volver"));
                b.AddAttribute(2, "Icon", "arrow_back");
                b.AddAttribute(3, "ButtonStyle", ButtonStyle.Light);
                // Goes back in browser history instead of to a fixed route, so the user returns to
                // wherever they came from.
                b.AddAttribute(4, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, VolverClick));
                b.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Search row: the box takes 10 of the 12 grid columns and the button takes 2.
        /// </summary>
        private void BuildBuscador(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenRow>(0);
            builder.AddAttribute(1, "AlignItems", AlignItems.Center);
            builder.AddAttribute(2, "Gap", "0.5rem");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(b =>
            {
                b.OpenComponent<RadzenColumn>(0);
                b.AddAttribute(1, "Size", (int?)10);
                b.AddAttribute(2, "ChildContent", (RenderFragment)(c =>
                {
                    c.OpenComponent<RadzenTextBox>(0);
                    c.AddAttribute(1, "Placeholder", L.T("buscarProductoPage.placeholder"));
                    c.AddAttribute(2, "Style", "width: 100%");
                    // Lets Enter trigger the same search as the button; other keys are ignored by
                    // OnSearchKeyDown.
                    c.AddAttribute(3, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnSearchKeyDown));
                    c.AddAttribute(4, "Value", searchQuery);
                    // ValueChanged, ValueExpression and Immediate together give two-way binding
                    // that updates searchQuery on every keystroke, so the value is current when
                    // Enter is handled.
                    c.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create<string>(this, value => searchQuery = value));
                    c.AddAttribute(6, "ValueExpression", (Expression<Func<string>>)(() => searchQuery));
                    c.AddAttribute(7, "Immediate", true);
                    c.CloseComponent();
                }));
                b.CloseComponent();

                b.OpenComponent<RadzenColumn>(3);
                b.AddAttribute(4, "Size", (int?)2);
                b.AddAttribute(5, "ChildContent", (RenderFragment)(c =>
                {
                    c.OpenComponent<RadzenButton>(0);
                    c.AddAttribute(1, "Icon", "search");
                    c.AddAttribute(2, "Text", L.T("buscarProductoPage.buscar"));
                    c.AddAttribute(3, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, BuscarClick));
                    // The search button stays busy for the whole of any full load, including the
                    // first unfiltered one.
                    c.AddAttribute(4, "IsBusy", isLoading);
                    c.AddAttribute(5, "Style", "width: 100%");
                    c.CloseComponent();
                }));
                b.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Grid columns: thumbnail, listing code, title, price, stock, status badge and row
        /// actions; only Property columns bind to DTO fields by name.
        /// </summary>
        private void BuildColumnas(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenDataGridColumn<MercadoLibreItemDto>>(0);
            builder.AddAttribute(1, "Width", "90px");
            builder.AddAttribute(2, "Sortable", false);
            builder.AddAttribute(3, "Title", "");
            builder.AddAttribute(4, "TextAlign", TextAlign.Center);
            builder.AddAttribute(5, "Template", (RenderFragment<MercadoLibreItemDto>)(item => b =>
            {
                // Rows without a thumbnail leave the cell empty instead of rendering an image with
                // no source.
                if (!string.IsNullOrEmpty(item.Thumbnail))
                {
                    b.OpenElement(0, "img");
                    b.AddAttribute(1, "src", item.Thumbnail);
                    b.AddAttribute(2, "style", "width: 60px; height: 60px; object-fit: contain; border-radius: 4px; display: block; margin: 0 auto");
                    b.CloseElement();
                }
            }));
            builder.CloseComponent();

            builder.OpenComponent<RadzenDataGridColumn<MercadoLibreItemDto>>(6);
            builder.AddAttribute(7, "Property", "Id");
            builder.AddAttribute(8, "Title", L.T("buscarProductoPage.codigoML"));
            builder.AddAttribute(9, "Width", "150px");
            builder.CloseComponent();

            builder.OpenComponent<RadzenDataGridColumn<MercadoLibreItemDto>>(10);
            builder.AddAttribute(11, "Property", "Title");
            builder.AddAttribute(12, "Title", L.T("buscarProductoPage.descripcion"));
            builder.CloseComponent();

            builder.OpenComponent<RadzenDataGridColumn<MercadoLibreItemDto>>(13);
            builder.AddAttribute(14, "Property", "Price");
            builder.AddAttribute(15, "Title", L.T("buscarProductoPage.precio"));
            builder.AddAttribute(16, "Width", "120px");
            // N2 uses the current culture, so a price of 1234.5 shows as "$ 1,234.50" under en-US;
            // a null price is left to the grid's formatting.
            builder.AddAttribute(17, "FormatString", "$ {0:N2}");
            builder.CloseComponent();

            builder.OpenComponent<RadzenDataGridColumn<MercadoLibreItemDto>>(18);
            builder.AddAttribute(19, "Property", "AvailableQuantity");
            builder.AddAttribute(20, "Title", L.T("buscarProductoPage.stock"));
            builder.AddAttribute(21, "Width", "80px");
            builder.AddAttribute(22, "TextAlign", TextAlign.Center);
            builder.CloseComponent();

            builder.OpenComponent<RadzenDataGridColumn<MercadoLibreItemDto>>(23);
            builder.AddAttribute(24, "Property", "Status");
            builder.AddAttribute(25, "Title", L.T("buscarProductoPage.estado"));
            builder.AddAttribute(26, "Width", "100px");
            // Known states get localized coloured badges; any other status is shown as its raw
            // text.
            builder.AddAttribute(27, "Template", (RenderFragment<MercadoLibreItemDto>)(item => b =>
            {
                if (item.Status == "active")
                {
                    b.OpenComponent<RadzenBadge>(0);
                    b.AddAttribute(1, "BadgeStyle", BadgeStyle.Success);
                    b.AddAttribute(2, "Text", L.T("buscarProductoPage.activo"));
                    b.CloseComponent();
                }
                else if (item.Status == "paused")
                {
                    b.OpenComponent<RadzenBadge>(3);
                    b.AddAttribute(4, "BadgeStyle", BadgeStyle.Warning);
                    b.AddAttribute(5, "Text", L.T("buscarProductoPage.pausado"));
                    b.CloseComponent();
                }
                else
                {
                    b.OpenComponent<RadzenBadge>(6);
                    b.AddAttribute(7, "BadgeStyle", BadgeStyle.Light);
                    b.AddAttribute(8, "Text", item.Status);
                    b.CloseComponent();
                }
            }));
            builder.CloseComponent();

            builder.OpenComponent<RadzenDataGridColumn<MercadoLibreItemDto>>(28);
            builder.AddAttribute(29, "Width", "90px");
            builder.AddAttribute(30, "Sortable", false);
            builder.AddAttribute(31, "Title", "");
            builder.AddAttribute(32, "Template", (RenderFragment<MercadoLibreItemDto>)(item => b =>
            {
                b.OpenComponent<RadzenStack>(0);
                b.AddAttribute(1, "Orientation", Orientation.Horizontal);
                b.AddAttribute(2, "Gap", "0.25rem");
                b.AddAttribute(3, "ChildContent", (RenderFragment)(c =>
                {
                    // Linking needs an existing article id, so the select button is left out in
                    // import mode, while the copy button is always shown.
                    if (!esNuevo)
                    {
                        c.OpenComponent<RadzenButton>(0);
                        c.AddAttribute(1, "Icon", "check");
                        c.AddAttribute(2, "ButtonStyle", ButtonStyle.Primary);
                        c.AddAttribute(3, "Size", ButtonSize.Small);
                        c.AddAttribute(4, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => SeleccionarItem(item)));
                        c.AddAttribute(5, "title", "Seleccionar");
                        c.CloseComponent();
                    }

                    c.OpenComponent<RadzenButton>(6);
                    c.AddAttribute(7, "Icon", "content_copy");
                    c.AddAttribute(8, "ButtonStyle", ButtonStyle.Primary);
                    c.AddAttribute(9, "Size", ButtonSize.Small);
                    c.AddAttribute(10, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => CopiarItem(item)));
                    // Compares this row's Id with itemCopiando, so at most the one row being
                    // processed shows as busy.
                    c.AddAttribute(11, "IsBusy", itemCopiando == item.Id);
                    c.AddAttribute(12, "title", "Copiar a nuevo articulo");
                    c.CloseComponent();
                }));
                b.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Awaits the localizer before the first load so texts are ready, then loads the first page
        /// with no search filter.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await L.InitializeAsync();
            await CargarItems();
        }

        /// <summary>
        /// Full load: clears the current results and restores the first page for query, where a
        /// null or blank query means no filter. On any failure, items stay empty and errorMessage
        /// is set.
        /// </summary>
        private async Task CargarItems(string? query = null)
        {
            try
            {
                // The state is reset and rendered before the await, so the spinner replaces the
                // old results at once.
                isLoading = true;
                errorMessage = null;
                currentOffset = 0;
                consultaCargada = query;
                items.Clear();
                StateHasChanged();

                // Blank queries leave out the search parameter entirely; otherwise the query is
                // escaped, so "a&b" is sent as "a%26b" and cannot break the query string.
                var url = string.IsNullOrWhiteSpace(query)
                    ? $"api/mercadolibre/products?offset={currentOffset}&limit={PageSize}"
                    : $"api/mercadolibre/products?search={Uri.EscapeDataString(query)}&offset={currentOffset}&limit={PageSize}";

                var resultado = await DataService.GetAsync<MercadoLibreSearchResultDto>(url);

                // A null result is treated as "no response" rather than as an empty list.
                if (resultado == null)
                {
                    errorMessage = L.T("buscarProductoPage.sinRespuesta");
                    return;
                }

                // The server can report a failure inside a normal response; its message is shown
                // as is.
                if (!string.IsNullOrEmpty(resultado.Error))
                {
                    errorMessage = resultado.Error;
                    return;
                }

                totalItems = resultado.Total;
                // A missing Items list becomes an empty list, so the empty-result notice shows
                // instead of a failure.
                items = resultado.Items ?? new List<MercadoLibreItemDto>();
                // Set only here, so the empty-result notice appears only after a load that
                // actually completed.
                searchPerformed = true;
            }
            catch (Exception ex)
            {
                // Any exception from the request or deserialization shows a generic localized
                // message.
                errorMessage = L.T("buscarProductoPage.errorCargar");
            }
            finally
            {
                // Runs on every path, including the early returns above, so the spinner always
                // stops and the final state is rendered.
                isLoading = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Searches with the current box text, which becomes the new consultaCargada.
        /// </summary>
        private async Task BuscarClick()
        {
            await CargarItems(searchQuery);
        }

        private async Task OnSearchKeyDown(KeyboardEventArgs args)
        {
            if (args.Key == "Enter")
            {
                await CargarItems(searchQuery);
            }
        }

        /// <summary>
        /// Fetches the next page of the query last loaded by CargarItems and appends it to items.
        /// The totalItems count stays as it was.
        /// </summary>
        private async Task CargarMasClick()
        {
            try
            {
                isLoadingMore = true;
                StateHasChanged();

                // First click after a load moves the offset from 0 to 20 and asks for rows 20 to
                // 39, the next click asks for rows 40 to 59, and so on.
                currentOffset += PageSize;

                // Uses consultaCargada, not searchQuery, so the appended page always matches the
                // rows already shown.
                var url = string.IsNullOrWhiteSpace(consultaCargada)
                    ? $"api/mercadolibre/products?offset={currentOffset}&limit={PageSize}"
                    : $"api/mercadolibre/products?search={Uri.EscapeDataString(consultaCargada)}&offset={currentOffset}&limit={PageSize}";

                var resultado = await DataService.GetAsync<MercadoLibreSearchResultDto>(url);

                // A null result or a missing Items list appends nothing.
                if (resultado?.Items != null)
                {
                    items.AddRange(resultado.Items);
                }
            }
            catch (Exception ex)
            {
                // The error is stored in errorMessage, which BuildContenido checks before it shows
                // results.
                errorMessage = L.T("buscarProductoPage.errorCargarMas");
            }
            finally
            {
                isLoadingMore = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Links the listing to the article in ArticuloId and, on success, returns to that
        /// article's edit page. Failures are reported only as notifications, so the list stays as
        /// it is.
        /// </summary>
        private async Task SeleccionarItem(MercadoLibreItemDto item)
        {
            try
            {
                // The listing is sent under the name mlaCode in the JSON body.
                var payload = new { mlaCode = item.Id };
                var resultado = await DataService.PostAsync<ApiResponse>(
                    $"api/articulos/{ArticuloId}/vincular-ml", payload);

                // Only an explicit Success of true counts; a null response falls to the error
                // branch.
                if (resultado?.Success == true)
                {
                    NotificationService.Notify(new NotificationMessage
                    {
                        Severity = NotificationSeverity.Success,
                        Summary = L.T("buscarProductoPage.vinculado"),
                        Detail = string.Format(L.T("buscarProductoPage.vinculadoA"), item.Id),
                        Duration = 3000
                    });

                    // Redirigir
                    if (esVariacion)
                    {
                        // A variation returns to its parent's edit page on tab 2 with the
                        // variation selected; for example ArticuloId "15" with variacion "7" goes
                        // to /edit-articulo/7?tab=2&vid=15.
                        NavigationManager.NavigateTo($"/edit-articulo/{ArticuloPadreId}?tab=2&vid={ArticuloId}");
                    }
                    else
                    {
                        NavigationManager.NavigateTo($"/edit-articulo/{ArticuloId}");
                    }
                }
                else
                {
                    // Prefers the server's error text and falls back to a localized message when
                    // there is none or the response was null.
                    NotificationService.Notify(new NotificationMessage
                    {
                        Severity = NotificationSeverity.Error,
                        Summary = L.T("common.error"),
                        Detail = resultado?.Error ?? L.T("buscarProductoPage.errorVincular")
                    });
                }
            }
            catch (Exception ex)
            {
                // Any exception from the request ends up here with a generic message; navigation
                // does not happen.
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("common.error"),
                    Detail = L.T("buscarProductoPage.errorVincularProducto")
                });
            }
        }

        /// <summary>
        /// In import mode, creates a new article from the listing and opens it. Otherwise it copies
        /// the listing's data onto the current article and returns to its edit page. itemCopiando
        /// marks the row as busy for the duration.
        /// </summary>
        private async Task CopiarItem(MercadoLibreItemDto item)
        {
            try
            {
                // Set and rendered before the request, so the row's button spins while the request
                // runs.
                itemCopiando = item.Id;
                StateHasChanged();

                // The same button does two different things depending on whether an article id
                // came in the route.
                if (esNuevo)
                {
                    // Importar artículo completo
                    var resultado = await DataService.PostAsync<ApiResponse<ArticuloCreatedDto>>(
                        "api/articulos/importar-ml", new { mlaCode = item.Id });

                    // Success alone is not enough here; the created article's Id is needed to
                    // navigate.
                    if (resultado?.Success == true && resultado.Data != null)
                    {
                        NotificationService.Notify(new NotificationMessage
                        {
                            Severity = NotificationSeverity.Success,
                            Summary = L.T("buscarProductoPage.articuloCreado"),
                            Detail = string.Format(L.T("buscarProductoPage.articuloCreadoDetalle"), item.Title),
                            Duration = 4000
                        });

                        // The decimal Id is cast to long so the route gets a plain integer form;
                        // any fractional part would be dropped.
                        NavigationManager.NavigateTo($"/edit-articulo/{(long)resultado.Data.Id}");
                    }
                    else
                    {
                        NotificationService.Notify(new NotificationMessage
                        {
                            Severity = NotificationSeverity.Error,
                            Summary = L.T("common.error"),
                            Detail = resultado?.Error ?? L.T("buscarProductoPage.errorCrearArticulo")
                        });
                    }
                }
                else
                {
                    // Copiar datos a artículo existente
                    var resultado = await DataService.PostAsync<ApiResponse>(
                        $"api/articulos/{ArticuloId}/copiar-ml", new { mlaCode = item.Id });

                    // Same success rule and redirect rules as SeleccionarItem, but posted to the
                    // copy endpoint.
                    if (resultado?.Success == true)
                    {
                        NotificationService.Notify(new NotificationMessage
                        {
                            Severity = NotificationSeverity.Success,
                            Summary = L.T("buscarProductoPage.datosCopiados"),
                            Detail = string.Format(L.T("buscarProductoPage.datoscopiadosDetalle"), item.Title),
                            Duration = 3000
                        });

                        // Redirigir
                        if (esVariacion)
                        {
                            // Same variation redirect as in SeleccionarItem: the parent's edit
                            // page, tab 2, with this variation selected.
                            NavigationManager.NavigateTo($"/edit-articulo/{ArticuloPadreId}?tab=2&vid={ArticuloId}");
                        }
                        else
                        {
                            NavigationManager.NavigateTo($"/edit-articulo/{ArticuloId}");
                        }
                    }
                    else
                    {
                        NotificationService.Notify(new NotificationMessage
                        {
                            Severity = NotificationSeverity.Error,
                            Summary = L.T("common.error"),
                            Detail = resultado?.Error ?? L.T("buscarProductoPage.errorCopiarDatos")
                        });
                    }
                }
            }
            catch (Exception ex)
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
                // Cleared on every path, so the busy spinner never stays on after success, failure
                // or an exception.
                itemCopiando = null;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Delegates to the browser's history through JS interop; nothing on the page changes state
        /// first.
        /// </summary>
        private async Task VolverClick()
        {
            await JSRuntime.InvokeVoidAsync("window.history.back");
        }
    }
}
