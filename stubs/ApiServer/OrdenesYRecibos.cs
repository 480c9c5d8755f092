// Part of the back-end stand-in (see Program.cs), not the real server: the steps of a payment
// order and of a receipt. The own cheques (`cheques`) and bank transfers (`transferencias`) entered
// for a pending payment, the third-party cheques in hand a pending payment hands over (its
// `chequeIds`), the supplier's entries the order being drafted settles (`ordenes-pago/ctactes`),
// the list of payment orders (the seed's in `movimientos`, the new ones in `ordenes-pago`) and a
// new receipt (`recibos`). A payment order or a receipt takes the next voucher id and the pending
// payments (Emitir); then its own cheques join the own cheques issued, its transfers take its
// voucher and its third-party cheques move from the available to the used ones (Cerrar), and its
// amount settles the chosen entries of the cli/prov's current account, what it differs from them
// staying on the account as an entry of the voucher (Imputar).
using System.Globalization;
using System.Text.Json.Nodes;
using static ApiServer.Program;
using static ApiServer.Ventas;

namespace ApiServer;

internal static class OrdenesYRecibos
{
    public static void Map(WebApplication app, Store store)
    {
        // What is entered for a pending payment (own cheques or transfers), the bank accounts and
        // banks, the payment's amount and the total entered.
        app.MapGet("/api/cheques/page-data", (long idPago) => PaginaPago(store, "cheques", idPago, "totalCheques", "cuentasBancarias"));
        app.MapGet("/api/transferencias/page-data", (long idPago) => PaginaPago(store, "transferencias", idPago, "totalTransferencias", "cuentas"));

        // An own cheque {idCuentaBancaria, nroCheque, fecha, fechaCobro, importe, idPago} or a
        // transfer {idCuenta, nroTransferencia, importe, origen} (?idPago=) for a pending payment,
        // with its account's names; they are deleted through the generic route.
        app.MapPost("/api/cheques", async (HttpContext ctx) => { return await AlPago(ctx, store, "cheques", "idCuentaBancaria", null); });
        app.MapPost("/api/transferencias", (HttpContext ctx, long idPago) => AlPago(ctx, store, "transferencias", "idCuenta", idPago));

        // The payment types, each with its action's name as `accion`: the payments steps post a
        // card or third-party cheque payment at once, with no amount, by that name.
        app.MapGet("/api/pagos/tipos-pago", () => Results.Json(new JsonArray(store.List("tipos_pagos").Select(t =>
        {
            t["accion"] = Store.Text(Store.Prop(t, "accionNombre"));
            return (JsonNode?)t;
        }).ToArray())));

        // {idPago, chequeIds}: the third-party cheques in hand that a pending payment hands over.
        app.MapPost("/api/cheques/terceros/asignar", async (HttpContext ctx) =>
        {
            var body = await ReadBody(ctx);
            return Movimientos.Hecho(store.Update("pagos", (long)Num(body, "idPago"), new JsonObject { ["chequeIds"] = Store.Prop(body, "chequeIds")?.DeepClone() }));
        });

        // {ids}: the supplier's entries the payment order being drafted settles.
        app.MapPost("/api/ordenes-pago/ctactes", async (HttpContext ctx) =>
        {
            var ids = Ids(Store.Prop(await ReadBody(ctx), "ids"));
            store.DeleteWhere("ordenes-pago/ctactes", _ => true);
            foreach (var id in ids) store.Add("ordenes-pago/ctactes", new JsonObject { ["idCtacte"] = id });
            return Results.Json(new JsonObject { ["success"] = true });
        });

        // The payment orders, newest first.
        app.MapGet("/api/ordenes-pago", () => Results.Json(new JsonArray(Ordenes(store)
            .OrderByDescending(o => Store.Text(Store.Prop(o, "fecha")), StringComparer.Ordinal).ToArray<JsonNode?>())));

        // {idCliente, observacion, ctaCteIds}: a receipt of the pending payments, numbered per point
        // of sale, with the withholdings loaded for it; it settles the customer's chosen entries.
        app.MapPost("/api/recibos", async (HttpContext ctx) =>
        {
            var body = await ReadBody(ctx);
            var cliente = store.Get("clientes", (long)Num(body, "idCliente"));
            if (cliente == null) return Results.Json(Fail("Cliente inexistente"), statusCode: 400);
            var retenciones = store.List("ordenes-pago/movimientos-impuestos");
            var total = store.List("pagos").Sum(p => Num(p, "importe"));
            var impuestos = retenciones.Sum(r => Num(r, "importe"));
            var pv = Num(Movimientos.Puesto(store, ctx, null), "pv");
            var recibo = Emitir(store, ctx, "recibos", new JsonObject
            {
                ["fecha"] = DateTime.Now.ToString("s", CultureInfo.InvariantCulture), ["pv"] = pv,
                ["numero"] = Movimientos.Siguiente(store, "recibos", pv, Num),
                ["neto"] = total - impuestos, ["impuestos"] = impuestos, ["total"] = total, ["observacion"] = Store.Text(Store.Prop(body, "observacion"))
            }, cliente, "RC");
            foreach (var retencion in retenciones)
            {
                retencion.Remove("id");
                retencion["idMovimiento"] = Store.IdOf(recibo);
                retencion["baja"] = false;
                store.Add("movimientos_impuestos", retencion);
            }
            store.DeleteWhere("ordenes-pago/movimientos-impuestos", _ => true);
            Imputar(store, recibo, Ids(Store.Prop(body, "ctaCteIds")), total);
            return Ok(new JsonObject { ["id"] = Store.IdOf(recibo), ["numero"] = Store.Prop(recibo, "numero")?.DeepClone() });
        });
    }

