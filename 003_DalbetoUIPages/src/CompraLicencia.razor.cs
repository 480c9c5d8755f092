/*
 * Shows a licence purchase summary and hands the user to Mercado Pago to pay. On initialization it
 * reads the quantity, total, user id, pending months and last expiry ticks from browser local
 * storage, and goes back to /trial when quantity or total is zero. The render tree is built by
 * hand: BuildRenderTree frames a card that RenderTarjeta fills, and that method hands the summary,
 * processing, success and button blocks to smaller render methods. The flags procesando, error and
 * exito are read on each render to choose the visible alert and the disabled buttons. PagarClick
 * sets those flags, posts a payment preference request, and on success does a full page load to
 * the returned InitPoint URL.
 */
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;
using Dalbeto.UI.Shared;

namespace Dalbeto.UI.Pages
{
    /// <summary>
    /// The page is served at /compra-licencia and drawn inside EmptyLayout instead of the app's
    /// default layout, so only this card and the caption appear.
    /// </summary>
    [Layout(typeof(EmptyLayout))]
    [Route("/compra-licencia")]
    public class CompraLicencia : ComponentBase
    {
        /// <summary>
        /// Every visible string on the page comes from L.T with a key, so text changes belong in
        /// the localization resources, not in this class.
        /// </summary>
        [Inject] private ILocalizationService L { get; set; } = default!;
        [Inject] private ILocalStorageService LocalStorage { get; set; } = default!;
        [Inject] private NotificationService NotificationService { get; set; } = default!;
        [Inject] private NavigationManager NavigationManager { get; set; } = default!;
        [Inject] private IDataService DataService { get; set; } = default!;

