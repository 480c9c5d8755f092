/*
 * Carries tasks in three shapes: TareaDto for reading, TareaCreateDto without Id for inserts, and
 * TareaUpdateDto with Id for edits. The three classes repeat their fields instead of inheriting
 * them, so a new column has to be added to each one.
 */
namespace Dalbeto.Shared.Models.DTOs;

/// <summary>Tarea pendiente / agenda (Sql.Materiales.Tareas).</summary>
public class TareaDto
{
    public long Id { get; set; }
    public DateTime? Fecha { get; set; }
    public long? IdOperador { get; set; }
    public long? IdOperadorPara { get; set; }
    public string? Nota { get; set; }
    public long? Prioridad { get; set; }
    public string? Estado { get; set; }
    public DateTime? FechaFin { get; set; }

    /// <summary>Vistas (cliente): nombre del operador. Campos informativos; no amplian el modelo legacy.</summary>
    public string? OperadorNombre { get; set; }
    /// <summary>
    /// Display name paired with the numeric Prioridad. Like OperadorNombre, it exists only on the
    /// read DTO, so create and update requests cannot set it.
    /// </summary>
    public string? PrioridadNombre { get; set; }
}

public class TareaCreateDto
{
    public DateTime? Fecha { get; set; }
    public long? IdOperador { get; set; }
    public long? IdOperadorPara { get; set; }
    public string? Nota { get; set; }
    public long? Prioridad { get; set; }
    public string? Estado { get; set; }
    public DateTime? FechaFin { get; set; }
}

public class TareaUpdateDto
{
    public long Id { get; set; }
    public DateTime? Fecha { get; set; }
    public long? IdOperador { get; set; }
    public long? IdOperadorPara { get; set; }
    public string? Nota { get; set; }
    public long? Prioridad { get; set; }
    public string? Estado { get; set; }
    public DateTime? FechaFin { get; set; }
}
