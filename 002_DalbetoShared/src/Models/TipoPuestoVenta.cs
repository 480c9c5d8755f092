namespace Dalbeto.Shared.Models
{
    /// <summary>
    /// Kind of a point of sale, as stored in the puesto's TipoPv.
    /// </summary>
    public enum TipoPuestoVenta : byte
    {
        Fiscal = 1,
    }
}
