using System.Text.Json.Serialization;

namespace Dalbeto.Shared.Models.DTOs
{
    /// <summary>
    /// Resultado de la impresión de etiquetas. <see cref="Ok"/> = false
    /// cuando la impresión no se pudo realizar; <see cref="Mensaje"/> lleva el aviso o el motivo.
    /// </summary>
    public class EtiquetaPrintResultDto
    {
        [JsonPropertyName("ok")]
        public bool Ok { get; set; }

        [JsonPropertyName("mensaje")]
        public string? Mensaje { get; set; }

        /// <summary>
        /// A success may still carry a warning, so Ok = true with a non-null Mensaje is a valid
        /// result.
        /// </summary>
        public static EtiquetaPrintResultDto Exito(string? aviso = null) =>
            new() { Ok = true, Mensaje = aviso };

        /// <summary>
        /// Ok is always false here, and Mensaje holds the reason.
        /// </summary>
        public static EtiquetaPrintResultDto Error(string motivo) =>
            new() { Ok = false, Mensaje = motivo };
    }
}
