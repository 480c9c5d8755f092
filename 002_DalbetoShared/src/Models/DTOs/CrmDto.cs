/*
 * Carries CRM data as JSON between server and client: sales opportunities and the pipeline columns
 * that group them, activities, support tickets with their messages, dashboard figures, campaigns,
 * quotes and CRM settings. Every property pins its JSON key with JsonPropertyName, so renaming a
 * C# property keeps the wire format, but editing an attribute string breaks any reader of the old
 * key. Small request types such as OportunidadMoverDto or TicketEstadoDto hold only the one or two
 * fields a single action sends, while the full DTOs pair ids with resolved display names. Values
 * set by initializers survive deserialization whenever the JSON omits that key.
 */
using System.Text.Json.Serialization;

namespace Dalbeto.Shared.Models.DTOs;

public class OportunidadDto
{
    [JsonPropertyName("id")] public long Id { get; set; }
    [JsonPropertyName("titulo")] public string? Titulo { get; set; }
    [JsonPropertyName("idLead")] public long? IdLead { get; set; }
    [JsonPropertyName("idCliprov")] public long? IdCliprov { get; set; }
    [JsonPropertyName("clienteNombre")] public string? ClienteNombre { get; set; }
    [JsonPropertyName("idVendedor")] public long? IdVendedor { get; set; }
    [JsonPropertyName("vendedorNombre")] public string? VendedorNombre { get; set; }
    [JsonPropertyName("idEtapa")] public long? IdEtapa { get; set; }
    [JsonPropertyName("etapaNombre")] public string? EtapaNombre { get; set; }
    [JsonPropertyName("montoEstimado")] public decimal? MontoEstimado { get; set; }
    [JsonPropertyName("probabilidad")] public decimal? Probabilidad { get; set; }
    [JsonPropertyName("fechaCierreEstimada")] public DateTime? FechaCierreEstimada { get; set; }
    [JsonPropertyName("fechaCierreReal")] public DateTime? FechaCierreReal { get; set; }
    /// <summary>
    /// The initializer gives "abierta" only when the incoming JSON has no estado key; an explicit
    /// JSON null still assigns null, since System.Text.Json does not enforce nullable annotations
    /// by default.
    /// </summary>
    [JsonPropertyName("estado")] public string Estado { get; set; } = "abierta";
    [JsonPropertyName("idMotivoPerdida")] public long? IdMotivoPerdida { get; set; }
    [JsonPropertyName("motivoPerdidaNombre")] public string? MotivoPerdidaNombre { get; set; }
    [JsonPropertyName("idPresupuesto")] public long? IdPresupuesto { get; set; }
    [JsonPropertyName("idMovimientoVenta")] public long? IdMovimientoVenta { get; set; }
    [JsonPropertyName("createdAt")] public DateTime? CreatedAt { get; set; }
}

public class OportunidadMoverDto
{
    /// <summary>
    /// Non-nullable, so a body without idEtapa deserializes to 0 instead of raising an error.
    /// </summary>
    [JsonPropertyName("idEtapa")] public long IdEtapa { get; set; }
}

public class OportunidadPerderDto
{
    /// <summary>
    /// Nullable, unlike the stage id in OportunidadMoverDto, so a missing or null idMotivoPerdida
    /// stays null and is distinguishable from 0.
    /// </summary>
    [JsonPropertyName("idMotivoPerdida")] public long? IdMotivoPerdida { get; set; }
}

/// <summary>
/// One pipeline column: a stage with the opportunities listed under it. Total is a plain settable
/// value and nothing here derives it from Oportunidades, so it matches the list only if the
/// producer fills it that way.
/// </summary>
public class PipelineColumnaDto
{
    [JsonPropertyName("etapa")] public CrmEtapaDto Etapa { get; set; } = new();
    [JsonPropertyName("oportunidades")] public List<OportunidadDto> Oportunidades { get; set; } = new();
    [JsonPropertyName("total")] public decimal Total { get; set; }
}

public class ActividadDto
{
    [JsonPropertyName("id")] public long Id { get; set; }
    [JsonPropertyName("idLead")] public long? IdLead { get; set; }
    [JsonPropertyName("idCliprov")] public long? IdCliprov { get; set; }
    [JsonPropertyName("idOportunidad")] public long? IdOportunidad { get; set; }
    [JsonPropertyName("idVendedor")] public long? IdVendedor { get; set; }
    [JsonPropertyName("vendedorNombre")] public string? VendedorNombre { get; set; }
    /// <summary>
    /// Tipo and Estado are free strings defaulting to "tarea" and "pendiente" when the JSON leaves
    /// them out; no enum limits what values can arrive.
    /// </summary>
    [JsonPropertyName("tipo")] public string Tipo { get; set; } = "tarea";
    [JsonPropertyName("titulo")] public string? Titulo { get; set; }
    [JsonPropertyName("descripcion")] public string? Descripcion { get; set; }
    [JsonPropertyName("fechaProgramada")] public DateTime? FechaProgramada { get; set; }
    [JsonPropertyName("fechaRealizada")] public DateTime? FechaRealizada { get; set; }
    [JsonPropertyName("estado")] public string Estado { get; set; } = "pendiente";
    [JsonPropertyName("resultado")] public string? Resultado { get; set; }
    [JsonPropertyName("recordatorio")] public DateTime? Recordatorio { get; set; }
    [JsonPropertyName("referenciaNombre")] public string? ReferenciaNombre { get; set; }
    [JsonPropertyName("createdAt")] public DateTime? CreatedAt { get; set; }
}

