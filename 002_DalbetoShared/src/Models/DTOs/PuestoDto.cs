namespace Dalbeto.Shared.Models.DTOs;

/// <summary>
/// Puesto de venta (punto de venta): numeración, agrupador de cajas, controlador fiscal y cobros
/// electrónicos configurados para el puesto.
/// </summary>
public class PuestoDto
{
    public long Id { get; set; }
    public long? LegacyId { get; set; }
    public long? Pv { get; set; }
    public int TipoPv { get; set; }
    public long? AgrupadoCaja { get; set; }
    public string? AgrupadoCajaNombre { get; set; }
    public long? IdMoneda { get; set; }
    public long? IdCuentaBancaria { get; set; }
    public long? LimiteFacturaMipyme { get; set; }
    public long? IdMarcaControlador { get; set; }
    public long? IdModeloControlador { get; set; }
    public string? CfPuerto { get; set; }
    public int? CfVelocidad { get; set; }
    public string? MercadoPagoUserId { get; set; }
    public string? MercadoPagoExternalId { get; set; }
    public string? MercadoPagoAccessToken { get; set; }
    public string? MercadoPagoQr { get; set; }
    public string? PaywayApiKey { get; set; }
    public string? PaywayIdTerminal { get; set; }
    public bool? Baja { get; set; }

    /// <summary>
    /// Display members of the dashboard's point-of-sale picker: Pv zero-padded to four digits
    /// (7 shows as "0007"), and the kind read from TipoPv (1 fiscal, 2 electronic).
    /// </summary>
    public string PvFormatted => Pv?.ToString("0000") ?? "";
    public bool EsFiscal => TipoPv == 1;
    public bool EsElectronica => TipoPv == 2;
}
