/*
 * Renders the purchasing utilities page by building the Blazor render tree by hand. The page has a
 * header row with an icon and a title, then a card that lists bulk supplier tools; the only tool
 * shown imports suppliers from Excel. The localization service is initialized in
 * OnInitializedAsync and read during rendering for the button label, and all other text is a fixed
 * Spanish literal. Both the tool card and its button go through Navegar, which turns a bare route
 * segment into a root-relative path for NavigationManager.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages
{
    /// <summary>
    /// Registers the component with the Blazor router at this path; the tool on the page leads
    /// elsewhere, to /imp-clientes-excel.
    /// </summary>
    [Route("/utilidades-compras")]
    public class UtilidadesCompras : ComponentBase
    {
        /// <summary>
        /// Read during rendering only for the button label, after OnInitializedAsync has started
        /// its InitializeAsync call.
        /// </summary>
        [Inject] private ILocalizationService L { get; set; } = default!;
        [Inject] private NavigationManager NavigationManager { get; set; } = default!;

        /// <summary>
        /// Each Open call is matched by a Close in the same fragment. The integer sequence numbers
        /// are fixed literals, unique within this method, so the diffing algorithm can match frames
        /// between renders. Any new element needs new constant numbers, not computed ones. Each
        /// ChildContent lambda receives its own builder, so the nesting of lambdas mirrors the
        /// nesting of the page.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // PageTitle sets the browser tab title; the text is a literal and is not passed
            // through L.
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(titulo => titulo.AddContent(2, "Utilidades Compras")));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\r\n\r\n");

            builder.OpenComponent<RadzenStack>(4);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(pagina =>
            {
                // Encabezado con icono y título
                pagina.OpenComponent<RadzenRow>(6);
                pagina.AddComponentParameter(7, "AlignItems", AlignItems.Center);
                pagina.AddAttribute(8, "ChildContent", (RenderFragment)(fila =>
                {
                    fila.OpenComponent<RadzenColumn>(9);
                    // On Radzen's 12-column grid, the header spans the full width on small screens
                    // and half the width from the medium breakpoint up.
                    fila.AddComponentParameter(10, "Size", (int?)12);
                    fila.AddComponentParameter(11, "SizeMD", (int?)6);
                    fila.AddAttribute(12, "ChildContent", (RenderFragment)(columna =>
                    {
                        columna.OpenComponent<RadzenStack>(13);
                        columna.AddComponentParameter(14, "Orientation", Orientation.Horizontal);
                        columna.AddComponentParameter(15, "AlignItems", AlignItems.Center);
                        columna.AddComponentParameter(16, "Gap", "0.5rem");
                        columna.AddAttribute(17, "ChildContent", (RenderFragment)(encabezado =>
                        {
                            encabezado.OpenComponent<RadzenIcon>(18);
                            encabezado.AddComponentParameter(19, "Icon", "build");
                            // The colour comes from the theme's primary CSS variable, so it
                            // follows whatever Radzen theme is active.
                            encabezado.AddComponentParameter(20, "Style", "font-size: 28px; color: var(--rz-primary)");
                            encabezado.CloseComponent();
                            encabezado.AddMarkupContent(21, "\r\n                ");
                            encabezado.OpenComponent<RadzenText>(22);
                            encabezado.AddComponentParameter(23, "Text", "Utilidades Compras");
                            encabezado.AddComponentParameter(24, "TextStyle", TextStyle.H3);
                            // Styled as H3 but emitted as an h1 element, so the page keeps one
                            // top-level heading while looking smaller.
                            encabezado.AddComponentParameter(25, "TagName", TagName.H1);
                            // Removes the default heading margin so the text lines up vertically
                            // with the icon in the horizontal stack.
                            encabezado.AddComponentParameter(26, "style", "margin: 0");
                            encabezado.CloseComponent();
                        }));
                        columna.CloseComponent();
                    }));
                    fila.CloseComponent();
                }));
                pagina.CloseComponent();
                pagina.AddMarkupContent(27, "\r\n\r\n    ");

                // Tarjeta de herramientas
                pagina.OpenComponent<RadzenCard>(28);
                pagina.AddAttribute(29, "ChildContent", (RenderFragment)(tarjeta =>
                {
                    tarjeta.OpenComponent<RadzenStack>(30);
                    tarjeta.AddComponentParameter(31, "Gap", "1rem");
                    tarjeta.AddAttribute(32, "ChildContent", (RenderFragment)(contenido =>
                    {
                        contenido.OpenComponent<RadzenText>(33);
                        contenido.AddComponentParameter(34, "Text", "Herramientas para la gestión masiva de proveedores");
                        contenido.AddComponentParameter(35, "TextStyle", TextStyle.Body1);
                        contenido.CloseComponent();
                        contenido.AddMarkupContent(36, "\r\n\r\n            ");

                        contenido.OpenComponent<RadzenRow>(37);
                        contenido.AddAttribute(38, "ChildContent", (RenderFragment)(herramientas =>
                        {
                            herramientas.OpenComponent<RadzenColumn>(39);
                            herramientas.AddComponentParameter(40, "Size", (int?)12);
                            // Each tool card takes one third of the row from the medium breakpoint
                            // up, so three such tools fit per row; below that breakpoint each one
                            // takes a full row.
                            herramientas.AddComponentParameter(41, "SizeMD", (int?)4);
                            herramientas.AddAttribute(42, "ChildContent", (RenderFragment)(herramienta =>
                            {
                                herramienta.OpenComponent<RadzenCard>(43);
                                // height: 100% lets the card fill its column, so cards placed in
                                // the same row line up in height.
                                herramienta.AddComponentParameter(44, "Style", "cursor: pointer; height: 100%");
                                // Makes the whole card clickable, not only the button inside it,
                                // and sends it to the same route as the button.
                                herramienta.AddComponentParameter(45, "onclick",
                                    EventCallback.Factory.Create<MouseEventArgs>(this, () => Navegar("imp-clientes-excel")));
                                herramienta.AddAttribute(46, "ChildContent", (RenderFragment)(opcion =>
                                {
                                    opcion.OpenComponent<RadzenStack>(47);
                                    opcion.AddComponentParameter(48, "AlignItems", AlignItems.Center);
                                    opcion.AddComponentParameter(49, "Gap", "0.5rem");
                                    opcion.AddAttribute(50, "ChildContent", (RenderFragment)(detalle =>
                                    {
                                        detalle.OpenComponent<RadzenIcon>(51);
                                        detalle.AddComponentParameter(52, "Icon", "upload_file");
                                        detalle.AddComponentParameter(53, "Style", "font-size: 48px; color: var(--rz-primary)");
                                        detalle.CloseComponent();
                                        detalle.AddMarkupContent(54, "\r\n                            ");

                                        detalle.OpenComponent<RadzenText>(55);
                                        detalle.AddComponentParameter(56, "Text", "Importar Proveedores desde Excel");
                                        detalle.AddComponentParameter(57, "TextStyle", TextStyle.H6);
                                        detalle.AddComponentParameter(58, "TextAlign", TextAlign.Center);
                                        detalle.CloseComponent();
                                        detalle.AddMarkupContent(59, "\r\n                            ");

                                        detalle.OpenComponent<RadzenText>(60);
                                        detalle.AddComponentParameter(61, "Text", "Importa proveedores desde un archivo Excel (.xls, .xlsx)");
                                        detalle.AddComponentParameter(62, "TextStyle", TextStyle.Caption);
                                        detalle.AddComponentParameter(63, "TextAlign", TextAlign.Center);
                                        detalle.CloseComponent();
                                        detalle.AddMarkupContent(64, "\r\n                            ");

                                        detalle.OpenComponent<RadzenButton>(65);
                                        // This is the only localized text on the page. The first
                                        // render can be built before InitializeAsync completes,
                                        // and the re-render Blazor performs after
                                        // OnInitializedAsync finishes builds it again.
                                        detalle.AddComponentParameter(66, "Text", L.T("botones.abrir"));
                                        detalle.AddComponentParameter(67, "Icon", "open_in_new");
                                        detalle.AddComponentParameter(68, "ButtonStyle", ButtonStyle.Primary);
                                        // Same target as the card's onclick, so changing the
                                        // destination means editing both callbacks.
                                        detalle.AddComponentParameter(69, "Click",
                                            EventCallback.Factory.Create<MouseEventArgs>(this, () => Navegar("imp-clientes-excel")));
                                        detalle.CloseComponent();
                                    }));
                                    opcion.CloseComponent();
                                }));
                                herramienta.CloseComponent();
                            }));
                            herramientas.CloseComponent();
                        }));
                        contenido.CloseComponent();
                    }));
                    tarjeta.CloseComponent();
                }));
                pagina.CloseComponent();
            }));
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            // Awaited so that Blazor renders the page again once initialization has finished.
            await L.InitializeAsync();
        }

        private void Navegar(string ruta)
        {
            // ruta is expected without a leading slash: "imp-clientes-excel" becomes
            // "/imp-clientes-excel", which resolves from the site root rather than from the
            // current page.
            NavigationManager.NavigateTo($"/{ruta}");
        }
    }
}
