/*
 * Applies route-stop collections, delivery marking and order-line edits, deletions and check marks
 * to the local Entity Framework database, and builds a readable parking-charge breakdown. Each
 * database handler serializes the incoming object to JSON to read it as a typed DTO or a
 * JsonDocument, holds DbLock while it reads and writes _localDb, and calls SaveChangesAsync once
 * at the end. Results are anonymous objects with Ok set; any validation failure or exception gives
 * null, or false for deletion, so callers cannot tell the two apart.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Dalbeto.Maui.Data;
using Dalbeto.Shared;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.Maui.Services;

public partial class HybridDataService : IDataService
{
    /// <summary>
    /// Records a payment for a stop, splits it across debt movements, and lowers the stop's
    /// balances; a stop that already has a collection movement gets its stored figures back instead
    /// of being charged twice.
    /// </summary>
    private async Task<object?> CobrarParadaLocalAsync(long idParada, object data)
    {
        try
        {
            // Round-tripping through JSON turns whatever object the caller passed into a
            // CobroParadaDto using the shared JsonOptions.
            var dtoJson = JsonSerializer.Serialize(data, JsonOptions);
            var dto = JsonSerializer.Deserialize<CobroParadaDto>(dtoJson, JsonOptions);
            if (dto is null) return null;

            // The total of all payment lines decides the amount; zero or negative totals are
            // rejected before the lock is taken.
            var total = dto.Pagos.Sum(p => p.Importe);
            if (total <= 0) return null;

            // The lock is released at method exit, so it covers the lookup, the checks and the
            // save.
            using var _ = await DbLock.AcquireAsync();

            var parada = await _localDb.HojasRutaParadas
                .FirstOrDefaultAsync(p => p.Id == idParada);
            if (parada is null) return null;

            // A non-null IdMovimientoCobro marks the stop as already collected; the stored amounts
            // come back with AlCliente true and nothing is modified.
            if (parada.IdMovimientoCobro != null)
                return new
                {
                    Ok = true,
                    Cobrado = new
                    {
                        parada.IdMovimientoCobro,
                        ImporteCobrado = parada.ImporteCobrado ?? 0,
                        AlCliente = true,
                        parada.SaldoPendiente,
                        parada.SaldoCuentaCorriente
                    }
                };

            // Allocations of zero or less are dropped, and a null list becomes empty.
            var imputaciones = dto.Imputaciones?
                .Where(i => i.Importe > 0)
                .ToList() ?? [];

            // With no usable allocations, the whole total goes to the stop's own movement;
            // payments of 300 and 200 become one allocation of 500.
            if (imputaciones.Count == 0 && parada.IdMovimiento != null)
                imputaciones = [new ImputacionCobroDto
                {
                    IdMovimiento = parada.IdMovimiento.Value,
                    Importe = total
                }];

            if (imputaciones.Count == 0) return null;

            var sumImputaciones = imputaciones.Sum(i => i.Importe);
            // Allocations must match the payment total to within one cent: against a total of 500,
            // 499.995 passes and 499.98 fails.
            if (Math.Abs(sumImputaciones - total) > 0.01m) return null;

            var deudas = await _localDb.HojasRutaParadasDeuda
                .Where(d => d.IdParada == idParada)
                .ToListAsync();

            // Every allocation is validated before any entity changes, so a rejected request
            // leaves the tracked rows untouched.
            foreach (var imp in imputaciones)
            {
                var deuda = deudas.FirstOrDefault(d => d.IdMovimiento == imp.IdMovimiento);
                if (deuda is null)
                {
                    // A movement that has no debt row is accepted only if it is the stop's own
                    // movement and does not exceed SaldoPendiente.
                    if (imp.IdMovimiento == parada.IdMovimiento
                        && imp.Importe <= parada.SaldoPendiente)
                        continue;
                    return null;
                }
                // Each allocation is compared with the debt balance as loaded, before any
                // deduction is made.
                if (imp.Importe > deuda.Saldo) return null;
            }

            // The negated stop id fills the collection movement (stop 42 gets -42); being
            // non-null, it sends later calls to the already-collected branch.
            parada.IdMovimientoCobro = -idParada;
            parada.ImporteCobrado = total;

            foreach (var imp in imputaciones)
            {
                var deuda = deudas.FirstOrDefault(d => d.IdMovimiento == imp.IdMovimiento);
                if (deuda is not null)
                    deuda.Saldo -= imp.Importe;

                // An allocation on the stop's own movement also lowers SaldoPendiente, even when a
                // debt row for that movement was reduced as well.
                if (imp.IdMovimiento == parada.IdMovimiento)
                    parada.SaldoPendiente -= imp.Importe;
            }

            // The current-account balance drops by the full total, whatever the allocation split.
            parada.SaldoCuentaCorriente -= total;

            await _localDb.SaveChangesAsync();

            return new
            {
                Ok = true,
                Cobrado = new
                {
                    parada.IdMovimientoCobro,
                    ImporteCobrado = total,
                    AlCliente = false,
                    parada.SaldoPendiente,
                    parada.SaldoCuentaCorriente
                }
            };
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Records a delivery outcome for a stop and its lines, derives the final state from the
    /// delivered quantities, and starts the route sheet if needed.
    /// </summary>
    private async Task<object?> MarcarParadaLocalAsync(long idParada, object data)
    {
        try
        {
            var dtoJson = JsonSerializer.Serialize(data, JsonOptions);
            var dto = JsonSerializer.Deserialize<ParadaMarcarDto>(dtoJson, JsonOptions);
            if (dto is null) return null;

            using var _ = await DbLock.AcquireAsync();

            var parada = await _localDb.HojasRutaParadas
                .FirstOrDefaultAsync(p => p.Id == idParada);
            if (parada is null) return null;

            var rengs = await _localDb.HojasRutaParadasRenglones
                .Where(r => r.IdParada == idParada)
                .ToListAsync();

            // Rejected, absent or rescheduled stops set every line to zero delivered and give each
            // line the request's reason.
            var esRechazo = dto.Estado is "rechazado" or "ausente" or "reprogramado";
            if (esRechazo)
            {
                foreach (var r in rengs)
                {
                    r.CantidadEntregada = 0;
                    r.IdMotivo = dto.IdMotivo;
                }
            }
            else if (dto.Renglones.Count > 0)
            {
                // Lines are matched by Id, and unknown ids are ignored. Quantities are clamped
                // between 0 and CantidadPedida: with 10 ordered, 12 becomes 10 and -3 becomes 0,
                // and a null ordered amount allows only 0.
                foreach (var d in dto.Renglones)
                {
                    var r = rengs.FirstOrDefault(x => x.Id == d.Id);
                    if (r != null)
                    {
                        var max = r.CantidadPedida ?? 0;
                        r.CantidadEntregada = Math.Min(Math.Max(d.CantidadEntregada ?? 0, 0), max);
                        r.IdMotivo = d.IdMotivo;
                        r.Observacion = d.Observacion;
                    }
                }
            }
            else if (dto.Estado == "entregado")
            {
                // Marking a stop delivered without line detail delivers every line in full; for
                // other states without lines, the lines stay as they were.
                foreach (var r in rengs)
                {
                    r.CantidadEntregada = r.CantidadPedida ?? 0;
                    r.IdMotivo = null;
                }
            }

            var estado = dto.Estado;
            // If anything was ordered, the state comes from totals rather than from the request: 4
            // of 10 delivered gives "parcial", and 0 gives "rechazado". When nothing was ordered,
            // the requested state is kept.
            if (!esRechazo)
            {
                var totPedido = rengs.Sum(r => r.CantidadPedida ?? 0);
                var totEnt = rengs.Sum(r => r.CantidadEntregada ?? 0);
                if (totPedido > 0)
                {
                    if (totEnt <= 0)
                        estado = "rechazado";
                    else if (totEnt < totPedido)
                        estado = "parcial";
                    else
                        estado = "entregado";
                }
            }

            parada.Estado = estado;
            // These fields are overwritten even with null values, while FotoUrl changes only when
            // a non-empty value is sent.
            parada.IdMotivo = dto.IdMotivo;
            // A missing timestamp falls back to the device's local time.
            parada.FechaHora = dto.FechaHora ?? DateTime.Now;
            parada.ReceptorNombre = dto.ReceptorNombre;
            parada.ReceptorDocumento = dto.ReceptorDocumento;
            parada.Latitud = dto.Latitud;
            parada.Longitud = dto.Longitud;
            parada.Observacion = dto.Observacion;
            if (!string.IsNullOrEmpty(dto.FotoUrl))
                parada.FotoUrl = dto.FotoUrl;

            var hoja = await _localDb.HojasRuta
                .FirstOrDefaultAsync(h => h.Id == parada.IdHojaRuta);
            // The first stop marked on an empty or "planificada" route sheet moves it to
            // "en_curso", and its departure time is set only if none exists.
            if (hoja != null && (string.IsNullOrEmpty(hoja.Estado) || hoja.Estado == "planificada"))
            {
                hoja.Estado = "en_curso";
                hoja.FechaSalida ??= parada.FechaHora;
            }

            await _localDb.SaveChangesAsync();

            return new
            {
                Ok = true,
                Parada = new
                {
                    parada.Id,
                    parada.IdHojaRuta,
                    parada.IdMovimiento,
                    parada.Orden,
                    parada.Estado,
                    parada.IdMotivo,
                    parada.FechaHora,
                    parada.ReceptorNombre,
                    parada.ReceptorDocumento,
                    parada.Latitud,
                    parada.Longitud,
                    parada.FotoUrl,
                    parada.Observacion,
                    parada.ClienteNombre,
                    parada.Direccion,
                    parada.Localidad,
                    parada.Telefono,
                    parada.Comprobante,
                    parada.Total,
                    Renglones = rengs.Select(r => new
                    {
                        r.Id, r.IdParada, r.IdRenglon, r.IdArticulo, r.Descripcion,
                        r.CantidadPedida, r.CantidadEntregada, r.IdMotivo, r.Observacion
                    }).ToList()
                }
            };
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Updates a line's quantity, discount, price, net and description, then recalculates its tax
    /// rows from the discounted net.
    /// </summary>
    private async Task<object?> HandleLocalRenglonUpdateAsync(long renglonId, object data)
    {
        try
        {
            var json = JsonSerializer.Serialize(data, JsonOptions);
            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;

            using var _ = await DbLock.AcquireAsync();

            var renglon = await _localDb.Renglones
                .FirstOrDefaultAsync(r => r.Id == renglonId);
            if (renglon == null) return null;

            // A missing or null cantidad, precio or neto keeps the stored value, but a missing
            // descuento clears the discount. A non-numeric value throws and ends in a null result.
            if (root.TryGetProperty("cantidad", out var q) && q.ValueKind != JsonValueKind.Null)
                renglon.Cantidad = q.GetDecimal();
            decimal? desc = root.TryGetProperty("descuento", out var d) && d.ValueKind != JsonValueKind.Null
                ? d.GetDecimal()
                : null;
            renglon.Descuento = desc;

            var precio = root.TryGetProperty("precio", out var p) && p.ValueKind != JsonValueKind.Null
                ? p.GetDecimal()
                : renglon.PrecioUnitario;

            var neto = root.TryGetProperty("neto", out var nt) && nt.ValueKind != JsonValueKind.Null
                ? nt.GetDecimal()
                : (renglon.Neto ?? 0m);

            renglon.PrecioUnitario = precio;
            renglon.Neto = neto;

            // Discounted price for precio 200 and descuento 15: factor 0.85, giving 170.00.
            if (Descuentos.EsAplicable(desc))
            {
                var factor = 1m - desc!.Value / 100m;
                renglon.PrecioDescuento = Math.Round(precio * factor, 2);
            }
            else
            {
                renglon.PrecioDescuento = null;
            }

            if (root.TryGetProperty("descripcion", out var desripCamp) && desripCamp.ValueKind != JsonValueKind.Null)
                renglon.ArticuloDescripcion = desripCamp.GetString() ?? renglon.ArticuloDescripcion;

            // Per-unit net after discount: neto 100 with descuento 10 gives 90.00.
            var descNetoUpdate = renglon.Neto ?? 0m;
            if (Descuentos.EsAplicable(renglon.Descuento))
                descNetoUpdate = Math.Round(descNetoUpdate * (1m - renglon.Descuento!.Value / 100m), 2);

            var impuestos = await _localDb.RenglonesImpuestos
                .Where(r => r.RenglonLocalId == renglonId)
                .ToListAsync();

            // Each tax row gets net times quantity, and its rate applied to that; 90 × 3 at 21%
            // gives Neto 270 and Importe 56.7. Rows whose tax is not found are left unchanged.
            foreach (var ri in impuestos)
            {
                var rentp = await _localDb.Impuestos
                    .FirstOrDefaultAsync(i => i.Id == ri.ImpuestoId);
                if (rentp != null)
                {
                    ri.Neto = descNetoUpdate * renglon.Cantidad;
                    ri.Importe = descNetoUpdate * renglon.Cantidad
                                 * (rentp.Porcentaje ?? 0m) / 100m;
                }
            }

            await _localDb.SaveChangesAsync();
            return new { Ok = true, Error = (string?)null };
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Deletes a line together with its tax rows in a single save. It returns false when the line
    /// is missing or any step throws.
    /// </summary>
    private async Task<bool> HandleLocalRenglonDeleteAsync(long renglonId)
    {
        try
        {
            using var _ = await DbLock.AcquireAsync();

            var renglon = await _localDb.Renglones
                .FirstOrDefaultAsync(r => r.Id == renglonId);
            if (renglon == null)
                return false;

            var impuestos = await _localDb.RenglonesImpuestos
                .Where(ri => ri.RenglonLocalId == renglonId)
                .ToListAsync();
            _localDb.RenglonesImpuestos.RemoveRange(impuestos);

            _localDb.Renglones.Remove(renglon);
            await _localDb.SaveChangesAsync();
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    private async Task<object?> HandleLocalRenglonMarcarAsync(long renglonId, object data)
    {
        try
        {
            var json = JsonSerializer.Serialize(data, JsonOptions);
            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;
            // A missing "marcado" property means false; a non-boolean value throws before the lock
            // is taken, and the method returns null.
            var marcado = root.TryGetProperty("marcado", out var mk) && mk.GetBoolean();

            using var _ = await DbLock.AcquireAsync();

            var renglon = await _localDb.Renglones
                .FirstOrDefaultAsync(r => r.Id == renglonId);
            if (renglon == null) return null;

            renglon.Marcado = marcado;
            await _localDb.SaveChangesAsync();
            return new { Ok = true, Error = (string?)null };
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>Genera el detalle legible del cálculo de estacionamiento.</summary>
    private static string GenerarDetalleCalculoEstacionamiento(decimal tarifaHora, int minutosTranscurridos, int minutosMinimo, int maxHoras, decimal importe, decimal? bajadaBandera = null)
    {
        // One quarter-hour costs a quarter of the hourly rate; with a rate of 1000, a quarter
        // costs 250.
        var cuarto = tarifaHora / 4m;
        var maxMinutos = maxHoras * 60;

        // The minimum-time case is checked first, so a minimum over 60 minutes also covers the
        // first hour.
        if (minutosTranscurridos <= minutosMinimo)
        {
            var bajada = bajadaBandera ?? (tarifaHora - cuarto);
            if (!bajadaBandera.HasValue)
                return $"Hasta {minutosMinimo}min: ${tarifaHora:N0} - ${cuarto:N0} (1/4h)";
            return $"Hasta {minutosMinimo}min: ${bajada:N0} (bajada de bandera)";
        }
        if (minutosTranscurridos <= 60)
            return $"Primera hora: ${tarifaHora:N0}";
        // At or beyond the maximum hours, the text shows the capped charge rather than the
        // quarters.
        if (minutosTranscurridos >= maxMinutos)
            return $"Máximo {maxHoras}h: ${tarifaHora:N0} x {maxHoras}";
        var pas = minutosTranscurridos - 60;
        // Each started quarter beyond the first hour counts in full: 95 minutes leaves 35, which
        // rounds up to 3 quarters, or 750 at a rate of 1000.
        var cuartos = (int)Math.Ceiling(pas / 15.0) * cuarto;
        return $"1h (${tarifaHora:N0}) + {pas}min (${cuartos:N0})";
    }
}
