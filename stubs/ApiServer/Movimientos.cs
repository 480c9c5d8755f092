// Part of the back-end stand-in (see Program.cs), not the real server: the cash incomes and
// outflows, the bank deposits and the view of one voucher. The stand-in keeps vouchers in several
// collections (one per list the screens read); their ids are one id space, as in the real
// server's single table, so a voucher id names one row of one of them. A new cash movement or
// deposit takes the next id of that space and the pending payments (`pagos`) as its
// `pagos_movimientos` rows; the coupons a deposit takes leave the pending coupons.
using System.Globalization;
using System.Numerics;
using System.Text.Json.Nodes;
using static ApiServer.Program;
using static ApiServer.Ventas;

namespace ApiServer;

internal static class Movimientos
{
    private static readonly string[] Comprobantes = ["movimientos", "caja-movimientos", "recibos", "ajustesstock", "depositosbancarios", "compras", "ordenes-pago"];

    public static void Map(WebApplication app, Store store)
    {
        // {motivo, importe, idPuesto}: a cash income (I) or outflow (E) of the open cash session,
        // numbered per type and point of sale. (The lambdas return the answer themselves: one on
        // HttpContext alone returning the task would be taken as a RequestDelegate, its answer dropped.)
        app.MapPost("/api/caja-movimientos/ingreso", async (HttpContext ctx) => { return await CajaMovimiento(ctx, store, "I"); });
        app.MapPost("/api/caja-movimientos/egreso", async (HttpContext ctx) => { return await CajaMovimiento(ctx, store, "E"); });

        // {idCuentaBancaria, observacion, cuponIds}: a deposit of the pending payments into a bank
        // account; the coupons named are marked deposited, the third-party cheques its payments
        // hand over used (OrdenesYRecibos.Cerrar).
        app.MapPost("/api/depositosbancarios", async (HttpContext ctx) =>
        {
            var body = await ReadBody(ctx);
            var cuenta = store.Get("cuentasbancarias", (long)Num(body, "idCuentaBancaria"));
            if (cuenta == null) return Results.Json(Fail("Cuenta bancaria inexistente"), statusCode: 400);
            var puesto = Puesto(store, ctx, body);
            var pv = (long)Num(puesto, "pv");
            var id = NextId(store);
            var pagos = store.List("pagos");
            var total = Cobrar(store, id);
            var deposito = store.Add("depositosbancarios", new JsonObject
            {
                ["fecha"] = DateTime.Now.ToString("s", CultureInfo.InvariantCulture), ["tipo"] = "DEP", ["letra"] = "X", ["pv"] = pv,
                ["numero"] = Siguiente(store, "depositosbancarios", pv, Num),
                ["idCuentaBancaria"] = Store.IdOf(cuenta), ["cuentaBancariaNombre"] = Store.Text(Store.Prop(cuenta, "descripcion")),
                ["bancoNombre"] = Store.Text(Store.Prop(cuenta, "bancoNombre")), ["total"] = total,
                ["observacion"] = Store.Text(Store.Prop(body, "observacion")), ["operador"] = Store.Text(Claims(ctx)["operadorNombre"]),
                ["caja"] = CajaAbierta(store)
            }, id);
            foreach (var cupon in (Store.Prop(body, "cuponIds") as JsonArray ?? new JsonArray()).Select(c => long.Parse(Store.Text(c)!, CultureInfo.InvariantCulture)))
                store.Update("cupones_tarjetas", cupon, new JsonObject { ["estado"] = true, ["idDeposito"] = id });
            OrdenesYRecibos.Cerrar(store, deposito, pagos);
            return Ok(new JsonObject { ["id"] = id, ["numero"] = Store.Prop(deposito, "numero")?.DeepClone() });
        });

        // The card coupons not yet deposited.
        app.MapGet("/api/depositosbancarios/cupones-pendientes", () => Results.Json(new JsonArray(store.List("cupones_tarjetas")
            .Where(c => Store.Text(Store.Prop(c, "estado")) != "true" && Store.Text(Store.Prop(c, "baja")) != "true")
            .Select(c =>
            {
                var cupon = Store.Clone(c);
                cupon["nombreTarjeta"] = Store.Text(Store.Prop(c, "nombre"));
                cupon["cliprov"] = Store.Text(Store.Prop(c, "nombreCliprov"));
                return (JsonNode?)cupon;
            }).ToArray())));

        // A pending payment's amount once its coupons or cheques are chosen, and its follow-up step done.
        app.MapPut("/api/pagos/{id:long}/actualizar-importe", async (HttpContext ctx, long id) =>
        {
            var importe = Store.Prop(await ReadBody(ctx), "importe");
            return Hecho(store.Update("pagos", id, new JsonObject { ["importe"] = importe?.DeepClone(), ["importeOriginal"] = importe?.DeepClone() }));
        });
        app.MapPut("/api/pagos/{id:long}/marcar-realizado", (long id) => Hecho(store.Update("pagos", id, new JsonObject { ["realizado"] = "S" })));

        // One voucher with its lines (an adjustment's in ajustesstock/{id}/renglones) and payments.
        app.MapGet("/api/movimientos/{id:long}", (long id) =>
        {
            var (coleccion, mov) = Comprobantes.Select(c => (c, store.Get(c, id))).FirstOrDefault(p => p.Item2 != null);
            if (mov == null) return NotFound();
            var depositos = store.List("depositos");
            var tiposPago = store.List("tipos_pagos");
            var lineas = (coleccion == "ajustesstock" ? store.List($"ajustesstock/{id}/renglones") : store.List("renglon"))
                .Where(r => Num(r, "idMovimiento") == id && Store.Text(Store.Prop(r, "baja")) != "true");
            var pagos = store.List("pagos_movimientos").Where(p => Num(p, "idMovimiento") == id && Store.Text(Store.Prop(p, "baja")) != "true");
            string? Texto(string campo) => Store.Text(Store.Prop(mov, campo));
            // An adjustment's line marked resta takes its quantity away: it shows with its sign.
            decimal Cantidad(JsonObject r) => coleccion == "ajustesstock" && Store.Text(Store.Prop(r, "resta")) == "true" ? -Num(r, "cantidad") : Num(r, "cantidad");
            return Ok(new JsonObject
            {
                ["id"] = id,
                ["numFactura"] = string.Join(" ", new[] { Texto("tipo") ?? Texto("tipoMov") ?? Texto("nombreComprobante"), Texto("letra"), $"{Num(mov, "pv"):0000}-{Num(mov, "numero"):00000000}" }.Where(t => !string.IsNullOrEmpty(t))),
                ["fecha"] = Texto("fecha"), ["nombreCliente"] = Texto("nombre"), ["observacion"] = Texto("observacion"),
                ["neto"] = Num(mov, "neto"), ["impuestos"] = Num(mov, "impuestos"), ["exento"] = Num(mov, "exento"), ["total"] = Num(mov, "total"),
                ["renglones"] = new JsonArray(lineas.Select(r => (JsonNode?)new JsonObject
                {
                    ["id"] = Store.IdOf(r), ["cantidad"] = Cantidad(r), ["descripcion"] = Store.Text(Store.Prop(r, "descripcion")),
                    ["precio"] = Num(r, "precio"), ["importe"] = Num(r, "precio") * Cantidad(r),
                    ["deposito"] = Store.Text(Store.Prop(depositos.FirstOrDefault(d => Store.IdOf(d) == Num(r, "idDeposito")), "nombre"))
                }).ToArray()),
                ["pagosMovimiento"] = new JsonArray(pagos.Select(p => (JsonNode?)new JsonObject
                {
                    ["id"] = Store.IdOf(p), ["importe"] = Num(p, "importe"), ["importeOriginal"] = Num(p, "importeOriginal"), ["cotizacion"] = Num(p, "cotizacion"),
                    ["nombre"] = Store.Text(Store.Prop(p, "tipoPagoNombre")) ?? Store.Text(Store.Prop(tiposPago.FirstOrDefault(t => Store.IdOf(t) == Num(p, "idTipoPago")), "nombre"))
                }).ToArray())
            });
        });
    }

