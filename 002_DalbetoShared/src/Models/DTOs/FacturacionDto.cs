/*
 * Shapes exchanged by the invoicing screen: line items with their totals, price, stock, offer and
 * parking-rate lookups, table layout, attribute variations, and the CAE-FEX data. For CAE-FEX,
 * SolicitarCaeFexRequestDto carries AFIP codes and string dates, and SolicitarCaeFexResponseDto
 * returns Cae and FchVto as strings. GuardarMovimientoFexRequestDto then stores the movement,
 * naming country, incoterm and currency by local long Ids. The local catalogue types each pair
 * such an Id with a code.
 */
using System.Text.Json.Serialization;

namespace Dalbeto.Shared.Models.DTOs;

// ═══ RENGLONES MOVIMIENTOS ═══

public class RenglonFacturacionCreateDto
{
    /// <summary>
    /// Every field is nullable, so the receiver sees null for anything the client leaves out;
    /// NoStock is an int? rather than a bool.
    /// </summary>
    public long? IdArticulo { get; set; }
    public string? Descripcion { get; set; }
    public decimal? Cantidad { get; set; }
    public decimal? Precio { get; set; }
    public decimal? Neto { get; set; }
    public long? IdDeposito { get; set; }
    public long? IdIva { get; set; }
    public long? IdMesa { get; set; }
    public decimal? Descuento { get; set; }
    public int? NoStock { get; set; }
    public long? IdEstacionamiento { get; set; }
    public long? IdEstacionamientoDiario { get; set; }
}

public class VistaRenglonFacturacionDto
{
    /// <summary>
    /// Adds looked-up values such as Codigo, Deposito, Imagen and PorcentajeIva; Importe and
    /// PrecioDescuento are stored values, not computed here from Cantidad, Precio or Descuento.
    /// </summary>
    public long Id { get; set; }
    public long? IdArticulo { get; set; }
    public string? Codigo { get; set; }
    public string? Descripcion { get; set; }
    public decimal? Cantidad { get; set; }
    public decimal? Precio { get; set; }
    public decimal? Neto { get; set; }
    public decimal? Importe { get; set; }
    public long? IdDeposito { get; set; }
    public string? Deposito { get; set; }
    public long? IdIva { get; set; }
    public long? IdMesa { get; set; }
    public string? Imagen { get; set; }
    public bool? Marcado { get; set; }
    public decimal? Descuento { get; set; }
    public decimal? PrecioDescuento { get; set; }
    public decimal? PorcentajeIva { get; set; }
    public long? IdEstacionamiento { get; set; }
    public bool? VieneDeArtis { get; set; }
    public long? EmpresaProductoCombo { get; set; }
    public bool? VieneDeEmpresaProductoCombo { get; set; }
}

public class TotalesFacturacionDto
{
    /// <summary>
    /// Non-nullable decimals, so any total not filled in reads 0; TotalImpuestos and Total are
    /// stored, not derived from Neto, Exento, Iva and Percepciones.
    /// </summary>
    public decimal Neto { get; set; }
    public decimal Exento { get; set; }
    public decimal Iva { get; set; }
    public decimal Percepciones { get; set; }
    public decimal TotalImpuestos { get; set; }
    public decimal Total { get; set; }
}

// ═══ CONSULTAS DE LA PANTALLA DE FACTURACIÓN ═══

public class PrecioCotizadoDto
{
    public decimal? PrecioCotizado { get; set; }
}

public class MasterPrecioDto
{
    public decimal? Precio { get; set; }
}

/// <summary>
/// An article's stock: the catalogue answers Stock, the invoicing screen's per-deposit query
/// answers Existencia.
/// </summary>
public class StockDto
{
    public decimal? Stock { get; set; }
    public decimal? Existencia { get; set; }
}

public class OfertaAplicableDto
{
    public decimal Descuento { get; set; }
}

public class PuestoInfoDto
{
    public long? AgrupadorCaja { get; set; }
}

/// <summary>
/// The operator's invoicing choices kept by the server (api/ventas/facturacion/page-data).
/// </summary>
public class FacturacionPageDataDto
{
    public OperadorDto? Operador { get; set; }
}

public class EstacionamientoTarifaDto
{
    public long IdArticulo { get; set; }
    /// <summary>
    /// MinutosMinimo defaults to 15, and because System.Text.Json keeps the initializer value when
    /// a property is missing from the JSON, a payload without it still yields 15.
    /// </summary>
    public int MinutosMinimo { get; set; } = 15;
    public decimal? PrecioBajadaBandera { get; set; }
}

public class MesaFacturacionDto
{
    public long Id { get; set; }
    public string? Numero { get; set; }
    public int? PosicionX { get; set; }
    public int? PosicionY { get; set; }
    public int? Ancho { get; set; }
    public int? Alto { get; set; }
    public string? Forma { get; set; }
    public int? Capacidad { get; set; }
    public int? Rotacion { get; set; }
    public string? Color { get; set; }
}

