/*
 * Calendar task entry with optional start and end dates, a note, state, priority name, a display
 * color and two operator names.
 */
namespace Dalbeto.Shared.Models.DTOs;

public class TareaCalendarioDto
{
    public long Id { get; set; }
    public DateTime? Fecha { get; set; }
    public DateTime? FechaFin { get; set; }
    public string? Nota { get; set; }
    public string? Estado { get; set; }
    public string? PrioridadNombre { get; set; }
    public string? Color { get; set; }
    public string? OperadorNombre { get; set; }
    public string? OperadorParaNombre { get; set; }
}
