/*
 * A form for creating a route sheet. It loads operators and vehicles for its pickers and posts the
 * sheet to api/hojasruta. When the server returns the created sheet, it opens that sheet's edit
 * page by the new id. Any other outcome sets the error flag and keeps the form in place.
 */
using Microsoft.AspNetCore.Components;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages
{
    /// <summary>
    /// A new route sheet (date, driver, vehicle); once created its movements are assigned on the
    /// edit page.
    /// </summary>
    [Route("/add-hoja-ruta")]
    public partial class AddHojaRuta
    {
        [Inject] private ILocalizationService L { get; set; } = default!;
        [Inject] private NavigationManager NavigationManager { get; set; } = default!;
        [Inject] private IDataService DataService { get; set; } = default!;

        /// <summary>
        /// Fecha starts at today's date at midnight, since DateTime.Today has no time part.
        /// </summary>
        private HojaRutaCreateDto hojaRuta = new() { Fecha = DateTime.Today };
        private List<OperadorDto> operadores = new();
        private List<LookupDto> vehiculos = new();
        private bool errorVisible;
        private bool saving;

        protected override async Task OnInitializedAsync()
        {
            await L.InitializeAsync();
            operadores = await DataService.GetAsync<List<OperadorDto>>("api/operadores") ?? new();
            vehiculos = await DataService.GetAsync<List<LookupDto>>("api/vehiculos") ?? new();
        }

        private async Task FormSubmit()
        {
            errorVisible = false;
            saving = true;
            var response = await DataService.PostAsync<ApiResponse<HojaRutaDto>>("api/hojasruta", hojaRuta);
            saving = false;
            // Both Success and a non-null Data are required, because the edit route is built from
            // Data.Id.
            if (response?.Success == true && response.Data != null)
                NavigationManager.NavigateTo($"/edit-hoja-ruta/{response.Data.Id}");
            else
                errorVisible = true;
        }

        private void CancelButtonClick() => NavigationManager.NavigateTo("/hojas-ruta");
    }
}