public class ActividadRealizarDto
{
    [JsonPropertyName("resultado")] public string? Resultado { get; set; }
}

public class TicketDto
{
    [JsonPropertyName("id")] public long Id { get; set; }
    [JsonPropertyName("numero")] public int? Numero { get; set; }
    [JsonPropertyName("idCliprov")] public long? IdCliprov { get; set; }
    [JsonPropertyName("clienteNombre")] public string? ClienteNombre { get; set; }
    [JsonPropertyName("idLead")] public long? IdLead { get; set; }
    [JsonPropertyName("asunto")] public string? Asunto { get; set; }
    [JsonPropertyName("descripcion")] public string? Descripcion { get; set; }
    /// <summary>
    /// A ticket created in code or deserialized without these keys starts as type "consulta", state
    /// "abierto" and priority "media".
    /// </summary>
    [JsonPropertyName("tipo")] public string Tipo { get; set; } = "consulta";
    [JsonPropertyName("estado")] public string Estado { get; set; } = "abierto";
    [JsonPropertyName("prioridad")] public string Prioridad { get; set; } = "media";
    [JsonPropertyName("idAgente")] public long? IdAgente { get; set; }
    [JsonPropertyName("agenteNombre")] public string? AgenteNombre { get; set; }
    [JsonPropertyName("fechaApertura")] public DateTime? FechaApertura { get; set; }
    [JsonPropertyName("fechaCierre")] public DateTime? FechaCierre { get; set; }
    /// <summary>
    /// Starts as an empty list, so code can add to or enumerate it without a null check when the
    /// JSON has no mensajes key.
    /// </summary>
    [JsonPropertyName("mensajes")] public List<TicketMensajeDto> Mensajes { get; set; } = new();
}

public class TicketMensajeDto
{
    [JsonPropertyName("id")] public long Id { get; set; }
    [JsonPropertyName("autor")] public string? Autor { get; set; }
    [JsonPropertyName("mensaje")] public string? Mensaje { get; set; }
    /// <summary>
    /// A bool that is false when the key is absent, so a message counts as internal only if interno
    /// is sent as true.
    /// </summary>
    [JsonPropertyName("interno")] public bool Interno { get; set; }
    [JsonPropertyName("fecha")] public DateTime? Fecha { get; set; }
}

public class TicketEstadoDto
{
    [JsonPropertyName("estado")] public string? Estado { get; set; }
}

public class TicketMensajeNuevoDto
{
    [JsonPropertyName("mensaje")] public string? Mensaje { get; set; }
    [JsonPropertyName("interno")] public bool Interno { get; set; }
}

public class CrmRankingVendedorDto
{
    [JsonPropertyName("vendedor")] public string Vendedor { get; set; } = "";
    [JsonPropertyName("ganadas")] public int Ganadas { get; set; }
    [JsonPropertyName("monto")] public decimal Monto { get; set; }
}

public class CrmDashboardDto
{
    [JsonPropertyName("leadsNuevos")] public int LeadsNuevos { get; set; }
    [JsonPropertyName("leadsPorEstado")] public List<CrmParClaveValorDto> LeadsPorEstado { get; set; } = new();
    [JsonPropertyName("leadsPorOrigen")] public List<CrmParClaveValorDto> LeadsPorOrigen { get; set; } = new();
    [JsonPropertyName("oportunidadesAbiertas")] public int OportunidadesAbiertas { get; set; }
    [JsonPropertyName("montoEnJuego")] public decimal MontoEnJuego { get; set; }
    [JsonPropertyName("embudo")] public List<CrmEmbudoItemDto> Embudo { get; set; } = new();
    [JsonPropertyName("ganadasMes")] public int GanadasMes { get; set; }
    [JsonPropertyName("perdidasMes")] public int PerdidasMes { get; set; }
    [JsonPropertyName("montoGanadoMes")] public decimal MontoGanadoMes { get; set; }
    [JsonPropertyName("tasaConversion")] public decimal TasaConversion { get; set; }
    [JsonPropertyName("motivosPerdida")] public List<CrmParClaveValorDto> MotivosPerdida { get; set; } = new();
    [JsonPropertyName("seguimientosPendientes")] public int SeguimientosPendientes { get; set; }
    [JsonPropertyName("ticketsAbiertos")] public int TicketsAbiertos { get; set; }
    [JsonPropertyName("rankingVendedores")] public List<CrmRankingVendedorDto> RankingVendedores { get; set; } = new();
}

