/*
 * Defines the request for a payroll run for one employee on a given date, and the receipt row
 * produced for each concept.
 */
using System;
using System.Text.Json.Serialization;

namespace Dalbeto.Shared.Models.DTOs
{
    public class LiquidarRequestDto
    {
        [JsonPropertyName("empleadoId")]
        public long EmpleadoId { get; set; }

        [JsonPropertyName("fechaLiquidacion")]
        public DateTime FechaLiquidacion { get; set; }

        [JsonPropertyName("persistir")]
        public bool Persistir { get; set; }

        /// <summary>
        /// Tipo starts at 1 through the property initializer, so a request that omits the tipo key
        /// keeps 1 instead of falling back to 0.
        /// </summary>
        [JsonPropertyName("tipo")]
        public int Tipo { get; set; } = 1;
    }

    /// <summary>
    /// Each row carries the concept number and one decimal per amount column. The columns are
    /// separate non-nullable properties, so a row that uses only one of them still carries zeros in
    /// the others.
    /// </summary>
    public class ReciboRenglonDto
    {
        [JsonPropertyName("concepto")]
        public int Concepto { get; set; }

        [JsonPropertyName("nombre")]
        public string? Nombre { get; set; }

        [JsonPropertyName("tipo")]
        public string? Tipo { get; set; }

        [JsonPropertyName("unidades")]
        public decimal Unidades { get; set; }

        [JsonPropertyName("haberes")]
        public decimal Haberes { get; set; }

        [JsonPropertyName("retenciones")]
        public decimal Retenciones { get; set; }

        [JsonPropertyName("asignaciones")]
        public decimal Asignaciones { get; set; }

        [JsonPropertyName("deducciones")]
        public decimal Deducciones { get; set; }

        [JsonPropertyName("otros")]
        public decimal Otros { get; set; }

        [JsonPropertyName("contribuciones")]
        public decimal Contribuciones { get; set; }
    }
}