public class RenglonConTotalesDto
{
    /// <summary>
    /// Both parts start as new instances, so a deserialized response lacking either still exposes
    /// an empty, non-null object.
    /// </summary>
    public VistaRenglonFacturacionDto Renglon { get; set; } = new();
    public TotalesFacturacionDto Totales { get; set; } = new();
}

// ═══ VARIACIONES POR ATRIBUTO ═══

public class ArticuloAtributoFacturacionDto
{
    public long? IdAtributo { get; set; }
    public string? Nombre { get; set; }
}

public class DetalleArticuloAtributoFacturacionDto
{
    public long? IdAtributo { get; set; }
    public long? IdDetalleAtributo { get; set; }
    public string? NombreDetalle { get; set; }
}

public class BuscarVariacionFacturacionDto
{
    /// <summary>
    /// Holds one IdAtributo and IdDetalleAtributo pair per chosen attribute. Atributos starts
    /// empty, and nothing here stops the same IdAtributo from appearing twice.
    /// </summary>
    public long IdArticuloPadre { get; set; }
    public List<AtributoSeleccionFacturacionDto> Atributos { get; set; } = new();
}

public class AtributoSeleccionFacturacionDto
{
    public long IdAtributo { get; set; }
    public long IdDetalleAtributo { get; set; }
}

public class VariacionEncontradaFacturacionDto
{
    public long IdArticulo { get; set; }
    public string? Nombre { get; set; }
    public string? Imagen { get; set; }
}

// ═══ CAE-FEX ═══

public class PrepararCaeFexRequestDto
{
    public short TipoComprobanteAfip { get; set; }
    public int Pv { get; set; }
}

public class PrepararCaeFexResponseDto
{
    public long NumeroComprobante { get; set; }
}

public class SolicitarCaeFexRequestDto
{
    /// <summary>
    /// Id sits apart from the grouped fields below. Most strings default to "" rather than null, so
    /// an unset field serializes as an empty string.
    /// </summary>
    public long Id { get; set; }

    // Identificación
    public short TipoComprobanteAfip { get; set; }
    public int Pv { get; set; }
    public long NumeroComprobante { get; set; }
    /// <summary>
    /// FechaCbte, like FechaPago, is a string, so its date format is whatever the caller writes; no
    /// DateTime conversion happens in this type.
    /// </summary>
    public string FechaCbte { get; set; } = "";

    // Cliente
    public string Cliente { get; set; } = "";
    public string DomicilioCliente { get; set; } = "";
    public string IdImpositivo { get; set; } = "";

    // Exportación
    public short TipoExpo { get; set; }
    public short PaisDestino { get; set; }
    /// <summary>
    /// CuitPaisCliente is a long here while PaisFexDto.CuitPais is a nullable string, so filling
    /// one from the other needs a parse.
    /// </summary>
    public long CuitPaisCliente { get; set; }

    // Moneda
    public string MonedaId { get; set; } = "";
    public decimal MonedaCotizacion { get; set; }
    /// <summary>
    /// CancelaMonedaExtranjera and PermisoExistente default to "N", so a request that never sets
    /// them sends "N" instead of an empty value.
    /// </summary>
    public string CancelaMonedaExtranjera { get; set; } = "N";

    // Permiso
    public string PermisoExistente { get; set; } = "N";
    public List<PermisoFexDto>? Permisos { get; set; }

    // Observaciones y pago
    public string? ObsComerciales { get; set; }
    public string FormaPago { get; set; } = "";
    public decimal ImpTotal { get; set; }
    public string? Obs { get; set; }

    // Incoterms
    public string Incoterms { get; set; } = "";
    /// <summary>
    /// IncotermsDs is optional while Incoterms defaults to "". IdiomaCbte, just below, defaults to
    /// 1. The lists after it other than Items are nullable, so omitted and empty are distinct.
    /// </summary>
    public string? IncotermsDs { get; set; }

    // Idioma AFIP
    public short IdiomaCbte { get; set; } = 1;

    // Fecha de pago
    public string? FechaPago { get; set; }

    // Comprobantes asociados
    public List<CmpAsocFexDto>? CmpsAsoc { get; set; }

    // Opcionales
    public List<OpcionalFexDto>? Opcionales { get; set; }

    // Actividades
    public List<long>? Actividades { get; set; }

    // Renglones
    public List<RenglonFexDto> Items { get; set; } = new();
}

public class RenglonFexDto
{
    public string ProCodigo { get; set; } = "";
    public string ProDs { get; set; } = "";
    public decimal ProQty { get; set; }
    public int ProUmed { get; set; }
    public decimal ProPrecioUni { get; set; }
    public decimal ProBonificacion { get; set; }
    public decimal ProTotalItem { get; set; }
}

public class PermisoFexDto
{
    public string IdPermiso { get; set; } = "";
    public int DstMerc { get; set; }
}

