using System;

namespace Dalbeto.Maui.Printing;

/// <summary>
/// Controla una impresora fiscal por puerto serial.
/// </summary>
public interface IFiscalPrinter : IDisposable
{
    /// <summary>Abre la conexión con la impresora en el puerto indicado.</summary>
    void Open(string portName, int baudRate = 9600);

    /// <summary>Cierra la conexión con la impresora.</summary>
    void Close();

    /// <summary>
    /// Consulta el estado fiscal de la impresora.
    /// </summary>
    void CheckStatus();

    /// <summary>Cancela el comprobante que la impresora tenga abierto actualmente.</summary>
    void CancelDocument();

    /// <summary>Imprime un comprobante fiscal.</summary>
    FiscalPrintResult PrintFiscalDocument(InvoicePrintData data);

    /// <summary>
    /// Imprime un documento no fiscal.
    /// </summary>
    FiscalPrintResult PrintNonFiscalDocument(InvoicePrintData data);

    /// <summary>Emite el reporte Z de cierre diario.</summary>
    void DailyCloseZ();

    /// <summary>Emite el reporte X.</summary>
    void DailyCloseX();
}
