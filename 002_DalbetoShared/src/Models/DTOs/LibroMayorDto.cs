/*
 * Holds rows for two accounting reports: a ledger line with debit, credit and balance amounts for
 * each entry, and a balance line with totals and balances for each account. All amounts are
 * non-nullable decimals, so a missing value deserializes as 0.
 */
using System;
using System.Text.Json.Serialization;

namespace Dalbeto.Shared.Models.DTOs
{
    public class LibroMayorLineDto
    {
        [JsonPropertyName("fecha")]
        public DateTime Fecha { get; set; }

        [JsonPropertyName("numeroAsiento")]
        public long NumeroAsiento { get; set; }

        [JsonPropertyName("descripcion")]
        public string Descripcion { get; set; } = null!;

        [JsonPropertyName("debe")]
        public decimal Debe { get; set; }

        [JsonPropertyName("haber")]
        public decimal Haber { get; set; }

        [JsonPropertyName("saldo")]
        public decimal Saldo { get; set; }
    }

    /// <summary>
    /// TotalDebe and TotalHaber are kept alongside SaldoDeudor and SaldoAcreedor, so a single row
    /// carries both the totals and the split balance.
    /// </summary>
    public class BalanceLineDto
    {
        [JsonPropertyName("codigoCuenta")]
        public string CodigoCuenta { get; set; } = null!;

        [JsonPropertyName("nombreCuenta")]
        public string NombreCuenta { get; set; } = null!;

        [JsonPropertyName("tipo")]
        public string Tipo { get; set; } = null!;

        [JsonPropertyName("totalDebe")]
        public decimal TotalDebe { get; set; }

        [JsonPropertyName("totalHaber")]
        public decimal TotalHaber { get; set; }

        [JsonPropertyName("saldoDeudor")]
        public decimal SaldoDeudor { get; set; }

        [JsonPropertyName("saldoAcreedor")]
        public decimal SaldoAcreedor { get; set; }
    }
}
