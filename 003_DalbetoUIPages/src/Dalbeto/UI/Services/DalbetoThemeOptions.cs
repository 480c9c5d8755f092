using Radzen;

namespace Dalbeto.UI.Services
{
    /// <summary>
    /// The themes the app offers, with their colours, for screens that paint parts of themselves in
    /// the current theme. They are Radzen's free themes, the same list and order as
    /// MauiThemeService's; the first, material, is the default theme.
    /// </summary>
    public static class DalbetoThemeOptions
    {
        public static readonly IReadOnlyList<Theme> Themes = Radzen.Themes.Free.ToList();
    }
}
