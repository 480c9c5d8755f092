/*
 * Refreshes eight local reference tables from matching api/sync endpoints, and every method runs
 * the same sequence. It sets the auth header, then requests the URL that BuildSyncUrlAsync
 * returns, which may be incremental. If an incremental request fails, it falls back once to a full
 * download. It parses the body with ParseIncrementalResponseAsync and then writes to the local EF
 * Core context while holding DbLock. A full download empties the table and inserts every item,
 * while an incremental one updates, removes or inserts row by row. Each table's changes go out in
 * one final SaveChangesAsync, and CommitSyncTimestampAsync runs only after that save succeeds.
 */
using System.Net.Http.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Dalbeto.Shared.Models.DTOs;

namespace Dalbeto.Maui.Data;

public partial class SyncManager : IDisposable
{
    /// <summary>
    /// Syncs payment methods. The other seven methods follow this template, so the notes here on
    /// the fallback, the lock, the count and the Baja handling apply to them unless their own
    /// comments say otherwise.
    /// </summary>
    public async Task DownloadMediosPagosAsync()
    {
        // Any exception from HTTP, parsing or the database is swallowed by the empty catch at the
        // end. The method then returns normally to its caller, and CommitSyncTimestampAsync is not
        // reached.
        try
        {
            await SetAuthHeader();
            // Status text is raised before any request, so listeners see it even when the download
            // then fails.
            OnSyncStatusChanged?.Invoke("Descargando medios de pago...");

            // BuildSyncUrlAsync returns both the URL and whether it is incremental. The key
            // "medios_pagos" names this table's timestamp and must match the keys passed to
            // SetLastSyncTimestampAsync, ParseIncrementalResponseAsync and
            // CommitSyncTimestampAsync below.
            var (url, isIncremental) = await BuildSyncUrlAsync("api/sync/medios_pagos", "medios_pagos");
            var response = await _httpClient.GetAsync(url);
            if (!response.IsSuccessStatusCode)
            {
                // Only an incremental request gets a second chance. The stored timestamp is reset
                // to DateTime.MinValue, and the bare endpoint, without anything BuildSyncUrlAsync
                // added, is requested instead. If that also fails, the method returns with the
                // timestamp left at MinValue and the table untouched.
                if (isIncremental)
                {
                    await SetLastSyncTimestampAsync("medios_pagos", DateTime.MinValue);
                    response = await _httpClient.GetAsync("api/sync/medios_pagos");
                    if (!response.IsSuccessStatusCode) return;
                    // From here on the response is treated as a full set, so the table is emptied
                    // before inserting.
                    isIncremental = false;
                }
                else
                {
                    // A failed full request leaves both the local rows and the stored timestamp as
                    // they were.
                    return;
                }
            }

            var json = await response.Content.ReadAsStringAsync();
            // The table key is passed to the parser as well; a null result means there is nothing
            // to apply.
            var items = await ParseIncrementalResponseAsync<MediosPagoDtoSync>(json, "medios_pagos");
            // Returning here happens before the lock is taken, so no rows change and no timestamp
            // is committed.
            if (items is null) return;

            // The lock is held across the delete, the whole loop and the final save. Other code
            // awaiting DbLock.AcquireAsync therefore waits until the table has been fully
            // rewritten.
            using (await DbLock.AcquireAsync())
            {
                if (!isIncremental)
                {
                    // ExecuteDeleteAsync sends a DELETE straight to the database, outside the
                    // change tracker. It takes effect at once, not at the SaveChangesAsync below,
                    // so if anything later throws, the table stays empty.
                    await _localDb.MediosPagos.ExecuteDeleteAsync();
                    // Clearing the tracker drops entities this context loaded earlier. Without it,
                    // adding a new LocalMedioPago whose Id matches a still-tracked one would throw
                    // an identity conflict.
                    _localDb.ChangeTracker.Clear();
                }

                // count tallies items handled, not rows written. For example, with A new, B
                // existing and C new but Baja in incremental mode, A is inserted, B is updated and
                // C is skipped, yet count is 3.
                int count = 0;
                foreach (var item in items)
                {
                    if (isIncremental)
                    {
                        // This queries the database, so rows added earlier in this same loop are
                        // not found. If a payload lists one Id twice, the second AddAsync throws,
                        // the catch swallows it, and nothing from the loop is saved.
                        var existing = await _localDb.MediosPagos.FirstOrDefaultAsync(m => m.Id == item.Id);
                        if (existing is not null)
                        {
                            // A Baja flag on a known row deletes it outright instead of marking it
                            // inactive.
                            if (item.Baja == true)
                                _localDb.MediosPagos.Remove(existing);
                            else
                            {
                                existing.Descripcion = item.Nombre ?? "";
                                existing.IdCategoria = item.IdCategoria;
                                existing.Imagen = item.Imagen;
                                // An updated row is always set active, because a Baja item never
                                // reaches this branch.
                                existing.Activo = true;
                                existing.LastSyncAt = DateTime.UtcNow;
                            }
                            count++;
                            continue;
                        }
                        // An unknown item already flagged Baja is skipped, so incremental mode
                        // never creates rows for deleted records.
                        if (item.Baja == true) { count++; continue; }
                    }
                    // Reached for every item in full mode, and for unknown non-Baja items in
                    // incremental mode. In full mode a Baja item is still inserted, with Activo
                    // false.
                    await _localDb.MediosPagos.AddAsync(new LocalMedioPago
                    {
                        Id = item.Id,
                        Descripcion = item.Nombre ?? "",
                        IdCategoria = item.IdCategoria,
                        Imagen = item.Imagen,
                        Activo = item.Baja != true,
                        LastSyncAt = DateTime.UtcNow
                    });
                    count++;
                }
                // One save writes every insert, update and removal from the loop. If it throws, EF
                // Core's default transaction leaves none of them stored, and the commit below is
                // skipped.
                await _localDb.SaveChangesAsync();
                // Progress is reported inside the lock, only after the save has succeeded.
                OnSyncProgress?.Invoke("Medios Pago", count);
            }
            // Runs after the lock is released and only when every earlier step succeeded. After a
            // failed run, the stored timestamp stays at whatever value it held before this call,
            // or at MinValue after a failed fallback.
            await CommitSyncTimestampAsync("medios_pagos");
        }
        catch (Exception) { }
    }

