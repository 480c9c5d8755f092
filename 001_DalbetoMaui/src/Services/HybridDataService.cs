using System.Net.Http.Json;
using Dalbeto.UI.Services;
using Dalbeto.Shared.Constants;
using Dalbeto.Shared.Helpers;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.Maui.Data;
using Microsoft.EntityFrameworkCore;
using System.Text.Json;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;

namespace Dalbeto.Maui.Services;

public partial class HybridDataService : IDataService
{
    private readonly HttpClient _httpClient;
    private readonly IStorageService _storage;
    private readonly IConnectivityService _connectivity;
    private readonly LocalDbContext _localDb;
    private readonly SyncManager _syncManager;
    private readonly IGlobalStateService _globalState;
    private bool _localFirstMode = true; // Always check local first
    private bool _forceOffline = false; // Manual offline mode override
    private DateTime _lastServerCheck = DateTime.MinValue;
    private bool _serverAvailable = false;
    // Server still down for an optional (non-critical / UX-only) endpoint:
    // once it has failed, we stop hitting the doomed remote URL for a while so the
    // useful path (local cache / offline data) is used immediately instead of
    // every call burning ~5s on a futile connection attempt. Re-probed periodically.
    private bool _optionalServerDown = false;
    private DateTime _lastOptionalServerCheck = DateTime.MinValue;

    // Factura F con interés por mora/punitorios resuelto offline (sin FA → sin RI → sin CAI): comprobantes
    // temporales N° provisorio (impresión/PDF) hasta que la sincronización emita el legal correlativo.
    private readonly List<VistaPagosMovimientoDto> _tempPagos = new();
    private long _tempPagoNextId = -1;
    // Recibo con interés por mora RESUELTO offline (sin lote/CAE): imputaciones provisorias guardadas
    // al confirmar, para que el RecibosPrintPanel del detalle los reconozca como "con interés" y ofrezca
    // su ticket/A4 (comprobante: N° provisorio hasta la sincronización).
    private readonly List<TempRecPag> _tempRecPag = new();
    private long _tempRecPagNextId = -1;
    private readonly Dictionary<long, List<TempRecPag>> _lastReciboComprobantes = new();
    private readonly List<TempTransferencia> _tempTransferencias = new List<TempTransferencia>();
    // Ids negativos para las transferencias emitidas offline (comprobante: N° provisorio
    // TRA-P-<id> hasta que el CAE llega en la sincronización).
    private long _tempTransferenciaNextId = -1;

    // Vencimientos de cta cte bloqueados en servidor y movidos a fecha posterior offline (UI optimista).
    private readonly List<TempVencimiento> _tempVencimientos = new();
    private long _tempVencimientoNextId = -1;

    public HybridDataService(
        HttpClient httpClient, 
        IStorageService storage, 
        IConnectivityService connectivity,
        LocalDbContext localDb,
        SyncManager syncManager,
        IGlobalStateService globalState)
    {
        _httpClient = httpClient;
        _storage = storage;
        _connectivity = connectivity;
        _localDb = localDb;
        _syncManager = syncManager;
        _globalState = globalState;

        if (_connectivity != null)
        {
            _connectivity.OnConnectivityChanged += OnConnectivityChangedHandler;
        }
        
        if (_syncManager != null)
        {
            _syncManager.OnSyncStatusChanged += OnSyncStatusChangedHandler;
        }
    }

    private void OnConnectivityChangedHandler(bool isConnected)
    {
        if (isConnected)
        {
            // Resetting the check time to MinValue makes the next server check look overdue, so
            // reachability is probed again right after the network returns.
            _lastServerCheck = DateTime.MinValue;
            // The sync task is started but not awaited; connectivity listeners are notified
            // without waiting for queued changes to finish.
            _syncManager.SyncPendingChangesAsync();
        }
        // The value passed to listeners is IsOnline, which also requires the server to be
        // reachable, so it can be false even when isConnected is true.
        OnConnectivityChanged?.Invoke(IsOnline);
    }

    private void OnSyncStatusChangedHandler(string status)
    {
    }

