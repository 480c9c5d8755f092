namespace Dalbeto.Shared.Models.DTOs;

/// <summary>Vendedor (Sql.Comerciales.Vendedores), vista cliente en vez del Select minimo del combo.</summary>
public class VendedorDto
{
    public long Id { get; set; }
    public string Codigo { get; set; }
    public string Nombre { get; set; }
    public decimal? PorcComision { get; set; }
}

public class VendedorCreateDto
{
    public string Codigo { get; set; }
    public string Nombre { get; set; }
    public decimal? PorcComision { get; set; }
}

/// <summary>
/// The update inherits Codigo, Nombre and PorcComision, so a field added to the create DTO is also
/// updatable.
/// </summary>
public class VendedorUpdateDto : VendedorCreateDto
{
    public long Id { get; set; }
}
