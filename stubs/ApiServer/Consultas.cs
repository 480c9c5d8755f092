// Part of the back-end stand-in (see Program.cs), not the real server: the dashboard, the cash
// session close, a customer's perceptions and salespeople, the voucher types the print buttons
// look up, the article offers, warehouse stock and re-pricing, and the VAT books, each computed
// from the rows the store holds (movimientos, renglon, pagos_movimientos, movimientos_impuestos,
// articulos, articulos_ofertas, stock, cli_prov, tareas, cotizaciones, datos-comercio, ...).
using System.Globalization;
using System.Text;
using System.Text.Json.Nodes;
using static ApiServer.Program;
using static ApiServer.Ventas;

namespace ApiServer;

internal static class Consultas
{
    public static void Map(WebApplication app, Store store)
    {
        MapDashboard(app, store);

        // The cash sessions newest first (the agrupadorCaja filter kept), so that a list's first
        // is its group's current session.
        app.MapGet("/api/cajas", (HttpContext ctx) =>
            List(store.List("cajas").OrderByDescending(c => Store.IdOf(c)).ToList(), ctx.Request.Query));

        // Cierre Z: the session takes its closing time (only an open one closes) and its group's
        // next session opens, so that a group is never left without an open register.
        app.MapPost("/api/cajas/{id:long}/cierre", (long id) =>
        {
            if (store.Get("cajas", id) is not { } caja) return NotFound();
            if (Store.Prop(caja, "fechaCierre") != null) return Results.Json(Fail("La caja ya está cerrada"), statusCode: 409);
            var ahora = DateTime.Now.ToString("s", CultureInfo.InvariantCulture);
            store.Update("cajas", id, new JsonObject { ["fechaCierre"] = ahora });
            var nueva = store.Add("cajas", new JsonObject
            {
                ["numero"] = Num(caja, "numero") + 1, ["agrupadorCaja"] = Store.Prop(caja, "agrupadorCaja")?.DeepClone(),
                ["agrupadorCajaNombre"] = Store.Prop(caja, "agrupadorCajaNombre")?.DeepClone(), ["fechaApertura"] = ahora, ["fechaCierre"] = null
            });
            return Ok(new JsonObject { ["cajaCerradaId"] = id, ["nuevaCajaId"] = Store.IdOf(nueva), ["nuevaCajaNumero"] = Num(nueva, "numero") });
        });

        MapCliprov(app, store);
        MapTiposMovimiento(app, store);
        MapArticulos(app, store);
        MapLibroIva(app, store);
    }

