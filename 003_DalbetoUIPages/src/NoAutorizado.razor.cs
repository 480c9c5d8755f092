/*
 * Blazor page code-behind that readies localized text on initialization and offers two navigation
 * actions: one to the application root and one back through browser history.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Radzen;
using Radzen.Blazor;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages
{
    public partial class NoAutorizado : ComponentBase
    {
        [Inject] ILocalizationService L { get; set; } = null!;
        [Inject] private NavigationManager NavigationManager { get; set; }

        protected override async Task OnInitializedAsync()
        {
            // Awaited so translated strings are available before the first render.
            await L.InitializeAsync();
        }

        private void GoHome()
        {
            NavigationManager.NavigateTo("/");
        }

        private void GoBack()
        {
            // Passes a javascript URI rather than a route path, so the target comes from the
            // browser's history instead of the app's routes.
            NavigationManager.NavigateTo("javascript:history.back()");
        }
    }
}
