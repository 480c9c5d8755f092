/*
 * The page at /ingresar asks an operator for a key and signs them in. While it initializes, it
 * loads localized texts. It then draws a hero banner with a modal on top that holds a warning
 * alert, a password box, a submit button and a back button. Pressing Enter in the box or clicking
 * the button both lead to IngresarSistema, which rejects a blank key and calls
 * AuthService.ValidateOperador. On success it writes the token and some claim values to browser
 * localStorage and navigates to the root. The fields clave, showAlert and isLoading are written by
 * the handlers and read by the render tree on each render.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using Dalbeto.UI.Services;
using Dalbeto.UI.Shared;

namespace Dalbeto.UI.Pages;

/// <summary>
/// Binds the page to /ingresar and renders it inside EmptyLayout instead of the app's default
/// layout.
/// </summary>
[Layout(typeof(EmptyLayout))]
[Route("/ingresar")]
public class Ingresar : ComponentBase
{
    /// <summary>
    /// Every visible text goes through L.T(key). Blazor renders once while OnInitializedAsync is
    /// still awaiting and again when it finishes, so texts looked up after InitializeAsync replace
    /// the first render's.
    /// </summary>
    [Inject] private ILocalizationService L { get; set; } = default!;
    [Inject] private NotificationService NotificationService { get; set; } = default!;
    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
    [Inject] private NavigationManager NavigationManager { get; set; } = default!;
    [Inject] private IDataService DataService { get; set; } = default!;
    [Inject] private IAuthService AuthService { get; set; } = default!;

    /// <summary>
    /// Holds the typed key through the two-way binding on RadzenPassword. IngresarSistema reads it,
    /// and no shown code clears it after an attempt.
    /// </summary>
    private string clave = "";
    /// <summary>
    /// Drives the Visible parameter of the warning alert. It is reset to false when each server
    /// attempt starts and set to true only when the response is not a success with a token.
    /// </summary>
    private bool showAlert = false;
    /// <summary>
    /// Feeds the submit button's IsBusy, so the button shows BusyText from just before the server
    /// call until the finally block.
    /// </summary>
    private bool isLoading = false;

    protected override async Task OnInitializedAsync()
    {
        // After a restart with the company already chosen this is the first screen, so the texts
        // are loaded here as on the other pages.
        await L.InitializeAsync();
    }

    /// <summary>
    /// Sequence numbers 0 to 64 identify each frame when Blazor diffs renders. A new frame needs
    /// its own number that keeps the order increasing and does not reuse an existing one.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<Microsoft.AspNetCore.Components.Web.PageTitle>(0);
        __builder.AddAttribute(1, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            // The page title is the localized title text followed by a fixed suffix.
            __builder2.AddContent(2, L.T("ingresar.titulo"));
            __builder2.AddContent(3, " - TSOnline");
        }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(4, "\r\n\r\n");
        // A style element in the body applies to the whole document while the page is shown,
        // including the reset of margins and the body font. The modal is fixed and full-screen at
        // z-index 2000, above the navbar's 1000, and the hero's 70px top margin keeps it clear of
        // the fixed navbar.
        __builder.AddMarkupContent(5, "<style>\r\n    :root {\r\n        --primary-color: #2563eb;\r\n        --primary-dark: #1e40af;\r\n        --secondary-color: #10b981;\r\n        --accent-color: #8b5cf6;\r\n        --text-dark: #1f2937;\r\n        --text-light: #6b7280;\r\n        --bg-light: #f9fafb;\r\n    }\r\n\r\n    * {\r\n        margin: 0;\r\n        padding: 0;\r\n        box-sizing: border-box;\r\n    }\r\n\r\n    body {\r\n        font-family: -apple-system, BlinkMacSystemFont, \"Segoe UI\", Roboto, \"Helvetica Neue\", Arial, sans-serif;\r\n        overflow-x: hidden;\r\n    }\r\n\r\n    .navbar {\r\n        position: fixed;\r\n        top: 0;\r\n        width: 100%;\r\n        background: white;\r\n        box-shadow: 0 1px 3px rgba(0,0,0,0.1);\r\n        z-index: 1000;\r\n        padding: 0.75rem 0;\r\n    }\r\n\r\n    .navbar-container {\r\n        max-width: 1200px;\r\n        margin: 0 auto;\r\n        display: flex;\r\n        justify-content: space-between;\r\n        align-items: center;\r\n        padding: 0 2rem;\r\n    }\r\n\r\n    .navbar-logo {\r\n        display: flex;\r\n        align-items: center;\r\n        text-decoration: none;\r\n    }\r\n\r\n    .navbar-logo img {\r\n        height: 35px;\r\n        width: auto;\r\n        display: block;\r\n        vertical-align: middle;\r\n    }\r\n\r\n    .hero {\r\n        margin-top: 70px;\r\n        padding: 5rem 2rem;\r\n        background: linear-gradient(135deg, rgba(37, 99, 235, 0.4) 0%, rgba(30, 64, 175, 0.5) 100%),\r\n                    url('/images/login-business.jpg') center/cover no-repeat;\r\n        color: white;\r\n        text-align: center;\r\n        min-height: calc(100vh - 70px);\r\n        display: flex;\r\n        align-items: center;\r\n        justify-content: center;\r\n        position: relative;\r\n    }\r\n\r\n    .hero::before {\r\n        content: '';\r\n        position: absolute;\r\n        top: 0;\r\n        left: 0;\r\n        width: 100%;\r\n        height: 100%;\r\n        background: rgba(0, 0, 0, 0.15);\r\n        z-index: 0;\r\n    }\r\n\r\n    .hero-content {\r\n        max-width: 900px;\r\n        margin: 0 auto;\r\n        position: relative;\r\n        z-index: 1;\r\n    }\r\n\r\n    .hero h1 {\r\n        font-size: 3rem;\r\n        margin-bottom: 1rem;\r\n        font-weight: 700;\r\n        line-height: 1.2;\r\n    }\r\n\r\n    .hero p {\r\n        font-size: 1.25rem;\r\n        opacity: 0.95;\r\n        line-height: 1.6;\r\n    }\r\n\r\n    .login-modal {\r\n        position: fixed;\r\n        top: 0;\r\n        left: 0;\r\n        width: 100%;\r\n        height: 100%;\r\n        background: rgba(0,0,0,0.6);\r\n        display: flex;\r\n        justify-content: center;\r\n        align-items: center;\r\n        z-index: 2000;\r\n        backdrop-filter: blur(4px);\r\n    }\r\n\r\n    .login-modal-content {\r\n        background: white;\r\n        padding: 2.5rem;\r\n        border-radius: 16px;\r\n        max-width: 450px;\r\n        width: 90%;\r\n        position: relative;\r\n        box-shadow: 0 20px 60px rgba(0,0,0,0.3);\r\n    }\r\n\r\n    .modal-title {\r\n        font-size: 1.5rem;\r\n        font-weight: 600;\r\n        color: var(--text-dark);\r\n        margin-bottom: 0.5rem;\r\n        text-align: center;\r\n    }\r\n\r\n    .modal-subtitle {\r\n        font-size: 0.95rem;\r\n        color: var(--text-light);\r\n        margin-bottom: 1.5rem;\r\n        text-align: center;\r\n    }\r\n\r\n    .form-group {\r\n        margin-bottom: 1.25rem;\r\n    }\r\n\r\n    .form-label {\r\n        display: block;\r\n        font-weight: 500;\r\n        color: var(--text-dark);\r\n        margin-bottom: 0.5rem;\r\n        font-size: 0.95rem;\r\n    }\r\n\r\n    .btn-secondary {\r\n        width: 100%;\r\n        background: white;\r\n        color: var(--text-light);\r\n        border: none;\r\n        padding: 0.75rem 1rem;\r\n        border-radius: 12px;\r\n        font-weight: 500;\r\n        font-size: 0.9rem;\r\n        cursor: pointer;\r\n        transition: all 0.3s;\r\n        margin-top: 0.75rem;\r\n    }\r\n\r\n    .btn-secondary:hover {\r\n        color: var(--primary-color);\r\n        background: var(--bg-light);\r\n    }\r\n\r\n    @media (max-width: 768px) {\r\n        .hero h1 {\r\n            font-size: 2rem;\r\n        }\r\n\r\n        .login-modal-content {\r\n            padding: 1.5rem;\r\n            margin: 1rem;\r\n        }\r\n    }\r\n</style>\r\n\r\n\r\n");
        // The logo links to /login, which is a different target from the back button's
        // /vista-permisos-empresas.
        __builder.AddMarkupContent(6, "<nav class=\"navbar\"><div class=\"navbar-container\"><a href=\"/login\" class=\"navbar-logo\"><img src=\"/images/logo.png\" alt=\"Brightline Logo\"></a></div></nav>\r\n\r\n\r\n");
        __builder.OpenElement(7, "section");
        __builder.AddAttribute(8, "class", "hero");
        __builder.OpenElement(9, "div");
        __builder.AddAttribute(10, "class", "hero-content");
        __builder.OpenElement(11, "h1");
        __builder.AddContent(12, L.T("ingresar.bienvenido"));
        __builder.CloseElement();
        __builder.AddMarkupContent(13, "\r\n        ");
        __builder.OpenElement(14, "p");
        __builder.AddContent(15, L.T("ingresar.instrucciones"));
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(16, "\r\n\r\n\r\n");
        // The modal has no condition around it, so it is always shown over the hero on this page.
        __builder.OpenElement(17, "div");
        __builder.AddAttribute(18, "class", "login-modal");
        __builder.OpenElement(19, "div");
        __builder.AddAttribute(20, "class", "login-modal-content");
        __builder.OpenElement(21, "h2");
        __builder.AddAttribute(22, "class", "modal-title");
        __builder.AddContent(23, L.T("ingresar.claveOperador"));
        __builder.CloseElement();
        __builder.AddMarkupContent(24, "\r\n        ");
        __builder.OpenElement(25, "p");
        __builder.AddAttribute(26, "class", "modal-subtitle");
        __builder.AddContent(27, L.T("ingresar.ingresaClave"));
        __builder.CloseElement();
        __builder.AddMarkupContent(28, "\r\n\r\n        ");
        // With AllowClose false, the user cannot dismiss the alert; it hides only when the next
        // server attempt sets showAlert to false.
        __builder.OpenComponent<RadzenAlert>(29);
        __builder.AddComponentParameter(30, "AlertStyle", Radzen.AlertStyle.Warning);
        __builder.AddComponentParameter(31, "Text", (object)L.T("ingresar.contrasenaIncorrecta"));
        __builder.AddComponentParameter(32, "Visible", (object)showAlert);
        __builder.AddComponentParameter(33, "AllowClose", false);
        __builder.AddComponentParameter(34, "Style", "margin-bottom: 1rem;");
        __builder.CloseComponent();
        __builder.AddMarkupContent(35, "\r\n\r\n        ");
        __builder.OpenElement(36, "div");
        __builder.AddAttribute(37, "class", "form-group");
        __builder.OpenElement(38, "label");
        __builder.AddAttribute(39, "class", "form-label");
        __builder.AddContent(40, L.T("ingresar.contrasena"));
        __builder.CloseElement();
        __builder.AddMarkupContent(41, "\r\n            ");
        __builder.OpenComponent<RadzenPassword>(42);
        __builder.AddComponentParameter(43, "Style", "width: 100%");
        __builder.AddComponentParameter(44, "Name", "Clave");
        __builder.AddComponentParameter(45, "Placeholder", (object)L.T("ingresar.ingreseSuContrasena"));
        // Key presses in the password box go to OnKeyDown, which acts only on Enter.
        __builder.AddComponentParameter(46, "onkeydown", (object)EventCallback.Factory.Create<KeyboardEventArgs>((object)this, new System.Func<KeyboardEventArgs, Task>(OnKeyDown)));
        __builder.AddComponentParameter(47, "Value", (object)clave);
        // Value, ValueChanged and ValueExpression together form the two-way binding, so each value
        // change the box reports is written into clave.
        __builder.AddComponentParameter(48, "ValueChanged", (object)EventCallback.Factory.Create<string>((object)this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback<string>((object)this, __value => clave = __value, clave)));
        __builder.AddComponentParameter(49, "ValueExpression", (object)((System.Linq.Expressions.Expression<Func<string>>)(() => clave)));
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.AddMarkupContent(50, "\r\n\r\n        ");
        __builder.OpenComponent<RadzenButton>(51);
        __builder.AddComponentParameter(52, "ButtonStyle", Radzen.ButtonStyle.Primary);
        __builder.AddComponentParameter(53, "Icon", "login");
        __builder.AddComponentParameter(54, "Text", (object)L.T("ingresar.ingresar"));
        // A click ignores the mouse arguments and calls IngresarClick, which runs the same path as
        // Enter.
        __builder.AddComponentParameter(55, "Click", (object)EventCallback.Factory.Create<MouseEventArgs>((object)this, new System.Func<Task>(IngresarClick)));
        __builder.AddComponentParameter(56, "Style", "width: 100%; padding: 1rem; border-radius: 12px; font-weight: 600;");
        // While isLoading is true, the button shows the localized "ingresando" text.
        __builder.AddComponentParameter(57, "IsBusy", (object)isLoading);
        __builder.AddComponentParameter(58, "BusyText", (object)L.T("ingresar.ingresando"));
        __builder.CloseComponent();
        __builder.AddMarkupContent(59, "\r\n\r\n        ");
        __builder.OpenElement(60, "button");
        __builder.AddAttribute(61, "class", "btn-secondary");
        // This is a plain HTML button whose handler is synchronous and only navigates. It does not
        // read clave or call the server.
        __builder.AddAttribute(62, "onclick", EventCallback.Factory.Create<MouseEventArgs>((object)this, new System.Action(VolverEmpresas)));
        __builder.AddMarkupContent(63, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\" style=\"margin-right: 0.5rem; vertical-align: middle;\"><line x1=\"19\" y1=\"12\" x2=\"5\" y2=\"12\"></line>\r\n                <polyline points=\"12 19 5 12 12 5\"></polyline></svg>\r\n            ");
        __builder.AddContent(64, L.T("ingresar.volverSeleccionarEmpresa"));
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
    }

    private async Task OnKeyDown(KeyboardEventArgs args)
    {
        // Any key other than Enter falls through and does nothing.
        if (args.Key == "Enter")
        {
            // Waits 50 ms before reading clave. This leaves room for the password's value update,
            // which arrives through its own event, to reach clave before IngresarSistema reads it.
            await Task.Delay(50);
            await IngresarSistema();
        }
    }

    private async Task IngresarClick()
    {
        await IngresarSistema();
    }

    private async Task IngresarSistema()
    {
        // Null, empty and whitespace-only keys, such as "   ", get a warning notification and an
        // early return. No server call is made, and isLoading and showAlert stay as they were.
        if (string.IsNullOrWhiteSpace(clave))
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Warning,
                Summary = L.T("common.validacion"),
                Detail = L.T("ingresar.debeIngresarClave")
            });
            return;
        }

        try
        {
            // Setting the flags and calling StateHasChanged before the await makes the busy button
            // appear and any earlier alert disappear while the call is pending.
            isLoading = true;
            showAlert = false;
            StateHasChanged();

            // The app's auth service checks the key and keeps the operator's token and claims where
            // the data service and the global state read them.
            var response = await AuthService.ValidateOperador(clave);

            // Both conditions must hold: a null response, Success false, or Success true with a
            // null or empty Token all go to the else branch and show the alert.
            if (response?.Success == true && !string.IsNullOrEmpty(response.Token))
            {
                // Guardar token
                await JSRuntime.InvokeVoidAsync("localStorage.setItem", "auth_token", response.Token);

                // Marcar como logueado
                await JSRuntime.InvokeVoidAsync("localStorage.setItem", "logueado", "1");

                // Guardar datos del usuario
                if (response.Claims != null)
                {
                    // Numeric ids are stored as decimal strings, for example OperadorId 42 becomes
                    // "42". Null names and images are stored as empty strings. Of the claims, only
                    // these four are written here.
                    await JSRuntime.InvokeVoidAsync("localStorage.setItem", "operador_id", response.Claims.OperadorId.ToString());
                    await JSRuntime.InvokeVoidAsync("localStorage.setItem", "operador_nombre", response.Claims.OperadorNombre ?? "");
                    await JSRuntime.InvokeVoidAsync("localStorage.setItem", "categoria_id", response.Claims.CategoriaId.ToString());
                    await JSRuntime.InvokeVoidAsync("localStorage.setItem", "empresa_imagen", response.Claims.EmpresaImagen ?? "");
                }

                // Navegar a home
                NavigationManager.NavigateTo("/", forceLoad: false);
            }
            else
            {
                // A rejected key only shows the alert. clave keeps its value, so the user can
                // correct it and try again.
                showAlert = true;
            }
        }
        catch (Exception)
        {
            // Any exception lands here, including one from a localStorage write. Writes that
            // finished before the failure stay in storage, and no navigation happens.
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("ingresar.errorAlIngresar")
            });
        }
        finally
        {
            // Runs on every path after the empty-key check, including after NavigateTo, so the
            // button never stays busy after an error or a rejected key.
            isLoading = false;
            StateHasChanged();
        }
    }

    private void VolverEmpresas()
    {
        // Client-side navigation to /vista-permisos-empresas. Nothing in localStorage is touched.
        NavigationManager.NavigateTo("/vista-permisos-empresas", forceLoad: false);
    }

    #region DTOs

    /// <summary>
    /// Request shape with a single key field that defaults to an empty string.
    /// </summary>
    public class ValidateOperadorRequest
    {
        public string Clave { get; set; } = "";
    }

    /// <summary>
    /// Response shape with the same Success, Token and Claims members that IngresarSistema reads,
    /// plus an Error text that this page does not display.
    /// </summary>
    public class SelectOperadorResponse
    {
        public bool Success { get; set; }
        public string? Error { get; set; }
        public string? Token { get; set; }
        public UserClaimsDto? Claims { get; set; }
    }

    /// <summary>
    /// Claim values for the signed-in operator. The optional ids are nullable longs, so a missing
    /// id stays null instead of becoming 0. IngresarSistema stores only OperadorId, OperadorNombre,
    /// CategoriaId and EmpresaImagen from a claims object.
    /// </summary>
    public class UserClaimsDto
    {
        public long UserId { get; set; }
        public string? UserName { get; set; }
        public long EmpresaId { get; set; }
        public string? EmpresaNombre { get; set; }
        public string? EmpresaImagen { get; set; }
        public long OperadorId { get; set; }
        public string? OperadorNombre { get; set; }
        public long CategoriaId { get; set; }
        public long? PuestoVentaId { get; set; }
        public long? DepositoId { get; set; }
        public long? ListaPreciosId { get; set; }
        public long? MonedaId { get; set; }
        public List<string>? Permisos { get; set; }
    }

    #endregion
}
