/*
 * Carries one payroll concept definition as JSON, with each property bound to an explicit
 * camelCase key through JsonPropertyName, so renaming a C# property does not change the wire
 * format. The optional fields are nullable, while the Lsd flags and DerivadoCct are plain bools,
 * so a payload that omits them deserializes as false rather than null.
 */
using System.Text.Json.Serialization;

namespace Dalbeto.Shared.Models.DTOs
{
    public class ConceptoSueldoDto
    {
        [JsonPropertyName("id")]
        public long Id { get; set; }

        [JsonPropertyName("codigo")]
        public int Codigo { get; set; }

        [JsonPropertyName("nombre")]
        public string? Nombre { get; set; }

        [JsonPropertyName("tipo")]
        public string? Tipo { get; set; }

        [JsonPropertyName("grupo")]
        public int? Grupo { get; set; }

        [JsonPropertyName("condicion")]
        public string? Condicion { get; set; }

        /// <summary>
        /// Valor and Cantidad are strings rather than numbers, so whatever they hold passes through
        /// this type unparsed, and any numeric use must convert them first.
        /// </summary>
        [JsonPropertyName("valor")]
        public string? Valor { get; set; }

        [JsonPropertyName("cantidad")]
        public string? Cantidad { get; set; }

        [JsonPropertyName("baja")]
        public bool? Baja { get; set; }

        [JsonPropertyName("codigoArca")]
        public string? CodigoArca { get; set; }

        /// <summary>
        /// Each Lsd flag is a separate non-nullable bool with its own JSON key. A new flag needs
        /// both the property and a distinct attribute name, or it will not follow the camelCase
        /// keys set here.
        /// </summary>
        [JsonPropertyName("lsdRepite")]
        public bool LsdRepite { get; set; }

        [JsonPropertyName("lsdSipaAp")]
        public bool LsdSipaAp { get; set; }

        [JsonPropertyName("lsdSipaCont")]
        public bool LsdSipaCont { get; set; }

        [JsonPropertyName("lsdInssjypAp")]
        public bool LsdInssjypAp { get; set; }

        [JsonPropertyName("lsdInssjypCont")]
        public bool LsdInssjypCont { get; set; }

        [JsonPropertyName("lsdOsAp")]
        public bool LsdOsAp { get; set; }

        [JsonPropertyName("lsdOsCont")]
        public bool LsdOsCont { get; set; }

        [JsonPropertyName("lsdFsrAp")]
        public bool LsdFsrAp { get; set; }

        [JsonPropertyName("lsdFsrCont")]
        public bool LsdFsrCont { get; set; }

        [JsonPropertyName("lsdAsigfamCont")]
        public bool LsdAsigfamCont { get; set; }

        [JsonPropertyName("lsdFneCont")]
        public bool LsdFneCont { get; set; }

        [JsonPropertyName("lsdLrtCont")]
        public bool LsdLrtCont { get; set; }

        [JsonPropertyName("lsdRegdifAp")]
        public bool LsdRegdifAp { get; set; }

        [JsonPropertyName("lsdRegespAp")]
        public bool LsdRegespAp { get; set; }

        [JsonPropertyName("rubro")]
        public string? Rubro { get; set; }

        [JsonPropertyName("derivadoCct")]
        public bool DerivadoCct { get; set; }
    }
}