        /// <summary>
        /// These three flags drive the UI state machine. The summary alert needs all three false,
        /// the warning alert follows procesando, the danger alert follows error, and the success
        /// alert follows exito.
        /// </summary>
        private bool procesando = false;
        private bool error = false;
        private bool exito = false;
        /// <summary>
        /// Holds either the server's error text or a localized fallback, and is shown only inside
        /// the danger alert.
        /// </summary>
        private string mensajeError = "";
        /// <summary>
        /// Filled from local storage in OnInitializedAsync. A zero here or in totalApagar sends the
        /// user back to /trial before any payment is tried.
        /// </summary>
        private decimal cantidad = 0;
        private decimal totalApagar = 0;
        /// <summary>
        /// userId, mesesPendientes and fechaUltimoVencimientoTicks are not checked on this page;
        /// whatever was read, zero included, is copied into the request.
        /// </summary>
        private long userId = 0;
        private int mesesPendientes = 0;
        private long fechaUltimoVencimientoTicks = 0;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers must stay fixed for each source position so the diffing can match
            // frames between renders. Each nested RenderFragment gets its own builder, so its
            // numbering starts again at 0.
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, L.T("compraLicencia.titulo"))));
            builder.CloseComponent();

            builder.OpenComponent<RadzenStack>(3);
            builder.AddComponentParameter(4, "JustifyContent", JustifyContent.Center);
            builder.AddComponentParameter(5, "Style", "padding: 20px 10px;");
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(page =>
            {
                page.OpenComponent<RadzenCard>(0);
                page.AddComponentParameter(1, "class", "rz-shadow-3 rz-border-radius-4");
                page.AddComponentParameter(2, "style", "padding: 0; overflow: hidden; background-color: var(--rz-base-background-color); max-width: 600px; width: 100%; margin: 0 auto;");
                // The method group matches the RenderFragment signature (a RenderTreeBuilder
                // parameter and void return), so the cast lets the card's body live in a separate
                // method.
                page.AddAttribute(3, "ChildContent", (RenderFragment)RenderTarjeta);
                page.CloseComponent();

                page.OpenComponent<RadzenText>(4);
                page.AddComponentParameter(5, "Text", L.T("compraLicencia.copyright"));
                page.AddComponentParameter(6, "TextStyle", TextStyle.Caption);
                page.AddComponentParameter(7, "TextAlign", TextAlign.Center);
                page.AddComponentParameter(8, "Style", "width: 100%; margin-top: 20px; padding: 0 10px;");
                page.AddComponentParameter(9, "TagName", TagName.P);
                page.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void RenderTarjeta(RenderTreeBuilder card)
        {
            card.OpenComponent<RadzenRow>(0);
            card.AddComponentParameter(1, "Gap", "0");
            card.AddAttribute(2, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenColumn>(0);
                row.AddComponentParameter(1, "Size", (int?)12);
                row.AddComponentParameter(2, "Class", "rz-p-4 rz-p-sm-8 rz-p-md-12");
                row.AddAttribute(3, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenStack>(0);
                    column.AddComponentParameter(1, "Gap", "20");
                    column.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
                    {
                        content.OpenComponent<RadzenText>(0);
                        content.AddComponentParameter(1, "Text", L.T("compraLicencia.confirmarCompra"));
                        content.AddComponentParameter(2, "TextStyle", TextStyle.H5);
                        content.AddComponentParameter(3, "class", "mb-2");
                        content.AddComponentParameter(4, "TagName", TagName.H1);
                        content.AddComponentParameter(5, "TextAlign", TextAlign.Center);
                        content.CloseComponent();

                        content.OpenComponent<RadzenAlert>(6);
                        content.AddComponentParameter(7, "AlertStyle", AlertStyle.Info);
                        // Example: before any click all flags are false, so the summary shows.
                        // After Pagar is clicked procesando becomes true and the summary hides in
                        // favour of the warning. On failure error is true and procesando false, so
                        // only the danger alert shows.
                        content.AddComponentParameter(8, "Visible", !procesando && !error && !exito);
                        content.AddComponentParameter(9, "AllowClose", false);
                        content.AddComponentParameter(10, "Style", "margin-bottom: 10px;");
                        content.AddAttribute(11, "ChildContent", (RenderFragment)RenderResumen);
                        content.CloseComponent();

                        content.OpenComponent<RadzenAlert>(12);
                        content.AddComponentParameter(13, "AlertStyle", AlertStyle.Warning);
                        content.AddComponentParameter(14, "Visible", procesando);
                        content.AddComponentParameter(15, "AllowClose", false);
                        content.AddAttribute(16, "ChildContent", (RenderFragment)RenderProcesando);
                        content.CloseComponent();

                        content.OpenComponent<RadzenAlert>(17);
                        content.AddComponentParameter(18, "AlertStyle", AlertStyle.Danger);
                        content.AddComponentParameter(19, "Visible", error);
                        content.AddComponentParameter(20, "AllowClose", false);
                        content.AddAttribute(21, "ChildContent", (RenderFragment)(alert =>
                        {
                            alert.OpenComponent<RadzenText>(0);
                            // word-break keeps long server messages or exception texts from
                            // overflowing the 600px card.
                            alert.AddComponentParameter(1, "Text", mensajeError);
                            alert.AddComponentParameter(2, "Style", "word-break: break-word;");
                            alert.CloseComponent();
                        }));
                        content.CloseComponent();

                        content.OpenComponent<RadzenAlert>(22);
                        content.AddComponentParameter(23, "AlertStyle", AlertStyle.Success);
                        // Shown only while exito is true. The pay button's Disabled expression
                        // also reads this flag.
                        content.AddComponentParameter(24, "Visible", exito);
                        content.AddComponentParameter(25, "AllowClose", false);
                        content.AddAttribute(26, "ChildContent", (RenderFragment)RenderExito);
                        content.CloseComponent();

                        content.OpenComponent<RadzenStack>(27);
                        content.AddComponentParameter(28, "Orientation", Orientation.Horizontal);
                        content.AddComponentParameter(29, "AlignItems", AlignItems.Center);
                        content.AddComponentParameter(30, "JustifyContent", JustifyContent.SpaceBetween);
                        content.AddComponentParameter(31, "Gap", "10");
                        content.AddComponentParameter(32, "Wrap", FlexWrap.Wrap);
                        content.AddComponentParameter(33, "Style", "margin-top: 20px;");
                        content.AddAttribute(34, "ChildContent", (RenderFragment)RenderBotones);
                        content.CloseComponent();
                    }));
                    column.CloseComponent();
                }));
                row.CloseComponent();
            }));
            card.CloseComponent();
        }

        private void RenderResumen(RenderTreeBuilder alert)
        {
            alert.OpenComponent<RadzenStack>(0);
            alert.AddComponentParameter(1, "Gap", "15");
            alert.AddAttribute(2, "ChildContent", (RenderFragment)(summary =>
            {
                summary.OpenComponent<RadzenText>(0);
                summary.AddComponentParameter(1, "Text", L.T("compraLicencia.resumenCompra"));
                summary.AddComponentParameter(2, "TextStyle", TextStyle.Subtitle1);
                summary.AddComponentParameter(3, "Style", "font-weight: 600; margin-bottom: 10px;");
                summary.CloseComponent();

                summary.OpenComponent<RadzenStack>(4);
                summary.AddComponentParameter(5, "Orientation", Orientation.Horizontal);
                summary.AddComponentParameter(6, "JustifyContent", JustifyContent.SpaceBetween);
                summary.AddComponentParameter(7, "AlignItems", AlignItems.Center);
                summary.AddComponentParameter(8, "Style", "padding: 10px 0; border-bottom: 1px solid rgba(0,0,0,0.1);");
                summary.AddAttribute(9, "ChildContent", (RenderFragment)(line =>
                {
                    line.OpenComponent<RadzenText>(0);
                    line.AddComponentParameter(1, "Text", L.T("compraLicencia.cantidadLicencias"));
                    line.AddComponentParameter(2, "Style", "font-size: 15px;");
                    line.CloseComponent();

                    line.OpenComponent<RadzenText>(3);
                    // decimal.ToString uses the current culture, so a fractional quantity would
                    // show that culture's decimal separator.
                    line.AddComponentParameter(4, "Text", cantidad.ToString());
                    line.AddComponentParameter(5, "Style", "font-size: 16px; font-weight: 500;");
                    line.CloseComponent();
                }));
                summary.CloseComponent();

                summary.OpenComponent<RadzenStack>(10);
                summary.AddComponentParameter(11, "Orientation", Orientation.Horizontal);
                summary.AddComponentParameter(12, "JustifyContent", JustifyContent.SpaceBetween);
                summary.AddComponentParameter(13, "AlignItems", AlignItems.Center);
                summary.AddComponentParameter(14, "Style", "padding: 10px 0;");
                summary.AddAttribute(15, "ChildContent", (RenderFragment)(line =>
                {
                    line.OpenComponent<RadzenText>(0);
                    line.AddComponentParameter(1, "Text", L.T("compraLicencia.totalApagar"));
                    line.AddComponentParameter(2, "TextStyle", TextStyle.Subtitle1);
                    line.AddComponentParameter(3, "Style", "font-weight: 600;");
                    line.CloseComponent();

                    line.OpenComponent<RadzenText>(4);
                    // The N2 format gives two decimals with group separators from the current
                    // culture. Example: 1234.5 becomes "$ 1,234.50" under an en-US culture.
                    line.AddComponentParameter(5, "Text", $"$ {totalApagar:N2}");
                    line.AddComponentParameter(6, "TextStyle", TextStyle.H6);
                    line.AddComponentParameter(7, "Style", "color: var(--rz-primary); font-weight: 700;");
                    line.CloseComponent();
                }));
                summary.CloseComponent();
            }));
            alert.CloseComponent();
        }

        private void RenderProcesando(RenderTreeBuilder alert)
        {
            alert.OpenComponent<RadzenStack>(0);
            alert.AddComponentParameter(1, "Orientation", Orientation.Horizontal);
            alert.AddComponentParameter(2, "AlignItems", AlignItems.Center);
            alert.AddComponentParameter(3, "Gap", "10");
            alert.AddComponentParameter(4, "Wrap", FlexWrap.Wrap);
            alert.AddAttribute(5, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<RadzenProgressBarCircular>(0);
                stack.AddComponentParameter(1, "ShowValue", false);
                stack.AddComponentParameter(2, "Mode", ProgressBarMode.Indeterminate);
                stack.AddComponentParameter(3, "Size", ProgressBarCircularSize.Small);
                stack.CloseComponent();

                stack.OpenComponent<RadzenText>(4);
                stack.AddComponentParameter(5, "Text", L.T("compraLicencia.procesando"));
                stack.AddComponentParameter(6, "Style", "flex: 1; min-width: 200px;");
                stack.CloseComponent();
            }));
            alert.CloseComponent();
        }

        private void RenderExito(RenderTreeBuilder alert)
        {
            alert.OpenComponent<RadzenStack>(0);
            alert.AddComponentParameter(1, "Gap", "10");
            alert.AddAttribute(2, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<RadzenText>(0);
                stack.AddComponentParameter(1, "Text", L.T("compraLicencia.pagoExitoso"));
                stack.AddComponentParameter(2, "TextStyle", TextStyle.H6);
                stack.CloseComponent();

                stack.OpenComponent<RadzenText>(3);
                stack.AddComponentParameter(4, "Text", L.T("compraLicencia.licenciaActivada"));
                stack.CloseComponent();
            }));
            alert.CloseComponent();
        }

        private void RenderBotones(RenderTreeBuilder buttons)
        {
            buttons.OpenComponent<RadzenButton>(0);
            buttons.AddComponentParameter(1, "ButtonStyle", ButtonStyle.Light);
            buttons.AddComponentParameter(2, "Text", L.T("compraLicencia.volver"));
            buttons.AddComponentParameter(3, "Variant", Variant.Flat);
            // Passing this as receiver makes Blazor re-render the component after the handler
            // finishes, which is how flag changes made in click handlers reach the screen.
            buttons.AddComponentParameter(4, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, VolverClick));
            // Back is disabled only while a request is in flight, so the user cannot leave halfway
            // through creating the preference.
            buttons.AddComponentParameter(5, "Disabled", procesando);
            buttons.AddComponentParameter(6, "Style", "min-width: 120px; flex: 1;");
            buttons.CloseComponent();

            buttons.OpenComponent<RadzenButton>(7);
            buttons.AddComponentParameter(8, "ButtonStyle", ButtonStyle.Primary);
            buttons.AddComponentParameter(9, "Icon", "payment");
            buttons.AddComponentParameter(10, "Text", L.T("compraLicencia.pagarMercadoPago"));
            buttons.AddComponentParameter(11, "Variant", Variant.Flat);
            buttons.AddComponentParameter(12, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, PagarClick));
            // Disabling while procesando blocks a second preference request while the first is
            // pending. Disabling on exito blocks paying again once success is shown.
            buttons.AddComponentParameter(13, "Disabled", procesando || exito);
            buttons.AddComponentParameter(14, "Style", "min-width: 180px; flex: 1;");
            buttons.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            // The localization service is initialized before the local-storage reads. If a key
            // check below redirects, the method returns without any further setup.
            await L.InitializeAsync();
            
            // Obtener datos del localStorage
            cantidad = await LocalStorage.GetItemAsync<decimal>("licencia_cantidad");
            totalApagar = await LocalStorage.GetItemAsync<decimal>("licencia_total");
            // The user id is read from a key shared outside the licencia_ prefix used by the other
            // four values.
            userId = await LocalStorage.GetItemAsync<long>("userId");
            mesesPendientes = await LocalStorage.GetItemAsync<int>("licencia_meses_pendientes");
            // The expiry date is stored and sent as DateTime ticks in a long, not as a date
            // string.
            fechaUltimoVencimientoTicks = await LocalStorage.GetItemAsync<long>("licencia_fecha_vencimiento_ticks");

            // Validar que existan los datos necesarios
            if (cantidad == 0 || totalApagar == 0)
            {
                NavigationManager.NavigateTo("/trial");
                return;
            }
        }

        private void VolverClick()
        {
            // Local-storage keys are left as they are, so coming back to this page shows the same
            // summary.
            NavigationManager.NavigateTo("/trial");
        }

        private async Task PagarClick()
        {
            try
            {
                // Reset the error state and force a render before the await, so the spinner shows
                // and both buttons are disabled while the request runs.
                procesando = true;
                error = false;
                mensajeError = "";
                StateHasChanged();

                // Each value the page loaded is sent as is. Descripcion is built from the
                // quantity, e.g. cantidad 3 gives "Licencia Dalbeto - 3 licencia(s)".
                var request = new CrearPreferenciaMpRequest
                {
                    UserId = userId,
                    Cantidad = cantidad,
                    TotalApagar = totalApagar,
                    MesesPendientes = mesesPendientes,
                    FechaUltimoVencimientoTicks = fechaUltimoVencimientoTicks,
                    Descripcion = $"Licencia Dalbeto - {cantidad} licencia(s)"
                };

                // The reply is expected wrapped in ApiResponse, with the preference data in Data
                // and any failure text in Error.
                var response = await DataService.PostAsync<ApiResponse<CrearPreferenciaMpResponse>>(
                    "api/mercadopago/crear-preferencia-licencia",
                    request);

                // Comparing with true covers both a null response and Success false. On success
                // the flags are not reset, and procesando stays true so the buttons stay disabled
                // while the browser performs the forceLoad navigation out of the app.
                if (response?.Success == true && response.Data != null)
                {
                    // Redirigir directamente a Mercado Pago
                    NavigationManager.NavigateTo(response.Data.InitPoint, forceLoad: true);
                }
                else
                {
                    error = true;
                    // The server's error text wins, and the localized message is used only when
                    // Error is null. procesando is cleared so the user can retry.
                    mensajeError = response?.Error ?? L.T("compraLicencia.errorCrearPreferencia");
                    procesando = false;
                }
            }
            catch (Exception ex)
            {
                error = true;
                // The localized text is used as a composite format string with the exception
                // message as its argument {0}. Like the else branch, this relies on the
                // EventCallback re-render to show the error.
                mensajeError = string.Format(L.T("compraLicencia.errorProcesarPago"), ex.Message);
                procesando = false;
            }
        }

        // Clases para los requests/responses
        public class CrearPreferenciaMpRequest
        {
            /// <summary>
            /// Property names and types match the page's fields one-to-one. This class's shape is
            /// what the crear-preferencia-licencia endpoint receives.
            /// </summary>
            public long UserId { get; set; }
            public decimal Cantidad { get; set; }
            public decimal TotalApagar { get; set; }
            public int MesesPendientes { get; set; }
            public long FechaUltimoVencimientoTicks { get; set; }
            public string? Descripcion { get; set; }
        }

        public class CrearPreferenciaMpResponse
        {
            /// <summary>
            /// InitPoint is the URL the browser is sent to on success. The null! initializer only
            /// satisfies nullable analysis; deserialization supplies the real value.
            /// </summary>
            public string InitPoint { get; set; } = null!;
            public string ExternalReference { get; set; } = null!;
        }
    }
}
