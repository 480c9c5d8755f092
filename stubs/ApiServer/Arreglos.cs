// Part of the back-end stand-in (see Program.cs), not the real server: routes whose generic
// answer the screens read wrongly. The customer-type lookup gives each type its code, a new note
// takes its date and operator, and a deleted route sheet frees its stops. Everything is computed
// from what the store holds.
using System.Globalization;
using System.Text.Json.Nodes;
using static ApiServer.Program;

namespace ApiServer;

internal static class Arreglos
{
    public static void Map(WebApplication app, Store store)
    {
        // The customer import binds a type's codigo and sends it back as tipoClienteLegacyId.
        app.MapGet("/api/lookup/tipos-cliente", () => Results.Json(new JsonArray(store.List("tipo_cliprov").Select(t =>
        {
            t["codigo"] = Store.Text(Store.Prop(t, "legacyId"));
            return (JsonNode?)t;
        }).ToArray())));

        // A note is sent with its text alone; it is dated now and signed by the operator.
        app.MapPost("/api/notas", async (HttpContext ctx) =>
        {
            if (await ReadBody(ctx) is not { } nota) return Results.Json(Fail("Se esperaba un objeto JSON"), statusCode: 400);
            var claims = Claims(ctx);
            Store.Set(nota, "fecha", DateTime.Now.ToString("s", CultureInfo.InvariantCulture));
            Store.Set(nota, "idOperador", claims["operadorId"]?.DeepClone());
            Store.Set(nota, "operadorNombre", claims["operadorNombre"]?.DeepClone());
            var added = store.Add("notas", nota);
            return Results.Json(new JsonObject { ["success"] = true, ["id"] = Store.IdOf(added), ["data"] = added });
        });

        // A deleted sheet takes its stops with it, so their sales can go on another sheet.
        app.MapDelete("/api/hojasruta/{id:long}", (long id) =>
        {
            if (store.DeleteWhere("hojasruta", h => Store.IdOf(h) == id) == 0) return NotFound();
            store.DeleteWhere("hojasruta_paradas", p => Store.Text(Store.Prop(p, "idHojaRuta")) == id.ToString(CultureInfo.InvariantCulture));
            return Results.Json(new { success = true });
        });
    }
}
