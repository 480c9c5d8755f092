/*
 * Defines the data shapes exchanged as JSON for cárnico and harinero remitos, for a retrieved
 * voucher and for ledger reports; none of the types holds behavior. Each remito kind has a full
 * response shape, a create request, a small authorize body and an annul body, and the cárnico side
 * also has a list summary. The response and create types of each kind use the same line-item type
 * in their mercaderias lists. Each JsonPropertyName attribute fixes the camelCase wire name, so C#
 * properties can be renamed without changing the JSON, while editing an attribute string changes
 * the contract for every client.
 */
using System.Text.Json.Serialization;

namespace Dalbeto.Shared.Models.DTOs;

// ═══════════════════════════════════════════════
// REMITO CÁRNICO
// ═══════════════════════════════════════════════

/// <summary>
/// DTO de respuesta para un Remito Cárnico.
/// </summary>
public class RemitoCarnicoDto
{
    /// <summary>
    /// Full remito as returned. Fields such as Id, IdEmpresa, Estado, Errores, FechaCreacion and
    /// Estados appear here but not in RemitoCarnicoCreateDto, so they cannot be supplied on
    /// creation through that type.
    /// </summary>
    [JsonPropertyName("id")]
    public long Id { get; set; }

    [JsonPropertyName("idEmpresa")]
    public long IdEmpresa { get; set; }

    [JsonPropertyName("idPuesto")]
    public int? IdPuesto { get; set; }

    [JsonPropertyName("tipoComprobante")]
    public int TipoComprobante { get; set; }

    /// <summary>
    /// The = null! only silences the nullable warning; the property starts as null and stays null
    /// if the JSON omits tipoMovimiento, so readers should not assume a value.
    /// </summary>
    [JsonPropertyName("tipoMovimiento")]
    public string TipoMovimiento { get; set; } = null!;

    [JsonPropertyName("puntoVenta")]
    public int PuntoVenta { get; set; }

    [JsonPropertyName("nroRemito")]
    public long? NroRemito { get; set; }

    [JsonPropertyName("codRemitoAfip")]
    public long? CodRemitoAfip { get; set; }

    [JsonPropertyName("codAutorizacion")]
    public long? CodAutorizacion { get; set; }

    [JsonPropertyName("estado")]
    public string Estado { get; set; } = null!;

    /// <summary>
    /// As a non-nullable DateTime, an absent fechaEmision deserializes to DateTime.MinValue rather
    /// than null, unlike FechaInicioViaje below.
    /// </summary>
    [JsonPropertyName("fechaEmision")]
    public DateTime FechaEmision { get; set; }

    [JsonPropertyName("fechaInicioViaje")]
    public DateTime? FechaInicioViaje { get; set; }

    [JsonPropertyName("categoriaEmisor")]
    public short? CategoriaEmisor { get; set; }

    [JsonPropertyName("cuitTitularMercaderia")]
    public long? CuitTitularMercaderia { get; set; }

    [JsonPropertyName("razonSocialTitular")]
    public string? RazonSocialTitular { get; set; }

    [JsonPropertyName("cuitDepositario")]
    public long? CuitDepositario { get; set; }

    [JsonPropertyName("tipoReceptor")]
    public string? TipoReceptor { get; set; }

    [JsonPropertyName("categoriaReceptor")]
    public short? CategoriaReceptor { get; set; }

    [JsonPropertyName("cuitReceptor")]
    public long? CuitReceptor { get; set; }

    [JsonPropertyName("razonSocialReceptor")]
    public string? RazonSocialReceptor { get; set; }

    [JsonPropertyName("codDomOrigen")]
    public int? CodDomOrigen { get; set; }

    [JsonPropertyName("codDomDestino")]
    public int? CodDomDestino { get; set; }

    [JsonPropertyName("cuitTransportista")]
    public long? CuitTransportista { get; set; }

    [JsonPropertyName("razonSocialTransportista")]
    public string? RazonSocialTransportista { get; set; }

    [JsonPropertyName("cuitConductor")]
    public long? CuitConductor { get; set; }

    [JsonPropertyName("patente")]
    public string? Patente { get; set; }

    [JsonPropertyName("patenteAcoplado")]
    public string? PatenteAcoplado { get; set; }

