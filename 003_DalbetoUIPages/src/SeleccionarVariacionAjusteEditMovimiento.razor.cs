/*
 * Razor page component, closed through Radzen's DialogService, for picking one variation of a
 * parent article and adding it as a line to a stock adjustment movement. On startup it loads the
 * parent article, its images, its attributes and the possible values of each attribute. Each click
 * records one value per attribute. Once every attribute has a value, it asks the server for the
 * matching variation, then loads that variation's images and its stock in the deposit. Saving
 * posts the variation and quantity as a line of movement IdMovimiento and closes the dialog with
 * true, while cancelling closes it with null.
 */
using Microsoft.AspNetCore.Components;
using Radzen;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages;

[Route("/seleccionar-variacion-ajuste-edit-movimiento")]
public partial class SeleccionarVariacionAjusteEditMovimiento : ComponentBase
{
    /// <summary>
    /// Localization must be initialized before T is called, which is why OnInitializedAsync awaits
    /// InitializeAsync before LoadData.
    /// </summary>
    [Inject] private ILocalizationService L { get; set; } = default!;
    [Inject] private NotificationService NotificationService { get; set; } = default!;
    [Inject] private DialogService DialogService { get; set; } = default!;
    [Inject] private IDataService DataService { get; set; } = default!;

    /// <summary>
    /// Parent article: its attributes drive the selection, and its id is sent as IdArticuloPadre in
    /// the variation search.
    /// </summary>
    [Parameter]
    public long IdArticulo { get; set; }

    [Parameter]
    public long IdDeposito { get; set; }

    /// <summary>
    /// Movement that the new line is posted to in FormSubmit.
    /// </summary>
    [Parameter]
    public long IdMovimiento { get; set; }

    private ArticuloDetailDto? articulo;
    private List<ArticuloImagenDto> imagenes = new();
    private List<ArticuloAtributoDto> articulosAtributos = new();
    private List<ArticuloAtributoDetalleDto> detalleAtributos = new();
    /// <summary>
    /// Holds at most one entry per attribute, because AtributoClick replaces any earlier pick for
    /// the same attribute.
    /// </summary>
    private List<AtributoSeleccion> listaAtributosSeleccionados = new();
    private string imagenActual = "";
    private string nombreArticulo = "";
    /// <summary>
    /// Starts at 1, and FormSubmit refuses zero or negative values.
    /// </summary>
    private decimal cantidad = 1;
    /// <summary>
    /// Stays null until a complete attribute combination matches a variation, and FormSubmit
    /// requires it to be set.
    /// </summary>
    private ArticuloDetailDto? variacionSeleccionada;
    private bool sinExistencia = true;
    private string existenciaTexto = "";
    /// <summary>
    /// Becomes false only after a successful variation lookup, and returns to true whenever a
    /// lookup fails.
    /// </summary>
    private bool guardarDisabled = true;
    private bool isSaving;
    private bool isLoading = true;
    private bool errorVisible;

    protected override async Task OnInitializedAsync()
    {
        await L.InitializeAsync();
        await LoadData();
    }

