/*
 * Carry the fields for creating a company and the reply. Every input is nullable, so the type
 * itself demands none of them. CreateEmpresaResponse pairs a Success flag with an optional Message
 * and a nullable EmpresaId.
 */
using System;

namespace Dalbeto.Shared.Models.DTOs
{
    public class CreateEmpresaDto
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
        public string? CodActividadAfip { get; set; }
    }

    public class CreateEmpresaResponse
    {
        public bool Success { get; set; }
        public string? Message { get; set; }
        public long? EmpresaId { get; set; }
    }
}
