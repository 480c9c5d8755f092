using System;
using System.Collections.Generic;
using Dalbeto.Sueldos.Expresiones;
using Dalbeto.Sueldos.Modelos;

namespace Dalbeto.Sueldos.Motor;

/// <summary>
/// El contexto en el que se evalúan las fórmulas de un empleado: variables globales
/// (calculadas antes de la ejecución), datos del empleado, y funciones predefinidas.
/// </summary>
public sealed class ContextoLiquidacion : IContextoEvaluacion
{
    private readonly Evaluador _eval;
    private readonly RepositorioDatos _datos;
    private readonly EmpleadoDef _empleado;

    /// <summary>
    /// Variable names match without regard to case, so "Base" and "BASE" are the same entry and a
    /// later SetVariable overwrites the earlier value.
    /// </summary>
    private readonly Dictionary<string, double> _variables = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, string> _variablesTexto = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Keyed by concept code; filled as concepts are calculated, so CP only sees concepts stored
    /// before the current formula runs.
    /// </summary>
    private readonly Dictionary<int, decimal> _valores = new();

    public ContextoLiquidacion(Evaluador eval, RepositorioDatos datos, EmpleadoDef empleado)
    {
        _eval = eval;
        _datos = datos;
        _empleado = empleado;
    }

    public void SetVariable(string nombre, double valor) => _variables[nombre] = valor;

    public void SetVariableTexto(string nombre, string valor) => _variablesTexto[nombre] = valor;

    /// <summary>Guarda el importe calculado de un concepto, para usarlo con CP en formulas posteriores.</summary>
    public void GuardarValorConcepto(int codigo, decimal importe) => _valores[codigo] = importe;

    public Valor ObtenerVariable(string nombre)
    {
        // Text variables are checked first, so a name set both ways returns the text value; an
        // unknown name gives zero instead of failing.
        if (_variablesTexto.TryGetValue(nombre, out var texto))
            return Valor.Str(texto);
        if (_variables.TryGetValue(nombre, out var num))
            return Valor.Num(num);
        return Valor.Cero;
    }

    /// <summary>
    /// The argument is rounded to the nearest integer for CD, TB and CP, so 3.6 reads code 4;
    /// Math.Round uses banker's rounding, so 2.5 reads 2.
    /// </summary>
    public Valor LlamarFuncion(string nombre, Valor argumento) => nombre.ToUpperInvariant() switch
    {
        // CD(codigo): valor del concepto del empleado. Si es GENERAL, valor de la definicion del concepto;
        // si no (NOVEDAD), el de la novedad del empleado.
        "CD" => Valor.Num((double)Cd((int)Math.Round(argumento.ANumero))),

        // TB(tabla): evalua los tramos y devuelve el valor del primero cuya condicion se cumple.
        "TB" => Valor.Num((double)Tb((int)Math.Round(argumento.ANumero))),

        // CP(concepto): importe ya calculado de ese concepto en esta ejecucion.
        "CP" => Valor.Num((double)Cp((int)Math.Round(argumento.ANumero))),

        // EN(grupo): codigo de la entidad asignada al empleado en ese grupo de entidad.
        "EN" => Valor.Num(En(argumento.ATexto)),

        // FRAC(x): parte decimal.
        "FRAC" => Valor.Num(Frac(argumento.ANumero)),
        _ => throw new InvalidOperationException($"Funcion desconocida en formula: {nombre}"),
    };

    private decimal Cd(int codigo)
    {
        var concepto = _datos.Codigo(codigo);
        // An unknown code yields zero rather than an error, as does a NOVEDAD concept with no
        // entry for this employee.
        if (concepto is null) return 0m;
        // GENERAL usa el Valor de la definicion del concepto; NOVEDAD el de la novedad del empleado.
        if (string.Equals(concepto.Tipo.Trim(), "GENERAL", StringComparison.OrdinalIgnoreCase))
            return concepto.Valor;
        return _datos.Novedad(_empleado.Legajo, codigo)?.Valor ?? 0m;
    }

    private decimal Tb(int tabla)
    {
        // Brackets are tried in the order returned and the first match wins, so overlapping
        // conditions depend on that order; no match gives zero.
        foreach (var tramo in _datos.TramosDeTabla(tabla))
        {
            var condicion = _eval.Evaluar(tramo.Condicion, this);
            if (EsUno(condicion))
                return (decimal)_eval.EvaluarNumero(tramo.Valor, this);
        }
        return 0m;
    }

    private decimal Cp(int concepto) => _valores.TryGetValue(concepto, out var v) ? v : 0m;

    private double En(string grupo)
    {
        var e = _datos.EntidadDe(_empleado.Legajo, grupo);
        return e?.Codigo ?? 0;
    }

    /// <summary>
    /// Truncation keeps the sign: FRAC(-2.75) is -0.75, not 0.25.
    /// </summary>
    private static double Frac(double x) => x - Math.Truncate(x);

    /// <summary>
    /// A condition counts as true only when it evaluates to 1 within 1e-9; any other number, such
    /// as 2, is false.
    /// </summary>
    private static bool EsUno(Valor v) => Math.Abs(v.Numero - 1.0) < 1e-9;
}
