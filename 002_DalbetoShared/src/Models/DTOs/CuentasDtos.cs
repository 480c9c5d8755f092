using System.Text.Json.Serialization;

namespace Dalbeto.Shared.Models.DTOs;

/// <summary>
/// An operator (a user of the point of sale, signed in with Clave). Categoria is the id of its
/// user category.
/// </summary>
public class OperadorDto : OperadorUpdateDto
{
    /// <summary>The salesperson the invoicing screen bills for.</summary>
    public long? IdVendedor { get; set; }
}

public class OperadorCreateDto
{
    public string? Nombre { get; set; }
    public string? Clave { get; set; }
    public long Categoria { get; set; }
    public long? IdCliente { get; set; }
    public long? IdListaPrecios { get; set; }
    public long? IdPv { get; set; }
    public long? IdDeposito { get; set; }
    public long? IdMoneda { get; set; }
    public long? IdMovimientoAsociado { get; set; }
    public string? Tema { get; set; }
}

public class OperadorUpdateDto : OperadorCreateDto
{
    public long Id { get; set; }
    public bool? Baja { get; set; }
}

public class CategoriaUsuarioDto
{
    public long Id { get; set; }
    public string? Nombre { get; set; }
}

public class CategoriaUsuarioCreateDto
{
    public string? Nombre { get; set; }
}

public class CategoriaUsuarioUpdateDto : CategoriaUsuarioCreateDto
{
    public long Id { get; set; }
}

/// <summary>
/// A subscription plan offered to customers, as listed by api/suscripciones/planes.
/// </summary>
public class PlanSuscripcionDto
{
    [JsonPropertyName("id")]
    public long Id { get; set; }

    [JsonPropertyName("nombre")]
    public string? Nombre { get; set; }
}
