/*
 * Stores the server time of each table's last sync as a row in the local CachedData store,
 * updating that row if it exists or inserting one, all under a lock. Any error is swallowed, so
 * callers never see it.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Dalbeto.Maui.Data;
using Dalbeto.Shared.Models;

namespace Dalbeto.Maui.Data
{
    public partial class SyncManager : IDisposable
    {
        // === Cache helpers ===
        // Persistimos "sync_ts_{tableName}" en la tabla CachedData para delta sync entre sesiones.
        private async Task SetLastSyncTimestampAsync(string tableName, DateTime serverTimestamp)
        {
            try
            {
                // The lock is held until the method returns, so the lookup, the change and the
                // save all run while it is held.
                using var _ = await DbLock.AcquireAsync();
                var existing = await _localDb.CachedData.FirstOrDefaultAsync(c => c.Key == $"sync_ts_{tableName}");
                if (existing != null)
                {
                    // The round-trip "O" format keeps the time's kind and its fractional seconds.
                    existing.Data = serverTimestamp.ToString("O");
                    // Each write pushes expiry a year ahead.
                    existing.ExpiresAt = DateTime.UtcNow.AddDays(365);
                }
                else
                {
                    await _localDb.CachedData.AddAsync(new CachedData
                    {
                        Key = $"sync_ts_{tableName}",
                        Data = serverTimestamp.ToString("O"),
                        ExpiresAt = DateTime.UtcNow.AddDays(365)
                    });
                }
                // One save commits either the update or the insert.
                await _localDb.SaveChangesAsync();
            }
            catch { }
        }
    }
}
