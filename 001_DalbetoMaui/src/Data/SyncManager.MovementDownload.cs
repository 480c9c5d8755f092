/*
 * Downloads the server's movement data into the local EF Core store and reports each step through
 * OnSyncStatusChanged and OnSyncProgress. Movements, lines, payments and movement taxes share one
 * flow. It asks BuildSyncUrlAsync for a URL and an incremental flag, retries once against the
 * plain endpoint if an incremental request fails, and parses the body. Then, under DbLock, it
 * either clears all non-pending rows and reloads them (full) or updates, removes or adds rows
 * matched by ServerId (incremental), and ends with CommitSyncTimestampAsync. Current accounts are
 * always reloaded in full. The shop data is cached as raw JSON, which the logo download reads to
 * find the image to save.
 */
using System.Net.Http.Json;
using System.Text.Json;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using Microsoft.EntityFrameworkCore;

namespace Dalbeto.Maui.Data
{
    /// <summary>
    /// Orquestador de sincronización incremental.
    /// </summary>
    public partial class SyncManager : IDisposable
    {
        // ============================================================
        // MOVIMIENTOS
        // ============================================================
        public async Task DownloadMovimientosAsync()
        {
            // Every failure inside this block is caught below and reported only as an
            // OnSyncProgress message, so the awaiting caller never sees an exception and cannot
            // tell a failed run from a successful one.
            try
            {
                await SetAuthHeader();
                OnSyncStatusChanged?.Invoke("Descargando movimientos...");

                // Forzar sync completo la primera vez
                var forceFullKey = "movimientos_force_full_v2";
                // The marker row exists only to make the first run after it appears start from
                // scratch. Once saved, later runs find it and skip the reset, even when that first
                // download fails.
                bool needsForceSync = false;
                using (await DbLock.AcquireAsync())
                {
                    var forceSyncRecord = await _localDb.CachedData
                        .FirstOrDefaultAsync(c => c.Key == forceFullKey);
                    if (forceSyncRecord == null)
                    {
                        // Only the presence of this row is checked later. The stored UTC time in
                        // round-trip "O" format is never read in this method.
                        await _localDb.CachedData.AddAsync(new CachedData
                        {
                            Key = forceFullKey,
                            Data = DateTime.UtcNow.ToString("O")
                        });
                        // The marker is saved at once, before any network call. That is why the
                        // reset runs at most once per database.
                        await _localDb.SaveChangesAsync();
                        needsForceSync = true;
                    }
                }

                if (needsForceSync)
                {
                    // A second lock acquisition, separate from the marker check, removes the
                    // stored movements timestamp row. The URL is built only after this, so the
                    // build no longer finds that row.
                    using (await DbLock.AcquireAsync())
                    {
                        var existingTs = await _localDb.CachedData
                            .FirstOrDefaultAsync(c => c.Key == "sync_ts_movimientos");
                        if (existingTs != null)
                        {
                            _localDb.CachedData.Remove(existingTs);
                            await _localDb.SaveChangesAsync();
                        }
                    }
                }

                // The returned flag decides the whole write path below. When it is true, rows are
                // merged by ServerId. When it is false, every non-pending row is deleted first.
                var (url, isIncremental) = await BuildSyncUrlAsync("api/sync/movimientos", "movimientos");
                var response = await _httpClient.GetAsync(url);

                if (!response.IsSuccessStatusCode)
                {
                    // Only a failed incremental request earns a retry. A failed full request
                    // returns without touching local data or the stored timestamp.
                    if (isIncremental)
                    {
                        // DateTime.MinValue is passed for this key before retrying the endpoint
                        // with no query string. The flag is then set to false, so the retried
                        // response is handled as a full reload.
                        await SetLastSyncTimestampAsync("movimientos", DateTime.MinValue);
                        response = await _httpClient.GetAsync("api/sync/movimientos");
                        if (!response.IsSuccessStatusCode) return;
                        isIncremental = false;
                    }
                    else { return; }
                }

                var json = await response.Content.ReadAsStringAsync();
                var items = await ParseIncrementalResponseAsync<MovimientoDtoSync>(json, "movimientos");
                // A null result ends the run before the lock is taken, so no rows change and
                // CommitSyncTimestampAsync is not reached.
                if (items == null) return;

                using (await DbLock.AcquireAsync())
                {
                    // Entities tracked by earlier steps are dropped so the lookups below read
                    // current rows and SaveChanges does not write stale ones. The clear runs under
                    // the lock, so no other caller's tracked changes are lost.
                    _localDb.ChangeTracker.Clear();

                    if (!isIncremental)
                    {
                        // A full download replaces only rows already synced. Rows with
                        // PendienteSync keep their local edits until they are uploaded. If the
                        // server also sends one of those rows, the server copy is skipped.
                        var existing = await _localDb.Movimientos
                            .Where(m => !m.PendienteSync)
                            .ToListAsync();
                        // The removal is saved on its own, before any insert. If the loop below
                        // throws, the table stays without its synced rows until a later run
                        // reloads them.
                        _localDb.Movimientos.RemoveRange(existing);
                        await _localDb.SaveChangesAsync();
                    }

                    // count tallies every item handled, including skipped, deleted and unchanged
                    // ones. For example, 10 items of which 3 match pending rows still report 10,
                    // not 7.
                    int count = 0;
                    foreach (var item in items)
                    {
                        if (isIncremental)
                        {
                            var existing = await _localDb.Movimientos
                                .FirstOrDefaultAsync(m => m.ServerId == item.Id);
                            if (existing != null)
                            {
                                // A pending local row wins over the server: it is neither updated
                                // nor deleted, even when the server marks the item as removed.
                                if (existing.PendienteSync) { count++; continue; }
                                // Baja is nullable, so only an explicit true removes the row. null
                                // and false both take the update branch.
                                if (item.Baja == true)
                                    _localDb.Movimientos.Remove(existing);
                                else
                                {
                                    // Missing numeric ids and totals become 0, and a missing date
                                    // becomes the device's local time. LastSyncAt, by contrast,
                                    // uses UTC.
                                    existing.CliprovId = item.IdCliProv ?? 0;
                                    existing.TipoMovimientoId = item.IdTipoMov ?? 0;
                                    existing.Fecha = item.Fecha ?? DateTime.Now;
                                    existing.Total = item.Total ?? 0;
                                    existing.Observaciones = item.Observacion;
                                    // Numero and Pv are copied as long? only when present, so null
                                    // on the server clears the local value instead of keeping the
                                    // old one.
                                    existing.Numero = item.Numero != null ? (long?)item.Numero.Value : null;
                                    existing.PuntoVenta = item.Pv != null ? (long?)item.Pv.Value : null;
                                    existing.Estado = item.Estado;
                                    existing.TipoMov = item.TipoMov;
                                    existing.TipoComprobante = item.Tipo;
                                    existing.LetraComprobante = item.Letra;
                                    existing.ClienteNombre = item.Nombre;
                                    existing.OperadorNombre = item.OpeNombre;
                                    existing.Neto = item.Neto;
                                    existing.Exento = item.Exento;
                                    existing.Impuestos = item.Impuestos;
                                    existing.NombreComprobante = item.NombreComprobante;
                                    existing.Cae = item.Cae;
                                    // The due date arrives in the DTO's own form and is converted
                                    // by ParseFechaVtoCae before it is stored, in both this update
                                    // and the insert below.
                                    existing.FechaVtoCae = ParseFechaVtoCae(item.FechaVtoCae);
                                    existing.Baja = item.Baja;
                                    existing.CajaId = item.Caja;
                                    existing.Costo = item.Costo;
                                    existing.LastSyncAt = DateTime.UtcNow;
                                }
                                count++;
                                continue;
                            }
                            else if (item.Baja == true)
                            {
                                count++;
                                continue;
                            }
                        }
                        else if (await _localDb.Movimientos.AnyAsync(m => m.ServerId == item.Id))
                        {
                            count++;
                            continue;
                        }

                        // Full downloads insert unless a pending local row has the same server
                        // id, and incremental ones insert only server
                        // ids not found locally. Each item is looked up with its own query, so a
                        // large incremental batch costs one round trip per item.
                        await _localDb.Movimientos.AddAsync(new LocalMovimiento
                        {
                            ServerId = item.Id,
                            CliprovId = item.IdCliProv ?? 0,
                            TipoMovimientoId = item.IdTipoMov ?? 0,
                            Fecha = item.Fecha ?? DateTime.Now,
                            Total = item.Total ?? 0,
                            Observaciones = item.Observacion,
                            Numero = item.Numero != null ? (long?)item.Numero.Value : null,
                            PuntoVenta = item.Pv != null ? (long?)item.Pv.Value : null,
                            Estado = item.Estado,
                            TipoMov = item.TipoMov,
                            TipoComprobante = item.Tipo,
                            LetraComprobante = item.Letra,
                            ClienteNombre = item.Nombre,
                            OperadorNombre = item.OpeNombre,
                            Neto = item.Neto,
                            Exento = item.Exento,
                            Impuestos = item.Impuestos,
                            NombreComprobante = item.NombreComprobante,
                            Cae = item.Cae,
                            FechaVtoCae = ParseFechaVtoCae(item.FechaVtoCae),
                            Baja = item.Baja,
                            CajaId = item.Caja,
                            Costo = item.Costo,
                            PendienteSync = false,
                            CreatedAt = DateTime.UtcNow,
                            LastSyncAt = DateTime.UtcNow
                        });
                        count++;
                    }
                    // One save commits every update, removal and insert from the loop together. An
                    // exception inside the loop discards all of them, and the progress count is
                    // reported only after this save succeeds.
                    await _localDb.SaveChangesAsync();
                    OnSyncProgress?.Invoke("Movimientos", count);
                }

                // The sync timestamp is committed only after the local write has been saved. Any
                // return or exception earlier leaves it uncommitted, so the next run asks again
                // from the previous point.
                await CommitSyncTimestampAsync("movimientos");
            }
            catch (Exception ex)
            {
                // The range slice caps the reported message at 80 characters. A 200-character
                // message sends its first 80, and a 30-character one is sent whole. The count sent
                // is 0.
                OnSyncProgress?.Invoke($"Movimientos ERROR: {ex.Message[..Math.Min(80, ex.Message.Length)]}", 0);
            }
        }

