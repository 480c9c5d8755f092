/*
 * Lists sessions with their client details, together with an active count and a maximum. The count
 * and the maximum are separate fields and are not derived here from the list.
 */
using System;
using System.Collections.Generic;

namespace Dalbeto.Shared.Models.DTOs
{
    public class SesionDto
    {
        public long Id { get; set; }
        public long? Usuario { get; set; }
        public DateTime? Fecha { get; set; }
        public string? IdSesion { get; set; }
        public string? BrowserName { get; set; }
        public string? CPUArchitect { get; set; }
        public string? TimeZone { get; set; }
        public string? Imagen { get; set; }
        public string? OperadorNombre { get; set; }
    }

    public class SesionesInfoDto
    {
        public int CantidadActivas { get; set; }
        public int MaxSesiones { get; set; }
        public List<SesionDto> Sesiones { get; set; } = new();
    }
}
