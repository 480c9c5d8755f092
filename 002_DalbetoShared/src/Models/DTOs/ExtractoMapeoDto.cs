namespace Dalbeto.Shared.Models.DTOs
{
    /// <summary>
    /// DTO del mapeo de columnas del extracto por cuenta bancaria
    /// (columnas, fila de inicio, formato de fecha y signo).
    /// </summary>
    public class ExtractoMapeoDto
    {
        public long IdCuentaBancaria { get; set; }

        /// <summary>
        /// The column and row positions are nullable, so each can be left unmapped. This type does
        /// not fix whether they count from 0 or 1.
        /// </summary>
        public int? ColFecha { get; set; }

        public int? ColDescripcion { get; set; }

        public int? ColImporte { get; set; }

        public int? ColSaldo { get; set; }

        public int? ColComprobante { get; set; }

        public int? FilaInicio { get; set; }

        public string? FormatoFecha { get; set; }

        /// <summary>
        /// Defaults to false, so amounts keep their sign unless this is set.
        /// </summary>
        public bool InvertirSigno { get; set; }
    }
}
