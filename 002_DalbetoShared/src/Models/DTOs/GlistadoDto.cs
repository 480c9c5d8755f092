/*
 * Shapes for listing groups and the listings in them. GlistadoDto nests nullable Listados and
 * Consultas lists, so null and empty differ, while the create types omit Id and the nested data.
 * No JsonPropertyName is used, so JSON names follow the serializer's naming policy.
 */
namespace Dalbeto.Shared.Models.DTOs;

public class GlistadoDto
{
    public long Id { get; set; }
    public long Numero { get; set; }
    public string? Nombre { get; set; }
    public int? Orden { get; set; }
    public string? Icono { get; set; }
    public List<ListadoDto>? Listados { get; set; }
    public List<ConsultaSqlDto>? Consultas { get; set; }
}

public class GlistadoCreateDto
{
    public long Numero { get; set; }
    public string? Nombre { get; set; }
    public int? Orden { get; set; }
    public string? Icono { get; set; }
}

public class ListadoDto
{
    public long Id { get; set; }
    public long Grupo { get; set; }
    public long Numero { get; set; }
    public string? Nombre { get; set; }
    public string? NombreListado { get; set; }
    public string? GrupoNombre { get; set; }
}

public class ListadoCreateDto
{
    public long Grupo { get; set; }
    public long Numero { get; set; }
    public string? Nombre { get; set; }
    public string? NombreListado { get; set; }
}