    [JsonPropertyName("distanciaKm")]
    public decimal? DistanciaKm { get; set; }

    [JsonPropertyName("observaciones")]
    public string? Observaciones { get; set; }

    [JsonPropertyName("errores")]
    public string? Errores { get; set; }

    [JsonPropertyName("idMovimiento")]
    public long? IdMovimiento { get; set; }

    [JsonPropertyName("fechaCreacion")]
    public DateTime? FechaCreacion { get; set; }

    /// <summary>
    /// Initialising to an empty list means a payload without mercaderias yields an empty list, not
    /// null; an explicit JSON null still replaces it with null.
    /// </summary>
    [JsonPropertyName("mercaderias")]
    public List<RemitoCarnicoMercaderiaDto> Mercaderias { get; set; } = [];

    [JsonPropertyName("estados")]
    public List<RemitoCarnicoEstadoDto> Estados { get; set; } = [];
}

/// <summary>
/// Create request for a cárnico remito. It has no id, estado, nroRemito or codRemitoAfip, which
/// appear only in the response, and with default serializer options those keys in an incoming
/// payload are ignored.
/// </summary>
public class RemitoCarnicoCreateDto
{
    [JsonPropertyName("tipoComprobante")]
    public int TipoComprobante { get; set; }

    /// <summary>
    /// The initializer is kept whenever the JSON has no tipoMovimiento, so a request that leaves it
    /// out carries "ENV"; a supplied value overrides it.
    /// </summary>
    [JsonPropertyName("tipoMovimiento")]
    public string TipoMovimiento { get; set; } = "ENV";

    [JsonPropertyName("puntoVenta")]
    public int PuntoVenta { get; set; }

    [JsonPropertyName("fechaEmision")]
    public DateTime FechaEmision { get; set; }

    [JsonPropertyName("fechaInicioViaje")]
    public DateTime? FechaInicioViaje { get; set; }

    [JsonPropertyName("categoriaEmisor")]
    public short? CategoriaEmisor { get; set; }

    [JsonPropertyName("cuitTitularMercaderia")]
    public long? CuitTitularMercaderia { get; set; }

    [JsonPropertyName("razonSocialTitular")]
    public string? RazonSocialTitular { get; set; }

    [JsonPropertyName("cuitDepositario")]
    public long? CuitDepositario { get; set; }

    [JsonPropertyName("tipoReceptor")]
    public string? TipoReceptor { get; set; }

    [JsonPropertyName("categoriaReceptor")]
    public short? CategoriaReceptor { get; set; }

    [JsonPropertyName("cuitReceptor")]
    public long? CuitReceptor { get; set; }

    [JsonPropertyName("razonSocialReceptor")]
    public string? RazonSocialReceptor { get; set; }

    [JsonPropertyName("codDomOrigen")]
    public int? CodDomOrigen { get; set; }

    [JsonPropertyName("codDomDestino")]
    public int? CodDomDestino { get; set; }

    [JsonPropertyName("cuitTransportista")]
    public long? CuitTransportista { get; set; }

    [JsonPropertyName("razonSocialTransportista")]
    public string? RazonSocialTransportista { get; set; }

    [JsonPropertyName("cuitConductor")]
    public long? CuitConductor { get; set; }

    [JsonPropertyName("patente")]
    public string? Patente { get; set; }

    [JsonPropertyName("patenteAcoplado")]
    public string? PatenteAcoplado { get; set; }

    [JsonPropertyName("distanciaKm")]
    public decimal? DistanciaKm { get; set; }

    [JsonPropertyName("idMovimiento")]
    public long? IdMovimiento { get; set; }

    /// <summary>
    /// Same item type as RemitoCarnicoDto.Mercaderias, so items sent on creation and items returned
    /// later share one shape.
    /// </summary>
    [JsonPropertyName("mercaderias")]
    public List<RemitoCarnicoMercaderiaDto> Mercaderias { get; set; } = [];
}

/// <summary>
/// Body for an authorize request. Estado defaults to "A" when the JSON leaves it out, so an empty
/// object {} still carries "A".
/// </summary>
public class AutorizarRemitoCarnicoDto
{
    [JsonPropertyName("estado")]
    public string Estado { get; set; } = "A";
}

