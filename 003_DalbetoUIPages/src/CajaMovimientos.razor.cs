/*
 * Loads cash movement rows from the "api/caja-movimientos" endpoint into a list for a Radzen data
 * grid, optionally narrowed by a type filter. Localization is initialized before the first load so
 * error texts resolve, and each filter click stores the new value and reloads through the same
 * path.
 */
using Microsoft.AspNetCore.Components;
using Radzen;
using Radzen.Blazor;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages;

public partial class CajaMovimientos
{
    [Inject] private ILocalizationService L { get; set; } = null!;
    [Inject] private NotificationService NotificationService { get; set; } = null!;
    [Inject] private NavigationManager NavigationManager { get; set; } = null!;
    [Inject] private IDataService DataService { get; set; } = null!;

    private List<CajaMovimientoListDto> movimientos = [];
    private RadzenDataGrid<CajaMovimientoListDto> grid0 = null!;
    private bool isLoading = true;
    private string filtro = "";

    protected override async Task OnInitializedAsync()
    {
        await L.InitializeAsync();
        await LoadData();
    }

    private async Task LoadData()
    {
        try
        {
            isLoading = true;
            // An empty filter requests the full list; a filter such as "X" gives
            // "api/caja-movimientos?tipo=X".
            var url = string.IsNullOrEmpty(filtro) ? "api/caja-movimientos" : $"api/caja-movimientos?tipo={filtro}";
            var result = await DataService.GetAsync<List<CajaMovimientoListDto>>(url);
            // A null response becomes an empty list, so the grid never binds to null.
            movimientos = result ?? [];
        }
        catch (Exception)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("caja.errorCargarDatos")
            });
        }
        finally
        {
            // Runs on success and failure alike; after a failed call the previous rows stay in
            // place.
            isLoading = false;
        }
    }

    private async Task FiltrarClick(string nuevoFiltro)
    {
        // Must be set before reloading, because LoadData builds the URL from this field.
        filtro = nuevoFiltro;
        await LoadData();
    }

    public class CajaMovimientoListDto
    {
        public decimal Id { get; set; }
        public DateTime? Fecha { get; set; }
        public string? Tipo { get; set; }
        public decimal? Numero { get; set; }
        public decimal? Pv { get; set; }
        public decimal? Total { get; set; }
        public string? Observacion { get; set; }
        public string? OpeNombre { get; set; }
    }
}