    /// <summary>
    /// True while an optional server request should be attempted now, i.e. the
    /// server is believed up, or the periodic re-probe interval has elapsed.
    /// </summary>
    private bool ShouldTryOptionalServer()
    {
        // Optional endpoints need the device to be connected but ignore _serverAvailable, and use
        // their own down flag and timestamp for the re-probe instead.
        if (_forceOffline || _connectivity?.IsConnected != true) return false;
        if (!_optionalServerDown) return true;
        // Once marked down, the server is tried again only after OptionalServerRecheck has elapsed
        // since the last failure or success; until then every call goes straight to local data.
        return DateTime.Now - _lastOptionalServerCheck >= OptionalServerRecheck;
    }

    private void MarkOptionalServer(bool reachable)
    {
        _optionalServerDown = !reachable;
        // Both outcomes reset the timestamp, so a success also starts a new interval, although
        // that interval only matters after a later failure.
        _lastOptionalServerCheck = DateTime.Now;
    }

    public bool IsOnline
    {
        get
        {
            if (_forceOffline) return false;
            if (_connectivity?.IsConnected != true) return false;
            // Connectivity alone is not enough; this stays false until something sets
            // _serverAvailable, and network errors in the request paths set it back to false.
            return _serverAvailable;  // Server-reachable, NOT just any internet.
        }
    }

    public bool IsForceOffline => _forceOffline;

    public event Action<bool>? OnConnectivityChanged;
    public event Action<string>? OnAuthorizationError;

    private static string NormalizeEndpoint(string endpoint) =>
        DecimalCommaRegex.Replace(endpoint, "$1.$2");

