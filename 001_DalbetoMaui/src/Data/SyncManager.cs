using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Dalbeto.Shared.Models.Auth;

namespace Dalbeto.Maui.Data;

public partial class SyncManager : IDisposable
{
    private readonly LocalDbContext _localDb;
    private readonly HttpClient _httpClient;
    private readonly Dalbeto.UI.Services.IStorageService _storage;
    private readonly Dalbeto.UI.Services.IConnectivityService _connectivity;
    
    // Timer para sincronización automática
    private System.Threading.Timer? _autoSyncTimer;
    private bool _autoSyncEnabled = false;
    private const string LastSyncIdentityKey = "last_sync_identity";

    private List<long> _lastDeletedIds = new();
    
    // Deletions pendientes aplicados posteriormente (después de todas las descargas)
    private Dictionary<string, List<long>> _pendingDeletions = new();
    
    // Timestamps pendientes por tabla (confirmados solo si todo FullSyncAsync termina sin error)
    private Dictionary<string, DateTime> _pendingSyncTimestamps = new();
    
    // Evento para notificar progreso de sincronización
    public event Action<string>? OnSyncStatusChanged;
    public event Action<string, int>? OnSyncProgress; // tipo de datos, cantidad
    
    public bool IsSyncing { get; private set; }
    public bool AutoSyncEnabled => _autoSyncEnabled;
    public DateTime? LastSyncTime { get; private set; }

    public SyncManager(
        LocalDbContext localDb, 
        HttpClient httpClient, 
        Dalbeto.UI.Services.IStorageService storage, 
        Dalbeto.UI.Services.IConnectivityService connectivity)
    {
        _localDb = localDb;
        _httpClient = httpClient;
        _storage = storage;
        _connectivity = connectivity;
        
        // Suscribirse a cambios de conectividad
        _connectivity.OnConnectivityChanged += OnConnectivityChanged;
    }

    /// <summary>
    /// Arma la URL de descarga agregando el parámetro 'since' si la tabla ya fue sincronizada.
    /// Devuelve además si la descarga es incremental.
    /// </summary>
    private async Task<(string, bool)> BuildSyncUrlAsync(string baseUrl, string tableName)
    {
        // Without a stored timestamp, the table is downloaded in full and the second value is
        // false. With one, only changes since that moment are requested.
        var lastSync = await GetLastSyncTimestampAsync(tableName);
        if (lastSync.HasValue)
        {
            // The query separator depends on the base URL. For example, "api/x" becomes
            // "api/x?since=..." and "api/x?a=1" becomes "api/x?a=1&since=...".
            var separator = baseUrl.Contains('?') ? "&" : "?";
            // The "O" format gives an ISO 8601 round-trip timestamp, keeping the full precision
            // and the DateTimeKind suffix.
            return ($"{baseUrl}{separator}since={lastSync.Value:O}", true);
        }
        return (baseUrl, false);
    }

    /// <summary>
    /// Confirma el timestamp pendiente de una tabla
    /// </summary>
    private async Task CommitSyncTimestampAsync(string tableName)
    {
        // A table whose timestamp was never staged is left untouched. Its next download uses the
        // previously stored value.
        if (_pendingSyncTimestamps.TryGetValue(tableName, out var timestamp))
        {
            await SetLastSyncTimestampAsync(tableName, timestamp);
            // The pending entry is removed once it is stored, so committing the same table twice
            // writes only once.
            _pendingSyncTimestamps.Remove(tableName);
        }
    }