    /// <summary>The dashboard: sales are the movements of tipoMov V (as in the statistics), by the
    /// day and month of today.</summary>
    private static void MapDashboard(WebApplication app, Store store)
    {
        List<JsonObject> Movimientos() => store.List("movimientos").Where(m => Txt(m, "baja") != "true").ToList();

        // Pending orders are the sales still pending (estado P); customers those of tipoCliente 1 or 3.
        app.MapGet("/api/dashboard/stats", () => Results.Json(new JsonObject
        {
            ["pedidosPendientes"] = Movimientos().Count(m => Txt(m, "tipoMov") == "V" && Txt(m, "estado") == "P"),
            ["cantidadClientes"] = store.List("cli_prov").Count(c => Txt(c, "tipoCliente") is "1" or "3" && Txt(c, "baja") != "true")
        }));

        app.MapGet("/api/dashboard/resumen", () =>
        {
            var hoy = DateTime.Today;
            var mes = new DateTime(hoy.Year, hoy.Month, 1);
            var todos = Movimientos();
            var ventas = todos.Where(m => Txt(m, "tipoMov") == "V").ToList();
            var delMes = ventas.Where(m => Fecha(m) >= mes && Fecha(m) < mes.AddMonths(1)).ToList();
            var idsMes = delMes.Select(m => Num(m, "id")).ToHashSet();
            var stock = store.List("stock").GroupBy(s => Num(s, "idArticulo")).ToDictionary(g => g.Key, g => g.Sum(s => Num(s, "stock")));
            var articulos = store.List("articulos").Where(a => Txt(a, "baja") != "true").ToList();
            static JsonArray Serie<TKey>(IEnumerable<IGrouping<TKey, JsonObject>> grupos, string campo, Func<TKey, string> nombre, Func<JsonObject, decimal> valor) =>
                new(grupos.Select(g => (JsonNode?)new JsonObject { [campo] = nombre(g.Key), ["total"] = g.Sum(valor) }).ToArray());

            var renglones = store.List("renglon").Where(r => idsMes.Contains(Num(r, "idMovimiento")) && Txt(r, "baja") != "true")
                .GroupBy(r => Num(r, "idArticulo"))
                .Select(g => new JsonObject
                {
                    ["nombre"] = Txt(g.First(), "descripcion"),
                    ["cantidad"] = (int)g.Sum(r => Num(r, "cantidad")),
                    ["total"] = g.Sum(r => Math.Round(Num(r, "precio") * Num(r, "cantidad") * (1 - Num(r, "descuento") / 100), 2))
                })
                .OrderByDescending(r => Num(r, "total")).Take(5);
            var tiposPago = store.List("tipos_pagos");
            var pagos = store.List("pagos_movimientos").Where(p => idsMes.Contains(Num(p, "idMovimiento")) && Txt(p, "baja") != "true")
                .GroupBy(p => Txt(p, "tipoPagoNombre") ?? Txt(tiposPago.FirstOrDefault(t => Num(t, "id") == Num(p, "idTipoPago")), "nombre") ?? "");

            return Results.Json(new JsonObject
            {
                ["ventasHoy"] = ventas.Where(m => Fecha(m).Date == hoy).Sum(m => Num(m, "total")),
                ["ventasMesActual"] = delMes.Sum(m => Num(m, "total")),
                ["ventasMesAnterior"] = ventas.Where(m => Fecha(m) >= mes.AddMonths(-1) && Fecha(m) < mes).Sum(m => Num(m, "total")),
                ["movimientosHoy"] = todos.Count(m => Fecha(m).Date == hoy),
                // New customers: those whose first sale falls in this month.
                ["clientesNuevosMes"] = ventas.Where(m => Num(m, "idCliProv") != 0).GroupBy(m => Num(m, "idCliProv")).Count(g => g.Min(Fecha) >= mes),
                // Low stock: an article (not a variable parent) whose stock in all warehouses is at or below its stockMinimo (0 when it has none).
                ["articulosConStockBajo"] = articulos.Count(a => Txt(a, "variable") != "true" && stock.GetValueOrDefault(Num(a, "id")) <= Num(a, "stockMinimo")),
                ["totalArticulos"] = articulos.Count,
                ["ventasUltimos7Dias"] = Serie(ventas.Where(m => Fecha(m).Date > hoy.AddDays(-7) && Fecha(m).Date <= hoy).GroupBy(m => Fecha(m).Date).OrderBy(g => g.Key),
                    "dia", d => d.ToString("dd/MM", CultureInfo.InvariantCulture), m => Num(m, "total")),
                ["ventasUltimos6Meses"] = Serie(ventas.Where(m => Fecha(m) >= mes.AddMonths(-5) && Fecha(m) < mes.AddMonths(1)).GroupBy(m => new DateTime(Fecha(m).Year, Fecha(m).Month, 1)).OrderBy(g => g.Key),
                    "mes", d => d.ToString("MM/yyyy", CultureInfo.InvariantCulture), m => Num(m, "total")),
                ["topArticulosMes"] = new JsonArray(renglones.ToArray<JsonNode?>()),
                ["ventasPorTipoMov"] = Serie(delMes.GroupBy(m => Txt(m, "nombreComprobante") ?? ""), "nombre", n => n, m => Num(m, "total")),
                ["mediosPagoMes"] = Serie(pagos, "nombre", n => n, p => Num(p, "importe"))
            });
        });

        // The AFIP certificate of datos-comercio: the alert shows from 30 days before it expires.
        app.MapGet("/api/dashboard/certificado-status", () =>
        {
            var vence = Fecha(store.Single("datos-comercio"), "vencimientoCertificado");
            var dias = vence == DateTime.MinValue ? 0 : (vence.Date - DateTime.Today).Days;
            return Results.Json(new JsonObject
            {
                ["mostrarAlerta"] = vence != DateTime.MinValue && dias <= 30,
                ["fechaVencimiento"] = vence == DateTime.MinValue ? null : vence.ToString("s", CultureInfo.InvariantCulture),
                ["diasParaVencer"] = dias
            });
        });

        // The tasks not completed nor cancelled, with the names of their operators and priority.
        app.MapGet("/api/dashboard/tareas-pendientes", () =>
        {
            var operadores = store.List("operador");
            string? Nombre(List<JsonObject> filas, JsonObject t, string campo, string nombre) =>
                Txt(filas.FirstOrDefault(f => Num(f, "id") == Num(t, campo) && Num(t, campo) != 0), nombre);
            return Results.Json(new JsonArray(store.List("tareas")
                .Where(t => Txt(t, "estado") is not ("Completada" or "Cancelada"))
                .OrderBy(t => Fecha(t))
                .Select(t =>
                {
                    t["operadorNombre"] = Nombre(operadores, t, "idOperador", "nombre");
                    t["operadorParaNombre"] = Nombre(operadores, t, "idOperadorPara", "nombre");
                    t["prioridadNombre"] = Nombre(store.List("prioridades"), t, "prioridad", "prioridad");
                    return (JsonNode?)t;
                }).ToArray()));
        });

        // The outside quotes service cannot be had here: the rates are the stand-in's own records
        // (cotizaciones against the shop's currency; tipo C buying, V selling) put in the slots the
        // dashboard shows for Spanish: the dollar first, then Peso Chileno, Peso Uruguayo, Euro and
        // Real by their currency's name. Slots with no record stay empty.
        app.MapGet("/api/dashboard/cotizaciones-externas", () =>
        {
            var local = Num(store.Single("datos-comercio"), "idMoneda");
            var monedas = store.List("monedas");
            var dto = new JsonObject
            {
                ["dolarCompra"] = new JsonArray(new JsonNode?[4]), ["dolarVenta"] = new JsonArray(new JsonNode?[4]),
                ["otrasCompra"] = new JsonArray(new JsonNode?[6]), ["otrasVenta"] = new JsonArray(new JsonNode?[6])
            };
            string[] otras = ["peso chileno", "peso uruguayo", "", "", "euro", "real"];
            foreach (var c in store.List("cotizaciones").Where(c => Num(c, "idMonedaSecundaria") == local && Txt(c, "baja") != "true"))
            {
                var nombre = (Txt(monedas.FirstOrDefault(m => Num(m, "id") == Num(c, "idMoneda")), "nombre") ?? "").ToLowerInvariant();
                var lado = Txt(c, "tipo") == "C" ? "Compra" : "Venta";
                var (lista, slot) = nombre.StartsWith("dólar") || nombre.StartsWith("dolar") ? ("dolar" + lado, 0) : ("otras" + lado, Array.IndexOf(otras, nombre));
                if (slot >= 0 && nombre != "") dto[lista]![slot] = Num(c, "cotizacion").ToString("N2", CultureInfo.GetCultureInfo("es-AR"));
            }
            return Results.Json(dto);
        });
    }