    private static async Task<IResult> CajaMovimiento(HttpContext ctx, Store store, string tipo)
    {
        if (await ReadBody(ctx) is not { } mov) return Results.Json(Fail("Se esperaba un objeto JSON"), statusCode: 400);
        var pv = (long)Num(Puesto(store, ctx, mov), "pv");
        var id = NextId(store);
        Cobrar(store, id);
        mov["fecha"] = DateTime.Now.ToString("s", CultureInfo.InvariantCulture);
        mov["tipo"] = tipo;
        mov["pv"] = pv;
        mov["numero"] = Siguiente(store, "caja-movimientos", pv, Num, m => Store.Text(Store.Prop(m, "tipo")) == tipo);
        mov["total"] = Num(mov, "importe");
        mov["observacion"] = Store.Text(Store.Prop(mov, "motivo"));
        mov["opeNombre"] = Store.Text(Claims(ctx)["operadorNombre"]);
        mov["caja"] = CajaAbierta(store);
        var added = store.Add("caja-movimientos", mov, id);
        return Ok(new JsonObject { ["id"] = id, ["numero"] = Store.Prop(added, "numero")?.DeepClone(), ["nombreReporte"] = null });
    }

    /// <summary>Moves the pending payments to the voucher's payments; answers their total.</summary>
    internal static decimal Cobrar(Store store, long idMovimiento)
    {
        var pagos = store.List("pagos");
        foreach (var p in pagos)
            store.Add("pagos_movimientos", new JsonObject
            {
                ["idMovimiento"] = idMovimiento, ["idTipoPago"] = Store.Prop(p, "idTipoPago")?.DeepClone(), ["tipoPagoNombre"] = Store.Text(Store.Prop(p, "nombre")),
                ["importe"] = Num(p, "importe"), ["importeOriginal"] = Num(p, "importeOriginal"), ["cotizacion"] = Num(p, "cotizacion"), ["baja"] = false
            });
        store.DeleteWhere("pagos", _ => true);
        return pagos.Sum(p => Num(p, "importe"));
    }

