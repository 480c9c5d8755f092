namespace Dalbeto.Shared.Models.DTOs;

/// <summary>
/// Nota del tablero de inicio (api/notas). Id is decimal, the type the note edit dialog takes.
/// </summary>
public class NotaDto
{
    public decimal Id { get; set; }
    public string? Nota { get; set; }
    public DateTime? Fecha { get; set; }
    public string? OperadorNombre { get; set; }
}

/// <summary>
/// A new note carries its text alone; the server fills date and operator.
/// </summary>
public class NotaCreateDto
{
    public string? Nota { get; set; }
}

/// <summary>
/// Exchange rates shown on the dashboard (api/dashboard/cotizaciones-externas), as display text.
/// The dashboard reads four dollar quotes and six other currencies by position, so the arrays
/// start at those lengths and the page can draw before the rates arrive.
/// </summary>
public class CotizacionesExternasDto
{
    public string?[] DolarCompra { get; set; } = new string?[4];
    public string?[] DolarVenta { get; set; } = new string?[4];
    public string?[] OtrasCompra { get; set; } = new string?[6];
    public string?[] OtrasVenta { get; set; } = new string?[6];
}
