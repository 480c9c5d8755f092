/*
 * Defines string codes for repair-order states, item kinds and commission base, each with a
 * function that turns a code into a Spanish display label. It also defines the JSON shapes for
 * orders, their create and update inputs, photo, payment and report results, and the service
 * configuration. The DTOs carry state, item kind and commission base as plain strings, and the
 * static classes supply the accepted values and their labels. Nothing in the DTOs checks that a
 * string is one of those values.
 */
using System.Text.Json.Serialization;

namespace Dalbeto.Shared.Models.DTOs;

// Módulo Service/Taller.

public static class TallerEstados
{
    /// <summary>
    /// Etiqueta's switch matches these codes ordinally and case-sensitively, so "pendiente" falls
    /// to the default and is shown unchanged.
    /// </summary>
    public const string Pendiente = "PENDIENTE";
    public const string Cotizado = "COTIZADO";
    public const string Aceptado = "ACEPTADO";
    public const string NoAceptado = "NO_ACEPTADO";
    public const string EnEspera = "EN_ESPERA";
    public const string Listo = "LISTO";
    public const string Entregado = "ENTREGADO";
    public const string EntregadoSinReparacion = "ENTREGADO_SIN_REPARACION";
    public const string SinReparacion = "SIN_REPARACION";
    public const string Facturada = "FACTURADA";

    /// <summary>
    /// Maps a state code to its label; a code that is not listed falls through and is shown as
    /// given, and null, which matches no constant, becomes an empty string.
    /// </summary>
    public static string Etiqueta(string estado) => estado switch
    {
        Pendiente => "Pendiente",
        Cotizado => "Cotizado",
        Aceptado => "Aceptado",
        NoAceptado => "No aceptado",
        EnEspera => "En espera",
        Listo => "Listo",
        Entregado => "Entregado",
        EntregadoSinReparacion => "Entregado sin reparación",
        SinReparacion => "Sin reparación",
        Facturada => "Facturada",
        _ => estado ?? ""
    };

    /// <summary>
    /// Lists all ten states in declaration order; a state added above must also be added here and
    /// to Etiqueta, or it is missing from this list and shown as its raw code.
    /// </summary>
    public static readonly string[] Todos =
        [Pendiente, Cotizado, Aceptado, NoAceptado, EnEspera, Listo, Entregado, EntregadoSinReparacion, SinReparacion, Facturada];

    /// <summary>
    /// Only the two delivered states count as closed; SinReparacion and Facturada are not in this
    /// set.
    /// </summary>
    public static readonly string[] Cerrados = [Entregado, EntregadoSinReparacion];
}

public static class TallerItemTipos
{
    public const string Repuesto = "REPUESTO";
    public const string ManoObra = "MANO_OBRA";
    public const string Articulo = "ARTICULO";

    /// <summary>
    /// Only MANO_OBRA and ARTICULO are matched by code; any other value, including REPUESTO, null
    /// or an unknown code, is labelled from idArticulo instead: ("REPUESTO", 15) gives "Artículo",
    /// while ("REPUESTO", 0) or ("REPUESTO", null) gives "Repuesto".
    /// </summary>
    public static string Etiqueta(string tipo, long? idArticulo = null) => tipo switch
    {
        ManoObra => "Mano de obra",
        Articulo => "Artículo",
        _ => idArticulo is not null and not 0 ? "Artículo" : "Repuesto"
    };
}

public static class TallerComisionBase
{
    /// <summary>
    /// Holds the same string as TallerItemTipos.ManoObra but is a separate constant.
    /// </summary>
    public const string ManoObra = "MANO_OBRA";
    public const string TotalSinImpuestos = "TOTAL_SIN_IMPUESTOS";

    /// <summary>
    /// Only an exact TOTAL_SIN_IMPUESTOS selects the total-without-taxes label; MANO_OBRA, null or
    /// any other value reads as labour only.
    /// </summary>
    public static string Etiqueta(string v) =>
        v == TotalSinImpuestos ? "Por el total sin impuestos" : "Solo la mano de obra";
}

