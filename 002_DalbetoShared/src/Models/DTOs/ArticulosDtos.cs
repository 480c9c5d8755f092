using System.Text.Json.Serialization;

namespace Dalbeto.Shared.Models.DTOs;

/// <summary>
/// Article attributes (api/atributos) and their values (api/atributos/detalles).
/// </summary>
public class AtributoDto
{
    [JsonPropertyName("id")]
    public long Id { get; set; }

    [JsonPropertyName("nombre")]
    public string? Nombre { get; set; }
}

public class AtributoCreateDto
{
    [JsonPropertyName("nombre")]
    public string Nombre { get; set; } = string.Empty;
}

public class AtributoUpdateDto : AtributoCreateDto
{
    [JsonPropertyName("id")]
    public long Id { get; set; }
}

public class AtributoDetalleDto
{
    [JsonPropertyName("id")]
    public long Id { get; set; }

    [JsonPropertyName("idAtributo")]
    public long? IdAtributo { get; set; }

    [JsonPropertyName("nombre")]
    public string? Nombre { get; set; }
}

public class AtributoDetalleCreateDto
{
    [JsonPropertyName("idAtributo")]
    public long IdAtributo { get; set; }

    [JsonPropertyName("nombre")]
    public string Nombre { get; set; } = string.Empty;
}

public class AtributoDetalleUpdateDto : AtributoDetalleCreateDto
{
    [JsonPropertyName("id")]
    public long Id { get; set; }
}

/// <summary>
/// A variation's attribute detail, as the article editor keeps it.
/// </summary>
public class VariacionDetalleDto
{
}

/// <summary>
/// Data of api/articulos/buscar-ml: a MercadoLibre listing found by the article's code.
/// </summary>
public class BusquedaMlResultDto
{
    [JsonPropertyName("nombre")]
    public string? Nombre { get; set; }

    [JsonPropertyName("imagenUrl")]
    public string? ImagenUrl { get; set; }

    [JsonPropertyName("descripcion")]
    public string? Descripcion { get; set; }
}

/// <summary>
/// api/config/precios: the monthly amounts of the paid plans shown on the pricing page.
/// </summary>
public class PreciosConfigDto
{
    [JsonPropertyName("importeServidor")]
    public decimal ImporteServidor { get; set; }

    [JsonPropertyName("importeTerminal")]
    public decimal ImporteTerminal { get; set; }
}
