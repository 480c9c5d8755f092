namespace Dalbeto.Maui.Printing;

/// <summary>Comprobante a imprimir en la impresora fiscal.</summary>
public class InvoicePrintData
{
    public string TipoComprobante { get; set; } = "";
    public PrintLayout Layout { get; set; }
    public List<string> Lineas { get; set; } = new();
    public decimal Total { get; set; }
}

/// <summary>Resultado de un comprobante enviado a la impresora fiscal.</summary>
public class FiscalPrintResult
{
    public bool Success { get; set; }
    public string? Error { get; set; }
    public long? NumeroComprobante { get; set; }
}
