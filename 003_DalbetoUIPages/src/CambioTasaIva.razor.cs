using Microsoft.AspNetCore.Components;
using Radzen;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages;

/// <summary>
/// Moves the chosen articles from one VAT rate (the taxes of type I) to another.
/// </summary>
[Route("/cambio-tasa-iva")]
public partial class CambioTasaIva : ComponentBase
{
    [Inject] private ILocalizationService L { get; set; } = default!;
    [Inject] private NotificationService NotificationService { get; set; } = default!;
    [Inject] private IDataService DataService { get; set; } = default!;

    private List<ImpuestoDto> tasas = new();
    private List<ArticuloDto> articulos = new();
    /// <summary>
    /// The articles at the current rate, kept as one list between renders: a list built anew on
    /// each render makes the multiple selection lose the items picked.
    /// </summary>
    private List<ArticuloDto> articulosOrigen = new();
    private long idOrigen;
    private long idDestino;
    private IEnumerable<long> seleccionados = [];
    private bool isProcessing;

    protected override async Task OnInitializedAsync()
    {
        await L.InitializeAsync();
        tasas = (await DataService.GetAsync<List<ImpuestoDto>>("api/impuestos?baja=false") ?? new()).Where(i => i.Tipo == "I").ToList();
        await CargarArticulos();
    }

    private async Task CargarArticulos()
    {
        articulos = await DataService.GetAsync<List<ArticuloDto>>("api/articulos?baja=false") ?? new();
        Filtrar();
    }

    private void Filtrar()
    {
        articulosOrigen = articulos.Where(a => a.IdIva == idOrigen).ToList();
        seleccionados = [];
    }

    private async Task AplicarClick()
    {
        isProcessing = true;
        var response = await DataService.PostAsync<ApiResponse<int>>("api/articulos/cambio-tasa-iva",
            new { idIvaOrigen = idOrigen, idIvaDestino = idDestino, idsArticulos = seleccionados });
        isProcessing = false;
        NotificationService.Notify(response?.Success == true
            ? new NotificationMessage { Severity = NotificationSeverity.Success, Summary = L.T("cambioTasaIva.titulo"), Detail = string.Format(L.T("cambioTasaIva.hecho"), response.Data) }
            : new NotificationMessage { Severity = NotificationSeverity.Error, Summary = L.T("comun.error"), Detail = response?.Error ?? L.T("cambioTasaIva.error") });
        // The moved articles leave the current rate's list.
        await CargarArticulos();
    }
}
