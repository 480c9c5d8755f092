/*
 * Pulls six reference tables (permissions, payment types, exchange rates, floors, tables and
 * rubros) from the server's sync endpoints into the local EF Core context, with every method
 * following the same sequence. Each one sets the auth header, gets a URL and an incremental flag
 * from BuildSyncUrlAsync, parses the body with ParseIncrementalResponseAsync, and then writes the
 * rows while holding DbLock. Full mode empties the local table first, while incremental mode
 * merges rows by Id. CommitSyncTimestampAsync runs only after the batch is saved, and any
 * exception ends the method without reaching the caller.
 */
using System.Collections.Concurrent;
using System.Data.Common;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Models = Dalbeto.Maui.Data;

namespace Dalbeto.Maui.Data
{
    /// <summary>
    /// Sincronización entre servidor remoto y SQLite local.
    /// </summary>
    public partial class SyncManager : IDisposable
    {
        // --- Download methods (server → local) ---

        public async Task DownloadPermisosAsync()
        {
            // Downloads permission rows. Unlike the other downloads here, Baja is never examined:
            // every received item is either updated in place or inserted, so this method removes
            // local rows only when it wipes the table in full mode.
            try
            {
                // Runs before any request, so both the first GetAsync and the fallback GetAsync
                // below are sent after it.
                await SetAuthHeader();
                OnSyncStatusChanged?.Invoke("Descargando permisos...");
                // isIncremental decides the whole write strategy below: true means merge each item
                // by Id, false means wipe the table and reload it from the response.
                var (url, isIncremental) = await BuildSyncUrlAsync("api/sync/permisos", "permisos");
                var response = await _httpClient.GetAsync(url);
                // A failed incremental request gets one retry against the bare endpoint, after
                // DateTime.MinValue is passed as this key's timestamp. A failed full request
                // simply returns, leaving local rows as they were and committing no timestamp.
                if (!response.IsSuccessStatusCode)
                {
                    if (isIncremental)
                    {
                        await SetLastSyncTimestampAsync("permisos", DateTime.MinValue);
                        response = await _httpClient.GetAsync("api/sync/permisos");
                        if (!response.IsSuccessStatusCode) return;
                        // From here on the response is treated as a full snapshot, so the table is
                        // cleared before the items are inserted.
                        isIncremental = false;
                    }
                    else return;
                }

                var rawJson = await response.Content.ReadAsStringAsync();
                // The table key is passed along with the body. A null result ends the method
                // before the lock is taken, so no row changes and no timestamp is committed.
                var items = await ParseIncrementalResponseAsync<PermisoDtoSync>(rawJson, "permisos");
                if (items == null) return;

                // Only the database writes run inside DbLock. The HTTP calls above stay outside
                // it, so waiting on the network does not hold the lock.
                using (await DbLock.AcquireAsync())
                {
                    if (!isIncremental)
                    {
                        // The delete goes through the change tracker and is saved at once, so the
                        // deleted entities are detached before new instances with the same Ids are
                        // tracked by the inserts below.
                        _localDb.Permisos.RemoveRange(_localDb.Permisos);
                        await _localDb.SaveChangesAsync();
                    }

                    int count = 0;
                    foreach (var item in items)
                    {
                        if (isIncremental)
                        {
                            // In incremental mode each Id is looked up in the database, one query
                            // per item. A match is overwritten field by field and then skips the
                            // insert through continue.
                            var existing = await _localDb.Permisos.FirstOrDefaultAsync(p => p.Id == item.Id);
                            if (existing != null)
                            {
                                existing.Usuario = item.Usuario;
                                existing.Empresa = item.Empresa;
                                existing.Categoria = item.Categoria;
                                existing.Grupo = item.Grupo;
                                existing.Numero = item.Numero;
                                // A null Permiso is stored as "S", both here and in the insert
                                // below.
                                existing.Permiso = item.Permiso ?? "S";
                                // LastSyncAt records the local UTC time at which the row was
                                // written, not a value from the server.
                                existing.LastSyncAt = DateTime.UtcNow;
                                count++;
                                continue;
                            }
                        }
                        // Reached for every item in full mode, and in incremental mode only for
                        // Ids with no local row.
                        await _localDb.Permisos.AddAsync(new Models.LocalPermiso
                        {
                            Id = item.Id,
                            Usuario = item.Usuario,
                            Empresa = item.Empresa,
                            Categoria = item.Categoria,
                            Grupo = item.Grupo,
                            Numero = item.Numero,
                            Permiso = item.Permiso ?? "S",
                            LastSyncAt = DateTime.UtcNow
                        });
                        count++;
                    }
                    // The whole batch is written with a single SaveChangesAsync. count covers
                    // updated and inserted rows alike.
                    await _localDb.SaveChangesAsync();
                    // Progress is raised inside the locked block, before DbLock is released.
                    OnSyncProgress?.Invoke("Permisos", count);
                }
                // Reached only when the request, the parse and the save have all completed. Every
                // early return and every caught exception skips it.
                await CommitSyncTimestampAsync("permisos");
            }
            catch (Exception)
            {
            }
        }