    /// <summary>
    /// Aplica las eliminaciones acumuladas durante las descargas
    /// </summary>
    private async Task ProcessAllPendingDeletionsAsync()
    {
        if (_pendingDeletions.Count == 0) return;

        try
        {
            OnSyncStatusChanged?.Invoke("Procesando eliminaciones...");
            using (await DbLock.AcquireAsync())
            {
                var totalRemoved = 0;
                // Deletions are applied only after every download has finished. If a download ran
                // later in the same pass, it could not re-insert a row this step has just removed.
                foreach (var (tabla, deletedIds) in _pendingDeletions)
                {
                    if (deletedIds.Count == 0) continue;

                    var ids = new HashSet<long>(deletedIds);
                    // Only the tables named here are pruned. Ids queued under any other table name
                    // fall to the default arm, count as zero and are dropped when the dictionary
                    // is cleared.
                    var removed = tabla switch
                    {
                        "articulos" => await DeleteByIdsAsync(_localDb.Articulos, e => e.Id, ids),
                        "stock" => await DeleteByIdsAsync(_localDb.Stock, e => e.Id, ids),
                        "cli_prov" => await DeleteByIdsAsync(_localDb.CliProv, e => e.Id, ids),
                        "grupos_articulos" => await DeleteByIdsAsync(_localDb.GruposArticulos, e => e.Id, ids),
                        "rubros_articulos" => await DeleteByIdsAsync(_localDb.RubrosArticulos, e => e.Id, ids),
                        "listas_precios" => await DeleteByIdsAsync(_localDb.ListasPrecios, e => e.Id, ids),
                        "depositos" => await DeleteByIdsAsync(_localDb.Depositos, e => e.Id, ids),
                        "tipos_pagos" => await DeleteByIdsAsync(_localDb.TiposPagos, e => e.Id, ids),
                        "tipos_movimientos" => await DeleteByIdsAsync(_localDb.TiposMovimientos, e => e.Id, ids),
                        "operador" => await DeleteByIdsAsync(_localDb.Operadores, e => e.Id, ids),
                        "monedas" => await DeleteByIdsAsync(_localDb.Monedas, e => e.Id, ids),
                        "tarjetas" => await DeleteByIdsAsync(_localDb.Tarjetas, e => e.Id, ids),
                        "cupones_tarjetas" => await DeleteByIdsAsync(_localDb.CuponesTarjetas, e => e.Id, ids),
                        "medios_pagos" => await DeleteByIdsAsync(_localDb.MediosPagos, e => e.Id, ids),
                        "vendedores" => await DeleteByIdsAsync(_localDb.Vendedores, e => e.Id, ids),
                        "puestos" => await DeleteByIdsAsync(_localDb.Puestos, e => e.Id, ids),
                        "bancos" => await DeleteByIdsAsync(_localDb.Bancos, e => e.Id, ids),
                        "cuentas_bancarias" => await DeleteByIdsAsync(_localDb.CuentasBancarias, e => e.Id, ids),
                        "cajas" => await DeleteByIdsAsync(_localDb.Cajas, e => e.Id, ids),
                        "impuestos" => await DeleteByIdsAsync(_localDb.Impuestos, e => e.Id, ids),
                        "mesas_pisos" => await DeleteByIdsAsync(_localDb.MesasPisos, e => e.Id, ids),
                        "mesas" => await DeleteByIdsAsync(_localDb.Mesas, e => e.Id, ids),
                        "movimientos" => await DeleteByIdsAsync(_localDb.Movimientos, e => e.Id, ids),
                        "cotizaciones" => await DeleteByIdsAsync(_localDb.Cotizaciones, e => e.Id, ids),
                        "permisos" => await DeleteByIdsAsync(_localDb.Permisos, e => e.Id, ids),
                        "gpermisos" => await DeleteByIdsAsync(_localDb.Gpermisos, e => e.Id, ids),
                        "lista_permisos" => await DeleteByIdsAsync(_localDb.ListaPermisos, e => e.Id, ids),
                        "articulos_componentes" => await DeleteByIdsAsync(_localDb.ArticulosComponentes, e => e.Id, ids),
                        _ => 0
                    };
                    totalRemoved += removed;
                }

                // SaveChangesAsync is skipped when no table matched any id, so an empty pass
                // writes nothing.
                if (totalRemoved > 0)
                {
                    await _localDb.SaveChangesAsync();
                }
            }
        }
        catch
        {
            // Silencioso
        }
        finally
        {
            // The queue is cleared even when a deletion fails. Ids that failed are not retried on
            // the next sync; they will only be applied if a later download queues them again.
            _pendingDeletions.Clear();
        }
    }

