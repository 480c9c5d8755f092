/*
 * Renders a Radzen dialog, built by hand in BuildRenderTree, for picking one variation of an
 * article by its attribute values, then entering a description, cost and quantity for a purchase
 * line. OnInitializedAsync loads the base article, its attributes, their detail values and its
 * images. When IdRenglon is positive, it also loads that line and preselects the stored
 * variation's attributes, images and stock. Each attribute click in AtributoClick updates the
 * shared selection list; once the selection count matches the attribute count, it asks the API for
 * the matching variation and refreshes images, stock and cost. GuardarClick validates the input,
 * creates or updates the line, and closes the dialog with the result.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Radzen;
using Radzen.Blazor;
using System.Linq.Expressions;
using System.Text.Json;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages;

/// <summary>
/// All visible state lives in private fields. Event handlers mutate those fields, and
/// BuildRenderTree reads them on the next render.
/// </summary>
public class SeleccionarVariacionCompras : ComponentBase
{
    /// <summary>
    /// Supplies every user-facing text through T(key). It is initialised first in
    /// OnInitializedAsync.
    /// </summary>
    [Inject] private ILocalizationService L { get; set; } = null!;
    [Inject] private IConfiguration Configuration { get; set; } = null!;
    [Inject] private NotificationService NotificationService { get; set; } = null!;
    [Inject] private DialogService DialogService { get; set; } = null!;
    /// <summary>
    /// Every GET result from this service is null-checked: a null list becomes an empty list, and a
    /// null response is skipped.
    /// </summary>
    [Inject] private IDataService DataService { get; set; } = null!;

    /// <summary>
    /// Base article whose variations are offered. Its id is used for the attribute, detail, image
    /// and variation-search calls.
    /// </summary>
    [Parameter] public long IdArticulo { get; set; }
    /// <summary>
    /// Sent only in the create request; the edit request does not include it.
    /// </summary>
    [Parameter] public long IdDeposito { get; set; }
    [Parameter] public long IdMoneda { get; set; }
    /// <summary>
    /// A value above zero switches the component into edit mode for that existing purchase line.
    /// </summary>
    [Parameter] public long IdRenglon { get; set; }

    /// <summary>
    /// Read from configuration on every access. It falls back to an empty prefix, so GetImageUrl
    /// then returns a root-relative path.
    /// </summary>
    private string CdnUrl => Configuration["CloudflareR2:PublicUrl"] ?? "";

    private string nombreArticulo = "";
    private string imagenActual = "";
    private decimal precioArticulo = 0;
    /// <summary>
    /// Defaults to one unit for a new line. In edit mode it is replaced by the stored quantity.
    /// </summary>
    private decimal cantidad = 1;
    /// <summary>
    /// Starts true so the red no-stock badge shows until a stock query returns a value above zero.
    /// </summary>
    private bool sinExistencia = true;
    private string existenciaTexto = "";
    /// <summary>
    /// Save stays disabled until a variation is found by AtributoClick or loaded from an existing
    /// line.
    /// </summary>
    private bool guardarDisabled = true;
    private bool errorVisible = false;
    private bool isSaving = false;
    /// <summary>
    /// Id of the chosen variation article. Both save requests send it as IdArticulo.
    /// </summary>
    private long? idVariacionSeleccionada = null;
    /// <summary>
    /// Taken from the base article and overridden by the variation's IVA in edit mode when that is
    /// not null. Only the create request sends it.
    /// </summary>
    private long? idIva = null;
    private bool esEdicion;

    private List<AtributoDto> atributos = new();
    private List<DetalleAtributoDto> detallesAtributos = new();
    private List<ImagenDto> imagenes = new();
    /// <summary>
    /// AtributoClick keeps at most one entry per attribute id, so this list is the current choice
    /// for each attribute.
    /// </summary>
    private List<AtributoSeleccionado> atributosSeleccionados = new();

    private const string BadgeEstilo = "width: 100%; height: 46px; padding-top: 15px; border-radius: 10px; font-family: Arial; font-size: 16px; margin-top: 30px";
    private const string FilaEstilo = "margin-bottom: 1rem; margin-top: 20px; margin-left: 20px";

    /// <summary>
    /// Sequence numbers are hard-coded constants that identify each source position for Blazor's
    /// diffing. They must stay unique and unchanged per call site. Numbers used inside loops repeat
    /// for every item.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenColumn>(0);
        builder.AddComponentParameter(1, "SizeMD", 12);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(contenido =>
        {
            contenido.OpenComponent<RadzenAlert>(3);
            contenido.AddComponentParameter(4, "Shade", Shade.Darker);
            contenido.AddComponentParameter(5, "Variant", Variant.Flat);
            contenido.AddComponentParameter(6, "Size", AlertSize.Small);
            contenido.AddComponentParameter(7, "AlertStyle", AlertStyle.Danger);
            // Set only by the validation in GuardarClick, and cleared again when a save attempt
            // passes validation.
            contenido.AddComponentParameter(8, "Visible", errorVisible);
            contenido.AddAttribute(9, "ChildContent", (RenderFragment)(alerta =>
            {
                alerta.AddContent(10, L.T("seleccionarVariacion.errorValidacionCompras"));
            }));
            contenido.CloseComponent();

            contenido.OpenComponent<RadzenRow>(12);
            contenido.AddComponentParameter(13, "style", "margin-bottom: 1rem");
            contenido.AddAttribute(14, "ChildContent", (RenderFragment)(fila =>
            {
                fila.OpenComponent<RadzenColumn>(15);
                fila.AddComponentParameter(16, "SizeMD", 4);
                fila.AddComponentParameter(17, "Style", "text-align: center");
                // The left column, with the main image, thumbnails and stock badge, is delegated
                // to RenderColumnaImagen.
                fila.AddAttribute(18, "ChildContent", (RenderFragment)RenderColumnaImagen);
                fila.CloseComponent();

                fila.OpenComponent<RadzenColumn>(44);
                fila.AddComponentParameter(45, "SizeMD", 8);
                // The right column, with attribute toggles, description, cost and quantity, is
                // delegated to RenderColumnaDatos.
                fila.AddAttribute(46, "ChildContent", (RenderFragment)RenderColumnaDatos);
                fila.CloseComponent();
            }));
            contenido.CloseComponent();

            contenido.OpenComponent<RadzenStack>(116);
            contenido.AddComponentParameter(117, "Orientation", Orientation.Horizontal);
            contenido.AddComponentParameter(118, "AlignItems", AlignItems.Center);
            contenido.AddComponentParameter(119, "JustifyContent", JustifyContent.End);
            contenido.AddComponentParameter(120, "Gap", "0.5rem");
            contenido.AddComponentParameter(121, "Style", "margin-top: 20px");
            contenido.AddAttribute(122, "ChildContent", (RenderFragment)(botones =>
            {
                botones.OpenComponent<RadzenButton>(123);
                botones.AddComponentParameter(124, "ButtonStyle", ButtonStyle.Primary);
                botones.AddComponentParameter(125, "Icon", "save");
                botones.AddComponentParameter(126, "Text", L.T("seleccionarVariacion.guardar"));
                botones.AddComponentParameter(127, "Variant", Variant.Flat);
                botones.AddComponentParameter(128, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, GuardarClick));
                // Both flags come from fields that handlers change. The button enables and shows
                // busy only after a re-render.
                botones.AddComponentParameter(129, "Disabled", guardarDisabled);
                botones.AddComponentParameter(130, "IsBusy", isSaving);
                botones.CloseComponent();

                botones.OpenComponent<RadzenButton>(132);
                botones.AddComponentParameter(133, "ButtonStyle", ButtonStyle.Light);
                botones.AddComponentParameter(134, "Text", L.T("seleccionarVariacion.cancelar"));
                botones.AddComponentParameter(135, "Variant", Variant.Flat);
                botones.AddComponentParameter(136, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelarClick));
                botones.CloseComponent();
            }));
            contenido.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Draws the main image from imagenActual and the thumbnail strip from imagenes. It then shows
    /// either the red no-stock badge or a green badge with the formatted stock text.
    /// </summary>
    private void RenderColumnaImagen(RenderTreeBuilder columna)
    {
        columna.OpenComponent<RadzenImage>(19);
        columna.AddComponentParameter(20, "Style", "width: 190px; height: auto");
        columna.AddComponentParameter(21, "Path", GetImageUrl(imagenActual));
        columna.CloseComponent();

        // The thumbnail row is skipped entirely when no images were loaded.
        if (imagenes.Count > 0)
        {
            columna.OpenComponent<RadzenRow>(22);
            columna.AddComponentParameter(23, "Style", "width: 100%; margin-top: 20px");
            columna.AddAttribute(24, "ChildContent", (RenderFragment)(fila =>
            {
                fila.OpenComponent<RadzenStack>(25);
                fila.AddComponentParameter(26, "Style", "width: 100%");
                fila.AddComponentParameter(27, "Orientation", Orientation.Horizontal);
                fila.AddComponentParameter(28, "Wrap", FlexWrap.Wrap);
                fila.AddAttribute(29, "ChildContent", (RenderFragment)(miniaturas =>
                {
                    foreach (var img in imagenes)
                    {
                        miniaturas.OpenComponent<RadzenImage>(30);
                        miniaturas.AddComponentParameter(31, "Style", "width: 60px; height: 60px; object-fit: contain; cursor: pointer");
                        miniaturas.AddComponentParameter(32, "Path", GetImageUrl(img.Imagen));
                        // Each lambda captures its own loop variable, so each thumbnail swaps in
                        // its own image. ImagenClick turns a null path into an empty string.
                        miniaturas.AddComponentParameter(33, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => ImagenClick(img.Imagen!)));
                        // Stops the click from bubbling to enclosing elements, as is also done for
                        // the attribute toggles.
                        miniaturas.AddEventStopPropagationAttribute(34, "onclick", true);
                        miniaturas.CloseComponent();
                    }
                }));
                fila.CloseComponent();
            }));
            columna.CloseComponent();
        }

        if (sinExistencia)
        {
            columna.OpenComponent<RadzenBadge>(35);
            columna.AddComponentParameter(36, "Text", L.T("seleccionarVariacion.sinExistencias"));
            columna.AddComponentParameter(37, "Style", BadgeEstilo);
            columna.AddComponentParameter(38, "BadgeStyle", BadgeStyle.Danger);
            columna.CloseComponent();
        }
        else
        {
            columna.OpenComponent<RadzenBadge>(39);
            columna.AddComponentParameter(40, "Text", existenciaTexto);
            columna.AddComponentParameter(41, "Style", BadgeEstilo);
            columna.AddComponentParameter(42, "BadgeStyle", BadgeStyle.Success);
            columna.CloseComponent();
        }
    }

    /// <summary>
    /// Emits one row per attribute with a toggle for each of its detail values, then the editable
    /// description, cost and quantity. Each of these uses manual two-way binding.
    /// </summary>
    private void RenderColumnaDatos(RenderTreeBuilder columna)
    {
        foreach (var atributo in atributos)
        {
            columna.OpenComponent<RadzenRow>(47);
            columna.AddComponentParameter(48, "style", FilaEstilo);
            columna.AddAttribute(49, "ChildContent", (RenderFragment)(fila =>
            {
                fila.OpenComponent<RadzenColumn>(50);
                fila.AddComponentParameter(51, "SizeMD", 3);
                fila.AddAttribute(52, "ChildContent", (RenderFragment)(etiqueta =>
                {
                    etiqueta.OpenComponent<RadzenLabel>(53);
                    etiqueta.AddComponentParameter(54, "Text", atributo.Nombre);
                    etiqueta.AddComponentParameter(55, "Style", "width: 100%");
                    etiqueta.CloseComponent();
                }));
                fila.CloseComponent();

                fila.OpenComponent<RadzenColumn>(57);
                fila.AddComponentParameter(58, "SizeMD", 9);
                fila.AddAttribute(59, "ChildContent", (RenderFragment)(opciones =>
                {
                    // Details are grouped under their attribute by matching IdAtributo. A detail
                    // whose attribute was not loaded is never shown.
                    foreach (var detalle in detallesAtributos.Where(d => d.IdAtributo == atributo.IdAtributo))
                    {
                        // A selected detail renders as a Small toggle without margins, and an
                        // unselected one as ExtraSmall with spacing, so the chosen value stands
                        // out.
                        var seleccionado = ValorAtributo(atributo.IdAtributo, detalle.IdDetalleAtributo);
                        opciones.OpenComponent<RadzenToggleButton>(60);
                        opciones.AddComponentParameter(61, "Text", detalle.NombreDetalle);
                        opciones.AddComponentParameter(62, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => AtributoClick(atributo.IdAtributo, detalle.IdDetalleAtributo)));
                        opciones.AddEventStopPropagationAttribute(63, "onclick", true);
                        opciones.AddComponentParameter(64, "Size", seleccionado ? ButtonSize.Small : ButtonSize.ExtraSmall);
                        opciones.AddComponentParameter(65, "ButtonStyle", ButtonStyle.Light);
                        opciones.AddComponentParameter(66, "Style", seleccionado ? "font-family: Verdana" : "font-family: Verdana; margin-right: 3px; margin-bottom: 3px");
                        opciones.AddComponentParameter(67, "Value", seleccionado);
                        opciones.CloseComponent();
                    }
                }));
                fila.CloseComponent();
            }));
            columna.CloseComponent();
        }

        columna.OpenComponent<RadzenRow>(68);
        columna.AddComponentParameter(69, "style", FilaEstilo);
        columna.AddAttribute(70, "ChildContent", (RenderFragment)(fila =>
        {
            fila.OpenComponent<RadzenTextArea>(71);
            fila.AddComponentParameter(72, "style", "display: block; width: 100%");
            fila.AddComponentParameter(73, "Value", nombreArticulo);
            // ValueChanged together with ValueExpression is the hand-written form of @bind-Value.
            // Each keystroke commit writes straight back into the field.
            fila.AddComponentParameter(74, "ValueChanged", EventCallback.Factory.Create<string>(this, (string valor) => { nombreArticulo = valor; }));
            fila.AddComponentParameter(75, "ValueExpression", (Expression<Func<string>>)(() => nombreArticulo));
            fila.CloseComponent();
        }));
        columna.CloseComponent();

        columna.OpenComponent<RadzenRow>(77);
        columna.AddComponentParameter(78, "style", FilaEstilo);
        columna.AddAttribute(79, "ChildContent", (RenderFragment)(fila =>
        {
            fila.OpenComponent<RadzenColumn>(80);
            fila.AddComponentParameter(81, "SizeMD", 3);
            fila.AddAttribute(82, "ChildContent", (RenderFragment)(etiqueta =>
            {
                etiqueta.OpenComponent<RadzenLabel>(83);
                etiqueta.AddComponentParameter(84, "Text", L.T("seleccionarVariacion.costo"));
                etiqueta.AddComponentParameter(85, "Style", "width: 100%");
                etiqueta.CloseComponent();
            }));
            fila.CloseComponent();

            fila.OpenComponent<RadzenColumn>(87);
            fila.AddComponentParameter(88, "SizeMD", 9);
            fila.AddAttribute(89, "ChildContent", (RenderFragment)(campo =>
            {
                campo.OpenComponent<RadzenNumeric<decimal>>(90);
                campo.AddComponentParameter(91, "style", "display: block; width: 100%");
                // "c" formats the cost as currency using the current culture.
                campo.AddComponentParameter(92, "Format", "c");
                campo.AddComponentParameter(93, "Value", precioArticulo);
                campo.AddComponentParameter(94, "ValueChanged", EventCallback.Factory.Create<decimal>(this, (decimal valor) => { precioArticulo = valor; }));
                campo.AddComponentParameter(95, "ValueExpression", (Expression<Func<decimal>>)(() => precioArticulo));
                campo.CloseComponent();
            }));
            fila.CloseComponent();
        }));
        columna.CloseComponent();

        columna.OpenComponent<RadzenRow>(97);
        columna.AddComponentParameter(98, "style", "margin-bottom: 1rem; margin-left: 20px");
        columna.AddAttribute(99, "ChildContent", (RenderFragment)(fila =>
        {
            fila.OpenComponent<RadzenColumn>(100);
            fila.AddComponentParameter(101, "SizeMD", 3);
            fila.AddAttribute(102, "ChildContent", (RenderFragment)(etiqueta =>
            {
                etiqueta.OpenComponent<RadzenLabel>(103);
                etiqueta.AddComponentParameter(104, "Text", L.T("seleccionarVariacion.cantidad"));
                etiqueta.AddComponentParameter(105, "Style", "width: 100%");
                etiqueta.CloseComponent();
            }));
            fila.CloseComponent();

            fila.OpenComponent<RadzenColumn>(107);
            fila.AddComponentParameter(108, "SizeMD", 9);
            fila.AddAttribute(109, "ChildContent", (RenderFragment)(campo =>
            {
                campo.OpenComponent<RadzenNumeric<decimal>>(110);
                campo.AddComponentParameter(111, "style", "display: block; width: 100%");
                campo.AddComponentParameter(112, "Value", cantidad);
                campo.AddComponentParameter(113, "ValueChanged", EventCallback.Factory.Create<decimal>(this, (decimal valor) => { cantidad = valor; }));
                campo.AddComponentParameter(114, "ValueExpression", (Expression<Func<decimal>>)(() => cantidad));
                campo.CloseComponent();
            }));
            fila.CloseComponent();
        }));
        columna.CloseComponent();
    }

    /// <summary>
    /// Turns a stored image path into a displayable URL. Empty input and "sinimagen.png" both map
    /// to the local placeholder, and paths starting with "http" pass through unchanged. Other paths
    /// have double slashes collapsed and a leading slash ensured before the CDN prefix is added.
    /// For example, "img//x.png" becomes "/img/x.png", which returns CdnUrl followed by
    /// "/img/x.png".
    /// </summary>
    private string GetImageUrl(string? imagePath)
    {
        if (string.IsNullOrEmpty(imagePath) || imagePath == "sinimagen.png")
            return "sinimagen.png";
        if (imagePath.StartsWith("http")) return imagePath;
        var fixed_ = imagePath.Replace("//", "/");
        if (!fixed_.StartsWith("/")) fixed_ = "/" + fixed_;
        return CdnUrl + fixed_;
    }

    /// <summary>
    /// Awaits the localization service before any data call. It then loads the base article,
    /// attributes, details and images in sequence, each with a null fallback so rendering never
    /// sees a null list.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await L.InitializeAsync();
        // Edit mode is decided once here; later handlers rely on this flag rather than re-checking
        // IdRenglon.
        esEdicion = IdRenglon > 0;

        var articuloResponse = await DataService.GetAsync<ApiResponse<ArticuloDto>>($"api/articulos/{IdArticulo}");
        if (articuloResponse?.Data != null)
        {
            nombreArticulo = articuloResponse.Data.Nombre ?? "";
            imagenActual = articuloResponse.Data.Imagen ?? "";
            idIva = articuloResponse.Data.IdIva;
        }

        var atributosResponse = await DataService.GetAsync<List<AtributoDto>>($"api/articulos/{IdArticulo}/atributos-variacion");
        atributos = atributosResponse ?? new List<AtributoDto>();

        var detallesResponse = await DataService.GetAsync<List<DetalleAtributoDto>>($"api/articulos/{IdArticulo}/detalles-atributos");
        detallesAtributos = detallesResponse ?? new List<DetalleAtributoDto>();

        var imagenesResponse = await DataService.GetAsync<List<ImagenDto>>($"api/articulos/{IdArticulo}/imagenes");
        imagenes = imagenesResponse ?? new List<ImagenDto>();

        // In edit mode, the stored line's cost, quantity and description win over the base
        // article's values. The line's IdArticulo is treated as the variation id to preselect.
        if (esEdicion)
        {
            var renglonResponse = await DataService.GetAsync<ApiResponse<RenglonDetalleDto>>($"api/compras/renglones/{IdRenglon}");
            if (renglonResponse?.Success == true && renglonResponse.Data != null)
            {
                precioArticulo = renglonResponse.Data.Costo;
                cantidad = renglonResponse.Data.Cantidad;
                // Keeps the base article name when the stored description is null.
                nombreArticulo = renglonResponse.Data.Descripcion ?? nombreArticulo;
                idVariacionSeleccionada = renglonResponse.Data.IdArticulo;

                if (idVariacionSeleccionada != null && idVariacionSeleccionada > 0)
                {
                    // Preselects the toggles from the variation's saved attribute pairs. Pairs
                    // with a null id on either side are skipped because AtributoSeleccionado needs
                    // non-null ids.
                    var atributosVariacion = await DataService.GetAsync<List<AtributoVariacionDto>>($"api/articulos/{idVariacionSeleccionada}/atributos-seleccionados");
                    if (atributosVariacion != null)
                    {
                        foreach (var av in atributosVariacion)
                            if (av.IdAtributo != null && av.IdDetalleAtributo != null)
                                atributosSeleccionados.Add(new AtributoSeleccionado { IdAtributo = av.IdAtributo.Value, IdDetalle = av.IdDetalleAtributo.Value });
                    }

                    var imgVar = await DataService.GetAsync<List<ImagenDto>>($"api/articulos/{idVariacionSeleccionada}/imagenes");
                    // Variation images replace the base article's images only when at least one
                    // exists. The first one becomes the main image.
                    if (imgVar != null && imgVar.Count > 0)
                    {
                        imagenes = imgVar;
                        imagenActual = imgVar[0].Imagen ?? imagenActual;
                    }

                    var artVar = await DataService.GetAsync<ApiResponse<ArticuloDto>>($"api/articulos/{idVariacionSeleccionada}");
                    if (artVar?.Data != null)
                    {
                        // The variation's own main image, if not null, overrides the one just
                        // taken from the image list.
                        imagenActual = artVar.Data.Imagen ?? imagenActual;
                        idIva = artVar.Data.IdIva ?? idIva;
                    }

                    // Save is enabled as soon as a variation id is known, before stock is checked.
                    // Zero stock does not block saving.
                    guardarDisabled = false;

                    var stockResponse = await DataService.GetAsync<ApiResponse<decimal>>($"api/compras/stock/{idVariacionSeleccionada}");
                    if (stockResponse?.Success == true && stockResponse.Data > 0)
                    {
                        // The localized template receives the stock amount as its first format
                        // argument.
                        existenciaTexto = string.Format(L.T("seleccionarVariacion.existencia"), stockResponse.Data);
                        sinExistencia = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Tells a toggle whether its attribute/detail pair is part of the current selection.
    /// </summary>
    private bool ValorAtributo(long? idAtributo, long? idDetalle)
    {
        return atributosSeleccionados.Any(a => a.IdAtributo == idAtributo && a.IdDetalle == idDetalle);
    }

    /// <summary>
    /// Replaces any earlier choice for this attribute with the clicked detail. Clicking the
    /// already-selected detail leaves it selected rather than clearing it.
    /// </summary>
    private async Task AtributoClick(long? idAtributo, long? idDetalle)
    {
        if (idAtributo == null || idDetalle == null) return;
        atributosSeleccionados.RemoveAll(a => a.IdAtributo == idAtributo);
        atributosSeleccionados.Add(new AtributoSeleccionado { IdAtributo = idAtributo.Value, IdDetalle = idDetalle.Value });

        // The variation search runs only when the selection count equals the number of loaded
        // attributes. Until then, only the toggles change.
        if (atributosSeleccionados.Count == atributos.Count)
        {
            // Encodes the selection as attribute:detail pairs, separated by commas, in list order.
            // Because a re-clicked attribute is removed and appended, the order follows the latest
            // clicks. For example, clicking 1:5, then 2:9, then 1:6 sends "2:9,1:6".
            var atributosParam = string.Join(",", atributosSeleccionados.Select(a => $"{a.IdAtributo}:{a.IdDetalle}"));
            var busquedaResponse = await DataService.GetAsync<ApiResponse<ArticuloVariacionDto>>(
                $"api/articulos/{IdArticulo}/buscar-variacion?atributos={atributosParam}");

            if (busquedaResponse?.Success == true && busquedaResponse.Data != null)
            {
                idVariacionSeleccionada = busquedaResponse.Data.Id;
                nombreArticulo = busquedaResponse.Data.Nombre ?? "";
                // The found variation's name and image replace what is shown, including any
                // description the user had typed.
                imagenActual = busquedaResponse.Data.Imagen ?? "";

                var imgResponse = await DataService.GetAsync<List<ImagenDto>>($"api/articulos/{idVariacionSeleccionada}/imagenes");
                // Images are reloaded for the variation. When the call returns null, the thumbnail
                // strip empties.
                imagenes = imgResponse ?? new List<ImagenDto>();

                var stockResponse = await DataService.GetAsync<ApiResponse<decimal>>($"api/compras/stock/{idVariacionSeleccionada}");
                if (stockResponse?.Success == true && stockResponse.Data > 0)
                {
                    existenciaTexto = string.Format(L.T("seleccionarVariacion.existencia"), stockResponse.Data);
                    sinExistencia = false;
                }
                else
                {
                    // Resets the badge when stock is missing or zero; otherwise a previously found
                    // variation's stock would stay on screen.
                    sinExistencia = true;
                }

                // Supplier cost is fetched for new lines, or in edit mode only while the cost is
                // still zero. A stored or typed cost in edit mode is never overwritten.
                if (!esEdicion || precioArticulo == 0)
                {
                    var costoResponse = await DataService.GetAsync<ApiResponse<decimal>>($"api/compras/costo-proveedor/{idVariacionSeleccionada}");
                    if (costoResponse?.Success == true)
                        precioArticulo = costoResponse.Data;
                }

                guardarDisabled = false;
            }
            else
            {
                // A failed search only disables save. The previous variation id, name, images and
                // stock stay as they were.
                guardarDisabled = true;
            }
        }

        // Re-renders so the toggles, badge and button reflect the new state even when no search
        // ran.
        StateHasChanged();
    }

    private void ImagenClick(string imagen)
    {
        imagenActual = imagen ?? "";
    }

    /// <summary>
    /// Validation requires a non-blank description, a non-zero cost (negatives pass) and a positive
    /// quantity. For example, a quantity of 0 shows the error alert and sends nothing. Because the
    /// early return sits before the try block, isSaving is left untouched.
    /// </summary>
    private async Task GuardarClick()
    {
        if (string.IsNullOrWhiteSpace(nombreArticulo) || precioArticulo == 0 || cantidad <= 0)
        {
            errorVisible = true;
            return;
        }

        try
        {
            isSaving = true;
            errorVisible = false;

            // Edit mode updates the existing line with PUT and returns early. The finally block
            // still resets isSaving on that path.
            if (esEdicion)
            {
                // CostoOriginal is sent equal to the entered cost in both the edit and create
                // requests.
                var editRequest = new { IdArticulo = idVariacionSeleccionada, Descripcion = nombreArticulo, Cantidad = cantidad, Costo = precioArticulo, CostoOriginal = precioArticulo };
                var editResponse = await DataService.PutAsync<ApiResponse<object>>($"api/compras/renglones/{IdRenglon}", editRequest);
                if (editResponse?.Success == true)
                {
                    var json = System.Text.Json.JsonSerializer.Serialize(editResponse.Data);
                    // On a successful edit, the dialog result is the response data serialized to a
                    // JSON string.
                    DialogService.Close(json);
                }
                else
                {
                    NotificationService.Notify(new NotificationMessage
                    {
                        Severity = NotificationSeverity.Error,
                        Summary = L.T("common.error"),
                        Detail = editResponse?.Error ?? L.T("seleccionarVariacion.errorActualizarRenglon")
                    });
                }
                return;
            }

            // A new line additionally carries the deposit and the IVA id that was resolved during
            // loading.
            var request = new
            {
                IdArticulo = idVariacionSeleccionada,
                IdDeposito = IdDeposito,
                Descripcion = nombreArticulo,
                Cantidad = cantidad,
                Costo = precioArticulo,
                CostoOriginal = precioArticulo,
                IdIva = idIva
            };

            var response = await DataService.PostAsync<ApiResponse<object>>("api/compras/renglones", request);

            if (response?.Success == true)
            {
                // On a successful create, the dialog result is the response data object itself,
                // not a JSON string as in the edit branch.
                DialogService.Close(response.Data);
            }
            else
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("common.error"),
                    Detail = response?.Error ?? L.T("seleccionarVariacion.errorAgregarRenglon")
                });
            }
        }
        finally
        {
            // Clears the busy flag after success, failure, notification or an exception.
            isSaving = false;
        }
    }

    /// <summary>
    /// Closes with a null result, so the caller can tell cancellation apart from a saved line.
    /// </summary>
    private void CancelarClick()
    {
        DialogService.Close(null);
    }

    /// <summary>
    /// Shape of the article payload read for the name, main image and IVA of both the base article
    /// and the variation.
    /// </summary>
    public class ArticuloDto
    {
        public long Id { get; set; }
        public string? Nombre { get; set; }
        public string? Imagen { get; set; }
        public long? IdIva { get; set; }
    }

    /// <summary>
    /// One attribute of the base article, such as a dimension that variations differ by. Its id
    /// groups the detail toggles.
    /// </summary>
    public class AtributoDto
    {
        public long? IdAtributo { get; set; }
        public string? Nombre { get; set; }
    }

    /// <summary>
    /// One selectable value of an attribute. The IdAtributo links it to its row and
    /// IdDetalleAtributo is sent in the search.
    /// </summary>
    public class DetalleAtributoDto
    {
        public long? IdAtributo { get; set; }
        public long? IdDetalleAtributo { get; set; }
        public string? NombreDetalle { get; set; }
    }

    public class ImagenDto
    {
        public long Id { get; set; }
        public string? Imagen { get; set; }
    }

    /// <summary>
    /// Result of the variation search. Its Id becomes idVariacionSeleccionada.
    /// </summary>
    public class ArticuloVariacionDto
    {
        public long Id { get; set; }
        public string? Nombre { get; set; }
        public string? Imagen { get; set; }
    }

    /// <summary>
    /// Non-nullable pair used for the in-memory selection and for building the search parameter.
    /// </summary>
    public class AtributoSeleccionado
    {
        public long IdAtributo { get; set; }
        public long IdDetalle { get; set; }
    }

    /// <summary>
    /// Stored purchase line read in edit mode. IdArticulo holds the variation id, and Costo,
    /// Cantidad and Descripcion prefill the form.
    /// </summary>
    public class RenglonDetalleDto
    {
        public long Id { get; set; }
        public long? IdArticulo { get; set; }
        public string? Descripcion { get; set; }
        public decimal Cantidad { get; set; }
        public decimal Costo { get; set; }
        public long? IdIva { get; set; }
        public string? Imagen { get; set; }
    }

    /// <summary>
    /// Saved attribute pair of a variation. Either id may be null, and such entries are dropped
    /// when preselecting.
    /// </summary>
    public class AtributoVariacionDto
    {
        public long? IdAtributo { get; set; }
        public long? IdDetalleAtributo { get; set; }
    }
}
