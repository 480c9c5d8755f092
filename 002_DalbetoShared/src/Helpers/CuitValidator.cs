/*
 * Validates and formats 11-digit CUIT strings, both methods first removing dashes and spaces.
 * IsValid weights the first ten digits, derives a check digit from the sum modulo 11 and compares
 * it with the eleventh, while Format only regroups the digits as 2-8-1 without validating them.
 */
using System.Linq;

namespace Dalbeto.Shared.Helpers
{
    public static class CuitValidator
    {
        public static bool IsValid(string cuit)
        {
            if (string.IsNullOrWhiteSpace(cuit))
                return false;

            // Remover guiones y espacios
            cuit = cuit.Replace("-", "").Replace(" ", "").Trim();

            if (cuit.Length != 11)
                return false;

            if (!cuit.All(char.IsDigit))
                return false;

            // Algoritmo de validación de CUIT
            int[] secuencia = { 5, 4, 3, 2, 7, 6, 5, 4, 3, 2 };
            int suma = 0;

            for (int i = 0; i < 10; i++)
            {
                suma += int.Parse(cuit[i].ToString()) * secuencia[i];
            }

            int resto = suma % 11;
            // Remainder 1 maps to 9 and 0 to 0. For "20123456786" the weighted sum is 148, 148 %
            // 11 = 5, so the expected digit is 11 - 5 = 6 and the check passes.
            int digitoVerificador = resto switch
            {
                1 => 9,
                0 => 0,
                _ => 11 - resto
            };

            int digitoReal = int.Parse(cuit[10].ToString());

            return digitoVerificador == digitoReal;
        }

        public static string Format(string cuit)
        {
            if (string.IsNullOrWhiteSpace(cuit))
                return string.Empty;

            cuit = cuit.Replace("-", "").Replace(" ", "").Trim();

            if (cuit.Length != 11)
                return cuit;

            return $"{cuit.Substring(0, 2)}-{cuit.Substring(2, 8)}-{cuit.Substring(10, 1)}";
        }
    }
}
