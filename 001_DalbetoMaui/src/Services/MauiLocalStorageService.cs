/*
 * Implements the Blazored local storage interface on top of MAUI Preferences, so code written
 * against browser local storage can run in the app. Typed values are stored as JSON strings, while
 * the string methods store and read raw text. The async methods finish synchronously and return
 * completed ValueTasks, and each one has a synchronous twin with the same behavior.
 */
using Blazored.LocalStorage;
using Microsoft.Maui.Storage;
using System.Text.Json;

namespace Dalbeto.Maui.Services;

public class MauiLocalStorageService : ILocalStorageService
{
    public event EventHandler<ChangingEventArgs>? Changing;
    public event EventHandler<ChangedEventArgs>? Changed;

    public ValueTask ClearAsync(CancellationToken cancellationToken = default)
    {
        // Clears the whole default Preferences store, including entries written by other code, not
        // only keys set through this class.
        Preferences.Default.Clear();
        return ValueTask.CompletedTask;
    }

    public ValueTask<bool> ContainKeyAsync(string key, CancellationToken cancellationToken = default)
    {
        return ValueTask.FromResult(Preferences.Default.ContainsKey(key));
    }

    public ValueTask<string> GetItemAsStringAsync(string key, CancellationToken cancellationToken = default)
    {
        // A missing key returns an empty string, so callers cannot tell an absent key from a
        // stored empty value.
        var value = Preferences.Default.Get(key, string.Empty);
        return ValueTask.FromResult(value);
    }

    public ValueTask<T> GetItemAsync<T>(string key, CancellationToken cancellationToken = default)
    {
        try
        {
            var json = Preferences.Default.Get(key, string.Empty);
            // An absent key and a stored empty string both produce default(T), for example null
            // for a class or 0 for an int.
            if (string.IsNullOrEmpty(json)) return ValueTask.FromResult<T>(default);
            // Uses default System.Text.Json options, so the text must be valid JSON for T; a raw
            // value stored with SetItemAsStringAsync, such as es, is not a JSON string, fails to
            // parse here and yields default(T).
            var value = JsonSerializer.Deserialize<T>(json);
            return ValueTask.FromResult(value);
        }
        catch
        {
            // Malformed JSON or a type mismatch is swallowed and reported as default(T), the same
            // result as a missing key.
            return ValueTask.FromResult<T>(default);
        }
    }

    public ValueTask<string> KeyAsync(int index, CancellationToken cancellationToken = default)
    {
        return ValueTask.FromResult(string.Empty);
    }

    public ValueTask<IEnumerable<string>> KeysAsync(CancellationToken cancellationToken = default)
    {
        return ValueTask.FromResult(Enumerable.Empty<string>());
    }

    public ValueTask<int> LengthAsync(CancellationToken cancellationToken = default)
    {
        return ValueTask.FromResult(0);
    }

    public ValueTask RemoveItemAsync(string key, CancellationToken cancellationToken = default)
    {
        Preferences.Default.Remove(key);
        return ValueTask.CompletedTask;
    }

    public ValueTask RemoveItemsAsync(IEnumerable<string> keys, CancellationToken cancellationToken = default)
    {
        foreach (var key in keys) Preferences.Default.Remove(key);
        return ValueTask.CompletedTask;
    }

    public ValueTask SetItemAsStringAsync(string key, string data, CancellationToken cancellationToken = default)
    {
        // Stored as-is without JSON encoding, so it should be read back with GetItemAsStringAsync
        // rather than GetItemAsync.
        Preferences.Default.Set(key, data);
        return ValueTask.CompletedTask;
    }

    public ValueTask SetItemAsync<T>(string key, T data, CancellationToken cancellationToken = default)
    {
        try
        {
            // If serialization throws, nothing is written and any previous value under the key is
            // kept.
            var json = JsonSerializer.Serialize(data);
            Preferences.Default.Set(key, json);
        }
        catch { }
        return ValueTask.CompletedTask;
    }

    public void Clear() => Preferences.Default.Clear();
    public bool ContainKey(string key) => Preferences.Default.ContainsKey(key);
    public string GetItemAsString(string key) => Preferences.Default.Get(key, string.Empty);
    
    public T GetItem<T>(string key)
    {
        try
        {
            var json = Preferences.Default.Get(key, string.Empty);
            // Same rules as GetItemAsync: empty or missing text, or text that fails to parse,
            // gives default(T).
            return string.IsNullOrEmpty(json) ? default : JsonSerializer.Deserialize<T>(json);
        }
        catch { return default; }
    }

    public string Key(int index) => string.Empty;
    public IEnumerable<string> Keys() => Enumerable.Empty<string>();
    public int Length() => 0;
    public void RemoveItem(string key) => Preferences.Default.Remove(key);
    public void RemoveItems(IEnumerable<string> keys) { foreach (var key in keys) Preferences.Default.Remove(key); }
    public void SetItemAsString(string key, string data) => Preferences.Default.Set(key, data);
    public void SetItem<T>(string key, T data)
    {
        try
        {
            var json = JsonSerializer.Serialize(data);
            Preferences.Default.Set(key, json);
        }
        catch { }
    }
}