        // ============================================================
        // RENGLONES
        // ============================================================
        public async Task DownloadRenglonesAsync()
        {
            // Lines follow the movements flow without the one-time forced reset, using the
            // "renglon" key for both the URL and the timestamp.
            try
            {
                await SetAuthHeader();
                OnSyncStatusChanged?.Invoke("Descargando renglones...");

                var (url, isIncremental) = await BuildSyncUrlAsync("api/sync/renglon", "renglon");
                var response = await _httpClient.GetAsync(url);

                if (!response.IsSuccessStatusCode)
                {
                    if (isIncremental)
                    {
                        // As with movements, a failed incremental request passes DateTime.MinValue
                        // for this key and retries the bare endpoint as a full download.
                        await SetLastSyncTimestampAsync("renglon", DateTime.MinValue);
                        response = await _httpClient.GetAsync("api/sync/renglon");
                        if (!response.IsSuccessStatusCode) return;
                        isIncremental = false;
                    }
                    else { return; }
                }

                var json = await response.Content.ReadAsStringAsync();
                var items = await ParseIncrementalResponseAsync<RenglonSyncDto>(json, "renglon");
                if (items == null) return;

                using (await DbLock.AcquireAsync())
                {
                    // Clearing the tracker under the lock makes the ServerId lookups below read
                    // stored rows rather than entities tracked by an earlier step.
                    _localDb.ChangeTracker.Clear();

                    if (!isIncremental)
                    {
                        // Pending lines survive the reload. Their ids are not checked against the
                        // incoming items, though.
                        var existing = await _localDb.Renglones.Where(r => !r.PendienteSync).ToListAsync();
                        _localDb.Renglones.RemoveRange(existing);
                        await _localDb.SaveChangesAsync();
                    }

                    int count = 0;
                    foreach (var item in items)
                    {
                        if (isIncremental)
                        {
                            var existing = await _localDb.Renglones
                                .FirstOrDefaultAsync(r => r.ServerId == item.Id);
                            if (existing != null)
                            {
                                // Pending lines are counted but left as they are, whatever the
                                // server sends.
                                if (existing.PendienteSync) { count++; continue; }
                                if (item.Baja == true)
                                    _localDb.Renglones.Remove(existing);
                                else
                                {
                                    // MovimientoServerId links the line to its movement by the
                                    // server id, not by a local key. So lines can be stored before
                                    // or without their movement.
                                    existing.MovimientoServerId = item.IdMovimiento;
                                    existing.ArticuloId = item.IdArticulo ?? 0;
                                    // A missing description becomes an empty string, and missing
                                    // ids, quantities and prices become 0.
                                    existing.ArticuloDescripcion = item.Descripcion ?? "";
                                    existing.Cantidad = item.Cantidad ?? 0;
                                    existing.PrecioUnitario = item.Precio ?? 0;
                                    existing.Neto = item.Neto;
                                    existing.IvaId = item.IdIva;
                                    existing.DepositoId = item.IdDeposito;
                                    existing.Descuento = item.Descuento;
                                    existing.PrecioDescuento = item.PrecioDescuento;
                                    existing.Costo = item.Costo;
                                }
                                count++;
                                continue;
                            }
                            else if (item.Baja == true)
                            {
                                count++;
                                continue;
                            }
                        }

                        // Unlike movements, full mode has no existence check before this insert.
                        // Every item reaches it, including one whose ServerId matches a pending
                        // line kept above.
                        await _localDb.Renglones.AddAsync(new LocalRenglon
                        {
                            ServerId = item.Id,
                            MovimientoServerId = item.IdMovimiento,
                            ArticuloId = item.IdArticulo ?? 0,
                            ArticuloDescripcion = item.Descripcion ?? "",
                            Cantidad = item.Cantidad ?? 0,
                            PrecioUnitario = item.Precio ?? 0,
                            Neto = item.Neto,
                            IvaId = item.IdIva,
                            DepositoId = item.IdDeposito,
                            Descuento = item.Descuento,
                            PrecioDescuento = item.PrecioDescuento,
                            Costo = item.Costo,
                            PendienteSync = false
                        });
                        count++;
                    }
                    // All loop changes are saved in one call. The full-mode removal was already
                    // saved separately at the start.
                    await _localDb.SaveChangesAsync();
                    OnSyncProgress?.Invoke("Renglones", count);
                }

                // Reached only after the save above succeeds, so a failed write keeps the old
                // timestamp.
                await CommitSyncTimestampAsync("renglon");
            }
            catch (Exception ex)
            {
                OnSyncProgress?.Invoke($"Renglones ERROR: {ex.Message[..Math.Min(80, ex.Message.Length)]}", 0);
            }
        }

