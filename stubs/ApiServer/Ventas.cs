// Part of the back-end stand-in (see Program.cs), not the real server: the sales routes whose
// answers the generic collection routes cannot shape, computed from the rows the store holds
// (cajas, movimientos, pagos_movimientos, movimientos_impuestos, impuestos).
using System.Globalization;
using System.Text.Json.Nodes;

namespace ApiServer;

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
                return Results.Json(new JsonObject { ["success"] = false, ["error"] = "No hay una caja abierta" });

            var id = Store.IdOf(caja);
            var movs = store.List("movimientos")
                .Where(m => Num(m, "caja") == id && Store.Text(Store.Prop(m, "baja")) != "true").ToList();
            var ids = movs.Select(Store.IdOf).ToHashSet();
            var pagos = store.List("pagos_movimientos")
                .Where(p => ids.Contains((long?)Num(p, "idMovimiento")) && Store.Text(Store.Prop(p, "baja")) != "true").ToList();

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
            var claims = (JsonObject)ctx.Items["claims"]!;
            var operadorId = long.TryParse(Store.Text(claims["operadorId"]), out var o) ? o : 0;
            if (await JsonNode.ParseAsync(ctx.Request.Body) is not JsonObject body || store.Get("operador", operadorId) == null)
                return Results.Json(new JsonObject { ["success"] = false, ["error"] = "Operador o datos inválidos" }, statusCode: 400);
            if (campo.Equals("puesto", StringComparison.OrdinalIgnoreCase))
            {
                var idPv = Store.Prop(body, "puestoId") ?? Store.Prop(body, "idPuesto");
                store.Update("operador", operadorId, new JsonObject { ["idPv"] = idPv?.DeepClone() });
                var puesto = long.TryParse(Store.Text(idPv), out var p) ? store.Get("puestos", p) : null;
                return Results.Json(new JsonObject { ["success"] = puesto != null, ["data"] = puesto });
            }
            return Results.Json(new JsonObject { ["success"] = true, ["data"] = store.Update("operador", operadorId, body) });
        });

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

    private static decimal Num(JsonObject? row, string key) =>
        decimal.TryParse(Store.Text(Store.Prop(row, key)), NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out var v) ? v : 0m;
}
