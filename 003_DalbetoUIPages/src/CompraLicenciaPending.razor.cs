/*
 * Renders the page for a license purchase whose payment is still pending, using the same card
 * layout as the failure page but in primary colours with an informational alert. All markup is
 * built in code in BuildRenderTree from nested RenderFragment lambdas, and every string is
 * resolved through the injected localization service L. OnInitializedAsync awaits
 * L.InitializeAsync. The only interactive element is a button with a login icon whose handler,
 * ReintentarClick, sends the user to /login.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using Dalbeto.UI.Services;
using Dalbeto.UI.Shared;

namespace Dalbeto.UI.Pages
{
    /// <summary>
    /// This page uses EmptyLayout and is reached only through /compra-licencia-pending.
    /// </summary>
    [Layout(typeof(EmptyLayout))]
    [Route("/compra-licencia-pending")]
    public class CompraLicenciaPending : ComponentBase
    {
        #region Inyecciones
        [Inject] private ILocalizationService L { get; set; } = default!;
        [Inject] private NavigationManager NavigationManager { get; set; } = default!;
        #endregion

        /// <summary>
        /// The sequence numbers passed to the builder let the renderer match elements between
        /// renders, so each call site keeps its own constant number. Inserting the Icon parameter
        /// at 56 is why every later number sits one higher than on the failure page.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The browser tab title is set to the localized pending title.
            builder.OpenComponent<PageTitle>(0);
            builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(titulo =>
                titulo.AddContent(2, L.T("compraLicenciaPending.titulo"))));
            builder.CloseComponent();

            builder.OpenComponent<RadzenStack>(4);
            builder.AddComponentParameter(5, "JustifyContent", JustifyContent.Center);
            builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(pila =>
            {
                pila.OpenComponent<RadzenCard>(7);
                pila.AddComponentParameter(8, "class", "rz-shadow-3 rz-border-radius-4");
                pila.AddComponentParameter(9, "style", "padding: 0; overflow: hidden; background-color: var(--rz-base-background-color);");
                pila.AddComponentParameter(10, "ChildContent", (RenderFragment)(tarjeta =>
                {
                    tarjeta.OpenComponent<RadzenRow>(11);
                    tarjeta.AddComponentParameter(12, "Gap", "0");
                    tarjeta.AddComponentParameter(13, "ChildContent", (RenderFragment)(fila =>
                    {
                        fila.OpenComponent<RadzenColumn>(14);
                        // The column fills the row on small screens and takes half of it from the
                        // sm breakpoint up. The message and action columns therefore appear side
                        // by side only on wider screens.
                        fila.AddComponentParameter(15, "Size", (int?)12);
                        fila.AddComponentParameter(16, "SizeSM", (int?)6);
                        fila.AddComponentParameter(17, "Class", "rz-background-color-primary rz-p-12");
                        // The gradient uses the theme's primary variables. Unlike the failure
                        // page, no fixed background colour is set here, so the
                        // rz-background-color-primary class supplies it.
                        fila.AddComponentParameter(18, "style", "background-image: radial-gradient(circle at 4rem 4rem, var(--rz-primary-lighter) 0%, var(--rz-primary-lighter-darker) 80%); position: relative; padding-top: 24px; padding-right: 24px; padding-bottom: 24px; padding-left: 24px");
                        fila.AddComponentParameter(19, "ChildContent", (RenderFragment)(columnaMensaje =>
                        {
                            columnaMensaje.OpenComponent<RadzenStack>(20);
                            // Switching the stack to display block stacks the heading and detail
                            // text as plain blocks instead of flex items.
                            columnaMensaje.AddComponentParameter(21, "Style", "display: block");
                            columnaMensaje.AddComponentParameter(22, "ChildContent", (RenderFragment)(mensaje =>
                            {
                                mensaje.OpenComponent<RadzenText>(23);
                                mensaje.AddComponentParameter(24, "Text", L.T("compraLicenciaPending.pagoNoProcesado"));
                                mensaje.AddComponentParameter(25, "TextStyle", TextStyle.H5);
                                mensaje.AddComponentParameter(26, "class", "mb-4");
                                // The element is rendered as an h2 for structure, while TextStyle
                                // H5 sets how large it looks.
                                mensaje.AddComponentParameter(27, "TagName", TagName.H2);
                                // The heading uses white text on a transparent background so it
                                // reads against the primary-coloured column.
                                mensaje.AddComponentParameter(28, "Style", "background-color: rgba(255, 255, 255, 0); color: #ffffff; margin-bottom: 0px");
                                mensaje.CloseComponent();

                                mensaje.OpenComponent<RadzenRow>(30);
                                mensaje.AddComponentParameter(31, "ChildContent", (RenderFragment)(detalle =>
                                {
                                    detalle.OpenComponent<RadzenText>(32);
                                    detalle.AddComponentParameter(33, "Text", L.T("compraLicenciaPending.pagoNoAcreditado"));
                                    detalle.AddComponentParameter(34, "class", "mb-4");
                                    detalle.AddComponentParameter(35, "TagName", TagName.Div);
                                    detalle.AddComponentParameter(36, "Style", "font-size: 16px; color: #ffffff; margin-bottom: 0px");
                                    detalle.CloseComponent();
                                }));
                                mensaje.CloseComponent();
                            }));
                            columnaMensaje.CloseComponent();
                        }));
                        fila.CloseComponent();

                        fila.OpenComponent<RadzenColumn>(38);
                        fila.AddComponentParameter(39, "Size", (int?)12);
                        fila.AddComponentParameter(40, "SizeSM", (int?)6);
                        fila.AddComponentParameter(41, "class", "rz-p-12");
                        fila.AddComponentParameter(42, "ChildContent", (RenderFragment)(columnaAccion =>
                        {
                            columnaAccion.OpenComponent<RadzenAlert>(43);
                            columnaAccion.AddComponentParameter(44, "Shade", Shade.Dark);
                            columnaAccion.AddComponentParameter(45, "Variant", Variant.Flat);
                            columnaAccion.AddComponentParameter(46, "Size", AlertSize.Large);
                            // An Info alert style is used here rather than Danger, marking the
                            // payment as waiting rather than failed.
                            columnaAccion.AddComponentParameter(47, "AlertStyle", AlertStyle.Info);
                            columnaAccion.AddComponentParameter(48, "ChildContent", (RenderFragment)(alerta =>
                                alerta.AddContent(49, L.T("compraLicenciaPending.pagoPendiente"))));
                            columnaAccion.CloseComponent();

                            columnaAccion.OpenComponent<RadzenRow>(51);
                            columnaAccion.AddComponentParameter(52, "JustifyContent", JustifyContent.End);
                            columnaAccion.AddComponentParameter(53, "ChildContent", (RenderFragment)(botones =>
                            {
                                botones.OpenComponent<RadzenButton>(54);
                                botones.AddComponentParameter(55, "Text", L.T("compraLicenciaPending.reintentar"));
                                // The login icon matches the destination of the click handler,
                                // which goes to /login rather than retrying a payment.
                                botones.AddComponentParameter(56, "Icon", "login");
                                // Passing this as the receiver triggers a re-render of this
                                // component after the handler runs. The handler takes no
                                // arguments, and the factory accepts it for a MouseEventArgs
                                // callback.
                                botones.AddComponentParameter(57, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, ReintentarClick));
                                botones.CloseComponent();
                            }));
                            columnaAccion.CloseComponent();
                        }));
                        fila.CloseComponent();
                    }));
                    tarjeta.CloseComponent();
                }));
                pila.CloseComponent();

                pila.OpenComponent<RadzenText>(59);
                pila.AddComponentParameter(60, "Text", L.T("compraLicencia.copyright"));
                pila.AddComponentParameter(61, "TextStyle", TextStyle.Caption);
                pila.AddComponentParameter(62, "TextAlign", TextAlign.Center);
                pila.AddComponentParameter(63, "Style", "width: 100%; margin-top: 20px");
                pila.AddComponentParameter(64, "TagName", TagName.P);
                pila.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// The first render happens as soon as this await yields, and a second render follows when
        /// it finishes. Strings from L.T may differ between those two passes.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await L.InitializeAsync();
        }

        #region Métodos privados
        /// <summary>
        /// Navigates to /login within the running app. forceLoad false means no full reload, and
        /// replace false adds a new history entry instead of replacing this page.
        /// </summary>
        private void ReintentarClick()
        {
            NavigationManager.NavigateTo("/login", false, false);
        }
        #endregion
    }
}
