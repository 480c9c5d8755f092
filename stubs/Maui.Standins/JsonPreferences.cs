// Stand-in for the MAUI platform's Preferences (see Essentials.cs): the preferences live in one JSON
// file, { sharedName: { key: value } }, with "" for the default shared name; each change rewrites it.
using System.Text.Json;
using Microsoft.Maui.Storage;

namespace Dalbeto.Standins;

sealed class JsonPreferences : IPreferences
{
    readonly string _path;
    readonly object _lock = new();
    readonly Dictionary<string, Dictionary<string, JsonElement>> _data;

    public JsonPreferences(string path)
    {
        _path = path;
        _data = File.Exists(path)
            ? JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, JsonElement>>>(File.ReadAllText(path)) ?? new()
            : new();
    }

    public bool ContainsKey(string key, string? sharedName = null)
    {
        lock (_lock) return Shared(sharedName).ContainsKey(key);
    }

    public void Remove(string key, string? sharedName = null)
    {
        lock (_lock)
        {
            if (Shared(sharedName).Remove(key)) Save();
        }
    }

    public void Clear(string? sharedName = null)
    {
        lock (_lock)
        {
            Shared(sharedName).Clear();
            Save();
        }
    }

    public void Set<T>(string key, T value, string? sharedName = null)
    {
        lock (_lock)
        {
            // As on the devices, a null value removes the key.
            if (value is null) Shared(sharedName).Remove(key);
            else Shared(sharedName)[key] = JsonSerializer.SerializeToElement(value);
            Save();
        }
    }

    public T Get<T>(string key, T defaultValue, string? sharedName = null)
    {
        lock (_lock)
        {
            return Shared(sharedName).TryGetValue(key, out var value) ? value.Deserialize<T>()! : defaultValue;
        }
    }

    Dictionary<string, JsonElement> Shared(string? sharedName)
    {
        var name = sharedName ?? "";
        if (!_data.TryGetValue(name, out var values)) _data[name] = values = new();
        return values;
    }

    void Save() => File.WriteAllText(_path, JsonSerializer.Serialize(_data));
}
