/*
 * Pulls server tables into the local EF Core database: prices, item withholdings, parking tickets,
 * vehicle types, parking rates, composite item parts, and quantity offers with their price lists.
 * It also caches the lookup endpoint responses and uploads delivery stop photos taken offline.
 * Each Download method runs the same sequence: set the bearer header, get a URL from the table's
 * stored sync mark, and fall back to a full download if the incremental request fails. It then
 * parses the body, applies the rows under DbLock, and commits the table's mark only after
 * SaveChangesAsync succeeds. Every method shares _httpClient, _localDb, DbLock and the status and
 * progress events, and every database access here first takes DbLock.
 */
using System;
using System.Globalization;
using System.Net.Http.Headers;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;

namespace Dalbeto.Maui.Data
{
    /// <summary>
    /// Manages the synchronization of data.
    /// </summary>
    public partial class SyncManager : IDisposable
    {
        // Intervalo entre sincronizaciones automáticas (la primera corre a los 10 segundos); el
        // mismo que el de las shapes de Electric, así lo encolado sin servidor sube al poco de volver.
        private static readonly TimeSpan AutoSyncInterval = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Shared serializer settings: names are written in camelCase and matched
        /// case-insensitively when read.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new()
        {
            PropertyNameCaseInsensitive = true,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        };

        // Endpoints de búsqueda que piden las pantallas; se guardan en CachedData con el endpoint
        // como clave para que sigan respondiendo sin conexión.
        private static readonly string[] LookupEndpoints =
        {
            "api/lookup/provincias",
            "api/lookup/listas-precios",
            "api/lookup/tipos-documento",
            "api/lookup/tipos-contribuyente",
            "api/lookup/tipos-cliente",
            "api/lookup/vendedores",
            "api/lookup/tipos-pagos",
            "api/lookup/monedas",
            "api/lookup/impuestos"
        };

        /// <summary>
        /// Reads the token stored under authToken and puts it on the shared client's default
        /// headers, so every later request made through _httpClient carries it until it is
        /// replaced.
        /// </summary>
        private async Task SetAuthHeader()
        {
            var token = await _storage.GetItemAsStringAsync("authToken");
            // A null or empty token leaves the header untouched, so a token set by an earlier call
            // stays in place.
            if (!string.IsNullOrEmpty(token))
            {
                _httpClient.DefaultRequestHeaders.Authorization =
                    new AuthenticationHeaderValue("Bearer", token);
            }
        }

        /// <summary>
        /// Marca de la última descarga de la tabla. Null si nunca se bajó o si se reseteó a
        /// DateTime.MinValue tras un incremental fallido: en ambos casos la próxima descarga es
        /// completa.
        /// </summary>
        private async Task<DateTime?> GetLastSyncTimestampAsync(string tableName)
        {
            // DownloadPreciosAsync and the other download methods write DateTime.MinValue when an
            // incremental request fails. Mapping it to null makes that table look never synced, so
            // it returns null until CommitSyncTimestampAsync writes a new mark.
            var ts = await ReadServerTimestampAsync(tableName);
            return ts == DateTime.MinValue ? null : ts;
        }

        /// <summary>
        /// Propiedad de un objeto JSON sin distinguir mayúsculas ("nuevaCajaId" o "NuevaCajaId").
        /// Null si el elemento no es un objeto o no la tiene.
        /// </summary>
        private static JsonElement? GetFlexProperty(JsonElement obj, string name)
        {
            // TryGetProperty throws on an element that is not an object, so the kind is checked
            // first.
            if (obj.ValueKind != JsonValueKind.Object) return null;
            // An exact, case-sensitive lookup comes first; the scan below runs only when it
            // misses.
            if (obj.TryGetProperty(name, out var exact)) return exact;
            // The linear scan returns the first property whose name matches ignoring case. Asked
            // for url with both Url and URL present, it returns whichever comes first in the
            // document.
            foreach (var prop in obj.EnumerateObject())
            {
                if (string.Equals(prop.Name, name, StringComparison.OrdinalIgnoreCase))
                    return prop.Value;
            }
            return null;
        }

