namespace Dalbeto.Shared.Models.DTOs
{
    /// <summary>
    /// Result of closing a register; the closed one and the newly opened one are returned together.
    /// </summary>
    public class CajaCierreResultDto
    {
        public long CajaCerradaId { get; set; }
        public long NuevaCajaId { get; set; }
        /// <summary>
        /// Nullable: a numbered value may be absent for the new register.
        /// </summary>
        public decimal? NuevaCajaNumero { get; set; }
        public bool Transporte { get; set; }
    }

    /// <summary>
    /// Counts from a renumbering pass: how many registers were seen and how many got a new number.
    /// </summary>
    public class CajaRenumerarResultDto
    {
        public int Total { get; set; }
        public int Renumeradas { get; set; }
    }

    public class CajaConfigDto
    {
        public long IdCaja { get; set; }
        public decimal NumeroCaja { get; set; }
        public long AgrupadorCaja { get; set; }
        public decimal PuestoVenta { get; set; }
    }
}