    private async Task<InteresesMoraConfig?> GetInteresesConfigLocalAsync()
    {
        try
        {
            var cached = await _localDb.GetCachedDataAsync("api/datos-comercio");
            if (string.IsNullOrEmpty(cached)) return null;

            using var doc = System.Text.Json.JsonDocument.Parse(cached);
            if (!doc.RootElement.TryGetProperty("data", out var data)) return null;
            var cfg = new InteresesMoraConfig
            {
                Activo = BoolProp("interesesMoraActivo"),
                PorcentajeMensual = DecProp("interesesMoraPorcentaje"),
                DiasGracia = IntProp("interesesMoraDiasGracia"),
                PunitoriosActivo = BoolProp("interesesPunitoriosActivo"),
                PunitoriosDias = IntProp("interesesPunitoriosDias"),
                PunitoriosPorcentajeMensual = DecProp("interesesPunitoriosPorcentaje"),
            };

            // Only a config that is active with a positive monthly rate is returned, so callers
            // treat null as "no interest to apply" whether the cache is missing, unparsable or the
            // feature is off.
            return cfg is { Activo: true } && cfg.PorcentajeMensual > 0 ? cfg : null;

            // A missing key or a value of another JSON kind reads as false / 0.
            bool BoolProp(string nombre) =>
                data.TryGetProperty(nombre, out var v) && v.ValueKind == JsonValueKind.True;
            decimal DecProp(string nombre) =>
                data.TryGetProperty(nombre, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetDecimal() : 0m;
            int IntProp(string nombre) =>
                data.TryGetProperty(nombre, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetInt32() : 0;
        }
        catch (Exception)
        {
            return null;
        }
    }

    private async Task SetAuthHeader()
    {
        var token = await _storage.GetItemAsStringAsync("authToken");
        if (!string.IsNullOrEmpty(token))
        {
            // Renovación silenciosa si el token vence en los próximos 5 minutos.
            // SetAuthHeader() intenta refrescar antes de que se forme el header;
            // si falla, sigue con el token actual y el server responde lo que corresponda.
            if (IsTokenExpiringSoon(token))
            {
                var isOnline = _connectivity?.IsConnected == true;
                if (isOnline)
                {
                    var refreshed = await TryRefreshTokenAsync(token);
                    if (refreshed != null)
                        token = refreshed;
                }
            }
            _httpClient.DefaultRequestHeaders.Authorization =
                new AuthenticationHeaderValue("Bearer", token);
        }
    }

    /// <summary>
    /// Decodifica el payload del JWT y devuelve true si expira en los próximos 5 minutos.
    /// No valida firma (solo lee exp) — la validación real ocurre en el server.
    /// </summary>
    private bool IsTokenExpiringSoon(string token)
    {
        try
        {
            var parts = token.Split('.');
            if (parts.Length != 3) return false;
            // JWT segments are base64url: '-' and '_' map back to '+' and '/', and missing padding
            // is restored. A payload of length 10 has 10 % 4 = 2 and gets "==", while a remainder
            // of 1 is invalid and makes FromBase64String throw, which the catch treats as not
            // expiring.
            var payloadB64 = parts[1].Replace('-', '+').Replace('_', '/');
            // base64url padding
            switch (payloadB64.Length % 4)
            {
                case 2: payloadB64 += "=="; break;
                case 3: payloadB64 += "="; break;
            }
            var bytes = Convert.FromBase64String(payloadB64);
            using var doc = System.Text.Json.JsonDocument.Parse(bytes);
            if (doc.RootElement.TryGetProperty("exp", out var expEl))
            {
                var exp = DateTimeOffset.FromUnixTimeSeconds(expEl.GetInt64());
                var remaining = exp - DateTimeOffset.UtcNow;
                // A token whose exp is 4 minutes away, or already past (negative remaining),
                // counts as expiring soon; one with exactly 5 minutes left does not.
                return remaining.TotalMinutes < 5;
            }
        }
        catch { /* token malformado o sin exp — tratar como OK y dejar que el server decida */ }
        return false;
    }

    private bool _isRefreshing = false;

    /// <summary>
    /// Intenta renovar el token. Devuelve el nuevo JWT si tuvo éxito. Si otro thread
    /// refrescó mientras se esperaba el lock, devuelve el token actualizado en storage.
    /// </summary>
    private async Task<string?> TryRefreshTokenAsync(string currentToken)
    {
        // This flag is read before the lock, so a caller arriving while a refresh is in flight
        // returns null at once instead of waiting; SetAuthHeader then keeps sending the current
        // token and lets the server decide.
        if (_isRefreshing) return null;  // otro thread ya lo está refrescando

        await _refreshLock.WaitAsync();
        try
        {
            _isRefreshing = true;

            // Re-leer storage: otro thread pudo haber refrescado mientras esperábamos el lock
            var fresh = await _storage.GetItemAsStringAsync("authToken");
            // The re-read is compared with the token this call started from: if storage now holds
            // a different token that is not itself near expiry, a concurrent refresh already
            // succeeded and posting the old token again is skipped.
            if (fresh != currentToken && !string.IsNullOrEmpty(fresh) && !IsTokenExpiringSoon(fresh))
                return fresh;  // ya nos lo dieron

            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(5));
            var content = new StringContent(
                System.Text.Json.JsonSerializer.Serialize(
                    new { oldToken = currentToken, refreshToken = "" }),
                System.Text.Encoding.UTF8,
                "application/json");

            var response = await _httpClient.PostAsync("api/auth/refresh", content, cts.Token);
            var json = await response.Content.ReadAsStringAsync(cts.Token);

            if (response.IsSuccessStatusCode)
            {
                using var doc = System.Text.Json.JsonDocument.Parse(json);
                var root = doc.RootElement;
                if (root.TryGetProperty("success", out var success) && success.GetBoolean()
                    && root.TryGetProperty("token", out var newTokenEl))
                {
                    var newToken = newTokenEl.GetString();
                    if (!string.IsNullOrEmpty(newToken))
                    {
                        await _storage.SetItemAsStringAsync("authToken", newToken);
                        // Refresh token rotation: si el server devuelve un nuevo refreshToken,
                        // guardarlo también.
                        if (root.TryGetProperty("refreshToken", out var newRefreshEl))
                        {
                            var newRefresh = newRefreshEl.GetString();
                            if (!string.IsNullOrEmpty(newRefresh))
                                await _storage.SetItemAsStringAsync("refreshToken", newRefresh);
                        }
                        return newToken;
                    }
                }
            }
            return null;
        }
        catch (Exception)
        {
            return null;
        }
        finally
        {
            // The flag is cleared before the lock is released so the next waiter, once it gets the
            // lock, does not see a stale true from this call.
            _isRefreshing = false;
            _refreshLock.Release();
        }
    }

    private bool IsServerOnlyEndpoint(string endpoint)
    {
        var lowerEndpoint = endpoint.ToLowerInvariant();
        return ServerOnlyEndpoints.Any(e => lowerEndpoint.StartsWith(e.ToLowerInvariant()));
    }

    private bool IsInternetOnlyEndpoint(string endpoint)
    {
        var lowerEndpoint = endpoint.ToLowerInvariant();
        return InternetOnlyEndpoints.Any(e => lowerEndpoint.StartsWith(e.ToLowerInvariant()));
    }

    /// <summary>
    /// GET con estrategia local-first: usa SQLite primero, refresca del servidor
    /// en background, y cae al servidor solo si no hay datos locales.
    /// Endpoints de alta criticidad o ya cacheados localmente bypassean el local-first
    /// para garantizar consistencia.
    /// </summary>
    public async Task<T?> GetAsync<T>(string endpoint) where T : class
    {
        await CheckServerAvailabilityAsync();

        // Endpoints are normalized before any regex below runs, because those patterns expect a
        // dot as the decimal separator.
        endpoint = NormalizeEndpoint(endpoint);

        // ─── C-03: CAE check para venta provisoria ───
        if (Regex.IsMatch(endpoint, @"^api/ventas/\d+/consultar-afip$", RegexOptions.IgnoreCase))
        {
            // The CAE check goes only to the server: offline it returns null without touching the
            // cache, and the long 45 s timeout allows for a slow upstream reply.
            if (_forceOffline || _connectivity?.IsConnected != true) return default;
            await SetAuthHeader();
            try
            {
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(45));
                var response = await _httpClient.GetAsync(endpoint, cts.Token);
                var json = await response.Content.ReadAsStringAsync(cts.Token);
                if (response.IsSuccessStatusCode)
                    return JsonSerializer.Deserialize<T>(json, JsonOptions);
            }
            catch (Exception)
            {
                // Timeout o error, retornar null para que la vista re-intente
            }
            return default;
        }

        // ─── Endpoints de verdad internet-only ───
        // Solo aquellos cuya respuesta es genuinamente inútil offline.
        if (IsInternetOnlyEndpoint(endpoint))
        {
            // Internet-only responses are never cached or read from local data, so offline or on
            // failure the caller always gets null.
            if (!_forceOffline && _connectivity?.IsConnected == true)
            {
                await SetAuthHeader();
                try
                {
                    using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(15));
                    var response = await _httpClient.GetAsync(endpoint, cts.Token);
                    var json = await response.Content.ReadAsStringAsync(cts.Token);
                    if (response.IsSuccessStatusCode)
                        return JsonSerializer.Deserialize<T>(json, JsonOptions);
                }
                catch (Exception)
                {
                    // Timeout o error, retornar null - indicar que necesita internet
                }
            }
            return default; // Return null/indicate error - needs internet
        }

