/*
 * Describes payment types in read, create and update shapes. Create and update carry only the ids
 * for currency, action and the two accounting accounts. TiposPagoDto adds the matching display
 * names: MonedaNombre, AccionNombre and the two account names. The update class repeats the create
 * fields plus Id instead of inheriting them.
 */
namespace Dalbeto.Shared.Models.DTOs;

public class TiposPagoDto
{
    public long Id { get; set; }
    public string? Nombre { get; set; }
    public string? Imagen { get; set; }
    public long? IdMoneda { get; set; }
    public long? IdAccion { get; set; }
    public string? Tipo { get; set; }
    public string? MonedaNombre { get; set; }
    public string? AccionNombre { get; set; }
    //Vista
    public long? IdCuentaContable { get; set; }
    public string? NombreCuentaContable { get; set; }
    //Vista
    public long? IdCuentaContableCredito { get; set; }
    public string? NombreCuentaContableCredito { get; set; }
}

public class TiposPagoCreateDto
{
    public string? Nombre { get; set; }
    public string? Imagen { get; set; }
    public long? IdMoneda { get; set; }
    public long? IdAccion { get; set; }
    public string? Tipo { get; set; }
    public long? IdCuentaContable { get; set; }
    public long? IdCuentaContableCredito { get; set; }
}

public class TiposPagoUpdateDto
{
    public long Id { get; set; }
    public string? Nombre { get; set; }
    public string? Imagen { get; set; }
    public long? IdMoneda { get; set; }
    public long? IdAccion { get; set; }
    public string? Tipo { get; set; }
    public long? IdCuentaContable { get; set; }
    public long? IdCuentaContableCredito { get; set; }
}