    private async Task<int> DeleteByIdsAsync<TEntity>(DbSet<TEntity> dbSet, Func<TEntity, long> getId, HashSet<long> ids) where TEntity : class
    {
        // getId is a plain delegate rather than an expression, so EF cannot translate it to SQL.
        // The whole table is loaded and filtered in memory. The returned count is of entities
        // marked for removal; nothing is saved here, and the caller saves once for all tables.
        var toDelete = (await dbSet.ToListAsync())
            .Where(e => ids.Contains(getId(e)))
            .ToList();

        foreach (var entity in toDelete)
        {
            dbSet.Remove(entity);
        }

        return toDelete.Count;
    }

    private async void OnConnectivityChanged(bool isConnected)
    {
        // On reconnection only the upload queue is sent, and only when auto-sync is on. Downloads
        // wait for the next timer tick.
        if (isConnected && _autoSyncEnabled && !IsSyncing)
        {
            IsSyncing = true;
            try
            {
                // Al reconectar, intentar sincronizar cambios pendientes
                await SyncPendingChangesAsync();
            }
            catch
            {
                // Silenciar errores en sync por reconexión
            }
            finally
            {
                IsSyncing = false;
            }
        }
    }

    /// <summary>
    /// Inicia la sincronización automática periódica
    /// </summary>
    public void StartAutoSync()
    {
        if (_autoSyncEnabled) return;
        
        _autoSyncEnabled = true;
        // The first run comes 10 seconds after starting, and later runs follow at
        // AutoSyncInterval. Calling this a second time while auto-sync is on does nothing.
        _autoSyncTimer = new System.Threading.Timer(
            async _ => await AutoSyncCallback(),
            null,
            TimeSpan.FromSeconds(10), // Primer sync después de 10 segundos
            AutoSyncInterval);
    }

    /// <summary>
    /// Detiene la sincronización automática
    /// </summary>
    public void StopAutoSync()
    {
        _autoSyncEnabled = false;
        _autoSyncTimer?.Dispose();
        _autoSyncTimer = null;
    }

    private async Task AutoSyncCallback()
    {
        // A tick that arrives while a sync is still running is skipped, not queued.
        if (!_connectivity.IsConnected || IsSyncing) return;
        
        try
        {
            await FullSyncAsync();
        }
        catch
        {
            // Silenciar errores en sync automático
        }
    }

    public void Dispose()
    {
        // The handler is detached first, so a connectivity change during disposal cannot start an
        // upload.
        _connectivity.OnConnectivityChanged -= OnConnectivityChanged;
        StopAutoSync();
    }

