/*
 * Keeps a payment line of a movement. Importe is required, Cotizacion and ImporteOriginal are
 * nullable and may stay unset, and PendienteSync starts true on each new instance.
 */
namespace Dalbeto.Maui.Data;

public class LocalPagoMovimiento
{
    public long Id { get; set; }
    public long? ServerId { get; set; }
    public long MovimientoLocalId { get; set; }
    public long? MovimientoServerId { get; set; }
    public long? MedioPagoId { get; set; }
    public decimal Importe { get; set; }
    public decimal? Cotizacion { get; set; }
    public decimal? ImporteOriginal { get; set; }
    public string? TipoPagoNombre { get; set; }
    public bool PendienteSync { get; set; } = true;
}
