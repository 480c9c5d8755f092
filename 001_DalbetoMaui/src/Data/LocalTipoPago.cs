/*
 * Keeps payment methods. IdMoneda and IdAccion are optional IDs with MonedaNombre and AccionNombre
 * beside them as plain strings, and Activo starts true.
 */
namespace Dalbeto.Maui.Data;

public class LocalTipoPago
{
    public long Id { get; set; }
    public string Descripcion { get; set; } = "";       // Campo nuevo "descripcion"
    public string? Imagen { get; set; }
    public long? IdMoneda { get; set; }
    public long? IdAccion { get; set; }
    public string? Tipo { get; set; }
    public string? MonedaNombre { get; set; }
    public string? AccionNombre { get; set; }
    public bool Activo { get; set; } = true;
    public DateTime LastSyncAt { get; set; }
}
