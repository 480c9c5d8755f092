/*
 * Runs the billing page's user actions: saving a voucher in two server steps, adding an article
 * line, and clearing stored form state. Saving reads the pending form values (movement type, note,
 * linked movement, table, post, discount) from browser local storage. It asks the server to
 * prepare the voucher and shows the result for confirmation. It then posts the save with the
 * previewed number, clears the stored keys, and prints or opens a report. Adding a line fetches
 * price and stock together, lets a pending quita replace the price, warns on empty stock, adds the
 * line and reloads data in a background task. The isSaving flag and the StateHasChanged calls keep
 * the rendered page in step with these async steps.
 */
using System.Net.Http.Json;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Radzen;
using TinyMCE.Blazor;
using Dalbeto.Shared.Models;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Extensions;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages
{
    public partial class Facturacion
    {
        // ==================== ACCIONES ====================
        #region Acciones

        /// <summary>
        /// Confirma el comprobante y lo guarda en la BD. Se ejecuta cuando el usuario clickea Guardar,
        /// después de preparar la factura (obtener número, fecha) y esperar confirmación.
        /// Lee los datos adicionales (observación, mesa) de localStorage.
        /// </summary>
        private async Task ConfirmarYGuardarFactura()
        {
            // Defaults held only until the local storage reads inside the try overwrite them.
            long tipoMovimientoId = 0;
            string observacion = "";
            long? idMovimientoAsociado = null;
            long? idMesa = null;

            // Bandera que indica cuándo detenernos (sin salir del try principal que maneja el finally).
            var salir = false;

            // The flow uses nested else branches instead of returns, so every path (prepare
            // failure, cancel, save failure or exception) ends in the finally that resets isSaving
            // and re-renders.
            try
            {
                Console.WriteLine("ConfirmarYGuardarFactura started");

                // DEBUG: Check localStorage values at start of Save
                tipoMovimientoId = await LocalStorage.GetItemAsync<long>("facturacion_tipoMovimientoId");
                Console.WriteLine($"tipoMovimientoId from localStorage: {tipoMovimientoId}");
                observacion = await LocalStorage.GetItemAsStringAsync("facturacion_observacion");
                Console.WriteLine($"observacion from localStorage: {observacion}");
                idMovimientoAsociado = await LocalStorage.GetItemAsync<long?>("facturacion_idMovimientoAsociado");
                Console.WriteLine($"idMovAsociado from localStorage: {idMovimientoAsociado}");
                idMesa = await LocalStorage.GetItemAsync<long?>("facturacion_idMesa");
                Console.WriteLine($"idMesa from localStorage: {idMesa}");
                // The stored post wins. The page's own idPuesto field is used only when this read
                // yields null: for example, stored null and field 3 sends 3, while stored 7 sends
                // 7.
                var idPuestoLocalStorage = await LocalStorage.GetItemAsync<long?>("facturacion_idPuesto");
                Console.WriteLine($"idPuesto from localStorage: {idPuestoLocalStorage}");

                // Fallback: si localStorage no tiene el idPuesto, usar el del usuario
                var idPuesto = idPuestoLocalStorage ?? this.idPuesto;
                Console.WriteLine($"idPuesto a usar: {idPuesto}");

                // The first request saves nothing; it only returns the movement type name, the
                // fiscal flag and the number that the confirmation dialog shows.
                Console.WriteLine("About to call API preparar endpoint");
                // Llamar al endpoint 1: preparar factura (obtener número y fecha)
                var prepararResponse = await DataService.PostAsync<ApiResponse<PrepararFacturaDto>>("api/ventas/facturacion/preparar", new
                {
                    TipoMovimientoId = tipoMovimientoId,
                    Observacion = observacion,
                    IdMovimientoAsociado = idMovimientoAsociado,
                    IdMesa = idMesa,
                    IdPuesto = idPuesto
                });

                Console.WriteLine($"IdPuesto enviado: {idPuesto}");
                Console.WriteLine($"API response received: Success={prepararResponse?.Success}, Error={prepararResponse?.Error}");

                // A null response, Success not true, or missing Data all count as failure. The
                // server's error text is shown if present, otherwise a localized fallback.
                if (prepararResponse?.Success != true || prepararResponse.Data == null)
                {
                    var error = prepararResponse?.Error ?? L.T("facturacion.errorPrepararFactura");
                    Console.WriteLine($"PrepararFactura ERROR: {error}");
                    NotificationService.Notify(new NotificationMessage
                    {
                        Severity = NotificationSeverity.Error,
                        Summary = L.T("facturacion.error"),
                        Detail = error
                    });
                    salir = true;
                }
                else
                {
                    // For fiscal types the number is left out of the message, because the fiscal
                    // controller assigns it. Other types pass the type name and the prepared
                    // number as format arguments to the localized text.
                    var prepararResult = prepararResponse.Data;

                // Mostrar confirmación al usuario
                var confirmMessage = prepararResult.EsFiscal
                    ? $"Confirma {prepararResult.TipoMovimientoNombre}? (nro. asignado por controlador fiscal)"
                    : string.Format(L.T("facturacion.confirmaComprobante"), prepararResult.TipoMovimientoNombre, prepararResult.NumeroComprobante);
                
                // Confirm yields a nullable bool. Closing the dialog gives null, which the != true
                // check treats the same as pressing cancel.
                var confirmado = await DialogService.Confirm(
                    confirmMessage,
                    prepararResult.TipoMovimientoNombre,
                    new ConfirmOptions { OkButtonText = L.T("facturacion.confirmar"), CancelButtonText = L.T("facturacion.cancelar") });

                if (confirmado != true)
                {
                    salir = true;
                }
                else
                {
                    // isSaving is raised only after the user confirms, and is rendered before the
                    // save request goes out; the outer finally lowers it again.
                    isSaving = true;
                    await InvokeAsync(StateHasChanged);

                    // Get discount from localStorage
                    var porcentajeDescuento = await LocalStorage.GetItemAsync<decimal>("facturacion_porcentajeDescuento");
                    
                    // Llamar al endpoint 2: confirmar y guardar la factura
                    var response = await DataService.PostAsync<ApiResponse<GuardarFacturaResponseDto>>("api/ventas/facturacion/guardar", new
                    {
                        TipoMovimientoId = tipoMovimientoId,
                        Observacion = observacion,
                        IdMovimientoAsociado = idMovimientoAsociado,
                        NumeroComprobanteEsperado = prepararResult.NumeroComprobante, // validación: debe coincidir con el de la vista previa
                        IdMesa = idMesa,
                        IdPuesto = idPuesto,
                        TotalPagosCuenta = totalPagosCuenta,
                        PorcentajeDescuento = porcentajeDescuento,
                        IdVendedor = idVendedor // FK Operador que realiza la facturación
                    });

                    // Both Success and non-null Data are required, because Data.Id and
                    // Data.NombreReporte are read below for printing.
                    if (response?.Success == true && response.Data != null)
                    {
                        NotificationService.Notify(new NotificationMessage
                        {
                            Severity = NotificationSeverity.Success,
                            Summary = L.T("facturacion.exito"),
                            Detail = L.T("facturacion.facturaGuardada")
                        });

                        // Limpiar localStorage
                        await LocalStorage.RemoveItemAsync("facturacion_observacion");
                        // This also removes keys that this method never reads, such as the client
                        // and contributor ids, so the next voucher starts without them.
                        await LocalStorage.RemoveItemAsync("facturacion_idMovimientoAsociado");
                        await LocalStorage.RemoveItemAsync("facturacion_total");
                        await LocalStorage.RemoveItemAsync("facturacion_tipoMovimientoId");
                        await LocalStorage.RemoveItemAsync("facturacion_idMesa");
                        await LocalStorage.RemoveItemAsync("facturacion_mesaSeleccionada_id");
                        await LocalStorage.RemoveItemAsync("facturacion_idPuesto");
                        await LocalStorage.RemoveItemAsync("facturacion_idCliente");
                        await LocalStorage.RemoveItemAsync("facturacion_idContribuyente");
                        await LocalStorage.RemoveItemAsync("facturacion_porcentajeDescuento");

                        // Resetear mesa seleccionada después de guardar exitosamente
                        if (mesaSeleccionada != null)
                        {
                            // The null check is needed because the selected table's Id is read to
                            // drop it from mesasPideMozo before the selection is cleared.
                            mesasPideMozo.Remove(mesaSeleccionada.Id);
                        }
                        mesaSeleccionada = null;

                    // Resetear descuento
                    this.porcentajeDescuento = 0;
                    // Only the in-memory discount is reset here; its storage key was already
                    // removed above.
                    importeDescuento = 0;

                    // Imprimir: en app de escritorio (MAUI) → impresora térmica;
                    // en navegador → abrir reporte HTML para imprimir manualmente
                    if (GlobalState.IsMauiPlatform)
                    {
                        // A printing failure is only logged, so a saved invoice is never reported
                        // to the user as a failed save.
                        try
                        {
                            await DataService.PrintInvoiceAsync(response.Data.Id);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine($"Error printing invoice: {ex.Message}");
                        }
                    }
                    else if (!string.IsNullOrEmpty(response.Data.NombreReporte))
                    {
                        // The report name is escaped because it goes into the query string. The id
                        // is appended as it is, and the page opens through the browser's
                        // window.open in a new tab.
                        var reporteUrl = $"/reporte.html?nombre={Uri.EscapeDataString(response.Data.NombreReporte)}&id={response.Data.Id}";
                        await JSRuntime.InvokeVoidAsync("open", reporteUrl, "_blank");
                    }

                    // Page data, lines and totals reload in order. The finally re-renders even if
                    // a reload throws; that exception still reaches the outer catch, which shows
                    // an error notification although the save itself succeeded.
                    try
                    {
                        await LoadPageData();
                        await LoadRenglonesInternal();
                        await LoadTotalesInternal();
                    }
                    finally
                    {
                        await InvokeAsync(StateHasChanged);
                    }
                    }
                    else
                    {
                        // Nothing is cleared on this path, so the stored values remain for another
                        // attempt.
                        NotificationService.Notify(new NotificationMessage
                        {
                            Severity = NotificationSeverity.Error,
                            Summary = L.T("facturacion.error"),
                            Detail = response?.Error ?? L.T("facturacion.errorGuardarFactura")
                        });
                    }
                } // else del confirmado
                } // else del prepararResponse
            }
            catch (Exception ex)
            {
                // Any exception from storage, HTTP or the dialogs lands here, and its message is
                // formatted into the localized error text.
                Console.WriteLine($"Exception in ConfirmarYGuardarFactura: {ex.Message}");
                Console.WriteLine($"Stack trace: {ex.StackTrace}");
                
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("facturacion.error"),
                    Detail = string.Format(L.T("facturacion.errorConfirmarFactura"), ex.Message)
                });
            }
            finally
            {
                // Runs on every path, including cancel and prepare failure, so isSaving is never
                // left raised.
                isSaving = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Adds one line for an article. In price-editing mode it skips all lookups; otherwise it
        /// resolves the price, checks stock, adds the line locally and refreshes the rest in the
        /// background.
        /// </summary>
        private async Task AgregarRenglon(long idArticulo)
        {
            try
            {
                // Si estamos editando precios, agregar el artículo directamente sin validaciones
                if (onlyPrice)
                {
                    // AddRenglon is called without a price here, and a PrecioItem is queued. The
                    // price, quita and stock checks below are all skipped in this mode.
                    await AddRenglon(idArticulo);

                    precios.Add(new PrecioItem
                    {
                        IdArticulo = idArticulo
                    });

                    await InvokeAsync(StateHasChanged);
                    return;
                }

                // Obtener precio y stock en paralelo (cada uno en su propio HttpClient)
                var priceTask = DataService.GetAsync<ApiResponse<MasterPrecioDto>>($"api/catalogo/articulos/{idArticulo}/precio-master");
                // Both requests are started before anything is awaited, so they run concurrently.
                // After WhenAll, .Result does not block, because both tasks have completed.
                var stockTask = DataService.GetAsync<ApiResponse<StockDto>>($"api/catalogo/articulos/{idArticulo}/stock");
                await Task.WhenAll(priceTask, stockTask);

                var responsePrice = priceTask.Result;
                var stockResponse = stockTask.Result;

                // Without a price no line is added, and the stock response is ignored.
                if (responsePrice?.Success != true || responsePrice.Data == null)
                {
                    NotificationService.Notify(new NotificationMessage
                    {
                        Severity = NotificationSeverity.Warning,
                        Summary = L.T("facturacion.error"),
                        Detail = L.T("facturacion.noListaPrecioDisponible")
                    });
                    return;
                }

                var precioFinal = responsePrice.Data.Precio;

                // Validar si hay quitas pendientes para este artículo
                var quita = LocalState.AgregarARenglon(idArticulo, precioFinal);
                // AgregarARenglon returns a pending quita for the article, or null when there is
                // none. The dialog then gives null to abort, false to use quita.PrecioUsar, or
                // true to keep the master price.
                if (quita != null)
                {
                    var agregarSin = await QuitaDialog.ShowAsync(quita);

                    // Returning here means neither price is applied and no line is added.
                    if (agregarSin == null) return; // Usuario cerró sin elegir

                    if (agregarSin == false)
                    {
                        // Usar precio con quita
                        precioFinal = quita.PrecioUsar;
                        Console.WriteLine($"Usando precio con quita: ${precioFinal}");
                    }
                    else
                    {
                        Console.WriteLine($"Usando precio normal: ${precioFinal}");
                    }
                }
                else
                {
                    Console.WriteLine($"Precio final para artículo {idArticulo}: ${precioFinal}");
                }

                // Obtener stock
                decimal? stockActual = stockResponse?.Data?.Stock;

                // Verificar si hay stock y el artículo está marcado para control de stock
                var articulo = LocalState.ObtenerArticulo(idArticulo);
                // A failed stock call leaves stockActual null, which skips the warning. The alert
                // appears only for articles with ControlaStock set and stock of zero or below (for
                // example 0 or -2), and the line is still added after the alert.
                if (articulo != null && articulo.ControlaStock && stockActual.HasValue && stockActual.Value <= 0)
                {
                    await StockAlertDialog.ShowAsync(articulo.Descripcion, stockActual.Value);
                }

                // Agregar renglon localmente con precio final
                await AddRenglon(idArticulo, precioFinal);
                // At this point the line exists locally; the remaining refresh is not awaited by
                // this method.
                Console.WriteLine($"Renglon agregado para artículo {idArticulo} con precio ${precioFinal}");

                // Recargar renglones y otros datos asincrónicamente
                _ = Task.Run(async () =>
                {
                    // This task runs without being awaited, so the method returns before the
                    // reload finishes. The PrecioItem is queued only if LoadRenglones succeeds,
                    // and any failure here is only logged.
                    try
                    {
                        await LoadRenglones();

                        // Agregar precio para actualización posterior
                        precios.Add(new PrecioItem
                        {
                            IdArticulo = idArticulo
                        });

                        await LoadOtherData();
                    }
                    catch (Exception bgEx)
                    {
                        Console.WriteLine($"Exception in AgregarRenglon background: {bgEx.Message}");
                    }

                    // The task runs off the render context, so the re-render is marshalled through
                    // InvokeAsync and runs even after a logged failure.
                    await InvokeAsync(StateHasChanged);
                });
            }
            catch (Exception ex)
            {
                // Only exceptions from the awaited steps above reach this handler; failures in the
                // background task never do.
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("facturacion.error"),
                    Detail = string.Format(L.T("facturacion.errorAgregarArticulo"), ex.Message)
                });
            }
        }

        #endregion

        // ==================== RESET FORM ====================
        #region Reset Form

        private async Task OnResetClick()
        {
            // This removes fewer keys than a successful save does: the post, client, contributor
            // and discount keys stay, the stored precios key is also dropped, and in-memory fields
            // are left unchanged.
            await LocalStorage.RemoveItemAsync("facturacion_observacion");
            await LocalStorage.RemoveItemAsync("facturacion_idMovimientoAsociado");
            await LocalStorage.RemoveItemAsync("facturacion_total");
            await LocalStorage.RemoveItemAsync("facturacion_tipoMovimientoId");
            await LocalStorage.RemoveItemAsync("facturacion_idMesa");
            await LocalStorage.RemoveItemAsync("facturacion_mesaSeleccionada_id");
            await LocalStorage.RemoveItemAsync("precios");
            await InvokeAsync(StateHasChanged);
        }

        private async Task OnResetComandasClick()
        {
            // The user message is cleared first, so only the confirmation about the cleared
            // comanda is shown.
            GlobalState.ClearUserMessage();
            // Only the stored comanda is removed; the invoice keys are left untouched.
            await LocalStorage.RemoveItemAsync("comanda_venta");
            GlobalState.SetComandaMessage(L.T("facturacion.comandasLimpia"));
            await InvokeAsync(StateHasChanged);
        }

        #endregion
    }
}