    /// <summary>The payment orders: the seed's (in `movimientos`) and the new ones; the next
    /// order's number follows theirs.</summary>
    internal static IEnumerable<JsonObject> Ordenes(Store store) => store.List("movimientos")
        .Where(m => Store.Text(Store.Prop(m, "tipoMov")) == "OP" && Store.Text(Store.Prop(m, "baja")) != "true").Concat(store.List("ordenes-pago"));

    /// <summary>A new payment order to the supplier: its total, net and reason as a voucher's; its
    /// third-party cheques are those it names and those its payments hand over; it settles the
    /// entries chosen for it.</summary>
    internal static JsonObject OrdenPago(Store store, HttpContext ctx, JsonObject orden, JsonObject proveedor)
    {
        Store.Set(orden, "total", Store.Prop(orden, "importeTotal")?.DeepClone());
        Store.Set(orden, "neto", Store.Prop(orden, "importeNeto")?.DeepClone());
        Store.Set(orden, "observacion", Store.Text(Store.Prop(orden, "motivo")));
        var added = Emitir(store, ctx, "ordenes-pago", orden, proveedor, "OP", Ids(Store.Prop(orden, "chequesTercerosIds")));
        Imputar(store, added, store.List("ordenes-pago/ctactes").Select(c => (long)Num(c, "idCtacte")), Num(orden, "importeTotal"));
        store.DeleteWhere("ordenes-pago/ctactes", _ => true);
        return added;
    }

    /// <summary>Stores the voucher of the cli/prov under the next voucher id with the pending
    /// payments, then closes what those payments entered.</summary>
    private static JsonObject Emitir(Store store, HttpContext ctx, string coleccion, JsonObject comprobante, JsonObject cliprov, string tipo, IEnumerable<long>? chequesTerceros = null)
    {
        var pagos = store.List("pagos");
        var id = Movimientos.NextId(store);
        Movimientos.Cobrar(store, id);
        Store.Set(comprobante, "tipoMov", tipo);
        Store.Set(comprobante, "tipo", tipo);
        Store.Set(comprobante, "letra", "X");
        Store.Set(comprobante, "idCliProv", Store.IdOf(cliprov));
        Store.Set(comprobante, "nombre", Store.Text(Store.Prop(cliprov, "nombre")));
        Store.Set(comprobante, "opeNombre", Store.Text(Claims(ctx)["operadorNombre"]));
        var added = store.Add(coleccion, comprobante, id);
        Cerrar(store, added, pagos, chequesTerceros);
        return added;
    }

    /// <summary>The voucher's payments' own cheques become own cheques issued with it, their
    /// transfers take it, and the third-party cheques they hand over (and those named) become used
    /// in it.</summary>
    internal static void Cerrar(Store store, JsonObject comprobante, List<JsonObject> pagos, IEnumerable<long>? chequesTerceros = null)
    {
        var idsPagos = pagos.Select(p => Store.IdOf(p) ?? 0).ToHashSet();
        bool DeSusPagos(JsonObject fila) => idsPagos.Contains((long)Num(fila, "idPago"));
        var datos = new JsonObject
        {
            ["tipo"] = Store.Text(Store.Prop(comprobante, "tipo")), ["letra"] = Store.Text(Store.Prop(comprobante, "letra")),
            ["pv"] = Num(comprobante, "pv"), ["numero"] = Num(comprobante, "numero"),
            ["cliprov"] = Store.Text(Store.Prop(comprobante, "nombre")), ["nombreCliente"] = Store.Text(Store.Prop(comprobante, "nombre")),
            ["idMovimiento"] = Store.IdOf(comprobante)
        };
        foreach (var cheque in store.List("cheques").Where(DeSusPagos))
        {
            var propio = Store.Clone(datos);
            foreach (var campo in new[] { "fecha", "fechaCobro", "nroCheque", "importe" }) propio[campo] = Store.Prop(cheque, campo)?.DeepClone();
            propio["banco"] = Store.Text(Store.Prop(cheque, "nombreBanco"));
            store.Add("cheques/propios", propio);
        }
        store.DeleteWhere("cheques", DeSusPagos);
        foreach (var transferencia in store.List("transferencias").Where(DeSusPagos))
            store.Update("transferencias", Store.IdOf(transferencia), Store.Clone(datos));
        foreach (var idCheque in pagos.SelectMany(p => Ids(Store.Prop(p, "chequeIds"))).Concat(chequesTerceros ?? []).Distinct())
        {
            if (store.Get("cheques/terceros/disponibles", idCheque) is not { } cheque) continue;
            store.DeleteWhere("cheques/terceros/disponibles", c => Store.IdOf(c) == idCheque);
            foreach (var (campo, dato) in new[] { ("tipoPago", "tipo"), ("letraPago", "letra"), ("pvPago", "pv"), ("numeroPago", "numero"), ("idMovimientoPago", "idMovimiento") })
                cheque[campo] = datos[dato]?.DeepClone();
            store.Add("cheques/terceros/usados", cheque, idCheque);
        }
    }