    /// <summary>
    /// Realiza sincronización completa: sube cambios pendientes y descarga datos frescos
    /// Se ejecuta en el orden correcto para respetar dependencias
    /// </summary>
    public async Task FullSyncAsync()
    {
        // A second call while a sync is running returns at once instead of waiting. The same
        // happens when there is no connection.
        if (IsSyncing || !_connectivity.IsConnected) return;
        
        IsSyncing = true;
        try
        {
            OnSyncStatusChanged?.Invoke("Sincronizando datos...");
            // Limpiar deletions pendientes de sync anterior
            _pendingDeletions.Clear();
            
            // 0. Limpiar datos si el usuario cambió (no debe ver datos de otro)
            await ClearDataIfUserChangedAsync();
            
            // 1. Primero subir cambios pendientes (NO limpia datos locales)
            await SyncPendingChangesAsync();
            
            // 2. Descargar datos frescos en orden de dependencias
            // Orden importante: tablas base primero, tablas dependientes después
            
            // 2a. Datos de referencia (sin dependencias)
            await DownloadArticulosAsync();
            await DownloadStockAsync();
            await DownloadGruposArticulosAsync();
            await DownloadListasPreciosAsync();
            await DownloadProvinciasAsync();
            await DownloadTiposDocumentosAsync();
            await DownloadTiposContribuyentesAsync();
            await DownloadTiposCliprovAsync();
            
            // 2b. Clientes/Proveedores (dependen de tipos)
            await DownloadClientesAsync();
            
            // 2c. Tipos movimiento y depósitos
            await DownloadTiposMovimientosAsync();
            await DownloadDepositosAsync();
            
            // 2d. Datos de pago
            await DownloadTarjetasAsync();
            await DownloadCuponesTarjetaAsync();
            await DownloadMediosPagosAsync();
            
            // 2e. Vendedores y puestos
            await DownloadVendedoresAsync();
            await DownloadPuestosAsync();
            
            // 2f. Configuración del controlador fiscal
            await DownloadReportesPuntoVentaAsync();
            await DownloadMarcasControladoresAsync();
            await DownloadModelosControladoresAsync();
            
            // 2g. Monedas
            await DownloadMonedasAsync();
            
            // 2g2. Agrupadores de cajas (necesarios antes de cajas)
            await DownloadAgrupadoresCajasAsync();
            
            // 2g3. Bancos y cuentas bancarias (necesarios antes de cajas)
            await DownloadBancosAsync();
            await DownloadCuentasBancariasAsync();
            
            // 2g4. Cajas (dependen de agrupadores_cajas, monedas, bancos, cuentas_bancarias)
            await DownloadCajasAsync();
            
            // 2h. Impuestos
            await DownloadImpuestosAsync();
            
            // 2i. Cliprov ret
            await DownloadCliprovRetAsync();

            // 2i2. Artículos retirar
            await DownloadArticulosRetirarAsync();

            // 2i3. Cliprov ven
            await DownloadCliprovVenAsync();

            // 2j. Operadores/Usuarios y categorías
            await DownloadOperadoresAsync();
            await DownloadCategoriasUsuariosAsync();
            await DownloadGpermisosAsync();
            await DownloadListaPermisosAsync();
            await DownloadPermisosAsync();
            await DownloadTiposPagosAsync();
            
            // 2k. Cotizaciones
            await DownloadCotizacionesAsync();
            
            // 2l. Mesas y Pisos (restaurante)
            await DownloadMesasPisosAsync();
            await DownloadMesasAsync();
            
            // 2m. Rubros de artículos
            await DownloadRubrosArticulosAsync();
            
            // 2o. Movimientos
            await DownloadMovimientosAsync();
            
            // 2o. Renglones de movimientos
            await DownloadRenglonesAsync();
            
            // 2p. Pagos de movimientos
            await DownloadPagosMovimientosAsync();
            
            // 2q. Impuestos de movimientos
            await DownloadMovimientosImpuestosAsync();
            
            // 2r. Ctas. Cts.
            await DownloadCtasCtesAsync();
            
            // 2r. Precios de artículos
            await DownloadPreciosAsync();
            
            // 2s. Artículos retirados
            await DownloadArticuloRetAsync();
            
            // 2t. Datos de empresa/sucursal/comercio
            await CacheDatosComercioAsync();
            
            // 2u. Logo
            await DownloadLogoAsync();

            // 2v. Estacionamiento (tickets, tipos de vehículo, tarifas)
            await DownloadEstacionamientoAsync();
            await DownloadEstacionamientoTiposVehiculoAsync();
            await DownloadEstacionamientoTarifasAsync();

            // 2x. Componentes de artículos compuestos
            await DownloadArticulosComponentesAsync();

            // 2y. Ofertas
            await DownloadOfertasAsync();

            // 2y2. Reparto
            await DownloadRepartoAsync();

            // 3. Cachear endpoints de búsqueda
            await CacheLookupEndpointsAsync();
            
            // 4. Ejecutar deletions pendientes al final (después de todas las descargas)
            await ProcessAllPendingDeletionsAsync();
            
            // IsSyncing is reset on success, on error and in finally. The finally reset is the one
            // that also covers an exception thrown by a status handler.
            IsSyncing = false;
            OnSyncStatusChanged?.Invoke("Sincronizacion completa");
        }
        catch (Exception ex)
        {
            IsSyncing = false;
            // Failures are reported only through the status event and are not rethrown. A failed
            // sync leaves earlier local data in place.
            OnSyncStatusChanged?.Invoke($"Error: {ex.Message}");
        }
        finally
        {
            IsSyncing = false;
        }
    }