        // ─── Endpoints server-only ───
        if (IsServerOnlyEndpoint(endpoint))
        {
            // Server-only endpoints skip the local-first read and hit the server whenever
            // _serverAvailable is true.
            return await GetFromServerAsync<T>(endpoint);
        }

        // Articulos: usar servidor si hay internet (cacheando la respuesta), sino datos offline
        var isSimpleArticulosEndpoint = Regex.IsMatch(endpoint, @"^api/articulos(\?|$)", RegexOptions.IgnoreCase);
        
        if (isSimpleArticulosEndpoint)
        {
            if (ShouldTryOptionalServer())
            {
                await SetAuthHeader();
                try
                {
                    using var cts = new CancellationTokenSource(QuickTimeout);
                    var response = await _httpClient.GetAsync(endpoint, cts.Token);
                    if (response.IsSuccessStatusCode)
                    {
                        var content = await response.Content.ReadAsStringAsync(cts.Token);
                        // A successful article list is cached before it is returned, so the
                        // offline fallback serves the latest list fetched from the server.
                        await CacheDataAsync(endpoint, content);

                        MarkOptionalServer(true);
                        return JsonSerializer.Deserialize<T>(content, JsonOptions);
                    }
                    // A non-success status also marks the optional server as down, not just a
                    // network exception.
                    MarkOptionalServer(false);
                }
                catch (Exception)
                {
                    MarkOptionalServer(false);
                }
            }
            // Fallback - usar datos locales
            var localResult = await GetOfflineAsync<T>(endpoint);
            return localResult;
        }

        // Oferta aplicable de un artículo: backend con fallback rápido a datos locales.
        if (Regex.IsMatch(endpoint, @"api/articulos/\d+/oferta-aplicable", RegexOptions.IgnoreCase))
        {
            // The applicable offer is not cached on success, so offline it is rebuilt from local
            // data and never from an earlier server reply.
            if (!_forceOffline && _connectivity?.IsConnected == true)
            {
                await SetAuthHeader();
                try
                {
                    using var cts = new CancellationTokenSource(QuickTimeout);
                    var response = await _httpClient.GetAsync(endpoint, cts.Token);
                    if (response.IsSuccessStatusCode)
                    {
                        var json = await response.Content.ReadAsStringAsync(cts.Token);
                        return JsonSerializer.Deserialize<T>(json, JsonOptions);
                    }
                }
                catch (Exception) { /* server down → datos offline */ }
            }
            return await GetOfflineAsync<T>(endpoint);
        }

