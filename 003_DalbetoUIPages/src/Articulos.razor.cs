/*
 * Lists articles one server page at a time and shows them either as a card grid or as a Radzen
 * data grid. The list can be narrowed by search text, by one quick filter (internet, offers,
 * kiosk, comanda or a cart section), by an article group and by a warehouse. BuildRenderTree draws
 * everything from the private fields. Each handler changes those fields and calls LoadArticulos,
 * which builds the query string, fetches the page, replaces articulos and totalCount, and
 * re-renders. Setup runs once after the first render: a permission check, stored preferences,
 * query parameters, then loading warehouses, sections and articles. Editing navigates away and
 * carries the server page and grid page in the URL.
 */
using System.Linq.Expressions;
using System.Net.Http.Json;
using System.Timers;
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
/// Page component reached at /articulos. It implements IDisposable only so that a pending search
/// debounce timer can be released when the page goes away.
/// </summary>
[Route("/articulos")]
public class Articulos : ComponentBase, IDisposable
{
    /// <summary>
    /// Supplies two things used throughout: the permission check in OnAfterRenderAsync and
    /// IsMauiPlatform. IsMauiPlatform hides the add and delete buttons and turns card and row
    /// clicks into no-ops.
    /// </summary>
    [Inject] IGlobalStateService GlobalState { get; set; } = default!;
    /// <summary>
    /// Every visible text comes from L.T with a key. InitializeAsync is awaited once in
    /// OnAfterRenderAsync, before any data is loaded.
    /// </summary>
    [Inject] private ILocalizationService L { get; set; } = default!;
    [Inject] private IJSRuntime JSRuntime { get; set; } = null!;
    [Inject] private Blazored.LocalStorage.ILocalStorageService LocalStorage { get; set; } = null!;
    [Inject] private Microsoft.Extensions.Configuration.IConfiguration Configuration { get; set; } = null!;
    [Inject] private NotificationService NotificationService { get; set; } = null!;
    [Inject] private DialogService DialogService { get; set; } = null!;
    [Inject] private NavigationManager NavigationManager { get; set; } = null!;
    [Inject] private IDataService DataService { get; set; } = null!;

    /// <summary>
    /// Holds only the rows of the current server page, at most pageSize of them. Each successful
    /// LoadArticulos replaces it. Both views and MarcarClick read this same list, so switching
    /// views needs no reload.
    /// </summary>
    private List<ArticuloDto> articulos = new();
    private List<DepositoDto> depositos = new();
    /// <summary>
    /// Starts true so the first render shows the spinner instead of an empty list until
    /// OnAfterRenderAsync has loaded data.
    /// </summary>
    private bool isLoading = true;
    private string searchText = "";
    /// <summary>
    /// Each *Deshabilitado flag disables the button of the quick filter that is currently active.
    /// The "all" button starts disabled because no quick filter is applied at first. ResetFilters
    /// clears all five flags and each filter handler then sets its own.
    /// </summary>
    private bool todosDeshabilitado = true;
    /// <summary>
    /// Set only by the component reference capture, which exists only while the list view is
    /// rendered. It is null before that and in card view, which is why every use checks it first.
    /// </summary>
    private RadzenDataGrid<ArticuloDto> grid0 = null!;
    /// <summary>
    /// A value of 0 means no warehouse is chosen. In that case LoadArticulos sends no depositoId,
    /// and the stock column shows "-" instead of a number. The choice is persisted in local storage
    /// under depositoSeleccionadoArticulos.
    /// </summary>
    private long depositoSeleccionado = 0;
    /// <summary>
    /// True shows the card grid and false shows the data grid list. The value is persisted as
    /// "True" or "False" under vistaGrillaArticulosPage and restored in OnAfterRenderAsync.
    /// </summary>
    private bool vistaGrillaArticulos = false;

    // Filtro grupo
    private long? idGrupoFiltro = null;
    /// <summary>
    /// Set together with idGrupoFiltro from the group dialog, and cleared together with it. The
    /// badge next to the group button appears only when both have a value.
    /// </summary>
    private string? nombreGrupoFiltro = null;

    private bool internetDeshabilitado = false;
    private bool ofertasDeshabilitado = false;
    private bool kioskoDeshabilitado = false;
    private bool comandaDeshabilitado = false;
    /// <summary>
    /// The code here only ever sets these to true or back to null, and only a true value adds a
    /// query parameter. So null means "not filtered by this flag". At most one of them is true at a
    /// time because every filter handler calls ResetFilters first.
    /// </summary>
    private bool? filterInternet = null;
    private bool? filterOfertas = null;
    private bool? filterKiosko = null;
    private bool? filterComanda = null;
    /// <summary>
    /// Cart section filter. It is exclusive with the four flag filters. It also disables the one
    /// section button whose Id equals it, instead of using a separate flag.
    /// </summary>
    private long? filterSeccionId = null;
    private List<CarritoSeccionFilterDto> carritoSecciones = new();

    /// <summary>
    /// One-based server page number sent to the API. It is separate from the data grid's own
    /// client-side page, which is grid0.CurrentPage. The page size is fixed at 50 rows per request.
    /// </summary>
    private int currentPage = 1;
    private int pageSize = 50;
    private int totalCount = 0;
    /// <summary>
    /// Number of server pages, rounded up. For example, totalCount 101 with pageSize 50 gives
    /// Ceiling(2.02) = 3, and totalCount 0 gives 0, so the outer pager stays hidden.
    /// </summary>
    private int totalPages => (int)Math.Ceiling((double)totalCount / pageSize);

    /// <summary>
    /// Debounce timer for the search box. It is replaced on every keystroke and disposed in
    /// Dispose.
    /// </summary>
    private System.Timers.Timer? searchTimer;
    /// <summary>
    /// Guards the setup in OnAfterRenderAsync so the loads and the navigation check run at most
    /// once per component instance.
    /// </summary>
    private bool _initialized = false;
    /// <summary>
    /// Article to highlight, read from the selectedId query parameter. The card view and CellRender
    /// both compare row Ids against it.
    /// </summary>
    private long? selectedArticuloId = null;
    /// <summary>
    /// Zero-based data grid page to jump to after loading, read from the dgPage query parameter. A
    /// value of 0 means no jump.
    /// </summary>
    private int returnDgPage = 0;

    /// <summary>
    /// Builds the whole page by hand. Each builder call has a fixed sequence number so Blazor can
    /// match frames between renders. Loops such as the section buttons and the cards reuse the same
    /// numbers for every item. Any new call needs its own constant number rather than a computed
    /// one.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sets the browser tab title through the PageTitle component, using the same localized key
        // as the heading below.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(b => b.AddContent(2, L.T("articulos.titulo"))));
        builder.CloseComponent();

