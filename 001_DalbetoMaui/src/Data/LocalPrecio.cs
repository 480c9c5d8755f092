/*
 * Keeps the price of an article in a given price list, with an optional MonedaId.
 */
namespace Dalbeto.Maui.Data;

public class LocalPrecio
{
    public long Id { get; set; } // auto incremental local
    public long ArticuloId { get; set; }
    public long ListaPrecioId { get; set; }
    public decimal Precio { get; set; }
    public long? MonedaId { get; set; }
    public DateTime LastSyncAt { get; set; }
}
