/*
 * Collects the relative URL paths of the HTTP API as string constants, grouped by area in nested
 * static classes. Helper methods interpolate an id or other argument into the group's path. None
 * of the paths has a leading slash.
 */
namespace Dalbeto.Shared.Constants
{
    /// <summary>
    /// The literals in the nested classes repeat the "api" prefix instead of building on this Base,
    /// and most helpers build on their own group's Base, so changing one Base moves only the routes
    /// built from it.
    /// </summary>
    public static class ApiRoutes
    {
        // Base
        public const string Base = "api";

        // Artículos
        public static class Articulos
        {
            public const string Base = "api/articulos";
            /// <summary>
            /// Interpolation formats the decimal with the current culture and keeps its scale:
            /// ById(42m) gives "api/articulos/42", 42.0m gives "api/articulos/42.0", and a culture
            /// with a decimal comma gives "42,0". The same holds for every decimal helper below.
            /// </summary>
            public static string ById(decimal id) => $"{Base}/{id}";
            public static string Precios(decimal id) => $"{Base}/{id}/precios";
            public static string Stock(decimal id) => $"{Base}/{id}/stock";
        }

        // Clientes
        public static class Clientes
        {
            public const string Base = "api/clientes";
            public static string ById(decimal id) => $"{Base}/{id}";
            public static string CuentaCorriente(decimal id) => $"{Base}/{id}/cuenta-corriente";
            /// <summary>
            /// The cuit text goes into the path as given, without URL encoding or removal of
            /// dashes, so "20-12345678-6" keeps its dashes in the path.
            /// </summary>
            public static string ValidarCuit(string cuit) => $"api/clientes/validar-cuit/{cuit}";
        }

        // Movimientos (Facturas, Remitos, Presupuestos, etc)
        public static class Movimientos
        {
            public const string Base = "api/movimientos";
            public static string ById(decimal id) => $"{Base}/{id}";
            public static string Renglones(decimal id) => $"{Base}/{id}/renglones";
        }

        // Facturación
        public static class Facturacion
        {
            public const string Base = "api/facturacion";
            public const string Emitir = "api/facturacion/emitir";
            public const string AfipStatus = "api/facturacion/ticket-afip-status";
            public const string GenerarQR = "api/facturacion/generar-qr";
            /// <summary>
            /// UltimoNumero("A", 3) gives "api/facturacion/ultimo-numero/A/3"; the int pv is
            /// written without padding.
            /// </summary>
            public static string UltimoNumero(string tipo, int pv) => $"{Base}/ultimo-numero/{tipo}/{pv}";
        }

        // Reportes
        public static class Reportes
        {
            public const string Base = "api/reportes";
            public const string Ventas = "api/reportes/ventas";
            public const string Stock = "api/reportes/stock";
            public static string FacturaPdf(decimal id) => $"{Base}/factura/{id}/pdf";
            /// <summary>
            /// Puts the id after the segment, unlike Clientes.CuentaCorriente, which gives
            /// "api/clientes/{id}/cuenta-corriente".
            /// </summary>
            public static string CuentaCorriente(decimal clienteId) => $"{Base}/cuenta-corriente/{clienteId}";
        }

        // Autenticación
        public static class Auth
        {
            public const string Login = "api/auth/login";
            public const string Refresh = "api/auth/refresh";
            public const string Logout = "api/auth/logout";
            public const string Empresas = "api/auth/empresas";
            public const string SelectEmpresa = "api/auth/select-empresa";  // Legacy login empresa
            public const string SelectOperador = "api/auth/select-operador"; // New operador selection
        }

        // Cajas
        public static class Cajas
        {
            public const string Base = "api/cajas";
            public const string Actual = "api/cajas/actual";
            public const string Ingreso = "api/cajas/ingreso";
            public const string Egreso = "api/cajas/egreso";
            public const string Cierre = "api/cajas/cierre";
            public const string Totales = "api/cajas/totales";
        }

        // Stock
        public static class Stock
        {
            public const string Base = "api/stock";
            public const string Ajuste = "api/stock/ajuste";
            public const string Transferencia = "api/stock/transferencia";
        }
    }
}
