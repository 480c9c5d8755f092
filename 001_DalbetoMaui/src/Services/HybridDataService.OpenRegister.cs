/*
 * Two local-database operations for a point-of-sale register, both run while holding an async
 * DbLock and return loosely typed results boxed as object. ClearOpenAccount deletes an operator's
 * order lines that have not been synced, together with their tax rows, and reports success as a
 * (bool, string?) tuple. AbrirCaja opens the operator's cash register: it reopens the most recent
 * register row when one exists, or inserts a new one. In both cases it writes an opening or
 * reopening movement and returns an anonymous object carrying the register id. Failures are caught
 * and returned as values rather than thrown, so callers must inspect the runtime shape of the
 * result.
 */
using System;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.RegularExpressions;
using Dalbeto.UI.Services;
using Dalbeto.Maui.Data;
using Microsoft.EntityFrameworkCore;
using CommunityToolkit.Maui.Storage;
using Microsoft.AspNetCore.Components;

namespace Dalbeto.Maui.Services;

public partial class HybridDataService : IDataService
{


    public async Task<object?> ClearOpenAccount(string endpoint)
    {
        try
        {
            // With no global state the operator id falls back to 0, so only rows stored with
            // OperadorId 0 are matched.
            var operadorId = _globalState?.OperadorId ?? 0;
            long? idMesa = null;
            // The table id is taken from the endpoint's query string, e.g. "...?x=1&idMesa=12"
            // gives 12; a missing or non-numeric value leaves idMesa null.
            var mMesa = Regex.Match(endpoint, @"[?&]idMesa=(\d+)", RegexOptions.IgnoreCase);
            if (mMesa.Success && long.TryParse(mMesa.Groups[1].Value, out var mesaParsed)) idMesa = mesaParsed;

            using (await Data.DbLock.AcquireAsync())
            {
                // Only lines not yet tied to a server movement are cleared. With no idMesa every
                // such line of the operator goes; with idMesa 12, lines of table 12 and lines with
                // no table both go.
                var renglones = await _localDb.Renglones.Where(r => r.MovimientoServerId == null && r.OperadorId == operadorId && (idMesa == null||r.MesaId == null||  r.MesaId == idMesa)).ToListAsync();
                var renglonIds = renglones.Select(r => r.Id).ToList();

                // Tax rows are removed in the same save as their parent lines, so no tax row is
                // left pointing at a deleted line id.
                var renglonesImpuestos = await _localDb.RenglonesImpuestos.Where(ri => renglonIds.Contains(ri.RenglonLocalId)).ToListAsync();
                _localDb.RenglonesImpuestos.RemoveRange(renglonesImpuestos);

                _localDb.Renglones.RemoveRange(renglones);

                await _localDb.SaveChangesAsync();
            }
            // The result is a boxed tuple, not a bool; callers must unpack (success,
            // errorMessage).
            return (true, (string?)null);
        }
        catch (Exception ex)
        {
            return (false, ex.Message);
        }
    }
    public async Task<object?> AbrirCaja(string endpoint, object data)
    {
        try
        {
            using (await DbLock.AcquireAsync())
            {
                // The input is round-tripped through JSON so that any object shape can be read; a
                // missing operadorId or importeInicial throws and ends in the catch below.
                var json = JsonSerializer.Serialize(data);
                var node = JsonSerializer.Deserialize<JsonElement>(json);
                var operadorId = node.GetProperty("operadorId").GetInt64();
                var monto = node.GetProperty("importeInicial").GetDecimal();
                var cajaData = JsonSerializer.Deserialize<LocalCaja>(json);
                // The values read from the raw JSON overwrite whatever the LocalCaja
                // deserialization produced, and the opening time is always the local clock.
                cajaData.OperadorId = operadorId;
                cajaData.FechaApertura = DateTime.Now;
                cajaData.ImporteInicial = monto;


                // The operator's row with the highest Id is treated as its current register; any
                // such row is reopened instead of creating a new one.
                var last = await _localDb.Cajas
                    .Where(c => c.OperadorId == operadorId)
                    .OrderByDescending(c => c.Id)
                    .FirstOrDefaultAsync();

                if (last != null)
                {
                    var entry = _localDb.ChangeTracker.Entries<LocalCaja>().FirstOrDefault(e => e.Entity == last);
                    bool isDetached = entry != null && entry.State == EntityState.Detached;

                    // An entry found in a Detached state is re-attached, with only Status,
                    // FechaCierre and Notas flagged as modified.
                    if (isDetached)
                    {
                        var attachedEntry = _localDb.Cajas.Entry(last);
                        attachedEntry.Property(nameof(LocalCaja.Status)).IsModified = true;
                        attachedEntry.Property(nameof(LocalCaja.FechaCierre)).IsModified = true;
                        attachedEntry.Property(nameof(LocalCaja.Notas)).IsModified = true;
                    }
                    else if (last.CajaServerId == null)
                    {
                        // Local unsynced caja: update in place
                        last.Status = "Abierta";
                        // An unsynced row also takes the new opening amount and notes; the synced
                        // branch below keeps its stored amount.
                        last.ImporteInicial = monto;
                        last.Notas = cajaData.Notas;
                        last.FechaCierre = null;
                    }
                    else
                    {
                        // Synced caja: mark as Abierta
                        last.Status = "Abierta";
                        last.FechaCierre = null;
                    }
                    await _localDb.SaveChangesAsync();
                    var returnJson = JsonSerializer.Serialize(last);
                    var returnNode = JsonSerializer.Deserialize<JsonElement>(returnJson);
                    var returnImite = last.ImporteInicial ?? 0;

                    // canClone is true only when the serialized register carries a non-null
                    // Operador object; it selects both the cash total query and the concept text.
                    bool canClone = returnNode.TryGetProperty("Operador", out var op) && op.ValueKind != JsonValueKind.Null;
                    decimal totalEfectivoPrev;

                    if (!canClone)
                    {
                        var opId = last.OperadorId ?? 0;
                        // Without an opening date the window starts at 1900-01-01, so every sale
                        // of the operator is counted.
                        var vtLastMovs = last.FechaApertura ?? new DateTime(1900, 1, 1);
                        // Cash forms are the operator's payment forms whose description or concept
                        // contains "efectivo" in any case; the query is composed into the sales
                        // sum below as a subquery.
                        var vEfectivoIds = _localDb.OperadoresFormasCobro
                            .Where(ofc => ofc.OperadorId == opId && ofc.FormaCobro != null
                                && ((ofc.FormaCobro.Descripcion != null ? ofc.FormaCobro.Descripcion.ToLower() : "").Contains("efectivo")
                                    || (ofc.FormaCobro.Concepto != null ? ofc.FormaCobro.Concepto.ToLower() : "").Contains("efectivo")))
                            .Select(ofc => ofc.FormaCobroId);
                        var ventasEfectivoVal = await _localDb.Ventas
                            .Where(v => v.OperadorId == opId && v.FechaVenta >= vtLastMovs && v.FormaCobroId.HasValue && vEfectivoIds.Contains(v.FormaCobroId.Value))
                            .SumAsync(v => (decimal?)v.IImporte) ?? 0;
                        // Example: opening amount 200 plus 350 in cash sales gives 550.
                        totalEfectivoPrev = returnImite + ventasEfectivoVal;
                    }
                    else
                    {
                        // Only sales whose CajaId equals this register's local Id are summed here,
                        // and the opening amount is not added.
                        totalEfectivoPrev = await _localDb.Ventas
                            .Where(v => v.CajaId == last.Id && v.FormaCobroId.HasValue && _localDb.OperadoresFormasCobro
                                .Any(ofc => ofc.OperadorId == (last.OperadorId ?? 0) && ofc.FormaCobro != null && (
                                    (ofc.FormaCobro.Descripcion != null && ofc.FormaCobro.Descripcion.ToLower().Contains("efectivo")) ||
                                    (ofc.FormaCobro.Concepto != null && ofc.FormaCobro.Concepto.ToLower().Contains("efectivo")))))
                            .SumAsync(v => (decimal?)v.IImporte) ?? 0;
                    }

                    var conc = canClone ? $"REAPERTURA: {cajaData.Notas ?? ""} | Cierre anterior: ${totalEfectivoPrev}" : "REAPERTURA: Confirmada desde móvil";

                    // The reopening movement has amount 0 and points at InternalId when set, else
                    // the local Id.
                    _localDb.Movimientos.Add(new LocalMovimiento
                    {
                        CajaId = last.InternalId ?? last.Id,
                        CajaServerId = last.CajaServerId,
                        Tipo = "Reapertura",
                        Desde = "Video",
                        Importe = 0,
                        Fecha = DateTime.Now,
                        Concepto = conc
                    });
                    await _localDb.SaveChangesAsync();

                    // The server id is preferred over the local id, and Reapertura marks the
                    // reopen path for the caller.
                    return new
                    {
                        cajaId = last.CajaServerId ?? last.Id,
                        Reapertura = true,
                        caja = returnNode.TryGetProperty("Operador", out var opObj) && opObj.ValueKind != JsonValueKind.Null ? returnNode : (object)last
                    };
                }

                // The register is saved before the movement is written, so the movement can
                // reference its Id.
                await _localDb.Cajas.AddAsync(cajaData);
                await _localDb.SaveChangesAsync();

                var returnJsonNew = JsonSerializer.Serialize(cajaData);
                var returnNodeNew = JsonSerializer.Deserialize<JsonElement>(returnJsonNew);
                var importe = cajaData.ImporteInicial ?? 0;

                // Example: an opening amount of 500 yields the concept "Caja abierta con: $500".
                _localDb.Movimientos.Add(new LocalMovimiento
                {
                    CajaId = cajaData.InternalId ?? cajaData.Id,
                    CajaServerId = cajaData.CajaServerId,
                    Tipo = "Apertura",
                    Desde = "Video",
                    Importe = importe,
                    Fecha = DateTime.Now,
                    Concepto = $"Caja abierta con: ${importe}"
                });
                await _localDb.SaveChangesAsync();

                return new
                {
                    cajaId = cajaData.CajaServerId ?? cajaData.Id,
                    caja = returnNodeNew.TryGetProperty("Operador", out var opObjNew) && opObjNew.ValueKind != JsonValueKind.Null ? returnNodeNew : (object)cajaData
                };
            }
        }
        catch (Exception ex)
        {
            // The lock has already been released by the using block when this error object is
            // returned.
            return new { success = false, error = ex.Message };
        }
    }
}
