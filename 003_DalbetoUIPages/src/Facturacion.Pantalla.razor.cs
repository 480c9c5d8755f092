/*
 * Holds and loads the state of a point-of-sale invoicing screen: the operator's header choices,
 * the lookup lists, the invoice lines and totals, the article catalogue, the tables and the
 * parking settings. Startup loads these in a fixed order, because the line, totals and perception
 * requests depend on the selected table, customer and perception names that the page data sets
 * first. Most edits are sent to the server, and the lines and totals are then fetched again rather
 * than worked out here. The selected table narrows every line and totals request through
 * IdMesaQuery. The discount percentage is taken off the server's total on the client. Values the
 * save step needs are written to local storage under "facturacion_" keys.
 */
using System.Text.Json;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages;

/// <summary>
/// The invoicing screen's state, its loading and the handlers its markup binds. The other parts
/// add lines (Facturacion.Barcode by code, FacturacionConsulta by article, Facturacion.Actions from
/// the catalogue), hold the invoice and bill parking (Facturacion.Parking) and save it
/// (Facturacion.Actions).
/// </summary>
public partial class Facturacion
{
    /// <summary>
    /// Each field that a loader or handler fills is set only after its request finishes, so the
    /// screen must cope with empty lists and null ids until loading ends.
    /// </summary>
    [Inject] private ILocalizationService L { get; set; } = default!;
    [Inject] private IDataService DataService { get; set; } = default!;
    [Inject] private IGlobalStateService GlobalState { get; set; } = default!;
    [Inject] private ILocalStorageService LocalStorage { get; set; } = default!;
    [Inject] private NavigationManager NavigationManager { get; set; } = default!;
    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
    [Inject] private NotificationService NotificationService { get; set; } = default!;
    [Inject] private DialogService DialogService { get; set; } = default!;
    [Inject] private IThemeService ThemeService { get; set; } = default!;

    /// <summary>
    /// Web defaults give camelCase names and case-insensitive matching; the options are shared by
    /// every round trip through JsonSerializer in this class.
    /// </summary>
    private static readonly JsonSerializerOptions JsonWeb = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// Starts true and is cleared in the finally of OnInitializedAsync, so it goes false even when
    /// loading throws.
    /// </summary>
    private bool isLoading = true;
    private bool isSaving;
    private bool cabeceraVisible = true;
    private bool columnaBusquedaVisible = true;
    private bool columnaMesasVisible;
    /// <summary>
    /// When true, picking a table also closes the tables column.
    /// </summary>
    private bool IsMobile;
    private bool IsAllRowChecked;
    /// <summary>
    /// Passed to the line grid; nothing in this class changes it.
    /// </summary>
    private DataGridGridLines gridLines = DataGridGridLines.Default;

    // Header: the operator's point of sale, deposit, list, currency, salesperson and customer.
    private List<PuestoDto> puestos = new();
    private List<DepositoDto> depositos = new();
    private List<LookupDto> listasPrecios = new();
    private List<MonedaDto> monedas = new();
    private List<LookupDto> vendedores = new();
    private long? idPuesto;
    private long? idDeposito;
    private long? idListaPrecios;
    private long? idMoneda;
    /// <summary>
    /// The business's main currency from the business data; PrecioCotizado prices in it ahead of
    /// the invoice currency.
    /// </summary>
    private long? idMonedaPrincipal;
    private long? idVendedor;
    /// <summary>
    /// A null id, or one of zero or less, counts as no customer in CargarCliente.
    /// </summary>
    private long? idCliente;
    /// <summary>
    /// Null means no voucher is linked; TraerComprobanteClick and LimpiarComprobanteAsociado keep
    /// it in step with local storage and the operator record.
    /// </summary>
    private long? idMovimientoAsociado;
    private string nombreCliente = "";
    /// <summary>
    /// Negative when the customer owes money, because CargarCliente negates the server's pending
    /// balance.
    /// </summary>
    private decimal saldoCliente;
    private string textoPercepciones = "";
    private string comprobanteAsociado = "";
    /// <summary>
    /// Names of taxes of type "P"; LoadOtherData lists only the invoice taxes whose names appear
    /// here.
    /// </summary>
    private HashSet<string> nombresPercepciones = new();
    private bool puedeAplicarDescuentos = true;
    private bool puedeModificarPrecios = true;
    private bool puedeCambiarLista = true;
    /// <summary>
    /// When true, lines copied from another voucher take idIva0, and NetoDe leaves prices
    /// unchanged.
    /// </summary>
    private bool esMonotributo;
    /// <summary>
    /// Whether list prices include VAT; NetoDe strips VAT from a price only when this is set.
    /// </summary>
    private bool ivaIncluido;
    /// <summary>
    /// Id of the first tax of type "I" at zero percent, or null when there is none.
    /// </summary>
    private long? idIva0;

    // The invoice being built.
    private List<VistaRenglonFacturacionDto> renglones = new();
    /// <summary>
    /// After every load, Total already has the invoice discount taken off, so
    /// AplicarDescuentoATotales may run only on totals just received from the server.
    /// </summary>
    private TotalesFacturacionDto totales = new();
    private RadzenDataGrid<VistaRenglonFacturacionDto>? gridRenglones;
    /// <summary>
    /// The invoice discount as a percentage, for example 10 for ten percent; DescuentoChange sets
    /// it and stores it in local storage.
    /// </summary>
    private decimal porcentajeDescuento;
    /// <summary>
    /// The amount AplicarDescuentoATotales last took off the total, rounded to two decimals.
    /// </summary>
    private decimal importeDescuento;
    private decimal totalPagosCuenta;
    /// <summary>
    /// The quantity for the next line added, one by default.
    /// </summary>
    private decimal cantidad = 1m;
    private string? codigoTexto;
    private RadzenTextBox? codigoInput;
    private string? ultimoArticuloNombre;
    private decimal? ultimoArticuloPrecio;
    /// <summary>
    /// Keyed by article id; ListaPreciosChange empties it when the price list changes.
    /// </summary>
    private readonly Dictionary<long, decimal> preciosCache = new();
    private readonly Dictionary<long, decimal> stockCache = new();
    private bool onlyPrice;
    private List<PrecioItem> precios = new();

