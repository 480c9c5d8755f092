/*
 * Lists the daily cash boxes (cajas) of the current point of sale and offers view, print, Cierre X
 * and Cierre Z actions on them. OnInitializedAsync checks the permission and then calls LoadData,
 * which works out the current puesto, records it in GlobalState and in currentPuestoId and
 * esPvFiscal, and then fetches the cajas for its AgrupadoCaja. BuildRenderTree reads cajas,
 * isLoading and esPvFiscal, so what it draws depends on LoadData having run. A grid row selection
 * is kept in selectedCaja, and the view, print and Cierre Z handlers act on it. After Cierre Z
 * succeeds, LoadData runs again and the grid reloads.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.Extensions.Configuration;
using Radzen;
using Radzen.Blazor;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;
using Blazored.LocalStorage;

namespace Dalbeto.UI.Pages;

/// <summary>
/// Routed page that builds its markup directly with RenderTreeBuilder in BuildRenderTree rather
/// than from a template.
/// </summary>
[Route("/cajas")]
public class Cajas : ComponentBase
{
    // Inject services
    [Inject]
    private IJSRuntime JSRuntime { get; set; } = null!;
    [Inject]
    private ILocalizationService L { get; set; } = null!;
    [Inject]
    private ILocalStorageService LocalStorage { get; set; } = null!;
    [Inject]
    private IGlobalStateService GlobalState { get; set; } = null!;
    [Inject]
    private NotificationService NotificationService { get; set; } = null!;
    [Inject]
    private DialogService DialogService { get; set; } = null!;
    [Inject]
    private NavigationManager NavigationManager { get; set; } = null!;
    [Inject]
    private IDataService DataService { get; set; } = null!;

    // Private fields
    private List<CajaDto> cajas = new();
    /// <summary>
    /// Starts true so the grid shows its loading state on the first render, before LoadData has
    /// finished; LoadData sets it back to false in its finally block.
    /// </summary>
    private bool isLoading = true;
    /// <summary>
    /// Assigned by the component reference capture in BuildRenderTree, so it stays null until the
    /// grid has rendered once; CierreZetaClick checks it before calling Reload.
    /// </summary>
    private RadzenDataGrid<CajaDto> grid0 = null!;
    /// <summary>
    /// Null until the user selects a row; every handler that uses it checks for null first.
    /// </summary>
    private CajaDto selectedCaja = null!;
    /// <summary>
    /// Controls whether the Cierre X button is rendered and whether Cierre Z first sends a fiscal
    /// closing; LoadData sets it only when a puesto is resolved.
    /// </summary>
    private bool esPvFiscal = false;
    /// <summary>
    /// Stays 0 if no puesto is resolved; it is passed to both fiscal closing calls and to the
    /// report type lookup.
    /// </summary>
    private long currentPuestoId = 0L;

    // Page layout
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Each sequence number is a fixed literal tied to its source position; the renderer diffs
        // on these numbers, so they must not be computed or reused when elements are added or
        // moved.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, L.T("caja.titulo"));
        }));
        builder.CloseComponent();

        // The stack holds two rows: a header with the title and action buttons, and the grid below
        // it.
        builder.OpenComponent<RadzenStack>(4);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(stack =>
        {
            // Header row: title and action buttons
            stack.OpenComponent<RadzenRow>(6);
            stack.AddAttribute(7, "AlignItems", AlignItems.Center);
            stack.AddAttribute(8, "ChildContent", (RenderFragment)(headerRow =>
            {
                headerRow.OpenComponent<RadzenColumn>(9);
                headerRow.AddAttribute(10, "Size", (int?)12);
                headerRow.AddAttribute(11, "SizeMD", (int?)6);
                headerRow.AddAttribute(12, "ChildContent", (RenderFragment)(titleColumn =>
                {
                    titleColumn.OpenComponent<RadzenText>(13);
                    titleColumn.AddAttribute(14, "Text", L.T("caja.cajasDiarias"));
                    titleColumn.AddAttribute(15, "TextStyle", TextStyle.H3);
                    titleColumn.AddAttribute(16, "TagName", TagName.H1);
                    titleColumn.AddAttribute(17, "style", "margin: 0");
                    titleColumn.CloseComponent();
                }));
                headerRow.CloseComponent();

                headerRow.OpenComponent<RadzenColumn>(19);
                headerRow.AddAttribute(20, "Size", (int?)12);
                headerRow.AddAttribute(21, "SizeMD", (int?)6);
                headerRow.AddAttribute(22, "ChildContent", (RenderFragment)(actionsColumn =>
                {
                    actionsColumn.OpenElement(23, "div");
                    actionsColumn.AddAttribute(24, "class", "cajas-actions-row");

                    actionsColumn.OpenComponent<RadzenButton>(25);
                    actionsColumn.AddAttribute(26, "Text", L.T("caja.verCaja"));
                    // EventCallback.Factory.Create with this as receiver makes the component
                    // re-render after the handler completes, so notifications and state changes
                    // show up.
                    actionsColumn.AddAttribute(27, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, VerCajaClick));
                    actionsColumn.CloseComponent();

                    actionsColumn.OpenComponent<RadzenButton>(29);
                    actionsColumn.AddAttribute(30, "Text", L.T("caja.imprimir"));
                    actionsColumn.AddAttribute(31, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, ImprimirCajaClick));
                    actionsColumn.CloseComponent();

                    // Cierre X solo para puestos fiscales
                    if (esPvFiscal)
                    {
                        // Emitted only while esPvFiscal is true; because LoadData sets it after
                        // awaits, the button appears on the render that follows initialization.
                        actionsColumn.OpenComponent<RadzenButton>(32);
                        actionsColumn.AddAttribute(33, "Text", "Cierre X");
                        actionsColumn.AddAttribute(34, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CierreXClick));
                        actionsColumn.AddAttribute(35, "ButtonStyle", ButtonStyle.Base);
                        actionsColumn.CloseComponent();
                    }

                    // Always rendered, on fiscal and non-fiscal puestos alike; the fiscal step
                    // happens inside CierreZetaClick.
                    actionsColumn.OpenComponent<RadzenButton>(36);
                    actionsColumn.AddAttribute(37, "Text", L.T("caja.cierreZ"));
                    actionsColumn.AddAttribute(38, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CierreZetaClick));
                    actionsColumn.CloseComponent();

                    actionsColumn.CloseElement();
                }));
                headerRow.CloseComponent();
            }));
            stack.CloseComponent();

            // Grid row
            stack.OpenComponent<RadzenRow>(40);
            stack.AddAttribute(41, "ChildContent", (RenderFragment)(gridRow =>
            {
                gridRow.OpenComponent<RadzenColumn>(42);
                gridRow.AddAttribute(43, "SizeMD", (int?)12);
                gridRow.AddAttribute(44, "ChildContent", (RenderFragment)(gridColumn =>
                {
                    // Radzen grid with filtering, paging, sorting and virtualization; its Data is
                    // the cajas list field, so the next render picks up the new list that LoadData
                    // assigns.
                    gridColumn.OpenComponent<RadzenDataGrid<CajaDto>>(45);
                    gridColumn.AddAttribute(46, "ColumnWidth", "200px");
                    gridColumn.AddAttribute(47, "AllowFiltering", true);
                    gridColumn.AddAttribute(48, "FilterMode", FilterMode.SimpleWithMenu);
                    gridColumn.AddAttribute(49, "AllowPaging", true);
                    gridColumn.AddAttribute(50, "AllowSorting", true);
                    gridColumn.AddAttribute(51, "ShowPagingSummary", true);
                    gridColumn.AddAttribute(52, "PageSizeOptions", (IEnumerable<int>)new[] { 5, 10, 20, 30 });
                    gridColumn.AddAttribute(53, "Data", (IEnumerable<CajaDto>)cajas);
                    gridColumn.AddAttribute(54, "PageSizeText", L.T("grid.itemsPorPagina"));
                    gridColumn.AddAttribute(55, "PagingSummaryFormat", L.T("grid.paginaSummary"));
                    gridColumn.AddAttribute(56, "EmptyText", L.T("caja.sinRegistros"));
                    // Selecting a row stores the CajaDto in selectedCaja through
                    // DataGridRowSelect.
                    gridColumn.AddAttribute(57, "RowSelect", EventCallback.Factory.Create<CajaDto>(this, DataGridRowSelect));
                    gridColumn.AddAttribute(58, "AllowVirtualization", true);
                    // Passes the current isLoading so the grid shows its loading indicator while
                    // LoadData runs.
                    gridColumn.AddAttribute(59, "IsLoading", isLoading);
                    gridColumn.AddAttribute(60, "Columns", (RenderFragment)(columns =>
                    {
                        columns.OpenComponent<RadzenDataGridColumn<CajaDto>>(61);
                        columns.AddAttribute(62, "Property", "Numero");
                        columns.AddAttribute(63, "Title", L.T("caja.numero"));
                        // The format "{0:0}" prints a numeric value with no decimal places, for
                        // example 12 instead of 12.00.
                        columns.AddAttribute(64, "FormatString", "{0:0}");
                        columns.CloseComponent();

                        columns.OpenComponent<RadzenDataGridColumn<CajaDto>>(66);
                        columns.AddAttribute(67, "Property", "FechaApertura");
                        columns.AddAttribute(68, "Title", L.T("caja.fechaApertura"));
                        // The 24-hour pattern renders, for example, the fourth of March at half
                        // past two in the afternoon as 04/03/yyyy 14:30.
                        columns.AddAttribute(69, "FormatString", "{0:dd/MM/yyyy HH:mm}");
                        columns.CloseComponent();

                        columns.OpenComponent<RadzenDataGridColumn<CajaDto>>(71);
                        columns.AddAttribute(72, "Property", "FechaCierre");
                        columns.AddAttribute(73, "Title", L.T("caja.fechaCierre"));
                        columns.AddAttribute(74, "FormatString", "{0:dd/MM/yyyy HH:mm}");
                        columns.CloseComponent();

                        columns.OpenComponent<RadzenDataGridColumn<CajaDto>>(76);
                        columns.AddAttribute(77, "Property", "AgrupadorCajaNombre");
                        columns.AddAttribute(78, "Title", L.T("caja.agrupadorCaja"));
                        columns.CloseComponent();
                    }));
                    // Runs on each render and keeps grid0 pointing at the current grid instance.
                    gridColumn.AddComponentReferenceCapture(79, value => grid0 = (RadzenDataGrid<CajaDto>)value);
                    gridColumn.CloseComponent();
                }));
                gridRow.CloseComponent();
            }));
            stack.CloseComponent();
        }));
        builder.CloseComponent();

        // Scoped style for the action buttons: they wrap and align right, and below 768px wide
        // they align left with a top margin so they sit under the title.
        builder.AddMarkupContent(81, @"<style>
    .cajas-actions-row {
        display: flex;
        flex-wrap: wrap;
        align-items: center;
        justify-content: flex-end;
        gap: 0.5rem;
    }

    @media (max-width: 768px) {
        .cajas-actions-row {
            justify-content: flex-start;
            margin-top: 10px;
        }
    }
</style>");
    }

    /// <summary>
    /// Runs once per page instance; the permission check comes before LoadData, so an unauthorized
    /// user never triggers any of the API requests.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await L.InitializeAsync();

        // Verificar permiso de acceso a la funcionalidad
        if (!GlobalState.TienePermiso("Ver Cajas Diarias"))
        {
            // Returns right after redirecting so no data is loaded for a user without the
            // permission.
            NavigationManager.NavigateTo("/no-autorizado");
            return;
        }

        await LoadData();
    }

    // Data loading methods
    private async Task LoadData()
    {
        try
        {
            // Set again here because LoadData also runs after a Cierre Z, not only on first load.
            isLoading = true;

            // Obtener puesto actual (siempre, para saber si es PvFiscal)
            try
            {
                // Primero intentar obtener el puesto desde LocalStorage
                PuestoDto? currentPuesto = null;
                // The puesto is resolved in this order: the id saved in local storage, then
                // GlobalState.PuestoId, then the server's puesto-actual endpoint. The full puestos
                // list is fetched in every case.
                var puestoGuardado = await LocalStorage.GetItemAsync<long?>("selected_puesto_id");
                var puestos = await DataService.GetAsync<List<PuestoDto>>("api/puestos");
                
                // A null or non-positive saved id skips this step; a saved id that is missing from
                // the list leaves currentPuesto null, so the next fallback is tried.
                if (puestoGuardado.HasValue && puestoGuardado.Value > 0)
                {
                    currentPuesto = puestos?.FirstOrDefault(p => p.Id == puestoGuardado.Value);
                }
                
                // Si no hay puesto guardado o no se encontró, usar GlobalState
                if (currentPuesto == null && GlobalState.PuestoId > 0)
                {
                    // For example, if the saved id 5 is not in the list but GlobalState.PuestoId
                    // is 2, puesto 2 is used if it exists.
                    currentPuesto = puestos?.FirstOrDefault(p => p.Id == GlobalState.PuestoId);
                }
                
                // Si aún no se encontró, intentar obtener del endpoint de puesto-actual
                if (currentPuesto == null)
                {
                    // Last fallback; the response is used only when Success is true and Data is
                    // non-null.
                    var puestoResponse = await DataService.GetAsync<ApiResponse<PuestoDto>>("api/dashboard/puesto-actual");
                    if (puestoResponse?.Success == true && puestoResponse.Data != null)
                    {
                        currentPuesto = puestoResponse.Data;
                    }
                }
                
                // Actualizar GlobalState si encontramos un puesto
                if (currentPuesto != null)
                {
                    // Written back to GlobalState so the URL built below uses this puesto's
                    // grouping. A null AgrupadoCaja becomes 0, which means no filter.
                    GlobalState.PuestoId = currentPuesto.Id;
                    GlobalState.AgrupadoCaja = currentPuesto.AgrupadoCaja ?? 0;
                    currentPuestoId = currentPuesto.Id;
                    // Fiscal only when TipoPv is 1 and CfPuerto has a value; TipoPv 1 with an
                    // empty CfPuerto gives false, so no Cierre X button is shown and no fiscal Z
                    // is sent.
                    esPvFiscal = currentPuesto.TipoPv == 1 && !string.IsNullOrEmpty(currentPuesto.CfPuerto);
                    Console.WriteLine($"Cajas LoadData - Puesto: {currentPuesto.Id}, AgrupadoCaja: {currentPuesto.AgrupadoCaja}, TipoPv: {currentPuesto.TipoPv}, CfPuerto: {currentPuesto.CfPuerto}, Fiscal: {esPvFiscal}");
                }
            }
            catch (Exception ex)
            {
                // Puesto errors are only logged, so the cajas still load with whatever
                // AgrupadoCaja GlobalState already holds, and esPvFiscal and currentPuestoId keep
                // their previous values.
                Console.WriteLine($"Error al obtener puesto actual: {ex.Message}");
            }

            // Cargar cajas con filtro por AgrupadorCaja
            var url = GlobalState.AgrupadoCaja > 0
                ? $"api/cajas?agrupadorCaja={GlobalState.AgrupadoCaja}"
                : "api/cajas";

            // With AgrupadoCaja 3 the request is api/cajas?agrupadorCaja=3; with 0 it is api/cajas
            // with no filter.
            var cajasList = await DataService.GetAsync<List<CajaDto>>(url);
            // A null result becomes an empty list, so the grid shows its EmptyText instead of
            // failing on null data.
            cajas = cajasList ?? new List<CajaDto>();
        }
        catch (Exception)
        {
            // En caso de error, mostrar mensaje y continuar
            NotificationService.Notify(new NotificationMessage 
            { 
                Severity = NotificationSeverity.Error, 
                Summary = L.T("common.error"), 
                Detail = L.T("caja.errorCargarDatos")
            });
        }
        finally
        {
            // Runs on success and on error alike, so the grid never stays stuck in its loading
            // state.
            isLoading = false;
        }
    }

    /// <summary>
    /// Stores the selected row for VerCajaClick, ImprimirCajaClick and CierreZetaClick.
    /// </summary>
    private void DataGridRowSelect(CajaDto args)
    {
        selectedCaja = args;
    }

    private void VerCajaClick(MouseEventArgs args)
    {
        // With a row selected it navigates to the movements page with the caja id in the query
        // string; otherwise it shows a warning and stays on the page.
        if (selectedCaja != null)
        {
            // Navegar a la página de movimientos con el ID de la caja seleccionada
            NavigationManager.NavigateTo($"/movimientos?cajaId={selectedCaja.Id}");
        }
        else
        {
            // Mostrar mensaje si no hay caja seleccionada
            NotificationService.Notify(new NotificationMessage 
            { 
                Severity = NotificationSeverity.Warning, 
                Summary = L.T("caja.seleccione"), 
                Detail = L.T("caja.seleccioneCaja") 
            });
        }
    }

    /// <summary>
    /// Prints the selected caja: MAUI hosts print through DataService, other hosts open the HTML
    /// report in a new browser window.
    /// </summary>
    private async Task ImprimirCajaClick(MouseEventArgs args)
    {
        if (selectedCaja == null)
        {
            NotificationService.Notify(new NotificationMessage 
            { 
                Severity = NotificationSeverity.Warning, 
                Summary = L.T("caja.seleccione"), 
                Detail = L.T("caja.seleccioneCaja") 
            });
            return;
        }

        // Set to 1 only when the try block throws; it then triggers opening the default report
        // below.
        var MustOpenWindow = 0;
        try
        {
            if (GlobalState.IsMauiPlatform)
            {
                // A false result shows a warning; an exception instead goes to the catch below.
                var success = await DataService.PrintCajaAsync(selectedCaja.Id);
                if (!success)
                {
                    NotificationService.Notify(new NotificationMessage 
                    { 
                        Severity = NotificationSeverity.Warning, 
                        Summary = "Impresión", 
                        Detail = "No se pudo imprimir la caja" 
                    });
                }
            }
            else
            {
                // Obtener el nombre del reporte desde tiposmovimientos (igual que Movimientos)
                var tipoMovResponse = await DataService.GetAsync<ApiResponse<TipoMovimientoDto>>($"api/tiposmovimientos/by-tipomov/CAZ?puestoId={currentPuestoId}");
                // The report name comes from the movement type CAZ configured for currentPuestoId;
                // an unsuccessful response leaves it null.
                var nombreReporte = tipoMovResponse?.Success == true ? tipoMovResponse.Data?.NombreReporte : null;
                
                // Si no hay nombreReporte, usar un valor por defecto (igual que Movimientos)
                if (string.IsNullOrEmpty(nombreReporte))
                {
                    // Used when the lookup gives no name, and also the name the fallback below
                    // uses.
                    nombreReporte = "ImprimirCaja"; // Nombre por defecto para cajas
                }
                
                // Abrir el reporte HTML con el nombre del reporte definido en tiposmovimientos
                var reporteUrl = $"/reporte.html?nombre={Uri.EscapeDataString(nombreReporte)}&id={selectedCaja.Id}";
                // Calls window.open through JS interop. The name is escaped with
                // Uri.EscapeDataString so spaces or ampersands in it cannot break the query
                // string.
                await JSRuntime.InvokeVoidAsync("open", reporteUrl, "_blank");
            }
        }
        catch
        {
            // Any failure, whether from the lookup, the JS call or the MAUI print, lands here
            // without a message.
            MustOpenWindow=1;
        }

        // Only non-MAUI hosts get the fallback; on MAUI an exception ends the method without
        // opening anything or notifying.
        if (MustOpenWindow == 1 && !GlobalState.IsMauiPlatform)
        {
            // Fallback al método anterior
            var reporteUrl = $"/reporte.html?nombre=ImprimirCaja&id={selectedCaja.Id}";
            await JSRuntime.InvokeVoidAsync("open", reporteUrl, "_blank");
        }
    }

    /// <summary>
    /// Asks for confirmation and then sends an X closing for currentPuestoId; no caja selection is
    /// involved.
    /// </summary>
    private async Task CierreXClick(MouseEventArgs args)
    {
        try
        {
            var result = await DialogService.Confirm("Enviar Cierre X al controlador fiscal?", "Cierre X",
                new ConfirmOptions { CancelButtonText = L.T("common.cancelar"), OkButtonText = L.T("common.si") });

            // Confirm returns a nullable bool; both cancelling and closing the dialog give a
            // non-true value, so nothing is sent.
            if (result != true) return;

            // Failures here are caught below and shown with the exception message appended.
            await DataService.FiscalCierreAsync(currentPuestoId, "X");
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Success,
                Summary = "Cierre X",
                Detail = "Cierre X enviado al controlador fiscal"
            });
        }
        catch (Exception ex)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = "Error en cierre X: " + ex.Message
            });
        }
    }

    /// <summary>
    /// Closes a caja, running a fiscal Z closing first on fiscal puestos, and then reloads the
    /// list.
    /// </summary>
    private async Task CierreZetaClick(MouseEventArgs args)
    {
        try
        {
            // Si no hay caja seleccionada, usar la primera disponible
            if (selectedCaja == null && cajas.Any())
            {
                // With nothing selected, the first item of the loaded list is used, which may
                // differ from the first row shown after sorting or filtering.
                selectedCaja = cajas.First();
            }

            if (selectedCaja == null)
            {
                NotificationService.Notify(new NotificationMessage 
                { 
                    Severity = NotificationSeverity.Warning, 
                    Summary = L.T("caja.atencion"), 
                    Detail = L.T("caja.noCajasParaCerrar") 
                });
                return;
            }

            var result = await DialogService.Confirm(L.T("caja.confirmarCerrarCaja"), L.T("caja.cierreCaja"), 
                new ConfirmOptions { CancelButtonText = L.T("common.cancelar"), OkButtonText = L.T("common.si") });

            // Only an explicit confirmation continues; otherwise the method ends without any
            // request.
            if (result == true)
            {
                // Si es PV fiscal, enviar cierre Z al controlador fiscal antes de cerrar
                if (esPvFiscal)
                {
                    try
                    {
                        // The fiscal Z goes first, and on failure the method returns before
                        // posting the closing, so the caja stays open in the system.
                        await DataService.FiscalCierreAsync(currentPuestoId, "Z");
                    }
                    catch (Exception fiscalEx)
                    {
                        NotificationService.Notify(new NotificationMessage
                        {
                            Severity = NotificationSeverity.Error,
                            Summary = L.T("common.error"),
                            Detail = "Error en cierre Z fiscal: " + fiscalEx.Message
                        });
                        return;
                    }
                }

                // Posts the closing with an empty body to the caja's cierre endpoint; an exception
                // here skips the reload and shows the generic closing error.
                await DataService.PostAsync<object>($"api/cajas/{selectedCaja.Id}/cierre", null);
                // Reloads the puesto and the cajas so the grid shows the closed caja's new state.
                await LoadData();
                if (grid0 != null)
                {
                    // Also reloads the grid component itself when it has been captured.
                    await grid0.Reload();
                }
                NotificationService.Notify(new NotificationMessage 
                { 
                    Severity = NotificationSeverity.Success, 
                    Summary = L.T("caja.cierreZ"), 
                    Detail = L.T("caja.cajaCerrada") 
                });
            }
        }
        catch (Exception)
        {
            // En caso de error, mostrar mensaje
            NotificationService.Notify(new NotificationMessage 
            { 
                Severity = NotificationSeverity.Error, 
                Summary = L.T("common.error"), 
                Detail = L.T("caja.problemaCerrarCaja")
            });
        }
    }
}
