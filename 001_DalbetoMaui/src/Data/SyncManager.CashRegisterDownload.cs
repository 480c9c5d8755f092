/*
 * Downloads cash registers (cajas) from the server and merges them into the local database as one
 * step of a SyncManager sync. It requests a URL built from the last sync timestamp, parses the
 * response, and writes the rows under the shared database lock. Afterwards it merges duplicates
 * and commits the new timestamp.
 */
using Blazored.LocalStorage;
using Microsoft.EntityFrameworkCore;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dalbeto.Maui.Data;

public partial class SyncManager : IDisposable
{
    private async Task DownloadCajasAsync()
    {
        try
        {
            await SetAuthHeader();
            OnSyncStatusChanged?.Invoke("Descargando cajas...");

            var (url, isFirstSync) = await BuildSyncUrlAsync("api/sync/cajas", "cajas");
            var response = await _httpClient.GetAsync(url);
            // When the first request fails and the flag is set, the stored timestamp is reset to
            // DateTime.MinValue and the plain endpoint is retried; a successful retry clears the
            // flag, so the rebuild path below is taken.
            if (!response.IsSuccessStatusCode && isFirstSync)
            {
                await SetLastSyncTimestampAsync("cajas", DateTime.MinValue);
                response = await _httpClient.GetAsync("api/sync/cajas");
                if (response.IsSuccessStatusCode) isFirstSync = false;
            }
            // A failed response ends the method before any local data or timestamp is touched.
            if (!response.IsSuccessStatusCode) return;

            var json = await response.Content.ReadAsStringAsync();
            var cajas = await ParseIncrementalResponseAsync<CajaDtoSync>(json, "cajas");
            if (cajas == null) return;

            using (await DbLock.AcquireAsync())
            {
                // With the flag false, every server-backed row is deleted and rebuilt from the
                // response, while local-only rows (null ServerId) are kept for adoption below.
                if (!isFirstSync) await _localDb.Cajas.Where(c => c.ServerId != null).ExecuteDeleteAsync();
                // ExecuteDeleteAsync bypasses the change tracker, so tracked copies of the deleted
                // rows are cleared to avoid stale entities.
                if (!isFirstSync) _localDb.ChangeTracker.Clear();

                int cajaCount = 0;
                foreach (var item in cajas)
                {
                    if (isFirstSync)
                    {
                        // With the flag set, an existing row with the same ServerId is updated in
                        // place rather than duplicated.
                        var caja = await _localDb.Cajas.FirstOrDefaultAsync(c => c.ServerId == item.Id);
                        if (caja != null)
                        {
                            caja.AgrupadorCaja = item.AgrupadorCaja;
                            caja.AgrupadorCajaNombre = item.AgrupadorCajaNombre;
                            caja.Numero = item.Numero;
                            caja.FechaApertura = item.FechaApertura;
                            caja.FechaCierre = item.FechaCierre;
                            caja.LastSyncAt = DateTime.UtcNow;
                            cajaCount++;
                            continue;
                        }
                    }

                    // Adoptar caja local pendiente si el server coincide por clave natural
                    if (item.FechaCierre == null)
                    {
                        // When several pending local cajas match on grouping and number, the one
                        // with the lowest Id is adopted.
                        var localCaja = await _localDb.Cajas
                            .Where(c => c.ServerId == null &&
                                        c.FechaCierre == null &&
                                        c.AgrupadorCaja == item.AgrupadorCaja &&
                                        c.Numero == item.Numero)
                            .OrderBy(c => c.Id)
                            .FirstOrDefaultAsync();

                        if (localCaja != null)
                        {
                            await AdoptarCajaLocalAsync(localCaja, item.Id, item.Numero, item.FechaCierre);
                            localCaja.AgrupadorCajaNombre = item.AgrupadorCajaNombre;
                            // A null server opening date keeps the local one.
                            localCaja.FechaApertura = item.FechaApertura ?? localCaja.FechaApertura;
                            // This is saved at once because later queries read the database, not
                            // tracked changes, so an adopted row must stop matching ServerId ==
                            // null before the next item.
                            await _localDb.SaveChangesAsync();
                            cajaCount++;
                            continue;
                        }
                    }

                    await _localDb.Cajas.AddAsync(new LocalCaja
                    {
                        ServerId = item.Id,
                        AgrupadorCaja = item.AgrupadorCaja,
                        AgrupadorCajaNombre = item.AgrupadorCajaNombre,
                        Numero = item.Numero,
                        FechaApertura = item.FechaApertura,
                        FechaCierre = item.FechaCierre,
                        PendienteSync = false,
                        LastSyncAt = DateTime.UtcNow
                    });
                    cajaCount++;
                }
                await _localDb.SaveChangesAsync();
                OnSyncProgress?.Invoke("Cajas", cajaCount);
            }

            await MergeCajasDuplicadasAsync();
            // The timestamp is committed only after every earlier step completes; an exception
            // skips it.
            await CommitSyncTimestampAsync("cajas");
        }
        catch (Exception)
        {
        }
    }
}
