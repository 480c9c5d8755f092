using System;
using System.Collections.Generic;
using System.Linq;
using Dalbeto.Sueldos.Modelos;

namespace Dalbeto.Sueldos.Motor;

/// <summary>
/// Las filas que lee el motor: conceptos, codigos, tramos de tablas y lo asignado a cada empleado.
/// Legajos y grupos se comparan sin espacios de relleno ni mayusculas, como llegan de los archivos.
/// </summary>
public sealed class RepositorioDatos
{
    private readonly List<ConceptoDef> _conceptos;
    private readonly List<CodigoDef> _codigos;
    private readonly List<TablaDetalleDef> _tablas;
    private readonly List<EntidadAsignadaDef> _entidades;
    private readonly List<NovedadDef> _novedades;
    private readonly List<FamiliarDef> _familiares;

    public RepositorioDatos(IEnumerable<ConceptoDef> conceptos, IEnumerable<CodigoDef> codigos, IEnumerable<TablaDetalleDef> tablas,
                            IEnumerable<EntidadAsignadaDef> empleadoEntidades, IEnumerable<NovedadDef> novedades, IEnumerable<FamiliarDef> familiares)
    {
        _conceptos = conceptos.OrderBy(c => c.Codigo).ToList();
        _codigos = codigos.ToList();
        _tablas = tablas.ToList();
        _entidades = empleadoEntidades.ToList();
        _novedades = novedades.ToList();
        _familiares = familiares.ToList();
    }

    /// <summary>Conceptos por codigo ascendente: el orden en que se liquidan.</summary>
    public IEnumerable<ConceptoDef> ConceptosOrdenados => _conceptos;

    public CodigoDef? Codigo(int codigo) => _codigos.FirstOrDefault(c => c.Codigo == codigo);

    public NovedadDef? Novedad(string legajo, int codigo) => _novedades.FirstOrDefault(n => n.Codigo == codigo && Igual(n.Legajo, legajo));

    /// <summary>Tramos de la tabla por codigo de tramo ascendente.</summary>
    public IEnumerable<TablaDetalleDef> TramosDeTabla(int tabla) => _tablas.Where(t => t.Tabla == tabla).OrderBy(t => t.Codigo);

    public EntidadAsignadaDef? EntidadDe(string legajo, string grupo) => _entidades.FirstOrDefault(e => Igual(e.Legajo, legajo) && Igual(e.Grupo, grupo));

    public IEnumerable<FamiliarDef> FamiliaresDe(string legajo) => _familiares.Where(f => Igual(f.Legajo, legajo));

    private static bool Igual(string a, string b) => string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);
}
