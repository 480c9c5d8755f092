/*
 * Data shapes for the fixed-asset module. They cover the location catalog, the asset record and
 * its movement history, monthly depreciation, revaluations and period closes, maintenance plans
 * and work orders, and insurance policies. ActivoPeriodos holds the integer month arithmetic for
 * the int Periodo fields used by depreciation, revaluation and close records. The constant classes
 * hold the string codes kept in Tipo, Estado and UnidadUso fields, and each maps a code to a
 * display label. Apart from ActivoPeriodos and the labels, the only logic is a few computed
 * properties: Amortiza on close lines and CostoTotal on orders.
 */
using System;
using System.Collections.Generic;

namespace Dalbeto.Shared.Models.DTOs
{
    // Ubicación genérica (catálogo reutilizable).
    public class ActivoUbicacionDto
    {
        public long Id { get; set; }
        public string? Codigo { get; set; }
        public string? Nombre { get; set; }
        public long? IdPadre { get; set; }
        public string? Descripcion { get; set; }
        public bool? Baja { get; set; }
        public string? Padre { get; set; }
    }

    // Una línea del cuadro por rubro.
    public class ActivoCuadroLineaDto
    {
        public long? IdCategoria { get; set; }
        public string? Categoria { get; set; }
        /// <summary>
        /// Number of assets counted in this category's row.
        /// </summary>
        public int Cantidad { get; set; }

        /// <summary>
        /// Opening value, each movement column and the closing value are all stored separately.
        /// Nothing here derives ValorOrigenCierre or AmortAcumuladaCierre from the other columns,
        /// so whoever fills a line must keep them consistent.
        /// </summary>
        public decimal ValorOrigenInicio { get; set; }
        public decimal Altas { get; set; }
        public decimal Mejoras { get; set; }
        public decimal Revaluos { get; set; }
        public decimal Bajas { get; set; }
        public decimal ValorOrigenCierre { get; set; }

        public decimal AmortAcumuladaInicio { get; set; }
        public decimal AmortEjercicio { get; set; }
        public decimal AmortBajas { get; set; }
        public decimal AmortAcumuladaCierre { get; set; }

        public decimal ValorResidualCierre { get; set; }
    }

    // Cuadro completo: líneas por rubro + total. Solo lectura.
    public class ActivoCuadroDto
    {
        /// <summary>
        /// Integer period bounds. When they use the YYYYMM encoding, ActivoPeriodos.Etiqueta
        /// formats them as MM/YYYY.
        /// </summary>
        public int PeriodoDesde { get; set; }
        public int PeriodoHasta { get; set; }

        /// <summary>
        /// Both collections start non-null, so a freshly built report can be iterated and its Total
        /// read without null checks. Total is its own line and is not summed from Lineas here.
        /// </summary>
        public List<ActivoCuadroLineaDto> Lineas { get; set; } = new();
        public ActivoCuadroLineaDto Total { get; set; } = new ActivoCuadroLineaDto();
    }

    public class ActivoDto
    {
        public long Id { get; set; }
        public string? Codigo { get; set; }
        public string? Descripcion { get; set; }
        public long? IdCategoria { get; set; }
        public string? Categoria { get; set; }
        public string? Marca { get; set; }
        public string? Modelo { get; set; }
        public string? NumeroSerie { get; set; }
        public long? IdProveedor { get; set; }
        public long? IdMovimientoCompra { get; set; }
        public DateTime? FechaCompra { get; set; }
        public DateTime? FechaAlta { get; set; }
        public decimal? ValorOrigen { get; set; }
        public long? IdMoneda { get; set; }
        public DateTime? GarantiaHasta { get; set; }
        public string? Observaciones { get; set; }
        public bool? Baja { get; set; }

