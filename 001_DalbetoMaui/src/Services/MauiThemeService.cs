/*
 * Tracks the Radzen theme the app uses and keeps it across restarts through the injected storage.
 * InitializeAsync restores a saved theme only if it is in the allowed list, and ChangeThemeAsync
 * applies, saves and announces a new one. ThemeCssHref turns the current name into the path of
 * that theme's stylesheet.
 */
using Dalbeto.UI.Services;
using Microsoft.Maui.Storage;

namespace Dalbeto.Maui.Services;

/// <summary>
/// Servicio de temas para la App MAUI.
/// Persiste el tema elegido mediante el servicio de almacenamiento.
/// </summary>
public class MauiThemeService : IThemeService
{
    private const string StorageKey = "dalbeto_theme";
    public const string DefaultTheme = "material";

    private readonly IStorageService _storage;

    /// <summary>
    /// Stays "material" until InitializeAsync or ChangeThemeAsync applies an allowed name.
    /// </summary>
    public string CurrentTheme { get; private set; } = DefaultTheme;
    public event Action? OnThemeChanged;

    public MauiThemeService(IStorageService storage)
    {
        _storage = storage;
    }

    public async Task InitializeAsync()
    {
        try
        {
            var savedTheme = await _storage.GetItemAsStringAsync(StorageKey);
            // A saved name not in ValidThemes is ignored, leaving the current theme and raising no
            // event.
            if (!string.IsNullOrEmpty(savedTheme) && ValidThemes.Contains(savedTheme))
            {
                CurrentTheme = savedTheme;
                OnThemeChanged?.Invoke();
            }
        }
        catch
        {
            // A storage read failure resets to the default without notifying listeners.
            CurrentTheme = DefaultTheme;
        }
    }

    public async Task ChangeThemeAsync(string theme)
    {
        // Unknown names are ignored without error: nothing changes, nothing is saved and no event
        // fires.
        if (ValidThemes.Contains(theme))
        {
            CurrentTheme = theme;
            await _storage.SetItemAsStringAsync(StorageKey, theme);
            OnThemeChanged?.Invoke();
        }
    }

    public bool IsPremiumTheme => false;

    /// <summary>
    /// For example "material-dark" gives "_content/Radzen.Blazor/css/material-dark-base.css".
    /// </summary>
    public string ThemeCssHref => $"_content/Radzen.Blazor/css/{CurrentTheme}-base.css";

    /// <summary>
    /// Ten allowed names, five base themes and their dark variants; both InitializeAsync and
    /// ChangeThemeAsync check against this list.
    /// </summary>
    private static readonly string[] ValidThemes = new[]
    {
        "material",
        "material-dark",
        "standard",
        "standard-dark",
        "default",
        "dark",
        "humanistic",
        "humanistic-dark",
        "software",
        "software-dark"
    };
}
