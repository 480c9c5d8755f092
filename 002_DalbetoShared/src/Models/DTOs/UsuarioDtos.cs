namespace Dalbeto.Shared.Models.DTOs;

/// <summary>Usuario para el admin: general + habilitacion de plan (Cta/Ctas) + conteo de empresas. Admin / Actualizar.</summary>
public class UsuarioAdminDto
{
    public long Id { get; set; }
    public string? Nombre { get; set; }
    public string? Email { get; set; }
    public string? Clave { get; set; }
    public string? Telefono { get; set; }
    public string? Direccion { get; set; }
    public string? Localidad { get; set; }
    public long? IdProvincia { get; set; }
    public long? IdTipoDocumento { get; set; }
    /// <summary>
    /// NroDocumento is a long, so leading zeros and separators are not kept.
    /// </summary>
    public long? NroDocumento { get; set; }
    public long? IdTipoResponsable { get; set; }
    public decimal? CantSesiones { get; set; }
    public bool? Habilitada { get; set; }
    public bool? Trial { get; set; }
    public DateTime? FechaAlta { get; set; }
    public bool? Admin { get; set; }
    public long? CantEmpresas { get; set; }
    /// <summary>
    /// UltimoIngreso, SuscripcionMpId and EmailMp appear only in the admin read DTO. The update DTO
    /// does not carry them, so an admin edit cannot change them.
    /// </summary>
    public DateTime? UltimoIngreso { get; set; }
    public string? SuscripcionMpId { get; set; }
    public string? EmailMp { get; set; }
}

/// <summary>Datos editables de un usuario desde el admin. Id viene en la URL.</summary>
public class UsuarioAdminUpdateDto
{
    public long Id { get; set; }
    public string? Nombre { get; set; }
    public string? Email { get; set; }
    public string? Clave { get; set; }
    public string? Telefono { get; set; }
    public string? Direccion { get; set; }
    public string? Localidad { get; set; }
    public long? IdProvincia { get; set; }
    public long? IdTipoDocumento { get; set; }
    public long? NroDocumento { get; set; }
    public long? IdTipoResponsable { get; set; }
    public decimal? CantSesiones { get; set; }
    public bool? Habilitada { get; set; }
    public bool? Trial { get; set; }
    public DateTime? FechaAlta { get; set; }
    public bool? Admin { get; set; }
    public long? CantEmpresas { get; set; }
}

/// <summary>Empresa de un Usuario, para el admin: del usuario elegido o de todos. Admin / Empresas.</summary>
public class EmpresaUsuarioAdminDto
{
    public long Id { get; set; }
    public long? Usuario { get; set; }
    public string? Nombre { get; set; }
    public string? RazonSocial { get; set; }
    /// <summary>
    /// Cuit is a long, so dashes and leading zeros are not kept; format it for display.
    /// </summary>
    public long? Cuit { get; set; }
    public string? Direccion { get; set; }
    public string? Telefono { get; set; }
    public DateTime? InicioActividad { get; set; }
    public string? Email { get; set; }
    public long? TipoCont { get; set; }
    public long? IdProvincia { get; set; }
    public bool? Baja { get; set; }
    // Cantidad de lineas por empresa: sirven para decidir si puede borrarse (las FK a Empresas no tienen ON DELETE CASCADE).
    public int CantArticulos { get; set; }
    public int CantClientes { get; set; }
    public int CantVentas { get; set; }
}

/// <summary>Alta de una empresa de un Usuario, desde el admin. Admin / Empresas.</summary>
public class EmpresaUsuarioAdminCreateDto
{
    public string? Nombre { get; set; }
    public string? RazonSocial { get; set; }
    public long? Cuit { get; set; }
    public string? Direccion { get; set; }
    public string? Telefono { get; set; }
    public DateTime? InicioActividad { get; set; }
    public string? Email { get; set; }
    public long? TipoCont { get; set; }
    public long? IdProvincia { get; set; }
}
