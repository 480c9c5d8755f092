// Part of the back-end stand-in (see Program.cs), not the real server: the sales routes whose
// answers the generic collection routes cannot shape, computed from the rows the store holds
// (cajas, movimientos, renglon, pagos_movimientos, movimientos_impuestos, impuestos, operador,
// articulos, listas_precios, precios, cotizaciones, cliprov_ret, renglones_pendientes).
using System.Globalization;
using System.Text.Json.Nodes;
using static ApiServer.Program;

namespace ApiServer;

/// <summary>
/// Registers routes that read and write JSON rows in the shared Store; numeric fields are read
/// through Num, which yields 0 for a missing or unparsable value. Pending invoice lines live in
/// renglones_pendientes, tagged with the operator id from the request's claims and an optional
/// idMesa; Pendientes selects them, Vista shapes each for the grid and Totales sums net and VAT.
/// guardar recomputes the next number per movement type and point of sale and refuses unless it
/// equals the numeroComprobanteEsperado that preparar gave. It then writes the movement, its
/// renglon rows and per-rate tax rows, and drops the pending lines.
/// </summary>
public static class Ventas
{
    public static void Map(WebApplication app, Store store)
    {
        // Summary of a cash session: the given cajaId, else the last one still open.
        app.MapGet("/api/caja-movimientos/resumen", (long? cajaId) =>
        {
            var caja = cajaId != null
                ? store.Get("cajas", cajaId.Value)
                : store.List("cajas").LastOrDefault(c => Store.Prop(c, "fechaCierre") == null);
            if (caja == null)
                return Results.Json(Fail("No hay una caja abierta"));

            var id = Store.IdOf(caja);
            var movs = store.List("movimientos")
                .Where(m => Num(m, "caja") == id && Store.Text(Store.Prop(m, "baja")) != "true").ToList();
            var ids = movs.Select(Store.IdOf).ToHashSet();
            var tiposPago = store.List("tipos_pagos");
            var pagos = store.List("pagos_movimientos")
                .Where(p => ids.Contains((long?)Num(p, "idMovimiento")) && Store.Text(Store.Prop(p, "baja")) != "true").ToList();
            foreach (var p in pagos.Where(p => Store.Prop(p, "tipoPagoNombre") == null))
                p["tipoPagoNombre"] = Store.Text(Store.Prop(tiposPago.FirstOrDefault(t => Store.IdOf(t) == Num(p, "idTipoPago")), "nombre"));

            var filas = new JsonArray();
            foreach (var m in movs)
            {
                var fila = Store.Clone(m);
                var porTipo = new JsonObject();
                foreach (var g in pagos.Where(p => Num(p, "idMovimiento") == Store.IdOf(m)).GroupBy(p => Store.Text(Store.Prop(p, "tipoPagoNombre")) ?? ""))
                    porTipo[g.Key] = g.Sum(p => Num(p, "importe"));
                fila["pagosPorTipo"] = porTipo;
                filas.Add(fila);
            }
            var resumenPago = new JsonArray(pagos.GroupBy(p => Store.Text(Store.Prop(p, "tipoPagoNombre")) ?? "")
                .Select(g => (JsonNode?)new JsonObject { ["nombre"] = g.Key, ["importe"] = g.Sum(p => Num(p, "importe")), ["original"] = g.Sum(p => Num(p, "importeOriginal")) }).ToArray());
            var resumenMov = new JsonArray(movs.GroupBy(m => Store.Text(Store.Prop(m, "nombreComprobante")) ?? "")
                .Select(g => (JsonNode?)new JsonObject { ["nombre"] = g.Key, ["importe"] = g.Sum(m => Num(m, "total")) }).ToArray());

            return Results.Json(new JsonObject
            {
                ["success"] = true,
                ["data"] = new JsonObject { ["caja"] = caja, ["movimientos"] = filas, ["resumenTipoPago"] = resumenPago, ["resumenTipoMovimiento"] = resumenMov }
            });
        });

        // The signed-in operator's invoicing choices (cliente, deposito, moneda, lista-precios,
        // vendedor, puesto): the body's fields are written onto its operador row; the post goes
        // to idPv and answers with the post.
        app.MapPut("/api/ventas/facturacion/operador/{campo}", async (HttpContext ctx, string campo) =>
        {
            var operadorId = Operador(ctx);
            if (await ReadBody(ctx) is not { } body || store.Get("operador", operadorId) == null)
                return Results.Json(Fail("Operador o datos inválidos"), statusCode: 400);
            if (campo.Equals("puesto", StringComparison.OrdinalIgnoreCase))
            {
                var idPv = Store.Prop(body, "puestoId") ?? Store.Prop(body, "idPuesto");
                store.Update("operador", operadorId, new JsonObject { ["idPv"] = idPv?.DeepClone() });
                var puesto = long.TryParse(Store.Text(idPv), out var p) ? store.Get("puestos", p) : null;
                if (puesto != null) puesto["agrupadorCaja"] = Store.Prop(puesto, "agrupadoCaja")?.DeepClone();
                return Results.Json(new JsonObject { ["success"] = puesto != null, ["data"] = puesto });
            }
            return Results.Json(new JsonObject { ["success"] = true, ["data"] = store.Update("operador", operadorId, body) });
        });

        // The lines that move an article (in a deposit when idDeposito is given), with their
        // movement's date, party and number; nostock picks the lines with that noStock value.
        app.MapGet("/api/articulos/{id:long}/renglones", (long id, long? idDeposito, int? nostock) =>
        {
            var movs = store.List("movimientos");
            var depositos = store.List("depositos");
            var filas = store.List("renglon")
                .Where(r => Num(r, "idArticulo") == id && Store.Text(Store.Prop(r, "baja")) != "true"
                    && (idDeposito is null or 0 || Num(r, "idDeposito") == idDeposito)
                    && (nostock == null || Num(r, "noStock") == nostock))
                .Select(r =>
                {
                    var fila = Store.Clone(r);
                    var mov = movs.FirstOrDefault(m => Store.IdOf(m) == Num(r, "idMovimiento"));
                    foreach (var (campo, desde) in new[] { ("fecha", "fecha"), ("tipo", "tipo"), ("letra", "letra"), ("pv", "pv"), ("numero", "numero"), ("cliprovNombre", "nombre"), ("observacion", "observacion") })
                        fila[campo] = Store.Prop(mov, desde)?.DeepClone();
                    fila["deposito"] = Store.Text(Store.Prop(depositos.FirstOrDefault(d => Store.IdOf(d) == Num(r, "idDeposito")), "nombre"));
                    fila["importe"] = Num(r, "precio") * Num(r, "cantidad");
                    return (JsonNode?)fila;
                });
            return Results.Json(new JsonArray(filas.ToArray()));
        });

        // The invoice being built: the signed-in operator's lines wait in renglones_pendientes
        // (with their table, if any) until the invoice is saved.
        // (The purchase line dialog reads an article and its stock the same way.)
        foreach (var ruta in new[] { "/api/ventas/facturacion/articulo/{id:long}", "/api/compras/articulo/{id:long}" })
            app.MapGet(ruta, (long id) => Data(store.Get("articulos", id)));
        app.MapGet("/api/ventas/facturacion/impuesto/{id:long}", (long id) => Data(store.Get("impuestos", id)));
        app.MapGet("/api/ventas/facturacion/page-data", (HttpContext ctx) =>
            Data(new JsonObject { ["operador"] = store.Get("operador", Operador(ctx)) }));

        // An article's price in a list and currency (see Precio).
        app.MapGet("/api/ventas/facturacion/precio-cotizado", (long idLista, long idArticulo, long idMoneda) =>
            Precio(store, idLista, idArticulo, idMoneda) is { } precio ? Data(new JsonObject { ["precioCotizado"] = precio }) : Data(null));
        app.MapGet("/api/articulos/{id:long}/precio", (long id, long idLista, long idMoneda) =>
            Precio(store, idLista, id, idMoneda) is { } precio
                ? Data(new JsonObject { ["precioOriginal"] = Num(store.Get("articulos", id), "precio"), ["precioConvertido"] = precio })
                : Data(null));

        app.MapGet("/api/ventas/facturacion/articulo-completo/{id:long}", (long id) => Data(store.Get("articulos", id)));
        foreach (var ruta in new[] { "/api/ventas/facturacion/stock", "/api/compras/stock" })
            app.MapGet(ruta, (long idDeposito, long idArticulo) =>
                Data(new JsonObject { ["existencia"] = store.List("stock").Where(r => Num(r, "idArticulo") == idArticulo && Num(r, "idDeposito") == idDeposito).Sum(r => Num(r, "stock")) }));
        app.MapGet("/api/ventas/facturacion/articulo-imagenes/{id:long}", (long id) =>
            Results.Json(new JsonArray(store.List("articulos_imagenes").Where(r => Num(r, "idArticulo") == id).ToArray<JsonNode?>())));

        // A variable article's variations are the articles whose idArticuloPadre is it; each
        // carries one detail per attribute in articulos_atributos. (The stock adjustment's variation
        // dialog reads them the same way.)
        foreach (var ruta in new[] { "/api/ventas/facturacion/articulo-atributos/{id:long}", "/api/ajustesstock/articulo/{id:long}/atributos" })
            app.MapGet(ruta, (long id) =>
                Results.Json(new JsonArray(AtributosDeVariaciones(store, id).Select(r => (long)Num(r, "idAtributo")).Distinct()
                    .Select(a => (JsonNode?)new JsonObject { ["idAtributo"] = a, ["nombre"] = Store.Text(Store.Prop(store.Get("atributos", a), "nombre")) }).ToArray())));
        foreach (var ruta in new[] { "/api/ventas/facturacion/articulo-detalle-atributos/{id:long}", "/api/ajustesstock/articulo/{id:long}/atributos-detalles" })
            app.MapGet(ruta, (long id) =>
                Results.Json(new JsonArray(AtributosDeVariaciones(store, id).Select(r => (long)Num(r, "idDetalleAtributo")).Distinct()
                    .Select(d => store.Get("atributos_detalles", d))
                    .Select(d => (JsonNode?)new JsonObject { ["idAtributo"] = Num(d, "idAtributo"), ["idDetalleAtributo"] = Store.IdOf(d!), ["nombreDetalle"] = Store.Text(Store.Prop(d, "nombre")) }).ToArray())));
        app.MapPost("/api/ventas/facturacion/buscar-variacion", async (HttpContext ctx) =>
        {
            var body = await ReadBody(ctx);
            var pedidos = (Store.Prop(body, "atributos") as JsonArray ?? new JsonArray()).OfType<JsonObject>()
                .Select(a => ((long)Num(a, "idAtributo"), (long)Num(a, "idDetalleAtributo"))).ToHashSet();
            var id = Variacion(store, (long)Num(body, "idArticuloPadre"), pedidos);
            var variacion = id == null ? null : store.Get("articulos", id.Value);
            return Data(variacion == null ? null : new JsonObject { ["idArticulo"] = id, ["nombre"] = Store.Text(Store.Prop(variacion, "nombre")), ["imagen"] = Store.Prop(variacion, "imagen")?.DeepClone() });
        });

        app.MapPost("/api/ventas/facturacion/renglones", async (HttpContext ctx) =>
        {
            if (await ReadBody(ctx) is not { } body || Num(body, "cantidad") <= 0)
                return Results.Json(Fail("Renglón inválido"), statusCode: 400);
            body["idOperador"] = Operador(ctx);
            var renglon = store.Add("renglones_pendientes", body);
            var idMesa = IdMesa(body);
            return Data(new JsonObject { ["renglon"] = Vista(store, renglon), ["totales"] = Totales(store, Pendientes(store, ctx, idMesa)) });
        });

        app.MapGet("/api/ventas/facturacion/renglones", (HttpContext ctx, long? idMesa) => Results.Json(new JsonObject
        {
            ["success"] = true,
            ["data"] = new JsonArray(Pendientes(store, ctx, idMesa).Select(r => (JsonNode?)Vista(store, r)).ToArray())
        }));
        app.MapGet("/api/ventas/facturacion/totales", (HttpContext ctx, long? idMesa) => Data(Totales(store, Pendientes(store, ctx, idMesa))));

        // A pending line's quantity, price, net and discount; its marked flag; its removal.
        app.MapPut("/api/ventas/facturacion/renglones/{id:long}", async (HttpContext ctx, long id) =>
        {
            if (await ReadBody(ctx) is not { } body || Store.Prop(body, "cantidad") != null && Num(body, "cantidad") <= 0)
                return Results.Json(Fail("Renglón inválido"), statusCode: 400);
            var cambios = new JsonObject();
            foreach (var campo in new[] { "cantidad", "precio", "neto", "descuento", "descripcion" })
                if (Store.Prop(body, campo) is { } valor) cambios[campo] = valor.DeepClone();
            if (store.FindWhere("renglones_pendientes", r => Store.IdOf(r) == id && Num(r, "idOperador") == Operador(ctx)) == null
                || store.Update("renglones_pendientes", id, cambios) is not { } renglon)
                return NotFound();
            var idMesa = IdMesa(renglon);
            return Data(new JsonObject { ["renglon"] = Vista(store, renglon), ["totales"] = Totales(store, Pendientes(store, ctx, idMesa)) });
        });
        app.MapPatch("/api/ventas/facturacion/renglones/{id:long}/marcar", async (HttpContext ctx, long id) =>
        {
            var body = await ReadBody(ctx);
            return Data(store.Update("renglones_pendientes", id, new JsonObject { ["marcado"] = Store.Text(Store.Prop(body, "marcado")) == "true" }));
        });
        app.MapDelete("/api/ventas/facturacion/renglones/{id:long}", (HttpContext ctx, long id) =>
            store.DeleteWhere("renglones_pendientes", r => Store.IdOf(r) == id && Num(r, "idOperador") == Operador(ctx)) > 0
                ? Results.Json(new JsonObject { ["success"] = true })
                : NotFound());

        // An article by its code (the code reader and scale labels); its master price and stock.
        app.MapGet("/api/ventas/facturacion/articulo/codigo/{codigo}", (string codigo) =>
            Data(store.FindWhere("articulos", a => Store.Text(Store.Prop(a, "codigo")) == codigo && Store.Text(Store.Prop(a, "baja")) != "true")));
        app.MapGet("/api/catalogo/articulos/{id:long}/precio-master", (long id) =>
            Data(store.Get("articulos", id) is { } a ? new JsonObject { ["precio"] = Num(a, "precio") } : null));
        app.MapGet("/api/ventas/facturacion/master-precio", (long idLista, long idArticulo) =>
            Precio(store, idLista, idArticulo, (long)Num(store.Get("articulos", idArticulo), "idMoneda")) is { } precio ? Data(new JsonObject { ["precio"] = precio }) : Data(null));
        app.MapGet("/api/catalogo/articulos/{id:long}/stock", (long id) =>
            Data(new JsonObject { ["stock"] = store.List("stock").Where(r => Num(r, "idArticulo") == id).Sum(r => Num(r, "stock")) }));

        // Saving the invoice: preparar tells the number the voucher will take, guardar checks it
        // is still that one and turns the pending lines into a movement with its lines.
        app.MapPost("/api/ventas/facturacion/preparar", async (HttpContext ctx) =>
        {
            var body = await ReadBody(ctx);
            var tipo = store.Get("tipos_movimientos", (long)Num(body, "tipoMovimientoId"));
            if (tipo == null) return Data(null);
            var pv = Pv(store, ctx, body);
            return Data(new JsonObject
            {
                ["numeroComprobante"] = ProximoNumero(store, tipo, pv),
                ["tipoMovimientoNombre"] = Store.Text(Store.Prop(tipo, "nombre")),
                ["pv"] = pv,
                ["tipo"] = Store.Text(Store.Prop(tipo, "tipoComprobante")),
                ["letra"] = Store.Text(Store.Prop(tipo, "letraComprobante")),
                ["esFiscal"] = false
            });
        });
        app.MapPost("/api/ventas/facturacion/guardar", async (HttpContext ctx) =>
        {
            var body = await ReadBody(ctx);
            var tipo = store.Get("tipos_movimientos", (long)Num(body, "tipoMovimientoId"));
            if (tipo == null) return Results.Json(Fail("Tipo de movimiento no encontrado"));
            var idMesa = IdMesa(body);
            var lineas = Pendientes(store, ctx, idMesa).ToList();
            if (lineas.Count == 0) return Results.Json(Fail("El comprobante no tiene ítems cargados"));
            var pv = Pv(store, ctx, body);
            var numero = ProximoNumero(store, tipo, pv);
            if (numero != (long)Num(body, "numeroComprobanteEsperado"))
                return Results.Json(Fail($"El número del comprobante cambió: ahora es {numero}"));

            var totales = Totales(store, lineas);
            var descuento = Math.Round(Num(totales, "total") * Num(body, "porcentajeDescuento") / 100, 2);
            var operador = store.Get("operador", Operador(ctx));
            var cliente = store.Get("cli_prov", (long)Num(operador, "idCliente"));
            var caja = store.List("cajas").LastOrDefault(c => Store.Prop(c, "fechaCierre") == null);
            var mov = store.Add("movimientos", new JsonObject
            {
                ["fecha"] = DateTime.Now.ToString("s", CultureInfo.InvariantCulture),
                ["idTipoMov"] = Store.IdOf(tipo), ["tipoMov"] = Store.Text(Store.Prop(tipo, "tipoMov")),
                ["tipo"] = Store.Text(Store.Prop(tipo, "tipoComprobante")), ["letra"] = Store.Text(Store.Prop(tipo, "letraComprobante")),
                ["pv"] = pv, ["numero"] = numero, ["nombreComprobante"] = Store.Text(Store.Prop(tipo, "nombre")),
                ["idCliProv"] = cliente == null ? null : Store.IdOf(cliente), ["nombre"] = Store.Text(Store.Prop(cliente, "nombre")),
                ["total"] = Num(totales, "total") - descuento, ["neto"] = Num(totales, "neto"), ["impuestos"] = Num(totales, "totalImpuestos"),
                ["descuento"] = descuento, ["exento"] = 0, ["estado"] = "C", ["caja"] = caja == null ? null : Store.IdOf(caja),
                ["observacion"] = Store.Text(Store.Prop(body, "observacion")), ["idMovimientoAsociado"] = Store.Prop(body, "idMovimientoAsociado")?.DeepClone(),
                ["idMesa"] = idMesa, ["idVendedor"] = Store.Prop(body, "idVendedor")?.DeepClone(),
                ["opeNombre"] = Store.Text(Store.Prop(operador, "nombre")), ["baja"] = false
            }, Movimientos.NextId(store));
            foreach (var linea in lineas)
            {
                var renglon = Store.Clone(linea);
                foreach (var campo in new[] { "id", "idOperador", "idMesa", "marcado" }) renglon.Remove(campo);
                renglon["idMovimiento"] = Store.IdOf(mov);
                renglon["baja"] = false;
                store.Add("renglon", renglon);
            }
            // The VAT of its lines by rate, as the invoice's movimientos_impuestos rows.
            foreach (var g in lineas.GroupBy(r => (long)Num(r, "idIva")).Where(g => g.Key != 0))
            {
                var neto = g.Sum(NetoDe);
                store.Add("movimientos_impuestos", new JsonObject
                {
                    ["idMovimiento"] = Store.IdOf(mov), ["idImpuesto"] = g.Key, ["neto"] = Math.Round(neto, 2),
                    ["importe"] = Math.Round(neto * Num(store.Get("impuestos", g.Key), "porcentaje") / 100, 2), ["baja"] = false
                });
            }
            var ids = lineas.Select(Store.IdOf).ToHashSet();
            store.DeleteWhere("renglones_pendientes", r => ids.Contains(Store.IdOf(r)));
            return Data(new JsonObject { ["id"] = Store.IdOf(mov), ["nombreReporte"] = Store.Text(Store.Prop(tipo, "nombreReporte")) });
        });

        // Holding the invoice: the operator's pending lines without a table go to espera under a name.
        app.MapPost("/api/ventas/facturacion/espera", async (HttpContext ctx) =>
        {
            if (await ReadBody(ctx) is not { } body)
                return Results.Json(Fail("Datos inválidos"), statusCode: 400);
            var lineas = Pendientes(store, ctx, null).ToList();
            body["idOperador"] = Operador(ctx);
            body["fecha"] = DateTime.Now.ToString("s", CultureInfo.InvariantCulture);
            body["estado"] = "Abierta";
            body["renglones"] = new JsonArray(lineas.Select(r => (JsonNode?)r).ToArray());
            var espera = store.Add("espera", body);
            var ids = lineas.Select(Store.IdOf).ToHashSet();
            store.DeleteWhere("renglones_pendientes", r => ids.Contains(Store.IdOf(r)));
            return Data(espera);
        });

        // The taxes of the invoice being built: the IVA of its lines by rate, and the perceptions
        // its customer bears (cliprov_ret charged "S"), each only from its taxable minimum on.
        app.MapGet("/api/ventas/facturacion/impuestos", (HttpContext ctx, long? idMesa) =>
        {
            var lineas = Pendientes(store, ctx, idMesa).ToList();
            var filas = new JsonArray();
            foreach (var g in lineas.GroupBy(r => (long)Num(r, "idIva")).Where(g => g.Key != 0))
            {
                var imp = store.Get("impuestos", g.Key);
                var base_ = g.Sum(NetoDe);
                filas.Add(Impuesto(imp, base_, base_ * Num(imp, "porcentaje") / 100));
            }
            var neto = lineas.Sum(NetoDe);
            var cliente = Num(store.Get("operador", Operador(ctx)), "idCliente");
            foreach (var ret in store.List("cliprov_ret").Where(r => Num(r, "idCliprov") == cliente && cliente != 0 && Store.Text(Store.Prop(r, "seCobra")) == "S"))
            {
                var imp = store.Get("impuestos", (long)Num(ret, "idImpuesto"));
                filas.Add(Impuesto(imp, neto, neto >= Num(imp, "minimoImponible") ? neto * Num(ret, "porcentaje") / 100 : 0));
            }
            return Results.Json(filas);
        });

        // A salesperson's commission on an article, kept in articulos_vendedores.
        app.MapPost("/api/articulos/{id:long}/vendedores", async (HttpContext ctx, long id) =>
        {
            var body = await ReadBody(ctx);
            var vendedor = store.Get("vendedores", (long)Num(body, "idVendedor"));
            if (store.Get("articulos", id) == null || vendedor == null) return Data(null);
            return Data(store.Add("articulos_vendedores", new JsonObject
            {
                ["idArticulo"] = id,
                ["idVendedor"] = Store.IdOf(vendedor),
                ["vendedorNombre"] = Store.Text(Store.Prop(vendedor, "nombre")),
                ["porcComision"] = Store.Prop(body, "porcComision")?.DeepClone()
            }));
        });

        // A reservation customer is read bare (the quick-customer dialog reads it so).
        app.MapGet("/api/reservas/clientes/{id:long}", (long id) =>
            store.Get("reservas/clientes", id) is { } cliente ? Results.Json(cliente) : NotFound());

        // Taxes of an invoice: its movimientos_impuestos rows with the tax's name and minimum.
        app.MapGet("/api/movimientos/impuestos-factura", (long? idMovimiento) =>
        {
            var impuestos = store.List("impuestos");
            var filas = store.List("movimientos_impuestos")
                .Where(r => idMovimiento != null && Num(r, "idMovimiento") == idMovimiento && Store.Text(Store.Prop(r, "baja")) != "true")
                .Select(r =>
                {
                    var imp = impuestos.FirstOrDefault(i => Store.IdOf(i) == Num(r, "idImpuesto"));
                    return (JsonNode?)new JsonObject
                    {
                        ["nombre"] = Store.Text(Store.Prop(imp, "nombre")),
                        ["neto"] = Num(r, "neto"),
                        ["totalImpuesto"] = Num(r, "importe"),
                        ["minimoImponible"] = Num(imp, "minimoImponible")
                    };
                });
            return Results.Json(new JsonArray(filas.ToArray()));
        });
    }