        public async Task DownloadTiposPagosAsync()
        {
            // Downloads payment types. Here the server's Baja flag matters: it removes or skips
            // rows in incremental mode and sets Activo to false in full mode.
            try
            {
                await SetAuthHeader();
                OnSyncStatusChanged?.Invoke("Descargando tipos de pago...");
                // Uses the same request, fallback and parse sequence as DownloadPermisosAsync,
                // under the key "tipos_pagos".
                var (url, isIncremental) = await BuildSyncUrlAsync("api/sync/tipos_pagos", "tipos_pagos");
                var response = await _httpClient.GetAsync(url);
                if (!response.IsSuccessStatusCode)
                {
                    if (isIncremental)
                    {
                        await SetLastSyncTimestampAsync("tipos_pagos", DateTime.MinValue);
                        response = await _httpClient.GetAsync("api/sync/tipos_pagos");
                        if (!response.IsSuccessStatusCode) return;
                        isIncremental = false;
                    }
                    else return;
                }

                var rawJson = await response.Content.ReadAsStringAsync();
                var items = await ParseIncrementalResponseAsync<TiposPagoDtoSync>(rawJson, "tipos_pagos");
                if (items == null) return;

                // Action names are fetched from a fixed endpoint to fill in AccionNombre when a
                // payment type arrives without one. Any failure here, including a duplicate Id
                // that makes ToDictionary throw, is caught and leaves the map empty, so the
                // download continues with only the names the DTOs carry.
                var accionesMap = new Dictionary<long, string>();
                try {
                    var accResponse = await _httpClient.GetAsync("api/accionespagos");
                    if (accResponse.IsSuccessStatusCode) {
                        var accJson = await accResponse.Content.ReadAsStringAsync();
                        var accItems = JsonSerializer.Deserialize<List<AccionPagoDtoSync>>(accJson, JsonOptions);
                        if (accItems != null)
                            accionesMap = accItems.ToDictionary(a => a.Id, a => a.Nombre ?? "");
                    }
                } catch(Exception) { }

                using (await DbLock.AcquireAsync())
                {
                    if (!isIncremental)
                    {
                        // ExecuteDeleteAsync sends the DELETE straight to the database and
                        // bypasses the change tracker. ChangeTracker.Clear then drops any entities
                        // still tracked, so stale instances cannot collide with re-added rows that
                        // have the same Ids.
                        await _localDb.TiposPagos.ExecuteDeleteAsync();
                        _localDb.ChangeTracker.Clear();
                    }

                    int count = 0;
                    foreach (var item in items)
                    {
                        // The DTO's own name takes precedence, and the map is consulted only when
                        // that name is null or empty and IdAccion has a value. Example:
                        // AccionNombre "" with IdAccion 4 and a map holding {4: "A"} stores "A",
                        // while an IdAccion absent from the map keeps the empty string.
                        var accionNombre = item.AccionNombre;
                        if (string.IsNullOrEmpty(accionNombre) && item.IdAccion.HasValue)
                        {
                            if (accionesMap.ContainsKey(item.IdAccion.Value))
                                accionNombre = accionesMap[item.IdAccion.Value];
                        }

                        if (isIncremental)
                        {
                            var existing = await _localDb.TiposPagos.FirstOrDefaultAsync(t => t.Id == item.Id);
                            if (existing != null)
                            {
                                // A matched row flagged Baja is deleted locally. Any other match
                                // is overwritten and set back to Activo true, so a type re-enabled
                                // on the server becomes active again here.
                                if (item.Baja == true)
                                    _localDb.TiposPagos.Remove(existing);
                                else
                                {
                                    existing.Descripcion = item.Nombre ?? "";
                                    existing.Imagen = item.Imagen;
                                    existing.IdMoneda = item.IdMoneda;
                                    existing.IdAccion = item.IdAccion;
                                    existing.Tipo = item.Tipo;
                                    existing.MonedaNombre = item.MonedaNombre;
                                    existing.AccionNombre = accionNombre;
                                    existing.Activo = true;
                                    existing.LastSyncAt = DateTime.UtcNow;
                                }
                                count++;
                                continue;
                            }
                            else if (item.Baja == true) { count++; continue; }
                        }

                        // In full mode, Baja items are still inserted but with Activo false, so
                        // they stay in the table marked inactive.
                        await _localDb.TiposPagos.AddAsync(new Models.LocalTipoPago
                        {
                            Id = item.Id,
                            Descripcion = item.Nombre ?? "",
                            Imagen = item.Imagen,
                            IdMoneda = item.IdMoneda,
                            IdAccion = item.IdAccion,
                            Tipo = item.Tipo,
                            MonedaNombre = item.MonedaNombre,
                            AccionNombre = accionNombre,
                            Activo = item.Baja != true,
                            LastSyncAt = DateTime.UtcNow
                        });
                        count++;
                    }
                    await _localDb.SaveChangesAsync();
                    OnSyncProgress?.Invoke("Tipos Pago", count);
                }
                await CommitSyncTimestampAsync("tipos_pagos");
            }
            catch (Exception)
            {
            }
        }

