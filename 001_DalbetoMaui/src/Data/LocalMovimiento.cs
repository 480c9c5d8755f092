/*
 * Keeps a movement header created on the device so it can be uploaded later. Id is the local key,
 * and ServerId is nullable so the row can exist before it has a server ID. PendienteSync starts
 * true on every new instance, and SyncError holds message text. Lines, payments and taxes refer
 * back to it through MovimientoLocalId.
 */
namespace Dalbeto.Maui.Data;

public class LocalMovimiento
{
    public long Id { get; set; }
    public long? ServerId { get; set; }
    public long CliprovId { get; set; }
    public long TipoMovimientoId { get; set; }
    public long? DepositoId { get; set; }
    public long? PuestoId { get; set; }
    public long? OperadorId { get; set; }
    public long? VendedorId { get; set; }
    public DateTime Fecha { get; set; }
    public long? Numero { get; set; }
    public long? PuntoVenta { get; set; }
    /// <summary>
    /// Subtotal, Iva and Total are required decimals that start at 0, while Neto, Exento and
    /// Impuestos are nullable and may stay unset.
    /// </summary>
    public decimal Subtotal { get; set; }
    public decimal Iva { get; set; }
    public decimal Total { get; set; }
    public string? Observaciones { get; set; }
    public string? Estado { get; set; }
    public DateTime CreatedAt { get; set; }
    public bool PendienteSync { get; set; } = true;
    public string? SyncError { get; set; }
    public string? TipoMov { get; set; }
    public string? TipoComprobante { get; set; }
    public string? LetraComprobante { get; set; }
    public string? ClienteNombre { get; set; }
    public string? OperadorNombre { get; set; }
    public decimal? Neto { get; set; }
    public decimal? Exento { get; set; }
    public decimal? Impuestos { get; set; }
    public string? NombreComprobante { get; set; }
    public string? Cae { get; set; }
    public DateTime? FechaVtoCae { get; set; }
    public bool? Baja { get; set; }
    public long? CajaId { get; set; }
    public DateTime LastSyncAt { get; set; }
    public decimal? DescuentoPorcentaje { get; set; }
    public decimal? DescuentoImporte { get; set; }
    public decimal? Costo { get; set; }
    /// <summary>
    /// Puntos is a plain int that starts at 0.
    /// </summary>
    public int Puntos { get; set; }
    public bool EnviarArticulosARetirar { get; set; }
    public bool EsTransporteLocal { get; set; }
}
