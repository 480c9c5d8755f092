namespace Dalbeto.Maui.Data;

/// <summary>
/// Local key is autoincremented; match the API record through LegacyId, not Id.
/// </summary>
public class LocalProvincia
{
    public long Id { get; set; }                      // PK local autoincrement (named 'Id' for path-based queries)
    public long? LegacyId { get; set; }              // ID de la API (id_provincia en nube)
    public string Descripcion { get; set; } = "";
    public long? Numero { get; set; }
    public string? CodigoAfip { get; set; }
    public DateTime LastSyncAt { get; set; }
}
