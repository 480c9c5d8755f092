using System.Text.Json;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Dalbeto.Maui.Data;
using Dalbeto.Maui.Services;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.Maui.Services;

public partial class HybridDataService : IDataService
{
    /// <summary>
    /// Records a cash movement and its buffered payments in the local database, then returns the
    /// new id, number and report name wrapped in an ApiResponse, or null if any step throws.
    /// </summary>
    public async Task<object> AddMovimientoAsync(string tipoMov, string tipo, object data)
    {
        try
        {
            // Deserializar nosotros mismos el objeto JSON recibido
            var json = JsonSerializer.Serialize(data, JsonOptions);
            // Round-tripping through JSON lets any object shape be read by property name;
            // JsonElement lookups are case-sensitive, so the keys must be exactly "motivo",
            // "importe" and "idPuesto".
            var element = JsonSerializer.Deserialize<JsonElement>(json, JsonOptions);

            var motivo = element.TryGetProperty("motivo", out var m) ? m.GetString() : "";
            // A missing importe becomes 0, while a non-numeric value makes GetDecimal throw,
            // ending in the catch.
            var importe = element.TryGetProperty("importe", out var i) ? i.GetDecimal() : 0;
            // An explicit JSON null is treated the same as an absent idPuesto.
            long? idPuesto = element.TryGetProperty("idPuesto", out var p) && p.ValueKind != JsonValueKind.Null
                               ? p.GetInt64() : null;

            // The numbering query and the inserts below all run while the lock is held, so calls
            // going through DbLock cannot both read the same maximum number.
            using var _ = await DbLock.AcquireAsync();

            var tipoMovEntity = await _localDb.TiposMovimientos
                .FirstOrDefaultAsync(t => t.TipoMov == tipoMov && t.Activo == true);

            // Resolver el puesto 
            LocalPuesto? puesto = null;
            if (idPuesto.HasValue)
                puesto = await _localDb.Puestos.FirstOrDefaultAsync(p => p.Id == idPuesto.Value);
            // Falls back to the first active puesto when no id was given or the id matched no row.
            if (puesto == null)
                puesto = await _localDb.Puestos.FirstOrDefaultAsync(p => p.Activo);

            // Numbers run per comprobante type over rows not marked as deleted, with a null Baja
            // counted as not deleted; a max of 41 gives 42, and no rows gives 0 and then 1.
            var lastNum = await _localDb.Movimientos
                .Where(m => m.TipoComprobante == tipo && m.Baja != true)
                .MaxAsync(m => (long?)m.Numero) ?? 0;

            // CajaId: la caja abierta del agrupador de caja del puesto.
            // Si el puesto tiene AgrupadoCaja, buscar la caja abierta de ese agrupador.
            long? cajaId = null;
            // With no AgrupadoCaja, cajaId stays null.
            if (puesto?.AgrupadoCaja != null)
            {
                var cajaAbierta = await _localDb.Cajas
                    .Where(c => c.AgrupadorCaja == puesto.AgrupadoCaja && c.FechaCierre == null)
                    .OrderByDescending(c => c.Id)
                    .FirstOrDefaultAsync();
                // Guardar el ID del servidor (ServerId) como CajaId, o el Id local si no lo tiene
                cajaId = cajaAbierta?.ServerId ?? cajaAbierta?.Id;
            }

            // A missing or zero operator is stored as null.
            var operadorIdReal = _globalState?.OperadorId ?? 0;
            var local = new LocalMovimiento
            {
                CliprovId = 1,
                Fecha = DateTime.Now,
                Numero = lastNum + 1,
                Total = importe,
                Subtotal = importe,
                Observaciones = motivo,
                TipoMov = tipoMov,
                TipoComprobante = tipo,
                TipoMovimientoId = tipoMovEntity?.Id ?? 0,
                LetraComprobante = "X",
                NombreComprobante = tipoMovEntity?.Descripcion,
                Estado = "A",
                PuestoId = puesto?.Id,
                PuntoVenta = puesto?.Pv,
                OperadorId = operadorIdReal > 0 ? operadorIdReal : null,
                CajaId = cajaId,
                PendienteSync = false,
                CreatedAt = DateTime.UtcNow,
                LastSyncAt = DateTime.MinValue,
            };

            await _localDb.Movimientos.AddAsync(local);
            // Saving first assigns local.Id, which the payment rows below need.
            await _localDb.SaveChangesAsync();

            // Only tipo "E" flips the sign: a payment of 150 is stored as -150, and
            // ImporteOriginal falls back to Importe before the sign is applied.
            var signo = tipo == "E" ? -1 : 1;
            foreach (var pago in _tempPagos)
            {
                _localDb.PagosMovimientos.Add(new LocalPagoMovimiento
                {
                    MovimientoLocalId = local.Id,
                    MovimientoServerId = null,
                    MedioPagoId = pago.IdTipoPago,
                    Importe = (pago.Importe ?? 0m) * signo,
                    ImporteOriginal = (pago.ImporteOriginal ?? pago.Importe ?? 0m) * signo,
                    Cotizacion = pago.Cotizacion ?? 1m,
                    TipoPagoNombre = pago.Nombre,
                    PendienteSync = false
                });
            }
            await _localDb.SaveChangesAsync();

            // Emptying both buffers keeps these payments from being attached to the next movement.
            _tempPagos.Clear();
            _tempTransferencias.Clear();

            // Buscar el nombre del reporte real desde ReportesPuntoVenta
            string? nombreReporte = null;
            // A report name is looked up only when both the movement type and the puesto were
            // found.
            if (tipoMovEntity != null && puesto != null)
            {
                var reportePv = await _localDb.ReportesPuntoVenta
                    .FirstOrDefaultAsync(r =>
                        r.IdPuesto == puesto.Id &&
                        r.IdTipoMovimiento == tipoMovEntity.Id);
                nombreReporte = reportePv?.NombreReporte;
            }

            // Numero falls back to the local Id when it is null.
            return ApiResponse<CajaMovimientoResultDto>.Ok(new CajaMovimientoResultDto
            {
                Id = local.Id,
                Numero = local.Numero ?? local.Id,
                NombreReporte = nombreReporte,
            });
        }
        catch (Exception ex)
        {
            // An exception thrown after the first save leaves the movement stored even though the
            // caller gets null.
            return null;
        }
    }
}
