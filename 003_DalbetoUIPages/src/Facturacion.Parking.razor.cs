/*
 * Handles several billing-page actions: choosing the station, turning a parking ticket passed in
 * the URL into an invoice line, caching article price and stock, and putting the current voucher
 * on hold. PuestoChange assigns the station through the API and then saves it in GlobalState and
 * local storage. ProcesarParametrosEstacionamiento reads estId, estFecha, estPatente and
 * estIdArticulo from the query string, prices the stay and posts a line. It then deletes the
 * parking record and navigates back to /facturacion without the query. GuardarEnEspera opens a
 * dialog and reloads lines and totals only when the dialog returns true.
 */
using Microsoft.AspNetCore.Components;
using Radzen;
using Blazored.LocalStorage;
using Dalbeto.Shared.Constants;
using System.Web;
using static Dalbeto.Shared.Estacionamiento;
using Microsoft.Extensions.Configuration;
using Dalbeto.Shared.Models.DTOs;

namespace Dalbeto.UI.Pages;

public partial class Facturacion : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Cambia el puesto seleccionado, lo asigna al operador y lo guarda en el almacenamiento local.
    /// </summary>
    private async Task PuestoChange(object args)
    {
        // A boxed long is used directly, and any other value whose text parses as a long also
        // works; otherwise the current idPuesto is reused, so a null or unparsable value re-sends
        // the existing selection.
        long? puestoId = null;
        
        if (args is long argsLong)
        {
            puestoId = argsLong;
        }
        else if (args != null && long.TryParse(args.ToString(), out var parsedId))
        {
            puestoId = parsedId;
        }
        else
        {
            puestoId = idPuesto;
        }

        Console.WriteLine($"PuestoChange - args type: {args?.GetType()}, args value: {args}, puestoId: {puestoId}");
        
        // A null, zero or negative id skips everything, including the API call.
        if (puestoId.HasValue && puestoId.Value > 0)
        {
            // idPuesto changes before the server answers, so after a rejected assignment it
            // differs from GlobalState.PuestoId and the stored value.
            idPuesto = puestoId;
            
            // Asignar el puesto al operador
            var puestoResponse = await DataService.PutAsync<ApiResponse<PuestoInfoDto>>(
                "api/ventas/facturacion/operador/puesto",
                new { idPuesto = puestoId.Value });
            
            if (puestoResponse?.Success == true)
            {
                GlobalState.PuestoId = puestoId.Value;
                await LocalStorage.SetItemAsync("selected_puesto_id", puestoId.Value);
                Console.WriteLine($"PuestoChange - Guardado en localStorage: {puestoId.Value}");
                
                var puesto = puestoResponse.Data;
                // AgrupadoCaja is only overwritten when the server returns a grouper; otherwise
                // the previous value stays.
                if (puesto?.AgrupadorCaja != null)
                {
                    GlobalState.AgrupadoCaja = puesto.AgrupadorCaja.Value;
                }
            }
            else
            {
                Console.WriteLine("PuestoChange - API response failed: " + puestoResponse?.Error);
            }
        }
    }

    private async Task ProcesarParametrosEstacionamiento()
    {
        // Missing keys come back as null from the parsed collection.
        var query = HttpUtility.ParseQueryString(new Uri(NavigationManager.Uri).Query);
        var estIdStr = query["estId"];
        estacionamientoPatente = query["estPatente"];
        var fechaStr = query["estFecha"];
        var artIdStr = query["estIdArticulo"];

        // estId and estFecha are both required; estPatente may be null, and then it shows as empty
        // in the line description.
        if (string.IsNullOrEmpty(estIdStr) || string.IsNullOrEmpty(fechaStr)) return;

        try
        {
            // estFecha carries DateTime ticks, not a formatted date; they are read as local time
            // further down.
            if (!long.TryParse(estIdStr, out var idRegistro) || !long.TryParse(fechaStr, out var fechaTicks)) return;

            // Requiere el artículo de estacionamiento configurado
            if (idArticuloEstacionamiento == null || string.IsNullOrEmpty(nombreArticuloEstacionamiento)) return;

            if (idListaPrecios == null)
            {
                NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Warning, Summary = L.T("estacionamiento.seleccioneListaPrecios"), Duration = 5000 });
                return;
            }

            long effIdArt = idArticuloEstacionamiento.Value;
            // A parsable estIdArticulo replaces the configured parking article, and that id also
            // selects the tariff entry and the price lookup.
            if (!string.IsNullOrEmpty(artIdStr) && long.TryParse(artIdStr, out var parsedArt))
            {
                effIdArt = parsedArt;
            }

            var entrada = new DateTime(fechaTicks, DateTimeKind.Local);
            var transcurrido = DateTime.Now - entrada;
            // Minutes are rounded up with a floor of 1: 61.2 elapsed minutes gives 62, and an
            // entry time in the future gives 1.
            var minutosTotal = Math.Max(1, (int)Math.Ceiling(transcurrido.TotalMinutes));

            // Precio por hora cotizado en la moneda principal
            var idMonedaEscanacion = idMonedaPrincipal ?? idMoneda;
            var precioResponse = await DataService.GetAsync<ApiResponse<PrecioCotizadoDto>>(
                $"api/ventas/facturacion/precio-cotizado?idLista={idListaPrecios}&idArticulo={effIdArt}&idMoneda={idMonedaEscanacion}");
            // A missing response or price becomes 0, which stops processing with a warning.
            var precioHora = precioResponse?.Data?.PrecioCotizado ?? 0m;

            if (precioHora == 0)
            {
                NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Warning, Summary = L.T("estacionamiento.errorPrecio"), Duration = 5000 });
                return;
            }

            // Valores de la tarifa específica del artículo. Sin tarifa, se usa el mínimo general y sin bajada de bandera.
            var minMinutos = estacionamientoMinutosMinimo;
            decimal? precioBajada = null;
            if (estacionamientoTarifas.TryGetValue(effIdArt, out var tarifa))
            {
                minMinutos = tarifa.MinutosMinimo;
                precioBajada = tarifa.PrecioBajadaBandera;
            }

            // The gross amount comes from the hourly price, billed minutes, minimum minutes,
            // maximum hours and an optional flag-drop price.
            decimal importeTotal = CalcularImporteEstacionamiento(precioHora, minutosTotal, minMinutos, estacionamientoMaxHoras, precioBajada);

            // Net equals gross unless the taxpayer is not monotributo, a VAT id is configured and
            // its percentage is returned; then VAT is divided out: 1210 at 21% gives 1210 / 1.21 =
            // 1000.
            decimal netoParking = importeTotal;
            if (!esMonotributo && idIvaEstacionamiento != null)
            {
                var impMon = await DataService.GetAsync<ApiResponse<ImpuestoDto>>(
                    $"api/ventas/facturacion/impuesto/{idIvaEstacionamiento}");
                if (impMon?.Data?.Porcentaje != null)
                {
                    netoParking = importeTotal / (1 + (impMon.Data.Porcentaje.Value / 100));
                }
            }

            // 125 minutes gives "2h 5min"; 45 gives "45min".
            int hs = minutosTotal / 60;
            int mins = minutosTotal % 60;
            var tiempoStr = hs > 0 ? $"{hs}h {mins}min" : $"{mins}min";
            var descripcion = $"{nombreArticuloEstacionamiento} - {estacionamientoPatente} ({tiempoStr})";

            var req = new RenglonFacturacionCreateDto
            {
                IdArticulo = effIdArt,
                Descripcion = descripcion,
                Cantidad = 1,
                Precio = importeTotal,
                Neto = netoParking,
                IdDeposito = idDeposito,
                // Monotributo: se emite alícuota 0 explícita como el resto de los ítems del comprobante.
                IdIva = esMonotributo ? idIva0 : idIvaEstacionamiento,
                IdMesa = mesaSeleccionada?.Id,
                IdEstacionamiento = idRegistro,
                NoStock = 1 // Es un servicio o un costo especial
            };

            var res = await DataService.PostAsync<ApiResponse<RenglonConTotalesDto>>("api/ventas/facturacion/renglones", req);
            // A new list is built instead of adding to the old one, so the component sees a new
            // reference; totals come from the backend and the discount is applied again locally.
            if (res?.Success == true && res.Data != null)
            {
                // Replicar el refresco local con los totales del backend
                renglones = new List<VistaRenglonFacturacionDto>(renglones) { res.Data.Renglon };
                totales = res.Data.Totales;
                AplicarDescuentoATotales();
            }

            // Pagar/Retirar de estacionamiento: Eliminar en la API de estacionamiento
            if (res?.Success == true)
            {
                await DataService.DeleteAsync($"api/estacionamiento/{idRegistro}");
            }
            
            // Reset
            NavigationManager.NavigateTo("/facturacion", false, true);
            StateHasChanged();
            estacionamientoPatente = null;
        }
        catch (Exception ex)
        {
            // Failures are only written to the console; no notification is shown, and an exception
            // before the navigation leaves the query in the URL.
            Console.WriteLine("Error processing parking params: " + ex.Message);
        }
    }

    /// <summary>
    /// Carga en caché el precio y la existencia del artículo si aún no están cargados.
    /// </summary>
    private async Task CargarPrecioYStock(long idArticulo)
    {
        // Each cache is filled only when its list or warehouse is set and the key is absent; a
        // null price or stock leaves the key absent, so the next call queries again.
        if (idListaPrecios != null && !preciosCache.ContainsKey(idArticulo))
        {
            var precioResponse = await DataService.GetAsync<ApiResponse<MasterPrecioDto>>(
                $"api/ventas/facturacion/master-precio?idLista={idListaPrecios}&idArticulo={idArticulo}");
            if (precioResponse?.Data?.Precio != null)
            {
                preciosCache[idArticulo] = precioResponse.Data.Precio.Value;
            }
        }

        if (idDeposito != null && !stockCache.ContainsKey(idArticulo))
        {
            var stockResponse = await DataService.GetAsync<ApiResponse<StockDto>>(
                $"api/ventas/facturacion/stock?idDeposito={idDeposito}&idArticulo={idArticulo}");
            if (stockResponse?.Data?.Existencia != null)
            {
                stockCache[idArticulo] = stockResponse.Data.Existencia.Value;
            }
        }
    }

    /// <summary>
    /// Abre el diálogo para dejar el comprobante en espera y, si se guardó, refresca los renglones y totales.
    /// </summary>
    private async Task GuardarEnEspera()
    {
        var parametros = new Dictionary<string, object>
        {
            { "IdCliente", idCliente },
            { "IdPv", idPuesto },
            { "IdLista", idListaPrecios },
            { "IdMoneda", idMoneda },
            { "IdDeposito", idDeposito },
            { "IdMovimientoAsociado", idMovimientoAsociado },
            { "NombreCliente", nombreCliente }
        };

        // The dictionary keys are passed by name as the dialog's parameters; only a result of true
        // counts as saved, and any other result does nothing.
        object? resultado = await DialogService.OpenAsync<PonerEspera>(L.T("facturacion.guardarComprobanteEspera"), parametros);
        if (resultado is bool guardado && guardado)
        {
            try
            {
                // The association with a previous voucher is cleared before lines and totals are
                // reloaded.
                comprobanteAsociado = "";
                idMovimientoAsociado = null;
                await LoadRenglonesInternal();
                await LoadTotalesInternal();
            }
            finally
            {
                // The finally block re-renders even if a reload throws; the exception still
                // propagates, so the info notification is skipped.
                await InvokeAsync(StateHasChanged);
            }

            NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Info, Summary = L.T("facturacion.info"), Detail = L.T("facturacion.comprobanteGuardadoEspera") });
        }
    }
}
