/*
 * Adds two read-only values to the page: a CDN base address and a dark-theme flag.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages
{
    public partial class ConfigurarCarrito : ComponentBase
    {
        /// <summary>
        /// A null configuration or a missing key falls back to the fixed address.
        /// </summary>
        private string CdnUrl => Configuration?["CloudflareR2:PublicUrl"] ?? "https://cdn.shop.example";
        /// <summary>
        /// Case-sensitive substring match, so a null theme counts as not dark.
        /// </summary>
        private bool IsDarkTheme => ThemeService.CurrentTheme?.Contains("dark") ?? false;
    }
}
