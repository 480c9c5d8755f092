using System.Text.Json.Serialization;

namespace Dalbeto.Shared.Models.DTOs;

public class ParadaDto
{
    [JsonPropertyName("id")]
    public long Id { get; set; }

    [JsonPropertyName("idHojaRuta")]
    public long IdHojaRuta { get; set; }

    /// <summary>
    /// Null marks a collection-only stop (see EsCobranza). The parent's DeudaOtrosComprobantes
    /// excludes the Deuda entry whose IdMovimiento equals this value. When this is null, a long
    /// never equals null, so every Deuda entry counts as other debt.
    /// </summary>
    [JsonPropertyName("idMovimiento")]
    public long? IdMovimiento { get; set; }

    /// <summary>
    /// This is derived and ignored by JSON, so it is never sent or received. Setting IdMovimiento
    /// changes it.
    /// </summary>
    [JsonIgnore]
    public bool EsCobranza => IdMovimiento is null;

    [JsonPropertyName("orden")]
    public int Orden { get; set; }

    [JsonPropertyName("idMotivo")]
    public long? IdMotivo { get; set; }

    [JsonPropertyName("motivoNombre")]
    public string? MotivoNombre { get; set; }

    /// <summary>
    /// The value is a free string, not an enum, so it must match exactly one of the three listed
    /// values on both ends.
    /// </summary>
    [JsonPropertyName("estado")]
    public string Estado { get; set; } = "pendiente";   // pendiente | entregado | no_entregado

    [JsonPropertyName("fechaHora")]
    public DateTime? FechaHora { get; set; }

    [JsonPropertyName("receptorNombre")]
    public string? ReceptorNombre { get; set; }

    [JsonPropertyName("receptorDocumento")]
    public string? ReceptorDocumento { get; set; }

    [JsonPropertyName("latitud")]
    public decimal? Latitud { get; set; }

    [JsonPropertyName("longitud")]
    public decimal? Longitud { get; set; }

    [JsonPropertyName("fotoUrl")]
    public string? FotoUrl { get; set; }

    [JsonPropertyName("observacion")]
    public string? Observacion { get; set; }

    [JsonPropertyName("marcadoPor")]
    public long? MarcadoPor { get; set; }

    [JsonPropertyName("marcadoPorNombre")]
    public string? MarcadoPorNombre { get; set; }

    // ---- Cliente y dirección ----

    [JsonPropertyName("idCliprov")]
    public long? IdCliprov { get; set; }

    [JsonPropertyName("clienteNombre")]
    public string? ClienteNombre { get; set; }

    [JsonPropertyName("direccion")]
    public string? Direccion { get; set; }

    [JsonPropertyName("localidad")]
    public string? Localidad { get; set; }

    [JsonPropertyName("telefono")]
    public string? Telefono { get; set; }

    [JsonPropertyName("clienteLatitud")]
    public decimal? ClienteLatitud { get; set; }

    [JsonPropertyName("clienteLongitud")]
    public decimal? ClienteLongitud { get; set; }

    // ---- Comprobante y cobro ----

    [JsonPropertyName("comprobante")]
    public string? Comprobante { get; set; }

    /// <summary>
    /// This is nullable, unlike SaldoPendiente, so a stop without a document can report no total
    /// rather than zero.
    /// </summary>
    [JsonPropertyName("total")]
    public decimal? Total { get; set; }

    /// <summary>Id del movimiento de Cobro que liquidó este comprobante en la parada.</summary>
    [JsonPropertyName("idMovimientoCobro")]
    public long? IdMovimientoCobro { get; set; }

    /// <summary>Importe aplicado al comprobante en esa parada.</summary>
    [JsonPropertyName("importeCobrado")]
    public decimal? ImporteCobrado { get; set; }

    /// <summary>Medios de pago del cobro, uno por línea (ej. "Efectivo $500,00").</summary>
    [JsonPropertyName("medioPago")]
    public string? MedioPago { get; set; }

    /// <summary>Número o abreviatura del Recibo que generó el cobro, para que el chofer pueda
    /// entregarle el comprobante al cliente.</summary>
    [JsonPropertyName("reciboComprobante")]
    public string? ReciboComprobante { get; set; }

