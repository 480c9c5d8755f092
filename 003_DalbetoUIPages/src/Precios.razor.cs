/*
 * Blazor page logic that, on initialization, fetches server and terminal prices from the config
 * endpoint and keeps them in two fields, and offers navigation to the registration and login
 * routes; any failure or null result leaves both prices at zero.
 */
using Microsoft.AspNetCore.Components;
using Radzen;
using Dalbeto.UI.Services;
using Dalbeto.Shared.Models.DTOs;

namespace Dalbeto.UI.Pages
{
    public partial class Precios : ComponentBase
    {
        [Inject]
        private ILocalizationService L { get; set; } = null!;

        [Inject]
        private NavigationManager NavigationManager { get; set; } = null!;

        [Inject]
        private HttpClient Http { get; set; } = null!;

        private decimal importeServidor = 0;
        private decimal importeTerminal = 0;

        protected override async Task OnInitializedAsync()
        {
            try
            {
                var response = await Http.GetAsync("api/config/precios");
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    // Case-insensitive matching lets camelCase JSON names such as importeServidor
                    // bind to the DTO's PascalCase properties.
                    var precios = System.Text.Json.JsonSerializer.Deserialize<PreciosConfigDto>(content, new System.Text.Json.JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true
                    });

                    if (precios != null)
                    {
                        importeServidor = precios.ImporteServidor;
                        importeTerminal = precios.ImporteTerminal;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only written to the console, so the page still renders with its
                // default zero prices.
                Console.WriteLine($"Error loading prices: {ex.Message}");
            }
        }

        /// <summary>
        /// The two false arguments are forceLoad and replace, so navigation stays client-side and
        /// adds a history entry.
        /// </summary>
        private void IrARegistro()
        {
            // Navegar a registro
            NavigationManager.NavigateTo("/registro", false, false);
        }

        private void IrALogin()
        {
            NavigationManager.NavigateTo("/login", false, false);
        }
    }
}
