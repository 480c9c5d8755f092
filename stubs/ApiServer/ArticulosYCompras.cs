// Part of the back-end stand-in (see Program.cs), not the real server: the stock adjustment and
// the purchase being entered (their lines wait until they are saved), their save, the purchases
// list and a supplier's price list, computed from the records held (articulos, stock, puestos,
// ajustesstock, movimientos, renglon, movimientos_impuestos, tipos_movimientos, cli_prov,
// impuestos, monedas, masters_proveedores). Lines, reads and edits of the pending lines are the
// generic routes' (and Program.MapStock's for the adjustment's line).
using System.Globalization;
using System.Text.Json.Nodes;
using static ApiServer.Program;
using static ApiServer.Ventas;

namespace ApiServer;

internal static class ArticulosYCompras
{
    /// <summary>The adjustment being entered in /ajustes is adjustment 0 for its line dialogs.</summary>
    private const string RenglonesAjuste = "ajustesstock/0/renglones";
    private const string RenglonesCompra = "compras/renglones";
    private const string ImpuestosCompra = "compras/vista-impuestos";

    public static void Map(WebApplication app, Store store)
    {
        // A new adjustment or purchase starts without lines (and a purchase without taxes).
        app.MapPost("/api/ajustesstock/inicializar", () =>
        {
            store.DeleteWhere(RenglonesAjuste, _ => true);
            return Ok(null);
        });
        app.MapPost("/api/compras/inicializar", () =>
        {
            store.DeleteWhere(RenglonesCompra, _ => true);
            store.DeleteWhere(ImpuestosCompra, _ => true);
            return Ok(null);
        });

        // The variation of a variable article with the attribute details chosen ({idAtributo, idDetalle}).
        app.MapPost("/api/ajustesstock/buscar-variacion", async (HttpContext ctx) =>
        {
            var body = await ReadBody(ctx);
            var pedidos = (Store.Prop(body, "atributos") as JsonArray ?? new JsonArray()).OfType<JsonObject>()
                .Select(a => ((long)Num(a, "idAtributo"), (long)Num(a, "idDetalle"))).ToHashSet();
            var variacion = Variacion(store, (long)Num(body, "idArticuloPadre"), pedidos) is { } id ? store.Get("articulos", id) : null;
            return variacion == null ? Results.Json(Fail("No hay una variación con esos atributos"))
                : Ok(new JsonObject { ["id"] = Store.IdOf(variacion), ["nombre"] = Store.Prop(variacion, "nombre")?.DeepClone(), ["imagen"] = Store.Prop(variacion, "imagen")?.DeepClone() });
        });

        // Saving the adjustment being entered: the next number of the operator's point of sale, its
        // lines moved under it, and each line's quantity added to the stock of its article in its
        // deposit (taken away when the line is marked resta).
        app.MapPost("/api/stock/ajuste", async (HttpContext ctx) =>
        {
            var body = await ReadBody(ctx);
            var lineas = store.List(RenglonesAjuste);
            if (lineas.Count == 0) return Results.Json(Fail("El ajuste no tiene renglones"));
            var pv = Num(Movimientos.Puesto(store, ctx, null), "pv");
            var ajuste = store.Add("ajustesstock", new JsonObject
            {
                ["fecha"] = DateTime.Now.ToString("s", CultureInfo.InvariantCulture), ["tipo"] = "AJ", ["letra"] = "X", ["pv"] = pv,
                ["numero"] = Movimientos.Siguiente(store, "ajustesstock", pv, Num),
                ["observacion"] = Store.Text(Store.Prop(body, "observacion")), ["idDeposito"] = Num(body, "idDeposito"),
                ["opeNombre"] = Store.Text(Claims(ctx)["operadorNombre"])
            }, Movimientos.NextId(store));
            foreach (var linea in lineas)
            {
                linea.Remove("id");
                linea["idMovimiento"] = Store.IdOf(ajuste);
                store.Add($"ajustesstock/{Store.IdOf(ajuste)}/renglones", linea);
                MoverStock(store, Num(linea, "idArticulo"), Num(linea, "idDeposito"), Store.Text(Store.Prop(linea, "resta")) == "true" ? -Num(linea, "cantidad") : Num(linea, "cantidad"));
            }
            store.DeleteWhere(RenglonesAjuste, _ => true);
            return Ok(ajuste);
        });

        // A supplier's cost of an article (masters_proveedores) in the currency asked for.
        app.MapGet("/api/compras/master-precio", (long idProveedor, long idArticulo, long idMoneda) =>
            store.FindWhere("masters_proveedores", m => Num(m, "idProveedor") == idProveedor && Num(m, "idArticulo") == idArticulo && Num(m, "idMoneda") == idMoneda) is { } master
                ? Ok(new JsonObject { ["id"] = Store.IdOf(master), ["costo"] = Num(master, "costo"), ["costoConvertido"] = Num(master, "costo"), ["idMoneda"] = idMoneda })
                : Results.Json(Fail("El proveedor no tiene costo para el artículo en esa moneda")));

        // A line of the purchase being entered: its cost is its net; the purchase's taxes follow its lines.
        app.MapPost("/api/compras/renglones", async (HttpContext ctx) =>
        {
            if (await ReadBody(ctx) is not { } renglon || Num(renglon, "cantidad") <= 0 || Num(renglon, "costo") == 0)
                return Results.Json(Fail("Renglón inválido"), statusCode: 400);
            Store.Set(renglon, "precio", Num(renglon, "costo"));
            Store.Set(renglon, "neto", Num(renglon, "costo"));
            Store.Set(renglon, "importe", Math.Round(Num(renglon, "costo") * Num(renglon, "cantidad"), 2));
            var added = store.Add(RenglonesCompra, renglon);
            store.DeleteWhere(ImpuestosCompra, _ => true);
            foreach (var g in store.List(RenglonesCompra).GroupBy(r => (long)Num(r, "idIva")).Where(g => g.Key != 0))
            {
                var impuesto = store.Get("impuestos", g.Key);
                var neto = g.Sum(r => Num(r, "importe"));
                store.Add(ImpuestosCompra, new JsonObject
                {
                    ["idImpuesto"] = g.Key, ["nombre"] = Store.Text(Store.Prop(impuesto, "nombre")), ["neto"] = neto,
                    ["totalImpuesto"] = Math.Round(neto * Num(impuesto, "porcentaje") / 100, 2), ["minimoImponible"] = Num(impuesto, "minimoImponible")
                });
            }
            return Ok(added);
        });

        // Saving the purchase being entered: a movement of the purchase type chosen (tipoMov C) from
        // the supplier, with the number on its voucher, its lines and its taxes; the lines move the
        // stock when the type does.
        app.MapPost("/api/compras", async (HttpContext ctx) =>
        {
            var body = await ReadBody(ctx);
            var tipo = store.Get("tipos_movimientos", (long)Num(body, "idTipoMov"));
            var proveedor = store.Get("cli_prov", (long)Num(body, "idProveedor"));
            var lineas = store.List(RenglonesCompra);
            var impuestos = store.List(ImpuestosCompra);
            if (tipo == null || Store.Text(Store.Prop(tipo, "tipoMov")) != "C" || proveedor == null || Num(body, "numero") <= 0)
                return Results.Json(Fail("Indique el proveedor, el tipo y el número del comprobante"));
            if (lineas.Count == 0) return Results.Json(Fail("La compra no tiene renglones"));
            decimal neto = lineas.Sum(r => Num(r, "importe")), iva = impuestos.Sum(i => Num(i, "totalImpuesto"));
            var mov = store.Add("movimientos", new JsonObject
            {
                ["fecha"] = Store.Text(Store.Prop(body, "fecha")) ?? DateTime.Now.ToString("s", CultureInfo.InvariantCulture),
                ["idTipoMov"] = Store.IdOf(tipo), ["tipoMov"] = "C",
                ["tipo"] = Store.Text(Store.Prop(tipo, "tipoComprobante")), ["letra"] = Store.Text(Store.Prop(tipo, "letraComprobante")),
                ["pv"] = Num(body, "pv"), ["numero"] = Num(body, "numero"), ["nombreComprobante"] = Store.Text(Store.Prop(tipo, "nombre")),
                ["idCliProv"] = Store.IdOf(proveedor), ["nombre"] = Store.Text(Store.Prop(proveedor, "nombre")),
                ["total"] = neto + iva, ["neto"] = neto, ["impuestos"] = iva, ["exento"] = 0, ["costo"] = neto, ["estado"] = "P",
                ["observacion"] = Store.Text(Store.Prop(body, "observacion")), ["opeNombre"] = Store.Text(Claims(ctx)["operadorNombre"]), ["baja"] = false
            }, Movimientos.NextId(store));
            var signo = Store.Text(Store.Prop(tipo, "mueveStock")) != "S" ? 0 : Store.Text(Store.Prop(tipo, "resta")) == "S" ? -1 : 1;
            foreach (var linea in lineas)
            {
                linea.Remove("id");
                linea["idMovimiento"] = Store.IdOf(mov);
                linea["baja"] = false;
                store.Add("renglon", linea);
                if (signo != 0) MoverStock(store, Num(linea, "idArticulo"), Num(linea, "idDeposito"), signo * Num(linea, "cantidad"));
            }
            foreach (var impuesto in impuestos)
                store.Add("movimientos_impuestos", new JsonObject
                {
                    ["idMovimiento"] = Store.IdOf(mov), ["idImpuesto"] = Num(impuesto, "idImpuesto"),
                    ["importe"] = Num(impuesto, "totalImpuesto"), ["neto"] = Num(impuesto, "neto"), ["baja"] = false
                });
            store.DeleteWhere(RenglonesCompra, _ => true);
            store.DeleteWhere(ImpuestosCompra, _ => true);
            return Ok(new JsonObject { ["id"] = Store.IdOf(mov) });
        });

        // The purchases list: the rows kept in compras, then the purchase movements that are not
        // one of them (a voucher id names one voucher), each with its supplier's code.
        app.MapGet("/api/compras", () => Results.Json(new JsonArray(store.List("compras")
            .Concat(store.List("movimientos").Where(m => Store.Text(Store.Prop(m, "tipoMov")) == "C" && Store.Text(Store.Prop(m, "baja")) != "true"
                    && store.Get("compras", Store.IdOf(m) ?? 0) == null)
                .Select(m =>
                {
                    m["codigo"] = Store.Prop(store.Get("cli_prov", (long)Num(m, "idCliProv")), "codigo")?.DeepClone();
                    return m;
                }))
            .ToArray<JsonNode?>())));

        // A supplier's price list: its code, cost and currency of each article it sells
        // (masters_proveedores), with the article's name.
        app.MapGet("/api/proveedores/{id:long}/lista", (long id) => Results.Json(new JsonArray(store.List("masters_proveedores")
            .Where(m => Num(m, "idProveedor") == id)
            .Select(m => (JsonNode?)new JsonObject
            {
                ["idArticulo"] = Num(m, "idArticulo"), ["codigo"] = Store.Prop(m, "codigo")?.DeepClone(),
                ["nombre"] = Store.Prop(store.Get("articulos", (long)Num(m, "idArticulo")), "nombre")?.DeepClone(),
                ["costo"] = Num(m, "costo"), ["idMoneda"] = Num(m, "idMoneda"),
                ["siglaCosto"] = Store.Prop(store.Get("monedas", (long)Num(m, "idMoneda")), "sigla")?.DeepClone()
            }).ToArray())));
    }

    /// <summary>Adds the quantity (negative: takes it away) to the stock row of the article in the
    /// deposit, creating the row when there is none.</summary>
    private static void MoverStock(Store store, decimal idArticulo, decimal idDeposito, decimal cantidad)
    {
        var fila = store.FindWhere("stock", s => Num(s, "idArticulo") == idArticulo && Num(s, "idDeposito") == idDeposito);
        if (fila == null)
            store.Add("stock", new JsonObject { ["idArticulo"] = idArticulo, ["idDeposito"] = idDeposito, ["stock"] = cantidad });
        else
            store.Update("stock", Store.IdOf(fila), new JsonObject { ["stock"] = Num(fila, "stock") + cantidad });
    }
}
