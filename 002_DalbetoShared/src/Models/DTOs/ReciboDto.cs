/*
 * Describes a receipt for one person and period as camelCase JSON. The stored totals and lines are
 * set by whoever fills the object, while four read-only properties derive a breakdown from those
 * totals on every read. A separate request carries a type and the dates used to produce receipts.
 */
using System.Text.Json.Serialization;

namespace Dalbeto.Shared.Models.DTOs;

public class ReciboDto
{
    [JsonPropertyName("legajo")]
    public string Legajo { get; set; }

    [JsonPropertyName("nombre")]
    public string Nombre { get; set; }

    [JsonPropertyName("tipo")]
    public int Tipo { get; set; }

    [JsonPropertyName("periodo")]
    public DateTime Periodo { get; set; }

    [JsonPropertyName("totalHaberes")]
    public decimal TotalHaberes { get; set; }

    [JsonPropertyName("totalRetenciones")]
    public decimal TotalRetenciones { get; set; }

    [JsonPropertyName("totalAsignaciones")]
    public decimal TotalAsignaciones { get; set; }

    [JsonPropertyName("totalDeducciones")]
    public decimal TotalDeducciones { get; set; }

    [JsonPropertyName("totalOtros")]
    public decimal TotalOtros { get; set; }

    [JsonPropertyName("totalContribuciones")]
    public decimal TotalContribuciones { get; set; }

    [JsonPropertyName("neto")]
    public decimal Neto { get; set; }

    [JsonPropertyName("tortaNeto")]
    public decimal TortaNeto => Neto;

    /// <summary>
    /// Read-only and recomputed on each access, so a matching value in incoming JSON is not read
    /// back; for example, TotalRetenciones 150 and TotalDeducciones 50 give 200.
    /// </summary>
    [JsonPropertyName("tortaAportes")]
    public decimal TortaAportes => TotalRetenciones + TotalDeducciones;

    [JsonPropertyName("tortaContribuciones")]
    public decimal TortaContribuciones => TotalContribuciones;

    /// <summary>
    /// Adds net, withholdings plus deductions, and contributions, leaving out TotalHaberes,
    /// TotalAsignaciones and TotalOtros; Neto 1000, aportes 200 and contribuciones 240 give 1440.
    /// </summary>
    [JsonPropertyName("costoLaboralTotal")]
    public decimal CostoLaboralTotal => TortaNeto + TortaAportes + TortaContribuciones;

    [JsonPropertyName("renglones")]
    public List<ReciboRenglonDto> Renglones { get; set; } = new();
}

public class GenerarLiquidacionRequestDto
{
    [JsonPropertyName("tipo")]
    public int Tipo { get; set; }

    [JsonPropertyName("fechaLiquidacion")]
    public DateTime FechaLiquidacion { get; set; }

    [JsonPropertyName("fechaPago")]
    public DateTime? FechaPago { get; set; }
}
