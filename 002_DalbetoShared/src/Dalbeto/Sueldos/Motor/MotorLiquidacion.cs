/*
 * Computes one employee's payroll for a period. Liquidar seeds a ContextoLiquidacion with
 * calendar, age, family, history and employee-supplied variables. It then walks the repository's
 * ordered concepts, evaluating each one's condition, value and quantity expressions and turning
 * each passing concept into a rounded line. After every line, the running totals per type and the
 * line's amount are written into the same context that later concepts are evaluated against.
 * ResultadoLiquidacion gathers the lines and final totals and derives net pay and total cost from
 * them.
 */
using System;
using System.Collections.Generic;
using Dalbeto.Sueldos.Expresiones;
using Dalbeto.Sueldos.Modelos;

namespace Dalbeto.Sueldos.Motor;

/// <summary>
/// The amount goes only into the column that matches Tipo and every other column stays 0; a concept
/// of type Ninguno has all six columns at zero.
/// </summary>
public sealed class RenglonLiquidado
{
    public int Concepto { get; init; }
    public string Nombre { get; init; } = "";
    public TipoConcepto Tipo { get; init; }
    public decimal Unidades { get; init; }
    public decimal Base { get; init; }
    public decimal Haberes { get; init; }
    public decimal Retenciones { get; init; }
    public decimal Asignaciones { get; init; }
    public decimal Deducciones { get; init; }
    public decimal Otros { get; init; }
    public decimal Contribuciones { get; init; }
}

public sealed class ResultadoLiquidacion
{
    public string Legajo { get; init; } = "";
    public int TipoLiquidacion { get; init; }
    public DateTime Periodo { get; init; }
    public List<RenglonLiquidado> Renglones { get; } = new();
    public decimal TotalHaberes { get; set; }
    public decimal TotalRetenciones { get; set; }
    public decimal TotalAsignaciones { get; set; }
    public decimal TotalDeducciones { get; set; }
    public decimal TotalOtros { get; set; }
    public decimal TotalContribuciones { get; set; }

    /// <summary>
    /// Contributions are left out of net pay: with haberes 1000, asignaciones 100, retenciones 170
    /// and deducciones 30, Neto is 900.
    /// </summary>
    public decimal Neto => TotalHaberes + TotalAsignaciones + TotalOtros - TotalRetenciones - TotalDeducciones;
    /// <summary>
    /// This simplifies to haberes plus asignaciones plus otros plus contribuciones; in the Neto
    /// example with contribuciones 250, the cost is 1350.
    /// </summary>
    public decimal CostoLaboralTotal => Neto + TotalRetenciones + TotalDeducciones + TotalContribuciones;
}

public sealed class MotorLiquidacion
{
    private readonly Evaluador _eval;
    private readonly RepositorioDatos _datos;

    public MotorLiquidacion(RepositorioDatos datos, Evaluador? evaluador = null)
    {
        _datos = datos;
        _eval = evaluador ?? new Evaluador();
    }