        // ============================================================
        // PAGOS MOVIMIENTOS
        // ============================================================
        public async Task DownloadPagosMovimientosAsync()
        {
            // Payments use the same flow as lines, keyed "pagos_movimientos", with the same retry,
            // pending-row rules and single final save.
            try
            {
                await SetAuthHeader();
                OnSyncStatusChanged?.Invoke("Descargando pagos movimientos...");

                var (url, isIncremental) = await BuildSyncUrlAsync("api/sync/pagos_movimientos", "pagos_movimientos");
                var response = await _httpClient.GetAsync(url);

                if (!response.IsSuccessStatusCode)
                {
                    if (isIncremental)
                    {
                        await SetLastSyncTimestampAsync("pagos_movimientos", DateTime.MinValue);
                        response = await _httpClient.GetAsync("api/sync/pagos_movimientos");
                        if (!response.IsSuccessStatusCode) return;
                        isIncremental = false;
                    }
                    else { return; }
                }

                var json = await response.Content.ReadAsStringAsync();
                var items = await ParseIncrementalResponseAsync<PagoMovimientoSyncDto>(json, "pagos_movimientos");
                if (items == null) return;

                using (await DbLock.AcquireAsync())
                {
                    _localDb.ChangeTracker.Clear();

                    if (!isIncremental)
                    {
                        var existing = await _localDb.PagosMovimientos.Where(p => !p.PendienteSync).ToListAsync();
                        _localDb.PagosMovimientos.RemoveRange(existing);
                        await _localDb.SaveChangesAsync();
                    }

                    int count = 0;
                    foreach (var item in items)
                    {
                        if (isIncremental)
                        {
                            var existing = await _localDb.PagosMovimientos
                                .FirstOrDefaultAsync(p => p.ServerId == item.Id);
                            if (existing != null)
                            {
                                // A pending payment is counted and left untouched, so local edits
                                // stay until they are uploaded.
                                if (existing.PendienteSync) { count++; continue; }
                                if (item.Baja == true)
                                    _localDb.PagosMovimientos.Remove(existing);
                                else
                                {
                                    existing.MovimientoServerId = item.IdMovimiento;
                                    // The server's payment type id is stored as the local payment
                                    // method id. Only Importe falls back to 0 when missing, while
                                    // the other nullable fields are copied as they are.
                                    existing.MedioPagoId = item.IdTipoPago;
                                    existing.Importe = item.Importe ?? 0;
                                    existing.Cotizacion = item.Cotizacion;
                                    existing.ImporteOriginal = item.ImporteOriginal;
                                    existing.TipoPagoNombre = item.TipoPagoNombre;
                                }
                                count++;
                                continue;
                            }
                            else if (item.Baja == true) { count++; continue; }
                        }

                        // Reached by every item in full mode, and in incremental mode only by ids
                        // not stored locally whose Baja is not true.
                        await _localDb.PagosMovimientos.AddAsync(new LocalPagoMovimiento
                        {
                            ServerId = item.Id,
                            MovimientoServerId = item.IdMovimiento,
                            MedioPagoId = item.IdTipoPago,
                            Importe = item.Importe ?? 0,
                            Cotizacion = item.Cotizacion,
                            ImporteOriginal = item.ImporteOriginal,
                            TipoPagoNombre = item.TipoPagoNombre,
                            PendienteSync = false
                        });
                        count++;
                    }
                    await _localDb.SaveChangesAsync();
                    OnSyncProgress?.Invoke("PagosMovimientos", count);
                }

                // Committed only after the payments save succeeds.
                await CommitSyncTimestampAsync("pagos_movimientos");
            }
            catch (Exception ex)
            {
                OnSyncProgress?.Invoke($"PagosMovimientos ERROR: {ex.Message[..Math.Min(80, ex.Message.Length)]}", 0);
            }
        }