    /// <summary>An article's price in a list and currency: its fixed price in the list (a `precios`
    /// row not marked relativo), else its price moved by the list's percentage, converted with the
    /// rate between the article's currency and the one asked for.</summary>
    internal static decimal? Precio(Store store, long idLista, long idArticulo, long idMoneda)
    {
        var articulo = store.Get("articulos", idArticulo);
        var lista = store.Get("listas_precios", idLista);
        if (articulo == null || lista == null) return null;
        var fijo = store.FindWhere("precios", p => Num(p, "idArticulo") == idArticulo && Num(p, "idListaPrecios") == idLista && Store.Text(Store.Prop(p, "relativo")) != "true");
        var precio = Convertir(store, fijo != null ? Num(fijo, "precio") : Num(articulo, "precio") * (1 + Num(lista, "porcentaje") / 100), (long)Num(articulo, "idMoneda"), idMoneda);
        return precio == null ? null : Math.Round(precio.Value, 2);
    }

    /// <summary>An amount in one currency in another, with the first rate between the two (a rate
    /// of type D divides); null when there is none.</summary>
    internal static decimal? Convertir(Store store, decimal importe, long desde, long hacia)
    {
        if (desde == hacia) return importe;
        var cot = store.List("cotizaciones").FirstOrDefault(c => Num(c, "idMoneda") == desde && Num(c, "idMonedaSecundaria") == hacia);
        var inversa = store.List("cotizaciones").FirstOrDefault(c => Num(c, "idMoneda") == hacia && Num(c, "idMonedaSecundaria") == desde);
        if (cot != null) return Store.Text(Store.Prop(cot, "tipo")) == "D" ? importe / Num(cot, "cotizacion") : importe * Num(cot, "cotizacion");
        if (inversa != null && Num(inversa, "cotizacion") != 0) return Store.Text(Store.Prop(inversa, "tipo")) == "D" ? importe * Num(inversa, "cotizacion") : importe / Num(inversa, "cotizacion");
        return null;
    }

