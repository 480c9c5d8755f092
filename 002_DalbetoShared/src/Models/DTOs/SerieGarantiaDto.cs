/*
 * Describes serial-numbered stock: a balance per serial, a movement of a quantity for one article
 * and serial, and a ledger row for each recorded movement. Quantities and balances are decimals,
 * not ints.
 */
using System;
using System.Text.Json.Serialization;

namespace Dalbeto.Shared.Models.DTOs
{
    public class SerieSaldoDto
    {
        [JsonPropertyName("numeroSerie")]
        public string NumeroSerie { get; set; } = null!;

        [JsonPropertyName("saldo")]
        public decimal Saldo { get; set; }
    }

    public class SerieMovimientoDto
    {
        [JsonPropertyName("idArticulo")]
        public long IdArticulo { get; set; }

        /// <summary>
        /// IdDeposito is nullable, so a movement may be sent without a deposit.
        /// </summary>
        [JsonPropertyName("idDeposito")]
        public long? IdDeposito { get; set; }

        [JsonPropertyName("numeroSerie")]
        public string NumeroSerie { get; set; } = null!;

        [JsonPropertyName("cantidad")]
        public decimal Cantidad { get; set; }
    }

    public class SerieLedgerDto
    {
        [JsonPropertyName("id")]
        public long Id { get; set; }

        [JsonPropertyName("fecha")]
        public DateTime Fecha { get; set; }

        [JsonPropertyName("numeroSerie")]
        public string NumeroSerie { get; set; } = null!;

        [JsonPropertyName("cantidad")]
        public decimal Cantidad { get; set; }

        [JsonPropertyName("tipoMovimiento")]
        public string TipoMovimiento { get; set; } = null!;

        /// <summary>
        /// Nostock, Letra, Pv and Numero are all nullable, so a ledger row may lack any of them.
        /// Their values are passed through without interpretation in this type.
        /// </summary>
        [JsonPropertyName("nostock")]
        public int? Nostock { get; set; }

        [JsonPropertyName("letra")]
        public string? Letra { get; set; }

        [JsonPropertyName("pv")]
        public long? Pv { get; set; }

        [JsonPropertyName("numero")]
        public long? Numero { get; set; }
    }
}
