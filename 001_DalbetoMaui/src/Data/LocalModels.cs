/*
 * Plain data classes made only of auto-properties, with no behavior. Most carry a local Id plus a
 * nullable ServerId, and a PendienteSync flag that new instances get as true; LocalCtaCte is the
 * exception, where the flag starts false. Other classes, such as the article, route-sheet and
 * motive types, carry only a LastSyncAt timestamp instead, and LocalHojaRutaParadaDeuda has
 * neither. Links between records are plain long keys with no navigation properties, so any joining
 * is left to the code that queries them.
 */
namespace Dalbeto.Maui.Data;

/// <summary>
/// LocalCtaCte has no ServerId; IdCtacte is a separate nullable id next to the local Id. Its
/// PendienteSync defaults to false, unlike every other class here, where the default is true.
/// </summary>
public class LocalCtaCte
{
    public long Id { get; set; }
    public long? CliprovId { get; set; }
    public long? MovimientoId { get; set; }
    public DateTime? Fecha { get; set; }
    public DateTime? FechaVencimiento { get; set; }
    public long? Cuota { get; set; }
    public decimal? Importe { get; set; }
    public long? OperadorId { get; set; }
    public long? ReciboId { get; set; }
    /// <summary>
    /// Estado and Ready are nullable bools, so each has three states: null, true or false. A test
    /// such as Estado == true treats null the same as false.
    /// </summary>
    public bool? Estado { get; set; }
    public long? IdCtacte { get; set; }
    public bool? Ready { get; set; }
    public long? MovimientoLocalId { get; set; }
    public long? IdPago { get; set; }
    public bool PendienteSync { get; set; } = false;
}

public class LocalCaja
{
    public long Id { get; set; }
    public long? ServerId { get; set; }
    public long? PuestoId { get; set; }
    public long? OperadorId { get; set; }
    public long? AgrupadorCaja { get; set; }
    public string? AgrupadorCajaNombre { get; set; }
    public decimal? Numero { get; set; }
    public DateTime? FechaApertura { get; set; }
    public DateTime? FechaCierre { get; set; }
    /// <summary>
    /// MontoInicial is non-nullable and starts at 0, while MontoFinal and FechaCierre are nullable,
    /// so a row can hold an opening amount with no closing values yet.
    /// </summary>
    public decimal MontoInicial { get; set; }
    public decimal? MontoFinal { get; set; }
    public string? Estado { get; set; }
    /// <summary>
    /// LastSyncAt is a non-nullable DateTime, so until assigned it holds DateTime.MinValue rather
    /// than null. This class carries it alongside PendienteSync.
    /// </summary>
    public DateTime LastSyncAt { get; set; }
    public bool PendienteSync { get; set; } = true;
}

public class LocalCheque
{
    public long Id { get; set; }
    public long? ServerId { get; set; }
    public long? BancoId { get; set; }
    public string? NroCheque { get; set; }
    public DateTime? FechaEmision { get; set; }
    public DateTime? FechaVencimiento { get; set; }
    /// <summary>
    /// Importe is a non-nullable decimal, so a new instance reads 0 until set. Decimal keeps
    /// amounts such as 0.10 exact in base 10.
    /// </summary>
    public decimal Importe { get; set; }
    public string? Librador { get; set; }
    public string? Estado { get; set; }
    public long? MovimientoLocalId { get; set; }
    public bool PendienteSync { get; set; } = true;
}

public class LocalCuponTarjeta
{
    public long Id { get; set; }
    public long? ServerId { get; set; }
    public long? TarjetaId { get; set; }
    public string? NroCupon { get; set; }
    public string? NroAutorizacion { get; set; }
    public decimal Importe { get; set; }
    public int? Cuotas { get; set; }
    public DateTime? FechaAcreditacion { get; set; }
    public long? MovimientoLocalId { get; set; }
    public string? NombreTarjeta { get; set; }
    public string? NroLote { get; set; }
    public DateTime? Fecha { get; set; }
    public string? Tipo { get; set; }
    public string? Letra { get; set; }
    /// <summary>
    /// Pv and Numero are decimals here, while LocalHojaRuta has same-named fields as longs, so
    /// moving a value from here into that class needs an explicit cast.
    /// </summary>
    public decimal? Pv { get; set; }
    public decimal? Numero { get; set; }
    public string? NombreCliprov { get; set; }
    public bool? Estado { get; set; }
    public DateTime LastSyncAt { get; set; }
    public bool PendienteSync { get; set; } = true;
}

public class LocalEspera
{
    public long Id { get; set; }
    public long? ServerId { get; set; }
    public long? CliprovId { get; set; }
    public long? MesaId { get; set; }
    public long? OperadorId { get; set; }
    /// <summary>
    /// Fecha is non-nullable, so an instance created without it carries DateTime.MinValue.
    /// </summary>
    public DateTime Fecha { get; set; }
    public string? Estado { get; set; }
    public string? Observaciones { get; set; }
    public string? Nombre { get; set; }
    public long? PvId { get; set; }
    public long? ListaId { get; set; }
    public long? MonedaId { get; set; }
    public long? DepositoId { get; set; }
    public long? MovimientoAsociadoId { get; set; }
    public bool PendienteSync { get; set; } = true;
}