        // Amortización
        public bool? Amortiza { get; set; }
        public int? VidaUtilMeses { get; set; }
        public string? MetodoAmortizacion { get; set; }
        public decimal? ValorResidualEstimado { get; set; }
        public DateTime? FechaPuestaMarcha { get; set; }
        public string? UnidadUso { get; set; }
        public long? IdCuentaContrapartidaAlta { get; set; }

        // Cómo se reconoce el alta en el contable.
        public string? ModoAlta { get; set; }
        public long? IdCentroCosto { get; set; }
        public string? CentroCosto { get; set; }

        public long? IdUbicacion { get; set; }
        public string? Ubicacion { get; set; }
        public long? IdResponsable { get; set; }
        public string? Responsable { get; set; }
        public string? Estado { get; set; }
        public DateTime? UltimoMovimiento { get; set; }
    }

    /// <summary>
    /// Inherits every ActivoDto field and adds only MotivoAlta, so it can be passed wherever an
    /// ActivoDto is expected.
    /// </summary>
    public class ActivoAltaDto : ActivoDto
    {
        public string? MotivoAlta { get; set; }
    }

    // El historial de movimientos del bien y sus adjuntos.
    public class ActivoMovimientoDto
    {
        public long Id { get; set; }
        public long IdActivo { get; set; }
        public string? Tipo { get; set; }
        public DateTime? Fecha { get; set; }
        public long? IdUbicacion { get; set; }
        public string? Ubicacion { get; set; }
        public long? IdResponsable { get; set; }
        public string? Responsable { get; set; }
        public string? Estado { get; set; }
        public string? Motivo { get; set; }
        public long? IdUsuario { get; set; }
        public string? Usuario { get; set; }

        // Vínculo con el contable — IMPORTE y CUENTA
        public decimal? Importe { get; set; }
        public long? IdCuentaContrapartida { get; set; }
    }

    public class ActivoAdjuntoDto
    {
        public long Id { get; set; }
        public long IdActivo { get; set; }
        public string? Tipo { get; set; }
        public string? Archivo { get; set; }
        public string? Descripcion { get; set; }
        public int? Orden { get; set; }
        public DateTime? Creado { get; set; }
    }

    // Períodos de amortización: mes-año codificado como YYYYMM (entero) — numérico y ordenable,
    // sin parsear fechas. Mayo de 2026 = 202605.
    public static class ActivoPeriodos
    {
        /// <summary>
        /// Multiplying the year by 100 leaves two digits for the month and drops the day. For
        /// example, 17 May 2026 gives 2026*100+5 = 202605.
        /// </summary>
        public static int De(DateTime fecha) => fecha.Year * 100 + fecha.Month;

        /// <summary>
        /// Uses DateTime.Today, so the current period follows the local clock's date.
        /// </summary>
        public static int Actual() => De(DateTime.Today);

        // El último día calendario del período.
        public static DateTime FinDeMes(int periodo)
        {
            // Integer division and remainder split the period back apart. For example, 202602
            // gives año 2026 and mes 2, DaysInMonth returns 28, and the result is 28 Feb 2026.
            // Precondition: a month of 1 to 12. A period such as 202613 makes DaysInMonth throw
            // ArgumentOutOfRangeException, so check EsValido first.
            int año = periodo / 100, mes = periodo % 100;
            return new DateTime(año, mes, DateTime.DaysInMonth(año, mes));
        }

        /// <summary>
        /// Same split as FinDeMes. 202613 fails on the month and 189912 fails on the year. A
        /// negative input also fails, because C# keeps the remainder's sign: -202605 % 100 is -5.
        /// </summary>
        public static bool EsValido(int periodo)
        {
            int mes = periodo % 100, año = periodo / 100;
            return mes >= 1 && mes <= 12 && año >= 1900 && año <= 2999;
        }

        // Meses transcurridos entre dos períodos: Diferencia(202605, 202608) = 3. Puede ser negativo.
        public static int Diferencia(int a, int b) =>
            (b / 100 - a / 100) * 12 + (b % 100 - a % 100);

