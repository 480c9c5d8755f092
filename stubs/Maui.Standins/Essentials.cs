// Stand-in for the MAUI platform's part of Essentials. On plain net10.0, Microsoft.Maui.Essentials'
// Preferences, FileSystem and Connectivity throw NotImplementedInReferenceAssemblyException until their
// internal SetDefault / SetCurrent gets an implementation, which a platform build would give them.
// Install() gives them the implementations in this folder, set by reflection on those internal methods.
using System.Reflection;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace Dalbeto.Standins;

public static class Essentials
{
    /// <summary>
    /// Sets Preferences, FileSystem and Connectivity to this machine's stand-ins.
    /// <paramref name="dataDir"/>: the app's data root (else DALBETO_DATA, else ~/.local/share/Dalbeto);
    /// AppDataDirectory and CacheDirectory are its "data" and "cache" folders, and the preferences file
    /// is data/preferences.json. <paramref name="appFilesDir"/>: where the app package's files are read
    /// from (else the 001_DalbetoMaui folder found above AppContext.BaseDirectory).
    /// </summary>
    public static void Install(string? dataDir = null, string? appFilesDir = null)
    {
        var root = dataDir
            ?? Environment.GetEnvironmentVariable("DALBETO_DATA")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Dalbeto");
        var fileSystem = new LocalFileSystem(Path.Combine(root, "data"), Path.Combine(root, "cache"), appFilesDir ?? FindAppFiles());

        Set(typeof(FileSystem), "SetCurrent", fileSystem);
        Set(typeof(Preferences), "SetDefault", new JsonPreferences(Path.Combine(fileSystem.AppDataDirectory, "preferences.json")));
        Set(typeof(Connectivity), "SetCurrent", new LocalConnectivity());
    }

    // The app's files sit in its project folder (wwwroot/..., and Resources/Raw/... as MAUI packs them).
    static string FindAppFiles()
    {
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
        {
            var candidate = Path.Combine(dir.FullName, "001_DalbetoMaui");
            if (Directory.Exists(candidate)) return candidate;
        }
        return AppContext.BaseDirectory;
    }

    static void Set(Type type, string method, object implementation)
    {
        var setter = type.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic)
            ?? throw new MissingMethodException(type.FullName, method);
        setter.Invoke(null, [implementation]);
    }
}
