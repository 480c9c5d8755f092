/*
 * Shapes the workshop statistics and the public order-tracking payloads that the API returns.
 * TallerStatsDto holds counters and period totals, plus one breakdown list of ConteoEstadoDto per
 * state and one of StatTecnicoDto per technician. SeguimientoPublicoDto carries one order's
 * current state and its history as OrdenEstadoDto entries. Each property fixes its JSON key with
 * JsonPropertyName, so renaming a C# property leaves the wire format unchanged, but editing a key
 * string breaks any client that reads that key.
 */
using System.Text.Json.Serialization;

namespace Dalbeto.Shared.Models.DTOs;

/// <summary>Estadisticas del modulo taller para exponer por API.</summary>
public class TallerStatsDto
{
    [JsonPropertyName("abiertas")] public int Abiertas { get; set; }
    [JsonPropertyName("pendientes")] public int Pendientes { get; set; }
    [JsonPropertyName("enEspera")] public int EnEspera { get; set; }
    [JsonPropertyName("listasSinRetirar")] public int ListasSinRetirar { get; set; }
    [JsonPropertyName("entregadasPeriodo")] public int EntregadasPeriodo { get; set; }
    [JsonPropertyName("ingresosPeriodo")] public decimal IngresosPeriodo { get; set; }
    [JsonPropertyName("comisionesPeriodo")] public decimal ComisionesPeriodo { get; set; }
    /// <summary>
    /// Starts as an empty list, so an object built without breakdowns serializes as [] instead of
    /// null.
    /// </summary>
    [JsonPropertyName("porEstado")] public List<ConteoEstadoDto> PorEstado { get; set; } = new();
    [JsonPropertyName("porTecnico")] public List<StatTecnicoDto> PorTecnico { get; set; } = new();
}

public class ConteoEstadoDto
{
    [JsonPropertyName("estado")] public string? Estado { get; set; }
    [JsonPropertyName("etiqueta")] public string? Etiqueta { get; set; }
    [JsonPropertyName("cantidad")] public int Cantidad { get; set; }
}

public class StatTecnicoDto
{
    /// <summary>
    /// Nullable, so a row can carry no technician id; the Tecnico name next to it is nullable as
    /// well.
    /// </summary>
    [JsonPropertyName("idTecnico")] public long? IdTecnico { get; set; }
    [JsonPropertyName("tecnico")] public string? Tecnico { get; set; }
    [JsonPropertyName("cantidad")] public int Cantidad { get; set; }
    [JsonPropertyName("total")] public decimal Total { get; set; }
    [JsonPropertyName("comision")] public decimal Comision { get; set; }
}

/// <summary>Seguimiento publico del cliente: estado actual y recorrido de la OT.</summary>
public class SeguimientoPublicoDto
{
    [JsonPropertyName("numero")] public int? Numero { get; set; }
    [JsonPropertyName("estado")] public string? Estado { get; set; }
    [JsonPropertyName("estadoEtiqueta")] public string? EstadoEtiqueta { get; set; }
    [JsonPropertyName("equipo")] public string? Equipo { get; set; }
    [JsonPropertyName("fechaIngreso")] public DateTime? FechaIngreso { get; set; }
    [JsonPropertyName("fechaPrometida")] public DateTime? FechaPrometida { get; set; }
    [JsonPropertyName("comercio")] public string? Comercio { get; set; }
    /// <summary>
    /// Also starts empty, so deserializing JSON that omits "historial" leaves an empty list rather
    /// than null.
    /// </summary>
    [JsonPropertyName("historial")] public List<OrdenEstadoDto> Historial { get; set; } = new();
}
