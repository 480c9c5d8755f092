using System.Net.Http.Json;
using System.Security.Claims;
using System.Text.Json;
using Microsoft.AspNetCore.Components.Authorization;
using Dalbeto.Shared.Models.Auth;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;
using Dalbeto.Maui.Data;

namespace Dalbeto.Maui.Services
{
    /// <summary>
    /// Authentication state is built from the JWT stored under authToken. Server operations try
    /// online first and fall back to data cached from an earlier online success.
    /// </summary>
    public class MauiAuthenticationService : AuthenticationStateProvider, IAuthService
    {
        private readonly HttpClient _httpClient;
        private readonly IStorageService _storage;
        private readonly IConnectivityService _connectivity;
        private readonly AuthenticationState _anonymous;
        private readonly SyncManager? _syncManager;
        private readonly ElectricSyncService? _electricSync;
        // Cancelled at sign-out: ends the Electric shapes loop started at sign-in.
        private CancellationTokenSource? _electricCts;
        private bool _backgroundSyncStarted;
        private static readonly TimeSpan QuickTimeout = TimeSpan.FromSeconds(5);

        // Cache de credenciales para login offline
        private const string OfflineCredentialsKey = "offline_credentials";
        private const string OfflineEmpresasKey = "offline_empresas";
        private const string OfflineOperadoresKey = "offline_operadores";

        private const string RequireOnlineLoginKey = "require_online_login";
        private const int MaxOfflineDays = 7; // Días sin conexión permitidos

        // Derivación de hash para credenciales cacheadas (PBKDF2 con sal aleatoria por entrada)
        private const string PasswordHashPrefix = "pbkdf2-sha256";
        private const int PasswordHashIterations = 100_000;
        private const int PasswordSaltSize = 16;
        private const int PasswordHashSize = 32;

        public MauiAuthenticationService(HttpClient httpClient, IStorageService storage, IConnectivityService connectivity, SyncManager? syncManager = null, ElectricSyncService? electricSync = null)
        {
            _httpClient = httpClient;
            _storage = storage;
            _connectivity = connectivity;
            _syncManager = syncManager;
            _electricSync = electricSync;
            _anonymous = new AuthenticationState(new ClaimsPrincipal(new ClaimsIdentity()));
        }

        public override async Task<AuthenticationState> GetAuthenticationStateAsync()
        {
            var token = await _storage.GetItemAsStringAsync("authToken");
            if (string.IsNullOrEmpty(token))
            {
                return _anonymous;
            }

            var claims = ParseClaimsFromJwt(token);
            var expClaim = claims.FirstOrDefault(c => c.Type == "exp");

            // Check if token is expired
            if (expClaim != null)
            {
                // exp is in Unix seconds. A token without exp is never treated as expired here.
                var exp = DateTimeOffset.FromUnixTimeSeconds(long.Parse(expClaim.Value));
                if (exp <= DateTimeOffset.UtcNow)
                {
                    if (_connectivity.IsConnected)
                    {
                        // Intentar renovar el token
                        var newToken = await TryRefreshToken(token);
                        if (newToken != null)
                        {
                            claims = ParseClaimsFromJwt(newToken);
                            await StartRestoredBackgroundSyncAsync();
                            return new AuthenticationState(new ClaimsPrincipal(new ClaimsIdentity(claims, "jwt")));
                        }
                    }
                    // Logout removes authToken before it notifies, so the nested
                    // GetAuthenticationStateAsync call returns anonymous instead of coming back
                    // into this branch.
                    await Logout();
                    return _anonymous;
                }
            }

            await StartRestoredBackgroundSyncAsync();
            return new AuthenticationState(new ClaimsPrincipal(new ClaimsIdentity(claims, "jwt")));
        }

        /// <summary>
        /// The app opened again with its session remembered (restart, or a reload of the web view
        /// that builds this service anew) holds the operator in storage without a new sign-in, so
        /// the background sync starts here, once per instance.
        /// </summary>
        private async Task StartRestoredBackgroundSyncAsync()
        {
            if (await _storage.GetItemAsync<UserClaims>("userClaims") != null && !_backgroundSyncStarted)
            {
                StartBackgroundSync();
            }
        }

