/*
 * Builds the password-recovery page by hand on a RenderTreeBuilder: a page title, an inline
 * stylesheet, a navigation bar, a hero banner, and a fixed overlay card holding the email form.
 * Nothing here fetches data. What the card shows depends on the fields successVisible,
 * errorVisible, isProcessing, email and the two message strings, which RecuperarClick sets. Each
 * click on the send button runs RecuperarClick and then renders again through this same tree, so
 * the form, the alerts and the button label follow the request as it moves from idle to pending to
 * done. All visible text comes from L.T with an auth.* key, except the email placeholder.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen.Blazor;
using Dalbeto.UI.Shared;

namespace Dalbeto.UI.Pages
{
    [Layout(typeof(EmptyLayout))]
    [Route("/olvido")]
    public partial class Olvido : ComponentBase
    {
        /// <summary>
        /// Emitted as raw markup on every render, so the selectors below apply to the classes this
        /// component writes. The hero's 70px top margin and calc(100vh - 70px) height leave room
        /// for the fixed navbar. The overlay's z-index of 2000 places it above the navbar's 1000.
        /// Below 768px wide, the media query shrinks the headings, the card padding and the navbar
        /// padding.
        /// </summary>
        private const string PageStyle = """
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

                .olvido-modal {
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

                .olvido-modal-content {
                    background: white;
                    padding: 2.5rem;
                    border-radius: 16px;
                    max-width: 500px;
                    width: 90%;
                    position: relative;
                    box-shadow: 0 20px 60px rgba(0,0,0,0.3);
                    max-height: 80vh;
                    overflow-y: auto;
                }

                .olvido-modal-title {
                    font-size: 1.5rem;
                    font-weight: 600;
                    color: var(--text-dark);
                    margin-bottom: 0.5rem;
                    text-align: center;
                }

                .olvido-modal-subtitle {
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

                    .olvido-modal-content {
                        padding: 1.5rem;
                    }

                    .navbar-container {
                        padding: 0 1rem;
                    }
                }
            </style>
            """;

        /// <summary>
        /// The integer passed with each frame is its sequence number, and the diff uses it to match
        /// frames between renders. Each number is a fixed literal, unique within the method, and
        /// rising through the code. The two conditional branches use separate ranges: 54–59 for the
        /// alerts, 60–86 for the form and 87–91 for the post-success button. When a branch flips,
        /// the diff removes one set of frames and inserts the other instead of patching mismatched
        /// elements.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            // PageTitle takes its text as a ChildContent RenderFragment. The lambda runs on each
            // render and reads L.T again, and its frames continue the same numbering with 2 and 3.
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
            {
                title.AddContent(2, L.T("auth.recuperarContrasena"));
                title.AddContent(3, " - TSOnline");
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(4, "\r\n\r\n");
            // AddMarkupContent inserts the string as raw HTML, so the style tags reach the DOM as
            // an element. AddContent would escape them and show them as visible text.
            builder.AddMarkupContent(5, PageStyle);

            // NAV
            builder.OpenElement(6, "nav");
            builder.AddAttribute(7, "class", "navbar");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "navbar-container");
            // The logo anchor is fixed markup with no bound values, so it is emitted as one markup
            // frame rather than opened element by element.
            builder.AddMarkupContent(10, "<a href=\"/login\" class=\"navbar-logo\"><img src=\"/images/logo.png\" alt=\"Callano Logo\"></a>\r\n        ");
            // A horizontal Radzen stack with a 1rem gap holds three small buttons. Each one
            // navigates to a fixed route through NavigationManager.
            builder.OpenComponent<RadzenStack>(11);
            builder.AddComponentParameter(12, "Orientation", Radzen.Orientation.Horizontal);
            builder.AddComponentParameter(13, "Gap", "1rem");
            builder.AddAttribute(14, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<RadzenButton>(15);
                stack.AddComponentParameter(16, "Text", L.T("auth.funcionalidades"));
                stack.AddComponentParameter(17, "ButtonStyle", Radzen.ButtonStyle.Light);
                stack.AddComponentParameter(18, "Size", Radzen.ButtonSize.Small);
                // The factory receives this as the receiver, so the component is asked to render
                // again after the click. Navigating away normally replaces the page anyway.
                stack.AddComponentParameter(19, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigationManager.NavigateTo("/funcionalidades")));
                stack.CloseComponent();
                stack.AddMarkupContent(20, "\r\n            ");
                stack.OpenComponent<RadzenButton>(21);
                stack.AddComponentParameter(22, "Text", L.T("auth.precios"));
                stack.AddComponentParameter(23, "ButtonStyle", Radzen.ButtonStyle.Light);
                stack.AddComponentParameter(24, "Size", Radzen.ButtonSize.Small);
                stack.AddComponentParameter(25, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigationManager.NavigateTo("/precios")));
                stack.CloseComponent();
                stack.AddMarkupContent(26, "\r\n            ");
                stack.OpenComponent<RadzenButton>(27);
                stack.AddComponentParameter(28, "Text", L.T("auth.ingresar"));
                stack.AddComponentParameter(29, "ButtonStyle", Radzen.ButtonStyle.Primary);
                stack.AddComponentParameter(30, "Size", Radzen.ButtonSize.Small);
                // Only this button uses the Primary style. It goes to /login, the same route as
                // the logo link and the two "back" buttons further down.
                stack.AddComponentParameter(31, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigationManager.NavigateTo("/login")));
                stack.CloseComponent();
            }));
            // The closes run innermost first: the stack component, then the navbar-container div,
            // then the nav element. This mirrors the opens in reverse.
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(32, "\r\n\r\n\r\n");

            // HERO SECTION
            builder.OpenElement(33, "section");
            // The hero repeats the recovery title under the navbar. The background image and
            // gradient come from the .hero rule in PageStyle.
            builder.AddAttribute(34, "class", "hero");
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "hero-content");
            builder.OpenElement(37, "h1");
            builder.AddContent(38, L.T("auth.recuperarContrasena"));
            builder.CloseElement();
            builder.AddMarkupContent(39, "\r\n        ");
            builder.OpenElement(40, "p");
            builder.AddContent(41, L.T("auth.teEnviaremosContrasena"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(42, "\r\n\r\n\r\n");

            // MODAL RECUPERAR CONTRASEÑA
            builder.OpenElement(43, "div");
            // The overlay is rendered on every pass, with no flag around it. It sits fixed over
            // the whole viewport, so the card is always shown centred.
            builder.AddAttribute(44, "class", "olvido-modal");
            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "olvido-modal-content");
            builder.OpenElement(47, "h2");
            builder.AddAttribute(48, "class", "olvido-modal-title");
            builder.AddContent(49, L.T("auth.recuperarContrasena"));
            builder.CloseElement();
            builder.AddMarkupContent(50, "\r\n        ");
            builder.OpenElement(51, "p");
            builder.AddAttribute(52, "class", "olvido-modal-subtitle");
            builder.AddContent(53, L.T("auth.ingresaEmailRecuperar"));
            builder.CloseElement();

            // Success and error alerts are separate blocks with their own flags. In practice at
            // most one shows, for two reasons. A request sets only one of them, after clearing
            // both. A validation failure can only come from the form, which is hidden once
            // successVisible is true.
            if (successVisible)
            {
                builder.OpenElement(54, "div");
                builder.AddAttribute(55, "class", "alert-success");
                // AddContent escapes the text. A Message returned by the server is therefore
                // displayed as plain text, not parsed as HTML.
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

            // Before success, the card shows the email field, the send button and a back link.
            // After success, all three are replaced by the single button in the else branch.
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
                // This line, the binder on the next line and SetUpdatesAttributeName form a
                // two-way binding on the field email. BindConverter formats the current value. The
                // binder writes the input's value back to email on each change event, not on each
                // keystroke. SetUpdatesAttributeName tells the renderer that the event updates
                // "value", so the DOM and the field stay in step.
                builder.AddAttribute(70, "value", BindConverter.FormatValue(email));
                builder.AddAttribute(71, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => email = value, email));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(72, "button");
                builder.AddAttribute(73, "type", "button");
                builder.AddAttribute(74, "class", "btn-primary");
                // RecuperarClick is wrapped with this as the receiver. Because the handler is
                // async, the component renders once when it first yields at the PostAsync await,
                // which shows the pending label and the disabled button. It renders again when the
                // handler finishes.
                builder.AddAttribute(75, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RecuperarClick));
                // A boolean attribute value makes the renderer write disabled when true and leave
                // it out when false. While isProcessing is true, a second click cannot start a
                // second request.
                builder.AddAttribute(76, "disabled", isProcessing);
                // The label swaps with isProcessing. Each span has its own sequence numbers, 77–78
                // and 79–80, so the diff treats them as distinct frames.
                if (isProcessing)
                {
                    builder.OpenElement(77, "span");
                    builder.AddContent(78, L.T("auth.enviando"));
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(79, "span");
                    builder.AddContent(80, L.T("auth.enviarContrasena"));
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(81, "\r\n            ");

                // The secondary button only navigates. Whatever email was typed is left in the
                // field.
                builder.OpenElement(82, "button");
                builder.AddAttribute(83, "type", "button");
                builder.AddAttribute(84, "class", "btn-secondary");
                builder.AddAttribute(85, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigationManager.NavigateTo("/login")));
                builder.AddContent(86, L.T("auth.volverLogin"));
                builder.CloseElement();
            }
            else
            {
                // Once successVisible is true, this is the only action left in the card. Returning
                // to the form would need successVisible cleared, and nothing in this code clears
                // it.
                builder.OpenElement(87, "button");
                builder.AddAttribute(88, "type", "button");
                builder.AddAttribute(89, "class", "btn-primary");
                builder.AddAttribute(90, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigationManager.NavigateTo("/login")));
                builder.AddContent(91, L.T("auth.ingresarSistema"));
                builder.CloseElement();
            }

            // Closes the olvido-modal-content div and then the olvido-modal div, balancing the two
            // opens at 341 and 343.
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// The payload RecuperarClick passes to DataService.PostAsync. Email is copied from the
        /// bound field as typed, with no trimming.
        /// </summary>
        public class OlvidoRequest
        {
            public string Email { get; set; }
        }

        /// <summary>
        /// The result type read by RecuperarClick. Only Success equal to true counts as success.
        /// False, or a null response, goes to the error path. A non-null Message replaces the
        /// fallback text in whichever alert is shown.
        /// </summary>
        public class OlvidoResponse
        {
            public bool Success { get; set; }
            public string ErrorType { get; set; }
            public string Message { get; set; }
        }
    }
}