public class CmpAsocFexDto
{
    public short CbteTipo { get; set; }
    public int CbtePuntoVta { get; set; }
    public long CbteNro { get; set; }
    public long CbteCuit { get; set; }
}

public class OpcionalFexDto
{
    public string Id { get; set; } = "";
    public string Valor { get; set; } = "";
}

public class SolicitarCaeFexResponseDto
{
    /// <summary>
    /// Cae, FchVto and Reproceso default to "", so an unset field reads "" rather than null;
    /// MotivosObs alone is nullable.
    /// </summary>
    public string Cae { get; set; } = "";
    public string FchVto { get; set; } = "";
    public long CbteNro { get; set; }
    public string Reproceso { get; set; } = "";
    public long Cuit { get; set; }
    public string? MotivosObs { get; set; }
}

public class PuntoVentaFexDto
{
    public int Numero { get; set; }
    public bool Bloqueado { get; set; }
    public string? FechaBaja { get; set; }
    /// <summary>
    /// True only when Bloqueado is false and FechaBaja is null, empty or whitespace. For example,
    /// Bloqueado false with FechaBaja "  " gives true, while any non-blank FechaBaja gives false.
    /// Being get-only, System.Text.Json writes it out but skips it when reading.
    /// </summary>
    public bool Habilitado => !Bloqueado && string.IsNullOrWhiteSpace(FechaBaja);
}

public class CatalogoFexItemDto
{
    public short Id { get; set; }
    public string Descripcion { get; set; } = "";
    public string? VigenciaDesde { get; set; }
    public string? VigenciaHasta { get; set; }
    /// <summary>
    /// Vigente is its own stored flag, not computed from the VigenciaDesde and VigenciaHasta
    /// strings.
    /// </summary>
    public bool Vigente { get; set; }
}

public class CotizacionFexDto
{
    public decimal Cotizacion { get; set; }
    public string MonedaId { get; set; } = "";
    public string Fecha { get; set; } = "";
}

// ═══ DATOS LOCALES EXTENDIDOS CAE-FEX ═══

public class PaisFexDto
{
    public long Id { get; set; }
    public int CodigoAfip { get; set; }
    public string Nombre { get; set; } = "";
    public string? CuitPais { get; set; }
}

public class IncotermFexDto
{
    public long Id { get; set; }
    public string Codigo { get; set; } = "";
    public string Descripcion { get; set; } = "";
}

public class MonedaExportacionFexDto
{
    public long Id { get; set; }
    public string Sigla { get; set; } = "";
    public string Nombre { get; set; } = "";
    /// <summary>
    /// CodigoAfip is a string, the same type as MonedaId in the CAE request, while the save request
    /// refers to currency by the long IdMoneda.
    /// </summary>
    public string CodigoAfip { get; set; } = "";
}

public class TipoMovimientoFexDto
{
    public long Id { get; set; }
    public string Nombre { get; set; } = "";
    public short TipoComprobanteAfip { get; set; }
}

// ═══ PERSISTENCIA CAE-FEX ═══

public class GuardarMovimientoFexRequestDto
{
    public long IdTipoMovimiento { get; set; }
    public long? IdCliprov { get; set; }
    public long NumeroComprobante { get; set; }
    public int Pv { get; set; }
    /// <summary>
    /// Fecha is a DateTime here, unlike the string FechaCbte of SolicitarCaeFexRequestDto.
    /// </summary>
    public DateTime Fecha { get; set; }

    // CAE
    public string Cae { get; set; } = "";
    /// <summary>
    /// Cae and FchVto are plain strings defaulting to "", the same types in which
    /// SolicitarCaeFexResponseDto carries them.
    /// </summary>
    public string FchVto { get; set; } = "";

    // Expo
    public short TipoExpo { get; set; }
    public long? IdPaisDestino { get; set; }
    public long? IdIncoterm { get; set; }
    public string? IncotermsDs { get; set; }
    public short IdiomaAfip { get; set; }

    // Pago y moneda
    public string FormaPago { get; set; } = "";
    public long? IdMoneda { get; set; }
    public decimal MonedaCotizacion { get; set; }
    public string CancelaMonedaExtranjera { get; set; } = "N";

    public decimal Total { get; set; }
    public string? Observacion { get; set; }
    public string? ObsComerciales { get; set; }
    public string PermisoExistente { get; set; } = "N";
    public List<PermisoFexDto>? Permisos { get; set; }
    public List<RenglonGuardarFexDto> Items { get; set; } = new();
}

public class RenglonGuardarFexDto
{
    public string Descripcion { get; set; } = "";
    public decimal Cantidad { get; set; }
    public decimal PrecioUnitario { get; set; }
    public decimal TotalItem { get; set; }
}

public class GuardarMovimientoFexResponseDto
{
    public long IdMovimiento { get; set; }
}
