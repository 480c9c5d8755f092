// STAND-IN for the MAUI platform and its web view (Android's part on a device), which cannot be had on
// this machine. It does what the platform does at start: installs the platform's part of MAUI Essentials
// (stubs/Maui.Standins), builds the app through MauiProgram.CreateMauiApp(), creates the app's App and
// the page of its window, and takes the page's BlazorWebView. Instead of a native web view, a browser
// shows that BlazorWebView: Kestrel on 127.0.0.1 serves the host page (with a few lines that carry
// window.external's messages over a WebSocket), _framework/blazor.webview.js, the static web assets
// (_content/...) and a stand-in page at the report renderer's address (/reporte.html), and
// BrowserWebViewManager, a WebViewManager like the one MAUI's BlazorWebView runs, renders the root
// components into the page through that socket.
//
// Start: dotnet run --project stubs/DalbetoHost [--port N]   (port from appsettings.json Port, else
// 5200), then open the printed address. One browser tab at a time; a reload attaches the page again.
using Dalbeto.Maui;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Extensions.FileProviders;

namespace DalbetoHost;

public static class Program
{
    const string SocketPath = "/_webview";

    // Placed before blazor.webview.js: it talks through window.external.sendMessage/receiveMessage, which
    // a native web view provides; here they go over a WebSocket (messages queue until it opens).
    const string ExternalScript = $$"""
        <script>
            (function () {
                var socket = new WebSocket((location.protocol === 'https:' ? 'wss://' : 'ws://') + location.host + '{{SocketPath}}');
                var pending = [], receivers = [];
                socket.onopen = function () { pending.forEach(function (m) { socket.send(m); }); pending = []; };
                socket.onmessage = function (e) { receivers.forEach(function (r) { r(e.data); }); };
                window.external = {
                    sendMessage: function (m) { if (socket.readyState === WebSocket.OPEN) socket.send(m); else pending.push(m); },
                    receiveMessage: function (r) { receivers.push(r); }
                };
            })();
        </script>

        """;

    public static void Main(string[] args)
    {
        Dalbeto.Standins.Essentials.Install();
        var mauiApp = MauiProgram.CreateMauiApp();
        Build(args, mauiApp.Services, TakeBlazorWebView(mauiApp.Services)).Run();
    }

    /// <summary>The BlazorWebView of the page the app's window holds, as the platform would show it.</summary>
    static BlazorWebView TakeBlazorWebView(IServiceProvider services)
    {
        var app = services.GetService<IApplication>() as Application ?? new App();
        var window = ((IApplication)app).CreateWindow(null) as Window;
#pragma warning disable CS0618 // MainPage: the single-window way, for an app that sets it instead
        var page = window?.Page ?? app.MainPage
            ?? throw new InvalidOperationException("The app's window holds no page.");
#pragma warning restore CS0618
        return page.GetVisualTreeDescendants().OfType<BlazorWebView>().FirstOrDefault()
            ?? throw new InvalidOperationException($"{page.GetType().Name} holds no BlazorWebView.");
    }

