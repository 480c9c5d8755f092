/*
 * Records cash-register entries and exits, carries a closed register's payments into a new
 * register, and uploads delivery-stop photos. Entries and exits call AddMovimientoAsync with a
 * movement type and voucher type. The exit-with-payments variant snapshots the pending payments in
 * _tempPagos and returns them with the motive, amount and post read from the request. When a
 * register closes, CrearTransporteLocalAsync sums its payments per payment method and writes one
 * CIX movement, with one payment per method, into the new register. Stop photos go to the server
 * when it is reachable; otherwise they are saved to disk and the stop is flagged as pending, with
 * database writes done under DbLock.
 */
using System.Linq.Expressions;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.Maui.Storage;
using Dalbeto.Maui.Data;
using Dalbeto.Shared.Models;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.Maui.Services;

/// <summary>
/// Implementación híbrida de IDataService.
/// Lee de SQLite local y encola operaciones de escritura para sincronizar con el servidor.
/// Si hay conexión al servidor, intenta la operación directamente.
/// </summary>
public partial class HybridDataService : IDataService
{
    /// <summary>
    /// CAI-110: Crea un CEX y devuelve los datos del egreso junto con un snapshot de los pagos aplicados.
    /// </summary>
    private async Task<(object CierreResult, object ExtraData)> HandleLocalCajaEgresoWithPagosAsync(object data)
    {
        // Snapshot de pagos antes de crear el CEX
        var pagosSnapshot = _tempPagos
            .Select(p => (
                MedioPagoId: p.IdTipoPago,
                Importe: p.Importe ?? 0m,
                ImporteOriginal: p.ImporteOriginal ?? p.Importe ?? 0m,
                Cotizacion: p.Cotizacion ?? 1m))
            .ToList();

        // The snapshot is taken before the movement is created, so the returned payments show
        // _tempPagos as it stood when this call began.
        var cexResult = await AddMovimientoAsync("CEX", "E", data);

        // Extraer motivo, importe e idPuesto del data original
        var json = JsonSerializer.Deserialize<JsonElement>(
            JsonSerializer.Serialize(data, JsonOptions), JsonOptions);
        // Converting data to JSON and back lets any object be read by property name.
        // TryGetProperty is case-sensitive, so a field not serialized exactly as motivo or importe
        // gives an empty motive or a zero amount.
        var motivo  = json.TryGetProperty("motivo",   out var mv) ? mv.GetString() : "";
        // GetDecimal throws if importe is present but is not a JSON number.
        var importe = json.TryGetProperty("importe",  out var iv) ? iv.GetDecimal() : 0m;
        // A missing idPuesto and an explicit JSON null both give a null post.
        long? idPuesto = json.TryGetProperty("idPuesto", out var pv) && pv.ValueKind != JsonValueKind.Null
            ? pv.GetInt64() : null;

        // The named tuple is returned boxed as object, so callers must read it back with the same
        // element names and types.
        var extraData = (Motivo: motivo, Importe: importe,
                         IdPuesto: idPuesto, PagosSnapshot: pagosSnapshot);
        return (cexResult, extraData)!;
    }

    /// <summary>
    /// Cash entries use movement type CIX with voucher type I.
    /// </summary>
    private async Task<object> HandleLocalCajaIngresoAsync(object data)
        => await AddMovimientoAsync("CIX", "I", data);

    /// <summary>
    /// Cash exits use movement type CEX with voucher type E.
    /// </summary>
    private async Task<object> HandleLocalCajaEgresoAsync(object data)
        => await AddMovimientoAsync("CEX", "E", data);