    /// <summary>The variation of a variable article whose (attribute, detail) pairs are exactly those asked for.</summary>
    internal static long? Variacion(Store store, long idPadre, HashSet<(long, long)> pedidos) =>
        AtributosDeVariaciones(store, idPadre).GroupBy(r => (long)Num(r, "idArticulo"))
            .FirstOrDefault(g => g.Select(r => ((long)Num(r, "idAtributo"), (long)Num(r, "idDetalleAtributo"))).ToHashSet().SetEquals(pedidos))?.Key;

    private static IEnumerable<JsonObject> AtributosDeVariaciones(Store store, long idPadre)
    {
        var variaciones = store.List("articulos").Where(a => Num(a, "idArticuloPadre") == idPadre && idPadre != 0).Select(Store.IdOf).ToHashSet();
        return store.List("articulos_atributos").Where(r => variaciones.Contains((long)Num(r, "idArticulo")));
    }

    private static IResult Data(JsonObject? data) =>
        Results.Json(new JsonObject { ["success"] = data != null, ["data"] = data, ["error"] = data == null ? "No encontrado" : null });

    private static long Operador(HttpContext ctx) =>
        long.TryParse(Store.Text(((JsonObject)ctx.Items["claims"]!)["operadorId"]), out var id) ? id : 0;

