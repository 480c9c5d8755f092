/*
 * Defines plain result shapes for the statistics screens: totals by item and by group and
 * category, profit, customer account aging, stock, period comparisons, collections, customers,
 * taxes and generic KPI cards. None of these types has logic. Every string property has a non-null
 * initializer and every list starts empty. Absent numbers read as zero, so only the nullable ones
 * can tell "no value" apart from zero.
 */
namespace Dalbeto.Shared.Models.DTOs;

public class EstadisticaItemDto
{
    public string Nombre { get; set; } = "";
    public decimal Total { get; set; }
    /// <summary>
    /// Cantidad is a whole number here, while UtilidadItemDto uses a decimal Cantidad that can hold
    /// fractional quantities.
    /// </summary>
    public int Cantidad { get; set; }
}

public class EstadisticaGrupoRubroDto
{
    public string Grupo { get; set; } = "";
    /// <summary>
    /// The group total is stored alongside its list of per-category items rather than derived from
    /// them inside this type.
    /// </summary>
    public decimal GrupoTotal { get; set; }
    public List<EstadisticaItemDto> Rubros { get; set; } = new();
}

public class EstadisticasResumenDto
{
    public decimal TotalPeriodo { get; set; }
    public int CantidadComprobantes { get; set; }
    public decimal PromedioComprobante { get; set; }
    /// <summary>
    /// The prior-period total sits next to the current one, so a comparison needs no second result
    /// object.
    /// </summary>
    public decimal TotalPeriodoAnterior { get; set; }
}

public class UtilidadResumenDto
{
    public decimal TotalVentas { get; set; }
    public decimal TotalCosto { get; set; }
    public decimal Utilidad { get; set; }
    public decimal MargenPorcentaje { get; set; }
    public int CantidadComprobantes { get; set; }
}

public class UtilidadItemDto
{
    public string Nombre { get; set; } = "";
    public decimal Ventas { get; set; }
    public decimal Costo { get; set; }
    public decimal Utilidad { get; set; }
    public decimal MargenPorcentaje { get; set; }
    /// <summary>
    /// A decimal quantity, unlike the int counts in the other item types.
    /// </summary>
    public decimal Cantidad { get; set; }
}

/// <summary>
/// Cuenta corriente clientes.
/// </summary>
public class CtaCteResumenDto
{
    public decimal SaldoTotal { get; set; }
    public decimal SaldoAFavor { get; set; }
    public decimal Vencido { get; set; }
    public decimal PorVencer { get; set; }
    public decimal PorcentajeVencido { get; set; }
    public int CuentasConSaldo { get; set; }
    /// <summary>
    /// The same four age buckets appear by name in CtaCteAgingDto, once as totals and once per
    /// customer row.
    /// </summary>
    public decimal Dias1a30 { get; set; }
    public decimal Dias31a60 { get; set; }
    public decimal Dias61a90 { get; set; }
    public decimal DiasMas90 { get; set; }
    /// <summary>
    /// This is the only nullable value in the summary, so it can be absent while every other field
    /// reads 0.
    /// </summary>
    public decimal? DiasPromedioCobro { get; set; }
}

public class CtaCteAgingDto
{
    public long IdCliProv { get; set; }
    public string Codigo { get; set; } = "";
    public string Nombre { get; set; } = "";
    public decimal Saldo { get; set; }
    public decimal PorVencer { get; set; }
    public decimal Dias1a30 { get; set; }
    public decimal Dias31a60 { get; set; }
    public decimal Dias61a90 { get; set; }
    public decimal DiasMas90 { get; set; }
    public decimal Vencido { get; set; }
    /// <summary>
    /// The oldest due date can be null, while DiasMora is a plain int that reads 0 in that case.
    /// </summary>
    public DateTime? VencimientoMasAntiguo { get; set; }
    public int DiasMora { get; set; }
}

