/*
 * Shows either a saved flour delivery note or a new one prefilled with the company as sender, and
 * posts only the new one. A saved note is turned into the create DTO through a JSON serialize and
 * deserialize, matching properties by name, so one form displays both cases. Fields the create DTO
 * lacks are lost in that copy.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages
{
    /// <summary>
    /// A flour delivery note: without Id a new one, sent by the company; with Id the saved one,
    /// shown read-only.
    /// </summary>
    [Route("/remito-harinero")]
    [Route("/remito-harinero/{Id:long}")]
    public partial class RemitoHarinero
    {
        [Inject] private ILocalizationService L { get; set; } = default!;
        [Inject] private NavigationManager NavigationManager { get; set; } = default!;
        [Inject] private IDataService DataService { get; set; } = default!;

        [Parameter] public long? Id { get; set; }

        /// <summary>Delivery note code 993: the electronic flour delivery note.</summary>
        private RemitoHarineroCreateDto remito = new() { CodRemito = 993, FechaEmision = DateTime.Today };
        private RemitoHarineroDto? visto;
        private string? error;
        private bool saving;

        protected override async Task OnInitializedAsync()
        {
            await L.InitializeAsync();
            if (Id != null)
            {
                // A failed request or missing Data sets only the error and leaves the blank
                // default in remito.
                visto = (await DataService.GetAsync<ApiResponse<RemitoHarineroDto>>($"api/remitos-harineros/{Id}"))?.Data;
                if (visto == null) error = L.T("remitos.errorCargar");
                else remito = JsonSerializer.Deserialize<RemitoHarineroCreateDto>(JsonSerializer.Serialize(visto))!;
                return;
            }
            var comercio = (await DataService.GetAsync<ApiResponse<DatosComercioDto>>("api/datos-comercio"))?.Data;
            // The sender's CUIT falls back to 0 when there is no company data; the name stays
            // null.
            remito.CuitRemitente = comercio?.Cuit ?? 0;
            remito.RazonSocialRemitente = comercio?.RazonSocial;
            // A single empty goods line gives the form a row to start with.
            remito.Mercaderias.Add(new());
        }

        private async Task FormSubmit()
        {
            saving = true;
            var response = await DataService.PostAsync<ApiResponse<RemitoHarineroDto>>("api/remitos-harineros", remito);
            // saving is cleared first; on failure the server's error, or the generic text, is
            // shown.
            saving = false;
            if (response?.Success == true)
                NavigationManager.NavigateTo("/remitos-harineros");
            else
                error = response?.Error ?? L.T("remitos.errorGuardar");
        }
    }
}
