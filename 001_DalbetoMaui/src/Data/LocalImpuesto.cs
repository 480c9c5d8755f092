/*
 * Keeps taxes with a local auto-assigned Id kept apart from ServerId, so lookups by server ID must
 * use ServerId and not Id. Porcentaje and MinimoImponible are nullable, and CodAfip is a decimal
 * rather than a string.
 */
namespace Dalbeto.Maui.Data;

public class LocalImpuesto
{
    public long Id { get; set; }                   // local PK (auto)
    public long ServerId { get; set; }             // ID en servidor
    public string Nombre { get; set; } = "";
    public string? Tipo { get; set; }              // "cliente", "proveedor", "ambos"
    public decimal? Porcentaje { get; set; }
    public decimal? MinimoImponible { get; set; }
    public decimal? CodAfip { get; set; }
    public bool Activo { get; set; } = true;
    public long? IdProvincia { get; set; }
    public DateTime LastSyncAt { get; set; }
}
