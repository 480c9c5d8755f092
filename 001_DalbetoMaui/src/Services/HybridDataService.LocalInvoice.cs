/*
 * Turns the operator's pending sale lines into a voucher (movement) stored in the local database.
 * When the point of sale issues electronic invoices, it first asks the server for an AFIP CAE and
 * writes nothing unless one comes back. The method validates the request and totals the lines and
 * their taxes. It then applies a sale-wide discount, gets the CAE if needed, and saves the
 * movement. After that, in order, it relinks the lines, updates stock, pending-pickup quantities,
 * per-tax totals, payments, current-account instalments and card coupons. It reads and then clears
 * the temporary payments, transfers and due dates kept on this partial class. Every new or changed
 * row is flagged PendienteSync.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Dalbeto.Maui.Data;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.EntityFrameworkCore;

namespace Dalbeto.Maui.Services;

public partial class HybridDataService : IDataService
{
/// <summary>
/// Returns null when the request, operator or voucher type can't be resolved, or when any exception
/// escapes. Otherwise it returns an anonymous { Success, Data, Error } object whose Error text is
/// meant for the user.
/// </summary>
public async Task<object?> GuardarFacturaLocalAsync(object data)
{
    try
    {
        // Round-tripping through JSON with the same JsonOptions turns whatever object the caller
        // passed, anonymous or typed, into the request DTO.
        var raw = System.Text.Json.JsonSerializer.Serialize(data, JsonOptions);
        var dto = System.Text.Json.JsonSerializer.Deserialize<GuardarFacturaLocalRequestDto>(raw, JsonOptions);
        if (dto == null) return null;

        // Without an operator in the global state (null state gives 0) there are no pending lines
        // to invoice, so the call ends with null.
        var operadorId = _globalState?.OperadorId ?? 0;
        if (operadorId <= 0) return null;

        // The lock lives until the end of the try block, so it also covers the CAE request, which
        // can take up to 60 seconds.
        using var _dbLock = await Dalbeto.Maui.Data.DbLock.AcquireAsync();

    // An unknown voucher type gives null, not an error message.
    var tipoMov = await _localDb.TiposMovimientos.FirstOrDefaultAsync(t => t.Id == dto.IdTipoMovimiento);
        if (tipoMov == null) return null;

        // Recuperar operador
        var operador = await _localDb.Operadores.FirstOrDefaultAsync(o => o.Id == operadorId);
        // Sin cliente no se guarda el comprobante.
        if (operador == null || operador.IdCliente is null or <= 0)
            return new { Success = false, Data = (object?)null, Error =
                "Debe especificar un cliente para poder finalizar el comprobante." };

        // --- Configuración del PUESTO (para lo electrónico y la numeración) ---
        var puestoId = dto.IdPuesto ?? operador?.IdPv;
        // The point of sale comes from the request, or else from the operator's default; it stays
        // null when neither is set.
        LocalPuesto? puesto = null;
        if (puestoId.HasValue)
        {
            // When the Id points at no local row, puesto stays null, and the code below treats
            // that like having no point of sale.
            puesto = await _localDb.Puestos.FirstOrDefaultAsync(p => p.Id == puestoId.Value);
        }

        // The helper's out message becomes the user-facing error whenever it reports the
        // electronic setup as incomplete.
        if (ConfiguracionElectronicaIncompleta(puesto, tipoMov, out var motivoElectronico))
        {
            // Returns before any write, so nothing is persisted.
            return new { Success = false, Data = (object?)null, Error = motivoElectronico };
        }

        // --- Facturación electrónica AFIP: el CAE se obtiene antes de persistir;
        // si falla, la operación se aborta.
        bool emiteElectronica = puesto?.IdCuentaBancaria != null && tipoMov.TipoComprobanteAfip != null;
        // A null connectivity service counts as offline, because only an explicit true passes this
        // check.
        if (emiteElectronica && (_forceOffline || _connectivity?.IsConnected != true))
        {
            return new { Success = false, Data = (object?)null, Error =
                "La facturación electrónica requiere conexión a internet para solicitar el CAE a AFIP." };
        }

        // Points of sale of type 1 get no number here. Electronic vouchers use the number sent to
        // AFIP. Only the remaining case uses local numbering.
        bool puestoFiscal = puesto?.TipoPv == 1;
        long numeroLocal = 0;
        if (!puestoFiscal && !emiteElectronica)
        {
            // Next number = highest non-deleted number for the same voucher type and point of
            // sale, plus one. For example, last 41 gives 42, and no prior voucher gives 1.
            var pvNum = puesto?.Pv;
            var ultimoNumero = await _localDb.Movimientos
                .Where(m => m.TipoMovimientoId == dto.IdTipoMovimiento && m.PuntoVenta == pvNum && m.Baja != true)
                .MaxAsync(m => (long?)m.Numero) ?? 0;
            numeroLocal = ultimoNumero + 1;
        }

        // --- Renglones pendientes del operador (y de la mesa, si hay) ---
        var queryRenglones = _localDb.Renglones.Where(r => r.MovimientoServerId == 1 && r.OperadorId == operadorId);
        // Without a table, only lines with no table are taken. With a table, only that table's
        // lines are, so sales at different tables stay apart.
        queryRenglones = dto.IdMesa == null
            ? queryRenglones.Where(r => r.MesaId == null)
            : queryRenglones.Where(r => r.MesaId == dto.IdMesa);
        var renglones = await queryRenglones.ToListAsync();

        // Each line adds net × its discount factor × quantity.
        decimal netoProductos    = renglones.Sum(r => (r.Neto ?? 0m) * Dalbeto.Shared.Descuentos.Factor(r.Descuento ?? 0m) * r.Cantidad);
        // Lines with no VAT rate (null or 0) are summed apart so they can later be booked as
        // exempt.
        decimal netoNoTributado  = renglones.Where(r => r.IvaId == null || r.IvaId == 0).Sum(r => (r.Neto ?? 0m) * Dalbeto.Shared.Descuentos.Factor(r.Descuento ?? 0m) * r.Cantidad);
        decimal impuestosIva = 0m;
        decimal percepciones = 0m;
        if (renglones.Any())
        {
            // Tax rows are linked by the local line Id, so they are loaded for just these lines.
            var rIds = renglones.Select(r => r.Id).ToList();
            var impRenglones = await _localDb.RenglonesImpuestos
                .Where(ri => rIds.Contains(ri.RenglonLocalId))
                .ToListAsync();
            // A tax row with no ImpuestoId maps to 0 and matches no tax, so it counts in neither
            // sum below.
            var impIds = impRenglones.Select(ri => ri.ImpuestoId ?? 0).Distinct().ToList();
            var impuestos = impIds.Any()
                ? await _localDb.Impuestos.Where(i => impIds.Contains(i.Id)).ToListAsync()
                : new List<LocalImpuesto>();
            // Type "P" marks perceptions. Every other tax type is counted as VAT.
            var percImpIds = impuestos.Where(i => i.Tipo == "P").Select(i => i.Id).ToHashSet();
            var ivaImpIds = impuestos.Where(i => i.Tipo != "P").Select(i => i.Id).ToHashSet();
            impuestosIva = impRenglones.Where(ri => ri.ImpuestoId.HasValue && ivaImpIds.Contains(ri.ImpuestoId.Value)).Sum(ri => ri.Importe);
            percepciones = impRenglones.Where(ri => ri.ImpuestoId.HasValue && percImpIds.Contains(ri.ImpuestoId.Value)).Sum(ri => ri.Importe);
        }

        decimal total = netoProductos + impuestosIva + percepciones;
        decimal totalImpuestos = impuestosIva + percepciones;
        // Refuses a voucher with no lines and a zero total. If payments were already entered, the
        // message adds their absolute sum so the user can void them or reload the items.
        if (!renglones.Any() && total == 0m)
        {
            var pagosCargados = _tempPagos.Sum(p => p.Importe ?? 0m);
            var avisoPagos = pagosCargados != 0m
                ? $" Quedaron pagos cargados por $ {Math.Abs(pagosCargados):N2}: anúlelos o vuelva a cargar los ítems antes de reintentar."
                : "";
            return new { Success = false, Data = (object?)null, Error = "El comprobante no tiene ítems cargados y saldría en $ 0,00." + avisoPagos };
        }

        // --- Descuento de la venta: por importe o por porcentaje ---
        decimal porcentajeDescuento = dto.PorcentajeDescuento ?? 0m;
        // These four values describe the sale-wide discount. An amount discount wins over a
        // percentage when both are sent.
        decimal importeDescuento = 0m;
        decimal factorDescuento = 1m;
        bool aplicaDescuento = false;
        if (dto.ImporteDescuento.HasValue && dto.ImporteDescuento.Value != 0)
        {
            // The amount is capped at the total. With total 1000 and discount 100, the factor is
            // 0.9 and the percentage 10.0000. A discount of 1200 is cut to 1000, giving factor 0
            // and 100%.
            importeDescuento = Math.Round(dto.ImporteDescuento.Value, 2);
            if (importeDescuento > total) importeDescuento = total;
            factorDescuento = total > 0 ? (total - importeDescuento) / total : 1m;
            porcentajeDescuento = total > 0 ? Math.Round(importeDescuento / total * 100m, 4) : 0m;
            aplicaDescuento = importeDescuento != 0;
        }
        else if (Dalbeto.Shared.Descuentos.EsAplicable(porcentajeDescuento))
        {
            // With a percentage, the factor scales everything, but the amount shown as discount is
            // figured on the net of the products only.
            factorDescuento = 1m - porcentajeDescuento / 100m;
            importeDescuento = Math.Round(netoProductos * porcentajeDescuento / 100m, 2);
            aplicaDescuento = true;
        }

        if (aplicaDescuento)
        {
            // Each part is rounded to 2 decimals on its own, and the total is then rebuilt from
            // the rounded parts. For example, net 826.45, VAT 173.55 and factor 0.9 give 743.81 +
            // 156.20 = 900.01.
            netoProductos = Math.Round(netoProductos * factorDescuento, 2);
            netoNoTributado = Math.Round(netoNoTributado * factorDescuento, 2);
            impuestosIva = Math.Round(impuestosIva * factorDescuento, 2);
            percepciones = Math.Round(percepciones * factorDescuento, 2);
            totalImpuestos = impuestosIva + percepciones;
            total = netoProductos + totalImpuestos;
        }

        // Letter "C" vouchers break out no VAT, so the whole net moves to the exempt amount and
        // netoProductos becomes 0.
        bool esLetraC = tipoMov.LetraComprobante == "C";
        decimal exentoLetraC = esLetraC ? netoProductos : 0m;
        if (esLetraC) netoProductos = 0m;

        string? cae = null; DateTime? caeVto = null;
        if (emiteElectronica)
        {
            // Every failed check below returns a message prefixed "AFIP:" and writes nothing.
            var clienteIdE = operador?.IdCliente ?? 0;
            if (clienteIdE == 0)
                return new { Success = false, Data = (object?)null, Error = "AFIP: el operador no tiene cliente configurado" };

            var clienteE = await _localDb.CliProv.FirstOrDefaultAsync(c => c.Id == clienteIdE);
            if (clienteE == null)
                return new { Success = false, Data = (object?)null, Error = $"AFIP: no se encontró el cliente local (Id={clienteIdE})" };
            if (string.IsNullOrEmpty(clienteE.NroDocumento))
                return new { Success = false, Data = (object?)null, Error = $"AFIP: cliente '{clienteE.Nombre}' sin número de documento" };
            if (!long.TryParse(clienteE.NroDocumento, out var nroDocumento))
                return new { Success = false, Data = (object?)null, Error = $"AFIP: documento '{clienteE.NroDocumento}' del cliente '{clienteE.Nombre}' no es numérico" };
            if (clienteE.TipoDocumentoId == null)
                return new { Success = false, Data = (object?)null, Error = $"AFIP: cliente '{clienteE.Nombre}' sin tipo de documento" };

            var tipoDoc = await _localDb.TiposDocumentos.FirstOrDefaultAsync(t => t.Id == clienteE.TipoDocumentoId.Value);
            if (tipoDoc == null)
                return new { Success = false, Data = (object?)null, Error = $"AFIP: tipo de documento local no encontrado (Id={clienteE.TipoDocumentoId.Value}). Reintente la sincronización." };
            if (string.IsNullOrEmpty(tipoDoc.CodigoAfip))
                return new { Success = false, Data = (object?)null, Error = $"AFIP: tipo de documento '{tipoDoc.Descripcion}' no tiene tipo_afip configurado en el servidor" };
            // The AFIP document code is parsed as an invariant-culture decimal and then cut to an
            // int, so "80" becomes 80.
            if (!decimal.TryParse(tipoDoc.CodigoAfip, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var codigoAfipDoc))
                return new { Success = false, Data = (object?)null, Error = $"AFIP: tipo_afip '{tipoDoc.CodigoAfip}' del tipo de documento '{tipoDoc.Descripcion}' no es numérico" };
            int tipoDocAfip = (int)codigoAfipDoc;

            // Totales tributados a partir de los impuestos de los renglones, con el descuento prorrateado
            decimal factorDescGral = porcentajeDescuento > 0 ? 1m - porcentajeDescuento / 100m : 1m;
            // The line taxes are reloaded here, and rows with no tax or tax Id 0 are dropped
            // before the lookup.
            var rIdsAfip = renglones.Select(r => r.Id).ToList();
            var impRenglonesAfip = rIdsAfip.Any()
                ? await _localDb.RenglonesImpuestos.Where(ri => rIdsAfip.Contains(ri.RenglonLocalId)).ToListAsync()
                : new List<LocalRenglonImpuesto>();
            var impIdsAfip = impRenglonesAfip.Select(ri => ri.ImpuestoId ?? 0).Where(id => id > 0).Distinct().ToList();
            var impuestosAfip = impIdsAfip.Any()
                ? await _localDb.Impuestos.Where(i => impIdsAfip.Contains(i.Id)).ToListAsync()
                : new List<LocalImpuesto>();
            var impById = impuestosAfip.ToDictionary(i => i.Id);

            // VAT rows are grouped by AFIP rate code. Each group's base and amount are summed,
            // scaled by the discount and rounded, and groups with a zero amount are left out.
            var ivaAfip = impRenglonesAfip
                .Where(ri => ri.ImpuestoId.HasValue && impById.ContainsKey(ri.ImpuestoId.Value))
                .Select(ri => new { ri, imp = impById[ri.ImpuestoId!.Value] })
                .Where(x => x.imp.Tipo != "P" && x.imp.CodAfip.HasValue)
                .GroupBy(x => (int)x.imp.CodAfip!.Value)
                .Select(g => new { Id = g.Key, BaseImp = Math.Round(g.Sum(x => x.ri.Neto ?? 0m) * factorDescGral, 2), Importe = Math.Round(g.Sum(x => x.ri.Importe) * factorDescGral, 2) })
                .Where(x => x.Importe != 0)
                .ToList();

            // Perceptions are grouped the same way and go to AFIP as other taxes (Tributos), not
            // as VAT.
            var tributosAfip = impRenglonesAfip
                .Where(ri => ri.ImpuestoId.HasValue && impById.ContainsKey(ri.ImpuestoId.Value))
                .Select(ri => new { ri, imp = impById[ri.ImpuestoId!.Value] })
                .Where(x => x.imp.Tipo == "P" && x.imp.CodAfip.HasValue)
                .GroupBy(x => (int)x.imp.CodAfip!.Value)
                .Select(g => new { Id = g.Key, BaseImp = Math.Round(g.Sum(x => x.ri.Neto ?? 0m) * factorDescGral, 2), Importe = Math.Round(g.Sum(x => x.ri.Importe) * factorDescGral, 2) })
                .Where(x => x.Importe != 0)
                .ToList();

            // Same untaxed net as netoNoTributado, but scaled by the percentage factor instead of
            // the discount branch above.
            decimal noGravadoBruto = renglones.Where(r => r.IvaId == null || r.IvaId == 0).Sum(r => (r.Neto ?? 0m) * Dalbeto.Shared.Descuentos.Factor(r.Descuento ?? 0m) * r.Cantidad) * factorDescGral;

            decimal netoGravadoAfip, ivaAfipTotal, importeNoGravado;
            // Letter C: the exempt amount is reported as the net, with no VAT and no non-taxed
            // amount. The VAT list is emptied so it is sent empty.
            if (esLetraC)
            {
                // Factura C: no se desglosa IVA
                netoGravadoAfip = Math.Round(Math.Abs(exentoLetraC), 2);
                ivaAfipTotal = 0m;
                importeNoGravado = 0m;
                ivaAfip.Clear();
            }
            else
            {
                // Otherwise the taxed net is the sum of the VAT group bases, not the product net.
                netoGravadoAfip = ivaAfip.Sum(a => a.BaseImp);
                ivaAfipTotal = ivaAfip.Sum(a => a.Importe);
                importeNoGravado = Math.Round(Math.Abs(noGravadoBruto), 2);
            }
            decimal otrosTributosAfip = tributosAfip.Sum(t => t.Importe);
            // The AFIP total is built from the same four parts that are sent, so they add up to
            // it.
            decimal impTotAfip = netoGravadoAfip + importeNoGravado + ivaAfipTotal + otrosTributosAfip;

            // Comprobante asociado (notas de crédito/débito)
            object? asociado = null;
            // For vouchers that reference another one, the referenced movement is looked up by
            // server Id first, then by local Id. It is sent only if its type has an AFIP code.
            if (dto.IdMovimientoAsociado is > 0)
            {
                var asocId = dto.IdMovimientoAsociado.Value;
                var movAsoc = await _localDb.Movimientos.FirstOrDefaultAsync(m => m.ServerId == asocId)
                    ?? await _localDb.Movimientos.FirstOrDefaultAsync(m => m.Id == asocId);
                if (movAsoc != null)
                {
                    var tipoAsoc = await _localDb.TiposMovimientos.FirstOrDefaultAsync(t => t.Id == movAsoc.TipoMovimientoId);
                    if (tipoAsoc != null && tipoAsoc.TipoComprobanteAfip.HasValue)
                        asociado = new
                        {
                            Fecha = movAsoc.Fecha.ToString("yyyyMMdd"),
                            PtoVta = (int)(movAsoc.PuntoVenta ?? 0),
                            Nro = movAsoc.Numero ?? 0,
                            Tipo = (int)tipoAsoc.TipoComprobanteAfip.Value
                        };
                }
            }

            // puesto can be asserted non-null because electronic issuing required
            // puesto.IdCuentaBancaria. The number is the one the caller sent in NumeroComprobante.
            var req = new
            {
                TipoComprobante = (int)tipoMov.TipoComprobanteAfip!.Value,
                PuntoVenta = (int)(puesto!.Pv ?? 0),
                Numero = dto.NumeroComprobante,
                DocNro = nroDocumento,
                DocTipo = tipoDocAfip,
                ImpNeto = netoGravadoAfip,
                ImpTotal = impTotAfip,
                ImpIva = ivaAfipTotal,
                ImpTrib = otrosTributosAfip,
                ImpTotConc = importeNoGravado,
                Iva = ivaAfip,
                Tributos = tributosAfip,
                Asociado = asociado
            };
            // A timeout, network error or unreadable body is caught below and becomes an error
            // message. Nothing has been stored yet.
            try
            {
                await SetAuthHeader();
                var json = System.Text.Json.JsonSerializer.Serialize(req, JsonOptions);
                var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
                // The 60-second limit covers both sending the request and reading the response.
                using var caeTimeout = new CancellationTokenSource(TimeSpan.FromSeconds(60));
                var resp = await _httpClient.PostAsync("api/ventas/facturacion/solicitar-cae", content, caeTimeout.Token);
                var rawResp = await resp.Content.ReadAsStringAsync(caeTimeout.Token);

                if (!resp.IsSuccessStatusCode)
                {
                    // On an HTTP error the message is the "error" string from the body when there
                    // is one, else the status code. A body that isn't JSON is ignored.
                    var detalle = $"HTTP {(int)resp.StatusCode}";
                    try { using var doc = System.Text.Json.JsonDocument.Parse(rawResp); if (doc.RootElement.TryGetProperty("error", out var e) && e.ValueKind == System.Text.Json.JsonValueKind.String) detalle = e.GetString() ?? detalle; } catch { }
                    return new { Success = false, Data = (object?)null, Error = detalle };
                }

                // A success response must carry a non-null "data" holding a "cae" string.
                using var doc2 = System.Text.Json.JsonDocument.Parse(rawResp);
                if (!doc2.RootElement.TryGetProperty("data", out var root) || root.ValueKind == System.Text.Json.JsonValueKind.Null)
                    return new { Success = false, Data = (object?)null, Error = "Respuesta AFIP inválida" };
                cae = root.TryGetProperty("cae", out var ce) && ce.ValueKind == System.Text.Json.JsonValueKind.String ? ce.GetString() : null;
                var vto = root.TryGetProperty("fchVto", out var cv) && cv.ValueKind == System.Text.Json.JsonValueKind.String ? cv.GetString() : null;
                // An expiry that doesn't parse as yyyyMMdd leaves caeVto null, but the voucher is
                // still saved.
                if (!string.IsNullOrEmpty(vto) && DateTime.TryParseExact(vto, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var vtoDate)) caeVto = vtoDate;
                if (string.IsNullOrEmpty(cae)) return new { Success = false, Data = (object?)null, Error = "AFIP no devolvió CAE" };
            }
            catch (Exception exCae)
            {
                // CAE no obtenido o respuesta inválida: se aborta, no se persiste ningún
                // comprobante sin CAE.
                return new { Success = false, Data = (object?)null, Error = $"Error comunicándose con AFIP: {exCae.Message}" };
            }
        }

        // --- Movimiento ---
        if (tipoMov.Resta == "S")
        {
            // Types with Resta "S" store their amounts negated. For example, a total of 1210 is
            // saved as -1210.
            netoProductos = -netoProductos;
            exentoLetraC = -exentoLetraC;
            netoNoTributado = -netoNoTributado;
            total = -total;
            totalImpuestos = -totalImpuestos;
            impuestosIva = -impuestosIva;
        }

        // clienteId is over 0 here, because an operator without a client was refused at the start.
        long clienteId = operador?.IdCliente ?? 0;
        var cliente = clienteId > 0
            ? await _localDb.CliProv.FirstOrDefaultAsync(c => c.Id == clienteId)
            : null;

        long? cajaId = null;
        // Uses the newest open register (no closing date) in the point's register group. It
        // prefers that register's server Id and falls back to its local Id.
        if (puesto?.AgrupadoCaja != null)
        {
            var caja = await _localDb.Cajas
                .Where(c => c.AgrupadorCaja == puesto.AgrupadoCaja && c.FechaCierre == null)
                .OrderByDescending(c => c.Id)
                .FirstOrDefaultAsync();
            cajaId = caja?.ServerId ?? caja?.Id;
        }

        // The net/exempt split has three cases. Letter C has net 0 and the whole amount exempt. A
        // monotributo business books everything as exempt. Otherwise untaxed lines are exempt and
        // the rest is net, so 1000 with 200 untaxed gives 800 net and 200 exempt.
        bool esMonotributo = await EsMonotributoLocalAsync();
        decimal netoMov, exentoMov;
        if (esLetraC)
        {
            netoMov = netoProductos;
            exentoMov = exentoLetraC;
        }
        else if (esMonotributo)
        {
            netoMov = 0m;
            exentoMov = netoProductos;
        }
        else
        {
            netoMov = netoProductos - netoNoTributado;
            exentoMov = netoNoTributado;
        }

        // Saved with no server Id and PendienteSync set so the sync can upload it. LastSyncAt at
        // MinValue marks it as never synced.
        var mov = new Dalbeto.Maui.Data.LocalMovimiento
        {
            ServerId = null,
            CliprovId = clienteId,
            TipoMovimientoId = dto.IdTipoMovimiento,
            DepositoId = operador?.IdDeposito,
            PuestoId = puestoId,
            OperadorId = operadorId,
            VendedorId = operador?.VendedorId,
            CajaId = cajaId,
            Fecha = DateTime.Now,
            // Puesto tipo 1: sin número; electrónica: el número enviado a AFIP; si no, la numeración local del PV.
            Numero = puestoFiscal
                ? (int?)null
                : (emiteElectronica ? (int)dto.NumeroComprobante : (int)numeroLocal),
            PuntoVenta = puesto?.Pv,
            Subtotal = netoProductos + exentoLetraC,
            Neto = netoMov,
            Exento = exentoMov,
            Iva = impuestosIva,
            Impuestos = totalImpuestos,
            Total = total,
            Observaciones = dto.Observacion,
            Estado = "A",
            PendienteSync = true,
            CreatedAt = DateTime.UtcNow,
            TipoMov = tipoMov.TipoMov,
            TipoComprobante = tipoMov.TipoComprobante,
            LetraComprobante = tipoMov.LetraComprobante,
            ClienteNombre = cliente?.Nombre,
            OperadorNombre = operador?.Nombre,
            NombreComprobante = tipoMov.Descripcion,
            Baja = false, 
            LastSyncAt = DateTime.MinValue,
            DescuentoPorcentaje = porcentajeDescuento,
            DescuentoImporte = importeDescuento,
            Cae = cae,
            FechaVtoCae = caeVto,
            EnviarArticulosARetirar = dto.EnviarArticulosARetirar,
        };

        // --- Puntos de fidelización (ventas a clientes con documento) ---
        if (tipoMov.Modelo == "V"
            && (tipoMov.LetraComprobante == "A" || tipoMov.LetraComprobante == "B" || tipoMov.LetraComprobante == "C" || tipoMov.LetraComprobante == "M")
            && clienteId > 0 && cliente != null && !string.IsNullOrEmpty(cliente.NroDocumento)
            && long.TryParse(cliente.NroDocumento, out var docCliente) && docCliente > 0)
        {
            // Points are given only for sales with letter A, B, C or M to a client whose document
            // is a positive number. The settings come from the cached business data.
            bool fidOn = false;
            decimal fidImporte = 0m;
            decimal fidPuntos = 0m;
            var datosComercio = await _localDb.CachedData
                .FirstOrDefaultAsync(c => c.Key == "api/datos-comercio");
            if (datosComercio != null)
            {
                // A broken or oddly shaped cache leaves loyalty off instead of failing the sale.
                try
                {
                    // Los datos pueden venir envueltos en 'data' o directos.
                    using var docA = System.Text.Json.JsonDocument.Parse(datosComercio.Data);
                    var rootA = docA.RootElement;
                    var dataA = rootA.TryGetProperty("data", out var da) ? da : docA.RootElement;
                    if (dataA.TryGetProperty("fidelizacionActivo", out var fa) && fa.ValueKind != System.Text.Json.JsonValueKind.Null)
                        fidOn = fa.GetBoolean();
                    if (dataA.TryGetProperty("fidelizacionImporte", out var fi) && fi.ValueKind == System.Text.Json.JsonValueKind.Number)
                        fidImporte = fi.GetDecimal();
                    if (dataA.TryGetProperty("fidelizacionPuntos", out var fp) && fp.ValueKind == System.Text.Json.JsonValueKind.Number)
                        fidPuntos = fp.GetDecimal();
                }
                catch { }
            }
            // Points = total × points/amount, cut toward zero. With 1 point per 100 and a total of
            // 2550, that gives 25.
            if (fidOn && fidImporte > 0 && fidPuntos > 0)
            {
                var factor = fidPuntos / fidImporte;
                mov.Puntos = (int)Math.Truncate(total * factor);
            }
        }

        _localDb.Movimientos.Add(mov); // ← Con Id=0, EF Core inserta y genera Id. NO setear Id manualmente.
        // This first save produces mov.Id, which every child row written below refers to.
        await _localDb.SaveChangesAsync();

        // ivaIncluido: de los datos del comercio cacheados; por defecto se asume incluido.
        bool ivaIncluidoLocal = true;
        var cachedDC = await _localDb.CachedData.FirstOrDefaultAsync(c => c.Key == "api/datos-comercio");
        if (cachedDC != null)
        {
            try
            {
                using var docICI = System.Text.Json.JsonDocument.Parse(cachedDC.Data);
                var dataICI = docICI.RootElement.TryGetProperty("data", out var diciLocal) ? diciLocal : docICI.RootElement;
                if (dataICI.TryGetProperty("ivaIncluido", out var iiiLocal) && iiiLocal.ValueKind != System.Text.Json.JsonValueKind.Null)
                    ivaIncluidoLocal = iiiLocal.GetBoolean();
            }
            catch { }
        }

        // Rates are loaded only when prices exclude VAT, because only then are unit prices
        // recalculated.
        var porcentajesIva = new Dictionary<long, decimal>();
        if (!ivaIncluidoLocal)
        {
            var ivaIds = renglones.Where(r => r.IvaId.HasValue).Select(r => r.IvaId!.Value).Distinct().ToList();
            if (ivaIds.Any())
            {
                foreach (var iva in await _localDb.Impuestos.Where(i => ivaIds.Contains(i.Id)).ToListAsync())
                    porcentajesIva[iva.Id] = iva.Porcentaje ?? 0m;
            }
        }

        // --- Renglones ---
        foreach (var r in renglones)
        {
            // Linking the line to the local movement and clearing MovimientoServerId takes it out
            // of the pending lines for the next voucher.
            r.MovimientoLocalId = mov.Id;
            r.MovimientoServerId = null;
            r.PendienteSync = true;
            // Precios sin IVA incluido: el precio unitario se recalcula con la alícuota del ítem.
            if (!ivaIncluidoLocal && r.IvaId.HasValue
                && porcentajesIva.TryGetValue(r.IvaId.Value, out var pctIva) && pctIva > 0)
            {
                // Net 100 at 21% gives a unit price of 121.00. With a 10% line discount the
                // discounted price is 108.90.
                r.PrecioUnitario = Math.Round((r.Neto ?? 0m) * (1m + pctIva / 100m), 2);
                if (r.PrecioDescuento.HasValue && Dalbeto.Shared.Descuentos.EsAplicable(r.Descuento))
                    r.PrecioDescuento = Math.Round(r.PrecioUnitario * (1 - r.Descuento!.Value / 100), 2);
            }
        }
        foreach (var r in renglones)
        {
            // Lines with no article keep their cost untouched.
            if (r.ArticuloId <= 0) continue;
            // Grabar el costo con el que se vendió
            var art = await _localDb.Articulos.Where(a => a.Id == r.ArticuloId).Select(a => a.Costo).FirstOrDefaultAsync();
            // Stores the article's current cost on the line, so later cost changes don't alter
            // this sale.
            r.Costo = art;
        }
        // Uses absolute quantities, so returns with negative quantities still add a positive cost.
        mov.Costo = renglones.Sum(r => (r.Costo ?? 0m) * Math.Abs(r.Cantidad));

        // Saves the relinked lines, recalculated prices and costs together.
        await _localDb.SaveChangesAsync();
       // --- Actualización de STOCK ---
// Mueve_stock indica si el comprobante afecta stock físico
       if (tipoMov.MueveStock == "S")
{
    // Resta "N" subtracts quantities from stock and any other value adds them back. For example,
    // selling 2 units gives -2.
    decimal factor = tipoMov.Resta == "N" ? -1 : 1;

    var artIdsDec = renglones
        .Where(r => r.ArticuloId > 0)
        .Select(r => r.ArticuloId)
        .Distinct()
        .ToList();
    // Articles flagged NoDescontarStock are collected once so the loop can skip them.
    var noDescontarPorArt = artIdsDec.Count > 0
        ? (await _localDb.Articulos
            .Where(a => artIdsDec.Contains(a.Id) && a.NoDescontarStock)
            .Select(a => a.Id)
            .ToListAsync()).ToHashSet()
        : new HashSet<long>();

    foreach (var r in renglones)
    {
        if (r.ArticuloId <= 0) continue;
        if (noDescontarPorArt.Contains(r.ArticuloId)) continue; // no descontar stock

        // The line's own warehouse wins over the operator's default. Lines with neither are
        // skipped.
        long? depId = r.DepositoId ?? mov.DepositoId;
        if (depId == null) continue;

        var stock = await _localDb.Stock
            .FirstOrDefaultAsync(s =>
                s.ArticuloId == r.ArticuloId &&
                s.DepositoId == depId);

        // Stock is changed only where a row for that article and warehouse already exists. No row
        // is created.
        if (stock != null)
        {
            stock.Cantidad += (r.Cantidad * factor);
        }
    }

    await _localDb.SaveChangesAsync();
}

// --- Pendientes de retiro (si el comprobante lo indica) ---
// Crece con las salidas con cliente (F +1 / C|T -1) y se aplica al local al instante.
if (dto.EnviarArticulosARetirar && clienteId > 0
    && (cliente?.UtilizaArticulosARetirar ?? false))
{
    // Pending pickups go up on "F" vouchers and down on "C" or "T" ones. Other types leave them
    // alone.
    int signo = tipoMov.TipoComprobante == "F" ? 1
        : (tipoMov.TipoComprobante == "C" || tipoMov.TipoComprobante == "T") ? -1 : 0;
    if (signo != 0)
    {
        var empresaRet = _globalState?.EmpresaId ?? 0;
        // Quantities are summed per article as absolute values. Lines with a parking
        // (estacionamiento) Id are left out.
        var porArt = renglones.Where(r => r.ArticuloId > 0 && r.IdEstacionamiento == null)
            .GroupBy(r => r.ArticuloId)
            .Select(g => new { ArticuloId = g.Key, Cantidad = g.Sum(r => Math.Abs(r.Cantidad)) })
            .Where(x => x.Cantidad > 0).ToList();
        foreach (var x in porArt)
        {
            var pend = await _localDb.ArticulosRetirar.FirstOrDefaultAsync(ar =>
                ar.Empresa == empresaRet && ar.CliprovId == clienteId && ar.ArticuloId == x.ArticuloId);
            // A positive sign adds to the client's row or creates one.
            if (signo > 0)
            {
                if (pend != null) pend.Cantidad += x.Cantidad;
                else await _localDb.ArticulosRetirar.AddAsync(new LocalArticuloRetirar
                {
                    Empresa = empresaRet, CliprovId = clienteId, ArticuloId = x.ArticuloId,
                    Cantidad = x.Cantidad, LastSyncAt = DateTime.MinValue
                });
            }
            else if (pend != null)
            {
                // A negative sign lowers an existing row and deletes it once it reaches 0 or less.
                // With no row, nothing happens.
                pend.Cantidad -= x.Cantidad;
                if (pend.Cantidad <= 0) _localDb.ArticulosRetirar.Remove(pend);
            }
        }
        await _localDb.SaveChangesAsync();
    }
}

// --- Impuestos del movimiento, agrupados por impuesto ---
if (renglones.Any())
{
    // Here the sign follows Resta "N" (gives -1), separate from the negation done above for Resta
    // "S".
    decimal signoImp = tipoMov.Resta == "N" ? -1 : 1;
    var rIdsMov = renglones.Select(r => r.Id).ToList();
    var impRenglonesMov = await _localDb.RenglonesImpuestos
        .Where(ri => rIdsMov.Contains(ri.RenglonLocalId))
        .ToListAsync();

    // El descuento de la venta también reduce los impuestos de cada renglón.
    if (porcentajeDescuento > 0)
    {
        decimal factorImp = 1m - porcentajeDescuento / 100m;
        foreach (var ri in impRenglonesMov)
        {
            ri.Neto = ri.Neto.HasValue ? Math.Round(ri.Neto.Value * factorImp, 2) : null;
            ri.Importe = Math.Round(ri.Importe * factorImp, 2);
        }
        await _localDb.SaveChangesAsync();
    }

    // One row per tax Id. Line taxes without a tax Id are grouped together under a null key.
    foreach (var grupo in impRenglonesMov.GroupBy(ri => ri.ImpuestoId))
    {
        _localDb.MovimientosImpuestos.Add(new LocalMovimientoImpuesto
        {
            MovimientoLocalId = mov.Id,
            MovimientoServerId = null,
            ImpuestoId = grupo.Key,
            Neto = grupo.Sum(ri => ri.Neto ?? 0m) * signoImp,
            Importe = grupo.Sum(ri => ri.Importe) * signoImp,
            PendienteSync = true
        });
    }
    await _localDb.SaveChangesAsync();
}

// --- Pagos de la cuenta seleccionada ---
foreach (var p in _tempPagos)
{
    // ImporteOriginal falls back to the amount and Cotizacion to 1, so payments in the local
    // currency need neither.
    _localDb.PagosMovimientos.Add(new LocalPagoMovimiento
    {
        MovimientoLocalId = mov.Id,
        MovimientoServerId = null,
        MedioPagoId = p.IdTipoPago,
        Importe = p.Importe ?? 0m,
        ImporteOriginal = p.ImporteOriginal ?? p.Importe ?? 0m,
        Cotizacion = p.Cotizacion ?? 1m,
        TipoPagoNombre = p.Nombre,
        PendienteSync = true
    });
}
await _localDb.SaveChangesAsync();
// The temporary lists are cleared only after the payments are saved. An exception before this
// point leaves them loaded for a retry.
_tempPagos.Clear();
_tempTransferencias.Clear();

// --- Vencimientos en cuenta corriente ---
if (_tempVencimientos.Any())
{
    // Instalments take the same Resta "N" sign as the taxes. Both movement Id fields hold the
    // local Id until sync.
    decimal signoCtaCte = tipoMov.Resta == "N" ? -1 : 1;
    foreach (var venc in _tempVencimientos)
    {
        // Each pending due date becomes a current-account instalment that is not yet paid or
        // ready.
        _localDb.CtasCtes.Add(new LocalCtaCte
        {
            CliprovId = clienteId,
            MovimientoId = mov.Id,
            MovimientoLocalId = mov.Id,
            Fecha = DateTime.Now,
            FechaVencimiento = venc.FechaVencimiento,
            Cuota = venc.Cuota,
            Importe = (venc.Importe ?? 0m) * signoCtaCte,
            OperadorId = operadorId,
            IdPago = venc.IdPago,
            Estado = false,
            Ready = false,
            PendienteSync = true
        });
    }
    await _localDb.SaveChangesAsync();
    // Cleared only after the save succeeds.
    _tempVencimientos.Clear();
}

// --- Cupones de tarjeta pendientes: se vinculan al movimiento ---
var cupones = await _localDb.CuponesTarjetas
    .Where(c => c.PendienteSync && c.ServerId == null && c.MovimientoLocalId == null)
    .ToListAsync();
// Every pending card coupon not yet tied to a movement is tied to this one, whichever operator
// entered it.
if (cupones.Any())
{
    foreach (var cupon in cupones)
        cupon.MovimientoLocalId = mov.Id;
    await _localDb.SaveChangesAsync();
}

        // Success returns the local movement Id. The server Id comes only after sync.
        return new { Success = true, Data = new { Id = mov.Id, Advertencia = (string?)null }, Error = (string?)null };
    }
    catch (Exception)
    {
        // Any failure, including one after some saves, ends in null with no message.
        return null;
    }
}
}
