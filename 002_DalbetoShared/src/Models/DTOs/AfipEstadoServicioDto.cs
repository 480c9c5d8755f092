using System.Collections.Generic;
namespace Dalbeto.Shared.Models.DTOs
{
    /// <summary>
    /// Estado de los servidores de AFIP (WSFE) y con qué entorno se está mirando, para la
    /// barra de estado de la facturación.
    /// </summary>
    public class AfipEstadoServicioDto
    {
        public bool Disponible { get; set; }

        /// <summary>
        /// Defaults to production, so an unfilled status is reported against the live environment
        /// and not a test environment.
        /// </summary>
        public string Entorno { get; set; } = "Produccion";
        public string? AppServer { get; set; } // AFIP: "OK" | "ERROR" | "NORESPONSE"
        public string? DbServer { get; set; }
        public string? AuthServer { get; set; }

        /// <summary>
        /// This is the elapsed time of the status query in milliseconds, shown with the
        /// availability so slow answers can be told apart from failures.
        /// </summary>
        public long MilisegundosRespuesta { get; set; }
        public string? Mensaje { get; set; }
    }

    /// <summary>
    /// Resultado de la prueba de certificado: Ok es el pasa/falla global y Pasos el detalle.
    /// </summary>
    public class AfipPruebaCertificadoDto
    {
        public bool Ok { get; set; }
        public string? Resumen { get; set; }
        public string? Sujeto { get; set; }
        public string? Emisor { get; set; }
        public System.DateTime? ValidoDesde { get; set; }
        public System.DateTime? ValidoHasta { get; set; }
        /// <summary>
        /// This is derived from ValidoHasta; a negative value means the certificate has already
        /// expired.
        /// </summary>
        public int? DiasParaVencer { get; set; }
        /// <summary>
        /// Both CUITs are reported so that a certificate issued for a different taxpayer than the
        /// business can be detected.
        /// </summary>
        public long? CuitCertificado { get; set; }
        public long? CuitComercio { get; set; }
        public System.DateTime? TicketVence { get; set; }
        public List<AfipPruebaPasoDto> Pasos { get; set; } = new();
        public List<AfipPuntoVentaDto> PuntosVenta { get; set; } = new();
    }

    public class AfipPruebaPasoDto
    {
        public string Nombre { get; set; } = "";
        public bool Ok { get; set; }
        public bool Advertencia { get; set; } // Ok y Advertencia a la vez = pasó pero requiere atención (p.ej. cerca del vencimiento)
        public string? Detalle { get; set; }
    }

    /// <summary>
    /// Punto de venta disponible para el comercio según AFIP.
    /// </summary>
    public class AfipPuntoVentaDto
    {
        public int Nro { get; set; }
        public string? EmisionTipo { get; set; } // p.ej. "CAE", "CAEA"
        public bool Bloqueado { get; set; }
        /// <summary>
        /// AFIP sends this date as raw text and it is kept unparsed; it is null or empty when the
        /// point of sale has not been retired.
        /// </summary>
        public string? FchBaja { get; set; }
    }
}