    /// <summary>
    /// Runs four GETs in sequence, replacing null list responses with empty lists. An exception
    /// skips the remaining requests and shows one notification, while data from earlier calls is
    /// kept. An unsuccessful article response leaves articulo null and the name and image empty.
    /// </summary>
    private async Task LoadData()
    {
        try
        {
            isLoading = true;

            var resArticulo = await DataService.GetAsync<ApiResponse<ArticuloDetailDto>>($"api/articulos/{IdArticulo}");
            if (resArticulo?.Success == true && resArticulo.Data != null)
            {
                articulo = resArticulo.Data;
                imagenActual = articulo.Imagen ?? "";
                nombreArticulo = articulo.Nombre ?? "";
            }

            var resImagenes = await DataService.GetAsync<List<ArticuloImagenDto>>($"api/articulos/{IdArticulo}/imagenes");
            imagenes = resImagenes ?? new();

            var resAtributos = await DataService.GetAsync<List<ArticuloAtributoDto>>($"api/ajustesstock/articulo/{IdArticulo}/atributos");
            articulosAtributos = resAtributos ?? new();

            var resDetalles = await DataService.GetAsync<List<ArticuloAtributoDetalleDto>>($"api/ajustesstock/articulo/{IdArticulo}/atributos-detalles");
            detalleAtributos = resDetalles ?? new();
        }
        catch (Exception)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("seleccionarVariacion.errorCargarArticulo")
            });
        }
        finally
        {
            // Clears the loading flag whether or not a request threw.
            isLoading = false;
        }
    }

    private async Task AtributoClick(long idAtributo, long idDetalle)
    {
        // Drops the previous value of this attribute, so the list length counts distinct
        // attributes chosen. For example, Color=1 followed by Color=2 leaves a single Color entry.
        listaAtributosSeleccionados.RemoveAll(a => a.IdAtributo == idAtributo);
        listaAtributosSeleccionados.Add(new AtributoSeleccion { IdAtributo = idAtributo, IdDetalle = idDetalle });

        // Only counts are compared. With 2 attributes loaded, the search fires on the second
        // distinct attribute picked and again on every later change.
        if (articulosAtributos.Count == listaAtributosSeleccionados.Count)
        {
            try
            {
                var body = new BuscarVariacionDto
                {
                    IdArticuloPadre = IdArticulo,
                    Atributos = listaAtributosSeleccionados.Select(a => new AtributoSeleccionDto
                    {
                        IdAtributo = a.IdAtributo,
                        IdDetalle = a.IdDetalle
                    }).ToList()
                };

                var response = await DataService.PostAsync<ApiResponse<VariacionResultDto>>(
                    "api/ajustesstock/buscar-variacion", body);

                if (response?.Success == true && response.Data != null)
                {
                    // Only Id, Nombre and Imagen are filled. This Id, not the parent's, becomes
                    // the IdArticulo posted in FormSubmit.
                    variacionSeleccionada = new ArticuloDetailDto
                    {
                        Id = response.Data.Id,
                        Nombre = response.Data.Nombre,
                        Imagen = response.Data.Imagen
                    };

                    nombreArticulo = response.Data.Nombre ?? "";
                    imagenActual = response.Data.Imagen ?? "";

                    // Cargar imágenes de la variación
                    var resImagenes = await DataService.GetAsync<List<ArticuloImagenDto>>(
                        $"api/articulos/{response.Data.Id}/imagenes");
                    imagenes = resImagenes ?? new();

                    // Cargar existencia
                    if (IdDeposito > 0)
                    {
                        // Stock is queried only when a deposit is given, that is when IdDeposito
                        // is greater than 0.
                        var resExistencia = await DataService.GetAsync<ApiResponse<decimal>>(
                            $"api/ajustesstock/stock/{response.Data.Id}/{IdDeposito}");

                        if (resExistencia?.Success == true)
                        {
                            var existencia = resExistencia.Data;
                            // A positive stock fills the localized text with the amount, while
                            // zero or a negative amount marks the variation as out of stock.
                            if (existencia > 0)
                            {
                                existenciaTexto = string.Format(L.T("seleccionarVariacion.existencia"), existencia);
                                sinExistencia = false;
                            }
                            else
                            {
                                sinExistencia = true;
                            }
                        }
                    }

                    // Saving is enabled whatever the stock result, including when no stock was
                    // fetched.
                    guardarDisabled = false;
                }
                else
                {
                    // A failed or empty lookup clears the variation, so a stale one cannot be
                    // saved.
                    guardarDisabled = true;
                    variacionSeleccionada = null;
                }
            }
            catch (Exception)
            {
                guardarDisabled = true;
                variacionSeleccionada = null;
            }
        }

        // Rerenders on every click, including partial selections that trigger no search.
        StateHasChanged();
    }

    /// <summary>
    /// Returns true only when this exact value is the current pick for its attribute.
    /// </summary>
    private bool ValorAtributo(long idAtributo, long idDetalle)
    {
        return listaAtributosSeleccionados.Any(a =>
            a.IdAtributo == idAtributo && a.IdDetalle == idDetalle);
    }

    private void ImagenClick(string? imagen)
    {
        // A null image becomes an empty string.
        imagenActual = imagen ?? "";
    }

    private async Task FormSubmit()
    {
        // Shows the error flag and sends nothing if the name is empty, the quantity is not
        // positive, or no variation is chosen.
        if (string.IsNullOrEmpty(nombreArticulo) || cantidad <= 0 || variacionSeleccionada == null)
        {
            errorVisible = true;
            return;
        }

        try
        {
            isSaving = true;

            // An anonymous object is used as the body. The id sent is the chosen variation's id.
            var body = new
            {
                IdArticulo = variacionSeleccionada.Id,
                Cantidad = cantidad,
                IdDeposito = IdDeposito,
                ArticuloNombre = nombreArticulo
            };

            var response = await DataService.PostAsync<ApiResponse<long>>(
                $"api/ajustesstock/{IdMovimiento}/renglones", body);

            // The returned long is not used, and only Success decides the outcome.
            if (response?.Success == true)
            {
                // Returns true to the code that opened the dialog.
                DialogService.Close(true);
            }
            else
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("common.error"),
                    Detail = response?.Error ?? L.T("seleccionarVariacion.errorGuardarRenglon")
                });
            }
        }
        catch (Exception)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("seleccionarVariacion.errorAgregarRenglon")
            });
        }
        finally
        {
            isSaving = false;
        }
    }

    private void CancelButtonClick(Microsoft.AspNetCore.Components.Web.MouseEventArgs args)
    {
        // Closing with null lets the opener tell a cancel apart from the true of a successful
        // save.
        DialogService.Close(null);
    }

    /// <summary>
    /// Holds both the loaded parent article and the minimal copy built for the chosen variation.
    /// </summary>
    public class ArticuloDetailDto
    {
        public long Id { get; set; }
        public string? Codigo { get; set; }
        public string? Nombre { get; set; }
        public string? Imagen { get; set; }
        public bool? Variable { get; set; }
    }

    public class ArticuloImagenDto
    {
        public long Id { get; set; }
        public long? IdArticulo { get; set; }
        public string? Imagen { get; set; }
    }

    public class ArticuloAtributoDto
    {
        public long? IdAtributo { get; set; }
        public string? Nombre { get; set; }
    }

    /// <summary>
    /// Each value row is linked to its attribute through IdAtributo.
    /// </summary>
    public class ArticuloAtributoDetalleDto
    {
        public long? IdAtributo { get; set; }
        public long? IdDetalleAtributo { get; set; }
        public string? NombreDetalle { get; set; }
    }

    /// <summary>
    /// Internal per-attribute pick, which is copied into AtributoSeleccionDto when the request is
    /// built.
    /// </summary>
    public class AtributoSeleccion
    {
        public long IdAtributo { get; set; }
        public long IdDetalle { get; set; }
    }

    /// <summary>
    /// Request body for the variation search: the parent id plus one attribute and value pair per
    /// attribute.
    /// </summary>
    public class BuscarVariacionDto
    {
        public long IdArticuloPadre { get; set; }
        public List<AtributoSeleccionDto> Atributos { get; set; } = new();
    }

    public class AtributoSeleccionDto
    {
        public long IdAtributo { get; set; }
        public long IdDetalle { get; set; }
    }

    public class VariacionResultDto
    {
        public long Id { get; set; }
        public string? Nombre { get; set; }
        public string? Imagen { get; set; }
    }
}
