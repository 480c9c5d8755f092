/*
 * Renders the page at /utilidades-stock by hand with RenderTreeBuilder: a title, a header and a
 * card holding four rows of three tool cards. Eleven cards navigate to other pages, and one starts
 * a server-side bulk recalculation of relative prices. RenderHerramienta builds each navigating
 * card, and RenderRecalcular builds the action card; both share RenderCabecera for the icon, title
 * and description. OnInitializedAsync awaits L.InitializeAsync, and Blazor renders again once that
 * task completes. The recalculando flag is the only mutable state: the click handler sets it,
 * re-renders so the button disables and a spinner appears, and clears it in finally.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Radzen;
using Radzen.Blazor;
using Microsoft.AspNetCore.Components.Web;
using System.Net.Http.Json;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;
namespace Dalbeto.UI.Pages
{
 [Route("/utilidades-stock")]
 public class UtilidadesStock : ComponentBase
 {
 [Inject] private NotificationService NotificationService { get; set; } = null!;
 [Inject] private DialogService DialogService { get; set; } = null!;
 [Inject] private IDataService DataService { get; set; } = null!;
 [Inject] private ILocalizationService L { get; set; } = null!;
 [Inject] private NavigationManager NavigationManager { get; set; } = null!;
 /// <summary>
 /// True only while the bulk recalculation request is in flight. RenderRecalcular reads it on every
 /// render to disable the button and show the spinner.
 /// </summary>
 private bool recalculando;
 protected override void BuildRenderTree(RenderTreeBuilder builder)
 {
 builder.OpenComponent<PageTitle>(0);
 // Each RenderFragment lambda gets its own builder, so its sequence numbers start again at 0,
 // separate from the outer numbering.
 builder.AddAttribute(1, "ChildContent", (RenderFragment)(titulo => titulo.AddContent(0, L.T("menu.utilidades"))));
 builder.CloseComponent();
 // Sequence numbers are fixed literals tied to source position, so the renderer can match frames
 // between renders. They only need to increase within one builder.
 builder.OpenComponent<RadzenStack>(2);
 builder.AddAttribute(3, "ChildContent", (RenderFragment)(pagina =>
 {
 pagina.OpenComponent<RadzenRow>(0);
 pagina.AddAttribute(1, "AlignItems", AlignItems.Center);
 pagina.AddAttribute(2, "ChildContent", (RenderFragment)(fila =>
 {
 fila.OpenComponent<RadzenColumn>(0);
 fila.AddAttribute(1, "Size", 12);
 fila.AddAttribute(2, "SizeMD", 6);
 fila.AddAttribute(3, "ChildContent", (RenderFragment)(columna =>
 {
 columna.OpenComponent<RadzenStack>(0);
 columna.AddAttribute(1, "Orientation", Orientation.Horizontal);
 columna.AddAttribute(2, "AlignItems", AlignItems.Center);
 columna.AddAttribute(3, "Gap", "0.5rem");
 columna.AddAttribute(4, "ChildContent", (RenderFragment)(encabezado =>
 {
 encabezado.OpenComponent<RadzenIcon>(0);
 encabezado.AddAttribute(1, "Icon", "build");
 encabezado.AddAttribute(2, "Style", "font-size: 28px; color: var(--rz-primary)");
 encabezado.CloseComponent();
 encabezado.OpenComponent<RadzenText>(3);
 encabezado.AddAttribute(4, "Text", L.T("menu.utilidades"));
 encabezado.AddAttribute(5, "TextStyle", TextStyle.H3);
 encabezado.AddAttribute(6, "TagName", TagName.H1);
 encabezado.AddAttribute(7, "style", "margin: 0");
 encabezado.CloseComponent();
 }));
 columna.CloseComponent();
 }));
 fila.CloseComponent();
 }));
 pagina.CloseComponent();
 pagina.OpenComponent<RadzenCard>(3);
 pagina.AddAttribute(4, "ChildContent", (RenderFragment)(tarjeta =>
 {
 tarjeta.OpenComponent<RadzenStack>(0);
 tarjeta.AddAttribute(1, "Gap", "1rem");
 tarjeta.AddAttribute(2, "ChildContent", (RenderFragment)(contenido =>
 {
 contenido.OpenComponent<RadzenText>(0);
 contenido.AddAttribute(1, "Text", L.T("utilidadesStock.descripcion"));
 contenido.AddAttribute(2, "TextStyle", TextStyle.Body1);
 contenido.CloseComponent();

 // The rows use 3, 5, 7 and 9 because each row's ChildContent attribute takes the number right
 // after its component.
 contenido.OpenComponent<RadzenRow>(3);
 contenido.AddAttribute(4, "ChildContent", (RenderFragment)(fila =>
 {
 // The second argument is the region sequence. Each row passes 0, 1 and 2 for its three slots, and
 // numbering inside each helper starts again.
 RenderHerramienta(fila, 0, "imp-art-excel", "upload_file", L.T("menu.importarExcel"), L.T("utilidadesStock.importarExcelDesc"));
 RenderHerramienta(fila, 1, "imp-stock-excel", "inventory", L.T("menu.importarStockExcel"), L.T("utilidadesStock.importarStockDesc"));
 RenderHerramienta(fila, 2, "actualizar-precios", "price_change", L.T("menu.actualizarPrecios"), L.T("utilidadesStock.actualizarPreciosDesc"));
 }));
 contenido.CloseComponent();

 contenido.OpenComponent<RadzenRow>(5);
 contenido.AddAttribute(6, "ChildContent", (RenderFragment)(fila =>
 {
 RenderHerramienta(fila, 0, "copiar-lista-precios", "content_copy", L.T("menu.copiarListaPrecios"), L.T("utilidadesStock.copiarListaDesc"));
 RenderHerramienta(fila, 1, "especificar-percepcion-articulos", "percent", L.T("menu.percepcionesArticulos"), L.T("utilidadesStock.percepcionesDesc"));
 RenderHerramienta(fila, 2, "puesta-cero-stock", "restart_alt", L.T("menu.puestaCeroStock"), L.T("utilidadesStock.puestaCeroDesc"));
 }));
 contenido.CloseComponent();

 contenido.OpenComponent<RadzenRow>(7);
 contenido.AddAttribute(8, "ChildContent", (RenderFragment)(fila =>
 {
 // These titles and descriptions are literal text passed straight through, not keys looked up with
 // L.T.
 RenderHerramienta(fila, 0, "reacomodar-stock", "sync", "Reacomodar Stock", "Recalcula el stock de cada artículo según la suma de sus movimientos");
 RenderHerramienta(fila, 1, "importar-fotos-articulos", "add_photo_alternate", "Importar Fotos Artículos", "Busca automáticamente fotos de artículos por código de barras en MercadoLibre");
 RenderHerramienta(fila, 2, "cambio-tasa-iva", "swap_horiz", "Cambio Tasa de IVA", "Cambia la tasa de IVA de múltiples artículos a la vez");
 }));
 contenido.CloseComponent();

 contenido.OpenComponent<RadzenRow>(9);
 contenido.AddAttribute(10, "ChildContent", (RenderFragment)(fila =>
 {
 RenderHerramienta(fila, 0, "marcar-articulos-con-foto", "photo_library", "Marcar Artículos con Foto", "Activa o desactiva masivamente Carrito de compras y Kiosko en artículos que tengan fotos");
 RenderHerramienta(fila, 1, "cambio-relatividad-precios", "link", "Cambio % Relatividad", "Cambia el porcentaje de relatividad y marca precios como relativos en una lista de precios");
 // The third slot of the last row is the recalculation card rather than a navigation card.
 RenderRecalcular(fila, 2);
 }));
 contenido.CloseComponent();
 }));
 tarjeta.CloseComponent();
 }));
 pagina.CloseComponent();
 }));
 builder.CloseComponent();
 }
 /// <summary>
 /// Size 12 and SizeMD 4 give one card per line on small screens and three per row from the medium
 /// breakpoint up. ruta is a path without a leading slash.
 /// </summary>
 private void RenderHerramienta(RenderTreeBuilder builder, int sequence, string ruta, string icono, string titulo, string descripcion)
 {
 // OpenRegion lets each call reuse sequence numbers 0 to 3 internally without clashing with the
 // caller's frames.
 builder.OpenRegion(sequence);
 builder.OpenComponent<RadzenColumn>(0);
 builder.AddAttribute(1, "Size", 12);
 builder.AddAttribute(2, "SizeMD", 4);
 builder.AddAttribute(3, "ChildContent", (RenderFragment)(columna =>
 {
 columna.OpenComponent<RadzenCard>(0);
 columna.AddAttribute(1, "Style", "cursor: pointer; height: 100%");
 // The lambda captures this call's ruta, so each card navigates to its own page. The Open button
 // below calls Navegar with the same value.
 columna.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navegar(ruta)));
 columna.AddAttribute(3, "ChildContent", (RenderFragment)(tarjeta =>
 {
 tarjeta.OpenComponent<RadzenStack>(0);
 tarjeta.AddAttribute(1, "AlignItems", AlignItems.Center);
 tarjeta.AddAttribute(2, "Gap", "0.5rem");
 tarjeta.AddAttribute(3, "ChildContent", (RenderFragment)(contenido =>
 {
 RenderCabecera(contenido, 0, icono, titulo, descripcion);
 contenido.OpenComponent<RadzenButton>(1);
 contenido.AddAttribute(2, "Text", L.T("botones.abrir"));
 contenido.AddAttribute(3, "Icon", "open_in_new");
 contenido.AddAttribute(4, "ButtonStyle", ButtonStyle.Primary);
 contenido.AddAttribute(5, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navegar(ruta)));
 contenido.CloseComponent();
 }));
 tarjeta.CloseComponent();
 }));
 columna.CloseComponent();
 }));
 builder.CloseComponent();
 builder.CloseRegion();
 }
 /// <summary>
 /// Same column and card layout as the navigation cards, but the card has no onclick. The only
 /// action is the Warning-styled button, which calls the recalculation handler.
 /// </summary>
 private void RenderRecalcular(RenderTreeBuilder builder, int sequence)
 {
 builder.OpenRegion(sequence);
 builder.OpenComponent<RadzenColumn>(0);
 builder.AddAttribute(1, "Size", 12);
 builder.AddAttribute(2, "SizeMD", 4);
 builder.AddAttribute(3, "ChildContent", (RenderFragment)(columna =>
 {
 columna.OpenComponent<RadzenCard>(0);
 columna.AddAttribute(1, "Style", "height: 100%");
 columna.AddAttribute(2, "ChildContent", (RenderFragment)(tarjeta =>
 {
 tarjeta.OpenComponent<RadzenStack>(0);
 tarjeta.AddAttribute(1, "AlignItems", AlignItems.Center);
 tarjeta.AddAttribute(2, "Gap", "0.5rem");
 tarjeta.AddAttribute(3, "ChildContent", (RenderFragment)(contenido =>
 {
 RenderCabecera(contenido, 0, "currency_exchange", "Recalcular Precios por Cotización", "Recalcula todos los precios relativos de todos los artículos según las cotizaciones actuales");
 contenido.OpenComponent<RadzenButton>(1);
 contenido.AddAttribute(2, "Text", "Recalcular");
 contenido.AddAttribute(3, "Icon", "refresh");
 contenido.AddAttribute(4, "ButtonStyle", ButtonStyle.Warning);
 contenido.AddAttribute(5, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, RecalcularPreciosMasivoClick));
 // Disabling the button while recalculando is true blocks a second request until the first one
 // finishes.
 contenido.AddAttribute(6, "Disabled", recalculando);
 contenido.CloseComponent();
 // The spinner frames keep their reserved sequence numbers 7 to 10 whether or not they are
 // emitted, so adding or removing the spinner doesn't shift the button's frames.
 if (recalculando)
 {
 contenido.OpenComponent<RadzenProgressBarCircular>(7);
 contenido.AddAttribute(8, "ShowValue", false);
 contenido.AddAttribute(9, "Mode", ProgressBarMode.Indeterminate);
 contenido.AddAttribute(10, "Size", ProgressBarCircularSize.Small);
 contenido.CloseComponent();
 }
 }));
 tarjeta.CloseComponent();
 }));
 columna.CloseComponent();
 }));
 builder.CloseComponent();
 builder.CloseRegion();
 }
 /// <summary>
 /// Static and stateless. It writes the icon, title and caption inside its own region, so callers
 /// pass one sequence number for the whole header.
 /// </summary>
 private static void RenderCabecera(RenderTreeBuilder builder, int sequence, string icono, string titulo, string descripcion)
 {
 builder.OpenRegion(sequence);
 builder.OpenComponent<RadzenIcon>(0);
 builder.AddAttribute(1, "Icon", icono);
 builder.AddAttribute(2, "Style", "font-size: 48px; color: var(--rz-primary)");
 builder.CloseComponent();
 builder.OpenComponent<RadzenText>(3);
 builder.AddAttribute(4, "Text", titulo);
 builder.AddAttribute(5, "TextStyle", TextStyle.H6);
 builder.AddAttribute(6, "TextAlign", TextAlign.Center);
 builder.CloseComponent();
 builder.OpenComponent<RadzenText>(7);
 builder.AddAttribute(8, "Text", descripcion);
 builder.AddAttribute(9, "TextStyle", TextStyle.Caption);
 builder.AddAttribute(10, "TextAlign", TextAlign.Center);
 builder.CloseComponent();
 builder.CloseRegion();
 }
 protected override async Task OnInitializedAsync()
 {
 await L.InitializeAsync();
 }
 private void Navegar(string ruta)
 {
 // For example, "puesta-cero-stock" becomes "/puesta-cero-stock". forceLoad false keeps routing
 // client-side, and replace false adds a browser history entry.
 NavigationManager.NavigateTo("/" + ruta, forceLoad: false, replace: false);
 }
 private async Task RecalcularPreciosMasivoClick()
 {
 // DialogService.Confirm returns a nullable bool, which is null when the dialog is closed without
 // choosing a button.
 var confirm = await DialogService.Confirm(
 "Se recalcularán los precios relativos de TODOS los artículos según las cotizaciones actuales. ¿Desea continuar?",
 "Recalcular Precios",
 new ConfirmOptions { CancelButtonText = "Cancelar", OkButtonText = "Recalcular" }
 );
 // Comparing with true treats both an explicit cancel and a dismissed dialog as "do nothing".
 if (confirm != true) return;
 try
 {
 // The flag is set and a render requested before the await, so the disabled button and spinner
 // appear while the request runs.
 recalculando = true;
 StateHasChanged();
 
 // The request body is an empty object. The expected reply wraps the counts in ApiResponse.
 var response = await DataService.PostAsync<ApiResponse<RecalcularMasivoResultDto>>("api/articulos/recalcular-precios-masivo", new object());
 
 // Success needs both the Success flag and a non-null Data. A null response or a Success reply
 // without Data falls through to the error branch.
 if (response?.Success == true && response.Data != null)
 {
 // For example, Data of 120 and 340 shows "120 artículos procesados, 340 precios actualizados" for
 // 8000 ms instead of the default duration.
 NotificationService.Notify(new NotificationMessage
 {
 Severity = NotificationSeverity.Success,
 Summary = "Precios recalculados",
 Detail = $"{response.Data.ArticulosProcesados} artículos procesados, {response.Data.PreciosActualizados} precios actualizados",
 Duration = 8000
 });
 }
 else
 {
 // The server's Error text is used when present. A null response or a null Error falls back to the
 // fixed message.
 NotificationService.Notify(new NotificationMessage
 {
 Severity = NotificationSeverity.Error,
 Summary = "Error",
 Detail = response?.Error ?? "Error al recalcular precios"
 });
 }
 }
 catch (Exception ex)
 {
 // Any exception thrown by the dialog-free part of the flow, such as the POST or reading its
 // result, is shown by its message instead of escaping the handler.
 NotificationService.Notify(new NotificationMessage
 {
 Severity = NotificationSeverity.Error,
 Summary = "Error",
 Detail = ex.Message
 });
 }
 finally
 {
 // Runs after success, error reply or exception alike, so the button is always re-enabled and the
 // spinner removed by the following render.
 recalculando = false;
 StateHasChanged();
 }
 }
 /// <summary>
 /// Nested type describing the Data payload of the recalculation reply: how many articles were
 /// processed and how many prices were changed.
 /// </summary>
 public class RecalcularMasivoResultDto
 {
 public int ArticulosProcesados { get; set; }
 public int PreciosActualizados { get; set; }
 }
 }
}
