using System.Text.Json.Serialization;

namespace Dalbeto.Shared.Models.DTOs
{
    /// <summary>
    /// Depósito genérico (tabla Depositos, Baja lógico).
    /// </summary>
    public class DepositoDto
    {
        /// <summary>
        /// JsonPropertyName fixes the camelCase wire names whatever naming policy the serializer
        /// uses.
        /// </summary>
        [JsonPropertyName("id")]
        public long Id { get; set; }

        [JsonPropertyName("nombre")]
        public string? Nombre { get; set; }

        [JsonPropertyName("baja")]
        public bool? Baja { get; set; }
    }

    /// <summary>
    /// Body de alta de depósito (solo el nombre).
    /// </summary>
    public class DepositoCreateDto
    {
        /// <summary>
        /// DepositoUpdateDto inherits this member with the same "nombre" key, so an update body
        /// carries id, nombre and baja.
        /// </summary>
        [JsonPropertyName("nombre")]
        public string Nombre { get; set; } = string.Empty;
    }

    /// <summary>
    /// Body de modificación de depósito (baja opcional).
    /// </summary>
    public class DepositoUpdateDto : DepositoCreateDto
    {
        [JsonPropertyName("id")]
        public long Id { get; set; }

        /// <summary>
        /// Baja is nullable, so an omitted value (null) stays distinct from false.
        /// </summary>
        [JsonPropertyName("baja")]
        public bool? Baja { get; set; }
    }
}
