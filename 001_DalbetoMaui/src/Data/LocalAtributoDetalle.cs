namespace Dalbeto.Maui.Data;

/// <summary>
/// Attribute value; Id reuses the server ID as the local key.
/// </summary>
public class LocalAtributoDetalle
{
    public long Id { get; set; }             // ID del servidor = PK local
    public long AtributoId { get; set; }     // FK → atributo_variacion.id
    public string Descripcion { get; set; } = "";
    public int Orden { get; set; }
    public DateTime LastSyncAt { get; set; }
}
