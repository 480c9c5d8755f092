/*
 * Renders a company picker: on initialization it prepares the localization service, fetches the
 * company list from "api/empresas", and shows it in a modal over a hero banner. A single click
 * records a selection. A double click, or the primary button, confirms it by writing empresa_id,
 * empresa_nombre and empresa_provincia into browser localStorage and then doing a full page load
 * of "/ingresar". The delete icon asks the browser for confirmation, calls the delete endpoint,
 * and on success drops the item from the in-memory list. The isLoading, isSelecting and
 * selectedEmpresa fields are shared between the handlers and the render method, deciding which
 * block is drawn and whether the confirm button is enabled.
 */
#pragma warning disable 1591

namespace Dalbeto.UI.Pages
{
    #line hidden
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Components;
#nullable restore
    using Radzen;
    using Radzen.Blazor;
    using Microsoft.JSInterop;
    using System.Net.Http;
    using Dalbeto.UI.Services;
    using Blazored.LocalStorage;

    /// <summary>
    /// The page is reached at "/vista-permisos-empresas" and is wrapped in EmptyLayout, so it draws
    /// its own fixed navbar and hero section below.
    /// </summary>
    [global::Microsoft.AspNetCore.Components.LayoutAttribute(typeof(Dalbeto.UI.Shared.EmptyLayout))]
    [global::Microsoft.AspNetCore.Components.RouteAttribute("/vista-permisos-empresas")]
    public class VistaPermisosEmpresas : global::Microsoft.AspNetCore.Components.ComponentBase
    {
        #pragma warning disable 1998
        /// <summary>
        /// Builds the whole page on every render from the current field values. The integer
        /// sequence numbers identify source positions for Blazor's diffing, so they must stay fixed
        /// per position. That is why each loop iteration reuses the same numbers 29 to 50 rather
        /// than counting up.
        /// </summary>
        protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // PageTitle sets the browser tab title to the localized "titulo" text while this page
            // is mounted.
            __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Web.PageTitle>(0);
            __builder.AddAttribute(1, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.AddContent(2, L.T("vistaPermisosEmpresas.titulo"));
            }
            ));
            __builder.CloseComponent();
            __builder.AddMarkupContent(3, "\r\n\r\n");
            // The style element is emitted into the document, so its rules for :root, * and body
            // apply to the whole document while the page is shown, not just to this component's
            // markup.
            __builder.AddMarkupContent(4, "<style>\r\n    :root {\r\n        --primary-color: #2563eb;\r\n        --primary-dark: #1e40af;\r\n        --secondary-color: #10b981;\r\n        --accent-color: #8b5cf6;\r\n        --text-dark: #1f2937;\r\n        --text-light: #6b7280;\r\n        --bg-light: #f9fafb;\r\n    }\r\n\r\n    * {\r\n        margin: 0;\r\n        padding: 0;\r\n        box-sizing: border-box;\r\n    }\r\n\r\n    body {\r\n        font-family: -apple-system, BlinkMacSystemFont, \"Segoe UI\", Roboto, \"Helvetica Neue\", Arial, sans-serif;\r\n        overflow-x: hidden;\r\n    }\r\n\r\n    .navbar {\r\n        position: fixed;\r\n        top: 0;\r\n        width: 100%;\r\n        background: white;\r\n        box-shadow: 0 1px 3px rgba(0,0,0,0.1);\r\n        z-index: 1000;\r\n        padding: 0.75rem 0;\r\n    }\r\n\r\n    .navbar-container {\r\n        max-width: 1200px;\r\n        margin: 0 auto;\r\n        display: flex;\r\n        justify-content: space-between;\r\n        align-items: center;\r\n        padding: 0 2rem;\r\n    }\r\n\r\n    .navbar-logo {\r\n        display: flex;\r\n        align-items: center;\r\n        text-decoration: none;\r\n    }\r\n\r\n    .navbar-logo img {\r\n        height: 45px;\r\n        width: auto;\r\n        display: block;\r\n        vertical-align: middle;\r\n    }\r\n\r\n    .hero {\r\n        margin-top: 70px;\r\n        padding: 5rem 2rem;\r\n        background: linear-gradient(135deg, rgba(37, 99, 235, 0.4) 0%, rgba(30, 64, 175, 0.5) 100%),\r\n                    url('/images/login-business.jpg') center/cover no-repeat;\r\n        color: white;\r\n        text-align: center;\r\n        min-height: calc(100vh - 70px);\r\n        display: flex;\r\n        align-items: center;\r\n        justify-content: center;\r\n        position: relative;\r\n    }\r\n\r\n    .hero::before {\r\n        content: '';\r\n        position: absolute;\r\n        top: 0;\r\n        left: 0;\r\n        width: 100%;\r\n        height: 100%;\r\n        background: rgba(0, 0, 0, 0.15);\r\n        z-index: 0;\r\n    }\r\n\r\n    .hero-content {\r\n        max-width: 900px;\r\n        margin: 0 auto;\r\n        position: relative;\r\n        z-index: 1;\r\n    }\r\n\r\n    .hero h1 {\r\n        font-size: 3rem;\r\n        margin-bottom: 1rem;\r\n        font-weight: 700;\r\n        line-height: 1.2;\r\n    }\r\n\r\n    .hero p {\r\n        font-size: 1.25rem;\r\n        opacity: 0.95;\r\n        line-height: 1.6;\r\n    }\r\n\r\n    .empresas-modal {\r\n        position: fixed;\r\n        top: 0;\r\n        left: 0;\r\n        width: 100%;\r\n        height: 100%;\r\n        background: rgba(0,0,0,0.6);\r\n        display: flex;\r\n        justify-content: center;\r\n        align-items: center;\r\n        z-index: 2000;\r\n        backdrop-filter: blur(4px);\r\n    }\r\n\r\n    .empresas-modal-content {\r\n        background: white;\r\n        padding: 2.5rem;\r\n        border-radius: 16px;\r\n        max-width: 600px;\r\n        width: 90%;\r\n        position: relative;\r\n        box-shadow: 0 20px 60px rgba(0,0,0,0.3);\r\n        max-height: 80vh;\r\n        overflow-y: auto;\r\n    }\r\n\r\n    .empresas-modal-title {\r\n        font-size: 1.5rem;\r\n        font-weight: 600;\r\n        color: var(--text-dark);\r\n        margin-bottom: 1.5rem;\r\n        text-align: center;\r\n    }\r\n\r\n    .empresa-item {\r\n        display: flex;\r\n        justify-content: space-between;\r\n        align-items: center;\r\n        padding: 1rem 1.25rem;\r\n        background: var(--bg-light);\r\n        border-radius: 12px;\r\n        margin-bottom: 0.75rem;\r\n        cursor: pointer;\r\n        transition: all 0.3s;\r\n        border: 2px solid transparent;\r\n    }\r\n\r\n    .empresa-item:hover {\r\n        background: white;\r\n        border-color: var(--primary-color);\r\n        box-shadow: 0 4px 12px rgba(37, 99, 235, 0.15);\r\n    }\r\n\r\n    .empresa-item.selected {\r\n        background: white;\r\n        border-color: var(--primary-color);\r\n        box-shadow: 0 4px 12px rgba(37, 99, 235, 0.15);\r\n    }\r\n\r\n    .empresa-info {\r\n        flex: 1;\r\n    }\r\n\r\n    .empresa-nombre {\r\n        font-weight: 600;\r\n        color: var(--text-dark);\r\n        font-size: 1rem;\r\n        margin-bottom: 0.25rem;\r\n    }\r\n\r\n    .empresa-cuit {\r\n        color: var(--text-light);\r\n        font-size: 0.875rem;\r\n    }\r\n\r\n    .empresa-actions {\r\n        display: flex;\r\n        gap: 0.5rem;\r\n    }\r\n\r\n    .btn-delete {\r\n        background: none;\r\n        border: none;\r\n        color: #ef4444;\r\n        cursor: pointer;\r\n        padding: 0.5rem;\r\n        border-radius: 8px;\r\n        transition: all 0.3s;\r\n    }\r\n\r\n    .btn-delete:hover {\r\n        background: #fef2f2;\r\n    }\r\n\r\n    .modal-buttons {\r\n        display: flex;\r\n        gap: 1rem;\r\n        margin-top: 1.5rem;\r\n        justify-content: center;\r\n    }\r\n\r\n    .btn-primary {\r\n        background: linear-gradient(135deg, var(--primary-color) 0%, var(--primary-dark) 100%);\r\n        color: white;\r\n        border: none;\r\n        padding: 0.875rem 2rem;\r\n        border-radius: 12px;\r\n        font-weight: 600;\r\n        font-size: 1rem;\r\n        cursor: pointer;\r\n        transition: all 0.3s;\r\n    }\r\n\r\n    .btn-primary:hover:not(:disabled) {\r\n        transform: translateY(-2px);\r\n        box-shadow: 0 10px 20px rgba(37, 99, 235, 0.3);\r\n    }\r\n\r\n    .btn-primary:disabled {\r\n        opacity: 0.6;\r\n        cursor: not-allowed;\r\n    }\r\n\r\n    .btn-secondary {\r\n        background: white;\r\n        color: var(--primary-color);\r\n        border: 2px solid var(--primary-color);\r\n        padding: 0.875rem 2rem;\r\n        border-radius: 12px;\r\n        font-weight: 600;\r\n        font-size: 1rem;\r\n        cursor: pointer;\r\n        transition: all 0.3s;\r\n    }\r\n\r\n    .btn-secondary:hover {\r\n        background: var(--primary-color);\r\n        color: white;\r\n    }\r\n\r\n    .empty-message {\r\n        text-align: center;\r\n        padding: 2rem;\r\n        color: var(--text-light);\r\n    }\r\n\r\n    .loading-container {\r\n        display: flex;\r\n        justify-content: center;\r\n        padding: 2rem;\r\n    }\r\n\r\n    @media (max-width: 768px) {\r\n        .hero h1 {\r\n            font-size: 2rem;\r\n        }\r\n\r\n        .empresas-modal-content {\r\n            padding: 1.5rem;\r\n            margin: 1rem;\r\n        }\r\n\r\n        .modal-buttons {\r\n            flex-direction: column;\r\n        }\r\n    }\r\n</style>\r\n\r\n\r\n");
            // Static navbar whose only content is the logo, which links back to "/login".
            __builder.AddMarkupContent(5, "<nav class=\"navbar\"><div class=\"navbar-container\"><a href=\"/login\" class=\"navbar-logo\"><img src=\"/images/logo.png\" alt=\"Callano Logo\"></a></div></nav>\r\n\r\n\r\n");
            __builder.OpenElement(6, "section");
            __builder.AddAttribute(7, "class", "hero");
            __builder.OpenElement(8, "div");
            __builder.AddAttribute(9, "class", "hero-content");
            __builder.OpenElement(10, "h1");
            __builder.AddContent(11, L.T("vistaPermisosEmpresas.bienvenido"));
            __builder.CloseElement();
            __builder.AddMarkupContent(12, "\r\n        ");
            __builder.OpenElement(13, "p");
            __builder.AddContent(14, L.T("vistaPermisosEmpresas.seleccionaEmpresa"));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(15, "\r\n\r\n\r\n");
            __builder.OpenElement(16, "div");
            __builder.AddAttribute(17, "class", "empresas-modal");
            __builder.OpenElement(18, "div");
            __builder.AddAttribute(19, "class", "empresas-modal-content");
            __builder.OpenElement(20, "h2");
            __builder.AddAttribute(21, "class", "empresas-modal-title");
            __builder.AddContent(22, L.T("vistaPermisosEmpresas.seleccionarEmpresa"));
            __builder.CloseElement();
            // Exactly one of three blocks is drawn: a spinner while loading, one row per company
            // when the list has items, or the "sinEmpresas" message when the list is null or
            // empty. Because isLoading starts as true, the first render shows the spinner.
            if (isLoading)
            {
                __builder.OpenElement(23, "div");
                __builder.AddAttribute(24, "class", "loading-container");
                __builder.OpenComponent<global::Radzen.Blazor.RadzenProgressBarCircular>(25);
                __builder.AddComponentParameter(26, "ShowValue", false);
                __builder.AddComponentParameter(27, "Mode", ProgressBarMode.Indeterminate);
                __builder.AddComponentParameter(28, "Size", ProgressBarCircularSize.Medium);
                __builder.CloseComponent();
                __builder.CloseElement();
            }
            else if (empresas != null && empresas.Any())
            {
                foreach (var empresa in empresas)
                {
                    __builder.OpenElement(29, "div");
                    // The selected row is found by comparing Id values, not references. When
                    // selectedEmpresa is null, selectedEmpresa?.Id is null and never equals a long
                    // Id, so no row gets the "selected" class.
                    __builder.AddAttribute(30, "class", "empresa-item " + (selectedEmpresa?.Id == empresa.Id ? "selected" : ""));
                    // Each lambda captures that iteration's empresa, since C# gives a foreach
                    // variable a fresh binding per iteration. Each row's click therefore selects
                    // its own company.
                    __builder.AddAttribute(31, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => SelectEmpresa(empresa)));
                    // Browsers fire click events before dblclick, so SelectEmpresa runs first. The
                    // double-click handler then goes straight to confirming the selection.
                    __builder.AddAttribute(32, "ondblclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => SeleccionarEmpresaDirecto(empresa)));
                    __builder.OpenElement(33, "div");
                    __builder.AddAttribute(34, "class", "empresa-info");
                    __builder.OpenElement(35, "div");
                    __builder.AddAttribute(36, "class", "empresa-nombre");
                    __builder.AddContent(37, empresa.Nombre);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(38, "\r\n                        ");
                    __builder.OpenElement(39, "div");
                    __builder.AddAttribute(40, "class", "empresa-cuit");
                    __builder.AddContent(41, L.T("vistaPermisosEmpresas.cuit") + ": " + empresa.Cuit);
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(42, "\r\n                    ");
                    __builder.OpenElement(43, "div");
                    __builder.AddAttribute(44, "class", "empresa-actions");
                    __builder.OpenElement(45, "button");
                    __builder.AddAttribute(46, "class", "btn-delete");
                    __builder.AddAttribute(47, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => DeleteEmpresa(empresa)));
                    // Stops the delete button's click from bubbling to the row's onclick, so
                    // removing a company does not also select it.
                    global::Microsoft.AspNetCore.Components.Web.WebRenderTreeBuilderExtensions.AddEventStopPropagationAttribute(__builder, 48, "onclick", true);
                    __builder.AddAttribute(49, "title", L.T("vistaPermisosEmpresas.eliminar"));
                    __builder.AddMarkupContent(50, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><polyline points=\"3 6 5 6 21 6\"></polyline>\r\n                                <path d=\"M19 6v14a2 2 0 0 1-2 2H7a2 2 0 0 1-2-2V6m3 0V4a2 2 0 0 1 2-2h4a2 2 0 0 1 2 2v2\"></path></svg>");
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
            }
            else
            {
                __builder.OpenElement(51, "div");
                __builder.AddAttribute(52, "class", "empty-message");
                __builder.OpenElement(53, "p");
                __builder.AddContent(54, L.T("vistaPermisosEmpresas.sinEmpresas"));
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.OpenElement(55, "div");
            __builder.AddAttribute(56, "class", "modal-buttons");
            __builder.OpenElement(57, "button");
            __builder.AddAttribute(58, "class", "btn-secondary");
            // Adding a company leaves this page. See AgregarEmpresaClick.
            __builder.AddAttribute(59, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, AgregarEmpresaClick));
            __builder.AddContent(60, L.T("vistaPermisosEmpresas.agregarEmpresa"));
            __builder.CloseElement();
            __builder.AddMarkupContent(61, "\r\n            ");
            __builder.OpenElement(62, "button");
            __builder.AddAttribute(63, "class", "btn-primary");
            __builder.AddAttribute(64, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, SeleccionarClick));
            // The confirm button stays disabled until a row is selected, and again while a
            // selection is being saved. This keeps the button from starting a second save.
            __builder.AddAttribute(65, "disabled", selectedEmpresa == null || isSelecting);
            // The label switches to the "seleccionando" text while isSelecting is true.
            // SeleccionarClick forces a render for this before its interop calls.
            __builder.AddContent(66, isSelecting ? L.T("vistaPermisosEmpresas.seleccionando") : L.T("vistaPermisosEmpresas.seleccionar"));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(67, "\r\n\r\n");
        }
        #pragma warning restore 1998
