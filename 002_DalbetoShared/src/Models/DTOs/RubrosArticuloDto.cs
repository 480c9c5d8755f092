/*
 * Provides read, create and update shapes for an article category. Only the read shape adds
 * GrupoNombre, and only the read and update shapes carry Id, so a create payload cannot set it.
 */
namespace Dalbeto.Shared.Models.DTOs
{
    public class RubrosArticuloDto
    {
        public long Id { get; set; }
        public long? IdGrupo { get; set; }
        public string Nombre { get; set; } = null!;
        public string? Imagen { get; set; }
        public string? GrupoNombre { get; set; }
    }

    public class RubrosArticuloCreateDto
    {
        public long? IdGrupo { get; set; }
        public string Nombre { get; set; } = null!;
        public string? Imagen { get; set; }
    }

    public class RubrosArticuloUpdateDto
    {
        public long Id { get; set; }
        public long? IdGrupo { get; set; }
        public string Nombre { get; set; } = null!;
        public string? Imagen { get; set; }
    }
}