        /// <summary>
        /// El vencimiento del CAE viaja como texto yyyyMMdd (así se sube en
        /// SyncPendingMovimientosAsync); también se acepta una fecha ISO. Vacío o ilegible da null.
        /// </summary>
        private static DateTime? ParseFechaVtoCae(string? value)
        {
            if (string.IsNullOrWhiteSpace(value)) return null;
            // Only the exact eight-digit year, month, day form matches here, parsed with invariant
            // culture; the result has Kind Unspecified.
            if (DateTime.TryParseExact(value, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var fecha))
                return fecha;
            // This is the fallback for ISO text. RoundtripKind keeps the Kind the text states: Utc
            // for a trailing Z, Local for an explicit offset, Unspecified when there is neither.
            return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out fecha)
                ? fecha
                : null;
        }

        /// <summary>
        /// Cachea las respuestas de los endpoints de búsqueda. Un endpoint que falla deja su copia
        /// anterior y no corta los demás.
        /// </summary>
        private async Task CacheLookupEndpointsAsync()
        {
            // The status event and SetAuthHeader sit outside the try, so an exception from either
            // one reaches the caller.
            OnSyncStatusChanged?.Invoke("Cacheando búsquedas...");
            await SetAuthHeader();
            foreach (var endpoint in LookupEndpoints)
            {
                try
                {
                    // Requests run one after another in LookupEndpoints order; one endpoint's
                    // failure does not stop the loop.
                    var response = await _httpClient.GetAsync(endpoint);
                    // A non-success status skips this endpoint and keeps whatever copy CachedData
                    // already holds for it.
                    if (!response.IsSuccessStatusCode) continue;

                    var json = await response.Content.ReadAsStringAsync();
                    // DbLock is held only for the write, not while the HTTP response is awaited.
                    using (await DbLock.AcquireAsync())
                    {
                        // The endpoint path is the cache key. The body is stored as raw JSON text,
                        // unparsed, with a 30-day lifetime handed to CacheDataAsync.
                        await _localDb.CacheDataAsync(endpoint, json, TimeSpan.FromDays(30));
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Sube las fotos de paradas de reparto tomadas sin conexión: HybridDataService guarda el
        /// archivo en disco y deja su ruta en FotoPendiente. Si el servidor la acepta se guarda la
        /// URL que devuelve, se limpia la marca y se borra el archivo; si no, queda pendiente para
        /// la próxima sincronización. Una marca cuyo archivo ya no existe se limpia.
        /// </summary>
        private async Task SubirFotosPendientesAsync()
        {
            // The outer try covers the query, so a failure there skips the whole upload round.
            try
            {
                // Ids and paths are copied into a plain list, so the lock is released before any
                // file or network work starts.
                List<(long Id, string Ruta)> pendientes;
                using (await DbLock.AcquireAsync())
                {
                    // AsNoTracking keeps these read-only rows out of the change tracker. Each
                    // parada is loaded again, tracked, only when it has to be updated.
                    pendientes = (await _localDb.HojasRutaParadas
                            .AsNoTracking()
                            .Where(p => p.FotoPendiente != null)
                            .Select(p => new { p.Id, p.FotoPendiente })
                            .ToListAsync())
                        .Select(p => (p.Id, p.FotoPendiente!))
                        .ToList();
                }

                foreach (var (idParada, ruta) in pendientes)
                {
                    try
                    {
                        // url stays null when the file no longer exists. That case skips the
                        // upload and falls through to clear the mark, leaving FotoUrl untouched.
                        string? url = null;
                        if (File.Exists(ruta))
                        {
                            // The form sends the raw file bytes in a part named file, with the
                            // file's own name and a generic binary content type.
                            using var form = new MultipartFormDataContent();
                            var content = new ByteArrayContent(await File.ReadAllBytesAsync(ruta));
                            content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                            form.Add(content, "file", Path.GetFileName(ruta));

                            // No SetAuthHeader call is made here, so the request carries whatever
                            // Authorization header the client's default headers already hold.
                            var response = await _httpClient.PostAsync($"api/hojasruta/paradas/{idParada}/foto", form);
                            // On a non-success status the loop moves on, and both the mark and the
                            // file stay for a later run.
                            if (!response.IsSuccessStatusCode) continue;

                            using var doc = JsonDocument.Parse(await response.Content.ReadAsStringAsync());
                            // The URL is read from data.url in the response body, with the name
                            // matched through GetFlexProperty. A missing data object, a non-string
                            // url, or an empty string all leave the photo pending.
                            if (doc.RootElement.TryGetProperty("data", out var data)
                                && GetFlexProperty(data, "url") is { ValueKind: JsonValueKind.String } urlEl)
                            {
                                url = urlEl.GetString();
                            }
                            if (string.IsNullOrEmpty(url)) continue;
                        }

                        // The parada is read again, tracked and under DbLock, because it may have
                        // changed or been removed since the list was taken. If it is gone, nothing
                        // is saved.
                        using (await DbLock.AcquireAsync())
                        {
                            var parada = await _localDb.HojasRutaParadas.FirstOrDefaultAsync(p => p.Id == idParada);
                            if (parada != null)
                            {
                                if (url != null) parada.FotoUrl = url;
                                parada.FotoPendiente = null;
                                await _localDb.SaveChangesAsync();
                            }
                        }
                        // The file is deleted only after the database step. This also covers a
                        // parada that no longer exists, whose file is removed all the same.
                        if (File.Exists(ruta)) File.Delete(ruta);
                    }
                    catch (Exception)
                    {
                        // Esta foto queda pendiente; se sigue con las demás.
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Merges prices into Precios, keyed by the article and price list pair rather than by a
        /// server id.
        /// </summary>
        public async Task DownloadPreciosAsync()
        {
            try
            {
                await SetAuthHeader();
                OnSyncStatusChanged?.Invoke("Descargando precios...");

                // The table name precios also names the sync mark that BuildSyncUrlAsync reads and
                // CommitSyncTimestampAsync writes.
                var (url, isIncremental) = await BuildSyncUrlAsync("api/sync/precios", "precios");
                var response = await _httpClient.GetAsync(url);
                if (!response.IsSuccessStatusCode)
                {
                    // A failed incremental request resets the mark to DateTime.MinValue and at
                    // once retries the bare endpoint as a full download. A failed full request
                    // ends the method without touching the table.
                    if (isIncremental)
                    {
                        await SetLastSyncTimestampAsync("precios", DateTime.MinValue);
                        response = await _httpClient.GetAsync("api/sync/precios");
                        if (!response.IsSuccessStatusCode) return;
                        isIncremental = false;
                    }
                    else return;
                }

                var json = await response.Content.ReadAsStringAsync();
                // A null parse result ends the method, leaving both the table and the mark
                // unchanged.
                var items = await ParseIncrementalResponseAsync<PrecioDtoSync>(json, "precios");
                if (items == null) return;

                using (await DbLock.AcquireAsync())
                {
                    // A full download replaces the whole table.
                    if (!isIncremental)
                    {
                        // ExecuteDeleteAsync runs straight in the database, outside the change
                        // tracker. Clear then drops any tracked rows that would otherwise clash
                        // with the ones added below.
                        await _localDb.Precios.ExecuteDeleteAsync();
                        _localDb.ChangeTracker.Clear();
                    }

                    int count = 0;
                    foreach (var item in items)
                    {
                        // A missing id becomes 0, so an item without an article or a list is
                        // stored and looked up under 0.
                        var articuloId = item.IdArticulo ?? 0;
                        var listaId = item.IdListaPrecios ?? 0;
                        if (isIncremental)
                        {
                            // Local prices have their own Id: the article and price list pair is
                            // the key.
                            var existing = await _localDb.Precios
                                .FirstOrDefaultAsync(p => p.ArticuloId == articuloId && p.ListaPrecioId == listaId);
                            if (existing != null)
                            {
                                // Baja on a known pair deletes the local row. Otherwise price,
                                // currency and sync time are overwritten, and a null price is
                                // stored as 0.
                                if (item.Baja == true)
                                    _localDb.Precios.Remove(existing);
                                else
                                {
                                    existing.Precio = item.Precio ?? 0;
                                    existing.MonedaId = item.IdMoneda;
                                    existing.LastSyncAt = DateTime.UtcNow;
                                }
                                // count includes removed, updated and skipped items. A response of
                                // three prices, one of them a new Baja, reports 3 to
                                // OnSyncProgress.
                                count++;
                                continue;
                            }
                        }
                        // No Activo column here, so a price marked Baja is never stored.
                        if (item.Baja == true) { count++; continue; }

                        // Every item of a full download reaches this point, as does every
                        // unmatched item of an incremental one, unless it is Baja.
                        await _localDb.Precios.AddAsync(new LocalPrecio
                        {
                            ArticuloId = articuloId,
                            ListaPrecioId = listaId,
                            Precio = item.Precio ?? 0,
                            MonedaId = item.IdMoneda,
                            LastSyncAt = DateTime.UtcNow
                        });
                        count++;
                    }
                    // One SaveChangesAsync writes all additions, updates and removals together
                    // while the lock is still held.
                    await _localDb.SaveChangesAsync();
                    OnSyncProgress?.Invoke("Precios", count);
                }
                // This is reached only when everything above succeeded, so an exception or early
                // return leaves the precios mark as it was.
                await CommitSyncTimestampAsync("precios");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Retenciones/percepciones de cada artículo (ArticulosRet), las que HybridDataService
        /// cruza con las del cliente al facturar sin conexión. Sin Baja, como cliprov_ret.
        /// </summary>
        public async Task DownloadArticuloRetAsync()
        {
            try
            {
                await SetAuthHeader();
                OnSyncStatusChanged?.Invoke("Descargando retenciones de artículos...");

                // Fallback and reset follow the same rules as in DownloadPreciosAsync, under the
                // articulos_ret mark.
                var (url, isIncremental) = await BuildSyncUrlAsync("api/sync/articulos_ret", "articulos_ret");
                var response = await _httpClient.GetAsync(url);
                if (!response.IsSuccessStatusCode)
                {
                    if (isIncremental)
                    {
                        await SetLastSyncTimestampAsync("articulos_ret", DateTime.MinValue);
                        response = await _httpClient.GetAsync("api/sync/articulos_ret");
                        if (!response.IsSuccessStatusCode) return;
                        isIncremental = false;
                    }
                    else return;
                }

                var json = await response.Content.ReadAsStringAsync();
                var items = await ParseIncrementalResponseAsync<ArticuloRetDtoSync>(json, "articulos_ret");
                if (items == null) return;

                using (await DbLock.AcquireAsync())
                {
                    if (!isIncremental)
                    {
                        // A full download empties ArticulosRet before adding the whole response.
                        await _localDb.ArticulosRet.ExecuteDeleteAsync();
                        _localDb.ChangeTracker.Clear();
                    }

                    int count = 0;
                    foreach (var item in items)
                    {
                        // Rows are matched by server Id. With no Baja here, every item is either
                        // updated or added, and none is ever removed by an incremental download.
                        if (isIncremental)
                        {
                            var local = await _localDb.ArticulosRet.FirstOrDefaultAsync(a => a.Id == item.Id);
                            if (local != null)
                            {
                                local.ArticuloId = item.IdArticulo;
                                local.RetencionId = item.IdRetencion;
                                local.Porcentaje = item.Porcentaje;
                                local.LastSyncAt = DateTime.UtcNow;
                                count++;
                                continue;
                            }
                        }

                        // Local rows take the server Id as their own Id, which is why the
                        // incremental lookup above can match on it.
                        await _localDb.ArticulosRet.AddAsync(new LocalArticuloRet
                        {
                            Id = item.Id,
                            ArticuloId = item.IdArticulo,
                            RetencionId = item.IdRetencion,
                            Porcentaje = item.Porcentaje,
                            LastSyncAt = DateTime.UtcNow
                        });
                        count++;
                    }
                    await _localDb.SaveChangesAsync();
                    OnSyncProgress?.Invoke("Retenciones Artículos", count);
                }
                // The mark is committed only after the save, as in the other downloads.
                await CommitSyncTimestampAsync("articulos_ret");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Tickets de estacionamiento. Los tomados sin conexión (ServerId 0) todavía no llegaron al
        /// servidor, así que la descarga completa los conserva; el resto se busca por ServerId.
        /// </summary>
        public async Task DownloadEstacionamientoAsync()
        {
            try
            {
                await SetAuthHeader();
                OnSyncStatusChanged?.Invoke("Descargando estacionamiento...");

                var (url, isIncremental) = await BuildSyncUrlAsync("api/sync/estacionamiento", "estacionamiento");
                var response = await _httpClient.GetAsync(url);
                if (!response.IsSuccessStatusCode)
                {
                    if (isIncremental)
                    {
                        await SetLastSyncTimestampAsync("estacionamiento", DateTime.MinValue);
                        response = await _httpClient.GetAsync("api/sync/estacionamiento");
                        if (!response.IsSuccessStatusCode) return;
                        isIncremental = false;
                    }
                    else return;
                }

                var json = await response.Content.ReadAsStringAsync();
                var items = await ParseIncrementalResponseAsync<EstacionamientoDtoSync>(json, "estacionamiento");
                if (items == null) return;

                using (await DbLock.AcquireAsync())
                {
                    if (!isIncremental)
                    {
                        // Only rows with a ServerId are deleted. With two server tickets and one
                        // offline ticket stored, only the offline one remains before the response
                        // is added.
                        await _localDb.Estacionamientos.Where(e => e.ServerId != 0).ExecuteDeleteAsync();
                        _localDb.ChangeTracker.Clear();
                    }

                    int count = 0;
                    foreach (var item in items)
                    {
                        if (isIncremental)
                        {
                            // Server tickets are found by ServerId; offline tickets keep ServerId
                            // 0 until uploaded.
                            var existing = await _localDb.Estacionamientos.FirstOrDefaultAsync(e => e.ServerId == item.Id);
                            if (existing != null)
                            {
                                // Baja on a known ticket removes it. The update branch also copies
                                // Baja, which is never true at that point.
                                if (item.Baja == true)
                                    _localDb.Estacionamientos.Remove(existing);
                                else
                                {
                                    existing.Fecha = item.Fecha;
                                    existing.Patente = item.Patente;
                                    existing.IdArticuloVariacion = item.IdArticuloVariacion;
                                    existing.TipoVehiculo = item.TipoVehiculo;
                                    existing.Baja = item.Baja;
                                    existing.LastSyncAt = DateTime.UtcNow;
                                }
                                count++;
                                continue;
                            }
                            else if (item.Baja == true) { count++; continue; }
                        }

                        // In an incremental download an unmatched Baja item is skipped. In a full
                        // download Baja items are added with their flag, so the table can hold
                        // tickets marked as removed.
                        await _localDb.Estacionamientos.AddAsync(new LocalEstacionamiento
                        {
                            ServerId = item.Id,
                            Fecha = item.Fecha,
                            Patente = item.Patente,
                            IdArticuloVariacion = item.IdArticuloVariacion,
                            TipoVehiculo = item.TipoVehiculo,
                            Baja = item.Baja,
                            LastSyncAt = DateTime.UtcNow
                        });
                        count++;
                    }
                    await _localDb.SaveChangesAsync();
                    OnSyncProgress?.Invoke("Estacionamiento", count);
                }
                // The estacionamiento mark is committed only after the save.
                await CommitSyncTimestampAsync("estacionamiento");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Tipos de vehículo: el Id local es propio y ServerId es el id del servidor (la variación
        /// del artículo que HybridDataService busca al tomar un ticket).
        /// </summary>
        public async Task DownloadEstacionamientoTiposVehiculoAsync()
        {
            try
            {
                await SetAuthHeader();
                OnSyncStatusChanged?.Invoke("Descargando tipos de vehículo...");

                // This table has its own sync mark, separate from the tickets.
                var (url, isIncremental) = await BuildSyncUrlAsync("api/sync/estacionamiento_tipos_vehiculo", "estacionamiento_tipos_vehiculo");
                var response = await _httpClient.GetAsync(url);
                if (!response.IsSuccessStatusCode)
                {
                    if (isIncremental)
                    {
                        await SetLastSyncTimestampAsync("estacionamiento_tipos_vehiculo", DateTime.MinValue);
                        response = await _httpClient.GetAsync("api/sync/estacionamiento_tipos_vehiculo");
                        if (!response.IsSuccessStatusCode) return;
                        isIncremental = false;
                    }
                    else return;
                }

                var json = await response.Content.ReadAsStringAsync();
                var items = await ParseIncrementalResponseAsync<EstacionamientoTipoVehiculoDtoSync>(json, "estacionamiento_tipos_vehiculo");
                if (items == null) return;

                using (await DbLock.AcquireAsync())
                {
                    if (!isIncremental)
                    {
                        await _localDb.EstacionamientoTiposVehiculo.ExecuteDeleteAsync();
                        _localDb.ChangeTracker.Clear();
                    }

                    int count = 0;
                    foreach (var item in items)
                    {
                        if (isIncremental)
                        {
                            // The lookup uses ServerId, because the local Id is the table's own.
                            var existing = await _localDb.EstacionamientoTiposVehiculo.FirstOrDefaultAsync(t => t.ServerId == item.Id);
                            if (existing != null)
                            {
                                if (item.Baja == true)
                                    _localDb.EstacionamientoTiposVehiculo.Remove(existing);
                                else
                                {
                                    existing.Nombre = item.Nombre;
                                    existing.LastSyncAt = DateTime.UtcNow;
                                }
                                count++;
                                continue;
                            }
                        }
                        // Baja items with no local row are skipped in both modes, so only live
                        // vehicle types are ever added.
                        if (item.Baja == true) { count++; continue; }

                        // ServerId takes the server's Id; Id is not set here.
                        await _localDb.EstacionamientoTiposVehiculo.AddAsync(new LocalEstacionamientoTipoVehiculo
                        {
                            ServerId = item.Id,
                            Nombre = item.Nombre,
                            LastSyncAt = DateTime.UtcNow
                        });
                        count++;
                    }
                    await _localDb.SaveChangesAsync();
                    OnSyncProgress?.Invoke("Tipos Vehículo", count);
                }
                await CommitSyncTimestampAsync("estacionamiento_tipos_vehiculo");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Tarifas de estacionamiento: una por artículo, con Id local; el artículo es la clave.
        /// </summary>
        public async Task DownloadEstacionamientoTarifasAsync()
        {
            try
            {
                await SetAuthHeader();
                OnSyncStatusChanged?.Invoke("Descargando tarifas de estacionamiento...");

                // The fallback and the mark reset work as in the other downloads, under the
                // estacionamiento_tarifas mark.
                var (url, isIncremental) = await BuildSyncUrlAsync("api/sync/estacionamiento_tarifas", "estacionamiento_tarifas");
                var response = await _httpClient.GetAsync(url);
                if (!response.IsSuccessStatusCode)
                {
                    if (isIncremental)
                    {
                        await SetLastSyncTimestampAsync("estacionamiento_tarifas", DateTime.MinValue);
                        response = await _httpClient.GetAsync("api/sync/estacionamiento_tarifas");
                        if (!response.IsSuccessStatusCode) return;
                        isIncremental = false;
                    }
                    else return;
                }

                var json = await response.Content.ReadAsStringAsync();
                var items = await ParseIncrementalResponseAsync<EstacionamientoTarifaDtoSync>(json, "estacionamiento_tarifas");
                if (items == null) return;

                using (await DbLock.AcquireAsync())
                {
                    if (!isIncremental)
                    {
                        await _localDb.EstacionamientoTarifas.ExecuteDeleteAsync();
                        _localDb.ChangeTracker.Clear();
                    }

                    int count = 0;
                    foreach (var item in items)
                    {
                        if (isIncremental)
                        {
                            // The match is on IdArticulo alone, and the local Id plays no part in
                            // the lookup.
                            var existing = await _localDb.EstacionamientoTarifas.FirstOrDefaultAsync(t => t.IdArticulo == item.IdArticulo);
                            if (existing != null)
                            {
                                if (item.Baja == true)
                                    _localDb.EstacionamientoTarifas.Remove(existing);
                                else
                                {
                                    // A null flag-drop price becomes 0 and a null minimum becomes
                                    // 15 minutes; adding a row applies the same defaults.
                                    existing.PrecioBajadaBandera = item.PrecioBajadaBandera ?? 0;
                                    existing.MinutosMinimo = item.MinutosMinimo ?? 15;
                                    existing.LastSyncAt = DateTime.UtcNow;
                                }
                                count++;
                                continue;
                            }
                        }
                        // A new Baja tarifa is counted but never stored.
                        if (item.Baja == true) { count++; continue; }

                        await _localDb.EstacionamientoTarifas.AddAsync(new LocalEstacionamientoTarifa
                        {
                            IdArticulo = item.IdArticulo,
                            PrecioBajadaBandera = item.PrecioBajadaBandera ?? 0,
                            MinutosMinimo = item.MinutosMinimo ?? 15,
                            LastSyncAt = DateTime.UtcNow
                        });
                        count++;
                    }
                    await _localDb.SaveChangesAsync();
                    OnSyncProgress?.Invoke("Tarifas Estacionamiento", count);
                }
                await CommitSyncTimestampAsync("estacionamiento_tarifas");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Componentes de los artículos compuestos. Como en movimientos, un incremental con Baja
        /// borra la fila y la descarga completa guarda Baja tal como llega.
        /// </summary>
        public async Task DownloadArticulosComponentesAsync()
        {
            try
            {
                await SetAuthHeader();
                OnSyncStatusChanged?.Invoke("Descargando componentes de artículos...");

                // The fallback and the mark reset work as in the other downloads, under the
                // articulos_componentes mark.
                var (url, isIncremental) = await BuildSyncUrlAsync("api/sync/articulos_componentes", "articulos_componentes");
                var response = await _httpClient.GetAsync(url);
                if (!response.IsSuccessStatusCode)
                {
                    if (isIncremental)
                    {
                        await SetLastSyncTimestampAsync("articulos_componentes", DateTime.MinValue);
                        response = await _httpClient.GetAsync("api/sync/articulos_componentes");
                        if (!response.IsSuccessStatusCode) return;
                        isIncremental = false;
                    }
                    else return;
                }

                var json = await response.Content.ReadAsStringAsync();
                var items = await ParseIncrementalResponseAsync<ArticuloComponenteDtoSync>(json, "articulos_componentes");
                if (items == null) return;

                using (await DbLock.AcquireAsync())
                {
                    if (!isIncremental)
                    {
                        await _localDb.ArticulosComponentes.ExecuteDeleteAsync();
                        _localDb.ChangeTracker.Clear();
                    }

                    int count = 0;
                    foreach (var item in items)
                    {
                        if (isIncremental)
                        {
                            // Components are matched by server Id, which is also stored as the
                            // local Id when a row is added.
                            var existing = await _localDb.ArticulosComponentes.FirstOrDefaultAsync(c => c.Id == item.Id);
                            if (existing != null)
                            {
                                if (item.Baja == true)
                                    _localDb.ArticulosComponentes.Remove(existing);
                                else
                                {
                                    existing.IdArticuloPadre = item.IdArticuloPadre;
                                    existing.IdArticuloComponente = item.IdArticuloComponente;
                                    // A null quantity is stored as 0. Baja is copied as well,
                                    // though it cannot be true in this branch.
                                    existing.Cantidad = item.Cantidad ?? 0;
                                    existing.Baja = item.Baja;
                                    existing.LastSyncAt = DateTime.UtcNow;
                                }
                                count++;
                                continue;
                            }
                            else if (item.Baja == true) { count++; continue; }
                        }

                        // A full download adds Baja items with their flag; an incremental one
                        // skipped them above when unmatched.
                        await _localDb.ArticulosComponentes.AddAsync(new LocalArticuloComponente
                        {
                            Id = item.Id,
                            IdArticuloPadre = item.IdArticuloPadre,
                            IdArticuloComponente = item.IdArticuloComponente,
                            Cantidad = item.Cantidad ?? 0,
                            Baja = item.Baja,
                            LastSyncAt = DateTime.UtcNow
                        });
                        count++;
                    }
                    await _localDb.SaveChangesAsync();
                    OnSyncProgress?.Invoke("Componentes", count);
                }
                // The articulos_componentes mark is committed only after the save.
                await CommitSyncTimestampAsync("articulos_componentes");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Ofertas por cantidad de los artículos y, a continuación, las listas de precios a las
        /// que aplica cada una (solo cuentan cuando la oferta no es para todas las listas).
        /// </summary>
        public async Task DownloadOfertasAsync()
        {
            try
            {
                await SetAuthHeader();
                OnSyncStatusChanged?.Invoke("Descargando ofertas...");

                var (url, isIncremental) = await BuildSyncUrlAsync("api/sync/articulos_ofertas", "articulos_ofertas");
                var response = await _httpClient.GetAsync(url);
                if (!response.IsSuccessStatusCode)
                {
                    if (isIncremental)
                    {
                        await SetLastSyncTimestampAsync("articulos_ofertas", DateTime.MinValue);
                        response = await _httpClient.GetAsync("api/sync/articulos_ofertas");
                        if (!response.IsSuccessStatusCode) return;
                        isIncremental = false;
                    }
                    else return;
                }

                var json = await response.Content.ReadAsStringAsync();
                var items = await ParseIncrementalResponseAsync<ArticuloOfertaDtoSync>(json, "articulos_ofertas");
                if (items == null) return;

                using (await DbLock.AcquireAsync())
                {
                    if (!isIncremental)
                    {
                        await _localDb.ArticulosOfertas.ExecuteDeleteAsync();
                        _localDb.ChangeTracker.Clear();
                    }

                    int count = 0;
                    foreach (var item in items)
                    {
                        if (isIncremental)
                        {
                            // Offers are matched by server Id, kept as the local Id.
                            var existing = await _localDb.ArticulosOfertas.FirstOrDefaultAsync(o => o.Id == item.Id);
                            if (existing != null)
                            {
                                if (item.Baja == true)
                                    _localDb.ArticulosOfertas.Remove(existing);
                                else
                                {
                                    existing.ArticuloId = item.IdArticulo;
                                    existing.CantidadMinima = item.CantidadMinima ?? 0;
                                    existing.Descuento = item.Descuento ?? 0;
                                    // Null minimum quantity and discount become 0, and a null
                                    // TodasListas becomes false; adding a row applies the same
                                    // defaults.
                                    existing.TodasListas = item.TodasListas ?? false;
                                    existing.LastSyncAt = DateTime.UtcNow;
                                }
                                count++;
                                continue;
                            }
                        }
                        // A new Baja offer is counted but never stored, in either mode.
                        if (item.Baja == true) { count++; continue; }

                        await _localDb.ArticulosOfertas.AddAsync(new LocalArticuloOferta
                        {
                            Id = item.Id,
                            ArticuloId = item.IdArticulo,
                            CantidadMinima = item.CantidadMinima ?? 0,
                            Descuento = item.Descuento ?? 0,
                            TodasListas = item.TodasListas ?? false,
                            LastSyncAt = DateTime.UtcNow
                        });
                        count++;
                    }
                    await _localDb.SaveChangesAsync();
                    OnSyncProgress?.Invoke("Ofertas", count);
                }
                // The articulos_ofertas mark is committed only after the save.
                await CommitSyncTimestampAsync("articulos_ofertas");
            }
            catch (Exception)
            {
            }

            // This runs after the offers were applied or after an exception was caught. The early
            // returns above leave the method before this line, so a failed offers request or a
            // null parse result skips the lists as well.
            await DownloadOfertasListasAsync();
        }

        /// <summary>
        /// Downloads the link rows between offers and price lists under their own
        /// articulos_ofertas_listas mark. It sends no status message and calls no SetAuthHeader,
        /// using the header already on the client.
        /// </summary>
        private async Task DownloadOfertasListasAsync()
        {
            try
            {
                var (url, isIncremental) = await BuildSyncUrlAsync("api/sync/articulos_ofertas_listas", "articulos_ofertas_listas");
                var response = await _httpClient.GetAsync(url);
                if (!response.IsSuccessStatusCode)
                {
                    if (isIncremental)
                    {
                        // A failed incremental request resets only this table's mark; the offers
                        // mark is unaffected.
                        await SetLastSyncTimestampAsync("articulos_ofertas_listas", DateTime.MinValue);
                        response = await _httpClient.GetAsync("api/sync/articulos_ofertas_listas");
                        if (!response.IsSuccessStatusCode) return;
                        isIncremental = false;
                    }
                    else return;
                }

                var json = await response.Content.ReadAsStringAsync();
                var items = await ParseIncrementalResponseAsync<ArticuloOfertaListaDtoSync>(json, "articulos_ofertas_listas");
                if (items == null) return;

                using (await DbLock.AcquireAsync())
                {
                    if (!isIncremental)
                    {
                        // A full download empties the link table without touching
                        // ArticulosOfertas.
                        await _localDb.ArticulosOfertasListas.ExecuteDeleteAsync();
                        _localDb.ChangeTracker.Clear();
                    }

                    int count = 0;
                    foreach (var item in items)
                    {
                        if (isIncremental)
                        {
                            // Links are matched by server Id. An update can move a link to another
                            // offer or price list.
                            var existing = await _localDb.ArticulosOfertasListas.FirstOrDefaultAsync(l => l.Id == item.Id);
                            if (existing != null)
                            {
                                if (item.Baja == true)
                                    _localDb.ArticulosOfertasListas.Remove(existing);
                                else
                                {
                                    existing.OfertaId = item.IdOferta;
                                    existing.ListaPreciosId = item.IdListaPrecios;
                                    existing.LastSyncAt = DateTime.UtcNow;
                                }
                                count++;
                                continue;
                            }
                        }
                        // A new Baja link is counted but never stored.
                        if (item.Baja == true) { count++; continue; }

                        // The local Id copies the server Id, so later incremental downloads find
                        // this row.
                        await _localDb.ArticulosOfertasListas.AddAsync(new LocalArticuloOfertaLista
                        {
                            Id = item.Id,
                            OfertaId = item.IdOferta,
                            ListaPreciosId = item.IdListaPrecios,
                            LastSyncAt = DateTime.UtcNow
                        });
                        count++;
                    }
                    await _localDb.SaveChangesAsync();
                    OnSyncProgress?.Invoke("Ofertas Listas", count);
                }
                // The link mark is committed only after its own save succeeds.
                await CommitSyncTimestampAsync("articulos_ofertas_listas");
            }
            catch (Exception)
            {
            }
        }
    }
}
