// Stand-in for the package Microsoft.AspNetCore.Components.WebView.Maui, which is not served here: the
// members the app calls. BlazorWebView only holds what the page sets (HostPage, RootComponents); the host
// (stubs/DalbetoHost) takes it from the app's page and serves it to a browser.
using System.Collections.ObjectModel;
using Microsoft.Maui.Controls;

namespace Microsoft.AspNetCore.Components.WebView.Maui
{
    public class BlazorWebView : View
    {
        /// <summary>The host page's path among the app's files, e.g. wwwroot/index.html.</summary>
        public string? HostPage { get; set; }

        public ObservableCollection<RootComponent> RootComponents { get; } = new();
    }

    public class RootComponent
    {
        /// <summary>CSS selector of the element the component is rendered into.</summary>
        public string? Selector { get; set; }

        public Type? ComponentType { get; set; }

        public IDictionary<string, object?>? Parameters { get; set; }
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class BlazorWebViewServiceCollectionExtensions
    {
        /// <summary>Registers the Blazor web view services (the WebView package's AddBlazorWebView).</summary>
        public static IServiceCollection AddMauiBlazorWebView(this IServiceCollection services)
        {
            services.AddBlazorWebView();
            return services;
        }
    }
}
