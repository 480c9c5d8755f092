/*
 * Log volume in m³ from length in metres and diameter in centimetres, rounded away from zero, with
 * a total that scales the unit volume by the piece count.
 */
namespace Dalbeto.Shared.Models.DTOs;

/// <summary>Cálculo de m³ por rollizo.</summary>
public static class SrrVolumen
{
    public static decimal Unitario(string formula, decimal largoM, decimal diametroCm, int decimales = 4)
    {
        if (largoM <= 0 || diametroCm <= 0) return 0;
        double m3;
        // The comparison is exact and case-sensitive, so "jas", null or the default "CILINDRO" all
        // fall through to the cylinder formula. Example: with d = 30 and L = 4, JAS gives 900 × 4
        // / 10000 = 0.36.
        if (formula == "JAS")
            m3 = (double)diametroCm * (double)diametroCm * (double)largoM / 10000.0;
        else
        {
            // Dividing the diameter in cm by 200 gives the radius in metres. With d = 30 and L =
            // 4, r = 0.15 and π × 0.0225 × 4 = 0.2827.
            var rMetros = (double)diametroCm / 200.0;
            m3 = Math.PI * Math.Pow(rMetros, 2) * (double)largoM;
        }
        var dec = decimales is >= 0 and <= 8 ? decimales : 4;
        return Math.Round((decimal)m3, dec, MidpointRounding.AwayFromZero);
    }

    public static decimal Total(string formula, decimal largoM, decimal diametroCm, decimal cantidad, int decimales = 4)
    {
        // The unit volume is rounded before it is multiplied, so a total of 10 pieces at 0.2827 is
        // 2.827 and is not rounded again.
        return Unitario(formula, largoM, diametroCm, decimales) * cantidad;
    }
}