        if (_localFirstMode)
        {
            // Always try local first
            var localData = await GetOfflineAsync<T>(endpoint);
            
            // If we're online, refresh from server in background (fire and forget).
            // Skipped offline / forced-offline.
            if (!_forceOffline && _connectivity?.IsConnected == true && _serverAvailable)
            {
                // Fire-and-forget: the caller already has the local data, and the fresh copy lands
                // only in the cache, so it shows up on the next read.
                _ = Task.Run(async () => await BackgroundFetchAndCacheAsync<T>(endpoint));
            }
            
            return localData;
        }

        // Original logic (fallback)
        var isConnected = _connectivity?.IsConnected == true;
        // This path is reached only when _localFirstMode is false.
        if (_forceOffline || !isConnected || !_serverAvailable)
        {
            return await GetOfflineAsync<T>(endpoint);
        }

        await SetAuthHeader();

        // Try server with quick timeout
        try
        {
            using var cts = new CancellationTokenSource(QuickTimeout);
            var response = await _httpClient.GetAsync(endpoint, cts.Token);
            var json = await response.Content.ReadAsStringAsync(cts.Token);

            if (response.IsSuccessStatusCode)
            {
                var result = JsonSerializer.Deserialize<T>(json, JsonOptions);
                
                // Cache the response
                await CacheDataAsync(endpoint, json);
                return result;
            }
            // Server returned error (404, 500, etc.) - don't mark as unreachable
            return null;
        }
        catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException || ex is OperationCanceledException)
        {
            // Only transport failures and timeouts mark the server unreachable and notify
            // listeners; HTTP error statuses return null and leave the flag alone.
            _serverAvailable = false;
            _lastServerCheck = DateTime.Now;
            OnConnectivityChanged?.Invoke(false);
            return await GetOfflineAsync<T>(endpoint);
        }
        catch (Exception ex)
        {
            // Unexpected error - likely not a connectivity issue, don't mark as server down
            // Fall back to offline gracefully without affecting _serverAvailable
            _ = ex;
            return await GetOfflineAsync<T>(endpoint);
        }
    }

    /// <summary>
    /// Gets data from server only (for endpoints marked as server-only).
    /// Falls back to offline only if server is unreachable.
    /// </summary>
    private async Task<T?> GetFromServerAsync<T>(string endpoint) where T : class
    {
        var isConnected = _connectivity?.IsConnected == true;
        // Even server-only endpoints fall back to local data when the server is believed down, so
        // they may return cached data rather than null.
        if (_forceOffline || !isConnected || !_serverAvailable)
        {
            return await GetOfflineAsync<T>(endpoint);
        }

        await SetAuthHeader();

        try
        {
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(30));
            var response = await _httpClient.GetAsync(endpoint, cts.Token);
            
            // Check for authorization errors specifically
            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                // A 401 raises the authorization event and returns null without the offline
                // fallback, so an expired session is not hidden behind cached data.
                OnAuthorizationError?.Invoke("La sesión ha expirado. Por favor, vuelva a iniciar sesión.");
                return null;
            }
            
            var json = await response.Content.ReadAsStringAsync(cts.Token);

            if (response.IsSuccessStatusCode)
            {
                var result = JsonSerializer.Deserialize<T>(json, JsonOptions);
                return result;
            }
            // Server returned error (404, 500, etc.) - return null without marking as unreachable
            return null;
        }
        catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException || ex is OperationCanceledException)
        {
            _serverAvailable = false;
            return await GetOfflineAsync<T>(endpoint);
        }
        catch (Exception)
        {
            // Unexpected error - likely not a connectivity issue, don't force offline mode
            // Return null to show error in UI rather than silently switching to offline mode
            return null;
        }
    }

    /// <summary>
    /// Background fetch and cache - runs after we've already returned local data.
    /// </summary>
    private async Task BackgroundFetchAndCacheAsync<T>(string endpoint) where T : class
    {
        try
        {
            // Safety checks
            if (_httpClient == null || string.IsNullOrEmpty(endpoint)) return;
            
            // Skip background sync if not authenticated (offline mode after login)
            var tokenCheck = await _storage.GetItemAsStringAsync("authToken");
            // With no stored token the app is working offline after login, and a background call
            // would only come back unauthorized.
            if (string.IsNullOrEmpty(tokenCheck)) return;

            await SetAuthHeader();

            var invalidacionesAntes = _invalidaciones;
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(15));
            var response = await _httpClient.GetAsync(endpoint, cts.Token);

            if (response.IsSuccessStatusCode)
            {
                var json = await response.Content.ReadAsStringAsync(cts.Token);
                // A write that dropped cached answers meanwhile makes this answer older than the
                // server's data, so it is not kept.
                if (invalidacionesAntes == _invalidaciones) await CacheDataAsync(endpoint, json);
                return;
            }

            // Handle 401 Unauthorized - notify auth layer to redirect to login
            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                OnAuthorizationError?.Invoke("La sesión ha expirado. Por favor, vuelva a iniciar sesión.");
                return;
            }
            
            // Other error response - don't mark as unreachable
            // Continue without caching
        }
        catch (NullReferenceException)
        {
            // Service state issue - silently continue
        }
        catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException || ex is OperationCanceledException)
        {
            // Network error - mark server as unavailable
            _serverAvailable = false;
        }
        catch (Exception ex)
        {
            // Other error - don't spam logs
            _ = ex;
        }
    }

    // Endpoints POST que no pueden ir a la cola offline
    private static bool IsServerRequiredPost(string endpoint) =>
        endpoint.Equals("api/ventas/facturacion/preparar", StringComparison.OrdinalIgnoreCase);

    public async Task<T?> PutAsync<T>(string endpoint, object? data = null) where T : class
    {
        await CheckServerAvailabilityAsync();

        // Normalizar endpoint (convertir comas decimales a puntos)
        string normalizedPutEp = NormalizeEndpoint(endpoint);

        // Endpoints que requieren conexión a internet
        var requiresInternet = IsInternetOnlyEndpoint(endpoint);

        // Intentar internet primero (con timeout rápido). Los endpoints que requieren
        // internet van al servidor siempre que haya conexión.
        if (!_forceOffline && _connectivity?.IsConnected == true && (requiresInternet || _serverAvailable))
        {
            await SetAuthHeader();

            try
            {
                // Normalizar endpoint (convertir comas decimales a puntos)
                endpoint = NormalizeEndpoint(endpoint);
                
                var content = data != null
                    ? new StringContent(JsonSerializer.Serialize(data, JsonOptions), System.Text.Encoding.UTF8, "application/json")
                    : new StringContent("{}", System.Text.Encoding.UTF8, "application/json");

                using var cts = new CancellationTokenSource(QuickTimeout);
                var response = await _httpClient.PutAsync(endpoint, content, cts.Token);
                var json = await response.Content.ReadAsStringAsync(cts.Token);

                // Verificar si falló por autorización
                if (!response.IsSuccessStatusCode && response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    OnAuthorizationError?.Invoke("La sesión ha expirado. Por favor, vuelva a iniciar sesión.");
                }

                // Invalidar caché y actualizar entidades locales desde los datos del PUT
                if (response.IsSuccessStatusCode)
                {
                    try
                    {
                        // Local caches are invalidated and entities patched only after the server
                        // accepts the PUT; a failure here is logged and does not change the server
                        // response returned to the caller.
                        await InvalidateCacheAsync(endpoint);
                        await InvalidateRelatedCachesAsync(endpoint);
                        await UpdateLocalEntitiesFromPutDataAsync(endpoint, data);
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Debug.WriteLine($"PutAsync: Error updating local entities: {ex.Message}");
                    }
                }

                // Intentar deserializar el JSON (puede ser ProblemDetails con 403 Forbidden)
                if (!string.IsNullOrEmpty(json))
                {
                    return JsonSerializer.Deserialize<T>(json, JsonOptions);
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException || ex is OperationCanceledException)
            {
                // A transport failure queues the same PUT for later sync and returns null, so
                // callers cannot tell queued from failed by the result alone.
                _serverAvailable = false;
                OnConnectivityChanged?.Invoke(false);
                // Encolar para cuando vuelva internet
                await QueueOfflineChangeAsync("PUT", endpoint, data);
                return null;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"PutAsync: Server error: {ex.Message}");
            }
            return null;
        }

        // Offline → hacer cambios localmente Y encolar para sincronizar cuando vuelva internet
        if (_forceOffline || _connectivity?.IsConnected != true || !_serverAvailable)
        {
            // Detectar marcar-parada y aplicar offline + CodMov local.
            // normalizedPutEp se usa en todo este bloque: el regex no tolera comas decimales.
            var paradaMatch = Regex.Match(normalizedPutEp, @"api/hojasruta/paradas/(\d+)", RegexOptions.IgnoreCase);
            if (paradaMatch.Success && long.TryParse(paradaMatch.Groups[1].Value, out long paradaId) && data != null)
            {
                var localResult = await MarcarParadaLocalAsync(paradaId, data);
                // Encolar SOLO el payload original: el server debe replicar la apertura/cierre
                // del lote y emitir el CodMov canónico, no usar el CodMov del dispositivo.
                await QueueOfflineChangeAsync("PUT", endpoint, data);
                if (localResult != null)
                    return JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(localResult, JsonOptions), JsonOptions);
            }

            // Detectar marcar renglón (cantidades editadas) y aplicar offline.
            var renglonMatch = Regex.Match(normalizedPutEp, @"api/ventas/facturacion/renglones/(\d+)", RegexOptions.IgnoreCase);
            // A local renglon update is not enqueued here; if HandleLocalRenglonUpdateAsync
            // returns null, the request falls to the generic enqueue at the end.
            if (renglonMatch.Success && long.TryParse(renglonMatch.Groups[1].Value, out long renglonId) && data != null)
            {
                var localRenglon = await HandleLocalRenglonUpdateAsync(renglonId, data);
                if (localRenglon != null)
                    return JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(localRenglon, JsonOptions), JsonOptions);
            }

            // Operador factura: edición de una línea del detalle (payload a la cola; server canónico).
            if (normalizedPutEp.StartsWith("api/ventas/facturacion/operador/", StringComparison.OrdinalIgnoreCase) && data != null)
            {
                var localOp = await UpdateOperadorOptimisticAsync(normalizedPutEp, data);
                // The operador change is enqueued only when the local apply succeeded; otherwise
                // it falls through to the generic enqueue at the end.
                if (localOp != null)
                {
                    await QueueOfflineChangeAsync("PUT", endpoint, data);
                    return JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(localOp, JsonOptions), JsonOptions);
                }
            }

            // Detectar marcar-realizado para pagos pendientes y resolverlo localmente
            var marcarMatch = Regex.Match(normalizedPutEp, @"api/pagos/(-?\d+)/marcar-realizado", RegexOptions.IgnoreCase);
            // The id may be negative, matching the temporary ids given to payments created
            // offline; the change is enqueued whether or not a temporary payment matched.
            if (marcarMatch.Success && long.TryParse(marcarMatch.Groups[1].Value, out long pagoMarcarId))
            {
                var pagoTemp = _tempPagos.FirstOrDefault(p => p.Id == pagoMarcarId);
                if (pagoTemp != null) pagoTemp.Realizado = "S";
                await QueueOfflineChangeAsync("PUT", endpoint, data);
                return JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(ApiResponse.Ok(), JsonOptions), JsonOptions);
            }

            // Detectar CompraRetencion modify offline: resolver localmente
            var compraRetMatch = Regex.Match(normalizedPutEp, @"api/cliprovs/(\d+)/retenciones/(\d+)", RegexOptions.IgnoreCase);
            if (compraRetMatch.Success && long.TryParse(compraRetMatch.Groups[1].Value, out long compraCliId) && long.TryParse(compraRetMatch.Groups[2].Value, out long compraRetId) && data != null)
            {
                try
                {
                    await UpdateLocalEntitiesFromPutDataAsync(endpoint, data);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine($"PutAsync: Error updating local CompraRetencion: {ex.Message}");
                }
                
                // Encolar para sincronizar cuando vuelva internet
                await QueueOfflineChangeAsync("PUT", endpoint, data);
                return JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(new { success = true, error = (string?)null }, JsonOptions), JsonOptions);
            }

            // Cambio de datos de la entidad (alias/nombre/contacto/notas) de un cli/prov:
            // se aplica a la caché local para que la UI refleje el cambio hasta que la cola sincronice.
            var cabeceraMatch = Regex.Match(normalizedPutEp, @"api/cliprovs/(\d+)$", RegexOptions.IgnoreCase);
            if (cabeceraMatch.Success && long.TryParse(cabeceraMatch.Groups[1].Value, out long cabeceraId) && data != null)
            {
                try
                {
                    JsonSerializer.Serialize(data, JsonOptions);
                    await UpdateLocalEntitiesFromPutDataAsync(endpoint, data);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine($"PutAsync: Error updating local CliProv: {ex.Message}");
                }
                await QueueOfflineChangeAsync("PUT", endpoint, data);
                return JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(new { success = true, error = (string?)null }, JsonOptions), JsonOptions);
            }

            // Detectar cambio de vencimiento de un registro de cta cte y aplicarlo solo como UI optimista:
            // el vencimiento local afecta el status calculado "hoy"/"vencido" de la fila.
            var ctaCteMatch = Regex.Match(normalizedPutEp, @"api/ctas-ctes/(-?\d+)$", RegexOptions.IgnoreCase);
            if (ctaCteMatch.Success && long.TryParse(ctaCteMatch.Groups[1].Value, out long ctaCteId) && data != null)
            {
                // Only temporary vencimientos held in memory are changed; the fields in the
                // payload that are missing or null keep their current values.
                var venc = _tempVencimientos.FirstOrDefault(v => v.Id == ctaCteId);
                if (venc != null)
                {
                    using var doc = JsonDocument.Parse(JsonSerializer.Serialize(data, JsonOptions));
                    var root = doc.RootElement;
                    if (root.TryGetProperty("fechaVencimiento", out var fvEl) && fvEl.ValueKind != JsonValueKind.Null)
                        venc.FechaVencimiento = fvEl.GetDateTime();
                    if (root.TryGetProperty("cuota", out var cuotaEl) && cuotaEl.ValueKind != JsonValueKind.Null)
                        venc.Cuota = cuotaEl.GetInt64();
                    if (root.TryGetProperty("importe", out var impEl) && impEl.ValueKind != JsonValueKind.Null)
                        venc.Importe = impEl.GetDecimal();
                }
                // Los registros existentes en servidor (id positivo) se encolan; los temporales solo se aplican localmente.
                if (ctaCteId > 0)
                    await QueueOfflineChangeAsync("PUT", endpoint, data);
                return JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(new { success = true, error = (string?)null }, JsonOptions), JsonOptions);
            }
        }

        // Encolar para sincronizar cuando vuelva internet
        await QueueOfflineChangeAsync("PUT", endpoint, data);
        return null;
    }

    public async Task<T?> PatchAsync<T>(string endpoint, object data) where T : class
    {
        await CheckServerAvailabilityAsync();

        // Offline → marcar renglones localmente Y encolar para sincronizar
        if (_forceOffline || _connectivity?.IsConnected != true || !_serverAvailable)
        {
            var normalizedEp = NormalizeEndpoint(endpoint);
            var marcarRenglonMatch = Regex.Match(normalizedEp, @"api/ventas/facturacion/renglones/(\d+)/marcar", RegexOptions.IgnoreCase);
            if (marcarRenglonMatch.Success && long.TryParse(marcarRenglonMatch.Groups[1].Value, out long marcarRenglonId))
            {
                var localResult = await HandleLocalRenglonMarcarAsync(marcarRenglonId, data);
                if (localResult != null)
                    return JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(localResult, JsonOptions), JsonOptions);
            }
            await QueueOfflineChangeAsync("PATCH", endpoint, data);
            return null;
        }

        await SetAuthHeader();

        try
        {
            endpoint = NormalizeEndpoint(endpoint);

            var content = new StringContent(JsonSerializer.Serialize(data, JsonOptions), System.Text.Encoding.UTF8, "application/json");
            var request = new HttpRequestMessage(HttpMethod.Patch, endpoint)
            {
                Content = content
            };

            using var cts = new CancellationTokenSource(QuickTimeout);
            var response = await _httpClient.SendAsync(request, cts.Token);
            var json = await response.Content.ReadAsStringAsync(cts.Token);
            // The body is deserialized whatever the status code; a transport failure or timeout
            // marks the server unavailable and queues the change, other exceptions yield null.
            return JsonSerializer.Deserialize<T>(json, JsonOptions);
        }
        catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException || ex is OperationCanceledException)
        {
            _serverAvailable = false;
            OnConnectivityChanged?.Invoke(false);
            await QueueOfflineChangeAsync("PATCH", endpoint, data);
            return null;
        }
        catch (Exception) { }

        return null;
    }
}
