/*
 * Link movement types, payment types and salary groups to accounting accounts by id. The read DTOs
 * add display names next to the ids, and the update DTOs keep only the key and the chosen account
 * ids. Every property has a fixed camelCase JSON name through JsonPropertyName, so renaming a C#
 * property does not change the wire format.
 */
using System.Text.Json.Serialization;

namespace Dalbeto.Shared.Models.DTOs;

public class TipoMovCuentaConfigDto
{
    [JsonPropertyName("idTipoMovimiento")]
    public long IdTipoMovimiento { get; set; }

    /// <summary>
    /// Nombre and Modelo are non-nullable but start as null through null!, so they hold null until
    /// set.
    /// </summary>
    [JsonPropertyName("nombre")]
    public string Nombre { get; set; } = null!;

    [JsonPropertyName("modelo")]
    public string Modelo { get; set; } = null!;

    [JsonPropertyName("tipoMov")]
    public string? TipoMov { get; set; }

    [JsonPropertyName("idCuentaContable")]
    public long? IdCuentaContable { get; set; }

    [JsonPropertyName("nombreCuentaContable")]
    public string? NombreCuentaContable { get; set; }
}

public class TipoMovCuentaConfigUpdateDto
{
    [JsonPropertyName("idTipoMovimiento")]
    public long IdTipoMovimiento { get; set; }

    [JsonPropertyName("idCuentaContable")]
    public long? IdCuentaContable { get; set; }
}

public class TipoPagoCuentaConfigDto
{
    [JsonPropertyName("idTipoPago")]
    public long IdTipoPago { get; set; }

    [JsonPropertyName("nombre")]
    public string? Nombre { get; set; }

    [JsonPropertyName("tipo")]
    public string? Tipo { get; set; }

    [JsonPropertyName("idCuentaContable")]
    public long? IdCuentaContable { get; set; }

    [JsonPropertyName("nombreCuentaContable")]
    public string? NombreCuentaContable { get; set; }

    /// <summary>
    /// Payment types carry a second account, the Credito one, beside the main account, and each has
    /// its own name on read.
    /// </summary>
    [JsonPropertyName("idCuentaContableCredito")]
    public long? IdCuentaContableCredito { get; set; }

    [JsonPropertyName("nombreCuentaContableCredito")]
    public string? NombreCuentaContableCredito { get; set; }
}

public class TipoPagoCuentaConfigUpdateDto
{
    [JsonPropertyName("idTipoPago")]
    public long IdTipoPago { get; set; }

    [JsonPropertyName("idCuentaContable")]
    public long? IdCuentaContable { get; set; }

    [JsonPropertyName("idCuentaContableCredito")]
    public long? IdCuentaContableCredito { get; set; }
}

public class SueldoGrupoCuentaConfigUpdateDto
{
    [JsonPropertyName("codigoGrupo")]
    public int CodigoGrupo { get; set; }

    [JsonPropertyName("idCuentaContable")]
    public long? IdCuentaContable { get; set; }
}
