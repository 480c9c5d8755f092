/*
 * Pulls seven reference tables from sync endpoints into the local EF Core database: document
 * types, taxpayer types, client/supplier types, movement types, warehouses, cards and card
 * coupons. Every method takes the same path: set the auth header, get a URL and an incremental
 * flag from BuildSyncUrlAsync, fetch, and fall back to a full download if an incremental request
 * fails. It then parses with ParseIncrementalResponseAsync, writes under DbLock, and commits the
 * sync timestamp. A full download empties the table and inserts every item, while an incremental
 * one updates, removes or inserts row by row. The coupon method keys on ServerId and keeps rows
 * marked PendienteSync, and every method swallows all exceptions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Dalbeto.Shared.Models.DTOs;

namespace Dalbeto.Maui.Data;

public partial class SyncManager : IDisposable
{
    #region Lookups Simples

    /// <summary>
    /// Syncs document types into LocalTipoDocumento, storing Nombre as Descripcion and TipoAfip as
    /// text in CodigoAfip. The method returns normally on HTTP failure, on a null parse result and
    /// on any exception, and in each of those cases the timestamp commit at the end is not reached.
    /// </summary>
    public async Task DownloadTiposDocumentosAsync()
    {
        try
        {

            // Awaited before any request, so both the first GET and the fallback GET below are
            // issued after it completes.
            await SetAuthHeader();
            OnSyncStatusChanged?.Invoke("Descargando tipos documento...");
            // isIncremental comes back with the URL and decides below whether the table is emptied
            // and refilled or patched item by item; the fallback path sets it to false.
            var (url, isIncremental) = await BuildSyncUrlAsync("api/sync/tipos_documentos", "tipos_documentos");
            
            // Only the status code is checked here; a successful response with unusable content is
            // handled by the parse step below.
            var response = await _httpClient.GetAsync(url);
            if (!response.IsSuccessStatusCode)
            {
                // When an incremental request fails, the stored timestamp for this key is reset to
                // DateTime.MinValue and the bare endpoint is requested. If that also fails, the
                // method returns; if it succeeds, isIncremental becomes false so the table is
                // rebuilt. A failed full request just returns and leaves local data untouched.
                if (isIncremental) { await SetLastSyncTimestampAsync("tipos_documentos", DateTime.MinValue); response = await _httpClient.GetAsync("api/sync/tipos_documentos"); if (!response.IsSuccessStatusCode) return; isIncremental = false; } else return;
            }

            var json = await response.Content.ReadAsStringAsync();
            // The key string matches the one used for the URL, the timestamp reset and the commit,
            // so all of them must stay identical.
            var items = await ParseIncrementalResponseAsync<LookupDtoSync>(json, "tipos_documentos");
            // A null result ends the method before any database write or timestamp commit.
            if (items == null) return;

            // The lock is taken only after the network work is done, so it covers just the delete,
            // the per-item lookups and SaveChangesAsync, and it is released before the timestamp
            // commit.
            using (await DbLock.AcquireAsync())
            {
                // ExecuteDeleteAsync runs directly against the database and bypasses the change
                // tracker, so Clear drops entities still tracked from earlier work; without it,
                // the inserts below could collide with stale tracked instances that share an Id.
                if (!isIncremental) { await _localDb.Set<LocalTipoDocumento>().ExecuteDeleteAsync(); _localDb.ChangeTracker.Clear(); }
                // count goes up once for every item received, including removals and skipped
                // deletions, so the reported figure is items handled rather than rows stored.
                int count = 0;
                foreach (var item in items)
            {
                // Convert TipoAfip to string to match local model
                string? tipoAfipStr = item.TipoAfip.HasValue ? item.TipoAfip.Value.ToString(CultureInfo.InvariantCulture) : null;

                // In full mode this block is skipped and every item is inserted, even one with
                // Baja set, because the table was just emptied.
                if (isIncremental)
                {
                    // One query per item. The query reads the database, so it sees rows saved by
                    // earlier syncs but not entities added earlier in this same loop.
                    var existing = await _localDb.Set<LocalTipoDocumento>().FirstOrDefaultAsync(t => t.Id == item.Id);
                    if (existing != null)
                    {
                        // Baja set on the server removes an existing local row; otherwise the
                        // row's fields are overwritten in place. Both branches count the item and
                        // skip the insert.
                        if (item.Baja == true) {
                            _localDb.Set<LocalTipoDocumento>().Remove(existing);
                        } else {
                            existing.Descripcion = item.Nombre ?? "";
                            existing.CodigoAfip = tipoAfipStr;
                            existing.LastSyncAt = DateTime.UtcNow;
                        }
                        count++;
                        continue;
                    } else if (item.Baja == true) {
                        count++;
                        continue;
                    }
                }

                // Reached for every item in full mode, and in incremental mode only for items that
                // are new and not marked Baja.
                await _localDb.Set<LocalTipoDocumento>().AddAsync(new LocalTipoDocumento
                {
                    Id = item.Id,
                    LegacyId = item.LegacyId,
                    Descripcion = item.Nombre ?? "",
                    CodigoAfip = tipoAfipStr,
                    LastSyncAt = DateTime.UtcNow
                });
                count++;
            }
                // All adds, updates and removals from the loop are saved in this single call, so
                // an exception inside the loop stores none of them.
                await _localDb.SaveChangesAsync();
                OnSyncProgress?.Invoke("Tipos Documento", count);
            }
            // Runs after the save and outside the lock; any earlier return or exception skips it.
            await CommitSyncTimestampAsync("tipos_documentos");
        }
        catch (Exception)
        {
            // Error silenciado
        }
    }

    /// <summary>
    /// Same flow as DownloadTiposDocumentosAsync, targeting LocalTipoContribuyente and copying
    /// Nombre into Descripcion and Tipo unchanged.
    /// </summary>
    public async Task DownloadTiposContribuyentesAsync()
    {
        try
        {

            await SetAuthHeader();
            OnSyncStatusChanged?.Invoke("Descargando tipos contribuyente...");
            // This key string is reused for the timestamp reset, the fallback URL, the parse call
            // and the commit below.
            var (url, isIncremental) = await BuildSyncUrlAsync("api/sync/tipos_contibuyentes", "tipos_contibuyentes"); // Nota: typo en la URL del API: contibuyentes
            var response = await _httpClient.GetAsync(url);
            if (!response.IsSuccessStatusCode)
            {
                // Same fallback as for document types: reset to DateTime.MinValue, request the
                // bare endpoint, and rebuild the table if that succeeds.
                if (isIncremental) { await SetLastSyncTimestampAsync("tipos_contibuyentes", DateTime.MinValue); response = await _httpClient.GetAsync("api/sync/tipos_contibuyentes"); if (!response.IsSuccessStatusCode) return; isIncremental = false; } else return;
            }

            var json = await response.Content.ReadAsStringAsync();
            var items = await ParseIncrementalResponseAsync<TipoContribuyenteDtoSync>(json, "tipos_contibuyentes");
            if (items == null) return;

            using (await DbLock.AcquireAsync())
            {
                // Full mode empties LocalTipoContribuyente and clears tracking before reinserting
                // every item.
                if (!isIncremental) { await _localDb.Set<LocalTipoContribuyente>().ExecuteDeleteAsync(); _localDb.ChangeTracker.Clear(); }
                int count = 0;
                foreach (var item in items)
            {
                if (isIncremental)
                {
                    // Existing rows are matched on Id, which takes the server item's Id on insert.
                    var existing = await _localDb.Set<LocalTipoContribuyente>().FirstOrDefaultAsync(t => t.Id == item.Id);
                    if (existing != null)
                    {
                        if (item.Baja == true) {
                            _localDb.Set<LocalTipoContribuyente>().Remove(existing);
                        } else {
                            existing.Descripcion = item.Nombre ?? "";
                            // Tipo is copied as is, with no conversion, unlike CodigoAfip in the
                            // document-type method.
                            existing.Tipo = item.Tipo;
                            existing.LastSyncAt = DateTime.UtcNow;
                        }
                        count++;
                        continue;
                    } else if (item.Baja == true) {
                        count++;
                        continue;
                    }
                }

                await _localDb.Set<LocalTipoContribuyente>().AddAsync(new LocalTipoContribuyente
                {
                    Id = item.Id,
                    LegacyId = item.LegacyId,
                    Descripcion = item.Nombre ?? "",
                    Tipo = item.Tipo,
                    LastSyncAt = DateTime.UtcNow
                });
                count++;
            }
                await _localDb.SaveChangesAsync();
                // Reported only after the save has completed.
                OnSyncProgress?.Invoke("Tipos Contribuyente", count);
            }
            await CommitSyncTimestampAsync("tipos_contibuyentes");
        }
        catch (Exception)
        {
             // Silenciado
        }
    }

    /// <summary>
    /// Syncs client/supplier types into TiposCliprov, deriving the EsCliente and EsProveedor flags
    /// from LegacyId on both update and insert.
    /// </summary>
    public async Task DownloadTiposCliprovAsync()
    {
        try
        {

            await SetAuthHeader();
            OnSyncStatusChanged?.Invoke("Descargando tipos cliente...");
            var (url, isIncremental) = await BuildSyncUrlAsync("api/sync/tipo_cliprov", "tipo_cliprov");
            var response = await _httpClient.GetAsync(url);
            if (!response.IsSuccessStatusCode)
            {
                if (isIncremental) { await SetLastSyncTimestampAsync("tipo_cliprov", DateTime.MinValue); response = await _httpClient.GetAsync("api/sync/tipo_cliprov"); if (!response.IsSuccessStatusCode) return; isIncremental = false; } else return;
            }

            var json = await response.Content.ReadAsStringAsync();
            var items = await ParseIncrementalResponseAsync<TipoCliprovDtoSync>(json, "tipo_cliprov");
            if (items == null) return;

            using (await DbLock.AcquireAsync())
            {
                // Full mode empties TiposCliprov and clears tracking before reinserting.
                if (!isIncremental) { await _localDb.TiposCliprov!.ExecuteDeleteAsync(); _localDb.ChangeTracker.Clear(); }
                int count = 0;
                foreach (var item in items)
                {
                    if (isIncremental)
                    {
                        // Per-item lookup by Id, as in the other lookups.
                        var existing = await _localDb.TiposCliprov?.FirstOrDefaultAsync(t => t.Id == item.Id);
                        if (existing != null)
                        {
                            if (item.Baja == true) {
                                _localDb.TiposCliprov!.Remove(existing);
                            } else {
                                // LegacyId is refreshed on update here, unlike the document and
                                // taxpayer updates, so the flag rule below always uses the
                                // server's current value.
                                existing.LegacyId = item.LegacyId;
                                existing.Descripcion = item.Nombre ?? "";
                                // The flags come only from LegacyId: 1 gives client only, 2 gives
                                // supplier only, 3 gives both, and any other value, such as 4,
                                // gives neither.
                                existing.EsCliente = item.LegacyId == 1 || item.LegacyId == 3;
                                existing.EsProveedor = item.LegacyId == 2 || item.LegacyId == 3;
                                existing.LastSyncAt = DateTime.UtcNow;
                            }
                            count++;
                            continue;
                        } else if (item.Baja == true) {
                            count++;
                            continue;
                        }
                    }

                    // In full mode, items with Baja set are inserted as well, with flags derived
                    // by the same rule.
                    await _localDb.TiposCliprov!.AddAsync(new LocalTipoCliprov
                    {
                        Id = item.Id, 
                        LegacyId = item.LegacyId,
                        Descripcion = item.Nombre ?? "", 
                        EsCliente = item.LegacyId == 1 || item.LegacyId == 3,
                        EsProveedor = item.LegacyId == 2 || item.LegacyId == 3,
                        LastSyncAt = DateTime.UtcNow
                    });
                    count++;
                }
                await _localDb.SaveChangesAsync();
                OnSyncProgress?.Invoke("Tipos Cliente", count);
            }
            // Committed only after the save and outside the lock.
            await CommitSyncTimestampAsync("tipo_cliprov");
        }
        catch (Exception)
        {
            // Silenciado
        }
    }

    /// <summary>
    /// Syncs movement types into TiposMovimientos, copying the comprobante, caja, stock, Resta and
    /// AFIP/IVA fields from each server item.
    /// </summary>
    public async Task DownloadTiposMovimientosAsync()
    {
        try
        {
            await SetAuthHeader();
            OnSyncStatusChanged?.Invoke("Descargando tipos movimientos...");
            var (url, isIncremental) = await BuildSyncUrlAsync("api/sync/tipos_movimientos", "tipos_movimientos");
            var response = await _httpClient.GetAsync(url);
            if (!response.IsSuccessStatusCode)
            {
                // Same fallback to a full request as the other lookups.
                if (isIncremental) { await SetLastSyncTimestampAsync("tipos_movimientos", DateTime.MinValue); response = await _httpClient.GetAsync("api/sync/tipos_movimientos"); if (!response.IsSuccessStatusCode) return; isIncremental = false; } else return;
            }

            var json = await response.Content.ReadAsStringAsync();
            var items = await ParseIncrementalResponseAsync<TipoMovimientoDtoSync>(json, "tipos_movimientos");
            if (items == null) return;

            using (await DbLock.AcquireAsync())
            {
                // Full mode empties TiposMovimientos and clears tracking before reinserting.
                if (!isIncremental) { await _localDb.TiposMovimientos!.ExecuteDeleteAsync(); _localDb.ChangeTracker.Clear(); }
                var count = 0;
                foreach (var item in items)
                {
                    if (isIncremental)
                    {
                        // Per-item lookup by Id; a missing row falls through to the insert below.
                        var existing = await _localDb.TiposMovimientos?.FirstOrDefaultAsync(p => p.Id == item.Id);
                        if (existing != null)
                        {
                           if (item.Baja == true) {
                                _localDb.TiposMovimientos!.Remove(existing);
                           } else {
                                existing.Descripcion = item.Nombre ?? "";
                                existing.LegacyId = item.LegacyId;
                                existing.TipoMov = item.TipoMov;
                                existing.Modelo = item.Modelo;
                                existing.Tipo = item.Tipo;
                                existing.TipoComprobante = item.TipoComprobante;
                                existing.LetraComprobante = item.LetraComprobante;
                                existing.MueveCaja = item.MueveCaja;
                                existing.MueveStock = item.MueveStock;
                                existing.Resta = item.Resta;
                                existing.TipoComprobanteAfip = item.TipoComprobanteAfip;
                                // A null Afip from the server is stored as false, both here and on
                                // insert.
                                existing.Afip = item.Afip ?? false;
                                existing.TipoOperacionIva = item.TipoOperacionIva;
                                existing.ConceptoCompraIva = item.ConceptoCompraIva;
                                // Forced to true because this branch only runs for items without
                                // Baja; deleted ones take the removal branch above.
                                existing.Activo = true;
                                existing.LastSyncAt = DateTime.UtcNow;
                           }
                            count++;
                            continue;
                        } else if (item.Baja == true) {
                            count++;
                            continue;
                        }
                    }

                    // In full mode, items with Baja set are still inserted but with Activo false.
                    // In incremental mode such items never get this far, so every row inserted in
                    // that mode is active.
                    await _localDb.TiposMovimientos!.AddAsync(new LocalTipoMovimiento
                    {
                        Id = item.Id,
                        LegacyId = item.LegacyId,
                        Descripcion = item.Nombre ?? "",
                        TipoMov = item.TipoMov,
                        Modelo = item.Modelo,
                        Tipo = item.Tipo,
                        TipoComprobante = item.TipoComprobante,
                        LetraComprobante = item.LetraComprobante,
                        MueveCaja = item.MueveCaja,
                        MueveStock = item.MueveStock,
                        Resta = item.Resta,
                        TipoComprobanteAfip = item.TipoComprobanteAfip,
                        Afip = item.Afip ?? false,
                        TipoOperacionIva = item.TipoOperacionIva,
                        ConceptoCompraIva = item.ConceptoCompraIva,
                        Activo = item.Baja != true,
                        LastSyncAt = DateTime.UtcNow
                    });
                    count++;
                }
                // One save for the whole batch, as in the other methods.
                await _localDb.SaveChangesAsync();
                OnSyncProgress?.Invoke("Tipos Mov", count);
            }
            // Runs only after a successful save.
            await CommitSyncTimestampAsync("tipos_movimientos");
        }
        catch (Exception)
        {
            // Error silenciado
        }
    }

    /// <summary>
    /// Syncs warehouses into Depositos, storing Id, Nombre as Descripcion and an Activo flag.
    /// </summary>
    public async Task DownloadDepositosAsync()
    {
        try
        {
            await SetAuthHeader();
            OnSyncStatusChanged?.Invoke("Descargando depositos...");
            var (url, isIncremental) = await BuildSyncUrlAsync("api/sync/depositos", "depositos");
            var response = await _httpClient.GetAsync(url);
            if (!response.IsSuccessStatusCode)
            {
                // Same fallback to a full request as the other lookups.
                if (isIncremental) { await SetLastSyncTimestampAsync("depositos", DateTime.MinValue); response = await _httpClient.GetAsync("api/sync/depositos"); if (!response.IsSuccessStatusCode) return; isIncremental = false; } else return;
            }

            var json = await response.Content.ReadAsStringAsync();
            var items = await ParseIncrementalResponseAsync<DepositoDto>(json, "depositos");
            if (items == null) return;

            using (await DbLock.AcquireAsync())
            {
                // Full mode empties Depositos and clears tracking before reinserting.
                if (!isIncremental) { await _localDb.Depositos!.ExecuteDeleteAsync(); _localDb.ChangeTracker.Clear(); }
                var count = 0;
                foreach (var item in items)
                {
                    if (isIncremental)
                    {
                        // Per-item lookup by Id.
                        var existing = await _localDb.Depositos?.FirstOrDefaultAsync(d => d.Id == item.Id);
                        if (existing != null)
                        {
                            if (item.Baja == true) {
                                _localDb.Depositos!.Remove(existing);
                            } else {
                                existing.Descripcion = item.Nombre ?? "";
                                // Always true here, since deleted items take the removal branch.
                                existing.Activo = true; 
                                existing.LastSyncAt = DateTime.UtcNow;
                            }
                            count++;
                            continue;
                        } else if (item.Baja == true) {
                            count++;
                            continue;
                        }
                    }

                    // Activo follows Baja, so a full download keeps server-deleted warehouses as
                    // inactive rows, while an incremental sync removes them.
                    await _localDb.Depositos!.AddAsync(new LocalDeposito
                    {
                        Id = item.Id,
                        Descripcion = item.Nombre ?? "",
                        Activo = item.Baja != true,
                        LastSyncAt = DateTime.UtcNow
                    });
                    count++;
                }
                await _localDb.SaveChangesAsync();
                OnSyncProgress?.Invoke("Depositos", count);
            }
            // Committed only after the save.
            await CommitSyncTimestampAsync("depositos");
        }
        catch (Exception)
        {
            // Error silenciado
        }
    }

    /// <summary>
    /// Syncs cards into Tarjetas with the same fields and rules as DownloadDepositosAsync.
    /// </summary>
    public async Task DownloadTarjetasAsync()
    {
        try
        {
            await SetAuthHeader();
            OnSyncStatusChanged?.Invoke("Descargando tarjetas...");
            var (url, isIncremental) = await BuildSyncUrlAsync("api/sync/tarjetas", "tarjetas");
            var response = await _httpClient.GetAsync(url);
            if (!response.IsSuccessStatusCode)
            {
                // Same fallback to a full request as the other lookups.
                if (isIncremental) { await SetLastSyncTimestampAsync("tarjetas", DateTime.MinValue); response = await _httpClient.GetAsync("api/sync/tarjetas"); if (!response.IsSuccessStatusCode) return; isIncremental = false; } else return;
            }

            var json = await response.Content.ReadAsStringAsync();
            var items = await ParseIncrementalResponseAsync<TarjetaDtoSync>(json, "tarjetas");
            if (items == null) return;

            using (await DbLock.AcquireAsync())
            {
                // Full mode empties Tarjetas and clears tracking before reinserting.
                if (!isIncremental) { await _localDb.Tarjetas!.ExecuteDeleteAsync(); _localDb.ChangeTracker.Clear(); }
                var count = 0;
                foreach (var item in items)
                {
                    if (isIncremental)
                    {
                        var existing = await _localDb.Tarjetas?.FirstOrDefaultAsync(t => t.Id == item.Id);
                        if (existing != null)
                        {
                            if (item.Baja == true) {
                                _localDb.Tarjetas!.Remove(existing);
                            } else {
                                existing.Descripcion = item.Nombre ?? "";
                                // Always true here, since deleted items take the removal branch.
                                existing.Activo = true;
                                existing.LastSyncAt = DateTime.UtcNow;
                            }
                            count++;
                            continue;
                        } else if (item.Baja == true) {
                            count++;
                            continue;
                        }
                    }

                    // As with warehouses, a full download inserts deleted cards with Activo false.
                    await _localDb.Tarjetas!.AddAsync(new LocalTarjeta
                    {
                        Id = item.Id,
                        Descripcion = item.Nombre ?? "",
                        Activo = item.Baja != true,
                        LastSyncAt = DateTime.UtcNow
                    });
                    count++;
                }
                await _localDb.SaveChangesAsync();
                OnSyncProgress?.Invoke("Tarjetas", count);
            }
            // Committed only after the save.
            await CommitSyncTimestampAsync("tarjetas");
        }
        catch (Exception)
        {
            // Error silenciado
        }
    }

    /// <summary>
    /// Syncs card coupons into CuponesTarjetas. Server items are matched on the local ServerId
    /// column rather than Id, and rows with PendienteSync set are kept from deletion and
    /// overwriting in both modes.
    /// </summary>
    public async Task DownloadCuponesTarjetaAsync()
    {
        try
        {
            await SetAuthHeader();
            OnSyncStatusChanged?.Invoke("Descargando cupones de tarjeta...");
            var (url, isIncremental) = await BuildSyncUrlAsync("api/sync/cupones_tarjetas", "cupones_tarjetas");
            var response = await _httpClient.GetAsync(url);
            if (!response.IsSuccessStatusCode)
            {
                // Same fallback to a full request as the other lookups.
                if (isIncremental) { await SetLastSyncTimestampAsync("cupones_tarjetas", DateTime.MinValue); response = await _httpClient.GetAsync("api/sync/cupones_tarjetas"); if (!response.IsSuccessStatusCode) return; isIncremental = false; } else return;
            }

            var json = await response.Content.ReadAsStringAsync();
            var items = await ParseIncrementalResponseAsync<CuponTarjetaDtoSync>(json, "cupones_tarjetas");
            if (items == null) return;

            using (await DbLock.AcquireAsync())
            {
                // SEGURIDAD: Excluir cupones recién cobrados offline (pendientes de sync)
                if (!isIncremental) { await _localDb.CuponesTarjetas!.Where(c => !c.PendienteSync).ExecuteDeleteAsync(); _localDb.ChangeTracker.Clear(); }
                // After the filtered delete, only PendienteSync rows remain, so the loop must
                // avoid inserting server copies of them.
                var count = 0;
                foreach (var item in items)
                {
                    // Example in full mode: if a pending local coupon has ServerId 7 and the
                    // server sends Id 7, the item is counted and skipped, and the local row stays
                    // as it is. Items with no pending match fall through to the insert. This extra
                    // query runs once per item, and only in full mode.
                    if (!isIncremental && await _localDb.CuponesTarjetas!.AnyAsync(c => c.PendienteSync && c.ServerId == item.Id)) { count++; continue; } // No duplicar cupón recién cobrado offline
                    if (isIncremental)
                    {
                        // Incremental lookups also use ServerId, because that column, not Id,
                        // holds the server id for coupons.
                        var existing = await _localDb.CuponesTarjetas?.FirstOrDefaultAsync(c => c.ServerId == item.Id);
                        if (existing != null)
                        {
                            // Checked before Baja, so a server deletion does not remove a pending
                            // local coupon either.
                            if (existing.PendienteSync) { count++; continue; } // No pisar cupón recién cobrado offline
                            if (item.Baja == true) {
                                _localDb.CuponesTarjetas!.Remove(existing);
                            } else {
                                existing.NombreTarjeta = item.Nombre;
                                existing.NroCupon = item.NroCupon;
                                existing.NroLote = item.NroLote;
                                // A null Importe is stored as 0, here and on insert.
                                existing.Importe = item.Importe ?? 0;
                                existing.Fecha = item.Fecha;
                                existing.Tipo = item.Tipo;
                                existing.Letra = item.Letra;
                                existing.Pv = item.Pv;
                                existing.Numero = item.Numero;
                                existing.NombreCliprov = item.NombreCliprov;
                                existing.Estado = item.Estado;
                                existing.LastSyncAt = DateTime.UtcNow;
                            }
                            count++;
                            continue;
                        } else if (item.Baja == true) {
                            count++;
                            continue;
                        }
                    }

                    // New rows take ServerId from the server Id and PendienteSync false, so later
                    // updates, removals and full wipes can touch them; the local Id is not set
                    // here.
                    await _localDb.CuponesTarjetas!.AddAsync(new LocalCuponTarjeta
                    {
                        ServerId = item.Id,
                        NombreTarjeta = item.Nombre,
                        NroCupon = item.NroCupon,
                        NroLote = item.NroLote,
                        Importe = item.Importe ?? 0,
                        Fecha = item.Fecha,
                        Tipo = item.Tipo,
                        Letra = item.Letra,
                        Pv = item.Pv,
                        Numero = item.Numero,
                        NombreCliprov = item.NombreCliprov,
                        Estado = item.Estado,
                        PendienteSync = false,
                        LastSyncAt = DateTime.UtcNow
                    });
                    count++;
                }
                await _localDb.SaveChangesAsync();
                // Skipped pending coupons are included in this count.
                OnSyncProgress?.Invoke("Cupones Tarjeta", count);
            }
            // Committed only after the save and outside the lock; an exception anywhere earlier
            // skips it.
            await CommitSyncTimestampAsync("cupones_tarjetas");
        }
        catch (Exception)
        {
            // Error silenciado
        }
    }

    #endregion
}
