namespace Dalbeto.Shared.Models.DTOs
{
    /// <summary>
    /// Empresa tal como la trae VistaPermisos (fila de una empresa del
    /// usuario en curso).
    /// </summary>
    public class VistaPermisosEmpresaDto
    {
        /// <summary>
        /// Unlike the depósito DTOs, no member has JsonPropertyName, so wire names follow the
        /// serializer's naming policy.
        /// </summary>
        public long Id { get; set; }

        public long? Usuario { get; set; }

        public string? Nombre { get; set; }

        public long? Cuit { get; set; }

        public long? UsuarioEmpresa { get; set; }

        public long? Empresa { get; set; }

        public long? IdProvincia { get; set; }
    }

    /// <summary>
    /// Resumen público de empresa.
    /// </summary>
    public class EmpresaInfoDto
    {
        /// <summary>
        /// The summary carries only id, name, image and province: no Cuit and no user fields.
        /// </summary>
        public long Id { get; set; }

        public string? Nombre { get; set; }

        public string? Imagen { get; set; }
        
        public long? IdProvincia { get; set; }
    }
}
