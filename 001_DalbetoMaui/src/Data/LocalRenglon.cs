/*
 * Keeps a line of a movement, linked by MovimientoLocalId and, once it is known, by
 * MovimientoServerId. PendienteSync starts true on each new instance.
 */
namespace Dalbeto.Maui.Data;

public class LocalRenglon
{
    public long Id { get; set; }
    public long? ServerId { get; set; }
    public long MovimientoLocalId { get; set; }
    public long? MovimientoServerId { get; set; }
    public long ArticuloId { get; set; }
    /// <summary>
    /// ArticuloDescripcion is a required string kept on the line next to ArticuloId; Descripcion
    /// further down is a separate, nullable field.
    /// </summary>
    public string ArticuloDescripcion { get; set; } = "";
    /// <summary>
    /// Cantidad and PrecioUnitario are required decimals, while Neto, Descuento and PrecioDescuento
    /// are nullable.
    /// </summary>
    public decimal Cantidad { get; set; }
    public decimal PrecioUnitario { get; set; }
    public decimal? Neto { get; set; }
    public long? IvaId { get; set; }
    public long? DepositoId { get; set; }
    public long? OperadorId { get; set; }
    public long? MesaId { get; set; }
    public bool? Marcado { get; set; }
    public string? Imagen { get; set; }
    public decimal? Descuento { get; set; }
    public decimal? PrecioDescuento { get; set; }
    public long? IdEstacionamiento { get; set; }
    public decimal? Costo { get; set; }
    /// <summary>
    /// Line fields sent with the movement on upload (SyncPendingMovimientosAsync).
    /// </summary>
    public string? CodigoPresentacion { get; set; }
    public string? Descripcion { get; set; }
    /// <summary>
    /// CantidadPedida and CantidadOriginal are nullable beside the required Cantidad, so they may
    /// stay unset.
    /// </summary>
    public decimal? CantidadPedida { get; set; }
    public decimal? CantidadOriginal { get; set; }
    public long? IdPromoder { get; set; }
    public long? IdMotivoAnulacion { get; set; }
    public long? IdOperadorAnula { get; set; }
    public bool PendienteSync { get; set; } = true;
}
