/*
 * Bank account shapes for reading, creating and updating: the read form adds BancoNombre for
 * display, the create form has no Id, and the update form carries Id to pick the record. None pins
 * JSON names, so the serializer's naming options set the wire keys.
 */
namespace Dalbeto.Shared.Models.DTOs;

public class CuentaBancariaDto
{
    public long Id { get; set; }
    public long? IdBanco { get; set; }
    public string? Descripcion { get; set; }
    public string? NroCuenta { get; set; }
    public string? NroCbu { get; set; }
    public string? AliasCbu { get; set; }
    public string? BancoNombre { get; set; }
}

public class CuentaBancariaCreateDto
{
    public long? IdBanco { get; set; }
    public string? Descripcion { get; set; }
    public string? NroCuenta { get; set; }
    public string? NroCbu { get; set; }
    public string? AliasCbu { get; set; }
}

public class CuentaBancariaUpdateDto
{
    public long Id { get; set; }
    public long? IdBanco { get; set; }
    public string? Descripcion { get; set; }
    public string? NroCuenta { get; set; }
    public string? NroCbu { get; set; }
    public string? AliasCbu { get; set; }
}
