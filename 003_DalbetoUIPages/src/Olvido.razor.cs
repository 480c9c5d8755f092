/*
 * Holds the page's injected services and its form state, and handles the send action.
 * RecuperarClick checks the email, posts it to api/olvido, and sets the flags that the render tree
 * reads.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Radzen;

namespace Dalbeto.UI.Pages
{
    public partial class Olvido : ComponentBase
    {
        [Inject] private Services.ILocalizationService L { get; set; } = default!;
        [Inject] private NotificationService NotificationService { get; set; } = default!;
        [Inject] private NavigationManager NavigationManager { get; set; } = default!;
        [Inject] private Services.IDataService DataService { get; set; } = default!;

        private string email = "";
        private bool isProcessing = false;
        private bool successVisible = false;
        private bool errorVisible = false;
        private string successMessage = "";
        private string errorMessage = "";

        protected override async Task OnInitializedAsync()
        {
            // L.InitializeAsync is awaited here before the first full render completes.
            await L.InitializeAsync();
        }

        private async Task RecuperarClick()
        {
            // Validar campo
            if (string.IsNullOrWhiteSpace(email))
            {
                errorVisible = true;
                errorMessage = L.T("auth.debeIngresarEmail");
                return;
            }

            try
            {
                isProcessing = true;
                errorVisible = false;
                // Both flags are cleared first, so an alert left over from an earlier attempt
                // disappears.
                successVisible = false;

                var request = new OlvidoRequest
                {
                    Email = email
                };

                var response = await DataService.PostAsync<OlvidoResponse>("api/olvido", request);

                if (response?.Success == true)
                {
                    successVisible = true;
                    successMessage = response.Message ?? L.T("auth.contrasenaEnviada");
                }
                else
                {
                    errorVisible = true;
                    errorMessage = response?.Message ?? L.T("auth.errorRecuperar");
                }
            }
            catch (Exception)
            {
                errorVisible = true;
                errorMessage = L.T("auth.errorProcesar");
            }
            finally
            {
                // Runs on every path after validation, which re-enables the button.
                isProcessing = false;
            }
        }
    }
}