public class LocalPagoCuenta
{
    public long Id { get; set; }
    public long? ServerId { get; set; }
    /// <summary>
    /// CliprovId is non-nullable here and defaults to 0, while LocalEspera and LocalReserva keep it
    /// nullable. In this class, 0 rather than null marks an unset key.
    /// </summary>
    public long CliprovId { get; set; }
    public DateTime Fecha { get; set; }
    public decimal Importe { get; set; }
    public long? MedioPagoId { get; set; }
    public string? Observaciones { get; set; }
    public bool PendienteSync { get; set; } = true;
}

public class LocalRecPag
{
    public long Id { get; set; }
    public long? ServerId { get; set; }
    public long CliprovId { get; set; }
    public DateTime Fecha { get; set; }
    public string? Tipo { get; set; }
    public decimal Importe { get; set; }
    public string? Observaciones { get; set; }
    public bool PendienteSync { get; set; } = true;
}

public class LocalRenglonEspera
{
    public long Id { get; set; }
    public long? ServerId { get; set; }
    /// <summary>
    /// EsperaLocalId is a non-nullable plain long with no navigation property, so rows are grouped
    /// only by matching this value, and an unset one reads 0.
    /// </summary>
    public long EsperaLocalId { get; set; }
    public long ArticuloId { get; set; }
    /// <summary>
    /// ArticuloDescripcion starts as an empty string rather than null, so it can be read without a
    /// null check.
    /// </summary>
    public string ArticuloDescripcion { get; set; } = "";
    public decimal Cantidad { get; set; }
    public decimal PrecioUnitario { get; set; }
    /// <summary>
    /// Subtotal is stored, not computed, and nothing in this class ties it to Cantidad and
    /// PrecioUnitario. With Cantidad 2 and PrecioUnitario 150, it stays 0 until the caller sets
    /// 300.
    /// </summary>
    public decimal Subtotal { get; set; }
    public decimal? Neto { get; set; }
    public long? IvaId { get; set; }
    public long? DepositoId { get; set; }
    public bool PendienteSync { get; set; } = true;
}

public class LocalRenglonImpuesto
{
    public long Id { get; set; }
    public long? ServerId { get; set; }
    /// <summary>
    /// RenglonLocalId and Importe are required values, while ImpuestoId and Neto may be null, so a
    /// row can carry an amount without a net base.
    /// </summary>
    public long RenglonLocalId { get; set; }
    public long? ImpuestoId { get; set; }
    public decimal? Neto { get; set; }
    public decimal Importe { get; set; }
    public long? IdMesa { get; set; }
    public bool PendienteSync { get; set; } = true;
}

public class LocalReporteMovimiento
{
    public long Id { get; set; }
    public long? ServerId { get; set; }
    public long MovimientoLocalId { get; set; }
    public string? TipoReporte { get; set; }
    public DateTime FechaGenerado { get; set; }
    /// <summary>
    /// DatosJson is kept as a raw string; no parsing or validation happens in this class.
    /// </summary>
    public string? DatosJson { get; set; }
    public bool PendienteSync { get; set; } = true;
}

public class LocalReserva
{
    public long Id { get; set; }
    public long? ServerId { get; set; }
    public long? CliprovId { get; set; }
    public long? MesaId { get; set; }
    public DateTime FechaReserva { get; set; }
    public DateTime? FechaHora { get; set; }
    public int? Comensales { get; set; }
    public string? Estado { get; set; }
    public string? Observaciones { get; set; }
    public bool PendienteSync { get; set; } = true;
}

public class LocalStock
{
    public long Id { get; set; }
    public long? ServerId { get; set; }
    public long ArticuloId { get; set; }
    public long? DepositoId { get; set; }
    public decimal Cantidad { get; set; }
    public DateTime Fecha { get; set; }
    public string? TipoMovimiento { get; set; }
    public long? MovimientoLocalId { get; set; }
    public bool PendienteSync { get; set; } = true;
}

public class LocalTransferencia
{
    public long Id { get; set; }
    public long? ServerId { get; set; }
    /// <summary>
    /// Both deposit ids and ArticuloId are non-nullable, so any left unassigned read 0 rather than
    /// null.
    /// </summary>
    public long DepositoOrigenId { get; set; }
    public long DepositoDestinoId { get; set; }
    public long ArticuloId { get; set; }
    public decimal Cantidad { get; set; }
    public DateTime Fecha { get; set; }
    public long? OperadorId { get; set; }
    public string? Observaciones { get; set; }
    public bool PendienteSync { get; set; } = true;
}

