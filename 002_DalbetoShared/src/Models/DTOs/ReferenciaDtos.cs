/*
 * Small element types held in the lists of other DTOs. Most pin their JSON keys with
 * JsonPropertyName, which System.Text.Json uses over any naming policy, so the camel-case keys
 * stay fixed. ActivoCategoriaDto, BancoDto, CuentaBancariaDropdownDto, RenglonTraerDto and
 * VistaMovimientoDto have no such attributes, so their keys follow the serializer's settings. The
 * Harinero remito types add nothing to the Carnico ones, so both kinds of remito share one shape.
 */
using System.Text.Json.Serialization;

namespace Dalbeto.Shared.Models.DTOs;

// Tipos que las demás DTOs de esta carpeta nombran como elementos de sus listas.

public class ActivoCategoriaDto
{
    public long Id { get; set; }
    public string? Codigo { get; set; }
    public string? Nombre { get; set; }
    public bool? Baja { get; set; }
}

public class AlquilerRenglonDto
{
    [JsonPropertyName("id")]
    public long Id { get; set; }

    [JsonPropertyName("idArticulo")]
    public long? IdArticulo { get; set; }

    [JsonPropertyName("descripcion")]
    public string? Descripcion { get; set; }

    [JsonPropertyName("cantidad")]
    public decimal Cantidad { get; set; }

    [JsonPropertyName("cantidadDevuelta")]
    public decimal CantidadDevuelta { get; set; }

    [JsonPropertyName("precioDiario")]
    public decimal PrecioDiario { get; set; }
}

public class AsientoContableCreateDto
{
    [JsonPropertyName("fecha")]
    public DateTime Fecha { get; set; }

    [JsonPropertyName("descripcion")]
    public string? Descripcion { get; set; }

    /// <summary>
    /// Detalles starts as an empty list, so an entry built in code serializes with an empty
    /// detalles array, not null, until lines are added.
    /// </summary>
    [JsonPropertyName("detalles")]
    public List<AsientoContableDetalleDto> Detalles { get; set; } = new();
}

public class AsientoContableDetalleDto
{
    [JsonPropertyName("id")]
    public long Id { get; set; }

    [JsonPropertyName("idCuentaContable")]
    public long IdCuentaContable { get; set; }

    [JsonPropertyName("cuentaContable")]
    public string? CuentaContable { get; set; }

    /// <summary>
    /// Debe and Haber are both non-nullable, so each line always carries both sides, and an unset
    /// side is 0.
    /// </summary>
    [JsonPropertyName("debe")]
    public decimal Debe { get; set; }

    [JsonPropertyName("haber")]
    public decimal Haber { get; set; }
}

public class BancoDto
{
    public long Id { get; set; }
    /// <summary>
    /// Nombre starts as an empty string. A new instance, or JSON without the key, leaves it ""
    /// rather than null, unlike the nullable Nombre of BancoSimpleDto.
    /// </summary>
    public string Nombre { get; set; } = "";
}

/// <summary>
/// This holds the same data as BancoDto, but its keys are pinned and its Nombre may be null, so the
/// two are not interchangeable when a naming policy is set.
/// </summary>
public class BancoSimpleDto
{
    [JsonPropertyName("id")]
    public long Id { get; set; }

    [JsonPropertyName("nombre")]
    public string? Nombre { get; set; }
}

public class TarjetaSimpleDto
{
    [JsonPropertyName("id")]
    public long Id { get; set; }

    [JsonPropertyName("nombre")]
    public string? Nombre { get; set; }
}

public class TipoPagoRepartoDto
{
    [JsonPropertyName("id")]
    public long Id { get; set; }

    [JsonPropertyName("descripcion")]
    public string? Descripcion { get; set; }

    [JsonPropertyName("tipo")]
    public string? Tipo { get; set; }
}

public class ArqueoMedioDto
{
    [JsonPropertyName("idTipoPago")]
    public long? IdTipoPago { get; set; }

    [JsonPropertyName("medio")]
    public string? Medio { get; set; }

    [JsonPropertyName("total")]
    public decimal Total { get; set; }
}

public class CrmParClaveValorDto
{
    [JsonPropertyName("clave")] public string? Clave { get; set; }
    [JsonPropertyName("valor")] public decimal Valor { get; set; }
}

public class CrmEtapaDto
{
    [JsonPropertyName("id")] public long Id { get; set; }
    [JsonPropertyName("nombre")] public string? Nombre { get; set; }
    [JsonPropertyName("orden")] public int Orden { get; set; }
}

