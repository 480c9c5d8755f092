/*
 * Keeps a parking rate per article: a starting price and MinutosMinimo, which is 15 unless set.
 */
namespace Dalbeto.Maui.Data;

public class LocalEstacionamientoTarifa
{
    public long Id { get; set; }                     // PK local autoincrement
    public long IdArticulo { get; set; }
    public decimal PrecioBajadaBandera { get; set; }
    public int MinutosMinimo { get; set; } = 15;
    public DateTime LastSyncAt { get; set; }
}
