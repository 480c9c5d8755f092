/*
 * Pulls rows for three tables from an ElectricSQL HTTP shape endpoint into the local database and
 * reports progress through events. FullSyncAsync calls the generic SyncShapeAsync once per table,
 * passing a mapper from JSON to a local entity and an upsert callback. SyncShapeAsync keeps a
 * per-table offset and shape id in storage so each call resumes where the last one ended. It
 * applies the rows while holding the process-wide DbLock. StartContinuousSyncAsync repeats the
 * full sync on a 30-second timer.
 */
using System.Net.Http;
using System.Text.Json;
using Dalbeto.UI.Services;

namespace Dalbeto.Maui.Data;

public class ElectricSyncService
{
    private readonly HttpClient _httpClient;
    private readonly LocalDbContext _localDb;
    private readonly IStorageService _storage;
    private readonly IConnectivityService _connectivity;
    /// <summary>
    /// Read from AppSettings on every access, so a changed URL takes effect on the next sync
    /// without rebuilding the service.
    /// </summary>
    private string ElectricUrl => AppSettings.ElectricUrl;
    
    public event Action<string>? OnSyncStatusChanged;
    /// <summary>
    /// Receives the table name and the number of insert or update messages applied, not the number
    /// of messages received.
    /// </summary>
    public event Action<string, int>? OnSyncProgress;
    /// <summary>
    /// Set only by FullSyncAsync, so a direct call to SyncShapeAsync does not show as syncing.
    /// </summary>
    public bool IsSyncing { get; private set; }

    public ElectricSyncService(
        HttpClient httpClient, 
        LocalDbContext localDb, 
        IStorageService storage,
        IConnectivityService connectivity)
    {
        _httpClient = httpClient;
        _localDb = localDb;
        _storage = storage;
        _connectivity = connectivity;
    }

    /// <summary>
    /// Returns without error when offline, when no URL is set, on a non-success status or when the
    /// body deserializes to null. Any exception from the request, mapper or save callback reaches
    /// the caller.
    /// </summary>
    public async Task SyncShapeAsync<T>(
        string tableName, 
        Func<JsonElement, T> mapper, 
        Func<T, Task> saveAction) where T : class
    {
        if (!_connectivity.IsConnected || string.IsNullOrEmpty(ElectricUrl))
            return;

        try
        {
            // Offset and shape id are stored per table, so for example "articulos" and "cli_prov"
            // each resume independently. Before anything is stored, the offset sent is -1.
            var offset = await _storage.GetItemAsStringAsync($"electric_offset_{tableName}") ?? "-1";
            var shapeId = await _storage.GetItemAsStringAsync($"electric_shape_{tableName}");

            var url = $"{ElectricUrl}/v1/shape/{tableName}?offset={offset}";
            if (!string.IsNullOrEmpty(shapeId))
                url += $"&shape_id={shapeId}";

            // The token is reread from storage before every request, so a token stored after login
            // is used on the next call.
            await SetAuthHeader();
            var response = await _httpClient.GetAsync(url);

            if (!response.IsSuccessStatusCode)
                return;

            var json = await response.Content.ReadAsStringAsync();
            // JsonOptions makes the lowercase "headers", "value" and "operation" keys bind to
            // these PascalCase properties.
            var messages = JsonSerializer.Deserialize<List<ElectricMessage>>(json, JsonOptions);

            if (messages == null)
                return;

            var count = 0;
            // The local tables are written under the lock every writer of the context takes.
            using var dbLock = await DbLock.AcquireAsync();
            foreach (var msg in messages)
            {
                // Only insert and update messages with a value reach the mapper. Every other
                // operation, and any message without headers, is skipped.
                if (msg.Headers?.Operation == "insert" || msg.Headers?.Operation == "update")
                {
                    if (msg.Value != null)
                    {
                        var item = mapper(msg.Value.Value);
                        await saveAction(item);
                        count++;
                    }
                }
            }

            // The new offset and shape id are stored only after every message has been saved. If a
            // save throws, the old offset stays, and the next sync fetches the same range again.
            if (response.Headers.TryGetValues("electric-offset", out var newOffset))
                await _storage.SetItemAsStringAsync($"electric_offset_{tableName}", newOffset.First());

            if (response.Headers.TryGetValues("electric-shape-id", out var newShapeId))
                await _storage.SetItemAsStringAsync($"electric_shape_{tableName}", newShapeId.First());

            OnSyncProgress?.Invoke(tableName, count);
        }
        catch (Exception)
        {
            throw;
        }
    }

