using System.Collections.Generic;
using Dalbeto.Sueldos.Modelos;

namespace Dalbeto.Sueldos.Motor;

/// <summary>
/// Conjunto de filas que arman un escenario de "definicion de la liquidacion":
/// conceptos, codigos, tablas, entidades y asignaciones, novedades, familiares, y datos auxiliares
/// (grupos, tablas maestras, tipos de liquidacion).
/// </summary>
public sealed class DefinicionesSueldos
{
    /// <summary>
    /// Lists start empty and are never replaced, so callers fill them in place; the getters always
    /// return the same list instance.
    /// </summary>
    public List<ConceptoDef> Conceptos { get; } = new();
    public List<CodigoDef> Codigos { get; } = new();
    public List<TablaDetalleDef> Tablas { get; } = new();
    public List<EntidadCatalogo> Entidades { get; } = new();
    public List<EntidadAsignadaDef> EmpleadoEntidades { get; } = new();
    public List<NovedadDef> Novedades { get; } = new();
    public List<FamiliarDef> Familiares { get; } = new();

    // --- Datos auxiliares ---
    public List<GrupoConceptoEjemplo> GruposConcepto { get; } = new();
    /// <summary>
    /// These example rows hold auxiliary lookup data kept alongside the definition rows; nothing in
    /// this class links them to the other lists.
    /// </summary>
    public List<GrupoEntidadEjemplo> GruposEntidad { get; } = new();
    public List<TablaEjemplo> TablasMaestro { get; } = new();
    public List<TipoLiquidacionEjemplo> TiposLiquidacion { get; } = new();
}
