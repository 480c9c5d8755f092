namespace Dalbeto.Sueldos.Modelos
{
    // Concepto de la liquidacion: se aplica cuando Condicion da 1; el importe es Valor x Cantidad.
    public sealed class ConceptoDef
    {
        public int Codigo { get; init; }
        public string Nombre { get; init; } = "";
        public TipoConcepto Tipo { get; init; }
        public string Condicion { get; init; } = "";
        public string Valor { get; init; } = "";
        public string Cantidad { get; init; } = "";
    }

    // Codigo que leen las formulas con CD(codigo). Tipo es GENERAL (vale Valor) o NOVEDAD (vale la novedad del empleado).
    public sealed class CodigoDef
    {
        public int Codigo { get; init; }
        public string Nombre { get; init; } = "";
        public string Tipo { get; init; } = "";
        public decimal Valor { get; init; }
    }

    // Tramo de una tabla que leen las formulas con TB(tabla); Codigo ordena los tramos dentro de la tabla.
    public sealed class TablaDetalleDef
    {
        public int Tabla { get; init; }
        public int Codigo { get; init; }
        public string Condicion { get; init; } = "";
        public string Valor { get; init; } = "";
    }

    // Entidad asignada a un empleado dentro de un grupo de entidad (EN(grupo)).
    public sealed class EntidadAsignadaDef
    {
        public string Legajo { get; init; } = "";
        public string Grupo { get; init; } = "";
        public int Codigo { get; init; }
    }

    // Valor de un codigo de tipo NOVEDAD para un empleado.
    public sealed class NovedadDef
    {
        public string Legajo { get; init; } = "";
        public int Codigo { get; init; }
        public decimal Valor { get; init; }
    }

    // Familiar a cargo de un empleado.
    public sealed class FamiliarDef
    {
        public string Legajo { get; init; } = "";
        public string Parentezco { get; init; } = "";
        public string Sexo { get; init; } = "";
        public bool Escolarizado { get; init; }
        public bool Discapacitado { get; init; }
    }

    // Renglon de liquidaciones anteriores del empleado, para las estadisticas SUMASR / MINIMOSR / MAXIMOSR.
    public sealed class RenglonHistoricoMensual
    {
        public int Mes { get; init; }
        public int Concepto { get; init; }
        public decimal Unidades { get; init; }
        public decimal Haberes { get; init; }
    }
}
