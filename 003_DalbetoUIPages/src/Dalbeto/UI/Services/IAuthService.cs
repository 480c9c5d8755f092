using Dalbeto.Shared.Models.Auth;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dalbeto.UI.Services
{
    public interface IAuthService
    {
        Task<LoginResponse> Login(string email, string password);
        /// <summary>
        /// Takes the company id as a long, the same type DeleteEmpresa uses.
        /// </summary>
        Task<SelectEmpresaResponse> SelectEmpresa(long empresaId);
        /// <summary>
        /// The operator is checked by a single key string alone, with no email.
        /// </summary>
        Task<SelectOperadorResponse> ValidateOperador(string clave);
        Task Logout();
        Task CambiarUsuario();
        Task<UserClaims> GetCurrentUserClaims();

        // Métodos para gestión de empresas
        Task<List<EmpresaDto>> GetEmpresas();
        /// <summary>
        /// Reports only success as a bool; callers call GetEmpresas again to see the updated list.
        /// </summary>
        Task<bool> DeleteEmpresa(long empresaId);

        // Verifica si el usuario ha alcanzado el límite de sesiones activas
        Task<bool> IsSessionLimitReached();
    }
}
