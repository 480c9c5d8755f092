namespace Dalbeto.Shared.Models.DTOs
{
    /// <summary>
    /// Datos de la página "Depósitos": puesto del cajero + cuentas bancarias.
    /// </summary>
    public class DepositoBancarioPageDataDto
    {
        public long IdPuesto { get; set; }

        public long? Pv { get; set; }

        public long? AgrupadorCaja { get; set; }

        public long? IdCaja { get; set; }

        public decimal SaldoCajaEfectivo { get; set; }

        /// <summary>
        /// This starts as an empty list, so it is never null when the member is absent from the
        /// JSON.
        /// </summary>
        public List<CuentaBancariaDropdownDto> CuentasBancarias { get; set; } = new();
    }
}
