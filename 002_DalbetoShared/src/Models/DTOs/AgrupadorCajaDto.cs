namespace Dalbeto.Shared.Models.DTOs;

/// <summary>
/// Valores de Transporte de un agrupador de cajas: 'P'=Preguntar, 'S'=Sí, 'N'=No.
/// </summary>
public static class TransporteCaja
{
    public const string Preguntar = "P";
    public const string Siempre = "S";
    public const string Nunca = "N";

    // Cualquier valor distinto de 'S' o 'N' (sin distinguir mayúsculas ni espacios) queda en 'P'.
    public static string Normalizar(string? valor)
    {
        // Trim and an invariant uppercase turn " s " into "S", and null stays null and drops
        // through to Preguntar.
        var v = valor?.Trim().ToUpperInvariant();
        // The result is always one of the three constants, so stored values can be compared
        // against them directly.
        return v == Siempre || v == Nunca ? v : Preguntar;
    }
}

/// <summary>
/// Agrupador de cajas de mercadería ("Caja - Agrupador de Pedidos"): cajas de producción que se envasan
/// para un mismo cliente.
/// Transporte ('P'=Preguntar, 'S'=Sí, 'N'=No) registra si el cliente se lleva el contenedor/caja.
/// </summary>
public class AgrupadorCajaDto
{
    public long Id { get; set; }
    public string? Nombre { get; set; }
    /// <summary>
    /// Raw input can be stored here, so run it through TransporteCaja.Normalizar before comparing.
    /// </summary>
    public string? Transporte { get; set; }
}

public class AgrupadorCajaCreateDto
{
    public string? Nombre { get; set; }
    public string? Transporte { get; set; }
}

public class AgrupadorCajaUpdateDto
{
    public long Id { get; set; }
    public string? Nombre { get; set; }
    public string? Transporte { get; set; }
}
