/*
 * Shows either a saved meat delivery note or a new one prefilled from the company data, and posts
 * only the new one. For a saved note, the read DTO is serialized to JSON and read back as the
 * create DTO, so the same form fields can display it. Properties are matched by their JSON names,
 * and those the create DTO lacks are dropped.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages
{
    /// <summary>
    /// A meat delivery note: without Id a new one, whose goods' holder is the company; with Id the
    /// saved one, shown read-only.
    /// </summary>
    [Route("/remito-carnico")]
    [Route("/remito-carnico/{Id:long}")]
    public partial class RemitoCarnico
    {
        [Inject] private ILocalizationService L { get; set; } = default!;
        [Inject] private NavigationManager NavigationManager { get; set; } = default!;
        [Inject] private IDataService DataService { get; set; } = default!;

        [Parameter] public long? Id { get; set; }

        /// <summary>Voucher type 995: the electronic meat delivery note.</summary>
        private RemitoCarnicoCreateDto remito = new() { TipoComprobante = 995, FechaEmision = DateTime.Today };
        private RemitoCarnicoDto? visto;
        private string? error;
        private bool saving;

        protected override async Task OnInitializedAsync()
        {
            await L.InitializeAsync();
            if (Id != null)
            {
                // The result is null when the request fails or has no Data. In that case only the
                // error is set, and remito stays the blank default.
                visto = (await DataService.GetAsync<ApiResponse<RemitoCarnicoDto>>($"api/remitos-carnicos/{Id}"))?.Data;
                if (visto == null) error = L.T("remitos.errorCargar");
                else remito = JsonSerializer.Deserialize<RemitoCarnicoCreateDto>(JsonSerializer.Serialize(visto))!;
                return;
            }
            var comercio = (await DataService.GetAsync<ApiResponse<DatosComercioDto>>("api/datos-comercio"))?.Data;
            // Without company data, the holder's CUIT and name stay null.
            remito.CuitTitularMercaderia = comercio?.Cuit;
            remito.RazonSocialTitular = comercio?.RazonSocial;
            // One empty goods line is added so the form starts with a row to fill.
            remito.Mercaderias.Add(new());
        }

        private async Task FormSubmit()
        {
            saving = true;
            var response = await DataService.PostAsync<ApiResponse<RemitoCarnicoDto>>("api/remitos-carnicos", remito);
            // saving is cleared before the outcome is checked, so the form is usable again when an
            // error is shown.
            saving = false;
            if (response?.Success == true)
                NavigationManager.NavigateTo("/remitos-carnicos");
            else
                error = response?.Error ?? L.T("remitos.errorGuardar");
        }
    }
}
