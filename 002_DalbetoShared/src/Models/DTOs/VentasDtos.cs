namespace Dalbeto.Shared.Models.DTOs;

// ═══ VENTAS: impuestos de la factura (VerImpuestoFactura) ═══

public class ImpuestoFacturaDto
{
    public string? Nombre { get; set; }
    public decimal? Neto { get; set; }
    public decimal? TotalImpuesto { get; set; }
    public decimal? MinimoImponible { get; set; }
}
