/*
 * Carry customer or supplier data in two shapes. ClienteDto is a full record whose JSON names are
 * fixed in camelCase by JsonPropertyName. CliProvListDto is a lighter row for listings with no
 * attributes, so its JSON names follow whatever naming policy the serializer uses. Both put
 * display names beside ids, so a reader can show a province or contribuyente without another
 * lookup.
 */
using System.Text.Json.Serialization;

namespace Dalbeto.Shared.Models.DTOs
{
    public class ClienteDto
    {
        /// <summary>
        /// Only Id is non-nullable; every other field may be null, so Baja can be true, false or
        /// null.
        /// </summary>
        [JsonPropertyName("id")] public long Id { get; set; }
        [JsonPropertyName("codigo")] public string? Codigo { get; set; }
        [JsonPropertyName("nombre")] public string? Nombre { get; set; }
        [JsonPropertyName("direccion")] public string? Direccion { get; set; }
        [JsonPropertyName("tipoCliente")] public long? TipoCliente { get; set; }
        [JsonPropertyName("idProvincia")] public long? IdProvincia { get; set; }
        [JsonPropertyName("provinciaNombre")] public string? ProvinciaNombre { get; set; }
        [JsonPropertyName("localidad")] public string? Localidad { get; set; }
        [JsonPropertyName("idZonaReparto")] public long? IdZonaReparto { get; set; }
        [JsonPropertyName("diasReparto")] public string? DiasReparto { get; set; }
        [JsonPropertyName("cp")] public string? Cp { get; set; }
        [JsonPropertyName("idContribuyente")] public long? IdContribuyente { get; set; }
        [JsonPropertyName("contribuyenteNombre")] public string? ContribuyenteNombre { get; set; }
        [JsonPropertyName("telefono")] public string? Telefono { get; set; }
        [JsonPropertyName("idListaPrecios")] public long? IdListaPrecios { get; set; }
        [JsonPropertyName("listaPreciosNombre")] public string? ListaPreciosNombre { get; set; }
        [JsonPropertyName("idTipoDoc")] public long? IdTipoDoc { get; set; }
        [JsonPropertyName("tipoDocNombre")] public string? TipoDocNombre { get; set; }
        [JsonPropertyName("nroDocumento")] public long? NroDocumento { get; set; }
        [JsonPropertyName("baja")] public bool? Baja { get; set; }
        [JsonPropertyName("email")] public string? Email { get; set; }
        /// <summary>
        /// Coordinates use decimal, so they keep their exact decimal digits instead of binary
        /// floating-point rounding.
        /// </summary>
        [JsonPropertyName("latitud")] public decimal? Latitud { get; set; }
        [JsonPropertyName("longitud")] public decimal? Longitud { get; set; }
        [JsonPropertyName("saldo")] public decimal? Saldo { get; set; }
        [JsonPropertyName("legacyId")] public long? LegacyId { get; set; }
    }

    public class CliProvListDto
    {
        public long Id { get; set; }
        public string? Codigo { get; set; }
        public string? Nombre { get; set; }
        public string? Direccion { get; set; }
        public decimal? Saldo { get; set; }
        public long? TipoCliente { get; set; }
        public string? ProvinciaNombre { get; set; }
        public string? Localidad { get; set; }
        public string? Cp { get; set; }
        public string? Telefono { get; set; }
        /// <summary>
        /// Named TipoDocumentoNombre here but TipoDocNombre in ClienteDto, so copying between the
        /// two types needs an explicit mapping for this field.
        /// </summary>
        public string? TipoDocumentoNombre { get; set; }
        public long? NroDocumento { get; set; }
        public string? ContribuyenteNombre { get; set; }
        /// <summary>
        /// DocumentoCompleto and DireccionCompleta are ready-made text; how they are composed is
        /// decided by whoever fills them.
        /// </summary>
        public string? DocumentoCompleto { get; set; }
        public string? DireccionCompleta { get; set; }
    }
}
