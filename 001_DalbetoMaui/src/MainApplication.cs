/*
 * Android application entry point: the runtime constructs it through the JNI handle constructor,
 * and it delegates building the app to MauiProgram.CreateMauiApp.
 */
using Android.App;
using Android.Content;
using Android.Net;
using Android.Runtime;
using Microsoft.Maui;
using Microsoft.Maui.Hosting;

namespace Dalbeto.Maui;

[Application]
public class MainApplication : MauiApplication
{
    public MainApplication(IntPtr handle, JniHandleOwnership ownership)
        : base(handle, ownership)
    {
    }

    protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
}
