namespace Dalbeto.Shared.Models.DTOs;

/// <summary>Task priority (api/prioridades); Prioridad is the text the dropdown shows.</summary>
public class PrioridadDto
{
    public long Id { get; set; }
    public string? Prioridad { get; set; }
}

/// <summary>Article as offered for a table booking (api/articulos/simple).</summary>
public class ArticuloSimpleDto
{
    public long Id { get; set; }
    public string? Nombre { get; set; }
}

/// <summary>Resumen de Remito Harinero para listas.</summary>
public class RemitoHarineroListDto
{
    public long Id { get; set; }
    public int CodRemito { get; set; }
    public int PuntoVenta { get; set; }
    public long? NroRemito { get; set; }
    public long? CodRemitoAfip { get; set; }
    public long? Ctg { get; set; }
    public string Estado { get; set; } = null!;
    public DateTime FechaEmision { get; set; }
    public string? RazonSocialDestinatario { get; set; }
    public long CuitDestinatario { get; set; }
    public string? Patente { get; set; }
}
