/*
 * Describes the signed-in session's state: user, company, operator, category, point of sale,
 * deposit, cash box, price list, currency, permissions and feature flags, with OnChange for
 * listeners. Methods load and save it through storage, fill it from claims, clear it and update
 * single permissions or flags.
 */
namespace Dalbeto.UI.Services
{
    public interface IGlobalStateService
    {
        event Action? OnChange;

        long UserId { get; }
        long? UserLegacyId { get; }
        string UserName { get; }
        long EmpresaId { get; }
        string EmpresaNombre { get; }
        string EmpresaImagen { get; }
        long OperadorId { get; }
        string OperadorNombre { get; }
        /// <summary>
        /// Gpermisos compares its category with this to decide whether a toggled permission also
        /// updates the current session.
        /// </summary>
        long CategoriaId { get; }
        long? PuestoVentaId { get; }
        /// <summary>
        /// PuestoId, AgrupadoCaja and ValorAtributo5 are the only settable properties; everything
        /// else is read-only through this interface.
        /// </summary>
        long PuestoId { get; set; }
        /// <summary>
        /// Compras uses this as its default deposit and falls back to the first active one when it
        /// is null.
        /// </summary>
        long? DepositoId { get; }
        long AgrupadoCaja { get; set; }
        long? CajaId { get; }
        long? ListaPreciosId { get; }
        /// <summary>
        /// Compras passes this to the line dialog, as 0 when null.
        /// </summary>
        long? MonedaId { get; }
        List<string> Permisos { get; }
        string? Tema { get; }
        string TextoMesas { get; }
        bool SistemaMesas { get; }
        string? AliasWeb { get; }
        bool EmiteFacturasExportacion { get; }
        bool EmiteRemitosHarineros { get; }
        bool EmiteRemitosCarnicos { get; }
        bool EstacionamientoActivo { get; }
        bool FidelizacionActivo { get; }
        // Invoicing catalogue: the fifth attribute's value it filters on.
        string ValorAtributo5 { get; set; }

        long num_user { get; }
        long num_empresa { get; }
        long num_ope { get; }
        string nom_user { get; }
        string nom_empresa { get; }
        string nom_ope { get; }
        long num_cat { get; }
        long? puesto_venta { get; }
        long? num_deposito { get; }
        long? id_caja { get; }
        long? num_lista { get; }

        bool IsAuthenticated { get; }
        bool HasEmpresa { get; }
        bool HasOperador { get; }
        bool IsAdmin { get; }
        bool IsMauiPlatform { get; }

        Task LoadFromStorage();
        Task SaveToStorage();
        void SetClaims(Dalbeto.Shared.Models.Auth.UserClaims claims);
        Task Clear();
        bool TienePermiso(string permiso);
        /// <summary>
        /// Gpermisos calls this with the permission's name, empty if it has none, and whether the
        /// permission is now denied.
        /// </summary>
        Task UpdatePermiso(string permisoNombre, bool denegado);
        Task UpdateAliasWeb(string? aliasWeb);
        Task UpdateFidelizacionActivo(bool activo);
        Task UpdateEmiteFacturasExportacion(bool activo);
        void SetComandaMessage(string mensaje);
        void ClearUserMessage();
    }
}
