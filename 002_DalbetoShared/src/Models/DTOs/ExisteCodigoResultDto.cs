/*
 * Reply of a code lookup. Existe tells whether the code is found, and the nullable Id lets the
 * reply carry no article. EsVariacion, together with the parent id and name, links a match to a
 * parent article.
 */
using System.Text.Json.Serialization;

namespace Dalbeto.Shared.Models.DTOs;

/// <summary>
/// Resultado de existeCodigo en SES.
/// </summary>
public class ExisteCodigoResultDto
{
    [JsonPropertyName("existe")]
    public bool Existe { get; set; }
    [JsonPropertyName("id")]
    public long? Id { get; set; }
    [JsonPropertyName("nombre")]
    public string Nombre { get; set; }
    [JsonPropertyName("esVariacion")]
    public bool EsVariacion { get; set; }
    [JsonPropertyName("idArticuloPadre")]
    public long? IdArticuloPadre { get; set; }
    [JsonPropertyName("articuloPadreNombre")]
    public string ArticuloPadreNombre { get; set; }
}