        public async Task DownloadCotizacionesAsync()
        {
            // Downloads exchange rates. In incremental mode a matched Baja item deletes its local
            // row, and an unmatched one is counted and skipped.
            try
            {
                await SetAuthHeader();
                OnSyncStatusChanged?.Invoke("Descargando cotizaciones...");
                // Uses the same request, fallback and parse sequence as the other downloads, under
                // the key "cotizaciones".
                var (url, isIncremental) = await BuildSyncUrlAsync("api/sync/cotizaciones", "cotizaciones");
                var response = await _httpClient.GetAsync(url);
                if (!response.IsSuccessStatusCode)
                {
                    if (isIncremental)
                    {
                        await SetLastSyncTimestampAsync("cotizaciones", DateTime.MinValue);
                        response = await _httpClient.GetAsync("api/sync/cotizaciones");
                        if (!response.IsSuccessStatusCode) return;
                        isIncremental = false;
                    }
                    else return;
                }

                var rawJson = await response.Content.ReadAsStringAsync();
                var items = await ParseIncrementalResponseAsync<CotizacionDtoSync>(rawJson, "cotizaciones");
                if (items == null) return;

                using (await DbLock.AcquireAsync())
                {
                    if (!isIncremental)
                    {
                        await _localDb.Cotizaciones.ExecuteDeleteAsync();
                        _localDb.ChangeTracker.Clear();
                    }

                    int count = 0;
                    foreach (var item in items)
                    {
                        if (isIncremental)
                        {
                            var existing = await _localDb.Cotizaciones.FirstOrDefaultAsync(c => c.Id == item.Id);
                            if (existing != null)
                            {
                                if (item.Baja == true)
                                    _localDb.Cotizaciones.Remove(existing);
                                else
                                {
                                    // Nullable server values collapse to 0. A missing currency Id
                                    // becomes MonedaId 0 and a missing rate becomes Valor 0, while
                                    // MonedaSecundariaId keeps its null.
                                    existing.MonedaId = item.IdMoneda ?? 0;
                                    existing.MonedaSecundariaId = item.IdMonedaSecundaria;
                                    existing.Valor = item.Cotizacion ?? 0;
                                    existing.Tipo = item.Tipo;
                                    existing.MonedaNombre = item.MonedaNombre;
                                    existing.LastSyncAt = DateTime.UtcNow;
                                }
                                count++;
                                continue;
                            }
                            else if (item.Baja == true) { count++; continue; }
                        }

                        // In full mode flagged rates are skipped, since there is no Activo flag
                        // to mark them.
                        if (item.Baja == true) { count++; continue; }
                        // Reached only for items not flagged Baja, and in incremental mode only
                        // when no local row had that Id.
                        await _localDb.Cotizaciones.AddAsync(new Models.LocalCotizacion
                        {
                            Id = item.Id,
                            MonedaId = item.IdMoneda ?? 0,
                            MonedaSecundariaId = item.IdMonedaSecundaria,
                            Valor = item.Cotizacion ?? 0,
                            Tipo = item.Tipo,
                            MonedaNombre = item.MonedaNombre,
                            LastSyncAt = DateTime.UtcNow
                        });
                        count++;
                    }
                    await _localDb.SaveChangesAsync();
                    // Like the other methods, count includes removed and skipped Baja items, not
                    // only stored rows.
                    OnSyncProgress?.Invoke("Cotizaciones", count);
                }
                await CommitSyncTimestampAsync("cotizaciones");
            }
            catch (Exception)
            {
            }
        }

