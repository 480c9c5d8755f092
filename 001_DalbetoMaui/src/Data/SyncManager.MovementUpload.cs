/*
 * Uploads movements that were created locally but have not reached the server yet. For each
 * pending movement it reads the movement's lines, payments and pending installments under DbLock,
 * and resolves the cash register number and parking ids to server values. It then posts one JSON
 * payload per movement. On success it writes the returned server ids back onto the movement, its
 * lines, payments, tax rows and installments. The lock is held only around database work, never
 * during the HTTP call, and a failure is recorded in SyncError for that movement without stopping
 * the loop.
 */
using System.Collections.Concurrent;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Dalbeto.Maui.Data;

/// <summary>Motor de sincronización offline.</summary>
public partial class SyncManager : IDisposable
{
    /// <summary>
    /// A movement qualifies only while PendienteSync is true and ServerId is null. A failed upload
    /// leaves both unchanged, so the next call retries it.
    /// </summary>
    public async Task SyncPendingMovimientosAsync()
    {
        List<LocalMovimiento> movsPendientes;
        // Later assignments to these movement objects are persisted through the same _localDb, by
        // SaveChangesAsync in the success, error and catch branches.
        using (await DbLock.AcquireAsync())
        {
            movsPendientes = await _localDb.Movimientos
                .Where(m => m.PendienteSync == true && m.ServerId == null)
                .ToListAsync();
        }
        foreach (var mov in movsPendientes)
        {
            try
            {
                List<LocalRenglon> renglones;
                List<LocalPagoMovimiento> pagos;
                List<LocalCtaCte> cuotas;
                // Stays null when the movement has no CajaId or no caja matches. A caja whose
                // ServerId equals CajaId is preferred over one whose local Id does, because
                // descending order on the boolean puts true first.
                decimal? cajaNumero;
                using (await DbLock.AcquireAsync())
                {
                    // Lines and payments are ordered by Id because the server ids in the response
                    // are assigned back to them by position.
                    renglones = await _localDb.Renglones.Where(r => r.MovimientoLocalId == mov.Id).OrderBy(r => r.Id).ToListAsync();
                    pagos = await _localDb.PagosMovimientos.Where(p => p.MovimientoLocalId == mov.Id).OrderBy(p => p.Id).ToListAsync();
                    cuotas = await _localDb.CtasCtes.Where(c => c.MovimientoLocalId == mov.Id && c.PendienteSync == true).OrderBy(c => c.Cuota).ToListAsync();

                    // caja: resolver el Numero de caja a partir del id de la caja (local o de servidor).
                    cajaNumero = mov.CajaId == null ? null
                        : await _localDb.Cajas.Where(c => c.Id == mov.CajaId || c.ServerId == mov.CajaId).OrderByDescending(c => c.ServerId == mov.CajaId).Select(c => c.Numero).FirstOrDefaultAsync();
                }

                // estacionamientos de los renglones (ids locales) resueltos a ServerId.
                var estacionamientoServerIds = new Dictionary<long, long>();
                // A line whose parking row is missing or has ServerId 0 gets no dictionary entry,
                // so it is sent with idEstacionamiento null.
                var localEstIds = renglones.Where(r => r.IdEstacionamiento.HasValue).Select(r => r.IdEstacionamiento!.Value).Distinct().ToList();
                // Skips the parking lookup, and its lock, when no line references a parking.
                if (localEstIds.Any())
                {
                    using (await DbLock.AcquireAsync())
                    {
                        foreach (var e in await _localDb.Estacionamientos.Where(e => localEstIds.Contains(e.Id)).Select(e => new { e.Id, e.ServerId }).ToListAsync())
                            if (e.ServerId != 0) estacionamientoServerIds[e.Id] = e.ServerId;
                    }
                }

                // A Total of 0 is sent as null, and FechaVtoCae is sent as a yyyyMMdd string.
                // Property names are written as the server payload fields, subject to JsonOptions.
                var payload = new
                {
                    clipProvId = mov.CliprovId,
                    tipoMovimientoId = mov.TipoMovimientoId,
                    depositoId = mov.DepositoId,
                    puestoId = mov.PuestoId,
                    operadorId = mov.OperadorId,
                    vendedorId = mov.VendedorId,
                    fecha = mov.Fecha,
                    observaciones = mov.Observaciones,
                    descuentoPorcentaje = mov.DescuentoPorcentaje,
                    descuentoImporte = mov.DescuentoImporte,
                    total = mov.Total == 0 ? (decimal?)null : mov.Total,
                    numero = mov.Numero,
                    puntoVenta = mov.PuntoVenta,
                    cajaNumero,
                    cae = mov.Cae,
                    fechaVtoCae = mov.FechaVtoCae?.ToString("yyyyMMdd"),
                    puntos = mov.Puntos,
                    enviarArticulosARetirar = mov.EnviarArticulosARetirar,
                    renglones = renglones.Select(r => new { codigoPresentacion = r.CodigoPresentacion, descripcion = r.Descripcion, cantidadPedida = r.CantidadPedida, cantidadOriginal = r.CantidadOriginal, precioUnitario = r.PrecioUnitario, idPromoder = r.IdPromoder, idMotivoAnulacion = r.IdMotivoAnulacion, idOperadorAnula = r.IdOperadorAnula, idEstacionamiento = r.IdEstacionamiento.HasValue && estacionamientoServerIds.TryGetValue(r.IdEstacionamiento.Value, out var estSrv) ? estSrv : (long?)null }).ToList(),
                    pagos = pagos.Select(p => new { medioPagoId = p.MedioPagoId, importe = p.Importe }).ToList(),
                    cuotas = cuotas.Select(c => new { fechaVencimiento = c.FechaVencimiento, cuota = c.Cuota, importe = c.Importe, idPago = c.IdPago }).ToList()
                };
                var json = new StringContent(JsonSerializer.Serialize(payload, JsonOptions), Encoding.UTF8, "application/json");
                // Relative path, resolved against the HttpClient's configured base address.
                var response = await _httpClient.PostAsync("api/Movimientos", json);

                if (response.IsSuccessStatusCode)
                {
                    var body = await response.Content.ReadAsStringAsync();
                    // Every later use of created is null-propagated, so missing id lists simply
                    // leave child ServerIds untouched.
                    var created = JsonSerializer.Deserialize<IdResponse>(body, JsonOptions);
                    using (await DbLock.AcquireAsync())
                    {
                        mov.ServerId = created?.Id;
                        mov.PendienteSync = false;
                        mov.SyncError = null;
                        var renglonIds = created?.RenglonIds;
                        // Pairing is positional. With 3 lines and 2 returned ids, the third line
                        // gets MovimientoServerId but no ServerId, and is still marked as no
                        // longer pending.
                        for (int i = 0; i < renglones.Count; i++)
                        {
                            renglones[i].MovimientoServerId = mov.ServerId;
                            if (renglonIds != null && i < renglonIds.Count) renglones[i].ServerId = renglonIds[i];
                            renglones[i].PendienteSync = false;
                        }
                        var pagoIds = created?.PagoIds;
                        for (int i = 0; i < pagos.Count; i++)
                        {
                            pagos[i].MovimientoServerId = mov.ServerId;
                            if (pagoIds != null && i < pagoIds.Count) pagos[i].ServerId = pagoIds[i];
                            pagos[i].PendienteSync = false;
                        }
                        // Impuestos cobrados: ServerId + link al impuesto (LocalMovimientoImpuesto).
                        var impusMov = await _localDb.MovimientosImpuestos.Where(mi => mi.MovimientoLocalId == mov.Id).ToListAsync();
                        // Tax rows are matched by IdImpuesto rather than by position. A repeated
                        // IdImpuesto in the response makes ToDictionary throw, which is handled by
                        // the catch below.
                        var impuResp = created?.ImpuestosMov?
                            .Where(x => x.IdImpuesto.HasValue)
                            .ToDictionary(x => x.IdImpuesto!.Value, x => x.Id)
                            ?? new Dictionary<long, long>();
                        foreach (var mi in impusMov)
                        {
                            mi.MovimientoServerId = mov.ServerId;
                            if (mi.ImpuestoId != null && impuResp.TryGetValue(mi.ImpuestoId.Value, out var riSrv))
                                mi.ServerId = riSrv;
                            mi.PendienteSync = false;
                        }
                        // Installments are queried again here instead of reusing the earlier
                        // snapshot, so any row still pending at this point is linked to the server
                        // movement id.
                        foreach (var c in await _localDb.CtasCtes.Where(cc => cc.MovimientoLocalId == mov.Id && cc.PendienteSync == true).ToListAsync()) { c.MovimientoId = mov.ServerId; c.PendienteSync = false; }
                        // A single save commits the movement and all of its child updates
                        // together.
                        await _localDb.SaveChangesAsync();
                    }
                }
                else
                {
                    using (await DbLock.AcquireAsync())
                    {
                        // Only the status code is kept, and PendienteSync stays true so the
                        // movement is sent again next run.
                        mov.SyncError = $"HTTP {response.StatusCode}";
                        await _localDb.SaveChangesAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                using (await DbLock.AcquireAsync())
                {
                    // Network, serialization and database errors for one movement end up here, and
                    // the loop moves on to the next movement.
                    mov.SyncError = ex.Message;
                    await _localDb.SaveChangesAsync();
                }
            }
        }
    }

}