        // "MM/AAAA": Etiqueta(202605) = "05/2026"; vacío si el período no es válido.
        public static string Etiqueta(int? periodo) =>
            periodo == null || !EsValido(periodo.Value) ? ""
            : $"{periodo.Value % 100:00}/{periodo.Value / 100}";
    }

    // Una fila de la amortización de un período (una línea por activo amortizable).
    public class ActivoAmortizacionDto
    {
        public long Id { get; set; }
        public long IdActivo { get; set; }
        public string? Codigo { get; set; }
        public string? Descripcion { get; set; }
        /// <summary>
        /// The month to which this row's Importe belongs, in the YYYYMM form handled by
        /// ActivoPeriodos.
        /// </summary>
        public int Periodo { get; set; }              // 202605
        public DateTime? FechaCalculo { get; set; }

        public decimal BaseAmortizable { get; set; }

        // Cuánto se amortiza en este período.
        public decimal Importe { get; set; }

        public int Meses { get; set; }
        public bool Anulado { get; set; }
        public decimal? AcumuladoHasta { get; set; }
    }

    // Los valores de un activo: datos base, revalúos y amortización acumulada.
    public class ActivoValoresDto
    {
        public long Id { get; set; }
        public string? Codigo { get; set; }
        public string? Descripcion { get; set; }
        public bool? Amortiza { get; set; }
        public string? MetodoAmortizacion { get; set; }
        public int? VidaUtilMeses { get; set; }
        public DateTime? FechaPuestaMarcha { get; set; }
        /// <summary>
        /// Unlike ActivoDto, ValorOrigen and ValorResidualEstimado are non-nullable here, so a
        /// missing value reads as 0 rather than null.
        /// </summary>
        public decimal ValorOrigen { get; set; }
        public decimal ValorResidualEstimado { get; set; }
        public decimal Revaluos { get; set; }
        public decimal AmortizacionAcumulada { get; set; }
        public decimal BaseAmortizable { get; set; }
        public decimal ValorResidual { get; set; }
        /// <summary>
        /// Nullable period. ActivoPeriodos.Etiqueta accepts an int? directly and returns an empty
        /// string for null or an invalid value.
        /// </summary>
        public int? UltimoPeriodo { get; set; }
    }

    // Registro de Revaluo: un ajuste del valor de origen posterior al alta (mejora o revalúo).
    public class ActivoRevaluoDto
    {
        public long Id { get; set; }
        public long IdActivo { get; set; }
        public int Periodo { get; set; }              // 202605
        public DateTime? Fecha { get; set; }
        public decimal Importe { get; set; }
        public decimal? Coeficiente { get; set; }
        /// <summary>
        /// Holds one of the ActivoRevaluoTipos codes. Etiqueta in that class turns it into display
        /// text.
        /// </summary>
        public string? Tipo { get; set; }             // 'REVALUO' o 'MEJORA'
        public string? Motivo { get; set; }
        public bool? Baja { get; set; }
        public long? IdCuentaContrapartida { get; set; }
    }

    // Nombres legibles de los dos tipos de Revaluo.
    public static class ActivoRevaluoTipos
    {
        public const string Revaluo = "REVALUO";
        public const string Mejora = "MEJORA";
        /// <summary>
        /// The accepted codes, in the order a selector would list them.
        /// </summary>
        public static readonly string[] Todos = { Revaluo, Mejora };
        /// <summary>
        /// Only the exact code "MEJORA" maps to "Mejora". Null, lowercase "mejora" and any other
        /// text all come out as "Revalúo".
        /// </summary>
        public static string Etiqueta(string? v) => v == Mejora ? "Mejora" : "Revalúo";
    }