        public async Task DownloadMesasPisosAsync()
        {
            // Downloads floor rows, with the same Baja rules as payment types: delete or skip in
            // incremental mode, insert as inactive in full mode.
            try
            {
                await SetAuthHeader();
                OnSyncStatusChanged?.Invoke("Descargando pisos...");
                // Uses the same request, fallback and parse sequence as the other downloads, under
                // the key "mesas_pisos".
                var (url, isIncremental) = await BuildSyncUrlAsync("api/sync/mesas_pisos", "mesas_pisos");
                var response = await _httpClient.GetAsync(url);
                if (!response.IsSuccessStatusCode)
                {
                    if (isIncremental)
                    {
                        await SetLastSyncTimestampAsync("mesas_pisos", DateTime.MinValue);
                        response = await _httpClient.GetAsync("api/sync/mesas_pisos");
                        if (!response.IsSuccessStatusCode) return;
                        isIncremental = false;
                    }
                    else return;
                }

                var rawJson = await response.Content.ReadAsStringAsync();
                var items = await ParseIncrementalResponseAsync<MesaPisoDtoSync>(rawJson, "mesas_pisos");
                if (items == null) return;

                using (await DbLock.AcquireAsync())
                {
                    if (!isIncremental)
                    {
                        await _localDb.MesasPisos.ExecuteDeleteAsync();
                        _localDb.ChangeTracker.Clear();
                    }

                    int count = 0;
                    foreach (var item in items)
                    {
                        if (isIncremental)
                        {
                            var existing = await _localDb.MesasPisos.FirstOrDefaultAsync(p => p.Id == item.Id);
                            if (existing != null)
                            {
                                if (item.Baja == true)
                                    _localDb.MesasPisos.Remove(existing);
                                else
                                {
                                    // A null Nombre becomes an empty Descripcion. Ancho, Alto and
                                    // Color are copied exactly as received.
                                    existing.Descripcion = item.Nombre ?? "";
                                    existing.Ancho = item.Ancho;
                                    existing.Alto = item.Alto;
                                    existing.Color = item.Color;
                                    existing.Activo = true;
                                    existing.LastSyncAt = DateTime.UtcNow;
                                }
                                count++;
                                continue;
                            }
                            else if (item.Baja == true) { count++; continue; }
                        }

                        await _localDb.MesasPisos.AddAsync(new Models.LocalMesaPiso
                        {
                            Id = item.Id,
                            Descripcion = item.Nombre ?? "",
                            Ancho = item.Ancho,
                            Alto = item.Alto,
                            Color = item.Color,
                            Activo = item.Baja != true,
                            LastSyncAt = DateTime.UtcNow
                        });
                        count++;
                    }
                    await _localDb.SaveChangesAsync();
                    OnSyncProgress?.Invoke("Pisos", count);
                }
                await CommitSyncTimestampAsync("mesas_pisos");
            }
            catch (Exception)
            {
            }
        }

