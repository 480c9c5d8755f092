/*
 * Small unrelated shapes: dashboard counters, cash amounts per payment type and per movement type,
 * a certificate expiry alert, and the id sent to switch puesto.
 */
namespace Dalbeto.Shared.Models.DTOs;

public class DashboardStatsDto
{
    public int PedidosPendientes { get; set; }
    public int CantidadClientes { get; set; }
}

public class TipoPagoCajaDto
{
    public string? Nombre { get; set; }
    public decimal Importe { get; set; }
}

public class TipoMovCajaDto
{
    public string? Nombre { get; set; }
    public decimal Importe { get; set; }
}

public class CertificadoStatusDto
{
    public bool MostrarAlerta { get; set; }
    public DateTime? FechaVencimiento { get; set; }
    /// <summary>
    /// A plain int set by the producer; nothing here computes it from FechaVencimiento.
    /// </summary>
    public int DiasParaVencer { get; set; }
}

public class CambiarPuestoDto
{
    public long PuestoId { get; set; }
}
