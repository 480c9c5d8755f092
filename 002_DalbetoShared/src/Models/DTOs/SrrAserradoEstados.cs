/*
 * Holds the same three state codes and label mapping as SrrRecepcionEstados, in a separate class,
 * so unknown codes pass through unchanged and null becomes "".
 */
namespace Dalbeto.Shared.Models.DTOs;

public static class SrrAserradoEstados
{
    public const string Borrador = "BORRADOR";
    public const string Confirmada = "CONFIRMADA";
    public const string Anulada = "ANULADA";

    public static string Etiqueta(string estado) => estado switch
    {
        Borrador => "Borrador",
        Confirmada => "Confirmada",
        Anulada => "Anulada",
        _ => estado ?? ""
    };
}