    /// <summary>Saldo pendiente del comprobante al armar la hoja.</summary>
    [JsonPropertyName("saldoPendiente")]
    public decimal SaldoPendiente { get; set; }

    /// <summary>Nota de crédito generada en la ruta (faltante o mercadería rota).</summary>
    [JsonPropertyName("idNotaCredito")]
    public long? IdNotaCredito { get; set; }

    /// <summary>
    /// This is the readable number of the credit note referenced by IdNotaCredito, sent so the app
    /// need not look it up.
    /// </summary>
    [JsonPropertyName("notaCreditoComprobante")]
    public string? NotaCreditoComprobante { get; set; }

    /// <summary>Deuda total vigente del cliente al armar la hoja.</summary>
    [JsonPropertyName("saldoCuentaCorriente")]
    public decimal SaldoCuentaCorriente { get; set; }

    /// <summary>Compatibilidad con código que leía este nombre.</summary>
    [JsonIgnore]
    public decimal DeudaTotal => SaldoCuentaCorriente;

    /// <summary>Suma de los saldos de <see cref="Deuda"/>. Puede ser menor que
    /// <see cref="SaldoCuentaCorriente"/>.</summary>
    [JsonIgnore]
    public decimal DeudaImputable => Deuda.Sum(d => d.Saldo);

    /// <summary>Deuda que queda con otros comprobantes del cliente, informativa en la cobranza
    /// de una factura puntual.</summary>
    [JsonIgnore]
    public decimal DeudaOtrosComprobantes =>
        Deuda.Where(d => d.IdMovimiento != IdMovimiento).Sum(d => d.Saldo);

    /// <summary>Comprobantes con saldo pendiente del mismo cliente (para "Pago a cuenta").</summary>
    [JsonPropertyName("deuda")]
    public List<ComprobanteDeudaDto> Deuda { get; set; } = new();

    // ---- Renglones (sólo en detalle, no en listado) ----

    [JsonPropertyName("renglones")]
    public List<ParadaRenglonDto> Renglones { get; set; } = new();
}

/// <summary>Un comprobante con saldo pendiente del cliente de la parada.</summary>
public class ComprobanteDeudaDto
{
    /// <summary>
    /// This is compared against the stop's IdMovimiento to separate the invoice being delivered
    /// from the customer's other open documents.
    /// </summary>
    [JsonPropertyName("idMovimiento")]
    public long IdMovimiento { get; set; }

    [JsonPropertyName("idCliprov")]
    public long IdCliprov { get; set; }

    [JsonPropertyName("comprobante")]
    public string? Comprobante { get; set; }         // ej. "FC 201/4007905837"

    [JsonPropertyName("fecha")]
    public DateTime? Fecha { get; set; }

    /// <summary>Fecha de vencimiento de la deuda.</summary>
    [JsonPropertyName("fechaVencimiento")]
    public DateTime? FechaVencimiento { get; set; }

    /// <summary>
    /// DeudaImputable sums these balances. Because Deuda may not list every open document, that sum
    /// can be lower than SaldoCuentaCorriente.
    /// </summary>
    [JsonPropertyName("saldo")]
    public decimal Saldo { get; set; }

    /// <summary>Días corridos desde el vencimiento. Nunca es negativo.</summary>
    [JsonIgnore]
    public int DiasAtraso =>
        FechaVencimiento is null
            ? 0
            : Math.Max(0, (DateTime.Today - FechaVencimiento.Value.Date).Days);

    /// <summary>
    /// DiasAtraso uses the local DateTime.Today and compares only the date part of the due date. A
    /// document due today gives 0 days and is not overdue. One due on the 1st and read on the 11th
    /// gives 10. A null due date always gives 0, so it is never overdue.
    /// </summary>
    [JsonIgnore]
    public bool EstaVencido => DiasAtraso > 0;
}

/// <summary>Datos que el chofer registra al marcar una parada.</summary>
public class ParadaMarcarDto
{
    /// <summary>
    /// This defaults to delivered, so a payload that omits estado is recorded as delivered.
    /// </summary>
    [JsonPropertyName("estado")]
    public string Estado { get; set; } = "entregado";    // "entregado" | "no_entregado"