    /// <summary>
    /// Syncs sellers under the "vendedores" key with the same flow and ExecuteDeleteAsync reset as
    /// payment methods; only the copied fields differ.
    /// </summary>
    public async Task DownloadVendedoresAsync()
    {
        try
        {
            await SetAuthHeader();
            OnSyncStatusChanged?.Invoke("Descargando vendedores...");

            var (url, isIncremental) = await BuildSyncUrlAsync("api/sync/vendedores", "vendedores");
            var response = await _httpClient.GetAsync(url);
            if (!response.IsSuccessStatusCode)
            {
                if (isIncremental)
                {
                    await SetLastSyncTimestampAsync("vendedores", DateTime.MinValue);
                    response = await _httpClient.GetAsync("api/sync/vendedores");
                    if (!response.IsSuccessStatusCode) return;
                    isIncremental = false;
                }
                else
                {
                    return;
                }
            }

            var json = await response.Content.ReadAsStringAsync();
            var items = await ParseIncrementalResponseAsync<VendedorDtoSync>(json, "vendedores");
            if (items is null) return;

            using (await DbLock.AcquireAsync())
            {
                if (!isIncremental)
                {
                    // As with payment methods, this DELETE is already applied if the later save
                    // throws, and the tracker clear prevents key conflicts with the inserts.
                    await _localDb.Vendedores.ExecuteDeleteAsync();
                    _localDb.ChangeTracker.Clear();
                }

                int count = 0;
                foreach (var item in items)
                {
                    if (isIncremental)
                    {
                        var existing = await _localDb.Vendedores.FirstOrDefaultAsync(v => v.Id == item.Id);
                        if (existing is not null)
                        {
                            if (item.Baja == true)
                                _localDb.Vendedores.Remove(existing);
                            else
                            {
                                // The update branch and the insert below copy the same fields,
                                // Codigo and Nombre; a new column has to be added in both places.
                                existing.Codigo = item.Codigo;
                                existing.Nombre = item.Nombre ?? "";
                                existing.Activo = true;
                                existing.LastSyncAt = DateTime.UtcNow;
                            }
                            count++;
                            continue;
                        }
                        // As above, an unknown seller flagged Baja is skipped, but a full download
                        // would insert it as inactive.
                        if (item.Baja == true) { count++; continue; }
                    }
                    await _localDb.Vendedores.AddAsync(new LocalVendedor
                    {
                        Id = item.Id,
                        Codigo = item.Codigo,
                        Nombre = item.Nombre ?? "",
                        Activo = item.Baja != true,
                        LastSyncAt = DateTime.UtcNow
                    });
                    count++;
                }
                await _localDb.SaveChangesAsync();
                // The progress label is independent of the "vendedores" timestamp key; changing
                // one does not affect the other.
                OnSyncProgress?.Invoke("Vendedores", count);
            }
            await CommitSyncTimestampAsync("vendedores");
        }
        catch (Exception) { }
    }