        public async Task DownloadMesasAsync()
        {
            // Downloads table rows. IdPiso is copied into PisoId as received, with no lookup
            // against the local MesasPisos rows, so the two downloads can run in either order.
            try
            {
                await SetAuthHeader();
                OnSyncStatusChanged?.Invoke("Descargando mesas...");
                // Uses the same request, fallback and parse sequence as the other downloads, under
                // the key "mesas".
                var (url, isIncremental) = await BuildSyncUrlAsync("api/sync/mesas", "mesas");
                var response = await _httpClient.GetAsync(url);
                if (!response.IsSuccessStatusCode)
                {
                    if (isIncremental)
                    {
                        await SetLastSyncTimestampAsync("mesas", DateTime.MinValue);
                        response = await _httpClient.GetAsync("api/sync/mesas");
                        if (!response.IsSuccessStatusCode) return;
                        isIncremental = false;
                    }
                    else return;
                }

                var rawJson = await response.Content.ReadAsStringAsync();
                var items = await ParseIncrementalResponseAsync<MesaDtoSync>(rawJson, "mesas");
                if (items == null) return;

                using (await DbLock.AcquireAsync())
                {
                    if (!isIncremental)
                    {
                        await _localDb.Mesas.ExecuteDeleteAsync();
                        _localDb.ChangeTracker.Clear();
                    }

                    int count = 0;
                    foreach (var item in items)
                    {
                        if (isIncremental)
                        {
                            var existing = await _localDb.Mesas.FirstOrDefaultAsync(m => m.Id == item.Id);
                            if (existing != null)
                            {
                                if (item.Baja == true)
                                    _localDb.Mesas.Remove(existing);
                                else
                                {
                                    existing.Numero = item.Numero;
                                    // Descripcion is filled from Numero, becoming an empty string
                                    // when Numero is null, so both fields hold the same text.
                                    existing.Descripcion = item.Numero ?? "";
                                    existing.PisoId = item.IdPiso;
                                    existing.PosicionX = item.PosicionX;
                                    existing.PosicionY = item.PosicionY;
                                    existing.Ancho = item.Ancho;
                                    existing.Alto = item.Alto;
                                    existing.Forma = item.Forma;
                                    // A null Capacidad is stored as 0. Position, size, shape,
                                    // rotation and the reservation fields are copied as received.
                                    existing.Capacidad = item.Capacidad ?? 0;
                                    existing.Rotacion = item.Rotacion;
                                    existing.Color = item.Color;
                                    existing.IdArticuloReserva = item.IdArticuloReserva;
                                    existing.AdmiteReservas = item.AdmiteReservas;
                                    existing.Activo = true;
                                    existing.LastSyncAt = DateTime.UtcNow;
                                }
                                count++;
                                continue;
                            }
                            else if (item.Baja == true) { count++; continue; }
                        }

                        // The insert mirrors the update field by field. A field added to one
                        // branch must also be added to the other, or newly inserted and updated
                        // rows will differ.
                        await _localDb.Mesas.AddAsync(new Models.LocalMesa
                        {
                            Id = item.Id,
                            Numero = item.Numero,
                            Descripcion = item.Numero ?? "",
                            PisoId = item.IdPiso,
                            PosicionX = item.PosicionX,
                            PosicionY = item.PosicionY,
                            Ancho = item.Ancho,
                            Alto = item.Alto,
                            Forma = item.Forma,
                            Capacidad = item.Capacidad ?? 0,
                            Rotacion = item.Rotacion,
                            Color = item.Color,
                            IdArticuloReserva = item.IdArticuloReserva,
                            AdmiteReservas = item.AdmiteReservas,
                            Activo = item.Baja != true,
                            LastSyncAt = DateTime.UtcNow
                        });
                        count++;
                    }
                    await _localDb.SaveChangesAsync();
                    // Progress is reported under the label "Mesas", counting every processed item,
                    // including skipped Baja ones.
                    OnSyncProgress?.Invoke("Mesas", count);
                }
                await CommitSyncTimestampAsync("mesas");
            }
            catch (Exception)
            {
            }
        }

