/*
 * Checks the payroll engine and its formula evaluator. One test runs MotorLiquidacion over the
 * embedded sample data for a single employee and checks each concept line, the totals and the net
 * pay. The other tests evaluate single formulas with Evaluador against a context that holds X = 4,
 * NOMBRE = "Juan" and an empty repository, covering precedence, functions, text handling and the
 * exceptions raised for bad input.
 */
using Dalbeto.Sueldos.Expresiones;
using Dalbeto.Sueldos.Modelos;
using Dalbeto.Sueldos.Motor;
using Xunit;

namespace Dalbeto.Tests;

public class SueldosTests
{
    /// <summary>
    /// Employee 7 has a basic of 100000 and was hired on 2015-03-10. VIATICOS and Categoria are the
    /// variables the sample concepts read.
    /// </summary>
    private static EmpleadoDef Empleado() => new()
    {
        Legajo = "7", Basico = 100000m, Sexo = "M", FechaIngreso = new DateTime(2015, 3, 10),
        VariablesNumericas = { ["VIATICOS"] = 1234.567 },
        VariablesTexto = { ["Categoria"] = "B" },
    };

    [Fact]
    public void Liquida_los_datos_de_ejemplo_en_orden_con_codigos_tablas_entidades_y_familiares()
    {
        // Los datos de ejemplo embebidos en Dalbeto.Shared (Sueldos/Datos/*.json).
        RepositorioDatos repo = DatosSueldosEjemplo.Cargar();

        // Un dia antes del aniversario: 9 anios de antiguedad, tramo 0.02.
        ResultadoLiquidacion r = new MotorLiquidacion(repo).Liquidar(Empleado(), 1, new DateTime(2025, 3, 31), new DateTime(2025, 3, 9));

        // Lines come out in ascending concept order.
        Assert.Equal(new[] { 1, 2, 3, 4, 100, 101, 200, 201, 300 }, r.Renglones.Select(x => x.Concepto));
        // The four columns are summed so that the check does not depend on which column a concept
        // fills.
        decimal Importe(int c) { RenglonLiquidado x = r.Renglones.Single(y => y.Concepto == c); return x.Haberes + x.Retenciones + x.Asignaciones + x.Otros; }
        Assert.Equal(100000m, Importe(1));
        Assert.Equal(18000m, Importe(2));    // 100000 * 0.02 x 9
        Assert.Equal(11800m, Importe(3));    // (100000 + 18000) * 10 / 100
        Assert.Equal(3750m, Importe(4));     // 750 x novedad 5 del legajo 7
        // 133550 is the sum of concepts 1 to 4: 100000 + 18000 + 11800 + 3750.
        Assert.Equal(14690.50m, Importe(100)); // 133550 * 0.11
        Assert.Equal(4006.50m, Importe(101)); // 133550 * 0.03
        Assert.Equal(15000m, Importe(200));  // 5000 x (2 hijos + 1 escolarizado)
        Assert.Equal(3000m, Importe(201));
        RenglonLiquidado viaticos = r.Renglones.Single(x => x.Concepto == 300);
        // The base 1234.567 is stored rounded to 1234.57, and 1234.567 × 0.33 = 407.407, which
        // rounds to 407.41.
        Assert.Equal((0.33m, 1234.57m, 407.41m), (viaticos.Unidades, viaticos.Base, viaticos.Otros)); // 1234.567 x 0.33
        // Retentions 18697 = 14690.50 + 4006.50, and allowances 18000 = 15000 + 3000.
        Assert.Equal((133550m, 18697m, 18000m, 407.41m), (r.TotalHaberes, r.TotalRetenciones, r.TotalAsignaciones, r.TotalOtros));
        // Net pay = 133550 − 18697 + 18000 + 407.41.
        Assert.Equal(133260.41m, r.Neto);
    }

    private static Valor Eval(string formula)
    {
        // With an empty repository, X and NOMBRE are the only variables defined for the formulas.
        ContextoLiquidacion ctx = new(new Evaluador(), new RepositorioDatos([], [], [], [], [], []), new EmpleadoDef());
        ctx.SetVariable("X", 4);
        ctx.SetVariableTexto("NOMBRE", "Juan");
        return new Evaluador().Evaluar(formula, ctx);
    }

    /// <summary>
    /// The expected values show that * binds before +, that - runs left to right, and that ^ binds
    /// before * but after unary minus (-2 ^ 2 = 4). AND binds before OR, and names are
    /// case-insensitive: (8 &gt; 7 AND 0) OR NOT 0 = 1. Division by zero gives 0, FRAC keeps the
    /// sign (-0.75 + 0.5), and an undefined name or a blank formula reads as 0.
    /// </summary>
    [Theory]
    [InlineData("2 + 3 * 4", 14)]
    [InlineData("(2 + 3) * 4", 20)]
    [InlineData("10 - 4 - 3", 3)]
    [InlineData("2 * 3 ^ 2", 18)]
    [InlineData("-2 ^ 2", 4)]
    [InlineData("x * 2 > 7 AND 1 = 2 OR NOT 0", 1)]
    [InlineData("1 < 2 AND 2 <> 2", 0)]
    [InlineData("7 / 0", 0)]
    [InlineData("FRAC(-2.75) + Frac(x / 8)", -0.25)]
    [InlineData("SIN_DEFINIR + 1", 1)]
    [InlineData("  ", 0)]
    public void Numeros_precedencia_y_funciones(string formula, double esperado) =>
        Assert.Equal(esperado, Eval(formula).Numero, 9);

    /// <summary>
    /// &amp; joins after arithmetic ('a' &amp; 3), and '' escapes a quote. Text equality ignores
    /// trailing spaces, and 'B' &lt; 'a' holds as in ordinal order. Numeric text takes part in
    /// arithmetic and compares equal to numbers.
    /// </summary>
    [Theory]
    [InlineData("'a' & 1 + 2", "a3")]
    [InlineData("nombre & ' ' & 'it''s'", "Juan it's")]
    [InlineData("NOMBRE = 'Juan  '", "1")]
    [InlineData("'B' < 'a'", "1")]
    [InlineData("'10' * 2.5", "25")]
    [InlineData("'5' = 5", "1")]
    public void Textos(string formula, string esperado) => Assert.Equal(esperado, Eval(formula).ATexto);

    [Fact]
    public void Funcion_desconocida_y_formulas_mal_escritas_fallan()
    {
        // An unknown function name throws InvalidOperationException, while syntax errors throw
        // FormatException.
        Assert.Throws<InvalidOperationException>(() => Eval("1 + XX(2)"));
        // The syntax errors are a dangling operator, an unclosed parenthesis, two operands with no
        // operator, an unknown symbol, an unterminated string and an unclosed call.
        foreach (string mala in new[] { "2 +", "(1 + 2", "1 2", "1 $ 2", "'abc", "CD(1" })
            Assert.Throws<FormatException>(() => Eval(mala));
    }
}