    /// <summary>A customer's perceptions (cliprov_ret: a tax and whether it is charged, seCobra S/N,
    /// changed by the tax's id) and salespeople (cliprov_ven: present means assigned).</summary>
    private static void MapCliprov(WebApplication app, Store store)
    {
        IEnumerable<JsonObject> De(string coleccion, long id) => store.List(coleccion).Where(r => Num(r, "idCliprov") == id);

        app.MapGet("/api/cliprovs/{id:long}/retenciones", (long id) => Results.Json(new JsonArray(De("cliprov_ret", id).ToArray<JsonNode?>())));
        app.MapGet("/api/cliprovs/{id:long}/vendedores", (long id) => Results.Json(new JsonArray(De("cliprov_ven", id).ToArray<JsonNode?>())));

        app.MapPost("/api/cliprovs/{id:long}/retenciones", async (HttpContext ctx, long id) =>
        {
            var body = await ReadBody(ctx);
            if (store.Get("impuestos", (long)Num(body, "idImpuesto")) is not { } impuesto) return Results.Json(Fail("Impuesto inexistente"), statusCode: 400);
            return Ok(store.Add("cliprov_ret", new JsonObject
            {
                ["idCliprov"] = id, ["idImpuesto"] = Store.IdOf(impuesto),
                ["porcentaje"] = Store.Prop(impuesto, "porcentaje")?.DeepClone(), ["seCobra"] = Txt(body, "seCobra") ?? "S"
            }));
        });
        app.MapPut("/api/cliprovs/{id:long}/retenciones/{idImpuesto:long}", async (HttpContext ctx, long id, long idImpuesto) =>
        {
            var body = await ReadBody(ctx);
            var ret = De("cliprov_ret", id).FirstOrDefault(r => Num(r, "idImpuesto") == idImpuesto);
            return ret == null ? NotFound()
                : Ok(store.Update("cliprov_ret", Store.IdOf(ret), new JsonObject { ["seCobra"] = Txt(body, "seCobra") }));
        });

        app.MapPost("/api/cliprovs/{id:long}/vendedores", async (HttpContext ctx, long id) =>
        {
            var body = await ReadBody(ctx);
            if (store.Get("vendedores", (long)Num(body, "idVendedor")) is not { } vendedor) return Results.Json(Fail("Vendedor inexistente"), statusCode: 400);
            return Ok(store.Add("cliprov_ven", new JsonObject { ["idCliprov"] = id, ["idVendedor"] = Store.IdOf(vendedor) }));
        });
        app.MapDelete("/api/cliprovs/{id:long}/vendedores/{idVendedor:long}", (long id, long idVendedor) =>
            store.DeleteWhere("cliprov_ven", r => Num(r, "idCliprov") == id && Num(r, "idVendedor") == idVendedor) > 0
                ? Results.Json(new JsonObject { ["success"] = true })
                : NotFound());
    }

