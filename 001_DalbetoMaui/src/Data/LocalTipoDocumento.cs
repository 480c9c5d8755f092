/*
 * Keeps document types. LegacyId is nullable and separate from the local Id, and CodigoAfip is an
 * optional string.
 */
namespace Dalbeto.Maui.Data;

public class LocalTipoDocumento
{
    public long Id { get; set; }
    public long? LegacyId { get; set; }              // ID de la API (id_tipo_documento)
    public string Descripcion { get; set; } = "";
    public string? CodigoAfip { get; set; }
    public DateTime LastSyncAt { get; set; }
}
