/*
 * Blazor page, built as a hand-written render tree instead of Razor markup, that lets the user add
 * one line for the article whose id comes from the route. On initialization it loads the
 * localization strings, then the article, then that article's price for the globally selected
 * price list and currency. Until an article is loaded, only a loading text is shown. The
 * description, price and quantity the user edits live in private fields rather than in the loaded
 * article. Submitting checks those fields, posts a line request that also carries the global
 * warehouse and operator, and closes the surrounding Radzen dialog with the created line. Cancel
 * closes the dialog with null.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Radzen;
using Radzen.Blazor;
using Dalbeto.UI.Services;
using Dalbeto.Shared.Models.DTOs;

namespace Dalbeto.UI.Pages
{
    /// <summary>
    /// The long constraint means only numeric ids match this route, so a path such as
    /// /agregar-renglon/abc never reaches this page.
    /// </summary>
    [Route("/agregar-renglon/{Id:long}")]
    public class AgregarRenglon : ComponentBase
    {
        /// <summary>
        /// Route id of the article; it is used in both GET URLs and sent as IdArticulo in the
        /// request.
        /// </summary>
        [Parameter] public long Id { get; set; }

        [Inject] private ILocalizationService L { get; set; } = default!;
        [Inject] private IConfiguration Configuration { get; set; } = default!;
        /// <summary>
        /// Supplies the price list and currency for the price query, and the warehouse and operator
        /// copied into the new line.
        /// </summary>
        [Inject] private IGlobalStateService GlobalState { get; set; } = default!;
        [Inject] private NotificationService NotificationService { get; set; } = default!;
        [Inject] private DialogService DialogService { get; set; } = default!;
        [Inject] private NavigationManager NavigationManager { get; set; } = default!;
        [Inject] private IDataService DataService { get; set; } = default!;

        /// <summary>
        /// Controls the danger alert; it is set to true by failed validation, a failed save or an
        /// exception while saving.
        /// </summary>
        private bool errorVisible;
        /// <summary>
        /// Bound to IsBusy on the save button, and true only while the post is in flight.
        /// </summary>
        private bool isProcessing;
        /// <summary>
        /// Null while loading or after a failed load; the render shows the loading text instead of
        /// the form in that case.
        /// </summary>
        private ArticuloDto? articulo;
        /// <summary>
        /// The three edited values; the inputs bind to these fields, and FormSubmit reads them
        /// rather than the article passed to the form.
        /// </summary>
        private decimal precioArticulo;
        private string nombreArticulo = "";
        private decimal cantidad = 1;
        
        /// <summary>
        /// Falls back to the fixed host when the CloudflareR2:PublicUrl setting is absent;
        /// GetImageUrl prefixes relative image paths with it.
        /// </summary>
        private string CdnUrl => Configuration?["CloudflareR2:PublicUrl"] ?? "https://cdn.sample-shop.example";

        /// <summary>
        /// Sequence numbers are constant literals so Blazor's diff can match frames between
        /// renders; each nested RenderFragment builder starts its own numbering at 0.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, L.T("agregarRenglon.titulo"))));
            builder.CloseComponent();

            builder.OpenComponent<RadzenColumn>(2);
            builder.AddComponentParameter(3, "SizeMD", 12);
            builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<RadzenAlert>(0);
                column.AddComponentParameter(1, "Shade", Shade.Lighter);
                column.AddComponentParameter(2, "Variant", Variant.Flat);
                column.AddComponentParameter(3, "Size", AlertSize.Small);
                column.AddComponentParameter(4, "AlertStyle", AlertStyle.Danger);
                // The alert is always in the tree and only its visibility follows errorVisible.
                column.AddComponentParameter(5, "Visible", errorVisible);
                column.AddComponentParameter(6, "ChildContent", (RenderFragment)(alert => alert.AddContent(0, L.T("agregarRenglon.errorValidacion"))));
                column.CloseComponent();

                if (articulo != null)
                {
                    column.OpenComponent<RadzenTemplateForm<ArticuloDto>>(7);
                    column.AddComponentParameter(8, "Data", articulo);
                    // The factory overload taking a parameterless method drops the submitted
                    // ArticuloDto, so FormSubmit works only from the private fields.
                    column.AddComponentParameter(9, "Submit", EventCallback.Factory.Create<ArticuloDto>(this, FormSubmit));
                    // The EditContext argument is ignored; the fragment just returns
                    // BuildFormulario as the form body.
                    column.AddComponentParameter(10, "ChildContent", (RenderFragment<EditContext>)(context => BuildFormulario));
                    column.CloseComponent();
                }
                else
                {
                    column.OpenComponent<RadzenText>(11);
                    column.AddComponentParameter(12, "Text", L.T("agregarRenglon.cargando"));
                    column.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Lays out a 4-column image beside 8 columns of fields, followed by a right-aligned row
        /// holding the save and cancel buttons.
        /// </summary>
        private void BuildFormulario(RenderTreeBuilder form)
        {
            form.OpenComponent<RadzenRow>(0);
            form.AddComponentParameter(1, "style", "margin-bottom: 1rem");
            form.AddComponentParameter(2, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenColumn>(0);
                row.AddComponentParameter(1, "SizeMD", 4);
                row.AddComponentParameter(2, "Style", "text-align: center");
                row.AddComponentParameter(3, "ChildContent", (RenderFragment)(imageColumn =>
                {
                    imageColumn.OpenComponent<RadzenImage>(0);
                    imageColumn.AddComponentParameter(1, "Style", "width: 191px; height: 160px");
                    // articulo is non-null here because this fragment renders only inside the
                    // articulo != null branch; a null Imagen reaches GetImageUrl and gets the
                    // placeholder.
                    imageColumn.AddComponentParameter(2, "Path", GetImageUrl(articulo!.Imagen!));
                    imageColumn.CloseComponent();
                }));
                row.CloseComponent();

                row.OpenComponent<RadzenColumn>(4);
                row.AddComponentParameter(5, "SizeMD", 8);
                row.AddComponentParameter(6, "ChildContent", (RenderFragment)BuildCampos);
                row.CloseComponent();
            }));
            form.CloseComponent();

            form.OpenComponent<RadzenStack>(3);
            form.AddComponentParameter(4, "Orientation", Orientation.Horizontal);
            form.AddComponentParameter(5, "AlignItems", AlignItems.Center);
            form.AddComponentParameter(6, "JustifyContent", JustifyContent.End);
            form.AddComponentParameter(7, "Gap", "0.5rem");
            form.AddComponentParameter(8, "Style", "margin-top: 20px");
            form.AddComponentParameter(9, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<RadzenButton>(0);
                stack.AddComponentParameter(1, "ButtonStyle", ButtonStyle.Primary);
                // A submit button, so clicking it submits the enclosing template form and leads to
                // FormSubmit.
                stack.AddComponentParameter(2, "ButtonType", ButtonType.Submit);
                stack.AddComponentParameter(3, "Icon", "save");
                stack.AddComponentParameter(4, "Text", L.T("agregarRenglon.guardar"));
                stack.AddComponentParameter(5, "Variant", Variant.Flat);
                stack.AddComponentParameter(6, "IsBusy", isProcessing);
                stack.CloseComponent();

                stack.OpenComponent<RadzenButton>(7);
                stack.AddComponentParameter(8, "ButtonStyle", ButtonStyle.Light);
                stack.AddComponentParameter(9, "Text", L.T("agregarRenglon.cancelar"));
                stack.AddComponentParameter(10, "Variant", Variant.Flat);
                // A plain click handler rather than a submit, so cancelling skips the form submit
                // and FormSubmit's checks.
                stack.AddComponentParameter(11, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelButtonClick));
                stack.CloseComponent();
            }));
            form.CloseComponent();
        }

        private void BuildCampos(RenderTreeBuilder fields)
        {
            fields.OpenComponent<RadzenRow>(0);
            fields.AddComponentParameter(1, "style", "margin-bottom: 1rem; margin-top: 20px; margin-left: 20px");
            fields.AddComponentParameter(2, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenTextArea>(0);
                row.AddComponentParameter(1, "style", "display: block; width: 100%");
                row.AddComponentParameter(2, "Name", "nombre");
                row.AddComponentParameter(3, "Value", nombreArticulo);
                row.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string>(this, value => nombreArticulo = value));
                row.AddComponentParameter(5, "ValueExpression", (Expression<Func<string>>)(() => nombreArticulo));
                row.CloseComponent();
            }));
            fields.CloseComponent();

            fields.OpenComponent<RadzenRow>(3);
            fields.AddComponentParameter(4, "style", "margin-bottom: 1rem; margin-top: 20px; margin-left: 20px");
            fields.AddComponentParameter(5, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenColumn>(0);
                row.AddComponentParameter(1, "SizeMD", 3);
                row.AddComponentParameter(2, "ChildContent", (RenderFragment)(labelColumn =>
                {
                    labelColumn.OpenComponent<RadzenLabel>(0);
                    labelColumn.AddComponentParameter(1, "Text", L.T("agregarRenglon.precio"));
                    // Component matches the Name of the price numeric, linking the label to that
                    // input.
                    labelColumn.AddComponentParameter(2, "Component", "precio");
                    labelColumn.AddComponentParameter(3, "style", "width: 100%");
                    labelColumn.CloseComponent();
                }));
                row.CloseComponent();

                row.OpenComponent<RadzenColumn>(3);
                row.AddComponentParameter(4, "SizeMD", 9);
                row.AddComponentParameter(5, "ChildContent", (RenderFragment)(inputColumn =>
                {
                    inputColumn.OpenComponent<RadzenNumeric<decimal>>(0);
                    inputColumn.AddComponentParameter(1, "style", "display: block; width: 100%");
                    inputColumn.AddComponentParameter(2, "Name", "precio");
                    // N2 shows the price with two decimals.
                    inputColumn.AddComponentParameter(3, "Format", "N2");
                    inputColumn.AddComponentParameter(4, "Value", precioArticulo);
                    inputColumn.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => precioArticulo = value));
                    inputColumn.AddComponentParameter(6, "ValueExpression", (Expression<Func<decimal>>)(() => precioArticulo));
                    inputColumn.CloseComponent();
                }));
                row.CloseComponent();
            }));
            fields.CloseComponent();

            fields.OpenComponent<RadzenRow>(6);
            fields.AddComponentParameter(7, "style", "margin-bottom: 1rem; margin-left: 20px");
            fields.AddComponentParameter(8, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenColumn>(0);
                row.AddComponentParameter(1, "SizeMD", 3);
                row.AddComponentParameter(2, "ChildContent", (RenderFragment)(labelColumn =>
                {
                    labelColumn.OpenComponent<RadzenLabel>(0);
                    labelColumn.AddComponentParameter(1, "Text", L.T("agregarRenglon.cantidad"));
                    labelColumn.AddComponentParameter(2, "Component", "cantidad");
                    labelColumn.AddComponentParameter(3, "style", "width: 100%");
                    labelColumn.CloseComponent();
                }));
                row.CloseComponent();

                row.OpenComponent<RadzenColumn>(3);
                row.AddComponentParameter(4, "SizeMD", 9);
                row.AddComponentParameter(5, "ChildContent", (RenderFragment)(inputColumn =>
                {
                    inputColumn.OpenComponent<RadzenNumeric<decimal>>(0);
                    inputColumn.AddComponentParameter(1, "style", "display: block; width: 100%");
                    inputColumn.AddComponentParameter(2, "Name", "cantidad");
                    // Starts at 1 because LoadData sets it whenever an article is loaded.
                    inputColumn.AddComponentParameter(3, "Value", cantidad);
                    inputColumn.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => cantidad = value));
                    inputColumn.AddComponentParameter(5, "ValueExpression", (Expression<Func<decimal>>)(() => cantidad));
                    inputColumn.CloseComponent();
                }));
                row.CloseComponent();
            }));
            fields.CloseComponent();
        }

        /// <summary>
        /// Localization is awaited before LoadData so the keys used in notifications resolve.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await L.InitializeAsync();
            await LoadData();
        }

        
        /// <summary>
        /// Maps a stored image path to a displayable URL. Null, empty or the placeholder name give
        /// the local placeholder, absolute http(s) URLs pass through, and anything else is put
        /// under the CDN host. For example, "productos//a.png" becomes "productos/a.png", then
        /// "/productos/a.png", and is returned as CdnUrl + "/productos/a.png".
        /// </summary>
        private string GetImageUrl(string imagePath)
        {
            if (string.IsNullOrEmpty(imagePath) || imagePath == "sinimagen.png")
            {
                return "images/sinimagen.png";
            }
            
            // Matches both http and https absolute URLs.
            if (imagePath.StartsWith("http"))
            {
                return imagePath;
            }
            
            // Collapses doubled slashes and ensures exactly one leading slash, so joining with
            // CdnUrl adds no extra separator.
            var cleanPath = imagePath.Replace("//", "/");
            if (!cleanPath.StartsWith("/"))
                cleanPath = "/" + cleanPath;
            
            return $"{CdnUrl}{cleanPath}";
        }
        
        /// <summary>
        /// Loads the article and then, only if it exists, its price. A failed or empty price
        /// response leaves precioArticulo at 0, which FormSubmit later rejects.
        /// </summary>
        private async Task LoadData()
        {
            try
            {
                // A null response or null Data leaves articulo null, so the page keeps showing the
                // loading text.
                var articuloResult = await DataService.GetAsync<ApiResponse<ArticuloDto>>($"api/articulos/{Id}");
                articulo = articuloResult?.Data;
                
                if (articulo != null)
                {
                    nombreArticulo = articulo.Nombre ?? "";
                    cantidad = 1;
                    
                    // Cargar precio según lista y moneda globales
                    var result = await DataService.GetAsync<ApiResponse<PrecioArticuloDto>>(
                        $"api/articulos/{Id}/precio?idLista={GlobalState.ListaPreciosId}&idMoneda={GlobalState.MonedaId}");
                    // The price is overwritten only on a successful response with data; otherwise
                    // the previous value, initially 0, is kept.
                    if (result?.Success == true && result.Data != null)
                        precioArticulo = result.Data.PrecioConvertido;
                }
            }
            catch (Exception ex)
            {
                // Any exception from either call lands here. If only the price call failed,
                // articulo is already set and the form still renders.
                NotificationService.Notify(new NotificationMessage 
                { 
                    Severity = NotificationSeverity.Error, 
                    Summary = L.T("common.error"), 
                    Detail = L.T("agregarRenglon.errorCargarArticulo")
                });
            }
        }

        /// <summary>
        /// Rejects an empty description, a price of exactly 0 or a quantity of 0 or less; negative
        /// prices pass. For example, price 0 with quantity 2 shows the alert and sends nothing.
        /// </summary>
        private async Task FormSubmit()
        {
            if (string.IsNullOrEmpty(nombreArticulo) || precioArticulo == 0 || cantidad <= 0)
            {
                errorVisible = true;
                return;
            }

            try
            {
                isProcessing = true;
                // Re-renders before the await so the save button shows as busy while the post
                // runs.
                StateHasChanged();
                
                var request = new CrearRenglonRequest
                {
                    IdArticulo = Id,
                    Descripcion = nombreArticulo,
                    Precio = precioArticulo,
                    Cantidad = cantidad,
                    IdDeposito = GlobalState.DepositoId,
                    IdOperador = GlobalState.OperadorId
                };
                
                // The article id and global ids go out as decimals; the long Id converts
                // implicitly.
                var result = await DataService.PostAsync<ApiResponse<RenglonDto>>("api/renglones", request);
                
                if (result?.Success == true)
                {
                    // Closes the open Radzen dialog and hands the created line to whoever opened
                    // it.
                    DialogService.Close(result.Data);
                }
                else
                {
                    errorVisible = true;
                    // Prefers the error text returned by the API and uses the localized generic
                    // message only when there is none.
                    NotificationService.Notify(new NotificationMessage 
                    { 
                        Severity = NotificationSeverity.Error, 
                        Summary = L.T("common.error"), 
                        Detail = result?.Error ?? L.T("agregarRenglon.errorGuardarRenglon")
                    });
                }
            }
            catch (Exception ex)
            {
                // An exception only shows the alert, without a notification.
                errorVisible = true;
            }
            finally
            {
                // Runs after success too, clearing the busy state whatever the outcome.
                isProcessing = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Closing with null tells the opener that no line was created.
        /// </summary>
        private void CancelButtonClick() => DialogService.Close(null);

        /// <summary>
        /// Deserialization target for the article response; the page reads only Nombre and Imagen.
        /// </summary>
        public class ArticuloDto
        {
            public decimal Id { get; set; }
            public string? Nombre { get; set; }
            public string? Imagen { get; set; }
            public decimal? IdIva { get; set; }
        }

        /// <summary>
        /// Price returned for the chosen list and currency; only PrecioConvertido is copied into
        /// the form.
        /// </summary>
        public class PrecioArticuloDto
        {
            public decimal PrecioOriginal { get; set; }
            public decimal PrecioConvertido { get; set; }
        }

        /// <summary>
        /// Body posted to api/renglones, built in FormSubmit from the edited fields and the global
        /// state.
        /// </summary>
        public class CrearRenglonRequest
        {
            public decimal IdArticulo { get; set; }
            public string? Descripcion { get; set; }
            public decimal Precio { get; set; }
            public decimal Cantidad { get; set; }
            public decimal? IdDeposito { get; set; }
            public decimal? IdOperador { get; set; }
        }
        
        /// <summary>
        /// Line returned by the post and passed back through DialogService.Close.
        /// </summary>
        public class RenglonDto
        {
            public decimal Id { get; set; }
            public decimal? IdArticulo { get; set; }
            public string? Descripcion { get; set; }
            public decimal? Precio { get; set; }
            public decimal? Cantidad { get; set; }
        }
    }
}
