/*
 * Carries a table booking request, an availability check for a table over a time range, and the
 * answer to that check. The create and check shapes use the same idMesa, fechaInicio and fechaFin
 * keys, so the same range values can be sent to both.
 */
using System;
using System.Text.Json.Serialization;

namespace Dalbeto.Shared.Models.DTOs
{
    public class ReservaCreateDto
    {
        [JsonPropertyName("idMesa")]
        public long IdMesa { get; set; }

        [JsonPropertyName("fechaInicio")]
        public DateTime FechaInicio { get; set; }

        [JsonPropertyName("fechaFin")]
        public DateTime FechaFin { get; set; }

        [JsonPropertyName("idCliente")]
        public long? IdCliente { get; set; }

        /// <summary>
        /// CantidadPersonas is a plain int, so an omitted value reads as 0.
        /// </summary>
        [JsonPropertyName("cantidadPersonas")]
        public int CantidadPersonas { get; set; }

        [JsonPropertyName("telefono")]
        public string? Telefono { get; set; }

        [JsonPropertyName("notas")]
        public string? Notas { get; set; }
    }

    public class VerificarDisponibilidadDto
    {
        [JsonPropertyName("idMesa")]
        public long IdMesa { get; set; }

        [JsonPropertyName("fechaInicio")]
        public DateTime FechaInicio { get; set; }

        [JsonPropertyName("fechaFin")]
        public DateTime FechaFin { get; set; }

        //Para excluir una reserva al editarla
        [JsonPropertyName("excluirReservaId")]
        public long? ExcluirReservaId { get; set; }
    }

    public class DisponibilidadResponseDto
    {
        /// <summary>
        /// Mensaje is nullable, so an answer may carry only the Disponible flag.
        /// </summary>
        [JsonPropertyName("disponible")]
        public bool Disponible { get; set; }

        [JsonPropertyName("mensaje")]
        public string? Mensaje { get; set; }
    }
}
