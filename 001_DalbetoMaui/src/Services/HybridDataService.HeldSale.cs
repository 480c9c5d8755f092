/*
 * Moves the current operator's open cart lines into a new set-aside header record in the local
 * database. It reads header fields from an arbitrary payload by JSON property name. It saves the
 * header first so its generated Id can key the copied lines. It then deletes the source lines and
 * their tax rows. The database lock is held through both saves. Any exception produces null
 * instead of a result object.
 */
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Dalbeto.Maui.Data;
using Dalbeto.UI.Services;

namespace Dalbeto.Maui.Services;

public partial class HybridDataService : IDataService
{
    /// <summary>
    /// On success it returns an anonymous object with Success true, the header's Id and ids, and a
    /// null Error.
    /// </summary>
    public async Task<object?> AbrirEsperaAsync(object data)
    {
        try
        {
            // Serializar a JsonElement para leer los campos del payload por nombre.
            var json = JsonSerializer.Serialize(data, JsonOptions);
            // The document is disposed when the method exits, so property values must be extracted
            // before then.
            using var doc = JsonDocument.Parse(json);
            var raiz = doc.RootElement;

            // A missing property or JSON null gives null; a non-string value makes GetString
            // throw, which ends in the catch.
            var nombre = raiz.TryGetProperty("nombre", out var nPv) ? nPv.GetString() : null;
            // Each id follows the same rule: absent or null yields null, so {"idCliente": null}
            // stores no client. A non-integer value such as "abc" throws in GetInt64.
            long? idCliente = raiz.TryGetProperty("idCliente", out var icPv) && icPv.ValueKind != JsonValueKind.Null ? icPv.GetInt64() : null;
            long? idPv = raiz.TryGetProperty("idPv", out var ivPv) && ivPv.ValueKind != JsonValueKind.Null ? ivPv.GetInt64() : null;
            long? idLista = raiz.TryGetProperty("idLista", out var ilPv) && ilPv.ValueKind != JsonValueKind.Null ? ilPv.GetInt64() : null;
            long? idMoneda = raiz.TryGetProperty("idMoneda", out var immPv) && immPv.ValueKind != JsonValueKind.Null ? immPv.GetInt64() : null;
            long? idDeposito = raiz.TryGetProperty("idDeposito", out var idepPv) && idepPv.ValueKind != JsonValueKind.Null ? idepPv.GetInt64() : null;
            long? idMovimientoAsociado = raiz.TryGetProperty("idMovimientoAsociado", out var idmaPv) && idmaPv.ValueKind != JsonValueKind.Null ? idmaPv.GetInt64() : null;

            // Operador tomado del estado global en memoria (0 si no hay).
            var operadorId = _globalState?.OperadorId ?? 0L;

            // DbLock: serializa el acceso a la base local durante el guardado.
            using var lockReg = await Data.DbLock.AcquireAsync();

            // Se guarda primero el encabezado para obtener su Id antes de
            // agregar los renglones.
            var encabezado = new LocalEspera
            {
                Nombre = nombre,
                CliprovId = idCliente,
                OperadorId = operadorId,
                PvId = idPv,
                ListaId = idLista,
                MonedaId = idMoneda,
                DepositoId = idDeposito,
                MovimientoAsociadoId = idMovimientoAsociado,
                Fecha = DateTime.Now,
                Estado = "Abierta",
                PendienteSync = true
            };
            await _localDb.Espera.AddAsync(encabezado);
            await _localDb.SaveChangesAsync();   // header + Id poblado

            // Renglones: los renglones pendientes del carrito del operador (sin mesa)
            // se copian a la espera y luego se eliminan del carrito junto con sus
            // impuestos.
            {
                // With no operator in global state, operadorId is 0, so only lines stored with
                // OperadorId 0 match.
                var renglones = await _localDb.Renglones
                    .Where(r => r.MovimientoServerId == 1
                             && r.OperadorId == operadorId
                             && r.MesaId == null)
                    .ToListAsync();

                foreach (var r in renglones)
                {
                    // These additions stay pending in the context until the final save.
                    await _localDb.RenglonesEspera.AddAsync(new LocalRenglonEspera
                    {
                        EsperaLocalId = encabezado.Id,
                        ArticuloId = r.ArticuloId,
                        ArticuloDescripcion = r.ArticuloDescripcion,
                        Cantidad = r.Cantidad,
                        PrecioUnitario = r.PrecioUnitario,
                        Subtotal = r.PrecioUnitario * r.Cantidad,
                        Neto = r.Neto,
                        IvaId = r.IvaId,
                        DepositoId = r.DepositoId,
                        PendienteSync = true
                    });
                }

                var renglonIds = renglones.Select(r => r.Id).ToList();
                // Skipping the query when there are no lines avoids an empty Contains lookup.
                if (renglonIds.Any())
                {
                    var ris = await _localDb.RenglonesImpuestos
                        .Where(ri => renglonIds.Contains(ri.RenglonLocalId))
                        .ToListAsync();
                    _localDb.RenglonesImpuestos.RemoveRange(ris);
                }

                // Tax rows and lines are removed only after their data has been copied. Deletion
                // and the new rows are committed together below.
                _localDb.Renglones.RemoveRange(renglones);
            }

            // If this save throws, the header committed earlier remains stored and the method
            // returns null.
            await _localDb.SaveChangesAsync();
            return new
            {
                Success = true,
                Data = new
                {
                    encabezado.Id,
                    encabezado.Nombre,
                    encabezado.CliprovId,
                    encabezado.PvId,
                    encabezado.ListaId,
                    encabezado.MonedaId,
                    encabezado.DepositoId
                },
                Error = (string?)null
            };
        }
        catch (Exception)
        {
            // The lock and the JSON document are still released, because their using declarations
            // dispose them on exit.
            return null;
        }
    }
}
