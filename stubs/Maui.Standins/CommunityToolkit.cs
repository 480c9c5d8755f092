// Stand-in for the package CommunityToolkit.Maui, which is not served here. The app calls
// UseMauiCommunityToolkit() and names the namespaces CommunityToolkit.Maui.Core, .Views and .Storage
// in using directives without calling anything from them; each holds one type of the toolkit's, with
// nothing behind it, so that the namespace exists.
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;

namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        /// <summary>The toolkit sets up its views and services here; the app uses none of them.</summary>
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
    }
}

namespace CommunityToolkit.Maui.Core
{
    public enum ToastDuration { Short, Long }
}

namespace CommunityToolkit.Maui.Views
{
    public class Popup : ContentView { }
}

namespace CommunityToolkit.Maui.Storage
{
    public record FileSaverResult(string? FilePath, Exception? Exception)
    {
        public bool IsSuccessful => Exception is null;
    }
}
