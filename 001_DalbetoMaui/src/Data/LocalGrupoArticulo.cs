/*
 * Keeps article groups. A null PadreId marks a group with no parent, and Orden is 0 unless set.
 */
namespace Dalbeto.Maui.Data;

public class LocalGrupoArticulo
{
    public long Id { get; set; }
    public string Descripcion { get; set; } = "";
    public long? PadreId { get; set; }
    public string? Imagen { get; set; }
    public int Orden { get; set; }
    public bool Internet { get; set; }
    public bool Activo { get; set; } = true;
    public DateTime LastSyncAt { get; set; }
}
