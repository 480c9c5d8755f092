/*
 * Shows one article inside a Radzen dialog so the user can enter a quantity and add it as a
 * stock-adjustment line. The component builds its Radzen markup by hand in BuildRenderTree. On
 * initialization it loads translations, then fetches the article, its images and, when a deposit
 * is given, its stock, and stores them in private fields. Rendering reads those fields: a spinner
 * shows while loading, and the article panel and buttons show once the article exists. Saving
 * posts the line either to an existing movement or to a temporary endpoint, then closes the dialog
 * with a RenglonResultDto; cancelling closes it with null.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using System.Linq.Expressions;
using System.Net.Http.Json;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages
{
    public class AgregarRenglonAjuste : ComponentBase
    {
        /// <summary>
        /// Shared by both stock badges, the red one and the green one, so they differ only in
        /// colour and text.
        /// </summary>
        private const string EstiloBadge = "width: 100%; height: 46px; padding-top: 15px; border-radius: 10px; font-family: Arial; font-size: 16px; margin-top: 30px";

        /// <summary>
        /// OnInitializedAsync awaits L.InitializeAsync before LoadData, so the translated texts
        /// used while loading come after initialization.
        /// </summary>
        [Inject] private ILocalizationService L { get; set; } = null!;
        [Inject] private NotificationService NotificationService { get; set; } = null!;
        [Inject] private DialogService DialogService { get; set; } = null!;
        [Inject] private IDataService DataService { get; set; } = null!;

        [Parameter] public decimal IdArticulo { get; set; }
        [Parameter] public decimal IdDeposito { get; set; }
        /// <summary>
        /// Chooses the save endpoint in FormSubmit; only values greater than 1 count as an existing
        /// movement.
        /// </summary>
        [Parameter] public decimal? IdMovimiento { get; set; }

        /// <summary>
        /// Stays null if the article request returns no Data or throws; the article panel and both
        /// buttons are then not rendered.
        /// </summary>
        private ArticuloDto? articulo;
        private List<ArticuloImagenDto> listaImagenes = new();
        /// <summary>
        /// Starts at 1 and is bound two-way to the numeric input; FormSubmit rejects values of zero
        /// or less.
        /// </summary>
        private decimal cantidad = 1;
        /// <summary>
        /// Defaults to true, so the red "no stock" badge shows unless the stock request succeeds
        /// with a value above zero.
        /// </summary>
        private bool sinExistencia = true;
        /// <summary>
        /// Only assigned when stock is positive; otherwise it stays empty and is not displayed.
        /// </summary>
        private string existenciaText = "";
        private bool errorVisible;
        /// <summary>
        /// Starts true so the first render, before the awaited requests finish, shows the spinner
        /// instead of an empty dialog.
        /// </summary>
        private bool isLoading = true;
        private bool isSaving;

        /// <summary>
        /// Sequence numbers are literal constants unique to each source position, as Blazor's
        /// diffing requires; reusing or computing them would let the renderer mismatch frames
        /// between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenStack>(0);
            builder.AddAttribute(1, "Gap", "1rem");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<RadzenAlert>(3);
                content.AddAttribute(4, "Shade", Shade.Darker);
                content.AddAttribute(5, "Variant", Variant.Flat);
                content.AddAttribute(6, "Size", AlertSize.Small);
                content.AddAttribute(7, "AlertStyle", AlertStyle.Danger);
                // The alert is always emitted and only toggled through Visible, so the validation
                // message appears without restructuring the tree.
                content.AddAttribute(8, "Visible", errorVisible);
                content.AddAttribute(9, "ChildContent", (RenderFragment)(alert =>
                    alert.AddContent(10, L.T("agregarRenglon.errorCantidad"))));
                content.CloseComponent();

                // Three outcomes: article loaded shows panel and buttons; still loading shows a
                // spinner; loading finished without an article leaves only the hidden alert, so
                // neither save nor cancel is offered.
                if (articulo != null)
                {
                    RenderArticulo(content, articulo);
                    RenderBotones(content);
                }
                else if (isLoading)
                {
                    content.OpenComponent<RadzenProgressBarCircular>(95);
                    content.AddAttribute(96, "ShowValue", false);
                    content.AddAttribute(97, "Mode", ProgressBarMode.Indeterminate);
                    content.AddAttribute(98, "Size", ProgressBarCircularSize.Medium);
                    content.AddAttribute(99, "Style", "margin: 20px auto");
                    content.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Lays out two columns, image and stock at MD width 4 and name and quantity at width 8,
        /// out of Radzen's 12-column grid.
        /// </summary>
        private void RenderArticulo(RenderTreeBuilder builder, ArticuloDto art)
        {
            builder.OpenComponent<RadzenRow>(11);
            builder.AddAttribute(12, "style", "margin-bottom: 1rem");
            builder.AddAttribute(13, "ChildContent", (RenderFragment)(row =>
            {
                // Imagen, miniaturas y existencia
                row.OpenComponent<RadzenColumn>(14);
                row.AddAttribute(15, "SizeMD", 4);
                row.AddAttribute(16, "Style", "text-align: center");
                row.AddAttribute(17, "ChildContent", (RenderFragment)(col =>
                {
                    // The main image appears only when Imagen is non-empty; ImagenClick can later
                    // replace this value with a thumbnail path.
                    if (!string.IsNullOrEmpty(art.Imagen))
                    {
                        col.OpenComponent<RadzenImage>(18);
                        col.AddAttribute(19, "Style", "width: 191px; height: 160px; object-fit: contain");
                        col.AddAttribute(20, "Path", art.Imagen);
                        col.CloseComponent();
                    }

                    col.OpenComponent<RadzenRow>(21);
                    col.AddAttribute(22, "Style", "width: 100%");
                    col.AddAttribute(23, "ChildContent", (RenderFragment)(imgRow =>
                    {
                        imgRow.OpenComponent<RadzenStack>(24);
                        imgRow.AddAttribute(25, "Style", "width: 100%; margin-top: 20px");
                        imgRow.AddAttribute(26, "Orientation", Orientation.Horizontal);
                        imgRow.AddAttribute(27, "Wrap", FlexWrap.Wrap);
                        imgRow.AddAttribute(28, "ChildContent", (RenderFragment)(stack =>
                        {
                            // One clickable thumbnail per loaded image; each click handler
                            // captures its own loop item, so it passes that item's path to
                            // ImagenClick.
                            foreach (var img in listaImagenes)
                            {
                                stack.OpenComponent<RadzenImage>(29);
                                stack.AddAttribute(30, "Style", "width: 60px; height: 60px; object-fit: contain; cursor: pointer");
                                stack.AddAttribute(31, "Path", img.Imagen);
                                stack.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ImagenClick(img.Imagen!)));
                                stack.CloseComponent();
                            }
                        }));
                        imgRow.CloseComponent();
                    }));
                    col.CloseComponent();

                    // The badge reflects sinExistencia as set by LoadData; for example, a stock of
                    // 0 or a skipped stock request shows the translated "no stock" text.
                    if (sinExistencia)
                    {
                        col.OpenComponent<RadzenBadge>(33);
                        col.AddAttribute(34, "Text", L.T("agregarRenglon.sinExistencias"));
                        col.AddAttribute(35, "Style", EstiloBadge);
                        col.AddAttribute(36, "BadgeStyle", BadgeStyle.Danger);
                        col.CloseComponent();
                    }
                    else
                    {
                        col.OpenComponent<RadzenBadge>(37);
                        col.AddAttribute(38, "Text", existenciaText);
                        col.AddAttribute(39, "Style", EstiloBadge);
                        col.AddAttribute(40, "BadgeStyle", BadgeStyle.Success);
                        col.CloseComponent();
                    }
                }));
                row.CloseComponent();

                // Nombre y cantidad
                row.OpenComponent<RadzenColumn>(42);
                row.AddAttribute(43, "SizeMD", 8);
                row.AddAttribute(44, "ChildContent", (RenderFragment)(col =>
                {
                    col.OpenComponent<RadzenRow>(45);
                    col.AddAttribute(46, "style", "margin-bottom: 1rem; margin-top: 20px; margin-left: 20px");
                    col.AddAttribute(47, "ChildContent", (RenderFragment)(nameRow =>
                    {
                        nameRow.OpenComponent<RadzenTextArea>(48);
                        nameRow.AddAttribute(49, "style", "display: block; width: 100%");
                        // Read-only, so the name is shown but cannot be edited here; it is sent
                        // later as Descripcion.
                        nameRow.AddAttribute(50, "Value", art.Nombre);
                        nameRow.AddAttribute(51, "ReadOnly", true);
                        nameRow.CloseComponent();
                    }));
                    col.CloseComponent();

                    col.OpenComponent<RadzenRow>(53);
                    col.AddAttribute(54, "style", "margin-bottom: 1rem; margin-left: 20px");
                    col.AddAttribute(55, "ChildContent", (RenderFragment)(qtyRow =>
                    {
                        qtyRow.OpenComponent<RadzenColumn>(56);
                        qtyRow.AddAttribute(57, "SizeMD", 3);
                        qtyRow.AddAttribute(58, "ChildContent", (RenderFragment)(labelCol =>
                        {
                            labelCol.OpenComponent<RadzenLabel>(59);
                            labelCol.AddAttribute(60, "Text", L.T("agregarRenglon.cantidad"));
                            labelCol.AddAttribute(61, "Component", "cantidad");
                            labelCol.AddAttribute(62, "style", "width: 100%");
                            labelCol.CloseComponent();
                        }));
                        qtyRow.CloseComponent();

                        qtyRow.OpenComponent<RadzenColumn>(64);
                        qtyRow.AddAttribute(65, "SizeMD", 9);
                        qtyRow.AddAttribute(66, "ChildContent", (RenderFragment)(inputCol =>
                        {
                            inputCol.OpenComponent<RadzenNumeric<decimal>>(67);
                            inputCol.AddAttribute(68, "style", "display: block; width: 100%");
                            inputCol.AddAttribute(69, "Name", "cantidad");
                            // Value, ValueChanged and ValueExpression together do by hand what
                            // @bind-Value would generate; ValueChanged writes the typed number
                            // back into cantidad.
                            inputCol.AddAttribute(70, "Value", cantidad);
                            inputCol.AddAttribute(71, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => cantidad = value));
                            inputCol.AddAttribute(72, "ValueExpression", (Expression<Func<decimal>>)(() => cantidad));
                            inputCol.CloseComponent();
                        }));
                        qtyRow.CloseComponent();
                    }));
                    col.CloseComponent();
                }));
                row.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders the save and cancel buttons, right-aligned in one horizontal row.
        /// </summary>
        private void RenderBotones(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenStack>(73);
            builder.AddAttribute(74, "Orientation", Orientation.Horizontal);
            builder.AddAttribute(75, "AlignItems", AlignItems.Center);
            builder.AddAttribute(76, "JustifyContent", JustifyContent.End);
            builder.AddAttribute(77, "Gap", "0.5rem");
            builder.AddAttribute(78, "Style", "margin-top: 20px");
            builder.AddAttribute(79, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<RadzenButton>(80);
                stack.AddAttribute(81, "ButtonStyle", ButtonStyle.Primary);
                stack.AddAttribute(82, "ButtonType", ButtonType.Button);
                stack.AddAttribute(83, "Icon", "save");
                stack.AddAttribute(84, "Text", L.T("agregarRenglon.guardar"));
                stack.AddAttribute(85, "Variant", Variant.Flat);
                // FormSubmit runs asynchronously; while isSaving is true the button shows BusyText
                // and acts as busy.
                stack.AddAttribute(86, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, FormSubmit));
                stack.AddAttribute(87, "IsBusy", isSaving);
                stack.AddAttribute(88, "BusyText", L.T("agregarRenglon.guardando"));
                stack.CloseComponent();

                stack.OpenComponent<RadzenButton>(90);
                stack.AddAttribute(91, "ButtonStyle", ButtonStyle.Light);
                stack.AddAttribute(92, "Text", L.T("agregarRenglon.cancelar"));
                stack.AddAttribute(93, "Variant", Variant.Flat);
                // Cancel closes the dialog without any request.
                stack.AddAttribute(94, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelButtonClick));
                stack.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Translations are initialized first because LoadData formats stock text and error
        /// messages through L.T.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await L.InitializeAsync();
            await LoadData();
        }

        /// <summary>
        /// The three requests run in sequence inside one try block, so an exception stops the
        /// remaining ones but keeps earlier results; for example, a failed image request leaves
        /// articulo set but skips the stock call, keeping the red badge.
        /// </summary>
        private async Task LoadData()
        {
            try
            {
                isLoading = true;

                // Load article
                var artResponse = await DataService.GetAsync<ApiResponse<ArticuloDto>>($"api/articulos/{IdArticulo}");
                // A null response or null Data leaves articulo null without raising an error
                // notification.
                if (artResponse?.Data != null)
                {
                    articulo = artResponse.Data;
                }

                // Load article images
                var imgResponse = await DataService.GetAsync<List<ArticuloImagenDto>>($"api/articulos/{IdArticulo}/imagenes");
                // A null image response becomes an empty list, so the thumbnail loop simply
                // renders nothing.
                listaImagenes = imgResponse ?? new List<ArticuloImagenDto>();

                // Load stock
                if (IdDeposito > 0)
                {
                    var stockResponse = await DataService.GetAsync<ApiResponse<decimal>>($"api/ajustesstock/stock/{IdArticulo}/{IdDeposito}");
                    // When Success is not true, sinExistencia keeps its previous value, true by
                    // default.
                    if (stockResponse?.Success == true)
                    {
                        var stockValue = stockResponse.Data;
                        if (stockValue > 0)
                        {
                            sinExistencia = false;
                            // The localized template receives the stock as argument {0}; for a
                            // stock of 12.5 the template is filled with that number.
                            existenciaText = string.Format(L.T("agregarRenglon.existencia"), stockValue);
                        }
                        else
                        {
                            // Zero or negative stock is treated as no stock.
                            sinExistencia = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception from the three requests is reported as one generic notification
                // and not rethrown.
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("common.error"),
                    Detail = L.T("agregarRenglon.errorCargarDatos"),
                });
            }
            finally
            {
                // Runs on success and failure alike, so the spinner never stays up after loading
                // ends.
                isLoading = false;
            }
        }

        /// <summary>
        /// Swaps the main image shown by changing only the in-memory article DTO; empty paths or a
        /// missing article are ignored.
        /// </summary>
        private void ImagenClick(string imagen)
        {
            if (articulo != null && !string.IsNullOrEmpty(imagen))
            {
                articulo.Imagen = imagen;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Validates, builds the DTO, posts it and either closes the dialog or notifies; an invalid
        /// quantity returns before isSaving is set, so the button never turns busy.
        /// </summary>
        private async Task FormSubmit()
        {
            if (cantidad <= 0)
            {
                errorVisible = true;
                return;
            }

            try
            {
                isSaving = true;
                errorVisible = false;
                // Rendering here, before the first await, makes the busy state and the cleared
                // alert visible while the request is in progress.
                StateHasChanged();

                // Descripcion takes the article name, or null if the article never loaded.
                var dto = new RenglonAjusteCreateDto
                {
                    IdArticulo = IdArticulo,
                    Cantidad = cantidad,
                    IdDeposito = IdDeposito,
                    Descripcion = articulo?.Nombre,
                };

                ApiResponse<decimal>? result;

                // Null, 0 and 1 all go to the temporary endpoint; for example, IdMovimiento = 5
                // posts to api/ajustesstock/5/renglones.
                if (IdMovimiento.HasValue && IdMovimiento > 1)
                {
                    // Actualizar movimiendo existente
                    result = await DataService.PostAsync<ApiResponse<decimal>>(
                        $"api/ajustesstock/{IdMovimiento}/renglones", dto);
                }
                else
                {
                    // Crear en tablas de tempora
                    result = await DataService.PostAsync<ApiResponse<decimal>>(
                        $"api/ajustesstock/renglones-temp", dto);
                }

                // Only an explicit Success of true closes the dialog; the opener receives the
                // RenglonResultDto as the dialog result.
                if (result?.Success == true)
                {
                    // Cerrar modal
                    DialogService.Close(new RenglonResultDto
                    {
                        IdArticulo = IdArticulo,
                        Cantidad = cantidad,
                        Nombre = articulo?.Nombre,
                    });
                }
                else
                {
                    // The server's Error text is preferred; a null result or a null Error falls
                    // back to the generic translated message.
                    NotificationService.Notify(new NotificationMessage
                    {
                        Severity = NotificationSeverity.Error,
                        Summary = L.T("common.error"),
                        Detail = result?.Error ?? L.T("agregarRenglon.errorGuardarRenglon"),
                    });
                }
            }
            catch (Exception)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("common.error"),
                    Detail = L.T("agregarRenglon.errorGuardarRenglon"),
                });
            }
            finally
            {
                // Resets the busy state on every path, including after a successful Close, and
                // re-renders so the button is usable again.
                isSaving = false;
                StateHasChanged();
            }
        }

        private void CancelButtonClick()
        {
            // Closing with null lets the opener tell a cancellation apart from a saved line.
            DialogService.Close(null);
        }

        /// <summary>
        /// ImagenClick mutates Imagen on the instance loaded by LoadData.
        /// </summary>
        public class ArticuloDto
        {
            public decimal Id { get; set; }
            public string? Codigo { get; set; }
            public string? Nombre { get; set; }
            public string? Imagen { get; set; }
            public bool? Variable { get; set; }
        }

        public class ArticuloImagenDto
        {
            public decimal Id { get; set; }
            public string? Imagen { get; set; }
        }

        /// <summary>
        /// Request body for both save endpoints.
        /// </summary>
        public class RenglonAjusteCreateDto
        {
            public decimal? IdArticulo { get; set; }
            public decimal? Cantidad { get; set; }
            public decimal? IdDeposito { get; set; }
            public string? Descripcion { get; set; }
        }

        /// <summary>
        /// Result handed back to the dialog opener after a successful save.
        /// </summary>
        public class RenglonResultDto
        {
            public decimal IdArticulo { get; set; }
            public decimal Cantidad { get; set; }
            public string? Nombre { get; set; }
        }
    }
}
