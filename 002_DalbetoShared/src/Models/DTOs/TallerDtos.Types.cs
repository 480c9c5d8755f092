namespace Dalbeto.Shared.Models.DTOs
{
    // ---------------------------------------------------------------
    // CONSTANTES
    // ---------------------------------------------------------------

    public static class TallerTipos
    {
        /// <summary>
        /// These values are uppercase, while TallerFacturaTipos uses lowercase, so do not mix the
        /// two sets.
        /// </summary>
        public const string Taller = "TALLER";
        public const string Domicilio = "DOMICILIO";
    }

    // Tipo de cada factura emitida para una orden: seña o saldo final.
    public static class TallerFacturaTipos
    {
        public const string Sena = "sena";
        public const string Saldo = "saldo";
    }
}
