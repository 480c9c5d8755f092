using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages;

/// <summary>
/// The licence's state and the start of its purchase. It shows the licence server's answer
/// (api/auth/licencia-info; a refusal, "not paid", reaches the page as no answer), takes how many
/// licences and months to buy, and keeps them with their total for /compra-licencia.
/// </summary>
public partial class Trial
{
    [Inject] private ILocalizationService L { get; set; } = default!;
    [Inject] private ILocalStorageService LocalStorage { get; set; } = default!;
    [Inject] private NavigationManager NavigationManager { get; set; } = default!;
    [Inject] private IDataService DataService { get; set; } = default!;
    [Inject] private IGlobalStateService GlobalState { get; set; } = default!;

    private ApiResponse? licencia;
    private PreciosConfigDto precios = new();
    private int cantidad = 1;
    private int meses = 1;

    /// <summary>The plans' prices per month: the first licence costs the server's amount and each
    /// further one a terminal's.</summary>
    private decimal Total => (precios.ImporteServidor + precios.ImporteTerminal * (cantidad - 1)) * meses;

    protected override async Task OnInitializedAsync()
    {
        await L.InitializeAsync();
        licencia = await DataService.GetAsync<ApiResponse>("api/auth/licencia-info");
        precios = await DataService.GetAsync<PreciosConfigDto>("api/config/precios") ?? new();
    }

    private async Task ComprarAsync()
    {
        await LocalStorage.SetItemAsync("licencia_cantidad", (decimal)cantidad);
        await LocalStorage.SetItemAsync("licencia_total", Total);
        await LocalStorage.SetItemAsync("licencia_meses_pendientes", meses);
        // With no paid licence, the months bought start today.
        await LocalStorage.SetItemAsync("licencia_fecha_vencimiento_ticks", DateTime.Today.Ticks);
        await LocalStorage.SetItemAsync("userId", GlobalState.UserId);
        NavigationManager.NavigateTo("/compra-licencia");
    }
}
