// Part of the back-end stand-in (see Program.cs), not the real server: the routes of the online
// store screens whose answers the generic collection routes cannot shape. The marketplaces
// themselves (PrestaShop, MercadoLibre, PedidosYa, Shopify, Tiendanube, WhatsApp catalogue,
// WooCommerce) are outside services the real back end talks to; here their catalogues are the
// seed collections "{market}/products" and "mercadolibre/imagenes", searched and paged as the
// screens ask. The cart configuration's lists answer in the {success, data} envelope the screens
// read, and each marketplace's sync queue ("cola-sincronizacion-xx") gets its counters, retries
// and clean-up. Everything is computed from what the store holds.
using System.Globalization;
using System.Text.Json.Nodes;
using static ApiServer.Program;

namespace ApiServer;

public static class Tienda
{
    private static readonly string[] Markets = ["prestashop", "mercadolibre", "pedidosya", "shopify", "tiendanube", "whatsapp-catalog", "woocommerce"];
    private static readonly string[] Colas = ["ml", "ps", "py", "sf", "tn", "wc"];
    private const string Carrito = "datos-comercio/carrito";

    public static void Map(WebApplication app, Store store)
    {
        // A marketplace's products: text from search / q / title / filter[name] matched against the
        // name or title; a page from offset, page or a cursor (after / page_info, the next offset),
        // limit or per_page rows long (20 when not given).
        foreach (var market in Markets)
            app.MapGet($"/api/{market}/products", (HttpRequest req) =>
            {
                var (rows, total, next) = Page(store.List($"{market}/products"), req.Query, "name", "title");
                var cursor = next < total ? next.ToString(CultureInfo.InvariantCulture) : null;
                return Results.Json(new JsonObject
                {
                    ["items"] = new JsonArray(rows.ToArray<JsonNode?>()),
                    ["total"] = total,
                    ["hasMore"] = next < total,
                    ["pageInfo"] = cursor,
                    ["afterCursor"] = cursor
                });
            });

        // From a routed search page: a catalogue product becomes a new article (importar), or an
        // existing article is linked to it (vincular) or takes its name and price as well (copiar).
        // The article keeps the marketplace code in idMl / idPy / idTn / idWa.
        foreach (var (sufijo, market, campo) in new[] { ("ml", "mercadolibre", "mlaCode"), ("py", "pedidosya", "pedidosYaId"), ("tn", "tiendanube", "productId"), ("wa", "whatsapp-catalog", "retailerId") })
        {
            var vinculo = "id" + char.ToUpperInvariant(sufijo[0]) + sufijo[1..];
            JsonObject? Producto(JsonObject? body) =>
                Store.Text(Store.Prop(body, campo)) is { } code
                    ? store.FindWhere($"{market}/products", r => (Store.Text(Store.Prop(r, sufijo == "wa" ? "retailerId" : "id"))) == code)
                    : null;
            JsonObject Datos(JsonObject producto) => new()
            {
                ["nombre"] = (Store.Prop(producto, "name") ?? Store.Prop(producto, "title"))?.DeepClone(),
                ["descripcion"] = (Store.Prop(producto, "name") ?? Store.Prop(producto, "title"))?.DeepClone(),
                ["precio"] = Store.Prop(producto, "price")?.DeepClone()
            };

            app.MapPost($"/api/articulos/importar-{sufijo}", async (HttpContext ctx) =>
            {
                if (Producto(await ReadBody(ctx)) is not { } producto) return Results.Json(Fail("Producto no encontrado"), statusCode: 404);
                var code = Store.Text(Store.Prop(producto, sufijo == "wa" ? "retailerId" : "id"));
                var articulo = Datos(producto);
                articulo["codigo"] = code;
                articulo[vinculo] = code;
                articulo["activo"] = true;
                articulo["baja"] = false;
                var added = store.Add("articulos", articulo);
                return Ok(new JsonObject { ["id"] = Store.IdOf(added) });
            });

            foreach (var accion in new[] { "vincular", "copiar" })
                app.MapPost($"/api/articulos/{{id:long}}/{accion}-{sufijo}", async (HttpContext ctx, long id) =>
                {
                    if (Producto(await ReadBody(ctx)) is not { } producto) return Results.Json(Fail("Producto no encontrado"), statusCode: 404);
                    var cambios = accion == "copiar" ? Datos(producto) : new JsonObject();
                    cambios[vinculo] = Store.Text(Store.Prop(producto, sufijo == "wa" ? "retailerId" : "id"));
                    return store.Update("articulos", id, cambios) != null
                        ? Results.Json(new { success = true })
                        : Results.Json(Fail("Artículo no encontrado"), statusCode: 404);
                });
        }

        app.MapGet("/api/articulos/buscar-imagenes-ml", (HttpRequest req) =>
        {
            var (rows, total, _) = Page(store.List("mercadolibre/imagenes"), req.Query, "title");
            return Ok(new JsonObject { ["total"] = total, ["items"] = new JsonArray(rows.ToArray<JsonNode?>()) });
        });

        foreach (var sub in new[] { "imagenes", "paletas", "secciones", "paginas" })
            app.MapGet($"/api/{Carrito}/{sub}", () => Ok(new JsonArray(store.List($"{Carrito}/{sub}").ToArray<JsonNode?>())));

        // Every payment method not dropped, and the ids the shop accepts (a single record the
        // generic PUT overwrites).
        app.MapGet($"/api/{Carrito}/medios-pago", () => Ok(new JsonObject
        {
            ["mediosPago"] = new JsonArray(store.List("medios_pagos")
                .Where(m => Store.Text(Store.Prop(m, "baja")) != "true")
                .Select(m => (JsonNode?)new JsonObject
                {
                    ["id"] = Store.Prop(m, "id")?.DeepClone(),
                    ["nombre"] = Store.Prop(m, "nombre")?.DeepClone(),
                    ["imagen"] = Store.Prop(m, "imagen")?.DeepClone(),
                    ["idCategoria"] = Store.Prop(m, "idCategoria")?.DeepClone(),
                    ["categoriaNombre"] = Store.Prop(m, "categoriaNombre")?.DeepClone()
                }).ToArray()),
            ["seleccionados"] = Store.Prop(store.Single($"{Carrito}/medios-pago"), "seleccionados")?.DeepClone() ?? new JsonArray()
        }));

        // Uploads ({fileContent (base64), fileName, contentType}) are kept as data: addresses.
        app.MapPost($"/api/{Carrito}/imagenes", async (HttpContext ctx) =>
            await DataUrl(ctx) is { } url
                ? Ok(store.Add($"{Carrito}/imagenes", new JsonObject { ["imagen"] = url, ["tipo"] = 1 }))
                : Results.Json(Fail("Se esperaba una imagen"), statusCode: 400));

        app.MapPost($"/api/{Carrito}/upload-imagen", async (HttpContext ctx) =>
            await DataUrl(ctx) is { } url
                ? Ok(new JsonObject { ["url"] = url })
                : Results.Json(Fail("Se esperaba una imagen"), statusCode: 400));

        foreach (var cola in Colas.Select(c => $"cola-sincronizacion-{c}"))
        {
            app.MapGet($"/api/{cola}/contadores", () =>
            {
                var estados = store.List(cola).Select(r => Store.Text(Store.Prop(r, "estado"))?.ToUpperInvariant()).ToList();
                return Results.Json(new JsonObject
                {
                    ["pendientes"] = estados.Count(e => e == "PENDIENTE"),
                    ["procesando"] = estados.Count(e => e == "PROCESANDO"),
                    ["completados"] = estados.Count(e => e == "COMPLETADO"),
                    ["errores"] = estados.Count(e => e == "ERROR")
                });
            });

            // A retried entry goes back to PENDIENTE without its error.
            app.MapPost($"/api/{cola}/reintentar", async (HttpContext ctx) =>
            {
                var body = await ReadBody(ctx);
                var id = long.TryParse(Store.Text(Store.Prop(body, "id")), NumberStyles.Number, CultureInfo.InvariantCulture, out var n) ? n : (long?)null;
                return id != null && store.Update(cola, id, Reintento()) != null
                    ? Results.Json(new { success = true })
                    : NotFound();
            });

            app.MapPost($"/api/{cola}/reintentar-todos", () =>
            {
                var errores = store.List(cola).Where(r => EstadoEs(r, "ERROR")).ToList();
                foreach (var row in errores)
                    store.Update(cola, Store.IdOf(row), Reintento());
                return Results.Json(new { success = true, cantidad = errores.Count });
            });

            app.MapDelete($"/api/{cola}/completados", () =>
                Results.Json(new { success = true, cantidad = store.DeleteWhere(cola, r => EstadoEs(r, "COMPLETADO")) }));
        }
    }

