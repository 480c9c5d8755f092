using System.Text.Json.Serialization;

namespace Dalbeto.Shared.Models.DTOs
{
    /// <summary>
    /// Configuración de impresión de etiquetas de código de barras:
    /// tamaño de etiqueta, cantidad en columnas, y datos a imprimir
    /// (descripción / precio / código) con qué código usar.
    /// </summary>
    public class EtiquetaConfigDto
    {
        /// <summary>Ancho de la etiqueta en mm.</summary>
        [JsonPropertyName("anchoMm")]
        public decimal AnchoMm { get; set; } = 50;

        /// <summary>Alto de la etiqueta en mm.</summary>
        [JsonPropertyName("altoMm")]
        public decimal AltoMm { get; set; } = 25;

        /// <summary>Margen interno de la etiqueta en mm.</summary>
        [JsonPropertyName("margenMm")]
        public decimal MargenMm { get; set; } = 2;

        /// <summary>Cantidad de etiquetas por fila en la impresora.</summary>
        [JsonPropertyName("columnas")]
        public int Columnas { get; set; } = 1;

        /// <summary>Separación horizontal entre etiquetas en mm.</summary>
        [JsonPropertyName("separacionMm")]
        public decimal SeparacionMm { get; set; } = 2;

        /// <summary>Alto de la barra del código de barras en mm.</summary>
        [JsonPropertyName("altoBarrasMm")]
        public decimal AltoBarrasMm { get; set; } = 10;

        /// <summary>
        /// The three visibility flags default to true, and System.Text.Json keeps that initializer
        /// when the JSON omits them.
        /// </summary>
        [JsonPropertyName("mostrarDescripcion")]
        public bool MostrarDescripcion { get; set; } = true;

        [JsonPropertyName("mostrarPrecio")]
        public bool MostrarPrecio { get; set; } = true;

        /// <summary>
        /// This only says whether a code prints. Which code is used comes from OrigenCodigo, and
        /// any other string than the three listed there is not mapped in this type.
        /// </summary>
        [JsonPropertyName("mostrarCodigo")]
        public bool MostrarCodigo { get; set; } = true;

        /// <summary>Tamaño de la descripción en pt.</summary>
        [JsonPropertyName("fuenteDescripcion")]
        public decimal FuenteDescripcion { get; set; } = 7;

        /// <summary>Tamaño del precio en pt.</summary>
        [JsonPropertyName("fuentePrecio")]
        public decimal FuentePrecio { get; set; } = 10;

        /// <summary>
        /// Qué código se usa como número a imprimir en la etiqueta.
        /// "codigo" = CodigoPrincipal; "barra" = CodigoBarras; "interno" = CodigoInterno.
        /// </summary>
        [JsonPropertyName("origenCodigo")]
        public string OrigenCodigo { get; set; } = "codigo";
    }
}
