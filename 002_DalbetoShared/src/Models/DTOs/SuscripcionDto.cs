/*
 * Defines the JSON shapes for subscriptions that link a client record to a plan. There is a full
 * read view, and separate create and edit inputs that each carry only the fields a caller
 * supplies. A request and result pair covers generating installments. Nothing here checks the
 * dates or plan ids, or that FechaFin comes after FechaInicio.
 */
using System.Text.Json.Serialization;

namespace Dalbeto.Shared.Models.DTOs;

public class SuscripcionDto
{
    [JsonPropertyName("id")]
    public long Id { get; set; }

    [JsonPropertyName("idCliprov")]
    public long IdCliprov { get; set; }

    [JsonPropertyName("nombreCliente")]
    public string? NombreCliente { get; set; }

    [JsonPropertyName("idPlan")]
    public long IdPlan { get; set; }

    /// <summary>
    /// Non-nullable with no initializer, so it stays null when the JSON omits it.
    /// </summary>
    [JsonPropertyName("nombrePlan")]
    public string NombrePlan { get; set; }

    [JsonPropertyName("importe")]
    public decimal Importe { get; set; }

    [JsonPropertyName("fechaInicio")]
    public DateTime FechaInicio { get; set; }

    [JsonPropertyName("fechaFin")]
    public DateTime? FechaFin { get; set; }

    [JsonPropertyName("proximoVencimiento")]
    public DateTime ProximoVencimiento { get; set; }

    [JsonPropertyName("estado")]
    public string Estado { get; set; }

    [JsonPropertyName("observacion")]
    public string? Observacion { get; set; }
}

public class CrearSuscripcionDto
{
    [JsonPropertyName("idCliprov")]
    public long IdCliprov { get; set; }

    [JsonPropertyName("idPlan")]
    public long IdPlan { get; set; }

    [JsonPropertyName("fechaInicio")]
    public DateTime FechaInicio { get; set; }

    [JsonPropertyName("fechaFin")]
    public DateTime? FechaFin { get; set; }

    [JsonPropertyName("observacion")]
    public string? Observacion { get; set; }
}

/// <summary>
/// Has no IdCliprov or FechaInicio, so an edit sent in this shape can change the plan, end date and
/// note but not the client or start date.
/// </summary>
public class EditarSuscripcionDto
{
    [JsonPropertyName("idPlan")]
    public long IdPlan { get; set; }

    [JsonPropertyName("fechaFin")]
    public DateTime? FechaFin { get; set; }

    [JsonPropertyName("observacion")]
    public string? Observacion { get; set; }
}

public class GenerarCuotasRequestDto
{
    [JsonPropertyName("idPuesto")]
    public long? IdPuesto { get; set; }
}

/// <summary>
/// CantidadGenerada is sent separately from Detalle, and nothing here keeps it equal to the list's
/// length; Detalle starts empty rather than null.
/// </summary>
public class GenerarCuotasResultDto
{
    [JsonPropertyName("cantidadGenerada")]
    public int CantidadGenerada { get; set; }

    [JsonPropertyName("detalle")]
    public List<CuotaGeneradaDto> Detalle { get; set; } = new();
}

public class CuotaGeneradaDto
{
    [JsonPropertyName("cliente")]
    public string? Cliente { get; set; }

    [JsonPropertyName("plan")]
    public string Plan { get; set; }

    [JsonPropertyName("importe")]
    public decimal Importe { get; set; }

    [JsonPropertyName("vencimiento")]
    public DateTime Vencimiento { get; set; }
}
