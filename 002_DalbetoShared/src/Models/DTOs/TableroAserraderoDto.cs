/*
 * Dashboard figures for the Desde–Hasta period: volumes received, in log stock, consumed and
 * produced by sawing, processed and dispatched, along with a yield value, costs per m³, a period
 * total and a per-concept cost breakdown.
 */
using System.Text.Json.Serialization;

namespace Dalbeto.Shared.Models.DTOs;

public class TableroAserraderoDto
{
    [JsonPropertyName("desde")]
    public DateTime Desde { get; set; }
    [JsonPropertyName("hasta")]
    public DateTime Hasta { get; set; }
    [JsonPropertyName("m3Recibidos")]
    public decimal M3Recibidos { get; set; }
    [JsonPropertyName("m3StockRollizos")]
    public decimal M3StockRollizos { get; set; }
    [JsonPropertyName("m3AserradoConsumido")]
    public decimal M3AserradoConsumido { get; set; }
    [JsonPropertyName("m3AserradoProducido")]
    public decimal M3AserradoProducido { get; set; }
    [JsonPropertyName("rendimientoAserrado")]
    public decimal RendimientoAserrado { get; set; }
    [JsonPropertyName("cantAserrados")]
    public int CantAserrados { get; set; }
    [JsonPropertyName("m3Procesado")]
    public decimal M3Procesado { get; set; }
    [JsonPropertyName("m3Despachado")]
    public decimal M3Despachado { get; set; }
    [JsonPropertyName("costoRollizoPorM3")]
    public decimal CostoRollizoPorM3 { get; set; }
    [JsonPropertyName("costoConversionPorM3")]
    public decimal CostoConversionPorM3 { get; set; }
    [JsonPropertyName("costoFinalM3")]
    public decimal CostoFinalM3 { get; set; }
    [JsonPropertyName("costoTotalPeriodo")]
    public decimal CostoTotalPeriodo { get; set; }
    /// <summary>
    /// Starts as an empty list, so a reply without "costeoConceptos" still gives a collection that
    /// can be iterated.
    /// </summary>
    [JsonPropertyName("costeoConceptos")]
    public List<CosteoConceptoDto> CosteoConceptos { get; set; } = new();
}

/// <summary>
/// One named cost concept with its amount per m³, listed in TableroAserraderoDto.CosteoConceptos.
/// </summary>
public class CosteoConceptoDto
{
    /// <summary>
    /// Defaults to an empty string, so a concept without a name shows as "" rather than null.
    /// </summary>
    [JsonPropertyName("concepto")]
    public string Concepto { get; set; } = "";
    [JsonPropertyName("costoM3")]
    public decimal CostoM3 { get; set; }
}