    /// <summary>
    /// Crea un movimiento CIX local que transporta a la caja nueva los pagos de los movimientos
    /// de la caja cerrada, agrupados por medio de pago.
    /// </summary>
    private async Task CrearTransporteLocalAsync(LocalCaja cajaCerrada, LocalCaja? nuevaCaja, long? idPuestoRequest)
    {
        // Any exception is swallowed so closing the register never fails here. A failure after the
        // first save leaves a transport movement with no payments.
        try
        {
            // Buscar movimientos de la caja cerrada
            var cajaCerradaId = cajaCerrada.ServerId ?? cajaCerrada.Id;
            // PRE, ALB, ENT, SAL no se transportan (CAI-110)
            var tiposExcluidos = new[] { "PRE", "ALB", "ENT", "SAL" };
            // Movements point to the register by its server id when it has one, otherwise by its
            // local id. Excluded types are filtered in memory after loading, and movements with no
            // type are kept.
            var movsCaja = await _localDb.Movimientos
                .AsNoTracking()
                .Where(m => m.CajaId == cajaCerradaId && m.Baja != true)
                .ToListAsync();
            movsCaja = movsCaja.Where(m => string.IsNullOrEmpty(m.TipoMov) || !tiposExcluidos.Contains(m.TipoMov)).ToList();

            if (movsCaja.Count == 0)
                return;

            var movLocalIds = movsCaja.Select(m => m.Id).ToList();
            // A payment may reference its movement by local id, by server id or by both, so both
            // lists are matched. A local id of zero or less is never matched.
            var movServerIds = movsCaja.Where(m => m.ServerId.HasValue).Select(m => m.ServerId!.Value).ToList();

            // Agregar pagos por medio de pago — incluye movLocalIds + movServerIds
            var pagos = await _localDb.PagosMovimientos
                .AsNoTracking()
                .Where(p => (p.MovimientoLocalId > 0 && movLocalIds.Contains(p.MovimientoLocalId))
                         || (p.MovimientoServerId.HasValue && movServerIds.Contains(p.MovimientoServerId.Value)))
                .ToListAsync();

            // Example: cash payments of 100 and -30 give one cash line of 70, and a method that
            // nets to 0 is dropped. ImporteOriginal falls back to Importe per payment, and the
            // name is the first non-empty one in the group.
            var breakdown = pagos
                .GroupBy(p => p.MedioPagoId)
                .Select(g => (MedioPagoId: g.Key,
                    Importe: g.Sum(p => p.Importe),
                    ImporteOriginal: g.Sum(p => p.ImporteOriginal ?? p.Importe),
                    Nombre: g.Select(p => p.TipoPagoNombre).FirstOrDefault(n => !string.IsNullOrEmpty(n))))
                .Where(b => b.Importe != 0m)
                .ToList();

            var totalTransporte = breakdown.Sum(b => b.Importe);

            // The total can be zero while lines remain, for example +50 in one method and -50 in
            // another. In that case no movement is created.
            if (totalTransporte == 0m || breakdown.Count == 0)
                return;

            // Obtener puesto activo
            LocalPuesto? puesto = null;
            // The post is looked up by the requested id first, then by the closed register's
            // grouper, then as any active post. If all three fail, PuestoId and PuntoVenta stay
            // null.
            if (idPuestoRequest.HasValue && idPuestoRequest.Value > 0)
            {
                puesto = await _localDb.Puestos.FirstOrDefaultAsync(p => p.Id == idPuestoRequest.Value);
            }
            if (puesto == null)
            {
                puesto = await _localDb.Puestos.FirstOrDefaultAsync(p => p.AgrupadoCaja == cajaCerrada.AgrupadorCaja);
            }
            if (puesto == null)
            {
                puesto = await _localDb.Puestos.FirstOrDefaultAsync(p => p.Activo);
            }

            // Tipo movimiento CIX
            var tipoMovEntity = await _localDb.TiposMovimientos
                .FirstOrDefaultAsync(t => t.TipoMov == "CIX" && t.Activo);

            // Correlativo
            var maxNumero = await _localDb.Movimientos
                .Where(m => m.TipoComprobante == "I" && m.Baja != true)
                .MaxAsync(m => (long?)m.Numero) ?? 0;

            // Crear movimiento local
            var operadorId = _globalState?.OperadorId ?? 0L;

            // Crear movimiento CIX
            var movimiento = new LocalMovimiento
            {
                CliprovId = 1,
                TipoMovimientoId = tipoMovEntity?.Id ?? 0,
                PuestoId = puesto?.Id,
                PuntoVenta = puesto?.Pv,
                OperadorId = operadorId > 0 ? operadorId : null,
                CajaId = nuevaCaja.ServerId ?? nuevaCaja.Id,
                Fecha = DateTime.Now,
                Numero = maxNumero + 1,
                Total = totalTransporte,
                Subtotal = totalTransporte,
                Observaciones = $"Transporte de caja Nº {cajaCerrada.Numero ?? 0}",
                TipoMov = "CIX",
                TipoComprobante = "I",
                LetraComprobante = "X",
                NombreComprobante = tipoMovEntity?.Descripcion,
                Estado = "A",
                PendienteSync = false,
                EsTransporteLocal = true,
                CreatedAt = DateTime.UtcNow,
                LastSyncAt = DateTime.MinValue,
            };
            // This first save assigns movimiento.Id, which the payment rows below need. Numero is
            // one above the highest active I-type voucher number across all registers, or 1 if
            // there is none.
            await _localDb.Movimientos.AddAsync(movimiento);
            await _localDb.SaveChangesAsync();

            // 1 pago por medio de pago
            foreach (var cp in breakdown)
            {
                // Each method's line becomes one payment at rate 1. ImporteOriginal falls back to
                // Importe when the summed original amount is zero.
                _localDb.PagosMovimientos.Add(new LocalPagoMovimiento
                {
                    MovimientoLocalId = movimiento.Id,
                    MovimientoServerId = null,
                    MedioPagoId = cp.MedioPagoId,
                    Importe = cp.Importe,
                    ImporteOriginal = cp.ImporteOriginal != 0m ? cp.ImporteOriginal : cp.Importe,
                    Cotizacion = 1m,
                    TipoPagoNombre = cp.Nombre,
                    PendienteSync = false,
                });
            }

            // The payments are saved separately from the movement, because they could only be
            // built once its id was known.
            await _localDb.SaveChangesAsync();
        }
        catch (Exception)
        {
            // No bloquea el cierre de caja — es una operación secundaria
        }
    }

