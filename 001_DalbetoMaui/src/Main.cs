/*
 * Builds the app's root Router directly through a render tree. The Router looks up routable pages
 * in the UI library's assembly and in this assembly. A matched route renders through
 * AuthorizeRouteView with MainLayout as the default layout, shows RedirectToLogin when
 * authorization fails, then focuses the first h1. An unmatched route shows a Spanish not-found
 * notice inside the same layout.
 */
using System.Reflection;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;

namespace Dalbeto.Maui;

public class Main : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Blazor diffing relies on each sequence number staying fixed for its call site, so keep
        // every number here unique and unchanged when editing.
        __builder.OpenComponent<Router>(0);
        __builder.AddComponentParameter(1, "AppAssembly", typeof(Dalbeto.UI._Imports).Assembly);
        // Without this, pages declared in this assembly would not be routable, because AppAssembly
        // points at the UI library.
        __builder.AddComponentParameter(2, "AdditionalAssemblies", new Assembly[] { typeof(Main).Assembly });

        // The AuthenticationState context is ignored. This fragment is built before found because
        // found captures it.
        RenderFragment<AuthenticationState> notAuthorized = context => redirect =>
        {
            redirect.OpenComponent<Dalbeto.UI.Shared.RedirectToLogin>(8);
            redirect.CloseComponent();
        };

        RenderFragment<RouteData> found = routeData => page =>
        {
            page.OpenComponent<AuthorizeRouteView>(4);
            page.AddComponentParameter(5, "RouteData", routeData);
            page.AddComponentParameter(6, "DefaultLayout", typeof(Dalbeto.Maui.Shared.MainLayout));
            page.AddAttribute(7, "NotAuthorized", notAuthorized);
            page.CloseComponent();
            page.AddMarkupContent(9, "\r\n        ");
            page.OpenComponent<FocusOnNavigate>(10);
            page.AddComponentParameter(11, "RouteData", routeData);
            page.AddComponentParameter(12, "Selector", "h1");
            page.CloseComponent();
        };
        __builder.AddAttribute(3, "Found", found);

        // notFound below passes this fragment to LayoutView as ChildContent, so it must be
        // declared first.
        RenderFragment notFoundMessage = message =>
            message.AddMarkupContent(17, "<p role=\"alert\">Lo sentimos, no hay nada en esta direccion.</p>");

        RenderFragment notFound = layout =>
        {
            layout.OpenComponent<LayoutView>(14);
            layout.AddComponentParameter(15, "Layout", typeof(Dalbeto.Maui.Shared.MainLayout));
            layout.AddAttribute(16, "ChildContent", notFoundMessage);
            layout.CloseComponent();
        };
        __builder.AddAttribute(13, "NotFound", notFound);

        __builder.CloseComponent();
    }
}