        public async Task DownloadRubrosArticulosAsync()
        {
            // Downloads rubros_articulos rows, each linked to a group through IdGrupo, with the
            // same Baja rules as the floor and table downloads.
            try
            {
                await SetAuthHeader();
                OnSyncStatusChanged?.Invoke("Descargando rubros...");
                // Uses the same request, fallback and parse sequence as the other downloads, under
                // the key "rubros_articulos".
                var (url, isIncremental) = await BuildSyncUrlAsync("api/sync/rubros_articulos", "rubros_articulos");
                var response = await _httpClient.GetAsync(url);
                if (!response.IsSuccessStatusCode)
                {
                    if (isIncremental)
                    {
                        await SetLastSyncTimestampAsync("rubros_articulos", DateTime.MinValue);
                        response = await _httpClient.GetAsync("api/sync/rubros_articulos");
                        if (!response.IsSuccessStatusCode) return;
                        isIncremental = false;
                    }
                    else return;
                }

                var rawJson = await response.Content.ReadAsStringAsync();
                var items = await ParseIncrementalResponseAsync<RubroArticuloDtoSync>(rawJson, "rubros_articulos");
                if (items == null) return;

                using (await DbLock.AcquireAsync())
                {
                    if (!isIncremental)
                    {
                        await _localDb.RubrosArticulos.ExecuteDeleteAsync();
                        _localDb.ChangeTracker.Clear();
                    }

                    int count = 0;
                    foreach (var item in items)
                    {
                        if (isIncremental)
                        {
                            var existing = await _localDb.RubrosArticulos.FirstOrDefaultAsync(r => r.Id == item.Id);
                            if (existing != null)
                            {
                                if (item.Baja == true)
                                    _localDb.RubrosArticulos.Remove(existing);
                                else
                                {
                                    // GrupoId and GrupoNombre both come from this DTO. The stored
                                    // group name is whatever the server sent with the item, not a
                                    // lookup against any local group rows.
                                    existing.GrupoId = item.IdGrupo;
                                    existing.Descripcion = item.Nombre ?? "";
                                    existing.Imagen = item.Imagen;
                                    existing.GrupoNombre = item.GrupoNombre;
                                    existing.Activo = true;
                                    existing.LastSyncAt = DateTime.UtcNow;
                                }
                                count++;
                                continue;
                            }
                            else if (item.Baja == true) { count++; continue; }
                        }

                        // In full mode every item lands here. In incremental mode only Ids with no
                        // local row and no Baja flag do.
                        await _localDb.RubrosArticulos.AddAsync(new Models.LocalRubroArticulo
                        {
                            Id = item.Id,
                            GrupoId = item.IdGrupo,
                            Descripcion = item.Nombre ?? "",
                            Imagen = item.Imagen,
                            GrupoNombre = item.GrupoNombre,
                            Activo = item.Baja != true,
                            LastSyncAt = DateTime.UtcNow
                        });
                        count++;
                    }
                    await _localDb.SaveChangesAsync();
                    OnSyncProgress?.Invoke("Rubros", count);
                }
                // The timestamp commit happens after the lock is released and only after the save
                // succeeded, the same as in the other downloads.
                await CommitSyncTimestampAsync("rubros_articulos");
            }
            catch (Exception)
            {
            }
        }
    }
}