    [JsonPropertyName("idMotivo")]
    public long? IdMotivo { get; set; }

    /// <summary>
    /// Leave this null to let the server stamp the time. Sending a device clock value records that
    /// value instead.
    /// </summary>
    [JsonPropertyName("fechaHora")]
    public DateTime? FechaHora { get; set; }             // null => fecha/hora actual del servidor

    [JsonPropertyName("receptorNombre")]
    public string? ReceptorNombre { get; set; }

    [JsonPropertyName("receptorDocumento")]
    public string? ReceptorDocumento { get; set; }

    [JsonPropertyName("latitud")]
    public decimal? Latitud { get; set; }

    [JsonPropertyName("longitud")]
    public decimal? Longitud { get; set; }

    [JsonPropertyName("fotoUrl")]
    public string? FotoUrl { get; set; }

    [JsonPropertyName("observacion")]
    public string? Observacion { get; set; }

    // ---- Devolución / faltante ----

    /// <summary>Renglones devueltos o faltantes de la parada.</summary>
    [JsonPropertyName("renglones")]
    public List<ParadaRenglonMarcarDto> Renglones { get; set; } = new();
}

/// <summary>Cierre de una hoja de ruta.</summary>
public class HojaRutaCierreDto
{
    [JsonPropertyName("observacionCierre")]
    public string? ObservacionCierre { get; set; }

    /// <summary>null => fecha/hora actual del servidor.</summary>
    [JsonPropertyName("fechaHora")]
    public DateTime? FechaHora { get; set; }
}

/// <summary>Características de la carga vigente de una hoja: peso y volumen totales
/// frente a la capacidad del vehículo.</summary>
public class CargaHojaDto
{
    [JsonPropertyName("pesoTotal")]
    public decimal PesoTotal { get; set; }

    [JsonPropertyName("volumenTotal")]
    public decimal VolumenTotal { get; set; }

    [JsonPropertyName("capacidadKg")]
    public decimal? CapacidadKg { get; set; }

    [JsonPropertyName("capacidadM3")]
    public decimal? CapacidadM3 { get; set; }

    /// <summary>
    /// This counts articles that had no weight, so PesoTotal leaves them out and can understate the
    /// real load.
    /// </summary>
    [JsonPropertyName("articulosSinPeso")]
    public int ArticulosSinPeso { get; set; }

    [JsonPropertyName("articulosSinVolumen")]
    public int ArticulosSinVolumen { get; set; }

    /// <summary>
    /// This is computed by the server and sent as is. It is not derived here from PesoTotal and
    /// CapacidadKg, so changing either field on the client does not update it.
    /// </summary>
    [JsonPropertyName("excedePeso")]
    public bool ExcedePeso { get; set; }

    [JsonPropertyName("excedeVolumen")]
    public bool ExcedeVolumen { get; set; }
}

/// <summary>Un pago cargado por el chofer en el cobro de una parada, con los datos
/// propios de su tipo.</summary>
public class CobroPagoDto
{
    /// <summary>
    /// Which of the optional fields below must be filled depends on the payment type chosen here.
    /// This type does not check any of them.
    /// </summary>
    [JsonPropertyName("idTipoPago")]
    public long IdTipoPago { get; set; }

    /// <summary>
    /// Nothing here ties the sum of the payments to the sum of the Imputaciones in the same
    /// CobroParadaDto. Any such rule belongs to the receiver.
    /// </summary>
    [JsonPropertyName("importe")]
    public decimal Importe { get; set; }

    // Por tipo de pago (opcionales según el tipo elegido)
    [JsonPropertyName("nroCheque")]
    public string? NroCheque { get; set; }

    [JsonPropertyName("idBanco")]
    public long? IdBanco { get; set; }

    [JsonPropertyName("fechaCobroCheque")]
    public DateTime? FechaCobroCheque { get; set; }

    [JsonPropertyName("nroCuenta")]
    public string? NroCuenta { get; set; }

    [JsonPropertyName("nroTransferencia")]
    public string? NroTransferencia { get; set; }

    [JsonPropertyName("idCuentaBancaria")]
    public long? IdCuentaBancaria { get; set; }

