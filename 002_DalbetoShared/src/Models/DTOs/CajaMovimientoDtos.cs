/*
 * Describe the request, reply and listing for a cash movement, plus the data for changing a
 * movement's payment types. A create request carries one Importe and an optional list of inline
 * payments. The reply returns the new Id and Numero with an optional NombreReporte.
 * CambiarPagoInfoDto gathers the current payments, warnings and an optional Bloqueo text before
 * the change, and CambiarPagoConfirmarResultDto returns the movement with its TotalPagos.
 */
using System;
using System.Collections.Generic;

namespace Dalbeto.Shared.Models.DTOs
{
    public class CajaMovimientoCreateDto
    {
        public string? Motivo { get; set; }
        public decimal Importe { get; set; }
        public long? IdPuesto { get; set; }
        /// <summary>
        /// Nullable, unlike the lists in CambiarPagoInfoDto: a request may omit it or send null, so
        /// readers must check before iterating.
        /// </summary>
        public List<CajaPagoInlineDto>? Pagos { get; set; }
    }

    public class CajaPagoInlineDto
    {
        public long? IdTipoPago { get; set; }
        public decimal Importe { get; set; }
        public decimal? ImporteOriginal { get; set; }
        public decimal? Cotizacion { get; set; }
    }

    public class CajaMovimientoResultDto
    {
        public long Id { get; set; }
        public decimal Numero { get; set; }
        public string? NombreReporte { get; set; }
    }

    public class PagoSimpleDto
    {
        public string? Nombre { get; set; }
        public decimal Importe { get; set; }
    }

    public class CajaMovimientoListDto
    {
        public long Id { get; set; }
        public DateTime? Fecha { get; set; }
        public string? Tipo { get; set; }
        public decimal? Numero { get; set; }
        public decimal? Pv { get; set; }
        public decimal? Total { get; set; }
        public string? Observacion { get; set; }
        public string? OpeNombre { get; set; }
    }

    // ===== CambiarTipoPago =====
    public class CambiarPagoInfoDto
    {
        public long IdMovimiento { get; set; }
        public string? Comprobante { get; set; }
        public string? Cliente { get; set; }
        public long? IdCliente { get; set; }
        public decimal TotalAPagar { get; set; }
        /// <summary>
        /// Both lists start empty, so a new instance can be filled with Add without a null check.
        /// </summary>
        public List<string> Advertencias { get; set; } = new();
        public List<CambiarPagoDetalleDto> PagosActuales { get; set; } = new();
        public string? Bloqueo { get; set; }
    }

    public class CambiarPagoDetalleDto
    {
        public string? Nombre { get; set; }
        public decimal Importe { get; set; }
    }

    public class CambiarPagoConfirmarResultDto
    {
        public long IdMovimiento { get; set; }
        public string? Comprobante { get; set; }
        public decimal TotalPagos { get; set; }
    }
}
