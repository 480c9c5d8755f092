/*
 * Reconciles local register and card-coupon rows with server state through _localDb. The adoption
 * path reads IDs from a JSON payload and hands the server's new register to a local register that
 * has no server ID. The cleanup path deletes unsent local coupons only when no matching queued
 * upload remains. Both take DbLock before any query, so checks and writes happen under one hold.
 */
using System.Net.Http.Json;
using Microsoft.EntityFrameworkCore;

namespace Dalbeto.Maui.Data;

public partial class SyncManager : IDisposable
{
    // Adopción segura de la caja si tenemos el remoteId
    public async Task AdoptarCajasDelCierreAsync(System.Text.Json.JsonElement data)
    {
        try
        {
            var cajaCerradaIdElement = SyncManager.GetFlexProperty(data, "cajaCerradaId");
            var nuevaCajaIdElement = SyncManager.GetFlexProperty(data, "nuevaCajaId");
            var nuevaCajaNumberElement = SyncManager.GetFlexProperty(data, "nuevaCajaNumero");

            // A missing or non-numeric value becomes 0, which later means "absent"; for example,
            // "nuevaCajaId": "15" as a string yields 0 and nothing is adopted.
            long cajaCerradaId = cajaCerradaIdElement != null && cajaCerradaIdElement.Value.ValueKind == System.Text.Json.JsonValueKind.Number ? cajaCerradaIdElement.Value.GetInt64() : 0;
            long nuevaCajaId = nuevaCajaIdElement != null && nuevaCajaIdElement.Value.ValueKind == System.Text.Json.JsonValueKind.Number ? nuevaCajaIdElement.Value.GetInt64() : 0;
            decimal? nuevaCajaNumero = nuevaCajaNumberElement != null && nuevaCajaNumberElement.Value.ValueKind == System.Text.Json.JsonValueKind.Number ? nuevaCajaNumberElement.Value.GetDecimal() : (decimal?)null;

            if (nuevaCajaId != 0)
            {
                using (await DbLock.AcquireAsync())
                {
                    // If a local register already carries this server ID, the method skips
                    // adoption, so the same payload applied twice adopts only once.
                    var alreadyAdopted = await _localDb.Cajas.AnyAsync(c => c.ServerId == nuevaCajaId);
                    if (!alreadyAdopted)
                    {
                        LocalCaja? cajaCerrada = null;
                        if (cajaCerradaId != 0)
                        {
                            cajaCerrada = await _localDb.Cajas.FirstOrDefaultAsync(c => c.ServerId == cajaCerradaId);
                        }
                        
                        if (cajaCerrada != null)
                        {
                            // This picks the lowest-Id unsynced register in the same AgrupadorCaja
                            // that was created after the closed one. For example, with a closed Id
                            // of 5 and candidates 7 and 9, it picks 7.
                            var huerfana = await _localDb.Cajas.Where(c => c.ServerId == null && c.AgrupadorCaja == cajaCerrada.AgrupadorCaja && c.Id > cajaCerrada.Id).OrderBy(c => c.Id).FirstOrDefaultAsync();
                            if (huerfana != null)
                            {
                                // This call runs while DbLock is still held.
                                await AdoptarCajaLocalAsync(huerfana, nuevaCajaId, nuevaCajaNumero, null);
                            }
                        }
                    }
                }
            }
        }
        catch { }
    }

    // Elimina cupones de tarjeta locales sin sincronizar cuando no hay envíos pendientes en la cola
    private async Task CleanupSyncedTempCuponesAsync()
    {
        try
        {
            using (await DbLock.AcquireAsync())
            {
                // If any Renglones row has MovimientoServerId equal to 1, the method returns
                // before anything is deleted.
                var hayRenglonesPendientes = await _localDb.Renglones.AnyAsync(r => r.MovimientoServerId == 1);
                if (hayRenglonesPendientes)
                {
                    return;
                }

                // Only unsynced POST entries to the coupons endpoint block the cleanup.
                var hayCuponesEnCola = await _localDb.SyncQueue.AnyAsync(s => !s.IsSynced && s.Method == "POST" && s.Endpoint == "api/tarjetas/cupones");
                if (!hayCuponesEnCola)
                {
                    var cuponesHuerfanos = await _localDb.CuponesTarjetas
                        .Where(c => c.PendienteSync && c.ServerId == null)
                        .ToListAsync();

                    if (cuponesHuerfanos.Any())
                    {
                        _localDb.CuponesTarjetas.RemoveRange(cuponesHuerfanos);
                        await _localDb.SaveChangesAsync();
                    }
                }
            }
        }
        catch { }
    }
}