public class CrmEmbudoItemDto
{
    [JsonPropertyName("etapa")] public string? Etapa { get; set; }
    [JsonPropertyName("cantidad")] public int Cantidad { get; set; }
    [JsonPropertyName("monto")] public decimal Monto { get; set; }
}

public class CuentaBancariaDropdownDto
{
    public long Id { get; set; }
    public string? Descripcion { get; set; }
}

public class OrdenItemDto
{
    [JsonPropertyName("id")] public long Id { get; set; }
    [JsonPropertyName("tipo")] public string? Tipo { get; set; }
    [JsonPropertyName("descripcion")] public string? Descripcion { get; set; }
    [JsonPropertyName("cantidad")] public decimal Cantidad { get; set; }
    [JsonPropertyName("precio")] public decimal Precio { get; set; }
}

public class OrdenEstadoDto
{
    [JsonPropertyName("estado")] public string? Estado { get; set; }
    [JsonPropertyName("etiqueta")] public string? Etiqueta { get; set; }
    [JsonPropertyName("fecha")] public DateTime? Fecha { get; set; }
    [JsonPropertyName("observacion")] public string? Observacion { get; set; }
}

public class ParadaRenglonDto
{
    [JsonPropertyName("idRenglon")]
    public long IdRenglon { get; set; }

    [JsonPropertyName("descripcion")]
    public string? Descripcion { get; set; }

    [JsonPropertyName("cantidad")]
    public decimal Cantidad { get; set; }
}

public class ParadaRenglonMarcarDto
{
    [JsonPropertyName("id")]
    public long Id { get; set; }

    /// <summary>
    /// CantidadEntregada and IdMotivo are nullable, so a marking may leave them out and they
    /// serialize as null.
    /// </summary>
    [JsonPropertyName("cantidadEntregada")]
    public decimal? CantidadEntregada { get; set; }

    [JsonPropertyName("idMotivo")]
    public long? IdMotivo { get; set; }

    [JsonPropertyName("observacion")]
    public string? Observacion { get; set; }
}

public class RemitoCarnicoMercaderiaDto
{
    [JsonPropertyName("descripcion")]
    public string? Descripcion { get; set; }

    [JsonPropertyName("cantidad")]
    public decimal Cantidad { get; set; }

    [JsonPropertyName("peso")]
    public decimal Peso { get; set; }
}

public class RemitoCarnicoEstadoDto
{
    [JsonPropertyName("estado")]
    public string? Estado { get; set; }

    [JsonPropertyName("fecha")]
    public DateTime? Fecha { get; set; }
}

/// <summary>
/// This has no members of its own, so it serializes with the same descripcion, cantidad and peso
/// keys as the Carnico type it extends.
/// </summary>
public class RemitoHarineroMercaderiaDto : RemitoCarnicoMercaderiaDto
{
}

/// <summary>
/// Like the Harinero mercaderia type, this reuses the Carnico shape unchanged: estado and fecha.
/// </summary>
public class RemitoHarineroEstadoDto : RemitoCarnicoEstadoDto
{
}

public class RenglonTraerDto
{
    public long IdArticulo { get; set; }
    public string? Descripcion { get; set; }
    public decimal Cantidad { get; set; }
    public decimal Precio { get; set; }
}

public class VistaMovimientoDto
{
    public long Id { get; set; }
    public string? Letra { get; set; }
    public long Punto { get; set; }
    public long? Pv { get; set; }
    public long? Numero { get; set; }
    public DateTime? Fecha { get; set; }
    public string? Cliente { get; set; }
    public string? Tipo { get; set; }
    public string? NombreComprobante { get; set; }
    public string? Codigo { get; set; }
    public string? Nombre { get; set; }
    public string? Estado { get; set; }
    public string? Observacion { get; set; }
    public string? OpeNombre { get; set; }
    public string? TipoMovimiento { get; set; }
    public decimal? Total { get; set; }
    public DateTime? FechaUpdate { get; set; }
    public DateTime? FechaVenc { get; set; }
    public string? NroMovimiento { get; set; }
    /// <summary>
    /// Id_Operador has an underscore and no JsonPropertyName, so its JSON key depends entirely on
    /// the serializer's naming policy.
    /// </summary>
    public long? Id_Operador { get; set; }
    public decimal? Neto { get; set; }
    /// <summary>
    /// PagosPorTipo maps a payment-type key to an amount. It is nullable, so readers must handle a
    /// movement sent without it.
    /// </summary>
    public Dictionary<string, decimal>? PagosPorTipo { get; set; }
}