    public async Task FullSyncAsync()
    {
        if (IsSyncing || !_connectivity.IsConnected)
            return;

        if (string.IsNullOrEmpty(ElectricUrl))
            return;

        // Set after the guards and cleared in finally, so a call made while a sync is running
        // returns at once, and an exception does not leave the flag stuck.
        IsSyncing = true;
        try
        {
            OnSyncStatusChanged?.Invoke("Sincronizando con ElectricSQL...");

            // Tables are synced in sequence, and an exception in one skips the later ones. Missing
            // string fields become "", missing numbers become 0, and missing flags become false.
            // The id is required, because GetProperty throws when it is absent.
            await SyncShapeAsync("articulos",
                json => new LocalArticulo
                {
                    Id = json.GetProperty("id").GetInt64(),
                    Codigo = json.TryGetProperty("codigo", out var c) ? c.GetString() ?? "" : "",
                    Descripcion = json.TryGetProperty("descripcion", out var d) ? d.GetString() ?? "" : "",
                    Precio = json.TryGetProperty("precio", out var p) ? p.GetDecimal() : 0,
                    Stock = json.TryGetProperty("stock", out var s) ? s.GetDecimal() : 0,
                    Activo = json.TryGetProperty("activo", out var a) && a.GetBoolean(),
                    LastSyncAt = DateTime.UtcNow,
                },
                async articulo =>
                {
                    // Upsert by primary key: an existing row is overwritten field by field, and
                    // any other row is added. LastSyncAt is reset to the current UTC time in both
                    // cases.
                    var existing = await _localDb.Articulos.FindAsync(articulo.Id);
                    if (existing != null)
                    {
                        existing.Codigo = articulo.Codigo;
                        existing.Descripcion = articulo.Descripcion;
                        existing.Precio = articulo.Precio;
                        existing.Stock = articulo.Stock;
                        existing.Activo = articulo.Activo;
                        existing.LastSyncAt = DateTime.UtcNow;
                    }
                    else
                    {
                        await _localDb.Articulos.AddAsync(articulo);
                    }
                    // Changes are saved once per message, so the rows applied before a failure
                    // stay saved even though the offset is not advanced.
                    await _localDb.SaveChangesAsync();
                });

            await SyncShapeAsync("cli_prov",
                json => new LocalCliProv
                {
                    Id = json.GetProperty("id").GetInt64(),
                    Codigo = json.TryGetProperty("codigo", out var c) ? c.GetString() ?? "" : "",
                    Nombre = json.TryGetProperty("nombre", out var n) ? n.GetString() ?? "" : "",
                    NroDocumento = json.TryGetProperty("nro_documento", out var doc) ? doc.GetString() : null,
                    Telefono = json.TryGetProperty("telefono", out var tel) ? tel.GetString() : null,
                    Email = json.TryGetProperty("email", out var email) ? email.GetString() : null,
                    Direccion = json.TryGetProperty("direccion", out var dir) ? dir.GetString() : null,
                    EsCliente = json.TryGetProperty("es_cliente", out var esC) && esC.GetBoolean(),
                    EsProveedor = json.TryGetProperty("es_proveedor", out var esP) && esP.GetBoolean(),
                    LastSyncAt = DateTime.UtcNow,
                },
                async cliprov =>
                {
                    var existing = await _localDb.CliProv.FindAsync(cliprov.Id);
                    if (existing != null)
                    {
                        existing.Codigo = cliprov.Codigo;
                        existing.Nombre = cliprov.Nombre;
                        existing.NroDocumento = cliprov.NroDocumento;
                        existing.Telefono = cliprov.Telefono;
                        existing.Email = cliprov.Email;
                        existing.Direccion = cliprov.Direccion;
                        existing.EsCliente = cliprov.EsCliente;
                        existing.EsProveedor = cliprov.EsProveedor;
                        existing.LastSyncAt = DateTime.UtcNow;
                    }
                    else
                    {
                        await _localDb.CliProv.AddAsync(cliprov);
                    }
                    await _localDb.SaveChangesAsync();
                });

            await SyncShapeAsync("grupos_articulos",
                json => new LocalGrupoArticulo
                {
                    Id = json.GetProperty("id").GetInt64(),
                    Descripcion = json.TryGetProperty("descripcion", out var d) ? d.GetString() ?? "" : "",
                    PadreId = json.TryGetProperty("padre_id", out var p) && p.ValueKind != JsonValueKind.Null 
                        ? (long?)p.GetInt64() : null,
                    LastSyncAt = DateTime.UtcNow,
                },
                async grupo =>
                {
                    var existing = await _localDb.GruposArticulos.FindAsync(grupo.Id);
                    if (existing != null)
                    {
                        existing.Descripcion = grupo.Descripcion;
                        existing.PadreId = grupo.PadreId;
                        existing.LastSyncAt = DateTime.UtcNow;
                    }
                    else
                    {
                        await _localDb.GruposArticulos.AddAsync(grupo);
                    }
                    await _localDb.SaveChangesAsync();
                });

            OnSyncStatusChanged?.Invoke("Sincronización completa");
        }
        catch (Exception ex)
        {
            // Every failure, including one from SyncShapeAsync, ends here as a status message and
            // is not thrown to the caller.
            OnSyncStatusChanged?.Invoke($"Error: {ex.Message}");
        }
        finally
        {
            IsSyncing = false;
        }
    }

