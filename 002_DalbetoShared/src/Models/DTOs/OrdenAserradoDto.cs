/*
 * Describes a sawing order as exchanged in JSON: a header with operator, machine, shift,
 * finished-goods deposit and state, the log lots consumed, the articles or by-products produced,
 * and any warnings. Volume, yield and board-foot totals are plain values here and are not computed
 * from the lines. All three lists start empty, so a payload that omits them yields empty lists
 * rather than null, while an explicit null in the JSON still replaces them.
 */
using System.Text.Json.Serialization;

namespace Dalbeto.Shared.Models.DTOs;

/// <summary>
/// Orden de aserrado (identidad SERPICO_OPERA). Columnas del back:
/// SERPICO_OPERA, SERPICO_OPERA_CONSU, SERPICO_OPERA_PRODU.
/// </summary>
public class OrdenAserradoDto
{
    [JsonPropertyName("id")] public long Id { get; set; }
    [JsonPropertyName("numero")] public int? Numero { get; set; }
    [JsonPropertyName("fecha")] public DateTime? Fecha { get; set; }
    [JsonPropertyName("idOperario")] public long? IdOperario { get; set; }
    [JsonPropertyName("operarioNombre")] public string? OperarioNombre { get; set; }
    [JsonPropertyName("maquina")] public string? Maquina { get; set; }
    [JsonPropertyName("turno")] public string? Turno { get; set; }
    [JsonPropertyName("idDepositoTerminado")] public long? IdDepositoTerminado { get; set; }
    [JsonPropertyName("depositoTerminadoNombre")] public string? DepositoTerminadoNombre { get; set; }
    /// <summary>
    /// Estado is free text; no constants in this file restrict its values.
    /// </summary>
    [JsonPropertyName("estado")] public string? Estado { get; set; }
    /// <summary>
    /// The volume totals and RendimientoPct are non-nullable, so they read 0 when absent. Nothing
    /// in this class derives the yield from the consumed and produced volumes.
    /// </summary>
    [JsonPropertyName("volumenConsumido")] public decimal VolumenConsumido { get; set; }
    [JsonPropertyName("volumenProducido")] public decimal VolumenProducido { get; set; }
    [JsonPropertyName("rendimientoPct")] public decimal RendimientoPct { get; set; }
    [JsonPropertyName("pieTablaTotal")] public decimal PieTablaTotal { get; set; }
    [JsonPropertyName("observaciones")] public string? Observaciones { get; set; }
    [JsonPropertyName("consumos")] public List<AserradoConsumoDto> Consumos { get; set; } = new();
    [JsonPropertyName("producciones")] public List<AserradoProduccionDto> Producciones { get; set; } = new();
    /// <summary>
    /// Advertencias holds messages as plain strings with no code or severity attached.
    /// </summary>
    [JsonPropertyName("advertencias")] public List<string> Advertencias { get; set; } = new();
}

/// <summary>Renglón de consumo: un lote/rollizo APTO que entra al aserrado.</summary>
public class AserradoConsumoDto
{
    [JsonPropertyName("id")] public long Id { get; set; }
    [JsonPropertyName("idEspecie")] public long? IdEspecie { get; set; }
    [JsonPropertyName("especieNombre")] public string? EspecieNombre { get; set; }
    [JsonPropertyName("largoM")] public decimal? LargoM { get; set; }
    [JsonPropertyName("diametroCm")] public decimal? DiametroCm { get; set; }
    [JsonPropertyName("lote")] public string? Lote { get; set; }
    [JsonPropertyName("idPatio")] public long? IdPatio { get; set; }
    [JsonPropertyName("patioNombre")] public string? PatioNombre { get; set; }
    [JsonPropertyName("cantidadRollizos")] public decimal? CantidadRollizos { get; set; }
    /// <summary>
    /// Consumption lines carry both a log count and a volume in m3 as independent fields; neither
    /// is derived here from LargoM and DiametroCm.
    /// </summary>
    [JsonPropertyName("volumenM3")] public decimal? VolumenM3 { get; set; }
    /// <summary>Rollizos disponibles en el lote al abrir la grilla (validación soft).</summary>
    [JsonPropertyName("saldoDisponible")] public decimal? SaldoDisponible { get; set; }
}

/// <summary>Renglón de producción: artículo producido o subproducto.</summary>
public class AserradoProduccionDto
{
    [JsonPropertyName("id")] public long Id { get; set; }
    /// <summary>
    /// IdArticulo and ArticuloCodigo are both optional, and nothing here keeps them consistent with
    /// each other.
    /// </summary>
    [JsonPropertyName("idArticulo")] public long? IdArticulo { get; set; }
    /// <summary>SAU_ARTIC.ARTCOD: el CÓDIGO para opsrr/3 (el id no sirve).</summary>
    [JsonPropertyName("articuloCodigo")] public string? ArticuloCodigo { get; set; }
    [JsonPropertyName("articuloNombre")] public string? ArticuloNombre { get; set; }
    /// <summary>
    /// EsSubproducto is a non-nullable bool, so a line sent without the flag counts as a main
    /// product, not a by-product.
    /// </summary>
    [JsonPropertyName("esSubproducto")] public bool EsSubproducto { get; set; }
    [JsonPropertyName("cantidad")] public decimal? Cantidad { get; set; }
    [JsonPropertyName("volumenM3")] public decimal? VolumenM3 { get; set; }
    [JsonPropertyName("idDeposito")] public long? IdDeposito { get; set; }
    [JsonPropertyName("depositoNombre")] public string? DepositoNombre { get; set; }
    [JsonPropertyName("lote")] public string? Lote { get; set; }
    /// <summary>
    /// CostoUnit is optional, so a line may arrive with no unit cost at all.
    /// </summary>
    [JsonPropertyName("costoUnit")] public decimal? CostoUnit { get; set; }
    [JsonPropertyName("observaciones")] public string? Observaciones { get; set; }
    [JsonPropertyName("espesorPulg")] public decimal? EspesorPulg { get; set; }
    [JsonPropertyName("anchoPulg")] public decimal? AnchoPulg { get; set; }
    [JsonPropertyName("largoM")] public decimal? LargoM { get; set; }
    /// <summary>
    /// PieTabla is carried as its own value and is not computed here from EspesorPulg, AnchoPulg
    /// and LargoM, so the four can disagree.
    /// </summary>
    [JsonPropertyName("pieTabla")] public decimal? PieTabla { get; set; }
}