/// <summary>
/// Body for annulling. Observacion is nullable, so an empty body is valid at this level.
/// </summary>
public class AnularRemitoCarnicoDto
{
    [JsonPropertyName("observacion")]
    public string? Observacion { get; set; }
}

/// <summary>
/// Resumen de Remito Cárnico para listas.
/// </summary>
public class RemitoCarnicoListDto
{
    /// <summary>
    /// Reduced projection of RemitoCarnicoDto for list views, with no mercaderias, estados,
    /// transport or domicile fields, so each list row stays flat.
    /// </summary>
    [JsonPropertyName("id")]
    public long Id { get; set; }

    [JsonPropertyName("tipoComprobante")]
    public int TipoComprobante { get; set; }

    [JsonPropertyName("tipoMovimiento")]
    public string TipoMovimiento { get; set; } = null!;

    [JsonPropertyName("nroRemito")]
    public long? NroRemito { get; set; }

    [JsonPropertyName("puntoVenta")]
    public int PuntoVenta { get; set; }

    [JsonPropertyName("codRemitoAfip")]
    public long? CodRemitoAfip { get; set; }

    [JsonPropertyName("codAutorizacion")]
    public long? CodAutorizacion { get; set; }

    [JsonPropertyName("estado")]
    public string Estado { get; set; } = null!;

    [JsonPropertyName("fechaEmision")]
    public DateTime FechaEmision { get; set; }

    [JsonPropertyName("razonSocialReceptor")]
    public string? RazonSocialReceptor { get; set; }

    [JsonPropertyName("cuitReceptor")]
    public long? CuitReceptor { get; set; }

    [JsonPropertyName("patente")]
    public string? Patente { get; set; }
}

// ═══════════════════════════════════════════════
// REMITO HARINERO
// ═══════════════════════════════════════════════

/// <summary>
/// DTO de respuesta para un Remito Harinero.
/// </summary>
public class RemitoHarineroDto
{
    [JsonPropertyName("id")]
    public long Id { get; set; }

    [JsonPropertyName("idEmpresa")]
    public long IdEmpresa { get; set; }

    [JsonPropertyName("idPuesto")]
    public int? IdPuesto { get; set; }

    /// <summary>
    /// CodRemito is a non-nullable int, while NroRemito and CodRemitoAfip stay nullable; an omitted
    /// codRemito arrives as 0.
    /// </summary>
    [JsonPropertyName("codRemito")]
    public int CodRemito { get; set; }

    [JsonPropertyName("nroRemito")]
    public long? NroRemito { get; set; }

    [JsonPropertyName("puntoVenta")]
    public int PuntoVenta { get; set; }

    [JsonPropertyName("codRemitoAfip")]
    public long? CodRemitoAfip { get; set; }

    [JsonPropertyName("ctg")]
    public long? Ctg { get; set; }

    [JsonPropertyName("estado")]
    public string Estado { get; set; } = null!;

    [JsonPropertyName("fechaEmision")]
    public DateTime FechaEmision { get; set; }

    [JsonPropertyName("fechaSalida")]
    public DateTime? FechaSalida { get; set; }

    [JsonPropertyName("fechaLlegada")]
    public DateTime? FechaLlegada { get; set; }

    /// <summary>
    /// These two CUITs are non-nullable, so a missing cuitRemitente or cuitDestinatario becomes 0
    /// instead of null, and this type alone cannot tell a zero apart from an omitted field.
    /// </summary>
    [JsonPropertyName("cuitRemitente")]
    public long CuitRemitente { get; set; }

    [JsonPropertyName("razonSocialRemitente")]
    public string? RazonSocialRemitente { get; set; }

    [JsonPropertyName("codDomicilioRemitente")]
    public int? CodDomicilioRemitente { get; set; }

    [JsonPropertyName("cuitDestinatario")]
    public long CuitDestinatario { get; set; }

    [JsonPropertyName("razonSocialDestinatario")]
    public string? RazonSocialDestinatario { get; set; }

    [JsonPropertyName("domicilioDestinatario")]
    public string? DomicilioDestinatario { get; set; }

