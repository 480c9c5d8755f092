/*
 * Adds one article as a row of the invoice being built, choosing a path by the article's data.
 * Variable articles and articles left without a price are handed to a dialog that returns the row.
 * Otherwise the method works out the price and the net before VAT, asks the server for any offer
 * discount, and posts the row. The server answers with the row and the new invoice totals, which
 * replace the page's shared state. The shared quantity goes back to 1 after each row that is
 * added.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Blazored.LocalStorage;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;
using global::System.Text.Json;
using global::System.Globalization;


namespace Dalbeto.UI.Pages
{
    public partial class Facturacion : IAsyncDisposable
    {
private async Task AgregarArticulo(ArticuloDto articulo, decimal? precioOverride = null)
        {
            if (articulo.Variable == true)
            {
                // A variable article has its variation chosen in a dialog, and the dialog builds
                // the row, so the price logic below is skipped entirely.
                var resVariacion = await DialogService.OpenAsync<SeleccionarVariacionFacturacion>(
                    L.T("facturacion.seleccionarVariacion"),
                    new Dictionary<string, object>
                    {
                        ["IdArticulo"] = articulo.Id,
                        ["Cantidad"] = cantidad,
                        ["IdMesa"] = mesaSeleccionada?.Id,
                        ["PuedeModificarPrecios"] = puedeModificarPrecios,
                        ["PuedeAplicarDescuentos"] = puedeAplicarDescuentos,
                        ["EsMonotributo"] = esMonotributo,
                        ["IdIva0"] = idIva0
                    });

                // A null or boolean result adds no row; any other object is taken as the row data.
                if (resVariacion is not null and not bool)
                {
                    ApplyDialogRenglonResult(resVariacion, articulo.Nombre);
                    cantidad = 1m;
                    await LimpiarCodigoInput();
                    if (gridRenglones is not null) await gridRenglones.Reload();
                    await InvokeAsync(StateHasChanged);
                }
                return;
            }

            decimal precioFinal = 0m;
            decimal neto = 0m;
            // The main currency, when set, takes precedence over the current one for quoting. The
            // manual dialog further down still receives idMoneda.
            var monedaParaPrecio = idMonedaPrincipal ?? idMoneda;

            if (precioOverride.HasValue)
            {
                // Tenía precio diferenciado por moneda
                precioFinal = precioOverride.Value;

                // Without VAT on the article, under monotributo, or with a zero override price,
                // the net equals the price.
                if (precioFinal > 0 && articulo.IdIva.HasValue && !esMonotributo)
                {
                    // Calcular neto según si el precio incluye IVA o no
                    if (ivaIncluido)
                    {
                        var ivaRes = await DataService.GetAsync<ApiResponse<ImpuestoDto>>($"api/ventas/facturacion/impuesto/{articulo.IdIva}");
                        // This strips the VAT out of a price that includes it. For example, a
                        // price of 121 at 21 percent gives a net of 121 / 1.21 = 100.
                        if (ivaRes?.Data?.Porcentaje is decimal pct)
                            neto = precioFinal / (1 + pct / 100);
                    }
                    else
                    {
                        neto = precioFinal;
                    }
                }
                else
                {
                    neto = precioFinal;
                }
            }
            else if (idListaPrecios != null && monedaParaPrecio != null)
            {
                // Cotizar por lista y moneda
                var resCotizado = await DataService.GetAsync<ApiResponse<PrecioCotizadoDto>>(
                    $"api/ventas/facturacion/precio-cotizado?idLista={idListaPrecios}&idArticulo={articulo.Id}&idMoneda={monedaParaPrecio}");
                // If no quote comes back, the price stays 0 and the manual-entry dialog below is
                // opened.
                if (resCotizado?.Data?.PrecioCotizado is decimal pc)
                    precioFinal = pc;

                // Monotributo invoices carry no VAT, so the net is the full price.
                if (esMonotributo)
                {
                    neto = precioFinal;
                }
                else if (precioFinal > 0 && articulo.IdIva.HasValue)
                {
                    if (ivaIncluido)
                    {
                        var ivaRes = await DataService.GetAsync<ApiResponse<ImpuestoDto>>($"api/ventas/facturacion/impuesto/{articulo.IdIva}");
                        if (ivaRes?.Data?.Porcentaje is decimal pct)
                            neto = precioFinal / (1 + pct / 100);
                    }
                    else
                    {
                        neto = precioFinal;
                    }
                }
            }

            // Si el precio es 0, abrir diálogo para ingresarlo manualmente
            if (precioFinal == 0m)
            {
                // The price is still 0 when there was no override, when the list or currency was
                // missing, or when the quote returned nothing.
                var paramsSinPrecio = new Dictionary<string, object>
                {
                    ["IdArticulo"] = articulo.Id,
                    ["Cantidad"] = cantidad,
                    ["IdMesa"] = mesaSeleccionada?.Id,
                    ["IvaIncluido"] = ivaIncluido,
                    ["PuedeModificarPrecios"] = puedeModificarPrecios,
                    ["PuedeAplicarDescuentos"] = puedeAplicarDescuentos,
                    ["EsMonotributo"] = esMonotributo,
                    ["IdIva0"] = idIva0
                };
                // The list and currency keys are added only when a value exists, so the dialog
                // never receives them as null.
                if (idListaPrecios.HasValue) paramsSinPrecio["IdListaPrecios"] = idListaPrecios.Value;
                if (idMoneda.HasValue) paramsSinPrecio["IdMoneda"] = idMoneda.Value;
                var resSinPrecio = await DialogService.OpenAsync<AgregarRenglonFacturacion>(L.T("facturacion.agregarItem"), paramsSinPrecio);
                if (resSinPrecio is not null and not bool)
                {
                    ApplyDialogRenglonResult(resSinPrecio, articulo.Nombre);
                    cantidad = 1m;
                    await LimpiarCodigoInput();
                    if (gridRenglones is not null) await gridRenglones.Reload();
                    await InvokeAsync(StateHasChanged);
                }
                return;
            }

            // Buscar descuento por cantidad de la oferta si aplica
            decimal? descuentoOferta = null;
            // The discount depends on the quantity being added and, when one is set, on the price
            // list.
            if (articulo.Oferta == true)
            {
                try
                {
                    var qsOferta = $"api/articulos/{articulo.Id}/oferta-aplicable?cantidad={cantidad}";
                    if (idListaPrecios.HasValue)
                        qsOferta += $"&idLista={idListaPrecios.Value}";
                    var resOferta = await DataService.GetAsync<ApiResponse<OfertaAplicableDto>>(qsOferta);
                    // Only a successful reply with a positive discount is used. Errors are
                    // swallowed, so the row is still added, just without a discount.
                    if (resOferta?.Success == true && resOferta.Data is OfertaAplicableDto od && od.Descuento > 0)
                        descuentoOferta = od.Descuento;
                }
                catch { /* silenciar para no bloquear la venta */ }
            }

            // Under monotributo the VAT id is replaced by idIva0. Articles in
            // articulosEstacionamientoIds get NoStock = 1, and all other articles get null.
            var createDto = new RenglonFacturacionCreateDto
            {
                IdArticulo = articulo.Id,
                Descripcion = articulo.Nombre,
                Cantidad = cantidad,
                Precio = precioFinal,
                Neto = neto,
                IdIva = esMonotributo ? idIva0 : articulo.IdIva,
                IdDeposito = idDeposito,
                IdMesa = mesaSeleccionada?.Id,
                NoStock = articulosEstacionamientoIds.Contains(articulo.Id) ? 1 : null,
                Descuento = descuentoOferta
            };

            var res = await DataService.PostAsync<ApiResponse<RenglonConTotalesDto>>("api/ventas/facturacion/renglones", createDto);
            // When the post fails, nothing local changes and the quantity is kept for a retry.
            if (res?.Success == true && res.Data is RenglonConTotalesDto data)
            {
                try
                {
                    // A new list is built and reassigned rather than appended to, so renglones
                    // always receives a new reference.
                    var nuevaLista = new List<VistaRenglonFacturacionDto>(renglones);
                    nuevaLista.Add(data.Renglon);
                    renglones = nuevaLista;
                    totales = data.Totales;
                    // This runs only after totales is replaced, so it works on the totals returned
                    // with this row.
                    AplicarDescuentoATotales();
                    if (mesaSeleccionada != null)
                    {
                        // The occupied-tables set is also copied and reassigned. Adding a table
                        // that is already occupied leaves its contents unchanged.
                        var nuevasOcupadas = new HashSet<long>(mesasOcupadas);
                        nuevasOcupadas.Add(mesaSeleccionada.Id);
                        mesasOcupadas = nuevasOcupadas;
                    }
                    // Reset cantidad y re-enfocar input
                    cantidad = 1m;
                    await LimpiarCodigoInput();
                    // Contador compacto para chip MVP2 (y barra móvil)
                    ultimoArticuloNombre = articulo.Nombre;
                    // This is the unit price before any offer discount.
                    ultimoArticuloPrecio = precioFinal;
                }
                finally
                {
                    // The re-render runs in the finally block, so it still happens if clearing the
                    // input throws.
                    await InvokeAsync(StateHasChanged);
                }
            }
        }
    }
}
