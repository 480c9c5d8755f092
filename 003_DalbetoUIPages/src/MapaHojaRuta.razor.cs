/*
 * Blazor page that shows the clients of one route sheet (HojaRutaId) as a side list and on a map.
 * The render tree is built by hand in C#. OnInitializedAsync loads the clients through DataService
 * and splits them into those with and without coordinates. Once loading has finished and there is
 * at least one client, OnAfterRenderAsync calls the script function mapHojaRuta.initMap a single
 * time, passing the located clients. After that, clicks in the list and the header buttons call
 * other mapHojaRuta functions. A marker is identified by its client's position in
 * clientesConCoordenadas, the same list that was handed to initMap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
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
/// The {HojaRutaId:long} constraint means the page matches only when the last segment parses as a
/// long; any other value falls through to whatever else the router matches.
/// </summary>
[Route("/mapa-hoja-ruta/{HojaRutaId:long}")]
public class MapaHojaRuta : ComponentBase
{
    /// <summary>
    /// Styles appended after the page content. The pin is a square with three rounded corners,
    /// rotated -45deg to form a teardrop. Its number is rotated back +45deg so it reads upright.
    /// This component's own render tree does not use any of these classes; the C# list cards are
    /// styled inline.
    /// </summary>
    private const string MarkerStyles = """
        <style>
            .custom-marker .marker-pin {
                width: 30px;
                height: 30px;
                border-radius: 50% 50% 50% 0;
                background: var(--rz-primary);
                position: absolute;
                transform: rotate(-45deg);
                left: 50%;
                top: 50%;
                margin: -15px 0 0 -15px;
                display: flex;
                align-items: center;
                justify-content: center;
                box-shadow: 0 2px 5px rgba(0,0,0,0.3);
            }

            .custom-marker .marker-number {
                transform: rotate(45deg);
                color: white;
                font-weight: bold;
                font-size: 12px;
            }

            .cliente-popup {
                min-width: 200px;
            }

            .cliente-popup strong {
                font-size: 14px;
                color: var(--rz-primary);
            }

            .popup-direccion, .popup-localidad {
                font-size: 12px;
                color: #666;
            }

            .popup-comprobante {
                font-size: 12px;
                font-weight: 500;
            }

            .popup-total {
                font-size: 13px;
                font-weight: bold;
                color: var(--rz-success);
            }
        </style>
        """;

    /// <summary>
    /// Translation service. Every visible label goes through L.T(key), and OnInitializedAsync
    /// awaits InitializeAsync before anything else.
    /// </summary>
    [Inject] private ILocalizationService L { get; set; } = default!;
    [Inject] private NotificationService NotificationService { get; set; } = default!;
    [Inject] private NavigationManager NavigationManager { get; set; } = default!;
    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
    [Inject] private IDataService DataService { get; set; } = default!;

    /// <summary>
    /// Filled from the route. It is read only inside LoadData, which runs from OnInitializedAsync,
    /// so a new id on the same component instance does not trigger a reload.
    /// </summary>
    [Parameter]
    public long HojaRutaId { get; set; }

    /// <summary>
    /// Every client returned for the route; the empty-list warning looks at this list.
    /// </summary>
    private List<ClienteMapaDto> clientes = new();
    /// <summary>
    /// Clients with both Latitud and Longitud set. The order of this list gives the badge numbers
    /// in the side list and the index sent to centerOnMarker.
    /// </summary>
    private List<ClienteMapaDto> clientesConCoordenadas = new();
    private List<ClienteMapaDto> clientesSinCoordenadas = new();
    /// <summary>
    /// Starts true so the first render, which can happen while OnInitializedAsync is still
    /// awaiting, shows the spinner rather than the empty warning.
    /// </summary>
    private bool isLoading = true;
    /// <summary>
    /// Guards against a second initMap call, because OnAfterRenderAsync runs after every render.
    /// </summary>
    private bool mapInitialized = false;

    /// <summary>
    /// The sequence numbers are fixed literals and unique across all helper methods, so the diff
    /// can match frames between renders even though the tree is split over several methods.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
            title.AddContent(2, L.T("hojasRuta.mapaClientes"))));
        builder.CloseComponent();

        builder.OpenComponent<RadzenStack>(4);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(stack =>
        {
            BuildHeader(stack);
            BuildBody(stack);
        }));
        builder.CloseComponent();

        // The style block is emitted as the last frame, after the main stack, on every render.
        builder.AddMarkupContent(154, MarkerStyles);
    }

    private void BuildHeader(RenderTreeBuilder builder)
    {
        // Header row: the title and the button bar each take the full width (Size 12) on small
        // screens and half the width (SizeMD 6) from the md breakpoint up.
        builder.OpenComponent<RadzenRow>(6);
        builder.AddComponentParameter(7, "AlignItems", AlignItems.Center);
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenComponent<RadzenColumn>(9);
            row.AddComponentParameter(10, "Size", (int?)12);
            row.AddComponentParameter(11, "SizeMD", (int?)6);
            row.AddAttribute(12, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<RadzenText>(13);
                column.AddComponentParameter(14, "Text", L.T("hojasRuta.mapaClientes"));
                column.AddComponentParameter(15, "TextStyle", TextStyle.H3);
                column.AddComponentParameter(16, "TagName", TagName.H1);
                column.AddComponentParameter(17, "style", "margin: 0");
                column.CloseComponent();
            }));
            row.CloseComponent();

            row.OpenComponent<RadzenColumn>(19);
            row.AddComponentParameter(20, "Size", (int?)12);
            row.AddComponentParameter(21, "SizeMD", (int?)6);
            row.AddAttribute(22, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<RadzenStack>(23);
                column.AddComponentParameter(24, "Orientation", Orientation.Horizontal);
                column.AddComponentParameter(25, "AlignItems", AlignItems.Center);
                column.AddComponentParameter(26, "JustifyContent", JustifyContent.End);
                column.AddComponentParameter(27, "Gap", "0.5rem");
                // BuildButtons is passed as a method group cast to RenderFragment, so it runs each
                // time the stack renders and picks up current state such as the list count.
                column.AddAttribute(28, "ChildContent", (RenderFragment)BuildButtons);
                column.CloseComponent();
            }));
            row.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildButtons(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenButton>(29);
        builder.AddComponentParameter(30, "Icon", "route");
        builder.AddComponentParameter(31, "Text", L.T("hojasRuta.calcularRuta"));
        builder.AddComponentParameter(32, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CalcularRuta));
        builder.AddComponentParameter(33, "Variant", Variant.Flat);
        builder.AddComponentParameter(34, "ButtonStyle", ButtonStyle.Success);
        // Route calculation needs at least two located clients. With one, or while loading (list
        // still empty), the button is disabled; with 2 it is enabled.
        builder.AddComponentParameter(35, "Disabled", clientesConCoordenadas.Count < 2);
        builder.CloseComponent();

        builder.OpenComponent<RadzenButton>(37);
        builder.AddComponentParameter(38, "Icon", "zoom_out_map");
        builder.AddComponentParameter(39, "Text", L.T("hojasRuta.verTodos"));
        builder.AddComponentParameter(40, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, FitAllMarkers));
        builder.AddComponentParameter(41, "Variant", Variant.Flat);
        builder.AddComponentParameter(42, "ButtonStyle", ButtonStyle.Info);
        builder.CloseComponent();

        builder.OpenComponent<RadzenButton>(44);
        builder.AddComponentParameter(45, "Icon", "arrow_back");
        builder.AddComponentParameter(46, "Text", L.T("botones.volver"));
        builder.AddComponentParameter(47, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, VolverClick));
        builder.AddComponentParameter(48, "Variant", Variant.Flat);
        builder.AddComponentParameter(49, "ButtonStyle", ButtonStyle.Light);
        builder.CloseComponent();
    }

    private void BuildBody(RenderTreeBuilder builder)
    {
        // Body row: the list takes 4 of 12 columns and the map 8 from md up. Both use height
        // calc(100vh - 200px) so the columns line up.
        builder.OpenComponent<RadzenRow>(51);
        builder.AddAttribute(52, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenComponent<RadzenColumn>(53);
            row.AddComponentParameter(54, "SizeMD", (int?)4);
            row.AddComponentParameter(55, "Style", "height: calc(100vh - 200px); overflow-y: auto;");
            row.AddAttribute(56, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<RadzenCard>(57);
                column.AddComponentParameter(58, "Style", "height: 100%;");
                column.AddAttribute(59, "ChildContent", (RenderFragment)BuildClientList);
                column.CloseComponent();
            }));
            row.CloseComponent();

            row.OpenComponent<RadzenColumn>(146);
            row.AddComponentParameter(147, "SizeMD", (int?)8);
            row.AddAttribute(148, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<RadzenCard>(149);
                column.AddComponentParameter(150, "Style", "height: calc(100vh - 200px);");
                column.AddAttribute(151, "ChildContent", (RenderFragment)(card =>
                    card.AddMarkupContent(152, "<div id=\"map-hoja-ruta\" style=\"height: 100%; width: 100%; border-radius: 4px;\"></div>")));
                column.CloseComponent();
            }));
            row.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Shows one of three states: a spinner while isLoading, a warning when the route has no
    /// clients, otherwise the located list followed by an optional section for unlocated clients.
    /// If loading fails, clientes stays empty, so the warning appears next to the error
    /// notification.
    /// </summary>
    private void BuildClientList(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenText>(60);
        builder.AddComponentParameter(61, "TextStyle", TextStyle.H6);
        builder.AddComponentParameter(62, "Style", "margin-bottom: 1rem;");
        builder.AddAttribute(63, "ChildContent", (RenderFragment)(text =>
            text.AddContent(64, L.T("hojasRuta.listaClientes"))));
        builder.CloseComponent();

        if (isLoading)
        {
            builder.OpenComponent<RadzenProgressBarCircular>(65);
            builder.AddComponentParameter(66, "ShowValue", false);
            builder.AddComponentParameter(67, "Mode", ProgressBarMode.Indeterminate);
            builder.CloseComponent();
        }
        else if (clientes.Count == 0)
        {
            builder.OpenComponent<RadzenAlert>(68);
            builder.AddComponentParameter(69, "AlertStyle", AlertStyle.Warning);
            builder.AddComponentParameter(70, "Shade", Shade.Default);
            builder.AddComponentParameter(71, "Variant", Variant.Flat);
            builder.AddAttribute(72, "ChildContent", (RenderFragment)(alert =>
                alert.AddContent(73, L.T("hojasRuta.sinClientesEnMapa"))));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<RadzenDataList<ClienteMapaDto>>(74);
            builder.AddComponentParameter(75, "Data", clientesConCoordenadas);
            builder.AddComponentParameter(76, "Style", "max-height: calc(100vh - 300px); overflow-y: auto;");
            // The outer lambda receives the data item and returns a fragment;
            // BuildClienteConUbicacion is then called with the builder for that item.
            builder.AddAttribute(77, "Template", (RenderFragment<ClienteMapaDto>)(cliente => item => BuildClienteConUbicacion(item, cliente)));
            builder.CloseComponent();

            // The second section appears only if some client lacks a latitude or longitude. With
            // all clients located, just the numbered list shows.
            if (clientesSinCoordenadas.Count > 0)
            {
                builder.OpenComponent<RadzenAlert>(115);
                builder.AddComponentParameter(116, "AlertStyle", AlertStyle.Warning);
                builder.AddComponentParameter(117, "Shade", Shade.Default);
                builder.AddComponentParameter(118, "Variant", Variant.Flat);
                builder.AddComponentParameter(119, "Style", "margin-top: 1rem;");
                builder.AddAttribute(120, "ChildContent", (RenderFragment)(alert =>
                {
                    alert.AddContent(121, L.T("hojasRuta.clientesSinUbicacion"));
                    alert.AddContent(122, ": ");
                    // The count is added as a separate content frame after the translated label
                    // and ": ", e.g. with 3 unlocated clients the alert shows the label followed
                    // by ": 3".
                    alert.AddContent(123, clientesSinCoordenadas.Count);
                }));
                builder.CloseComponent();

                builder.OpenComponent<RadzenDataList<ClienteMapaDto>>(125);
                builder.AddComponentParameter(126, "Data", clientesSinCoordenadas);
                builder.AddComponentParameter(127, "Style", "max-height: 200px; overflow-y: auto;");
                builder.AddAttribute(128, "Template", (RenderFragment<ClienteMapaDto>)(cliente => item => BuildClienteSinUbicacion(item, cliente)));
                builder.CloseComponent();
            }
        }
    }

    /// <summary>
    /// One clickable card per located client. The badge number comes from IndexOf, 1-based, so the
    /// third entry of clientesConCoordenadas shows "3". This is a linear search for every card on
    /// every render.
    /// </summary>
    private void BuildClienteConUbicacion(RenderTreeBuilder builder, ClienteMapaDto cliente)
    {
        builder.OpenComponent<RadzenCard>(78);
        builder.AddComponentParameter(79, "Style", "margin-bottom: 0.5rem; cursor: pointer;");
        // The lambda captures this card's client; a click goes through CenterOnCliente, which
        // looks up the index again rather than storing it.
        builder.AddComponentParameter(80, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CenterOnCliente(cliente)));
        builder.AddAttribute(81, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<RadzenStack>(82);
            card.AddComponentParameter(83, "Orientation", Orientation.Horizontal);
            card.AddComponentParameter(84, "AlignItems", AlignItems.Center);
            card.AddComponentParameter(85, "Gap", "0.5rem");
            card.AddAttribute(86, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<RadzenBadge>(87);
                stack.AddComponentParameter(88, "BadgeStyle", BadgeStyle.Primary);
                stack.AddComponentParameter(89, "Text", (clientesConCoordenadas.IndexOf(cliente) + 1).ToString());
                stack.CloseComponent();

                stack.OpenComponent<RadzenStack>(91);
                stack.AddComponentParameter(92, "Gap", "0");
                stack.AddAttribute(93, "ChildContent", (RenderFragment)(details =>
                {
                    details.OpenComponent<RadzenText>(94);
                    details.AddComponentParameter(95, "TextStyle", TextStyle.Subtitle1);
                    details.AddComponentParameter(96, "Style", "margin: 0; font-weight: 600;");
                    details.AddAttribute(97, "ChildContent", (RenderFragment)(text => text.AddContent(98, cliente.Nombre)));
                    details.CloseComponent();

                    // Address, voucher and total lines are optional: a null or empty string, or a
                    // Total without value, leaves that line out entirely.
                    if (!string.IsNullOrEmpty(cliente.Direccion))
                    {
                        details.OpenComponent<RadzenText>(99);
                        details.AddComponentParameter(100, "TextStyle", TextStyle.Caption);
                        details.AddComponentParameter(101, "Style", "margin: 0; color: var(--rz-text-secondary-color);");
                        details.AddAttribute(102, "ChildContent", (RenderFragment)(text => text.AddContent(103, cliente.Direccion)));
                        details.CloseComponent();
                    }

                    if (!string.IsNullOrEmpty(cliente.Comprobante))
                    {
                        details.OpenComponent<RadzenText>(104);
                        details.AddComponentParameter(105, "TextStyle", TextStyle.Caption);
                        details.AddComponentParameter(106, "Style", "margin: 0;");
                        details.AddAttribute(107, "ChildContent", (RenderFragment)(text => text.AddContent(108, cliente.Comprobante)));
                        details.CloseComponent();
                    }

                    if (cliente.Total.HasValue)
                    {
                        details.OpenComponent<RadzenText>(109);
                        details.AddComponentParameter(110, "TextStyle", TextStyle.Caption);
                        details.AddComponentParameter(111, "Style", "margin: 0; font-weight: 500;");
                        details.AddAttribute(112, "ChildContent", (RenderFragment)(text =>
                        {
                            text.AddContent(113, "Total: $ ");
                            // Formatted with N2 under the current culture, e.g. 1234.5 gives
                            // "1,234.50" under en-US; the "Total: $ " prefix is a literal and not
                            // translated.
                            text.AddContent(114, cliente.Total.Value.ToString("N2"));
                        }));
                        details.CloseComponent();
                    }
                }));
                stack.CloseComponent();
            }));
            card.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Card for a client without coordinates. It is dimmed and has no click handler and no badge,
    /// since initMap was not given this client.
    /// </summary>
    private void BuildClienteSinUbicacion(RenderTreeBuilder builder, ClienteMapaDto cliente)
    {
        builder.OpenComponent<RadzenCard>(129);
        builder.AddComponentParameter(130, "Style", "margin-bottom: 0.5rem; opacity: 0.7;");
        builder.AddAttribute(131, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<RadzenStack>(132);
            card.AddComponentParameter(133, "Gap", "0");
            card.AddAttribute(134, "ChildContent", (RenderFragment)(details =>
            {
                details.OpenComponent<RadzenText>(135);
                details.AddComponentParameter(136, "TextStyle", TextStyle.Subtitle2);
                details.AddComponentParameter(137, "Style", "margin: 0;");
                details.AddAttribute(138, "ChildContent", (RenderFragment)(text => text.AddContent(139, cliente.Nombre)));
                details.CloseComponent();

                if (!string.IsNullOrEmpty(cliente.Direccion))
                {
                    details.OpenComponent<RadzenText>(140);
                    details.AddComponentParameter(141, "TextStyle", TextStyle.Caption);
                    details.AddComponentParameter(142, "Style", "margin: 0; color: var(--rz-text-secondary-color);");
                    details.AddAttribute(143, "ChildContent", (RenderFragment)(text => text.AddContent(144, cliente.Direccion)));
                    details.CloseComponent();
                }
            }));
            card.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        // Localization is initialized first so the strings used by LoadData's error notification
        // and by the next render are available.
        await L.InitializeAsync();
        await LoadData();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The first render normally skips this because isLoading is still true; the render that
        // follows LoadData passes. The flag is set before any await so a render arriving during
        // the delay cannot start a second initMap. With clients present but none located, initMap
        // still runs with an empty list; with no clients at all the map is never initialized.
        if (!isLoading && !mapInitialized && clientes.Count > 0)
        {
            mapInitialized = true;
            await Task.Delay(100); // Small delay to ensure DOM is ready
            // The located clients are serialized by the JS interop to a JSON array in list order;
            // that order is what centerOnMarker's index refers to.
            await JSRuntime.InvokeVoidAsync("mapHojaRuta.initMap", clientesConCoordenadas);
        }
    }

    /// <summary>
    /// Fetches the route's clients and partitions them. A null result becomes an empty list. On an
    /// exception the previous lists are kept, which are empty the first time.
    /// </summary>
    private async Task LoadData()
    {
        try
        {
            isLoading = true;

            // Load all clients in the route
            var result = await DataService.GetAsync<List<ClienteMapaDto>>(
                $"api/hojasruta/{HojaRutaId}/clientes-mapa");

            clientes = result ?? new List<ClienteMapaDto>();

            // Separate clients with and without coordinates
            clientesConCoordenadas = clientes.Where(c => c.Latitud.HasValue && c.Longitud.HasValue).ToList();
            // The two conditions are exact complements, so each client lands in exactly one list.
            // A client with Latitud set but Longitud null goes here.
            clientesSinCoordenadas = clientes.Where(c => !c.Latitud.HasValue || !c.Longitud.HasValue).ToList();
        }
        catch (Exception ex)
        {
            // Writes the message to the console and then shows a localized error toast; the
            // exception is not rethrown, so initialization continues.
            Console.WriteLine($"Error loading data: {ex.Message}");
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("hojasRuta.errorCargarMapa")
            });
        }
        finally
        {
            // Cleared even on failure so the spinner goes away; the component rerenders after
            // OnInitializedAsync completes and then sees isLoading false.
            isLoading = false;
        }
    }

    private async Task CenterOnCliente(ClienteMapaDto cliente)
    {
        // IndexOf returns -1 for a client not in the located list; that case makes no script call.
        var index = clientesConCoordenadas.IndexOf(cliente);
        if (index >= 0)
        {
            await JSRuntime.InvokeVoidAsync("mapHojaRuta.centerOnMarker", index);
        }
    }

    private async Task FitAllMarkers()
    {
        await JSRuntime.InvokeVoidAsync("mapHojaRuta.fitAllMarkers");
    }

    /// <summary>
    /// Calls the script route calculation; any failure from the interop call is logged and shown as
    /// a localized error toast instead of propagating out of the click handler.
    /// </summary>
    private async Task CalcularRuta()
    {
        try
        {
            await JSRuntime.InvokeVoidAsync("mapHojaRuta.calculateRoute");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error calculating route: {ex.Message}");
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("hojasRuta.errorCalcularRuta")
            });
        }
    }

    private void VolverClick()
    {
        // Client-side navigation back to the route sheet list (no full reload), adding a history
        // entry rather than replacing the current one.
        NavigationManager.NavigateTo("/hojas-ruta", forceLoad: false, replace: false);
    }
}
