namespace Dalbeto.Shared.Models.DTOs;

/// <summary>Tarjeta (Sql.Caja.Tarjetas), para los cupones de tarjeta del cobro.</summary>
public class TarjetaDto
{
    public long Id { get; set; }
    /// <summary>
    /// Nombre is non-nullable with no initializer. If the JSON omits it, it stays null despite its
    /// type.
    /// </summary>
    public string Nombre { get; set; }
}

public class TarjetaCreateDto
{
    public string Nombre { get; set; }
}

/// <summary>
/// The update inherits its fields from the create DTO, so a field added there is also accepted on
/// update.
/// </summary>
public class TarjetaUpdateDto : TarjetaCreateDto
{
    public long Id { get; set; }
}

/// <summary>Alta de un cupon de tarjeta del cobro (<c>Sql.Caja.TarjetasRegistro</c>).</summary>
public class CuponTarjetaCreateDto
{
    public long IdTarjeta { get; set; }
    public string NroCupon { get; set; }
    public string NroLote { get; set; }
    /// <summary>
    /// Importe is not nullable, so an omitted amount arrives as 0 rather than null.
    /// </summary>
    public decimal Importe { get; set; }
}

/// <summary>Datos para la pantalla de Tarjetas del cobro (vaciar de golpe, como "Guardar", con interes).</summary>
public class TarjetasPagoPageDataDto
{
    public decimal TotalAPagar { get; set; }
    public decimal TotalTarjetas { get; set; }
    public List<TarjetaDto> Tarjetas { get; set; } = new();
    public List<VistaCuponTarjetaDto> Cupones { get; set; } = new();
}
