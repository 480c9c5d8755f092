/*
 * Loads UI text for one language from a JSON file packaged with the app and looks it up by dotted
 * keys. InitializeAsync restores the saved language, defaulting to Spanish, and loads its file
 * once. ChangeLanguageAsync loads another file, saves the choice and raises OnLanguageChanged so
 * views can redraw. Lookups never throw; a missing entry returns the given default or the key
 * itself, and the parameter overload fills named placeholders in the found text.
 */
using Dalbeto.UI.Services;
using System.Text.Json;

namespace Dalbeto.Maui.Services;

/// <summary>
/// Service for localization in MAUI applications.
/// Loads JSON files from Resources/Raw directory.
/// </summary>
public class MauiLocalizationService : ILocalizationService
{
    private readonly IStorageService _storage;
    /// <summary>
    /// After deserialization the top level is a Dictionary whose values are JsonElement, which is
    /// why T handles both shapes while walking a key.
    /// </summary>
    private Dictionary<string, object> _translations = new();
    private string _currentLanguage = "es";
    /// <summary>
    /// Set once loading has finished, on success or fallback, so repeated InitializeAsync calls
    /// return at once.
    /// </summary>
    private bool _isInitialized;
    private const string StorageKey = "dalbeto_language";
    private const string DefaultLanguage = "es";

    public string CurrentLanguage => _currentLanguage;

    public event Action? OnLanguageChanged;

    public MauiLocalizationService(IStorageService storage)
    {
        _storage = storage;
    }

    public async Task InitializeAsync()
    {
        if (_isInitialized) return;

        try
        {
            var storedLanguage = await _storage.GetItemAsStringAsync(StorageKey);
            // A missing or empty saved value falls back to Spanish.
            _currentLanguage = string.IsNullOrEmpty(storedLanguage) ? DefaultLanguage : storedLanguage;
            
            await LoadTranslationsAsync(_currentLanguage);
            _isInitialized = true;
        }
        catch
        {
            _currentLanguage = DefaultLanguage;
            await LoadTranslationsAsync(_currentLanguage);
            _isInitialized = true;
        }
    }

    public async Task ChangeLanguageAsync(string languageCode)
    {
        // Asking for the current language does nothing: no reload, no save and no event.
        if (_currentLanguage == languageCode) return;

        try
        {
            await LoadTranslationsAsync(languageCode);
            _currentLanguage = languageCode;

            // Saved only after the translations are loaded and the current code is updated, then
            // listeners are notified last.
            await _storage.SetItemAsStringAsync(StorageKey, languageCode);
            OnLanguageChanged?.Invoke();
        }
        catch (Exception ex)
        {
            System.Console.WriteLine($"Error changing language to {languageCode}: {ex.Message}");
        }
    }

    private async Task LoadTranslationsAsync(string languageCode)
    {
        try
        {
            // Files are read from the app package as locales/<code>.json, for example
            // locales/en.json.
            var filePath = $"locales/{languageCode}.json";
            using var stream = await FileSystem.OpenAppPackageFileAsync(filePath);
            using var reader = new StreamReader(stream);
            var json = await reader.ReadToEndAsync();

            _translations = JsonSerializer.Deserialize<Dictionary<string, object>>(json) ?? new();
        }
        catch
        {
            // A language other than Spanish falls back to the Spanish file; Spanish itself does
            // not recurse, so the fallback runs at most once.
            if (languageCode != DefaultLanguage)
            {
                await LoadTranslationsAsync(DefaultLanguage);
            }
            else
            {
                // With no readable Spanish file the dictionary is empty, and every lookup returns
                // its default or its key.
                _translations = new();
            }
        }
    }

    public string T(string key, string? defaultValue = null)
    {
        // An empty key with no default returns the empty string it was given.
        if (string.IsNullOrEmpty(key)) return defaultValue ?? key;

        // A key such as "menu.ventas.titulo" is walked one segment at a time: the first through
        // the dictionary, the rest through JSON object properties.
        var keys = key.Split('.');
        object? current = _translations;

        foreach (var k in keys)
        {
            if (current is Dictionary<string, object> dict)
            {
                if (dict.TryGetValue(k, out var value))
                    current = value;
                else
                    return defaultValue ?? key;
            }
            else if (current is JsonElement element)
            {
                if (element.ValueKind == JsonValueKind.Object && element.TryGetProperty(k, out var prop))
                    current = prop;
                else
                    return defaultValue ?? key;
            }
            else
            {
                // Reaching a string, number or array before the key runs out counts as a missing
                // entry.
                return defaultValue ?? key;
            }
        }

        if (current is JsonElement finalElement)
            return finalElement.ValueKind == JsonValueKind.String ? finalElement.GetString() ?? (defaultValue ?? key) : finalElement.ToString();

        return current?.ToString() ?? (defaultValue ?? key);
    }

    public string T(string key, params (string key, object? value)[] parameters)
    {
        // Looked up without a default, so a missing entry returns the key itself and the
        // replacements run on the key text.
        var template = T(key);
        foreach (var (paramKey, paramValue) in parameters)
        {
            // Each "{name}" placeholder is replaced by the value's text, a null value leaves
            // nothing, for example "{count} items" with ("count", 3) gives "3 items".
            template = template.Replace($"{{{paramKey}}}", paramValue?.ToString() ?? "");
        }
        return template;
    }
}
