/*
 * Pulls reference data from the server API and stores it in the local EF Core database: bank
 * accounts, banks, taxes, client retentions, articles to withdraw, client sellers, operators, user
 * categories, permission groups and permission lists. Each method follows the same steps. It sets
 * the auth header, raises OnSyncStatusChanged, GETs one endpoint, writes one table of _localDb
 * while holding DbLock, then reports the row count through OnSyncProgress. Four methods replace
 * their table outright on every call. Six use BuildSyncUrlAsync for change-only downloads, retry
 * as a full download when that request fails, and call CommitSyncTimestampAsync only after the
 * save succeeds. Every method catches all exceptions, so none of them throws to its caller.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Dalbeto.Maui.Services;

namespace Dalbeto.Maui.Data
{
    public partial class SyncManager : IDisposable
    {
        /// <summary>
        /// Rebuilds the bank account table from api/CuentasBancarias on every call. A non-success
        /// status, a null body or an empty list leaves the existing local rows untouched; otherwise
        /// the table is purged and refilled from the payload.
        /// </summary>
        public async Task DownloadCuentasBancariasAsync()
        {
            try
            {
                // The header is set before the first request because every download here needs it,
                // and any failure inside it ends in the catch below with no local change.
                await SetAuthHeader();
                OnSyncStatusChanged?.Invoke("Descargando cuentas bancarias...");

                var response = await _httpClient.GetAsync("api/CuentasBancarias");
                // Returning here, before the lock is taken, means a server error never empties the
                // local table.
                if (!response.IsSuccessStatusCode) return;

                var json = await response.Content.ReadAsStringAsync();
                var items = JsonSerializer.Deserialize<List<CuentaBancariaDtoSync>>(json, JsonOptions);

                // An empty array counts the same as a failure, so a server that returns [] cannot
                // wipe the cached accounts.
                if (items != null && items.Any())
                {
                    // The purge and the refill both happen inside one lock scope, so other code
                    // that takes DbLock never sees the table half rebuilt.
                    using (await DbLock.AcquireAsync())
                    {
                        // Purge table since this is a full replace
                        await _localDb.CuentasBancarias.ExecuteDeleteAsync();
                        // ExecuteDeleteAsync runs straight against the database and skips the
                        // change tracker, so any entity tracked before it would still look
                        // present; clearing avoids key clashes when the same Ids are added back
                        // below.
                        _localDb.ChangeTracker.Clear();
                        
                        int count = 0;
                        foreach (var item in items)
                        {
                            // Use FindAsync to ensure we check DB
                            var local = await _localDb.CuentasBancarias.FindAsync(item.Id);
                            // With the table already purged and the tracker cleared, FindAsync can
                            // only return an entity added earlier in this same loop, which happens
                            // when the payload repeats an Id. Example: Ids 5, 7, 5 add 5, add 7,
                            // then overwrite the fields of the first 5, giving two rows and a
                            // count of 3.
                            if (local != null)
                            {
                                // A null server description becomes an empty string, so the local
                                // column always holds a value.
                                local.Descripcion = item.Descripcion ?? "";
                                local.BancoId = item.IdBanco;
                                local.NroCuenta = item.NroCuenta;
                                local.Cbu = item.NroCbu;
                                local.Alias = item.AliasCbu;
                                // Every row that arrives is marked active; this endpoint has no
                                // deletion flag.
                                local.Activo = true;
                                local.LastSyncAt = DateTime.UtcNow;
                            }
                            else
                            {
                                await _localDb.CuentasBancarias.AddAsync(new LocalCuentaBancaria
                                {
                                    Id = item.Id,
                                    Descripcion = item.Descripcion ?? "",
                                    BancoId = item.IdBanco,
                                    NroCuenta = item.NroCuenta,
                                    Cbu = item.NroCbu,
                                    Alias = item.AliasCbu,
                                    Activo = true,
                                    LastSyncAt = DateTime.UtcNow
                                });
                            }
                            count++;
                        }
                        // A single save writes all the added rows together, after the whole
                        // payload has been mapped.
                        await _localDb.SaveChangesAsync();
                        // The reported count is the number of payload items, including repeated
                        // Ids, not the number of rows stored.
                        OnSyncProgress?.Invoke("Cuentas Bancarias", count);
                    }
                }
            }
            catch (Exception) { /* Fail silently */ }
        }

        /// <summary>
        /// Rebuilds the bank table from api/Bancos with a plain purge and insert and no lookup. As
        /// with accounts, an error status or an empty list keeps the previous rows.
        /// </summary>
        public async Task DownloadBancosAsync()
        {
            try
            {
                await SetAuthHeader();
                OnSyncStatusChanged?.Invoke("Descargando bancos...");

                var response = await _httpClient.GetAsync("api/Bancos");
                if (!response.IsSuccessStatusCode) return;

                var json = await response.Content.ReadAsStringAsync();
                var items = JsonSerializer.Deserialize<List<BancoDtoSync>>(json, JsonOptions);

                if (items != null && items.Any())
                {
                    using (await DbLock.AcquireAsync())
                    {
                        await _localDb.Bancos.ExecuteDeleteAsync();
                        _localDb.ChangeTracker.Clear();
                        
                        int count = 0;
                        foreach (var item in items)
                        {
                            // The server field Nombre is stored in the local column Descripcion,
                            // and every bank is saved as active.
                            await _localDb.Bancos.AddAsync(new LocalBanco
                            {
                                Id = item.Id,
                                Descripcion = item.Nombre ?? "",
                                Activo = true,
                                LastSyncAt = DateTime.UtcNow
                            });
                            // Each payload item adds exactly one row, so the count here equals the
                            // number of inserted banks.
                            count++;
                        }
                        await _localDb.SaveChangesAsync();
                        OnSyncProgress?.Invoke("Bancos", count);
                    }
                }
            }
            catch (Exception) { /* Fail silently */ }
        }

        /// <summary>
        /// Downloads taxes either as a delta or as a full list. In delta mode, existing rows are
        /// updated, rows flagged Baja are deleted, and unknown bajas are ignored. In full mode the
        /// table is purged and every item is inserted, with bajas stored inactive.
        /// </summary>
        public async Task DownloadImpuestosAsync()
        {
            try
            {
                await SetAuthHeader();
                OnSyncStatusChanged?.Invoke("Descargando impuestos...");

                // The returned flag decides the write strategy below: true keeps existing rows and
                // merges, false purges the table first.
                var (syncUrl, isIncremental) = await BuildSyncUrlAsync("api/sync/impuestos", "impuestos");
                var response = await _httpClient.GetAsync(syncUrl);

                // Fallback: si la sincronización incremental falla,
                // reseteamos el timestamp a la fecha más antigua y reintentamos una sync completa
                if (!response.IsSuccessStatusCode)
                {
                    // Only a failed delta request gets a second attempt; a failed full request
                    // ends the method with the table and timestamp unchanged.
                    if (isIncremental)
                    {
                        // The stored timestamp is reset before the retry and stays reset even if
                        // the retry fails, so the next call also starts from DateTime.MinValue.
                        await SetLastSyncTimestampAsync("impuestos", DateTime.MinValue);
                        // The retry uses the bare endpoint with no query string, so the server
                        // returns the whole list.
                        response = await _httpClient.GetAsync("api/sync/impuestos");
                        if (!response.IsSuccessStatusCode) return;
                        // Switching to full mode here makes the block below purge the table, so
                        // rows the server has dropped do not survive the fallback.
                        isIncremental = false; // forzamos upsert completo
                    }
                    else return;
                }

                var json = await response.Content.ReadAsStringAsync();
                // A null result ends the method without touching the table or committing the
                // timestamp. An empty list is not null: in full mode it still purges the table and
                // commits.
                var items = await ParseIncrementalResponseAsync<ImpuestoDtoSync>(json, "impuestos");
                if (items == null) return;

                // The delete, the merge and the save all run under DbLock; the timestamp commit
                // happens after the lock is released.
                using (await DbLock.AcquireAsync())
                {
                    // Clear table if this is NOT an incremental sync (i.e. it's a fallback Full Replacement)
                    if (!isIncremental)
                    {
                        // Only the full path purges the table; the delta path depends on existing
                        // rows staying in place for the lookup below.
                        await _localDb.Impuestos.ExecuteDeleteAsync();
                        _localDb.ChangeTracker.Clear();
                    }
                
                    int count = 0;
                    foreach (var item in items)
                    {
                        if (isIncremental)
                        {
                            // The lookup queries the database by Id, which matches the server Id
                            // because inserts store item.Id as the key.
                            var local = await _localDb.Impuestos.FirstOrDefaultAsync(i => i.Id == item.Id);
                            if (local != null)
                            {
                                // Baja is nullable, so only an explicit true deletes the row; null
                                // and false both take the update branch.
                                if (item.Baja == true)
                                {
                                    _localDb.Impuestos.Remove(local);
                                }
                                else
                                {
                                    // ServerId is rewritten on every update so that it keeps
                                    // matching the primary key that was set at insert time.
                                    local.ServerId = item.Id;
                                    local.Nombre = item.Nombre ?? "";
                                    local.Tipo = item.Tipo;
                                    local.Porcentaje = item.Porcentaje;
                                    local.MinimoImponible = item.MinimoImponible;
                                    local.CodAfip = item.CodAfip;
                                    local.IdProvincia = item.IdProvincia;
                                    local.Activo = true;
                                    local.LastSyncAt = DateTime.UtcNow;
                                }
                                // Updates and deletions both count as processed items, and
                                // continue skips the insert below.
                                count++;
                                continue;
                            }

                            // Si el item es BAJA y no existe localmente, ignorar
                            if (item.Baja == true)
                            {
                                // A baja for a tax that was never stored locally has nothing to
                                // remove. It is counted but not written, so in delta mode deleted
                                // taxes never arrive as inactive rows.
                                count++;
                                continue;
                            }
                        }

                        // Insertar item (Full mode ya purgó el local, Incremental no está local y no es de baja)
                        await _localDb.Impuestos.AddAsync(new LocalImpuesto
                        {
                            Id = item.Id,
                            ServerId = item.Id,
                            Nombre = item.Nombre ?? "",
                            Tipo = item.Tipo,
                            Porcentaje = item.Porcentaje,
                            MinimoImponible = item.MinimoImponible,
                            CodAfip = item.CodAfip,
                            IdProvincia = item.IdProvincia,
                            Activo = item.Baja != true,
                            LastSyncAt = DateTime.UtcNow
                        });
                        // Every inserted tax lands here. Its Activo value can be false only in
                        // full mode, since delta bajas never reach the insert: Baja null or false
                        // gives true, Baja true gives false.
                        count++;
                    }
                    // All adds, updates and removals from the loop are written by this one save.
                    await _localDb.SaveChangesAsync();
                    // The reported count includes skipped bajas, so it can be larger than the
                    // number of rows written.
                    OnSyncProgress?.Invoke("Impuestos", count);
                }
                // This is reached only when the download, parse and save all succeed. Any
                // exception jumps to the catch, leaving the previous timestamp so the same changes
                // are requested again.
                await CommitSyncTimestampAsync("impuestos");
            }
            catch (Exception) { /* Fail silently to not disrupt global sync */ }
        }

        /// <summary>
        /// Syncs client retention rows with the same delta-or-full flow as taxes, but the payload
        /// has no Baja flag. Delta mode only updates rows or inserts new ones and never deletes;
        /// full mode purges and reinserts.
        /// </summary>
        public async Task DownloadCliprovRetAsync()
        {
            try
            {
                await SetAuthHeader();
                OnSyncStatusChanged?.Invoke("Descargando retenciones clientes...");

                var (syncUrl, isIncremental) = await BuildSyncUrlAsync("api/sync/cliprov_ret", "cliprov_ret");
                // The URL comes from BuildSyncUrlAsync and may carry the delta marker; the
                // fallback below drops it.
                var response = await _httpClient.GetAsync(syncUrl);

                // Fallback: reintento con sincronización completa
                if (!response.IsSuccessStatusCode)
                {
                    if (isIncremental)
                    {
                        // The timestamp is reset before the full retry so that a failed retry does
                        // not leave a delta position that skipped data.
                        await SetLastSyncTimestampAsync("cliprov_ret", DateTime.MinValue);
                        response = await _httpClient.GetAsync("api/sync/cliprov_ret");
                        if (!response.IsSuccessStatusCode) return;
                        isIncremental = false;
                    }
                    else return;
                }

                var json = await response.Content.ReadAsStringAsync();
                var items = await ParseIncrementalResponseAsync<CliprovRetDtoSync>(json, "cliprov_ret");
                // A null parse result returns before the lock, so a bad response leaves both the
                // table and the timestamp as they were.
                if (items == null) return;

                using (await DbLock.AcquireAsync())
                {
                    // The purge runs only after a fallback or a first full download; delta
                    // responses merge into what is already stored.
                    if (!isIncremental)
                    {
                        await _localDb.CliprovRet.ExecuteDeleteAsync();
                        _localDb.ChangeTracker.Clear();
                    }

                    int count = 0;
                    foreach (var item in items)
                    {
                        if (isIncremental)
                        {
                            var local = await _localDb.CliprovRet.FirstOrDefaultAsync(c => c.Id == item.Id);
                            // An existing retention has its client, tax, charge flag and
                            // percentage overwritten; no field is merged selectively.
                            if (local != null)
                            {
                                local.CliprovId = item.IdCliprov;
                                local.ImpuestoId = item.IdImpuesto;
                                local.SeCobra = item.SeCobra;
                                local.Porcentaje = item.Porcentaje;
                                local.LastSyncAt = DateTime.UtcNow;
                                count++;
                                continue;
                            }
                        }

                        // This branch runs for every item in full mode, and in delta mode for Ids
                        // not yet stored locally.
                        await _localDb.CliprovRet.AddAsync(new LocalCliprovRet
                        {
                            Id = item.Id,
                            CliprovId = item.IdCliprov,
                            ImpuestoId = item.IdImpuesto,
                            SeCobra = item.SeCobra,
                            Porcentaje = item.Porcentaje,
                            LastSyncAt = DateTime.UtcNow
                        });
                        count++;
                    }
                    // The save commits the whole batch before the lock is released and before the
                    // timestamp is committed.
                    await _localDb.SaveChangesAsync();
                    OnSyncProgress?.Invoke("Retenciones", count);
                }
                // The timestamp moves forward only after a successful save.
                await CommitSyncTimestampAsync("cliprov_ret");
            }
            catch (Exception) { /* Fail silently */ }
        }

        /// <summary>
        /// Replaces the articles-to-withdraw table on every call. There is no delta request, no
        /// fallback and no timestamp commit, even though the response is read through
        /// ParseIncrementalResponseAsync.
        /// </summary>
        public async Task DownloadArticulosRetirarAsync()
        {
            try
            {
                await SetAuthHeader();
                OnSyncStatusChanged?.Invoke("Descargando artículos a retirar...");

                var response = await _httpClient.GetAsync("api/sync/articulos_retirar");
                // A non-success status returns before anything is deleted, so the old rows remain.
                if (!response.IsSuccessStatusCode) return;

                var json = await response.Content.ReadAsStringAsync();
                // Unlike the account and bank downloads, an empty list here still purges the
                // table, leaving it empty; only a null result keeps the old rows.
                var items = await ParseIncrementalResponseAsync<ArticuloRetirarDtoSync>(json, "articulos_retirar");
                if (items == null) return;

                using (await DbLock.AcquireAsync())
                {
                    // The table is emptied each time because rows are inserted without any lookup
                    // against existing data.
                    await _localDb.ArticulosRetirar.ExecuteDeleteAsync();
                    _localDb.ChangeTracker.Clear();

                    int count = 0;
                    foreach (var item in items)
                    {
                        // The server Id goes into ServerId, and the local key is not set from the
                        // payload.
                        await _localDb.ArticulosRetirar.AddAsync(new LocalArticuloRetirar
                        {
                            ServerId = item.Id, // BIGINT → long? directo
                            Empresa = item.Empresa,
                            CliprovId = item.IdCliprov,
                            ArticuloId = item.IdArticulo,
                            Cantidad = item.Cantidad,
                            LastSyncAt = DateTime.UtcNow
                        });
                        // Each item adds one row, so the count equals the rows inserted.
                        count++;
                    }
                    await _localDb.SaveChangesAsync();
                    OnSyncProgress?.Invoke("Artículos a retirar", count);
                }
            }
            catch (Exception) { /* Fail silently */ }
        }

        /// <summary>
        /// Rebuilds the client-seller links from api/CliprovVen with the same purge-and-refill flow
        /// as bank accounts. An error status or an empty list keeps the existing rows.
        /// </summary>
        public async Task DownloadCliprovVenAsync()
        {
            try
            {
                await SetAuthHeader();
                OnSyncStatusChanged?.Invoke("Descargando vendedores clientes...");

                var response = await _httpClient.GetAsync("api/CliprovVen");
                if (!response.IsSuccessStatusCode) return;

                var json = await response.Content.ReadAsStringAsync();
                var items = JsonSerializer.Deserialize<List<CliprovVenDtoSync>>(json, JsonOptions);

                if (items != null && items.Any())
                {
                    using (await DbLock.AcquireAsync())
                    {
                        await _localDb.CliprovVen.ExecuteDeleteAsync();
                        // Clearing the tracker after the bulk delete stops stale tracked links
                        // from clashing with re-added Ids.
                        _localDb.ChangeTracker.Clear();
                        
                        int count = 0;
                        foreach (var item in items)
                        {
                            // After the purge, FindAsync finds only links added earlier in this
                            // loop, so a repeated Id in the payload overwrites the first copy
                            // rather than adding a second row.
                            var local = await _localDb.CliprovVen.FindAsync(item.Id);
                            if (local != null)
                            {
                                local.CliprovId = item.IdCliprov;
                                local.VendedorId = item.IdVendedor;
                                local.LastSyncAt = DateTime.UtcNow;
                            }
                            else
                            {
                                await _localDb.CliprovVen.AddAsync(new LocalCliprovVen
                                {
                                    Id = item.Id,
                                    CliprovId = item.IdCliprov,
                                    VendedorId = item.IdVendedor,
                                    LastSyncAt = DateTime.UtcNow
                                });
                            }
                            // The count covers every payload item, so repeated Ids make it larger
                            // than the number of stored rows.
                            count++;
                        }
                        await _localDb.SaveChangesAsync();
                        OnSyncProgress?.Invoke("Vendedores Cliente", count);
                    }
                }
            }
            catch (Exception) { /* Fail silently */ }
        }

        /// <summary>
        /// Syncs operators with the same delta-or-full flow and Baja handling as taxes. In delta
        /// mode, bajas delete known operators and are ignored for unknown ones; in full mode every
        /// operator is inserted, with bajas stored inactive.
        /// </summary>
        public async Task DownloadOperadoresAsync()
        {
            try
            {
                await SetAuthHeader();
                OnSyncStatusChanged?.Invoke("Descargando operadores...");

                var (syncUrl, isIncremental) = await BuildSyncUrlAsync("api/sync/operador", "operador");
                // In delta mode, the response is expected to list only operators that changed
                // since the stored timestamp; the code below merges them into existing rows.
                var response = await _httpClient.GetAsync(syncUrl);

                // Fallback: reintento con sincronización completa
                if (!response.IsSuccessStatusCode)
                {
                    if (isIncremental)
                    {
                        // The stored position is reset to DateTime.MinValue before the full retry,
                        // and it stays reset if that retry also fails.
                        await SetLastSyncTimestampAsync("operador", DateTime.MinValue);
                        response = await _httpClient.GetAsync("api/sync/operador");
                        if (!response.IsSuccessStatusCode) return;
                        isIncremental = false;
                    }
                    else return;
                }

                var json = await response.Content.ReadAsStringAsync();
                var items = await ParseIncrementalResponseAsync<OperadorDtoSync>(json, "operador");
                // A null parse result ends the sync with the table and timestamp unchanged.
                if (items == null) return;

                using (await DbLock.AcquireAsync())
                {
                    if (!isIncremental)
                    {
                        // The purge after a fallback drops operators the server no longer returns,
                        // which the delta path alone could not remove.
                        await _localDb.Operadores.ExecuteDeleteAsync();
                        _localDb.ChangeTracker.Clear();
                    }

                    int count = 0;
                    foreach (var item in items)
                    {
                        if (isIncremental)
                        {
                            var local = await _localDb.Operadores.FirstOrDefaultAsync(o => o.Id == item.Id);
                            if (local != null)
                            {
                                // Only Baja == true removes the local operator; a null Baja
                                // updates it like an active one.
                                if (item.Baja == true)
                                {
                                    _localDb.Operadores.Remove(local);
                                }
                                else
                                {
                                    // Every field, including Clave, is overwritten with the server
                                    // value, and the operator is re-marked active on update.
                                    local.Nombre = item.Nombre ?? "";
                                    local.Clave = item.Clave;
                                    local.Categoria = item.Categoria;
                                    local.CategoriaNombre = item.CategoriaNombre;
                                    local.IdCliente = item.IdCliente;
                                    local.IdListaPrecios = item.IdListaPrecios;
                                    local.IdPv = item.IdPv;
                                    local.IdDeposito = item.IdDeposito;
                                    local.IdMoneda = item.IdMoneda;
                                    local.IdMovimientoAsociado = item.IdMovimientoAsociado;
                                    local.Tema = item.Tema;
                                    local.Activo = true;
                                    local.LastSyncAt = DateTime.UtcNow;
                                }
                                count++;
                                continue;
                            }

                            // An unknown operator flagged as baja is counted and skipped, so it
                            // never becomes an inactive row in delta mode.
                            if (item.Baja == true)
                            {
                                count++;
                                continue;
                            }
                        }

                        await _localDb.Operadores.AddAsync(new LocalOperador
                        {
                            Id = item.Id,
                            Nombre = item.Nombre ?? "",
                            Clave = item.Clave,
                            Categoria = item.Categoria,
                            CategoriaNombre = item.CategoriaNombre,
                            IdCliente = item.IdCliente,
                            IdListaPrecios = item.IdListaPrecios,
                            IdPv = item.IdPv,
                            IdDeposito = item.IdDeposito,
                            IdMoneda = item.IdMoneda,
                            IdMovimientoAsociado = item.IdMovimientoAsociado,
                            Tema = item.Tema,
                            Activo = item.Baja != true,
                            LastSyncAt = DateTime.UtcNow
                        });
                        // In full mode, Activo on the inserted row follows Baja: true gives an
                        // inactive operator, null or false gives an active one.
                        count++;
                    }
                    await _localDb.SaveChangesAsync();
                    // The count includes skipped bajas and removed rows, not only inserts.
                    OnSyncProgress?.Invoke("Operadores", count);
                }
                // The commit runs only on a successful pass, so an exception anywhere above keeps
                // the old delta position.
                await CommitSyncTimestampAsync("operador");
            }
            catch (Exception) { /* Fail silently */ }
        }

        /// <summary>
        /// Syncs user categories with the same delta-or-full flow and Baja rules as operators,
        /// storing only Nombre, Activo and LastSyncAt.
        /// </summary>
        public async Task DownloadCategoriasUsuariosAsync()
        {
            try
            {
                await SetAuthHeader();
                OnSyncStatusChanged?.Invoke("Descargando categorias usuarios...");

                var (syncUrl, isIncremental) = await BuildSyncUrlAsync("api/sync/categorias_usuarios", "categorias_usuarios");
                var response = await _httpClient.GetAsync(syncUrl);

                // Fallback: reintento con sincronización completa
                if (!response.IsSuccessStatusCode)
                {
                    if (isIncremental)
                    {
                        await SetLastSyncTimestampAsync("categorias_usuarios", DateTime.MinValue);
                        response = await _httpClient.GetAsync("api/sync/categorias_usuarios");
                        // If the full retry also fails, the method returns with the timestamp
                        // already reset to DateTime.MinValue.
                        if (!response.IsSuccessStatusCode) return;
                        isIncremental = false;
                    }
                    else return;
                }

                var json = await response.Content.ReadAsStringAsync();
                var items = await ParseIncrementalResponseAsync<CategoriaUsuarioDtoSync>(json, "categorias_usuarios");
                // A null result stops here; an empty list in full mode still clears the category
                // table.
                if (items == null) return;

                using (await DbLock.AcquireAsync())
                {
                    if (!isIncremental)
                    {
                        await _localDb.CategoriasUsuarios.ExecuteDeleteAsync();
                        _localDb.ChangeTracker.Clear();
                    }

                    int count = 0;
                    foreach (var item in items)
                    {
                        if (isIncremental)
                        {
                            var local = await _localDb.CategoriasUsuarios.FirstOrDefaultAsync(c => c.Id == item.Id);
                            if (local != null)
                            {
                                // A baja deletes the stored category outright instead of marking
                                // it inactive.
                                if (item.Baja == true)
                                {
                                    _localDb.CategoriasUsuarios.Remove(local);
                                }
                                else
                                {
                                    // A null Nombre from the server is stored as an empty string.
                                    local.Nombre = item.Nombre ?? "";
                                    local.Activo = true;
                                    local.LastSyncAt = DateTime.UtcNow;
                                }
                                count++;
                                continue;
                            }

                            if (item.Baja == true)
                            {
                                // A baja for a category that is not stored locally is counted but
                                // produces no row.
                                count++;
                                continue;
                            }
                        }

                        await _localDb.CategoriasUsuarios.AddAsync(new LocalCategoriaUsuario
                        {
                            Id = item.Id,
                            Nombre = item.Nombre ?? "",
                            Activo = item.Baja != true,
                            LastSyncAt = DateTime.UtcNow
                        });
                        // In full mode, a category flagged Baja is inserted with Activo false
                        // instead of being skipped.
                        count++;
                    }
                    await _localDb.SaveChangesAsync();
                    OnSyncProgress?.Invoke("Categorias Usuarios", count);
                }
                // The timestamp is committed only after the save, outside the lock.
                await CommitSyncTimestampAsync("categorias_usuarios");
            }
            catch (Exception) { /* Fail silently */ }
        }

        /// <summary>
        /// Syncs permission groups with the same delta-or-full flow as retentions; there is no Baja
        /// handling, so a delta response can only update or add groups.
        /// </summary>
        public async Task DownloadGpermisosAsync()
        {
            try
            {
                await SetAuthHeader();
                OnSyncStatusChanged?.Invoke("Descargando grupos de permisos...");

                var (syncUrl, isIncremental) = await BuildSyncUrlAsync("api/sync/gpermisos", "gpermisos");
                var response = await _httpClient.GetAsync(syncUrl);

                // Fallback: reintento con sincronización completa
                if (!response.IsSuccessStatusCode)
                {
                    if (isIncremental)
                    {
                        await SetLastSyncTimestampAsync("gpermisos", DateTime.MinValue);
                        response = await _httpClient.GetAsync("api/sync/gpermisos");
                        if (!response.IsSuccessStatusCode) return;
                        // Falling back to full mode means the block below purges the groups table
                        // before inserting.
                        isIncremental = false;
                    }
                    else return;
                }

                var json = await response.Content.ReadAsStringAsync();
                var items = await ParseIncrementalResponseAsync<GpermisoDtoSync>(json, "gpermisos");
                // A null result keeps the current groups and the old timestamp.
                if (items == null) return;

                using (await DbLock.AcquireAsync())
                {
                    if (!isIncremental)
                    {
                        await _localDb.Gpermisos.ExecuteDeleteAsync();
                        _localDb.ChangeTracker.Clear();
                    }

                    int count = 0;
                    foreach (var item in items)
                    {
                        if (isIncremental)
                        {
                            var local = await _localDb.Gpermisos.FirstOrDefaultAsync(g => g.Id == item.Id);
                            // An existing group has its Numero and Nombre replaced; groups missing
                            // from a delta response stay as they are.
                            if (local != null)
                            {
                                local.Numero = item.Numero;
                                local.Nombre = item.Nombre ?? "";
                                local.LastSyncAt = DateTime.UtcNow;
                                count++;
                                continue;
                            }
                        }

                        // New groups take the server Id as their key, which lets later delta
                        // lookups by Id find them.
                        await _localDb.Gpermisos.AddAsync(new LocalGpermiso
                        {
                            Id = item.Id,
                            Numero = item.Numero,
                            Nombre = item.Nombre ?? "",
                            LastSyncAt = DateTime.UtcNow
                        });
                        count++;
                    }
                    await _localDb.SaveChangesAsync();
                    // The count covers updated and inserted groups alike.
                    OnSyncProgress?.Invoke("Gpermisos", count);
                }
                // The commit happens only after all groups are saved.
                await CommitSyncTimestampAsync("gpermisos");
            }
            catch (Exception) { /* Fail silently */ }
        }

        /// <summary>
        /// Syncs the permission list with the same delta-or-full flow as permission groups, storing
        /// Grupo, Numero and Nombre for each entry.
        /// </summary>
        public async Task DownloadListaPermisosAsync()
        {
            try
            {
                await SetAuthHeader();
                OnSyncStatusChanged?.Invoke("Descargando lista de permisos...");

                var (syncUrl, isIncremental) = await BuildSyncUrlAsync("api/sync/lista_permisos", "lista_permisos");
                var response = await _httpClient.GetAsync(syncUrl);

                // Fallback: reintento con sincronización completa
                if (!response.IsSuccessStatusCode)
                {
                    if (isIncremental)
                    {
                        await SetLastSyncTimestampAsync("lista_permisos", DateTime.MinValue);
                        response = await _httpClient.GetAsync("api/sync/lista_permisos");
                        if (!response.IsSuccessStatusCode) return;
                        // After a successful fallback, the list is rebuilt from scratch instead of
                        // merged.
                        isIncremental = false;
                    }
                    else return;
                }

                var json = await response.Content.ReadAsStringAsync();
                var items = await ParseIncrementalResponseAsync<ListaPermisoDtoSync>(json, "lista_permisos");
                // A null parse result returns before the lock, so the current permission list
                // stays as it is.
                if (items == null) return;

                using (await DbLock.AcquireAsync())
                {
                    if (!isIncremental)
                    {
                        await _localDb.ListaPermisos.ExecuteDeleteAsync();
                        _localDb.ChangeTracker.Clear();
                    }

                    int count = 0;
                    foreach (var item in items)
                    {
                        if (isIncremental)
                        {
                            // The lookup by Id checks only the database; entries already present
                            // have Grupo, Numero and Nombre replaced.
                            var local = await _localDb.ListaPermisos.FirstOrDefaultAsync(l => l.Id == item.Id);
                            if (local != null)
                            {
                                local.Grupo = item.Grupo;
                                local.Numero = item.Numero;
                                local.Nombre = item.Nombre ?? "";
                                local.LastSyncAt = DateTime.UtcNow;
                                count++;
                                continue;
                            }
                        }

                        // Inserted entries keep the server Id as their key, so the next delta call
                        // updates them in place.
                        await _localDb.ListaPermisos.AddAsync(new LocalListaPermiso
                        {
                            Id = item.Id,
                            Grupo = item.Grupo,
                            Numero = item.Numero,
                            Nombre = item.Nombre ?? "",
                            LastSyncAt = DateTime.UtcNow
                        });
                        count++;
                    }
                    await _localDb.SaveChangesAsync();
                    // The reported count equals updates plus inserts, since this payload has no
                    // bajas to skip.
                    OnSyncProgress?.Invoke("ListaPermisos", count);
                }
                // The timestamp is committed only after a successful save; if anything fails
                // earlier, the catch skips it and the next call asks for the same changes again.
                await CommitSyncTimestampAsync("lista_permisos");
            }
            catch (Exception) { /* Fail silently */ }
        }
    }
}