    /// <summary>A voucher's type for its print: the tipos_movimientos row and the report that
    /// reportes_punto_venta names for it (the operator's point of sale first). The stand-in keeps
    /// receipts, cash incomes and stock adjustments in their own collections, each of one type
    /// (tipoMov RC, IC, AJ); api/ventas/{id} looks in the two lists that ask for it (receipts,
    /// cash incomes) before the sales and purchases.</summary>
    private static void MapTiposMovimiento(WebApplication app, Store store)
    {
        IResult Tipo(HttpContext ctx, long id, params (string Coleccion, string? TipoMov)[] fuentes)
        {
            var tipo = fuentes.Select(f => (f.TipoMov, Fila: store.Get(f.Coleccion, id))).Where(f => f.Fila != null)
                .Select(f => f.TipoMov == null
                    ? store.Get("tipos_movimientos", (long)Num(f.Fila, "idTipoMov"))
                    : store.FindWhere("tipos_movimientos", t => Txt(t, "tipoMov") == f.TipoMov))
                .FirstOrDefault();
            if (tipo == null) return NotFound();
            var puesto = Txt(Claims(ctx), "puestoVentaId");
            var reporte = store.List("reportes_punto_venta")
                .Where(r => Num(r, "idTipoMovimiento") == Num(tipo, "id") && Txt(r, "baja") != "true")
                .OrderBy(r => Txt(r, "idPuesto") == puesto ? 0 : 1).FirstOrDefault();
            return Ok(new JsonObject
            {
                ["id"] = Store.IdOf(tipo), ["nombre"] = Txt(tipo, "nombre"),
                ["nombreReporte"] = Txt(reporte, "nombreReporte") ?? Txt(tipo, "nombreReporte"), ["tieneCAE"] = Txt(tipo, "tipoMov") == "V"
            });
        }

        app.MapGet("/api/ventas/{id:long}/tipo-movimiento", (HttpContext ctx, long id) =>
            Tipo(ctx, id, ("recibos", "RC"), ("caja-movimientos", "IC"), ("movimientos", null)));
        app.MapGet("/api/ajustesstock/{id:long}/tipo-movimiento", (HttpContext ctx, long id) => Tipo(ctx, id, ("ajustesstock", "AJ")));
    }

