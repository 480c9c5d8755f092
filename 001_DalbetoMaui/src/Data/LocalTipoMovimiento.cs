/*
 * Keeps movement types with a local Id and a nullable LegacyId. MueveCaja, MueveStock and Resta
 * are strings rather than bools, so this type does not limit their values to true or false.
 */
namespace Dalbeto.Maui.Data;

public class LocalTipoMovimiento
{
    public long Id { get; set; }
    public string Descripcion { get; set; } = "";
    public long? LegacyId { get; set; }                 // ID original en API legacy

    // Campos nuevos de API
    public string? TipoMov { get; set; }
    public string? Modelo { get; set; }
    public string? Tipo { get; set; }
    public string? TipoComprobante { get; set; }          // nombre description
    public string? LetraComprobante { get; set; }         // letra description
    public string? MueveCaja { get; set; }
    public string? MueveStock { get; set; }
    public string? Resta { get; set; }
    public decimal? TipoComprobanteAfip { get; set; }
    /// <summary>
    /// Afip is a required bool that starts false, while TipoComprobanteAfip is a nullable decimal
    /// and Activo starts true.
    /// </summary>
    public bool Afip { get; set; }
    public int? TipoOperacionIva { get; set; }
    public int? ConceptoCompraIva { get; set; }
    public bool Activo { get; set; } = true;
    public DateTime LastSyncAt { get; set; }
}
