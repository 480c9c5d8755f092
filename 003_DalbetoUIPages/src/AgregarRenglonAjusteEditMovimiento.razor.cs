/*
 * Dialog code for adding an adjustment line to an existing stock movement. On initialization it
 * loads localization, sets the working quantity from the incoming parameter, and loads the article
 * details. When a deposit is given, it also loads that deposit's stock to show availability.
 * Submitting posts the line to the movement and closes the dialog with true. Cancelling closes it
 * with null. Load and save failures are shown as error notifications instead of propagating.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages;

/// <summary>
/// Code-behind de AgregarRenglonAjusteEditMovimiento.
/// </summary>
[Route("/agregar-renglon-ajuste-edit-movimiento")]
public partial class AgregarRenglonAjusteEditMovimiento : ComponentBase
{
    [Inject] private ILocalizationService L { get; set; } = null!;
    [Inject] private NotificationService NotificationService { get; set; } = null!;
    [Inject] private DialogService DialogService { get; set; } = null!;
    [Inject] private IDataService DataService { get; set; } = null!;
    [Parameter] public decimal IdArticulo { get; set; }
    [Parameter] public decimal IdDeposito { get; set; }
    [Parameter] public decimal IdMovimiento { get; set; }
    [Parameter] public decimal Cantidad { get; set; } = 1;

    private ArticuloDetailDto? articulo;
    private string imagenActual = "";
    private decimal cantidad = 1;
    /// <summary>
    /// Starts true and becomes false only when a positive stock is read, so a missing deposit, a
    /// failed lookup or zero stock all leave it true with an empty text.
    /// </summary>
    private bool sinExistencia = true;
    private string existenciaTexto = "";
    private bool isSaving;
    private bool isLoading = true;
    private bool errorVisible;

    protected override async Task OnInitializedAsync()
    {
        await L.InitializeAsync();
        // A zero or negative parameter falls back to 1, e.g. Cantidad 0 gives cantidad 1.
        cantidad = Cantidad > 0 ? Cantidad : 1;
        await LoadData();
    }

    private async Task LoadData()
    {
        try
        {
            isLoading = true;

            var articuloResult = await DataService.GetAsync<ApiResponse<ArticuloDetailDto>>($"api/articulos/{IdArticulo}");
            if (articuloResult?.Success == true && articuloResult.Data != null)
            {
                articulo = articuloResult.Data;
                imagenActual = articulo.Imagen ?? "";
            }

            // With no deposit there is nothing to look up, so availability keeps its defaults.
            if (IdDeposito > 0)
            {
                var stockResult = await DataService.GetAsync<ApiResponse<decimal>>($"api/ajustesstock/stock/{IdArticulo}/{IdDeposito}");
                if (stockResult?.Success == true)
                {
                    var stock = stockResult.Data;
                    if (stock > 0)
                    {
                        // The localized template receives the raw stock value, e.g. 5.
                        existenciaTexto = string.Format(L.T("agregarRenglon.existencia"), stock);
                        sinExistencia = false;
                    }
                }
            }
        }
        catch (Exception)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("agregarRenglon.errorCargarArticulo")
            });
        }
        finally
        {
            isLoading = false;
        }
    }

    private async Task FormSubmit()
    {
        // Validation happens before any request is sent, and errorVisible is not cleared in this
        // method once set.
        if (cantidad <= 0)
        {
            errorVisible = true;
            return;
        }

        try
        {
            isSaving = true;

            // The article name is sent as the observation; it is null if the article failed to
            // load.
            var request = new
            {
                IdArticulo = IdArticulo,
                Cantidad = cantidad,
                IdDeposito = IdDeposito,
                Observacion = articulo?.Nombre
            };

            var result = await DataService.PostAsync<ApiResponse<long>>($"api/ajustesstock/{IdMovimiento}/renglones", request);

            if (result?.Success == true)
            {
                // True is the dialog result for a saved line, distinct from the null passed on
                // cancel.
                DialogService.Close(true);
            }
            else
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("common.error"),
                    Detail = result?.Error ?? L.T("agregarRenglon.errorGuardarRenglon")
                });
            }
        }
        catch (Exception)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("agregarRenglon.errorGuardarRenglon")
            });
        }
        finally
        {
            // Runs on success, failure and exception alike, so the saving flag is always released.
            isSaving = false;
        }
    }

    private void CancelButtonClick(MouseEventArgs args)
    {
        DialogService.Close(null);
    }

    /// <summary>
    /// DTO para detalle del artículo.
    /// </summary>
    public class ArticuloDetailDto
    {
        public decimal Id { get; set; }
        public string Nombre { get; set; } = null!;
        public string? Imagen { get; set; }
    }
}
