/*
 * Holds the signed-in user's claims in memory, exposes them as typed properties with neutral
 * defaults when no claims are loaded, and persists them through the injected storage under one
 * key. LoadFromStorage or SetClaims fill the claims. The Update methods change a single claim,
 * save the whole claims object and then raise OnChange so listeners re-read state. Permissions are
 * kept as a list of denied names, which UpdatePermiso edits and TienePermiso checks. A few
 * settable properties and the user message live only in memory and are never saved.
 */
using Dalbeto.UI.Services;

namespace Dalbeto.Maui.Services;

/// <summary>
/// Servicio de estado global adaptado para MAUI.
/// </summary>
public class MauiGlobalStateService : IGlobalStateService
{
    private readonly IStorageService _storage;
    /// <summary>
    /// Null until SetClaims or LoadFromStorage runs, and again after Clear; every claim-backed
    /// getter below turns null into 0, "", false or null.
    /// </summary>
    private Dalbeto.Shared.Models.Auth.UserClaims? _currentClaims;
    /// <summary>
    /// Prefixed to relative image paths in GetFullImageUrl.
    /// </summary>
    private const string CdnUrl = "https://cdn.tienda.example";
    private const string UserClaimsKey = "userClaims";

    public event Action? OnChange;

    public MauiGlobalStateService(IStorageService storage)
    {
        _storage = storage;
    }

    public long UserId => _currentClaims?.UserId ?? 0;
    public long? UserLegacyId => _currentClaims?.UserLegacyId;
    public string UserName => _currentClaims?.UserName ?? "";
    public long EmpresaId => _currentClaims?.EmpresaId ?? 0;
    public string EmpresaNombre => _currentClaims?.EmpresaNombre ?? "";
    /// <summary>
    /// The stored value is a path, resolved through GetFullImageUrl on every read, so a missing
    /// image gives the local placeholder rather than an empty string.
    /// </summary>
    public string EmpresaImagen => GetFullImageUrl(_currentClaims?.EmpresaImagen ?? "");
    public long OperadorId => _currentClaims?.OperadorId ?? 0;
    public string OperadorNombre => _currentClaims?.OperadorNombre ?? "";
    public long CategoriaId => _currentClaims?.CategoriaId ?? 0;
    public long? PuestoVentaId => _currentClaims?.PuestoVentaId;
    /// <summary>
    /// Not part of the claims: it starts at 0, is never persisted and setting it raises no
    /// OnChange.
    /// </summary>
    public long PuestoId { get; set; } = 0;
    public long? DepositoId => _currentClaims?.DepositoId;
    public long AgrupadoCaja { get; set; } = 0;
    public long? CajaId => _currentClaims?.CajaId;
    public long? ListaPreciosId => _currentClaims?.ListaPreciosId;
    public long? MonedaId => _currentClaims?.MonedaId;
    /// <summary>
    /// With no claims this returns a new empty list on each read, so adding to it has no lasting
    /// effect; UpdatePermiso edits the claims' own list instead.
    /// </summary>
    public List<string> Permisos => _currentClaims?.Permisos ?? new List<string>();
    public string? Tema => _currentClaims?.Tema;
    /// <summary>
    /// A null or empty claim value falls back to the label "Mesas".
    /// </summary>
    public string TextoMesas => string.IsNullOrEmpty(_currentClaims?.TextoMesas) ? "Mesas" : _currentClaims.TextoMesas;
    public bool SistemaMesas => _currentClaims?.SistemaMesas ?? false;
    public string? AliasWeb => _currentClaims?.AliasWeb;
    public bool EmiteFacturasExportacion => _currentClaims?.EmiteFacturasExportacion ?? false;
    public bool EmiteRemitosHarineros => _currentClaims?.EmiteRemitosHarineros ?? false;
    public bool EmiteRemitosCarnicos => _currentClaims?.EmiteRemitosCarnicos ?? false;
    public bool EstacionamientoActivo => _currentClaims?.EstacionamientoActivo ?? false;
    public bool FidelizacionActivo => _currentClaims?.FidelizacionActivo ?? false;
    public string ValorAtributo5 { get; set; } = "";
    /// <summary>The last message for the user (e.g. the kitchen-order one), until cleared.</summary>
    public string? UserMessage { get; private set; }

    // Properties matching Legacy/JS state if needed, mapping them
    public long num_user => UserId;
    public long num_empresa => EmpresaId;
    public long num_ope => OperadorId;
    public string nom_user => UserName;
    public string nom_empresa => EmpresaNombre;
    public string nom_ope => OperadorNombre;
    public long num_cat => CategoriaId;
    public long? puesto_venta => PuestoVentaId;
    public long? num_deposito => DepositoId;
    public long? id_caja => CajaId;
    public long? num_lista => ListaPreciosId;