    /// <summary>
    /// The web server that shows <paramref name="webView"/>: its host page, files and root components,
    /// rendered with the app's <paramref name="services"/>.
    /// </summary>
    public static WebApplication Build(string[] args, IServiceProvider services, BlazorWebView webView)
    {
        // As MAUI's BlazorWebView does: the host page's folder is the content root the page is served from.
        var hostPage = webView.HostPage ?? throw new InvalidOperationException("The BlazorWebView has no HostPage.");
        var contentRoot = Path.GetDirectoryName(hostPage) ?? "";
        var hostPageRelativePath = Path.GetRelativePath(contentRoot, hostPage).Replace('\\', '/');

        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            Args = args,
            ContentRootPath = AppContext.BaseDirectory,
            WebRootPath = Path.Combine(FindAppFiles(), contentRoot),
        });
        var port = builder.Configuration.GetValue("Port", 5200);
        var appBaseUri = new Uri($"http://127.0.0.1:{port}/");
        builder.WebHost.UseUrls(appBaseUri.ToString());
        // _framework/blazor.webview.js and _content/{library}/... from the referenced packages and projects.
        builder.WebHost.UseStaticWebAssets();

        var app = builder.Build();
        var manager = new BrowserWebViewManager(services, appBaseUri, new PhysicalFileProvider(app.Environment.WebRootPath), hostPageRelativePath);
        foreach (var root in webView.RootComponents)
        {
            var parameters = root.Parameters == null ? ParameterView.Empty : ParameterView.FromDictionary(root.Parameters);
            manager.Dispatcher.InvokeAsync(() => manager.AddRootComponentAsync(root.ComponentType!, root.Selector!, parameters)).GetAwaiter().GetResult();
        }
        // The platform sends its web view to the start page; here a browser is told to open it.
        app.Lifetime.ApplicationStarted.Register(() => manager.Navigate("/"));

        app.UseWebSockets();
        app.Map(SocketPath, async context =>
        {
            if (!context.WebSockets.IsWebSocketRequest)
            {
                context.Response.StatusCode = StatusCodes.Status400BadRequest;
                return;
            }
            using var socket = await context.WebSockets.AcceptWebSocketAsync();
            await manager.RunPageAsync(socket, context.RequestAborted);
        });
        // The host page, also for the app's own addresses (a reload on /ingresar), as the web view falls back to it.
        RequestDelegate serveHostPage = context => ServeHostPageAsync(context, manager.FileProvider, hostPageRelativePath);
        app.MapGet("/" + hostPageRelativePath, serveHostPage);
        // The screens print by opening the report renderer's page, which is not here: a plain page says so
        // and names the report and the record asked for.
        app.MapGet("/reporte.html", (string? nombre, string? id) => Results.Content($"""
            <!DOCTYPE html>
            <html lang="es"><head><meta charset="utf-8"><title>Reporte {Html(nombre)}</title></head>
            <body>
            <p><b>Página sustituta del generador de reportes</b> (no es el generador real, que no está en este equipo): el reporte no se dibuja.</p>
            <p>Reporte pedido: <b id="nombre">{Html(nombre)}</b></p>
            <p>Registro: <b id="id">{Html(id)}</b></p>
            </body></html>
            """, "text/html; charset=utf-8"));
        app.MapFallback(serveHostPage);
        app.UseStaticFiles();
        return app;
    }

    static async Task ServeHostPageAsync(HttpContext context, IFileProvider files, string hostPageRelativePath)
    {
        var file = files.GetFileInfo(hostPageRelativePath);
        if (!file.Exists)
        {
            context.Response.StatusCode = StatusCodes.Status404NotFound;
            return;
        }
        string html;
        using (var reader = new StreamReader(file.CreateReadStream()))
            html = await reader.ReadToEndAsync();
        var script = html.IndexOf("_framework/blazor.webview.js", StringComparison.Ordinal);
        var at = script < 0 ? html.LastIndexOf("</body>", StringComparison.OrdinalIgnoreCase) : html.LastIndexOf("<script", script, StringComparison.OrdinalIgnoreCase);
        html = at < 0 ? html + ExternalScript : html.Insert(at, ExternalScript);
        context.Response.ContentType = "text/html; charset=utf-8";
        context.Response.Headers.CacheControl = "no-cache";
        await context.Response.WriteAsync(html);
    }

    static string Html(string? text) => System.Net.WebUtility.HtmlEncode(text ?? "");

    // The app's files sit in its project folder, found above the build output (as the Essentials stand-in finds them).
    static string FindAppFiles()
    {
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
        {
            var candidate = Path.Combine(dir.FullName, "001_DalbetoMaui");
            if (Directory.Exists(candidate)) return candidate;
        }
        return AppContext.BaseDirectory;
    }
}
