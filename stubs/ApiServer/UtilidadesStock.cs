// Part of the back-end stand-in (see Program.cs), not the real server: the routes of the stock
// utilities (/utilidades-stock), computed on the articles, price lists, prices and stock the store
// holds. An article's price in a list is its `precios` row for that list when the row is not
// marked relativo, else the article's price moved by the list's percentage (Ventas.Precio).
using System.Globalization;
using System.Text.Json.Nodes;
using static ApiServer.Program;
using static ApiServer.Ventas;

namespace ApiServer;

internal static class UtilidadesStock
{
    public static void Map(WebApplication app, Store store)
    {
        static HashSet<long?> Ids(JsonObject? body) =>
            (Store.Prop(body, "idsArticulos") as JsonArray ?? new JsonArray()).Select(n => long.TryParse(Store.Text(n), out var id) ? id : (long?)null).ToHashSet();
        static bool Relativo(JsonObject precio) => Store.Text(Store.Prop(precio, "relativo")) == "true";

        // Stock from the first sheet of an .xlsx: column A an article's code, column B its quantity
        // in the deposit idDeposito; the article's stock is then the sum over its deposits. Rows
        // with no such article or no number (a header) are skipped. Answers how many were applied.
        app.MapPost("/api/import/importar-stock", async (HttpContext ctx) =>
        {
            var body = await ReadBody(ctx);
            var idDeposito = (long)Num(body, "idDeposito");
            if (store.Get("depositos", idDeposito) == null) return Results.Json(Fail("Depósito inexistente"), statusCode: 400);
            if (ReadXlsx(body, out var rows) is { } unreadable) return unreadable;
            var aplicados = 0;
            foreach (var row in rows)
            {
                var articulo = row.TryGetValue(1, out var codigo)
                    ? store.FindWhere("articulos", a => string.Equals(Store.Text(Store.Prop(a, "codigo"))?.Trim(), codigo.Trim(), StringComparison.OrdinalIgnoreCase))
                    : null;
                if (articulo == null || !row.TryGetValue(2, out var texto)
                    || !decimal.TryParse(texto, NumberStyles.Number, CultureInfo.InvariantCulture, out var cantidad)) continue;
                var id = Store.IdOf(articulo);
                var fila = store.FindWhere("stock", s => Num(s, "idArticulo") == id && Num(s, "idDeposito") == idDeposito);
                if (fila == null) store.Add("stock", new JsonObject { ["idArticulo"] = id, ["idDeposito"] = idDeposito, ["stock"] = cantidad });
                else store.Update("stock", Store.IdOf(fila), new JsonObject { ["stock"] = cantidad });
                store.Update("articulos", id, new JsonObject { ["stock"] = store.List("stock").Where(s => Num(s, "idArticulo") == id).Sum(s => Num(s, "stock")) });
                aplicados++;
            }
            return Ok(aplicados);
        });

        // The chosen articles' prices (idsArticulos) moved by porcentaje: their price and their
        // fixed prices in the lists. Answers how many articles changed.
        app.MapPost("/api/articulos/actualizar-precios", async (HttpContext ctx) =>
        {
            var body = await ReadBody(ctx);
            var ids = Ids(body);
            var factor = 1 + Num(body, "porcentaje") / 100;
            var articulos = store.List("articulos").Where(a => ids.Contains(Store.IdOf(a))).ToList();
            foreach (var a in articulos)
                store.Update("articulos", Store.IdOf(a), new JsonObject { ["precio"] = Math.Round(Num(a, "precio") * factor, 2) });
            foreach (var p in store.List("precios").Where(p => ids.Contains((long)Num(p, "idArticulo")) && !Relativo(p)))
                store.Update("precios", Store.IdOf(p), new JsonObject { ["precio"] = Math.Round(Num(p, "precio") * factor, 2) });
            return Ok(articulos.Count);
        });

        // Each article's price in the list idListaOrigen becomes its fixed price in idListaDestino.
        // Answers how many prices were copied.
        app.MapPost("/api/listas-precios/copiar", async (HttpContext ctx) =>
        {
            var body = await ReadBody(ctx);
            long origen = (long)Num(body, "idListaOrigen"), destino = (long)Num(body, "idListaDestino");
            if (origen == destino || store.Get("listas_precios", origen) == null || store.Get("listas_precios", destino) == null)
                return Results.Json(Fail("Elija dos listas de precios distintas"), statusCode: 400);
            var copiados = 0;
            foreach (var a in store.List("articulos").Where(a => Store.Text(Store.Prop(a, "baja")) != "true"))
            {
                var id = Store.IdOf(a)!.Value;
                var precio = new JsonObject
                {
                    ["idArticulo"] = id, ["idListaPrecios"] = destino, ["idMoneda"] = Num(a, "idMoneda"),
                    ["precio"] = Ventas.Precio(store, origen, id, (long)Num(a, "idMoneda")), ["relativo"] = false
                };
                var fila = store.FindWhere("precios", p => Num(p, "idArticulo") == id && Num(p, "idListaPrecios") == destino);
                if (fila == null) store.Add("precios", precio);
                else store.Update("precios", Store.IdOf(fila), precio);
                copiados++;
            }
            return Ok(copiados);
        });

        // The chosen articles at the VAT rate idIvaOrigen move to the rate idIvaDestino. Answers
        // how many moved.
        app.MapPost("/api/articulos/cambio-tasa-iva", async (HttpContext ctx) =>
        {
            var body = await ReadBody(ctx);
            var ids = Ids(body);
            if (store.Get("impuestos", (long)Num(body, "idIvaDestino")) is not { } destino) return Results.Json(Fail("Tasa de IVA inexistente"), statusCode: 400);
            var articulos = store.List("articulos").Where(a => ids.Contains(Store.IdOf(a)) && Num(a, "idIva") == Num(body, "idIvaOrigen")).ToList();
            foreach (var a in articulos)
                store.Update("articulos", Store.IdOf(a), new JsonObject { ["idIva"] = Store.IdOf(destino), ["ivaNombre"] = Store.Text(Store.Prop(destino, "nombre")) });
            return Ok(articulos.Count);
        });

        // The articles with a photo take the online store (internet) and kiosk flags sent. Answers
        // how many.
        app.MapPost("/api/articulos/marcar-con-foto", async (HttpContext ctx) =>
        {
            var body = await ReadBody(ctx);
            var articulos = store.List("articulos").Where(a => Store.Text(Store.Prop(a, "imagen")) is { Length: > 0 } f && f != "sinimagen.png").ToList();
            foreach (var a in articulos)
                store.Update("articulos", Store.IdOf(a), new JsonObject
                {
                    ["internet"] = Store.Text(Store.Prop(body, "internet")) == "true",
                    ["kiosko"] = Store.Text(Store.Prop(body, "kiosko")) == "true"
                });
            return Ok(articulos.Count);
        });

        // A list's percentage over the articles' prices, and its fixed prices marked relativo, so
        // they follow the percentage. Answers how many prices were marked.
        app.MapPost("/api/listas-precios/cambio-relatividad", async (HttpContext ctx) =>
        {
            var body = await ReadBody(ctx);
            var id = (long)Num(body, "idListaPrecios");
            if (store.Update("listas_precios", id, new JsonObject { ["porcentaje"] = Num(body, "porcentaje") }) == null)
                return Results.Json(Fail("Lista de precios inexistente"), statusCode: 404);
            var precios = store.List("precios").Where(p => Num(p, "idListaPrecios") == id).ToList();
            foreach (var p in precios)
                store.Update("precios", Store.IdOf(p), new JsonObject { ["relativo"] = true });
            return Ok(precios.Count);
        });
    }
}
