/*
 * Carry a brand with its id, a new brand's name, and a new model linked to a brand through
 * IdMarca; strings start empty, not null.
 */
namespace Dalbeto.Shared.Models.DTOs
{
    public class MarcaControladorDto
    {
        public long Id { get; set; }
        public string Marca { get; set; } = "";
    }

    public class MarcaControladorCreateDto
    {
        public string Marca { get; set; } = "";
    }

    public class ModeloControladorCreateDto
    {
        public long IdMarca { get; set; }
        public string Modelo { get; set; } = "";
    }
}