    [JsonPropertyName("provinciaDestinatario")]
    public int? ProvinciaDestinatario { get; set; }

    [JsonPropertyName("localidadDestinatario")]
    public int? LocalidadDestinatario { get; set; }

    [JsonPropertyName("codDomicilioDestinatario")]
    public int? CodDomicilioDestinatario { get; set; }

    [JsonPropertyName("cuitTransportista")]
    public long? CuitTransportista { get; set; }

    [JsonPropertyName("razonSocialTransportista")]
    public string? RazonSocialTransportista { get; set; }

    [JsonPropertyName("patente")]
    public string? Patente { get; set; }

    /// <summary>
    /// The three weights are independent nullable fields. Nothing here derives PesoNeto from
    /// PesoBruto minus PesoTara, so a payload with bruto 30000 and tara 12000 but no neto keeps
    /// PesoNeto null rather than 18000.
    /// </summary>
    [JsonPropertyName("pesoBruto")]
    public decimal? PesoBruto { get; set; }

    [JsonPropertyName("pesoTara")]
    public decimal? PesoTara { get; set; }

    [JsonPropertyName("pesoNeto")]
    public decimal? PesoNeto { get; set; }

    [JsonPropertyName("observaciones")]
    public string? Observaciones { get; set; }

    [JsonPropertyName("errores")]
    public string? Errores { get; set; }

    [JsonPropertyName("idMovimiento")]
    public long? IdMovimiento { get; set; }

    [JsonPropertyName("fechaCreacion")]
    public DateTime? FechaCreacion { get; set; }

    [JsonPropertyName("mercaderias")]
    public List<RemitoHarineroMercaderiaDto> Mercaderias { get; set; } = [];

    [JsonPropertyName("estados")]
    public List<RemitoHarineroEstadoDto> Estados { get; set; } = [];
}

/// <summary>
/// Create request for a harinero remito. Unlike the cárnico request it has no tipoMovimiento
/// default, and fechaLlegada, ctg and estado appear only in the response.
/// </summary>
public class RemitoHarineroCreateDto
{
    [JsonPropertyName("codRemito")]
    public int CodRemito { get; set; }

    [JsonPropertyName("puntoVenta")]
    public int PuntoVenta { get; set; }

    [JsonPropertyName("fechaEmision")]
    public DateTime FechaEmision { get; set; }

    [JsonPropertyName("fechaSalida")]
    public DateTime? FechaSalida { get; set; }

    [JsonPropertyName("cuitRemitente")]
    public long CuitRemitente { get; set; }

    [JsonPropertyName("razonSocialRemitente")]
    public string? RazonSocialRemitente { get; set; }

    [JsonPropertyName("codDomicilioRemitente")]
    public int? CodDomicilioRemitente { get; set; }

    [JsonPropertyName("cuitDestinatario")]
    public long CuitDestinatario { get; set; }

    [JsonPropertyName("razonSocialDestinatario")]
    public string? RazonSocialDestinatario { get; set; }

    [JsonPropertyName("domicilioDestinatario")]
    public string? DomicilioDestinatario { get; set; }

    [JsonPropertyName("provinciaDestinatario")]
    public int? ProvinciaDestinatario { get; set; }

    [JsonPropertyName("localidadDestinatario")]
    public int? LocalidadDestinatario { get; set; }

    [JsonPropertyName("codDomicilioDestinatario")]
    public int? CodDomicilioDestinatario { get; set; }

    [JsonPropertyName("cuitTransportista")]
    public long? CuitTransportista { get; set; }

    [JsonPropertyName("razonSocialTransportista")]
    public string? RazonSocialTransportista { get; set; }

    [JsonPropertyName("patente")]
    public string? Patente { get; set; }

    [JsonPropertyName("pesoBruto")]
    public decimal? PesoBruto { get; set; }

    [JsonPropertyName("pesoTara")]
    public decimal? PesoTara { get; set; }

    /// <summary>
    /// Stored as sent, with the same independence from bruto and tara as in RemitoHarineroDto.
    /// </summary>
    [JsonPropertyName("pesoNeto")]
    public decimal? PesoNeto { get; set; }

    [JsonPropertyName("idMovimiento")]
    public long? IdMovimiento { get; set; }