    [JsonPropertyName("idTarjeta")]
    public long? IdTarjeta { get; set; }

    [JsonPropertyName("nroCupon")]
    public string? NroCupon { get; set; }

    [JsonPropertyName("nroLote")]
    public string? NroLote { get; set; }
}

/// <summary>Cobro de una parada: pagos e imputaciones a comprobantes con saldo pendiente.</summary>
public class CobroParadaDto
{
    /// <summary>null => fecha/hora actual del servidor.</summary>
    [JsonPropertyName("fechaHora")]
    public DateTime? FechaHora { get; set; }

    [JsonPropertyName("observacion")]
    public string? Observacion { get; set; }

    /// <summary>Formas de pago (efectivo, cheque, transferencia, etc.).</summary>
    [JsonPropertyName("pagos")]
    public List<CobroPagoDto> Pagos { get; set; } = new();

    /// <summary>Cuánto se aplica a cada comprobante con saldo pendiente.</summary>
    [JsonPropertyName("imputaciones")]
    public List<ImputacionCobroDto> Imputaciones { get; set; } = new();
}

/// <summary>Monto cobrado a un comprobante con saldo pendiente (pago a cuenta multicomprobante).</summary>
public class ImputacionCobroDto
{
    /// <summary>
    /// This must be one of the document ids offered in the stop's Deuda list for the payment to
    /// apply to an open balance.
    /// </summary>
    [JsonPropertyName("idMovimiento")]
    public long IdMovimiento { get; set; }

    /// <summary>
    /// This is the amount applied to one document. Several entries allow a single payment to spread
    /// across several invoices.
    /// </summary>
    [JsonPropertyName("importe")]
    public decimal Importe { get; set; }
}

/// <summary>Medios de pago del reparto para el formulario de cobro, con bancos y tarjetas.</summary>
public class MediosPagoRepartoDto
{
    [JsonPropertyName("medios")]
    public List<TipoPagoRepartoDto> Medios { get; set; } = new();

    [JsonPropertyName("bancos")]
    public List<BancoSimpleDto> Bancos { get; set; } = new();

    [JsonPropertyName("tarjetas")]
    public List<TarjetaSimpleDto> Tarjetas { get; set; } = new();
}

/// <summary>Resultado de un cobro (o de su repetición idempotente).</summary>
public class CobroResultadoDto
{
    [JsonPropertyName("idMovimiento")]
    public long IdMovimiento { get; set; }

    /// <summary>
    /// This is nullable because the movement may exist without an assigned receipt number.
    /// </summary>
    [JsonPropertyName("numero")]
    public long? Numero { get; set; }

    [JsonPropertyName("importe")]
    public decimal Importe { get; set; }

    /// <summary>True si ya se había cobrado esta parada y se repitió (sin duplicar).</summary>
    [JsonPropertyName("yaExistia")]
    public bool YaExistia { get; set; }

    /// <summary>
    /// This is the document's balance after the payment, so a partial collection leaves a positive
    /// value here.
    /// </summary>
    [JsonPropertyName("saldoPendiente")]
    public decimal SaldoPendiente { get; set; }
}

/// <summary>Rendición del reparto. El chofer cuenta los medios recibidos en la ruta
/// y los carga acá.</summary>
public class RendicionDto
{
    /// <summary>
    /// This is the total handed over. It is carried separately from the per-method Declarados, and
    /// nothing here forces the two to match.
    /// </summary>
    [JsonPropertyName("importeRendido")]
    public decimal ImporteRendido { get; set; }

    [JsonPropertyName("observacion")]
    public string? Observacion { get; set; }

    /// <summary>Agrupador al que transferir.</summary>
    [JsonPropertyName("idAgrupadorDestino")]
    public long? IdAgrupadorDestino { get; set; }

    [JsonPropertyName("kmSalida")]
    public decimal? KmSalida { get; set; }

    [JsonPropertyName("kmRegreso")]
    public decimal? KmRegreso { get; set; }

    /// <summary>Si true (default) transfiere lo rendido a caja. False: queda guardada
    /// pero sin transferir.</summary>
    [JsonPropertyName("transferirACaja")]
    public bool TransferirACaja { get; set; } = true;

