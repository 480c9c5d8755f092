/*
 * Localization contract: initialize, switch language, and look up text by key, with an optional
 * default or named parameters.
 */
namespace Dalbeto.UI.Services
{
    public interface ILocalizationService
    {
        string CurrentLanguage { get; }
        event Action OnLanguageChanged;

        Task InitializeAsync();
        Task ChangeLanguageAsync(string languageCode);
        string T(string key, string? defaultValue = null);
        string T(string key, params (string key, object? value)[] parameters);
    }
}
