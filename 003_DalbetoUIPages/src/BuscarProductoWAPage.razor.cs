/*
 * Lets a user browse or search a WhatsApp product catalog through a backend API, then link a
 * chosen item to an article, copy its data into that article, or import it as a new article. The
 * render tree is built by hand. BuildRenderTree picks a loading, error, results or empty view from
 * isLoading, errorMessage, items and searchPerformed, and CargarItems and CargarMasClick set those
 * fields. CargarItems resets the list and cursor and fetches a first page of up to 20 items.
 * CargarMasClick appends further pages using afterCursor and the query saved in cursorQuery, so
 * each new search must start in CargarItems. Without an ArticuloId the row actions import new
 * articles; with one they link or copy into that article, and a "variacion" query value sends the
 * user back to the parent article afterwards.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using System.Net.Http.Json;
using Dalbeto.UI.Services;
using Dalbeto.Shared.Models.DTOs;

namespace Dalbeto.UI.Pages;

/// <summary>
/// With an ArticuloId segment the page works on that existing article; without it esNuevo is true
/// and only the import action is offered.
/// </summary>
[Route("/buscar-producto-wa/{ArticuloId}")]
[Route("/buscar-producto-wa")]
public class BuscarProductoWAPage : ComponentBase
{
    /// <summary>
    /// Drives both the full-page spinner in BuildRenderTree and the busy state of the search
    /// button; isLoadingMore only affects the "load more" button, so the grid stays visible while
    /// paging.
    /// </summary>
    private bool isLoading;
    private bool isLoadingMore;
    /// <summary>
    /// Bound two-way to the text box with Immediate, so it holds the current text when Enter or the
    /// search button reads it.
    /// </summary>
    private string searchQuery = "";
    /// <summary>
    /// Set to true only after a successful response and never reset, so the empty-results alert
    /// cannot appear before the first load has answered.
    /// </summary>
    private bool searchPerformed;
    /// <summary>
    /// Takes precedence over the results in BuildRenderTree. Only CargarItems clears it, so a
    /// failed "load more" hides the rows already loaded until the next search.
    /// </summary>
    private string errorMessage;
    /// <summary>
    /// Replaced by CargarItems with the response list and extended in place by CargarMasClick.
    /// </summary>
    private List<WhatsAppItemDto> items = new List<WhatsAppItemDto>();
    private int totalItems;
    private bool hasMoreItems;
    /// <summary>
    /// Paging cursor returned by the last response and sent back as the "after" parameter; it is
    /// cleared at the start of every new search.
    /// </summary>
    private string afterCursor;
    /// <summary>
    /// Query of the search that produced the current list, so paging continues that search even if
    /// the text box was edited since.
    /// </summary>
    private string cursorQuery;
    /// <summary>
    /// Sent as "limit" on every catalog request, both first page and later pages.
    /// </summary>
    private const int PageSize = 20;

    /// <summary>
    /// One catalog product as deserialized from the API; RetailerId is the value posted to the
    /// link, copy and import endpoints and the key for the per-row busy flag.
    /// </summary>
    public class WhatsAppItemDto
    {
        public string RetailerId { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Nullable because the catalog may return an item without a price.
        /// </summary>
        public decimal? Price { get; set; }
        public string Availability { get; set; } // "in stock" o "out of stock"
        public string ImageUrl { get; set; }
    }

    /// <summary>
    /// Response of the catalog endpoint; a non-empty Error is treated as a failure by CargarItems
    /// even when the call itself succeeded.
    /// </summary>
    public class WhatsAppSearchResultDto
    {
        public List<WhatsAppItemDto> Items { get; set; }
        public int Total { get; set; }
        /// <summary>
        /// Controls whether the "load more" button is rendered under the grid.
        /// </summary>
        public bool HasMore { get; set; }
        public string AfterCursor { get; set; }
        public string Error { get; set; }
    }

    /// <summary>
    /// Route value of the article being edited; null or empty switches the page into import mode
    /// through esNuevo.
    /// </summary>
    [Parameter] public string ArticuloId { get; set; }
    /// <summary>
    /// Read from the "variacion" query string. When present, ArticuloId is treated as a variation
    /// and the success paths navigate to this parent article instead.
    /// </summary>
    [SupplyParameterFromQuery(Name = "variacion")] public string ArticuloPadreId { get; set; }
    private bool esVariacion => !string.IsNullOrEmpty(ArticuloPadreId);
    private bool esNuevo => string.IsNullOrEmpty(ArticuloId);

    [Inject] private ILocalizationService L { get; set; }
    [Inject] private IGlobalStateService GlobalState { get; set; }
    [Inject] private NotificationService NotificationService { get; set; }
    [Inject] private IJSRuntime JSRuntime { get; set; }
    [Inject] private NavigationManager NavigationManager { get; set; }
    [Inject] private IDataService DataService { get; set; }

    /// <summary>
    /// The four views are exclusive and checked in order. Example: a search that succeeds with zero
    /// items leaves isLoading false, errorMessage null, items empty and searchPerformed true, so
    /// RenderEmpty is shown. Each branch has its own sequence number so the diff can tell them
    /// apart.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, L.T("buscarProductoPage.tituloWA"))));
        builder.CloseComponent();

        builder.OpenComponent<RadzenStack>(2);
        builder.AddAttribute(3, "Gap", "1rem");
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(content =>
        {
            // Passing the method groups here turns each Render method into a RenderFragment
            // rendered inside the stack.
            content.AddContent(0, RenderHeader);
            content.AddContent(1, RenderSearchBox);
            if (isLoading)
                content.AddContent(2, RenderLoading);
            else if (errorMessage != null)
                content.AddContent(3, RenderError);
            else if (items != null && items.Count > 0)
                content.AddContent(4, RenderResults);
            else if (searchPerformed)
                content.AddContent(5, RenderEmpty);
        }));
        builder.CloseComponent();
    }

    private void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenRow>(0);
        builder.AddAttribute(1, "AlignItems", AlignItems.Center);
        builder.AddAttribute(2, "JustifyContent", JustifyContent.SpaceBetween);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenComponent<RadzenColumn>(0);
            row.AddAttribute(1, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<RadzenStack>(0);
                column.AddAttribute(1, "Orientation", Orientation.Horizontal);
                column.AddAttribute(2, "AlignItems", AlignItems.Center);
                column.AddAttribute(3, "Gap", "0.5rem");
                column.AddAttribute(4, "ChildContent", (RenderFragment)(stack =>
                {
                    stack.OpenComponent<RadzenImage>(0);
                    stack.AddAttribute(1, "Path", "images/whatsapp-logo.png");
                    stack.AddAttribute(2, "Style", "height: 24px");
                    // Raw HTML handler that hides the logo if the image file fails to load, so no
                    // broken-image icon shows.
                    stack.AddAttribute(3, "onerror", "this.style.display='none'");
                    stack.CloseComponent();

                    stack.OpenComponent<RadzenText>(4);
                    // Import mode gets its own heading; otherwise the same title as the page tab
                    // is shown.
                    stack.AddAttribute(5, "Text", esNuevo ? L.T("buscarProductoPage.importarWA") : L.T("buscarProductoPage.tituloWA"));
                    stack.AddAttribute(6, "TextStyle", TextStyle.H5);
                    stack.AddAttribute(7, "Style", "margin: 0");
                    stack.CloseComponent();
                }));
                column.CloseComponent();
            }));
            row.CloseComponent();

            row.OpenComponent<RadzenColumn>(2);
            row.AddAttribute(3, "Style", "text-align: right");
            row.AddAttribute(4, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<RadzenButton>(0);
                column.AddAttribute(1, "Text", L.T("buscarProductoPage.volver"));
                column.AddAttribute(2, "Icon", "arrow_back");
                column.AddAttribute(3, "ButtonStyle", ButtonStyle.Light);
                column.AddAttribute(4, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, VolverClick));
                column.CloseComponent();
            }));
            row.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderSearchBox(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenCard>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<RadzenRow>(0);
            card.AddAttribute(1, "AlignItems", AlignItems.Center);
            card.AddAttribute(2, "Gap", "0.5rem");
            card.AddAttribute(3, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenColumn>(0);
                row.AddAttribute(1, "Size", 10);
                row.AddAttribute(2, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenTextBox>(0);
                    column.AddAttribute(1, "Placeholder", L.T("buscarProductoPage.placeholder"));
                    column.AddAttribute(2, "Style", "width: 100%");
                    // Handles keys on the text box itself; OnSearchKeyDown acts only on Enter.
                    column.AddAttribute(3, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnSearchKeyDown));
                    column.AddAttribute(4, "Value", searchQuery);
                    // ValueChanged together with Value and ValueExpression form the binding for
                    // searchQuery; Immediate makes the box report changes on each keystroke
                    // instead of on blur, so pressing Enter searches the text just typed.
                    column.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { searchQuery = value; }));
                    column.AddAttribute(6, "ValueExpression", (Expression<Func<string>>)(() => searchQuery));
                    column.AddAttribute(7, "Immediate", true);
                    column.CloseComponent();
                }));
                row.CloseComponent();

                row.OpenComponent<RadzenColumn>(3);
                row.AddAttribute(4, "Size", 2);
                row.AddAttribute(5, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenButton>(0);
                    column.AddAttribute(1, "Icon", "search");
                    column.AddAttribute(2, "Text", L.T("buscarProductoPage.buscar"));
                    column.AddAttribute(3, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, BuscarClick));
                    // Shows a busy indicator on the button while a first-page load runs.
                    column.AddAttribute(4, "IsBusy", isLoading);
                    column.AddAttribute(5, "Style", "width: 100%");
                    column.CloseComponent();
                }));
                row.CloseComponent();
            }));
            card.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderLoading(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenStack>(0);
        builder.AddAttribute(1, "AlignItems", AlignItems.Center);
        builder.AddAttribute(2, "JustifyContent", JustifyContent.Center);
        builder.AddAttribute(3, "Style", "padding: 2rem");
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<RadzenProgressBarCircular>(0);
            stack.AddAttribute(1, "ShowValue", false);
            stack.AddAttribute(2, "Mode", ProgressBarMode.Indeterminate);
            stack.AddAttribute(3, "Size", ProgressBarCircularSize.Medium);
            stack.CloseComponent();

            stack.OpenComponent<RadzenText>(4);
            stack.AddAttribute(5, "Text", L.T("buscarProductoPage.cargando"));
            stack.AddAttribute(6, "TextStyle", TextStyle.Caption);
            stack.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderError(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenAlert>(0);
        builder.AddAttribute(1, "AlertStyle", AlertStyle.Danger);
        builder.AddAttribute(2, "Variant", Variant.Flat);
        builder.AddAttribute(3, "Shade", Shade.Default);
        // Shows either the localized failure text or the Error string the backend returned.
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(alert => alert.AddContent(0, errorMessage)));
        builder.CloseComponent();
    }

    private void RenderEmpty(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenAlert>(0);
        builder.AddAttribute(1, "AlertStyle", AlertStyle.Info);
        builder.AddAttribute(2, "Variant", Variant.Flat);
        builder.AddAttribute(3, "Shade", Shade.Default);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(alert => alert.AddContent(0, L.T("buscarProductoPage.sinProductos"))));
        builder.CloseComponent();
    }

    private void RenderResults(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenText>(0);
        builder.AddAttribute(1, "TextStyle", TextStyle.Caption);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(text =>
            text.AddContent(0, string.Format(L.T("buscarProductoPage.productosEncontrados"), totalItems))));
        builder.CloseComponent();

        builder.OpenComponent<RadzenDataGrid<WhatsAppItemDto>>(3);
        builder.AddAttribute(4, "Data", items);
        builder.AddAttribute(5, "AllowSorting", true);
        builder.AddAttribute(6, "AllowFiltering", false);
        builder.AddAttribute(7, "Style", "min-height: 400px");
        builder.AddAttribute(8, "SelectionMode", DataGridSelectionMode.Single);
        // Column definitions are built by RenderColumns and passed as the grid's Columns fragment.
        builder.AddAttribute(9, "Columns", (RenderFragment)RenderColumns);
        builder.CloseComponent();

        // Only rendered when the last response reported more pages.
        if (hasMoreItems)
        {
            builder.OpenComponent<RadzenStack>(10);
            builder.AddAttribute(11, "Orientation", Orientation.Horizontal);
            builder.AddAttribute(12, "JustifyContent", JustifyContent.Center);
            builder.AddAttribute(13, "Gap", "0.5rem");
            builder.AddAttribute(14, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<RadzenButton>(0);
                stack.AddAttribute(1, "Text", L.T("buscarProductoPage.cargarMas"));
                stack.AddAttribute(2, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CargarMasClick));
                // Busy state comes from isLoadingMore, so only this button spins while a page is
                // appended.
                stack.AddAttribute(3, "IsBusy", isLoadingMore);
                stack.AddAttribute(4, "Variant", Variant.Text);
                stack.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }

    private void RenderColumns(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenDataGridColumn<WhatsAppItemDto>>(0);
        builder.AddAttribute(1, "Width", "90px");
        builder.AddAttribute(2, "Sortable", false);
        builder.AddAttribute(3, "Title", "");
        builder.AddAttribute(4, "TextAlign", TextAlign.Center);
        // Thumbnail column; rows without an ImageUrl get an empty cell rather than a broken image.
        builder.AddAttribute(5, "Template", (RenderFragment<WhatsAppItemDto>)(item => cell =>
        {
            if (!string.IsNullOrEmpty(item.ImageUrl))
            {
                cell.OpenElement(0, "img");
                cell.AddAttribute(1, "src", item.ImageUrl);
                cell.AddAttribute(2, "style", "width: 60px; height: 60px; object-fit: contain; border-radius: 4px; display: block; margin: 0 auto");
                cell.CloseElement();
            }
        }));
        builder.CloseComponent();

        builder.OpenComponent<RadzenDataGridColumn<WhatsAppItemDto>>(6);
        builder.AddAttribute(7, "Property", "RetailerId");
        builder.AddAttribute(8, "Title", L.T("buscarProductoPage.id"));
        builder.AddAttribute(9, "Width", "140px");
        builder.CloseComponent();

        builder.OpenComponent<RadzenDataGridColumn<WhatsAppItemDto>>(10);
        builder.AddAttribute(11, "Property", "Name");
        builder.AddAttribute(12, "Title", L.T("buscarProductoPage.nombre"));
        builder.CloseComponent();

        builder.OpenComponent<RadzenDataGridColumn<WhatsAppItemDto>>(13);
        builder.AddAttribute(14, "Property", "Price");
        builder.AddAttribute(15, "Title", L.T("buscarProductoPage.precio"));
        builder.AddAttribute(16, "Width", "120px");
        // Formats the price with two decimals after a dollar sign; for example 1234.5 becomes "$
        // 1,234.50" under a culture that uses comma grouping and a dot decimal.
        builder.AddAttribute(17, "FormatString", "$ {0:N2}");
        builder.CloseComponent();

        builder.OpenComponent<RadzenDataGridColumn<WhatsAppItemDto>>(18);
        builder.AddAttribute(19, "Property", "Availability");
        builder.AddAttribute(20, "Title", L.T("buscarProductoPage.disponibilidad"));
        builder.AddAttribute(21, "Width", "120px");
        builder.AddAttribute(22, "Template", (RenderFragment<WhatsAppItemDto>)(item => cell =>
        {
            // Exact string match: only "in stock" gets the green badge with localized text. Any
            // other value, including "out of stock", is shown raw in a warning badge.
            if (item.Availability == "in stock")
            {
                cell.OpenComponent<RadzenBadge>(0);
                cell.AddAttribute(1, "BadgeStyle", BadgeStyle.Success);
                cell.AddAttribute(2, "Text", L.T("buscarProductoPage.enStock"));
                cell.CloseComponent();
            }
            else
            {
                cell.OpenComponent<RadzenBadge>(3);
                cell.AddAttribute(4, "BadgeStyle", BadgeStyle.Warning);
                cell.AddAttribute(5, "Text", item.Availability);
                cell.CloseComponent();
            }
        }));
        builder.CloseComponent();

        builder.OpenComponent<RadzenDataGridColumn<WhatsAppItemDto>>(23);
        builder.AddAttribute(24, "Width", "90px");
        builder.AddAttribute(25, "Sortable", false);
        builder.AddAttribute(26, "Title", "");
        builder.AddAttribute(27, "Template", (RenderFragment<WhatsAppItemDto>)(item => cell =>
        {
            cell.OpenComponent<RadzenStack>(0);
            cell.AddAttribute(1, "Orientation", Orientation.Horizontal);
            cell.AddAttribute(2, "Gap", "0.25rem");
            cell.AddAttribute(3, "ChildContent", (RenderFragment)(actions =>
            {
                // Linking needs an existing article, so the select button is left out in import
                // mode.
                if (!esNuevo)
                {
                    actions.OpenComponent<RadzenButton>(0);
                    actions.AddAttribute(1, "Icon", "check");
                    actions.AddAttribute(2, "ButtonStyle", ButtonStyle.Primary);
                    actions.AddAttribute(3, "Size", ButtonSize.Small);
                    // The lambda captures this row's item, so each button acts on its own product.
                    actions.AddAttribute(4, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => SeleccionarItem(item)));
                    actions.AddAttribute(5, "title", "Seleccionar");
                    actions.CloseComponent();
                }

                actions.OpenComponent<RadzenButton>(6);
                actions.AddAttribute(7, "Icon", "content_copy");
                actions.AddAttribute(8, "ButtonStyle", ButtonStyle.Primary);
                actions.AddAttribute(9, "Size", ButtonSize.Small);
                actions.AddAttribute(10, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => CopiarItem(item)));
                // Compares against the RetailerId being processed, so only the clicked row's copy
                // button spins. Only one copy is tracked at a time.
                actions.AddAttribute(11, "IsBusy", itemCopiando == item.RetailerId);
                actions.AddAttribute(12, "title", "Copiar a nuevo articulo");
                actions.CloseComponent();
            }));
            cell.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Localization is initialized before the first load because CargarItems and the render methods
    /// read texts through L. The first load runs with no query, listing the catalog from its start.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await L.InitializeAsync();
        await CargarItems();
    }

    /// <summary>
    /// Starts a fresh listing. It clears errors, cursor and rows, fetches one page, and on success
    /// replaces items, total, paging state and searchPerformed. On a null result, a backend Error
    /// or an exception it sets errorMessage instead.
    /// </summary>
    private async Task CargarItems(string query = null)
    {
        try
        {
            isLoading = true;
            // Clearing these before the request keeps a failed search from paging with the
            // previous search's cursor.
            errorMessage = null;
            afterCursor = null;
            cursorQuery = query;
            items.Clear();
            // Renders the spinner before the request is awaited; otherwise the loading view would
            // not appear until the call finished.
            StateHasChanged();

            // A blank or whitespace query lists without a search filter. For example "caja 10" is
            // escaped into search=caja%2010&limit=20.
            string url = string.IsNullOrWhiteSpace(query)
                ? $"api/whatsapp-catalog/products?limit={PageSize}"
                : $"api/whatsapp-catalog/products?search={Uri.EscapeDataString(query)}&limit={PageSize}";

            var result = await DataService.GetAsync<WhatsAppSearchResultDto>(url);

            // A null result is reported with its own localized message, separate from exceptions.
            if (result == null)
            {
                errorMessage = L.T("buscarProductoPage.sinRespuesta");
            }
            else if (!string.IsNullOrEmpty(result.Error))
            {
                errorMessage = result.Error;
            }
            else
            {
                totalItems = result.Total;
                // Assigns a new list object; a missing Items becomes an empty list, so items is
                // never null afterwards.
                items = result.Items ?? new List<WhatsAppItemDto>();
                hasMoreItems = result.HasMore;
                afterCursor = result.AfterCursor;
                searchPerformed = true;
            }
        }
        catch (Exception ex)
        {
            // The exception detail is dropped and a generic localized message is shown.
            errorMessage = L.T("buscarProductoPage.errorCargar");
        }
        finally
        {
            // Runs on every path, so the spinner never stays on after a failure.
            isLoading = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Uses the current text box value as the new search query.
    /// </summary>
    private async Task BuscarClick()
    {
        await CargarItems(searchQuery);
    }

    /// <summary>
    /// Enter in the search box starts the same search as the button.
    /// </summary>
    private async Task OnSearchKeyDown(Microsoft.AspNetCore.Components.Web.KeyboardEventArgs args)
    {
        if (args.Key == "Enter")
        {
            await CargarItems(searchQuery);
        }
    }

    /// <summary>
    /// Appends the next page to the current list. It does not touch isLoading, so the grid stays on
    /// screen with only the button busy.
    /// </summary>
    private async Task CargarMasClick()
    {
        try
        {
            isLoadingMore = true;
            StateHasChanged();

            // Llamar al backend con cursor para paginación
            string url;
            // Uses cursorQuery rather than searchQuery so the cursor is combined with the search
            // that produced it.
            if (!string.IsNullOrWhiteSpace(cursorQuery))
            {
                // A null cursor is sent as an empty "after" value, never the text "null".
                url = $"api/whatsapp-catalog/products?search={Uri.EscapeDataString(cursorQuery)}&limit={PageSize}&after={Uri.EscapeDataString(afterCursor ?? "")}";
            }
            else
            {
                url = $"api/whatsapp-catalog/products?limit={PageSize}&after={Uri.EscapeDataString(afterCursor ?? "")}";
            }

            var result = await DataService.GetAsync<WhatsAppSearchResultDto>(url);
            // A null result or null Items leaves the rows, hasMoreItems and cursor unchanged. An
            // Error field in the response is not checked on this path.
            if (result?.Items != null)
            {
                items.AddRange(result.Items);
                hasMoreItems = result.HasMore;
                afterCursor = result.AfterCursor;
            }
        }
        catch (Exception ex)
        {
            // Because errorMessage wins in BuildRenderTree, this replaces the grid with the error
            // alert until a new search runs.
            errorMessage = L.T("buscarProductoPage.errorCargarMas");
        }
        finally
        {
            isLoadingMore = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Links the chosen catalog product to the current article by posting its RetailerId. It is
    /// offered only when an ArticuloId exists. On success it notifies and returns to the article
    /// editor; otherwise it shows the server error or a localized fallback.
    /// </summary>
    private async Task SeleccionarItem(WhatsAppItemDto item)
    {
        try
        {
            var response = await DataService.PostAsync<ApiResponse>($"api/articulos/{ArticuloId}/vincular-wa", new { item.RetailerId });
            // Comparing with true treats a null response the same as a failed one.
            if (response?.Success == true)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Success,
                    Summary = L.T("buscarProductoPage.vinculado"),
                    Detail = string.Format(L.T("buscarProductoPage.vinculadoA"), item.RetailerId),
                    Duration = 3000
                });
                // A variation returns to its parent's editor with tab=2 and vid set to the
                // variation; a plain article returns to its own editor.
                if (esVariacion)
                    NavigationManager.NavigateTo($"/edit-articulo/{ArticuloPadreId}?tab=2&vid={ArticuloId}", forceLoad: false, replace: false);
                else
                    NavigationManager.NavigateTo($"/edit-articulo/{ArticuloId}", forceLoad: false, replace: false);
            }
            else
            {
                // Prefers the error text returned by the server and falls back to a localized
                // message.
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("common.error"),
                    Detail = response?.Error ?? L.T("buscarProductoPage.errorVincular"),
                });
            }
        }
        catch (Exception ex)
        {
            // Any exception from the call ends in a generic notification; the page stays as it is.
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("buscarProductoPage.errorVincularProducto"),
            });
        }
    }

    /// <summary>
    /// In import mode it creates a new article from the catalog item and opens it. Otherwise it
    /// copies the item's data into the current article and returns to its editor. itemCopiando
    /// marks the row as busy for the whole call.
    /// </summary>
    private async Task CopiarItem(WhatsAppItemDto item)
    {
        try
        {
            // Set before the first await so the clicked row's button shows busy right away.
            itemCopiando = item.RetailerId;
            StateHasChanged();
            if (esNuevo)
            {
                // Crear artículo nuevo importando desde WhatsApp
                var nuevoResponse = await DataService.PostAsync<ApiResponse<ArticuloCreatedDto>>(
                    "api/articulos/importar-wa", new { item.RetailerId });
                // Success alone is not enough; Data is needed to get the new article's Id.
                if (nuevoResponse?.Success == true && nuevoResponse.Data != null)
                {
                    NotificationService.Notify(new NotificationMessage
                    {
                        Severity = NotificationSeverity.Success,
                        Summary = L.T("buscarProductoPage.articuloCreado"),
                        Detail = string.Format(L.T("buscarProductoPage.articuloCreadoDetalle"), item.Name),
                        Duration = 4000
                    });
                    // The cast turns the decimal Id into an integer for the route; for example
                    // 42.0 becomes "42" rather than "42.0".
                    NavigationManager.NavigateTo($"/edit-articulo/{(long)nuevoResponse.Data.Id}", forceLoad: false, replace: false);
                }
                else
                {
                    NotificationService.Notify(new NotificationMessage
                    {
                        Severity = NotificationSeverity.Error,
                        Summary = L.T("common.error"),
                        Detail = nuevoResponse?.Error ?? L.T("buscarProductoPage.errorCrearArticulo"),
                    });
                }
            }
            else
            {
                // Copiar datos a artículo existente
                var response = await DataService.PostAsync<ApiResponse>($"api/articulos/{ArticuloId}/copiar-wa", new { item.RetailerId });
                // A null response counts as failure, as in SeleccionarItem.
                if (response?.Success == true)
                {
                    NotificationService.Notify(new NotificationMessage
                    {
                        Severity = NotificationSeverity.Success,
                        Summary = L.T("buscarProductoPage.datosCopiados"),
                        Detail = string.Format(L.T("buscarProductoPage.datoscopiadosDetalle"), item.Name),
                        Duration = 3000
                    });
                    // Same return path as after linking: the parent's variations tab for a
                    // variation, otherwise the article itself.
                    if (esVariacion)
                        NavigationManager.NavigateTo($"/edit-articulo/{ArticuloPadreId}?tab=2&vid={ArticuloId}", forceLoad: false, replace: false);
                    else
                        NavigationManager.NavigateTo($"/edit-articulo/{ArticuloId}", forceLoad: false, replace: false);
                }
                else
                {
                    // Falls back to a localized message when the server gave no error text.
                    NotificationService.Notify(new NotificationMessage
                    {
                        Severity = NotificationSeverity.Error,
                        Summary = L.T("common.error"),
                        Detail = response?.Error ?? L.T("buscarProductoPage.errorCopiarDatos"),
                    });
                }
            }
        }
        catch (Exception ex)
        {
            // Any exception from the call ends in a generic notification.
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("buscarProductoPage.errorProcesar"),
            });
        }
        finally
        {
            // Runs even after navigating away, so the busy flag never stays set on failure.
            itemCopiando = null;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Goes back through browser history rather than to a fixed route, returning to whichever page
    /// opened this one.
    /// </summary>
    private async Task VolverClick()
    {
        await JSRuntime.InvokeVoidAsync("window.history.back");
    }

    /// <summary>
    /// RetailerId of the row whose copy or import is running; null when none is running.
    /// </summary>
    private string itemCopiando;

    // DTOs
    public class ArticuloCreatedDto
    {
        /// <summary>
        /// Declared as decimal; CopiarItem casts it to long before building the editor route.
        /// </summary>
        public decimal Id { get; set; }
    }
}