        // ============================================================
        // MOVIMIENTOS IMPUESTOS
        // ============================================================
        public async Task DownloadMovimientosImpuestosAsync()
        {
            // Movement taxes repeat the lines flow under the "movimientos_impuestos" key, with the
            // same retry, pending-row rules and single final save.
            try
            {
                await SetAuthHeader();
                OnSyncStatusChanged?.Invoke("Descargando impuestos movimientos...");

                var (url, isIncremental) = await BuildSyncUrlAsync("api/sync/movimientos_impuestos", "movimientos_impuestos");
                var response = await _httpClient.GetAsync(url);

                if (!response.IsSuccessStatusCode)
                {
                    if (isIncremental)
                    {
                        await SetLastSyncTimestampAsync("movimientos_impuestos", DateTime.MinValue);
                        response = await _httpClient.GetAsync("api/sync/movimientos_impuestos");
                        if (!response.IsSuccessStatusCode) return;
                        isIncremental = false;
                    }
                    else { return; }
                }

                var json = await response.Content.ReadAsStringAsync();
                var items = await ParseIncrementalResponseAsync<MovimientoImpuestoSyncDto>(json, "movimientos_impuestos");
                if (items == null) return;

                using (await DbLock.AcquireAsync())
                {
                    _localDb.ChangeTracker.Clear();

                    if (!isIncremental)
                    {
                        var existing = await _localDb.MovimientosImpuestos.Where(mi => !mi.PendienteSync).ToListAsync();
                        _localDb.MovimientosImpuestos.RemoveRange(existing);
                        await _localDb.SaveChangesAsync();
                    }

                    int count = 0;
                    foreach (var item in items)
                    {
                        if (isIncremental)
                        {
                            var existing = await _localDb.MovimientosImpuestos
                                .FirstOrDefaultAsync(mi => mi.ServerId == item.Id);
                            if (existing != null)
                            {
                                // A pending tax row is counted and skipped, so neither an update
                                // nor a removal reaches it.
                                if (existing.PendienteSync) { count++; continue; }
                                if (item.Baja == true)
                                    _localDb.MovimientosImpuestos.Remove(existing);
                                else
                                {
                                    // Only the missing Importe becomes 0. Neto and the ids are
                                    // copied as they are, nulls included.
                                    existing.MovimientoServerId = item.IdMovimiento;
                                    existing.ImpuestoId = item.IdImpuesto;
                                    existing.Neto = item.Neto;
                                    existing.Importe = item.Importe ?? 0;
                                }
                                count++;
                                continue;
                            }
                            else if (item.Baja == true) { count++; continue; }
                        }

                        // New tax rows are linked by the movement's server id and marked as not
                        // pending.
                        await _localDb.MovimientosImpuestos.AddAsync(new LocalMovimientoImpuesto
                        {
                            ServerId = item.Id,
                            MovimientoServerId = item.IdMovimiento,
                            ImpuestoId = item.IdImpuesto,
                            Neto = item.Neto,
                            Importe = item.Importe ?? 0,
                            PendienteSync = false
                        });
                        count++;
                    }
                    await _localDb.SaveChangesAsync();
                    OnSyncProgress?.Invoke("MovimientosImpuestos", count);
                }

                await CommitSyncTimestampAsync("movimientos_impuestos");
            }
            catch (Exception ex)
            {
                OnSyncProgress?.Invoke($"MovimientosImpuestos ERROR: {ex.Message[..Math.Min(80, ex.Message.Length)]}", 0);
            }
        }

