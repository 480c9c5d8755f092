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

    /// <summary>
    /// Body of PUT api/bancos/{id}: the bank's new name.
    /// </summary>
    public class BancoUpdateDto
    {
        public long Id { get; set; }
        public string Nombre { get; set; } = "";
    }

    /// <summary>
    /// Body of POST api/bancos: the name of the new bank.
    /// </summary>
    public class BancoCreateDto
    {
        public string Nombre { get; set; } = "";
    }
}
