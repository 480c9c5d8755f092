/*
 * Route-sheet shapes: HojaRutaDto is the read model with stop, resolved and collected counters.
 * The create and update types carry the lists of client and movement Ids to assign.
 * MovimientoShuttleDto and ClienteMapaDto describe single movements and client map stops. Every
 * property has a fixed camelCase JSON name through JsonPropertyName, and HojaRutaUpdateDto
 * inherits the whole create shape, adding only id.
 */
using System.Text.Json.Serialization;

namespace Dalbeto.Shared.Models.DTOs;

public class HojaRutaDto
{
    [JsonPropertyName("id")]
    public long Id { get; set; }

    [JsonPropertyName("fecha")]
    public DateTime? Fecha { get; set; }

    [JsonPropertyName("pv")]
    public long? Pv { get; set; }

    [JsonPropertyName("numero")]
    public long? Numero { get; set; }

    [JsonPropertyName("observacion")]
    public string? Observacion { get; set; }

    [JsonPropertyName("idOperador")]
    public long? IdOperador { get; set; }

    [JsonPropertyName("choferNombre")]
    public string? ChoferNombre { get; set; }

    /// <summary>
    /// Estado is a free string; this type does not fix its allowed values.
    /// </summary>
    [JsonPropertyName("estado")]
    public string? Estado { get; set; }

    [JsonPropertyName("fechaSalida")]
    public DateTime? FechaSalida { get; set; }

    [JsonPropertyName("fechaRegreso")]
    public DateTime? FechaRegreso { get; set; }

    [JsonPropertyName("observacionCierre")]
    public string? ObservacionCierre { get; set; }

    /// <summary>
    /// CantParadas, CantResueltas and TotalCobrado are non-nullable, so they read 0 when not
    /// filled, unlike the nullable ImporteRendido.
    /// </summary>
    [JsonPropertyName("cantParadas")]
    public int CantParadas { get; set; }

    [JsonPropertyName("cantResueltas")]
    public int CantResueltas { get; set; }

    [JsonPropertyName("idVehiculo")]
    public long? IdVehiculo { get; set; }

    [JsonPropertyName("vehiculoDescripcion")]
    public string? VehiculoDescripcion { get; set; }

    [JsonPropertyName("importeRendido")]
    public decimal? ImporteRendido { get; set; }

    [JsonPropertyName("fechaRendicion")]
    public DateTime? FechaRendicion { get; set; }

    [JsonPropertyName("observacionRendicion")]
    public string? ObservacionRendicion { get; set; }

    [JsonPropertyName("totalCobrado")]
    public decimal TotalCobrado { get; set; }
}

public class HojaRutaCreateDto
{
    [JsonPropertyName("fecha")]
    public DateTime? Fecha { get; set; }

    [JsonPropertyName("pv")]
    public long? Pv { get; set; }

    [JsonPropertyName("numero")]
    public long? Numero { get; set; }

    [JsonPropertyName("observacion")]
    public string? Observacion { get; set; }

    [JsonPropertyName("idOperador")]
    public long? IdOperador { get; set; }

    [JsonPropertyName("idVehiculo")]
    public long? IdVehiculo { get; set; }

    /// <summary>
    /// Both Id lists start empty, so a payload without them deserializes to empty lists, and
    /// nothing here prevents duplicate Ids.
    /// </summary>
    [JsonPropertyName("clientesCobranza")]
    public List<long> ClientesCobranza { get; set; } = new();

    [JsonPropertyName("movimientosAsignados")]
    public List<long> MovimientosAsignados { get; set; } = new();
}

public class HojaRutaUpdateDto : HojaRutaCreateDto
{
    [JsonPropertyName("id")]
    public long Id { get; set; }
}

public class MovimientoShuttleDto
{
    [JsonPropertyName("id")]
    public long Id { get; set; }

    [JsonPropertyName("fecha")]
    public DateTime? Fecha { get; set; }

    [JsonPropertyName("tipoMov")]
    public string? TipoMov { get; set; }

    [JsonPropertyName("tipo")]
    public string? Tipo { get; set; }

    [JsonPropertyName("letra")]
    public string? Letra { get; set; }

    [JsonPropertyName("pv")]
    public long? Pv { get; set; }

    [JsonPropertyName("numero")]
    public long? Numero { get; set; }

    [JsonPropertyName("total")]
    public decimal? Total { get; set; }

    [JsonPropertyName("nombreCliente")]
    public string? NombreCliente { get; set; }
}

public class ClienteMapaDto
{
    [JsonPropertyName("id")]
    public long Id { get; set; }

    /// <summary>
    /// IdParada and Orden are nullable, so a client can appear without a stop or position;
    /// EsCobranza is a plain bool that defaults to false.
    /// </summary>
    [JsonPropertyName("idParada")]
    public long? IdParada { get; set; }

    [JsonPropertyName("orden")]
    public int? Orden { get; set; }

    [JsonPropertyName("nombre")]
    public string? Nombre { get; set; }

    [JsonPropertyName("direccion")]
    public string? Direccion { get; set; }

    [JsonPropertyName("localidad")]
    public string? Localidad { get; set; }

    /// <summary>
    /// Latitud and Longitud are nullable decimals, so a client with no coordinates keeps both null
    /// rather than 0.
    /// </summary>
    [JsonPropertyName("latitud")]
    public decimal? Latitud { get; set; }

    [JsonPropertyName("longitud")]
    public decimal? Longitud { get; set; }

    [JsonPropertyName("comprobante")]
    public string? Comprobante { get; set; }

    [JsonPropertyName("total")]
    public decimal? Total { get; set; }

    [JsonPropertyName("esCobranza")]
    public bool EsCobranza { get; set; }
}
