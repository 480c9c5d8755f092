/*
 * Shape cheque data in five types. ChequeDto is for listing and ChequeCreateDto is for registering
 * a cheque. ChequePageDataDto bundles the initial lists and totals. ChequeTerceroDto joins a
 * third-party cheque with the payment it is linked to, and AsignarChequesDto names the cheques to
 * attach to one payment.
 */
using System.Collections.Generic;

namespace Dalbeto.Shared.Models.DTOs
{
    public class ChequeDto
    {
        public long Id { get; set; }
        public System.DateTime? Fecha { get; set; }
        public System.DateTime? FechaCobro { get; set; }
        public string? NroCheque { get; set; }
        public long? IdBanco { get; set; }
        public string? NombreBanco { get; set; }
        public string? NombreCuentaBancaria { get; set; }
        public decimal? Importe { get; set; }
    }

    public class ChequeCreateDto
    {
        public long IdCuentaBancaria { get; set; }
        public long? IdBanco { get; set; }
        public string? NroCheque { get; set; }
        public string? NroCuenta { get; set; }
        /// <summary>
        /// Unlike the nullable dates in ChequeDto, these are value types, so a request that leaves
        /// them out gets default(DateTime), not null.
        /// </summary>
        public System.DateTime Fecha { get; set; }
        public System.DateTime FechaCobro { get; set; }
        public decimal Importe { get; set; }
        /// <summary>
        /// Optional link to a payment; Propio defaults to false when absent.
        /// </summary>
        public long? IdPago { get; set; }
        public bool Propio { get; set; }
    }

    /// <summary>Datos iniciales de la pantalla.</summary>
    public class ChequePageDataDto
    {
        /// <summary>
        /// All three lists start empty, so a page with no cheques still serializes empty arrays
        /// rather than null.
        /// </summary>
        public List<ChequeDto> Cheques { get; set; } = new();
        public List<CuentaBancariaDto> CuentasBancarias { get; set; } = new();
        public List<BancoDto> Bancos { get; set; } = new();
        public decimal TotalAPagar { get; set; }
        public decimal TotalCheques { get; set; }
    }

    /// <summary>Cheque de terceros con detalle de su pago relacionado.</summary>
    public class ChequeTerceroDto
    {
        public long Id { get; set; }
        public System.DateTime? Fecha { get; set; }
        public System.DateTime? FechaCobro { get; set; }
        public string? NroCheque { get; set; }
        public string? NroCuenta { get; set; }
        public string? Banco { get; set; }
        public decimal? Importe { get; set; }
        public string? Tipo { get; set; }
        public string? Letra { get; set; }
        public long? Pv { get; set; }
        public long? Numero { get; set; }
        public string? Cliprov { get; set; }
        // Pago vinculado
        public long? IdMovimiento { get; set; }
        /// <summary>
        /// Every linked-payment field is nullable, so a cheque with no payment leaves them null.
        /// </summary>
        public long? IdPago { get; set; }
        public string? TipoPago { get; set; }
        public string? LetraPago { get; set; }
        public long? PvPago { get; set; }
        public long? NumeroPago { get; set; }
        public long? IdMovimientoPago { get; set; }
        /// <summary>
        /// Starts false for every instance until something sets it.
        /// </summary>
        public bool Selected { get; set; }
    }

    public class AsignarChequesDto
    {
        public long IdPago { get; set; }
        /// <summary>
        /// Starts empty; the type rejects neither duplicate ids nor an empty list.
        /// </summary>
        public List<long> ChequeIds { get; set; } = new();
    }
}
