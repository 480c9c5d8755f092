namespace Dalbeto.Sueldos.Modelos
{
    // Tipos de concepto. Los números se usan directo en la columna numérica de tipoconc.
    public enum TipoConcepto
    {
        /// <summary>
        /// The numbers are stored as they are, so renumbering a member changes the meaning of
        /// existing rows.
        /// </summary>
        Haberes = 0,
        Retenciones = 1,
        Asignaciones = 2,
        Deducciones = 3,
        Otros = 4,
        Contribuciones = 5,     // aportes y contribuciones patronales
        Ninguno = 6
    }
}
