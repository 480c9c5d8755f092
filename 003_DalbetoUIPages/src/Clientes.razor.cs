/*
 * Shows the client list page: a header with an add button, a search box, a loading indicator or a
 * grid of clients, a pager and a total count. Rows come from the server one page at a time.
 * LoadClientes builds a query from currentPage, pageSize and searchText, fetches a paginated
 * result through DataService, and stores the rows and the total count that drive both the grid and
 * the pager. Typing in the search box restarts a 300 ms timer, and only when it fires is the page
 * reset to 1 and the list reloaded; the pager buttons and a successful delete also go through
 * LoadClientes. Add and edit leave the page by navigation, while delete asks for confirmation in a
 * dialog before calling the service.
 */
using System.Linq.Expressions;
using Dalbeto.Shared.Models.DTOs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages;

/// <summary>
/// The page is built in code with RenderTreeBuilder. Each call site keeps its own fixed sequence
/// number so Blazor's diffing can match frames between renders, and the numbers must not be reused
/// or shifted when adding content.
/// </summary>
[Route("/clientes")]
public class Clientes : ComponentBase
{
    [Inject] private ILocalizationService L { get; set; } = default!;
    [Inject] private DialogService DialogService { get; set; } = default!;
    [Inject] private NavigationManager NavigationManager { get; set; } = default!;
    [Inject] private IDataService DataService { get; set; } = default!;

    /// <summary>
    /// Holds only the rows of the current page. It is replaced as a whole after each successful
    /// load and starts empty so the grid always has a non-null source.
    /// </summary>
    private List<ClienteDto> clientes = new();
    /// <summary>
    /// Set by the reference capture when the grid renders. It stays null while only the loading
    /// indicator is in the tree.
    /// </summary>
    private RadzenDataGrid<ClienteDto>? grid;
    /// <summary>
    /// Starts true so the first render shows the spinner before the load started in
    /// OnInitializedAsync completes.
    /// </summary>
    private bool isLoading = true;
    /// <summary>
    /// The server's count of matching clients across all pages, not the length of clientes. It
    /// feeds totalPages and the footer text.
    /// </summary>
    private int totalCount = 0;
    private string searchText = "";
    /// <summary>
    /// Debounce timer for the search box. A new one replaces the old on every keystroke.
    /// </summary>
    private System.Timers.Timer? searchTimer;

    /// <summary>
    /// One-based page number, sent to the server as the page query value.
    /// </summary>
    private int currentPage = 1;
    private int pageSize = 50;
    /// <summary>
    /// The cast to double avoids integer division: 120 clients at 50 per page give 2.4, rounded up
    /// to 3 pages, where plain int division would give 2. With 0 clients the result is 0, which
    /// hides the pager and makes NextPage do nothing.
    /// </summary>
    private int totalPages => (int)Math.Ceiling((double)totalCount / pageSize);

