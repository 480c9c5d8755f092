/*
 * Three immutable records, each pairing a numeric code with a name; concept groups also carry a
 * type.
 */
namespace Dalbeto.Sueldos.Motor;

public sealed record GrupoConceptoEjemplo(int Codigo, string Nombre, string Tipo);

public sealed record TablaEjemplo(int Codigo, string Nombre);

public sealed record TipoLiquidacionEjemplo(int Codigo, string Nombre);
