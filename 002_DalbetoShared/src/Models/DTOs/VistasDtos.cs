/*
 * Carries data as plain property bags with no behavior beyond computed totals: rows for checks,
 * cuenta corriente entries and their related vouchers, card coupons, price lists, full voucher
 * lines and bank transfers, plus query parameters, raw sync rows and a transfer page bundle. Most
 * fields are nullable, so a missing column or JSON value stays null. The computed InteresTotal and
 * Total have no setter, so System.Text.Json writes them but ignores them when reading.
 */
using System;
using System.Collections.Generic;

namespace Dalbeto.Shared.Models.DTOs
{
    /// <summary>
    /// Pv and Numero are decimal here and in the coupon, line and transfer rows, but long in the
    /// cuenta corriente rows, so moving values between them needs an explicit conversion.
    /// </summary>
    public class VistaChequeDto
    {
        public long Id { get; set; }
        public DateTime? Fecha { get; set; }
        public DateTime? FechaCobro { get; set; }
        public string? NroCheque { get; set; }
        public string? Nombre { get; set; }
        public decimal? Importe { get; set; }
        public string? Tipo { get; set; }
        public string? Letra { get; set; }
        public decimal? Pv { get; set; }
        public decimal? Numero { get; set; }
        public string? Cliprov { get; set; }     // Código del cliente
    }

    public class VistaCtascteDto
    {
        public long Id { get; set; }
        public long? IdCliprov { get; set; }
        public long? IdMovimiento { get; set; }
        public DateTime? Fecha { get; set; }
        public DateTime? FechaVencimiento { get; set; }
        public long? Cuota { get; set; }
        public decimal? Importe { get; set; }
        public string? Tipo { get; set; }
        public string? Letra { get; set; }
        public long? Pv { get; set; }
        public long? Numero { get; set; }
        public decimal? SaldoAcumuladoTotal { get; set; }
        public string? Operador { get; set; }
        public long? IdRecibo { get; set; }
        /// <summary>
        /// Estado is a nullable bool and so has three states: true, false and unknown.
        /// </summary>
        public bool? Estado { get; set; }
        public bool TieneRelacionados { get; set; }
        public string? Modelo { get; set; }
        // Saldo calculado server-side (importe - SUM(ctacte_det.importe)).
        public decimal SaldoPendiente { get; set; }

        // Moras y punitorios: calculados server-side sobre el saldo
        // segun la config de interesesmora. DiasMora 0 / montos 0 = sin deuda de interés.
        public int DiasMora { get; set; }
        public decimal Interes { get; set; }
        public decimal InteresPunitorio { get; set; }
        /// <summary>
        /// Recomputed from the two fields on each read, for example 45.00 + 7.50 = 52.50.
        /// </summary>
        public decimal InteresTotal => Interes + InteresPunitorio;
    }

    public class InteresesClienteDto
    {
        /// <summary>
        /// Comprobantes and MaxDiasMora default to 0, and Total adds the two amounts on each read,
        /// for example Interes 120.40 and Punitorio 30.10 give 150.50.
        /// </summary>
        public decimal Interes { get; set; }
        public decimal Punitorio { get; set; }
        public decimal Total => Interes + Punitorio;
        public int Comprobantes { get; set; }
        public int MaxDiasMora { get; set; }
    }

    // Query params compartidos para cta cte / cheques / cupones
    // de tarjeta: cliente y ventana temporal.
    public class CtasCtesQueryDto
    {
        /// <summary>
        /// All three fields are non-nullable, so an unset date stays DateTime.MinValue and an unset
        /// client stays 0, which can't be told apart from those real values.
        /// </summary>
        public long IdCliente { get; set; }
        public DateTime FechaDesde { get; set; }
        public DateTime FechaHasta { get; set; }
    }

    // Rows crudas de ctactes para sincronizar, sin agregacion ni filtro de saldo.
    public class CtaCteSyncDto
    {
        /// <summary>
        /// Unlike VistaCtascteDto it carries the operator as IdOperador instead of a name and has
        /// no saldo or interest fields.
        /// </summary>
        public long Id { get; set; }
        public long? IdCliprov { get; set; }
        public long? IdMovimiento { get; set; }
        public DateTime? Fecha { get; set; }
        public DateTime? FechaVencimiento { get; set; }
        public long? Cuota { get; set; }
        public decimal? Importe { get; set; }
        public long? IdOperador { get; set; }
        public long? IdRecibo { get; set; }
        public bool? Estado { get; set; }
        public long? IdCtacte { get; set; }
        public bool? Ready { get; set; }
    }

