/*
 * Dialog that creates an attribute from a single name. On submit it copies the name into an
 * AtributoCreateDto and posts it to api/atributos. If the post completes, the dialog closes with
 * true. If the post throws, an error flag is set and the dialog stays open. Cancelling closes it
 * with false.
 */
using Microsoft.AspNetCore.Components;
using Radzen;
using System.ComponentModel.DataAnnotations;
using Dalbeto.Shared.Models.DTOs;

namespace Dalbeto.UI.Pages
{
    public partial class AddAtributo
    {
        private AtributoFormModel atributo = new();
        /// <summary>
        /// Cleared at the start of every submit and set only when the post throws.
        /// </summary>
        private bool errorVisible;

        public class AtributoFormModel
        {
            public string Nombre { get; set; } = "";
        }

        protected override async Task OnInitializedAsync()
        {
            await L.InitializeAsync();
        }

        private async Task FormSubmit()
        {
            try
            {
                errorVisible = false;
                
                var createDto = new AtributoCreateDto
                {
                    Nombre = atributo.Nombre
                };
                
                // The response body is ignored, so only an exception counts as a failure.
                await DataService.PostAsync<object>("api/atributos", createDto);
                DialogService.Close(true);
            }
            catch (Exception)
            {
                // The dialog is left open so the user can correct the name and submit again.
                errorVisible = true;
            }
        }

        void CancelButtonClick()
        {
            DialogService.Close(false);
        }

        // Servicios inyectados
        [Inject]
        private Dalbeto.UI.Services.ILocalizationService L { get; set; } = default!;
        [Inject]
        private NotificationService NotificationService { get; set; } = default!;
        [Inject]
        private DialogService DialogService { get; set; } = default!;
        [Inject]
        private Dalbeto.UI.Services.IDataService DataService { get; set; } = default!;
    }
}
