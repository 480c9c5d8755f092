using Microsoft.AspNetCore.Components;
using Radzen;
using Dalbeto.Shared.Constants;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages
{
    /// <summary>
    /// A new stock adjustment (AjustesStock's "Agregar"): its deposit, its lines and a note. The
    /// lines are added and edited through the adjustment's line dialogs as lines of adjustment 0,
    /// the one being entered, where they wait on the server until it is saved; each line adds its
    /// quantity to the stock, or takes it away when marked to subtract.
    /// </summary>
    [Route("/ajustes")]
    public partial class Ajustes
    {
        [Inject] private ILocalizationService L { get; set; } = default!;
        [Inject] private IGlobalStateService GlobalState { get; set; } = default!;
        [Inject] private NotificationService NotificationService { get; set; } = default!;
        [Inject] private DialogService DialogService { get; set; } = default!;
        [Inject] private NavigationManager NavigationManager { get; set; } = default!;
        [Inject] private IDataService DataService { get; set; } = default!;

        private const string RenglonesEndpoint = "api/ajustesstock/0/renglones";

        private List<DepositoDto> depositos = new();
        private List<ArticuloDto> articulos = new();
        private List<RenglonAjusteDto> renglones = new();
        private long? idDeposito;
        private long? idArticulo;
        private string? observacion;
        private string? error;
        private bool isSaving;

        protected override async Task OnInitializedAsync()
        {
            await L.InitializeAsync();
            // Lines left by an adjustment abandoned earlier are dropped.
            await DataService.PostAsync<ApiResponse>("api/ajustesstock/inicializar", new { });
            depositos = await DataService.GetAsync<List<DepositoDto>>("api/depositos?baja=false") ?? new();
            idDeposito = GlobalState.DepositoId ?? depositos.FirstOrDefault()?.Id;
            articulos = await DataService.GetAsync<List<ArticuloDto>>("api/articulos?baja=false") ?? new();
        }

        private async Task LoadRenglones() =>
            renglones = await DataService.GetAsync<List<RenglonAjusteDto>>(RenglonesEndpoint) ?? new();

        /// <summary>A variable article's line is of the variation chosen in its dialog.</summary>
        private async Task AgregarRenglon()
        {
            var articulo = articulos.First(a => a.Id == idArticulo);
            var agregado = articulo.Variable == true
                ? await DialogService.OpenAsync<SeleccionarVariacionAjusteEditMovimiento>(L.T("seleccionarVariacion.titulo"), new Dictionary<string, object>
                    { ["IdArticulo"] = articulo.Id, ["IdDeposito"] = idDeposito!.Value, ["IdMovimiento"] = 0L })
                : await DialogService.OpenAsync<AgregarRenglonAjusteEditMovimiento>(L.T("agregarRenglon.tituloAjuste"), new Dictionary<string, object>
                    { ["IdArticulo"] = (decimal)articulo.Id, ["IdDeposito"] = (decimal)idDeposito!.Value, ["IdMovimiento"] = 0m });
            if (agregado is true) await LoadRenglones();
        }

        private async Task EditarRenglon(RenglonAjusteDto renglon)
        {
            if (await DialogService.OpenAsync<EditRenglonAjusteMovimiento>(L.T("ajustesStock.editarCantidad"), new Dictionary<string, object>
                    { ["IdMovimiento"] = 0m, ["IdRenglon"] = (decimal)renglon.Id }) is true)
                await LoadRenglones();
        }

        private async Task CambiarSigno(RenglonAjusteDto renglon, bool resta)
        {
            await DataService.PutAsync<ApiResponse>($"{RenglonesEndpoint}/{renglon.Id}", new { Resta = resta });
            await LoadRenglones();
        }

        private async Task Guardar()
        {
            error = null;
            isSaving = true;
            try
            {
                var response = await DataService.PostAsync<ApiResponse>(ApiRoutes.Stock.Ajuste, new { IdDeposito = idDeposito, Observacion = observacion });
                if (response?.Success == true)
                {
                    NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Success, Summary = L.T("common.exito"), Detail = L.T("ajustes.guardado") });
                    Volver();
                }
                else
                    error = response?.Error ?? L.T("ajustes.errorGuardar");
            }
            finally
            {
                isSaving = false;
            }
        }

        private void Volver() => NavigationManager.NavigateTo("/ajustes-stock");

        public class RenglonAjusteDto
        {
            public long Id { get; set; }
            public string? Descripcion { get; set; }
            public decimal Cantidad { get; set; }
            /// <summary>The line takes its quantity away from the stock instead of adding it.</summary>
            public bool Resta { get; set; }
        }
    }
}