    // Una línea del informe de un cierre de período.
    public class ActivoCierreLineaDto
    {
        public long IdActivo { get; set; }
        public string? Codigo { get; set; }
        public string? Descripcion { get; set; }
        public decimal BaseAmortizable { get; set; }
        public decimal Importe { get; set; }
        public decimal AcumuladoPrevio { get; set; }
        public string? Motivo { get; set; }           // no nulo si se SALTEÓ; nulo si se amortiza
        /// <summary>
        /// Derived from Motivo alone, with no setter. Only null means amortized, so a Motivo of ""
        /// still makes Amortiza false and counts the line as skipped.
        /// </summary>
        public bool Amortiza => Motivo == null;
    }

    // El cierre de un período.
    public class ActivoCierreDto
    {
        public int Periodo { get; set; }
        public List<ActivoCierreLineaDto> Lineas { get; set; } = new();
        /// <summary>
        /// Total and both counters are stored values. Nothing here recomputes them from Lineas, so
        /// they stay in step only if the producer fills them together.
        /// </summary>
        public decimal Total { get; set; }
        public int CantidadAmortizada { get; set; }
        public int CantidadSalteada { get; set; }
        /// <summary>
        /// Carries whether the period was already closed at the time the report was produced.
        /// </summary>
        public bool YaCerrado { get; set; }
    }

    // ============================================================
    // Mantenimiento: planes preventivos y órdenes de trabajo
    // ============================================================

    // Dos disparadores posibles del plan.
    public static class ActivoPlanTipos
    {
        public const string Tiempo = "TIEMPO";
        public const string Uso = "USO";
        public static readonly string[] Todos = { Tiempo, Uso };
        /// <summary>
        /// Known codes get a readable label. Any other code is returned unchanged, and null becomes
        /// an empty string.
        /// </summary>
        public static string Etiqueta(string? t) => t switch
        {
            Tiempo => "Por tiempo", Uso => "Por uso", _ => t ?? "",
        };
    }

    // Preventivo = programado por anticipado. Correctivo = armado entre medias.
    public static class ActivoOrdenTipos
    {
        public const string Preventivo = "PREVENTIVO";
        public const string Correctivo = "CORRECTIVO";
        public static readonly string[] Todos = { Preventivo, Correctivo };
        /// <summary>
        /// Same fallback as the plan labels: an unknown code passes through as-is and null gives
        /// "".
        /// </summary>
        public static string Etiqueta(string? t) => t switch
        {
            Preventivo => "Preventivo", Correctivo => "Correctivo", _ => t ?? "",
        };
    }

    // El ciclo de una orden, de pendiente a realizada (o cancelada en cualquier punto).
    public static class ActivoOrdenEstados
    {
        public const string Pendiente = "PENDIENTE";
        public const string EnProceso = "EN_PROCESO";
        public const string Realizada = "REALIZADA";
        public const string Cancelada = "CANCELADA";
        public static readonly string[] Todos = { Pendiente, EnProceso, Realizada, Cancelada };
        public static readonly string[] Abiertos = { Pendiente, EnProceso };
        /// <summary>
        /// Note that EN_PROCESO is shown with a space, as "En proceso". Unknown codes pass through
        /// unchanged and null becomes "".
        /// </summary>
        public static string Etiqueta(string? e) => e switch
        {
            Pendiente => "Pendiente", EnProceso => "En proceso",
            Realizada => "Realizada", Cancelada => "Cancelada", _ => e ?? "",
        };
    }

    // Los dos únicos contadores: kilómetros y horas.
    public static class ActivoUnidadesUso
    {
        public const string Kilometros = "KM";
        public const string Horas = "HS";
        public static readonly string[] Todas = { Kilometros, Horas };
        /// <summary>
        /// Unlike the other label helpers, anything that is not KM or HS, including null, is shown
        /// as "Sin contador" instead of being passed through.
        /// </summary>
        public static string Etiqueta(string? u) => u switch
        {
            Kilometros => "Kilómetros", Horas => "Horas", _ => "Sin contador",
        };
    }