// ---------------------------------------------------------------------------
// Reportes de service
// ---------------------------------------------------------------------------

public class OrdenTallerDto
{
    /// <summary>
    /// Id is the only non-nullable field, so a missing one deserializes as 0; every other scalar
    /// stays null when absent.
    /// </summary>
    [JsonPropertyName("id")] public long Id { get; set; }
    [JsonPropertyName("numero")] public int? Numero { get; set; }
    [JsonPropertyName("idCliente")] public long? IdCliente { get; set; }
    [JsonPropertyName("clienteNombre")] public string? ClienteNombre { get; set; }
    [JsonPropertyName("idEquipo")] public long? IdEquipo { get; set; }
    [JsonPropertyName("idTecnico")] public long? IdTecnico { get; set; }
    [JsonPropertyName("tecnicoNombre")] public string? TecnicoNombre { get; set; }
    [JsonPropertyName("tipo")] public string? Tipo { get; set; }
    [JsonPropertyName("estado")] public string? Estado { get; set; }
    [JsonPropertyName("equipoTipo")] public string? EquipoTipo { get; set; }
    [JsonPropertyName("equipoMarca")] public string? EquipoMarca { get; set; }
    [JsonPropertyName("equipoModelo")] public string? EquipoModelo { get; set; }
    [JsonPropertyName("equipoSerie")] public string? EquipoSerie { get; set; }
    [JsonPropertyName("accesorios")] public string? Accesorios { get; set; }
    [JsonPropertyName("fallaDeclarada")] public string? FallaDeclarada { get; set; }
    [JsonPropertyName("diagnostico")] public string? Diagnostico { get; set; }
    [JsonPropertyName("fechaIngreso")] public DateTime? FechaIngreso { get; set; }
    [JsonPropertyName("fechaPrometida")] public DateTime? FechaPrometida { get; set; }
    [JsonPropertyName("fechaEntrega")] public DateTime? FechaEntrega { get; set; }
    [JsonPropertyName("totalPresupuesto")] public decimal? TotalPresupuesto { get; set; }
    [JsonPropertyName("sena")] public decimal? Sena { get; set; }
    [JsonPropertyName("saldo")] public decimal? Saldo { get; set; }
    [JsonPropertyName("comision")] public decimal? Comision { get; set; }
    [JsonPropertyName("garantiaHasta")] public DateTime? GarantiaHasta { get; set; }
    [JsonPropertyName("codigoSeguimiento")] public string? CodigoSeguimiento { get; set; }
    [JsonPropertyName("idVenta")] public long? IdVenta { get; set; }
    [JsonPropertyName("idFacturaSena")] public long? IdFacturaSena { get; set; }
    [JsonPropertyName("observaciones")] public string? Observaciones { get; set; }
    [JsonPropertyName("baja")] public bool? Baja { get; set; }
    /// <summary>
    /// Items and Historial start as empty lists, so a payload without these properties leaves them
    /// empty rather than null; an explicit JSON null still sets null.
    /// </summary>
    [JsonPropertyName("items")] public List<OrdenItemDto> Items { get; set; } = new();
    [JsonPropertyName("historial")] public List<OrdenEstadoDto> Historial { get; set; } = new();
}

