/*
 * Log reception models. A string state code has constants and a label helper, and a reception
 * header owns its lines in Renglones. StockRollizoDto is a non-nullable row of log quantity and
 * volume.
 */
using System.Text.Json.Serialization;

namespace Dalbeto.Shared.Models.DTOs;

public static class SrrRecepcionEstados
{
    /// <summary>
    /// The state codes are uppercase and are used directly as the switch patterns in Etiqueta.
    /// </summary>
    public const string Borrador = "BORRADOR";
    public const string Confirmada = "CONFIRMADA";
    public const string Anulada = "ANULADA";

    /// <summary>
    /// Maps the three known codes to capitalised labels, for example "CONFIRMADA" → "Confirmada".
    /// Matching is exact and case-sensitive, so "borrador" or "PENDIENTE" is returned unchanged,
    /// and null becomes "".
    /// </summary>
    public static string Etiqueta(string estado) => estado switch
    {
        Borrador => "Borrador",
        Confirmada => "Confirmada",
        Anulada => "Anulada",
        _ => estado ?? ""
    };
}

public class RecepcionDto
{
    [JsonPropertyName("id")]
    public long Id { get; set; }
    [JsonPropertyName("numero")]
    public int? Numero { get; set; }
    [JsonPropertyName("fecha")]
    public DateTime? Fecha { get; set; }
    [JsonPropertyName("idProveedor")]
    public long? IdProveedor { get; set; }
    [JsonPropertyName("proveedorNombre")]
    public string ProveedorNombre { get; set; }
    [JsonPropertyName("numeroGuia")]
    public string NumeroGuia { get; set; }
    [JsonPropertyName("idTransportista")]
    public long? IdTransportista { get; set; }
    [JsonPropertyName("transportistaNombre")]
    public string TransportistaNombre { get; set; }
    [JsonPropertyName("patenteCamion")]
    public string PatenteCamion { get; set; }
    [JsonPropertyName("chofer")]
    public string Chofer { get; set; }
    [JsonPropertyName("origenMonte")]
    public string OrigenMonte { get; set; }
    [JsonPropertyName("observaciones")]
    public string Observaciones { get; set; }
    /// <summary>
    /// Compare this value with the SrrRecepcionEstados constants and display it through
    /// SrrRecepcionEstados.Etiqueta.
    /// </summary>
    [JsonPropertyName("estado")]
    public string Estado { get; set; }
    [JsonPropertyName("totalRollizos")]
    public decimal TotalRollizos { get; set; }
    [JsonPropertyName("totalVolumenM3")]
    public decimal TotalVolumenM3 { get; set; }
    /// <summary>
    /// Starts as an empty list, so a payload without "renglones" still gives a collection that can
    /// be iterated.
    /// </summary>
    [JsonPropertyName("renglones")]
    public List<RecepcionRenglonDto> Renglones { get; set; } = new();
}

/// <summary>
/// One line of a reception. The nullable measures let a line be saved before every value is filled
/// in.
/// </summary>
public class RecepcionRenglonDto
{
    [JsonPropertyName("id")]
    public long Id { get; set; }
    [JsonPropertyName("idEspecie")]
    public long? IdEspecie { get; set; }
    [JsonPropertyName("especieNombre")]
    public string EspecieNombre { get; set; }
    [JsonPropertyName("largoM")]
    public decimal? LargoM { get; set; }
    [JsonPropertyName("diametroCm")]
    public decimal? DiametroCm { get; set; }
    [JsonPropertyName("cantidadRollizos")]
    public decimal? CantidadRollizos { get; set; }
    /// <summary>
    /// SrrVolumen.Total takes a formula together with LargoM, DiametroCm and CantidadRollizos,
    /// which are the three measures this line carries.
    /// </summary>
    [JsonPropertyName("volumenM3")]
    public decimal? VolumenM3 { get; set; }
    [JsonPropertyName("pesoKg")]
    public decimal? PesoKg { get; set; }
    [JsonPropertyName("idCalidad")]
    public long? IdCalidad { get; set; }
    [JsonPropertyName("calidadNombre")]
    public string CalidadNombre { get; set; }
    [JsonPropertyName("humedadPct")]
    public decimal? HumedadPct { get; set; }
    [JsonPropertyName("lote")]
    public string Lote { get; set; }
    [JsonPropertyName("idPatio")]
    public long? IdPatio { get; set; }
    [JsonPropertyName("patioNombre")]
    public string PatioNombre { get; set; }
    [JsonPropertyName("observaciones")]
    public string Observaciones { get; set; }
}

/// <summary>
/// Unlike the reception line, species, length, diameter, quantity and volume are non-nullable here,
/// so missing keys read as 0 instead of null. Only the patio remains optional.
/// </summary>
public class StockRollizoDto
{
    [JsonPropertyName("idEspecie")]
    public long IdEspecie { get; set; }
    [JsonPropertyName("especieNombre")]
    public string EspecieNombre { get; set; }
    [JsonPropertyName("largoM")]
    public decimal LargoM { get; set; }
    [JsonPropertyName("diametroCm")]
    public decimal DiametroCm { get; set; }
    [JsonPropertyName("lote")]
    public string Lote { get; set; }
    [JsonPropertyName("idPatio")]
    public long? IdPatio { get; set; }
    [JsonPropertyName("patioNombre")]
    public string PatioNombre { get; set; }
    [JsonPropertyName("cantidadRollizos")]
    public decimal CantidadRollizos { get; set; }
    [JsonPropertyName("volumenM3")]
    public decimal VolumenM3 { get; set; }
}
