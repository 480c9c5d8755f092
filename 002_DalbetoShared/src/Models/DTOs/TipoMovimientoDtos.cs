/*
 * Defines movement types in read, create and update shapes, plus a report grouping and a lighter
 * info record. The read DTO adds LegacyId, NombreReporte and the accounting-account name for
 * display, while create and update carry only the account id. TipoMovimientoUpdateDto repeats
 * every create field plus Id instead of deriving from TipoMovimientoCreateDto, so a field added to
 * one has to be copied to the other. No JsonPropertyName attributes appear here, so wire names
 * follow the serializer's configured naming policy.
 */
namespace Dalbeto.Shared.Models.DTOs;

public class TipoMovimientoDto
{
    public long Id { get; set; }
    public long? LegacyId { get; set; }
    public string? TipoMov { get; set; }
    public string? Modelo { get; set; }
    public string? Nombre { get; set; }
    public string? Tipo { get; set; }
    public string? TipoComprobante { get; set; }
    public string? LetraComprobante { get; set; }
    /// <summary>
    /// MueveCaja, MueveStock and Resta are nullable strings, not bools, so the type does not
    /// restrict which values they can hold.
    /// </summary>
    public string? MueveCaja { get; set; }
    public string? MueveStock { get; set; }
    public string? Resta { get; set; }
    public decimal? TipoComprobanteAfip { get; set; }
    public bool? Afip { get; set; }
    public int? TipoOperacionIva { get; set; }
    public int? ConceptoCompraIva { get; set; }
    public string? NombreReporte { get; set; }
    //Vista
    public long? IdCuentaContable { get; set; }
    public string? NombreCuentaContable { get; set; }
}

public class TipoMovimientoCreateDto
{
    public string? TipoMov { get; set; }
    public string? Modelo { get; set; }
    public string? Nombre { get; set; }
    public string? Tipo { get; set; }
    public string? TipoComprobante { get; set; }
    public string? LetraComprobante { get; set; }
    public string? MueveCaja { get; set; }
    public string? MueveStock { get; set; }
    public string? Resta { get; set; }
    public decimal? TipoComprobanteAfip { get; set; }
    public bool? Afip { get; set; }
    public int? TipoOperacionIva { get; set; }
    public int? ConceptoCompraIva { get; set; }
    public long? IdCuentaContable { get; set; }
}

public class TipoMovimientoUpdateDto
{
    public long Id { get; set; }
    public string? TipoMov { get; set; }
    public string? Modelo { get; set; }
    public string? Nombre { get; set; }
    public string? Tipo { get; set; }
    public string? TipoComprobante { get; set; }
    public string? LetraComprobante { get; set; }
    public string? MueveCaja { get; set; }
    public string? MueveStock { get; set; }
    public string? Resta { get; set; }
    public decimal? TipoComprobanteAfip { get; set; }
    public bool? Afip { get; set; }
    public int? TipoOperacionIva { get; set; }
    public int? ConceptoCompraIva { get; set; }
    public long? IdCuentaContable { get; set; }
}

public class ReporteMovimientoDto
{
    public long Id { get; set; }
    public string Nombre { get; set; }
    public string? Descripcion { get; set; }
    /// <summary>
    /// A single string, not a collection, so whatever set of types it lists travels as one text
    /// value.
    /// </summary>
    public string TiposMovimientos { get; set; }
}

public class TipoMovimientoInfoDto
{
    public long Id { get; set; }
    public string? Nombre { get; set; }
    public string? NombreReporte { get; set; }
    public bool TieneCAE { get; set; } // Indica si el modelo del tipo movimiento es "V" (Venta)
}
