/*
 * Keeps a parking entry by plate. Fecha and Baja are nullable, so an entry can exist with no date,
 * and with its cancellation state unknown rather than false.
 */
namespace Dalbeto.Maui.Data;

public class LocalEstacionamiento
{
    public long Id { get; set; }                     // PK local autoincrement
    public long ServerId { get; set; }               // ID en servidor
    public DateTime? Fecha { get; set; }
    public string? Patente { get; set; }
    public long? IdArticuloVariacion { get; set; }   // detalle atributo (catalogo)
    public string? TipoVehiculo { get; set; }
    public bool? Baja { get; set; }
    public DateTime LastSyncAt { get; set; }
}
