/*
 * Pulls reference data (articles, stock, clients and suppliers, article groups, price lists,
 * provinces) from the server's sync endpoints into the local EF Core database, and removes offline
 * transport movements after their cash box has been closed on the server. Each download asks
 * BuildSyncUrlAsync for a URL plus an incremental flag, retries the unfiltered endpoint when an
 * incremental request fails, and parses the body with ParseIncrementalResponseAsync. It then
 * writes while holding DbLock. A full download empties the table before inserting; an incremental
 * one updates, removes or inserts row by row. The per-entity sync timestamp is committed only
 * after the local SaveChangesAsync has completed.
 */
using System.Net.Http.Json;
using System.Text.Json.Serialization;
using Microsoft.EntityFrameworkCore;
using Dalbeto.Maui;
using Dalbeto.Maui.Services;

namespace Dalbeto.Maui.Data;

public partial class SyncManager : IDisposable
{
    /// <summary>
    /// Elimina de la BD local registros de transporte creados offline cuya caja ya fue
    /// cerrada en el servidor. Esto resuelve el caso en que PushTransportesDirectAsync
    /// procesó el POST e intentó actualizar TransportePendiente pero OOM'd
    /// antes de borrar, dejando registros huérfanos que duplican los del servidor.
    /// El servidor ya ejecutó borrar_dependencias_offline para esta caja, así que
    /// los registros locales son completamente redundantes.
    ///
    /// Precondición: no hay items pendientes de cierre (ya verificado por el caller).
    /// </summary>
    private async Task CleanupTransportesLocalesAsync()
    {
        // Any failure, including inside the lock, is only written to debug output and the caller
        // sees a normal completion; nothing is removed before the single SaveChangesAsync call.
        try
        {
            // Holding one DbLock acquisition across both the pending-close query and the deletes
            // keeps them in one locked section. The lock is released when the using block ends,
            // including on the early returns.
            using (await DbLock.AcquireAsync())
            {
                // Verificar que no queden POSTs de cierre pendientes (doble check)
                var tienePendientesCierre = await _localDb.SyncQueue.AnyAsync(
                    s => !s.IsSynced && s.Method == "POST"
                         && s.Endpoint.StartsWith("api/cajas/")
                         && s.Endpoint.EndsWith("/cierre"));
                // Example: an unsynced POST to "api/cajas/15/cierre" makes this true and nothing
                // is deleted; a synced entry, or a GET to the same endpoint, does not count.
                if (tienePendientesCierre) return;

                // Borrar pagos y movimientos de transporte locales
                var transportes = await _localDb.Movimientos
                    .Where(m => m.EsTransporteLocal && m.ServerId == null)
                    .ToListAsync();

                // Only movements flagged as local transports that never received a ServerId
                // qualify; with none, the method exits without querying payments or saving.
                if (!transportes.Any()) return;

                // The local Ids are collected first so the payment query can filter by them with
                // one Contains query rather than one query per movement.
                var ids = transportes.Select(m => m.Id).ToList();
                var pagos = await _localDb.PagosMovimientos
                    .Where(p => ids.Contains(p.MovimientoLocalId))
                    .ToListAsync();

                // Payments and their movements are marked together and written by one
                // SaveChangesAsync, so a successful save leaves no payment pointing at a removed
                // movement.
                _localDb.PagosMovimientos.RemoveRange(pagos);
                _localDb.Movimientos.RemoveRange(transportes);
                await _localDb.SaveChangesAsync();
            }
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"❌ SyncManager: Error en CleanupTransportesLocalesAsync. {ex.Message}");
        }
    }

    /// <summary>
    /// Syncs the local Articulos table with api/sync/articulos. A full download deletes all local
    /// articles and inserts the server list. An incremental one applies each item by Id: Baja true
    /// removes an existing row, otherwise its fields are overwritten, and unknown Ids are inserted
    /// unless marked Baja. Errors are logged and not rethrown, and the articulos timestamp is
    /// committed only when the pass reached SaveChangesAsync.
    /// </summary>
    public async Task DownloadArticulosAsync()
    {
        try {
        await SetAuthHeader();
        OnSyncStatusChanged?.Invoke("Descargando articulos...");

        // isIncremental decides the write strategy further down; the fallback below sets it to
        // false, which switches this call to the wipe-and-insert path.
        var (url, isIncremental) = await BuildSyncUrlAsync("api/sync/articulos", "articulos");
        var response = await _httpClient.GetAsync(url);

        if (!response.IsSuccessStatusCode)
        {
            // Only a failed incremental request gets a second attempt; a failed full request
            // returns at once, leaving the table and the timestamp untouched.
            if (isIncremental)
            {
                System.Diagnostics.Debug.WriteLine(
                    "[Sync-Inc][articulos] incremental falló — fallback full-download");
                // DateTime.MinValue is passed for the articulos timestamp before the retry, so the
                // earlier incremental point is not kept even if the full request also fails.
                await SetLastSyncTimestampAsync("articulos", DateTime.MinValue);
                response = await _httpClient.GetAsync("api/sync/articulos");
                if (!response.IsSuccessStatusCode)
                    return;
                isIncremental = false;
            }
            else
            {
                return;
            }
        }

        // A null result from the parser returns early, before the lock is taken, with no local
        // changes and no timestamp commit.
        var rawJson = await response.Content.ReadAsStringAsync();
        var items = await ParseIncrementalResponseAsync<ArticuloDtoSync>(rawJson, "articulos");
        if (items == null) return;

        // All HTTP work happens before this point; only the delete, the row-by-row writes and
        // SaveChangesAsync run under DbLock.
        using (await DbLock.AcquireAsync())
        {
            if (!isIncremental)
            {
                // ExecuteDeleteAsync runs the DELETE directly in the database and is committed at
                // once, independent of the later SaveChangesAsync. It does not touch tracked
                // entities, so the tracker is cleared next; otherwise an article still tracked
                // under the same Id would clash with the new instance added below.
                await _localDb.Articulos.ExecuteDeleteAsync();
                _localDb.ChangeTracker.Clear();
            }

            int count = 0;
            // items was checked for null above; the ! only silences the nullable warning.
            foreach (var item in items!)
            {
                // In full mode every item goes straight to the insert, because the table was just
                // emptied.
                if (isIncremental)
                {
                    // One query per item. If the article is already tracked, EF returns that
                    // tracked instance, and the edits apply to it.
                    var existing = await _localDb.Articulos.FirstOrDefaultAsync(a => a.Id == item.Id);
                    if (existing != null)
                    {
                        if (item.Baja == true)
                        {
                            _localDb.Articulos.Remove(existing);
                        }
                        else
                        {
                            // Null server fields become defaults here: empty strings for Codigo
                            // and Descripcion, 0 for Precio and Stock, false for the flags. IdIva,
                            // Costo, Imagen, PrecioOferta, IdMoneda and Observacion are copied as
                            // given, nulls included.
                            existing.Codigo         = item.Codigo ?? "";
                            existing.Descripcion    = item.Nombre ?? "";
                            existing.Precio         = item.Precio ?? 0;
                            existing.GrupoId        = item.IdGrupo;
                            existing.RubroId        = item.IdRubro;
                            existing.Stock          = item.Stock ?? 0;
                            // Activo can be forced to true because a Baja item has already taken
                            // the Remove branch above.
                            existing.Activo         = true;
                            existing.IdIva          = item.IdIva;
                            existing.Costo          = item.Costo;
                            existing.Imagen         = item.Imagen;
                            existing.Oferta         = item.Oferta ?? false;
                            existing.PrecioOferta   = item.PrecioOferta;
                            existing.Destacado      = item.Destacado ?? false;
                            existing.Variable       = item.Variable ?? false;
                            existing.IdMoneda       = item.IdMoneda;
                            existing.Observacion    = item.Observacion;
                            existing.NoDescontarStock = item.NoDescontarStock ?? false;
                            existing.LastSyncAt     = DateTime.UtcNow;
                        }
                        // Removed, updated and skipped items all add to count, so the progress
                        // figure is the number of items received, not rows changed. Example: 5
                        // items with 1 removal, 3 updates and 1 unknown Baja give count 5.
                        count++;
                        continue;
                    }
                    // A Baja item whose Id is not stored locally is counted and skipped rather
                    // than inserted as inactive.
                    if (item.Baja == true) { count++; continue; }
                }

                // Reached by each item in a full download and by unknown Ids in an incremental
                // one. Activo is false only when Baja is true, which can happen only on the full
                // path because incremental Baja items are skipped above.
                await _localDb.Articulos.AddAsync(new LocalArticulo
                {
                    Id = item.Id,
                    Codigo = item.Codigo ?? "",
                    Descripcion = item.Nombre ?? "",
                    Precio = item.Precio ?? 0,
                    GrupoId = item.IdGrupo,
                    RubroId = item.IdRubro,
                    Stock = item.Stock ?? 0,
                    Activo = !(item.Baja ?? false),
                    IdIva = item.IdIva,
                    Costo = item.Costo,
                    Imagen = item.Imagen,
                    Oferta = item.Oferta ?? false,
                    PrecioOferta = item.PrecioOferta,
                    Destacado = item.Destacado ?? false,
                    Variable = item.Variable ?? false,
                    IdMoneda = item.IdMoneda,
                    Observacion = item.Observacion,
                    NoDescontarStock = item.NoDescontarStock ?? false,
                    LastSyncAt = DateTime.UtcNow
                });
                count++;
            }

            // One SaveChangesAsync commits all adds, updates and removes of the pass, and progress
            // is reported only after it returns.
            await _localDb.SaveChangesAsync();
            OnSyncProgress?.Invoke("Articulos", count);
        }

        // This runs after the save and outside the lock. Any earlier return or exception skips it,
        // so the articulos timestamp is not committed for a failed pass.
        await CommitSyncTimestampAsync("articulos");
        } catch (Exception ex) { System.Diagnostics.Debug.WriteLine($"Sync error: {ex.Message}"); }
    }

    /// <summary>
    /// Syncs LocalStock rows with api/sync/stock, matching by ServerId rather than by the local
    /// key. Rows with PendienteSync hold local adjustments; this method neither deletes nor
    /// overwrites them, in either mode. Stock items carry no Baja flag, so an incremental pass only
    /// updates or inserts.
    /// </summary>
    public async Task DownloadStockAsync()
    {
        try {
        await SetAuthHeader();
        OnSyncStatusChanged?.Invoke("Descargando stock...");

        var (url, isIncremental) = await BuildSyncUrlAsync("api/sync/stock", "stock");
        var response = await _httpClient.GetAsync(url);

        if (!response.IsSuccessStatusCode)
        {
            if (isIncremental)
            {
                System.Diagnostics.Debug.WriteLine(
                    "[Sync-Inc][stock] incremental falló — fallback full-download");
                await SetLastSyncTimestampAsync("stock", DateTime.MinValue);
                response = await _httpClient.GetAsync("api/sync/stock");
                if (!response.IsSuccessStatusCode)
                    return;
                isIncremental = false;
            }
            else
            {
                return;
            }
        }

        var rawJson = await response.Content.ReadAsStringAsync();
        var items = await ParseIncrementalResponseAsync<StockDtoSync>(rawJson, "stock");
        if (items == null) return;

        using (await DbLock.AcquireAsync())
        {
            // The tracker is cleared once the lock is held, so stock entities tracked from an
            // earlier pass are not reused; the later lookups by ServerId then read fresh rows,
            // including their PendienteSync flag.
            _localDb.ChangeTracker.Clear();

            // The pending set is read before the full-mode delete and is consulted only on the
            // full path; the incremental path checks the flag on the row it loads. Example: a
            // pending row with ServerId 42 puts 42 in the set.
            var pendientesServerIds = (await _localDb.Stock
                .Where(s => s.PendienteSync)
                .Select(s => s.ServerId)
                .ToListAsync()).ToHashSet();

            if (!isIncremental)
            {
                // The rows are loaded with a filter and removed through RemoveRange, so only rows
                // without PendienteSync go. The SaveChangesAsync right after commits the deletion
                // before any inserts, which makes this the first of two saves in full mode.
                var existing = await _localDb.Stock.Where(s => !s.PendienteSync).ToListAsync();
                _localDb.Stock.RemoveRange(existing);
                await _localDb.SaveChangesAsync();
            }

            int count = 0;
            foreach (var item in items!)
            {
                // A full download keeps rows with pending local adjustments, so the server row
                // for the same ServerId is not inserted a second time.
                if (!isIncremental && pendientesServerIds.Contains(item.Id))
                {
                    count++;
                    continue;
                }

                if (isIncremental)
                {
                    // When no local row has this ServerId, the item falls through to the insert
                    // below.
                    var existing = await _localDb.Stock.FirstOrDefaultAsync(s => s.ServerId == item.Id);
                    if (existing != null)
                    {
                        // The pending row is counted but left as it is, and its PendienteSync flag
                        // stays set.
                        if (existing.PendienteSync)
                        {
                            System.Diagnostics.Debug.WriteLine($"[Sync-Stock] Skip item {item.Id} — PendienteSync (no sobreescribir ajuste pendiente de push).");
                            count++;
                            continue;
                        }
                        // A null IdArticulo is stored as 0. Cantidad takes item.Stock as is, and
                        // Fecha records the local sync time in UTC rather than a server date.
                        existing.ArticuloId = item.IdArticulo ?? 0;
                        existing.DepositoId = item.IdDeposito;
                        existing.Cantidad   = item.Stock;
                        existing.Fecha      = DateTime.UtcNow;
                        count++;
                        continue;
                    }
                }

                // New rows start with PendienteSync false, so a later pass may overwrite or, in
                // full mode, delete them.
                await _localDb.Stock.AddAsync(new LocalStock
                {
                    ServerId    = item.Id,
                    ArticuloId  = item.IdArticulo ?? 0,
                    DepositoId  = item.IdDeposito,
                    Cantidad    = item.Stock,
                    Fecha       = DateTime.UtcNow,
                    PendienteSync = false
                });
                count++;
            }

            // Saves the updates and inserts of the loop in one call, after the separate deletion
            // save in full mode.
            await _localDb.SaveChangesAsync();
            OnSyncProgress?.Invoke("Stock", count);
        }

        // Skipped, like the other commits, by any earlier return or exception.
        await CommitSyncTimestampAsync("stock");
        } catch (Exception ex) { System.Diagnostics.Debug.WriteLine($"Sync error: {ex.Message}"); }
    }

    /// <summary>
    /// Syncs LocalCliProv with api/sync/cli_prov using the same full and incremental rules as
    /// articles, keyed by Id. EsCliente is derived from the TiposCliprov rows already stored
    /// locally. If that table is empty, each client gets EsCliente false.
    /// </summary>
    public async Task DownloadClientesAsync()
    {
        try {
        await SetAuthHeader();
        OnSyncStatusChanged?.Invoke("Descargando clientes...");

        var (url, isIncremental) = await BuildSyncUrlAsync("api/sync/cli_prov", "cli_prov");
        var response = await _httpClient.GetAsync(url);

        if (!response.IsSuccessStatusCode)
        {
            if (isIncremental)
            {
                System.Diagnostics.Debug.WriteLine(
                    "[Sync-Inc][cli_prov] incremental falló — fallback full-download");
                await SetLastSyncTimestampAsync("cli_prov", DateTime.MinValue);
                response = await _httpClient.GetAsync("api/sync/cli_prov");
                if (!response.IsSuccessStatusCode)
                    return;
                isIncremental = false;
            }
            else
            {
                return;
            }
        }

        var rawJson = await response.Content.ReadAsStringAsync();
        var items = await ParseIncrementalResponseAsync<ClienteDtoSync>(rawJson, "cli_prov");
        if (items == null) return;

        using (await DbLock.AcquireAsync())
        {
            // Read with AsNoTracking before any delete, so these lookups add nothing to the change
            // tracker and stay usable in memory after the Clear below.
            var clienteTipoIds = await _localDb.TiposCliprov
                .AsNoTracking()
                .Where(t => t.EsCliente)
                .Select(t => t.Id)
                .ToListAsync();
            var clienteTipoIdSet = new HashSet<long>(clienteTipoIds);

            // Full mode empties CliProv with the same immediate set-based delete and tracker clear
            // used for articles.
            if (!isIncremental)
            {
                await _localDb.CliProv.ExecuteDeleteAsync();
                _localDb.ChangeTracker.Clear();
            }

            int count = 0;
            foreach (var item in items!)
            {
                // Example: TipoCliente 2, with tipo 2 marked EsCliente, gives true. A null
                // TipoCliente, or an Id absent from the local types, gives false.
                bool esCliente = item.TipoCliente.HasValue && clienteTipoIdSet.Contains(item.TipoCliente.Value);

                if (isIncremental)
                {
                    var existing = await _localDb.CliProv.FirstOrDefaultAsync(c => c.Id == item.Id);
                    if (existing != null)
                    {
                        if (item.Baja == true)
                        {
                            _localDb.CliProv.Remove(existing);
                        }
                        else
                        {
                            existing.Codigo                = item.Codigo ?? "";
                            existing.Nombre                = item.Nombre ?? "";
                            // NroDocumento is turned into text with ToString, and null stays null.
                            existing.NroDocumento          = item.NroDocumento?.ToString();
                            existing.TipoDocumentoId       = item.IdTipoDoc;
                            existing.TipoContribuyenteId   = item.IdContribuyente;
                            existing.TipoCliprovId         = item.TipoCliente;
                            existing.Telefono              = item.Telefono;
                            existing.Email                 = item.Email;
                            existing.Direccion             = item.Direccion;
                            existing.ProvinciaId           = item.IdProvincia;
                            existing.Localidad             = item.Localidad;
                            existing.CodigoPostal          = item.Cp;
                            existing.ListaPrecioId         = item.IdListaPrecios;
                            existing.Activo                = true;
                            // Recomputed on each update, so a change of the client's tipo moves
                            // the row in or out of the client set.
                            existing.EsCliente             = esCliente;
                            existing.UtilizaArticulosARetirar = item.UtilizaArticulosARetirar ?? false;
                            existing.LastSyncAt            = DateTime.UtcNow;
                        }
                        count++;
                        continue;
                    }
                    // As with articles, a Baja item with no local row is counted and not inserted.
                    if (item.Baja == true) { count++; continue; }
                }

                await _localDb.CliProv.AddAsync(new LocalCliProv
                {
                    Id = item.Id,
                    Codigo = item.Codigo ?? "",
                    Nombre = item.Nombre ?? "",
                    NroDocumento = item.NroDocumento?.ToString(),
                    TipoDocumentoId = item.IdTipoDoc,
                    TipoContribuyenteId = item.IdContribuyente,
                    TipoCliprovId = item.TipoCliente,
                    Telefono = item.Telefono,
                    Email = item.Email,
                    Direccion = item.Direccion,
                    ProvinciaId = item.IdProvincia,
                    Localidad = item.Localidad,
                    CodigoPostal = item.Cp,
                    ListaPrecioId = item.IdListaPrecios,
                    Activo = !(item.Baja ?? false),
                    EsCliente = esCliente,
                    UtilizaArticulosARetirar = item.UtilizaArticulosARetirar ?? false,
                    LastSyncAt = DateTime.UtcNow
                });
                count++;
            }

            await _localDb.SaveChangesAsync();
            OnSyncProgress?.Invoke("Clientes", count);
        }

        // Committed only after the clients were saved; a failed or skipped pass leaves it
        // uncommitted.
        await CommitSyncTimestampAsync("cli_prov");
        } catch (Exception ex) { System.Diagnostics.Debug.WriteLine($"Sync error: {ex.Message}"); }
    }

    /// <summary>
    /// Syncs LocalGrupoArticulo with api/sync/grupos_articulos under the same rules as articles.
    /// Only Descripcion (taken from Nombre), Imagen, Internet, Activo and LastSyncAt are written.
    /// </summary>
    public async Task DownloadGruposArticulosAsync()
    {
        try {
        await SetAuthHeader();
        OnSyncStatusChanged?.Invoke("Descargando grupos...");

        var (url, isIncremental) = await BuildSyncUrlAsync("api/sync/grupos_articulos", "grupos_articulos");
        var response = await _httpClient.GetAsync(url);

        if (!response.IsSuccessStatusCode)
        {
            if (isIncremental)
            {
                System.Diagnostics.Debug.WriteLine(
                    "[Sync-Inc][grupos_articulos] incremental falló — fallback full-download");
                await SetLastSyncTimestampAsync("grupos_articulos", DateTime.MinValue);
                response = await _httpClient.GetAsync("api/sync/grupos_articulos");
                if (!response.IsSuccessStatusCode)
                    return;
                isIncremental = false;
            }
            else
            {
                return;
            }
        }

        var rawJson = await response.Content.ReadAsStringAsync();
        var items = await ParseIncrementalResponseAsync<GrupoArticuloDtoSync>(rawJson, "grupos_articulos");
        if (items == null) return;

        using (await DbLock.AcquireAsync())
        {
            if (!isIncremental)
            {
                await _localDb.GruposArticulos.ExecuteDeleteAsync();
                _localDb.ChangeTracker.Clear();
            }

            int count = 0;
            foreach (var item in items!)
            {
                if (isIncremental)
                {
                    var existing = await _localDb.GruposArticulos.FirstOrDefaultAsync(g => g.Id == item.Id);
                    if (existing != null)
                    {
                        if (item.Baja == true)
                        {
                            _localDb.GruposArticulos.Remove(existing);
                        }
                        else
                        {
                            // A null Nombre becomes an empty string and a null Internet becomes
                            // false, matching the insert below.
                            existing.Descripcion = item.Nombre ?? "";
                            existing.Imagen      = item.Imagen;
                            existing.Internet    = item.Internet ?? false;
                            existing.Activo      = true;
                            existing.LastSyncAt  = DateTime.UtcNow;
                        }
                        count++;
                        continue;
                    }
                    if (item.Baja == true) { count++; continue; }
                }

                await _localDb.GruposArticulos.AddAsync(new LocalGrupoArticulo
                {
                    Id = item.Id,
                    Descripcion = item.Nombre ?? "",
                    Imagen = item.Imagen,
                    Internet = item.Internet ?? false,
                    Activo = !(item.Baja ?? false),
                    LastSyncAt = DateTime.UtcNow
                });
                count++;
            }

            await _localDb.SaveChangesAsync();
            OnSyncProgress?.Invoke("Grupos", count);
        }

        await CommitSyncTimestampAsync("grupos_articulos");
        } catch (Exception ex) { System.Diagnostics.Debug.WriteLine($"Sync error: {ex.Message}"); }
    }

    /// <summary>
    /// Syncs LocalListaPrecio with api/sync/listas_precios under the same full and incremental
    /// rules as articles. Numero is copied as is, Nombre goes into Descripcion, and a null
    /// Porcentaje becomes 0.
    /// </summary>
    public async Task DownloadListasPreciosAsync()
    {
        try {
        await SetAuthHeader();
        OnSyncStatusChanged?.Invoke("Descargando listas de precios...");

        var (url, isIncremental) = await BuildSyncUrlAsync("api/sync/listas_precios", "listas_precios");
        var response = await _httpClient.GetAsync(url);

        if (!response.IsSuccessStatusCode)
        {
            if (isIncremental)
            {
                System.Diagnostics.Debug.WriteLine(
                    "[Sync-Inc][listas_precios] incremental falló — fallback full-download");
                await SetLastSyncTimestampAsync("listas_precios", DateTime.MinValue);
                response = await _httpClient.GetAsync("api/sync/listas_precios");
                if (!response.IsSuccessStatusCode)
                    return;
                isIncremental = false;
            }
            else
            {
                return;
            }
        }

        var rawJson = await response.Content.ReadAsStringAsync();
        var items = await ParseIncrementalResponseAsync<ListaPrecioSimpleDto>(rawJson, "listas_precios");
        if (items == null) return;

        using (await DbLock.AcquireAsync())
        {
            if (!isIncremental)
            {
                await _localDb.ListasPrecios.ExecuteDeleteAsync();
                _localDb.ChangeTracker.Clear();
            }

            int count = 0;
            foreach (var item in items!)
            {
                if (isIncremental)
                {
                    var existing = await _localDb.ListasPrecios.FirstOrDefaultAsync(l => l.Id == item.Id);
                    if (existing != null)
                    {
                        if (item.Baja == true)
                        {
                            _localDb.ListasPrecios.Remove(existing);
                        }
                        else
                        {
                            existing.Numero      = item.Numero;
                            existing.Descripcion = item.Nombre ?? "";
                            existing.Porcentaje  = item.Porcentaje ?? 0;
                            existing.Activo      = true;
                            existing.LastSyncAt  = DateTime.UtcNow;
                        }
                        count++;
                        continue;
                    }
                    if (item.Baja == true) { count++; continue; }
                }

                await _localDb.ListasPrecios.AddAsync(new LocalListaPrecio
                {
                    Id = item.Id,
                    Numero = item.Numero,
                    Descripcion = item.Nombre ?? "",
                    Porcentaje = item.Porcentaje ?? 0,
                    Activo = !(item.Baja ?? false),
                    LastSyncAt = DateTime.UtcNow
                });
                count++;
            }

            await _localDb.SaveChangesAsync();
            OnSyncProgress?.Invoke("Listas Precios", count);
        }

        await CommitSyncTimestampAsync("listas_precios");
        } catch (Exception ex) { System.Diagnostics.Debug.WriteLine($"Sync error: {ex.Message}"); }
    }

    /// <summary>
    /// Syncs LocalProvincia with api/sync/provincias under the same rules, reaching the table
    /// through the generic Set&lt;LocalProvincia&gt;(). LegacyId and Numero are copied as is, and
    /// Nombre goes into Descripcion.
    /// </summary>
    public async Task DownloadProvinciasAsync()
    {
        try {
        await SetAuthHeader();
        OnSyncStatusChanged?.Invoke("Descargando provincias...");

        var (url, isIncremental) = await BuildSyncUrlAsync("api/sync/provincias", "provincias");
        var response = await _httpClient.GetAsync(url);

        if (!response.IsSuccessStatusCode)
        {
            if (isIncremental)
            {
                System.Diagnostics.Debug.WriteLine(
                    "[Sync-Inc][provincias] incremental falló — fallback full-download");
                await SetLastSyncTimestampAsync("provincias", DateTime.MinValue);
                response = await _httpClient.GetAsync("api/sync/provincias");
                if (!response.IsSuccessStatusCode)
                    return;
                isIncremental = false;
            }
            else
            {
                return;
            }
        }

        var rawJson = await response.Content.ReadAsStringAsync();
        var items = await ParseIncrementalResponseAsync<LookupDtoSync>(rawJson, "provincias");
        if (items == null) return;

        using (await DbLock.AcquireAsync())
        {
            if (!isIncremental)
            {
                // As in the other full downloads, the tracker is cleared after this immediate
                // delete so that re-added Ids do not clash with stale tracked instances.
                await _localDb.Set<LocalProvincia>().ExecuteDeleteAsync();
                _localDb.ChangeTracker.Clear();
            }

            int count = 0;
            foreach (var item in items!)
            {
                if (isIncremental)
                {
                    var existing = await _localDb.Set<LocalProvincia>()
                        .FirstOrDefaultAsync(p => p.Id == item.Id);
                    if (existing != null)
                    {
                        if (item.Baja == true)
                        {
                            _localDb.Set<LocalProvincia>().Remove(existing);
                        }
                        else
                        {
                            existing.LegacyId    = item.LegacyId;
                            existing.Numero      = item.Numero;
                            existing.Descripcion = item.Nombre ?? "";
                            existing.LastSyncAt  = DateTime.UtcNow;
                        }
                        count++;
                        continue;
                    }
                    if (item.Baja == true) { count++; continue; }
                }

                await _localDb.Set<LocalProvincia>().AddAsync(new LocalProvincia
                {
                    Id = item.Id,
                    LegacyId = item.LegacyId,
                    Numero = item.Numero,
                    Descripcion = item.Nombre ?? "",
                    LastSyncAt = DateTime.UtcNow
                });
                count++;
            }

            await _localDb.SaveChangesAsync();
            OnSyncProgress?.Invoke("Provincias", count);
        }

        // The provincias timestamp is committed only after the save succeeded; errors are logged
        // and not rethrown.
        await CommitSyncTimestampAsync("provincias");
        } catch (Exception ex) { System.Diagnostics.Debug.WriteLine($"Sync error: {ex.Message}"); }
    }
}