    private async Task ClearDataIfUserChangedAsync()
    {
        var limpiando = false;
        try
        {
            var claims = await _storage.GetItemAsync<UserClaims?>("userClaims");
            var currentIdentity = claims != null ? $"{claims.UserId}_{claims.EmpresaId}" : null;
            // With no stored claims there is no identity to compare against. Nothing is cleared,
            // and the stored identity is left as it was.
            if (string.IsNullOrEmpty(currentIdentity)) return;

            var lastIdentity = await _storage.GetItemAsync<string?>(LastSyncIdentityKey);
            // On the first sync no identity is stored yet, so nothing is cleared. The current
            // identity is only recorded. The identity is the user id and the company id joined by
            // an underscore, for example 12_3. A change in either one counts as a different user.
            if (!string.IsNullOrEmpty(lastIdentity) && lastIdentity != currentIdentity)
            {
                OnSyncStatusChanged?.Invoke("Cambiando usuario, limpiando datos locales...");
                using (await DbLock.AcquireAsync())
                {
                    limpiando = true;
                    await _localDb.ClearAllDataAsync();
                    limpiando = false;
                }
            }

            // This is written after any clearing, so the next run compares against the identity
            // whose data is now in the local database.
            await _storage.SetItemAsync(LastSyncIdentityKey, currentIdentity);
        }
        catch when (!limpiando) { /* silencioso */ }
    }

    public async Task SyncPendingChangesAsync()
    {
        if (!_connectivity.IsConnected) return;
        
        // Configurar header de empresa
        await SetAuthHeader();
        
        var pendingItems = await _localDb.GetPendingSyncItemsAsync();

        foreach (var item in pendingItems)
        {
            try
            {
                HttpResponseMessage? response = null;

                // Reubicar endpoints de estacionamiento si cambió el ServerId del padre
                // (ocurre cuando el ticket POST fue sincronizado en un batch previo)
                var endpoint = await RemapEstacionamientoEndpointAsync(item.Endpoint);
                // Reubicar cierres de caja si la caja cambió de id al sincronizar el POST
                endpoint = await RemapCajaCierreEndpointAsync(endpoint);

                // Any method other than POST, PUT or DELETE leaves response null. Such an item is
                // counted as a failed retry and is never marked synced.
                switch (item.Method.ToUpper())
                {
                    case "POST":
                        var postContent = item.DataJson != null
                            ? new StringContent(item.DataJson, System.Text.Encoding.UTF8, "application/json")
                            : null;
                        response = await _httpClient.PostAsync(endpoint, postContent);
                        break;
                    case "PUT":
                        var putContent = item.DataJson != null
                            ? new StringContent(item.DataJson, System.Text.Encoding.UTF8, "application/json")
                            : new StringContent("{}", System.Text.Encoding.UTF8, "application/json");
                        response = await _httpClient.PutAsync(endpoint, putContent);
                        break;
                    case "DELETE":
                        response = await _httpClient.DeleteAsync(endpoint);
                        break;
                }

                if (response?.IsSuccessStatusCode == true)
                {
                    // Para POST exitoso, extraer ServerId de la respuesta y actualizar el registro local
                    if (item.Method.Equals("POST", StringComparison.OrdinalIgnoreCase))
                    {
                        // The server id is adopted before the item is marked synced. A later
                        // queued item that refers to the same record can then be remapped within
                        // the same loop.
                        await TryUpdateLocalServerIdFromResponseAsync(item, response);
                    }
                    using (await DbLock.AcquireAsync())
                    {
                        await _localDb.MarkAsSyncedAsync(item.Id);
                    }
                }
                else
                {
                    using (await DbLock.AcquireAsync())
                    {
                        // A failed item stays in the queue with a higher retry count and the
                        // status or exception text. A failure does not stop the remaining items.
                        item.RetryCount++;
                        item.ErrorMessage = $"HTTP {response?.StatusCode}";
                        await _localDb.SaveChangesAsync();
                    }
                }
                
                response = null; // Liberar la respuesta
            }
            catch (Exception ex)
            {
                using (await DbLock.AcquireAsync())
                {
                    item.RetryCount++;
                    item.ErrorMessage = ex.Message;
                    await _localDb.SaveChangesAsync();
                }
            }
        }
        
        // Sincronizar movimientos pendientes
        await SyncPendingMovimientosAsync();
        
        // Limpiar cupones temporales ya sincronizados
        await CleanupSyncedTempCuponesAsync();

        // Limpiar transportes locales
        await CleanupTransportesLocalesAsync();

        // Subir fotos de artículos pendientes de sincronizar
        await SubirFotosPendientesAsync();
    }