    private static IEnumerable<JsonObject> Pendientes(Store store, HttpContext ctx, long? idMesa) =>
        store.List("renglones_pendientes").Where(r => Num(r, "idOperador") == Operador(ctx)
            && (idMesa == null ? Store.Prop(r, "idMesa") == null : Num(r, "idMesa") == idMesa));

    /// <summary>A pending line as the grid shows it: its amount, deposit, article code and VAT rate.</summary>
    private static JsonObject Vista(Store store, JsonObject r)
    {
        var fila = Store.Clone(r);
        fila["importe"] = Math.Round(Num(r, "precio") * Num(r, "cantidad") * (1 - Num(r, "descuento") / 100), 2);
        fila["deposito"] = Store.Text(Store.Prop(store.Get("depositos", (long)Num(r, "idDeposito")), "nombre"));
        fila["codigo"] = Store.Text(Store.Prop(store.Get("articulos", (long)Num(r, "idArticulo")), "codigo"));
        fila["porcentajeIva"] = Num(store.Get("impuestos", (long)Num(r, "idIva")), "porcentaje");
        return fila;
    }

    /// <summary>The totals of some lines: their net, the VAT of each line's rate, and both.</summary>
    private static JsonObject Totales(Store store, IEnumerable<JsonObject> lineas)
    {
        decimal neto = 0, iva = 0;
        foreach (var r in lineas)
        {
            neto += NetoDe(r);
            iva += NetoDe(r) * Num(store.Get("impuestos", (long)Num(r, "idIva")), "porcentaje") / 100;
        }
        return new JsonObject { ["neto"] = Math.Round(neto, 2), ["iva"] = Math.Round(iva, 2), ["totalImpuestos"] = Math.Round(iva, 2), ["total"] = Math.Round(neto + iva, 2) };
    }

