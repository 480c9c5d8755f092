using System.Text.Json.Serialization;

namespace Dalbeto.Shared.Models.DTOs;

/// <summary>
/// Tipos de proceso post-aserrado SRR: Secadero, Cepillado y
/// Remanufactura — un motor único, cambia solo la etiqueta y el subtítulo.
/// </summary>
public static class SrrProcesoTipos
{
    public const string Secadero = "SEC";
    public const string Cepillado = "CEP";
    public const string Remanufactura = "REM";

    /// <summary>
    /// Unknown codes fall through unchanged and null becomes an empty string, so the label is never
    /// null; matching is exact and case-sensitive, so "sec" is not labelled.
    /// </summary>
    public static string Etiqueta(string? tipo) => tipo switch
    {
        Secadero => "Secadero",
        Cepillado => "Cepillado",
        Remanufactura => "Remanufactura",
        _ => tipo ?? "",
    };
}

/// <summary>Estados de un proceso SRR (secadero/cepillado/remanufactura).</summary>
public static class SrrProcesoEstados
{
    public const string Borrador = "BORRADOR";
    public const string Confirmada = "CONFIRMADA";
    public const string Anulada = "ANULADA";

    /// <summary>
    /// Same fallback as the type labels: unrecognized states show their raw code, and null shows as
    /// empty.
    /// </summary>
    public static string Etiqueta(string? estado) => estado switch
    {
        Borrador => "Borrador",
        Confirmada => "Confirmada",
        Anulada => "Anulada",
        _ => estado ?? "",
    };
}

/// <summary>
/// Proceso post-aserrado SRR (identidad del back: SERPICO_PROCE,
/// SERPICO_PROCE_ENTRADA, SERPICO_PROCE_SALIDA). El back es el autor de la
/// identidad (sequenceHilo) y del costo.
/// </summary>
public class ProcesoDto
{
    [JsonPropertyName("id")] public long Id { get; set; }
    /// <summary>SEC | CEP | REM. Por defecto SEC.</summary>
    [JsonPropertyName("tipo")] public string Tipo { get; set; } = "SEC";
    [JsonPropertyName("numero")] public int? Numero { get; set; }
    [JsonPropertyName("fecha")] public DateTime? Fecha { get; set; }
    [JsonPropertyName("idOperario")] public long? IdOperario { get; set; }
    [JsonPropertyName("operarioNombre")] public string? OperarioNombre { get; set; }
    [JsonPropertyName("maquina")] public string? Maquina { get; set; }
    [JsonPropertyName("idCamara")] public long? IdCamara { get; set; }
    [JsonPropertyName("camaraNombre")] public string? CamaraNombre { get; set; }
    /// <summary>
    /// Start and end are independent nullable values; nothing here requires FechaFin to follow
    /// FechaInicio.
    /// </summary>
    [JsonPropertyName("fechaInicio")] public DateTime? FechaInicio { get; set; }
    [JsonPropertyName("fechaFin")] public DateTime? FechaFin { get; set; }
    [JsonPropertyName("humedadIni")] public decimal? HumedadIni { get; set; }
    [JsonPropertyName("humedadFin")] public decimal? HumedadFin { get; set; }
    [JsonPropertyName("temperatura")] public decimal? Temperatura { get; set; }
    [JsonPropertyName("ciclos")] public int? Ciclos { get; set; }
    [JsonPropertyName("idDepositoEntrada")] public long? IdDepositoEntrada { get; set; }
    [JsonPropertyName("idDepositoSalida")] public long? IdDepositoSalida { get; set; }
    [JsonPropertyName("estado")] public string? Estado { get; set; }
    /// <summary>Solo lectura (derivado): lo que entra / sale del proceso.</summary>
    [JsonPropertyName("volumenEntrada")] public decimal VolumenEntrada { get; set; }
    /// <summary>
    /// Read-only like VolumenEntrada above: values sent by the client for these derived totals are
    /// not meant to be authoritative.
    /// </summary>
    [JsonPropertyName("volumenSalida")] public decimal VolumenSalida { get; set; }
    [JsonPropertyName("rendimientoPct")] public decimal RendimientoPct { get; set; }
    [JsonPropertyName("mermaM3")] public decimal MermaM3 { get; set; }
    [JsonPropertyName("observaciones")] public string? Observaciones { get; set; }
    /// <summary>
    /// Entries and outputs share one line shape, so fields such as Existencia appear on both sides
    /// even where only one uses them.
    /// </summary>
    [JsonPropertyName("entradas")] public List<ProcesoLineaDto> Entradas { get; set; } = new();
    [JsonPropertyName("salidas")] public List<ProcesoLineaDto> Salidas { get; set; } = new();
    /// <summary>
    /// Advertencias soft del back al confirmar: faltas de IDENTIFICACION del
    /// secadero que suspenden el asiento de costo. Solo lectura.
    /// </summary>
    [JsonPropertyName("advertencias")] public List<string> Advertencias { get; set; } = new();
}

/// <summary>
/// Línea de entrada o salida de un proceso SRR. Referencia materiales por
/// CÓDIGO: el back resuelve al id.
/// </summary>
public class ProcesoLineaDto
{
    [JsonPropertyName("id")] public long Id { get; set; }
    [JsonPropertyName("idArticulo")] public long? IdArticulo { get; set; }
    /// <summary>SAU_ARTIC.ARTCOD: el CÓDIGO que el front manda al back de escritura (el id no sirve).</summary>
    [JsonPropertyName("articuloCodigo")] public string? ArticuloCodigo { get; set; }
    [JsonPropertyName("articuloNombre")] public string? ArticuloNombre { get; set; }
    [JsonPropertyName("cantidad")] public decimal? Cantidad { get; set; }
    [JsonPropertyName("volumenM3")] public decimal? VolumenM3 { get; set; }
    [JsonPropertyName("idDeposito")] public long? IdDeposito { get; set; }
    [JsonPropertyName("depositoNombre")] public string? DepositoNombre { get; set; }
    [JsonPropertyName("lote")] public string? Lote { get; set; }
    [JsonPropertyName("costoUnit")] public decimal? CostoUnit { get; set; }
    /// <summary>Stock cacheado del último recálculo.</summary>
    [JsonPropertyName("existencia")] public decimal? Existencia { get; set; }
}
