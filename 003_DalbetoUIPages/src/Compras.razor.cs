/*
 * Builds a new purchase. On load it asks the server to drop pending lines, then loads suppliers,
 * purchase movement types, active deposits and non-variable articles, and picks the first type and
 * the session's or first deposit as defaults. Adding a line opens the AgregarRenglonCompras
 * dialog, then rereads the server's lines and taxes to recompute the total. Saving posts only the
 * header held in compra. On success it notifies and returns to /consulta-compras; otherwise the
 * server's message or a fallback text goes into error.
 */
using Microsoft.AspNetCore.Components;
using Radzen;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages
{
    /// <summary>
    /// A new purchase (ConsultaCompras' "Agregar"): the supplier, the voucher's type, point of sale,
    /// number and date, and its lines, added through AgregarRenglonCompras. The server keeps the
    /// lines and works out the taxes (VerImpuestosCompra) until the purchase is saved.
    /// </summary>
    [Route("/compras")]
    public partial class Compras
    {
        [Inject] private ILocalizationService L { get; set; } = default!;
        [Inject] private IGlobalStateService GlobalState { get; set; } = default!;
        [Inject] private NotificationService NotificationService { get; set; } = default!;
        [Inject] private DialogService DialogService { get; set; } = default!;
        [Inject] private NavigationManager NavigationManager { get; set; } = default!;
        [Inject] private IDataService DataService { get; set; } = default!;

        private CompraDto compra = new();
        private List<ClienteDto> proveedores = new();
        private List<TipoMovimientoDto> tipos = new();
        private List<DepositoDto> depositos = new();
        private List<ArticuloDto> articulos = new();
        private List<VistaRenglonCompletoDto> renglones = new();
        private long? idDeposito;
        private long? idArticulo;
        private decimal total;
        private string? error;
        private bool isSaving;

        protected override async Task OnInitializedAsync()
        {
            await L.InitializeAsync();
            // Lines left by a purchase abandoned earlier are dropped.
            await DataService.PostAsync<ApiResponse>("api/compras/inicializar", new { });
            proveedores = await DataService.GetAsync<List<ClienteDto>>("api/ordenes-pago/proveedores") ?? new();
            tipos = await DataService.GetAsync<List<TipoMovimientoDto>>("api/tiposmovimientos?tipoMov=C&baja=false") ?? new();
            // With no purchase types loaded, FirstOrDefault yields null and the type stays unset.
            compra.IdTipoMov = tipos.FirstOrDefault()?.Id;
            depositos = await DataService.GetAsync<List<DepositoDto>>("api/depositos?baja=false") ?? new();
            // The session's deposit wins; with none set, the first active deposit is used, and
            // with neither, idDeposito stays null.
            idDeposito = GlobalState.DepositoId ?? depositos.FirstOrDefault()?.Id;
            // Variations are bought as the articles they are; their parent is not.
            articulos = (await DataService.GetAsync<List<ArticuloDto>>("api/articulos?baja=false") ?? new()).Where(a => a.Variable != true).ToList();
        }

        private async Task AgregarRenglon()
        {
            // The dialog gets the selected article and deposit, and a missing supplier or currency
            // is sent as 0; a null result means the dialog closed without adding anything.
            var agregado = await DialogService.OpenAsync<AgregarRenglonCompras>(L.T("facturacion.agregarItem"), new Dictionary<string, object>
            {
                ["IdArticulo"] = idArticulo!.Value, ["IdDeposito"] = idDeposito!.Value,
                ["IdProveedor"] = compra.IdProveedor ?? 0L, ["IdMoneda"] = GlobalState.MonedaId ?? 0L
            });
            if (agregado is null) return;
            // The page keeps no lines of its own: after each addition it reloads the whole list
            // from the server, so lines added in earlier dialogs are included.
            renglones = await DataService.GetAsync<List<VistaRenglonCompletoDto>>("api/compras/renglones") ?? new();
            var impuestos = await DataService.GetAsync<List<VerImpuestosCompra.ImpuestoDto>>("api/compras/vista-impuestos") ?? new();
            // The total is the sum of line amounts plus the sum of tax totals, with nulls counted
            // as zero; for example, lines of 100 and 50 and one tax of 31.5 give 181.5.
            total = renglones.Sum(r => r.Importe ?? 0) + impuestos.Sum(i => i.TotalImpuesto ?? 0);
        }

        private Task VerImpuestos() => DialogService.OpenAsync<VerImpuestosCompra>(L.T("compras.impuestos"));

        private async Task Guardar()
        {
            // Clearing error first hides the message of an earlier failed save.
            error = null;
            isSaving = true;
            try
            {
                var response = await DataService.PostAsync<ApiResponse>("api/compras", compra);
                if (response?.Success == true)
                {
                    NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Success, Summary = L.T("common.exito"), Detail = L.T("compras.guardada") });
                    Volver();
                }
                else
                    error = response?.Error ?? L.T("compras.errorGuardar");
            }
            finally
            {
                // The finally block resets isSaving even when the post throws, so the page does
                // not stay in the saving state; the exception still propagates.
                isSaving = false;
            }
        }

        private void Volver() => NavigationManager.NavigateTo("/consulta-compras");

        /// <summary>
        /// The header posted to api/compras, with no lines in it; Fecha starts as today and Pv and
        /// Numero start at 0.
        /// </summary>
        public class CompraDto
        {
            public long? IdProveedor { get; set; }
            public long? IdTipoMov { get; set; }
            public int Pv { get; set; }
            public long Numero { get; set; }
            public DateTime? Fecha { get; set; } = DateTime.Today;
            public string? Observacion { get; set; }
        }
    }
}
