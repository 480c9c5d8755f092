/*
 * Full read view of an article as JSON. Each related entity appears as an id next to its display
 * name, such as IdGrupo with GrupoNombre and IdIva with IvaNombre, so a list can show names
 * without a second lookup. It also carries Precio, Stock and the offer flags, which the create
 * payload does not have.
 */
using System.Text.Json.Serialization;

namespace Dalbeto.Shared.Models.DTOs;

public class ArticuloDto
{
    [JsonPropertyName("id")]
    public long Id { get; set; }
    [JsonPropertyName("codigo")]
    public string Codigo { get; set; }
    [JsonPropertyName("nombre")]
    public string Nombre { get; set; }
    /// <summary>
    /// The company id travels under the key "empresa", while ArticuloCreateDto uses "idEmpresa" for
    /// the same kind of value, so copying between the two types needs an explicit mapping.
    /// </summary>
    [JsonPropertyName("empresa")]
    public long? Empresa { get; set; }
    [JsonPropertyName("empresaNombre")]
    public string EmpresaNombre { get; set; }
    [JsonPropertyName("idGrupo")]
    public long? IdGrupo { get; set; }
    [JsonPropertyName("grupoNombre")]
    public string GrupoNombre { get; set; }
    [JsonPropertyName("idRubro")]
    public long? IdRubro { get; set; }
    [JsonPropertyName("rubroNombre")]
    public string RubroNombre { get; set; }
    [JsonPropertyName("idIva")]
    public long? IdIva { get; set; }
    [JsonPropertyName("ivaNombre")]
    public string IvaNombre { get; set; }
    [JsonPropertyName("costo")]
    public decimal? Costo { get; set; }
    [JsonPropertyName("peso")]
    public decimal? Peso { get; set; }
    [JsonPropertyName("volumen")]
    public decimal? Volumen { get; set; }
    [JsonPropertyName("idMoneda")]
    public long? IdMoneda { get; set; }
    [JsonPropertyName("imagen")]
    public string Imagen { get; set; }
    [JsonPropertyName("baja")]
    public bool? Baja { get; set; }
    [JsonPropertyName("observacion")]
    public string Observacion { get; set; }
    [JsonPropertyName("internet")]
    public bool? Internet { get; set; }
    [JsonPropertyName("oferta")]
    public bool? Oferta { get; set; }
    [JsonPropertyName("precioOferta")]
    public decimal? PrecioOferta { get; set; }
    [JsonPropertyName("destacado")]
    public bool? Destacado { get; set; }
    [JsonPropertyName("variable")]
    public bool? Variable { get; set; }
    [JsonPropertyName("kiosko")]
    public bool? Kiosko { get; set; }
    [JsonPropertyName("comanda")]
    public bool? Comanda { get; set; }
    [JsonPropertyName("noDescontarStock")]
    public bool? NoDescontarStock { get; set; }
    /// <summary>
    /// Neither ArticuloCreateDto nor ArticuloUpdateDto has Precio or Stock, so these values cannot
    /// be sent back through those types.
    /// </summary>
    [JsonPropertyName("precio")]
    public decimal? Precio { get; set; }
    [JsonPropertyName("stock")]
    public decimal? Stock { get; set; }
    [JsonPropertyName("idMl")]
    public string IdMl { get; set; }
    [JsonPropertyName("idWc")]
    public string IdWc { get; set; }
    [JsonPropertyName("marca")]
    public bool? Marca { get; set; }
    /// <summary>
    /// Non-nullable int, so an absent key reads as 0, matching the create payload.
    /// </summary>
    [JsonPropertyName("puntosFidelizacion")]
    public int PuntosFidelizacion { get; set; }
    [JsonPropertyName("compraMinima")]
    public decimal? CompraMinima { get; set; }
    [JsonPropertyName("controlaVencimientos")]
    public bool? ControlaVencimientos { get; set; }
    [JsonPropertyName("controlaSeries")]
    public bool? ControlaSeries { get; set; }
    /// <summary>
    /// The value of the article's fifth attribute, shown and filtered on by the invoicing
    /// catalogue.
    /// </summary>
    [JsonPropertyName("a5")]
    public string? A5 { get; set; }
}