    /// <summary>Lo declarado por el chofer, por tipo de medio.</summary>
    [JsonPropertyName("declarados")]
    public List<RendicionMedioDto> Declarados { get; set; } = new();
}

/// <summary>Un medio de pago con su cruce sistema (ventas + recibos) vs declarado.</summary>
public class RendicionMedioDto
{
    /// <summary>
    /// This carries one row per payment type. ImporteSistema minus ImporteDeclarado gives the
    /// difference for that method; for example, 1500 expected and 1400 declared is 100 short.
    /// </summary>
    [JsonPropertyName("idTipoPago")]
    public long IdTipoPago { get; set; }

    /// <summary>Lo que el sistema espera de este medio: ventas y recibos de la hoja.</summary>
    [JsonPropertyName("importeSistema")]
    public decimal ImporteSistema { get; set; }

    /// <summary>
    /// This is what the driver counted for this method, entered by hand at handover.
    /// </summary>
    [JsonPropertyName("importeDeclarado")]
    public decimal ImporteDeclarado { get; set; }
}

/// <summary>Arqueo operativo de la hoja: lo que el sistema espera vs lo
/// declarado, por medio de pago.</summary>
public class ArqueoHojaDto
{
    /// <summary>
    /// This is a server-side figure. The current-account total is reported apart, in TotalCtaCte,
    /// and is not part of PorMedio.
    /// </summary>
    [JsonPropertyName("totalARendir")]
    public decimal TotalARendir { get; set; }

    [JsonPropertyName("totalFacturas")]
    public decimal TotalFacturas { get; set; }

    [JsonPropertyName("totalRecibos")]
    public decimal TotalRecibos { get; set; }

    /// <summary>
    /// This is cash only. Cheques, transfers and cards appear in PorMedio, not here.
    /// </summary>
    [JsonPropertyName("totalEfectivo")]
    public decimal TotalEfectivo { get; set; }

    [JsonPropertyName("totalDeclarado")]
    public decimal TotalDeclarado { get; set; }

    [JsonPropertyName("paradasNoEntregadas")]
    public int ParadasNoEntregadas { get; set; }

    [JsonPropertyName("importeNoEntregado")]
    public decimal ImporteNoEntregado { get; set; }

    [JsonPropertyName("parcialesSinNc")]
    public int ParcialesSinNc { get; set; }

    [JsonPropertyName("recibos")]
    public List<ReciboRutaDto> Recibos { get; set; } = new();

    /// <summary>Total de los recibos con medio cuenta corriente, informado aparte de
    /// <see cref="PorMedio"/>.</summary>
    [JsonPropertyName("totalCtaCte")]
    public decimal TotalCtaCte { get; set; }

    /// <summary>
    /// This is what would move to the cash box, which happens only when
    /// RendicionDto.TransferirACaja is true.
    /// </summary>
    [JsonPropertyName("totalATransferir")]
    public decimal TotalATransferir { get; set; }

    /// <summary>
    /// This stays null until a handover has been recorded, together with YaRendida.
    /// </summary>
    [JsonPropertyName("importeRendido")]
    public decimal? ImporteRendido { get; set; }

    [JsonPropertyName("yaRendida")]
    public bool YaRendida { get; set; }

    [JsonPropertyName("porMedio")]
    public List<ArqueoMedioDto> PorMedio { get; set; } = new();
}

/// <summary>Un recibo emitido durante el reparto.</summary>
public class ReciboRutaDto
{
    [JsonPropertyName("idMovimiento")]
    public long IdMovimiento { get; set; }

    [JsonPropertyName("comprobante")]
    public string? Comprobante { get; set; }

    [JsonPropertyName("fecha")]
    public DateTime? Fecha { get; set; }

    [JsonPropertyName("clienteNombre")]
    public string? ClienteNombre { get; set; }

    [JsonPropertyName("importe")]
    public decimal Importe { get; set; }

    /// <summary>
    /// This is a display string of the methods used, not a structured list, so it is not meant to
    /// be parsed.
    /// </summary>
    [JsonPropertyName("medios")]
    public string? Medios { get; set; }
}