    /// <summary>
    /// Syncs points of sale under "puestos" with the same flow; this table carries the most
    /// columns.
    /// </summary>
    public async Task DownloadPuestosAsync()
    {
        try
        {
            await SetAuthHeader();
            OnSyncStatusChanged?.Invoke("Descargando puestos...");

            var (url, isIncremental) = await BuildSyncUrlAsync("api/sync/puestos", "puestos");
            var response = await _httpClient.GetAsync(url);
            if (!response.IsSuccessStatusCode)
            {
                if (isIncremental)
                {
                    await SetLastSyncTimestampAsync("puestos", DateTime.MinValue);
                    response = await _httpClient.GetAsync("api/sync/puestos");
                    if (!response.IsSuccessStatusCode) return;
                    isIncremental = false;
                }
                else
                {
                    return;
                }
            }

            var json = await response.Content.ReadAsStringAsync();
            var items = await ParseIncrementalResponseAsync<PuestoDto>(json, "puestos");
            if (items is null) return;

            using (await DbLock.AcquireAsync())
            {
                if (!isIncremental)
                {
                    // The same immediate DELETE and tracker clear apply here before the inserts.
                    await _localDb.Puestos.ExecuteDeleteAsync();
                    _localDb.ChangeTracker.Clear();
                }

                int count = 0;
                foreach (var item in items)
                {
                    if (isIncremental)
                    {
                        var existing = await _localDb.Puestos.FirstOrDefaultAsync(p => p.Id == item.Id);
                        if (existing is not null)
                        {
                            if (item.Baja == true)
                                _localDb.Puestos.Remove(existing);
                            else
                            {
                                // These eighteen assignments must stay in step with the
                                // initializer in the insert below. A field copied in only one
                                // place would go stale either on incremental updates or on full
                                // downloads.
                                existing.LegacyId = item.LegacyId;
                                existing.Pv = item.Pv;
                                existing.AgrupadoCaja = item.AgrupadoCaja;
                                existing.AgrupadoCajaNombre = item.AgrupadoCajaNombre;
                                existing.IdMoneda = item.IdMoneda;
                                existing.IdCuentaBancaria = item.IdCuentaBancaria;
                                existing.LimiteFacturaMipyme = item.LimiteFacturaMipyme;
                                existing.TipoPv = item.TipoPv;
                                existing.IdMarcaControlador = item.IdMarcaControlador;
                                existing.IdModeloControlador = item.IdModeloControlador;
                                existing.CfPuerto = item.CfPuerto;
                                existing.CfVelocidad = item.CfVelocidad;
                                existing.MercadoPagoUserId = item.MercadoPagoUserId;
                                existing.MercadoPagoExternalId = item.MercadoPagoExternalId;
                                existing.MercadoPagoAccessToken = item.MercadoPagoAccessToken;
                                existing.MercadoPagoQr = item.MercadoPagoQr;
                                existing.PaywayApiKey = item.PaywayApiKey;
                                existing.PaywayIdTerminal = item.PaywayIdTerminal;
                                existing.Activo = true;
                                existing.LastSyncAt = DateTime.UtcNow;
                            }
                            count++;
                            continue;
                        }
                        // Unknown Baja points of sale are skipped in incremental mode, matching
                        // the other tables.
                        if (item.Baja == true) { count++; continue; }
                    }
                    await _localDb.Puestos.AddAsync(new LocalPuesto
                    {
                        Id = item.Id,
                        LegacyId = item.LegacyId,
                        Pv = item.Pv,
                        AgrupadoCaja = item.AgrupadoCaja,
                        AgrupadoCajaNombre = item.AgrupadoCajaNombre,
                        IdMoneda = item.IdMoneda,
                        IdCuentaBancaria = item.IdCuentaBancaria,
                        LimiteFacturaMipyme = item.LimiteFacturaMipyme,
                        TipoPv = item.TipoPv,
                        IdMarcaControlador = item.IdMarcaControlador,
                        IdModeloControlador = item.IdModeloControlador,
                        CfPuerto = item.CfPuerto,
                        CfVelocidad = item.CfVelocidad,
                        MercadoPagoUserId = item.MercadoPagoUserId,
                        MercadoPagoExternalId = item.MercadoPagoExternalId,
                        MercadoPagoAccessToken = item.MercadoPagoAccessToken,
                        MercadoPagoQr = item.MercadoPagoQr,
                        PaywayApiKey = item.PaywayApiKey,
                        PaywayIdTerminal = item.PaywayIdTerminal,
                        Activo = item.Baja != true,
                        LastSyncAt = DateTime.UtcNow
                    });
                    count++;
                }
                await _localDb.SaveChangesAsync();
                // The count includes skipped and removed items, as in every method here.
                OnSyncProgress?.Invoke("Puestos", count);
            }
            await CommitSyncTimestampAsync("puestos");
        }
        catch (Exception) { }
    }

