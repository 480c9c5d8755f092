/*
 * Renders a standalone features page built by hand in BuildRenderTree instead of a Razor template,
 * with every visible string looked up through the injected localization service by key. Two static
 * tables drive the repeated parts: EnlacesMenu becomes the navbar links and Tarjetas becomes the
 * grid of feature cards, each expanding into a title, a description and a numbered list of items.
 * The CSS is a constant string emitted as raw markup at the top of each render. OnInitializedAsync
 * awaits the localization service's initialization, and the navbar button sends the user to /login
 * through IrALogin.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using Dalbeto.UI.Services;
using Dalbeto.UI.Shared;

namespace Dalbeto.UI.Pages;

/// <summary>
/// EmptyLayout is chosen as the layout, and the page draws its own navbar, hero and footer in
/// BuildRenderTree.
/// </summary>
[Layout(typeof(EmptyLayout))]
[Route("/funcionalidades")]
public class Funcionalidades : ComponentBase
{
    /// <summary>
    /// Every translated string on the page comes from L.T with a dotted key, such as "nav.inicio"
    /// or "funcionalidades.stock.titulo".
    /// </summary>
    [Inject] private ILocalizationService L { get; set; } = default!;
    [Inject] private NavigationManager NavigationManager { get; set; } = default!;

    /// <summary>
    /// Each entry pairs a link target with the localization key for its label; two targets are
    /// fragments on /login, and the order here is the order shown in the menu.
    /// </summary>
    private static readonly (string Href, string Clave)[] EnlacesMenu =
    {
        ("/login#inicio", "nav.inicio"),
        ("/funcionalidades", "nav.funcionalidades"),
        ("/precios", "nav.precios"),
        ("/login#contacto", "nav.contacto")
    };

    /// <summary>
    /// Icono is passed to RadzenIcon as the icon name, Clave becomes part of the key prefix, and
    /// Items sets how many list entries the card shows. For example, ("print", "impresora", 4) asks
    /// for funcionalidades.impresora.titulo, funcionalidades.impresora.descripcion and
    /// funcionalidades.impresora.item1 through item4.
    /// </summary>
    private static readonly (string Icono, string Clave, int Items)[] Tarjetas =
    {
        ("description", "facturacion", 5),
        ("inventory_2", "stock", 5),
        ("attach_money", "contabilidad", 5),
        ("people", "clientes", 5),
        ("bar_chart", "reportes", 5),
        ("cloud", "cloud", 5),
        ("print", "impresora", 4),
        ("shopping_cart", "carrito", 5),
        ("credit_card", "integraciones", 5)
    };

    /// <summary>
    /// Class names here must match those set in the render methods. The grid has three columns by
    /// default, two between 769px and 1024px, and one at 768px or below. At that narrow width
    /// .navbar-menu is hidden until it gets the active class, which only the toggle's inline script
    /// adds.
    /// </summary>
    private const string Estilos = """
        <style>
            :root {
                --primary-color: #2563eb;
                --primary-dark: #1e40af;
                --secondary-color: #10b981;
                --accent-color: #8b5cf6;
                --text-dark: #1f2937;
                --text-light: #6b7280;
                --bg-light: #f9fafb;
            }

            * {
                margin: 0;
                padding: 0;
                box-sizing: border-box;
            }

            body {
                font-family: -apple-system, BlinkMacSystemFont, "Segoe UI", Roboto, "Helvetica Neue", Arial, sans-serif;
                overflow-x: hidden;
            }

            /* Navbar */
            .navbar {
                position: fixed;
                top: 0;
                width: 100%;
                background: white;
                box-shadow: 0 1px 3px rgba(0,0,0,0.1);
                z-index: 1000;
                padding: 0.75rem 0;
            }

            .navbar-container {
                max-width: 1200px;
                margin: 0 auto;
                display: flex;
                justify-content: space-between;
                align-items: center;
                padding: 0 2rem;
            }

            .navbar-logo {
                display: flex;
                align-items: center;
                text-decoration: none;
            }

            .navbar-logo img {
                height: 35px;
                width: auto;
                display: block;
                vertical-align: middle;
            }

            .navbar-menu {
                display: flex;
                list-style: none;
                gap: 2.5rem;
                align-items: center;
            }

            .navbar-menu a {
                text-decoration: none;
                color: var(--text-dark);
                font-weight: 500;
                font-size: 0.95rem;
                transition: color 0.3s;
            }

            .navbar-menu a:hover {
                color: var(--primary-color);
            }

            .navbar-toggle {
                display: none;
                flex-direction: column;
                cursor: pointer;
                gap: 4px;
            }

            .navbar-toggle span {
                width: 25px;
                height: 3px;
                background: var(--text-dark);
                transition: 0.3s;
            }

            /* Hero Section */
            .hero {
                margin-top: 70px;
                padding: 4rem 2rem;
                background: linear-gradient(135deg, rgba(37, 99, 235, 0.4) 0%, rgba(30, 64, 175, 0.5) 100%),
                            url('/images/login-business.jpg') center/cover no-repeat;
                color: white;
                text-align: center;
                position: relative;
            }

            .hero::before {
                content: '';
                position: absolute;
                top: 0;
                left: 0;
                width: 100%;
                height: 100%;
                background: rgba(0, 0, 0, 0.15);
                z-index: 0;
            }

            .hero-content {
                max-width: 900px;
                margin: 0 auto;
                position: relative;
                z-index: 1;
            }

            .hero h1 {
                font-size: 3rem;
                margin-bottom: 1rem;
                font-weight: 700;
                line-height: 1.2;
            }

            .hero p {
                font-size: 1.25rem;
                opacity: 0.95;
                line-height: 1.6;
            }

            /* Content */
            .content {
                padding: 5rem 2rem;
                max-width: 1200px;
                margin-left: auto;
                margin-right: auto;
            }

            .features-grid {
                display: grid;
                grid-template-columns: repeat(3, 1fr);
                gap: 2rem;
            }

            .feature-card {
                background: white;
                border-radius: 16px;
                box-shadow: 0 1px 3px rgba(0,0,0,0.05);
                border: 1px solid #f3f4f6;
                transition: all 0.3s;
                padding: 2rem;
                text-align: center;
                display: flex;
                flex-direction: column;
                align-items: center;
                position: relative;
                overflow: hidden;
            }

            .feature-card::before {
                content: '';
                position: absolute;
                top: 0;
                left: 0;
                width: 100%;
                height: 4px;
                background: linear-gradient(90deg, var(--primary-color) 0%, var(--primary-dark) 100%);
                transform: scaleX(0);
                transition: transform 0.3s;
            }

            .feature-card:hover {
                transform: translateY(-8px);
                box-shadow: 0 20px 40px rgba(37, 99, 235, 0.15);
                border-color: rgba(37, 99, 235, 0.2);
            }

            .feature-card:hover::before {
                transform: scaleX(1);
            }

            .feature-icon {
                width: 72px;
                height: 72px;
                background: linear-gradient(135deg, rgba(37, 99, 235, 0.1) 0%, rgba(30, 64, 175, 0.1) 100%);
                border-radius: 16px;
                display: flex;
                align-items: center;
                justify-content: center;
                color: var(--primary-color);
                margin-bottom: 1.5rem;
            }

            .feature-card h3 {
                font-size: 1.25rem;
                margin-bottom: 1rem;
                color: var(--text-dark);
                font-weight: 600;
            }

            .feature-card p {
                color: var(--text-light);
                line-height: 1.6;
                font-size: 0.95rem;
                margin-bottom: 1.5rem;
                flex-grow: 1;
            }

            .feature-list {
                list-style: none;
                padding: 0;
                margin: 0;
                width: 100%;
                text-align: left;
            }

            .feature-list li {
                padding: 0.5rem 0;
                padding-left: 1.75rem;
                position: relative;
                color: var(--text-light);
                font-size: 0.875rem;
                border-bottom: 1px solid #f3f4f6;
            }

            .feature-list li:last-child {
                border-bottom: none;
            }

            .feature-list li:before {
                content: "";
                position: absolute;
                left: 0;
                top: 50%;
                transform: translateY(-50%);
                width: 18px;
                height: 18px;
                background: var(--secondary-color);
                border-radius: 50%;
            }

            .feature-list li:after {
                content: "\2713";
                position: absolute;
                left: 4px;
                top: 50%;
                transform: translateY(-50%);
                color: white;
                font-size: 0.7rem;
                font-weight: bold;
            }

            /* Footer */
            .footer {
                background: var(--text-dark);
                color: white;
                padding: 3rem 2rem;
                text-align: center;
            }

            .footer p {
                margin: 0.5rem 0;
            }

            /* Responsive */
            @media (max-width: 768px) {
                .navbar-menu {
                    display: none;
                    flex-direction: column;
                    position: absolute;
                    top: 100%;
                    left: 0;
                    width: 100%;
                    background: white;
                    box-shadow: 0 4px 6px rgba(0,0,0,0.1);
                    padding: 1rem;
                    gap: 1rem;
                }

                .navbar-menu.active {
                    display: flex;
                }

                .navbar-toggle {
                    display: flex;
                }

                .hero h1 {
                    font-size: 2rem;
                }

                .hero p {
                    font-size: 1rem;
                }

                .features-grid {
                    grid-template-columns: 1fr;
                }
            }

            @media (min-width: 769px) and (max-width: 1024px) {
                .features-grid {
                    grid-template-columns: repeat(2, 1fr);
                }
            }
        </style>
        """;

    /// <summary>
    /// Each section helper runs inside its own region, so every helper can number its frames from 0
    /// without colliding with the others. Blazor's diffing matches frames by sequence number within
    /// a region, so these numbers should stay fixed literals rather than computed values.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        // PageTitle takes its text as a ChildContent fragment; the title is the localized page
        // name followed by a fixed suffix.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titulo =>
        {
            titulo.AddContent(2, L.T("funcionalidades.titulo"));
            titulo.AddContent(3, " - TSOnline");
        }));
        builder.CloseComponent();
        // AddMarkupContent inserts the string as raw HTML without escaping, which is how the style
        // block reaches the document.
        builder.AddMarkupContent(4, Estilos);

        builder.OpenRegion(5);
        RenderNavbar(builder);
        builder.CloseRegion();

        builder.OpenRegion(6);
        RenderHero(builder);
        builder.CloseRegion();

        builder.OpenRegion(7);
        RenderTarjetas(builder);
        builder.CloseRegion();

        builder.OpenRegion(8);
        RenderFooter(builder);
        builder.CloseRegion();
    }

    private void RenderNavbar(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "nav");
        builder.AddAttribute(1, "class", "navbar");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "navbar-container");
        // The logo link is static markup because nothing in it depends on state or translation.
        builder.AddMarkupContent(4, "<a href=\"/login\" class=\"navbar-logo\"><img src=\"/images/logo.png\" alt=\"Callano Logo\"></a>");
        builder.OpenElement(5, "ul");
        builder.AddAttribute(6, "class", "navbar-menu");
        builder.AddAttribute(7, "id", "navbarMenu");
        // Every pass of the loop reuses sequence numbers 8 to 11. Blazor accepts repeated numbers
        // from a loop and matches the generated items by position, which works because this table
        // never changes at runtime.
        foreach (var (href, clave) in EnlacesMenu)
        {
            builder.OpenElement(8, "li");
            builder.OpenElement(9, "a");
            builder.AddAttribute(10, "href", href);
            builder.AddContent(11, L.T(clave));
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.OpenElement(12, "li");
        builder.OpenComponent<RadzenButton>(13);
        builder.AddComponentParameter(14, "ButtonStyle", ButtonStyle.Primary);
        builder.AddComponentParameter(15, "Text", L.T("nav.ingresar"));
        // Creating the callback with this as the receiver ties the click to this component, so
        // Blazor re-renders it after IrALogin runs.
        builder.AddComponentParameter(16, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, IrALogin));
        builder.AddComponentParameter(17, "Size", ButtonSize.Small);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        // The hamburger toggle uses an inline onclick attribute in raw markup, not a Blazor event.
        // It finds the list by the id navbarMenu set above and toggles the active class, so
        // changing that id or the CSS class breaks the mobile menu.
        builder.AddMarkupContent(18, "<div class=\"navbar-toggle\" onclick=\"document.getElementById('navbarMenu').classList.toggle('active')\"><span></span>\r\n            <span></span>\r\n            <span></span></div>");
        // Closes the navbar-container div, then the nav element on the next line.
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderHero(RenderTreeBuilder builder)
    {
        // The hero is a section with a background image and overlay from the stylesheet, holding a
        // translated heading and subtitle.
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "hero");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "hero-content");
        builder.OpenElement(4, "h1");
        builder.AddContent(5, L.T("funcionalidades.heroTitulo"));
        builder.CloseElement();
        builder.OpenElement(6, "p");
        builder.AddContent(7, L.T("funcionalidades.heroSubtitulo"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderTarjetas(RenderTreeBuilder builder)
    {
        // The outer div provides the centered content width, and the inner div is the responsive
        // grid that the cards flow into.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "content");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "features-grid");
        foreach (var (icono, clave, items) in Tarjetas)
        {
            // Every key for a card starts with this prefix; for the clave "stock" it is
            // "funcionalidades.stock".
            var prefijo = "funcionalidades." + clave;
            // As in the menu loop, sequence numbers 4 to 18 repeat for every card and are matched
            // by position.
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "feature-card");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "feature-icon");
            builder.OpenComponent<RadzenIcon>(8);
            builder.AddComponentParameter(9, "Icon", icono);
            builder.AddComponentParameter(10, "Style", "font-size: 32px");
            builder.CloseComponent();
            builder.CloseElement();
            builder.OpenElement(11, "h3");
            builder.AddContent(12, L.T(prefijo + ".titulo"));
            builder.CloseElement();
            builder.OpenElement(13, "p");
            builder.AddContent(14, L.T(prefijo + ".descripcion"));
            builder.CloseElement();
            builder.OpenElement(15, "ul");
            builder.AddAttribute(16, "class", "feature-list");
            // The item keys are numbered from 1, so Items = 5 yields item1 through item5, and
            // Items = 0 would leave the list empty.
            for (var i = 1; i <= items; i++)
            {
                builder.OpenElement(17, "li");
                builder.AddContent(18, L.T(prefijo + ".item" + i));
                builder.CloseElement();
            }
            // Closes the feature-list ul, then the card div on the next line, before the loop
            // moves to the next card.
            builder.CloseElement();
            builder.CloseElement();
        }
        // Closes the features-grid div and then the content div.
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderFooter(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "footer");
        builder.AddAttribute(1, "class", "footer");
        builder.OpenElement(2, "div");
        builder.OpenElement(3, "p");
        builder.AddContent(4, "© 2025 ");
        builder.AddContent(5, L.T("footer.copyright"));
        builder.CloseElement();
        builder.OpenElement(6, "p");
        // An inline style dims the second paragraph and adds a small top margin beyond the .footer
        // p rule.
        builder.AddAttribute(7, "style", "margin-top: 0.5rem; opacity: 0.8;");
        builder.AddContent(8, L.T("footer.descripcion"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // If this await is still pending, Blazor renders the page once before it finishes and
        // again after it completes, so L.T is called in both renders.
        await L.InitializeAsync();
    }

    private void IrALogin()
    {
        // The arguments are forceLoad and replace. With forceLoad false the router handles /login
        // inside the app, without a full page load. With replace false a new history entry is
        // added, so the browser's back button returns here.
        NavigationManager.NavigateTo("/login", false, false);
    }
}
