namespace Dalbeto.Shared.Models.DTOs
{
    public class AdelantoPersonalCreateDto
    {
        public long IdCliente { get; set; }
        public string? Observacion { get; set; }
        public decimal Importe { get; set; }
    }

    /// <summary>
    /// Datos del movimiento creado para un adelanto de personal.
    /// </summary>
    public class AdelantoPersonalResultDto
    {
        public long Id { get; set; }
        /// <summary>
        /// This is decimal rather than an integer, so receipt numbers arrive in whatever numeric
        /// form the movement keeps.
        /// </summary>
        public decimal Numero { get; set; }
        public string? NombreReporte { get; set; }
    }
}
