/*
 * Records a cash-in entry in two trips through this page. The first visit collects a reason and an
 * amount, checks them, saves them to browser local storage and sends the user to the payments page
 * with the amount as the total. A later visit that finds the return flags in local storage reads
 * the saved values back, asks for confirmation and posts them to the cash API. After a successful
 * post it notifies the user, prints or opens a report, and goes to the entries list. The local
 * storage keys are the only state that links the two visits.
 */
using System.Linq.Expressions;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages;

/// <summary>
/// The page is reachable at this path, which is also the value the payments step is told to report
/// back as its origin.
/// </summary>
[Route("/ingreso-caja")]
public class IngresoCaja : ComponentBase
{
    [Inject]
    private IGlobalStateService GlobalState { get; set; } = null!;

    [Inject]
    private IJSRuntime JSRuntime { get; set; } = null!;

    [Inject]
    private ILocalizationService L { get; set; } = null!;

    [Inject]
    private ILocalStorageService LocalStorage { get; set; } = null!;

    [Inject]
    private NotificationService NotificationService { get; set; } = null!;

    [Inject]
    private DialogService DialogService { get; set; } = null!;

    [Inject]
    private NavigationManager NavigationManager { get; set; } = null!;

    [Inject]
    private IDataService DataService { get; set; } = null!;

    /// <summary>
    /// Two-way bound to the text area, and restored from local storage on initialization.
    /// </summary>
    private string motivo = "";
    /// <summary>
    /// Two-way bound to the numeric input; zero means no amount was entered or restored.
    /// </summary>
    private decimal importe = 0;
    /// <summary>
    /// Controls the danger alert; it is reset at the start of each Next click so a stale message
    /// disappears.
    /// </summary>
    private bool errorVisible = false;
    private string errorMessage = "";
    /// <summary>
    /// Drives the Next button's busy state during the storage writes and while the entry is being
    /// confirmed and posted.
    /// </summary>
    private bool isProcessing = false;

