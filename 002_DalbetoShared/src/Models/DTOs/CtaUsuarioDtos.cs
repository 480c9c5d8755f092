namespace Dalbeto.Shared.Models.DTOs;

/// <summary>Una cuota (periodo de pago) de la cuenta de un usuario, para el admin. Admin / Cuotas.</summary>
public class CtaUsuarioAdminDto
{
    public long Id { get; set; }
    public DateTime? Fecha { get; set; }
    public DateTime? FechaVencimiento { get; set; }
    public string? Observacion { get; set; }
    public decimal? Importe { get; set; }
    public string? Estado { get; set; }
    public long? CantLicencias { get; set; }
}

/// <summary>Resultado de anular la autorización (preapproval) de MP por parte del admin. Admin / DesuscribirMp.</summary>
public class DesuscribirMpResultDto
{
    public bool Desvinculado { get; set; }
    /// <summary>
    /// StatusMp is non-nullable with no initializer, so it stays null unless set. Mensaje, by
    /// contrast, defaults to "".
    /// </summary>
    public string StatusMp { get; set; }
    public string? PreapprovalId { get; set; }
    public string Mensaje { get; set; } = "";
}

/// <summary>Datos para aceptar manualmente un pago que estaba pendiente. Admin / AceptarPagoManual.</summary>
public class AceptarPagoManualDto
{
    /// <summary>
    /// Importe is not nullable, so an omitted amount arrives as 0.
    /// </summary>
    public decimal Importe { get; set; }
    /// <summary>Inicio del nuevo pago; null = ahora.</summary>
    public DateTime? FechaInicio { get; set; }
    public string? Observacion { get; set; }
    /// <summary>Cantidad de meses que cubre el pago a partir de FechaInicio (&gt;= 1).</summary>
    public int CantidadMeses { get; set; } = 1;
}