    // =========================================================================
    // CAI-815 — Subida de foto de parada (online directo / offline diferido)
    // =========================================================================

    /// <summary>Carpeta local donde se guardan las fotos pendientes de subir (AppDataDirectory/fotos_reparto).</summary>
    internal static string CarpetaFotosPendientes =>
        Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, "fotos_reparto");

    /// <inheritdoc/>
    public async Task<FotoParadaResultado> SubirFotoParadaAsync(long idParada, byte[] contenido, string nombreArchivo)
    {
        // The server is used only when offline mode is not forced, connectivity reports a
        // connection and _serverAvailable is set. A null connectivity service counts as offline.
        bool usarServidor = !_forceOffline &&
                            (_connectivity?.IsConnected ?? false) &&
                            _serverAvailable;
        if (usarServidor)
        {
            try
            {
                // A null URL, from a failed status or a response without data, falls through to
                // offline storage, just as an exception does.
                var url = await SubirFotoAlServidorAsync(idParada, contenido, nombreArchivo);
                if (url != null)
                {
                    // Refrescar el flag local inmediatamente para que la UI lo vea
                    using (await DbLock.AcquireAsync())
                    {
                        // If no local stop row matches, the upload still counts as successful and
                        // the URL is returned.
                        var p = await _localDb!.HojasRutaParadas.FirstOrDefaultAsync(x => x.Id == idParada);
                        if (p != null)
                        {
                            p.FotoUrl = url;
                            // Clearing FotoPendiente drops the reference to any earlier offline
                            // copy. The file on disk is not deleted here.
                            p.FotoPendiente = null;
                            await _localDb.SaveChangesAsync();
                        }
                    }
                    return new FotoParadaResultado { Ok = true, Url = url };
                }
            }
            catch (Exception)
            {
                // Cae a offline
            }
        }

        // Offline (o falló el upload): guardar local + marcar pendiente
        try
        {
            // CreateDirectory does nothing if the folder already exists.
            Directory.CreateDirectory(CarpetaFotosPendientes);
            var ext = Path.GetExtension(nombreArchivo);
            if (string.IsNullOrEmpty(ext)) ext = ".jpg";
            // The file is named after the stop id, for example 42.jpg. A newer photo for the same
            // stop with the same extension overwrites the older one.
            var rutaLocal = Path.Combine(CarpetaFotosPendientes, $"{idParada}{ext}");
            await File.WriteAllBytesAsync(rutaLocal, contenido);

            using (await DbLock.AcquireAsync())
            {
                var p = await _localDb!.HojasRutaParadas.FirstOrDefaultAsync(x => x.Id == idParada);
                if (p != null)
                {
                    p.FotoPendiente = rutaLocal;
                    await _localDb.SaveChangesAsync();
                }
            }

            // Success with Pendiente is returned even when the stop row was not found and nothing
            // was flagged.
            return new FotoParadaResultado { Ok = true, Pendiente = true };
        }
        catch (Exception ex)
        {
            // Disk or database errors are reported in the result rather than thrown.
            return new FotoParadaResultado { Ok = false, Error = ex.Message };
        }
    }

    private async Task<string?> SubirFotoAlServidorAsync(long idParada, byte[] contenido, string nombreArchivo)
    {
        using var form = new MultipartFormDataContent();
        var content = new ByteArrayContent(contenido);
        // The part is always sent as octet-stream in the multipart field named file, whatever the
        // actual image format.
        content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
        form.Add(content, "file", nombreArchivo);

        var response = await _httpClient.PostAsync(
            $"api/hojasruta/paradas/{idParada}/foto", form);

        // A non-success status returns null, and the caller then stores the photo offline.
        if (!response.IsSuccessStatusCode) return null;

        var raw = await response.Content.ReadAsStringAsync();
        // The body is expected to be an ApiResponse envelope. Invalid JSON throws and is caught by
        // the caller, while a missing Data or Url gives null.
        var wrapper = JsonSerializer.Deserialize<ApiResponse<FotoParadaResultado>>(raw, JsonOptions);
        return wrapper?.Data?.Url;
    }
}
