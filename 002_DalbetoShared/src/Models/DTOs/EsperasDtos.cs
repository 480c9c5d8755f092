namespace Dalbeto.Shared.Models.DTOs
{
    /// <summary>
    /// Cabecera de una espera (venta pendiente de confirmar).
    /// </summary>
    public class EsperaDto
    {
        /// <summary>
        /// EsperaDto has no IdMovimientoAsociado, so a link sent in EsperaCreateDto does not come
        /// back in this shape.
        /// </summary>
        public long Id { get; set; }

        public string? Nombre { get; set; }

        public long? IdCliente { get; set; }

        public long? IdPv { get; set; }

        public long? IdLista { get; set; }

        public long? IdMoneda { get; set; }

        /// <summary>
        /// Both the header and each line have an IdDeposito, and nothing here forces them to match.
        /// </summary>
        public long? IdDeposito { get; set; }
    }

    /// <summary>
    /// Renglón de artículo de una espera.
    /// </summary>
    public class RenglonEsperaDto
    {
        public long Id { get; set; }

        public long? IdEspera { get; set; }

        public long? IdArticulo { get; set; }

        public string? Descripcion { get; set; }

        /// <summary>
        /// Cantidad, Precio and Neto are all nullable stored values. Neto is not computed here from
        /// the other two.
        /// </summary>
        public decimal? Cantidad { get; set; }

        public decimal? Precio { get; set; }

        public decimal? Neto { get; set; }

        public long? IdIva { get; set; }

        public long? IdDeposito { get; set; }
    }

    /// <summary>
    /// Body de alta y modificación de una espera.
    /// </summary>
    public class EsperaCreateDto
    {
        public string? Nombre { get; set; }

        public long? IdCliente { get; set; }

        public long? IdPv { get; set; }

        public long? IdLista { get; set; }

        public long? IdMoneda { get; set; }

        public long? IdDeposito { get; set; }

        /// <summary>
        /// Vínculo opcional a un movimiento asociado (ej: Intereses).
        /// </summary>
        public long? IdMovimientoAsociado { get; set; }
    }
}