    /// <summary>
    /// Syncs per point-of-sale report names. Rows are matched by the pair IdPuesto and
    /// IdTipoMovimiento rather than by an Id, and this entity has no Activo or LastSyncAt column.
    /// </summary>
    public async Task DownloadReportesPuntoVentaAsync()
    {
        try
        {
            await SetAuthHeader();
            OnSyncStatusChanged?.Invoke("Descargando reportes por puesto...");

            var (url, isIncremental) = await BuildSyncUrlAsync("api/sync/reportes_punto_venta", "reportes_punto_venta");
            var response = await _httpClient.GetAsync(url);
            if (!response.IsSuccessStatusCode)
            {
                if (isIncremental)
                {
                    await SetLastSyncTimestampAsync("reportes_punto_venta", DateTime.MinValue);
                    response = await _httpClient.GetAsync("api/sync/reportes_punto_venta");
                    if (!response.IsSuccessStatusCode) return;
                    isIncremental = false;
                }
                else
                {
                    return;
                }
            }

            var json = await response.Content.ReadAsStringAsync();
            var items = await ParseIncrementalResponseAsync<ReportePvDtoSync>(json, "reportes_punto_venta");
            if (items is null) return;

            using (await DbLock.AcquireAsync())
            {
                if (!isIncremental)
                {
                    // The full reset goes through the change tracker here. RemoveRange marks every
                    // loaded row deleted, and the save right after issues the deletes, so they are
                    // already stored even if the later save fails.
                    _localDb.ReportesPuntoVenta.RemoveRange(_localDb.ReportesPuntoVenta);
                    await _localDb.SaveChangesAsync();
                }

                int count = 0;
                foreach (var item in items)
                {
                    if (isIncremental)
                    {
                        // Matching uses both values. For example, an item with IdPuesto 5 and
                        // IdTipoMovimiento 2 finds only the row that holds both, not one with
                        // IdPuesto 5 and IdTipoMovimiento 3.
                        var existing = await _localDb.ReportesPuntoVenta.FirstOrDefaultAsync(r => r.IdPuesto == item.IdPuesto && r.IdTipoMovimiento == item.IdTipoMovimiento);
                        if (existing is not null)
                        {
                            if (item.Baja == true)
                                _localDb.ReportesPuntoVenta.Remove(existing);
                            else
                            {
                                // NombreReporte is the only value that can change, since the two
                                // key fields are what matched the row.
                                existing.NombreReporte = item.NombreReporte;
                            }
                            count++;
                            continue;
                        }
                        if (item.Baja == true) { count++; continue; }
                    }
                    // Nothing records the Baja flag, so in full mode a Baja item is inserted like
                    // any other and looks like a normal row.
                    await _localDb.ReportesPuntoVenta.AddAsync(new LocalReportePuntoVenta
                    {
                        IdPuesto = item.IdPuesto,
                        IdTipoMovimiento = item.IdTipoMovimiento,
                        NombreReporte = item.NombreReporte
                    });
                    count++;
                }
                await _localDb.SaveChangesAsync();
                OnSyncProgress?.Invoke("ReportesPuntoVenta", count);
            }
            await CommitSyncTimestampAsync("reportes_punto_venta");
        }
        catch (Exception) { }
    }

