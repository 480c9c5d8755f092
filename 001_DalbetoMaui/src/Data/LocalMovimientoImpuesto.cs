/*
 * Keeps a tax line of a movement. It is always linked by MovimientoLocalId and by
 * MovimientoServerId only when that is known, and PendienteSync starts true.
 */
namespace Dalbeto.Maui.Data;

public class LocalMovimientoImpuesto
{
    public long Id { get; set; }
    public long? ServerId { get; set; }
    public long MovimientoLocalId { get; set; }
    public long? MovimientoServerId { get; set; }
    public long? ImpuestoId { get; set; }
    public decimal? Neto { get; set; }
    public decimal Importe { get; set; }
    public bool PendienteSync { get; set; } = true;
}
