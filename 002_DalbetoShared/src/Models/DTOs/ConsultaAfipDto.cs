/*
 * Hold the result of looking up one voucher at AFIP next to the locally stored values, so the two
 * can be compared. Identifying fields come first, then the AFIP side, the local side and four
 * message lists. Fields ending in Afip and Local form pairs, such as CaeAfip and CaeLocal.
 */
using System;
using System.Collections.Generic;

namespace Dalbeto.Shared.Models.DTOs
{
    /// <summary>
    /// Resultado de la consulta a AFIP + comparación con datos locales.
    /// </summary>
    public class ConsultaAfipDto
    {
        public long IdMovimiento { get; set; }
        public string? Comprobante { get; set; }
        public long CuitEmisor { get; set; }
        public int TipoCmpAfip { get; set; }
        public long PtoVta { get; set; }
        public long NroCmp { get; set; }

        // Datos de AFIP
        public bool Encontrado { get; set; }
        public string? Resultado { get; set; }
        public string? CaeAfip { get; set; }
        /// <summary>
        /// VtoCaeAfip and FechaProceso are strings while FechaAfip is a DateTime, so date formats
        /// differ within this section.
        /// </summary>
        public string? VtoCaeAfip { get; set; }
        public string? EmisionTipo { get; set; }
        public DateTime? FechaAfip { get; set; }
        public string? FechaProceso { get; set; }
        public decimal ImporteTotalAfip { get; set; }
        public decimal ImporteNetoAfip { get; set; }
        public decimal ImporteIvaAfip { get; set; }
        public decimal ImporteTributosAfip { get; set; }
        public decimal ImporteExentoAfip { get; set; }
        public int DocTipoAfip { get; set; }
        public long DocNroAfip { get; set; }
        public string? Moneda { get; set; }
        public decimal Cotizacion { get; set; }

        // Datos locales
        public string? CaeLocal { get; set; }
        public string? VtoCaeLocal { get; set; }
        public DateTime? FechaLocal { get; set; }
        public decimal ImporteTotalLocal { get; set; }
        public long DocNroLocal { get; set; }
        public string? Cliente { get; set; }

        // Alertas y diferencias
        public List<string> Observaciones { get; set; } = new();
        public List<string> Errores { get; set; } = new();
        public List<string> Eventos { get; set; } = new();
        public List<string> Diferencias { get; set; } = new();
    }
}
