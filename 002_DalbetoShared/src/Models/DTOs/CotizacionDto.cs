/*
 * Three shapes for one record: CotizacionDto adds Id and MonedaNombre for reading,
 * CotizacionCreateDto omits both, and CotizacionUpdateDto adds only Id; every other field is
 * nullable, so an absent value arrives as null.
 */
namespace Dalbeto.Shared.Models.DTOs;

public class CotizacionDto
{
    public long Id { get; set; }
    public long? IdMoneda { get; set; }
    public long? IdMonedaSecundaria { get; set; }
    public decimal? Cotizacion { get; set; }
    public string? Tipo { get; set; }
    public string? MonedaNombre { get; set; }
}

public class CotizacionCreateDto
{
    public long? IdMoneda { get; set; }
    public long? IdMonedaSecundaria { get; set; }
    public decimal? Cotizacion { get; set; }
    public string? Tipo { get; set; }
}

public class CotizacionUpdateDto
{
    public long Id { get; set; }
    public long? IdMoneda { get; set; }
    public long? IdMonedaSecundaria { get; set; }
    public decimal? Cotizacion { get; set; }
    public string? Tipo { get; set; }
}
