/*
 * A Blazor dialog component, built by hand with RenderTreeBuilder, that lists products from the
 * api/whatsapp-catalog/products endpoint and lets the user pick one. On init it loads the first
 * page with no query. The search button or Enter reloads from scratch with the text box value, and
 * "load more" appends the next page using the cursor and query saved by the previous load. The
 * load methods write shared fields (items, afterCursor, currentQuery, hasMoreItems, the loading
 * flags and errorMessage), and BuildRenderTree reads them to show a spinner, an error, the grid or
 * a "no products" notice. Selecting a row enables the select button, which closes the dialog with
 * that row.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages
{
    /// <summary>
    /// Closes itself through DialogService.Close, so it is meant to be opened inside a Radzen
    /// dialog; the caller receives either the selected WhatsAppItemDto or null.
    /// </summary>
    public class BuscarProductoWA : ComponentBase
    {
        [Inject]
        private ILocalizationService L { get; set; } = null!;

        [Inject]
        private NotificationService NotificationService { get; set; } = null!;

        [Inject]
        private DialogService DialogService { get; set; } = null!;

        /// <summary>
        /// GetAsync&lt;T&gt; is given a relative URL; the load methods handle both a null result
        /// and a thrown exception.
        /// </summary>
        [Inject]
        private IDataService DataService { get; set; } = null!;

        /// <summary>
        /// Two-way bound to the text box. It is read only when a search is triggered, so typing
        /// alone never fetches.
        /// </summary>
        private string searchQuery = "";
        /// <summary>
        /// Set only by OnRowSelect. The select button stays disabled while this is null.
        /// </summary>
        private WhatsAppItemDto? selectedItem;
        /// <summary>
        /// True during a full reload. While set, the spinner replaces everything below the search
        /// row.
        /// </summary>
        private bool isLoading;
        /// <summary>
        /// Only marks the load-more button as busy; the grid stays visible while the next page is
        /// fetched.
        /// </summary>
        private bool isLoadingMore;
        /// <summary>
        /// Set only after a successful full load. It separates "loaded but empty" from "not loaded
        /// yet" when choosing the info alert.
        /// </summary>
        private bool searchPerformed = false;
        /// <summary>
        /// Checked before items when rendering, so while it is non-null the grid is hidden.
        /// CargarItems clears it, but CargarMasClick only sets it.
        /// </summary>
        private string? errorMessage = null;
        /// <summary>
        /// CargarItems replaces this with the response list, and CargarMasClick appends to the same
        /// instance the grid is bound to.
        /// </summary>
        private List<WhatsAppItemDto> items = new();

        // Paginación con cursor
        private int totalItems = 0;
        /// <summary>
        /// Copied from each response's HasMore; it controls whether the load-more button is
        /// rendered.
        /// </summary>
        private bool hasMoreItems = false;
        /// <summary>
        /// Cursor returned with the last page, passed back as after= to fetch the page that follows
        /// it.
        /// </summary>
        private string? afterCursor = null;
        /// <summary>
        /// Query of the last full load. Load more continues this search even if the text box was
        /// edited since.
        /// </summary>
        private string? currentQuery = null;
        /// <summary>
        /// Sent as limit= on every request, both first pages and follow-up pages.
        /// </summary>
        private const int PageSize = 20;

        /// <summary>
        /// One catalog row as returned by the API. Availability is compared against the literal "in
        /// stock" when rendering.
        /// </summary>
        public class WhatsAppItemDto
        {
            public string? RetailerId { get; set; }
            public string? Name { get; set; }
            public decimal? Price { get; set; }
            public string? Availability { get; set; }
            public string? ImageUrl { get; set; }
        }

        /// <summary>
        /// Response envelope for both first-page and follow-up requests. A non-empty Error is
        /// treated as a failure by CargarItems only.
        /// </summary>
        public class WhatsAppSearchResultDto
        {
            public List<WhatsAppItemDto>? Items { get; set; }
            public int Total { get; set; }
            public bool HasMore { get; set; }
            public string? AfterCursor { get; set; }
            public string? Error { get; set; }
        }

        /// <summary>
        /// Sequence numbers are literal constants per source position, which Blazor's diffing
        /// relies on; a number must not be reused for a different position. The body branches are
        /// exclusive and checked in order: loading, error, items, then searchPerformed.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenStack>(0);
            builder.AddAttribute(1, "Gap", "1rem");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<RadzenRow>(3);
                content.AddAttribute(4, "AlignItems", AlignItems.Center);
                content.AddAttribute(5, "Gap", "0.5rem");
                content.AddAttribute(6, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenComponent<RadzenColumn>(7);
                    row.AddAttribute(8, "Size", (int?)10);
                    row.AddAttribute(9, "ChildContent", (RenderFragment)(column =>
                    {
                        column.OpenComponent<RadzenTextBox>(10);
                        column.AddAttribute(11, "Placeholder", L.T("buscarProducto.placeholder"));
                        column.AddAttribute(12, "Style", "width: 100%");
                        // Enter in this box starts a search through OnSearchKeyDown, using
                        // whatever searchQuery holds at that moment.
                        column.AddAttribute(13, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnSearchKeyDown));
                        column.AddAttribute(14, "Value", searchQuery);
                        column.AddAttribute(15, "ValueChanged", EventCallback.Factory.Create<string>(this, value => searchQuery = value));
                        // Blazor input components expect ValueExpression alongside Value and
                        // ValueChanged for a two-way binding.
                        column.AddAttribute(16, "ValueExpression", (Expression<Func<string>>)(() => searchQuery));
                        column.CloseComponent();
                    }));
                    row.CloseComponent();

                    row.OpenComponent<RadzenColumn>(18);
                    row.AddAttribute(19, "Size", (int?)2);
                    row.AddAttribute(20, "ChildContent", (RenderFragment)(column =>
                    {
                        column.OpenComponent<RadzenButton>(21);
                        column.AddAttribute(22, "Icon", "search");
                        column.AddAttribute(23, "Text", L.T("buscarProducto.buscar"));
                        column.AddAttribute(24, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, BuscarClick));
                        // Shows the search button as busy while a full reload runs.
                        column.AddAttribute(25, "IsBusy", isLoading);
                        column.CloseComponent();
                    }));
                    row.CloseComponent();
                }));
                content.CloseComponent();

                // If none of the branches match, as before the first load finishes, nothing is
                // drawn under the search row.
                if (isLoading)
                {
                    content.OpenComponent<RadzenProgressBarCircular>(26);
                    content.AddAttribute(27, "ShowValue", false);
                    content.AddAttribute(28, "Mode", ProgressBarMode.Indeterminate);
                    content.AddAttribute(29, "Size", ProgressBarCircularSize.Medium);
                    content.CloseComponent();
                }
                else if (errorMessage != null)
                {
                    content.OpenComponent<RadzenAlert>(30);
                    content.AddAttribute(31, "AlertStyle", AlertStyle.Danger);
                    content.AddAttribute(32, "Variant", Variant.Flat);
                    content.AddAttribute(33, "Shade", Shade.Default);
                    content.AddAttribute(34, "ChildContent", (RenderFragment)(alert =>
                    {
                        alert.AddContent(35, errorMessage);
                    }));
                    content.CloseComponent();
                }
                else if (items != null && items.Count > 0)
                {
                    content.OpenComponent<RadzenText>(36);
                    content.AddAttribute(37, "TextStyle", TextStyle.Caption);
                    content.AddAttribute(38, "ChildContent", (RenderFragment)(text =>
                    {
                        // Formats with totalItems from the server, not items.Count; after the
                        // first page the grid may hold 20 rows while the caption shows, for
                        // example, 53.
                        text.AddContent(39, string.Format(L.T("buscarProducto.productosEncontrados"), totalItems));
                    }));
                    content.CloseComponent();

                    content.OpenComponent<RadzenDataGrid<WhatsAppItemDto>>(41);
                    // The same list instance is handed to the grid, so rows appended by
                    // CargarMasClick appear on the next render.
                    content.AddAttribute(42, "Data", (IEnumerable<WhatsAppItemDto>)items);
                    content.AddAttribute(43, "AllowSorting", true);
                    content.AddAttribute(44, "Style", "height: 400px");
                    content.AddAttribute(45, "RowSelect", EventCallback.Factory.Create<WhatsAppItemDto>(this, OnRowSelect));
                    content.AddAttribute(46, "SelectionMode", DataGridSelectionMode.Single);
                    content.AddAttribute(47, "Columns", (RenderFragment)(columns =>
                    {
                        columns.OpenComponent<RadzenDataGridColumn<WhatsAppItemDto>>(48);
                        columns.AddAttribute(49, "Width", "60px");
                        columns.AddAttribute(50, "Sortable", false);
                        // Not sortable. The cell stays empty when ImageUrl is null or empty.
                        columns.AddAttribute(51, "Template", (RenderFragment<WhatsAppItemDto>)(item => cell =>
                        {
                            if (!string.IsNullOrEmpty(item.ImageUrl))
                            {
                                cell.OpenComponent<RadzenImage>(52);
                                cell.AddAttribute(53, "Path", item.ImageUrl);
                                cell.AddAttribute(54, "Style", "width: 50px; height: 50px; object-fit: contain");
                                cell.CloseComponent();
                            }
                        }));
                        columns.CloseComponent();

                        columns.OpenComponent<RadzenDataGridColumn<WhatsAppItemDto>>(56);
                        columns.AddAttribute(57, "Property", "RetailerId");
                        columns.AddAttribute(58, "Title", L.T("buscarProducto.id"));
                        columns.AddAttribute(59, "Width", "140px");
                        columns.CloseComponent();

                        columns.OpenComponent<RadzenDataGridColumn<WhatsAppItemDto>>(61);
                        columns.AddAttribute(62, "Property", "Name");
                        columns.AddAttribute(63, "Title", L.T("buscarProducto.nombre"));
                        columns.CloseComponent();

                        columns.OpenComponent<RadzenDataGridColumn<WhatsAppItemDto>>(65);
                        columns.AddAttribute(66, "Property", "Price");
                        columns.AddAttribute(67, "Title", L.T("buscarProducto.precio"));
                        columns.AddAttribute(68, "Width", "120px");
                        // Formats a price of 1234.5 as "$ 1,234.50", with separators taken from
                        // the current culture.
                        columns.AddAttribute(69, "FormatString", "$ {0:N2}");
                        columns.CloseComponent();

                        columns.OpenComponent<RadzenDataGridColumn<WhatsAppItemDto>>(71);
                        columns.AddAttribute(72, "Property", "Availability");
                        columns.AddAttribute(73, "Title", L.T("buscarProducto.disponibilidad"));
                        columns.AddAttribute(74, "Width", "120px");
                        columns.AddAttribute(75, "Template", (RenderFragment<WhatsAppItemDto>)(item => cell =>
                        {
                            // Exact, case-sensitive match. Any other value, including null, gets
                            // the warning badge showing the raw text.
                            if (item.Availability == "in stock")
                            {
                                cell.OpenComponent<RadzenBadge>(76);
                                cell.AddAttribute(77, "BadgeStyle", BadgeStyle.Success);
                                cell.AddAttribute(78, "Text", L.T("buscarProducto.enStock"));
                                cell.CloseComponent();
                            }
                            else
                            {
                                cell.OpenComponent<RadzenBadge>(79);
                                cell.AddAttribute(80, "BadgeStyle", BadgeStyle.Warning);
                                cell.AddAttribute(81, "Text", item.Availability);
                                cell.CloseComponent();
                            }
                        }));
                        columns.CloseComponent();
                    }));
                    content.CloseComponent();

                    // Only reachable inside the items branch, so load more never appears when the
                    // list is empty or an error is shown.
                    if (hasMoreItems)
                    {
                        content.OpenComponent<RadzenStack>(82);
                        content.AddAttribute(83, "Orientation", Orientation.Horizontal);
                        content.AddAttribute(84, "JustifyContent", JustifyContent.Center);
                        content.AddAttribute(85, "Gap", "0.5rem");
                        content.AddAttribute(86, "ChildContent", (RenderFragment)(more =>
                        {
                            more.OpenComponent<RadzenButton>(87);
                            more.AddAttribute(88, "Text", L.T("buscarProducto.cargarMas"));
                            more.AddAttribute(89, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CargarMasClick));
                            more.AddAttribute(90, "IsBusy", isLoadingMore);
                            more.AddAttribute(91, "Variant", Variant.Outlined);
                            more.CloseComponent();
                        }));
                        content.CloseComponent();
                    }
                }
                else if (searchPerformed)
                {
                    content.OpenComponent<RadzenAlert>(92);
                    content.AddAttribute(93, "AlertStyle", AlertStyle.Info);
                    content.AddAttribute(94, "Variant", Variant.Flat);
                    content.AddAttribute(95, "Shade", Shade.Default);
                    content.AddAttribute(96, "ChildContent", (RenderFragment)(alert =>
                    {
                        alert.AddContent(97, L.T("buscarProducto.sinProductos"));
                    }));
                    content.CloseComponent();
                }
            }));
            builder.CloseComponent();

            // The footer buttons are rendered in every state, including while loading or showing
            // an error.
            builder.OpenComponent<RadzenStack>(99);
            builder.AddAttribute(100, "Orientation", Orientation.Horizontal);
            builder.AddAttribute(101, "JustifyContent", JustifyContent.End);
            builder.AddAttribute(102, "Gap", "0.5rem");
            builder.AddAttribute(103, "Style", "margin-top: 1rem");
            builder.AddAttribute(104, "ChildContent", (RenderFragment)(buttons =>
            {
                buttons.OpenComponent<RadzenButton>(105);
                buttons.AddAttribute(106, "Text", L.T("buscarProducto.cancelar"));
                buttons.AddAttribute(107, "ButtonStyle", ButtonStyle.Light);
                buttons.AddAttribute(108, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelarClick));
                buttons.CloseComponent();

                buttons.OpenComponent<RadzenButton>(110);
                buttons.AddAttribute(111, "Text", L.T("buscarProducto.seleccionar"));
                buttons.AddAttribute(112, "ButtonStyle", ButtonStyle.Primary);
                buttons.AddAttribute(113, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, SeleccionarClick));
                // Disabled until a row has been selected.
                buttons.AddAttribute(114, "Disabled", selectedItem == null);
                buttons.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// The first load runs with no query, so the grid opens with the first PageSize products.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await L.InitializeAsync();

            // ✅ Cargar productos iniciales (primeros 20)
            await CargarItems();
        }

        /// <summary>
        /// Starts a new listing: it resets the cursor, records the query and empties the list
        /// before fetching. The StateHasChanged call before the await lets the spinner render
        /// during the request. For query "rojo" the URL is ...products?search=rojo&amp;limit=20; a
        /// null or whitespace query omits search.
        /// </summary>
        private async Task CargarItems(string? query = null)
        {
            try
            {
                isLoading = true;
                errorMessage = null; // ✅ Limpiar error al iniciar
                afterCursor = null;
                currentQuery = query;
                // Cleared before the request, so any failure below leaves an empty list rather
                // than rows from the previous search.
                items.Clear();
                StateHasChanged();

                var url = string.IsNullOrWhiteSpace(query)
                    ? $"api/whatsapp-catalog/products?limit={PageSize}"
                    : $"api/whatsapp-catalog/products?search={Uri.EscapeDataString(query)}&limit={PageSize}";

                var response = await DataService.GetAsync<WhatsAppSearchResultDto>(url);

                // The return still runs the finally block, so isLoading is reset and the message
                // is rendered.
                if (response == null)
                {
                    errorMessage = L.T("buscarProducto.sinRespuesta");
                    return;
                }

                // ✅ Si API devuelve error, mostrarlo
                if (!string.IsNullOrEmpty(response.Error))
                {
                    // The server's own message is shown as is. totalItems, hasMoreItems and
                    // searchPerformed keep their previous values.
                    errorMessage = response.Error;
                    return;
                }

                totalItems = response.Total;
                // A missing Items list becomes an empty one, which with searchPerformed set
                // produces the "no products" alert.
                items = response.Items ?? new List<WhatsAppItemDto>();
                hasMoreItems = response.HasMore;
                afterCursor = response.AfterCursor;
                searchPerformed = true;
            }
            catch (Exception)
            {
                // Any exception, including a network or deserialization failure, ends up here with
                // a fixed localized message.
                errorMessage = L.T("buscarProducto.errorCargar");
            }
            finally
            {
                // Runs on every path, including the early returns above.
                isLoading = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Uses the current text box value; an empty value reloads the unfiltered first page.
        /// </summary>
        private async Task BuscarClick()
        {
            await CargarItems(searchQuery);
        }

        private async Task OnSearchKeyDown(KeyboardEventArgs args)
        {
            // Other keys are ignored, so only Enter triggers a reload.
            if (args.Key == "Enter")
            {
                await CargarItems(searchQuery);
            }
        }

        /// <summary>
        /// Appends the next page without clearing items or setting isLoading, so the grid stays on
        /// screen. Calling it twice before the first call finishes would send the same cursor
        /// twice.
        /// </summary>
        private async Task CargarMasClick()
        {
            try
            {
                isLoadingMore = true;
                StateHasChanged();

                // The URL is built from the query of the last search, and the cursor from
                // the last page. A null cursor is sent as an empty after= value.
                var url = !string.IsNullOrWhiteSpace(currentQuery)
                    ? $"api/whatsapp-catalog/products?search={Uri.EscapeDataString(currentQuery)}&limit={PageSize}&after={Uri.EscapeDataString(afterCursor ?? "")}"
                    : $"api/whatsapp-catalog/products?limit={PageSize}&after={Uri.EscapeDataString(afterCursor ?? "")}";

                var response = await DataService.GetAsync<WhatsAppSearchResultDto>(url);

                // A null response or null Items leaves the list, the cursor and hasMoreItems as
                // they were, so the button remains available. Error is not read on this path.
                if (response?.Items != null)
                {
                    // With PageSize 20, the list grows from 20 to 40 rows after one successful
                    // click.
                    items.AddRange(response.Items);
                    hasMoreItems = response.HasMore;
                    afterCursor = response.AfterCursor;
                }
            }
            catch (Exception)
            {
                // Once this is set, the error branch wins in BuildRenderTree and the grid is
                // hidden until the next full load clears it.
                errorMessage = L.T("buscarProducto.errorCargarMas");
            }
            finally
            {
                isLoadingMore = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Only records the row; the dialog stays open until the select button is clicked.
        /// </summary>
        private void OnRowSelect(WhatsAppItemDto item)
        {
            selectedItem = item;
        }

        private void CancelarClick()
        {
            // The caller receives a null result, the same as when no product is chosen.
            DialogService.Close(null);
        }

        private void SeleccionarClick()
        {
            // Guards the case where the button is clicked while no row is selected; the dialog
            // then stays open.
            if (selectedItem != null)
            {
                DialogService.Close(selectedItem);
            }
        }
    }
}
