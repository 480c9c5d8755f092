/*
 * Defines the JSON shape of the user context (user, company, operator, point of sale, setting
 * flags and permission list) plus a request body carrying an operator key. JsonPropertyName pins
 * each wire name, so C# properties can be renamed freely, but changing an attribute string breaks
 * JSON already produced or expected.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dalbeto.Shared.Models.Auth
{
    public class UserClaims
    {
        [JsonPropertyName("userId")]
        public long UserId { get; set; } // items.item_user del nuevo sistema

        [JsonPropertyName("userLegacyId")]
        public long? UserLegacyId { get; set; } // item_user legacy

        /// <summary>
        /// Strings default to empty, so JSON that omits them yields "" rather than null; the
        /// nullable strings below stay null when absent.
        /// </summary>
        [JsonPropertyName("userName")]
        public string UserName { get; set; } = string.Empty;

        [JsonPropertyName("empresaId")]
        public long EmpresaId { get; set; }

        [JsonPropertyName("empresaNombre")]
        public string EmpresaNombre { get; set; } = string.Empty;

        [JsonPropertyName("empresaImagen")]
        public string EmpresaImagen { get; set; } = string.Empty;

        [JsonPropertyName("operadorId")]
        public long OperadorId { get; set; } // item_codigo legacy (id del operador en main.operador)

        [JsonPropertyName("operadorNombre")]
        public string OperadorNombre { get; set; } = string.Empty;

        /// <summary>
        /// Nothing in this class derives IsAdmin from CategoriaId; whoever fills the object must
        /// keep the two consistent.
        /// </summary>
        [JsonPropertyName("categoriaId")]
        public long CategoriaId { get; set; } // 0=vendedor, 1=cliente, 2=admin

        /// <summary>
        /// These ids are nullable, so absent or null JSON leaves them null, which is distinct from
        /// an id of 0.
        /// </summary>
        [JsonPropertyName("puestoVentaId")]
        public long? PuestoVentaId { get; set; }

        [JsonPropertyName("depositoId")]
        public long? DepositoId { get; set; }

        [JsonPropertyName("cajaId")]
        public long? CajaId { get; set; }

        [JsonPropertyName("listaPreciosId")]
        public long? ListaPreciosId { get; set; }

        [JsonPropertyName("monedaId")]
        public long? MonedaId { get; set; }

        [JsonPropertyName("tema")]
        public string? Tema { get; set; }

        [JsonPropertyName("cultura")]
        public string? Cultura { get; set; }

        [JsonPropertyName("textoMesas")]
        public string? TextoMesas { get; set; }

        [JsonPropertyName("sistemaMesas")]
        public bool SistemaMesas { get; set; } // configuraciones.modulomesas == "SI"

        [JsonPropertyName("aliasWeb")]
        public string? AliasWeb { get; set; } // configuracionestienda.web_tienda

        [JsonPropertyName("emiteFacturasExportacion")]
        public bool EmiteFacturasExportacion { get; set; }

        [JsonPropertyName("emiteRemitosHarineros")]
        public bool EmiteRemitosHarineros { get; set; }

        [JsonPropertyName("emiteRemitosCarnicos")]
        public bool EmiteRemitosCarnicos { get; set; }

        [JsonPropertyName("estacionamientoActivo")]
        public bool EstacionamientoActivo { get; set; }

        [JsonPropertyName("fidelizacionActivo")]
        public bool FidelizacionActivo { get; set; }

        [JsonPropertyName("isAdmin")]
        public bool IsAdmin { get; set; } // categoria == 2

        /// <summary>
        /// Starts as an empty list, so a payload without permisos leaves it empty rather than null.
        /// </summary>
        [JsonPropertyName("permisos")]
        public List<string> Permisos { get; set; } = new();

        [JsonPropertyName("sessionId")]
        public string? SessionId { get; set; }
    }

    /// <summary>
    /// Request body with a single field, serialized under the exact name clave.
    /// </summary>
    public class ValidateOperadorRequest
    {
        [JsonPropertyName("clave")]
        public string Clave { get; set; } = string.Empty;
    }
}
