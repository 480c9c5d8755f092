/*
 * Binds one Windows App Runtime DLL export by its exact entry-point name, so no A/W-suffixed
 * variant is looked up; the call returns an Int32.
 */
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS
{
    internal static class NativeMethods
    {
        [DllImport("Microsoft.WindowsAppRuntime.dll", EntryPoint = "WindowsAppRuntime_EnsureIsLoaded", CharSet = CharSet.Unicode, ExactSpelling = true)]
        internal static extern Int32 WindowsAppRuntime_EnsureIsLoaded();
    }
}