    // The article catalogue beside the lines.
    private List<ArticuloDto> catalogo = new();
    private List<ArticuloDto> articulosPorCategorias = new();
    private RadzenDataGrid<ArticuloDto>? dataGridArticulosPorCategorias;
    private IList<ArticuloDto>? selectedArticulos;
    private long? idGrupoFiltro;
    private string? nombreGrupoFiltro;
    private string lbl_Codigo => L.T("articulos.codigo");
    /// <summary>
    /// Distinct non-empty A5 values of the loaded catalogue in sorted order; articles with a null
    /// or empty A5 add nothing.
    /// </summary>
    private IEnumerable<string> A5sUnicos => catalogo.Select(a => a.A5).OfType<string>().Where(a => a != "").Distinct().Order();

    // Tables.
    private bool hayMesasConfiguradas;
    /// <summary>
    /// Filled only when the tables system is on; it stays null otherwise.
    /// </summary>
    private List<DisenadorMesas.MesaPisoDto>? mesasPisos;
    private DisenadorMesas.MesaPisoDto? pisoSeleccionado;
    private List<MesaFacturacionDto>? mesasDelPiso;
    private int pisoTabIndex;
    private MesaFacturacionDto? mesaSeleccionada;
    /// <summary>
    /// ApplyDialogRenglonResult adds the selected table here once a line is added at it.
    /// </summary>
    private HashSet<long> mesasOcupadas = new();
    private HashSet<long> mesasPideMozo = new();
    private List<EditReserva.ReservaDto> reservas = new();
    /// <summary>
    /// Cuts one trailing "s" regardless of case, so "Mesas" becomes "Mesa"; a label without it is
    /// used as it stands.
    /// </summary>
    private string textoMesaSingular => GlobalState.TextoMesas.EndsWith("s", StringComparison.OrdinalIgnoreCase)
        ? GlobalState.TextoMesas.Substring(0, GlobalState.TextoMesas.Length - 1)
        : GlobalState.TextoMesas;

    // Parking.
    private bool estacionamientoActivo;
    /// <summary>
    /// Parking defaults below hold until LoadPageData reads the business data with parking turned
    /// on.
    /// </summary>
    private string? estacionamientoPatente;
    private long? idArticuloEstacionamiento;
    private string? nombreArticuloEstacionamiento;
    private int estacionamientoMinutosMinimo = 15;
    private int estacionamientoMaxHoras = 4;
    /// <summary>
    /// One tariff per article id; LoadPageData keeps the first tariff when the server sends several
    /// for the same article.
    /// </summary>
    private Dictionary<long, EstacionamientoTarifaDto> estacionamientoTarifas = new();
    private long? idIvaEstacionamiento;
    /// <summary>
    /// Tariff article ids, plus the configured parking article even when it has no tariff.
    /// </summary>
    private HashSet<long> articulosEstacionamientoIds = new();

    /// <summary>An article added from the catalogue, kept for a later price refresh.</summary>
    private sealed class PrecioItem
    {
        /// <summary>
        /// Only the article id is kept, so a later refresh has to fetch the price again.
        /// </summary>
        public long IdArticulo { get; set; }
    }

    /// <summary>A price cut waiting for an article: its offer price, below the list price.</summary>
    private sealed class Quita
    {
        public long IdArticulo { get; set; }
        public decimal PrecioUsar { get; set; }
    }

    /// <summary>
    /// ControlaStock is true unless the article is marked not to deduct stock.
    /// </summary>
    private sealed record ArticuloLocal(string Descripcion, bool ControlaStock);

    /// <summary>What the screen already holds of the catalogue's articles.</summary>
    private sealed class EstadoLocal(List<ArticuloDto> catalogo)
    {
        /// <summary>The offer price of an article on offer, when it is below the price found.</summary>
        public Quita? AgregarARenglon(long idArticulo, decimal? precio) =>
            catalogo.FirstOrDefault(a => a.Id == idArticulo) is { Oferta: true, PrecioOferta: decimal oferta } && oferta < precio
                ? new Quita { IdArticulo = idArticulo, PrecioUsar = oferta }
                : null;

        /// <summary>
        /// A NoDescontarStock of null counts as stock-controlled, since only an explicit true turns
        /// control off.
        /// </summary>
        public ArticuloLocal? ObtenerArticulo(long idArticulo) =>
            catalogo.FirstOrDefault(a => a.Id == idArticulo) is { } a ? new ArticuloLocal(a.Nombre, a.NoDescontarStock != true) : null;
    }

    /// <summary>
    /// A new wrapper over the current catalogue on every access, so it always sees the list last
    /// loaded by CargarCatalogo.
    /// </summary>
    private EstadoLocal LocalState => new(catalogo);

    /// <summary>Asks whether to add the article at its list price (true) or with the cut (false).</summary>
    private sealed class DialogoQuita(DialogService dialogos, ILocalizationService L)
    {
        /// <summary>
        /// Confirm yields null when the dialog is closed without choosing, so callers get three
        /// outcomes: true for the list price, false for the cut, null for neither.
        /// </summary>
        public Task<bool?> ShowAsync(Quita quita) => dialogos.Confirm(
            string.Format(L.T("facturacion.quitaPendiente"), quita.PrecioUsar.ToString("N2")), L.T("facturacion.agregarItem"),
            new ConfirmOptions { OkButtonText = L.T("facturacion.precioLista"), CancelButtonText = L.T("facturacion.quita") });
    }

