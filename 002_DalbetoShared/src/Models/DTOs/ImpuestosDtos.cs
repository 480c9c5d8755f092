/*
 * Taxes, currencies, payment methods and payment-method categories are built in layers by
 * inheritance. The Create class holds the fields sent for a new record. The Update class adds the
 * Id of an existing one. For taxes, currencies and payment methods, the plain Dto is the Update
 * class with nothing added, or only a display name. So a field added to a Create class reaches all
 * three of that entity's shapes.
 */
namespace Dalbeto.Shared.Models.DTOs;

/// <summary>
/// A tax. Tipo is "I" (IVA), "R" (retención), "P" (percepción) or "N" (concepto no gravado).
/// </summary>
public class ImpuestoDto : ImpuestoUpdateDto
{
}

public class ImpuestoCreateDto
{
    public string? Nombre { get; set; }
    public decimal? Porcentaje { get; set; }
    public string? Tipo { get; set; }
    public decimal? MinimoImponible { get; set; }
    public decimal? CodAfip { get; set; }
    public long? IdProvincia { get; set; }
}

public class ImpuestoUpdateDto : ImpuestoCreateDto
{
    public long Id { get; set; }
}

public class MonedaDto : MonedaUpdateDto
{
}

public class MonedaCreateDto
{
    public string? Nombre { get; set; }
    public string? Sigla { get; set; }
}

public class MonedaUpdateDto : MonedaCreateDto
{
    public long Id { get; set; }
    /// <summary>
    /// Imagen sits only on the update shape, so a currency created through MonedaCreateDto carries
    /// no image until it is updated.
    /// </summary>
    public string? Imagen { get; set; }
}

/// <summary>
/// A payment method; CategoriaNombre is the display name of IdCategoria.
/// </summary>
public class MediosPagoDto : MediosPagoUpdateDto
{
    public string? CategoriaNombre { get; set; }
}

public class MediosPagoCreateDto
{
    public long? IdCategoria { get; set; }
    public string? Nombre { get; set; }
    public string? Imagen { get; set; }
}

public class MediosPagoUpdateDto : MediosPagoCreateDto
{
    public long Id { get; set; }
}

/// <summary>
/// This category Dto does not derive from its Update class, so its fields are declared a second
/// time here.
/// </summary>
public class MediosPagosCategoriaDto
{
    public long Id { get; set; }
    public string? Nombre { get; set; }
}

public class MediosPagosCategoriaCreateDto
{
    public string? Nombre { get; set; }
}

public class MediosPagosCategoriaUpdateDto : MediosPagosCategoriaCreateDto
{
    public long Id { get; set; }
}
