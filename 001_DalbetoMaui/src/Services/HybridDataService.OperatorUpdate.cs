/*
 * Applies an operator-setting change to the local cache. It picks which field to set from the
 * endpoint's trailing path segment and reads the new value from the payload after serializing it
 * to JSON. All database work runs while DbLock is held, so the read-then-save sequence is not
 * interleaved with other holders of that lock. The "/puesto" and "/cliente" branches save
 * immediately and return data the caller can use to refresh the UI: the point of sale with its
 * open register, or the client with its perception taxes. Selecting a client also rebuilds
 * perception tax rows on the operator's matching lines.
 */
using Microsoft.EntityFrameworkCore;
using System.Collections.Concurrent;
using Dalbeto.Maui.Data;
using Dalbeto.UI.Services;

namespace Dalbeto.Maui.Services;

/// <summary>
/// IDataService híbrido: trabaja sobre el cache local.
/// </summary>
public partial class HybridDataService : IDataService
{
    public async Task<object?>
        UpdateOperadorOptimisticAsync(string endpoint, object data)
    {
        // An OperadorId of 0 returns null without touching the database.
        long   opId   = _globalState.OperadorId;
        if (opId == 0)
            return null;

        try
        {
            // Round-tripping any object, anonymous types included, through JSON lets its
            // properties be read by name; TryGetProperty matches names case-sensitively, so
            // JsonOptions must produce exactly the names checked below.
            string json   = System.Text.Json.JsonSerializer.Serialize(data, JsonOptions);
            using var jsonDoc = System.Text.Json.JsonDocument.Parse(json);
            var    doc    = jsonDoc.RootElement;

            // The lock is released only when the method exits, including every early return.
            using var _ = await DbLock.AcquireAsync();

            // Actualizar local dinámicamente según endpoint
            var operador = await _localDb.Operadores.FirstOrDefaultAsync(o => o.Id == opId);
            if (operador == null) 
                return null;

            // Lowercasing makes the suffix checks case-insensitive, so ".../Operador/Deposito"
            // still matches "/deposito".
            string ep = endpoint.ToLower();

            if (ep.EndsWith("/deposito"))
            {
                // A missing property leaves the field unchanged, a JSON null clears it, and any
                // non-integer value makes GetInt64 throw, which the catch turns into a null
                // result.
                if (doc.TryGetProperty("idDeposito", out var prop))
                    operador.IdDeposito = prop.ValueKind == System.Text.Json.JsonValueKind.Null ? null : prop.GetInt64();
            }
            else if (ep.EndsWith("/moneda"))
            {
                if (doc.TryGetProperty("idMoneda", out var prop))
                    operador.IdMoneda = prop.ValueKind == System.Text.Json.JsonValueKind.Null ? null : prop.GetInt64();
            }
            else if (ep.EndsWith("/lista-precios"))
            {
                if (doc.TryGetProperty("idListaPrecios", out var prop))
                    operador.IdListaPrecios = prop.ValueKind == System.Text.Json.JsonValueKind.Null ? null : prop.GetInt64();
            }
            else if (ep.EndsWith("/vendedor"))
            {
                if (doc.TryGetProperty("idVendedor", out var prop))
                    operador.VendedorId = prop.ValueKind == System.Text.Json.JsonValueKind.Null ? null : prop.GetInt64();
            }
            else if (ep.EndsWith("/puesto"))
            {
                if (doc.TryGetProperty("idPuesto", out var prop))
                    operador.IdPv = prop.ValueKind == System.Text.Json.JsonValueKind.Null ? null : prop.GetInt64();

                // Saved here because this branch returns before the shared save at the end of the
                // method.
                await _localDb.SaveChangesAsync();

                // Devolver los datos del puesto para que la UI se actualice y dispare las apps dependientes
                if (operador.IdPv.HasValue)
                {
                    // The operator's point of sale is looked up again so its fields and open
                    // register can be returned.
                    var puesto = await _localDb.Puestos.FirstOrDefaultAsync(p => p.Id == operador.IdPv.GetValueOrDefault());
                    if (puesto != null)
                    {
                        long?  cajaId  = null;
                        long?  numero  = null;
                        if (puesto.AgrupadoCaja.HasValue)
                        {
                            // An open register is one whose FechaCierre is still default, matched
                            // by the point's grouping key; if several match, FirstOrDefaultAsync
                            // picks one without any ordering.
                            var caja = await _localDb.Cajas.FirstOrDefaultAsync(
                                c => c.AgrupadorCaja == puesto.AgrupadoCaja.GetValueOrDefault() && c.FechaCierre == default);
                            if (caja != null)
                            {
                                // The server id is used when present, otherwise the local id.
                                cajaId = caja.ServerId ?? caja.Id;
                                numero = caja.Numero.HasValue ? (long?)caja.Numero.Value : null;
                            }
                        }
                        return new
                        {
                            Success = true,
                            Data = new { id = puesto.Id, pv = puesto.Pv,
                                         agrupadorCaja = puesto.AgrupadoCaja,
                                         cajaId, numero },
                            ErrorMessage = (string?)null
                        };
                    }
                }
                // Returned when the point was cleared or is not in the local cache; the change
                // itself is already saved.
                return new { Success = true, Data = (object?)null, ErrorMessage = (string?)null };
            }
            else if (ep.EndsWith("/cliente"))
            {
                if (doc.TryGetProperty("idCliente", out var prop))
                {
                    // Unlike the other branches, a JSON null here makes GetInt64 throw and the
                    // method returns null.
                    var clienteId = prop.GetInt64();
                    operador.IdCliente = clienteId;

                    // The flag is optional and counts as false when absent; if present it must be
                    // a JSON boolean or GetBoolean throws.
                    bool actualizarListaPrecios = doc.TryGetProperty("actualizarListaPrecios", out var fprop)
                        && fprop.GetBoolean();

                    var cli = await _localDb.CliProv.FirstOrDefaultAsync(c => c.Id == clienteId);
                    // The price list is copied only when requested and the client exists locally
                    // with a list; otherwise the operator keeps its current list.
                    if (actualizarListaPrecios && cli?.ListaPrecioId != null)
                        operador.IdListaPrecios = cli.ListaPrecioId;

                    await _localDb.SaveChangesAsync();

                    // Only lines with MovimientoServerId equal to 1 that belong to this operator
                    // get their perception taxes rebuilt for the new client.
                    var renglones = await _localDb.Renglones
                        .Where(r => r.MovimientoServerId == 1 && r.OperadorId == opId)
                        .ToListAsync();

                    if (renglones.Any())
                    {
                        var renglonIds = renglones.Select(r => r.Id).ToList();

                        var oldImpVentas = await _localDb.RenglonesImpuestos
                            .Where(ri => renglonIds.Contains(ri.RenglonLocalId))
                            .ToListAsync();
                        // Tax rows with a null ImpuestoId are grouped under 0 here and in the
                        // filter below.
                        var allImpIds = oldImpVentas.Select(ri => ri.ImpuestoId ?? 0).Distinct().ToList();
                        var percImpIdsToDelete = allImpIds.Any()
                            ? await _localDb.Impuestos
                                .Where(i => allImpIds.Contains(i.Id) && i.Tipo == "P")
                                .Select(i => i.Id)
                                .ToListAsync()
                            : new List<long>();

                        // Only rows whose tax has Tipo "P" are removed; every other tax row on
                        // these lines is kept.
                        var impVentasToDelete = oldImpVentas.Where(ri => percImpIdsToDelete.Contains(ri.ImpuestoId ?? 0)).ToList();
                        _localDb.RenglonesImpuestos.RemoveRange(impVentasToDelete);

                        var percCliente = await _localDb.CliprovRet
                            .Where(cr => cr.CliprovId == clienteId && cr.SeCobra == "S")
                            .ToListAsync();
                        // Keeping one retention per ImpuestoId stops duplicate CliprovRet entries
                        // from adding the same tax twice to a line.
                        var percClienteGrouped = percCliente.GroupBy(cr => cr.ImpuestoId)
                            .Select(g => g.First()).ToList();

                        foreach (var renglon in renglones)
                        {
                            foreach (var percCliente2 in percClienteGrouped)
                            {
                                // A perception applies to a line only if its article has an
                                // ArticulosRet entry for that tax and the tax exists with Tipo
                                // "P"; this issues one query per line and tax pair.
                                var ariExiste = await _localDb.ArticulosRet
                                    .FirstOrDefaultAsync(ar =>
                                        ar.ArticuloId   == renglon.ArticuloId &&
                                        ar.RetencionId  == percCliente2.ImpuestoId);

                                if (ariExiste != null)
                                {
                                    var imp = await _localDb.Impuestos
                                        .FirstOrDefaultAsync(i =>
                                            i.Id   == (percCliente2.ImpuestoId) &&
                                            i.Tipo == "P");

                                    if (imp != null)
                                    {
                                        // Example: Neto 100 and Cantidad 3 give neto 300, and a
                                        // Porcentaje of 3 gives importe 9; a null Neto counts as 0
                                        // and a null Porcentaje yields importe 0.
                                        decimal neto    = (renglon.Neto ?? 0m) * renglon.Cantidad;
                                        decimal importe = neto * imp.Porcentaje.GetValueOrDefault() / 100m;
                                        var newRi = await _localDb.RenglonesImpuestos.AddAsync(
                                            new LocalRenglonImpuesto
                                            {
                                                RenglonLocalId = renglon.Id,
                                                ImpuestoId     = percCliente2.ImpuestoId,
                                                Neto           = neto,
                                                Importe        = importe,
                                                PendienteSync  = true
                                            });
                                    }
                                }
                            }
                        }

                        // The removals and additions above are saved together in this call.
                        await _localDb.SaveChangesAsync();
                    }

                    // When the client is not cached locally, IdCliente is still saved and the
                    // lines are still rebuilt, but no client data is returned.
                    if (cli == null)
                        return new { Success = true, Data = (object?)null, ErrorMessage = (string?)null };

                    // The same filter as percCliente is queried again, because the line rebuild
                    // above runs only when lines exist.
                    var cliprovRetAll = await _localDb.CliprovRet
                        .Where(cr => cr.CliprovId == clienteId && cr.SeCobra == "S")
                        .ToListAsync();
                    // Perception taxes are returned only if the tax exists locally with Tipo "P".
                    var percImpIds = cliprovRetAll.Select(cr => cr.ImpuestoId).Distinct().ToList();
                    var percImpuestos = percImpIds.Any()
                        ? await _localDb.Impuestos
                            .Where(i => percImpIds.Contains(i.Id) && i.Tipo == "P")
                            .ToListAsync()
                        : new List<LocalImpuesto>();

                    string? tipoContribuyente = null;
                    if (cli.TipoContribuyenteId.HasValue)
                    {
                        var tc = await _localDb.TiposContribuyentes
                            .FirstOrDefaultAsync(t => t.Id == cli.TipoContribuyenteId);
                        // tipoContribuyente stays null when the client has no type id or the type
                        // is not cached.
                        tipoContribuyente = tc?.Tipo;
                    }

                    // The client payload lists each perception tax once, repeating its id as
                    // ImpuestoId.
                    var cliResult = new
                    {
                        id = cli.Id,
                        nombre = cli.Nombre,
                        codigo = cli.Codigo,
                        nroDocumento = cli.NroDocumento,
                        tipoDocumentoId = cli.TipoDocumentoId,
                        tipoContribuyenteId = cli.TipoContribuyenteId,
                        tipoContribuyente = tipoContribuyente,
                        limiteCredito = cli.LimiteCredito,
                        listaPrecioId = cli.ListaPrecioId,
                        utilizaArticulosARetirar = cli.UtilizaArticulosARetirar,
                        impuestos = percImpuestos.Select(p => new
                        {
                            id = p.Id,
                            ImpuestoId = p.Id,
                            nombre = p.Nombre,
                            porcentaje = p.Porcentaje,
                            tipo = p.Tipo,
                            codAfip = p.CodAfip
                        }).ToList()
                    };
                    return new { Success = true, Data = cliResult, ErrorMessage = (string?)null };
                }
                else
                    return new { Success = true, Data = (object?)null, ErrorMessage = (string?)null };
            }

            // Reached only by the deposito, moneda, lista-precios and vendedor branches, and by
            // endpoints matching no suffix, which change nothing yet still report success.
            await _localDb.SaveChangesAsync();

            return new { Success = true, ErrorMessage = (string?)null };
        }
        catch (Exception)
        {
            // Any failure, such as a wrong JSON type or a database error, returns null, the same
            // value as when there is no operator, so callers cannot tell these cases apart.
            return null;
        }
    }
}
