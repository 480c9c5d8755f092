/*
 * Turns a scanned or typed code into an invoice line. A scale barcode recognised by
 * TryParseBalanzaBarcode is looked up by its PLU and given a quantity; any other code is looked up
 * by its full text. The quantity is stored in the shared cantidad field before AgregarArticulo is
 * awaited, so that field must be set first. Every path past the empty check ends by awaiting
 * LimpiarCodigoInput.
 */
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages;

public partial class Facturacion : Microsoft.AspNetCore.Components.ComponentBase, IAsyncDisposable
{
    private async Task ProcesarCodigo()
    {
        if (string.IsNullOrEmpty(codigoTexto)) return;

        // If this is a scale code but the PLU lookup fails, execution falls through to looking up
        // the whole code text.
        var balanza = TryParseBalanzaBarcode(codigoTexto);
        if (balanza != null)
        {
            var respBalanza = await DataService.GetAsync<ApiResponse<ArticuloDto>>(
                "api/ventas/facturacion/articulo/codigo/" + Uri.EscapeDataString(balanza.Plu));
            if (respBalanza?.Success == true && respBalanza.Data != null)
            {
                var articulo = respBalanza.Data;
                if (balanza.Tipo == "precio")
                {
                    // The price currency prefers idMonedaPrincipal over idMoneda. Without a price
                    // list or a currency, the unit price stays 0.
                    long? idMonedaPrecio = idMonedaPrincipal ?? idMoneda;
                    decimal precioUnitario = 0m;
                    if (idListaPrecios.HasValue && idMonedaPrecio.HasValue)
                    {
                        var respPrecio = await DataService.GetAsync<ApiResponse<PrecioCotizadoDto>>(
                            $"api/ventas/facturacion/precio-cotizado?idLista={idListaPrecios}&idArticulo={articulo.Id}&idMoneda={idMonedaPrecio}");
                        if (respPrecio?.Data?.PrecioCotizado != null)
                        {
                            precioUnitario = respPrecio.Data.PrecioCotizado.Value;
                        }
                    }

                    if (precioUnitario > 0)
                    {
                        // A price label carries an amount, so the quantity is the amount divided
                        // by the unit price. For example, 150 / 60 = 2.5, rounded to 4 decimals.
                        cantidad = Math.Round(balanza.Valor / precioUnitario, 4);
                    }
                    else
                    {
                        // With no positive price, the quantity falls back to 1.
                        cantidad = 1m;
                    }
                    await AgregarArticulo(articulo, null);
                }
                else if (balanza.Tipo == "peso")
                {
                    // For a weight label, the value is used directly as the quantity.
                    cantidad = balanza.Valor;
                    await AgregarArticulo(articulo, null);
                }
                else
                {
                    cantidad = balanza.Valor;
                    await AgregarArticulo(articulo, null);
                }
                await LimpiarCodigoInput();
                return;
            }
        }

        var resp = await DataService.GetAsync<ApiResponse<ArticuloDto>>(
            "api/ventas/facturacion/articulo/codigo/" + Uri.EscapeDataString(codigoTexto));
        if (resp?.Success == true && resp.Data != null)
        {
            await AgregarArticulo(resp.Data, null);
            await LimpiarCodigoInput();
        }
        else
        {
            // The warning names the unmatched code text, and the input is cleared afterwards as on
            // the success paths.
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Warning,
                Summary = L.T("facturacion.noEncontrado"),
                Detail = string.Format(L.T("facturacion.codigoNoEncontrado"), codigoTexto)
            });
            await LimpiarCodigoInput();
        }
    }
}
