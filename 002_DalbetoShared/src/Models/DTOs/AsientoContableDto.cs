/*
 * Carries accounting entries and cash boxes between front and back as JSON. It covers full entries
 * with their totals and lines, a date-range request to generate entries plus the counts and totals
 * it returns, a per-movement preview of the entry that would be produced, and cash-box read,
 * create, update and close shapes. The accounting classes pin each wire name with
 * JsonPropertyName, so renaming a property leaves the JSON unchanged. The cash-box classes carry
 * no such attribute, so their JSON names follow whatever naming policy the serializer is given.
 */
using System.Text.Json.Serialization;

namespace Dalbeto.Shared.Models.DTOs;

/// <summary>
/// TotalDebe and TotalHaber are stored as sent; nothing here sums them from Detalles or checks that
/// they balance.
/// </summary>
public class AsientoContableDto
{
    [JsonPropertyName("id")]
    public long Id { get; set; }

    [JsonPropertyName("numero")]
    public long Numero { get; set; }

    [JsonPropertyName("fecha")]
    public DateTime Fecha { get; set; }

    [JsonPropertyName("descripcion")]
    public string Descripcion { get; set; }

    /// <summary>
    /// Nullable, so an absent "baja" stays null, which is not the same as an explicit false.
    /// </summary>
    [JsonPropertyName("baja")]
    public bool? Baja { get; set; }

    [JsonPropertyName("totalDebe")]
    public decimal TotalDebe { get; set; }

    [JsonPropertyName("totalHaber")]
    public decimal TotalHaber { get; set; }

    /// <summary>
    /// Detalles has no initializer, so it is null rather than empty when the JSON omits it, and
    /// readers must check before iterating.
    /// </summary>
    [JsonPropertyName("detalles")]
    public List<AsientoContableDetalleDto> Detalles { get; set; }

    [JsonPropertyName("idMovimientoOrigen")]
    public long? IdMovimientoOrigen { get; set; }
}

// Update: mismos campos que Create más el id de la URL.
public class AsientoContableUpdateDto : AsientoContableCreateDto
{
    [JsonPropertyName("id")]
    public long Id { get; set; }
}

public class GenerarAsientosRequestDto
{
    /// <summary>
    /// Both dates are non-nullable, so an omitted field deserializes to DateTime.MinValue instead
    /// of failing, and no check here keeps FechaDesde at or before FechaHasta.
    /// </summary>
    [JsonPropertyName("fechaDesde")]
    public DateTime FechaDesde { get; set; }

    [JsonPropertyName("fechaHasta")]
    public DateTime FechaHasta { get; set; }
}

public class GenerarAsientosResultDto
{
    [JsonPropertyName("cantidadGenerados")]
    public int CantidadGenerados { get; set; }

    [JsonPropertyName("cantidadSinConfig")]
    public int CantidadSinConfig { get; set; }

    [JsonPropertyName("totalDebe")]
    public decimal TotalDebe { get; set; }

    [JsonPropertyName("totalHaber")]
    public decimal TotalHaber { get; set; }
}

public class PreviewAsientoDto
{
    [JsonPropertyName("idMovimiento")]
    public long IdMovimiento { get; set; }

    /// <summary>
    /// The liquidation, amortization period, asset movement and revaluation references are each
    /// optional, so a preview may carry any mix of them alongside the required IdMovimiento.
    /// </summary>
    [JsonPropertyName("idLiquidacion")]
    public long? IdLiquidacion { get; set; }

    [JsonPropertyName("periodoAmortizacion")]
    public int? PeriodoAmortizacion { get; set; }

    [JsonPropertyName("idActivoMovimiento")]
    public long? IdActivoMovimiento { get; set; }

    [JsonPropertyName("idRevaluo")]
    public long? IdRevaluo { get; set; }

    [JsonPropertyName("fecha")]
    public DateTime Fecha { get; set; }

    [JsonPropertyName("comprobante")]
    public string Comprobante { get; set; }

    [JsonPropertyName("total")]
    public decimal Total { get; set; }

    [JsonPropertyName("modelo")]
    public string? Modelo { get; set; }

    [JsonPropertyName("tipoMovimiento")]
    public string? TipoMovimiento { get; set; }

    // "SALDO_INICIAL" cuando el preview es de un saldo inicial (el
    // id recibido es SA_CONCEPTOS_ANTERIORES.VIEJO), "MOV" en el resto.
    [JsonPropertyName("origen")]
    public string Origen { get; set; } = "MOV";

    /// <summary>
    /// SinConfig is non-nullable and reads false when omitted, while Motivo is optional text that
    /// may be absent even when the flag is set.
    /// </summary>
    [JsonPropertyName("sinConfig")]
    public bool SinConfig { get; set; }

    [JsonPropertyName("motivo")]
    public string? Motivo { get; set; }

    [JsonPropertyName("detalles")]
    public List<AsientoContableDetalleDto> Detalles { get; set; }
}

// --- Cajas ---
public class CajaDto
{
    public long Id { get; set; } // caja.VIEJO por compatibilidad histórica
    public long? AgrupadorCaja { get; set; }
    /// <summary>Nombre del agrupador vía le$cajas (enriquecimiento opcional).</summary>
    public string? AgrupadorCajaNombre { get; set; }
    public decimal? Numero { get; set; }
    public DateTime? FechaApertura { get; set; }
    public DateTime? FechaCierre { get; set; }
    public string? AgrupadorTransporte { get; set; }
}

public class CajaCreateDto
{
    public long? AgrupadorCaja { get; set; }
    public decimal? Numero { get; set; }
    public DateTime? FechaApertura { get; set; }
    public DateTime? FechaCierre { get; set; }
}

public class CajaUpdateDto
{
    public long Id { get; set; }
    public long? AgrupadorCaja { get; set; }
    public decimal? Numero { get; set; }
    public DateTime? FechaApertura { get; set; }
    public DateTime? FechaCierre { get; set; }
}

public class CajaCierreRequestDto
{
    /// <summary>
    /// Transporte is a plain bool that reads false when omitted; IdPuesto is optional.
    /// </summary>
    public bool Transporte { get; set; }
    public long? IdPuesto { get; set; }
}
