using System.Globalization;

namespace Dalbeto.Sueldos.Expresiones
{
    // Valor de una formula: un numero o un texto. Cada uno se convierte al otro cuando hace falta.
    public readonly struct Valor
    {
        private readonly string? _texto;

        private Valor(double numero, string? texto)
        {
            Numero = numero;
            _texto = texto;
        }

        public static Valor Num(double numero) => new(numero, null);
        public static Valor Str(string texto) => new(0, texto ?? "");
        public static Valor Cero => new(0, null);

        public bool EsTexto => _texto != null;

        /// <summary>El numero tal como esta; un texto vale 0 aqui (ver ANumero).</summary>
        public double Numero { get; }

        /// <summary>
        /// As a number: a text is read in invariant culture after trimming, and text that is not a
        /// number reads as 0.
        /// </summary>
        public double ANumero => _texto == null ? Numero
            : double.TryParse(_texto.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double n) ? n : 0;

        /// <summary>As text: a number is written in invariant culture, so 1.5 gives "1.5" and 3 gives "3".</summary>
        public string ATexto => _texto ?? Numero.ToString(CultureInfo.InvariantCulture);
    }
}