        public async Task<LoginResponse> Login(string email, string password)
        {
            // Primero intentar login online
            if (_connectivity.IsConnected)
            {
                // Only exceptions reach the offline path. Any HTTP answer, including 5xx, returns
                // from inside this block. A timeout after 10 seconds, or a body that is not JSON
                // (JsonException) on a status other than 401, falls through to the cached credentials.
                try
                {
                    using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));
                    var response = await _httpClient.PostAsJsonAsync("api/auth/login", new { email, password }, cts.Token);
                    var responseBody = await response.Content.ReadAsStringAsync(cts.Token);

                    LoginResponse? result;
                    try
                    {
                        result = JsonSerializer.Deserialize<LoginResponse>(responseBody, new JsonSerializerOptions
                        {
                            PropertyNameCaseInsensitive = true
                        });
                    }
                    catch (JsonException) when (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        result = null;
                    }

                    var loginSucceeded = result?.Success ?? false;

                    // A Success result without a token falls to the status branches below instead
                    // of being stored.
                    if (loginSucceeded && result!.Token != null)
                    {
                        await _storage.SetItemAsStringAsync("authToken", result.Token);

                        // Guardar cache de credenciales para uso offline
                        await SaveOfflineCredentials(email, password, result.Token);

                        // Disparar sync inicial en background
                        if (_syncManager != null)
                        {
                            // Fire-and-forget: login returns without waiting, and exceptions from
                            // the sync are not observed here.
                            _ = _syncManager.FullSyncAsync();
                        }

                        return result;
                    }
                    else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        // Credenciales inválidas — NO intentar offline
                        return result ?? new LoginResponse { Success = false, Error = (responseBody.Length > 0 ? responseBody : null) ?? "Credenciales inválidas" };
                    }
                    else
                    {
                        // El login falló por otra razón — puede ser error del servidor
                        return result ?? new LoginResponse { Success = false, Error = "Error del servidor: " + response.StatusCode };
                    }
                }
                catch (TaskCanceledException)
                {
                    // Timeout - intentar login offline
                }
                catch (HttpRequestException)
                {
                    // Error de red - intentar login offline
                }
                catch (Exception)
                {
                    // Cualquier otro error de red - intentar login offline
                }
            }

            // Login offline: verificar cache
            return await LoginOffline(email, password);
        }

        private async Task<bool> AreCredentialsExpired(string email)
        {
            try
            {
                var cache = await GetOfflineCredentials();
                var key = email.ToLower();
                if (!cache.TryGetValue(key, out var saved))
                    return true;

                var daysOffline = (DateTime.UtcNow - saved.SavedAt).TotalDays;
                return daysOffline > MaxOfflineDays;
            }
            catch
            {
                return true;
            }
        }

        private async Task SaveOfflineCredentials(string email, string password, string token)
        {
            try
            {
                var cache = await GetOfflineCredentials();
                var passwordHash = HashPassword(password);
                // Keyed by the lowercased email, so any casing of the same address replaces one
                // entry, while Email keeps the typed form. SavedAt is UTC and is refreshed on
                // every online login.
                cache[email.ToLower()] = new OfflineCredential
                {
                    Email = email,
                    PasswordHash = passwordHash,
                    Token = token,
                    SavedAt = DateTime.UtcNow
                };
                await _storage.SetItemAsync(OfflineCredentialsKey, cache);
            }
            catch (Exception ex)
            {
                // A failure here only loses the offline copy; the online login has already
                // succeeded and is still returned.
                System.Diagnostics.Debug.WriteLine($"Error guardando credenciales offline: {ex.Message}");
            }
        }

        private async Task<LoginResponse> LoginOffline(string email, string password)
        {
            try
            {
                var cache = await GetOfflineCredentials();
                var key = email.ToLower();

                if (cache.TryGetValue(key, out var saved))
                {
                    if (VerifyPassword(password, saved.PasswordHash))
                    {
                        // The cached token is restored as it is. If it has passed its exp and the
                        // device is still offline, the next GetAuthenticationStateAsync logs out
                        // and returns anonymous.
                        await _storage.SetItemAsStringAsync("authToken", saved.Token);
                        return new LoginResponse { Success = true, Token = saved.Token };
                    }
                }

                // The same message covers an unknown email and a wrong password.
                return new LoginResponse { Success = false, Error = "Sin conexión. No hay credenciales guardadas para este usuario." };
            }
            catch (Exception ex)
            {
                return new LoginResponse { Success = false, Error = "Error en login offline: " + ex.Message };
            }
        }

        private async Task<Dictionary<string, OfflineCredential>> GetOfflineCredentials()
        {
            try
            {
                var cache = await _storage.GetItemAsync<Dictionary<string, OfflineCredential>>(OfflineCredentialsKey);
                // A missing or unreadable cache gives an empty dictionary, so offline login fails
                // instead of throwing.
                return cache ?? new Dictionary<string, OfflineCredential>();
            }
            catch
            {
                return new Dictionary<string, OfflineCredential>();
            }
        }

        private static string HashPassword(string password)
        {
            var salt = System.Security.Cryptography.RandomNumberGenerator.GetBytes(PasswordSaltSize);
            var hash = System.Security.Cryptography.Rfc2898DeriveBytes.Pbkdf2(
                password, salt, PasswordHashIterations, System.Security.Cryptography.HashAlgorithmName.SHA256, PasswordHashSize);
            // The stored form is prefix$iterations$salt$hash. For example: pbkdf2-sha256$100000$
            // followed by 24 Base64 characters for the 16-byte salt, then 44 for the 32-byte hash.
            // Base64 never contains '$', so VerifyPassword's split gives exactly four parts.
            return $"{PasswordHashPrefix}${PasswordHashIterations}${Convert.ToBase64String(salt)}${Convert.ToBase64String(hash)}";
        }

        private static bool VerifyPassword(string password, string storedHash)
        {
            if (string.IsNullOrEmpty(storedHash))
                return false;

            // Any value not in the four-part prefixed form is compared with the older SHA-256 form
            // below. FixedTimeEquals returns false when the lengths differ.
            var parts = storedHash.Split('$');
            if (parts.Length == 4 && parts[0] == PasswordHashPrefix)
            {
                // Iterations are read from the stored string, not from the constant, so changing
                // PasswordHashIterations keeps earlier entries verifiable.
                if (!int.TryParse(parts[1], out var iterations) || iterations <= 0)
                    return false;

                byte[] salt;
                byte[] expected;
                try
                {
                    salt = Convert.FromBase64String(parts[2]);
                    expected = Convert.FromBase64String(parts[3]);
                }
                catch (FormatException)
                {
                    return false;
                }
                if (expected.Length == 0)
                    return false;

                // Derives as many bytes as were stored, so entries written with a different
                // PasswordHashSize still compare.
                var actual = System.Security.Cryptography.Rfc2898DeriveBytes.Pbkdf2(
                    password, salt, iterations, System.Security.Cryptography.HashAlgorithmName.SHA256, expected.Length);
                return System.Security.Cryptography.CryptographicOperations.FixedTimeEquals(actual, expected);
            }

            // Formato anterior (entradas cacheadas antes de PBKDF2)
            return System.Security.Cryptography.CryptographicOperations.FixedTimeEquals(
                System.Text.Encoding.UTF8.GetBytes(LegacyHashPassword(password)),
                System.Text.Encoding.UTF8.GetBytes(storedHash));
        }

        private static string LegacyHashPassword(string password)
        {
            using var sha256 = System.Security.Cryptography.SHA256.Create();
            var bytes = System.Text.Encoding.UTF8.GetBytes(password + "dalbeto_salt_2024");
            var hash = sha256.ComputeHash(bytes);
            return Convert.ToBase64String(hash);
        }

        public async Task<SelectEmpresaResponse> SelectEmpresa(long empresaId)
        {
            // Tic-empresa-offline: si no hay conexión, usar token cacheado y operar offline
            if (_connectivity.IsConnected)
            {
                try
                {
                    using var cts = new CancellationTokenSource(QuickTimeout);
                    var token = await _storage.GetItemAsStringAsync("authToken");
                    // DefaultRequestHeaders is shared by every request on this HttpClient. This
                    // bearer token is therefore also sent by later calls that do not set one, such
                    // as Login and TryRefreshToken.
                    _httpClient.DefaultRequestHeaders.Authorization =
                        new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

                    var response = await _httpClient.PostAsync($"api/auth/select-empresa/{empresaId}", null, cts.Token);
                    var responseBody = await response.Content.ReadAsStringAsync(cts.Token);

                    var result = JsonSerializer.Deserialize<SelectEmpresaResponse>(responseBody, new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true
                    });

                    if ((result?.Success ?? false) && !string.IsNullOrEmpty(result.Token))
                    {
                        // Guardar token nuevo y persistir en cache por empresa para acceso offline futuro
                        await _storage.SetItemAsStringAsync("authToken", result.Token);
                        // Written with SetItemAsync and read back with GetItemAsync<string> in
                        // SelectEmpresaOffline; the two must stay paired. authToken uses the
                        // raw-string methods instead.
                        await _storage.SetItemAsync($"offline_empresa_{empresaId}_token", result.Token);
                        await _storage.SetItemAsync("last_empresa_id", empresaId);
                        // Disparar sync de la nueva empresa
                        if (_syncManager != null)
                        {
                            _ = _syncManager.FullSyncAsync();
                        }
                    }

                    // A non-success answer from the server is returned as it is and does not fall
                    // back to the cached empresa token.
                    return result ?? new SelectEmpresaResponse { Success = false, Error = "Error de conexion" };
                }
                catch (TaskCanceledException)
                {
                    // Timeout - server unreachable, fall through to offline
                }
                catch (OperationCanceledException)
                {
                    // Explicit cancellation - fall through to offline
                }
                catch (HttpRequestException)
                {
                    // Network error - fall through to offline
                }
                catch (Exception)
                {
                    // Any other error - fall through to offline
                }
            }

            // Fallback offline: usar token cacheado de esta empresa
            return await SelectEmpresaOffline(empresaId);
        }

        private async Task<SelectEmpresaResponse> SelectEmpresaOffline(long empresaId)
        {
            try
            {
                // Present only if this empresa was selected online on this device before.
                var cachedToken = await _storage.GetItemAsync<string>($"offline_empresa_{empresaId}_token");
                if (!string.IsNullOrEmpty(cachedToken))
                {
                    await _storage.SetItemAsStringAsync("authToken", cachedToken);
                    return new SelectEmpresaResponse { Success = true, Token = cachedToken };
                }
                return new SelectEmpresaResponse { Success = false, Error = "Sin conexión. Esta empresa no tiene datos guardados offline." };
            }
            catch (Exception ex)
            {
                return new SelectEmpresaResponse { Success = false, Error = "Error: " + ex.Message };
            }
        }

        public async Task<SelectOperadorResponse> ValidateOperador(string clave)
        {
            // Tic-operador-offline: estrategia online-first con fallback a cache
            if (_connectivity.IsConnected)
            {
                try
                {
                    using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(15));
                    var token = await _storage.GetItemAsStringAsync("authToken");
                    _httpClient.DefaultRequestHeaders.Authorization =
                        new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

                    var json = JsonSerializer.Serialize(new { clave });
                    var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");

                    var response = await _httpClient.PostAsync("api/auth/validate-operador", content, cts.Token);
                    var responseBody = await response.Content.ReadAsStringAsync(cts.Token);

                    var result = JsonSerializer.Deserialize<SelectOperadorResponse>(responseBody, new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true
                    });

                    if ((result?.Success ?? false) && !string.IsNullOrEmpty(result.Token))
                    {
                        // Guardar token y claims en memoria + storage
                        await _storage.SetItemAsStringAsync("authToken", result.Token);

                        // Persistir claims y cultura
                        if (result.Claims != null)
                        {
                            await _storage.SetItemAsync("userClaims", result.Claims);
                            // SetItemAsStringAsync escribe el string crudo SIN comillas JSON
                            var culturaOperador = result.Claims.Cultura ?? "es-AR";
                            // Stored as a raw string without JSON quotes. ApplyCulture trims
                            // quotes as well, so either form works when it is read back.
                            await _storage.SetItemAsStringAsync("cultura", culturaOperador);
                            ApplyCulture(culturaOperador);

                            // Guardar cache offline del operador para acceso sin red futuro
                            await SaveOfflineOperador(clave, result);
                        }
                        // Before the state is read again below, so that it does not start them a second time.
                        StartBackgroundSync();

                        // Invalidar AuthenticationState para que los componentes con
                        // <AuthorizeView> se re-evalúen y capturen las claims del operador recién
                        // seleccionado. Sin esto, los botones CRUD siguen ocultos porque el
                        // ClaimsPrincipal original (capturado al inicio de la sesión) no tiene
                        // los roles del operador.
                        NotifyAuthenticationStateChanged(GetAuthenticationStateAsync());

                        // Disparar sync del operador en background
                        if (_syncManager != null)
                        {
                            _ = _syncManager.FullSyncAsync();
                        }
                    }

                    return result ?? new SelectOperadorResponse { Success = false, Error = "Error de conexion" };
                }
                catch (HttpRequestException)
                {
                    // Server unreachable — fall through to offline
                }
                catch (OperationCanceledException)
                {
                    // TaskCanceledException derives from OperationCanceledException, so a timeout
                    // lands here and returns an error without trying the cache. Unlike the other
                    // methods, only HttpRequestException falls back to offline validation.
                    return new SelectOperadorResponse { Success = false, Error = "El servidor no respondió. Intente nuevamente." };
                }
                catch (Exception ex)
                {
                    // Other exceptions, including a body that is not JSON, also return an error
                    // without the offline check.
                    return new SelectOperadorResponse { Success = false, Error = "Error de conexión: " + ex.Message };
                }
            }

            // Sin conexión o servidor inaccesible: validar contra cache local
            return await ValidateOperadorOffline(clave);
        }

        private async Task SaveOfflineOperador(string clave, SelectOperadorResponse result)
        {
            try
            {
                var cache = await _storage.GetItemAsync<Dictionary<string, OfflineOperador>>(OfflineOperadoresKey) ?? new Dictionary<string, OfflineOperador>();
                // Salts are random, so the same clave never produces the same ClaveHash twice and
                // cannot be found by key. Every entry is checked instead, and matches are removed
                // so that one clave keeps one entry. Each check runs the full PBKDF2 iteration
                // count, so the cost grows with the size of the cache.
                foreach (var existingKey in cache.Where(e => VerifyPassword(clave, e.Value.ClaveHash)).Select(e => e.Key).ToList())
                {
                    cache.Remove(existingKey);
                }
                var hash = HashPassword(clave);
                cache[hash] = new OfflineOperador
                {
                    ClaveHash = hash,
                    Token = result.Token ?? "",
                    Claims = result.Claims,
                    SavedAt = DateTime.UtcNow
                };
                await _storage.SetItemAsync(OfflineOperadoresKey, cache);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"Error guardando operador offline: {ex.Message}");
            }
        }

        private async Task<SelectOperadorResponse> ValidateOperadorOffline(string clave)
        {
            try
            {
                var cache = await _storage.GetItemAsync<Dictionary<string, OfflineOperador>>(OfflineOperadoresKey) ?? new Dictionary<string, OfflineOperador>();
                // The first entry whose hash verifies wins; removal on save keeps at most one per
                // clave.
                var saved = cache.Values.FirstOrDefault(o => VerifyPassword(clave, o.ClaveHash));

                if (saved != null)
                {
                    // Must be written before the notification below, which reads authToken back
                    // from storage to build the new principal.
                    await _storage.SetItemAsStringAsync("authToken", saved.Token);
                    if (saved.Claims != null)
                    {
                        await _storage.SetItemAsync("userClaims", saved.Claims);
                        var culturaOperador = saved.Claims.Cultura ?? "es-AR";
                        await _storage.SetItemAsStringAsync("cultura", culturaOperador);
                        ApplyCulture(culturaOperador);
                    }
                    // Invalidar AuthenticationState incluso en modo offline para que los
                    // componentes con <AuthorizeView> re-evalúen y muestren los botones CRUD.
                    StartBackgroundSync();
                    NotifyAuthenticationStateChanged(GetAuthenticationStateAsync());
                    return new SelectOperadorResponse { Success = true, Token = saved.Token, Claims = saved.Claims };
                }

                return new SelectOperadorResponse { Success = false, Error = "Clave incorrecta o no hay datos offline para este operador." };
            }
            catch (Exception ex)
            {
                return new SelectOperadorResponse { Success = false, Error = "Error: " + ex.Message };
            }
        }

        /// <summary>
        /// While an operator is signed in, queued changes go up and fresh data comes down on the
        /// auto-sync timer (also once the server is back after working offline), and the Electric
        /// shapes keep the local tables; Logout stops both.
        /// </summary>
        private void StartBackgroundSync()
        {
            _backgroundSyncStarted = true;
            _syncManager?.StartAutoSync();
            _electricCts?.Cancel();
            _electricCts = new CancellationTokenSource();
            _ = _electricSync?.StartContinuousSyncAsync(_electricCts.Token);
        }

        public async Task Logout()
        {
            _syncManager?.StopAutoSync();
            _electricCts?.Cancel();
            // Notificar al servidor que cerramos la sesión (libera el slot)
            await DeleteServerSessionAsync();

            // DeleteServerSessionAsync must run first because it reads authToken and sessionId
            // from storage; removing them earlier skips the server call. Offline credentials,
            // cached operadores and per-empresa tokens are kept, so offline login still works
            // after logout.
            await _storage.RemoveItemAsync("authToken");
            await _storage.RemoveItemAsync("refreshToken");
            await _storage.RemoveItemAsync("userClaims");
            await _storage.RemoveItemAsync("sessionId");
            // Marcar que se requiere login online para refrescar empresas/operadores
            await _storage.SetItemAsync(RequireOnlineLoginKey, true);
            NotifyAuthenticationStateChanged(GetAuthenticationStateAsync());
        }

        public async Task CambiarUsuario()
        {
            // Liberar sesión del lado del servidor antes de vaciar el storage local.
            // Esto evita que las sesiones queden "ocupadas" hasta el expiration cleanup,
            // lo que generaba 503 falsos al cambiar de empresa cuando todavía había slots libres.
            await DeleteServerSessionAsync();
            // The same removals as Logout, but RequireOnlineLoginKey is not set.
            await _storage.RemoveItemAsync("authToken");
            await _storage.RemoveItemAsync("refreshToken");
            await _storage.RemoveItemAsync("userClaims");
            await _storage.RemoveItemAsync("sessionId");
            NotifyAuthenticationStateChanged(GetAuthenticationStateAsync());
        }

        private async Task DeleteServerSessionAsync()
        {
            try
            {
                var token = await _storage.GetItemAsStringAsync("authToken");
                var sessionId = await _storage.GetItemAsStringAsync("sessionId");

                // Skipped silently when offline or when either value is missing; local cleanup
                // continues regardless.
                if (!string.IsNullOrEmpty(token) && !string.IsNullOrEmpty(sessionId) && _connectivity.IsConnected)
                {
                    _httpClient.DefaultRequestHeaders.Authorization =
                        new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
                    // POST con body { SessionId } — POST y no DELETE para compatibilidad con
                    // proxies corporativos que bloquean DELETE.
                    using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));
                    await _httpClient.PostAsJsonAsync("api/auth/logout", new { SessionId = sessionId }, cts.Token);
                }
            }
            catch (Exception)
            {
                // Offline o error: silencioso, el logout local debe proceder igual.
            }
        }

        public async Task<bool> IsSessionLimitReached()
        {
            // Sin conexión no podemos consultar — asumir que hay slot disponible y permitir login.
            if (!_connectivity.IsConnected)
            {
                return false;
            }

            // Every failure path returns false, so login is blocked only when a full list was
            // received and it lacks this session.
            try
            {
                var token = await _storage.GetItemAsStringAsync("authToken");
                if (string.IsNullOrEmpty(token))
                {
                    return false;
                }

                _httpClient.DefaultRequestHeaders.Authorization =
                    new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(15));
                var response = await _httpClient.GetAsync("api/sesiones", cts.Token);
                var responseBody = await response.Content.ReadAsStringAsync(cts.Token);

                if (!response.IsSuccessStatusCode)
                {
                    // Server rechazó (token inválido, etc.) — no bloqueamos, dejamos que
                    // el flujo normal de login maneje el caso.
                    return false;
                }

                var sesionesInfo = JsonSerializer.Deserialize<SesionesInfoDto>(responseBody, new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                });

                if (sesionesInfo == null)
                {
                    return false;
                }

                // Si todavía hay slots libres, no hay nada que preguntar.
                if (sesionesInfo.CantidadActivas < sesionesInfo.MaxSesiones)
                {
                    return false;
                }

                // Limit alcanzado: verificar si MI sesión actual contribuye a ese limit.
                // Caso típico de falso positivo: el cambio de empresa llega antes de que el
                // server procese el logout de la sesión previa, y al mismo tiempo ya crea
                // la sesión de la empresa nueva. El count incluye a la vieja que pronto se libera.
                var userClaims = await _storage.GetItemAsync<UserClaims>("userClaims");
                var mySessionId = userClaims?.SessionId;
                // Example: with MaxSesiones 3 and CantidadActivas 3, this returns false when this
                // device's SessionId from stored userClaims is in Sesiones, and true otherwise.
                if (!string.IsNullOrEmpty(mySessionId) && sesionesInfo.Sesiones.Any(s => s.IdSesion == mySessionId))
                {
                    return false; // Mi sesión actual cuenta en el set — no bloquear.
                }

                return true;
            }
            catch (Exception)
            {
                // Error de red/timeout: no bloqueamos por esta vía, dejamos pasar el login
                // normal (que a su vez impondrá lo mismo si el server responde).
                return false;
            }
        }

        public async Task<UserClaims?> GetCurrentUserClaims()
        {
            return await _storage.GetItemAsync<UserClaims>("userClaims");
        }

        public async Task<List<EmpresaDto>> GetEmpresas()
        {
            if (_connectivity.IsConnected)
            {
                try
                {
                    using var cts = new CancellationTokenSource(QuickTimeout);
                    var token = await _storage.GetItemAsStringAsync("authToken");
                    _httpClient.DefaultRequestHeaders.Authorization =
                        new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

                    var response = await _httpClient.GetAsync("api/auth/empresas", cts.Token);

                    // A non-success status also falls through to the cache below, without an
                    // exception.
                    if (response.IsSuccessStatusCode)
                    {
                        // The fresh list replaces the offline copy; a body of JSON null stores an
                        // empty list.
                        var responseBody = await response.Content.ReadAsStringAsync(cts.Token);
                        var empresas = JsonSerializer.Deserialize<List<EmpresaDto>>(responseBody, new JsonSerializerOptions
                        {
                            PropertyNameCaseInsensitive = true
                        }) ?? new List<EmpresaDto>();

                        // Cache offline
                        await _storage.SetItemAsync(OfflineEmpresasKey, empresas);

                        return empresas;
                    }
                }
                catch (TaskCanceledException)
                {
                    // Timeout - server unreachable, fall through to offline
                }
                catch (OperationCanceledException)
                {
                    // Explicit cancellation - fall through to offline
                }
                catch (HttpRequestException)
                {
                    // Network error - fall through to offline
                }
                catch (Exception)
                {
                    // Any other error - fall through to offline
                }
            }

            // Fallback offline: usar cache
            try
            {
                var cache = await _storage.GetItemAsync<List<EmpresaDto>>(OfflineEmpresasKey);
                // Empty list when offline and nothing was ever cached.
                return cache ?? new List<EmpresaDto>();
            }
            catch
            {
                return new List<EmpresaDto>();
            }
        }

        public async Task<bool> DeleteEmpresa(long empresaId)
        {
            if (!_connectivity.IsConnected)
            {
                // Offline: no se puede eliminar en el servidor
                return false;
            }

            try
            {
                using var cts = new CancellationTokenSource(QuickTimeout);
                var token = await _storage.GetItemAsStringAsync("authToken");
                _httpClient.DefaultRequestHeaders.Authorization =
                    new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

                var response = await _httpClient.DeleteAsync($"api/auth/empresas/{empresaId}", cts.Token);
                // false covers offline, a non-success status and any exception alike.
                return response.IsSuccessStatusCode;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private async Task<string?> TryRefreshToken(string currentToken)
        {
            try
            {
                using var cts = new CancellationTokenSource(QuickTimeout);
                var response = await _httpClient.PostAsJsonAsync("api/auth/refresh", new { token = currentToken, refreshToken = "" }, cts.Token);
                var responseBody = await response.Content.ReadAsStringAsync(cts.Token);

                var result = JsonSerializer.Deserialize<LoginResponse>(responseBody, new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                });

                if ((result?.Success ?? false) && !string.IsNullOrEmpty(result.Token))
                {
                    // Stored here as well, so GetAuthenticationStateAsync only needs the returned
                    // value to rebuild the claims.
                    await _storage.SetItemAsStringAsync("authToken", result.Token);
                    if (!string.IsNullOrEmpty(result.RefreshToken))
                    {
                        await _storage.SetItemAsStringAsync("refreshToken", result.RefreshToken);
                    }
                    return result.Token;
                }
            }
            catch (Exception)
            {
                // Offline o error de red - no se puede renovar
            }
            // null for any failure; the caller then logs out and returns anonymous.
            return null;
        }

        private IEnumerable<Claim> ParseClaimsFromJwt(string jwt)
        {
            var claims = new List<Claim>();
            // Claims come from the second dot-separated segment. A token with no '.' throws
            // IndexOutOfRangeException to the caller.
            var payload = jwt.Split('.')[1];

            var jsonBytes = ParseBase64WithoutPadding(payload);
            var keyValuePairs = JsonSerializer.Deserialize<Dictionary<string, object>>(jsonBytes);

            if (keyValuePairs != null)
            {
                foreach (var kvp in keyValuePairs)
                {
                    if (kvp.Value is JsonElement element)
                    {
                        // Each array element becomes its own claim of the same type. For example,
                        // "role":["a","b"] yields two role claims.
                        if (element.ValueKind == JsonValueKind.Array)
                        {
                            foreach (var item in element.EnumerateArray())
                            {
                                claims.Add(new Claim(kvp.Key, item.GetString() ?? ""));
                            }
                        }
                        else
                        {
                            // GetRawText keeps the JSON quotes on strings, which are trimmed here.
                            // Numbers stay as text, e.g. 12345 becomes "12345", which long.Parse
                            // reads for exp. Objects keep their raw JSON.
                            claims.Add(new Claim(kvp.Key, element.GetRawText().Trim('"')));
                        }
                    }
                    else
                    {
                        claims.Add(new Claim(kvp.Key, kvp.Value?.ToString() ?? ""));
                    }
                }
            }

            return claims;
        }

        private byte[] ParseBase64WithoutPadding(string base64)
        {
            // Restores the stripped padding. A length of 10 gives 10 % 4 = 2, so "==" is appended.
            // A remainder of 1 is left as it is, and FromBase64String throws FormatException.
            switch (base64.Length % 4)
            {
                case 2: base64 += "=="; break;
                case 3: base64 += "="; break;
            }
            return Convert.FromBase64String(base64.Replace('-', '+').Replace('_', '/'));
        }

        /// <summary>
        /// Aplica la cultura regional seleccionada por el usuario a todos los threads del app.
        /// Esto cambia automáticamente el símbolo de moneda en .ToString("C2") y todo formateo
        /// numérico dependiente de cultura. Acepta tanto el formato JSON-escapado ('"es-AR"')
        /// como el string plano ('es-AR') que se guarda con SetItemAsStringAsync.
        /// </summary>
        public static void ApplyCulture(string cultureName)
        {
            try
            {
                // Limpiar comillas escapadas en caso de que la cultura venga con quotes JSON-stored
                cultureName = cultureName?.Trim().Trim('"') ?? "es-AR";
                // new CultureInfo returns a writable instance, which is why CurrencySymbol can be
                // set below. An unknown name throws CultureNotFoundException and lands in the
                // es-AR fallback.
                var culture = new System.Globalization.CultureInfo(cultureName);

                // Símbolo de moneda según la cultura seleccionada.
                var simboloMoneda = cultureName switch
                {
                    "es-AR" => "$",     // Argentina: Peso
                    "es-MX" => "$",     // México: Peso
                    "es-CO" => "$",     // Colombia: Peso
                    "es-CL" => "$",     // Chile: Peso
                    "es-UY" => "$",     // Uruguay: Peso
                    "en-US" => "$",     // USA: Dólar
                    "es-ES" => "€",     // España: Euro
                    "pt-BR" => "R$",    // Brasil: Real
                    "es-PE" => "S/",    // Perú: Sol
                    "en-GB" => "£",     // UK: Pound
                    _ => "$"
                };
                // The match is exact and case-sensitive on the trimmed name. Names not listed, or
                // listed in a different case, get "$".
                culture.NumberFormat.CurrencySymbol = simboloMoneda;

                // These are process-wide defaults, so the culture of the last operador validated
                // applies to all later formatting on threads without their own culture.
                System.Globalization.CultureInfo.DefaultThreadCurrentCulture = culture;
                System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = culture;
            }
            catch
            {
                // Si la cultura no es válida, cae a es-AR con símbolo $
                var fallback = new System.Globalization.CultureInfo("es-AR");
                fallback.NumberFormat.CurrencySymbol = "$";
                System.Globalization.CultureInfo.DefaultThreadCurrentCulture = fallback;
                System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = fallback;
            }
        }

        // ========== Cache Offline: tipos ==========

        /// <summary>
        /// Credenciales cacheadas para login offline.
        /// </summary>
        private class OfflineCredential
        {
            public string Email { get; set; } = "";
            public string PasswordHash { get; set; } = "";
            public string Token { get; set; } = "";
            public DateTime SavedAt { get; set; }
        }

        /// <summary>
        /// Operador cacheado para acceso offline.
        /// </summary>
        private class OfflineOperador
        {
            public string ClaveHash { get; set; } = "";
            public string Token { get; set; } = "";
            public UserClaims? Claims { get; set; }
            public DateTime SavedAt { get; set; }
        }
    }
}