    /// <summary>Settles the cli/prov's chosen pending entries with the voucher; what the amount
    /// differs from them stays on the account as an entry of the voucher (a credit when it pays
    /// more, as a payment on account does).</summary>
    private static void Imputar(Store store, JsonObject comprobante, IEnumerable<long> elegidas, decimal importe)
    {
        var id = Store.IdOf(comprobante);
        var idCliprov = Num(comprobante, "idCliProv");
        var ids = elegidas.ToHashSet();
        var saldadas = store.List("ctas-ctes").Where(c => ids.Contains(Store.IdOf(c) ?? 0) && Num(c, "idCliprov") == idCliprov
            && Store.Text(Store.Prop(c, "estado")) != "true").ToList();
        foreach (var entrada in saldadas)
            store.Update("ctas-ctes", Store.IdOf(entrada), new JsonObject { ["estado"] = true, ["idRecibo"] = id });
        var diferencia = saldadas.Sum(c => Num(c, "importe")) - importe;
        if (diferencia != 0)
            store.Add("ctas-ctes", new JsonObject
            {
                ["idCliprov"] = idCliprov, ["idMovimiento"] = id, ["idRecibo"] = id, ["fecha"] = Store.Text(Store.Prop(comprobante, "fecha")),
                ["fechaVencimiento"] = Store.Text(Store.Prop(comprobante, "fecha")), ["cuota"] = 1, ["importe"] = diferencia, ["estado"] = false, ["ready"] = true
            });
    }

    private static IResult PaginaPago(Store store, string coleccion, long idPago, string total, string cuentas)
    {
        var filas = store.List(coleccion).Where(f => Num(f, "idPago") == idPago).ToList();
        return Ok(new JsonObject
        {
            [coleccion] = new JsonArray(filas.ToArray<JsonNode?>()),
            [cuentas] = new JsonArray(store.List("cuentasbancarias").ToArray<JsonNode?>()),
            ["bancos"] = new JsonArray(store.List("bancos").ToArray<JsonNode?>()),
            ["totalAPagar"] = Num(store.Get("pagos", idPago), "importe"),
            [total] = filas.Sum(f => Num(f, "importe"))
        });
    }

    private static async Task<IResult> AlPago(HttpContext ctx, Store store, string coleccion, string campoCuenta, long? idPago)
    {
        if (await ReadBody(ctx) is not { } fila) return Results.Json(Fail("Se esperaba un objeto JSON"), statusCode: 400);
        if (idPago != null) Store.Set(fila, "idPago", idPago);
        var cuenta = store.Get("cuentasbancarias", (long)Num(fila, campoCuenta));
        if (cuenta == null || store.Get("pagos", (long)Num(fila, "idPago")) == null)
            return Results.Json(Fail("Cuenta bancaria o pago inexistente"), statusCode: 400);
        if (Store.Prop(fila, "fecha") == null) fila["fecha"] = DateTime.Now.ToString("s", CultureInfo.InvariantCulture);
        foreach (var (campo, deCuenta) in new[] { ("nombreBanco", "bancoNombre"), ("nombre", "bancoNombre"), ("nombreCuentaBancaria", "descripcion"), ("descripcion", "descripcion"), ("nroCuenta", "nroCuenta") })
            Store.Set(fila, campo, Store.Text(Store.Prop(cuenta, deCuenta)));
        var added = store.Add(coleccion, fila);
        return Results.Json(new JsonObject { ["success"] = true, ["data"] = Store.IdOf(added) });
    }

    private static IEnumerable<long> Ids(JsonNode? lista) =>
        (lista as JsonArray ?? new JsonArray()).Select(n => long.Parse(Store.Text(n) ?? "0", NumberStyles.Number, CultureInfo.InvariantCulture)).ToList();
}
