/*
 * Code-behind for a Blazor page that lists third-party cheques in two tabs, available and used.
 * Each load fetches only the list for the selected tab, so the first render fills the available
 * list and every tab change refetches that tab's list. A failed load shows an error notification
 * instead of throwing.
 */
using Microsoft.AspNetCore.Components;
using Radzen;
using Radzen.Blazor;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages;

public partial class VistaCheques
{
    [Inject] private ILocalizationService L { get; set; } = default!;
    [Inject] private NotificationService NotificationService { get; set; } = default!;
    [Inject] private DialogService DialogService { get; set; } = default!;
    [Inject] private NavigationManager NavigationManager { get; set; } = default!;
    [Inject] private IDataService DataService { get; set; } = default!;

    private RadzenDataGrid<ChequeTerceroDto> gridDisponibles = default!;
    private RadzenDataGrid<ChequeTerceroDto> gridUsados = default!;
    private List<ChequeTerceroDto> chequesDisponibles = new();
    private List<ChequeTerceroDto> chequesUsados = new();
    private bool isLoadingDisponibles = true;
    private bool isLoadingUsados = true;
    private int selectedTabIndex = 0;

    protected override async Task OnInitializedAsync()
    {
        // This is awaited before the first load; with tab 0 selected by default, the available
        // cheques load first.
        await L.InitializeAsync();
        await LoadData();
    }

    private async Task OnTabChange(int index)
    {
        // The index is stored before LoadData runs because LoadData picks the endpoint from
        // selectedTabIndex.
        selectedTabIndex = index;
        await LoadData();
    }

    private async Task LoadData()
    {
        try
        {
            if (selectedTabIndex == 0)
            {
                isLoadingDisponibles = true;
                var result = await DataService.GetAsync<List<ChequeTerceroDto>>("api/cheques/terceros/disponibles");
                // A null response becomes an empty list, so the grid never binds to null.
                chequesDisponibles = result ?? new();
            }
            else
            {
                isLoadingUsados = true;
                var result = await DataService.GetAsync<List<ChequeTerceroDto>>("api/cheques/terceros/usados");
                chequesUsados = result ?? new();
            }
        }
        catch (Exception)
        {
            // Any exception is caught here, and the list from the previous load stays in place.
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("vistaCheques.errorCargarDatos")
            });
        }
        finally
        {
            // Both flags are cleared whichever tab loaded, even after an error, so neither grid
            // stays in a loading state.
            isLoadingDisponibles = false;
            isLoadingUsados = false;
        }
    }

    private void VerMovimiento(long idMovimiento)
    {
        NavigationManager.NavigateTo($"/ver-movimiento/{idMovimiento}");
    }

    private void VerOrdenPago(long idPago)
    {
        NavigationManager.NavigateTo($"/ver-movimiento/{idPago}");
    }
}