#nullable restore

    /// <summary>
    /// Holds the rows shown in the modal. It starts as an empty list, and LoadEmpresas replaces it
    /// with the fetched list. DeleteEmpresa removes entries from it in place.
    /// </summary>
    private List<VistaPermisosEmpresaDto> empresas = new();
    /// <summary>
    /// The row chosen by click or double click. It is null until the user picks one, and
    /// DeleteEmpresa resets it to null when the selected company is deleted.
    /// </summary>
    private VistaPermisosEmpresaDto? selectedEmpresa = null;
    /// <summary>
    /// Starts true so the spinner appears before the fetch finishes. LoadEmpresas clears it in its
    /// finally block, whether the fetch succeeds or fails.
    /// </summary>
    private bool isLoading = true;
    /// <summary>
    /// True only while SeleccionarClick is writing to localStorage. It disables the confirm button
    /// and changes its label.
    /// </summary>
    private bool isSelecting = false;

    /// <summary>
    /// Localization is awaited before the fetch so L.T can resolve keys for any error notification
    /// LoadEmpresas raises. Blazor renders again when this method finishes, which is what replaces
    /// the spinner.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await L.InitializeAsync();
        await LoadEmpresas();
    }

    /// <summary>
    /// Fetches the list and falls back to an empty list when the service returns null. On an
    /// exception it shows an error notification and keeps the current list. It does not call
    /// StateHasChanged itself, so it relies on the render that follows OnInitializedAsync.
    /// </summary>
    private async Task LoadEmpresas()
    {
        try
        {
            isLoading = true;

            // Uses a relative path, which the data service resolves against its own base address.
            var result = await DataService.GetAsync<List<VistaPermisosEmpresaDto>>("api/empresas");

            empresas = result ?? new List<VistaPermisosEmpresaDto>();
        }
        catch (Exception ex)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("vistaPermisosEmpresas.errorCargarEmpresas")
            });
        }
        finally
        {
            isLoading = false;
        }
    }

    /// <summary>
    /// Only records the choice and re-renders so the clicked row gets the "selected" class. Nothing
    /// is saved until SeleccionarClick runs.
    /// </summary>
    private void SelectEmpresa(VistaPermisosEmpresaDto empresa)
    {
        selectedEmpresa = empresa;
        StateHasChanged();
    }

    /// <summary>
    /// Sets the selection and confirms it in one step. It bypasses the disabled state of the
    /// confirm button.
    /// </summary>
    private async Task SeleccionarEmpresaDirecto(VistaPermisosEmpresaDto empresa)
    {
        selectedEmpresa = empresa;
        await SeleccionarClick();
    }

    /// <summary>
    /// Returns without doing anything when nothing is selected. Otherwise it stores the selection
    /// in three localStorage keys and then leaves the page.
    /// </summary>
    private async Task SeleccionarClick()
    {
        if (selectedEmpresa == null) return;

        try
        {
            // StateHasChanged runs before the first await, so the disabled button and the
            // "seleccionando" label appear while the interop calls are still pending.
            isSelecting = true;
            StateHasChanged();

            // Prefers the Empresa field over the row Id as the stored company id. For example,
            // Empresa = 42 and Id = 7 stores "42", while Empresa = null and Id = 7 stores "7".
            var empresaId = selectedEmpresa.Empresa?.ToString()
                            ?? selectedEmpresa.Id.ToString();

            await JSRuntime.InvokeVoidAsync("localStorage.setItem", "empresa_id", empresaId);

            // A null name is stored as an empty string rather than passed to setItem as null. A
            // null IdProvincia is handled the same way on the next lines.
            await JSRuntime.InvokeVoidAsync("localStorage.setItem", "empresa_nombre", selectedEmpresa.Nombre ?? "");

            var provinciaValue = selectedEmpresa.IdProvincia?.ToString() ?? "";
            await JSRuntime.InvokeVoidAsync("localStorage.setItem", "empresa_provincia", provinciaValue);

            // forceLoad: true bypasses client-side routing and does a full browser load of
            // "/ingresar". The app restarts with the values just written to localStorage.
            NavigationManager.NavigateTo("/ingresar", forceLoad: true);
        }
        catch (Exception ex)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("vistaPermisosEmpresas.errorSeleccionar")
            });
        }
        finally
        {
            // Resets the flag whether the save succeeded or failed. On the failure path this
            // enables the confirm button again so the user can retry.
            isSelecting = false;
        }
    }

    /// <summary>
    /// Asks the browser's confirm dialog first. The localized text is a format string whose {0} is
    /// replaced by the company name. If the user cancels, the method returns before any request is
    /// sent.
    /// </summary>
    private async Task DeleteEmpresa(VistaPermisosEmpresaDto empresa)
    {
        var confirm = await JSRuntime.InvokeAsync<bool>(
            "confirm",
            string.Format(L.T("vistaPermisosEmpresas.confirmarEliminar"), empresa.Nombre));

        if (!confirm) return;

        try
        {
            // Builds the delete URL with the same fallback as the selection. For example, Empresa
            // = 42 gives "api/empresas/42", and Empresa = null with Id = 7 gives "api/empresas/7".
            var success = await DataService.DeleteAsync(
                $"api/empresas/{empresa.Empresa ?? empresa.Id}");

            if (success)
            {
                // Removes the row by reference, using the instance passed in from the render loop.
                // The list is not fetched again after a delete.
                empresas.Remove(empresa);

                // Clears the selection only if the deleted company was the selected one, matched
                // by Id. Otherwise the confirm button would stay enabled for a row that is no
                // longer shown.
                if (selectedEmpresa?.Id == empresa.Id)
                {
                    selectedEmpresa = null;
                }

                StateHasChanged();

                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Success,
                    Summary = L.T("common.exito"),
                    Detail = L.T("vistaPermisosEmpresas.eliminada")
                });
            }
            else
            {
                // A false result from the service means the server refused the delete. The list
                // and selection are left unchanged and the same error text as for an exception is
                // shown.
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("common.error"),
                    Detail = L.T("vistaPermisosEmpresas.errorEliminar")
                });
            }
        }
        catch (Exception ex)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("vistaPermisosEmpresas.errorEliminar")
            });
        }
    }

    /// <summary>
    /// Uses client-side navigation to the add page. Unlike SeleccionarClick, it does not force a
    /// full page load.
    /// </summary>
    private void AgregarEmpresaClick()
    {
        NavigationManager.NavigateTo("/add-datos-comercio");
    }

    /// <summary>
    /// One company row as returned by "api/empresas". Id is always present, while Empresa may be
    /// null. Empresa, when set, is the identifier used both for storing the selection and for
    /// building the delete URL.
    /// </summary>
    public class VistaPermisosEmpresaDto
    {
        public long Id { get; set; }
        public long? Usuario { get; set; }
        public string? Nombre { get; set; }
        public string? Cuit { get; set; }
        public long? UsuarioEmpresa { get; set; }
        public long? Empresa { get; set; }
        public long? IdProvincia { get; set; }
    }

#line default
#line hidden
#nullable disable
        /// <summary>
        /// Localization service. It must have InitializeAsync awaited before L.T is used to build
        /// notification text. The render method also uses it for every visible label.
        /// </summary>
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private ILocalizationService L { get; set; } = default!;
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private NotificationService NotificationService { get; set; } = default!;
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private DialogService DialogService { get; set; } = default!;
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private IJSRuntime JSRuntime { get; set; } = default!;
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private NavigationManager NavigationManager { get; set; } = default!;
        /// <summary>
        /// Performs the GET of the company list and the DELETE of a single company. DeleteAsync
        /// reports success as a bool rather than by throwing.
        /// </summary>
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private IDataService DataService { get; set; } = default!;
    }
}
#pragma warning restore 1591