    /// <summary>The next voucher id: above every voucher's and every payment's voucher id.</summary>
    internal static long NextId(Store store) =>
        (long)Comprobantes.SelectMany(c => store.List(c).Select(r => (decimal)(Store.IdOf(r) ?? 0)))
            .Concat(store.List("pagos_movimientos").Select(p => Num(p, "idMovimiento"))).DefaultIfEmpty(0).Max() + 1;

    /// <summary>The number after the highest campoNumero of the rows of coleccion in point of sale pv
    /// (their campoPv) that filtro keeps, or 1; num reads both fields, the number has its type.</summary>
    internal static T Siguiente<T>(Store store, string coleccion, T pv, Func<JsonObject, string, T> num,
        Func<JsonObject, bool>? filtro = null, string campoPv = "pv", string campoNumero = "numero") where T : INumber<T> =>
        store.List(coleccion).Where(r => (filtro == null || filtro(r)) && num(r, campoPv) == pv).Select(r => num(r, campoNumero)).DefaultIfEmpty(T.Zero).Max()! + T.One;

    internal static JsonObject? Puesto(Store store, HttpContext ctx, JsonObject? body) =>
        store.Get("puestos", (long)(Store.Prop(body, "idPuesto") != null ? Num(body, "idPuesto") : Num(Claims(ctx), "puestoVentaId")));

    private static long? CajaAbierta(Store store) =>
        store.List("cajas").LastOrDefault(c => Store.Prop(c, "fechaCierre") == null) is { } caja ? Store.IdOf(caja) : null;

    internal static IResult Hecho(JsonObject? updated) =>
        updated != null ? Results.Json(new JsonObject { ["success"] = true }) : NotFound();
}
