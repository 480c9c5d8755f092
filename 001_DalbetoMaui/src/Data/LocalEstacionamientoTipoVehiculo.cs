namespace Dalbeto.Maui.Data;

/// <summary>
/// Vehicle type; both Id and ServerId are kept.
/// </summary>
public class LocalEstacionamientoTipoVehiculo
{
    public long Id { get; set; }                     // ID de la API
    public long ServerId { get; set; }               // ID en servidor
    public string? Nombre { get; set; }
    public DateTime LastSyncAt { get; set; }
}
