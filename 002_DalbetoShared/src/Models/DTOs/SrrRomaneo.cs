/*
 * Both calculations convert to double, multiply, and round back to decimal away from zero. Both
 * return 0 as soon as any input is zero or negative. TieneMedida applies the same positivity check
 * to nullable values.
 */
namespace Dalbeto.Shared.Models.DTOs;

/// <summary>Volumen y pie tabla desde espesor × ancho en pulgadas y largo en metros.</summary>
public static class SrrRomaneo
{
    private const double PulgAMetro = 0.0254;
    private const double MetroAPie = 3.2808398950131235; // 1 m = 3.28084... ft

    /// <summary>
    /// Converts each inch dimension to metres and multiplies them. Example: 1" × 6" × 3 m × 10
    /// pieces gives 0.0254 × 0.1524 × 3 × 10 = 0.1161288, which rounds to 0.1161.
    /// </summary>
    public static decimal VolumenM3(decimal espesorPulg, decimal anchoPulg, decimal largoM, decimal cantidad, int decimales = 4)
    {
        if (espesorPulg <= 0 || anchoPulg <= 0 || largoM <= 0 || cantidad <= 0) return 0;
        var m3 = (double)espesorPulg * PulgAMetro * (double)anchoPulg * PulgAMetro * (double)largoM * (double)cantidad;
        // Any decimales outside 0..8 falls back to 4.
        var dec = decimales is >= 0 and <= 8 ? decimales : 4;
        return Math.Round((decimal)m3, dec, MidpointRounding.AwayFromZero);
    }

    /// <summary>Pie tabla estándar: (espesor” × ancho” × largo ft) / 12 × cantidad.</summary>
    public static decimal PieTabla(decimal espesorPulg, decimal anchoPulg, decimal largoM, decimal cantidad)
    {
        // Example with the same 1" × 6" × 3 m × 10 pieces: 3 m is 9.84252 ft, 1 × 6 × 9.84252 / 12
        // × 10 = 49.2126, which rounds to 49.21.
        if (espesorPulg <= 0 || anchoPulg <= 0 || largoM <= 0 || cantidad <= 0) return 0;
        var largoFt = (double)largoM * MetroAPie;
        var pnl = (double)espesorPulg * (double)anchoPulg * largoFt / 12.0 * (double)cantidad;
        return Math.Round((decimal)pnl, 2, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// The comparisons are lifted nullable comparisons, so a null in any argument gives false.
    /// </summary>
    public static bool TieneMedida(decimal? espesorPulg, decimal? anchoPulg, decimal? largoM)
        => espesorPulg > 0 && anchoPulg > 0 && largoM > 0;
}
