/*
 * Blazor page code-behind that readies localized text when the page initializes and offers one
 * retry action that sends the user to the login route.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Radzen;
using Radzen.Blazor;
using Dalbeto.UI.Services;
using Dalbeto.UI.Shared;

namespace Dalbeto.UI.Pages
{
    public partial class MpPendiente : ComponentBase
    {
        [Inject] ILocalizationService L { get; set; } = null!;
        [Inject] private NavigationManager NavigationManager { get; set; }

        protected override async Task OnInitializedAsync()
        {
            // Awaited during initialization so the localization service is ready before the page's
            // strings render.
            await L.InitializeAsync();
        }

        private void ReintentarClick()
        {
            NavigationManager.NavigateTo("/login");
        }
    }
}
