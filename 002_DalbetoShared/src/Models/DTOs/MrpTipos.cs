/*
 * Two fixed uppercase codes; ordinary string equality against them is case-sensitive.
 */
namespace Dalbeto.Shared.Models.DTOs
{
    public static class MrpTipos
    {
        public const string Fabricar = "FABRICAR";
        public const string Comprar = "COMPRAR";
    }
}
