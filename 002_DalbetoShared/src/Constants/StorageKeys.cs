/*
 * Names the keys for auth and selection values in browser storage; changing a value leaves entries
 * saved under the old key unread.
 */
namespace Dalbeto.Shared.Constants
{
    public static class StorageKeys
    {
        // Claves para localStorage
        public const string AuthToken = "authToken";
        public const string UserInfo = "userInfo";
        public const string RememberMe = "rememberMe";
        public const string EmpresaSeleccionada = "empresaSeleccionada";
        public const string SucursalSeleccionada = "sucursalSeleccionada";
        public const string PuestoSeleccionado = "puestoSeleccionado";
    }
}
