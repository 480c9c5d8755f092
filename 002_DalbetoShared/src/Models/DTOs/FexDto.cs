/*
 * Reports the counts from a catalog synchronization run, with MonedasSinMatch listing each
 * currency code and description that could not be matched. No JsonPropertyName attribute is
 * applied here, so the JSON names depend on the serializer's naming policy.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dalbeto.Shared.Models.DTOs
{
    public class SincronizarCatalogosFexResultDto
    {
        public bool Homologacion { get; set; }

        public int PaisesAgregados { get; set; }
        public int PaisesActualizados { get; set; }
        public int CuitsPaisAsociados { get; set; }

        public int IncotermsAgregados { get; set; }
        public int IncotermsActualizados { get; set; }

        public int MonedasMatcheadas { get; set; }
        public List<MonedaAfipPendienteDto> MonedasSinMatch { get; set; } = new();
    }

    public class MonedaAfipPendienteDto
    {
        public string CodigoAfip { get; set; } = "";
        public string Descripcion { get; set; } = "";
    }
}
