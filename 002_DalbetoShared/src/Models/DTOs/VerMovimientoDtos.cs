namespace Dalbeto.Shared.Models.DTOs;

/// <summary>Detalle completo de un comprobante para la pantalla "Ver movimiento" (equivalente a VisualizarMovimiento del frontend WinForms).</summary>
public class VerMovimientoDto
{
    public long Id { get; set; }
    public string? NumFactura { get; set; }
    public DateTime? Fecha { get; set; }
    public string? NombreCliente { get; set; }
    public string? NombreVendedor { get; set; }
    public string? Cae { get; set; }

    /// <summary>
    /// The totals are non-nullable and default to 0. The discount fields below are nullable, so a
    /// missing discount is null rather than 0.
    /// </summary>
    public decimal Neto { get; set; }
    public decimal Exento { get; set; }
    public decimal Total { get; set; }
    public decimal Impuestos { get; set; }
    public decimal PagosCuenta { get; set; }
    public decimal? DescuentoPorcentaje { get; set; }
    public decimal? DescuentoImporte { get; set; }
    public string? Observacion { get; set; }
    public string? ComprobanteAsociado { get; set; } // Descripcion ("TipoComprobante PV-Numero") de la factura de origen, para NC/ND
    public bool VerEstados { get; set; }
    public bool VerCambiar { get; set; }
    /// <summary>
    /// The default holds four empty strings so indexes 0 to 3 exist. On deserialization
    /// System.Text.Json replaces this list by default, so the incoming array can have any length.
    /// </summary>
    public List<string> Estados { get; set; } = new() { "", "", "", "" }; // Hasta 4 estados de la venta

    /// <summary>
    /// ImpuestosComprobante, PagosMovimiento and Renglones start empty. Receipts and payments
    /// (EsRecibo) fill ComprobantesPagados instead.
    /// </summary>
    public List<ImpuestoComprobanteDto> ImpuestosComprobante { get; set; } = new();
    public List<PagoMovimientoDto> PagosMovimiento { get; set; } = new();
    public List<RenglonDto> Renglones { get; set; } = new();

    /// <summary>
    /// En recibos/pagos: los comprobantes que este recibo/pago da por cancelados (con PV-Numero, tipo, fecha y el importe pagado con este recibo). Vacio en los demas.
    /// </summary>
    public List<RecPagDetalleDto> ComprobantesPagados { get; set; } = new();

    public bool EsRecibo { get; set; } // true si TipoMovimiento.TipoComprobante es MovimientoCuentaCliente/MovimientoCuentaProveedor (es un recibo o pago de factura), no un comprobante con impuestos/pagos/renglones propios
}

public class RecPagDetalleDto
{
    public long Id { get; set; }
    /// <summary>
    /// IdMovimientoOriginal is nullable, so a row can carry no link to the original movement.
    /// </summary>
    public long? IdMovimientoOriginal { get; set; }
    public string? Comprobante { get; set; }  // mismo armado que la grilla de comprobantes: tipo + " " + pv + "-" + numero
    public DateTime? Fecha { get; set; }
    public decimal? ImporteOriginal { get; set; }  // Importe del comprobante original (pendiente) en el momento del pago
    public decimal? ImportePagado { get; set; }    // Importe de este REC/PAG a ese comprobante original
}

public class ImpuestoComprobanteDto
{
    public long Id { get; set; }
    public string? Nombre { get; set; }
    public decimal? TotalNeto { get; set; }
    public decimal? Total { get; set; }
}

public class PagoMovimientoDto
{
    public long Id { get; set; }
    public string? Nombre { get; set; } // Nombre del tipo de pago, o del tipo X movimiento (VentasCobranzasAnticipos) si el pago es un anticipo/NC de otro comprobante
    public decimal? ImporteOriginal { get; set; }
    /// <summary>
    /// Cotizacion is stored next to ImporteOriginal and Importe so the amount in the payment's
    /// currency and the converted amount can both be shown.
    /// </summary>
    public decimal? Cotizacion { get; set; }
    public decimal? Importe { get; set; }
}

public class RenglonDto
{
    public long Id { get; set; }
    public decimal? Cantidad { get; set; }
    public string? Descripcion { get; set; }
    public decimal? Neto { get; set; }
    public decimal? Porcentaje { get; set; } // % IVA
    public decimal? Precio { get; set; }
    public decimal? Importe { get; set; }
    public string? Deposito { get; set; }
    public decimal? Descuento { get; set; } // Importe de descuento del renglon
    public decimal? PrecioDescuento { get; set; } // Precio luego del descuento del renglon
}
