namespace Dalbeto.Shared.Models.DTOs
{
    // Fórmula de volumen de producto del remito.
    public static class SrrFormulaVolumen
    {
        /// <summary>
        /// These are plain string constants, so the exact spelling and case are the value.
        /// </summary>
        public const string Cilindro = "CILINDRO";
        public const string Jas = "JAS";
    }
}