    /// <summary>
    /// Si el endpoint apunta a un ticket de estacionamiento con un ServerId obsoleto
    /// (porque el POST original se sincronizó primero y el server asignó otro id),
    /// reescribe la URL apuntando al ServerId actualizado en la base local.
    /// </summary>
    private async Task<string> RemapEstacionamientoEndpointAsync(string endpoint)
    {
        try
        {
            var match = System.Text.RegularExpressions.Regex.Match(
                endpoint,
                @"^api/estacionamiento/(\d+)(/reactivar)?$",
                System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (!match.Success) return endpoint;

            // The regex only captures digits, but a value too long for a long still fails TryParse
            // and leaves the URL unchanged.
            if (!long.TryParse(match.Groups[1].Value, out var idInUrl)) return endpoint;

            long? serverIdActual;
            using (await DbLock.AcquireAsync())
            {
                // ServerId 0 marks a parking ticket that the server has not yet accepted, so such
                // rows are ignored here.
                serverIdActual = await _localDb.Estacionamientos
                    .Where(e => e.Id == idInUrl && e.ServerId != 0)
                    .Select(e => (long?)e.ServerId)
                    .FirstOrDefaultAsync();
            }

            // When the id already matches, or no synced local row exists, the original URL is
            // kept.
            if (serverIdActual == null || serverIdActual.Value == idInUrl)
                return endpoint;

            // The optional "/reactivar" suffix is carried over to the rewritten URL.
            var sufijo = match.Groups[2].Success ? match.Groups[2].Value : "";
            return $"api/estacionamiento/{serverIdActual.Value}{sufijo}";
        }
        catch
        {
            return endpoint;
        }
    }

    /// <summary>
    /// Si el endpoint es un cierre de caja apuntando por id *local* (porque no existía ServerId
    /// al encolar) y el POST de apertura ya se sincronizó, reescribe la URL al id del servidor
    /// usando el ServerId ya asignado a la caja en la base local.
    /// </summary>
    private async Task<string> RemapCajaCierreEndpointAsync(string endpoint)
    {
        try
        {
            var match = System.Text.RegularExpressions.Regex.Match(
                endpoint,
                @"^api/cajas/(\d+)/cierre$",
                System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (!match.Success) return endpoint;

            if (!long.TryParse(match.Groups[1].Value, out var idInUrl)) return endpoint;

            // La URL ya apunta a un ServerId válido: no hay nada que remapear.
            long? serverIdActual;
            using (await DbLock.AcquireAsync())
            {
                // An id that already belongs to some caja as its server id is taken as a server id
                // and is not remapped. Local ids and server ids share one number space, so this
                // check must come first.
                var existeComoServerId = await _localDb.Cajas.AnyAsync(c => c.ServerId == idInUrl);
                if (existeComoServerId)
                    return endpoint;

                serverIdActual = await _localDb.Cajas
                    .Where(c => c.Id == idInUrl && c.ServerId != null)
                    .Select(c => c.ServerId)
                    .FirstOrDefaultAsync();
            }

            if (serverIdActual == null || serverIdActual.Value == idInUrl)
                return endpoint;

            return $"api/cajas/{serverIdActual.Value}/cierre";
        }
        catch
        {
            return endpoint;
        }
    }

    /// <summary>
    /// Adopta el id del servidor en la caja local tras sincronizarla (apertura o cierre),
    /// reapunta los movimientos locales y conserva el Numero incremental asignado.
    /// </summary>
    private async Task AdoptarCajaLocalAsync(LocalCaja local, long serverId, decimal? numero, DateTime? fechaCierre)
    {
        var idLocal = local.Id;
        // The local row keeps its own Id and only gains ServerId. Movements are then repointed
        // from the local id to the server id.
        local.ServerId = serverId;

        // El número incremental lo asigna el server; hay que traerlo al registro local.
        if (numero != null)
            local.Numero = numero;

        // En el cierre, la fecha también se asigna del lado server.
        if (fechaCierre != null)
            local.FechaCierre = fechaCierre;

        local.PendienteSync = false;
        local.LastSyncAt = DateTime.UtcNow;

        var movsLocales = await _localDb.Movimientos
            .Where(m => m.CajaId == idLocal)
            .ToListAsync();
        foreach (var m in movsLocales)
            m.CajaId = serverId;

        // One save covers the caja fields and every repointed movement together.
        await _localDb.SaveChangesAsync();
    }

    /// <summary>
    /// Si la respuesta contiene un objeto con la propiedad "data" que incluye un campo "id",
    /// asume que es el ServerId asignado tras un POST y actualiza el registro local.
    /// </summary>
    private async Task TryUpdateLocalServerIdFromResponseAsync(SyncQueueItem item, HttpResponseMessage response)
    {
        try
        {
            var content = await response.Content.ReadAsStringAsync();
            using var doc = JsonDocument.Parse(content);
            var root = doc.RootElement;

            if (!root.TryGetProperty("data", out var data)) return;

            // Cierre de caja: la caja adoptada viene en 'data'.
            var endpointBase = item.Endpoint?.ToLowerInvariant() ?? "";
            // The cierre pattern is checked against the queued endpoint, not the remapped one.
            // Both have the same form, so the match is the same.
            if (System.Text.RegularExpressions.Regex.IsMatch(endpointBase, @"^api/cajas/\d+/cierre$"))
            {
                await AdoptarCajasDelCierreAsync(data);
                return;
            }

            long serverId = 0;

            // data es el objeto directamente (ej: estacionamiento, cajas)
            if (data.TryGetProperty("id", out var idEl) && idEl.ValueKind == JsonValueKind.Number)
            {
                serverId = idEl.GetInt64();
            }

            // A response without a numeric data.id leaves local rows unchanged.
            if (serverId == 0) return;

            // Para ticket de ingreso: emparejar por patente
            if (endpointBase == "api/estacionamiento" && !string.IsNullOrEmpty(item.DataJson))
            {
                using var reqDoc = JsonDocument.Parse(item.DataJson);
                // Both camel-case and Pascal-case property names are accepted, because the queued
                // JSON may use either. The plate is upper-cased and trimmed before it is compared
                // with the stored Patente.
                string? patente = reqDoc.RootElement.TryGetProperty("patente", out var pEl)
                    ? pEl.GetString()?.ToUpper()?.Trim()
                    : reqDoc.RootElement.TryGetProperty("Patente", out pEl)
                        ? pEl.GetString()?.ToUpper()?.Trim()
                        : null;

                if (!string.IsNullOrEmpty(patente))
                {
                    using (await DbLock.AcquireAsync())
                    {
                        var local = await _localDb.Estacionamientos
                            .FirstOrDefaultAsync(e => e.ServerId == 0 && e.Patente == patente);
                        if (local != null)
                        {
                            local.ServerId = serverId;
                            await _localDb.SaveChangesAsync();
                        }
                    }
                }
            }
        }
        catch
        {
            // Silencioso: sincronización de IDs es best-effort
        }
    }
}
