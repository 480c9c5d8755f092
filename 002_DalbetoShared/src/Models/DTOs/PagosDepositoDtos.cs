namespace Dalbeto.Shared.Models.DTOs
{
    /// <summary>
    /// Pago acumulado en un depósito en curso.
    /// </summary>
    public class PagoDepositoTempDto
    {
        public long Id { get; set; }

        public string? TipoPago { get; set; }

        public string? Descripcion { get; set; }

        public decimal? Importe { get; set; }

        public long? IdCheque { get; set; }

        public long? IdCupon { get; set; }

        public string? Imagen { get; set; }
    }

    /// <summary>
    /// Datos de la página "Pagos a depositar" (deposito bancario en curso).
    /// </summary>
    public class PagosDepositoPageDataDto
    {
        public decimal TotalADepositar { get; set; }

        public decimal TotalPagos { get; set; }

        public decimal SaldoCajaEfectivo { get; set; }

        /// <summary>
        /// This starts as an empty list. TotalADepositar and TotalPagos are stored values and are
        /// not computed here from Pagos.
        /// </summary>
        public List<PagoDepositoTempDto> Pagos { get; set; } = new();
    }

    /// <summary>
    /// Body para agregar a depósito en curso (cheque / cupon / virtual).
    /// Para cheque y cupón va una lista de ids; para virtual se usa <see cref="Importe"/>.
    /// </summary>
    public class AgregarPagoDepositoDto
    {
        /// <summary>
        /// The accepted TipoPago strings are not defined in this type, and the default is empty.
        /// </summary>
        public string TipoPago { get; set; } = string.Empty;

        public decimal Importe { get; set; }

        /// <summary>
        /// The id lists have no initializer and stay null when omitted, so check for null before
        /// iterating. A List does not reject duplicate ids.
        /// </summary>
        public List<long>? ChequeIds { get; set; }

        public List<long>? CuponIds { get; set; }
    }

    /// <summary>
    /// Depósito bancario creado: id y número generado.
    /// </summary>
    public class DepositoBancarioCreatedDto
    {
        public long Id { get; set; }

        public long Numero { get; set; }
    }

    /// <summary>
    /// Cheque o cupón pendiente de depositar.
    /// </summary>
    public class CuponPendienteDto
    {
        public long Id { get; set; }

        public string? NombreTarjeta { get; set; }

        public string? NroCupon { get; set; }

        public string? NroLote { get; set; }

        public decimal? Importe { get; set; }

        public DateTime? Fecha { get; set; }

        /// <summary>
        /// Tipo, Letra, Pv and Numero together build Comprobante. For example, Tipo "FC", Letra
        /// "A", Pv 1 and Numero 1 give "FC A 0001-00000001".
        /// </summary>
        public string? Tipo { get; set; }

        public string? Letra { get; set; }

        public long? Pv { get; set; }

        /// <summary>
        /// A null Pv or Numero prints as empty inside Comprobante.
        /// </summary>
        public long? Numero { get; set; }

        public string? Cliprov { get; set; }

        /// <summary>
        /// Comprobante de venta origen "A 0001-00000001".
        /// </summary>
        public string Comprobante => $"{Tipo} {Letra} {Pv:0000}-{Numero:00000000}";

        /// <summary>
        /// Estado client-side de selección (checkbox + monto).
        /// </summary>
        public bool Selected { get; set; }
    }
}
