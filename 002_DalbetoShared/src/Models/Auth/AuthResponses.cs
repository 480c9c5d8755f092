/*
 * Binds each property to a camelCase JSON name. SelectEmpresaResponse holds the Success, Error and
 * Token fields that the login and operator responses inherit; those responses add a refresh token
 * or the user's claims. EmpresaDto stands apart, as a company row with id, name and CUIT.
 */
using System.Text.Json.Serialization;

namespace Dalbeto.Shared.Models.Auth
{
    // Respuestas de api/auth que el cliente deserializa.

    public class LoginResponse : SelectEmpresaResponse
    {
        [JsonPropertyName("refreshToken")]
        public string? RefreshToken { get; set; }
    }

    public class SelectEmpresaResponse
    {
        [JsonPropertyName("success")]
        public bool Success { get; set; }

        [JsonPropertyName("error")]
        public string? Error { get; set; }

        [JsonPropertyName("token")]
        public string? Token { get; set; }
    }

    public class SelectOperadorResponse : SelectEmpresaResponse
    {
        [JsonPropertyName("claims")]
        public UserClaims? Claims { get; set; }
    }

    public class EmpresaDto
    {
        [JsonPropertyName("id")]
        public long Id { get; set; }

        [JsonPropertyName("nombre")]
        public string? Nombre { get; set; }

        [JsonPropertyName("cuit")]
        public string? Cuit { get; set; }
    }
}
