/*
 * Holds the list of remitos for a Radzen data grid and a button that opens the remito editor.
 * After localization is initialized, LoadData replaces the list with a new empty one without
 * calling the data service and clears the loading flag.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages;

public partial class RemitoLista : ComponentBase
{
    [Inject] private NavigationManager NavigationManager { get; set; } = null!;
    [Inject] private IDataService DataService { get; set; } = null!;
    [Inject] private NotificationService NotificationService { get; set; } = null!;
    [Inject] private DialogService DialogService { get; set; } = null!;
    [Inject] private IJSRuntime JSRuntime { get; set; } = null!;
    [Inject] private ILocalizationService L { get; set; } = null!;

    private List<RemitoListDto> remitos = [];
    private RadzenDataGrid<RemitoListDto> grid0 = null!;
    private bool isLoading = true;

    protected override async Task OnInitializedAsync()
    {
        // Awaited before loading so localized texts are ready when the page first renders.
        await L.InitializeAsync();
        await LoadData();
    }

    private async Task LoadData()
    {
        await Task.CompletedTask;
        // Every call discards any rows held and leaves the grid empty.
        remitos = new List<RemitoListDto>();
        isLoading = false;
    }

    private void OnNew()
    {
        // Navigates with no identifier in the path, so the editor opens without an existing
        // remito.
        NavigationManager.NavigateTo("/remito-edit");
    }

    /// <summary>
    /// One grid row; apart from Id, every field is nullable.
    /// </summary>
    public class RemitoListDto
    {
        public decimal Id { get; set; }
        public DateTime? Fecha { get; set; }
        public decimal? Pv { get; set; }
        public decimal? Numero { get; set; }
        public DateTime? FechaEntrega { get; set; }
        public string? CliRazonsocial { get; set; }
        public string? CliCalle { get; set; }
        public string? CliCiudad { get; set; }
        public string? Transporte { get; set; }
        public string? V1Nombre { get; set; }
    }
}
