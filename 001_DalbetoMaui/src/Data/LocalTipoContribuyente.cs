namespace Dalbeto.Maui.Data;

/// <summary>
/// Taxpayer category; LegacyId holds the API ID and Id is the local key.
/// </summary>
public class LocalTipoContribuyente
{
    public long Id { get; set; }
    public long? LegacyId { get; set; }              // ID de la API (id_tipo_contribuyente)
    public string Descripcion { get; set; } = "";
    public string? Tipo { get; set; }                // "Responsable Inscripto", etc.
    public string? CodigoAfip { get; set; }          // "IVA Responsable Inscripto", etc.
    public DateTime LastSyncAt { get; set; }
}
