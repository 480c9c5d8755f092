using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Dalbeto.Maui.Data;
using Dalbeto.Shared.Models;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.Maui.Services;

public partial class HybridDataService : IDataService
{
    //* PROCESO FISCAL *\\

    /// <summary>
    /// Prepara un comprobante SIN tocar puestosDeVenta (ref) ni consecutivo.
    /// </summary>
    public async Task<object?> PrepararFacturaLocalAsync(object data)
    {
        // Prepares receipt data without reserving a number: the returned number is only a
        // prediction, so two calls before a sale is stored get the same value. Any failure yields
        // null, while a handled rejection yields Success = false with a message.
        try
        {
            PrepararFacturaLocalRequestDto? dto;
            // Round-tripping through JSON turns any incoming object shape into the request DTO.
            var json = JsonSerializer.Serialize(data, JsonOptions);
            dto = JsonSerializer.Deserialize<PrepararFacturaLocalRequestDto>(json, JsonOptions);
            if (dto == null)
                return null;

            //Selección del comprobante a emitir.
            var tipoMovimiento = await _localDb.TiposMovimientos
                .FirstOrDefaultAsync(t => t.Id == dto.IdTipoMovimiento);
            if (tipoMovimiento == null)
                return new { Success = false, Data = (object?)null, Error = "Tipo de movimiento no encontrado" };

            var operadorId = _globalState?.OperadorId ?? 0;
            long? pv = null;
            LocalPuesto? puestoLocal = null;
            if (operadorId > 0)
            {
                  var operador = await _localDb.Operadores
                    .FirstOrDefaultAsync(o => o.Id == operadorId);

                // A sale point sent in the request takes precedence over the operator's own one.
                var puestoId = dto.IdPuesto ?? operador?.IdPv;

                if (puestoId.HasValue)
                {
                    puestoLocal = await _localDb.Puestos
                        .FirstOrDefaultAsync(p => p.Id == puestoId.Value);
                    pv = puestoLocal?.Pv;
                }
                // Si no tiene operador: pv queda null y se usa el PV del ticket normalmente
            }

            if (ConfiguracionElectronicaIncompleta(puestoLocal, tipoMovimiento, out var msgOffline))
                return new { Success = false, Data = (object?)null, Error = msgOffline };

            // Electronic invoicing needs the server, so an electronic sale point with an
            // electronic receipt type is refused offline.
            if (puestoLocal?.IdCuentaBancaria != null && tipoMovimiento.TipoComprobanteAfip != null)
                return new { Success = false, Data = (object?)null, Error =
                    "La facturación electrónica requiere conexión al servidor para consultar AFIP." };
            
            //Para simplificar aca ya comprobamos que el puesto es fiscal, para no meternos en el método de impresión.
            var esFiscal = puestoLocal?.TipoPv == (byte)TipoPuestoVenta.Fiscal;
            // A fiscal sale point is always refused here, and only the message depends on whether
            // its port is set.
            if (esFiscal)
            {
                 if (string.IsNullOrEmpty(puestoLocal?.CfPuerto))
                    return new { Success = false, Data = (object?)null, Error =
                        "Puerto del controlador fiscal no configurado en el puesto de venta" };

                return new { Success = false, Data = (object?)null, Error =
                    "La impresión fiscal solo está disponible en Windows" };
            }

            var numeroTicket = 0L;

            if (!esFiscal)
            {
                try
                {
                    // The next number is the highest stored, not-deleted Numero for this document
                    // type and sale point, plus one: stored 7, 12 and a deleted 15 give 13. When
                    // pv is null, only sales with no sale point are counted.
                    var maxNumero = await _localDb.Movimientos
                        .Where(m =>
                            m.TipoMovimientoId == dto.IdTipoMovimiento &&
                            m.PuntoVenta == pv &&
                            m.Baja != true)
                        .MaxAsync(m => (long?)m.Numero);

                    // With no matching sales, MaxAsync over a nullable projection returns null, so
                    // numbering starts at 1.
                    numeroTicket = (maxNumero ?? 0) + 1;
                }
                catch
                {
                    // If the query fails, numbering falls back to 1, which can repeat an existing
                    // number.
                    numeroTicket = 1;
                }
            }

            return new
            {
                Success = true,
                Data = new
                {
                    NumeroComprobante = numeroTicket,
                    TipoMovimientoNombre = tipoMovimiento.Descripcion,
                    Pv = pv,
                    TipoComprobante = tipoMovimiento.TipoComprobante,
                    LetraComprobante = tipoMovimiento.LetraComprobante,
                    EsFiscal = esFiscal
                },
                Error = (string?)null
            };
        }
        catch (Exception)
        {
            return null;
        }
    }
}
