/*
 * Dialog component that initializes localization, then loads tax rows from the purchases endpoint
 * into a list, and closes itself without a result.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Dalbeto.Shared;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages;

public partial class VerImpuestosCompra : ComponentBase
{
    [Inject]
    private ILocalizationService L { get; set; } = null!;

    [Inject]
    private DialogService DialogService { get; set; } = null!;

    [Inject]
    private IDataService DataService { get; set; } = null!;

    private List<ImpuestoDto> impuestos = new();

    protected override async Task OnInitializedAsync()
    {
        await L.InitializeAsync();

        // Cargar impuestos
        try
        {
            var response = await DataService.GetAsync<List<ImpuestoDto>>("api/compras/vista-impuestos");
            // A null response becomes an empty list, so the field stays non-null after a
            // successful call.
            impuestos = response ?? new List<ImpuestoDto>();
        }
        catch (Exception ex)
        {
            // On failure the error is only written to the console, and impuestos keeps its initial
            // empty list.
            Console.WriteLine($"Error loading impuestos: {ex.Message}");
        }
    }

    private void CerrarClick()
    {
        // Passes null as the dialog result.
        DialogService.Close(null);
    }

    public class ImpuestoDto
    {
        public string? Nombre { get; set; }
        public decimal? Neto { get; set; }
        public decimal? TotalImpuesto { get; set; }
        public decimal? MinimoImponible { get; set; }
    }
}
