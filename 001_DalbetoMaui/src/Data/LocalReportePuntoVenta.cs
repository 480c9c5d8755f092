namespace Dalbeto.Maui.Data;

/// <summary>
/// Maps a sales station and movement type to the report used to print it.
/// </summary>
public class LocalReportePuntoVenta
{
    public long Id { get; set; }
    public long IdPuesto { get; set; }              // Puesto de venta
    public long IdTipoMovimiento { get; set; }      // Tipo de comprobante
    public string? NombreReporte { get; set; }       // Nombre del reporte (ej: "Ticket", "Factura A")
}
