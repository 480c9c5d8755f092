namespace Dalbeto.Shared
{
    /// <summary>
    /// Percentage discounts on a line or a whole document.
    /// </summary>
    public static class Descuentos
    {
        /// <summary>True when a percentage is given and is above zero.</summary>
        public static bool EsAplicable(decimal? porcentaje) => porcentaje is > 0m;

        /// <summary>
        /// Multiplier that applies the percentage: 1 − pct/100, e.g. 10 gives 0.9. A percentage
        /// that does not apply gives 1.
        /// </summary>
        public static decimal Factor(decimal porcentaje) => EsAplicable(porcentaje) ? 1m - porcentaje / 100m : 1m;
    }
}
