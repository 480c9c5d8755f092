/*
 * Groups a cash register summary: the register's own data, its movement list, and totals per
 * payment type and per movement type. The three lists start empty rather than null, so a summary
 * with no movements still serializes them as empty arrays. Caja, however, is marked null! and has
 * no default.
 */
using System;
using System.Collections.Generic;

namespace Dalbeto.Shared.Models.DTOs
{
    public class ResumenCajaDto
    {
        public CajaInfoDto Caja { get; set; } = null!;
        public List<VistaMovimientoDto> Movimientos { get; set; } = new();
        public List<TipoPagoResumenDto> ResumenTipoPago { get; set; } = new();
        public List<TipoMovimientoResumenDto> ResumenTipoMovimiento { get; set; } = new();
    }

    public class CajaInfoDto
    {
        public long Id { get; set; }
        public decimal? Numero { get; set; }
        public DateTime? FechaApertura { get; set; }
        public DateTime? FechaCierre { get; set; }
    }

    public class TipoPagoResumenDto
    {
        public string Nombre { get; set; } = null!;
        public decimal? Importe { get; set; }
        public decimal? Original { get; set; }
    }

    public class TipoMovimientoResumenDto
    {
        public string Nombre { get; set; } = null!;
        public decimal? Importe { get; set; }
    }
}
