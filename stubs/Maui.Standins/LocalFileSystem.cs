// Stand-in for the MAUI platform's FileSystem (see Essentials.cs): the app's data and cache folders are
// folders on this machine, and the app package's files are read from the app's project folder.
using Microsoft.Maui.Storage;

namespace Dalbeto.Standins;

sealed class LocalFileSystem : IFileSystem
{
    readonly string _appFiles;

    public LocalFileSystem(string appDataDirectory, string cacheDirectory, string appFiles)
    {
        AppDataDirectory = Directory.CreateDirectory(appDataDirectory).FullName;
        CacheDirectory = Directory.CreateDirectory(cacheDirectory).FullName;
        _appFiles = appFiles;
    }

    public string AppDataDirectory { get; }

    public string CacheDirectory { get; }

    public Task<Stream> OpenAppPackageFileAsync(string filename)
    {
        var path = Find(filename) ?? throw new FileNotFoundException($"App package file not found: {filename}", filename);
        return Task.FromResult<Stream>(File.OpenRead(path));
    }

    public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(Find(filename) != null);

    // A MAUI asset keeps its path under the project (wwwroot/...), except under Resources/Raw, which
    // the package drops from the name.
    string? Find(string filename)
    {
        foreach (var dir in new[] { _appFiles, Path.Combine(_appFiles, "Resources", "Raw") })
        {
            var path = Path.Combine(dir, filename);
            if (File.Exists(path)) return path;
        }
        return null;
    }
}
