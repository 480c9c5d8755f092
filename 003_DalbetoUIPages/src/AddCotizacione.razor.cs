/*
 * Lets a user add an exchange-rate record for the currency passed in as a parameter, and closes
 * the surrounding Radzen dialog with the result. Initialization loads localization first, then the
 * currency lookup list; a failed load shows an error notification and leaves the list empty.
 * Submitting checks the form, fills in the currency and type, posts the record, and passes the
 * saved data back through the dialog. A processing flag is raised around the post so the page can
 * show that it is busy.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Radzen;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages
{
    [Route("/add-cotizacione")]
    public partial class AddCotizacione
    {
        [Inject] private ILocalizationService L { get; set; } = default!;
        [Inject] private NotificationService NotificationService { get; set; } = default!;
        [Inject] private DialogService DialogService { get; set; } = default!;
        [Inject] private NavigationManager NavigationManager { get; set; } = default!;
        [Inject] private IDataService DataService { get; set; } = default!;
        
        /// <summary>
        /// Copied into the DTO only at submit time, so the value in effect when the form is sent is
        /// the one saved.
        /// </summary>
        [Parameter]
        public decimal IdMoneda { get; set; }
        
        private bool errorVisible;
        private bool isProcessing;
        
        private CotizacioneDto cotizacione = new();
        private List<MonedaLookupDto> monedas = new();
        /// <summary>
        /// Holds the display word; only its first letter is sent, so "Multiplica" becomes "M" and
        /// "Divide" becomes "D".
        /// </summary>
        private string tipoCot = "Multiplica";
        
        private List<string> tiposCotizacion = new() { "Multiplica", "Divide" };
        
        protected override async Task OnInitializedAsync()
        {
            await L.InitializeAsync();
            cotizacione = new CotizacioneDto();
            await LoadData();
        }
        
        private async Task LoadData()
        {
            try
            {
                var response = await DataService.GetAsync<List<MonedaLookupDto>>("api/lookup/monedas");
                // A null response becomes an empty list, so the currency list is never null.
                monedas = response ?? new();
            }
            catch (Exception)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("common.error"),
                    Detail = L.T("monedas.errorCargar")
                });
            }
        }

        private async Task FormSubmit()
        {
            // Without a secondary currency or a type, nothing is posted and only the error flag is
            // set.
            if (!cotizacione.IdMonedaSecundaria.HasValue || string.IsNullOrEmpty(tipoCot))
            {
                errorVisible = true;
                return;
            }

            try
            {
                isProcessing = true;
                // Re-renders before the await so the busy state shows while the request runs.
                StateHasChanged();

                cotizacione.IdMoneda = IdMoneda;
                cotizacione.Tipo = tipoCot.Substring(0, 1);
                
                var response = await DataService.PostAsync<ApiResponse<CotizacioneDto>>("api/cotizaciones", cotizacione);
                
                if (response?.Success == true)
                {
                    // The saved DTO becomes the dialog result for whoever opened it.
                    DialogService.Close(response.Data);
                }
                else
                {
                    errorVisible = true;
                }
            }
            catch (Exception)
            {
                errorVisible = true;
            }
            finally
            {
                // Runs after success, failure or an exception, so the busy state always clears.
                isProcessing = false;
                StateHasChanged();
            }
        }

        private void CancelButtonClick()
        {
            // A null result tells the opener that the user cancelled.
            DialogService.Close(null);
        }
        
        public class CotizacioneDto
        {
            public decimal Id { get; set; }
            public decimal? IdMoneda { get; set; }
            public decimal? IdMonedaSecundaria { get; set; }
            public decimal? Cotizacion { get; set; }
            public string Tipo { get; set; }
        }
        
        public class MonedaLookupDto
        {
            public decimal Id { get; set; }
            public string Nombre { get; set; }
        }
    }
}
