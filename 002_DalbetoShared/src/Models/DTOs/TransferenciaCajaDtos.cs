namespace Dalbeto.Shared.Models.DTOs;

/// <summary>Transferencia entre cajas listada (una fila de <c>Sql.Caja.Transferencias</c> + nombres de agrupador).</summary>
public class TransferenciaCajaListDto
{
    public long Id { get; set; }
    public DateTime? Fecha { get; set; }
    public long? Pv { get; set; }
    public long? Numero { get; set; }
    public decimal? Importe { get; set; }
    public string? Observacion { get; set; }
    public long? IdEgreso { get; set; }
    public long? IdIngreso { get; set; }
    public long? IdAgrupadorOrigen { get; set; }
    public long? IdAgrupadorDestino { get; set; }
    public string? AgrupadorOrigen { get; set; }
    public string? AgrupadorDestino { get; set; }
    public bool? CajaOrigenCerrada { get; set; }
    public bool? CajaDestinoCerrada { get; set; }
}

/// <summary>Alta de una transferencia entre cajas. IdAgrupadorOrigen vacio = caja local del puesto (devuelve a caja).</summary>
public class TransferenciaCajaCreateDto
{
    public long? IdAgrupadorOrigen { get; set; }
    public long? IdAgrupadorDestino { get; set; }
    /// <summary>
    /// Importe is not nullable, so a missing amount arrives as 0.
    /// </summary>
    public decimal Importe { get; set; }
    public string? Observacion { get; set; }
    /// <summary>
    /// PuestoId identifies the point of sale whose local cash box is used when IdAgrupadorOrigen is
    /// empty.
    /// </summary>
    public long? PuestoId { get; set; }
}

/// <summary>Resultado de crear una transferencia (numero asignado + id de los movimientos de egreso/ingreso).</summary>
public class TransferenciaCajaCreatedDto
{
    public long Id { get; set; }
    public long Numero { get; set; }
    /// <summary>
    /// One transfer yields two movements, an egreso from the origin and an ingreso into the
    /// destination; both ids are returned.
    /// </summary>
    public long IdEgreso { get; set; }
    public long IdIngreso { get; set; }
}

/// <summary>Datos iniciales de la pantalla de transferencias entre cajas.</summary>
public class TransferenciaCajaPageDataDto
{
    public List<AgrupadorCajaDto> Agrupadores { get; set; } = new();
    /// <summary>Origen por defecto para nuevas transferencias (los ingresos a caja se guardan en el agrupador asignado al puesto; puede venir vacio si el puesto no tiene uno configurado).</summary>
    public long? IdAgrupadorOrigenDefault { get; set; }
    /// <summary>
    /// PuestoVenta travels with the default origin, so the screen knows which point of sale that
    /// default belongs to.
    /// </summary>
    public long? PuestoVenta { get; set; }
}
