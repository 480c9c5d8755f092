/*
 * Shows a dialog for adding one invoice line for a single article and posts that line to the sales
 * billing API. On start it loads the article's name, image and tax, then the operator's defaults,
 * and then the quoted price for the chosen price list and currency. The user can edit the
 * description, price, quantity and discount percentage; these values live in private fields that
 * the inputs bind to two-way. Saving checks the fields, works out the net amount and posts a
 * RenglonCreateDto. The dialog then closes with the server's data on success, or with null on
 * cancel.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Radzen;
using Radzen.Blazor;
using Blazored.LocalStorage;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages
{
    /// <summary>
    /// Builds its UI in code instead of markup, so every render reads the current field values
    /// directly. Callers are expected to open it through DialogService, because both buttons end by
    /// calling DialogService.Close.
    /// </summary>
    public class AgregarRenglonFacturacion : ComponentBase
    {
        /// <summary>
        /// InitializeAsync is awaited first in OnInitializedAsync, before any text is requested
        /// through T.
        /// </summary>
        [Inject] private ILocalizationService L { get; set; } = null!;
        [Inject] private IConfiguration Configuration { get; set; } = null!;
        [Inject] private ILocalStorageService LocalStorage { get; set; } = null!;
        [Inject] private NotificationService NotificationService { get; set; } = null!;
        [Inject] private DialogService DialogService { get; set; } = null!;
        [Inject] private IDataService DataService { get; set; } = null!;

        /// <summary>
        /// Used in the article request, the quoted-price query and the posted line, so it has to be
        /// set before initialization.
        /// </summary>
        [Parameter]
        public long IdArticulo { get; set; }

        /// <summary>
        /// Copied into the cantidad field only once, during initialization; if the parameter
        /// changes later, the field the input edits does not change.
        /// </summary>
        [Parameter]
        public decimal Cantidad { get; set; } = 1;

        /// <summary>
        /// Takes precedence over the operator's table, but it is applied only when the page-data
        /// response includes an operator.
        /// </summary>
        [Parameter]
        public long? IdMesa { get; set; }

        /// <summary>
        /// Overrides the operator's price list; a price is requested only when this or the
        /// operator's value is present.
        /// </summary>
        [Parameter]
        public long? IdListaPrecios { get; set; }

        /// <summary>
        /// Overrides the operator's currency; without a currency from either source the price stays
        /// 0 and saving is blocked.
        /// </summary>
        [Parameter]
        public long? IdMoneda { get; set; }

        /// <summary>
        /// When true, the tax is removed from the price to get the net amount. When false, the
        /// extra "Precio c/IVA" row is shown instead.
        /// </summary>
        [Parameter]
        public bool IvaIncluido { get; set; } = true;

        /// <summary>
        /// When false, the price input is rendered disabled; the loaded price is still saved.
        /// </summary>
        [Parameter]
        public bool PuedeModificarPrecios { get; set; } = true;

        /// <summary>
        /// When false, the discount input is disabled, so the discount stays at whatever the field
        /// already holds, which starts as null.
        /// </summary>
        [Parameter]
        public bool PuedeAplicarDescuentos { get; set; } = true;

        /// <summary>
        /// When true, the net amount equals the price and the posted tax id is IdIva0 instead of
        /// the article's tax.
        /// </summary>
        [Parameter]
        public bool EsMonotributo { get; set; }

        /// <summary>
        /// Sent as the line's tax id only when EsMonotributo is true.
        /// </summary>
        [Parameter]
        public long? IdIva0 { get; set; }

        // CDN URL para imágenes
        private string CdnUrl => Configuration["CloudflareR2:PublicUrl"] ?? "";

        /// <summary>
        /// Leaves empty values, the placeholder name and absolute "http…" URLs as they are; every
        /// other path is prefixed with CdnUrl. For example, "img//a.png" becomes "img/a.png", then
        /// "/img/a.png", and the result is CdnUrl + "/img/a.png". If the configuration key is
        /// missing, the path stays relative.
        /// </summary>
        private string GetImageUrl(string imagePath)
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
        /// Editable state of the line. The inputs in RenderDatos write to these fields, and
        /// GuardarClick and GetPrecioConIva read them.
        /// </summary>
        private string descripcion = "";
        private decimal precio;
        private decimal cantidad = 1;
        private decimal? descuento;
        private long? idIva;
        /// <summary>
        /// Null when the article has no tax or the tax lookup fails. The net and tax-included
        /// calculations then treat it as 0.
        /// </summary>
        private decimal? porcentajeIva;
        private long? idDeposito;
        private long? idMesa;
        private string imagenArticulo = "sinimagen.png";
        /// <summary>
        /// Passed to the save button's IsBusy while the POST is running.
        /// </summary>
        private bool isSaving;
        /// <summary>
        /// Set when validation fails and cleared when a save begins; it controls whether the alert
        /// at the top is visible.
        /// </summary>
        private bool errorVisible;

        /// <summary>
        /// The calls run in sequence. The price request needs the operator data, so it waits for
        /// the page-data call. If the article lookup returns no data, the description stays empty
        /// and GuardarClick will refuse to save.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await L.InitializeAsync();

            // Inicializar cantidad con el parámetro
            cantidad = Cantidad;

            // Cargar datos del artículo
            var articuloResponse = await DataService.GetAsync<ApiResponse<ArticuloDto>>($"api/ventas/facturacion/articulo/{IdArticulo}");

            if (articuloResponse?.Data != null)
            {
                // The name is optional in the DTO, so a missing name becomes "", and that empty
                // value fails validation.
                var articulo = articuloResponse.Data;
                descripcion = articulo.Nombre ?? "";
                imagenArticulo = articulo.Imagen ?? "sinimagen.png";
                idIva = articulo.IdIva;

                // Cargar porcentaje de IVA
                if (idIva.HasValue)
                {
                    // Requested only when the article has a tax id; a missing Porcentaje keeps
                    // porcentajeIva null.
                    var ivaResponse = await DataService.GetAsync<ApiResponse<ImpuestoDto>>($"api/ventas/facturacion/impuesto/{idIva}");
                    if (ivaResponse?.Data != null)
                    {
                        porcentajeIva = ivaResponse.Data.Porcentaje;
                    }
                }
            }

            // Cargar valores del operador
            var pageDataResponse = await DataService.GetAsync<ApiResponse<PageDataDto>>("api/ventas/facturacion/page-data");

            // If there is no operator, idDeposito and idMesa stay null, and no price is loaded,
            // even when the IdMesa, IdListaPrecios and IdMoneda parameters are set.
            if (pageDataResponse?.Data?.Operador != null)
            {
                var operador = pageDataResponse.Data.Operador;
                idDeposito = operador.IdDeposito;
                // Usar el IdMesa de los parámetros o del operador
                idMesa = IdMesa ?? operador.IdMesa;

                // Parameter first, operator second. For example, IdListaPrecios = null with
                // operator list 3 gives idLista = 3.
                var idLista = IdListaPrecios ?? operador.IdListaPrecios;
                var idMonedaOperador = IdMoneda ?? operador.IdMoneda;

                if (idLista.HasValue && idMonedaOperador.HasValue)
                {
                    // Cargar precio cotizado
                    var precioResponse = await DataService.GetAsync<ApiResponse<PrecioConCotizacionDto>>($"api/ventas/facturacion/precio-cotizado?idLista={idLista}&idArticulo={IdArticulo}&idMoneda={idMonedaOperador}");

                    if (precioResponse?.Data != null)
                    {
                        // Left at 0 when the quote has no data. A price of 0 fails validation
                        // until the user types one.
                        precio = precioResponse.Data.PrecioCotizado;
                    }
                }
            }
        }

        /// <summary>
        /// A discount counts only when it is greater than 0 and at most 100; otherwise the full
        /// price is used. Example: price 100, discount 10, IVA 21 gives 100 × 0.9 = 90, then 90 ×
        /// 1.21 = 108.9.
        /// </summary>
        private decimal GetPrecioConIva()
        {
            var precioFinal = precio;
            if (descuento.HasValue && descuento.Value > 0 && descuento.Value <= 100)
            {
                precioFinal = precio * (1 - descuento.Value / 100);
            }
            return precioFinal * (1 + (porcentajeIva ?? 0) / 100);
        }

        /// <summary>
        /// Validates, posts the line and closes the dialog on success. Failures from the server are
        /// shown as a notification and leave the dialog open so the user can retry.
        /// </summary>
        private async Task GuardarClick()
        {
            // Validación
            if (string.IsNullOrEmpty(descripcion) || precio == 0 || cantidad <= 0)
            {
                // Exactly zero price, a quantity of zero or less, or an empty description blocks
                // the save. Only the alert is shown and nothing is posted.
                errorVisible = true;
                return;
            }

            // There is no catch here. An exception from PostAsync propagates to the caller, but
            // the finally block still clears isSaving.
            try
            {
                isSaving = true;
                errorVisible = false;

                // Calcular el Neto excluyendo IVA si el precio incluye IVA
                var neto = precio;
                // Removes the tax only when the price includes it, the taxpayer is not monotributo
                // and the rate is positive. Example: price 121 with IVA 21 gives 121 / 1.21 = 100.
                // The discount is not applied to the net amount; it is sent as its own field.
                if (!EsMonotributo && IvaIncluido && porcentajeIva.HasValue && porcentajeIva.Value > 0)
                {
                    neto = precio / (1 + porcentajeIva.Value / 100);
                }

                // Crear renglón de factura
                var renglon = new RenglonCreateDto
                {
                    IdArticulo = IdArticulo,
                    Descripcion = descripcion,
                    Cantidad = cantidad,
                    Precio = precio,
                    Neto = neto,
                    IdDeposito = idDeposito,
                    IdIva = EsMonotributo ? IdIva0 : idIva,
                    IdMesa = idMesa,
                    Descuento = descuento.HasValue && descuento.Value > 0 ? descuento : null
                };

                // POST para guardar el renglón
                var response = await DataService.PostAsync<ApiResponse<object>>("api/ventas/facturacion/renglones", renglon);

                // Success must be exactly true; a null response counts as failure.
                if (response?.Success == true)
                {
                    // The caller receives response.Data as the dialog result, which lets it tell a
                    // save apart from a cancel.
                    DialogService.Close(response.Data);
                }
                else
                {
                    // Shows the server's error text when there is one; otherwise it falls back to
                    // a generic localized message.
                    NotificationService.Notify(new NotificationMessage
                    {
                        Severity = NotificationSeverity.Error,
                        Summary = L.T("common.error"),
                        Detail = response?.Error ?? L.T("agregarRenglon.errorAgregarItem")
                    });
                }
            }
            finally
            {
                isSaving = false;
            }
        }

        private void CancelButtonClick()
        {
            // A null result tells the caller that nothing was added.
            DialogService.Close(null);
        }

        /// <summary>
        /// Layout from top to bottom: validation alert, a row with the image beside the data
        /// inputs, then the right-aligned buttons. The sequence numbers are fixed literals that
        /// Blazor uses to match frames between renders. Each one has to stay constant for its call
        /// site, so inserting frames means choosing unused numbers rather than renumbering.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenColumn>(0);
            builder.AddComponentParameter(1, "SizeMD", (int?)12);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(contenido =>
            {
                contenido.OpenComponent<RadzenAlert>(3);
                contenido.AddComponentParameter(4, "Shade", Shade.Lighter);
                contenido.AddComponentParameter(5, "Variant", Variant.Flat);
                contenido.AddComponentParameter(6, "Size", AlertSize.Small);
                contenido.AddComponentParameter(7, "AlertStyle", AlertStyle.Danger);
                // Read again on each render, so setting errorVisible in GuardarClick shows or
                // hides the alert on the next render.
                contenido.AddComponentParameter(8, "Visible", errorVisible);
                contenido.AddAttribute(9, "ChildContent", (RenderFragment)(alerta =>
                    alerta.AddContent(10, L.T("agregarRenglon.errorValidacion"))));
                contenido.CloseComponent();

                contenido.OpenComponent<RadzenRow>(12);
                contenido.AddComponentParameter(13, "style", "margin-bottom: 1rem");
                contenido.AddAttribute(14, "ChildContent", (RenderFragment)(fila =>
                {
                    fila.OpenComponent<RadzenColumn>(15);
                    fila.AddComponentParameter(16, "SizeMD", (int?)4);
                    fila.AddComponentParameter(17, "Style", "text-align: center");
                    // The method group becomes a RenderFragment, so RenderImagen is called with
                    // this column's child builder.
                    fila.AddAttribute(18, "ChildContent", (RenderFragment)RenderImagen);
                    fila.CloseComponent();

                    fila.OpenComponent<RadzenColumn>(28);
                    fila.AddComponentParameter(29, "SizeMD", (int?)8);
                    fila.AddAttribute(30, "ChildContent", (RenderFragment)RenderDatos);
                    fila.CloseComponent();
                }));
                contenido.CloseComponent();

                contenido.OpenComponent<RadzenStack>(122);
                contenido.AddComponentParameter(123, "Orientation", Orientation.Horizontal);
                contenido.AddComponentParameter(124, "AlignItems", AlignItems.Center);
                contenido.AddComponentParameter(125, "JustifyContent", JustifyContent.End);
                contenido.AddComponentParameter(126, "Gap", "0.5rem");
                contenido.AddComponentParameter(127, "Style", "margin-top: 20px");
                contenido.AddAttribute(128, "ChildContent", (RenderFragment)RenderBotones);
                contenido.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Shows the article picture when a real image name exists. Otherwise it draws a fixed-size
        /// box with a generic icon, so the layout stays the same size either way.
        /// </summary>
        private void RenderImagen(RenderTreeBuilder builder)
        {
            if (!string.IsNullOrEmpty(imagenArticulo) && imagenArticulo != "sinimagen.png")
            {
                builder.OpenComponent<RadzenImage>(19);
                builder.AddComponentParameter(20, "Style", "width: 191px; height: 160px; object-fit: cover; border-radius: 4px;");
                builder.AddComponentParameter(21, "Path", GetImageUrl(imagenArticulo));
                builder.CloseComponent();
                return;
            }

            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "style", "width: 191px; height: 160px; background: var(--rz-base-200, linear-gradient(135deg, #f5f5f5 0%, #e0e0e0 100%)); border-radius: 4px; display: flex; align-items: center; justify-content: center; margin: 0 auto;");
            builder.OpenComponent<RadzenIcon>(24);
            builder.AddComponentParameter(25, "Icon", "inventory_2");
            builder.AddComponentParameter(26, "Style", "font-size: 48px; color: var(--rz-text-disabled-color, #9e9e9e);");
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Each input uses the Value, ValueChanged and ValueExpression trio for two-way binding.
        /// The callbacks are created with this as receiver, so each change re-renders this
        /// component, and that refreshes the tax-included row that depends on price and discount.
        /// </summary>
        private void RenderDatos(RenderTreeBuilder builder)
        {
            // Descripción
            builder.OpenComponent<RadzenRow>(31);
            builder.AddComponentParameter(32, "style", "margin-bottom: 1rem; margin-top: 20px; margin-left: 20px");
            builder.AddAttribute(33, "ChildContent", (RenderFragment)(fila =>
            {
                fila.OpenComponent<RadzenTextArea>(34);
                fila.AddComponentParameter(35, "style", "display: block; width: 100%");
                fila.AddComponentParameter(36, "Value", descripcion);
                fila.AddComponentParameter(37, "ValueChanged", EventCallback.Factory.Create<string>(this, (string valor) => descripcion = valor));
                fila.AddComponentParameter(38, "ValueExpression", (Expression<Func<string>>)(() => descripcion));
                fila.CloseComponent();
            }));
            builder.CloseComponent();

            // Precio
            builder.OpenComponent<RadzenRow>(40);
            builder.AddComponentParameter(41, "style", "margin-bottom: 1rem; margin-top: 20px; margin-left: 20px");
            builder.AddAttribute(42, "ChildContent", (RenderFragment)(fila =>
            {
                fila.OpenComponent<RadzenColumn>(43);
                fila.AddComponentParameter(44, "SizeMD", (int?)3);
                fila.AddAttribute(45, "ChildContent", (RenderFragment)(columna =>
                {
                    columna.OpenComponent<RadzenLabel>(46);
                    columna.AddComponentParameter(47, "Text", L.T("agregarRenglon.precio"));
                    columna.AddComponentParameter(48, "Style", "width: 100%");
                    columna.CloseComponent();
                }));
                fila.CloseComponent();

                fila.OpenComponent<RadzenColumn>(50);
                fila.AddComponentParameter(51, "SizeMD", (int?)9);
                fila.AddAttribute(52, "ChildContent", (RenderFragment)(columna =>
                {
                    // The "c" format shows the value in the current culture's currency format.
                    columna.OpenComponent<RadzenNumeric<decimal>>(53);
                    columna.AddComponentParameter(54, "style", "display: block; width: 100%");
                    columna.AddComponentParameter(55, "Format", "c");
                    columna.AddComponentParameter(56, "Disabled", !PuedeModificarPrecios);
                    columna.AddComponentParameter(57, "Value", precio);
                    columna.AddComponentParameter(58, "ValueChanged", EventCallback.Factory.Create<decimal>(this, (decimal valor) => precio = valor));
                    columna.AddComponentParameter(59, "ValueExpression", (Expression<Func<decimal>>)(() => precio));
                    columna.CloseComponent();
                }));
                fila.CloseComponent();
            }));
            builder.CloseComponent();

            // Cantidad
            builder.OpenComponent<RadzenRow>(61);
            builder.AddComponentParameter(62, "style", "margin-bottom: 1rem; margin-left: 20px");
            builder.AddAttribute(63, "ChildContent", (RenderFragment)(fila =>
            {
                fila.OpenComponent<RadzenColumn>(64);
                fila.AddComponentParameter(65, "SizeMD", (int?)3);
                fila.AddAttribute(66, "ChildContent", (RenderFragment)(columna =>
                {
                    columna.OpenComponent<RadzenLabel>(67);
                    columna.AddComponentParameter(68, "Text", L.T("agregarRenglon.cantidad"));
                    columna.AddComponentParameter(69, "Style", "width: 100%");
                    columna.CloseComponent();
                }));
                fila.CloseComponent();

                fila.OpenComponent<RadzenColumn>(71);
                fila.AddComponentParameter(72, "SizeMD", (int?)9);
                fila.AddAttribute(73, "ChildContent", (RenderFragment)(columna =>
                {
                    columna.OpenComponent<RadzenNumeric<decimal>>(74);
                    columna.AddComponentParameter(75, "style", "display: block; width: 100%");
                    columna.AddComponentParameter(76, "Value", cantidad);
                    columna.AddComponentParameter(77, "ValueChanged", EventCallback.Factory.Create<decimal>(this, (decimal valor) => cantidad = valor));
                    columna.AddComponentParameter(78, "ValueExpression", (Expression<Func<decimal>>)(() => cantidad));
                    columna.CloseComponent();
                }));
                fila.CloseComponent();
            }));
            builder.CloseComponent();

            // Descuento
            builder.OpenComponent<RadzenRow>(80);
            builder.AddComponentParameter(81, "style", "margin-bottom: 1rem; margin-left: 20px");
            builder.AddAttribute(82, "ChildContent", (RenderFragment)(fila =>
            {
                fila.OpenComponent<RadzenColumn>(83);
                fila.AddComponentParameter(84, "SizeMD", (int?)3);
                fila.AddAttribute(85, "ChildContent", (RenderFragment)(columna =>
                {
                    columna.OpenComponent<RadzenLabel>(86);
                    columna.AddComponentParameter(87, "Text", "% Desc.");
                    columna.AddComponentParameter(88, "Style", "width: 100%");
                    columna.CloseComponent();
                }));
                fila.CloseComponent();

                fila.OpenComponent<RadzenColumn>(90);
                fila.AddComponentParameter(91, "SizeMD", (int?)9);
                fila.AddAttribute(92, "ChildContent", (RenderFragment)(columna =>
                {
                    // Nullable, so an empty box leaves descuento null. Min and Max keep typed
                    // values within 0–100, which matches the range that GetPrecioConIva accepts.
                    columna.OpenComponent<RadzenNumeric<decimal?>>(93);
                    columna.AddComponentParameter(94, "style", "display: block; width: 100%");
                    columna.AddComponentParameter(95, "Min", (decimal?)0m);
                    columna.AddComponentParameter(96, "Max", (decimal?)100m);
                    columna.AddComponentParameter(97, "Format", "0.##'%'");
                    columna.AddComponentParameter(98, "Placeholder", "0 %");
                    columna.AddComponentParameter(99, "Disabled", !PuedeAplicarDescuentos);
                    columna.AddComponentParameter(100, "Value", descuento);
                    columna.AddComponentParameter(101, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, (decimal? valor) => descuento = valor));
                    columna.AddComponentParameter(102, "ValueExpression", (Expression<Func<decimal?>>)(() => descuento));
                    columna.CloseComponent();
                }));
                fila.CloseComponent();
            }));
            builder.CloseComponent();

            // Precio con IVA (solo si el precio no incluye IVA)
            if (!IvaIncluido && porcentajeIva > 0 && precio > 0)
            {
                builder.OpenComponent<RadzenRow>(103);
                builder.AddComponentParameter(104, "style", "margin-bottom: 1rem; margin-left: 20px");
                builder.AddAttribute(105, "ChildContent", (RenderFragment)(fila =>
                {
                    fila.OpenComponent<RadzenColumn>(106);
                    fila.AddComponentParameter(107, "SizeMD", (int?)3);
                    fila.AddAttribute(108, "ChildContent", (RenderFragment)(columna =>
                    {
                        columna.OpenComponent<RadzenLabel>(109);
                        columna.AddComponentParameter(110, "Text", "Precio c/IVA");
                        columna.AddComponentParameter(111, "Style", "width: 100%; font-size: 12px; color: var(--rz-text-disabled-color, #999);");
                        columna.CloseComponent();
                    }));
                    fila.CloseComponent();

                    fila.OpenComponent<RadzenColumn>(113);
                    fila.AddComponentParameter(114, "SizeMD", (int?)9);
                    fila.AddAttribute(115, "ChildContent", (RenderFragment)(columna =>
                    {
                        columna.OpenComponent<RadzenText>(116);
                        columna.AddComponentParameter(117, "Style", "padding-top: 6px; color: var(--rz-text-disabled-color, #999); font-size: 13px;");
                        columna.AddAttribute(118, "ChildContent", (RenderFragment)(texto =>
                        {
                            texto.AddContent(119, "$ ");
                            // Recomputed on every render, so the shown value follows edits to
                            // price and discount. It is formatted with two decimals after a
                            // literal "$ ".
                            texto.AddContent(120, GetPrecioConIva().ToString("N2"));
                        }));
                        columna.CloseComponent();
                    }));
                    fila.CloseComponent();
                }));
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Save runs GuardarClick and shows a busy state while isSaving is true; cancel closes the
        /// dialog with no result.
        /// </summary>
        private void RenderBotones(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenButton>(129);
            builder.AddComponentParameter(130, "ButtonStyle", ButtonStyle.Primary);
            builder.AddComponentParameter(131, "Icon", "save");
            builder.AddComponentParameter(132, "Text", L.T("agregarRenglon.guardar"));
            builder.AddComponentParameter(133, "Variant", Variant.Flat);
            builder.AddComponentParameter(134, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, GuardarClick));
            // Because this is read on each render, the busy state appears after the render that
            // follows isSaving = true.
            builder.AddComponentParameter(135, "IsBusy", isSaving);
            builder.CloseComponent();

            builder.OpenComponent<RadzenButton>(137);
            builder.AddComponentParameter(138, "ButtonStyle", ButtonStyle.Light);
            builder.AddComponentParameter(139, "Text", L.T("agregarRenglon.cancelar"));
            builder.AddComponentParameter(140, "Variant", Variant.Flat);
            builder.AddComponentParameter(141, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelButtonClick));
            builder.CloseComponent();
        }

        // DTOs
        public class ArticuloDto
        {
            /// <summary>
            /// Of these properties, this component reads only Nombre, Imagen and IdIva.
            /// </summary>
            public long Id { get; set; }
            public string? Codigo { get; set; }
            public string? Nombre { get; set; }
            public string? Imagen { get; set; }
            public long? IdIva { get; set; }
            public bool? Variable { get; set; }
        }

        /// <summary>
        /// Only Porcentaje is read. It is a percentage such as 21, divided by 100 where it is used.
        /// </summary>
        public class ImpuestoDto
        {
            public long Id { get; set; }
            public string? Nombre { get; set; }
            public decimal? Porcentaje { get; set; }
        }

        /// <summary>
        /// Wraps the operator defaults returned by page-data; a null Operator skips every default
        /// and the price lookup.
        /// </summary>
        public class PageDataDto
        {
            public OperadorDto? Operador { get; set; }
        }

        /// <summary>
        /// Each value is a fallback for the matching component parameter. IdDeposito has no
        /// parameter and always comes from here.
        /// </summary>
        public class OperadorDto
        {
            public long? IdDeposito { get; set; }
            public long? IdListaPrecios { get; set; }
            public long? IdMoneda { get; set; }
            public long? IdMesa { get; set; }
        }

        /// <summary>
        /// Holds the article's price for the chosen list, already in the requested currency, and is
        /// assigned directly to precio.
        /// </summary>
        public class PrecioConCotizacionDto
        {
            public decimal PrecioCotizado { get; set; }
        }

        /// <summary>
        /// Body of the POST. Precio is the price as entered, Neto may have the tax removed, IdIva
        /// is IdIva0 for monotributo, and Descuento is sent as null when it is zero or missing.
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
    }
}
