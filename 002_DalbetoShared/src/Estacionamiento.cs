namespace Dalbeto.Shared;

/// <summary>
/// Parking charges, shared by the invoicing screen that bills a stay.
/// </summary>
public static class Estacionamiento
{
    /// <summary>Calcula el importe estacionado aplicando bandera según minutos transcurridos.</summary>
    public static decimal CalcularImporteEstacionamiento(decimal tarifaHora, int minutosTranscurridos, int minutosMinimo, int maxHoras, decimal? bajadaBandera = null)
    {
        // Amounts move in quarter-hour steps. With a rate of 1000, one quarter is 250.
        var cuarto = tarifaHora / 4m;
        var maxMinutos = maxHoras * 60;

        // Up to the minimum, the charge is the flag-drop amount when given, otherwise three
        // quarters of the hourly rate, which is 750 at a rate of 1000.
        if (minutosTranscurridos <= minutosMinimo)
            return bajadaBandera ?? (tarifaHora - cuarto);
        if (minutosTranscurridos <= 60)
            return tarifaHora;
        // At or past the cap, the charge is whole hours only, 1000 × maxHours. This check comes
        // after the first-hour test, so a cap of 0 or 1 hour never applies within the first 60
        // minutes.
        if (minutosTranscurridos >= maxMinutos)
            return tarifaHora * maxHoras;
        // Each started quarter after the first hour counts. At 100 minutes, 40 extra minutes round
        // up to 3 quarters, giving 1000 + 750 = 1750.
        var cuartosPasada = (int)Math.Ceiling((minutosTranscurridos - 60) / 15.0);
        return tarifaHora + cuartosPasada * cuarto;
    }
}
