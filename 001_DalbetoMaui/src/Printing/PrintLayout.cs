namespace Dalbeto.Maui.Printing
{
    /// <summary>
    /// Paper layout for printing.
    /// </summary>
    public enum PrintLayout
    {
        A4,
        /// <summary>
        /// Thermal receipt printer paper widths; 58 mm is the narrower roll.
        /// </summary>
        Thermal80mm,
        Thermal58mm
    }
}
