using System.Text.Json.Serialization;

namespace Dalbeto.Shared.Models.DTOs;

/// <summary>Estados de una expedición (despacho). Etiquetas UI con tilde, normalizadas en el back.</summary>
public static class SrrExpedicionEstados
{
    public const string Borrador = "BORRADOR";
    public const string Despachada = "DESPACHADA";
    public const string Anulada = "ANULADA";

    /// <summary>
    /// Unrecognized states show their raw code and null shows as empty, so the label is never null.
    /// </summary>
    public static string Etiqueta(string? estado) => estado switch
    {
        Borrador => "Borrador",
        Despachada => "Despachada",
        Anulada => "Anulada",
        _ => estado ?? "",
    };
}

/// <summary>
/// Expedición / despacho SRR (identidad del back: SERPICO_CARGA +
/// SERPICO_CARGA_RENGL). El back es el autor de TODA la identidad (número,
/// despachanteItem, item). El total es el del DETALLE SM_MOVI (trigger 003),
/// SA_COMP NO.
/// </summary>
public class ExpedicionDto
{
    [JsonPropertyName("id")] public long Id { get; set; }
    [JsonPropertyName("numero")] public int? Numero { get; set; }
    [JsonPropertyName("fecha")] public DateTime? Fecha { get; set; }
    [JsonPropertyName("idCliente")] public long? IdCliente { get; set; }
    [JsonPropertyName("clienteNombre")] public string? ClienteNombre { get; set; }
    [JsonPropertyName("destino")] public string? Destino { get; set; }
    [JsonPropertyName("idTransportista")] public long? IdTransportista { get; set; }
    [JsonPropertyName("transportistaNombre")] public string? TransportistaNombre { get; set; }
    [JsonPropertyName("patenteCamion")] public string? PatenteCamion { get; set; }
    [JsonPropertyName("chofer")] public string? Chofer { get; set; }
    [JsonPropertyName("numeroGuia")] public string? NumeroGuia { get; set; }
    [JsonPropertyName("numeroRemito")] public string? NumeroRemito { get; set; }
    [JsonPropertyName("idDeposito")] public long? IdDeposito { get; set; }
    [JsonPropertyName("depositoNombre")] public string? DepositoNombre { get; set; }
    [JsonPropertyName("estado")] public string? Estado { get; set; }
    [JsonPropertyName("fechaDespacho")] public DateTime? FechaDespacho { get; set; }
    /// <summary>Solo lectura (derivados): del movimiento (DETALLE_MOVIMIENTOS).</summary>
    [JsonPropertyName("pesoTotal")] public decimal PesoTotal { get; set; }
    [JsonPropertyName("volumenTotal")] public decimal VolumenTotal { get; set; }
    [JsonPropertyName("pieTablaTotal")] public decimal PieTablaTotal { get; set; }
    [JsonPropertyName("observaciones")] public string? Observaciones { get; set; }
    /// <summary>
    /// Empty by default so a new draft shipment can be built line by line without null checks.
    /// </summary>
    [JsonPropertyName("renglones")] public List<ExpedicionRenglonDto> Renglones { get; set; } = new();
}

/// <summary>
/// Renglón de una expedición. Referencia el artículo por CÓDIGO: el back
/// autoritiza ARTICU, importe y existencia desde este código.
/// </summary>
public class ExpedicionRenglonDto
{
    [JsonPropertyName("id")] public long Id { get; set; }
    /// <summary>
    /// Optional and carried for display; the code field below is what identifies the article when
    /// writing.
    /// </summary>
    [JsonPropertyName("idArticulo")] public long? IdArticulo { get; set; }
    /// <summary>SAU_ARTIC.ARTCOD: el CÓDIGO que el front manda al back de escritura (el id no sirve).</summary>
    [JsonPropertyName("articuloCodigo")] public string? ArticuloCodigo { get; set; }
    [JsonPropertyName("articuloNombre")] public string? ArticuloNombre { get; set; }
    [JsonPropertyName("cantidad")] public decimal? Cantidad { get; set; }
    [JsonPropertyName("volumenM3")] public decimal? VolumenM3 { get; set; }
    [JsonPropertyName("pesoKg")] public decimal? PesoKg { get; set; }
    [JsonPropertyName("observaciones")] public string? Observaciones { get; set; }
    [JsonPropertyName("espesorPulg")] public decimal? EspesorPulg { get; set; }
    [JsonPropertyName("anchoPulg")] public decimal? AnchoPulg { get; set; }
    [JsonPropertyName("largoM")] public decimal? LargoM { get; set; }
    [JsonPropertyName("pieTabla")] public decimal? PieTabla { get; set; }
    /// <summary>
    /// Stock figure shown with the line; it is not checked here against Cantidad.
    /// </summary>
    [JsonPropertyName("existencia")] public decimal? Existencia { get; set; }
}