    /// <summary>
    /// Syncs controller brands with the RemoveRange reset used for reports, matching by Id and
    /// copying only Nombre and LastSyncAt.
    /// </summary>
    public async Task DownloadMarcasControladoresAsync()
    {
        try
        {
            await SetAuthHeader();
            OnSyncStatusChanged?.Invoke("Descargando marcas controladores...");

            var (url, isIncremental) = await BuildSyncUrlAsync("api/sync/marcas_controladores", "marcas_controladores");
            var response = await _httpClient.GetAsync(url);
            if (!response.IsSuccessStatusCode)
            {
                if (isIncremental)
                {
                    await SetLastSyncTimestampAsync("marcas_controladores", DateTime.MinValue);
                    response = await _httpClient.GetAsync("api/sync/marcas_controladores");
                    if (!response.IsSuccessStatusCode) return;
                    isIncremental = false;
                }
                else
                {
                    return;
                }
            }

            var json = await response.Content.ReadAsStringAsync();
            var items = await ParseIncrementalResponseAsync<LookupDtoSync>(json, "marcas_controladores");
            if (items is null) return;

            using (await DbLock.AcquireAsync())
            {
                if (!isIncremental)
                {
                    _localDb.MarcasControladores.RemoveRange(_localDb.MarcasControladores);
                    // Deletions are saved before the loop begins, so they persist even if the
                    // inserts later fail.
                    await _localDb.SaveChangesAsync();
                }

                int count = 0;
                foreach (var item in items)
                {
                    if (isIncremental)
                    {
                        var existing = await _localDb.MarcasControladores.FirstOrDefaultAsync(m => m.Id == item.Id);
                        if (existing is not null)
                        {
                            if (item.Baja == true)
                                _localDb.MarcasControladores.Remove(existing);
                            else
                            {
                                // There is no Activo column, so an update only refreshes the name
                                // and sync time.
                                existing.Nombre = item.Nombre;
                                existing.LastSyncAt = DateTime.UtcNow;
                            }
                            count++;
                            continue;
                        }
                        if (item.Baja == true) { count++; continue; }
                    }
                    // As with reports, full mode inserts Baja items as ordinary rows because
                    // nothing stores the flag.
                    await _localDb.MarcasControladores.AddAsync(new LocalMarcaControlador
                    {
                        Id = item.Id,
                        Nombre = item.Nombre,
                        LastSyncAt = DateTime.UtcNow
                    });
                    count++;
                }
                await _localDb.SaveChangesAsync();
                OnSyncProgress?.Invoke("MarcasControladores", count);
            }
            await CommitSyncTimestampAsync("marcas_controladores");
        }
        catch (Exception) { }
    }

