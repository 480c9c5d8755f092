/*
 * Loads payroll sample data from JSON arrays embedded as assembly resources and maps each record
 * set onto the lists of a DefinicionesSueldos. Leer is the only input step, and it flattens every
 * field to a string. Str, Int, Dec and TipoDe then turn those strings into typed values, falling
 * back to "" or zero for missing or unparseable fields instead of failing. Cargar builds the full
 * definitions and hands six of the lists to a RepositorioDatos for the liquidation engine.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Dalbeto.Sueldos.Modelos;

namespace Dalbeto.Sueldos.Motor;

/// <summary>
/// Datos fijos de sueldos para el ejemplo: tomados de los archivos Clarion del sistema (exports en JSON
/// embebidos como recursos). Solo para probar el motor sin una base de datos.
/// </summary>
public static class DatosSueldosEjemplo
{
    /// <summary>
    /// Finds the resource by a case-insensitive name suffix, so any namespace prefix is accepted;
    /// if several resources match, the first one listed wins, and if none match it throws
    /// FileNotFoundException.
    /// </summary>
    private static List<Dictionary<string, string>> Leer(string nombre)
    {
        var asm = typeof(DatosSueldosEjemplo).Assembly;
        var recurso = asm.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith("." + nombre + ".json", StringComparison.OrdinalIgnoreCase))
                      ?? throw new FileNotFoundException("No se encontro el recurso embebido de Sueldos: " + nombre + ".json");

        using var stream = asm.GetManifestResourceStream(recurso)!;
        using var rdr = new StreamReader(stream);
        // The JSON root must be an array of objects or the deserializer throws; a literal null
        // root yields an empty list.
        var lista = JsonSerializer.Deserialize<List<Dictionary<string, JsonElement>>>(rdr.ReadToEnd()) ?? new();
        // String values are unwrapped, while other kinds keep their raw JSON text, so the number
        // 12.5 becomes "12.5"; this lets all later parsing work from strings alone.
        return lista.Select(d => d.ToDictionary(kv => kv.Key, kv => kv.Value.ValueKind == JsonValueKind.String ? kv.Value.GetString() ?? "" : kv.Value.ToString())).ToList();
    }

    public static DefinicionesSueldos Definiciones()
    {
        DefinicionesSueldos d = new DefinicionesSueldos();

        // The TIPO text becomes an enum through TipoDe, while the condition, value and quantity
        // stay as raw expression strings for the evaluator.
        d.Conceptos.AddRange(Leer("Conceptos").Select(r => new ConceptoDef
        {
            Codigo = Int(r, "CODIGO"), Nombre = Str(r, "NOMBRE"), Tipo = TipoDe(Str(r, "TIPO")),
            Condicion = Str(r, "CONDICION"), Valor = Str(r, "VALOR"), Cantidad = Str(r, "CANTIDAD")
        }));

        d.Codigos.AddRange(Leer("Codigos").Select(r => new CodigoDef
        {
            Codigo = Int(r, "CODIGO"), Nombre = Str(r, "NOMBRE"), Tipo = Str(r, "TIPO"), Valor = Dec(r, "VALOR")
        }));

        d.Tablas.AddRange(Leer("DetalleTab").Select(r => new TablaDetalleDef
        {
            Tabla = Int(r, "TABLA"), Codigo = Int(r, "CODIGO"), Condicion = Str(r, "CONDICION"), Valor = Str(r, "VALOR")
        }));

        d.Entidades.AddRange(Leer("Entidad").Select(r => new EntidadCatalogo(Str(r, "GRUPO"), Int(r, "NUMERO"), Str(r, "NOMBRE"))));
        d.EmpleadoEntidades.AddRange(Leer("EmpleEnt").Select(r => new EntidadAsignadaDef { Legajo = Str(r, "LEGAJO"), Grupo = Str(r, "GRUPO"), Codigo = Int(r, "CODIGO") }));
        // The flags are true only when the field parses and truncates to exactly 1, so "1" or
        // "1.5" count but "2" or an empty field do not.
        d.Familiares.AddRange(Leer("Familiar").Select(r => new FamiliarDef { Legajo = Str(r, "LEGAJO"), Parentezco = Str(r, "PARENTEZCO"), Sexo = Str(r, "SEXO"), Escolarizado = Int(r, "ESCOLARIZADO") == 1, Discapacitado = Int(r, "DISCAPACITADO") == 1 }));
        d.Novedades.AddRange(Leer("EmpleNov").Select(r => new NovedadDef { Legajo = Str(r, "LEGAJO"), Codigo = Int(r, "CODIGO"), Valor = Dec(r, "VALOR") }));
        d.GruposConcepto.AddRange(Leer("GrupoCon").Select(r => new GrupoConceptoEjemplo(Int(r, "CODIGO"), Str(r, "NOMBRE"), Str(r, "TIPO"))));
        d.GruposEntidad.AddRange(Leer("GrupoEnt").Select(r => new GrupoEntidadEjemplo(Str(r, "CODIGO"), Str(r, "NOMBRE"))));
        d.TablasMaestro.AddRange(Leer("EmpleTab").Select(r => new TablaEjemplo(Int(r, "CODIGO"), Str(r, "NOMBRE"))));
        d.TiposLiquidacion.AddRange(Leer("TipLiq").Select(r => new TipoLiquidacionEjemplo(Int(r, "CODIGO"), Str(r, "NOMBRE"))));

        return d;
    }

    /// <summary>Repositorio used by MotorLiquidacion (catalogos + tablas + relaciones de empleado).</summary>
    public static RepositorioDatos Cargar()
    {
        // Only the six lists the engine needs go into the repository; the entity, group,
        // master-table and liquidation-type catalogs are dropped here.
        DefinicionesSueldos d = Definiciones();
        return new RepositorioDatos(d.Conceptos, d.Codigos, d.Tablas, d.EmpleadoEntidades, d.Novedades, d.Familiares);
    }

    /// <summary>
    /// Trims and upper-cases the text, so " haberes " maps to Haberes; empty or unknown text gives
    /// Ninguno. No text maps to Contribuciones, so concepts loaded here never get that type.
    /// </summary>
    private static TipoConcepto TipoDe(string s) => s.Trim().ToUpperInvariant() switch
    {
        "HABERES" => TipoConcepto.Haberes, "RETENCIONES" => TipoConcepto.Retenciones, "ASIGNACIONES" => TipoConcepto.Asignaciones,
        "DEDUCCIONES" => TipoConcepto.Deducciones, "OTROS" => TipoConcepto.Otros, _ => TipoConcepto.Ninguno
    };

    /// <summary>
    /// A missing column reads as "", so the parsers never receive null.
    /// </summary>
    private static string Str(Dictionary<string, string> r, string k) => r.TryGetValue(k, out string? v) ? v : "";

    private static int Int(Dictionary<string, string> r, string k)
    {
        string t = Str(r, k).Trim();
        // Parses as decimal in the invariant culture and then casts, which truncates toward zero:
        // "3.7" gives 3 and "-2.5" gives -2. Empty or unparseable text gives 0, and a value
        // outside the int range throws OverflowException on the cast.
        return t.Length == 0 || !decimal.TryParse(t, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out decimal num) ? 0 : (int)num;
    }

    private static decimal Dec(Dictionary<string, string> r, string k)
    {
        // Commas are turned into dots before parsing, so a comma decimal such as "12,5" reads as
        // 12.5; empty or unparseable text gives 0.
        string t = Str(r, k).Trim().Replace(',', '.');
        return t.Length == 0 || !decimal.TryParse(t, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out decimal num) ? 0m : num;
    }
}
