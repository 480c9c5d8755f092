/*
 * Builds a routed Blazor page that searches rental articles through the data service and lists
 * them in a Radzen grid that can be driven from the keyboard. The chosen article goes back to the
 * previous page through local storage, and the page then steps back in browser history. The render
 * tree is built by hand and reads the shared fields articulos, selectedArticulo, selectedIndex and
 * isLoading. After the first render, a document-level JavaScript keydown handler calls back into
 * the JSInvokable methods through a DotNetObjectReference. DisposeAsync removes that handler and
 * releases the reference.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using Blazored.LocalStorage;
using Dalbeto.UI.Services;
using System.Text.Json.Serialization;

namespace Dalbeto.UI.Pages
{
    /// <summary>
    /// The page can be opened with a search query parameter, and OnInitializedAsync then loads
    /// results straight away.
    /// </summary>
    [Route("/buscararticulosalquiler")]
    public class BuscarArticulosAlquiler : ComponentBase, IAsyncDisposable
    {
        /// <summary>
        /// This service is only awaited once, in OnInitializedAsync, before the page reads its
        /// query.
        /// </summary>
        [Inject] private ILocalizationService L { get; set; }
        [Inject] private ILocalStorageService LocalStorage { get; set; }
        [Inject] private NotificationService NotificationService { get; set; }
        [Inject] private IJSRuntime JSRuntime { get; set; }
        [Inject] private NavigationManager NavigationManager { get; set; }
        [Inject] private IDataService DataService { get; set; }

        /// <summary>
        /// Captured after the grid first renders and stays null before that, so OnArrowKey reads it
        /// through null checks to get the sorted view and current page.
        /// </summary>
        private RadzenDataGrid<ArticuloAlqItem> grid0;
        private RadzenTextBox searchBox;

        /// <summary>
        /// Holds the current result list, which LoadData replaces as a whole; selectedIndex and row
        /// highlighting are positions in this list, not in the grid's sorted view.
        /// </summary>
        private List<ArticuloAlqItem> articulos = new();
        private string searchText = "";
        /// <summary>
        /// Index in articulos of the highlighted row, or -1 when nothing is highlighted;
        /// OnRowRender and OnEnterPressed both rely on it.
        /// </summary>
        private int selectedIndex = -1;
        /// <summary>
        /// Holds the same row as an object; the Seleccionar button is shown only while it is
        /// non-null.
        /// </summary>
        private ArticuloAlqItem? selectedArticulo = null;
        private bool isLoading = false;

        /// <summary>
        /// Created on the first render and handed to JavaScript so the keydown handler can call
        /// back; DisposeAsync releases it.
        /// </summary>
        private DotNetObjectReference<BuscarArticulosAlquiler>? _dotNetRef;

        /// <summary>
        /// CSS for the row-selected-nav class that OnRowRender puts on the highlighted row, so
        /// arrow-key movement stays visible.
        /// </summary>
        private const string SelectedRowStyle = "<style>\r\n    tr.row-selected-nav, .rz-data-grid .rz-datatable-tbody tr.row-selected-nav > td {\r\n        background-color: rgba(var(--rz-primary-rgb, 25, 118, 210), 0.18) !important;\r\n        outline: 2px solid var(--rz-primary, #1976d2);\r\n        outline-offset: -2px;\r\n    }\r\n</style>";

        /// <summary>
        /// Sequence numbers are fixed literals because Blazor diffs the tree by them; each number
        /// must stay unique within its own builder.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, "Buscar Artículos - Alquiler")));
            builder.CloseComponent();

            // Added as raw markup on every render, so the highlight style exists whenever the grid
            // does.
            builder.AddMarkupContent(2, SelectedRowStyle);

            builder.OpenComponent<RadzenStack>(3);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)RenderPageContent);
            builder.CloseComponent();
        }

        /// <summary>
        /// Each nested RenderFragment gets its own builder, which is why sequence numbers restart
        /// at 0 inside each lambda.
        /// </summary>
        private void RenderPageContent(RenderTreeBuilder builder)
        {
            // Header
            builder.OpenComponent<RadzenRow>(0);
            builder.AddAttribute(1, "AlignItems", AlignItems.Normal);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenColumn>(0);
                row.AddAttribute(1, "Size", (int?)12);
                row.AddAttribute(2, "ChildContent", (RenderFragment)(col =>
                {
                    col.OpenComponent<RadzenText>(0);
                    col.AddAttribute(1, "Text", "Buscar Artículos");
                    col.AddAttribute(2, "TextStyle", TextStyle.H3);
                    col.AddAttribute(3, "TagName", TagName.H1);
                    col.AddAttribute(4, "Style", "margin: 0; height: 43px");
                    col.CloseComponent();
                }));
                row.CloseComponent();
            }));
            builder.CloseComponent();

            // Search box
            builder.OpenComponent<RadzenRow>(3);
            builder.AddAttribute(4, "AlignItems", AlignItems.Center);
            builder.AddAttribute(5, "Style", "margin-bottom: 10px");
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenColumn>(0);
                row.AddAttribute(1, "Style", "flex-grow: 1");
                row.AddAttribute(2, "ChildContent", (RenderFragment)(col =>
                {
                    col.OpenComponent<RadzenTextBox>(0);
                    col.AddAttribute(1, "Placeholder", "Buscar por nombre o código y presione Enter...");
                    col.AddAttribute(2, "Style", "width: 100%");
                    // Typing only updates searchText; a search runs only when Enter is pressed in
                    // SearchKeyPress.
                    col.AddAttribute(3, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSearchInput));
                    col.AddAttribute(4, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, SearchKeyPress));
                    // Binding Value to searchText keeps the typed text when the page re-renders,
                    // including text taken from the query string.
                    col.AddAttribute(5, "Value", searchText);
                    // The JavaScript key handler finds the box by this id to move focus into it.
                    col.AddAttribute(6, "id", "buscar-art-alq-input");
                    col.AddComponentReferenceCapture(7, reference => searchBox = (RadzenTextBox)reference);
                    col.CloseComponent();
                }));
                row.CloseComponent();
            }));
            builder.CloseComponent();

            // Results
            builder.OpenComponent<RadzenDataGrid<ArticuloAlqItem>>(7);
            // The grid pages and sorts this in-memory list, which LoadData limits to a pageSize of
            // 50 per request.
            builder.AddAttribute(8, "Data", (IEnumerable<ArticuloAlqItem>)articulos);
            builder.AddAttribute(9, "AllowPaging", true);
            builder.AddAttribute(10, "AllowSorting", true);
            builder.AddAttribute(11, "ShowPagingSummary", true);
            builder.AddAttribute(12, "PageSizeOptions", (IEnumerable<int>)new[] { 10, 20, 30 });
            builder.AddAttribute(13, "RowSelect", EventCallback.Factory.Create<ArticuloAlqItem>(this, OnRowSelect));
            builder.AddAttribute(14, "RowDoubleClick", EventCallback.Factory.Create<DataGridRowMouseEventArgs<ArticuloAlqItem>>(this, OnRowDoubleClick));
            // Called for each rendered row so the row matching selectedIndex gets the highlight
            // class.
            builder.AddAttribute(15, "RowRender", new Action<RowRenderEventArgs<ArticuloAlqItem>>(OnRowRender));
            builder.AddAttribute(16, "EmptyText", "Escriba en el buscador y presione Enter");
            builder.AddAttribute(17, "IsLoading", isLoading);
            builder.AddAttribute(18, "ColumnWidth", "150px");
            builder.AddAttribute(19, "Columns", (RenderFragment)RenderColumns);
            builder.AddComponentReferenceCapture(20, reference => grid0 = (RadzenDataGrid<ArticuloAlqItem>)reference);
            builder.CloseComponent();

            // Buttons
            builder.OpenComponent<RadzenRow>(21);
            builder.AddAttribute(22, "JustifyContent", JustifyContent.End);
            builder.AddAttribute(23, "Style", "margin-top: 20px; width: 100%");
            builder.AddAttribute(24, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenButton>(0);
                row.AddAttribute(1, "Text", "Seleccionar");
                row.AddAttribute(2, "Size", ButtonSize.Large);
                row.AddAttribute(3, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, FinalizarClick));
                // Hidden until a row is selected, so FinalizarClick normally finds
                // selectedArticulo set.
                row.AddAttribute(4, "Visible", selectedArticulo != null);
                row.CloseComponent();

                row.OpenComponent<RadzenButton>(5);
                row.AddAttribute(6, "Text", "Volver");
                row.AddAttribute(7, "Size", ButtonSize.Large);
                row.AddAttribute(8, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelarClick));
                row.AddAttribute(9, "Style", "margin-left: 8px");
                row.AddAttribute(10, "ButtonStyle", ButtonStyle.Light);
                row.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void RenderColumns(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenDataGridColumn<ArticuloAlqItem>>(0);
            builder.AddAttribute(1, "Property", "Nombre");
            builder.AddAttribute(2, "Title", "Artículo");
            builder.AddAttribute(3, "MinWidth", "200px");
            // Shows the name with line breaks kept and the code beneath it in muted text; sorting
            // still uses the Nombre property.
            builder.AddAttribute(4, "Template", (RenderFragment<ArticuloAlqItem>)(data => cell =>
            {
                cell.OpenElement(0, "p");
                cell.AddAttribute(1, "style", "white-space: pre-wrap; margin: 0;");
                cell.AddContent(2, data.Nombre);
                cell.CloseElement();
                cell.OpenElement(3, "small");
                cell.AddAttribute(4, "style", "color: var(--rz-text-disabled-color)");
                cell.AddContent(5, data.Codigo);
                cell.CloseElement();
            }));
            builder.CloseComponent();

            builder.OpenComponent<RadzenDataGridColumn<ArticuloAlqItem>>(5);
            builder.AddAttribute(6, "Property", "Stock");
            builder.AddAttribute(7, "Title", "Stock");
            builder.AddAttribute(8, "Width", "90px");
            builder.AddAttribute(9, "TextAlign", TextAlign.End);
            // N0 rounds to whole units with culture grouping, so 1234.7 shows as "1,235" under
            // en-US.
            builder.AddAttribute(10, "FormatString", "{0:N0}");
            builder.CloseComponent();

            builder.OpenComponent<RadzenDataGridColumn<ArticuloAlqItem>>(11);
            builder.AddAttribute(12, "Property", "Precio");
            builder.AddAttribute(13, "Title", "Precio");
            builder.AddAttribute(14, "Width", "110px");
            builder.AddAttribute(15, "TextAlign", TextAlign.End);
            // 1500 renders as "$ 1,500.00" under en-US; the separators follow the current culture.
            builder.AddAttribute(16, "FormatString", "$ {0:N2}");
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            // Awaited before the query is read, so it finishes before the first search starts.
            await L.InitializeAsync();

            var uri = new Uri(NavigationManager.Uri);
            // ParseQueryString URL-decodes values and returns null for a missing key, which the
            // IsNullOrEmpty check covers.
            var queryParams = System.Web.HttpUtility.ParseQueryString(uri.Query);
            var initialSearch = queryParams["search"];
            if (!string.IsNullOrEmpty(initialSearch))
            {
                searchText = initialSearch;
                await LoadData();
            }
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Runs only on the first render because the handler is installed on the whole document
            // and must not be added again.
            if (firstRender)
            {
                _dotNetRef = DotNetObjectReference.Create(this);
                // Defines a global setup function that first removes any earlier handler, so
                // handlers don't stack up. Escape maps to OnEscapePressed. Up/Down map to
                // OnArrowKey with -1/+1, even inside inputs. Enter outside inputs maps to
                // OnEnterPressed. Any other single-character key typed outside an input without
                // Ctrl/Alt/Meta moves focus to the search box.
                await JSRuntime.InvokeVoidAsync("eval", @"window._buscarAlqSetupKeys = function(ref) {
  if (window._buscarAlqKeyHandler) document.removeEventListener('keydown', window._buscarAlqKeyHandler);
  window._buscarAlqDotNetRef = ref;
  window._buscarAlqKeyHandler = function(e) {
    var isInput = e.target.tagName === 'INPUT' || e.target.tagName === 'TEXTAREA' || e.target.tagName === 'SELECT' || e.target.isContentEditable;
    if (e.key === 'Escape') { e.preventDefault(); window._buscarAlqDotNetRef.invokeMethodAsync('OnEscapePressed'); return; }
    if (e.key === 'ArrowDown' || e.key === 'ArrowUp') { e.preventDefault(); window._buscarAlqDotNetRef.invokeMethodAsync('OnArrowKey', e.key === 'ArrowDown' ? 1 : -1); return; }
    if (!isInput && e.key === 'Enter') { e.preventDefault(); window._buscarAlqDotNetRef.invokeMethodAsync('OnEnterPressed'); return; }
    var input = document.getElementById('buscar-art-alq-input');
    if (!input || e.target === input) return;
    if (isInput) return;
    if (e.ctrlKey || e.altKey || e.metaKey) return;
    if (e.key.length === 1) { input.focus(); }
  };
  document.addEventListener('keydown', window._buscarAlqKeyHandler);
}");
                // Must come after the eval call, since this function only exists once that script
                // has run.
                await JSRuntime.InvokeVoidAsync("_buscarAlqSetupKeys", _dotNetRef);
            }
        }

        [JSInvokable]
        public async Task OnEscapePressed()
        {
            // Escape behaves exactly like the Volver button.
            await CancelarClick();
        }

        [JSInvokable]
        public async Task OnArrowKey(int direction)
        {
            if (articulos == null || !articulos.Any()) return;
            var view = grid0?.View?.ToList() ?? articulos;
            // If the selected item is not in the view, IndexOf gives -1, so Down lands on row 0
            // and Up clamps to row 0.
            var current = selectedArticulo != null ? view.IndexOf(selectedArticulo) : -1;
            var viewIndex = Math.Clamp(current + direction, 0, view.Count - 1);
            selectedArticulo = view[viewIndex];
            // Converted back to a list index, because OnRowRender and OnEnterPressed compare
            // positions in articulos.
            selectedIndex = articulos.IndexOf(selectedArticulo);
            if (grid0 != null && grid0.PageSize > 0 && viewIndex / grid0.PageSize != grid0.CurrentPage)
            {
                await grid0.GoToPage(viewIndex / grid0.PageSize);
            }
            // Wrapped in InvokeAsync because this method is entered from JavaScript interop rather
            // than from a Blazor event.
            await InvokeAsync(StateHasChanged);
        }

        [JSInvokable]
        public async Task OnEnterPressed()
        {
            // The bounds check covers -1 and any index left over from an earlier result list.
            if (selectedIndex >= 0 && selectedIndex < (articulos?.Count ?? 0))
            {
                await SelectAndReturn(articulos[selectedIndex]);
            }
        }

        private void OnRowRender(RowRenderEventArgs<ArticuloAlqItem> args)
        {
            // ArticuloAlqItem does not override Equals, so IndexOf matches by reference against
            // the list instances.
            if (articulos != null && articulos.IndexOf(args.Data) == selectedIndex)
            {
                args.Attributes["class"] = "row-selected-nav";
            }
        }

        /// <summary>
        /// Sets isLoading and renders at once so the grid shows its loading state while up to 50
        /// items are fetched. It then resets the selection to the first row. On any exception it
        /// shows an error notification and keeps the previous list. The finally block clears the
        /// flag.
        /// </summary>
        private async Task LoadData()
        {
            try
            {
                isLoading = true;
                StateHasChanged();
                // Blank or whitespace input sends an empty search; otherwise the text is escaped,
                // so "mesa 2" becomes "mesa%202".
                var search = string.IsNullOrWhiteSpace(searchText) ? "" : Uri.EscapeDataString(searchText);
                var result = await DataService.GetPaginatedAsync<ArticuloAlqItem>($"api/alquileres/articulos?search={search}&pageSize=50");
                // A null result or null Data becomes an empty list, which leaves selectedIndex at
                // -1.
                articulos = result?.Data ?? new List<ArticuloAlqItem>();
                selectedIndex = articulos.Any() ? 0 : -1;
                selectedArticulo = selectedIndex >= 0 ? articulos[selectedIndex] : null;
            }
            catch
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = "Error",
                    Detail = "Error al cargar artículos"
                });
            }
            finally
            {
                isLoading = false;
            }
        }

        private void OnSearchInput(ChangeEventArgs args)
        {
            searchText = args.Value?.ToString() ?? "";
        }

        /// <summary>
        /// Enter inside the search box reaches only this method, because the global handler ignores
        /// Enter while focus is in an input.
        /// </summary>
        private async Task SearchKeyPress(KeyboardEventArgs e)
        {
            if (e.Key == "Enter")
            {
                await LoadData();
            }
        }

        private void OnRowSelect(ArticuloAlqItem args)
        {
            selectedArticulo = args;
            if (articulos != null)
            {
                // Keeps selectedIndex in step with a mouse selection, so arrow keys and Enter
                // continue from the clicked row.
                selectedIndex = articulos.IndexOf(args);
            }
        }

        private async Task OnRowDoubleClick(DataGridRowMouseEventArgs<ArticuloAlqItem> args)
        {
            await SelectAndReturn(args.Data);
        }

        /// <summary>
        /// Writes id, name and price first and sets the ready flag to "1" last, then steps back in
        /// history. A null name is stored as an empty string. Id and Precio are stored through
        /// SetItemAsync, while the name and flag are stored as raw strings.
        /// </summary>
        private async Task SelectAndReturn(ArticuloAlqItem art)
        {
            await LocalStorage.SetItemAsync("alquiler_art_id", art.Id);
            await LocalStorage.SetItemAsStringAsync("alquiler_art_nombre", art.Nombre ?? "");
            await LocalStorage.SetItemAsync("alquiler_art_precio", art.Precio);
            await LocalStorage.SetItemAsStringAsync("alquiler_art_ready", "1");
            await JSRuntime.InvokeVoidAsync("window.history.back");
        }

        private async Task FinalizarClick()
        {
            if (selectedArticulo != null)
            {
                await SelectAndReturn(selectedArticulo);
            }
        }

        private async Task CancelarClick()
        {
            // Only the ready flag is set to "0"; the id, name and price keys keep whatever values
            // they held.
            await LocalStorage.SetItemAsStringAsync("alquiler_art_ready", "0");
            await JSRuntime.InvokeVoidAsync("window.history.back");
        }

        /// <summary>
        /// Matched to the API's lowercase JSON property names.
        /// </summary>
        public class ArticuloAlqItem
        {
            [JsonPropertyName("id")] public long Id { get; set; }
            [JsonPropertyName("nombre")] public string Nombre { get; set; }
            [JsonPropertyName("codigo")] public string Codigo { get; set; }
            [JsonPropertyName("stock")] public decimal Stock { get; set; }
            [JsonPropertyName("precio")] public decimal Precio { get; set; }
        }

        /// <summary>
        /// Removes the document keydown handler; any failure of the JavaScript call is ignored so
        /// the .NET reference is still disposed.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            try
            {
                await JSRuntime.InvokeVoidAsync("eval", @"
                    if (window._buscarAlqKeyHandler) {
                        document.removeEventListener('keydown', window._buscarAlqKeyHandler);
                        window._buscarAlqKeyHandler = null;
                    }
                ");
            }
            catch { }
            // Released after the handler is removed, so no remaining listener holds this
            // reference.
            _dotNetRef?.Dispose();
        }
    }
}
