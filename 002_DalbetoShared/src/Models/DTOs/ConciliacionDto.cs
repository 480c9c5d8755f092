/*
 * Request and result shapes for importing a bank statement and reconciling it against book
 * movements, plus the requests for preparing and saving an invoice from a statement line.
 * ProcesarExtractoRequest carries the raw file with its column settings. ImportarExtractoRequest
 * repeats those settings but carries parsed ExtractoLineaDto rows instead of the file. No
 * JsonPropertyName is used, so wire names follow the serializer's naming policy.
 */
namespace Dalbeto.Shared.Models.DTOs;

public class ProcesarExtractoRequest
{
    /// <summary>
    /// FileContent and FileName are non-nullable but start as null!, so a request built without
    /// setting them holds null despite the type.
    /// </summary>
    public string FileContent { get; set; } = null!;
    public string FileName { get; set; } = null!;
    public long IdCuentaBancaria { get; set; }
    public int ColFecha { get; set; }
    public int ColDescripcion { get; set; }
    public int ColImporte { get; set; }
    public int ColSaldo { get; set; }
    public int ColComprobante { get; set; }
    public int FilaInicio { get; set; }
    public string? FormatoFecha { get; set; }
    public bool InvertirSigno { get; set; }
}

public class ExtractoLineaDto
{
    /// <summary>
    /// Fecha and Saldo are nullable while Importe is not, so an unset amount reads 0; FilaConError
    /// is the row-level flag kept beside those values.
    /// </summary>
    public DateTime? Fecha { get; set; }
    public string? Descripcion { get; set; }
    public string? Comprobante { get; set; }
    public decimal Importe { get; set; }
    public decimal? Saldo { get; set; }
    public bool FilaConError { get; set; }
}

public class ImportarExtractoRequest
{
    public long IdCuentaBancaria { get; set; }
    public int ColFecha { get; set; }
    public int ColDescripcion { get; set; }
    public int ColImporte { get; set; }
    public int ColSaldo { get; set; }
    public int ColComprobante { get; set; }
    public int FilaInicio { get; set; }
    public string? FormatoFecha { get; set; }
    public bool InvertirSigno { get; set; }
    /// <summary>
    /// Lineas starts as an empty list, so a request deserialized without it still exposes a
    /// non-null, empty collection.
    /// </summary>
    public List<ExtractoLineaDto> Lineas { get; set; } = new();
}

public class ImportarExtractoResultDto
{
    public long LoteImportacion { get; set; }
    public int TotalImportadas { get; set; }
    public int Conciliadas { get; set; }
    public int SinConciliar { get; set; }
}

public class ExtractoBancarioLineaDto
{
    public long Id { get; set; }
    public DateTime? Fecha { get; set; }
    public string? Descripcion { get; set; }
    public string? Comprobante { get; set; }
    public decimal Importe { get; set; }
    public decimal? Saldo { get; set; }
    public bool Conciliado { get; set; }
}

public class LibroMovimientoDto
{
    public long Id { get; set; }
    public DateTime? Fecha { get; set; }
    public string? Concepto { get; set; }
    public decimal Importe { get; set; }
}

public class ConciliacionDiferenciasDto
{
    /// <summary>
    /// SaldoBanco is a non-nullable decimal that reads 0 when unset; TieneSaldoBanco is the field
    /// that tells that case apart from a real zero balance.
    /// </summary>
    public bool TieneSaldoBanco { get; set; }
    public decimal SaldoBanco { get; set; }
    public decimal SaldoLibro { get; set; }
    /// <summary>
    /// Both pending lists start empty rather than null, and the two totals below are stored values,
    /// not computed from these lists.
    /// </summary>
    public List<ExtractoBancarioLineaDto> ExtractoSinConciliar { get; set; } = new();
    public List<LibroMovimientoDto> LibroSinConciliar { get; set; } = new();
    public decimal TotalExtractoPendiente { get; set; }
    public decimal TotalLibroPendiente { get; set; }
}

public class ConciliarManualRequest
{
    public long IdExtracto { get; set; }
    public long IdMovimientoBancario { get; set; }
}

public class CrearDesdeExtractoRequest
{
    public long IdExtracto { get; set; }
    public long? IdTipoMov { get; set; }
}

// ─── Facturación desde extracto ─────────────────────────────────────────────

public class PrepararFacturaRequestDto
{
    public long IdTipoMovimiento { get; set; }
    public string? Observacion { get; set; }
    public long? IdMovimientoAsociado { get; set; }
    public long? IdMesa { get; set; }
    public long? IdPuesto { get; set; }
}

public class PrepararFacturaDto
{
    public long NumeroComprobante { get; set; }
    public string? TipoMovimientoNombre { get; set; }
    public long? Pv { get; set; }
    public string? Tipo { get; set; }
    public string? Letra { get; set; }
    public bool EsFiscal { get; set; }
    public string? Resta { get; set; }
    public string? MueveStock { get; set; }
}

public class GuardarFacturaRequestDto
{
    /// <summary>
    /// Repeats the fields of PrepararFacturaRequestDto and adds NumeroComprobante, the same name
    /// and type PrepararFacturaDto returns, plus discount, seller and payment data. Vencimientos
    /// and Series are nullable, so null and an empty list are distinct states.
    /// </summary>
    public long IdTipoMovimiento { get; set; }
    public long NumeroComprobante { get; set; }
    public string? Observacion { get; set; }
    public long? IdMovimientoAsociado { get; set; }
    public long? IdMesa { get; set; }
    public long? IdPuesto { get; set; }
    public decimal? PagosCuenta { get; set; }
    public decimal? PorcentajeDescuento { get; set; }
    public decimal? ImporteDescuento { get; set; }
    public long? IdVendedor { get; set; }
    public bool EnviarArticulosARetirar { get; set; }
    public List<VencimientoMovimientoDto>? Vencimientos { get; set; }
    public List<SerieMovimientoDto>? Series { get; set; }
}

public class GuardarFacturaResponseDto
{
    public long Id { get; set; }
    public string? NombreReporte { get; set; }
}
