/*
 * Renders a standalone sign-up page with a fixed navigation bar, a hero banner and an overlay card
 * asking for an email address, all built by hand in BuildRenderTree with inline CSS. Clicking the
 * register button runs RegistrarClick, which checks the email, posts a RegistroRequest through
 * IDataService and turns the RegistroResponse into either a success or a warning message. The
 * private fields are the only state shared between the handler and the render method. The handler
 * sets flags and messages, and the next render reads them to choose which alert, button label and
 * form variant to show. Nearly all visible text comes from the localization service, which is
 * initialized in OnInitializedAsync.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using System.Threading.Tasks;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using Dalbeto.UI.Services;
using Dalbeto.UI.Shared;

namespace Dalbeto.UI.Pages;

/// <summary>
/// The page uses EmptyLayout, so no surrounding layout chrome is drawn around it, and it is reached
/// directly at /registro.
/// </summary>
[Layout(typeof(EmptyLayout))]
[Route("/registro")]
public class Registro : ComponentBase
{
    /// <summary>
    /// Text lookups go through L.T with dotted keys; InitializeAsync is awaited in
    /// OnInitializedAsync before the texts are relied on.
    /// </summary>
    [Inject] private ILocalizationService L { get; set; } = default!;
    [Inject] private NotificationService NotificationService { get; set; } = default!;
    [Inject] private NavigationManager NavigationManager { get; set; } = default!;
    [Inject] private IDataService DataService { get; set; } = default!;

    /// <summary>
    /// Holds the text typed into the email box. It starts empty, so pressing the button before
    /// typing shows the missing-email warning.
    /// </summary>
    private string email = "";
    /// <summary>
    /// True only while RegistrarClick awaits the server; it disables the primary button and swaps
    /// its label.
    /// </summary>
    private bool isRegistering = false;
    /// <summary>
    /// Once true, the form is replaced by a single button to the login page. The register button is
    /// then gone, so RegistrarClick cannot run again to clear it.
    /// </summary>
    private bool successVisible = false;
    /// <summary>
    /// Controls the warning box. It is cleared only when a request starts, so an earlier warning
    /// stays visible until the next attempt passes the empty-email check.
    /// </summary>
    private bool errorVisible = false;
    private string successMessage = "";
    private string errorMessage = "";

    /// <summary>
    /// Stylesheet emitted as raw markup at the top of the page. The overlay (.registro-modal) sits
    /// at z-index 2000, above the navbar at 1000, and covers the whole viewport. The media query
    /// tightens padding and heading sizes below 768px wide.
    /// </summary>
    private const string PageStyles = """
        <style>
            :root {
                --primary-color: #2563eb;
                --primary-dark: #1e40af;
                --secondary-color: #10b981;
                --accent-color: #8b5cf6;
                --text-dark: #1f2937;
                --text-light: #6b7280;
                --bg-light: #f9fafb;
            }

            * {
                margin: 0;
                padding: 0;
                box-sizing: border-box;
            }

            body {
                font-family: -apple-system, BlinkMacSystemFont, "Segoe UI", Roboto, "Helvetica Neue", Arial, sans-serif;
                overflow-x: hidden;
            }

            .navbar {
                position: fixed;
                top: 0;
                width: 100%;
                background: white;
                box-shadow: 0 1px 3px rgba(0,0,0,0.1);
                z-index: 1000;
                padding: 0.75rem 0;
            }

            .navbar-container {
                max-width: 1200px;
                margin: 0 auto;
                display: flex;
                justify-content: space-between;
                align-items: center;
                padding: 0 2rem;
            }

            .navbar-logo {
                display: flex;
                align-items: center;
                text-decoration: none;
            }

            .navbar-logo img {
                height: 45px;
                width: auto;
                display: block;
                vertical-align: middle;
            }

            .hero {
                margin-top: 70px;
                padding: 5rem 2rem;
                background: linear-gradient(135deg, rgba(37, 99, 235, 0.4) 0%, rgba(30, 64, 175, 0.5) 100%),
                            url('/images/login-business.jpg') center/cover no-repeat;
                color: white;
                text-align: center;
                min-height: calc(100vh - 70px);
                display: flex;
                align-items: center;
                justify-content: center;
                position: relative;
            }

            .hero::before {
                content: '';
                position: absolute;
                top: 0;
                left: 0;
                width: 100%;
                height: 100%;
                background: rgba(0, 0, 0, 0.15);
                z-index: 0;
            }

            .hero-content {
                max-width: 900px;
                margin: 0 auto;
                position: relative;
                z-index: 1;
            }

            .hero h1 {
                font-size: 3rem;
                margin-bottom: 1rem;
                font-weight: 700;
                line-height: 1.2;
            }

            .hero p {
                font-size: 1.25rem;
                opacity: 0.95;
                line-height: 1.6;
            }

            .registro-modal {
                position: fixed;
                top: 0;
                left: 0;
                width: 100%;
                height: 100%;
                background: rgba(0,0,0,0.6);
                display: flex;
                justify-content: center;
                align-items: center;
                z-index: 2000;
                backdrop-filter: blur(4px);
            }

            .registro-modal-content {
                background: white;
                color: var(--text-dark);
                padding: 2.5rem;
                border-radius: 16px;
                max-width: 500px;
                width: 90%;
                position: relative;
                box-shadow: 0 20px 60px rgba(0,0,0,0.3);
                max-height: 80vh;
                overflow-y: auto;
            }

            .registro-modal-title {
                font-size: 1.5rem;
                font-weight: 600;
                color: var(--text-dark);
                margin-bottom: 0.5rem;
                text-align: center;
            }

            .registro-modal-subtitle {
                font-size: 0.95rem;
                color: var(--text-light);
                margin-bottom: 1.5rem;
                text-align: center;
            }

            .form-group {
                margin-bottom: 1.25rem;
            }

            .form-label {
                display: block;
                font-weight: 500;
                color: var(--text-dark);
                margin-bottom: 0.5rem;
                font-size: 0.95rem;
            }

            .form-input {
                width: 100%;
                padding: 0.875rem 1rem;
                border: 2px solid #e5e7eb;
                border-radius: 12px;
                font-size: 1rem;
                color: var(--text-dark);
                background: white;
                transition: all 0.3s;
                outline: none;
            }

            .form-input:focus {
                border-color: var(--primary-color);
                box-shadow: 0 0 0 3px rgba(37, 99, 235, 0.1);
            }

            .btn-primary {
                width: 100%;
                background: linear-gradient(135deg, var(--primary-color) 0%, var(--primary-dark) 100%);
                color: white;
                border: none;
                padding: 1rem 2rem;
                border-radius: 12px;
                font-weight: 600;
                font-size: 1rem;
                cursor: pointer;
                transition: all 0.3s;
                margin-top: 1rem;
            }

            .btn-primary:hover {
                transform: translateY(-2px);
                box-shadow: 0 10px 20px rgba(37, 99, 235, 0.3);
            }

            .btn-primary:disabled {
                opacity: 0.6;
                cursor: not-allowed;
                transform: none;
            }

            .btn-secondary {
                width: 100%;
                background: white;
                color: var(--primary-color);
                border: 2px solid var(--primary-color);
                padding: 0.875rem 2rem;
                border-radius: 12px;
                font-weight: 600;
                font-size: 1rem;
                cursor: pointer;
                transition: all 0.3s;
                margin-top: 0.75rem;
            }

            .btn-secondary:hover {
                background: var(--primary-color);
                color: white;
            }

            .alert-success {
                background: linear-gradient(135deg, #d1fae5 0%, #a7f3d0 100%);
                border: 2px solid #10b981;
                color: #065f46;
                padding: 1.25rem;
                border-radius: 12px;
                margin-bottom: 1.5rem;
                text-align: center;
                font-weight: 500;
            }

            .alert-success::before {
                content: '\2713';
                display: block;
                font-size: 2rem;
                margin-bottom: 0.5rem;
            }

            .alert-warning {
                background: linear-gradient(135deg, #fef3c7 0%, #fde68a 100%);
                border: 2px solid #f59e0b;
                color: #92400e;
                padding: 1rem;
                border-radius: 12px;
                margin-bottom: 1rem;
                text-align: center;
                font-weight: 500;
            }

            @media (max-width: 768px) {
                .hero h1 {
                    font-size: 2rem;
                }

                .hero p {
                    font-size: 1rem;
                }

                .registro-modal-content {
                    padding: 1.5rem;
                }

                .navbar-container {
                    padding: 0 1rem;
                }
            }
        </style>



        """;

    /// <summary>
    /// Builds the page by hand. Each sequence number is a constant tied to one position in this
    /// method, and the renderer compares them between renders to diff the tree. The numbers inside
    /// the if/else branches are distinct, so switching from the form to the success view is seen as
    /// removing one set of nodes and adding another.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The browser tab title is the localized account-creation text followed by a fixed suffix,
        // added as two separate content nodes.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, L.T("auth.crearCuenta"));
            title.AddContent(3, " - TSOnline");
        }));
        builder.CloseComponent();
        // Whitespace markup nodes like this one only reproduce spacing between elements and carry
        // no behaviour.
        builder.AddMarkupContent(4, "\r\n\r\n");
        builder.AddMarkupContent(5, PageStyles);

        // Barra de navegación
        builder.OpenElement(6, "nav");
        builder.AddAttribute(7, "class", "navbar");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "navbar-container");
        // The logo is plain markup linking to /login and needs no event handler.
        builder.AddMarkupContent(10, "<a href=\"/login\" class=\"navbar-logo\"><img src=\"/images/logo.png\" alt=\"Callano Logo\"></a>\r\n        ");
        // Horizontal Radzen stack holding three small buttons. Each Click callback calls
        // NavigationManager.NavigateTo with a fixed path, so these buttons neither read nor change
        // the page state.
        builder.OpenComponent<RadzenStack>(11);
        builder.AddComponentParameter(12, "Orientation", Orientation.Horizontal);
        builder.AddComponentParameter(13, "Gap", "1rem");
        builder.AddAttribute(14, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<RadzenButton>(15);
            stack.AddComponentParameter(16, "Text", L.T("auth.funcionalidades"));
            stack.AddComponentParameter(17, "ButtonStyle", ButtonStyle.Light);
            stack.AddComponentParameter(18, "Size", ButtonSize.Small);
            stack.AddComponentParameter(19, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigationManager.NavigateTo("/funcionalidades")));
            stack.CloseComponent();
            stack.AddMarkupContent(20, "\r\n            ");
            stack.OpenComponent<RadzenButton>(21);
            stack.AddComponentParameter(22, "Text", L.T("auth.precios"));
            stack.AddComponentParameter(23, "ButtonStyle", ButtonStyle.Light);
            stack.AddComponentParameter(24, "Size", ButtonSize.Small);
            stack.AddComponentParameter(25, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigationManager.NavigateTo("/precios")));
            stack.CloseComponent();
            stack.AddMarkupContent(26, "\r\n            ");
            stack.OpenComponent<RadzenButton>(27);
            stack.AddComponentParameter(28, "Text", L.T("auth.ingresar"));
            stack.AddComponentParameter(29, "ButtonStyle", ButtonStyle.Primary);
            stack.AddComponentParameter(30, "Size", ButtonSize.Small);
            stack.AddComponentParameter(31, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigationManager.NavigateTo("/login")));
            stack.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(32, "\r\n\r\n\r\n");

        // Sección principal
        builder.OpenElement(33, "section");
        // The hero text shows through the semi-transparent overlay rendered after it.
        builder.AddAttribute(34, "class", "hero");
        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "class", "hero-content");
        builder.OpenElement(37, "h1");
        builder.AddContent(38, L.T("auth.crearCuentaGratis"));
        builder.CloseElement();
        builder.AddMarkupContent(39, "\r\n        ");
        builder.OpenElement(40, "p");
        builder.AddContent(41, L.T("auth.comenzarGestionar"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(42, "\r\n\r\n\r\n");

        // Formulario de registro
        builder.OpenElement(43, "div");
        // The form sits inside a full-viewport fixed overlay that is always rendered; nothing in
        // this class hides it.
        builder.AddAttribute(44, "class", "registro-modal");
        builder.OpenElement(45, "div");
        builder.AddAttribute(46, "class", "registro-modal-content");
        builder.OpenElement(47, "h2");
        builder.AddAttribute(48, "class", "registro-modal-title");
        builder.AddContent(49, L.T("auth.crearCuenta"));
        builder.CloseElement();
        builder.AddMarkupContent(50, "\r\n        ");
        builder.OpenElement(51, "p");
        builder.AddAttribute(52, "class", "registro-modal-subtitle");
        builder.AddContent(53, L.T("auth.ingreseSuEmail"));
        builder.CloseElement();

        // The success and warning boxes are separate checks. After a request, RegistrarClick never
        // leaves both flags true: both are cleared first, then the success branch sets only
        // successVisible and the error paths set only errorVisible.
        if (successVisible)
        {
            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "class", "alert-success");
            builder.AddContent(56, successMessage);
            builder.CloseElement();
        }

        if (errorVisible)
        {
            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "class", "alert-warning");
            builder.AddContent(59, errorMessage);
            builder.CloseElement();
        }

        // Until a success is shown, the card holds the email field, the register button and a
        // button back to login. After success it holds only a button to the login page.
        if (!successVisible)
        {
            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "class", "form-group");
            builder.OpenElement(62, "label");
            builder.AddAttribute(63, "class", "form-label");
            builder.AddContent(64, L.T("auth.email"));
            builder.CloseElement();
            builder.AddMarkupContent(65, "\r\n                ");
            builder.OpenElement(66, "input");
            builder.AddAttribute(67, "type", "email");
            builder.AddAttribute(68, "class", "form-input");
            builder.AddAttribute(69, "placeholder", "ejemplo@correo.com");
            // BindConverter.FormatValue turns the stored email into the attribute value, so each
            // render writes back whatever the field holds.
            builder.AddAttribute(70, "value", BindConverter.FormatValue(email));
            // The binder runs on the DOM change event, which fires when the input is committed
            // rather than on each keystroke. The assignment stores the converted string as given.
            builder.AddAttribute(71, "onchange", EventCallback.Factory.CreateBinder(this, value => email = value!, email));
            // Tells the renderer that this onchange handler updates the value attribute, so it
            // keeps the DOM value and the stored email consistent when the handler runs.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(72, "button");
            builder.AddAttribute(73, "type", "button");
            builder.AddAttribute(74, "class", "btn-primary");
            // The handler is wrapped in an EventCallback bound to this component. The component
            // re-renders after the synchronous part of RegistrarClick, which shows the disabled
            // button and the in-progress label during the await. It renders again when the handler
            // finishes.
            builder.AddAttribute(75, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RegistrarClick));
            // Blazor emits a boolean attribute only when it is true. The button is therefore
            // disabled only while a request is pending, which blocks repeated clicks.
            builder.AddAttribute(76, "disabled", isRegistering);
            if (isRegistering)
            {
                builder.OpenElement(77, "span");
                builder.AddContent(78, L.T("auth.registrando"));
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(79, "span");
                builder.AddContent(80, L.T("auth.registrarme"));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(81, "\r\n            ");

            builder.OpenElement(82, "button");
            builder.AddAttribute(83, "type", "button");
            builder.AddAttribute(84, "class", "btn-secondary");
            builder.AddAttribute(85, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigationManager.NavigateTo("/login")));
            builder.AddContent(86, L.T("auth.yaTengoCuenta"));
            builder.CloseElement();
        }
        else
        {
            // After success, the only action offered is going to /login.
            builder.OpenElement(87, "button");
            builder.AddAttribute(88, "type", "button");
            builder.AddAttribute(89, "class", "btn-primary");
            builder.AddAttribute(90, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigationManager.NavigateTo("/login")));
            builder.AddContent(91, L.T("auth.ingresarSistema"));
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// If InitializeAsync does not complete synchronously, the page renders once before it finishes
    /// and again afterwards. L.T is therefore also called during that earlier render.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await L.InitializeAsync();
    }

    private async Task RegistrarClick()
    {
        if (string.IsNullOrWhiteSpace(email))
        {
            errorVisible = true;
            errorMessage = L.T("auth.debeIngresarEmail");
            return;
        }

        // The try covers both the request and the response handling. The finally block resets
        // isRegistering after success, failure and exception alike, which re-enables the button.
        try
        {
            isRegistering = true;
            errorVisible = false;
            successVisible = false;

            // Llamar al endpoint de registro
            var request = new RegistroRequest { Email = email };
            // The type argument tells DataService what to produce from the reply; a null result is
            // treated below as a failure.
            var response = await DataService.PostAsync<RegistroResponse>("api/registro", request);

            // Comparing with true treats a null response and Success == false the same way.
            // Example: { Success = true, Message = null } shows the localized
            // "auth.enviamosContrasena" text and hides the form. { Success = false, Message = "X"
            // } shows "X" as a warning and keeps the form so the user can retry.
            if (response?.Success == true)
            {
                successVisible = true;
                successMessage = response.Message ?? L.T("auth.enviamosContrasena");
            }
            else
            {
                errorVisible = true;
                // With a null response, response?.Message is null too, so the generic
                // "auth.errorRegistrar" text is used.
                errorMessage = response?.Message ?? L.T("auth.errorRegistrar");
            }
        }
        catch (Exception)
        {
            // Any exception from the call or the lookups is reduced to one localized message; its
            // details are neither shown nor kept.
            errorVisible = true;
            errorMessage = L.T("auth.errorProcesar");
        }
        finally
        {
            isRegistering = false;
        }
    }

    // Clases auxiliares para el request y response
    public class RegistroRequest
    {
        /// <summary>
        /// Defaults to an empty string so the object never carries a null email. RegistrarClick
        /// only builds it after rejecting blank input.
        /// </summary>
        public string Email { get; set; } = "";
    }

    /// <summary>
    /// Shape of the registration reply. Success chooses the branch in RegistrarClick, and Message,
    /// when present, replaces the default localized text.
    /// </summary>
    public class RegistroResponse
    {
        public bool Success { get; set; }
        /// <summary>
        /// This page never reads ErrorType; only Success and Message affect what is shown.
        /// </summary>
        public string? ErrorType { get; set; }
        public string? Message { get; set; }
    }
}
