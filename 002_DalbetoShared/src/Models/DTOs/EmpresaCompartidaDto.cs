using System.Text.Json.Serialization;

namespace Dalbeto.Shared.Models.DTOs
{
    /// <summary>
    /// Distribución de datos compartidos entre empresas: dice qué tabla se comparte
    /// y entre qué empresas está compartida.
    /// </summary>
    public class EmpresaCompartidaDto
    {
        /// <summary>
        /// Tabla defaults to an empty string rather than null.
        /// </summary>
        [JsonPropertyName("tabla")]
        public string Tabla { get; set; } = "";

        /// <summary>
        /// A List, so nothing here prevents duplicate ids or ids missing from Empresas.
        /// </summary>
        [JsonPropertyName("empresaIds")]
        public List<long> EmpresaIds { get; set; } = new();
    }

    /// <summary>
    /// Envelope de empresas compartidas: trae la lista de empresas del usuario y la
    /// distribución de datos compartidos entre ellas.
    /// </summary>
    public class CompartidasDataDto
    {
        /// <summary>
        /// Both lists start empty, so an envelope missing either member still deserializes with
        /// empty collections.
        /// </summary>
        [JsonPropertyName("empresas")]
        public List<VistaPermisosEmpresaDto> Empresas { get; set; } = new();

        [JsonPropertyName("compartidas")]
        public List<EmpresaCompartidaDto> Compartidas { get; set; } = new();
    }
}
