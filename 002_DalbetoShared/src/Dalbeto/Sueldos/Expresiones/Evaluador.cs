/*
 * Evaluates a formula in two passes: Tokenizar turns the text into tokens closed by a Fin marker,
 * then a Parser made for that call reads them by recursive descent and computes values as it goes.
 * Identifiers resolve only through the given IContextoEvaluacion, either as variables or as
 * one-argument functions. Syntax errors surface as a FormatException that carries the 1-based
 * position and the whole formula.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Dalbeto.Sueldos.Expresiones
{
    /// <summary>
    /// Evalua las formulas de conceptos y tablas. Precedencia, de menor a mayor:
    /// OR; AND; comparaciones (= &lt;&gt; &lt; &gt; &lt;= &gt;=); &amp; (concatena texto); + -; * /; ^;
    /// signo (- +) y NOT; numeros, 'textos', variables, funcion(argumento) y parentesis.
    /// Verdadero es 1 y falso 0. Una formula vacia vale 0.
    /// </summary>
    public sealed class Evaluador
    {
        public Valor Evaluar(string formula, IContextoEvaluacion contexto)
        {
            List<Token> tokens = Tokenizar(formula ?? "");
            // A null, empty or all-blank formula leaves only the Fin token, and gives Cero.
            if (tokens.Count == 1) { return Valor.Cero; }
            Parser p = new(tokens, contexto, formula!);
            Valor v = p.O();
            // O stops at the first token that no level accepts, so a leftover such as the second
            // number in '1 2' or an extra ')' is reported here instead of being ignored.
            if (p.Actual.Tipo != TipoToken.Fin) { throw p.Error("sobra '" + p.Actual.Texto + "'"); }
            return v;
        }

        /// <summary>
        /// A text result converts as ANumero does, so non-numeric text yields 0, not an error.
        /// </summary>
        public double EvaluarNumero(string formula, IContextoEvaluacion contexto) => Evaluar(formula, contexto).ANumero;

        private readonly record struct Token(TipoToken Tipo, string Texto, int Posicion);

        private static List<Token> Tokenizar(string s)
        {
            List<Token> tokens = new();
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                int ini = i;
                if (char.IsWhiteSpace(c)) { i++; continue; }
                // A number starts with a digit, or with a dot before a digit, and then takes every
                // digit and dot that follows, so '1.2.3' becomes one token that Primario later
                // rejects.
                if (char.IsDigit(c) || (c == '.' && i + 1 < s.Length && char.IsDigit(s[i + 1])))
                {
                    while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) { i++; }
                    tokens.Add(new Token(TipoToken.Numero, s[ini..i], ini));
                }
                else if (char.IsLetter(c) || c == '_')
                {
                    while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_')) { i++; }
                    string id = s[ini..i];
                    // AND, OR y NOT son operadores, en cualquier combinacion de mayusculas.
                    bool op = id.ToUpperInvariant() is "AND" or "OR" or "NOT";
                    // Keywords are stored upper-cased so EsOp can match them exactly; other
                    // identifiers keep their case for the context.
                    tokens.Add(new Token(op ? TipoToken.Op : TipoToken.Ident, op ? id.ToUpperInvariant() : id, ini));
                }
                else if (c == '\'')
                {
                    // Texto entre comillas simples; dos comillas seguidas son una comilla.
                    System.Text.StringBuilder sb = new();
                    i++;
                    while (true)
                    {
                        // The error for an unclosed text points at its opening quote.
                        if (i >= s.Length) { throw new FormatException($"Formula invalida: texto sin cerrar en la posicion {ini + 1}: {s}"); }
                        if (s[i] == '\'')
                        {
                            if (i + 1 < s.Length && s[i + 1] == '\'') { sb.Append('\''); i += 2; continue; }
                            i++;
                            break;
                        }
                        sb.Append(s[i++]);
                    }
                    tokens.Add(new Token(TipoToken.Texto, sb.ToString(), ini));
                }
                else if (c == '(') { tokens.Add(new Token(TipoToken.ParenIzq, "(", i++)); }
                else if (c == ')') { tokens.Add(new Token(TipoToken.ParenDer, ")", i++)); }
                else if (c is '<' or '>' && i + 1 < s.Length && (s[i + 1] == '=' || (c == '<' && s[i + 1] == '>')))
                {
                    // The operators <=, >= and <> are taken here, before the single-character
                    // branch, so they are not split into two operators.
                    tokens.Add(new Token(TipoToken.Op, s.Substring(i, 2), i));
                    i += 2;
                }
                else if (c is '+' or '-' or '*' or '/' or '^' or '&' or '=' or '<' or '>') { tokens.Add(new Token(TipoToken.Op, c.ToString(), i++)); }
                else { throw new FormatException($"Formula invalida: caracter '{c}' en la posicion {i + 1}: {s}"); }
            }
            // Fin at s.Length lets the parser read Actual past the last real token, and gives
            // end-of-formula errors a position.
            tokens.Add(new Token(TipoToken.Fin, "", s.Length));
            return tokens;
        }

        // Descenso recursivo que evalua mientras lee: un metodo por nivel de precedencia.
        private sealed class Parser
        {
            private readonly List<Token> _tokens;
            private readonly IContextoEvaluacion _ctx;
            private readonly string _formula;
            /// <summary>
            /// Index of the current token; it only moves forward and never passes Fin, which no
            /// rule consumes.
            /// </summary>
            private int _pos;

            public Parser(List<Token> tokens, IContextoEvaluacion ctx, string formula)
            {
                _tokens = tokens;
                _ctx = ctx;
                _formula = formula;
            }

            public Token Actual => _tokens[_pos];

            public FormatException Error(string que) => new($"Formula invalida: {que} en la posicion {Actual.Posicion + 1}: {_formula}");

            private bool EsOp(string op) => Actual.Tipo == TipoToken.Op && Actual.Texto == op;

            public Valor O()
            {
                Valor v = Y();
                // The right side is always evaluated, so OR does not short-circuit: a function
                // call on the right runs even when the left is true.
                while (EsOp("OR")) { _pos++; Valor d = Y(); v = Bool(Verdadero(v) | Verdadero(d)); }
                return v;
            }

            private Valor Y()
            {
                Valor v = Comparacion();
                while (EsOp("AND")) { _pos++; Valor d = Comparacion(); v = Bool(Verdadero(v) & Verdadero(d)); }
                return v;
            }

            private Valor Comparacion()
            {
                Valor v = Concatenacion();
                // Comparisons chain left to right on their 1 or 0 results: 3 > 2 > 1 becomes 1 >
                // 1, which is 0.
                while (Actual.Tipo == TipoToken.Op && Actual.Texto is "=" or "<>" or "<" or ">" or "<=" or ">=")
                {
                    string op = _tokens[_pos++].Texto;
                    Valor d = Concatenacion();
                    // Dos textos se comparan como texto (ordinal, sin espacios finales); si no, como numeros.
                    int cmp = v.EsTexto && d.EsTexto
                        ? Math.Sign(string.CompareOrdinal(v.ATexto.TrimEnd(), d.ATexto.TrimEnd()))
                        : v.ANumero.CompareTo(d.ANumero);
                    // One text side makes the pair compare as numbers, so '10' = 10 is 1; two
                    // texts ignore trailing blanks, so 'a ' = 'a' is 1. The default arm is >=, the
                    // only operator left.
                    v = Bool(op switch
                    {
                        "=" => cmp == 0,
                        "<>" => cmp != 0,
                        "<" => cmp < 0,
                        ">" => cmp > 0,
                        "<=" => cmp <= 0,
                        _ => cmp >= 0,
                    });
                }
                return v;
            }

            private Valor Concatenacion()
            {
                Valor v = Suma();
                // The & operator always gives text, writing numbers with ATexto, and binds looser
                // than +, so 1 + 2 & 3 gives '33'.
                while (EsOp("&")) { _pos++; Valor d = Suma(); v = Valor.Str(v.ATexto + d.ATexto); }
                return v;
            }

            private Valor Suma()
            {
                Valor v = Producto();
                while (EsOp("+") || EsOp("-"))
                {
                    // The + and - operators always work on numbers and read texts with ANumero:
                    // '2' + 3 gives 5, and 'a' + 3 gives 3.
                    bool mas = _tokens[_pos++].Texto == "+";
                    double d = Producto().ANumero;
                    v = Valor.Num(mas ? v.ANumero + d : v.ANumero - d);
                }
                return v;
            }

            private Valor Producto()
            {
                Valor v = Potencia();
                while (EsOp("*") || EsOp("/"))
                {
                    bool por = _tokens[_pos++].Texto == "*";
                    double d = Potencia().ANumero;
                    // Dividir por cero da 0, como en las formulas del sistema de origen.
                    v = Valor.Num(por ? v.ANumero * d : d == 0 ? 0 : v.ANumero / d);
                }
                return v;
            }

            private Valor Potencia()
            {
                Valor v = Unario();
                // The ^ operator groups left to right, so 2 ^ 3 ^ 2 is 64, and binds looser than a
                // sign, so -2 ^ 2 is 4.
                while (EsOp("^")) { _pos++; v = Valor.Num(Math.Pow(v.ANumero, Unario().ANumero)); }
                return v;
            }

            private Valor Unario()
            {
                // Signs and NOT recurse, so they stack: --3 is 3, and NOT NOT 'x' is 1.
                if (EsOp("-")) { _pos++; return Valor.Num(-Unario().ANumero); }
                if (EsOp("+")) { _pos++; return Valor.Num(Unario().ANumero); }
                if (EsOp("NOT")) { _pos++; return Bool(!Verdadero(Unario())); }
                return Primario();
            }

            private Valor Primario()
            {
                Token t = Actual;
                switch (t.Tipo)
                {
                    case TipoToken.Numero:
                        _pos++;
                        // TryParse rejects tokens with two or more dots.
                        if (!double.TryParse(t.Texto, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out double n)) { throw Error("numero '" + t.Texto + "'"); }
                        return Valor.Num(n);
                    case TipoToken.Texto:
                        _pos++;
                        return Valor.Str(t.Texto);
                    case TipoToken.ParenIzq:
                        _pos++;
                        Valor v = O();
                        Cerrar();
                        return v;
                    case TipoToken.Ident:
                        _pos++;
                        // An identifier followed by ( is a call with one argument, a whole
                        // expression, since the tokenizer has no comma; otherwise it is a
                        // variable.
                        if (Actual.Tipo != TipoToken.ParenIzq) { return _ctx.ObtenerVariable(t.Texto); }
                        _pos++;
                        Valor arg = O();
                        Cerrar();
                        return _ctx.LlamarFuncion(t.Texto, arg);
                    default:
                        // Fin here means an operand was due, as in '1 +'; any other token here,
                        // such as ')' or '*', is out of place.
                        throw Error(t.Tipo == TipoToken.Fin ? "falta un operando" : "sobra '" + t.Texto + "'");
                }
            }

            private void Cerrar()
            {
                if (Actual.Tipo != TipoToken.ParenDer) { throw Error("falta ')'"); }
                _pos++;
            }

            // Un numero es verdadero si no es 0; un texto, si no esta en blanco.
            private static bool Verdadero(Valor v) => v.EsTexto ? v.ATexto.Trim().Length > 0 : v.Numero != 0;

            /// <summary>
            /// Logic and comparison results are the numbers 1 and 0, so they work in arithmetic, as
            /// in (A &gt; 0) * 100.
            /// </summary>
            private static Valor Bool(bool b) => Valor.Num(b ? 1 : 0);
        }
    }
}