    /// <summary>
    /// Loaded claims alone are not enough; a UserId of 0 still counts as signed out.
    /// </summary>
    public bool IsAuthenticated => _currentClaims != null && UserId > 0;
    public bool HasEmpresa => EmpresaId > 0;
    public bool HasOperador => OperadorId > 0;
    public bool IsAdmin => _currentClaims?.IsAdmin ?? false;
    public bool IsMauiPlatform => true;

    public async Task LoadFromStorage()
    {
        // Overwrites any claims set earlier with what storage returns for "userClaims", then
        // notifies even if nothing changed.
        _currentClaims = await _storage.GetItemAsync<Dalbeto.Shared.Models.Auth.UserClaims>(UserClaimsKey);
        NotifyStateChanged();
    }

    public async Task SaveToStorage()
    {
        // Nothing is written while no claims are loaded, so an earlier saved copy stays untouched.
        if (_currentClaims != null)
        {
            await _storage.SetItemAsync(UserClaimsKey, _currentClaims);
        }
    }

    public void SetClaims(Dalbeto.Shared.Models.Auth.UserClaims claims)
    {
        _currentClaims = claims;
        NotifyStateChanged();
    }

    public async Task Clear()
    {
        // The in-memory claims are dropped before the stored copy is removed, so listeners
        // notified afterwards see the signed-out state.
        _currentClaims = null;
        await _storage.RemoveItemAsync(UserClaimsKey);
        NotifyStateChanged();
    }

    /// <summary>
    /// Permisos lists denied names, so the check is inverted: a permission is granted unless its
    /// name appears in the list.
    /// </summary>
    public bool TienePermiso(string permiso) => !Permisos.Contains(permiso);

    public async Task UpdatePermiso(string permisoNombre, bool denegado)
    {
        // Without loaded claims there is no list to edit or save, so the call does nothing and
        // raises no event.
        if (_currentClaims == null) return;

        if (denegado)
        {
            // Adding only when absent keeps the list free of duplicates, so a single Remove later
            // is enough to grant the permission again.
            if (!_currentClaims.Permisos.Contains(permisoNombre))
                _currentClaims.Permisos.Add(permisoNombre);
        }
        else
        {
            _currentClaims.Permisos.Remove(permisoNombre);
        }

        // Saving before notifying means listeners that reload from storage already find the new
        // list.
        await SaveToStorage();
        NotifyStateChanged();
    }

    public async Task UpdateAliasWeb(string? aliasWeb)
    {
        if (_currentClaims != null)
        {
            _currentClaims.AliasWeb = aliasWeb;
            await SaveToStorage();
            NotifyStateChanged();
        }
    }

    public async Task UpdateFidelizacionActivo(bool activo)
    {
        if (_currentClaims != null)
        {
            _currentClaims.FidelizacionActivo = activo;
            await SaveToStorage();
            NotifyStateChanged();
        }
    }

    public async Task UpdateEmiteFacturasExportacion(bool activo)
    {
        if (_currentClaims != null)
        {
            _currentClaims.EmiteFacturasExportacion = activo;
            await SaveToStorage();
            NotifyStateChanged();
        }
    }

    private string GetFullImageUrl(string? imagePath)
    {
        // Null, empty and the literal "sinimagen.png" all map to the bundled placeholder image.
        if (string.IsNullOrEmpty(imagePath) || imagePath == "sinimagen.png")
            return "images/sinimagen.png"; // MAUI assets path

        // Absolute URLs, including https ones, are returned unchanged and skip the cleanup below.
        if (imagePath.StartsWith("http"))
            return imagePath;

        // For example "empresas//logo.png" becomes "empresas/logo.png", then gains a leading
        // slash, giving CdnUrl + "/empresas/logo.png".
        var cleanPath = imagePath.Replace("//", "/");
        if (!cleanPath.StartsWith("/"))
            cleanPath = "/" + cleanPath;

        return $"{CdnUrl}{cleanPath}";
    }

    public void SetComandaMessage(string mensaje)
    {
        // The message is kept in memory only and replaces any earlier one until ClearUserMessage
        // runs.
        UserMessage = mensaje;
        NotifyStateChanged();
    }

    public void ClearUserMessage()
    {
        UserMessage = null;
        NotifyStateChanged();
    }

    private void NotifyStateChanged() => OnChange?.Invoke();
}
