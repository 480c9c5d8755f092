/*
 * Pairs a post id and a movement type id with a report name.
 */
namespace Dalbeto.Shared.Models.DTOs
{
    public class ReportePuntoVentaDto
    {
        public long IdPuesto { get; set; }
        public long IdTipoMovimiento { get; set; }
        public string NombreReporte { get; set; } = null!;
    }
}
