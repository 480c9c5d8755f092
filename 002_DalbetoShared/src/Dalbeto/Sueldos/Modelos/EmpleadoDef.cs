using System;
using System.Collections.Generic;

namespace Dalbeto.Sueldos.Modelos
{
    // Empleado a liquidar: datos personales que el motor pasa a variables, y sus novedades.
    public sealed class EmpleadoDef
    {
        public string Legajo { get; init; } = "";
        public decimal Basico { get; init; }
        public string Sexo { get; init; } = "";
        public DateTime? FechaNacimiento { get; init; }
        public DateTime? FechaIngreso { get; init; }
        public DateTime? FechaEgreso { get; init; }

        /// <summary>
        /// Novedades numericas y de texto del empleado; el motor las publica como variables de
        /// formula con el mismo nombre, despues de las variables globales.
        /// </summary>
        public Dictionary<string, double> VariablesNumericas { get; } = new();
        public Dictionary<string, string> VariablesTexto { get; } = new();
    }
}