    /// <summary>The point of sale's number: the one sent (idPuesto), else the operator's.</summary>
    private static long Pv(Store store, HttpContext ctx, JsonObject? body)
    {
        var idPuesto = Store.Prop(body, "idPuesto") != null ? (long)Num(body, "idPuesto") : (long)Num(store.Get("operador", Operador(ctx)), "idPv");
        return (long)Num(store.Get("puestos", idPuesto), "pv");
    }

    private static long ProximoNumero(Store store, JsonObject tipo, long pv) =>
        (long)store.List("movimientos").Where(m => Num(m, "idTipoMov") == Store.IdOf(tipo) && Num(m, "pv") == pv)
            .Select(m => Num(m, "numero")).DefaultIfEmpty(0).Max() + 1;

    private static long? IdMesa(JsonObject? row) => Store.Prop(row, "idMesa") == null ? null : (long)Num(row, "idMesa");

    /// <summary>A line's net: unit net times quantity, less its discount percentage.</summary>
    private static decimal NetoDe(JsonObject r) => Num(r, "neto") * Num(r, "cantidad") * (1 - Num(r, "descuento") / 100);

    private static JsonNode Impuesto(JsonObject? imp, decimal neto, decimal importe) => new JsonObject
    {
        ["nombre"] = Store.Text(Store.Prop(imp, "nombre")),
        ["neto"] = Math.Round(neto, 2),
        ["totalImpuesto"] = Math.Round(importe, 2),
        ["importe"] = Math.Round(importe, 2),
        ["minimoImponible"] = Num(imp, "minimoImponible")
    };

    internal static decimal Num(JsonObject? row, string key) =>
        decimal.TryParse(Store.Text(Store.Prop(row, key)), NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out var v) ? v : 0m;
}
