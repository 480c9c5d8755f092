namespace Dalbeto.Maui.Data;

/// <summary>
/// Exchange rate between two currencies; MonedaSecundariaId is optional.
/// </summary>
public class LocalCotizacion
{
    public long Id { get; set; }                     // ID de la API
    public long MonedaId { get; set; }               // Moneda principal
    public long? MonedaSecundariaId { get; set; }     // Moneda secundaria
    public decimal Valor { get; set; }                // Valor de la cotización
    /// <summary>
    /// Tells whether Valor multiplies or divides the amount when converting.
    /// </summary>
    public string? Tipo { get; set; }                // "multiplica" o "divide"
    public string? MonedaNombre { get; set; }         // Denormalizado para display
    public DateTime Fecha { get; set; }
    public DateTime LastSyncAt { get; set; }
}