    /// <summary>
    /// Builds the page markup by hand: a page title, then a stack holding the header row, the error
    /// alert and a card with the two fields and the buttons. Sequence numbers are fixed literals so
    /// the renderer can match frames between renders; gaps in the numbering are harmless.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, L.T("caja.ingreso"));
        }));
        builder.CloseComponent();

        builder.OpenComponent<RadzenStack>(4);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(stack =>
        {
            // Encabezado
            stack.OpenComponent<RadzenRow>(6);
            stack.AddComponentParameter(7, "AlignItems", AlignItems.Center);
            stack.AddAttribute(8, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenColumn>(9);
                // Size 12 makes the header column span the full 12-column grid row.
                row.AddComponentParameter(10, "Size", (int?)12);
                row.AddAttribute(11, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenText>(12);
                    column.AddComponentParameter(13, "Text", L.T("caja.agregandoIngreso"));
                    column.AddComponentParameter(14, "TextStyle", TextStyle.H3);
                    column.AddComponentParameter(15, "TagName", TagName.H1);
                    column.AddComponentParameter(16, "style", "margin: 0");
                    column.CloseComponent();
                }));
                row.CloseComponent();
            }));
            stack.CloseComponent();

            // Mensaje de error
            stack.OpenComponent<RadzenAlert>(18);
            stack.AddComponentParameter(19, "Shade", Shade.Darker);
            stack.AddComponentParameter(20, "Variant", Variant.Flat);
            stack.AddComponentParameter(21, "Size", AlertSize.Small);
            stack.AddComponentParameter(22, "AlertStyle", AlertStyle.Danger);
            // The alert is always rendered and only toggled visible, so errorMessage is set to a
            // generic text at initialization and overwritten with the specific reason at each
            // failure.
            stack.AddComponentParameter(23, "Visible", errorVisible);
            stack.AddAttribute(24, "ChildContent", (RenderFragment)(alert =>
            {
                alert.AddContent(25, errorMessage);
            }));
            stack.CloseComponent();

            // Formulario
            stack.OpenComponent<RadzenCard>(27);
            stack.AddAttribute(28, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<RadzenText>(29);
                card.AddComponentParameter(30, "TextStyle", TextStyle.H6);
                card.AddComponentParameter(31, "Class", "rz-display-flex rz-align-items-center rz-m-0");
                card.AddAttribute(32, "ChildContent", (RenderFragment)(title =>
                {
                    title.OpenComponent<RadzenIcon>(33);
                    title.AddComponentParameter(34, "Icon", "account_box");
                    title.AddComponentParameter(35, "class", "rz-mr-1");
                    title.CloseComponent();
                    title.OpenElement(36, "b");
                    title.AddContent(37, L.T("caja.ingreseMotivoTotal"));
                    title.CloseElement();
                }));
                card.CloseComponent();

                // Motivo
                card.OpenComponent<RadzenRow>(39);
                card.AddComponentParameter(40, "style", "margin-bottom: 1rem; margin-top: 20px");
                card.AddAttribute(41, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenComponent<RadzenColumn>(42);
                    // The label column takes 3 of 12 columns on medium screens and the input takes
                    // the other 9.
                    row.AddComponentParameter(43, "SizeMD", (int?)3);
                    row.AddAttribute(44, "ChildContent", (RenderFragment)(column =>
                    {
                        column.OpenComponent<RadzenText>(45);
                        column.AddComponentParameter(46, "TextStyle", TextStyle.H6);
                        column.AddComponentParameter(47, "Class", "rz-display-flex rz-align-items-center rz-m-0");
                        column.AddAttribute(48, "ChildContent", (RenderFragment)(label =>
                        {
                            label.OpenElement(49, "b");
                            label.AddContent(50, L.T("caja.motivo"));
                            label.AddContent(51, ":");
                            label.CloseElement();
                        }));
                        column.CloseComponent();
                    }));
                    row.CloseComponent();

                    row.OpenComponent<RadzenColumn>(53);
                    row.AddComponentParameter(54, "SizeMD", (int?)9);
                    row.AddAttribute(55, "ChildContent", (RenderFragment)(column =>
                    {
                        column.OpenComponent<RadzenTextArea>(56);
                        column.AddComponentParameter(57, "Style", "width: 100%; height: 120px");
                        column.AddComponentParameter(58, "Placeholder", L.T("caja.ingreseMotivoIngreso"));
                        // Value, ValueChanged and ValueExpression together form the two-way
                        // binding. Typing invokes the callback, which assigns motivo, and because
                        // the callback is created with this as receiver, the page re-renders
                        // afterward.
                        column.AddComponentParameter(59, "Value", motivo);
                        column.AddComponentParameter(60, "ValueChanged", EventCallback.Factory.Create<string>(this, value => motivo = value));
                        column.AddComponentParameter(61, "ValueExpression", (Expression<Func<string>>)(() => motivo));
                        column.CloseComponent();
                    }));
                    row.CloseComponent();
                }));
                card.CloseComponent();

                // Importe
                card.OpenComponent<RadzenRow>(63);
                card.AddComponentParameter(64, "style", "margin-bottom: 1rem");
                card.AddAttribute(65, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenComponent<RadzenColumn>(66);
                    row.AddComponentParameter(67, "SizeMD", (int?)3);
                    row.AddAttribute(68, "ChildContent", (RenderFragment)(column =>
                    {
                        column.OpenComponent<RadzenText>(69);
                        column.AddComponentParameter(70, "TextStyle", TextStyle.H6);
                        column.AddComponentParameter(71, "Class", "rz-display-flex rz-align-items-center rz-m-0");
                        column.AddAttribute(72, "ChildContent", (RenderFragment)(label =>
                        {
                            label.OpenElement(73, "b");
                            label.AddContent(74, L.T("caja.importe"));
                            label.AddContent(75, ":");
                            label.CloseElement();
                        }));
                        column.CloseComponent();
                    }));
                    row.CloseComponent();

                    row.OpenComponent<RadzenColumn>(77);
                    row.AddComponentParameter(78, "SizeMD", (int?)9);
                    row.AddAttribute(79, "ChildContent", (RenderFragment)(column =>
                    {
                        column.OpenComponent<RadzenNumeric<decimal>>(80);
                        column.AddComponentParameter(81, "style", "display: block; width: 100%; max-width: 300px");
                        column.AddComponentParameter(82, "Format", "N2");
                        // Min stops the input from going below zero, but zero itself is allowed,
                        // so SiguienteClick still rejects it.
                        column.AddComponentParameter(83, "Min", (decimal?)0m);
                        column.AddComponentParameter(84, "Value", importe);
                        // Same binding pattern as motivo, typed as decimal.
                        column.AddComponentParameter(85, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => importe = value));
                        column.AddComponentParameter(86, "ValueExpression", (Expression<Func<decimal>>)(() => importe));
                        column.CloseComponent();
                    }));
                    row.CloseComponent();
                }));
                card.CloseComponent();

                // Botones
                card.OpenComponent<RadzenStack>(88);
                card.AddComponentParameter(89, "Orientation", Orientation.Horizontal);
                card.AddComponentParameter(90, "AlignItems", AlignItems.Center);
                card.AddComponentParameter(91, "JustifyContent", JustifyContent.End);
                card.AddComponentParameter(92, "Gap", "0.5rem");
                card.AddComponentParameter(93, "style", "margin-top: 1.5rem");
                card.AddAttribute(94, "ChildContent", (RenderFragment)(buttons =>
                {
                    buttons.OpenComponent<RadzenButton>(95);
                    buttons.AddComponentParameter(96, "ButtonStyle", ButtonStyle.Light);
                    buttons.AddComponentParameter(97, "Text", L.T("common.cancelar"));
                    buttons.AddComponentParameter(98, "Variant", Variant.Flat);
                    // Cancel only navigates home; the saved motivo and importe keys stay in local
                    // storage and are restored the next time the page opens.
                    buttons.AddComponentParameter(99, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelarClick));
                    buttons.CloseComponent();

                    buttons.OpenComponent<RadzenButton>(101);
                    buttons.AddComponentParameter(102, "ButtonStyle", ButtonStyle.Primary);
                    buttons.AddComponentParameter(103, "ButtonType", ButtonType.Submit);
                    buttons.AddComponentParameter(104, "Icon", "arrow_forward");
                    buttons.AddComponentParameter(105, "Text", L.T("common.siguiente"));
                    buttons.AddComponentParameter(106, "Variant", Variant.Flat);
                    // IsBusy shows BusyText on this button while isProcessing is true and the
                    // handler is still awaiting.
                    buttons.AddComponentParameter(107, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, SiguienteClick));
                    buttons.AddComponentParameter(108, "IsBusy", isProcessing);
                    buttons.AddComponentParameter(109, "BusyText", L.T("common.procesando"));
                    buttons.CloseComponent();
                }));
                card.CloseComponent();
            }));
            stack.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Localization must be initialized first because every L.T call, including the permission
    /// redirect path's callers, depends on it.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await L.InitializeAsync();
        
        // Verificar permisos
        if (!GlobalState.TienePermiso("Ingresos de Caja"))
        {
            // A user without the permission is redirected, and the return skips restoring saved
            // values.
            NavigationManager.NavigateTo("/no-autorizado", forceLoad: false);
            return;
        }
        
        // Default alert text, replaced by a specific message whenever an error is shown.
        errorMessage = L.T("caja.errorGuardar");

        var savedMotivo = await LocalStorage.GetItemAsync<string>("ingreso_caja_motivo");
        var savedImporte = await LocalStorage.GetItemAsync<decimal?>("ingreso_caja_importe");

        // An empty or missing saved reason leaves motivo as its empty default.
        if (!string.IsNullOrEmpty(savedMotivo))
        {
            motivo = savedMotivo;
        }

        // Only a positive saved amount is restored; for example, a stored 0 or a missing key keeps
        // importe at 0, while a stored 150.50 fills the input.
        if (savedImporte.HasValue && savedImporte.Value > 0)
        {
            importe = savedImporte.Value;
        }
    }

    /// <summary>
    /// Runs only on the first render of this component instance. This is where the page detects
    /// that it was reached again after the payments step.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Verificar si regresamos desde Pagos-Movimientos con datos
            var pagosReady = await LocalStorage.GetItemAsync<int?>("pagos_ready");
            var origen = await LocalStorage.GetItemAsync<string>("pagos_origen");

            // Both conditions must hold: pagos_ready must equal 1, and pagos_origen must be
            // exactly the value SiguienteClick wrote. This page never sets pagos_ready itself, and
            // a null value fails the comparison.
            if (pagosReady == 1 && origen == "ingreso-caja")
            {
                // Limpiar flags
                await LocalStorage.RemoveItemAsync("pagos_ready");
                await LocalStorage.RemoveItemAsync("pagos_origen");

                // Procesar el ingreso
                await ConfirmarIngreso();
            }
        }
    }

    private void CancelarClick()
    {
        NavigationManager.NavigateTo("/", forceLoad: false);
    }

    /// <summary>
    /// Checks the form, then hands the amount to the payments page instead of saving the entry. The
    /// entry is saved later, by ConfirmarIngreso, when the page is revisited.
    /// </summary>
    private async Task SiguienteClick()
    {
        errorVisible = false;

        // The reason is checked first, so with both fields invalid only the reason error is shown.
        // A reason made only of spaces also fails.
        if (string.IsNullOrWhiteSpace(motivo))
        {
            errorVisible = true;
            errorMessage = L.T("caja.errorMotivoRequerido");
            return;
        }

        // Catches a zero amount, which the numeric input's Min still allows.
        if (importe <= 0)
        {
            errorVisible = true;
            errorMessage = L.T("caja.errorImporteMayorCero");
            return;
        }

        try
        {
            isProcessing = true;
            // Guardar datos temporalmente
            await LocalStorage.SetItemAsync("ingreso_caja_motivo", motivo);
            await LocalStorage.SetItemAsync("ingreso_caja_importe", importe);
            // This origin must match the string OnAfterRenderAsync compares against, or the return
            // visit will not process the entry.
            await LocalStorage.SetItemAsync("pagos_origen", "ingreso-caja");

            // Navegar a Pagos-Movimientos pasando el total y el origen
            NavigationManager.NavigateTo($"/pagos-movimientos?total={importe}&clear=true&origen=ingreso-caja");
        }
        finally
        {
            // Runs even if a storage write throws, so the button never stays stuck in its busy
            // state.
            isProcessing = false;
        }
    }

    /// <summary>
    /// Reads the values saved by SiguienteClick, asks for confirmation, posts the entry, and on
    /// success clears the saved values and leaves the page. Each failure shows a message in the
    /// alert and keeps the page open.
    /// </summary>
    private async Task ConfirmarIngreso()
    {
        try
        {
            isProcessing = true;
            // Re-renders right away so the busy state is visible before the first await.
            StateHasChanged();

            var savedMotivo = await LocalStorage.GetItemAsync<string>("ingreso_caja_motivo");
            var savedImporte = await LocalStorage.GetItemAsync<decimal?>("ingreso_caja_importe");

            // Guards against the saved keys having been removed or never written. Unlike
            // SiguienteClick, this check does not require the amount to be positive.
            if (string.IsNullOrEmpty(savedMotivo) || !savedImporte.HasValue)
            {
                errorVisible = true;
                errorMessage = L.T("caja.errorDatosNoEncontrados");
                return;
            }

            // Confirmación antes de guardar
            if (!(await DialogService.Confirm(
                string.Format(L.T("caja.confirmarIngresoPorMonto"), savedImporte.Value),
                L.T("caja.confirmarIngreso"),
                new ConfirmOptions { CancelButtonText = L.T("common.cancelar"), OkButtonText = L.T("common.confirmar") }) ?? false))
            {
                // Cleared here as well as in finally; the return still runs the finally block,
                // which re-renders.
                isProcessing = false;
                return; // Usuario canceló
            }

            // The selected post id may be absent, in which case IdPuesto is sent as null.
            var puestoId = await LocalStorage.GetItemAsync<long?>("selected_puesto_id");

            var createDto = new CajaMovimientoCreateDto
            {
                Motivo = savedMotivo,
                Importe = savedImporte.Value,
                IdPuesto = puestoId
            };

            // Usar endpoint específico para caja
            var response = await DataService.PostAsync<ApiResponse<CajaMovimientoResultDto>>(
                "api/caja-movimientos/ingreso",
                createDto
            );

            // Both Success and a non-null Data are required, because Numero and Id are read from
            // Data below. A null response goes to the else branch.
            if (response?.Success == true && response.Data != null)
            {
                // The saved values are removed only on success. After a failure they remain, so
                // the form shows them again and the user can retry.
                await LocalStorage.RemoveItemAsync("ingreso_caja_motivo");
                await LocalStorage.RemoveItemAsync("ingreso_caja_importe");

                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Success,
                    Summary = L.T("caja.ingreso"),
                    Detail = string.Format(L.T("caja.ingresoExitosoNro"), response.Data.Numero),
                    Duration = 5000
                });

                // On the MAUI platform the entry is printed through the data service. Any print
                // exception is swallowed so that a printing problem does not stop the redirect.
                if (GlobalState.IsMauiPlatform)
                {
                    try
                    {
                        await DataService.PrintIngEgrAsync(response.Data.Id);
                    }
                    catch
                    {
                    }
                }
                else if (!string.IsNullOrEmpty(response.Data.NombreReporte))
                {
                    // Abrir el reporte en una nueva pestaña
                    var url = $"/reporte.html?nombre={Uri.EscapeDataString(response.Data.NombreReporte)}&id={response.Data.Id}";
                    // Calls the browser's window.open through JS interop, targeting a new tab.
                    await JSRuntime.InvokeVoidAsync("open", url, "_blank");
                }

                // Redirigir a la lista de ingresos-egresos
                NavigationManager.NavigateTo("/ingresos-cajas");
            }
            else
            {
                errorVisible = true;
                // Prefers the server's error text and falls back to the generic localized message
                // when the response or its Error is null.
                errorMessage = response?.Error ?? L.T("caja.errorProcesarIngreso");
                StateHasChanged();
            }
        }
        catch (Exception)
        {
            errorVisible = true;
            errorMessage = L.T("caja.errorProcesarIngreso");
            StateHasChanged();
        }
        finally
        {
            isProcessing = false;
            // Re-renders so the Next button leaves its busy state and any error alert appears.
            StateHasChanged();
        }
    }
}
