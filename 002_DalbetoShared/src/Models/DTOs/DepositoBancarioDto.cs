/*
 * Defines a bank deposit as it is read, with a formatted voucher label, and the smaller body that
 * creates one with only an account, an amount and a note.
 */
namespace Dalbeto.Shared.Models.DTOs
{
    public class DepositoBancarioDto
    {
        public long Id { get; set; }

        public DateTime? Fecha { get; set; }

        public long? IdCuentaBancaria { get; set; }

        public string? CuentaBancariaNombre { get; set; }

        public string? BancoNombre { get; set; }

        public decimal? Total { get; set; }

        public string? Observacion { get; set; }

        public string? Operador { get; set; }

        public long? Pv { get; set; }

        public long? Numero { get; set; }

        /// <summary>
        /// Pads Pv to 4 digits and Numero to 8: Pv 1 and Numero 123 give "DEP X 0001-00000123". A
        /// null part formats as empty text, so with both null the result is "DEP X -".
        /// </summary>
        public string Comprobante => $"DEP X {Pv:0000}-{Numero:00000000}";
    }

    public class DepositoBancarioCreateDto
    {
        public long IdCuentaBancaria { get; set; }

        public decimal Total { get; set; }

        public string? Observacion { get; set; }
    }
}
