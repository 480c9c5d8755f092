/*
 * Carries the profile page data. UsuarioPerfilDto holds the user's own fields and
 * UsuarioPerfilUpdateDto saves them. PerfilDataDto bundles the profile with the province,
 * document-type and taxpayer-type catalogs for the first load. The update DTO has no Id, so the
 * user to change must be identified outside the request body.
 */
namespace Dalbeto.Shared.Models.DTOs;

/// <summary>Datos propios del usuario logueado (perfil).</summary>
public class UsuarioPerfilDto
{
    public long Id { get; set; }
    public string? Email { get; set; }
    public string? Nombre { get; set; }
    public string? Direccion { get; set; }
    public string? Localidad { get; set; }
    public long? IdProvincia { get; set; }
    public string? Telefono { get; set; }
    public long? IdTipoDocumento { get; set; }
    public long? NroDocumento { get; set; }
    public long? IdTipoResponsable { get; set; }
    public string? EmailMp { get; set; }
}

public class UsuarioPerfilUpdateDto
{
    public string? Email { get; set; }
    public string? Nombre { get; set; }
    public string? Direccion { get; set; }
    public string? Localidad { get; set; }
    public long? IdProvincia { get; set; }
    public string? Telefono { get; set; }
    public long? IdTipoDocumento { get; set; }
    public long? NroDocumento { get; set; }
    public long? IdTipoResponsable { get; set; }
    /// <summary>null o vacio = dejar la clave actual sin cambios.</summary>
    public string? Clave { get; set; }
    public string? EmailMp { get; set; }
}

public class ProvinciaDto
{
    public long Numero { get; set; }
    public string Nombre { get; set; }
}

public class TipoDocumentoDto
{
    public long Id { get; set; }
    public string Nombre { get; set; }
}

public class TipoContribuyenteDto
{
    public long Id { get; set; }
    public string Nombre { get; set; }
    public string? Tipo { get; set; }
}

/// <summary>Datos iniciales del perfil: datos propios + catalogos.</summary>
public class PerfilDataDto
{
    /// <summary>
    /// null! only silences the nullable warning: the property is still null after construction, so
    /// the code building this object must assign it before it is serialized.
    /// </summary>
    public UsuarioPerfilDto Usuario { get; set; } = null!;
    public List<ProvinciaDto> Provincias { get; set; } = new();
    public List<TipoDocumentoDto> TiposDocumento { get; set; } = new();
    public List<TipoContribuyenteDto> TiposContribuyente { get; set; } = new();
}