    [JsonPropertyName("mercaderias")]
    public List<RemitoHarineroMercaderiaDto> Mercaderias { get; set; } = [];
}

/// <summary>
/// Same shape and "A" default as AutorizarRemitoCarnicoDto, kept as a separate type for the
/// harinero side, so changing one does not change the other.
/// </summary>
public class AutorizarRemitoDto
{
    [JsonPropertyName("estado")]
    public string Estado { get; set; } = "A";
}

/// <summary>
/// Mirrors AnularRemitoCarnicoDto; a null Observacion is allowed.
/// </summary>
public class AnularRemitoDto
{
    [JsonPropertyName("observacion")]
    public string? Observacion { get; set; }
}

// ═══════════════════════════════════════════════
// TRAER COMPROBANTE
// ═══════════════════════════════════════════════

public class TraerComprobanteResultDto
{
    /// <summary>
    /// This class has no JsonPropertyName attributes, so its JSON names come from the property
    /// names together with whatever naming policy the serializer options apply.
    /// </summary>
    public long IdMovimiento { get; set; }
    public string? Tipo { get; set; }
    public string? Letra { get; set; }
    public long Pv { get; set; }
    public long Numero { get; set; }
    /// <summary>
    /// PorcentajeDescuento and ImporteDescuento are separate stored values; neither is computed
    /// from the other or from Renglones here.
    /// </summary>
    public decimal PorcentajeDescuento { get; set; }
    public decimal ImporteDescuento { get; set; }
    /// <summary>
    /// Starts empty, so a result with no lines serializes as an empty array rather than null.
    /// </summary>
    public List<RenglonTraerDto> Renglones { get; set; } = [];
}

// ═══════════════════════════════════════════════
// LIBRO DIARIO / MAYOR
// ═══════════════════════════════════════════════

/// <summary>Fila del Libro Diario.</summary>
public class LibroDiarioLineDto
{
    [JsonPropertyName("fecha")]
    public DateTime Fecha { get; set; }

    [JsonPropertyName("numeroAsiento")]
    public long NumeroAsiento { get; set; }

    [JsonPropertyName("descripcionAsiento")]
    public string? DescripcionAsiento { get; set; }

    /// <summary>
    /// Declared non-null but initialised with null!, so a row built without setting CodigoCuenta or
    /// NombreCuenta serializes with null for them.
    /// </summary>
    [JsonPropertyName("codigoCuenta")]
    public string CodigoCuenta { get; set; } = null!;

    [JsonPropertyName("nombreCuenta")]
    public string NombreCuenta { get; set; } = null!;

    [JsonPropertyName("descripcion")]
    public string? Descripcion { get; set; }

    /// <summary>
    /// Debe and Haber are both non-nullable, so a row with only one side filled carries 0 on the
    /// other rather than a missing value.
    /// </summary>
    [JsonPropertyName("debe")]
    public decimal Debe { get; set; }

    [JsonPropertyName("haber")]
    public decimal Haber { get; set; }
}

/// <summary>Agrupación por cuenta para el Libro Mayor.</summary>
public class LibroMayorCuentaDto
{
    [JsonPropertyName("idCuenta")]
    public long IdCuenta { get; set; }

    [JsonPropertyName("codigoCuenta")]
    public string CodigoCuenta { get; set; } = null!;

    [JsonPropertyName("nombreCuenta")]
    public string NombreCuenta { get; set; } = null!;

    /// <summary>
    /// SaldoAnterior and SaldoFinal are stored, not computed. Nothing in this class checks that
    /// SaldoFinal matches SaldoAnterior plus the effect of Movimientos, so whatever fills it must
    /// keep them consistent.
    /// </summary>
    [JsonPropertyName("saldoAnterior")]
    public decimal SaldoAnterior { get; set; }

    /// <summary>
    /// Starts as an empty list, so an account with no movements in the period still serializes
    /// movimientos as an empty array.
    /// </summary>
    [JsonPropertyName("movimientos")]
    public List<LibroMayorLineDto> Movimientos { get; set; } = [];

    [JsonPropertyName("saldoFinal")]
    public decimal SaldoFinal { get; set; }
}