public class StockResumenDto
{
    public decimal ValorInventario { get; set; }
    public int ArticulosConStock { get; set; }
    public decimal CapitalInmovilizado { get; set; }
    public int ArticulosSinMovimiento { get; set; }
    public decimal CostoMercaderiaVendida { get; set; }
    public decimal Rotacion { get; set; }
    /// <summary>
    /// Days of stock is nullable while Rotacion is not, so a missing value shows as null here and
    /// as 0 there.
    /// </summary>
    public decimal? DiasStock { get; set; }
    public int ArticulosBajoMinimo { get; set; }
}

public class EstadisticaStockItemDto
{
    public long IdArticulo { get; set; }
    public string Codigo { get; set; } = "";
    public string Nombre { get; set; } = "";
    public string Grupo { get; set; } = "";
    public string Clase { get; set; } = "";
    public decimal Existencia { get; set; }
    public decimal CostoUnitario { get; set; }
    public decimal Valor { get; set; }
    public decimal UnidadesVendidas { get; set; }
    public decimal CostoVendido { get; set; }
    public decimal Rotacion { get; set; }
    public decimal? DiasStock { get; set; }
    public decimal Minimo { get; set; }
    /// <summary>
    /// Days to expiry can be null, and Lote is empty text when no lot is set.
    /// </summary>
    public int? DiasParaVencer { get; set; }
    public string Lote { get; set; } = "";
}

public class SerieComparativaDto
{
    public string Nombre { get; set; } = "";
    public decimal Actual { get; set; }
    public decimal Anterior { get; set; }
    /// <summary>
    /// Variacion is stored as a value; this type does not compute it from Actual and Anterior.
    /// </summary>
    public decimal Variacion { get; set; }
}

public class CobranzaResumenDto
{
    public decimal Ingresos { get; set; }
    public decimal Egresos { get; set; }
    public decimal Neto { get; set; }
    public decimal Facturado { get; set; }
    public decimal Cobrado { get; set; }
    public decimal PorcentajeCobrado { get; set; }
    public int CantidadPagos { get; set; }
}

public class ClientesResumenDto
{
    public int Activos { get; set; }
    public int Nuevos { get; set; }
    public int Recurrentes { get; set; }
    public int Inactivos { get; set; }
    public decimal TicketPromedio { get; set; }
    public decimal ComprasPromedio { get; set; }
    public decimal PuntosEmitidos { get; set; }
    public decimal PuntosCanjeados { get; set; }
    public decimal PuntosSaldo { get; set; }
}

public class ClienteItemDto
{
    public long IdCliProv { get; set; }
    public string Nombre { get; set; } = "";
    public decimal Total { get; set; }
    public int Comprobantes { get; set; }
    public decimal TicketPromedio { get; set; }
    public DateTime? UltimaCompra { get; set; }
    public int? DiasSinComprar { get; set; }
    /// <summary>
    /// The RFM code and segment label are free text, empty until set.
    /// </summary>
    public string Rfm { get; set; } = "";
    public string Segmento { get; set; } = "";
}

public class ImpuestosResumenDto
{
    public decimal IvaDebito { get; set; }
    public decimal IvaCredito { get; set; }
    public decimal SaldoIva { get; set; }
    public decimal PercepcionesEfectuadas { get; set; }
    public decimal PercepcionesSufridas { get; set; }
    public decimal Retenciones { get; set; }
}

public class KpiDto
{
    public string Etiqueta { get; set; } = "";
    public decimal Valor { get; set; }
    /// <summary>
    /// The display format defaults to "entero". No other value is defined in this type.
    /// </summary>
    public string Formato { get; set; } = "entero";
}

public class ModuloResumenDto
{
    /// <summary>
    /// A new instance reports the module as unavailable, with an empty message and no KPIs, until
    /// these properties are filled.
    /// </summary>
    public bool Disponible { get; set; }
    public string Mensaje { get; set; } = "";
    public List<KpiDto> Kpis { get; set; } = new();
}
