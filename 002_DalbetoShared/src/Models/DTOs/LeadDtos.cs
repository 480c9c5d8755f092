/*
 * Shape sales leads for the API. LeadDto is the full record, and each of the three small DTOs
 * carries one value: a new estado, an assigned vendedor, or a link to a customer record through
 * IdCliprov. Every JSON name is fixed in camelCase by JsonPropertyName.
 */
using System;
using System.Text.Json.Serialization;

namespace Dalbeto.Shared.Models.DTOs;

public class LeadDto
{
    [JsonPropertyName("id")]
    public long Id { get; set; }

    [JsonPropertyName("nombre")]
    public string? Nombre { get; set; }

    [JsonPropertyName("email")]
    public string? Email { get; set; }

    [JsonPropertyName("telefono")]
    public string? Telefono { get; set; }

    [JsonPropertyName("empresaLead")]
    public string? EmpresaLead { get; set; }

    [JsonPropertyName("idOrigen")]
    public long? IdOrigen { get; set; }

    [JsonPropertyName("origenNombre")]
    public string? OrigenNombre { get; set; }

    [JsonPropertyName("idVendedor")]
    public long? IdVendedor { get; set; }

    [JsonPropertyName("vendedorNombre")]
    public string? VendedorNombre { get; set; }

    /// <summary>
    /// Starts as "nuevo", so a lead built without an estado gets that value instead of null.
    /// </summary>
    [JsonPropertyName("estado")]
    public string Estado { get; set; } = "nuevo";

    [JsonPropertyName("mensaje")]
    public string? Mensaje { get; set; }

    [JsonPropertyName("idCliprov")]
    public long? IdCliprov { get; set; }

    [JsonPropertyName("clienteNombre")]
    public string? ClienteNombre { get; set; }

    [JsonPropertyName("metadata")]
    public string? Metadata { get; set; }

    [JsonPropertyName("createdAt")]
    public DateTime? CreatedAt { get; set; }

    [JsonPropertyName("updatedAt")]
    public DateTime? UpdatedAt { get; set; }

    [JsonPropertyName("baja")]
    public bool? Baja { get; set; }
}

public class LeadEstadoDto
{
    /// <summary>
    /// Non-nullable but starts null through null!, so it stays null if the body omits it.
    /// </summary>
    [JsonPropertyName("estado")]
    public string Estado { get; set; } = null!;
}

public class LeadAsignarDto
{
    [JsonPropertyName("idVendedor")]
    public long? IdVendedor { get; set; }
}

public class LeadConvertirDto
{
    [JsonPropertyName("idCliprov")]
    public long? IdCliprov { get; set; }
}