    // Comprobante relacionado a un cargo de cuenta corriente (FACTURA o RECIBO).
    public class CtacteRelacionadoDto
    {
        public long Id { get; set; }
        public DateTime? Fecha { get; set; }
        public string? Tipo { get; set; }
        public string? Letra { get; set; }
        public long? Pv { get; set; }
        public long? Numero { get; set; }
        public decimal? Importe { get; set; }
    }

    // Cupones de tarjeta del cliente.
    public class VistaCuponTarjetaDto
    {
        public long Id { get; set; }
        public string? Nombre { get; set; }
        public string? NroCupon { get; set; }
        public string? NroLote { get; set; }
        public decimal? Importe { get; set; }
        public DateTime? Fecha { get; set; }
        public string? Tipo { get; set; }
        public string? Letra { get; set; }
        public decimal? Pv { get; set; }
        public decimal? Numero { get; set; }
        public string? NombreCliprov { get; set; }
        public bool? Estado { get; set; }
    }

    public class VistaListaPrecioDto
    {
        /// <summary>
        /// Has no row Id; a row is identified only by the fields it carries, such as IdArticulo and
        /// IdListaPrecios.
        /// </summary>
        public long IdArticulo { get; set; }
        public string? Codigo { get; set; }
        public string? Nombre { get; set; }
        public decimal? Costo { get; set; }
        public string? SiglaCosto { get; set; }
        public string? Lista { get; set; }
        public decimal? Precio { get; set; }
        public string? SiglaPrecio { get; set; }
        public long? IdListaPrecios { get; set; }
        public long? IdMoneda { get; set; }
    }

    public class VistaRenglonCompletoDto
    {
        public long Id { get; set; }
        public long? IdMovimiento { get; set; }
        public long? IdArticulo { get; set; }
        public long? IdArticuloPadre { get; set; }
        public string? Descripcion { get; set; }
        public decimal? Cantidad { get; set; }
        public string? Nombre { get; set; }
        public long? IdDeposito { get; set; }
        public string? Deposito { get; set; }
        public decimal? Neto { get; set; }
        public decimal? Precio { get; set; }
        public decimal? Importe { get; set; }
        public string? Tipo { get; set; }
        public string? Letra { get; set; }
        public decimal? Pv { get; set; }
        public decimal? Numero { get; set; }
        public decimal? Nostock { get; set; }
        public DateTime? Fecha { get; set; }
        /// <summary>
        /// PorcIva is text, so arithmetic on it needs parsing first.
        /// </summary>
        public string? PorcIva { get; set; }
        public string? Codigo { get; set; }
        public string? CliprovNombre { get; set; }
        public string? Observacion { get; set; }
    }

    public class VistaTransferenciaDto
    {
        public long Id { get; set; }
        public string? NroTransferencia { get; set; }
        public decimal? Importe { get; set; }
        public string? Descripcion { get; set; }
        public string? NroCuenta { get; set; }
        public string? Nombre { get; set; }
        public DateTime? Fecha { get; set; }
        public string? Tipo { get; set; }
        public string? Letra { get; set; }
        public decimal? Pv { get; set; }
        public decimal? Numero { get; set; }
        public string? NombreCliente { get; set; }
    }

    public class TransferenciaCreateDto
    {
        public long IdCuenta { get; set; }
        /// <summary>
        /// Defaults to empty, so an omitted value arrives as "" rather than null, while Origen may
        /// be null.
        /// </summary>
        public string NroTransferencia { get; set; } = string.Empty;
        public decimal Importe { get; set; }
        public string? Origen { get; set; }
    }

    public class TransferenciaPageDataDto
    {
        /// <summary>
        /// Both lists start empty, so a page with no data serializes as [] rather than null; the
        /// totals are set independently and are not computed from the lists here.
        /// </summary>
        public List<CuentaBancariaDto> Cuentas { get; set; } = new();
        public List<VistaTransferenciaDto> Transferencias { get; set; } = new();
        public decimal TotalAPagar { get; set; }
        public decimal TotalTransferencias { get; set; }
    }
}