    public class ActivoPlanDto
    {
        public long Id { get; set; }
        public long IdActivo { get; set; }
        public string? ActivoCodigo { get; set; }
        public string? ActivoDescripcion { get; set; }
        /// <summary>
        /// A counter code that ActivoUnidadesUso.Etiqueta can turn into "Kilómetros", "Horas" or
        /// "Sin contador".
        /// </summary>
        public string? UnidadUso { get; set; }
        public string? Nombre { get; set; }
        /// <summary>
        /// One of the ActivoPlanTipos codes. The frequency fields below differ in type: whole days,
        /// or a decimal counter amount.
        /// </summary>
        public string? Tipo { get; set; }              // 'TIEMPO', 'USO'
        public int? FrecuenciaDias { get; set; }
        public decimal? FrecuenciaUso { get; set; }
        public int? AnticipacionDias { get; set; }

        // Cuándo arranca el cálculo del próximo vencimiento.
        public DateTime? FechaInicio { get; set; }

        public string? Tareas { get; set; }
        public long? IdResponsable { get; set; }
        public bool? Activo { get; set; }
        public bool? Baja { get; set; }

        // Campos de lectura:
        public DateTime? UltimaFecha { get; set; }
        public decimal? UltimaLectura { get; set; }
        public decimal? LecturaActual { get; set; }
        public long? IdOrdenAbierta { get; set; }

        // Para el plan por tiempo
        public DateTime? ProximoVencimiento { get; set; }

        // Para el plan por uso
        public decimal? ProximoUso { get; set; }
        public decimal? Faltante { get; set; }

        /// <summary>
        /// A stored flag. Nothing in this shape computes it from ProximoVencimiento or Faltante.
        /// </summary>
        public bool Vencido { get; set; }
    }

    // Las lecturas del contador. El registro guarda UN valor; la unidad la lleva el bien.
    public class ActivoLecturaDto
    {
        public long Id { get; set; }
        public long IdActivo { get; set; }
        public DateTime? Fecha { get; set; }
        /// <summary>
        /// A single decimal reading with no unit of its own. It is read against the UnidadUso of
        /// the asset with that IdActivo.
        /// </summary>
        public decimal Valor { get; set; }
        public string? Observaciones { get; set; }
        public string? Usuario { get; set; }
    }

    // La orden de trabajo. Nace de un plan o se da de alta a mano.
    public class ActivoOrdenDto
    {
        public long Id { get; set; }
        public int? Numero { get; set; }

        public long IdActivo { get; set; }
        public string? ActivoCodigo { get; set; }
        public string? ActivoDescripcion { get; set; }

        public long? IdPlan { get; set; }
        public string? PlanNombre { get; set; }

        /// <summary>
        /// Tipo holds an ActivoOrdenTipos code and Estado an ActivoOrdenEstados code. Each class's
        /// Etiqueta gives the display text.
        /// </summary>
        public string? Tipo { get; set; }
        public string? Estado { get; set; }

        public DateTime? FechaProgramada { get; set; }
        public DateTime? FechaInicio { get; set; }
        public DateTime? FechaFin { get; set; }

        public long? IdResponsable { get; set; }
        public string? Responsable { get; set; }

        public string? Descripcion { get; set; }
        public string? Diagnostico { get; set; }

        public decimal? CostoManoObra { get; set; }
        public decimal? CostoRepuestos { get; set; }

        // El contador en el cierre de la orden.
        public decimal? Lectura { get; set; }

        public bool? GeneradaAuto { get; set; }
        public string? Observaciones { get; set; }
        public bool? Baja { get; set; }

        /// <summary>
        /// Read-only sum in which a missing cost counts as zero. For example, CostoManoObra 1500
        /// and CostoRepuestos null give 1500, and both null give 0.
        /// </summary>
        public decimal CostoTotal => (CostoManoObra ?? 0) + (CostoRepuestos ?? 0);