    private static void MapArticulos(WebApplication app, Store store)
    {
        // The quantity offer that applies: of the article's offers (for every list, or listed for
        // idLista in articulos_ofertas_listas) whose minimum the quantity reaches, the highest.
        app.MapGet("/api/articulos/{id:long}/oferta-aplicable", (long id, decimal cantidad, long? idLista) =>
        {
            var listas = store.List("articulos_ofertas_listas");
            var oferta = store.List("articulos_ofertas")
                .Where(o => Num(o, "idArticulo") == id && Txt(o, "baja") != "true" && Num(o, "cantidadMinima") <= cantidad
                    && (Txt(o, "todasListas") == "true" || listas.Any(l => Num(l, "idOferta") == Num(o, "id") && Num(l, "idListaPrecios") == idLista)))
                .MaxBy(o => Num(o, "cantidadMinima"));
            return Ok(oferta == null ? null : new JsonObject { ["descuento"] = Num(oferta, "descuento"), ["cantidadMinima"] = Num(oferta, "cantidadMinima") });
        });

        // The article list: ofertas=true keeps those on offer; with depositoId each article's
        // stock is its stock rows in that warehouse. Then filtered and paged as every list.
        app.MapGet("/api/articulos", (HttpContext ctx, long? depositoId, bool? ofertas) =>
        {
            var filas = store.List("articulos").Where(a => ofertas != true || Txt(a, "oferta") == "true").ToList();
            if (depositoId > 0)
            {
                var stock = store.List("stock").Where(s => Num(s, "idDeposito") == depositoId).ToList();
                foreach (var a in filas)
                    Store.Set(a, "stock", stock.Where(s => Num(s, "idArticulo") == Num(a, "id")).Sum(s => Num(s, "stock")));
            }
            return List(filas, ctx.Request.Query);
        });

        // Mark or unmark all (marca = marcar): the articles the list keeps for the same search and
        // filters, where a filter sent null or false is off, as the list's query leaves it out.
        // Answers how many.
        app.MapPut("/api/articulos/marcar-todos", async (HttpContext ctx) =>
        {
            var body = await ReadBody(ctx) ?? new JsonObject();
            var query = body.Where(p => p.Key is not ("marcar" or "ofertas") && Store.Text(p.Value) is { Length: > 0 } and not "false")
                .ToDictionary(p => p.Key, p => new Microsoft.Extensions.Primitives.StringValues(Store.Text(p.Value)));
            var articulos = Filter(store.List("articulos").Where(a => Txt(body, "ofertas") != "true" || Txt(a, "oferta") == "true").ToList(), new QueryCollection(query));
            foreach (var a in articulos)
                store.Update("articulos", Store.IdOf(a), new JsonObject { ["marca"] = Txt(body, "marcar") == "true" });
            return Ok(articulos.Count);
        });

        // Re-pricing by the exchange rate: an article whose supplier cost (masters_proveedores, the
        // latest) is in another currency takes that cost at today's rate as its own, and its price
        // and offer price move with it (same markup). Counts the articles looked at and the
        // prices changed.
        app.MapPost("/api/articulos/recalcular-precios-masivo", () =>
        {
            int procesados = 0, actualizados = 0;
            var masters = store.List("masters_proveedores");
            foreach (var a in store.List("articulos").Where(a => Txt(a, "baja") != "true"))
            {
                var master = masters.Where(m => Num(m, "idArticulo") == Num(a, "id") && Num(m, "idMoneda") != Num(a, "idMoneda")).MaxBy(m => Fecha(m));
                if (master == null) continue;
                procesados++;
                var costo = Ventas.Convertir(store, Num(master, "costo"), (long)Num(master, "idMoneda"), (long)Num(a, "idMoneda"));
                var anterior = Num(a, "costo");
                if (costo == null || Math.Round(costo.Value, 2) == anterior) continue;
                var cambios = new JsonObject { ["costo"] = Math.Round(costo.Value, 2) };
                foreach (var campo in new[] { "precio", "precioOferta" }.Where(c => anterior != 0 && Num(a, c) != 0))
                {
                    cambios[campo] = Math.Round(Num(a, campo) * costo.Value / anterior, 2);
                    actualizados++;
                }
                store.Update("articulos", Store.IdOf(a), cambios);
            }
            return Ok(new JsonObject { ["articulosProcesados"] = procesados, ["preciosActualizados"] = actualizados });
        });
    }

