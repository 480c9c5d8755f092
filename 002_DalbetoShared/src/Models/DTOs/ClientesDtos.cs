namespace Dalbeto.Shared.Models.DTOs;

/// <summary>
/// Body of POST api/clientes from the customer and supplier create screens. TipoCliente is 1
/// cliente, 2 proveedor, 3 ambos; the Id* fields hold the Id of a <see cref="LookupDto"/>.
/// </summary>
public class ClienteCreateDto
{
    public string? Codigo { get; set; }
    public string? Nombre { get; set; }
    public string? Direccion { get; set; }
    public decimal? TipoCliente { get; set; }
    public long? IdProvincia { get; set; }
    public string? Localidad { get; set; }
    public string? Cp { get; set; }
    public long? IdContribuyente { get; set; }
    public string? Telefono { get; set; }
    public long? IdListaPrecios { get; set; }
    public long? IdTipoDoc { get; set; }
    public long? NroDocumento { get; set; }
    public string? Email { get; set; }
    public decimal? Latitud { get; set; }
    public decimal? Longitud { get; set; }
}

/// <summary>
/// A row of a reference list (api/lookup/...): the dropdowns bind Id as the value and Nombre as
/// the text.
/// </summary>
public class LookupDto
{
    public long Id { get; set; }
    public string? Nombre { get; set; }
}

/// <summary>
/// A customer in the current-account screen's customer picker (api/clientes/dropdown): the list
/// row with its code, name, address, phone, document and balance.
/// </summary>
public class VistaClienteDropdownDto : CliProvListDto
{
}

/// <summary>
/// One of the addresses the tax registry holds for a CUIT, offered by DomicilioSelectorDialog;
/// the chosen Codigo is the dialog's result.
/// </summary>
public class CodigoDomicilioAfipDto
{
    public int Codigo { get; set; }
    public string? Domicilio { get; set; }
}