public class CampanaDto
{
    [JsonPropertyName("id")] public long Id { get; set; }
    [JsonPropertyName("nombre")] public string? Nombre { get; set; }
    [JsonPropertyName("asunto")] public string? Asunto { get; set; }
    [JsonPropertyName("cuerpo")] public string? Cuerpo { get; set; }
    [JsonPropertyName("idGrupoMarketing")] public long? IdGrupoMarketing { get; set; }
    [JsonPropertyName("grupoNombre")] public string? GrupoNombre { get; set; }
    /// <summary>
    /// Estado and Tipo default to "borrador" and "email" when omitted.
    /// </summary>
    [JsonPropertyName("estado")] public string Estado { get; set; } = "borrador";
    [JsonPropertyName("fechaProgramada")] public DateTime? FechaProgramada { get; set; }
    [JsonPropertyName("fechaEnvio")] public DateTime? FechaEnvio { get; set; }
    [JsonPropertyName("tipo")] public string Tipo { get; set; } = "email";
    /// <summary>
    /// The Twilio content template id and its variables, with the variables held as one string
    /// rather than a structured map.
    /// </summary>
    [JsonPropertyName("twilioContentSid")] public string? TwilioContentSid { get; set; }
    [JsonPropertyName("twilioContentVars")] public string? TwilioContentVars { get; set; }
    [JsonPropertyName("createdAt")] public DateTime? CreatedAt { get; set; }
    /// <summary>
    /// Delivery counters are plain ints set by the producer; nothing in this class ties Enviados
    /// plus Errores to TotalEnvios.
    /// </summary>
    [JsonPropertyName("totalEnvios")] public int TotalEnvios { get; set; }
    [JsonPropertyName("enviados")] public int Enviados { get; set; }
    [JsonPropertyName("errores")] public int Errores { get; set; }
}

public class PresupuestoRenglonDto
{
    [JsonPropertyName("idArticulo")] public long? IdArticulo { get; set; }
    [JsonPropertyName("descripcion")] public string? Descripcion { get; set; }
    /// <summary>
    /// Defaults to 1, so a line that sets only precio gets an importe equal to that price, rounded.
    /// </summary>
    [JsonPropertyName("cantidad")] public decimal Cantidad { get; set; } = 1;
    [JsonPropertyName("precio")] public decimal Precio { get; set; }
    /// <summary>
    /// Read-only and recomputed on every access as Cantidad times Precio rounded to two decimals
    /// with Math.Round's default to-even rule: 1 × 2.345 gives 2.34, 3 × 1.005 = 3.015 gives 3.02.
    /// It is written into JSON, but having no setter, an incoming importe is ignored on
    /// deserialization.
    /// </summary>
    [JsonPropertyName("importe")] public decimal Importe => Math.Round(Cantidad * Precio, 2);
}

public class PresupuestoDto
{
    [JsonPropertyName("idMovimiento")] public long IdMovimiento { get; set; }
    [JsonPropertyName("numero")] public long? Numero { get; set; }
    [JsonPropertyName("pv")] public long? Pv { get; set; }
    [JsonPropertyName("fecha")] public DateTime? Fecha { get; set; }
    [JsonPropertyName("clienteNombre")] public string? ClienteNombre { get; set; }
    [JsonPropertyName("clienteEmail")] public string? ClienteEmail { get; set; }
    [JsonPropertyName("observacion")] public string? Observacion { get; set; }
    /// <summary>
    /// Set on its own; nothing here sums the line importes into it.
    /// </summary>
    [JsonPropertyName("total")] public decimal Total { get; set; }
    [JsonPropertyName("renglones")] public List<PresupuestoRenglonDto> Renglones { get; set; } = new();
}

public class CrmConfigDto
{
    [JsonPropertyName("id")] public long Id { get; set; }
    [JsonPropertyName("remitenteEmail")] public string? RemitenteEmail { get; set; }
    [JsonPropertyName("remitenteNombre")] public string? RemitenteNombre { get; set; }
    /// <summary>
    /// The defaults 9 and 90 apply only when the key is missing; because both types are nullable,
    /// an explicit JSON null clears them.
    /// </summary>
    [JsonPropertyName("horaRecordatorio")] public int? HoraRecordatorio { get; set; } = 9;
    [JsonPropertyName("diasInactividad")] public int? DiasInactividad { get; set; } = 90;
}
