/*
 * Update payload that inherits every create field and adds the Id plus the Baja, Oferta,
 * PrecioOferta and Destacado values that the create payload lacks.
 */
using System.Text.Json.Serialization;

namespace Dalbeto.Shared.Models.DTOs;

public class ArticuloUpdateDto : ArticuloCreateDto
{
    /// <summary>
    /// Non-nullable, so a payload without "id" deserializes with Id = 0.
    /// </summary>
    [JsonPropertyName("id")]
    public long Id { get; set; }
    [JsonPropertyName("baja")]
    public bool? Baja { get; set; }
    [JsonPropertyName("oferta")]
    public bool? Oferta { get; set; }
    [JsonPropertyName("precioOferta")]
    public decimal? PrecioOferta { get; set; }
    [JsonPropertyName("destacado")]
    public bool? Destacado { get; set; }
}