        // Outer stack that holds, from top to bottom: the header row, the row of controls, the
        // search row, the spinner or one of the two views, the outer pager and the total count.
        builder.OpenComponent<RadzenStack>(4);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(b2 =>
        {
            b2.OpenComponent<RadzenRow>(6);
            b2.AddComponentParameter(7, "AlignItems", AlignItems.Center);
            b2.AddAttribute(8, "ChildContent", (RenderFragment)(b3 =>
            {
                b3.OpenComponent<RadzenColumn>(9);
                b3.AddComponentParameter(10, "Size", (int?)12);
                b3.AddComponentParameter(11, "SizeMD", (int?)4);
                b3.AddAttribute(12, "ChildContent", (RenderFragment)(b4 =>
                {
                    b4.OpenComponent<RadzenText>(13);
                    b4.AddComponentParameter(14, "Text", L.T("articulos.titulo"));
                    b4.AddComponentParameter(15, "TextStyle", TextStyle.H3);
                    b4.AddComponentParameter(16, "TagName", TagName.H1);
                    b4.AddComponentParameter(17, "style", "margin: 0; width: 252px; height: 43px");
                    b4.CloseComponent();
                }));
                b3.CloseComponent();

                b3.OpenComponent<RadzenColumn>(19);
                b3.AddComponentParameter(20, "Size", (int?)12);
                b3.AddComponentParameter(21, "SizeMD", (int?)8);
                b3.AddAttribute(22, "ChildContent", (RenderFragment)(b4 =>
                {
                    b4.OpenComponent<RadzenStack>(23);
                    b4.AddComponentParameter(24, "Orientation", Orientation.Horizontal);
                    b4.AddComponentParameter(25, "AlignItems", AlignItems.Center);
                    b4.AddComponentParameter(26, "JustifyContent", JustifyContent.End);
                    b4.AddComponentParameter(27, "Gap", "0.5rem");
                    b4.AddComponentParameter(28, "Style", "width: 100%");
                    b4.CloseComponent();
                }));
                b3.CloseComponent();
            }));
            b2.CloseComponent();

            b2.OpenComponent<RadzenRow>(30);
            b2.AddComponentParameter(31, "AlignItems", AlignItems.Center);
            b2.AddAttribute(32, "ChildContent", (RenderFragment)(b3 =>
            {
                b3.OpenComponent<RadzenColumn>(33);
                b3.AddComponentParameter(34, "Size", (int?)12);
                b3.AddComponentParameter(35, "SizeMD", (int?)12);
                b3.AddAttribute(36, "ChildContent", (RenderFragment)(b4 =>
                {
                    b4.OpenComponent<RadzenStack>(37);
                    b4.AddComponentParameter(38, "Orientation", Orientation.Horizontal);
                    b4.AddComponentParameter(39, "AlignItems", AlignItems.Center);
                    b4.AddComponentParameter(40, "JustifyContent", JustifyContent.Start);
                    b4.AddComponentParameter(41, "Gap", "0.5rem");
                    b4.AddComponentParameter(42, "Style", "width: 100%");
                    b4.AddAttribute(43, "ChildContent", (RenderFragment)(b5 =>
                    {
                        // Warehouse picker bound to depositoSeleccionado. OnDepositoChanged
                        // ignores its argument and reads the field, so it relies on ValueChanged
                        // having stored the new Id before Change fires.
                        b5.OpenComponent<RadzenDropDown<long>>(44);
                        b5.AddComponentParameter(45, "Data", (System.Collections.IEnumerable)depositos);
                        b5.AddComponentParameter(46, "TextProperty", "Nombre");
                        b5.AddComponentParameter(47, "ValueProperty", "Id");
                        b5.AddComponentParameter(48, "Placeholder", L.T("articulos.seleccioneDeposito"));
                        b5.AddComponentParameter(49, "Style", "width: 200px");
                        b5.AddComponentParameter(50, "Change", EventCallback.Factory.Create<object>(this, OnDepositoChanged));
                        b5.AddComponentParameter(51, "Value", depositoSeleccionado);
                        b5.AddComponentParameter(52, "ValueChanged", EventCallback.Factory.Create<long>(this, (long value) => { depositoSeleccionado = value; }));
                        // Radzen input components need ValueExpression alongside Value and
                        // ValueChanged to identify the bound field.
                        b5.AddComponentParameter(53, "ValueExpression", (Expression<Func<long>>)(() => depositoSeleccionado));
                        b5.CloseComponent();
                    }));
                    b4.CloseComponent();

                    b4.OpenElement(55, "div");
                    b4.AddAttribute(56, "class", "articulos-actions-row");

                    // Export button. Both items pass their Value to ExportClick. Any value other
                    // than "csv", including a null item, produces the Excel export.
                    b4.OpenComponent<RadzenSplitButton>(57);
                    b4.AddComponentParameter(58, "Icon", "get_app");
                    b4.AddComponentParameter(59, "Text", L.T("botones.exportar"));
                    b4.AddComponentParameter(60, "Click", EventCallback.Factory.Create<RadzenSplitButtonItem>(this, ExportClick));
                    b4.AddComponentParameter(61, "Variant", Variant.Flat);
                    b4.AddComponentParameter(62, "Shade", Shade.Default);
                    b4.AddAttribute(63, "ChildContent", (RenderFragment)(b5 =>
                    {
                        b5.OpenComponent<RadzenSplitButtonItem>(64);
                        b5.AddComponentParameter(65, "Text", "Excel");
                        b5.AddComponentParameter(66, "Value", "xlsx");
                        b5.CloseComponent();
                        b5.OpenComponent<RadzenSplitButtonItem>(68);
                        b5.AddComponentParameter(69, "Text", "CSV");
                        b5.AddComponentParameter(70, "Value", "csv");
                        b5.CloseComponent();
                    }));
                    b4.CloseComponent();

                    // Bulk mark or unmark of everything matching the current filters. The
                    // direction is decided inside MarcarClick.
                    b4.OpenComponent<RadzenButton>(72);
                    b4.AddComponentParameter(73, "Icon", "add_circle_outline");
                    b4.AddComponentParameter(74, "Text", L.T("articulos.marcarDesmarcar"));
                    b4.AddComponentParameter(75, "Variant", Variant.Flat);
                    b4.AddComponentParameter(76, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, MarcarClick));
                    b4.CloseComponent();

                    // The add button is left out entirely on the MAUI platform. The delete column
                    // and the edit clicks follow the same rule.
                    if (!GlobalState.IsMauiPlatform)
                    {
                        b4.OpenComponent<RadzenButton>(77);
                        b4.AddComponentParameter(78, "Icon", "add_circle_outline");
                        b4.AddComponentParameter(79, "Text", L.T("botones.agregar"));
                        b4.AddComponentParameter(80, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, AddButtonClick));
                        b4.AddComponentParameter(81, "Variant", Variant.Flat);
                        b4.CloseComponent();
                    }
                    b4.CloseElement();

                    b4.OpenElement(83, "div");
                    b4.AddAttribute(84, "class", "articulos-filters-row");

                    // Quick filter buttons. Clicking one resets the others and reloads from page
                    // 1. The active one is shown disabled, so clicking it again is not possible.
                    b4.OpenComponent<RadzenButton>(85);
                    b4.AddComponentParameter(86, "id", "todos");
                    b4.AddComponentParameter(87, "Text", L.T("formularios.todos"));
                    b4.AddComponentParameter(88, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, TodosButtonClick));
                    b4.AddComponentParameter(89, "Variant", Variant.Flat);
                    b4.AddComponentParameter(90, "Size", ButtonSize.ExtraSmall);
                    b4.AddComponentParameter(91, "ButtonStyle", ButtonStyle.Warning);
                    b4.AddComponentParameter(92, "Disabled", todosDeshabilitado);
                    b4.CloseComponent();

                    b4.OpenComponent<RadzenButton>(94);
                    b4.AddComponentParameter(95, "id", "internet");
                    b4.AddComponentParameter(96, "Text", L.T("articulos.internet"));
                    b4.AddComponentParameter(97, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, InternetButtonClick));
                    b4.AddComponentParameter(98, "Variant", Variant.Flat);
                    b4.AddComponentParameter(99, "Size", ButtonSize.ExtraSmall);
                    b4.AddComponentParameter(100, "ButtonStyle", ButtonStyle.Warning);
                    b4.AddComponentParameter(101, "Disabled", internetDeshabilitado);
                    b4.CloseComponent();

                    b4.OpenComponent<RadzenButton>(103);
                    b4.AddComponentParameter(104, "id", "ofertas");
                    b4.AddComponentParameter(105, "Text", L.T("articulos.ofertas"));
                    b4.AddComponentParameter(106, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, OfertasButtonClick));
                    b4.AddComponentParameter(107, "Variant", Variant.Flat);
                    b4.AddComponentParameter(108, "Size", ButtonSize.ExtraSmall);
                    b4.AddComponentParameter(109, "ButtonStyle", ButtonStyle.Warning);
                    b4.AddComponentParameter(110, "Disabled", ofertasDeshabilitado);
                    b4.CloseComponent();

                    b4.OpenComponent<RadzenButton>(112);
                    b4.AddComponentParameter(113, "id", "kiosko");
                    b4.AddComponentParameter(114, "Text", L.T("articulos.kiosko"));
                    b4.AddComponentParameter(115, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, KioskoButtonClick));
                    b4.AddComponentParameter(116, "Variant", Variant.Flat);
                    b4.AddComponentParameter(117, "Size", ButtonSize.ExtraSmall);
                    b4.AddComponentParameter(118, "ButtonStyle", ButtonStyle.Warning);
                    b4.AddComponentParameter(119, "Disabled", kioskoDeshabilitado);
                    b4.CloseComponent();

                    b4.OpenComponent<RadzenButton>(121);
                    b4.AddComponentParameter(122, "id", "comanda");
                    // This label is a literal, while the other quick filter labels come from L.T.
                    b4.AddComponentParameter(123, "Text", "Comanda");
                    b4.AddComponentParameter(124, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, ComandaButtonClick));
                    b4.AddComponentParameter(125, "Variant", Variant.Flat);
                    b4.AddComponentParameter(126, "Size", ButtonSize.ExtraSmall);
                    b4.AddComponentParameter(127, "ButtonStyle", ButtonStyle.Warning);
                    b4.AddComponentParameter(128, "Disabled", comandaDeshabilitado);
                    b4.CloseComponent();

                    // One button per cart section, in the Orden order set by LoadCarritoSecciones.
                    // Each lambda captures that iteration's seccion, so a click passes its own
                    // section Id.
                    foreach (var seccion in carritoSecciones)
                    {
                        b4.OpenComponent<RadzenButton>(129);
                        b4.AddComponentParameter(130, "Text", seccion.Nombre);
                        b4.AddComponentParameter(131, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => SeccionButtonClick(seccion.Id)));
                        b4.AddComponentParameter(132, "Variant", Variant.Flat);
                        b4.AddComponentParameter(133, "Size", ButtonSize.ExtraSmall);
                        b4.AddComponentParameter(134, "ButtonStyle", ButtonStyle.Info);
                        b4.AddComponentParameter(135, "Disabled", filterSeccionId == seccion.Id);
                        b4.CloseComponent();
                    }
                    b4.CloseElement();
                }));
                b3.CloseComponent();
            }));
            b2.CloseComponent();

            b2.OpenElement(137, "div");
            b2.AddAttribute(138, "class", "articulos-search-row");
            b2.OpenElement(139, "div");
            b2.AddAttribute(140, "class", "search-field");
            // The text box is not bound. searchText is set only from the oninput event, which
            // fires on every keystroke and goes through the debounce in Search.
            b2.OpenComponent<RadzenTextBox>(141);
            b2.AddComponentParameter(142, "Placeholder", L.T("botones.buscar") + " ...");
            b2.AddComponentParameter(143, "style", "display: block; width: 100%");
            b2.AddComponentParameter(144, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, Search));
            b2.CloseComponent();
            b2.CloseElement();

            b2.OpenElement(146, "div");
            b2.AddAttribute(147, "class", "search-buttons");
            b2.OpenComponent<RadzenButton>(148);
            // The icon and tooltip describe the view the click will switch to, not the current
            // one.
            b2.AddComponentParameter(149, "Icon", vistaGrillaArticulos ? "view_list" : "grid_view");
            b2.AddComponentParameter(150, "ButtonStyle", ButtonStyle.Light);
            b2.AddComponentParameter(151, "Size", ButtonSize.Medium);
            b2.AddComponentParameter(152, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleVistaGrillaArticulos));
            b2.AddComponentParameter(153, "title", vistaGrillaArticulos ? L.T("articulos.verComoLista") : L.T("articulos.verComoGrilla"));
            b2.CloseComponent();

            b2.OpenComponent<RadzenButton>(155);
            b2.AddComponentParameter(156, "Icon", "category");
            // The group button turns Primary while a group filter is active, and the badge beside
            // it names the group.
            b2.AddComponentParameter(157, "ButtonStyle", idGrupoFiltro.HasValue ? ButtonStyle.Primary : ButtonStyle.Light);
            b2.AddComponentParameter(158, "Size", ButtonSize.Medium);
            b2.AddComponentParameter(159, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, VerGruposClick));
            b2.AddComponentParameter(160, "title", L.T("articulos.grupos"));
            b2.CloseComponent();

            if (idGrupoFiltro.HasValue && !string.IsNullOrEmpty(nombreGrupoFiltro))
            {
                b2.OpenComponent<RadzenBadge>(161);
                b2.AddComponentParameter(162, "Text", nombreGrupoFiltro);
                b2.AddComponentParameter(163, "BadgeStyle", BadgeStyle.Info);
                b2.AddComponentParameter(164, "IsPill", true);
                b2.AddComponentParameter(165, "Style", "max-width: 150px; overflow: hidden; text-overflow: ellipsis;");
                b2.CloseComponent();
            }
            b2.CloseElement();
            b2.CloseElement();

            // While loading, the spinner replaces whichever view is active. That removes the data
            // grid from the tree, so a new grid instance is created and captured into grid0 once
            // loading ends.
            if (isLoading)
            {
                b2.OpenComponent<RadzenStack>(166);
                b2.AddComponentParameter(167, "AlignItems", AlignItems.Center);
                b2.AddComponentParameter(168, "JustifyContent", JustifyContent.Center);
                b2.AddComponentParameter(169, "Style", "min-height: 200px");
                b2.AddAttribute(170, "ChildContent", (RenderFragment)(b3 =>
                {
                    b3.OpenComponent<RadzenProgressBarCircular>(171);
                    b3.AddComponentParameter(172, "ShowValue", false);
                    b3.AddComponentParameter(173, "Mode", ProgressBarMode.Indeterminate);
                    b3.AddComponentParameter(174, "Size", ProgressBarCircularSize.Large);
                    b3.CloseComponent();
                    b3.OpenComponent<RadzenText>(176);
                    b3.AddComponentParameter(177, "Text", L.T("articulos.cargando"));
                    b3.CloseComponent();
                }));
                b2.CloseComponent();
            }
            else if (vistaGrillaArticulos)
            {
                b2.OpenElement(178, "div");
                b2.AddAttribute(179, "style", "display: grid; grid-template-columns: repeat(auto-fill, minmax(180px, 1fr)); gap: 15px; padding: 10px 0;");
                // Card view. It is a CSS grid whose columns are at least 180px wide and as many as
                // fit the width, one card per article on the current server page.
                if (articulos != null && articulos.Any())
                {
                    foreach (var art in articulos)
                    {
                        // A card is highlighted when its Id equals the selectedId passed in the
                        // page URL.
                        var seleccionado = selectedArticuloId == art.Id;
                        b2.OpenElement(180, "div");
                        b2.AddAttribute(181, "class", "articulo-card " + (seleccionado ? "articulo-card-selected" : ""));
                        // The background follows a precedence order. A selected card is blue,
                        // otherwise a marked card (Marca true) is orange, otherwise the theme
                        // background applies. The pointer cursor is dropped on MAUI, where
                        // clicking does nothing.
                        b2.AddAttribute(182, "style",
                            "border: 1px solid #e0e0e0; border-radius: 8px; padding: 12px; cursor: "
                            + (GlobalState.IsMauiPlatform ? "default" : "pointer")
                            + "; transition: box-shadow 0.2s, transform 0.2s; background: "
                            + (seleccionado ? "rgba(66, 165, 245, 0.15)" : (art.Marca ?? false) ? "rgba(255, 183, 77, 0.12)" : "var(--rz-base-background-color, white)")
                            + ";");
                        // A card click opens the edit page, except on the MAUI platform, where the
                        // handler does nothing.
                        b2.AddAttribute(183, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                        {
                            if (!GlobalState.IsMauiPlatform)
                            {
                                EditRow(art);
                            }
                        }));

                        b2.OpenElement(184, "div");
                        b2.AddAttribute(185, "style", "position: relative;");
                        // Any non-empty name takes the image branch. A stored name of
                        // sinimagen.png is returned unchanged by GetImageUrl and used as a
                        // relative source.
                        if (!string.IsNullOrEmpty(art.Imagen))
                        {
                            b2.OpenElement(186, "img");
                            b2.AddAttribute(187, "src", GetImageUrl(art.Imagen));
                            b2.AddAttribute(188, "alt", art.Nombre);
                            b2.AddAttribute(189, "style", "width: 100%; height: 120px; object-fit: cover; border-radius: 4px; margin-bottom: 10px;");
                            b2.CloseElement();
                        }
                        else
                        {
                            b2.OpenElement(190, "div");
                            b2.AddAttribute(191, "style", "width: 100%; height: 120px; background: var(--rz-base-200, linear-gradient(135deg, #f5f5f5 0%, #e0e0e0 100%)); border-radius: 4px; margin-bottom: 10px; display: flex; align-items: center; justify-content: center;");
                            b2.OpenComponent<RadzenIcon>(192);
                            b2.AddComponentParameter(193, "Icon", "inventory_2");
                            b2.AddComponentParameter(194, "Style", "font-size: 48px; color: var(--rz-text-disabled-color, #9e9e9e);");
                            b2.CloseComponent();
                            b2.CloseElement();
                        }
                        // Articles whose Variable is true get a small corner badge. A null
                        // Variable counts as false.
                        if (art.Variable ?? false)
                        {
                            b2.OpenElement(195, "div");
                            b2.AddAttribute(196, "class", "variable-badge");
                            b2.AddAttribute(197, "title", L.T("articulos.variable"));
                            b2.OpenComponent<RadzenIcon>(198);
                            b2.AddComponentParameter(199, "Icon", "tune");
                            b2.CloseComponent();
                            b2.CloseElement();
                        }
                        b2.CloseElement();

                        b2.OpenElement(201, "div");
                        b2.AddAttribute(202, "style", "font-weight: 600; font-size: 14px; line-height: 1.3; height: 40px; overflow: hidden; text-overflow: ellipsis; display: -webkit-box; -webkit-line-clamp: 2; -webkit-box-orient: vertical; margin-bottom: 8px; color: #212121;");
                        b2.AddContent(203, art.Nombre);
                        b2.CloseElement();

                        b2.OpenElement(205, "div");
                        b2.AddAttribute(206, "style", "font-size: 12px; color: #666; margin-bottom: 4px;");
                        b2.AddContent(207, L.T("articulos.codigo"));
                        b2.AddContent(208, ": ");
                        b2.AddContent(209, art.Codigo);
                        b2.CloseElement();

                        b2.OpenElement(211, "div");
                        b2.AddAttribute(212, "style", "font-size: 12px; color: #666; margin-bottom: 4px;");
                        b2.AddContent(213, L.T("articulos.grupo"));
                        b2.AddContent(214, ": ");
                        // Articles without a group name show "-".
                        b2.AddContent(215, art.GrupoNombre ?? "-");
                        b2.CloseElement();

                        // The "marked" badge shows only when Marca is true. A null Marca counts as
                        // unmarked, as it does for the background.
                        if (art.Marca ?? false)
                        {
                            b2.OpenComponent<RadzenBadge>(216);
                            b2.AddComponentParameter(217, "Text", L.T("articulos.marcado"));
                            b2.AddComponentParameter(218, "BadgeStyle", BadgeStyle.Info);
                            b2.AddComponentParameter(219, "Style", "margin-top: 8px;");
                            b2.CloseComponent();
                        }
                        b2.CloseElement();
                    }
                }
                else
                {
                    // With no rows, a single cell spanning the full grid width shows the "not
                    // found" message.
                    b2.OpenElement(220, "div");
                    b2.AddAttribute(221, "style", "grid-column: 1 / -1; text-align: center; padding: 40px; color: #999;");
                    b2.OpenComponent<RadzenIcon>(222);
                    b2.AddComponentParameter(223, "Icon", "inventory_2");
                    b2.AddComponentParameter(224, "Style", "font-size: 48px; margin-bottom: 10px;");
                    b2.CloseComponent();
                    b2.OpenElement(226, "p");
                    b2.AddContent(227, L.T("articulos.noEncontrados"));
                    b2.CloseElement();
                    b2.CloseElement();
                }
                b2.CloseElement();
            }
            else
            {
                // List view. Data is only the current server page, so this grid's own paging (5 to
                // 30 rows), sorting and column filtering work within those at most 50 rows. The
                // outer pager is what moves between server pages.
                b2.OpenComponent<RadzenDataGrid<ArticuloDto>>(228);
                b2.AddComponentParameter(229, "Data", (IEnumerable<ArticuloDto>)articulos);
                b2.AddComponentParameter(230, "AllowFiltering", true);
                b2.AddComponentParameter(231, "FilterMode", FilterMode.SimpleWithMenu);
                b2.AddComponentParameter(232, "AllowPaging", true);
                b2.AddComponentParameter(233, "AllowSorting", true);
                b2.AddComponentParameter(234, "ShowPagingSummary", true);
                b2.AddComponentParameter(235, "PageSizeOptions", (IEnumerable<int>)new[] { 5, 10, 20, 30 });
                // Runs for each cell, so the row highlight is applied cell by cell.
                b2.AddComponentParameter(236, "CellRender", new Action<DataGridCellRenderEventArgs<ArticuloDto>>(CellRender));
                // Selecting a row opens the edit page, except on the MAUI platform.
                b2.AddComponentParameter(237, "RowSelect", EventCallback.Factory.Create<ArticuloDto>(this, OnRowSelect));
                b2.AddComponentParameter(238, "EmptyText", L.T("tablas.sinRegistros"));
                b2.AddComponentParameter(239, "PagingSummaryFormat", L.T("articulos.paginaSummary"));
                b2.AddComponentParameter(240, "PageSizeText", L.T("articulos.itemsPorPagina"));
                b2.AddComponentParameter(241, "AllowVirtualization", true);
                b2.AddComponentParameter(242, "ColumnWidth", "200px");
                // These operator and filter texts are fixed Spanish literals. Only the clear,
                // apply and filter labels go through L.T.
                b2.AddComponentParameter(243, "OrOperatorText", "O");
                b2.AddComponentParameter(244, "AndOperatorText", "Y");
                b2.AddComponentParameter(245, "ContainsText", "Contiene");
                b2.AddComponentParameter(246, "EqualsText", "Igual");
                b2.AddComponentParameter(247, "NotEqualsText", "No es Igual");
                b2.AddComponentParameter(248, "StartsWithText", "Comienza con");
                b2.AddComponentParameter(249, "EndsWithText", "Termina con");
                b2.AddComponentParameter(250, "DoesNotContainText", "No contiene");
                b2.AddComponentParameter(251, "IsNullText", "Nulo");
                b2.AddComponentParameter(252, "IsNotNullText", "No es nulo");
                b2.AddComponentParameter(253, "IsEmptyText", "Esta vacio");
                b2.AddComponentParameter(254, "IsNotEmptyText", "No esta vacio");
                b2.AddComponentParameter(255, "ClearFilterText", L.T("botones.limpiar"));
                b2.AddComponentParameter(256, "ApplyFilterText", L.T("botones.filtrar"));
                b2.AddComponentParameter(257, "FilterText", L.T("botones.filtrar"));
                b2.AddComponentParameter(258, "LessThanText", "Menor a");
                b2.AddComponentParameter(259, "LessThanOrEqualsText", "Menor o Igual");
                b2.AddComponentParameter(260, "GreaterThanText", "Mayor a");
                b2.AddComponentParameter(261, "GreaterThanOrEqualsText", "Mayor o Igual");
                b2.AddAttribute(262, "Columns", (RenderFragment)(b3 =>
                {
                    b3.OpenComponent<RadzenDataGridColumn<ArticuloDto>>(263);
                    b3.AddComponentParameter(264, "Width", "80px");
                    b3.AddComponentParameter(265, "Property", "Imagen");
                    b3.AddComponentParameter(266, "Filterable", false);
                    b3.AddComponentParameter(267, "Sortable", false);
                    b3.AddAttribute(268, "Template", (RenderFragment<ArticuloDto>)(articulo => b4 =>
                    {
                        b4.OpenElement(269, "div");
                        b4.AddAttribute(270, "style", "position: relative; display: inline-block;");
                        // The list view shows a round placeholder icon both for an empty image
                        // name and for sinimagen.png. Any other name is turned into a full URL by
                        // GetImageUrl.
                        if (!string.IsNullOrEmpty(articulo.Imagen) && articulo.Imagen != "sinimagen.png")
                        {
                            b4.OpenComponent<RadzenImage>(271);
                            b4.AddComponentParameter(272, "Path", GetImageUrl(articulo.Imagen));
                            b4.AddComponentParameter(273, "class", "rz-gravatar");
                            b4.CloseComponent();
                        }
                        else
                        {
                            b4.OpenElement(274, "div");
                            b4.AddAttribute(275, "style", "width: 40px; height: 40px; background: var(--rz-base-200, linear-gradient(135deg, #f5f5f5 0%, #e0e0e0 100%)); border-radius: 50%; display: flex; align-items: center; justify-content: center;");
                            b4.OpenComponent<RadzenIcon>(276);
                            b4.AddComponentParameter(277, "Icon", "inventory_2");
                            b4.AddComponentParameter(278, "Style", "font-size: 22px; color: var(--rz-text-disabled-color, #9e9e9e);");
                            b4.CloseComponent();
                            b4.CloseElement();
                        }
                        if (articulo.Variable ?? false)
                        {
                            b4.OpenElement(279, "div");
                            b4.AddAttribute(280, "class", "variable-badge-small");
                            b4.AddAttribute(281, "title", L.T("articulos.variable"));
                            b4.OpenComponent<RadzenIcon>(282);
                            b4.AddComponentParameter(283, "Icon", "tune");
                            b4.CloseComponent();
                            b4.CloseElement();
                        }
                        b4.CloseElement();
                    }));
                    b3.CloseComponent();

                    b3.OpenComponent<RadzenDataGridColumn<ArticuloDto>>(285);
                    b3.AddComponentParameter(286, "Property", "Nombre");
                    b3.AddComponentParameter(287, "Title", L.T("formularios.nombre"));
                    b3.AddAttribute(288, "Template", (RenderFragment<ArticuloDto>)(articulo => b4 =>
                    {
                        b4.OpenElement(289, "p");
                        b4.AddAttribute(290, "style", "white-space:pre-wrap");
                        b4.AddContent(291, articulo.Nombre);
                        b4.CloseElement();
                    }));
                    b3.CloseComponent();

                    b3.OpenComponent<RadzenDataGridColumn<ArticuloDto>>(293);
                    b3.AddComponentParameter(294, "Property", "Codigo");
                    b3.AddComponentParameter(295, "Title", L.T("articulos.codigo"));
                    b3.CloseComponent();

                    b3.OpenComponent<RadzenDataGridColumn<ArticuloDto>>(297);
                    b3.AddComponentParameter(298, "Property", "GrupoNombre");
                    b3.AddComponentParameter(299, "Title", L.T("articulos.grupo"));
                    b3.CloseComponent();

                    b3.OpenComponent<RadzenDataGridColumn<ArticuloDto>>(301);
                    b3.AddComponentParameter(302, "Property", "RubroNombre");
                    b3.AddComponentParameter(303, "Title", L.T("articulos.rubro"));
                    b3.CloseComponent();

                    b3.OpenComponent<RadzenDataGridColumn<ArticuloDto>>(305);
                    b3.AddComponentParameter(306, "Property", "IvaNombre");
                    b3.AddComponentParameter(307, "Title", L.T("articulos.porcentajeIva"));
                    b3.CloseComponent();

                    b3.OpenComponent<RadzenDataGridColumn<ArticuloDto>>(309);
                    b3.AddComponentParameter(310, "Title", L.T("articulos.existencias"));
                    b3.AddComponentParameter(311, "Width", "100px");
                    b3.AddComponentParameter(312, "Filterable", false);
                    b3.AddComponentParameter(313, "Sortable", false);
                    b3.AddComponentParameter(314, "TextAlign", TextAlign.Right);
                    b3.AddAttribute(315, "Template", (RenderFragment<ArticuloDto>)(articulo => b4 =>
                    {
                        // Stock means something only for a chosen warehouse. With
                        // depositoSeleccionado at 0 the column shows "-". Otherwise it shows Stock
                        // formatted by N0, with no decimals and culture group separators, or "0"
                        // when Stock is null.
                        if (depositoSeleccionado > 0)
                        {
                            b4.OpenElement(316, "span");
                            b4.AddContent(317, articulo.Stock?.ToString("N0") ?? "0");
                            b4.CloseElement();
                            return;
                        }
                        b4.AddMarkupContent(318, "<span>-</span>");
                    }));
                    b3.CloseComponent();

                    // The delete column is rendered only off the MAUI platform, so on MAUI the
                    // grid has no delete action.
                    if (!GlobalState.IsMauiPlatform)
                    {
                        b3.OpenComponent<RadzenDataGridColumn<ArticuloDto>>(319);
                        b3.AddComponentParameter(320, "Filterable", false);
                        b3.AddComponentParameter(321, "Sortable", false);
                        b3.AddComponentParameter(322, "Width", "60px");
                        b3.AddComponentParameter(323, "TextAlign", TextAlign.Center);
                        b3.AddAttribute(324, "Template", (RenderFragment<ArticuloDto>)(articulo => b4 =>
                        {
                            b4.OpenComponent<RadzenButton>(325);
                            b4.AddComponentParameter(326, "ButtonStyle", ButtonStyle.Danger);
                            b4.AddComponentParameter(327, "Icon", "delete");
                            b4.AddComponentParameter(328, "Size", ButtonSize.Medium);
                            b4.AddComponentParameter(329, "Shade", Shade.Default);
                            b4.AddComponentParameter(330, "Variant", Variant.Flat);
                            // Each row's delete button passes that row's article to the handler.
                            // Stopping propagation keeps the click from also reaching the row,
                            // whose selection would navigate to the edit page.
                            b4.AddComponentParameter(331, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs args) => GridDeleteButtonClick(args, articulo)));
                            b4.AddEventStopPropagationAttribute(332, "onclick", true);
                            b4.CloseComponent();
                        }));
                        b3.CloseComponent();
                    }

                    b3.OpenComponent<RadzenDataGridColumn<ArticuloDto>>(333);
                    b3.AddComponentParameter(334, "Filterable", false);
                    b3.AddComponentParameter(335, "Sortable", false);
                    b3.AddComponentParameter(336, "Width", "60px");
                    b3.AddComponentParameter(337, "TextAlign", TextAlign.Center);
                    b3.AddAttribute(338, "Template", (RenderFragment<ArticuloDto>)(articulo => b4 =>
                    {
                        b4.OpenComponent<RadzenButton>(339);
                        b4.AddComponentParameter(340, "ButtonStyle", ButtonStyle.Info);
                        b4.AddComponentParameter(341, "Size", ButtonSize.Medium);
                        b4.AddComponentParameter(342, "Shade", Shade.Default);
                        b4.AddComponentParameter(343, "Variant", Variant.Flat);
                        // Toggles the mark on just this row. As with delete, propagation is
                        // stopped so the row select handler does not run.
                        b4.AddComponentParameter(344, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs args) => GridMarcarButtonClick(args, articulo)));
                        b4.AddEventStopPropagationAttribute(345, "onclick", true);
                        b4.AddComponentParameter(346, "Icon", "check_circle");
                        b4.CloseComponent();
                    }));
                    b3.CloseComponent();
                }));
                // Captures the live grid so EditRow can read its page and the delete, mark and
                // initial jump can drive it.
                b2.AddComponentReferenceCapture(347, value => grid0 = (RadzenDataGrid<ArticuloDto>)value);
                b2.CloseComponent();
            }

            // The outer pager is shown only when there is more than one server page. Each button
            // is disabled at its own end, matching the guards in PreviousPage and NextPage.
            if (totalPages > 1)
            {
                b2.OpenComponent<RadzenStack>(348);
                b2.AddComponentParameter(349, "Orientation", Orientation.Horizontal);
                b2.AddComponentParameter(350, "AlignItems", AlignItems.Center);
                b2.AddComponentParameter(351, "JustifyContent", JustifyContent.Center);
                b2.AddComponentParameter(352, "Gap", "0.5rem");
                b2.AddComponentParameter(353, "Style", "margin-top: 20px");
                b2.AddAttribute(354, "ChildContent", (RenderFragment)(b3 =>
                {
                    b3.OpenComponent<RadzenButton>(355);
                    b3.AddComponentParameter(356, "Text", L.T("botones.anterior"));
                    b3.AddComponentParameter(357, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, PreviousPage));
                    b3.AddComponentParameter(358, "Disabled", currentPage <= 1);
                    b3.AddComponentParameter(359, "Variant", Variant.Outlined);
                    b3.CloseComponent();

                    b3.OpenComponent<RadzenText>(361);
                    // The localized text is a format string. Its placeholder {0} receives the
                    // current page and {1} the total pages.
                    b3.AddComponentParameter(362, "Text", string.Format(L.T("articulos.paginaDe"), currentPage, totalPages));
                    b3.CloseComponent();

                    b3.OpenComponent<RadzenButton>(364);
                    b3.AddComponentParameter(365, "Text", L.T("botones.siguiente"));
                    b3.AddComponentParameter(366, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, NextPage));
                    b3.AddComponentParameter(367, "Disabled", currentPage >= totalPages);
                    b3.AddComponentParameter(368, "Variant", Variant.Outlined);
                    b3.CloseComponent();
                }));
                b2.CloseComponent();
            }

            b2.OpenComponent<RadzenText>(369);
            // totalCount is the server's count across all pages, not the number of rows shown.
            b2.AddComponentParameter(370, "Text", string.Format(L.T("articulos.totalArticulos"), totalCount));
            b2.AddComponentParameter(371, "Style", "margin-top: 10px; color: #666");
            b2.CloseComponent();
        }));
        builder.CloseComponent();

        // Inline styles for the card hover and selected states, the variable badges, and the
        // search and action rows. Below 768px the rows stack vertically and align to the left.
        builder.AddMarkupContent(373, """
<style>
    .articulo-card:hover {
        box-shadow: 0 4px 12px rgba(0,0,0,0.15);
        transform: translateY(-2px);
    }

    .articulo-card-selected {
        border: 2px solid #42a5f5 !important;
        border-left: 4px solid #42a5f5 !important;
        box-shadow: 0 0 0 3px rgba(66, 165, 245, 0.2), 0 4px 12px rgba(0,0,0,0.15);
        transform: translateY(-2px);
    }

    .variable-badge {
        position: absolute;
        top: 4px;
        right: 4px;
        background: linear-gradient(135deg, #ff9800, #f57c00);
        color: white;
        border-radius: 50%;
        width: 28px;
        height: 28px;
        display: flex;
        align-items: center;
        justify-content: center;
        box-shadow: 0 2px 4px rgba(0,0,0,0.3);
        font-size: 16px;
    }

    .variable-badge-small {
        position: absolute;
        top: -4px;
        right: -4px;
        background: linear-gradient(135deg, #ff9800, #f57c00);
        color: white;
        border-radius: 50%;
        width: 20px;
        height: 20px;
        display: flex;
        align-items: center;
        justify-content: center;
        box-shadow: 0 2px 4px rgba(0,0,0,0.3);
        font-size: 12px;
    }

    .articulos-search-row {
        display: flex;
        align-items: center;
        gap: 8px;
        margin-bottom: 10px;
    }

    .search-field {
        flex: 1;
    }

    .search-buttons {
        display: flex;
        align-items: center;
        gap: 5px;
    }

    .articulos-actions-row {
        display: flex;
        flex-wrap: wrap;
        align-items: center;
        justify-content: flex-end;
        gap: 0.5rem;
        width: 100%;
        margin-top: 10px;
    }

    .articulos-filters-row {
        display: flex;
        flex-wrap: wrap;
        align-items: center;
        justify-content: flex-end;
        gap: 0.5rem;
        width: 100%;
        margin-top: 10px;
    }

    @media (max-width: 768px) {
        .articulos-search-row {
            flex-direction: column;
            align-items: stretch;
        }

        .search-field {
            order: 1;
            width: 100%;
            margin-bottom: 8px;
        }

        .search-buttons {
            order: 2;
            justify-content: flex-start;
        }

        .articulos-actions-row,
        .articulos-filters-row {
            justify-content: flex-start;
        }
    }
</style>
""");
    }

    /// <summary>
    /// One-time setup after the first render. It runs in order: localization, the permission check
    /// (which leaves early by navigating to /no-autorizado), the stored view, the query parameters,
    /// the stored warehouse, then warehouses, sections and articles.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender && !_initialized)
        {
            // Set before the first await so that a second render arriving during setup cannot
            // start it again.
            _initialized = true;
            await L.InitializeAsync();

            if (!GlobalState.TienePermiso("Modificacion de Articulos"))
            {
                NavigationManager.NavigateTo("/no-autorizado");
                return;
            }

            // Restaurar preferencia de vista guardada
            var vistaGuardada = await LocalStorage.GetItemAsStringAsync("vistaGrillaArticulosPage");
            // Only a parseable "True" or "False" replaces the default list view. A missing or
            // malformed value leaves it unchanged.
            if (!string.IsNullOrEmpty(vistaGuardada) && bool.TryParse(vistaGuardada, out var vistaParsed))
            {
                vistaGrillaArticulos = vistaParsed;
            }

            // Parsear query params
            var uri = new Uri(NavigationManager.Uri);
            // ParseQueryString returns null for a missing key, and TryParse fails on null or on
            // non-numeric text, so absent parameters keep their defaults.
            var query = System.Web.HttpUtility.ParseQueryString(uri.Query);

            if (long.TryParse(query["selectedId"], out var selId))
                selectedArticuloId = selId;

            // The page number must be at least 1. Zero or negative values keep page 1, while
            // dgPage accepts 0 and above.
            if (int.TryParse(query["page"], out var pg) && pg > 0)
                currentPage = pg;

            if (int.TryParse(query["dgPage"], out var dgPg) && dgPg >= 0)
                returnDgPage = dgPg;

            // Restaurar depósito seleccionado
            var savedDeposito = await LocalStorage.GetItemAsStringAsync("depositoSeleccionadoArticulos");
            // The stored warehouse Id is applied before LoadArticulos so that the first request
            // already carries depositoId.
            if (!string.IsNullOrEmpty(savedDeposito) && long.TryParse(savedDeposito, out var savedDepositoId))
            {
                depositoSeleccionado = savedDepositoId;
            }

            // These run one after another. The article load comes last so it uses the filters and
            // warehouse restored above.
            await LoadDepositos();
            await LoadCarritoSecciones();
            await LoadArticulos();
            StateHasChanged();

            // Jumps back to the remembered grid page only in list view. The short delay gives the
            // render queued after loading time to put the grid in place before GoToPage.
            if (returnDgPage > 0 && grid0 != null && !vistaGrillaArticulos)
            {
                await Task.Delay(100);
                await grid0.GoToPage(returnDgPage);
            }
        }
    }

    /// <summary>
    /// Fills the warehouse dropdown. The list is replaced only on a successful response with data.
    /// Otherwise, or on an exception that is only written to the console, the previous list stays.
    /// </summary>
    private async Task LoadDepositos()
    {
        try
        {
            var response = await DataService.GetAsync<ApiResponse<List<DepositoDto>>>("api/articulos/depositos");
            if (response?.Success == true && response.Data != null)
            {
                depositos = response.Data;
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error loading depositos: {ex.Message}");
        }
    }

    /// <summary>
    /// Central reload used by every filter, paging and warehouse change. It shows the spinner,
    /// builds the endpoint from the current fields, replaces articulos and totalCount, then hides
    /// the spinner. isLoading is cleared after the try/catch, so it is reset whether the call
    /// succeeds or fails.
    /// </summary>
    private async Task LoadArticulos()
    {
        isLoading = true;
        // Renders the spinner right away, so the user sees it while the request is pending.
        StateHasChanged();

        try
        {
            // An example with page 2, search "agua fría", the internet filter and warehouse 3
            // gives:
            // api/articulos?page=2&pageSize=50&search=agua%20fr%C3%ADa&internet=true&depositoId=3.
            var endpoint = $"api/articulos?page={currentPage}&pageSize={pageSize}";

            if (!string.IsNullOrWhiteSpace(searchText))
                endpoint += $"&search={Uri.EscapeDataString(searchText)}";

            if (filterInternet == true)
                endpoint += "&internet=true";
            if (filterOfertas == true)
                endpoint += "&ofertas=true";
            if (filterKiosko == true)
                endpoint += "&kiosko=true";
            if (filterComanda == true)
                endpoint += "&comanda=true";

            if (filterSeccionId.HasValue)
                endpoint += $"&seccionId={filterSeccionId.Value}";

            // The warehouse is sent only when one is chosen, and 0 means none. The stock column
            // relies on the server filling Stock for that warehouse.
            if (depositoSeleccionado > 0)
                endpoint += $"&depositoId={depositoSeleccionado}";

            if (idGrupoFiltro.HasValue)
                endpoint += $"&grupoId={idGrupoFiltro}";

            var response = await DataService.GetPaginatedAsync<ArticuloDto>(endpoint);

            // A null response leaves the previous rows and count in place. A non-null response
            // with null Data becomes an empty list.
            if (response != null)
            {
                articulos = response.Data ?? new List<ArticuloDto>();
                totalCount = response.TotalCount;
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error loading articulos: {ex.Message}");
        }

        isLoading = false;
        StateHasChanged();
    }

    /// <summary>
    /// Debounces typing. Each keystroke stores the text, disposes the previous timer and starts a
    /// new 300 ms one, so only a pause of 300 ms triggers a load. For example, typing "abc" quickly
    /// restarts the timer three times and loads once.
    /// </summary>
    private void Search(ChangeEventArgs args)
    {
        searchText = args.Value?.ToString() ?? "";

        searchTimer?.Stop();
        searchTimer?.Dispose();
        searchTimer = new System.Timers.Timer(300);
        // Elapsed fires on a thread pool thread. The handler stops the timer, because
        // System.Timers.Timer repeats by default, resets to page 1 and marshals LoadArticulos onto
        // the renderer through InvokeAsync.
        searchTimer.Elapsed += async (s, e) =>
        {
            searchTimer?.Stop();
            currentPage = 1;
            await InvokeAsync(async () =>
            {
                await LoadArticulos();
            });
        };
        searchTimer.Start();
    }

    /// <summary>
    /// Persists the warehouse that ValueChanged has just stored, then reloads. The current server
    /// page is kept.
    /// </summary>
    private async Task OnDepositoChanged(object args)
    {
        await LocalStorage.SetItemAsStringAsync("depositoSeleccionadoArticulos", depositoSeleccionado.ToString());
        await LoadArticulos();
    }

    /// <summary>
    /// Only the presentation changes and both views render the same list, so no reload is needed.
    /// The new choice is stored so that it survives navigation.
    /// </summary>
    private async Task ToggleVistaGrillaArticulos()
    {
        vistaGrillaArticulos = !vistaGrillaArticulos;
        await LocalStorage.SetItemAsStringAsync("vistaGrillaArticulosPage", vistaGrillaArticulos.ToString());
        StateHasChanged();
    }

    /// <summary>
    /// Opens the group picker with the current group Id. A returned GrupoArticuloDto applies that
    /// group and a null result clears the filter, both reloading from page 1. Any other result
    /// leaves the filter as it was.
    /// </summary>
    private async Task VerGruposClick()
    {
        var resultado = await DialogService.OpenAsync<SeleccionarGrupoFacturacion>(L.T("articulos.gruposDeArticulos"),
            new Dictionary<string, object>
            {
                { "IdGrupoActual", idGrupoFiltro }
            },
            new DialogOptions { Width = "600px", Height = "500px" });

        if (resultado is SeleccionarGrupoFacturacion.GrupoArticuloDto grupo)
        {
            idGrupoFiltro = grupo.Id;
            nombreGrupoFiltro = grupo.Nombre;
            currentPage = 1;
            await LoadArticulos();
        }
        else if (resultado == null)
        {
            idGrupoFiltro = null;
            nombreGrupoFiltro = null;
            currentPage = 1;
            await LoadArticulos();
        }

        StateHasChanged();
    }

    /// <summary>
    /// Row highlight for the list view, with the same precedence as the cards: the selected article
    /// wins over a marked one. Rows that are neither get no extra style.
    /// </summary>
    private void CellRender(DataGridCellRenderEventArgs<ArticuloDto> args)
    {
        if (selectedArticuloId.HasValue && args.Data.Id == selectedArticuloId.Value)
        {
            args.Attributes.Add("style", "background-color: rgba(66, 165, 245, 0.15); border-left: 4px solid #42a5f5;");
        }
        else if (args.Data.Marca == true)
        {
            args.Attributes.Add("style", "background-color: rgba(255, 183, 77, 0.12); border-left: 3px solid #ffb74d;");
        }
    }

    /// <summary>
    /// Add is reachable only off the MAUI platform, since its button is not rendered there.
    /// </summary>
    private void AddButtonClick()
    {
        NavigationManager.NavigateTo("/add-articulo");
    }

    /// <summary>
    /// Editing is blocked on the MAUI platform, in the same way as the card click.
    /// </summary>
    private void OnRowSelect(ArticuloDto args)
    {
        if (!GlobalState.IsMauiPlatform)
        {
            EditRow(args);
        }
    }

    /// <summary>
    /// Opens the editor and carries back-navigation state. dgPage is the grid's own page in list
    /// view and 0 in card view. For example, article 42 on server page 3 and grid page 2 gives
    /// /edit-articulo/42?returnPage=3&amp;dgPage=2.
    /// </summary>
    private void EditRow(ArticuloDto args)
    {
        var dgPage = !vistaGrillaArticulos && grid0 != null ? grid0.CurrentPage : 0;
        NavigationManager.NavigateTo($"/edit-articulo/{args.Id}?returnPage={currentPage}&dgPage={dgPage}");
    }

    /// <summary>
    /// Confirm returns a nullable bool, and the comparison to true means both Cancel and closing
    /// the dialog abort. Only a successful delete reloads the server page and then the grid.
    /// Exceptions become an error notification.
    /// </summary>
    private async Task GridDeleteButtonClick(MouseEventArgs args, ArticuloDto articulo)
    {
        try
        {
            if (await DialogService.Confirm(
                L.T("mensajes.confirmarEliminar"),
                L.T("articulos.eliminarRegistro"),
                new ConfirmOptions { CancelButtonText = L.T("botones.cancelar"), OkButtonText = L.T("botones.aceptar") }) == true)
            {
                var success = await DataService.DeleteAsync($"api/articulos/{articulo.Id}");
                if (success)
                {
                    await LoadArticulos();
                    if (grid0 != null) await grid0.Reload();
                }
            }
        }
        catch (Exception ex)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = "Error",
                Detail = ex.Message
            });
        }
    }

    /// <summary>
    /// Sends a mark toggle for one article. On success it flips the local Marca, with null treated
    /// as unmarked, so no full reload is needed. Reloading the grid makes CellRender repaint the
    /// row. A failure shows the server's error text or a localized fallback.
    /// </summary>
    private async Task GridMarcarButtonClick(MouseEventArgs args, ArticuloDto articulo)
    {
        try
        {
            var response = await DataService.PutAsync<ApiResponse>($"api/articulos/{articulo.Id}/marcar");
            if (response?.Success == true)
            {
                articulo.Marca = !(articulo.Marca ?? false);
                if (grid0 != null) await grid0.Reload();
            }
            else
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = "Error",
                    Detail = response?.Error ?? L.T("articulos.errorMarcar")
                });
            }
        }
        catch (Exception ex)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = "Error",
                Detail = ex.Message
            });
        }
    }

    /// <summary>
    /// Marks or unmarks, on the server, every article that matches the search, quick, section and
    /// group filters.
    /// The direction comes from the first loaded article: if it is marked, all are unmarked,
    /// otherwise all are marked. An empty page means marking.
    /// </summary>
    private async Task MarcarClick()
    {
        try
        {
            // Because a null Marca counts as unmarked, a first row with Marca null also leads to
            // marking everything.
            var marcar = !(articulos.FirstOrDefault()?.Marca ?? false);
            // The body carries the same filters as LoadArticulos, sent as they are, so inactive
            // filters go out as null and an empty search as "".
            var request = new
            {
                marcar = marcar,
                search = searchText,
                internet = filterInternet,
                ofertas = filterOfertas,
                kiosko = filterKiosko,
                comanda = filterComanda,
                seccionId = filterSeccionId,
                grupoId = idGrupoFiltro
            };
            await DataService.PutAsync<ApiResponse>("api/articulos/marcar-todos", request);
            // Only the rows of the loaded page are updated locally. Other server pages show the
            // new state the next time they are loaded.
            foreach (var articulo in articulos)
            {
                articulo.Marca = marcar;
            }
            StateHasChanged();
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Success,
                Summary = L.T("articulos.marcarArticulos"),
                Detail = L.T("articulos.procesoTerminado"),
                Duration = 5000
            });
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error marking all: {ex.Message}");
        }
    }

    /// <summary>
    /// Builds a download URL from the same filters as LoadArticulos, without paging, and opens it
    /// in a new browser tab. For example, CSV with search "pan" and the kiosk filter gives
    /// api/articulos/export/csv?search=pan&amp;kiosko=true&amp;.
    /// </summary>
    private async Task ExportClick(RadzenSplitButtonItem args)
    {
        var endpoint = "api/articulos/export/";
        if (args?.Value == "csv")
            endpoint += "csv";
        else
            endpoint += "excel";

        // Each parameter is written with a trailing "&", so the URL may end in "&" or in a bare
        // "?" when no filter is active.
        endpoint += "?";

        if (!string.IsNullOrWhiteSpace(searchText))
            endpoint += $"search={Uri.EscapeDataString(searchText)}&";

        if (filterInternet == true)
            endpoint += "internet=true&";
        if (filterOfertas == true)
            endpoint += "ofertas=true&";
        if (filterKiosko == true)
            endpoint += "kiosko=true&";
        if (filterComanda == true)
            endpoint += "comanda=true&";
        if (filterSeccionId.HasValue)
            endpoint += $"seccionId={filterSeccionId.Value}&";
        if (idGrupoFiltro.HasValue)
            endpoint += $"grupoId={idGrupoFiltro}&";

        // Calls the browser's window.open, which resolves this relative path against the current
        // page address rather than going through DataService.
        await JSRuntime.InvokeVoidAsync("open", endpoint, "_blank");
    }

    /// <summary>
    /// Returns every quick filter to its inactive state and enables all of their buttons. Each
    /// caller then turns on exactly one filter, which keeps the quick filters mutually exclusive.
    /// </summary>
    private void ResetFilters()
    {
        todosDeshabilitado = false;
        internetDeshabilitado = false;
        ofertasDeshabilitado = false;
        kioskoDeshabilitado = false;
        comandaDeshabilitado = false;

        filterInternet = null;
        filterOfertas = null;
        filterKiosko = null;
        filterComanda = null;
        filterSeccionId = null;
    }

    /// <summary>
    /// Clears every quick filter but leaves the search, group and warehouse alone. Going back to
    /// page 1 avoids asking for a page beyond the new result count.
    /// </summary>
    private async Task TodosButtonClick()
    {
        ResetFilters();
        todosDeshabilitado = true;
        currentPage = 1;
        await LoadArticulos();
    }

    /// <summary>
    /// The internet, offers, kiosk and comanda handlers follow the same pattern: reset, disable the
    /// chosen button, set its flag to true, then reload from page 1.
    /// </summary>
    private async Task InternetButtonClick()
    {
        ResetFilters();
        internetDeshabilitado = true;
        filterInternet = true;
        currentPage = 1;
        await LoadArticulos();
    }

    private async Task OfertasButtonClick()
    {
        ResetFilters();
        ofertasDeshabilitado = true;
        filterOfertas = true;
        currentPage = 1;
        await LoadArticulos();
    }

    private async Task KioskoButtonClick()
    {
        ResetFilters();
        kioskoDeshabilitado = true;
        filterKiosko = true;
        currentPage = 1;
        await LoadArticulos();
    }

    private async Task ComandaButtonClick()
    {
        ResetFilters();
        comandaDeshabilitado = true;
        filterComanda = true;
        currentPage = 1;
        await LoadArticulos();
    }

    /// <summary>
    /// Section filtering has no disabled flag of its own. Its button disables itself by comparing
    /// filterSeccionId during render.
    /// </summary>
    private async Task SeccionButtonClick(long seccionId)
    {
        ResetFilters();
        filterSeccionId = seccionId;
        currentPage = 1;
        await LoadArticulos();
    }

    /// <summary>
    /// Repeats the pager's disabled state as a guard, so a call at page 1 does nothing.
    /// </summary>
    private async Task PreviousPage()
    {
        if (currentPage > 1)
        {
            currentPage--;
            await LoadArticulos();
        }
    }

    /// <summary>
    /// Stops at totalPages. When totalCount is 0, totalPages is 0 and the call does nothing.
    /// </summary>
    private async Task NextPage()
    {
        if (currentPage < totalPages)
        {
            currentPage++;
            await LoadArticulos();
        }
    }

    /// <summary>
    /// Base URL for relative image paths. It comes from the configured public URL setting, with a
    /// fixed fallback when the setting is missing.
    /// </summary>
    private string CdnUrl => Configuration?["CloudflareR2:PublicUrl"] ?? "https://cdn.example";

    /// <summary>
    /// Maps a stored image name to a source URL. Empty or sinimagen.png returns that name. Anything
    /// starting with "http" is used as it is. Otherwise double slashes are collapsed and a leading
    /// slash ensured. For example, "fotos//a.jpg" becomes CdnUrl + "/fotos/a.jpg".
    /// </summary>
    private string GetImageUrl(string? imagen)
    {
        if (string.IsNullOrEmpty(imagen) || imagen == "sinimagen.png")
            return "sinimagen.png";
        if (imagen.StartsWith("http"))
            return imagen;
        var path = imagen.Replace("//", "/");
        if (!path.StartsWith("/"))
            path = "/" + path;
        return CdnUrl + path;
    }

    /// <summary>
    /// Loads the cart sections shown as filter buttons, sorted by Orden in ascending order. OrderBy
    /// is stable, so sections with equal Orden keep the server's order. A failure is only logged,
    /// and the previous list stays.
    /// </summary>
    private async Task LoadCarritoSecciones()
    {
        try
        {
            var response = await DataService.GetAsync<ApiResponse<List<CarritoSeccionFilterDto>>>("api/datos-comercio/carrito/secciones");
            if (response?.Success == true && response.Data != null)
            {
                carritoSecciones = response.Data.OrderBy(s => s.Orden).ToList();
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error loading carrito secciones: {ex.Message}");
        }
    }

    /// <summary>
    /// Local shape of one cart section as returned by the sections endpoint. Only Id, Nombre and
    /// Orden are read.
    /// </summary>
    private class CarritoSeccionFilterDto
    {
        public long Id { get; set; }
        public string? Nombre { get; set; }
        public int Orden { get; set; }
    }

    /// <summary>
    /// Disposes any pending debounce timer, so a search typed just before leaving the page does not
    /// start a load afterwards.
    /// </summary>
    public void Dispose()
    {
        searchTimer?.Dispose();
    }
}
