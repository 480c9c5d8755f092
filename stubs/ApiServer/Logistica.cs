// Part of the back-end stand-in (see Program.cs), not the real server: the creation of route
// sheets, delivery notes and parking entries, which the generic route would store as sent; here
// each gets what the server fills in from the records held (puestos, operador, vehiculos,
// hojasruta, remitos-carnicos / remitos-harineros, estacionamiento, estacionamiento_tipos_vehiculo).
// Lists, reads and deletes of these collections are the generic routes'.
using System.Globalization;
using System.Text.Json.Nodes;
using static ApiServer.Program;

namespace ApiServer;

internal static class Logistica
{
    public static void Map(WebApplication app, Store store)
    {
        static long Num(JsonObject? o, string field) =>
            long.TryParse(Store.Text(Store.Prop(o, field)), NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) ? n : 0;
        static string? Nombre(JsonObject? o) => Store.Text(Store.Prop(o, "nombre"));
        static IResult Creado(JsonObject added) => Results.Json(new JsonObject { ["success"] = true, ["id"] = Store.IdOf(added), ["data"] = added });

        // A new route sheet: in the signed-in operator's point of sale unless pv is sent, under that
        // point of sale's next number unless numero is sent, open (estado A), with its driver's and
        // vehicle's names. It starts without stops: the edit page assigns the movements.
        app.MapPost("/api/hojasruta", async (HttpContext ctx) =>
        {
            if (await ReadBody(ctx) is not { } hoja) return Results.Json(Fail("Se esperaba un objeto JSON"), statusCode: 400);
            foreach (var lista in hoja.Select(p => p.Key).Where(k => k is "movimientosAsignados" or "clientesCobranza").ToList())
                hoja.Remove(lista);
            if (Store.Prop(hoja, "pv") == null)
                Store.Set(hoja, "pv", Num(store.Get("puestos", Num(Claims(ctx), "puestoVentaId")), "pv"));
            if (Store.Prop(hoja, "numero") == null)
                Store.Set(hoja, "numero", Movimientos.Siguiente(store, "hojasruta", Num(hoja, "pv"), Num));
            Store.Set(hoja, "choferNombre", Nombre(store.Get("operador", Num(hoja, "idOperador"))));
            Store.Set(hoja, "vehiculoDescripcion", Nombre(store.Get("vehiculos", Num(hoja, "idVehiculo"))));
            Store.Set(hoja, "estado", "A");
            Store.Set(hoja, "cantParadas", 0);
            Store.Set(hoja, "cantResueltas", 0);
            return Creado(store.Add("hojasruta", hoja));
        });

        // A new delivery note: the next number of its point of sale, of the signed-in company,
        // pending emission (PEM) with that state in its history.
        app.MapPost("/api/{kind:regex(^remitos-(carnicos|harineros)$)}", async (HttpContext ctx, string kind) =>
        {
            if (await ReadBody(ctx) is not { } remito) return Results.Json(Fail("Se esperaba un objeto JSON"), statusCode: 400);
            // Times in the server's local clock, without offset, as the client keeps them.
            var ahora = DateTime.Now.ToString("s", CultureInfo.InvariantCulture);
            Store.Set(remito, "idEmpresa", Num(Claims(ctx), "empresaId"));
            Store.Set(remito, "nroRemito", Movimientos.Siguiente(store, kind, Num(remito, "puntoVenta"), Num, campoPv: "puntoVenta", campoNumero: "nroRemito"));
            Store.Set(remito, "estado", "PEM");
            Store.Set(remito, "fechaCreacion", ahora);
            Store.Set(remito, "estados", new JsonArray(new JsonObject { ["estado"] = "PEM", ["fecha"] = ahora }));
            return Creado(store.Add(kind, remito));
        });

        // A vehicle entering the parking lot: its plate in capitals, now, and the name of its
        // vehicle type (idArticuloVariacion is the type's id, the article its stay is billed by).
        // A plate already in the lot is refused, as the app's offline entry does. Leaving is the
        // generic DELETE.
        app.MapPost("/api/estacionamiento", async (HttpContext ctx) =>
        {
            if (await ReadBody(ctx) is not { } body) return Results.Json(Fail("Se esperaba un objeto JSON"), statusCode: 400);
            var patente = Store.Text(Store.Prop(body, "patente"))?.Trim().ToUpperInvariant();
            if (!string.IsNullOrEmpty(patente) && store.FindWhere("estacionamiento", e => Store.Text(Store.Prop(e, "patente")) == patente) != null)
                return Results.Json(Fail("Ya existe un vehículo con esa patente en el estacionamiento"), statusCode: 409);
            var idTipo = Store.Prop(body, "idArticuloVariacion") == null ? (long?)null : Num(body, "idArticuloVariacion");
            return Creado(store.Add("estacionamiento", new JsonObject
            {
                ["fecha"] = DateTime.Now.ToString("s", CultureInfo.InvariantCulture),
                ["patente"] = patente,
                ["idArticuloVariacion"] = idTipo,
                ["tipoVehiculo"] = idTipo == null ? null : Nombre(store.Get("estacionamiento_tipos_vehiculo", idTipo.Value)),
                ["baja"] = false
            }));
        });
    }
}
