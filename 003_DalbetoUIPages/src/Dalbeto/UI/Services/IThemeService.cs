/*
 * Theme contract: current theme, premium flag, stylesheet href, async switching and a change
 * event.
 */
namespace Dalbeto.UI.Services
{
    public interface IThemeService
    {
        string CurrentTheme { get; }
        bool IsPremiumTheme { get; }
        string ThemeCssHref { get; }
        event Action OnThemeChanged;

        Task InitializeAsync();
        Task ChangeThemeAsync(string theme);
    }
}