    public ResultadoLiquidacion Liquidar(EmpleadoDef empleado, int tipoLiquidacion, DateTime fechaLiquidacion, DateTime? fechaReferenciaEdades = null,
                                         IEnumerable<RenglonHistoricoMensual>? historialMensual = null)
    {
        // When no reference date is given, ages and seniority depend on the day the code runs.
        DateTime corte = fechaReferenciaEdades ?? DateTime.Today;
        ContextoLiquidacion ctx = new(_eval, _datos, empleado);

        // Estadisticas sobre historial mensual
        double maxLiq = 0, minLiq = 0, maxLiq2 = 0, minLiq2 = 0, suma = 0;
        if (historialMensual != null)
        {
            foreach (RenglonHistoricoMensual r in historialMensual)
            {
                // The amount of a history row is its units times its haberes column. Rows with a
                // concept code of 200 or more are skipped entirely, including from the sum.
                double importe = (double)(r.Unidades * r.Haberes);
                if (r.Concepto >= 200) { continue; }
                // Months 1 to 6 feed the first min/max pair and later months feed the second. Zero
                // doubles as "unset", so a zero amount never sticks as the minimum and negative
                // amounts never become the maximum. For example, 500 in month 2 and 300 in month 4
                // give MAXIMOSR1 500 and MINIMOSR1 300.
                if (r.Mes <= 6) { if (maxLiq < importe) { maxLiq = importe; } if (minLiq > importe || minLiq == 0) { minLiq = importe; } }
                else { if (maxLiq2 < importe) { maxLiq2 = importe; } if (minLiq2 > importe || minLiq2 == 0) { minLiq2 = importe; } }
                suma += importe;
            }
        }

        ctx.SetVariable("LIQUIDACION", tipoLiquidacion);
        ctx.SetVariable("MES", fechaLiquidacion.Month);
        ctx.SetVariable("BASICO", (double)empleado.Basico);
        // Only "M", in any case, gives 0; every other value, including empty, gives 1.
        ctx.SetVariable("SEXO", empleado.Sexo.Equals("M", StringComparison.OrdinalIgnoreCase) ? 0 : 1);
        // Whole years counted up to the cut date; a missing date gives 0.
        ctx.SetVariable("EDAD", empleado.FechaNacimiento is { } fn ? CalcEdad(fn, corte) : 0);
        ctx.SetVariable("ANTIGUEDAD", empleado.FechaIngreso is { } fi ? CalcEdad(fi, corte) : 0);
        // ECIVIL and the three PROMEDIO variables are always published as 0.
        ctx.SetVariable("ECIVIL", 0d);
        // Dates are exposed as day counts from SerialClarion, and a missing date is 0.
        ctx.SetVariable("FECHA_INGRESO", SerialClarion(empleado.FechaIngreso));
        ctx.SetVariable("FECHA_EGRESO", SerialClarion(empleado.FechaEgreso));
        ctx.SetVariable("FECHA_NAC", SerialClarion(empleado.FechaNacimiento));
        ctx.SetVariable("FECHA_LIQUI", SerialClarion(fechaLiquidacion));
        ctx.SetVariable("SUMASR", suma);
        ctx.SetVariable("MINIMOSR1", minLiq);
        ctx.SetVariable("MAXIMOSR1", maxLiq);
        ctx.SetVariable("MINIMOSR2", minLiq2);
        ctx.SetVariable("MAXIMOSR2", maxLiq2);
        ctx.SetVariable("PROMEDIOSR", 0d);
        ctx.SetVariable("PROMEDIOS1", 0d);
        ctx.SetVariable("PROMEDIOS2", 0d);

        int esposa = 0, hijos = 0, hijosEsc = 0, hijosDis = 0, adherentes = 0;
        // Every family record counts as an adherent. The spouse flag needs an "Esposo/a" record
        // with sex F, and children count regardless of sex, with schooled and disabled as subsets
        // of them.
        foreach (FamiliarDef f in _datos.FamiliaresDe(empleado.Legajo))
        {
            adherentes++;
            bool eseEsposa = string.Equals(f.Parentezco.Trim(), "Esposo/a", StringComparison.OrdinalIgnoreCase);
            bool eseHijo = string.Equals(f.Parentezco.Trim(), "Hijo/a", StringComparison.OrdinalIgnoreCase);
            if (eseEsposa && f.Sexo.Equals("F", StringComparison.OrdinalIgnoreCase)) esposa = 1;
            if (eseHijo) hijos++;
            if (eseHijo && f.Escolarizado) hijosEsc++;
            if (eseHijo && f.Discapacitado) hijosDis++;
        }
        ctx.SetVariable("ESPOSA", esposa);
        ctx.SetVariable("HIJO", hijos);
        ctx.SetVariable("HIJOESC", hijosEsc);
        ctx.SetVariable("HIJODIS", hijosDis);
        ctx.SetVariable("ADHERENTE", adherentes);

        // Novedades: variables del empleado
        foreach (KeyValuePair<string, double> kv in empleado.VariablesNumericas)
        {
            ctx.SetVariable(kv.Key, kv.Value);
        }
        // Novedades de texto
        foreach (KeyValuePair<string, string> kv in empleado.VariablesTexto)
        {
            ctx.SetVariableTexto(kv.Key, kv.Value);
        }

        // Periodo is normalized to the first day of the liquidation month.
        ResultadoLiquidacion res = new()
        {
            Legajo = empleado.Legajo,
            TipoLiquidacion = tipoLiquidacion,
            Periodo = new DateTime(fechaLiquidacion.Year, fechaLiquidacion.Month, 1)
        };

        decimal totH = 0, totR = 0, totA = 0, totD = 0, totOt = 0, totC = 0;
        foreach (ConceptoDef c in _datos.ConceptosOrdenados)
        {
            Valor cond = _eval.Evaluar(c.Condicion, ctx);
            // The condition must evaluate to 1 within 1e-9; a result of 0, 2 or anything else
            // skips the concept.
            if (!EsUno(cond)) { continue; }
            double valor = _eval.EvaluarNumero(c.Valor, ctx);
            double cant = _eval.EvaluarNumero(c.Cantidad, ctx);
            // A zero value or quantity skips the concept, so no zero lines are emitted and no
            // amount is stored for that code.
            if (CasiCero(valor) || CasiCero(cant)) { continue; }

            // The quantity is rounded first, and the unrounded value is multiplied by it: value
            // 1234.567 and quantity 0.333 give Unidades 0.33, importe 407.41 (from 407.40711) and
            // Base 1234.57.
            decimal uSolo = R2(cant);
            decimal importe = R2((decimal)valor * uSolo);

            RenglonLiquidado r = new()
            {
                Concepto = c.Codigo,
                Nombre = c.Nombre,
                Tipo = c.Tipo,
                Unidades = uSolo,
                Base = R2(valor),
                Haberes = c.Tipo == TipoConcepto.Haberes ? importe : 0m,
                Retenciones = c.Tipo == TipoConcepto.Retenciones ? importe : 0m,
                Asignaciones = c.Tipo == TipoConcepto.Asignaciones ? importe : 0m,
                Deducciones = c.Tipo == TipoConcepto.Deducciones ? importe : 0m,
                Otros = c.Tipo == TipoConcepto.Otros ? importe : 0m,
                Contribuciones = c.Tipo == TipoConcepto.Contribuciones ? importe : 0m
            };
            res.Renglones.Add(r);

            // A Ninguno concept matches no case, so its line is added but no total changes.
            switch (c.Tipo)
            {
                case TipoConcepto.Haberes: totH += importe; break;
                case TipoConcepto.Retenciones: totR += importe; break;
                case TipoConcepto.Asignaciones: totA += importe; break;
                case TipoConcepto.Deducciones: totD += importe; break;
                case TipoConcepto.Otros: totOt += importe; break;
                case TipoConcepto.Contribuciones: totC += importe; break;
            }
            // The totals are republished after every accepted concept, so a later concept's
            // expressions see the sums so far, not the final ones.
            ctx.SetVariable("TOTALHA", (double)totH);
            ctx.SetVariable("TOTALRE", (double)totR);
            ctx.SetVariable("TOTALAS", (double)totA);
            ctx.SetVariable("TOTALDE", (double)totD);
            ctx.SetVariable("TOTALOT", (double)totOt);
            ctx.SetVariable("TOTALCO", (double)totC);

            ctx.GuardarValorConcepto(c.Codigo, importe);
        }

        res.TotalHaberes = totH;
        res.TotalRetenciones = totR;
        res.TotalAsignaciones = totA;
        res.TotalDeducciones = totD;
        res.TotalOtros = totOt;
        res.TotalContribuciones = totC;
        return res;
    }