public class LocalArticuloComponente
{
    public long Id { get; set; }
    public long IdArticuloPadre { get; set; }
    public long IdArticuloComponente { get; set; }
    public decimal Cantidad { get; set; }
    /// <summary>
    /// Baja is a nullable bool; a test such as Baja == true treats null the same as false.
    /// </summary>
    public bool? Baja { get; set; }
    public DateTime LastSyncAt { get; set; }
}

public class LocalArticuloOferta
{
    public long Id { get; set; }
    public long ArticuloId { get; set; }
    public decimal CantidadMinima { get; set; }
    public decimal Descuento { get; set; }
    /// <summary>
    /// TodasListas is a plain bool, so an instance that never sets it reads false.
    /// </summary>
    public bool TodasListas { get; set; }
    public DateTime LastSyncAt { get; set; }
}

public class LocalArticuloOfertaLista
{
    public long Id { get; set; }
    /// <summary>
    /// OfertaId and ListaPreciosId are plain keys with no navigation properties; matching them to
    /// other rows is up to the query that reads them.
    /// </summary>
    public long OfertaId { get; set; }
    public long ListaPreciosId { get; set; }
    public DateTime LastSyncAt { get; set; }
}

public class LocalHojaRuta
{
    public long Id { get; set; }
    public DateTime? Fecha { get; set; }
    public long? Pv { get; set; }
    public long? Numero { get; set; }
    public string? Observacion { get; set; }
    public long? IdOperador { get; set; }
    public string? Estado { get; set; }
    public DateTime? FechaSalida { get; set; }
    public DateTime? FechaRegreso { get; set; }
    public string? ObservacionCierre { get; set; }
    public DateTime LastSyncAt { get; set; }
}

public class LocalHojaRutaParada
{
    public long Id { get; set; }
    public long IdHojaRuta { get; set; }
    public long? IdMovimiento { get; set; }
    /// <summary>
    /// Orden is a non-nullable int, so rows created without it all share 0 and have no defined
    /// order among themselves.
    /// </summary>
    public int Orden { get; set; }
    public string? Estado { get; set; }
    public long? IdMotivo { get; set; }
    public DateTime? FechaHora { get; set; }
    public string? ReceptorNombre { get; set; }
    public string? ReceptorDocumento { get; set; }
    /// <summary>
    /// Latitud/Longitud and ClienteLatitud/ClienteLongitud are two separate nullable decimal pairs,
    /// so either pair can be present without the other.
    /// </summary>
    public decimal? Latitud { get; set; }
    public decimal? Longitud { get; set; }
    public string? FotoUrl { get; set; }
    public string? Observacion { get; set; }
    public long? IdCliprov { get; set; }
    public string? ClienteNombre { get; set; }
    public string? Direccion { get; set; }
    public string? Localidad { get; set; }
    public string? Telefono { get; set; }
    public decimal? ClienteLatitud { get; set; }
    public decimal? ClienteLongitud { get; set; }
    public string? Comprobante { get; set; }
    public decimal? Total { get; set; }
    public string? FotoPendiente { get; set; }
    /// <summary>
    /// SaldoPendiente and SaldoCuentaCorriente are non-nullable and start at 0, while
    /// ImporteCobrado is nullable. A null there means no amount was recorded, as distinct from an
    /// amount of zero.
    /// </summary>
    public decimal SaldoPendiente { get; set; }
    public decimal SaldoCuentaCorriente { get; set; }
    public long? IdMovimientoCobro { get; set; }
    public decimal? ImporteCobrado { get; set; }
    public DateTime LastSyncAt { get; set; }
}

public class LocalHojaRutaParadaDeuda
{
    /// <summary>
    /// This class has neither LastSyncAt nor PendienteSync, and all its keys are non-nullable, so
    /// unset keys read 0.
    /// </summary>
    public long Id { get; set; }
    public long IdParada { get; set; }
    public long IdMovimiento { get; set; }
    public long IdCliprov { get; set; }
    public string? Comprobante { get; set; }
    public DateTime? Fecha { get; set; }
    public DateTime? FechaVencimiento { get; set; }
    public decimal Saldo { get; set; }
}

public class LocalHojaRutaParadaRenglon
{
    public long Id { get; set; }
    public long IdParada { get; set; }
    public long IdRenglon { get; set; }
    public long? IdArticulo { get; set; }
    public string? Descripcion { get; set; }
    /// <summary>
    /// CantidadPedida and CantidadEntregada are both nullable, so null separates a missing quantity
    /// from a quantity of zero.
    /// </summary>
    public decimal? CantidadPedida { get; set; }
    public decimal? CantidadEntregada { get; set; }
    public long? IdMotivo { get; set; }
    public string? Observacion { get; set; }
    public DateTime LastSyncAt { get; set; }
}

public class LocalRepartoMotivo
{
    public long Id { get; set; }
    public string? Nombre { get; set; }
    /// <summary>
    /// AplicaA is a free string and Orden is nullable; nothing in this class restricts their
    /// values.
    /// </summary>
    public string? AplicaA { get; set; }
    public int? Orden { get; set; }
    public DateTime LastSyncAt { get; set; }
}