        // ============================================================
        // CTAS CTES
        // ============================================================
        public async Task DownloadCtasCtesAsync()
        {
            // Current accounts do not go through BuildSyncUrlAsync or the timestamp helpers. Every
            // run downloads the whole list and reloads it.
            try
            {
                await SetAuthHeader();
                OnSyncStatusChanged?.Invoke("Descargando ctas ctes...");

                // A failed request returns without reporting progress and leaves local rows as
                // they are.
                var ctasResponse = await _httpClient.GetAsync("api/ctas-ctes/sync");
                if (!ctasResponse.IsSuccessStatusCode) return;

                var json = await ctasResponse.Content.ReadAsStringAsync();
                // The body is read as a bare JSON array with the shared JsonOptions, not through
                // ParseIncrementalResponseAsync.
                var items = JsonSerializer.Deserialize<List<CtaCteSyncDtoSync>>(json, JsonOptions);
                // An empty or null list reports 0 and returns before the lock. Local rows are
                // therefore kept rather than wiped when the server sends nothing.
                if (items == null || !items.Any())
                {
                    OnSyncProgress?.Invoke("CtasCtes", 0);
                    return;
                }

                using (await DbLock.AcquireAsync())
                {
                    // Only rows not pending upload are replaced. Items are inserted using the
                    // server Id as the primary key, so items matching a pending local row's Id
                    // are skipped and the local row is kept.
                    var pendientes = await _localDb.CtasCtes.Where(c => c.PendienteSync).Select(c => c.Id).ToListAsync();
                    // The pending ids were collected first, and only rows that are not pending are
                    // removed.
                    var existing = await _localDb.CtasCtes.Where(c => !c.PendienteSync).ToListAsync();
                    _localDb.CtasCtes.RemoveRange(existing);
                    // The removal is saved before inserting, so reusing the same Id values for the
                    // new rows does not clash with rows that are being deleted.
                    await _localDb.SaveChangesAsync();

                    foreach (var item in items)
                    {
                        // Contains scans the list for each item, so the cost grows with pending
                        // rows times items.
                        if (pendientes.Contains(item.Id)) continue;
                        // The server Id becomes the local primary key here, unlike the other
                        // tables, which keep a separate ServerId.
                        await _localDb.CtasCtes.AddAsync(new LocalCtaCte
                        {
                            Id = item.Id,
                            CliprovId = item.IdCliprov,
                            MovimientoId = item.IdMovimiento,
                            Fecha = item.Fecha,
                            FechaVencimiento = item.FechaVencimiento,
                            Cuota = item.Cuota,
                            Importe = item.Importe,
                            OperadorId = item.IdOperador,
                            ReciboId = item.IdRecibo,
                            Estado = item.Estado,
                            IdCtacte = item.IdCtacte,
                            Ready = item.Ready
                        });
                    }
                    await _localDb.SaveChangesAsync();
                    // The reported number is the size of the server list, which includes items
                    // skipped because a pending row holds their Id.
                    OnSyncProgress?.Invoke("CtasCtes", items.Count);
                }
            }
            catch (Exception ex)
            {
                OnSyncProgress?.Invoke($"CtasCtes ERROR: {ex.Message[..Math.Min(80, ex.Message.Length)]}", 0);
            }
        }

