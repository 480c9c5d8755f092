using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;
using Dalbeto.Maui.Data;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.Maui.Services;

/// <summary>
/// POST, DELETE and paged GET, the server reachability probe, and the local cache and offline
/// queue that the request paths share.
/// </summary>
public partial class HybridDataService : IDataService
{
    /// <summary>
    /// A paged list is the same GET as any other: its answer ({ data, totalCount }) is read into
    /// PaginatedResult, and offline it comes from the cached copy of the same endpoint.
    /// </summary>
    public Task<PaginatedResult<T>?> GetPaginatedAsync<T>(string endpoint)
        => GetAsync<PaginatedResult<T>>(endpoint);

    public async Task<T?> PostAsync<T>(string endpoint, object? data) where T : class
    {
        await CheckServerAvailabilityAsync();

        // Normalizar endpoint (convertir comas decimales a puntos)
        string normalizedPostEp = NormalizeEndpoint(endpoint);
        var requiresInternet = IsInternetOnlyEndpoint(endpoint);

        if (!_forceOffline && _connectivity?.IsConnected == true && (requiresInternet || _serverAvailable))
        {
            await SetAuthHeader();

            try
            {
                var content = data != null
                    ? new StringContent(JsonSerializer.Serialize(data, JsonOptions), System.Text.Encoding.UTF8, "application/json")
                    : new StringContent("{}", System.Text.Encoding.UTF8, "application/json");

                using var cts = new CancellationTokenSource(QuickTimeout);
                var response = await _httpClient.PostAsync(normalizedPostEp, content, cts.Token);
                var json = await response.Content.ReadAsStringAsync(cts.Token);

                if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    OnAuthorizationError?.Invoke("La sesión ha expirado. Por favor, vuelva a iniciar sesión.");
                }

                if (response.IsSuccessStatusCode)
                {
                    try
                    {
                        // Cached GETs are dropped so the next read does not show the state from
                        // before the POST.
                        await InvalidateCacheAsync(normalizedPostEp);
                        await InvalidateRelatedCachesAsync(normalizedPostEp);
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Debug.WriteLine($"PostAsync: Error invalidating cache: {ex.Message}");
                    }
                }

                // The body is deserialized whatever the status code, so an error envelope
                // (success = false, error) reaches the caller.
                if (!string.IsNullOrEmpty(json))
                {
                    return JsonSerializer.Deserialize<T>(json, JsonOptions);
                }
                return null;
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException || ex is OperationCanceledException)
            {
                // A transport failure marks the server down and the request continues on the
                // offline path below, so it is applied locally or queued instead of lost.
                _serverAvailable = false;
                OnConnectivityChanged?.Invoke(false);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"PostAsync: Server error: {ex.Message}");
                return null;
            }
        }

        // Offline → resolver localmente los POST que tienen manejador local.
        object? localResult = null;
        bool encolar = !IsServerRequiredPost(normalizedPostEp);

        var cierreMatch = Regex.Match(normalizedPostEp, @"^api/cajas/(\d+)/cierre$", RegexOptions.IgnoreCase);
        var reactivarMatch = Regex.Match(normalizedPostEp, @"^api/estacionamiento/(\d+)/reactivar$", RegexOptions.IgnoreCase);

        if (cierreMatch.Success)
        {
            // El cierre se encola igual: el server replica el cierre y la caja nueva.
            localResult = await CerrarCajaLocalAsync(data, normalizedPostEp);
        }
        else if (normalizedPostEp.Equals("api/caja-movimientos/ingreso", StringComparison.OrdinalIgnoreCase) && data != null)
        {
            localResult = await HandleLocalCajaIngresoAsync(data);
        }
        else if (normalizedPostEp.Equals("api/caja-movimientos/egreso", StringComparison.OrdinalIgnoreCase) && data != null)
        {
            localResult = await HandleLocalCajaEgresoAsync(data);
        }
        else if (normalizedPostEp.Equals("api/estacionamiento", StringComparison.OrdinalIgnoreCase))
        {
            localResult = await HandleLocalEstacionamientoCreateAsync(data);
        }
        else if (reactivarMatch.Success && long.TryParse(reactivarMatch.Groups[1].Value, out long estacionamientoId))
        {
            localResult = await HandleLocalEstacionamientoReactivarAsync(estacionamientoId);
        }
        else if (data != null && normalizedPostEp.Equals("api/ventas/facturacion/renglones", StringComparison.OrdinalIgnoreCase))
        {
            // Los renglones, la factura preparada y la guardada viven en la base local y suben
            // con el movimiento (SyncPendingMovimientos): no van a la cola.
            localResult = await AgregarRenglon(data);
            encolar = false;
        }
        else if (data != null && normalizedPostEp.Equals("api/ventas/facturacion/preparar", StringComparison.OrdinalIgnoreCase))
        {
            localResult = await PrepararFacturaLocalAsync(data);
            encolar = false;
        }
        else if (data != null && normalizedPostEp.Equals("api/ventas/facturacion/guardar", StringComparison.OrdinalIgnoreCase))
        {
            localResult = await GuardarFacturaLocalAsync(data);
            encolar = false;
        }
        else if (data != null && normalizedPostEp.Equals("api/ventas/facturacion/espera", StringComparison.OrdinalIgnoreCase))
        {
            localResult = await AbrirEsperaAsync(data);
            encolar = false;
        }

        // Encolar para sincronizar cuando vuelva internet
        if (encolar)
        {
            await QueueOfflineChangeAsync("POST", endpoint, data);
        }

        if (localResult != null)
            return JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(localResult, JsonOptions), JsonOptions);
        return null;
    }

    public async Task<bool> DeleteAsync(string endpoint)
    {
        await CheckServerAvailabilityAsync();

        string normalizedDeleteEp = NormalizeEndpoint(endpoint);
        var requiresInternet = IsInternetOnlyEndpoint(endpoint);

        if (!_forceOffline && _connectivity?.IsConnected == true && (requiresInternet || _serverAvailable))
        {
            await SetAuthHeader();

            try
            {
                using var cts = new CancellationTokenSource(QuickTimeout);
                var response = await _httpClient.DeleteAsync(normalizedDeleteEp, cts.Token);

                if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    OnAuthorizationError?.Invoke("La sesión ha expirado. Por favor, vuelva a iniciar sesión.");
                }

                if (response.IsSuccessStatusCode)
                {
                    try
                    {
                        await InvalidateCacheAsync(normalizedDeleteEp);
                        await InvalidateRelatedCachesAsync(normalizedDeleteEp);
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Debug.WriteLine($"DeleteAsync: Error invalidating cache: {ex.Message}");
                    }
                }
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException || ex is OperationCanceledException)
            {
                // As with PUT: a transport failure queues the same DELETE for later sync and
                // reports false.
                _serverAvailable = false;
                OnConnectivityChanged?.Invoke(false);
                await QueueOfflineChangeAsync("DELETE", endpoint, null);
                return false;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"DeleteAsync: Server error: {ex.Message}");
                return false;
            }
        }

        // Offline → borrar localmente lo que tiene manejador local.
        var renglonMatch = Regex.Match(normalizedDeleteEp, @"^api/ventas/facturacion/renglones/(\d+)$", RegexOptions.IgnoreCase);
        if (renglonMatch.Success && long.TryParse(renglonMatch.Groups[1].Value, out long renglonId))
        {
            // A pending line exists only on the device, so there is nothing to queue.
            return await HandleLocalRenglonDeleteAsync(renglonId);
        }

        var estacionamientoMatch = Regex.Match(normalizedDeleteEp, @"^api/estacionamiento/(\d+)$", RegexOptions.IgnoreCase);
        if (estacionamientoMatch.Success && long.TryParse(estacionamientoMatch.Groups[1].Value, out long estacionamientoId))
        {
            var borrado = await HandleLocalEstacionamientoDeleteAsync(estacionamientoId);
            await QueueOfflineChangeAsync("DELETE", endpoint, null);
            return borrado;
        }

        // Encolar para sincronizar cuando vuelva internet; como en PUT, el resultado no lo da
        // por hecho.
        await QueueOfflineChangeAsync("DELETE", endpoint, null);
        return false;
    }

    /// <summary>
    /// Probes the server once ServerCheckInterval has passed since the last check (a network
    /// change resets the time so the probe runs at once). Any HTTP answer counts as reachable;
    /// only a transport failure or the QuickTimeout marks it down. Listeners hear of a change.
    /// </summary>
    private async Task CheckServerAvailabilityAsync()
    {
        if (_forceOffline || _connectivity?.IsConnected != true) return;
        if (DateTime.Now - _lastServerCheck < ServerCheckInterval) return;

        var estabaDisponible = _serverAvailable;
        try
        {
            using var cts = new CancellationTokenSource(QuickTimeout);
            using var response = await _httpClient.GetAsync("", cts.Token);
            _serverAvailable = true;
        }
        catch (Exception)
        {
            _serverAvailable = false;
        }
        // Set once the probe has answered: reads that start meanwhile probe too instead of taking
        // the server for down.
        _lastServerCheck = DateTime.Now;

        if (estabaDisponible != _serverAvailable)
            OnConnectivityChanged?.Invoke(IsOnline);
    }

    /// <summary>
    /// Local read of a GET: the copy of the endpoint's last answer kept in CachedData (filled by
    /// the server reads above and by the sync's lookup download). Null when there is none, it
    /// has expired, or it does not read as T.
    /// </summary>
    private async Task<T?> GetOfflineAsync<T>(string endpoint) where T : class
    {
        try
        {
            string? cached;
            using (await DbLock.AcquireAsync())
            {
                cached = await _localDb.GetCachedDataAsync(endpoint);
            }
            if (string.IsNullOrEmpty(cached))
            {
                // Nothing kept yet for this endpoint: while the server answers, its reply becomes the copy.
                if (_forceOffline || _connectivity?.IsConnected != true || !_serverAvailable) return null;
                await SetAuthHeader();
                using var cts = new CancellationTokenSource(QuickTimeout);
                var response = await _httpClient.GetAsync(endpoint, cts.Token);
                if (!response.IsSuccessStatusCode) return null;
                cached = await response.Content.ReadAsStringAsync(cts.Token);
                await CacheDataAsync(endpoint, cached);
            }
            return JsonSerializer.Deserialize<T>(cached, JsonOptions);
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"GetOfflineAsync: {endpoint}: {ex.Message}");
            return null;
        }
    }

    /// <summary>Keeps a server answer under its endpoint for the offline reads.</summary>
    private async Task CacheDataAsync(string endpoint, string json)
    {
        using (await DbLock.AcquireAsync())
        {
            await _localDb.CacheDataAsync(endpoint, json);
        }
    }

    /// <summary>Drops the cached answer of exactly this endpoint.</summary>
    private async Task InvalidateCacheAsync(string endpoint)
    {
        using (await DbLock.AcquireAsync())
        {
            await RemoveCachedAsync(c => c.Key == endpoint);
        }
    }

    /// <summary>How many times cached answers were dropped; a background refresh that saw this change keeps no answer.</summary>
    private int _invalidaciones;

    /// <summary>
    /// Removes the matching CachedData rows through the context, not with ExecuteDelete: the context
    /// keeps the rows it has read or written tracked, and a tracked row left behind by a bulk delete
    /// makes the next CacheDataAsync of the same key fail (another instance with that key).
    /// </summary>
    private async Task RemoveCachedAsync(System.Linq.Expressions.Expression<Func<CachedData, bool>> match)
    {
        Interlocked.Increment(ref _invalidaciones);
        _localDb.CachedData.RemoveRange(await _localDb.CachedData.Where(match).ToListAsync());
        await _localDb.SaveChangesAsync();
    }

    /// <summary>
    /// Drops every cached GET answer (keys api/...): the lists read the rows a write changes through
    /// other endpoints (a PUT to api/cliprovs/1 changes api/clientes?..., a DELETE of api/ctas-ctes/3
    /// the supplier's api/ordenes-pago/proveedor/5/ctasctes and its saldo-total), so the next read
    /// takes them from the server again. The sync's own marks (sync_ts_...) stay.
    /// </summary>
    private async Task InvalidateRelatedCachesAsync(string endpoint)
    {
        using (await DbLock.AcquireAsync())
        {
            await RemoveCachedAsync(c => c.Key.StartsWith("api/"));
        }
    }

    /// <summary>
    /// Applies a PUT's fields to the local rows it changes, so the device shows the change before
    /// the next sync: the contact data of a cli/prov (api/cliprovs/{id}) and a cli/prov's
    /// retention (api/cliprovs/{id}/retenciones/{idRetencion}). Fields missing from the payload
    /// keep their values; other endpoints change nothing.
    /// </summary>
    private async Task UpdateLocalEntitiesFromPutDataAsync(string endpoint, object? data)
    {
        if (data == null) return;
        var ep = NormalizeEndpoint(endpoint);

        using var doc = JsonDocument.Parse(JsonSerializer.Serialize(data, JsonOptions));
        var root = doc.RootElement;
        if (root.ValueKind != JsonValueKind.Object) return;

        string? Texto(string nombre, string? actual) =>
            root.TryGetProperty(nombre, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : actual;

        var retMatch = Regex.Match(ep, @"api/cliprovs/(\d+)/retenciones/(\d+)", RegexOptions.IgnoreCase);
        if (retMatch.Success && long.TryParse(retMatch.Groups[1].Value, out long cliprovId) && long.TryParse(retMatch.Groups[2].Value, out long retId))
        {
            using (await DbLock.AcquireAsync())
            {
                var ret = await _localDb.CliprovRet.FirstOrDefaultAsync(r => r.Id == retId && r.CliprovId == cliprovId);
                if (ret == null) return;
                if (root.TryGetProperty("porcentaje", out var pEl) && pEl.ValueKind == JsonValueKind.Number)
                    ret.Porcentaje = pEl.GetDecimal();
                ret.SeCobra = Texto("seCobra", ret.SeCobra);
                await _localDb.SaveChangesAsync();
            }
            return;
        }

        var cliMatch = Regex.Match(ep, @"api/cliprovs/(\d+)$", RegexOptions.IgnoreCase);
        if (cliMatch.Success && long.TryParse(cliMatch.Groups[1].Value, out long cliId))
        {
            using (await DbLock.AcquireAsync())
            {
                var cli = await _localDb.CliProv.FirstOrDefaultAsync(c => c.Id == cliId);
                if (cli == null) return;
                cli.Nombre = Texto("nombre", cli.Nombre) ?? cli.Nombre;
                cli.Direccion = Texto("direccion", cli.Direccion);
                cli.Localidad = Texto("localidad", cli.Localidad);
                cli.Telefono = Texto("telefono", cli.Telefono);
                cli.Email = Texto("email", cli.Email);
                await _localDb.SaveChangesAsync();
            }
        }
    }

    /// <summary>
    /// Queues a write for SyncManager.SyncPendingChangesAsync, which replays it against the
    /// server in the order queued.
    /// </summary>
    private async Task QueueOfflineChangeAsync(string method, string endpoint, object? data)
    {
        using (await DbLock.AcquireAsync())
        {
            await _localDb.AddToSyncQueueAsync(new SyncQueueItem
            {
                Method = method,
                Endpoint = endpoint,
                DataJson = data != null ? JsonSerializer.Serialize(data, JsonOptions) : null,
                CreatedAt = DateTime.UtcNow,
            });
        }
    }
}
