/*
 * Sawmill settings: the default yard and finished-goods warehouse ids, per-m³ cost amounts for
 * several concepts, and the formula and decimal count used to compute log volume. FormulaVolumen
 * and DecimalesVolumen match the formula and decimales parameters of SrrVolumen.Unitario.
 */
using System.Text.Json.Serialization;

namespace Dalbeto.Shared.Models.DTOs;

public class AserraderoConfigDto
{
    [JsonPropertyName("id")]
    public long Id { get; set; }
    [JsonPropertyName("idPatioDef")]
    public long? IdPatioDef { get; set; }
    [JsonPropertyName("idDepositoTerminadoDef")]
    public long? IdDepositoTerminadoDef { get; set; }
    /// <summary>
    /// The cost fields are non-nullable decimals, so any missing key reads as 0.
    /// </summary>
    [JsonPropertyName("costoRollizoM3")]
    public decimal CostoRollizoM3 { get; set; }
    [JsonPropertyName("costoManoObraM3")]
    public decimal CostoManoObraM3 { get; set; }
    [JsonPropertyName("costoEnergiaM3")]
    public decimal CostoEnergiaM3 { get; set; }
    [JsonPropertyName("costoCombustibleM3")]
    public decimal CostoCombustibleM3 { get; set; }
    [JsonPropertyName("costoMantenimientoM3")]
    public decimal CostoMantenimientoM3 { get; set; }
    [JsonPropertyName("costoSecadoM3")]
    public decimal CostoSecadoM3 { get; set; }
    [JsonPropertyName("costoCepilladoM3")]
    public decimal CostoCepilladoM3 { get; set; }
    /// <summary>`CILINDRO` (mitad diámetro) o `JAS` (solo cuadrado del diámetro).</summary>
    [JsonPropertyName("formulaVolumen")]
    public string FormulaVolumen { get; set; } = "CILINDRO";
    /// <summary>
    /// SrrVolumen.Unitario only accepts 0 to 8 decimals and falls back to 4 otherwise, so a stored
    /// value of 12 behaves like the default.
    /// </summary>
    [JsonPropertyName("decimalesVolumen")]
    public int DecimalesVolumen { get; set; } = 4;
}