        // ============================================================
        // DATOS DEL COMERCIO
        // ============================================================
        public async Task CacheDatosComercioAsync()
        {
            // Errors here are swallowed with no progress event, so a failed download leaves any
            // earlier cached copy in place.
            try
            {
                await SetAuthHeader();
                OnSyncStatusChanged?.Invoke("Descargando datos comercio...");

                // The raw response is cached unparsed, and DownloadLogoAsync later reads it from
                // the cache under the same key.
                var response = await _httpClient.GetAsync("api/datos-comercio");
                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadAsStringAsync();
                    using (await DbLock.AcquireAsync())
                    {
                        // The body is stored under the request path as its key, with a 30-day span
                        // passed to the cache.
                        await _localDb.CacheDataAsync("api/datos-comercio", json, TimeSpan.FromDays(30));
                    }
                }
            }
            catch (Exception)
            { }
        }

        // ============================================================
        // LOGO
        // ============================================================
        public async Task DownloadLogoAsync()
        {
            // Any failure, whether a missing "data" property, bad JSON, network or file error,
            // ends the method silently with no status or progress event.
            try
            {
                string? logoUrl = null;
                // Only the cache read happens under the lock. The network request and the file
                // write run after it is released.
                using (await DbLock.AcquireAsync())
                {
                    var cached = await _localDb.GetCachedDataAsync("api/datos-comercio");
                    if (cached != null)
                    {
                        using var doc = JsonDocument.Parse(cached);
                        // GetProperty throws when "data" is absent, and that is caught below.
                        // "imagen" is checked with TryGetProperty and must be a JSON string.
                        var data = doc.RootElement.GetProperty("data");
                        if (data.TryGetProperty("imagen", out var img) &&
                            img.ValueKind == JsonValueKind.String)
                        {
                            logoUrl = img.GetString();
                        }
                    }
                }

                // With no cached shop data or no image entry, the method stops before announcing
                // the download.
                if (string.IsNullOrEmpty(logoUrl)) return;

                OnSyncStatusChanged?.Invoke("Descargando logo...");

                // A leading slash marks a server-relative path. Resolving it against BaseAddress
                // keeps the base's scheme and host and replaces its path.
                if (logoUrl.StartsWith("/"))
                {
                    var baseUrl = _httpClient.BaseAddress;
                    // Without a BaseAddress the relative string is passed to GetAsync unchanged.
                    // HttpClient then throws, and the catch below absorbs it.
                    if (baseUrl != null)
                        logoUrl = new Uri(baseUrl, logoUrl).ToString();
                }

                // The auth header is set before the image request as well, so the logo can be
                // downloaded from a protected endpoint.
                await SetAuthHeader();
                var response = await _httpClient.GetAsync(logoUrl);
                if (response.IsSuccessStatusCode)
                {
                    var bytes = await response.Content.ReadAsByteArrayAsync();
                    // The bytes are always written to the same file name with a .png extension,
                    // whatever format the server sends.
                    var path = Path.Combine(FileSystem.AppDataDirectory, "logo_empresa.png");
                    // WriteAllBytesAsync replaces any previous logo file. A failed response leaves
                    // the old file as it was.
                    await File.WriteAllBytesAsync(path, bytes);
                }
            }
            catch (Exception)
            { }
        }
    }
}