    /// <summary>
    /// Syncs controller models the same way as brands, adding the link to a brand.
    /// </summary>
    public async Task DownloadModelosControladoresAsync()
    {
        try
        {
            await SetAuthHeader();
            OnSyncStatusChanged?.Invoke("Descargando modelos controladores...");

            var (url, isIncremental) = await BuildSyncUrlAsync("api/sync/modelos_controladores", "modelos_controladores");
            var response = await _httpClient.GetAsync(url);
            if (!response.IsSuccessStatusCode)
            {
                if (isIncremental)
                {
                    await SetLastSyncTimestampAsync("modelos_controladores", DateTime.MinValue);
                    response = await _httpClient.GetAsync("api/sync/modelos_controladores");
                    if (!response.IsSuccessStatusCode) return;
                    isIncremental = false;
                }
                else
                {
                    return;
                }
            }

            var json = await response.Content.ReadAsStringAsync();
            var items = await ParseIncrementalResponseAsync<ModeloControladorDtoSync>(json, "modelos_controladores");
            if (items is null) return;

            using (await DbLock.AcquireAsync())
            {
                if (!isIncremental)
                {
                    _localDb.ModelosControladores.RemoveRange(_localDb.ModelosControladores);
                    // As for brands, these deletions are committed before any new model is added.
                    await _localDb.SaveChangesAsync();
                }

                int count = 0;
                foreach (var item in items)
                {
                    if (isIncremental)
                    {
                        var existing = await _localDb.ModelosControladores.FirstOrDefaultAsync(m => m.Id == item.Id);
                        if (existing is not null)
                        {
                            if (item.Baja == true)
                                _localDb.ModelosControladores.Remove(existing);
                            else
                            {
                                // A missing IdMarca is stored as 0. For example, an item with Id 7
                                // and IdMarca null becomes model 7 with MarcaId 0, the same as in
                                // the insert below.
                                existing.MarcaId = item.IdMarca ?? 0;
                                existing.Nombre = item.Nombre;
                                existing.LastSyncAt = DateTime.UtcNow;
                            }
                            count++;
                            continue;
                        }
                        if (item.Baja == true) { count++; continue; }
                    }
                    await _localDb.ModelosControladores.AddAsync(new LocalModeloControlador
                    {
                        Id = item.Id,
                        MarcaId = item.IdMarca ?? 0,
                        Nombre = item.Nombre,
                        LastSyncAt = DateTime.UtcNow
                    });
                    count++;
                }
                await _localDb.SaveChangesAsync();
                OnSyncProgress?.Invoke("ModelosControladores", count);
            }
            await CommitSyncTimestampAsync("modelos_controladores");
        }
        catch (Exception) { }
    }

    /// <summary>
    /// Syncs currencies with the ExecuteDeleteAsync reset. Nombre maps to Descripcion and Sigla
    /// maps to Simbolo, the same renaming in both update and insert.
    /// </summary>
    public async Task DownloadMonedasAsync()
    {
        try
        {
            await SetAuthHeader();
            OnSyncStatusChanged?.Invoke("Descargando monedas...");

            var (url, isIncremental) = await BuildSyncUrlAsync("api/sync/monedas", "monedas");
            var response = await _httpClient.GetAsync(url);
            if (!response.IsSuccessStatusCode)
            {
                if (isIncremental)
                {
                    await SetLastSyncTimestampAsync("monedas", DateTime.MinValue);
                    response = await _httpClient.GetAsync("api/sync/monedas");
                    if (!response.IsSuccessStatusCode) return;
                    isIncremental = false;
                }
                else
                {
                    return;
                }
            }

            var json = await response.Content.ReadAsStringAsync();
            var items = await ParseIncrementalResponseAsync<MonedaDtoSync>(json, "monedas");
            if (items is null) return;

            using (await DbLock.AcquireAsync())
            {
                if (!isIncremental)
                {
                    // This DELETE is applied at once, so currencies are missing locally if
                    // anything after it throws.
                    await _localDb.Monedas.ExecuteDeleteAsync();
                    _localDb.ChangeTracker.Clear();
                }

                int count = 0;
                foreach (var item in items)
                {
                    if (isIncremental)
                    {
                        var existing = await _localDb.Monedas.FirstOrDefaultAsync(m => m.Id == item.Id);
                        if (existing is not null)
                        {
                            if (item.Baja == true)
                                _localDb.Monedas.Remove(existing);
                            else
                            {
                                // A null Nombre is stored as an empty string, never as null.
                                existing.Descripcion = item.Nombre ?? "";
                                existing.Simbolo = item.Sigla;
                                existing.Imagen = item.Imagen;
                                existing.Activo = true;
                                existing.LastSyncAt = DateTime.UtcNow;
                            }
                            count++;
                            continue;
                        }
                        if (item.Baja == true) { count++; continue; }
                    }
                    await _localDb.Monedas.AddAsync(new LocalMoneda
                    {
                        Id = item.Id,
                        Descripcion = item.Nombre ?? "",
                        Simbolo = item.Sigla,
                        Imagen = item.Imagen,
                        Activo = item.Baja != true,
                        LastSyncAt = DateTime.UtcNow
                    });
                    count++;
                }
                await _localDb.SaveChangesAsync();
                OnSyncProgress?.Invoke("Monedas", count);
            }
            await CommitSyncTimestampAsync("monedas");
        }
        catch (Exception) { }
    }

