/*
 * Builds a dialog in which a user picks one value for each attribute of an article, finds the
 * matching variation, and adds it as a sale line. OnInitializedAsync loads the parent article, its
 * tax percentage, the operator's defaults, the attribute rows, the attribute values and the
 * images, and BuildRenderTree draws them. Each toggle click goes through AtributoClick. Once the
 * number of chosen values matches the number of attributes, it asks the server for the variation
 * and loads that variation's images, stock and price, then enables saving. GuardarClick validates
 * the fields, works out the net price and any offer discount, posts the line, and closes the
 * dialog with the server's data; cancelling closes it with null.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Radzen;
using Radzen.Blazor;
using Dalbeto.UI.Services;
using Dalbeto.Shared.Models.DTOs;

namespace Dalbeto.UI.Pages;

public class SeleccionarVariacionFacturacion : ComponentBase
{
    [Inject] private ILocalizationService L { get; set; } = null!;
    [Inject] private IConfiguration Configuration { get; set; } = null!;
    [Inject] private NotificationService NotificationService { get; set; } = null!;
    [Inject] private DialogService DialogService { get; set; } = null!;
    [Inject] private IDataService DataService { get; set; } = null!;
    /// <summary>
    /// Id of the parent article: every lookup in OnInitializedAsync uses it, and the saved line
    /// falls back to it when no variation was found.
    /// </summary>
    [Parameter] public long IdArticulo { get; set; }
    /// <summary>
    /// Initial quantity; OnInitializedAsync copies it into cantidad only when it is positive.
    /// </summary>
    [Parameter] public decimal Cantidad { get; set; } = 1m;
    /// <summary>
    /// When set, this table id takes priority over the operator's default table.
    /// </summary>
    [Parameter] public long? IdMesa { get; set; }
    /// <summary>
    /// When true, the saved line keeps the gross price as its net and sends IdIva0 instead of the
    /// article's tax id.
    /// </summary>
    [Parameter] public bool EsMonotributo { get; set; }
    [Parameter] public long? IdIva0 { get; set; }
    
    // Permisos
    [Parameter] public bool PuedeModificarPrecios { get; set; } = true;
    /// <summary>
    /// These two flags only disable the price and discount inputs; the price is still loaded and
    /// saved either way.
    /// </summary>
    [Parameter] public bool PuedeAplicarDescuentos { get; set; } = true;

    /// <summary>
    /// Editable description, sent as the line's Descripcion; an empty value blocks saving.
    /// </summary>
    private string nombreArticulo = "";
    /// <summary>
    /// imagenActual is the large image shown; "sinimagen.png" is the marker for no image and
    /// renders an icon placeholder instead.
    /// </summary>
    private string imagenActual = "sinimagen.png";
    /// <summary>
    /// Keeps the parent article's image so a variation without its own image can fall back to it.
    /// </summary>
    private string imagenOriginal = "sinimagen.png";
    
    /// <summary>
    /// Editable quantity bound to the numeric input; it must be greater than zero to save.
    /// </summary>
    private decimal cantidad = 1m;
    /// <summary>
    /// Stays true until AtributoClick resolves a variation, which keeps the save button disabled.
    /// </summary>
    private bool guardarDisable = true;
    /// <summary>
    /// Starts true, so the red out-of-stock badge shows until a stock lookup returns a positive
    /// quantity.
    /// </summary>
    private bool sinExistencia = true;
    private string existenciaTexto = "";

    /// <summary>
    /// Attribute rows, attribute values and thumbnails from the server; null responses are replaced
    /// by empty lists so the render loops can run.
    /// </summary>
    private List<ArticuloAtributoDto> articulosAtributos = new();
    private List<DetalleArticuloAtributoDto> detalleArticulosAtributos = new();
    private List<ArticuloImagenDto> listaImagenes = new();

    /// <summary>
    /// Holds at most one entry per attribute id, because AtributoClick removes the old entry before
    /// adding a new one.
    /// </summary>
    private List<AtributoSeleccionado> listaAtributosSeleccionados = new();

    // Settings base cloudflare
    private string CdnUrl => Configuration["CloudflareR2:PublicUrl"] ?? "";

    /// <summary>
    /// Turns a stored image path into a URL. The no-image marker and http(s) URLs pass through
    /// unchanged; anything else gets the CDN base prefixed. For example "productos//a.jpg" becomes
    /// the base URL followed by "/productos/a.jpg".
    /// </summary>
    private string GetImageUrl(string imagePath)
    {
        // Null and empty paths are both mapped to the placeholder marker, so callers may pass
        // null-forgiven values.
        if (string.IsNullOrEmpty(imagePath) || imagePath == "sinimagen.png")
            return "sinimagen.png";
        
        if (imagePath.StartsWith("http"))
            return imagePath;
            
        var normalized = imagePath.Replace("//", "/");
        // Adds a leading slash so the path joins the base URL with exactly one separator.
        if (!normalized.StartsWith("/"))
            normalized = "/" + normalized;
            
        return CdnUrl + normalized;
    }

    /// <summary>
    /// Filled from the quoted price of the chosen variation and editable afterwards; zero blocks
    /// saving.
    /// </summary>
    private decimal precioArticulo = 0m;
    /// <summary>
    /// Percentage entered by the user, limited to 0–100 by the input; zero makes GuardarClick look
    /// up an offer discount instead.
    /// </summary>
    private decimal descuento = 0m;

    /// <summary>
    /// Article tax id, and its percentage loaded in OnInitializedAsync; the percentage is used to
    /// strip tax from the price.
    /// </summary>
    private long? idIva = null;
    private decimal? porcentajeIva = null;
    /// <summary>
    /// Operator defaults from page-data. AtributoClick needs deposit, list and currency for the
    /// stock and price queries.
    /// </summary>
    private long? idDeposito = null;
    private long? idMesa = null;
    private long? idMoneda = null;
    private long? idListaPrecios = null;
    /// <summary>
    /// Null until a variation search returns a positive id; it then becomes the article id of the
    /// saved line.
    /// </summary>
    private long? idVariacionSeleccionada = null;
    /// <summary>
    /// When true, choosing a variation keeps the parent's thumbnails and main image; null or false
    /// lets the variation replace them.
    /// </summary>
    private bool? imagenCompartida = false;
    /// <summary>
    /// Shows the danger alert after a failed validation in GuardarClick.
    /// </summary>
    private bool errorVisible = false;
    /// <summary>
    /// Drives the save button's busy indicator while the line is being posted.
    /// </summary>
    private bool isSaving = false;

    /// <summary>
    /// Builds the markup by hand. Each call site has a fixed sequence number so the renderer can
    /// match elements between renders, and loop bodies reuse the same numbers on each pass. Layout:
    /// the validation alert, then a row with an image and stock column (4 wide) and an attribute
    /// and field column (8 wide), then the buttons.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        const string estiloBadge = "width: 100%; height: 46px; padding-top: 15px; border-radius: 10px; font-family: Arial; font-size: 16px; margin-top: 30px";
        const string estiloFila = "margin-bottom: 1rem; margin-top: 20px; margin-left: 20px";

        builder.OpenComponent<RadzenColumn>(0);
        builder.AddComponentParameter(1, "SizeMD", (int?)12);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(principal =>
        {
            principal.OpenComponent<RadzenAlert>(3);
            principal.AddComponentParameter(4, "Shade", Shade.Darker);
            principal.AddComponentParameter(5, "Variant", Variant.Flat);
            principal.AddComponentParameter(6, "Size", AlertSize.Small);
            principal.AddComponentParameter(7, "AlertStyle", AlertStyle.Danger);
            // The alert is always rendered; only its Visible flag follows errorVisible.
            principal.AddComponentParameter(8, "Visible", errorVisible);
            principal.AddAttribute(9, "ChildContent", (RenderFragment)(alerta =>
            {
                alerta.AddContent(10, L.T("seleccionarVariacion.errorValidacionCompras"));
            }));
            principal.CloseComponent();

            principal.OpenComponent<RadzenRow>(12);
            principal.AddComponentParameter(13, "style", "margin-bottom: 1rem");
            principal.AddAttribute(14, "ChildContent", (RenderFragment)(fila =>
            {
                // Columna de imagenes y existencia
                fila.OpenComponent<RadzenColumn>(15);
                fila.AddComponentParameter(16, "SizeMD", (int?)4);
                fila.AddComponentParameter(17, "Style", "text-align: center");
                fila.AddAttribute(18, "ChildContent", (RenderFragment)(columna =>
                {
                    // Shows the real image only when it is not the no-image marker; otherwise it
                    // draws a grey box with an inventory icon.
                    if (!string.IsNullOrEmpty(imagenActual) && imagenActual != "sinimagen.png")
                    {
                        columna.OpenComponent<RadzenImage>(19);
                        columna.AddComponentParameter(20, "Style", "width: 190px; height: auto; object-fit: cover; border-radius: 4px;");
                        columna.AddComponentParameter(21, "Path", GetImageUrl(imagenActual));
                        columna.CloseComponent();
                    }
                    else
                    {
                        columna.OpenElement(22, "div");
                        columna.AddAttribute(23, "style", "width: 190px; height: 160px; background: var(--rz-base-200, linear-gradient(135deg, #f5f5f5 0%, #e0e0e0 100%)); border-radius: 4px; display: flex; align-items: center; justify-content: center; margin: 0 auto;");
                        columna.OpenComponent<RadzenIcon>(24);
                        columna.AddComponentParameter(25, "Icon", "inventory_2");
                        columna.AddComponentParameter(26, "Style", "font-size: 48px; color: var(--rz-text-disabled-color, #9e9e9e);");
                        columna.CloseComponent();
                        columna.CloseElement();
                    }

                    columna.OpenComponent<RadzenRow>(27);
                    columna.AddComponentParameter(28, "Style", "width: 100%");
                    columna.AddAttribute(29, "ChildContent", (RenderFragment)(filaImagenes =>
                    {
                        filaImagenes.OpenComponent<RadzenStack>(30);
                        filaImagenes.AddComponentParameter(31, "Style", "width: 100%; margin-top: 20px");
                        filaImagenes.AddComponentParameter(32, "Orientation", Orientation.Horizontal);
                        filaImagenes.AddComponentParameter(33, "Wrap", FlexWrap.Wrap);
                        filaImagenes.AddAttribute(34, "ChildContent", (RenderFragment)(stack =>
                        {
                            // One clickable thumbnail per image; clicking one makes it the large
                            // image through ImagenClick.
                            foreach (var img in listaImagenes)
                            {
                                stack.OpenComponent<RadzenImage>(35);
                                stack.AddComponentParameter(36, "Style", "width: 60px; height: 60px; object-fit: contain; cursor: pointer");
                                stack.AddComponentParameter(37, "Path", GetImageUrl(img.Imagen!));
                                stack.AddComponentParameter(38, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => ImagenClick(img.Imagen!)));
                                stack.CloseComponent();
                            }
                        }));
                        filaImagenes.CloseComponent();
                    }));
                    columna.CloseComponent();

                    // The return ends only this column's fragment, so when there is no stock the
                    // green badge with the quantity is not drawn.
                    if (sinExistencia)
                    {
                        columna.OpenComponent<RadzenBadge>(39);
                        columna.AddComponentParameter(40, "Text", L.T("seleccionarVariacion.sinExistencias"));
                        columna.AddComponentParameter(41, "Style", estiloBadge);
                        columna.AddComponentParameter(42, "BadgeStyle", BadgeStyle.Danger);
                        columna.CloseComponent();
                        return;
                    }

                    columna.OpenComponent<RadzenBadge>(43);
                    columna.AddComponentParameter(44, "Text", existenciaTexto);
                    columna.AddComponentParameter(45, "Style", estiloBadge);
                    columna.AddComponentParameter(46, "BadgeStyle", BadgeStyle.Success);
                    columna.CloseComponent();
                }));
                fila.CloseComponent();

                // Columna de atributos y datos del renglon
                fila.OpenComponent<RadzenColumn>(48);
                fila.AddComponentParameter(49, "SizeMD", (int?)8);
                fila.AddAttribute(50, "ChildContent", (RenderFragment)(columna =>
                {
                    // One row per attribute: a label, then a toggle for each value whose
                    // IdAtributo matches that attribute.
                    foreach (var atributo in articulosAtributos)
                    {
                        columna.OpenComponent<RadzenRow>(51);
                        columna.AddComponentParameter(52, "style", estiloFila);
                        columna.AddAttribute(53, "ChildContent", (RenderFragment)(filaAtributo =>
                        {
                            filaAtributo.OpenComponent<RadzenColumn>(54);
                            filaAtributo.AddComponentParameter(55, "SizeMD", (int?)3);
                            filaAtributo.AddAttribute(56, "ChildContent", (RenderFragment)(etiqueta =>
                            {
                                etiqueta.OpenComponent<RadzenLabel>(57);
                                etiqueta.AddComponentParameter(58, "Text", atributo.Nombre);
                                etiqueta.AddComponentParameter(59, "Style", "width: 100%");
                                etiqueta.CloseComponent();
                            }));
                            filaAtributo.CloseComponent();

                            filaAtributo.OpenComponent<RadzenColumn>(61);
                            filaAtributo.AddComponentParameter(62, "SizeMD", (int?)9);
                            filaAtributo.AddAttribute(63, "ChildContent", (RenderFragment)(detalles =>
                            {
                                foreach (var detalle in detalleArticulosAtributos.Where(d => d.IdAtributo == atributo.IdAtributo))
                                {
                                    // The selected state comes from listaAtributosSeleccionados on
                                    // every render, so after a click the previous choice for the
                                    // same attribute shows as unselected.
                                    bool seleccionado = ValorAtributo(atributo.IdAtributo, detalle.IdDetalleAtributo);
                                    detalles.OpenComponent<RadzenToggleButton>(64);
                                    detalles.AddComponentParameter(65, "Text", detalle.NombreDetalle);
                                    // The lambda captures this pass's attribute and value, so each
                                    // button reports its own pair to AtributoClick.
                                    detalles.AddComponentParameter(66, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => AtributoClick(atributo.IdAtributo, detalle.IdDetalleAtributo)));
                                    // A selected button is drawn one size larger and without the
                                    // spacing margins of the others.
                                    detalles.AddComponentParameter(67, "Size", seleccionado ? ButtonSize.Small : ButtonSize.ExtraSmall);
                                    detalles.AddComponentParameter(68, "ButtonStyle", ButtonStyle.Light);
                                    detalles.AddComponentParameter(69, "Style", seleccionado ? "font-family: Verdana" : "font-family: Verdana; margin-right: 3px; margin-bottom: 3px");
                                    // Value is set from the selection list and not from the
                                    // toggle's own state, so what the button shows always follows
                                    // AtributoClick.
                                    detalles.AddComponentParameter(70, "Value", seleccionado);
                                    detalles.CloseComponent();
                                }
                            }));
                            filaAtributo.CloseComponent();
                        }));
                        columna.CloseComponent();
                    }

                    // Descripcion
                    columna.OpenComponent<RadzenRow>(71);
                    columna.AddComponentParameter(72, "style", estiloFila);
                    columna.AddAttribute(73, "ChildContent", (RenderFragment)(filaNombre =>
                    {
                        filaNombre.OpenComponent<RadzenTextArea>(74);
                        filaNombre.AddComponentParameter(75, "style", "display: block; width: 100%");
                        filaNombre.AddComponentParameter(76, "Value", nombreArticulo);
                        // ValueChanged writes the edit back into the field, and ValueExpression
                        // names the bound field, as @bind would generate.
                        filaNombre.AddComponentParameter(77, "ValueChanged", EventCallback.Factory.Create<string>(this, (string valor) => { nombreArticulo = valor; }));
                        filaNombre.AddComponentParameter(78, "ValueExpression", (Expression<Func<string>>)(() => nombreArticulo));
                        filaNombre.CloseComponent();
                    }));
                    columna.CloseComponent();

                    // Precio
                    columna.OpenComponent<RadzenRow>(80);
                    columna.AddComponentParameter(81, "style", estiloFila);
                    columna.AddAttribute(82, "ChildContent", (RenderFragment)(filaPrecio =>
                    {
                        filaPrecio.OpenComponent<RadzenColumn>(83);
                        filaPrecio.AddComponentParameter(84, "SizeMD", (int?)3);
                        filaPrecio.AddAttribute(85, "ChildContent", (RenderFragment)(etiqueta =>
                        {
                            etiqueta.OpenComponent<RadzenLabel>(86);
                            etiqueta.AddComponentParameter(87, "Text", L.T("seleccionarVariacion.precio"));
                            etiqueta.AddComponentParameter(88, "Style", "width: 100%");
                            etiqueta.CloseComponent();
                        }));
                        filaPrecio.CloseComponent();

                        filaPrecio.OpenComponent<RadzenColumn>(90);
                        filaPrecio.AddComponentParameter(91, "SizeMD", (int?)9);
                        filaPrecio.AddAttribute(92, "ChildContent", (RenderFragment)(valor =>
                        {
                            valor.OpenComponent<RadzenNumeric<decimal>>(93);
                            valor.AddComponentParameter(94, "style", "display: block; width: 100%");
                            // Shown in currency format; disabled when the price-change permission
                            // is false.
                            valor.AddComponentParameter(95, "Format", "c");
                            valor.AddComponentParameter(96, "Disabled", !PuedeModificarPrecios);
                            valor.AddComponentParameter(97, "Value", precioArticulo);
                            valor.AddComponentParameter(98, "ValueChanged", EventCallback.Factory.Create<decimal>(this, (decimal nuevo) => { precioArticulo = nuevo; }));
                            valor.AddComponentParameter(99, "ValueExpression", (Expression<Func<decimal>>)(() => precioArticulo));
                            valor.CloseComponent();
                        }));
                        filaPrecio.CloseComponent();
                    }));
                    columna.CloseComponent();

                    // Cantidad
                    columna.OpenComponent<RadzenRow>(101);
                    columna.AddComponentParameter(102, "style", "margin-bottom: 1rem; margin-left: 20px");
                    columna.AddAttribute(103, "ChildContent", (RenderFragment)(filaCantidad =>
                    {
                        filaCantidad.OpenComponent<RadzenColumn>(104);
                        filaCantidad.AddComponentParameter(105, "SizeMD", (int?)3);
                        filaCantidad.AddAttribute(106, "ChildContent", (RenderFragment)(etiqueta =>
                        {
                            etiqueta.OpenComponent<RadzenLabel>(107);
                            etiqueta.AddComponentParameter(108, "Text", L.T("seleccionarVariacion.cantidad"));
                            etiqueta.AddComponentParameter(109, "Style", "width: 100%");
                            etiqueta.CloseComponent();
                        }));
                        filaCantidad.CloseComponent();

                        filaCantidad.OpenComponent<RadzenColumn>(111);
                        filaCantidad.AddComponentParameter(112, "SizeMD", (int?)9);
                        filaCantidad.AddAttribute(113, "ChildContent", (RenderFragment)(valor =>
                        {
                            valor.OpenComponent<RadzenNumeric<decimal>>(114);
                            valor.AddComponentParameter(115, "style", "display: block; width: 100%");
                            valor.AddComponentParameter(116, "Value", cantidad);
                            valor.AddComponentParameter(117, "ValueChanged", EventCallback.Factory.Create<decimal>(this, (decimal nuevo) => { cantidad = nuevo; }));
                            valor.AddComponentParameter(118, "ValueExpression", (Expression<Func<decimal>>)(() => cantidad));
                            valor.CloseComponent();
                        }));
                        filaCantidad.CloseComponent();
                    }));
                    columna.CloseComponent();

                    // Descuento
                    columna.OpenComponent<RadzenRow>(120);
                    columna.AddComponentParameter(121, "style", "margin-bottom: 1rem; margin-left: 20px");
                    columna.AddAttribute(122, "ChildContent", (RenderFragment)(filaDescuento =>
                    {
                        filaDescuento.OpenComponent<RadzenColumn>(123);
                        filaDescuento.AddComponentParameter(124, "SizeMD", (int?)3);
                        filaDescuento.AddAttribute(125, "ChildContent", (RenderFragment)(etiqueta =>
                        {
                            etiqueta.OpenComponent<RadzenLabel>(126);
                            etiqueta.AddComponentParameter(127, "Text", "% Desc.");
                            etiqueta.AddComponentParameter(128, "Style", "width: 100%");
                            etiqueta.CloseComponent();
                        }));
                        filaDescuento.CloseComponent();

                        filaDescuento.OpenComponent<RadzenColumn>(130);
                        filaDescuento.AddComponentParameter(131, "SizeMD", (int?)9);
                        filaDescuento.AddAttribute(132, "ChildContent", (RenderFragment)(valor =>
                        {
                            valor.OpenComponent<RadzenNumeric<decimal>>(133);
                            valor.AddComponentParameter(134, "style", "display: block; width: 100%");
                            // Limits the input to 0–100; the literal '%' in the format only
                            // decorates the display.
                            valor.AddComponentParameter(135, "Min", (decimal?)0m);
                            valor.AddComponentParameter(136, "Max", (decimal?)100m);
                            valor.AddComponentParameter(137, "Format", "0.##'%'");
                            valor.AddComponentParameter(138, "Placeholder", "0 %");
                            valor.AddComponentParameter(139, "Disabled", !PuedeAplicarDescuentos);
                            valor.AddComponentParameter(140, "Value", descuento);
                            valor.AddComponentParameter(141, "ValueChanged", EventCallback.Factory.Create<decimal>(this, (decimal nuevo) => { descuento = nuevo; }));
                            valor.AddComponentParameter(142, "ValueExpression", (Expression<Func<decimal>>)(() => descuento));
                            valor.CloseComponent();
                        }));
                        filaDescuento.CloseComponent();
                    }));
                    columna.CloseComponent();
                }));
                fila.CloseComponent();
            }));
            principal.CloseComponent();

            // Botones
            principal.OpenComponent<RadzenStack>(144);
            principal.AddComponentParameter(145, "Orientation", Orientation.Horizontal);
            principal.AddComponentParameter(146, "AlignItems", AlignItems.Center);
            principal.AddComponentParameter(147, "JustifyContent", JustifyContent.End);
            principal.AddComponentParameter(148, "Gap", "0.5rem");
            principal.AddComponentParameter(149, "Style", "margin-top: 20px");
            principal.AddAttribute(150, "ChildContent", (RenderFragment)(botones =>
            {
                botones.OpenComponent<RadzenButton>(151);
                botones.AddComponentParameter(152, "ButtonStyle", ButtonStyle.Primary);
                botones.AddComponentParameter(153, "Icon", "save");
                botones.AddComponentParameter(154, "Text", L.T("seleccionarVariacion.guardar"));
                botones.AddComponentParameter(155, "Variant", Variant.Flat);
                // Save is available only after a variation was found, and shows as busy while
                // GuardarClick is running.
                botones.AddComponentParameter(156, "Disabled", guardarDisable);
                botones.AddComponentParameter(157, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, GuardarClick));
                botones.AddComponentParameter(158, "IsBusy", isSaving);
                botones.CloseComponent();

                botones.OpenComponent<RadzenButton>(160);
                botones.AddComponentParameter(161, "ButtonStyle", ButtonStyle.Light);
                botones.AddComponentParameter(162, "Text", L.T("seleccionarVariacion.cancelar"));
                botones.AddComponentParameter(163, "Variant", Variant.Flat);
                // Cancel needs no validation and closes the dialog straight away.
                botones.AddComponentParameter(164, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelButtonClick));
                botones.CloseComponent();
            }));
            principal.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The loads run one after another. The tax lookup needs idIva from the article response, and
    /// the operator defaults must be in place before any click runs the stock and price queries.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await L.InitializeAsync();
        // A missing, zero or negative quantity becomes 1; for example 0 or -2 both start at 1.
        cantidad = Cantidad > 0 ? Cantidad : 1m;

        // 1. Obtener Articulo
        var articuloResp = await DataService.GetAsync<ApiResponse<ArticuloCompletoDto>>($"api/ventas/facturacion/articulo-completo/{IdArticulo}");
        // If the article is not returned, the name stays empty, so GuardarClick will refuse to
        // save.
        if (articuloResp?.Data != null)
        {
            nombreArticulo = articuloResp.Data.Nombre ?? "";
            imagenActual = articuloResp.Data.Imagen ?? "sinimagen.png";
            imagenOriginal = imagenActual;
            idIva = articuloResp.Data.IdIva;
            imagenCompartida = articuloResp.Data.ImagenCompartida;

            // The percentage is fetched only when the article has a tax id; without it
            // porcentajeIva stays null and no tax is stripped.
            if (idIva != null)
            {
                var ivaResp = await DataService.GetAsync<ApiResponse<ImpuestoDto>>($"api/ventas/facturacion/impuesto/{idIva}");
                if (ivaResp?.Data != null)
                {
                    porcentajeIva = ivaResp.Data.Porcentaje;
                }
            }
        }

        // 2. Page Data
        var pageDataResp = await DataService.GetAsync<ApiResponse<PageDataDto>>("api/ventas/facturacion/page-data");
        // Only an operator object sets these; without one deposit, table, currency and list all
        // stay null.
        if (pageDataResp?.Data?.Operador != null)
        {
            idDeposito = pageDataResp.Data.Operador.IdDeposito;
            // The parameter wins: with IdMesa = 7 the line uses table 7 whatever the operator's
            // default is.
            idMesa = IdMesa ?? pageDataResp.Data.Operador.IdMesa;
            idMoneda = pageDataResp.Data.Operador.IdMoneda;
            idListaPrecios = pageDataResp.Data.Operador.IdListaPrecios;
        }

        // 3. Atributos y Detalles
        var atrResp = await DataService.GetAsync<List<ArticuloAtributoDto>>($"api/ventas/facturacion/articulo-atributos/{IdArticulo}");
        // The attribute list is read without an ApiResponse wrapper, unlike the article and
        // page-data calls.
        articulosAtributos = atrResp ?? new List<ArticuloAtributoDto>();

        var detAtrResp = await DataService.GetAsync<List<DetalleArticuloAtributoDto>>($"api/ventas/facturacion/articulo-detalle-atributos/{IdArticulo}");
        detalleArticulosAtributos = detAtrResp ?? new List<DetalleArticuloAtributoDto>();

        // 4. Fotos básicas
        var imagesResp = await DataService.GetAsync<List<ArticuloImagenDto>>($"api/ventas/facturacion/articulo-imagenes/{IdArticulo}");
        // These are the parent's images; a variation may replace them later unless images are
        // shared.
        listaImagenes = imagesResp ?? new List<ArticuloImagenDto>();
    }

    /// <summary>
    /// Empty paths are ignored, so clicking a thumbnail with no image keeps the current one.
    /// </summary>
    private void ImagenClick(string imagen)
    {
        if (!string.IsNullOrEmpty(imagen))
        {
            imagenActual = imagen;
        }
    }

    /// <summary>
    /// True when exactly this attribute/value pair is currently selected.
    /// </summary>
    private bool ValorAtributo(long? idAtributo, long? idDetalle)
    {
        return listaAtributosSeleccionados.Any(a => a.IdAtributo == idAtributo && a.IdDetalle == idDetalle);
    }

    /// <summary>
    /// Records one value per attribute. Once as many values are chosen as there are attributes, it
    /// asks the server for the matching variation and loads that variation's data.
    /// </summary>
    private async Task AtributoClick(long? idAtributo, long? idDetalle)
    {
        // Values without ids are ignored and nothing is re-rendered.
        if (idAtributo == null || idDetalle == null) return;

        // Replaces any earlier choice for the same attribute, so clicking "red" then "blue" for
        // colour leaves only "blue".
        listaAtributosSeleccionados.RemoveAll(a => a.IdAtributo == idAtributo);
        listaAtributosSeleccionados.Add(new AtributoSeleccionado { IdAtributo = idAtributo.Value, IdDetalle = idDetalle.Value });

        // With two attributes, colour and size, the first click leaves 1 of 2 and only re-renders.
        // The second click makes 2 of 2 and starts the search, and every later change searches
        // again because the count stays equal.
        if (articulosAtributos.Count == listaAtributosSeleccionados.Count)
        {
            var buscarDto = new BuscarVariacionDto
            {
                IdArticuloPadre = IdArticulo,
                Atributos = listaAtributosSeleccionados.Select(a => new AtributoSeleccionDto 
                { 
                    IdAtributo = a.IdAtributo, 
                    IdDetalleAtributo = a.IdDetalle 
                }).ToList()
            };

            var variacionResp = await DataService.PostAsync<ApiResponse<VariacionEncontradaDto>>("api/ventas/facturacion/buscar-variacion", buscarDto);
            
            // A missing response or a non-positive id counts as no matching variation, and saving
            // is disabled.
            if (variacionResp?.Data != null && variacionResp.Data.IdArticulo > 0)
            {
                idVariacionSeleccionada = variacionResp.Data.IdArticulo;
                // The variation's name replaces the description when it has one; otherwise the
                // current text stays.
                nombreArticulo = variacionResp.Data.Nombre ?? nombreArticulo;

                // Unless images are shared, the variation's own thumbnails replace the list and
                // its image becomes the large one, falling back to the parent's original image.
                if (imagenCompartida != true)
                {
                    var imagenesVarResp = await DataService.GetAsync<List<ArticuloImagenDto>>($"api/ventas/facturacion/articulo-imagenes/{idVariacionSeleccionada}");
                    listaImagenes = imagenesVarResp ?? new List<ArticuloImagenDto>();

                    imagenActual = variacionResp.Data.Imagen ?? imagenOriginal;
                }
                
                var stockResp = await DataService.GetAsync<ApiResponse<StockDto>>($"api/ventas/facturacion/stock?idDeposito={idDeposito}&idArticulo={idVariacionSeleccionada}");
                // A null or non-positive stock shows the out-of-stock badge; saving is still
                // allowed.
                if (stockResp?.Data != null && stockResp.Data.Existencia > 0)
                {
                    // Fills the localized template with the stock quantity for the green badge.
                    existenciaTexto = string.Format(L.T("seleccionarVariacion.existencia"), stockResp.Data.Existencia);
                    sinExistencia = false;
                }
                else
                {
                    sinExistencia = true;
                }

                // Get Precio
                if (idListaPrecios != null && idMoneda != null)
                {
                    var precioResp = await DataService.GetAsync<ApiResponse<PrecioCotizadoDto>>($"api/ventas/facturacion/precio-cotizado?idLista={idListaPrecios}&idArticulo={idVariacionSeleccionada}&idMoneda={idMoneda}");
                    if (precioResp?.Data != null)
                    {
                        precioArticulo = precioResp.Data.PrecioCotizado;
                    }
                }

                guardarDisable = false;
            }
            else
            {
                guardarDisable = true;
            }
        }
        // Re-renders with the new selection and any loaded variation data, including when the
        // search was not yet started.
        StateHasChanged();
    }

    /// <summary>
    /// Validates the line, works out net price and discount, posts it, and closes the dialog on
    /// success.
    /// </summary>
    private async Task GuardarClick()
    {
        // Rejects an empty description, a zero price or a non-positive quantity by showing the
        // alert instead of posting.
        if (string.IsNullOrEmpty(nombreArticulo) || precioArticulo == 0 || cantidad <= 0)
        {
            errorVisible = true;
            return;
        }

        try
        {
            isSaving = true;
            errorVisible = false; // reset error explicit display if fired again successfully

            // Net starts equal to the price and is reduced only when tax applies.
            decimal neto = precioArticulo;
            
            // Only when not monotributo and the tax percentage is positive; for example price 121
            // at 21% gives 121 / 1.21 = 100.
            if (!EsMonotributo && porcentajeIva != null && porcentajeIva > 0)
            {
                neto = precioArticulo / (1 + (porcentajeIva.Value / 100));
            }

            // Calcular descuento de oferta
            decimal descuentoFinal = descuento;
            // An offer is looked up only when the user left the discount at zero and a variation
            // was chosen; an entered discount always wins.
            if (descuentoFinal <= 0 && idVariacionSeleccionada.HasValue)
            {
                try
                {
                    // For variation 42, quantity 3 and list 5 this builds
                    // "api/articulos/42/oferta-aplicable?cantidad=3&idLista=5"; the list part is
                    // left out when there is none.
                    var ofertaUrl = $"api/articulos/{idVariacionSeleccionada}/oferta-aplicable?cantidad={cantidad}";
                    if (idListaPrecios.HasValue) ofertaUrl += $"&idLista={idListaPrecios}";
                    
                    var ofertaResp = await DataService.GetAsync<ApiResponse<OfertaAplicableDto>>(ofertaUrl);
                    // Only a successful response with a positive discount replaces the zero value.
                    if (ofertaResp?.Success == true && ofertaResp.Data != null && ofertaResp.Data.Descuento > 0)
                    {
                        descuentoFinal = ofertaResp.Data.Descuento;
                    }
                }
                catch { }
            }

            // The line uses the variation id when one was found, the zero-tax id for monotributo,
            // and a null discount when none applies.
            var renglonDto = new RenglonCreateDto
            {
                IdArticulo = idVariacionSeleccionada ?? IdArticulo,
                Descripcion = nombreArticulo,
                Cantidad = cantidad,
                Precio = precioArticulo,
                Neto = neto,
                IdDeposito = idDeposito,
                IdIva = EsMonotributo ? IdIva0 : idIva,
                IdMesa = idMesa,
                Descuento = descuentoFinal > 0 ? descuentoFinal : null
            };

            var respRenglon = await DataService.PostAsync<ApiResponse<object>>("api/ventas/facturacion/renglones", renglonDto);

            // On success the dialog closes and returns the server's data; on failure it stays open
            // and shows the server's error or a localized fallback.
            if (respRenglon?.Success == true)
            {
                DialogService.Close(respRenglon.Data);
            }
            else
            {
                NotificationService.Notify(new NotificationMessage { 
                    Severity = NotificationSeverity.Error, 
                    Summary = L.T("common.error"), 
                    Detail = respRenglon?.Error ?? L.T("seleccionarVariacion.errorAgregarItem") 
                });
            }
        }
        finally
        {
            // Runs even if posting throws, so the button never stays busy; such an exception still
            // propagates.
            isSaving = false;
        }
    }

    /// <summary>
    /// Closing with null tells the caller that nothing was added, unlike a successful save, which
    /// returns the server's data.
    /// </summary>
    private void CancelButtonClick()
    {
        DialogService.Close(null);
    }

    // DTOs
    public class ArticuloCompletoDto 
    { 
        /// <summary>
        /// Data of the article-completo response; ImagenCompartida true keeps the parent's images
        /// when a variation is chosen.
        /// </summary>
        public long Id { get; set; }
        public string? Nombre { get; set; } 
        public string? Imagen { get; set; }
        public long? IdIva { get; set; }
        public bool? ImagenCompartida { get; set; }
    }
    /// <summary>
    /// Porcentaje is a whole percentage, such as 21 for 21%, since GuardarClick divides it by 100.
    /// </summary>
    public class ImpuestoDto 
    { 
        public long Id { get; set; }
        public decimal? Porcentaje { get; set; }
    }
    /// <summary>
    /// Page-data response; only its operator defaults are read.
    /// </summary>
    public class PageDataDto { public OperadorDto? Operador { get; set; } }
    public class OperadorDto 
    { 
        public long? IdDeposito { get; set; }
        public long? IdListaPrecios { get; set; }
        public long? IdMoneda { get; set; }
        public long? IdMesa { get; set; }
    }
    
    /// <summary>
    /// One entry per attribute of the article; the number of entries sets how many choices are
    /// needed before the variation search.
    /// </summary>
    public class ArticuloAtributoDto 
    { 
        public long? IdAtributo { get; set; }
        public string? Nombre { get; set; } 
    }
    /// <summary>
    /// An attribute value, tied to its attribute through IdAtributo; it shows as one toggle button.
    /// </summary>
    public class DetalleArticuloAtributoDto 
    {
        public long? IdAtributo { get; set; }
        public long? IdDetalleAtributo { get; set; }
        public string? NombreDetalle { get; set; } 
    }

    public class ArticuloImagenDto
    {
        public long Id { get; set; }
        public string? Imagen { get; set; }
    }

    /// <summary>
    /// Body posted to buscar-variacion: the parent article and the chosen value for each attribute.
    /// </summary>
    public class BuscarVariacionDto 
    { 
        public long IdArticuloPadre { get; set; }
        public List<AtributoSeleccionDto> Atributos { get; set; } = new();
    }
    public class AtributoSeleccionDto 
    { 
        public long IdAtributo { get; set; }
        public long IdDetalleAtributo { get; set; }
    }

    /// <summary>
    /// IdArticulo greater than zero means a variation was found; Nombre and Imagen may be null and
    /// then fall back to the current values.
    /// </summary>
    public class VariacionEncontradaDto 
    {
        public long IdArticulo { get; set; }
        public string? Nombre { get; set; }
        public string? Imagen { get; set; }
    }

    /// <summary>
    /// Existencia may be null, which is treated like zero stock.
    /// </summary>
    public class StockDto { public decimal? Existencia { get; set; } }
    
    /// <summary>
    /// Descuento is used in place of a zero user discount when it is positive.
    /// </summary>
    public class OfertaAplicableDto 
    {
        public decimal Descuento { get; set; }
        public decimal CantidadMinima { get; set; }
    }
    
    /// <summary>
    /// Quoted price for the chosen list and currency; it replaces the editable price.
    /// </summary>
    public class PrecioCotizadoDto { public decimal PrecioCotizado { get; set; } }
    
    /// <summary>
    /// Body posted to create the sale line; Descuento is null when no discount applies.
    /// </summary>
    public class RenglonCreateDto
    {
        public long? IdArticulo { get; set; }
        public string? Descripcion { get; set; }
        public decimal? Cantidad { get; set; }
        public decimal? Precio { get; set; }
        public decimal? Neto { get; set; }
        public long? IdDeposito { get; set; }
        public long? IdIva { get; set; }
        public long? IdMesa { get; set; }
        public decimal? Descuento { get; set; }
    }

    /// <summary>
    /// An internal pair with non-null ids, since AtributoClick drops clicks whose ids are null.
    /// </summary>
    private class AtributoSeleccionado 
    { 
        public long IdAtributo { get; set; }
        public long IdDetalle { get; set; }
    }
}