    [Inject]
    private Services.IGlobalStateService GlobalState { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // PageTitle sets the browser document title from the same text key as the heading.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, L.T("clientes.titulo"));
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n\r\n");

        builder.OpenComponent<RadzenStack>(4);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(page =>
        {
            page.OpenComponent<RadzenRow>(6);
            page.AddComponentParameter(7, "AlignItems", AlignItems.Center);
            page.AddAttribute(8, "ChildContent", (RenderFragment)(header =>
            {
                header.OpenComponent<RadzenColumn>(9);
                header.AddComponentParameter(10, "Size", (int?)12);
                header.AddComponentParameter(11, "SizeMD", (int?)4);
                header.AddAttribute(12, "ChildContent", (RenderFragment)(titleColumn =>
                {
                    titleColumn.OpenComponent<RadzenText>(13);
                    titleColumn.AddComponentParameter(14, "Text", L.T("clientes.titulo"));
                    titleColumn.AddComponentParameter(15, "TextStyle", TextStyle.H3);
                    titleColumn.AddComponentParameter(16, "TagName", TagName.H1);
                    titleColumn.AddComponentParameter(17, "style", "margin: 0");
                    titleColumn.CloseComponent();
                }));
                header.CloseComponent();
                header.AddMarkupContent(18, "\r\n        ");

                header.OpenComponent<RadzenColumn>(19);
                header.AddComponentParameter(20, "Size", (int?)12);
                header.AddComponentParameter(21, "SizeMD", (int?)8);
                header.AddAttribute(22, "ChildContent", (RenderFragment)(actionsColumn =>
                {
                    actionsColumn.OpenComponent<RadzenStack>(23);
                    actionsColumn.AddComponentParameter(24, "Orientation", Orientation.Horizontal);
                    actionsColumn.AddComponentParameter(25, "AlignItems", AlignItems.Center);
                    actionsColumn.AddComponentParameter(26, "JustifyContent", JustifyContent.End);
                    actionsColumn.AddComponentParameter(27, "Gap", "0.5rem");
                    actionsColumn.AddAttribute(28, "ChildContent", (RenderFragment)(actions =>
                    {
                        actions.OpenComponent<RadzenButton>(29);
                        actions.AddComponentParameter(30, "Icon", "add_circle_outline");
                        actions.AddComponentParameter(31, "Text", L.T("botones.agregar"));
                        // Leaves this page for the add form; nothing is reloaded here.
                        actions.AddComponentParameter(32, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, AddCliente));
                        actions.AddComponentParameter(33, "Variant", Variant.Flat);
                        actions.CloseComponent();
                    }));
                    actionsColumn.CloseComponent();
                }));
                header.CloseComponent();
            }));
            page.CloseComponent();
            page.AddMarkupContent(34, "\r\n\r\n    ");

            page.OpenComponent<RadzenRow>(35);
            page.AddComponentParameter(36, "AlignItems", AlignItems.Center);
            page.AddComponentParameter(37, "Style", "margin-bottom: 10px");
            page.AddAttribute(38, "ChildContent", (RenderFragment)(searchRow =>
            {
                searchRow.OpenComponent<RadzenColumn>(39);
                searchRow.AddComponentParameter(40, "Style", "flex-grow: 1");
                searchRow.AddAttribute(41, "ChildContent", (RenderFragment)(searchColumn =>
                {
                    searchColumn.OpenComponent<RadzenTextBox>(42);
                    searchColumn.AddComponentParameter(43, "Placeholder", L.T("clientes.buscarPlaceholder"));
                    searchColumn.AddComponentParameter(44, "style", "display: block; width: 100%");
                    // Passed as a raw attribute so every keystroke reaches OnSearch, which starts
                    // the debounce instead of waiting for the box to lose focus.
                    searchColumn.AddComponentParameter(45, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSearch));
                    searchColumn.AddComponentParameter(46, "Value", searchText);
                    // Together with Value and ValueExpression this forms a two-way binding of
                    // searchText. OnSearch also writes searchText, so both paths keep it current.
                    searchColumn.AddComponentParameter(47, "ValueChanged", EventCallback.Factory.Create<string>(this, value => searchText = value));
                    searchColumn.AddComponentParameter(48, "ValueExpression", (Expression<Func<string>>)(() => searchText));
                    searchColumn.CloseComponent();
                }));
                searchRow.CloseComponent();
            }));
            page.CloseComponent();

            // While loading, the grid is removed from the tree and the spinner shown in its place.
            // The search row above stays rendered either way.
            if (isLoading)
            {
                page.OpenComponent<RadzenStack>(49);
                page.AddComponentParameter(50, "AlignItems", AlignItems.Center);
                page.AddComponentParameter(51, "JustifyContent", JustifyContent.Center);
                page.AddComponentParameter(52, "Style", "min-height: 200px");
                page.AddAttribute(53, "ChildContent", (RenderFragment)(loading =>
                {
                    loading.OpenComponent<RadzenProgressBarCircular>(54);
                    loading.AddComponentParameter(55, "ShowValue", false);
                    loading.AddComponentParameter(56, "Mode", ProgressBarMode.Indeterminate);
                    loading.AddComponentParameter(57, "Size", ProgressBarCircularSize.Large);
                    loading.CloseComponent();
                    loading.AddMarkupContent(58, "\r\n            ");
                    loading.OpenComponent<RadzenText>(59);
                    loading.AddComponentParameter(60, "Text", L.T("clientes.cargando"));
                    loading.CloseComponent();
                }));
                page.CloseComponent();
            }
            else
            {
                page.OpenComponent<RadzenDataGrid<ClienteDto>>(61);
                // Only the current page is handed to the grid, so sorting reorders just the rows
                // already loaded, not the whole server result.
                page.AddComponentParameter(62, "Data", (IEnumerable<ClienteDto>)clientes);
                page.AddComponentParameter(63, "AllowFiltering", false);
                page.AddComponentParameter(64, "AllowColumnResize", true);
                page.AddComponentParameter(65, "AllowSorting", true);
                page.AddComponentParameter(66, "PageSize", pageSize);
                // The grid's own paging is off because paging happens on the server through
                // currentPage and the custom pager below.
                page.AddComponentParameter(67, "AllowPaging", false);
                page.AddComponentParameter(68, "Style", "height: auto");
                page.AddAttribute(69, "Columns", (RenderFragment)(columns =>
                {
                    columns.OpenComponent<RadzenDataGridColumn<ClienteDto>>(70);
                    columns.AddComponentParameter(71, "Property", "Codigo");
                    columns.AddComponentParameter(72, "Title", L.T("clientes.codigo"));
                    columns.AddComponentParameter(73, "Width", "100px");
                    columns.CloseComponent();
                    columns.AddMarkupContent(74, "\r\n                ");

                    columns.OpenComponent<RadzenDataGridColumn<ClienteDto>>(75);
                    columns.AddComponentParameter(76, "Property", "Nombre");
                    columns.AddComponentParameter(77, "Title", L.T("clientes.nombre"));
                    columns.CloseComponent();
                    columns.AddMarkupContent(78, "\r\n                ");

                    columns.OpenComponent<RadzenDataGridColumn<ClienteDto>>(79);
                    columns.AddComponentParameter(80, "Property", "NroDocumento");
                    columns.AddComponentParameter(81, "Title", L.T("clientes.cuitDni"));
                    columns.AddComponentParameter(82, "Width", "130px");
                    columns.CloseComponent();
                    columns.AddMarkupContent(83, "\r\n                ");

                    columns.OpenComponent<RadzenDataGridColumn<ClienteDto>>(84);
                    columns.AddComponentParameter(85, "Property", "Telefono");
                    columns.AddComponentParameter(86, "Title", L.T("clientes.telefono"));
                    columns.AddComponentParameter(87, "Width", "130px");
                    columns.CloseComponent();
                    columns.AddMarkupContent(88, "\r\n                ");

                    columns.OpenComponent<RadzenDataGridColumn<ClienteDto>>(89);
                    columns.AddComponentParameter(90, "Property", "Email");
                    columns.AddComponentParameter(91, "Title", L.T("clientes.email"));
                    columns.AddComponentParameter(92, "Width", "200px");
                    columns.CloseComponent();
                    columns.AddMarkupContent(93, "\r\n                ");

                    columns.OpenComponent<RadzenDataGridColumn<ClienteDto>>(94);
                    columns.AddComponentParameter(95, "Property", "Localidad");
                    columns.AddComponentParameter(96, "Title", L.T("clientes.localidad"));
                    columns.AddComponentParameter(97, "Width", "150px");
                    columns.CloseComponent();
                    columns.AddMarkupContent(98, "\r\n                ");

                    columns.OpenComponent<RadzenDataGridColumn<ClienteDto>>(99);
                    columns.AddComponentParameter(100, "Width", "100px");
                    columns.AddComponentParameter(101, "TextAlign", TextAlign.Center);
                    // The template is called once per row and its closure captures that row's cli,
                    // so each pair of buttons acts on its own client.
                    columns.AddAttribute(102, "Template", (RenderFragment<ClienteDto>)(cli => rowActions =>
                    {
                        rowActions.OpenComponent<RadzenButton>(103);
                        rowActions.AddComponentParameter(104, "Icon", "edit");
                        rowActions.AddComponentParameter(105, "ButtonStyle", ButtonStyle.Light);
                        rowActions.AddComponentParameter(106, "Size", ButtonSize.Small);
                        rowActions.AddComponentParameter(107, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditCliente(cli.Id)));
                        rowActions.CloseComponent();
                        rowActions.AddMarkupContent(108, "\r\n                        ");
                        rowActions.OpenComponent<RadzenButton>(109);
                        rowActions.AddComponentParameter(110, "Icon", "delete");
                        rowActions.AddComponentParameter(111, "ButtonStyle", ButtonStyle.Danger);
                        rowActions.AddComponentParameter(112, "Size", ButtonSize.Small);
                        rowActions.AddComponentParameter(113, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteCliente(cli)));
                        rowActions.AddComponentParameter(114, "Style", "margin-left: 5px");
                        rowActions.CloseComponent();
                    }));
                    columns.CloseComponent();
                }));
                // Stores the grid instance each time it is rendered.
                page.AddComponentReferenceCapture(115, value => grid = (RadzenDataGrid<ClienteDto>)value);
                page.CloseComponent();
            }

            // The pager appears only when there is more than one page, so 50 or fewer matching
            // clients show no pager at all.
            if (totalPages > 1)
            {
                page.OpenComponent<RadzenStack>(116);
                page.AddComponentParameter(117, "Orientation", Orientation.Horizontal);
                page.AddComponentParameter(118, "AlignItems", AlignItems.Center);
                page.AddComponentParameter(119, "JustifyContent", JustifyContent.Center);
                page.AddComponentParameter(120, "Gap", "0.5rem");
                page.AddComponentParameter(121, "Style", "margin-top: 20px");
                page.AddAttribute(122, "ChildContent", (RenderFragment)(pager =>
                {
                    pager.OpenComponent<RadzenButton>(123);
                    pager.AddComponentParameter(124, "Text", L.T("botones.anterior"));
                    pager.AddComponentParameter(125, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, PreviousPage));
                    // These Disabled flags mirror the guards in PreviousPage and NextPage, so the
                    // buttons gray out exactly when the methods would do nothing.
                    pager.AddComponentParameter(126, "Disabled", currentPage <= 1);
                    pager.AddComponentParameter(127, "Variant", Variant.Outlined);
                    pager.CloseComponent();
                    pager.AddMarkupContent(128, "\r\n            ");
                    pager.OpenComponent<RadzenText>(129);
                    // string.Format fills the text's placeholders with currentPage and totalPages,
                    // in that order.
                    pager.AddComponentParameter(130, "Text", string.Format(L.T("clientes.paginaDe"), currentPage, totalPages));
                    pager.CloseComponent();
                    pager.AddMarkupContent(131, "\r\n            ");
                    pager.OpenComponent<RadzenButton>(132);
                    pager.AddComponentParameter(133, "Text", L.T("botones.siguiente"));
                    pager.AddComponentParameter(134, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, NextPage));
                    pager.AddComponentParameter(135, "Disabled", currentPage >= totalPages);
                    pager.AddComponentParameter(136, "Variant", Variant.Outlined);
                    pager.CloseComponent();
                }));
                page.CloseComponent();
            }

            page.OpenComponent<RadzenText>(137);
            // Shows the server total across all pages, not the number of rows currently in the
            // grid.
            page.AddComponentParameter(138, "Text", string.Format(L.T("clientes.totalClientes"), totalCount));
            page.AddComponentParameter(139, "Style", "margin-top: 10px; color: #666");
            page.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The injected service's initialization is awaited before the first load, so its use during
    /// the following render is ready. The two console lines only write the global state for
    /// diagnosis.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await L.InitializeAsync();
        Console.WriteLine($"Clientes.OnInitializedAsync: EmpresaId={GlobalState.EmpresaId}, EmpresaNombre={GlobalState.EmpresaNombre}");
        Console.WriteLine($"Clientes.OnInitializedAsync: IsAuthenticated={GlobalState.IsAuthenticated}, HasEmpresa={GlobalState.HasEmpresa}");
        await LoadClientes();
    }

    /// <summary>
    /// Every reload passes through here: show the spinner, query the server, store the rows, then
    /// hide the spinner. StateHasChanged is called at both ends so the spinner appears during the
    /// await, not only after it.
    /// </summary>
    private async Task LoadClientes()
    {
        isLoading = true;
        StateHasChanged();

        try
        {
            // Example with page 2 and search text "ana lopez":
            // api/clientes?page=2&pageSize=50&tipoCliente=1&search=ana%20lopez. With blank or
            // whitespace search text the search parameter is left out entirely.
            var endpoint = $"api/clientes?page={currentPage}&pageSize={pageSize}&tipoCliente=1";
            if (!string.IsNullOrWhiteSpace(searchText))
            {
                // Escaping keeps spaces, ampersands and similar characters from breaking or adding
                // query parameters.
                endpoint += $"&search={Uri.EscapeDataString(searchText)}";
            }

            var result = await DataService.GetPaginatedAsync<ClienteDto>(endpoint);
            // A null result leaves the previous rows and count in place, so the grid keeps showing
            // the last successful page.
            if (result != null)
            {
                clientes = result.Data;
                totalCount = result.TotalCount;
            }
        }
        catch (Exception ex)
        {
            // Errors are only written to the console. The rows and count from the last successful
            // load remain, and the spinner is still cleared below because these lines run after
            // the try and catch blocks.
            Console.WriteLine("Error loading clientes: " + ex.Message);
        }

        isLoading = false;
        StateHasChanged();
    }

    /// <summary>
    /// Debounces typing. Each call stops and disposes the previous timer and starts a fresh 300 ms
    /// one, so typing "ana" quickly creates three timers but only the last one fires, 300 ms after
    /// the final key.
    /// </summary>
    private void OnSearch(ChangeEventArgs args)
    {
        searchText = args.Value?.ToString() ?? "";
        searchTimer?.Stop();
        searchTimer?.Dispose();

        searchTimer = new System.Timers.Timer(300);
        // System.Timers.Timer raises Elapsed on a thread-pool thread, so the reload is sent
        // through InvokeAsync to run on the component's dispatcher, where StateHasChanged is
        // allowed.
        searchTimer.Elapsed += async (s, e) =>
        {
            // The timer repeats by default, so it is stopped here to make each search trigger a
            // single load rather than one every 300 ms.
            searchTimer?.Stop();
            // A new search can have fewer pages than the current one, so results always restart
            // from the first page.
            currentPage = 1;
            await InvokeAsync(LoadClientes);
        };
        searchTimer.Start();
    }

    /// <summary>
    /// The guard ignores calls on the first page, so the page number never drops below 1.
    /// </summary>
    private async Task PreviousPage()
    {
        if (currentPage > 1)
        {
            currentPage--;
            await LoadClientes();
        }
    }

    /// <summary>
    /// The guard uses totalPages from the last load, so with no results (0 pages) this does
    /// nothing.
    /// </summary>
    private async Task NextPage()
    {
        if (currentPage < totalPages)
        {
            currentPage++;
            await LoadClientes();
        }
    }

    private void AddCliente()
    {
        NavigationManager.NavigateTo("/add-cliente");
    }

    /// <summary>
    /// The id is a decimal in the DTO but goes into the route as a whole number, for example 42.0
    /// becomes /edit-cli/42. Any fractional part would be truncated by the cast.
    /// </summary>
    private void EditCliente(decimal id)
    {
        NavigationManager.NavigateTo($"/edit-cli/{(long)id}");
    }

    private async Task DeleteCliente(ClienteDto cliente)
    {
        // The message text receives the client's name through string.Format. The returned value is
        // nullable.
        var confirm = await DialogService.Confirm(
            string.Format(L.T("clientes.confirmarEliminar"), cliente.Nombre),
            L.T("clientes.confirmarEliminacion"),
            new ConfirmOptions
            {
                OkButtonText = L.T("clientes.siEliminar"),
                CancelButtonText = L.T("botones.cancelar")
            });

        // Comparing with true treats both Cancel and closing the dialog without a choice (null) as
        // a refusal.
        if (confirm == true)
        {
            var success = await DataService.DeleteAsync($"api/clientes/{cliente.Id}");
            // The list is reloaded only after a successful delete. The current page and search are
            // kept, so the user stays where they were, unless that page no longer exists.
            if (success)
            {
                await LoadClientes();
                // Example: 101 clients put one row on page 3. Deleting it while on page 3 leaves
                // 100, so totalPages becomes 2, and the page moves back to 2 and loads again. The
                // totalPages > 0 check stops currentPage from becoming 0 when the last client of
                // the whole list is deleted.
                if (currentPage > totalPages && totalPages > 0)
                {
                    currentPage = totalPages;
                    await LoadClientes();
                }
            }
        }
    }

    /// <summary>
    /// Releases the pending search timer, if any, so it cannot fire a reload after this point.
    /// </summary>
    public void Dispose()
    {
        searchTimer?.Dispose();
    }
}
