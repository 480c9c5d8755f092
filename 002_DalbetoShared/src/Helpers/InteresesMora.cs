/*
 * Computes late interest and a penalty on an unpaid balance as simple daily interest.
 * InteresesMoraConfig holds the switches, grace days and monthly percentages. Calcular reads it
 * with a due date, balance and calculation date and returns an immutable InteresCalculado with the
 * days late and both amounts rounded to cents, whose Total adds them.
 */
using System;

namespace Dalbeto.Shared.Helpers
{
    /// <summary>
    /// Config de intereses de mora (tabla interesesmora).
    /// </summary>
    public class InteresesMoraConfig
    {
        public bool Activo { get; set; }
        public decimal PorcentajeMensual { get; set; }
        public int DiasGracia { get; set; }
        public bool PunitoriosActivo { get; set; }
        public int PunitoriosDias { get; set; }
        public decimal PunitoriosPorcentajeMensual { get; set; }
    }

    /// <summary>
    /// Resultado del cálculo de intereses de un comprobante según la cantidad
    /// de días de mora.
    /// </summary>
    public readonly struct InteresCalculado
    {
        public InteresCalculado(int diasMora, decimal interes, decimal punitorio)
        {
            DiasMora = diasMora;
            Interes = interes;
            Punitorio = punitorio;
        }

        public int DiasMora { get; }
        public decimal Interes { get; }
        public decimal Punitorio { get; }
        public decimal Total => Interes + Punitorio;
        public static InteresCalculado Cero => new InteresCalculado(0, 0m, 0m);
    }

    /// <summary>
    /// Cálculo de moras y punitorios.
    /// </summary>
    public static class InteresesMora
    {
        public static readonly decimal DiasDelMes = 30m;

        /// <summary>
        /// Base del cálculo: saldo impago del comprobante al aplicar intereses.
        /// </summary>
        public static InteresCalculado Calcular(
            InteresesMoraConfig config,
            DateTime? fechaVencimiento,
            decimal saldo,
            DateTime fechaCalculo)
        {
            if (config == null || !config.Activo || saldo <= 0m || !fechaVencimiento.HasValue)
                return InteresCalculado.Cero;

            // Only calendar dates count, so times of day are ignored; paying on or before the due
            // date gives Cero.
            var dias = (int)(fechaCalculo.Date - fechaVencimiento.Value.Date).TotalDays;
            if (dias <= 0)
                return InteresCalculado.Cero;

            var diasGracia = Math.Max(0, config.DiasGracia);
            // Within the grace period the days are still reported with zero amounts; past it,
            // interest runs over all days since the due date, not only those past the grace.
            if (dias <= diasGracia)
                return new InteresCalculado(dias, 0m, 0m);

            // Example: balance 1000, 3% monthly, 45 days late gives 1000 × 0.03 / 30 × 45 = 45.00.
            var interes = Redondear(saldo * (config.PorcentajeMensual / 100m) / DiasDelMes * dias);

            decimal punitorio = 0m;
            if (config.PunitoriosActivo && config.PunitoriosPorcentajeMensual > 0m)
            {
                // With 45 days late and PunitoriosDias 30 the penalty uses 15 days; a negative
                // setting counts as 0.
                var diasPunitorio = dias - Math.Max(0, config.PunitoriosDias);
                if (diasPunitorio > 0)
                    punitorio = Redondear(saldo * (config.PunitoriosPorcentajeMensual / 100m) / DiasDelMes * diasPunitorio);
            }

            return new InteresCalculado(dias, interes, punitorio);
        }

        private static decimal Redondear(decimal valor)
        {
            return Math.Round(valor, 2, MidpointRounding.AwayFromZero);
        }
    }
}