        /// <summary>
        /// Both lists start empty rather than null, so an order with no tasks or spare parts can
        /// still be iterated.
        /// </summary>
        public List<ActivoOrdenTareaDto> Tareas { get; set; } = new();
        public List<ActivoOrdenRepuestoDto> Repuestos { get; set; } = new();
    }

    public class ActivoOrdenTareaDto
    {
        public long Id { get; set; }
        public string? Descripcion { get; set; }
        public bool Realizada { get; set; }
        public int Orden { get; set; }
    }

    public class ActivoOrdenRepuestoDto
    {
        public long Id { get; set; }
        public long? IdArticulo { get; set; }
        public string? Descripcion { get; set; }
        /// <summary>
        /// Defaults to one unit, so a spare-part line created without an explicit quantity counts
        /// as a single unit.
        /// </summary>
        public decimal Cantidad { get; set; } = 1;
        public decimal CostoUnit { get; set; }
        /// <summary>
        /// A stored value, not computed from Cantidad and CostoUnit. For example, 2 units at 150
        /// need Subtotal set to 300 by whoever fills the line.
        /// </summary>
        public decimal Subtotal { get; set; }
        public bool? DescontadoStock { get; set; }
    }

    // Un repuesto de referencia.
    public class ActivoArticuloDto
    {
        public long Id { get; set; }
        public string? Codigo { get; set; }
        public string? Nombre { get; set; }
        public decimal? Costo { get; set; }
    }

    public class ActivoGeneracionDto
    {
        public int Generadas { get; set; }
        /// <summary>
        /// Starts empty, so a run that produced nothing still returns a usable list.
        /// </summary>
        public List<string> Detalle { get; set; } = new();
    }

    // Una fila corta de catálogo: identificador numérico + texto.
    public class ActivoReferenciaDto
    {
        public long Id { get; set; }
        public string? Nombre { get; set; }
    }

    // ============================================================
    // Gestión de seguros: pólizas / cobertura
    // ============================================================

    // Una póliza, con sus bienes adheridos.
    public class ActivoSeguroDto
    {
        public long Id { get; set; }
        public string? Compania { get; set; }
        public string? NumeroPoliza { get; set; }
        public DateTime? VigenciaDesde { get; set; }
        public DateTime? VigenciaHasta { get; set; }
        public decimal? SumaAsegurada { get; set; }
        public decimal? Prima { get; set; }
        public long? IdMoneda { get; set; }
        public string? Moneda { get; set; }
        public string? Observaciones { get; set; }
        public bool? Baja { get; set; }
        /// <summary>
        /// A stored count, separate from both lists below. It is not derived from Bienes or
        /// IdsActivos here.
        /// </summary>
        public long CantidadBienes { get; set; }

        public string? Estado { get; set; }
        /// <summary>
        /// IdsActivos carries only the linked asset ids, while Bienes carries id-and-name pairs.
        /// Nothing in this class keeps the two in sync.
        /// </summary>
        public List<long> IdsActivos { get; set; } = new();

        public List<ActivoReferenciaDto> Bienes { get; set; } = new();
    }

    // Las listas que cargan los combos de los formularios de activos y seguros, en una sola pasada.
    public class ActivosReferenciasDto
    {
        /// <summary>
        /// Every list is initialized empty, so a category that is not loaded yields an empty combo
        /// instead of a null reference.
        /// </summary>
        public List<ActivoCategoriaDto> Categorias { get; set; } = new();
        public List<ActivoUbicacionDto> Ubicaciones { get; set; } = new();
        public List<ActivoReferenciaDto> Responsables { get; set; } = new();
        public List<ActivoReferenciaDto> Proveedores { get; set; } = new();
        public List<ActivoReferenciaDto> Monedas { get; set; } = new();
        public List<ActivoReferenciaDto> Cuentas { get; set; } = new();
        public List<ActivoReferenciaDto> CentrosCosto { get; set; } = new();
    }
}
