// Part of the back-end stand-in (see Program.cs), not the real server: what a signed-in user does
// to their own account: add a company (with the operator it is entered with) and switch a user
// category's permissions. Everything is computed from what the store holds.
using System.Globalization;
using System.Text.Json.Nodes;
using static ApiServer.Program;

namespace ApiServer;

internal static class Cuenta
{
    public static void Map(WebApplication app, Store store)
    {
        // A company of the signed-in user from its commercial data, and its first operator: an
        // administrator on the store's first point of sale, deposit, price list and currency, with a
        // key no other operator has. The real server mails that key to the user; the stand-in sends
        // no mail and writes the message on its console. Answers the company's id.
        app.MapPost("/api/datos-comercio", async (HttpContext ctx) =>
        {
            if (await ReadBody(ctx) is not { } empresa) return Results.Json(Fail("Se esperaba un objeto JSON"), statusCode: 400);
            var claims = Claims(ctx);
            Store.Set(empresa, "usuario", claims["userId"]?.DeepClone());
            // The company lists read the CUIT as text.
            Store.Set(empresa, "cuit", Store.Text(Store.Prop(empresa, "cuit")));
            var id = Store.IdOf(store.Add("empresas", empresa))!.Value;
            store.Update("empresas", id, new JsonObject { ["empresa"] = id });

            var claves = store.List("operador").Select(o => Store.Text(Store.Prop(o, "clave"))).ToHashSet();
            string clave;
            do clave = Random.Shared.Next(1000, 10000).ToString(CultureInfo.InvariantCulture); while (claves.Contains(clave));
            JsonNode? Primero(string coleccion) => store.List(coleccion).Select(r => Store.Prop(r, "id")?.DeepClone()).FirstOrDefault();
            store.Add("operador", new JsonObject
            {
                ["nombre"] = "Administrador", ["clave"] = clave, ["categoria"] = 2,
                ["categoriaNombre"] = Store.Text(Store.Prop(store.Get("categorias_usuarios", 2), "nombre")),
                ["empresa"] = id, ["idPv"] = Primero("puestos"), ["idDeposito"] = Primero("depositos"),
                ["idListaPrecios"] = Primero("listas_precios"), ["idMoneda"] = Primero("monedas"), ["tema"] = "light", ["baja"] = false
            });
            Console.WriteLine($"[correo a {Store.Text(claims["email"])}] La empresa \"{Store.Text(Store.Prop(empresa, "nombre"))}\" fue creada. " +
                              $"Ingrese con el operador Administrador, clave {clave}.");
            return Results.Json(new JsonObject { ["success"] = true, ["data"] = id });
        });

        // {categoriaId, grupo, numero}: a granted (S) permission of the category becomes denied (N)
        // and the other way round; one without a row counts as granted. Answers the new state.
        app.MapPost("/api/permisos/toggle", async (HttpContext ctx) =>
        {
            var body = await ReadBody(ctx);
            long Campo(string nombre) => long.TryParse(Store.Text(Store.Prop(body, nombre)), NumberStyles.Number, CultureInfo.InvariantCulture, out var n) ? n : 0;
            var (categoria, grupo, numero) = (Campo("categoriaId"), Campo("grupo"), Campo("numero"));
            bool Es(JsonObject p, string campo, long valor) => Store.Text(Store.Prop(p, campo)) == valor.ToString(CultureInfo.InvariantCulture);
            var fila = store.FindWhere("permisos", p => Es(p, "categoria", categoria) && Es(p, "grupo", grupo) && Es(p, "numero", numero));
            var estado = fila != null && Store.Text(Store.Prop(fila, "permiso")) != "S" ? "S" : "N";
            if (fila != null)
                store.Update("permisos", Store.IdOf(fila), new JsonObject { ["permiso"] = estado });
            else
            {
                var claims = Claims(ctx);
                store.Add("permisos", new JsonObject
                {
                    ["categoria"] = categoria, ["empresa"] = claims["empresaId"]?.DeepClone(), ["grupo"] = grupo,
                    ["numero"] = numero, ["permiso"] = estado, ["usuario"] = claims["userId"]?.DeepClone()
                });
            }
            return Ok(estado);
        });
    }
}
