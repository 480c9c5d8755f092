/*
 * Describe saved SQL queries with their parameters. ConsultaSqlDto is for reading and
 * ConsultaSqlGuardarDto is for saving, with a nullable Id. There are two run requests: one
 * supplies only the values, and ConsultaSqlProbarDto carries the SQL text and parameters inline
 * with them.
 */
using System;
using System.Collections.Generic;

namespace Dalbeto.Shared.Models.DTOs
{
    public class ConsultaSqlDto
    {
        public long Id { get; set; }
        public long? CategoriaId { get; set; }
        public string? CategoriaNombre { get; set; }
        public string? CategoriaIcono { get; set; }
        public string? Nombre { get; set; }
        public string? Descripcion { get; set; }
        public string? SqlText { get; set; }
        public DateTime? FechaCreacion { get; set; }
        public DateTime? FechaModificacion { get; set; }
        public List<ConsultaSqlParametroDto> Parametros { get; set; } = new();
    }

    public class ConsultaSqlParametroDto
    {
        public long Id { get; set; }
        public int Posicion { get; set; }
        public string? Etiqueta { get; set; }
        public string? Tipo { get; set; }
        /// <summary>
        /// Defaults to true, so a parameter sent without this field counts as required.
        /// </summary>
        public bool Requerido { get; set; } = true;
        public string? ValorDefault { get; set; }
    }

    public class ConsultaSqlGuardarDto
    {
        public long? Id { get; set; }
        public long? CategoriaId { get; set; }
        public string? Nombre { get; set; }
        public string? Descripcion { get; set; }
        public string? SqlText { get; set; }
        public List<ConsultaSqlParametroDto> Parametros { get; set; } = new();
    }

    public class ConsultaSqlEjecutarRequestDto
    {
        /// <summary>
        /// Values arrive as strings keyed by string, whatever the parameter's Tipo, so converting
        /// them falls to the code that reads them.
        /// </summary>
        public Dictionary<string, string> Valores { get; set; } = new();
    }

    public class ConsultaSqlProbarDto
    {
        public string? SqlText { get; set; }
        public List<ConsultaSqlParametroDto> Parametros { get; set; } = new();
        public Dictionary<string, string> Valores { get; set; } = new();
    }
}