    private DialogoQuita QuitaDialog => new(DialogService, L);

    private sealed class AvisoStock(DialogService dialogos, ILocalizationService L)
    {
        /// <summary>
        /// The message template receives the description and the stock formatted with two decimals.
        /// </summary>
        public Task ShowAsync(string descripcion, decimal stock) =>
            dialogos.Alert(string.Format(L.T("facturacion.sinStock"), descripcion, stock.ToString("N2")), L.T("facturacion.sinStockTitulo"));
    }

    private AvisoStock StockAlertDialog => new(DialogService, L);

    /// <summary>The action of a line's cart button: Tag is the line's article.</summary>
    private sealed class AccionCarrito
    {
        /// <summary>
        /// Tag carries the article id as an object; AbrirDialogCarrito converts it with
        /// Convert.ToInt64, which turns a null Tag into 0.
        /// </summary>
        public int ActionId { get; set; }
        public object? Tag { get; set; }
    }

    /// <summary>
    /// Localisation is initialised before anything loads so that labels resolve. Page data must
    /// come first because it sets the table and customer that the line and totals requests read.
    /// Parking parameters are handled only after isLoading is cleared, and are skipped if loading
    /// throws, because the exception still leaves the method after the finally runs.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await L.InitializeAsync();
        try
        {
            await LoadPageData();
            await LoadRenglonesInternal();
            await LoadOtherData();
            await CargarCatalogo("");
        }
        finally
        {
            isLoading = false;
        }
        await ProcesarParametrosEstacionamiento();
    }

    /// <summary>
    /// Nothing is held that needs releasing.
    /// </summary>
    public ValueTask DisposeAsync() => ValueTask.CompletedTask;

    // ==================== CARGA ====================

    private async Task LoadPageData()
    {
        // A missing response or operator leaves operador null, so every header id below falls back
        // to the global state value, or to null for salesperson, customer and linked voucher.
        var operador = (await DataService.GetAsync<ApiResponse<FacturacionPageDataDto>>("api/ventas/facturacion/page-data"))?.Data?.Operador;
        puestos = await DataService.GetAsync<List<PuestoDto>>("api/puestos") ?? new();
        depositos = await DataService.GetAsync<List<DepositoDto>>("api/depositos") ?? new();
        listasPrecios = await DataService.GetAsync<List<LookupDto>>("api/lookup/listas-precios") ?? new();
        monedas = await DataService.GetAsync<List<MonedaDto>>("api/lookup/monedas") ?? new();
        vendedores = await DataService.GetAsync<List<LookupDto>>("api/lookup/vendedores") ?? new();
        var impuestos = await DataService.GetAsync<List<ImpuestoDto>>("api/lookup/impuestos") ?? new();
        // Only a tax with type "I" and exactly zero percent qualifies; with none, idIva0 stays
        // null.
        idIva0 = impuestos.FirstOrDefault(i => i.Tipo == "I" && i.Porcentaje == 0)?.Id;
        // A tax with a null name adds an empty string to the set.
        nombresPercepciones = impuestos.Where(i => i.Tipo == "P").Select(i => i.Nombre ?? "").ToHashSet();

        // Values saved on the operator record override the global defaults one field at a time.
        idPuesto = operador?.IdPv ?? GlobalState.PuestoVentaId;
        idDeposito = operador?.IdDeposito ?? GlobalState.DepositoId;
        idListaPrecios = operador?.IdListaPrecios ?? GlobalState.ListaPreciosId;
        idMoneda = operador?.IdMoneda ?? GlobalState.MonedaId;
        idVendedor = operador?.IdVendedor;
        idCliente = operador?.IdCliente;
        idMovimientoAsociado = operador?.IdMovimientoAsociado;
        // Needs idCliente, which is set just above.
        await CargarCliente();

        var comercio = (await DataService.GetAsync<ApiResponse<DatosComercioDto>>("api/datos-comercio"))?.Data;
        // Stored even when null; TryParseBalanzaBarcode then finds no flags and parses nothing.
        datosBalanza = comercio;
        if (comercio != null)
        {
            idMonedaPrincipal = comercio.IdMoneda;
            ivaIncluido = comercio.IvaIncluido;
            var tiposContribuyente = await DataService.GetAsync<List<TipoContribuyenteDto>>("api/lookup/tipos-contribuyente") ?? new();
            // tipos_contribuyentes.tipo "RM" is the monotax payer, as the local data service reads it.
            esMonotributo = tiposContribuyente.FirstOrDefault(t => t.Id == comercio.TipoCont)?.Tipo == "RM";
            estacionamientoActivo = comercio.EstacionamientoActivo;
            if (estacionamientoActivo)
            {
                idArticuloEstacionamiento = comercio.IdArticuloEstacionamiento;
                nombreArticuloEstacionamiento = comercio.NombreArticuloEstacionamiento;
                estacionamientoMinutosMinimo = comercio.EstacionamientoMinutosMinimo;
                estacionamientoMaxHoras = comercio.EstacionamientoMaxHoras;
                estacionamientoTarifas = (await DataService.GetAsync<List<EstacionamientoTarifaDto>>("api/estacionamiento/tarifas") ?? new())
                    .GroupBy(t => t.IdArticulo).ToDictionary(g => g.Key, g => g.First());
                articulosEstacionamientoIds = estacionamientoTarifas.Keys.ToHashSet();
                if (idArticuloEstacionamiento is long idArt)
                {
                    articulosEstacionamientoIds.Add(idArt);
                    // The parking article's VAT id is read from the server, even when the article
                    // is also in the catalogue.
                    idIvaEstacionamiento = (await DataService.GetAsync<ApiResponse<ArticuloDto>>($"api/ventas/facturacion/articulo/{idArt}"))?.Data?.IdIva;
                }
            }
        }

        hayMesasConfiguradas = GlobalState.SistemaMesas;
        if (hayMesasConfiguradas)
        {
            mesasPisos = await DataService.GetAsync<List<DisenadorMesas.MesaPisoDto>>("api/mesas/pisos") ?? new();
            reservas = await DataService.GetAsync<List<EditReserva.ReservaDto>>("api/reservas") ?? new();
            // A table stored by an earlier session; it is restored only if it is on the floor at
            // pisoTabIndex, which starts at 0, so a table on another floor, or none stored, leaves
            // mesaSeleccionada null.
            var idMesa = await LocalStorage.GetItemAsync<long?>("facturacion_mesaSeleccionada_id");
            await OnPisoTabChange(pisoTabIndex);
            mesaSeleccionada = mesasDelPiso?.FirstOrDefault(m => m.Id == idMesa);
        }
    }

    /// <summary>
    /// Resets both values first, so that clearing or changing the customer never leaves the
    /// previous name or balance on screen.
    /// </summary>
    private async Task CargarCliente()
    {
        nombreCliente = "";
        saldoCliente = 0;
        if (idCliente is not long id || id <= 0) return;
        nombreCliente = (await DataService.GetAsync<ApiResponse<LookupDto>>($"api/clientes/{id}"))?.Data?.Nombre ?? "";
        // The account's pending balance is what the customer owes: it shows as a debt.
        saldoCliente = -((await DataService.GetAsync<ApiResponse<decimal>>($"api/clientes/{id}/saldo-total"))?.Data ?? 0m);
    }

    /// <summary>
    /// Never actually null: with no table it is an empty string, so
    /// "api/ventas/facturacion/renglones" is requested as is, and with table 7 as
    /// "...renglones?idMesa=7".
    /// </summary>
    private string? IdMesaQuery => mesaSeleccionada != null ? $"?idMesa={mesaSeleccionada.Id}" : "";

    private async Task LoadRenglonesInternal()
    {
        var respuesta = await DataService.GetAsync<ApiResponse<List<VistaRenglonFacturacionDto>>>("api/ventas/facturacion/renglones" + IdMesaQuery);
        renglones = respuesta?.Data ?? new();
    }

    private async Task LoadTotalesInternal()
    {
        // A failed request gives empty totals, and the discount is then applied to a zero total.
        totales = (await DataService.GetAsync<ApiResponse<TotalesFacturacionDto>>("api/ventas/facturacion/totales" + IdMesaQuery))?.Data ?? new();
        AplicarDescuentoATotales();
    }

    private Task LoadRenglones() => LoadRenglonesInternal();

    /// <summary>Totals, the customer's perceptions and the payments on account.</summary>
    private async Task LoadOtherData()
    {
        // Totals come first; the perception text and the payments on account follow, and each
        // request is awaited in turn.
        await LoadTotalesInternal();
        var impuestos = await DataService.GetAsync<List<VerPercepcionesFacturacion.ImpuestoDto>>("api/ventas/facturacion/impuestos" + IdMesaQuery) ?? new();
        // Only taxes named as perceptions are listed, joined with " - ", and a missing tax amount
        // shows as 0.
        textoPercepciones = string.Join(" - ", impuestos.Where(i => nombresPercepciones.Contains(i.Nombre))
            .Select(i => $"{i.Nombre}: $ {i.TotalImpuesto ?? 0:N2}"));
        // Requested without the table query, so the same payments total shows whichever table is
        // selected.
        totalPagosCuenta = (await DataService.GetAsync<ApiResponse<PagosDeposito.TotalPagosDto>>("api/pagos/total"))?.Data?.TotalPagos ?? 0m;
    }

    /// <summary>Takes the invoice's discount off the totals the server gave.</summary>
    private void AplicarDescuentoATotales()
    {
        // Example: a total of 200 at 10 percent gives 20.00 and leaves 180. Math.Round rounds a
        // midpoint to even, so 12.345 becomes 12.34.
        importeDescuento = Math.Round(totales.Total * porcentajeDescuento / 100m, 2);
        totales.Total -= importeDescuento;
    }

    /// <summary>
    /// The filter is appended to the URL as a query string, such as "?idGrupo=5" or
    /// "?destacado=true"; an empty string loads the whole catalogue.
    /// </summary>
    private async Task CargarCatalogo(string filtro)
    {
        catalogo = await DataService.GetAsync<List<ArticuloDto>>("api/articulos" + filtro) ?? new();
        articulosPorCategorias = FiltrarPorA5(catalogo);
        // Cleared because the earlier selection refers to articles that may no longer be in the
        // list.
        selectedArticulos = null;
    }

    /// <summary>
    /// An empty or null ValorAtributo5 shows every article; otherwise only exact matches on A5 are
    /// kept.
    /// </summary>
    private List<ArticuloDto> FiltrarPorA5(List<ArticuloDto> articulos) =>
        string.IsNullOrEmpty(GlobalState.ValorAtributo5) ? articulos : articulos.Where(a => a.A5 == GlobalState.ValorAtributo5).ToList();

    private async Task LimpiarCodigoInput()
    {
        codigoTexto = null;
        // Focus returns to the code box so the next scan or typed code goes straight in.
        if (codigoInput != null) await codigoInput.Element.FocusAsync();
    }

    /// <summary>
    /// Runs the same code processing as a scanned or typed entry.
    /// </summary>
    private Task LoadSearchData() => ProcesarCodigo();

    /// <summary>
    /// A scale label: an EAN-13 that starts with one of the weighed-goods flags, then the article's
    /// code (PLU, 5 digits), the weight or amount (5 digits) and the check digit.
    /// </summary>
    private EtiquetaBalanza? TryParseBalanzaBarcode(string codigo)
    {
        // Flags are comma-separated, with blanks trimmed and empty entries dropped; the first flag
        // that prefixes the code wins, so their configured order matters.
        var banderas = (datosBalanza?.BalanzaBanderaPesables ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        var bandera = banderas.FirstOrDefault(b => codigo.StartsWith(b, StringComparison.Ordinal));
        // Needs exactly 13 digits and a flag of at most two characters. Example: flag "20" and
        // code "2012345001505" give PLU "12345", value digits "00150" and check digit "5". A
        // one-character flag leaves one digit between the value and the check digit unread.
        if (bandera == null || codigo.Length != 13 || !codigo.All(char.IsDigit) || bandera.Length + 10 > 12) return null;
        // Any type setting other than "PRECIO" reads the label as a weight.
        var tipo = datosBalanza!.BalanzaTipoPesable == "PRECIO" ? "precio" : "peso";
        var decimales = tipo == "precio" ? datosBalanza.BalanzaDecimalesPrecio : datosBalanza.BalanzaDecimalesPeso;
        // The five value digits are divided by ten to the configured decimals: "00150" with 3
        // decimals gives 0.150, and with 2 gives 1.50.
        var valor = long.Parse(codigo.Substring(bandera.Length + 5, 5)) / (decimal)Math.Pow(10, decimales);
        return new EtiquetaBalanza(codigo.Substring(bandera.Length, 5), tipo, valor);
    }

    private sealed record EtiquetaBalanza(string Plu, string Tipo, decimal Valor);

    private DatosComercioDto? datosBalanza;

    // ==================== CABECERA ====================

    private void ToggleCabecera() => cabeceraVisible = !cabeceraVisible;

    /// <summary>
    /// Opening the search column closes the tables column; closing it leaves the tables column as
    /// it was, so both can be hidden.
    /// </summary>
    private void ToggleColumnaBusqueda()
    {
        columnaBusquedaVisible = !columnaBusquedaVisible;
        if (columnaBusquedaVisible) columnaMesasVisible = false;
    }

    private void ToggleColumnaMesas()
    {
        columnaMesasVisible = !columnaMesasVisible;
        if (columnaMesasVisible) columnaBusquedaVisible = false;
    }

    /// <summary>
    /// The anonymous object takes its property name from the variable, so new { idDeposito } sends
    /// a field named idDeposito to "api/ventas/facturacion/operador/deposito".
    /// </summary>
    private Task ActualizarOperador(string campo, object datos) =>
        DataService.PutAsync<ApiResponse<object>>("api/ventas/facturacion/operador/" + campo, datos);

    /// <summary>
    /// The event argument is ignored; the field itself is sent, so it must already hold the new
    /// value when this runs.
    /// </summary>
    private Task DepositoChange(object args) => ActualizarOperador("deposito", new { idDeposito });

    private Task MonedaChange(object args) => ActualizarOperador("moneda", new { idMoneda });

    private Task VendedorChange(object args) => ActualizarOperador("vendedor", new { idVendedor });

    private async Task ListaPreciosChange(object args)
    {
        await ActualizarOperador("lista-precios", new { idListaPrecios });
        // Cached prices came from the previous list, so the cache is emptied.
        preciosCache.Clear();
    }

    private async Task DescuentoChange(decimal valor)
    {
        porcentajeDescuento = valor;
        // Stored so that the save can read the percentage; the totals are then fetched fresh so
        // the discount is taken off only once.
        await LocalStorage.SetItemAsync("facturacion_porcentajeDescuento", porcentajeDescuento);
        await LoadTotalesInternal();
    }

    /// <summary>Fiscal points of sale show in red, electronic ones in the primary colour.</summary>
    private static string GetColorPv(PuestoDto pv) =>
        pv.IdMarcaControlador != null ? "var(--rz-danger)" : pv.IdCuentaBancaria != null ? "var(--rz-primary)" : "inherit";

    private async Task BuscarClienteClick()
    {
        var elegido = await DialogService.OpenAsync<BuscarClienteFacturacion>(L.T("facturacion.buscarCliente"));
        // Only a decimal result counts as a choice, so cancelling changes nothing; the cast to
        // long drops any fractional part.
        if (elegido is not decimal id) return;
        idCliente = (long)id;
        await ActualizarOperador("cliente", new { idCliente });
        await CargarCliente();
        // Perceptions depend on the customer, so totals and perception text are fetched again.
        await LoadOtherData();
    }

    private Task VerPercepcionesClick() => DialogService.OpenAsync<VerPercepcionesFacturacion>(L.T("facturacion.verPercepciones"),
        new Dictionary<string, object?>
        {
            ["IdCliente"] = idCliente ?? 0,
            ["IdMesa"] = mesaSeleccionada?.Id,
            ["PorcentajeDescuento"] = porcentajeDescuento
        });

    private async Task VerPagosCuentaClick()
    {
        var pagos = await DataService.GetAsync<List<PagosDeposito.VistaPagoMovimientoDto>>("api/pagos/movimientos") ?? new();
        // The title shows the total already loaded, while the list of payments is fetched at that
        // moment.
        await DialogService.Alert(string.Join(" - ", pagos.Select(p => $"{p.Nombre}: $ {p.Importe ?? 0:N2}")),
            string.Format(L.T("facturacion.pagosCuentaFormato"), totalPagosCuenta.ToString("N2")));
    }

    /// <summary>The invoice total in each other currency, at the rates kept between the two.</summary>
    private async Task VerTotalesPorMonedaClick()
    {
        var cotizaciones = await DataService.GetAsync<List<CotizacionDto>>("api/cotizaciones") ?? new();
        var lineas = new List<string>();
        foreach (var moneda in monedas.Where(m => m.Id != idMoneda))
        {
            // A direct rate, from the invoice currency to the other one, is preferred; the inverse
            // pair is used only when no direct rate exists, and rates of zero or less are ignored.
            var directa = cotizaciones.FirstOrDefault(c => c.IdMoneda == idMoneda && c.IdMonedaSecundaria == moneda.Id && c.Cotizacion > 0);
            var inversa = cotizaciones.FirstOrDefault(c => c.IdMoneda == moneda.Id && c.IdMonedaSecundaria == idMoneda && c.Cotizacion > 0);
            // Type "D" divides for a direct rate and multiplies for an inverse one. Example: total
            // 1000 at a direct rate of 500 of type "D" gives 2; any other type gives 500000.
            // Currencies with no usable rate are left out.
            decimal? total = directa != null ? (directa.Tipo == "D" ? totales.Total / directa.Cotizacion : totales.Total * directa.Cotizacion)
                : inversa != null ? (inversa.Tipo == "D" ? totales.Total * inversa.Cotizacion : totales.Total / inversa.Cotizacion)
                : null;
            if (total != null) lineas.Add($"{moneda.Sigla} {total:N2}");
        }
        await DialogService.Alert(string.Join(" - ", lineas), L.T("facturacion.verTotalesMoneda"));
    }

    private async Task TraerComprobanteClick()
    {
        if (await DialogService.OpenAsync<SeleccionarComprobanteFacturacion>(L.T("facturacion.asociarComprobante")) is not VistaMovimientoDto mov) return;
        idMovimientoAsociado = mov.Id;
        // Point of sale and number are zero-padded, so Pv 3 and number 1234 read "0003-00001234".
        comprobanteAsociado = $"{mov.NombreComprobante} {mov.Pv:0000}-{mov.Numero:00000000}";
        await LocalStorage.SetItemAsync("facturacion_idMovimientoAsociado", idMovimientoAsociado);
        await ActualizarOperador("movimiento-asociado", new { idMovimientoAsociado });
    }

    private async Task LimpiarComprobanteAsociado()
    {
        idMovimientoAsociado = null;
        comprobanteAsociado = "";
        await LocalStorage.RemoveItemAsync("facturacion_idMovimientoAsociado");
        // Sends a null id, so the operator record loses the link as well.
        await ActualizarOperador("movimiento-asociado", new { idMovimientoAsociado });
    }

    /// <summary>Copies the lines of a chosen sale into this invoice.</summary>
    private async Task TraerItemsComprobanteClick()
    {
        if (await DialogService.OpenAsync<SeleccionarComprobanteFacturacion>(L.T("facturacion.traerComprobante")) is not VistaMovimientoDto mov) return;
        var lineas = await DataService.GetAsync<List<VistaRenglonFacturacionDto>>($"api/articulos/renglones?idMovimiento={mov.Id}") ?? new();
        foreach (var linea in lineas)
        {
            // Lines are posted one at a time with the current deposit and table; a monotax
            // business gets the zero-VAT id, and the responses are not read because everything is
            // reloaded afterwards.
            await DataService.PostAsync<ApiResponse<RenglonConTotalesDto>>("api/ventas/facturacion/renglones", new RenglonFacturacionCreateDto
            {
                IdArticulo = linea.IdArticulo,
                Descripcion = linea.Descripcion,
                Cantidad = linea.Cantidad,
                Precio = linea.Precio,
                Neto = linea.Neto,
                IdIva = esMonotributo ? idIva0 : linea.IdIva,
                IdDeposito = idDeposito,
                IdMesa = mesaSeleccionada?.Id,
                Descuento = linea.Descuento
            });
        }
        await LoadRenglonesInternal();
        await LoadOtherData();
    }

    private async Task EsperaClick()
    {
        // Nothing is parked when the invoice has no lines.
        if (renglones.Count > 0) await GuardarEnEspera();
    }

    /// <summary>
    /// Picks the voucher type and its note, keeps them where the save reads them, and saves.
    /// </summary>
    private async Task FinalizarClick()
    {
        // Any dialog result other than a Resultado, cancelling included, stops before anything is
        // stored.
        if (await DialogService.OpenAsync<FinalizarFacturacion>(L.T("facturacion.finalizar")) is not FinalizarFacturacion.Resultado elegido) return;
        await LocalStorage.SetItemAsync("facturacion_tipoMovimientoId", elegido.IdTipoMovimiento);
        // The note is stored as a raw string, while the other values are serialised as JSON.
        await LocalStorage.SetItemAsStringAsync("facturacion_observacion", elegido.Observacion);
        await LocalStorage.SetItemAsync("facturacion_idMovimientoAsociado", idMovimientoAsociado);
        await LocalStorage.SetItemAsync("facturacion_idMesa", mesaSeleccionada?.Id);
        await LocalStorage.SetItemAsync("facturacion_idPuesto", idPuesto);
        await LocalStorage.SetItemAsync("facturacion_porcentajeDescuento", porcentajeDescuento);
        await ConfirmarYGuardarFactura();
        // Perceptions, totals and payments on account are reloaded after the save.
        await LoadOtherData();
    }

    // ==================== RENGLONES ====================

    /// <summary>Adds the result of a line dialog (the server's line and totals) to the invoice.</summary>
    private void ApplyDialogRenglonResult(object resultado, string? nombre)
    {
        // The dialog result arrives as an untyped object, so it is serialised and read back with
        // the Web options to get the DTO; a null result ends here.
        var data = JsonSerializer.Deserialize<RenglonConTotalesDto>(JsonSerializer.Serialize(resultado), JsonWeb);
        if (data == null) return;
        // A new list is built with the line at the end rather than adding to the existing one; the
        // same is done for the occupied tables below.
        renglones = new List<VistaRenglonFacturacionDto>(renglones) { data.Renglon };
        totales = data.Totales;
        // The totals have just arrived from the server, so the discount is taken off them exactly
        // once.
        AplicarDescuentoATotales();
        if (mesaSeleccionada != null) mesasOcupadas = new HashSet<long>(mesasOcupadas) { mesaSeleccionada.Id };
        ultimoArticuloNombre = nombre;
        ultimoArticuloPrecio = data.Renglon.Precio;
    }

    /// <summary>Adds an article from the catalogue at the given price, or at its list price.</summary>
    private async Task AddRenglon(long idArticulo, decimal? precio = null)
    {
        // The catalogue is checked first and the server only when the article is not loaded; when
        // neither has it, nothing is added.
        var articulo = catalogo.FirstOrDefault(a => a.Id == idArticulo)
            ?? (await DataService.GetAsync<ApiResponse<ArticuloDto>>($"api/ventas/facturacion/articulo/{idArticulo}"))?.Data;
        if (articulo != null) await AgregarArticulo(articulo, precio);
    }

    /// <summary>
    /// Only quantity, price, net and discount are sent; other changes to the line are not saved
    /// here.
    /// </summary>
    private Task GuardarRenglon(VistaRenglonFacturacionDto renglon) =>
        DataService.PutAsync<ApiResponse<object>>($"api/ventas/facturacion/renglones/{renglon.Id}",
            new { cantidad = renglon.Cantidad, precio = renglon.Precio, neto = renglon.Neto, descuento = renglon.Descuento });

    /// <summary>
    /// After saving, lines and totals are fetched again so the screen shows the server's figures.
    /// </summary>
    private async Task ActualizarRenglon(VistaRenglonFacturacionDto renglon)
    {
        await GuardarRenglon(renglon);
        await LoadRenglonesInternal();
        await LoadOtherData();
    }

    /// <summary>The net of a price: without its VAT when prices include it.</summary>
    private decimal? NetoDe(decimal? precio, VistaRenglonFacturacionDto renglon) =>
        ivaIncluido && !esMonotributo && renglon.PorcentajeIva > 0 ? precio / (1 + renglon.PorcentajeIva / 100) : precio;

    private async Task OnCantidadChange(decimal? valor, VistaRenglonFacturacionDto renglon)
    {
        // Null, zero or negative quantities are ignored, so the line keeps its previous quantity.
        if (valor is not > 0) return;
        renglon.Cantidad = valor;
        await ActualizarRenglon(renglon);
    }

    private async Task OnPrecioListaChange(decimal? valor, VistaRenglonFacturacionDto renglon)
    {
        if (valor == null) return;
        renglon.Precio = valor;
        // The net is worked out again from the new price so the two stay consistent.
        renglon.Neto = NetoDe(valor, renglon);
        await ActualizarRenglon(renglon);
    }

    /// <summary>A line's amount typed in sets its unit price: amount / quantity.</summary>
    private async Task OnTotalRenglonChange(decimal? valor, VistaRenglonFacturacionDto renglon)
    {
        if (valor == null || renglon.Cantidad is not > 0) return;
        // Example: an amount of 100 over a quantity of 3 gives a unit price of 33.3333, rounded to
        // four decimals, which then goes through the price handler so the net is updated too.
        await OnPrecioListaChange(Math.Round(valor.Value / renglon.Cantidad.Value, 4), renglon);
    }

    /// <summary>Prices the line again with the current list and currency.</summary>
    private async Task OnRenglonPriceChange(VistaRenglonFacturacionDto renglon)
    {
        var precio = await PrecioCotizado(renglon.IdArticulo);
        // When no price can be found, the line keeps its current price.
        if (precio != null) await OnPrecioListaChange(precio, renglon);
    }

    private async Task<decimal?> PrecioCotizado(long? idArticulo)
    {
        // The main currency is used ahead of the invoice currency; with no article, list or
        // currency the result is null and no request is sent.
        var monedaParaPrecio = idMonedaPrincipal ?? idMoneda;
        if (idArticulo == null || idListaPrecios == null || monedaParaPrecio == null) return null;
        return (await DataService.GetAsync<ApiResponse<PrecioCotizadoDto>>(
            $"api/ventas/facturacion/precio-cotizado?idLista={idListaPrecios}&idArticulo={idArticulo}&idMoneda={monedaParaPrecio}"))?.Data?.PrecioCotizado;
    }

    private async Task ActualizarListaClick()
    {
        // Walks a copy of the lines; any line without a price keeps its old one. Each line is
        // saved on its own, and the screen reloads once at the end.
        foreach (var renglon in renglones.ToList())
        {
            var precio = await PrecioCotizado(renglon.IdArticulo);
            if (precio == null) continue;
            renglon.Precio = precio;
            renglon.Neto = NetoDe(precio, renglon);
            await GuardarRenglon(renglon);
        }
        await LoadRenglonesInternal();
        await LoadOtherData();
    }

    private async Task RemoveRow(VistaRenglonFacturacionDto renglon)
    {
        // The line is removed from the screen only after the server confirms the delete.
        if (!await DataService.DeleteAsync($"api/ventas/facturacion/renglones/{renglon.Id}")) return;
        renglones = renglones.Where(r => r.Id != renglon.Id).ToList();
        await LoadOtherData();
    }

    private Task MarcarRenglon(VistaRenglonFacturacionDto renglon, bool marcado)
    {
        // The flag changes locally before the request, and the PATCH result is not checked.
        renglon.Marcado = marcado;
        return DataService.PatchAsync<ApiResponse<object>>($"api/ventas/facturacion/renglones/{renglon.Id}/marcar", new { marcado });
    }

    /// <summary>
    /// A null Marcado counts as unchecked, so clicking such a line checks it.
    /// </summary>
    private Task RowCheckboxChanged(VistaRenglonFacturacionDto renglon) => MarcarRenglon(renglon, renglon.Marcado != true);

    private async Task OnAllCheckedChanged(bool marcado)
    {
        // Each line is sent in turn, one request per line.
        foreach (var renglon in renglones) await MarcarRenglon(renglon, marcado);
    }

    private void OnRender(DataGridRenderEventArgs<VistaRenglonFacturacionDto> args)
    {
        // Focuses the code box on the grid's first render without waiting for it.
        if (args.FirstRender && codigoInput != null) _ = codigoInput.Element.FocusAsync();
    }

    /// <summary>The article's movements in the current deposit.</summary>
    private Task AbrirDialogCarrito(AccionCarrito accion) => DialogService.OpenAsync<VistaRenglons>(L.T("facturacion.descripcion"),
        new Dictionary<string, object?> { ["IdArticulo"] = Convert.ToInt64(accion.Tag), ["IdDeposito"] = idDeposito ?? 0 });

    // ==================== CATÁLOGO ====================

    private Task ClickArticulosPorCategoria(ArticuloDto articulo) => AgregarRenglon(articulo.Id);

    private async Task AnadirArticulosSeleccionados()
    {
        // Iterates a copy of the selection, then clears it.
        foreach (var articulo in selectedArticulos?.ToList() ?? new()) await AgregarRenglon(articulo.Id);
        selectedArticulos = null;
    }

    private void OnArticulosSelectedItemsChanged(IList<ArticuloDto> seleccion) => selectedArticulos = seleccion;

    private void ArticulosRowRender(RowRenderEventArgs<ArticuloDto> args)
    {
        // Only selected rows get the extra CSS class; others keep their attributes.
        if (selectedArticulos?.Contains(args.Data) == true) args.Attributes["class"] = "row-selected-nav";
    }

    /// <summary>
    /// Sorting clears the selection.
    /// </summary>
    private void ArticulosOnSort(DataGridColumnSortEventArgs<ArticuloDto> args) => selectedArticulos = null;

    private Task<string?> ImageUrlFromCodigo(string codigo) =>
        Task.FromResult(catalogo.FirstOrDefault(a => a.Codigo == codigo)?.Imagen is { Length: > 0 } imagen ? imagen : null);

    private async Task ClickCategorias()
    {
        var elegido = await DialogService.OpenAsync<SeleccionarGrupoFacturacion>(L.T("facturacion.categorias"),
            new Dictionary<string, object?> { ["IdGrupoActual"] = idGrupoFiltro });
        // A bool result is taken as a cancel. Any other result that is not a group, null included,
        // clears the group filter and loads the whole catalogue.
        if (elegido is bool) return;
        var grupo = elegido as SeleccionarGrupoFacturacion.GrupoArticuloDto;
        idGrupoFiltro = grupo?.Id;
        nombreGrupoFiltro = grupo?.Nombre;
        await CargarCatalogo(grupo != null ? $"?idGrupo={grupo.Id}" : "");
    }

    private async Task ClickFavoritos()
    {
        idGrupoFiltro = null;
        nombreGrupoFiltro = null;
        // Loads only featured articles and drops any group filter.
        await CargarCatalogo("?destacado=true");
    }

    private async Task ClickListasPrecios()
    {
        idGrupoFiltro = null;
        nombreGrupoFiltro = null;
        // Also clears the A5 value, so the full catalogue shows unfiltered.
        GlobalState.ValorAtributo5 = "";
        await CargarCatalogo("");
    }

    /// <summary>
    /// The argument is ignored; the filter reads ValorAtributo5 from global state.
    /// </summary>
    private void A5SeleccionadoChange(object valor) => articulosPorCategorias = FiltrarPorA5(catalogo);

    private Task BuscarA5Click(ArticuloDto articulo)
    {
        // A null A5 becomes an empty string, which turns the filter off.
        GlobalState.ValorAtributo5 = articulo.A5 ?? "";
        articulosPorCategorias = FiltrarPorA5(catalogo);
        return Task.CompletedTask;
    }

    // ==================== MESAS ====================

    private async Task OnPisoTabChange(int indice)
    {
        // An index outside the list, or no floors loaded, leaves both the floor and its tables
        // null.
        pisoSeleccionado = mesasPisos?.ElementAtOrDefault(indice);
        mesasDelPiso = pisoSeleccionado == null ? null
            : await DataService.GetAsync<List<MesaFacturacionDto>>($"api/mesas/piso/{pisoSeleccionado.Id:0}") ?? new();
    }

    /// <summary>Bills at a table (or, clicking it again, without one): its lines and totals show.</summary>
    private async Task SeleccionarMesa(MesaFacturacionDto mesa)
    {
        // Clicking the selected table again deselects it and goes back to billing without a table.
        mesaSeleccionada = mesaSeleccionada?.Id == mesa.Id ? null : mesa;
        await LocalStorage.SetItemAsync("facturacion_mesaSeleccionada_id", mesaSeleccionada?.Id);
        // Stored under two keys: one restores the selection on the next load, the other is for the
        // save.
        await LocalStorage.SetItemAsync("facturacion_idMesa", mesaSeleccionada?.Id);
        if (IsMobile) columnaMesasVisible = false;
        await LoadRenglonesInternal();
        await LoadOtherData();
    }

    /// <summary>The table's next booking from now on, if any.</summary>
    private EditReserva.ReservaDto? ObtenerReservaMesa(long idMesa) =>
        reservas.Where(r => r.IdMesa == idMesa && r.FechaInicio >= DateTime.Now && r.Estado != "C").MinBy(r => r.FechaInicio);

    private Task AbrirCalendarioReservas() => DialogService.OpenAsync<EditReserva>(L.T("reservas.titulo"));

    private Task AbrirCalendarioReservasMesa(MesaFacturacionDto mesa) => DialogService.OpenAsync<EditReserva>(L.T("reservas.titulo"),
        new Dictionary<string, object?> { ["id_mesa"] = mesa.Id });
}
