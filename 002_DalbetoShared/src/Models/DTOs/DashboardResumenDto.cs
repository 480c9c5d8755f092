/*
 * Sales dashboard summary: scalar totals for today, the current and previous month, and counts of
 * movements, new clients and items, plus chart series for the last 7 days, last 6 months, top
 * items, movement types and payment methods. Every list starts empty, so a summary with no sales
 * still serializes arrays instead of null. Chart points label their axis with a preformatted
 * string (Dia, Mes, Nombre) beside a decimal total.
 */
namespace Dalbeto.Shared.Models.DTOs;

public class DashboardResumenDto
{
    public decimal VentasHoy { get; set; }
    public decimal VentasMesActual { get; set; }
    public decimal VentasMesAnterior { get; set; }
    public int MovimientosHoy { get; set; }
    public int ClientesNuevosMes { get; set; }
    public int ArticulosConStockBajo { get; set; }
    public int TotalArticulos { get; set; }

    public List<VentaDiaChartDto> VentasUltimos7Dias { get; set; } = new();
    public List<VentaMesChartDto> VentasUltimos6Meses { get; set; } = new();
    public List<TopArticuloDto> TopArticulosMes { get; set; } = new();
    public List<VentaTipoMovDto> VentasPorTipoMov { get; set; } = new();
    public List<MedioPagoChartDto> MediosPagoMes { get; set; } = new();
}

public class VentaDiaChartDto
{
    public string Dia { get; set; } = "";
    public decimal Total { get; set; }
}

public class VentaMesChartDto
{
    public string Mes { get; set; } = "";
    public decimal Total { get; set; }
}

public class TopArticuloDto
{
    public string Nombre { get; set; } = "";
    /// <summary>
    /// Cantidad is an int while Total is decimal, so a fractional quantity cannot travel in this
    /// point.
    /// </summary>
    public int Cantidad { get; set; }
    public decimal Total { get; set; }
}

public class VentaTipoMovDto
{
    public string Nombre { get; set; } = "";
    public decimal Total { get; set; }
}

public class MedioPagoChartDto
{
    public string Nombre { get; set; } = "";
    public decimal Total { get; set; }
}
