/*
 * Carries the article fields sent when creating an article, and each property is bound to a fixed
 * camelCase JSON key through JsonPropertyName, so System.Text.Json reads and writes those exact
 * keys whatever the C# property is called. Most numeric and flag fields are nullable, so a missing
 * key stays null rather than becoming 0 or false.
 */
using System.Text.Json.Serialization;

namespace Dalbeto.Shared.Models.DTOs;

/// <summary>
/// ArticuloUpdateDto inherits from this class, so any field added here is also sent on updates.
/// </summary>
public class ArticuloCreateDto
{
    [JsonPropertyName("codigo")]
    public string Codigo { get; set; }
    [JsonPropertyName("nombre")]
    public string Nombre { get; set; } = string.Empty;
    [JsonPropertyName("idGrupo")]
    public long? IdGrupo { get; set; }
    [JsonPropertyName("idRubro")]
    public long? IdRubro { get; set; }
    [JsonPropertyName("idIva")]
    public long? IdIva { get; set; }
    [JsonPropertyName("costo")]
    public decimal? Costo { get; set; }
    [JsonPropertyName("peso")]
    public decimal? Peso { get; set; }
    [JsonPropertyName("volumen")]
    public decimal? Volumen { get; set; }
    [JsonPropertyName("idMoneda")]
    public long? IdMoneda { get; set; }
    [JsonPropertyName("imagen")]
    public string Imagen { get; set; }
    [JsonPropertyName("observacion")]
    public string Observacion { get; set; }
    [JsonPropertyName("internet")]
    public bool? Internet { get; set; }
    [JsonPropertyName("variable")]
    public bool? Variable { get; set; }
    [JsonPropertyName("kiosko")]
    public bool? Kiosko { get; set; }
    [JsonPropertyName("comanda")]
    public bool? Comanda { get; set; }
    [JsonPropertyName("noDescontarStock")]
    public bool? NoDescontarStock { get; set; }
    [JsonPropertyName("puntosFidelizacion")]
    public int PuntosFidelizacion { get; set; }
    [JsonPropertyName("compraMinima")]
    public decimal? CompraMinima { get; set; }
    [JsonPropertyName("controlaVencimientos")]
    public bool? ControlaVencimientos { get; set; }
    [JsonPropertyName("controlaSeries")]
    public bool? ControlaSeries { get; set; }
    [JsonPropertyName("idEmpresa")]
    public long? IdEmpresa { get; set; }
}