    /// <summary>AFIP's "Libro IVA Digital" files of a date range, fixed-width lines ended by CRLF:
    /// the vouchers (sales 266 characters, purchases 325) and their VAT rates (62, 84), from the
    /// sales (tipoMov V) or purchases (C) movements whose type has an AFIP voucher code, and their
    /// movimientos_impuestos rows (taxes of tipo I are the VAT rates, P perceptions: provincial
    /// ones are IIBB, the rest national, N the untaxed concepts). Amounts in cents, 15 digits.</summary>
    private static void MapLibroIva(WebApplication app, Store store)
    {
        static string N(decimal valor, int largo) => ((long)valor).ToString(CultureInfo.InvariantCulture).PadLeft(largo, '0');
        static string Imp(decimal valor) => N(Math.Round(valor * 100), 15);
        static string A(string? texto, int largo) => (texto ?? "").PadRight(largo)[..largo];

        app.MapGet("/api/{libro:regex(^(ventas|compras)$)}/libro-iva-digital", (string libro, DateTime fechaDesde, DateTime fechaHasta) =>
        {
            var compras = libro == "compras";
            var tipos = store.List("tipos_movimientos").ToDictionary(t => Num(t, "id"));
            var impuestos = store.List("impuestos").ToDictionary(i => Num(i, "id"));
            var filasImp = store.List("movimientos_impuestos").Where(r => Txt(r, "baja") != "true").ToLookup(r => Num(r, "idMovimiento"));
            var movs = store.List("movimientos")
                .Where(m => Txt(m, "baja") != "true" && Txt(m, "tipoMov") == (compras ? "C" : "V")
                    && Fecha(m).Date >= fechaDesde.Date && Fecha(m).Date <= fechaHasta.Date && Num(tipos.GetValueOrDefault(Num(m, "idTipoMov")), "tipoComprobanteAfip") > 0)
                .OrderBy(m => Fecha(m)).ThenBy(m => Num(m, "numero")).ToList();
            var cbte = new StringBuilder();
            var alicuotas = new StringBuilder();
            var cantidadAlicuotas = 0;
            foreach (var m in movs)
            {
                var tipo = N(Num(tipos[Num(m, "idTipoMov")], "tipoComprobanteAfip"), 3) + N(Num(m, "pv"), 5) + N(Num(m, "numero"), 20);
                var cliprov = store.Get("cli_prov", (long)Num(m, "idCliProv"));
                var documento = store.Get("tipos_documentos", (long)Num(cliprov, "idTipoDoc"));
                var doc = documento == null ? "99" + N(0, 20) : N(Num(documento, "tipoAfip"), 2) + N(Num(cliprov, "nroDocumento"), 20);
                var filas = filasImp[Num(m, "id")].Select(r => (Fila: r, Imp: impuestos.GetValueOrDefault(Num(r, "idImpuesto")))).ToList();
                var iva = filas.Where(f => Txt(f.Imp, "tipo") == "I").ToList();
                decimal Suma(string tipoImp, Func<JsonObject?, bool> cual, string campo = "importe") =>
                    filas.Where(f => Txt(f.Imp, "tipo") == tipoImp && cual(f.Imp)).Sum(f => Num(f.Fila, campo));
                var noGravado = Suma("N", _ => true, "neto");
                var nacionales = Suma("P", i => Num(i, "idProvincia") == 0);
                var iibb = Suma("P", i => Num(i, "idProvincia") != 0);
                var operacion = iva.Count > 0 ? "0" : Num(m, "exento") != 0 ? "E" : "N";
                var cero = Imp(0);
                cbte.Append(Fecha(m).ToString("yyyyMMdd", CultureInfo.InvariantCulture)).Append(tipo);
                cbte.Append(compras
                    ? new string(' ', 16) + doc + A(Txt(m, "nombre"), 30) + Imp(Num(m, "total")) + Imp(noGravado) + Imp(Num(m, "exento")) + Imp(nacionales) + cero + Imp(iibb)
                        + cero + cero + "PES" + "0001000000" + Math.Min(iva.Count, 9) + operacion + Imp(iva.Sum(f => Num(f.Fila, "importe"))) + cero + N(0, 11) + A(null, 30) + cero
                    : N(Num(m, "numero"), 20) + doc + A(Txt(m, "nombre"), 30) + Imp(Num(m, "total")) + Imp(noGravado) + cero + Imp(Num(m, "exento")) + Imp(nacionales) + Imp(iibb)
                        + cero + cero + "PES" + "0001000000" + Math.Min(iva.Count, 9) + operacion + cero + "00000000");
                cbte.Append("\r\n");
                foreach (var (fila, imp) in iva)
                {
                    alicuotas.Append(tipo).Append(compras ? doc : "").Append(Imp(Num(fila, "neto"))).Append(N(Num(imp, "codAfip"), 4)).Append(Imp(Num(fila, "importe"))).Append("\r\n");
                    cantidadAlicuotas++;
                }
            }
            return Ok(new JsonObject
            {
                ["contenidoCbte"] = cbte.ToString(), ["contenidoAlicuotas"] = alicuotas.ToString(),
                ["cantidadComprobantes"] = movs.Count, ["cantidadAlicuotas"] = cantidadAlicuotas
            });
        });
    }

    private static string? Txt(JsonObject? row, string campo) => Store.Text(Store.Prop(row, campo));
}
