/*
 * Downloads the delivery-route snapshot from the server and replaces the local route tables with
 * it, all under `DbLock` and inside one transaction. Before wiping, it keeps the pending photos
 * and unsynced offline collections (negative movement ids) stored on existing stops. It then
 * writes them back onto the incoming stops with matching ids. Route sheets, stops, lines, debt and
 * the reason catalog are all rebuilt from the snapshot.
 */
using System.Linq;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Models = Dalbeto.Maui.Data;

namespace Dalbeto.Maui.Data;

public partial class SyncManager : IDisposable
{
    /// <summary>
    /// A non-success status or a null snapshot returns early and leaves local data untouched. Any
    /// exception is caught and ends the method with no event raised.
    /// </summary>
    public async Task DownloadRepartoAsync()
    {
        try
        {
            // The auth header is applied before the request so the sync endpoint receives
            // credentials.
            await SetAuthHeader();
            OnSyncStatusChanged?.Invoke("Descargando reparto...");
            var response = await _httpClient.GetAsync("api/sync/reparto");

            if (!response.IsSuccessStatusCode) return;

            var json = await response.Content.ReadAsStringAsync();
            // Malformed JSON throws here and lands in the catch, before any local change; a
            // literal `null` body yields a null snapshot.
            var snapshot = System.Text.Json.JsonSerializer.Deserialize<RepartoSnapshotDto>(json, JsonOptions);
            if (snapshot == null) return;

            // The lock is held until the method exits, so reading the pending values and rewriting
            // the tables happen without another `DbLock` holder in between.
            using var _lock = await DbLock.AcquireAsync();

            // Preservar fotos pendientes antes de limpiar tablas locales
            var fotosPendientes = await _localDb.HojasRutaParadas
                .AsNoTracking()
                .Where(p => p.FotoPendiente != null)
                .Select(p => new { p.Id, p.FotoPendiente })
                .ToDictionaryAsync(x => x.Id, x => x.FotoPendiente);

            // Preservar movimientos de cobro pendientes (cobro offline que aún no se sincronizó)
            var cobrosPendientes = await _localDb.HojasRutaParadas
                .AsNoTracking()
                .Where(p => p.IdMovimientoCobro != null && p.IdMovimientoCobro < 0)
                .Select(p => new { p.Id, p.IdMovimientoCobro, p.ImporteCobrado })
                .ToListAsync();

            // The transaction is disposed on exit; if commit was not reached, the deletes and
            // inserts are rolled back.
            await using var tx = await _localDb.Database.BeginTransactionAsync();

            // Limpiar datos anteriores del reparto
            await _localDb.HojasRuta.ExecuteDeleteAsync();
            // Each bulk delete runs straight against SQLite, outside SaveChanges but inside the
            // transaction above. If a later insert fails, the deletes are rolled back.
            await _localDb.HojasRutaParadas.ExecuteDeleteAsync();
            await _localDb.HojasRutaParadasRenglones.ExecuteDeleteAsync();
            await _localDb.HojasRutaParadasDeuda.ExecuteDeleteAsync();
            await _localDb.RepartoMotivos.ExecuteDeleteAsync();
            // `ExecuteDeleteAsync` bypasses the change tracker, so entities still tracked with old
            // keys would clash with the new instances added below under the same ids.
            _localDb.ChangeTracker.Clear();

            // Cabeceras
            foreach (var h in snapshot.Hojas ?? [])
            {
                // `DateTime.UtcNow` is read per row, so `LastSyncAt` can differ slightly between
                // rows of one download.
                await _localDb.HojasRuta.AddAsync(new Models.LocalHojaRuta {
                    Id = h.Id,
                    Fecha = h.Fecha,
                    Pv = h.Pv,
                    Numero = h.Numero,
                    Observacion = h.Observacion,
                    IdOperador = h.IdOperador,
                    Estado = h.Estado,
                    FechaSalida = h.FechaSalida,
                    FechaRegreso = h.FechaRegreso,
                    ObservacionCierre = h.ObservacionCierre,
                    LastSyncAt = DateTime.UtcNow
                });
            }

            // Paradas — preservar fotos pendientes y cobros pendientes del store-and-forward
            foreach (var p in snapshot.Paradas ?? [])
            {
                // Example: local stop 7 holds `IdMovimientoCobro` -3 and `ImporteCobrado` 1500,
                // and the server sends stop 7 with null collection fields; the rebuilt stop keeps
                // -3 and 1500.
                var cobroPendiente = cobrosPendientes.FirstOrDefault(c => c.Id == p.Id);
                // Only stops present in the snapshot get their pending photo or collection back; a
                // pending value on a stop the server no longer sends is dropped with the delete.
                await _localDb.HojasRutaParadas.AddAsync(new Models.LocalHojaRutaParada {
                    Id = p.Id,
                    IdHojaRuta = p.IdHojaRuta,
                    IdMovimiento = p.IdMovimiento,
                    Orden = p.Orden,
                    Estado = p.Estado,
                    IdMotivo = p.IdMotivo,
                    FechaHora = p.FechaHora,
                    ReceptorNombre = p.ReceptorNombre,
                    ReceptorDocumento = p.ReceptorDocumento,
                    Latitud = p.Latitud,
                    Longitud = p.Longitud,
                    FotoUrl = p.FotoUrl,
                    FotoPendiente = fotosPendientes.TryGetValue(p.Id, out var fp) ? fp : null,
                    Observacion = p.Observacion,
                    IdCliprov = p.IdCliprov,
                    ClienteNombre = p.ClienteNombre,
                    Direccion = p.Direccion,
                    Localidad = p.Localidad,
                    Telefono = p.Telefono,
                    ClienteLatitud = p.ClienteLatitud,
                    ClienteLongitud = p.ClienteLongitud,
                    Comprobante = p.Comprobante,
                    Total = p.Total,
                    // Cobros: preservar movimiento local pendiente (id negativo) si existe
                    IdMovimientoCobro = cobroPendiente?.IdMovimientoCobro ?? p.IdMovimientoCobro,
                    ImporteCobrado    = cobroPendiente?.ImporteCobrado    ?? p.ImporteCobrado,
                    SaldoPendiente    = p.SaldoPendiente,
                    SaldoCuentaCorriente = p.SaldoCuentaCorriente,
                    LastSyncAt = DateTime.UtcNow
                });
            }

            // Renglones
            foreach (var r in snapshot.Renglones ?? [])
            {
                await _localDb.HojasRutaParadasRenglones.AddAsync(new Models.LocalHojaRutaParadaRenglon {
                    Id = r.Id,
                    IdParada = r.IdParada,
                    IdRenglon = r.IdRenglon,
                    IdArticulo = r.IdArticulo,
                    Descripcion = r.Descripcion,
                    CantidadPedida = r.CantidadPedida,
                    CantidadEntregada = r.CantidadEntregada,
                    IdMotivo = r.IdMotivo,
                    Observacion = r.Observacion,
                    LastSyncAt = DateTime.UtcNow
                });
            }

            // Deuda de comprobantes de cobranza
            foreach (var d in snapshot.Deuda ?? [])
            {
                // Debt rows carry no `Id` or `LastSyncAt` here.
                await _localDb.HojasRutaParadasDeuda.AddAsync(new Models.LocalHojaRutaParadaDeuda {
                    IdParada = d.IdParada,
                    IdMovimiento = d.IdMovimiento,
                    IdCliprov = d.IdCliprov,
                    Comprobante = d.Comprobante,
                    Fecha = d.Fecha,
                    FechaVencimiento = d.FechaVencimiento,
                    Saldo = d.Saldo
                });
            }

            // Motivos de parada (catálogo para solicitar entrega)
            foreach (var m in snapshot.Motivos ?? [])
            {
                await _localDb.RepartoMotivos.AddAsync(new Models.LocalRepartoMotivo {
                    Id = m.Id,
                    Nombre = m.Nombre,
                    AplicaA = m.AplicaA,
                    Orden = m.Orden,
                    LastSyncAt = DateTime.UtcNow
                });
            }

            // All inserts are written in this single save; if it throws, commit is skipped and the
            // rollback restores the previous tables.
            await _localDb.SaveChangesAsync();
            await tx.CommitAsync();
            // Progress reports the number of stops in the snapshot, or 0 when the list is null.
            OnSyncProgress?.Invoke("Reparto", snapshot.Paradas?.Count ?? 0);
        }
        catch (Exception)
        {
        }
    }
}
