/*
 * Moves stock-by-expiry-date data in three shapes: balances per expiry date, a ledger of movements
 * per expiry date, and a signal sent after a movement is saved so stock by expiry date gets
 * updated. Every property fixes its JSON key with JsonPropertyName.
 */
using System.Text.Json.Serialization;

namespace Dalbeto.Shared.Models.DTOs;

// =====================================================================
//  Stock por vencimiento (lote)
// =====================================================================

/// <summary>Saldo por fecha de vencimiento (vista <c>VencimientosSaldos</c>).</summary>
public class VencimientoSaldoDto
{
    /// <summary>
    /// Nullable here, so a balance row may have no expiry date, whereas the ledger's
    /// FechaVencimiento is a non-nullable DateTime.
    /// </summary>
    [JsonPropertyName("fechaVencimiento")] public DateTime? FechaVencimiento { get; set; }
    [JsonPropertyName("saldo")] public decimal Saldo { get; set; }
}

/// <summary>Ledger de movimientos por vencimiento (vista <c>VencimientosLedger</c>).</summary>
public class VencimientoLedgerDto
{
    [JsonPropertyName("id")] public long Id { get; set; }
    [JsonPropertyName("fecha")] public DateTime Fecha { get; set; }
    [JsonPropertyName("fechaVencimiento")] public DateTime FechaVencimiento { get; set; }
    [JsonPropertyName("cantidad")] public decimal Cantidad { get; set; }
    [JsonPropertyName("tipoMovimiento")] public string TipoMovimiento { get; set; }
    [JsonPropertyName("nostock")] public int? Nostock { get; set; }
    [JsonPropertyName("letra")] public string? Letra { get; set; }
    [JsonPropertyName("pv")] public long? Pv { get; set; }
    [JsonPropertyName("numero")] public long? Numero { get; set; }
}

/// <summary>Señal para impactar stock por vencimiento tras guardar un movimiento.</summary>
public class VencimientoMovimientoDto
{
    [JsonPropertyName("idArticulo")] public long IdArticulo { get; set; }
    /// <summary>
    /// IdDeposito and FechaVencimiento are nullable, while IdArticulo and Cantidad are value types
    /// that default to 0 when the JSON omits them.
    /// </summary>
    [JsonPropertyName("idDeposito")] public long? IdDeposito { get; set; }
    [JsonPropertyName("fechaVencimiento")] public DateTime? FechaVencimiento { get; set; }
    /// <summary>Cantidad +/- (signo segun TipoMovimiento.Resta).</summary>
    [JsonPropertyName("cantidad")] public decimal Cantidad { get; set; }
}
