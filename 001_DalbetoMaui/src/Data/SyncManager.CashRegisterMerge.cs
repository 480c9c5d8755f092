using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.EntityFrameworkCore;
using Microsoft.Maui.Networking;
using SQLitePCL;
namespace Dalbeto.Maui.Data;

public partial class SyncManager : IDisposable
    {
      async Task<DateTime?> ReadServerTimestampAsync(string tableName)
        {
            try
            {
                using var _ = await DbLock.AcquireAsync();
                var row = await _localDb.CachedData
                    .FirstOrDefaultAsync(c => c.Key == string.Format("sync_ts_{0}", tableName));
                // RoundtripKind keeps the stored Kind, so a UTC value written with "Z" comes back
                // as UTC. A missing or unparsable row gives null, the same as having no sync time.
                if (row != null && DateTime.TryParse(row.Data,
                    System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.RoundtripKind, out var ts))
                    return ts;
            }
            catch { }
            return null;
        }

    /// <summary>Reconcilia las cajas abiertas locales sin ServerId con la cabecera abierta
    /// del servidor que tenga el mismo AgrupadorCaja y Numero: re-apunta sus movimientos
    /// y elimina la cabecera huérfana. No hace nada mientras quede un cierre pendiente.</summary>
    private async Task MergeCajasDuplicadasAsync()
    {
        try
        {
            // The lock is held for the whole pass so sync writes cannot interleave with the
            // re-pointing.
            using var _dbLock = await DbLock.AcquireAsync();
            // 1. Si aún hay un POST /cierre pendiente en la cola, no se reconcilia.
            var hasPendingCierre = await _localDb.SyncQueue
                .AnyAsync(q => !q.IsSynced && q.Method == "POST"
                            && q.Endpoint.StartsWith("api/cajas/") && q.Endpoint.EndsWith("/cierre"));
            // Reconciling is skipped while a closing is still queued. It runs again on a later
            // call, once the queue has drained.
            if (hasPendingCierre) return;

            // 2. Cajas abiertas creadas localmente que nunca recibieron ServerId.
            var huerfanas = await _localDb.Cajas
                .Where(c => c.ServerId == null
                         && c.FechaCierre == null)
                .OrderBy(c => c.Id)
                .ToListAsync();

            if (huerfanas.Any())
            {
                foreach (var huerfana in huerfanas)
                {
                    var serverCaja = await _localDb.Cajas
                        .Where(c => c.ServerId != null
                                 && c.FechaCierre == null
                                 && c.AgrupadorCaja == huerfana.AgrupadorCaja
                                 && c.Numero == huerfana.Numero)
                        .OrderByDescending(c => c.Id)
                        .FirstOrDefaultAsync();

                    // With no matching server header the orphan stays as it is and is retried on a
                    // later run.
                    if (serverCaja?.ServerId is null)
                    {
                        continue;
                    }

                    var movs = await _localDb.Movimientos
                        .Where(m => m.CajaId == huerfana.Id)
                        .ToListAsync();

                    // Movements are re-pointed to the server's ServerId value, not to the local Id
                    // of serverCaja.
                    foreach (var m in movs)
                        m.CajaId = serverCaja.ServerId.Value;

                    _localDb.Cajas.Remove(huerfana);
                    // Each orphan is saved on its own, so an error stops the loop but keeps the
                    // orphans already reconciled.
                    await _localDb.SaveChangesAsync();
                }
            }
        }
        catch (Exception)
        {
        }
    }

    // Deserializa la respuesta de sincronización. Con envoltura
    // {"data":[...],"deleted":[...],"serverTimestamp":"..."} guarda los borrados y el
    // timestamp pendientes de la tabla; si no, la lee como array simple.
    // Devuelve null si el contenido no se puede leer.
    private async Task<List<T>?> ParseIncrementalResponseAsync<T>(string content, string tableName)
    {
        // This is reset before parsing, so a plain array or a failed parse leaves no deleted ids
        // from an earlier table.
        _lastDeletedIds = new List<long>();

        try
        {
            using var doc = JsonDocument.Parse(content);
            var root = doc.RootElement;

            if (root.ValueKind != JsonValueKind.Object)
                return JsonSerializer.Deserialize<List<T>>(content, JsonOptions);

            DateTime? serverTimestamp = null;
            if (root.TryGetProperty("serverTimestamp", out var tsElem)
                && tsElem.ValueKind == JsonValueKind.String
                && DateTime.TryParse(tsElem.GetString(),
                    System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.RoundtripKind, out var ts))
            {
                serverTimestamp = ts;
            }

            if (root.TryGetProperty("deleted", out var deletedElem) && deletedElem.ValueKind == JsonValueKind.Array)
            {
                _lastDeletedIds = JsonSerializer.Deserialize<List<long>>(deletedElem.GetRawText(), JsonOptions) ?? new List<long>();
                // An empty "deleted" array does not overwrite deletions already pending for this
                // table.
                if (_lastDeletedIds.Count > 0)
                    _pendingDeletions[tableName] = _lastDeletedIds;
            }

            List<T>? list = null;
            if (root.TryGetProperty("data", out var dataElem))
                list = JsonSerializer.Deserialize<List<T>>(dataElem.GetRawText(), JsonOptions);

            // The timestamp is only recorded when "data" was read, so a response without data
            // never moves the table's sync time forward.
            if (list != null && serverTimestamp.HasValue)
                _pendingSyncTimestamps[tableName] = serverTimestamp.Value;

            // An object without "data" falls through to the plain-array read. That read throws for
            // an object, so the method returns null.
            if (list != null)
                return list;

            // Por último, array simple.
            return JsonSerializer.Deserialize<List<T>>(content, JsonOptions);
        }
        catch (Exception)
        {
            return null;
        }
    }
}
