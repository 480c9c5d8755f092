namespace Dalbeto.Sueldos.Motor;

/// <summary>
/// Ítem de catálogo de referencia: grupo, número y nombre.
/// </summary>
public sealed record EntidadCatalogo(string Grupo, int Numero, string Nombre);

/// <summary>
/// Grupo de entidad: código y nombre.
/// </summary>
public sealed record GrupoEntidadEjemplo(string Codigo, string Nombre);