public class OrdenTallerCreateDto
{
    /// <summary>
    /// Holds only fields the caller fills in: there is no number, state, totals, balance,
    /// commission or history here.
    /// </summary>
    [JsonPropertyName("idCliente")] public long? IdCliente { get; set; }
    [JsonPropertyName("idEquipo")] public long? IdEquipo { get; set; }
    [JsonPropertyName("idTecnico")] public long? IdTecnico { get; set; }
    [JsonPropertyName("tipo")] public string? Tipo { get; set; }
    /// <summary>Datos del equipo a mano, sin alta en Decodificadores.</summary>
    [JsonPropertyName("equipoTipo")] public string? EquipoTipo { get; set; }
    [JsonPropertyName("equipoMarca")] public string? EquipoMarca { get; set; }
    [JsonPropertyName("equipoModelo")] public string? EquipoModelo { get; set; }
    [JsonPropertyName("equipoSerie")] public string? EquipoSerie { get; set; }
    [JsonPropertyName("accesorios")] public string? Accesorios { get; set; }
    [JsonPropertyName("fallaDeclarada")] public string? FallaDeclarada { get; set; }
    [JsonPropertyName("diagnostico")] public string? Diagnostico { get; set; }
    [JsonPropertyName("fechaPrometida")] public DateTime? FechaPrometida { get; set; }
    [JsonPropertyName("sena")] public decimal? Sena { get; set; }
    [JsonPropertyName("garantiaHasta")] public DateTime? GarantiaHasta { get; set; }
    [JsonPropertyName("observaciones")] public string? Observaciones { get; set; }
}

/// <summary>
/// Inherits every create field and adds Id to name the order to update; System.Text.Json writes and
/// reads the inherited properties too.
/// </summary>
public class OrdenTallerUpdateDto : OrdenTallerCreateDto
{
    [JsonPropertyName("id")] public long Id { get; set; }
}

public class ActualizarFotoDto
{
    [JsonPropertyName("descripcion")] public string? Descripcion { get; set; }
}

/// <summary>Resultado de aplicar un cobro a una orden, para encontrar el recibo en pantalla.</summary>
public class CobroResultDto
{
    [JsonPropertyName("idMovimiento")] public long IdMovimiento { get; set; }
    [JsonPropertyName("numero")] public long Numero { get; set; }
    [JsonPropertyName("nombreReporte")] public string? NombreReporte { get; set; }
    /// <summary>
    /// Non-nullable decimal, so it reads as 0 when absent from the JSON.
    /// </summary>
    [JsonPropertyName("saldo")] public decimal Saldo { get; set; }
}

/// <summary>Nombre en Report / avisos post-guardado. Vacíos = sin nada que abrir.</summary>
public class OrdenReporteDto
{
    [JsonPropertyName("nombreReporte")] public string? NombreReporte { get; set; }

    /// <summary>
    /// Avisos post-guardado para mostrarle al usuario (p.ej. "Hay 2 comprobantes con saldo
    /// impago" al ENTREGAR con facturación diferida), como los MsgBox de VB6. Vacíos = sin aviso.
    /// </summary>
    [JsonPropertyName("aviso")] public string? Aviso { get; set; }
}

public class TallerConfigDto
{
    [JsonPropertyName("id")] public long Id { get; set; }
    [JsonPropertyName("avisosWhatsapp")] public bool AvisosWhatsapp { get; set; }
    [JsonPropertyName("avisosEmail")] public bool AvisosEmail { get; set; }
    [JsonPropertyName("portalHabilitado")] public bool PortalHabilitado { get; set; }
    [JsonPropertyName("smtpHost")] public string? SmtpHost { get; set; }
    [JsonPropertyName("smtpPuerto")] public int? SmtpPuerto { get; set; }
    [JsonPropertyName("smtpUsuario")] public string? SmtpUsuario { get; set; }
    [JsonPropertyName("smtpPassword")] public string? SmtpPassword { get; set; }
    [JsonPropertyName("smtpDesde")] public string? SmtpDesde { get; set; }
    /// <summary>
    /// Defaults to MANO_OBRA, which TallerComisionBase.Etiqueta shows as labour only; any unknown
    /// value stored here is shown the same way.
    /// </summary>
    [JsonPropertyName("comisionBase")] public string ComisionBase { get; set; } = TallerComisionBase.ManoObra;
    /// <summary>
    /// The other flags default to false, but this one defaults to true when the property is absent
    /// or a new instance is created.
    /// </summary>
    [JsonPropertyName("smtpSsl")] public bool SmtpSsl { get; set; } = true;
}
