/*
 * Adds one sale line to the local database and returns that line together with running totals for
 * every open line of the same operator and table. The incoming object is reshaped through JSON so
 * its fields can be read by name, and the discount percentage is applied before tax amounts are
 * computed. The method then writes the line, its tax row and any client perceptions under DbLock.
 * Finally it re-reads every matching line and its tax rows to build the totals. The result is
 * wrapped in a success envelope, or null on any failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Dalbeto.Maui.Data;
using Dalbeto.UI.Services;

namespace Dalbeto.Maui.Services
{
    public partial class HybridDataService : IDataService
    {
        /// <summary>
        /// Accepts any object whose serialized form carries the property names read below, so
        /// anonymous objects and dictionaries both work as long as JsonOptions produces those exact
        /// names.
        /// </summary>
        public async Task<object?> AgregarRenglon(object data)
        {
            // Every failure, from a malformed number to a database error, ends in the catch below
            // and returns null, so callers cannot tell an invalid payload from a storage problem.
            try
            {
                using var json = JsonDocument.Parse(JsonSerializer.Serialize(data, JsonOptions));
                var elem = json.RootElement;

                // A missing key falls back to its default, such as quantity 1 or price 0, but a
                // key present with a non-numeric value makes GetInt64 or GetDecimal throw.
                var idArticulo   = elem.TryGetProperty("idArticulo",   out var iaEl) ? iaEl.GetInt64() : 0L;
                var descripcion  = elem.TryGetProperty("descripcion",  out var dEl)  ? dEl.GetString()  : "";
                var cantidad     = elem.TryGetProperty("cantidad",     out var cEl)  ? cEl.GetDecimal() : 1m;
                var precioUnit   = elem.TryGetProperty("precio",       out var prEl) ? prEl.GetDecimal(): 0m;
                var netoItem     = elem.TryGetProperty("neto",         out var nEl)  ? nEl.GetDecimal() : 0m;

                // Optional ids treat an absent key and an explicit JSON null the same way, so both
                // leave the field null rather than 0.
                long? idDeposito = elem.TryGetProperty("idDeposito", out var depEl) && depEl.ValueKind != JsonValueKind.Null
                                   ? (long?)depEl.GetInt64() : null;
                long? idIva      = elem.TryGetProperty("idIva",      out var ivEl) && ivEl.ValueKind != JsonValueKind.Null
                                   ? (long?)ivEl.GetInt64() : null;
                long? idMesa     = elem.TryGetProperty("idMesa",     out var mEl)  && mEl.ValueKind  != JsonValueKind.Null
                                   ? (long?)mEl.GetInt64()  : null;
                // idDescuento holds the percentage read from "descuento", not an id; it feeds both
                // the derived price and the stored Descuento.
                decimal? idDescuento = elem.TryGetProperty("descuento", out var descEl) && descEl.ValueKind != JsonValueKind.Null
                                   ? (decimal?)descEl.GetDecimal() : null;
                long? idEstacionamiento = elem.TryGetProperty("idEstacionamiento", out var esEl) && esEl.ValueKind != JsonValueKind.Null
                                   ? (long?)esEl.GetInt64() : null;

                // % de descuento + precio derivado aplicado localmente
                decimal? precioConDescuento = null;
                // The row stores this pre-discount value as Neto, while the tax rows below use the
                // discounted netoItem.
                var netoOriginal = netoItem; // neto pre-descuento (para guardar junto al porcentaje)
                if (Dalbeto.Shared.Descuentos.EsAplicable(idDescuento))
                {
                    // With price 200, neto 100 and descuento 10, factorD is 0.9,
                    // precioConDescuento becomes 180 and netoItem becomes 90, each rounded to 2
                    // decimals.
                    var factorD = 1m - (idDescuento!.Value / 100m);
                    precioConDescuento = Math.Round(precioUnit * factorD, 2);
                    netoItem = Math.Round(netoItem * factorD, 2);
                }

                // The same operator id is written on the line and later used to select the lines
                // that are totalled.
                var operadorId = _globalState.OperadorId;
                string? imagenLocal = null;
                decimal? costoLocal = null;
                if (idArticulo > 0)
                {
                    // Image and cost are copied from the local article only when an id is given;
                    // an unknown id leaves both null.
                    var art = await _localDb.Articulos.FirstOrDefaultAsync(a => a.Id == idArticulo);
                    imagenLocal = art?.Imagen;
                    costoLocal = art?.Costo;
                }

                // ── Guardar renglón en DB local ───────────────────────────
                using var _ = await DbLock.AcquireAsync();
                // DbLock is held from here until the method returns, so the totals query further
                // down sees this line and its tax rows together.
                var renglon = new LocalRenglon
                {
                    MovimientoLocalId   = 0L,
                    MovimientoServerId  = 1,
                    ArticuloId          = idArticulo,
                    ArticuloDescripcion = descripcion ?? "",
                    Cantidad            = cantidad,
                    PrecioUnitario      = precioUnit,
                    Neto                = netoOriginal,
                    IvaId               = idIva,
                    DepositoId          = idDeposito,
                    OperadorId          = operadorId,
                    MesaId              = idMesa,
                    Imagen              = imagenLocal,
                    Descuento           = idDescuento,
                    PrecioDescuento     = precioConDescuento,
                    IdEstacionamiento   = idEstacionamiento,
                    Costo               = costoLocal,
                    PendienteSync       = false
                };
                await _localDb.Renglones.AddAsync(renglon);
                // Guardar el renglon primero para obtener su Id autoincrement.
                // El LocalRenglonImpuesto necesita RenglonLocalId.
                await _localDb.SaveChangesAsync();

                // % del impuesto del artículo → renglon_impuestos
                decimal? porcIva = null;
                // A tax row is written only when the business is not monotributo, idIva is
                // positive and that impuesto exists locally; otherwise porcIva stays null in the
                // response. Example: netoItem 90 and cantidad 2 give Neto 180, and a 21 percent
                // rate gives Importe 37.8.
                if (!await EsMonotributoLocalAsync()
                    && idIva.HasValue && idIva.Value > 0)
                {
                    var imp = await _localDb.Impuestos.FirstOrDefaultAsync(i => i.Id == idIva);
                    porcIva = imp?.Porcentaje;
                    if (imp != null)
                    {
                        await _localDb.RenglonesImpuestos.AddAsync(new LocalRenglonImpuesto
                        {
                            RenglonLocalId = renglon.Id,
                            ImpuestoId     = idIva,
                            Neto           = netoItem * cantidad,
                            Importe        = netoItem * cantidad * (imp.Porcentaje ?? 0) / 100m,
                            IdMesa           = idMesa,
                            PendienteSync    = false
                        });
                    }
                }

                // ── Retenciones según percepciones del cliente ────────────
                // Se persisten al agregar el renglón
                if (idArticulo > 0)
                {
                    // Perceptions are added only for a real article whose operator has a linked
                    // client.
                    var operador = await _localDb.Operadores.FirstOrDefaultAsync(o => o.Id == operadorId);
                    if (operador?.IdCliente.HasValue == true)
                    {
                        // Only the client's rows with SeCobra "S" are considered.
                        var percFiltradas = await _localDb.CliprovRet
                            .Where(cr => cr.CliprovId == operador.IdCliente && cr.SeCobra == "S")
                            .ToListAsync();
                        // Each candidate must be linked to this article in ArticulosRet and be an
                        // impuesto of Tipo "P"; either lookup failing skips that candidate without
                        // error.
                        foreach (var perc in percFiltradas)
                        {
                            var artRet = await _localDb.ArticulosRet.FirstOrDefaultAsync(a =>
                                a.ArticuloId == idArticulo && a.RetencionId == perc.ImpuestoId);
                            if (artRet == null) continue;

                            var impRet = await _localDb.Impuestos.FirstOrDefaultAsync(i =>
                                i.Id == perc.ImpuestoId && i.Tipo == "P");
                            if (impRet == null) continue;

                            await _localDb.RenglonesImpuestos.AddAsync(new LocalRenglonImpuesto
                            {
                                RenglonLocalId = renglon.Id,
                                ImpuestoId     = perc.ImpuestoId,
                                Neto           = netoItem * cantidad,
                                Importe        = netoItem * cantidad * (impRet.Porcentaje ?? 0) / 100m,
                                IdMesa           = idMesa,
                                PendienteSync    = false
                            });
                        }
                    }
                }

                // Saves all tax and perception rows added above in one call.
                await _localDb.SaveChangesAsync();

                string? depDescripcion = null;
                // The deposit description is looked up only for the response and is not stored on
                // the line.
                if (idDeposito.HasValue)
                {
                    var dep = await _localDb.Depositos.FirstOrDefaultAsync(d => d.Id == idDeposito);
                    depDescripcion = dep?.Descripcion;
                }

                // Calcular totales sobre TODOS los renglones locales de la venta
                // (necesario para mesas con múltiples renglones)
                // Usar el precio con descuento si existe
                var precioBase = renglon.PrecioDescuento ?? renglon.PrecioUnitario;
                // Here neto is the stored pre-discount value, while total uses the discounted
                // price when one exists; for 180 × 2 the total is 360.
                var resultado = new
                {
                    idRenglon             = renglon.Id,
                    articuloId            = renglon.ArticuloId,
                    descripcion           = renglon.ArticuloDescripcion,
                    cantidad              = renglon.Cantidad,
                    precio                = renglon.PrecioUnitario,
                    neto                  = renglon.Neto,
                    total                 = precioBase * renglon.Cantidad,
                    idDeposito            = renglon.DepositoId,
                    deposito              = depDescripcion,
                    idIva                 = renglon.IvaId,
                    idMesa                = renglon.MesaId,
                    marcado               = renglon.Marcado,
                    imagen                = renglon.Imagen,
                    descuento             = renglon.Descuento,
                    precioConDescuento    = renglon.PrecioDescuento,
                    porcentajeIvaItem     = porcIva,
                    idEstacionamiento     = renglon.IdEstacionamiento
                };

                // Suma neta de TODOS los renglones (total ya con descuento) + suma IVA y percepciones
                var todosRenglones = await _localDb.Renglones.Where(r =>
                    r.MovimientoServerId == 1 &&
                    r.OperadorId == (long?)operadorId &&
                    (idMesa != null ? r.MesaId == idMesa : r.MesaId == null)).ToListAsync();
                // Because Neto is stored before the discount, each line's percentage is applied
                // again through Descuentos.Factor, with 0 when none is set, then multiplied by
                // quantity.
                var netoTotal = todosRenglones.Sum(r =>
                {
                    var factor = Dalbeto.Shared.Descuentos.Factor(r.Descuento ?? 0);
                    return (r.Neto ?? 0m) * factor * r.Cantidad;
                });
                decimal ivaTotal = 0m, percTotal = 0m;
                // With no matching lines, the IVA and perception totals stay 0 and no tax query
                // runs.
                if (todosRenglones.Any())
                {
                    var rIds = todosRenglones.Select(r => r.Id).ToList();
                    var riList = await _localDb.RenglonesImpuestos
                        .Where(ri => rIds.Contains(ri.RenglonLocalId)).ToListAsync();
                    // Tax rows with a null ImpuestoId are mapped to 0, so they count only if an
                    // impuesto with Id 0 exists.
                    var impIds = riList.Select(ri => ri.ImpuestoId ?? 0).Distinct().ToList();
                    var impList = impIds.Any()
                        ? await _localDb.Impuestos.Where(i => impIds.Contains(i.Id)).ToListAsync()
                        : new List<LocalImpuesto>();
                    // Impuestos of Tipo "P" are summed as perceptions and all others as IVA; tax
                    // rows whose impuesto is not found locally fall into neither sum.
                    var percImpIds = impList.Where(i => i.Tipo == "P").Select(i => i.Id).ToHashSet();
                    var ivaImpIds  = impList.Where(i => i.Tipo != "P").Select(i => i.Id).ToHashSet();
                    ivaTotal  = riList.Where(ri => ivaImpIds.Contains(ri.ImpuestoId ?? 0))
                                      .Sum(ri => ri.Importe);
                    percTotal = riList.Where(ri => percImpIds.Contains(ri.ImpuestoId ?? 0))
                                      .Sum(ri => ri.Importe);
                }

                // Example: netoTotal 360, ivaTotal 75.6 and percTotal 10.8 give a total of 446.4.
                var totalGeneral = netoTotal + ivaTotal + percTotal;

                // totalDescuento is fixed at 0 because discounts are already inside netoTotal, and
                // totalRetenciones repeats the sum of IVA and perceptions.
                var resultadoFinal = new
                {
                    totalBruto       = netoTotal,
                    totalDescuento   = 0m,
                    totalIva         = ivaTotal,
                    totalPercepciones = percTotal,
                    totalRetenciones = ivaTotal + percTotal,
                    total            = totalGeneral
                };

                var respuesta = new
                {
                    resultado = resultado,
                    totales   = new
                    {
                        totalBruto        = resultadoFinal.totalBruto,
                        totalDescuento    = resultadoFinal.totalDescuento,
                        totalIva          = resultadoFinal.totalIva,
                        totalPercepciones = resultadoFinal.totalPercepciones,
                        totalRetenciones  = resultadoFinal.totalRetenciones,
                        total             = resultadoFinal.total
                    }
                };
                // Callers receive the line and the totals under data, with message left null on
                // success.
                return new
                {
                    success = true,
                    data    = respuesta,
                    message = (string?)null
                };
            }
            catch (Exception) { return null; }
        }
    }
}