    /// <summary>
    /// The loop ends when cancellation is requested. A cancel during the delay ends it through the
    /// TaskCanceledException that Task.Delay throws.
    /// </summary>
    public async Task StartContinuousSyncAsync(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            if (_connectivity.IsConnected)
                await FullSyncAsync();
            
            // The wait starts after each pass, so a pass that takes 5 seconds gives about 35
            // seconds between starts.
            await Task.Delay(TimeSpan.FromSeconds(30), cancellationToken);
        }
    }

    /// <summary>
    /// Sets the header on the shared client's defaults, which then apply to every later request
    /// made with that client. With no stored token, the existing header is left as it is.
    /// </summary>
    private async Task SetAuthHeader()
    {
        var token = await _storage.GetItemAsStringAsync("authToken");
        if (!string.IsNullOrEmpty(token))
        {
            _httpClient.DefaultRequestHeaders.Authorization = 
                new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
        }
    }

    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        PropertyNameCaseInsensitive = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };

    private class ElectricMessage
    {
        public ElectricHeaders? Headers { get; set; }
        public JsonElement? Value { get; set; }
    }

    private class ElectricHeaders
    {
        public string? Operation { get; set; }
    }

    private class ElectricValue
    {
        public JsonElement Value { get; set; }
    }
}

// ============================================================
// Database Lock
// ============================================================
public static class DbLock
{
    /// <summary>
    /// One permit, shared by every caller in the process.
    /// </summary>
    private static readonly SemaphoreSlim _semaphore = new(1, 1);

    /// <summary>
    /// The caller must dispose the returned object, usually with using, or the single permit is
    /// never returned and every later acquirer waits.
    /// </summary>
    public static async Task<IDisposable> AcquireAsync()
    {
        await _semaphore.WaitAsync();
        return new SemaphoreReleaser(_semaphore);
    }

    /// <summary>
    /// Blocking counterpart of AcquireAsync for synchronous code. It holds the same permit.
    /// </summary>
    public static IDisposable Acquire()
    {
        _semaphore.Wait();
        return new SemaphoreReleaser(_semaphore);
    }

    private class SemaphoreReleaser : IDisposable
    {
        private readonly SemaphoreSlim _sem;
        private bool _disposed;

        public SemaphoreReleaser(SemaphoreSlim sem)
        {
            _sem = sem;
        }

        public void Dispose()
        {
            // The flag makes a second Dispose do nothing. Without it, an extra Release would
            // exceed the semaphore's maximum of 1 and throw.
            if (!_disposed)
            {
                _disposed = true;
                _sem.Release();
            }
        }
    }
}
