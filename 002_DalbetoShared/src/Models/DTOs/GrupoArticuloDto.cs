/*
 * Read, create and update shapes for article groups and their rubros, each property pinned to a
 * camelCase JSON name by JsonPropertyName. Each update type inherits its create type and adds id
 * and baja, so an update payload carries every create field too.
 */
using System.Text.Json.Serialization;

namespace Dalbeto.Shared.Models.DTOs;

public class GrupoArticuloDto
{
    [JsonPropertyName("id")]
    public long Id { get; set; }

    [JsonPropertyName("nombre")]
    public string? Nombre { get; set; }

    [JsonPropertyName("imagen")]
    public string? Imagen { get; set; }

    [JsonPropertyName("destacado")]
    public bool? Destacado { get; set; }

    [JsonPropertyName("internet")]
    public bool? Internet { get; set; }

    [JsonPropertyName("baja")]
    public bool? Baja { get; set; }

    [JsonPropertyName("rubros")]
    public List<RubroArticuloDto>? Rubros { get; set; }
}

public class GrupoArticuloCreateDto
{
    [JsonPropertyName("nombre")]
    public string Nombre { get; set; } = string.Empty;

    [JsonPropertyName("imagen")]
    public string? Imagen { get; set; }

    [JsonPropertyName("destacado")]
    public bool? Destacado { get; set; }

    [JsonPropertyName("internet")]
    public bool? Internet { get; set; }

    [JsonPropertyName("idEmpresa")]
    public long? IdEmpresa { get; set; }
}

public class GrupoArticuloUpdateDto : GrupoArticuloCreateDto
{
    [JsonPropertyName("id")]
    public long Id { get; set; }

    [JsonPropertyName("baja")]
    public bool? Baja { get; set; }
}

public class RubroArticuloDto
{
    [JsonPropertyName("id")]
    public long Id { get; set; }

    [JsonPropertyName("idGrupo")]
    public long? IdGrupo { get; set; }

    [JsonPropertyName("grupoNombre")]
    public string? GrupoNombre { get; set; }

    [JsonPropertyName("nombre")]
    public string? Nombre { get; set; }

    [JsonPropertyName("imagen")]
    public string? Imagen { get; set; }

    [JsonPropertyName("baja")]
    public bool? Baja { get; set; }
}

public class RubroArticuloCreateDto
{
    [JsonPropertyName("idGrupo")]
    public long IdGrupo { get; set; }

    [JsonPropertyName("nombre")]
    public string Nombre { get; set; } = string.Empty;

    [JsonPropertyName("imagen")]
    public string? Imagen { get; set; }
}

public class RubroArticuloUpdateDto : RubroArticuloCreateDto
{
    [JsonPropertyName("id")]
    public long Id { get; set; }

    [JsonPropertyName("baja")]
    public bool? Baja { get; set; }
}
