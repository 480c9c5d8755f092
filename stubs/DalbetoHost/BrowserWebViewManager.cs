// Part of the platform stand-in (see Program.cs): the WebViewManager a native web view would have, with
// the page's messages carried over a WebSocket from a browser tab instead.
using System.Net.WebSockets;
using System.Text;
using System.Threading.Channels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebView;
using Microsoft.Extensions.FileProviders;

namespace DalbetoHost;

sealed class BrowserWebViewManager : WebViewManager
{
    readonly Uri _appBaseUri;
    Page? _page;

    public BrowserWebViewManager(IServiceProvider services, Uri appBaseUri, IFileProvider fileProvider, string hostPageRelativePath)
        : base(services, Microsoft.AspNetCore.Components.Dispatcher.CreateDefault(), appBaseUri, fileProvider, new JSComponentConfigurationStore(), hostPageRelativePath)
    {
        _appBaseUri = appBaseUri;
        FileProvider = fileProvider;
    }

    /// <summary>The app's files the host page is read from.</summary>
    public IFileProvider FileProvider { get; }

    protected override void NavigateCore(Uri absoluteUri) => Console.WriteLine($"Open {absoluteUri}");

    protected override void SendMessage(string message) => _page?.Outgoing.Writer.TryWrite(message);

    /// <summary>
    /// Carries one loaded page's messages until its socket closes or another page connects. The page's
    /// first message attaches it, so the root components render again on each load.
    /// </summary>
    public async Task RunPageAsync(WebSocket socket, CancellationToken aborted)
    {
        var page = new Page(CancellationTokenSource.CreateLinkedTokenSource(aborted));
        Interlocked.Exchange(ref _page, page)?.Close();
        var sending = SendAsync(socket, page);
        try
        {
            var buffer = new byte[16 * 1024];
            var message = new MemoryStream();
            while (socket.State == WebSocketState.Open)
            {
                var result = await socket.ReceiveAsync(buffer, page.Closed.Token);
                if (result.MessageType == WebSocketMessageType.Close) break;
                message.Write(buffer, 0, result.Count);
                if (!result.EndOfMessage) continue;
                MessageReceived(_appBaseUri, Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length));
                message.SetLength(0);
            }
        }
        catch (Exception e) when (e is OperationCanceledException or WebSocketException)
        {
            // The tab went away, or another page took over.
        }
        finally
        {
            Interlocked.CompareExchange(ref _page, null, page);
            page.Close();
            await sending;
        }
    }

    static async Task SendAsync(WebSocket socket, Page page)
    {
        try
        {
            await foreach (var message in page.Outgoing.Reader.ReadAllAsync(page.Closed.Token))
                await socket.SendAsync(Encoding.UTF8.GetBytes(message), WebSocketMessageType.Text, true, page.Closed.Token);
        }
        catch (Exception e) when (e is OperationCanceledException or WebSocketException)
        {
        }
    }

    sealed class Page(CancellationTokenSource closed)
    {
        public Channel<string> Outgoing { get; } = Channel.CreateUnbounded<string>(new UnboundedChannelOptions { SingleReader = true });

        public CancellationTokenSource Closed { get; } = closed;

        public void Close()
        {
            Outgoing.Writer.TryComplete();
            Closed.Cancel();
        }
    }
}