    private static (List<JsonObject> Rows, int Total, int Next) Page(List<JsonObject> all, IQueryCollection query, params string[] textFields)
    {
        var text = new[] { "search", "q", "title", "filter[name]" }.Select(k => query[k].ToString()).FirstOrDefault(v => v.Length > 0);
        var matching = text == null
            ? all
            : all.Where(r => textFields.Any(f => Store.Text(Store.Prop(r, f))?.Contains(text, StringComparison.OrdinalIgnoreCase) == true)).ToList();

        var limit = Number(query["limit"]) ?? Number(query["per_page"]) ?? 20;
        if (limit <= 0) limit = 20;
        var start = Number(query["offset"])
            ?? (Number(query["page"]) is { } page ? (Math.Max(page, 1) - 1) * limit : (int?)null)
            ?? Number(query["after"]) ?? Number(query["page_info"]) ?? 0;
        start = Math.Max(start, 0);
        var rows = matching.Skip(start).Take(limit).ToList();
        return (rows, matching.Count, start + rows.Count);
    }

    private static int? Number(string? text) =>
        int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) ? n : null;

    private static bool EstadoEs(JsonObject row, string estado) =>
        string.Equals(Store.Text(Store.Prop(row, "estado")), estado, StringComparison.OrdinalIgnoreCase);

    private static JsonObject Reintento() => new() { ["estado"] = "PENDIENTE", ["mensajeError"] = "" };

    private static async Task<string?> DataUrl(HttpContext ctx)
    {
        var body = await ReadBody(ctx);
        var content = Store.Text(Store.Prop(body, "fileContent"));
        if (string.IsNullOrEmpty(content)) return null;
        var type = Store.Text(Store.Prop(body, "contentType"));
        return $"data:{(string.IsNullOrEmpty(type) ? "application/octet-stream" : type)};base64,{content}";
    }
}