    /// <summary>
    /// Counts whole years, and the current year only once the day of the month is reached. Someone
    /// born on day 20 and measured on day 19 of the same month 24 years later gets 23: the day
    /// difference turns meses from 0 to -1, which wraps to 11 and takes a year off.
    /// </summary>
    public static int CalcEdad(DateTime desde, DateTime hasta)
    {
        int anios = hasta.Year - desde.Year;
        int meses = hasta.Month - desde.Month;
        if (hasta.Day - desde.Day < 0) { meses--; }
        if (meses < 0) { meses += 12; anios--; }
        return anios;
    }

    /// <summary>
    /// Rounds half away from zero, so 2.345 gives 2.35 and -2.345 gives -2.35; the double overload
    /// converts to decimal first.
    /// </summary>
    private static decimal R2(decimal v) => Math.Round(v, 2, MidpointRounding.AwayFromZero);
    private static decimal R2(double v) => Math.Round((decimal)v, 2, MidpointRounding.AwayFromZero);
    /// <summary>
    /// The 1e-9 tolerance absorbs floating-point noise from expression results.
    /// </summary>
    private static bool EsUno(Valor v) => Math.Abs(v.Numero - 1.0) < 1e-9;
    private static bool CasiCero(double v) => Math.Abs(v) < 1e-9;
    // Número de serie Clarion: días desde 28-dic-1800 hasta la fecha
    private static double SerialClarion(DateTime? f)
    {
        if (f is null) { return 0; }
        DateTime clarionEpoch = new(1800, 12, 28);
        // Time of day is dropped before subtracting, so a date three days after the base gives 3
        // and earlier dates give negative counts.
        return (f.Value.Date - clarionEpoch).Days;
    }
}
