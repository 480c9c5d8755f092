/*
 * Hosts the Blazor UI: a BlazorWebView loads wwwroot/index.html and renders the Main component
 * into its #app element.
 */
using Microsoft.AspNetCore.Components.WebView.Maui;

namespace Dalbeto.Maui;

public class MainPage : ContentPage
{
    public MainPage()
    {
        var blazorWebView = new BlazorWebView { HostPage = "wwwroot/index.html" };
        blazorWebView.RootComponents.Add(new RootComponent { Selector = "#app", ComponentType = typeof(Main) });
        Content = blazorWebView;
    }
}
