/*
 * Declares the Android launcher activity that hosts the MAUI app, plus an empty Resource class
 * derived from the generated resource constants.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace Dalbeto.Maui
{
    /// <summary>
    /// Listing these changes makes Android hand them to the running activity rather than recreating
    /// it.
    /// </summary>
    [Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
    public class MainActivity : MauiAppCompatActivity
    {
    }
    public class Resource : _Microsoft.Android.Resource.Designer.ResourceConstant
    {
    }
}
