/*
 * Runs a Radzen dialog that adds one purchase line for an article, optionally tied to a depot,
 * supplier and currency. OnInitializedAsync fills the private fields from several API calls.
 * BuildRenderTree and its three helpers read those fields to draw the image gallery, the stock
 * badge, the editable name, cost and quantity, and the buttons. The input callbacks and
 * ImagenClick write back into the same fields. GuardarClick checks them, posts the line, and
 * closes the dialog with the server's data; cancelling closes it with null.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Radzen;
using Radzen.Blazor;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages;

/// <summary>
/// Builds its markup by hand through RenderTreeBuilder. Each frame carries a literal sequence
/// number, and the renderer uses it to match frames between renders, so a frame added later needs
/// its own fixed, unused literal rather than a computed one.
/// </summary>
public class AgregarRenglonCompras : ComponentBase
{
    [Parameter] public long IdArticulo { get; set; }
    /// <summary>
    /// The stock lookup runs only when this is greater than zero; otherwise the badge keeps showing
    /// the no-stock text.
    /// </summary>
    [Parameter] public long IdDeposito { get; set; }
    /// <summary>
    /// The supplier price lookup runs only when this is greater than zero. IdMoneda is used only
    /// inside that lookup.
    /// </summary>
    [Parameter] public long IdProveedor { get; set; }
    [Parameter] public long IdMoneda { get; set; }

    [Inject] private ILocalizationService L { get; set; } = null!;
    [Inject] private IConfiguration Configuration { get; set; } = null!;
    [Inject] private NotificationService NotificationService { get; set; } = null!;
    [Inject] private DialogService DialogService { get; set; } = null!;
    [Inject] private IDataService DataService { get; set; } = null!;

    /// <summary>
    /// Falls back to an empty string when the key is missing, so GetImageUrl then yields a
    /// root-relative path such as "/img/a.png" instead of an absolute one.
    /// </summary>
    private string CdnUrl => Configuration["CloudflareR2:PublicUrl"] ?? "";

    private List<ArticuloImagenDto> listaImagenes = new();
    private ArticuloDetalleDto? articulo;
    private string nombreArticulo = "";
    private decimal precioArticulo;
    private decimal cantidad = 1;
    /// <summary>
    /// Stays at the placeholder until an article with an image loads or a thumbnail is clicked.
    /// </summary>
    private string imagenActual = "sinimagen.png";
    private string existenciaTexto = "";
    /// <summary>
    /// Starts true and is cleared only when the depot reports an existence above zero, so a failed
    /// or skipped stock lookup shows the danger badge.
    /// </summary>
    private bool sinExistencia = true;
    /// <summary>
    /// Starts true, so the first render, which happens before OnInitializedAsync finishes, shows
    /// the spinner instead of reading an article that is still null.
    /// </summary>
    private bool isLoading = true;
    /// <summary>
    /// Copied from the loaded article and sent unchanged with the saved line; no control edits it.
    /// </summary>
    private long? idIva;

    /// <summary>
    /// The error alert is always emitted and only its Visible flag changes. After loading ends with
    /// articulo still null, the alert is the only markup inside the column.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenColumn>(0);
        builder.AddComponentParameter(1, "SizeMD", 12);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<RadzenAlert>(3);
            content.AddComponentParameter(4, "Shade", Shade.Lighter);
            content.AddComponentParameter(5, "Variant", Variant.Flat);
            content.AddComponentParameter(6, "Size", AlertSize.Small);
            content.AddComponentParameter(7, "AlertStyle", AlertStyle.Danger);
            content.AddComponentParameter(8, "Visible", errorVisible);
            content.AddComponentParameter(9, "ChildContent", (RenderFragment)(alerta =>
            {
                alerta.AddContent(10, L.T("agregarRenglon.errorValidacionCompras"));
            }));
            content.CloseComponent();

            if (isLoading)
            {
                content.OpenComponent<RadzenProgressBarCircular>(11);
                content.AddComponentParameter(12, "ShowValue", false);
                content.AddComponentParameter(13, "Mode", ProgressBarMode.Indeterminate);
                content.AddComponentParameter(14, "Size", ProgressBarCircularSize.Medium);
                content.CloseComponent();
            }
            else if (articulo != null)
            {
                content.OpenComponent<RadzenRow>(15);
                content.AddComponentParameter(16, "style", "margin-bottom: 1rem");
                content.AddComponentParameter(17, "ChildContent", (RenderFragment)(fila =>
                {
                    fila.OpenComponent<RadzenColumn>(18);
                    fila.AddComponentParameter(19, "SizeMD", 4);
                    fila.AddComponentParameter(20, "Style", "text-align: center");
                    // Method groups are cast to RenderFragment so the helpers run as child content
                    // of each column.
                    fila.AddComponentParameter(21, "ChildContent", (RenderFragment)RenderImagenes);
                    fila.CloseComponent();

                    fila.OpenComponent<RadzenColumn>(48);
                    fila.AddComponentParameter(49, "SizeMD", 8);
                    fila.AddComponentParameter(50, "ChildContent", (RenderFragment)RenderDatos);
                    fila.CloseComponent();
                }));
                content.CloseComponent();

                content.OpenComponent<RadzenStack>(103);
                content.AddComponentParameter(104, "Orientation", Orientation.Horizontal);
                content.AddComponentParameter(105, "AlignItems", AlignItems.Center);
                content.AddComponentParameter(106, "JustifyContent", JustifyContent.End);
                content.AddComponentParameter(107, "Gap", "0.5rem");
                content.AddComponentParameter(108, "Style", "margin-top: 20px");
                content.AddComponentParameter(109, "ChildContent", (RenderFragment)RenderBotones);
                content.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Draws the large current image, then a wrapping strip of clickable thumbnails, then a badge
    /// whose style and text depend on sinExistencia.
    /// </summary>
    private void RenderImagenes(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenImage>(22);
        builder.AddComponentParameter(23, "Style", "width: 191px; height: 160px; object-fit: contain");
        // imagenActual already holds a resolved URL from GetImageUrl, or the raw thumbnail path
        // set by ImagenClick.
        builder.AddComponentParameter(24, "Path", imagenActual);
        builder.CloseComponent();

        builder.OpenComponent<RadzenRow>(26);
        builder.AddComponentParameter(27, "Style", "width: 100%");
        builder.AddComponentParameter(28, "ChildContent", (RenderFragment)(fila =>
        {
            fila.OpenComponent<RadzenStack>(29);
            fila.AddComponentParameter(30, "Style", "width: 100%; margin-top: 20px");
            fila.AddComponentParameter(31, "Orientation", Orientation.Horizontal);
            fila.AddComponentParameter(32, "Wrap", FlexWrap.Wrap);
            fila.AddComponentParameter(33, "ChildContent", (RenderFragment)(stack =>
            {
                // Every pass reuses sequence numbers 34 to 38. That is allowed inside a loop
                // because the renderer matches those frames by their order within the loop.
                foreach (var img in listaImagenes)
                {
                    stack.OpenComponent<RadzenImage>(34);
                    stack.AddComponentParameter(35, "Style", "width: 60px; height: 60px; object-fit: contain; cursor: pointer");
                    stack.AddComponentParameter(36, "Path", img.Imagen);
                    // Each thumbnail's Path is its raw Imagen value, and the click passes that
                    // same value on. Null becomes an empty string, which ImagenClick ignores. The
                    // foreach variable is fresh on each pass, so every lambda keeps its own image.
                    stack.AddComponentParameter(37, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => ImagenClick(img.Imagen ?? "")));
                    // Stops the DOM click from bubbling to enclosing elements once the thumbnail
                    // has handled it.
                    stack.AddEventStopPropagationAttribute(38, "onclick", true);
                    stack.CloseComponent();
                }
            }));
            fila.CloseComponent();
        }));
        builder.CloseComponent();

        if (sinExistencia)
        {
            builder.OpenComponent<RadzenBadge>(39);
            builder.AddComponentParameter(40, "Text", L.T("agregarRenglon.sinExistencias"));
            builder.AddComponentParameter(41, "Style", "width: 100%; height: 46px; padding-top: 15px; border-radius: 10px; font-family: Arial; font-size: 16px; margin-top: 30px");
            builder.AddComponentParameter(42, "BadgeStyle", BadgeStyle.Danger);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<RadzenBadge>(43);
            // existenciaTexto is formatted during initialisation, so the badge text does not
            // change afterwards.
            builder.AddComponentParameter(44, "Text", existenciaTexto);
            builder.AddComponentParameter(45, "Style", "width: 100%; height: 46px; padding-top: 15px; border-radius: 10px; font-family: Arial; font-size: 16px; margin-top: 30px");
            builder.AddComponentParameter(46, "BadgeStyle", BadgeStyle.Success);
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Draws three rows: the article description, the cost and the quantity. Each is bound two ways
    /// through Value, ValueChanged and ValueExpression, the expanded form of a bind-Value
    /// attribute, so edits land straight in the fields that GuardarClick reads.
    /// </summary>
    private void RenderDatos(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenRow>(51);
        builder.AddComponentParameter(52, "style", "margin-bottom: 1rem; margin-top: 20px; margin-left: 20px");
        builder.AddComponentParameter(53, "ChildContent", (RenderFragment)(fila =>
        {
            fila.OpenComponent<RadzenTextArea>(54);
            fila.AddComponentParameter(55, "style", "display: block; width: 100%");
            fila.AddComponentParameter(56, "Name", "nombre");
            fila.AddComponentParameter(57, "Value", nombreArticulo);
            fila.AddComponentParameter(58, "ValueChanged", EventCallback.Factory.Create<string>(this, value => nombreArticulo = value));
            // ValueExpression points at the field so Radzen can identify the bound member.
            fila.AddComponentParameter(59, "ValueExpression", (Expression<Func<string>>)(() => nombreArticulo));
            fila.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<RadzenRow>(61);
        builder.AddComponentParameter(62, "style", "margin-bottom: 1rem; margin-top: 20px; margin-left: 20px");
        builder.AddComponentParameter(63, "ChildContent", (RenderFragment)(fila =>
        {
            fila.OpenComponent<RadzenColumn>(64);
            fila.AddComponentParameter(65, "SizeMD", 3);
            fila.AddComponentParameter(66, "ChildContent", (RenderFragment)(columna =>
            {
                columna.OpenComponent<RadzenLabel>(67);
                columna.AddComponentParameter(68, "Text", L.T("agregarRenglon.costo"));
                columna.AddComponentParameter(69, "Component", "costo");
                columna.AddComponentParameter(70, "style", "width: 100%");
                columna.CloseComponent();
            }));
            fila.CloseComponent();

            fila.OpenComponent<RadzenColumn>(72);
            fila.AddComponentParameter(73, "SizeMD", 9);
            fila.AddComponentParameter(74, "ChildContent", (RenderFragment)(columna =>
            {
                columna.OpenComponent<RadzenNumeric<decimal>>(75);
                columna.AddComponentParameter(76, "style", "display: block; width: 100%");
                columna.AddComponentParameter(77, "Name", "costo");
                // "c" shows the cost as currency in the current culture; the stored value stays a
                // plain decimal.
                columna.AddComponentParameter(78, "Format", "c");
                columna.AddComponentParameter(79, "Value", precioArticulo);
                columna.AddComponentParameter(80, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => precioArticulo = value));
                columna.AddComponentParameter(81, "ValueExpression", (Expression<Func<decimal>>)(() => precioArticulo));
                columna.CloseComponent();
            }));
            fila.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<RadzenRow>(83);
        builder.AddComponentParameter(84, "style", "margin-bottom: 1rem; margin-left: 20px");
        builder.AddComponentParameter(85, "ChildContent", (RenderFragment)(fila =>
        {
            fila.OpenComponent<RadzenColumn>(86);
            fila.AddComponentParameter(87, "SizeMD", 3);
            fila.AddComponentParameter(88, "ChildContent", (RenderFragment)(columna =>
            {
                columna.OpenComponent<RadzenLabel>(89);
                columna.AddComponentParameter(90, "Text", L.T("agregarRenglon.cantidad"));
                columna.AddComponentParameter(91, "Component", "cantidad");
                columna.AddComponentParameter(92, "style", "width: 100%");
                columna.CloseComponent();
            }));
            fila.CloseComponent();

            fila.OpenComponent<RadzenColumn>(94);
            fila.AddComponentParameter(95, "SizeMD", 9);
            fila.AddComponentParameter(96, "ChildContent", (RenderFragment)(columna =>
            {
                // Unlike the cost field, this one has no format. A value of zero or below is
                // caught only when saving.
                columna.OpenComponent<RadzenNumeric<decimal>>(97);
                columna.AddComponentParameter(98, "style", "display: block; width: 100%");
                columna.AddComponentParameter(99, "Name", "cantidad");
                columna.AddComponentParameter(100, "Value", cantidad);
                columna.AddComponentParameter(101, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => cantidad = value));
                columna.AddComponentParameter(102, "ValueExpression", (Expression<Func<decimal>>)(() => cantidad));
                columna.CloseComponent();
            }));
            fila.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The save button shows BusyText while isSaving is true. Cancel closes the dialog without
    /// calling the API.
    /// </summary>
    private void RenderBotones(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenButton>(110);
        builder.AddComponentParameter(111, "ButtonStyle", ButtonStyle.Primary);
        builder.AddComponentParameter(112, "Icon", "save");
        builder.AddComponentParameter(113, "Text", L.T("agregarRenglon.guardar"));
        builder.AddComponentParameter(114, "Variant", Variant.Flat);
        builder.AddComponentParameter(115, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, GuardarClick));
        builder.AddComponentParameter(116, "IsBusy", isSaving);
        builder.AddComponentParameter(117, "BusyText", L.T("agregarRenglon.guardando"));
        builder.CloseComponent();

        builder.OpenComponent<RadzenButton>(119);
        builder.AddComponentParameter(120, "ButtonStyle", ButtonStyle.Light);
        builder.AddComponentParameter(121, "Text", L.T("agregarRenglon.cancelar"));
        builder.AddComponentParameter(122, "Variant", Variant.Flat);
        builder.AddComponentParameter(123, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelButtonClick));
        builder.CloseComponent();
    }

    /// <summary>
    /// Resolves a stored image reference to something the image component can load. Null, empty or
    /// the placeholder name returns "sinimagen.png". Anything starting with "http", including
    /// https, is returned as is. Otherwise a double slash is collapsed and a leading slash added
    /// before CdnUrl is put in front. For example, "img//a.png" becomes "img/a.png", then
    /// "/img/a.png", then CdnUrl + "/img/a.png".
    /// </summary>
    private string GetImageUrl(string? imagePath)
    {
        if (string.IsNullOrEmpty(imagePath) || imagePath == "sinimagen.png")
            return "sinimagen.png";

        if (imagePath.StartsWith("http"))
            return imagePath;

        var path = imagePath.Replace("//", "/");
        if (!path.StartsWith("/"))
            path = "/" + path;

        return CdnUrl + path;
    }

    /// <summary>
    /// L.InitializeAsync is awaited before the try block so every later L.T call has its texts, but
    /// an exception from it is not caught here. Inside the try, the four requests run one after
    /// another. An exception skips the rest, keeps whatever fields were already set, and shows a
    /// notification. The finally block always clears isLoading so the next render leaves the
    /// spinner.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await L.InitializeAsync();

        try
        {
            isLoading = true;

            var articuloResponse = await DataService.GetAsync<ApiResponse<ArticuloDetalleDto>>($"api/compras/articulo/{IdArticulo}");
            // A null response or null Data leaves articulo null, and the page body is then not
            // drawn.
            if (articuloResponse?.Data != null)
            {
                articulo = articuloResponse.Data;
                nombreArticulo = articulo.Nombre ?? "";
                idIva = articulo.IdIva;
                imagenActual = GetImageUrl(articulo.Imagen);
                // A null cost becomes 0. Unless the supplier price below replaces it, saving is
                // then refused.
                precioArticulo = articulo.Costo ?? 0;
            }

            if (IdDeposito > 0)
            {
                var stockResponse = await DataService.GetAsync<ApiResponse<StockDto>>($"api/compras/stock?idDeposito={IdDeposito}&idArticulo={IdArticulo}");
                // Null or non-positive Existencia leaves the no-stock badge in place.
                if (stockResponse?.Data != null && stockResponse.Data.Existencia > 0)
                {
                    // The localized template receives the existence as argument {0}.
                    existenciaTexto = string.Format(L.T("agregarRenglon.existencia"), stockResponse.Data.Existencia);
                    sinExistencia = false;
                }
            }

            // This endpoint returns a bare list rather than an ApiResponse wrapper; a null result
            // keeps the empty list.
            var imagenesResponse = await DataService.GetAsync<List<ArticuloImagenDto>>($"api/compras/articulo/{IdArticulo}/imagenes");
            if (imagenesResponse != null)
                listaImagenes = imagenesResponse;

            if (IdProveedor > 0)
            {
                var masterPrecioResponse = await DataService.GetAsync<ApiResponse<MasterPrecioDto>>($"api/compras/master-precio?idProveedor={IdProveedor}&idArticulo={IdArticulo}&idMoneda={IdMoneda}");
                // The supplier's converted cost overrides the article cost only when it is
                // positive. For example, with article cost 100, CostoConvertido 120 gives 120,
                // while CostoConvertido 0 keeps 100.
                if (masterPrecioResponse?.Data != null && masterPrecioResponse.Data.CostoConvertido > 0)
                {
                    precioArticulo = masterPrecioResponse.Data.CostoConvertido;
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

    /// <summary>
    /// Empty strings are ignored, so a thumbnail without an image leaves the current picture
    /// unchanged.
    /// </summary>
    private void ImagenClick(string imagen)
    {
        if (!string.IsNullOrEmpty(imagen))
            imagenActual = imagen;
    }

    /// <summary>
    /// Set when validation fails and cleared only once a valid save begins, so the alert stays up
    /// while the user corrects the inputs.
    /// </summary>
    private bool errorVisible;
    private bool isSaving;

    /// <summary>
    /// Refuses to post when the description is empty, the cost is exactly zero or the quantity is
    /// zero or less. For example, cantidad 0 shows the alert and returns before any request. Both
    /// failure paths of the post show a notification and leave the dialog open, and the finally
    /// block clears isSaving so the button becomes usable again.
    /// </summary>
    private async Task GuardarClick()
    {
        if (string.IsNullOrEmpty(nombreArticulo) || precioArticulo == 0 || cantidad <= 0)
        {
            errorVisible = true;
            return;
        }

        try
        {
            isSaving = true;
            errorVisible = false;

            // Cost and article price both carry the same edited value; the description is the
            // possibly edited name, not the original.
            var dto = new
            {
                IdArticulo = IdArticulo,
                IdDeposito = IdDeposito,
                Descripcion = nombreArticulo,
                Cantidad = cantidad,
                Costo = precioArticulo,
                PrecioArticulo = precioArticulo,
                IdIva = idIva
            };

            var response = await DataService.PostAsync<ApiResponse<object>>("api/compras/renglones", dto);

            // Comparing with true also covers a null response, which falls through to the error
            // branch.
            if (response?.Success == true)
            {
                // Closes the dialog and hands response.Data back to whoever opened it.
                DialogService.Close(response.Data);
            }
            else
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("common.error"),
                    Detail = response?.Error ?? L.T("agregarRenglon.errorAgregarItem")
                });
            }
        }
        catch (Exception)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("agregarRenglon.errorAgregarItem")
            });
        }
        finally
        {
            isSaving = false;
        }
    }

    private void CancelButtonClick()
    {
        // A null result lets the caller tell a cancel apart from a successful save.
        DialogService.Close(null);
    }

    /// <summary>
    /// Response shapes read by this component only; each maps the JSON fields it uses.
    /// </summary>
    public class ArticuloDetalleDto
    {
        public long Id { get; set; }
        public string? Codigo { get; set; }
        public string? Nombre { get; set; }
        public string? Imagen { get; set; }
        public long? IdIva { get; set; }
        /// <summary>
        /// Nullable, and turned into 0 when copied into precioArticulo.
        /// </summary>
        public decimal? Costo { get; set; }
    }

    public class ArticuloImagenDto
    {
        public long Id { get; set; }
        public string? Imagen { get; set; }
    }

    public class StockDto
    {
        public long Id { get; set; }
        /// <summary>
        /// Nullable; null is treated the same as no stock.
        /// </summary>
        public decimal? Existencia { get; set; }
    }

    public class MasterPrecioDto
    {
        public long Id { get; set; }
        public decimal Costo { get; set; }
        /// <summary>
        /// Only this field is read; a value of zero or less keeps the article cost.
        /// </summary>
        public decimal CostoConvertido { get; set; }
        public long? IdMoneda { get; set; }
    }
}
