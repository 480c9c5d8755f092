namespace Dalbeto.Sueldos.Expresiones
{
    // Contexto de evaluación de fórmulas: resuelve variables y funciones por nombre.
    public interface IContextoEvaluacion
    {
        Valor ObtenerVariable(string nombre);
        /// <summary>
        /// Functions receive exactly one Valor argument and return a Valor.
        /// </summary>
        Valor LlamarFuncion(string nombre, Valor argumento);
    }

    internal enum TipoToken { Numero, Texto, Ident, Op, ParenIzq, ParenDer, Fin }
}