    /// <summary>
    /// Syncs cash-box groupers under "agrupadores_cajas". Unlike every other method here, it never
    /// reads Baja.
    /// </summary>
    public async Task DownloadAgrupadoresCajasAsync()
    {
        try
        {
            await SetAuthHeader();
            OnSyncStatusChanged?.Invoke("Descargando agrupadores caja...");

            var (url, isIncremental) = await BuildSyncUrlAsync("api/sync/agrupadores_cajas", "agrupadores_cajas");
            var response = await _httpClient.GetAsync(url);
            if (!response.IsSuccessStatusCode)
            {
                if (isIncremental)
                {
                    await SetLastSyncTimestampAsync("agrupadores_cajas", DateTime.MinValue);
                    response = await _httpClient.GetAsync("api/sync/agrupadores_cajas");
                    if (!response.IsSuccessStatusCode) return;
                    isIncremental = false;
                }
                else
                {
                    return;
                }
            }

            var json = await response.Content.ReadAsStringAsync();
            var items = await ParseIncrementalResponseAsync<AgrupadorCajaDtoSync>(json, "agrupadores_cajas");
            if (items is null) return;

            using (await DbLock.AcquireAsync())
            {
                if (!isIncremental)
                {
                    // Same immediate DELETE and tracker clear as the other ExecuteDeleteAsync
                    // tables.
                    await _localDb.AgrupadoresCajas.ExecuteDeleteAsync();
                    _localDb.ChangeTracker.Clear();
                }

                int count = 0;
                foreach (var item in items)
                {
                    if (isIncremental)
                    {
                        var existing = await _localDb.AgrupadoresCajas.FirstOrDefaultAsync(a => a.Id == item.Id);
                        if (existing is not null)
                        {
                            // An existing row is always updated and set active, even when the item
                            // is flagged Baja, because this branch has no removal path.
                            existing.Nombre = item.Nombre ?? "";
                            existing.Transporte = item.Transporte;
                            existing.Activo = true;
                            existing.LastSyncAt = DateTime.UtcNow;
                            count++;
                            continue;
                        }
                    }
                    // Every new item is inserted with Activo true in both modes, so a grouper the
                    // server marks Baja is still stored as active.
                    await _localDb.AgrupadoresCajas.AddAsync(new LocalAgrupadorCaja
                    {
                        Id = item.Id,
                        Nombre = item.Nombre ?? "",
                        Transporte = item.Transporte,
                        Activo = true,
                        LastSyncAt = DateTime.UtcNow
                    });
                    count++;
                }
                await _localDb.SaveChangesAsync();
                // The count here equals the number of items, since none is skipped or removed.
                OnSyncProgress?.Invoke("Agrupadores Caja", count);
            }
            // Committed like the others, only after the save has succeeded.
            await CommitSyncTimestampAsync("agrupadores_cajas");
        }
        catch (Exception) { }
    }
}
