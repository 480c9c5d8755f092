/*
 * Blazor page where the user records tax withholdings against a pending payment total, and
 * continues once they add up to it exactly. After the first render it reads the pending total and
 * a payment id from local storage. It then loads the available tax types and the existing
 * withholding movements from the API, and pre-fills the amount field with the remaining balance.
 * Adding or deleting a withholding calls the API, rebuilds the list from the server and recomputes
 * the totals. The markup is built by hand in BuildRenderTree and its helpers, all reading the
 * shared fields below.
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
/// Page reached at this path; it takes no route parameters, and all of its input comes from local
/// storage and the API.
/// </summary>
[Route("/cargar-retenciones")]
public class CargarRetenciones : ComponentBase
{
    /// <summary>
    /// Localization service; every visible string goes through L.T, and InitializeAsync is awaited
    /// before page data is loaded in OnAfterRenderAsync.
    /// </summary>
    [Inject]
    private ILocalizationService L { get; set; } = default!;

    [Inject]
    private ILocalStorageService LocalStorage { get; set; } = default!;

    [Inject]
    private NotificationService NotificationService { get; set; } = default!;

    [Inject]
    private DialogService DialogService { get; set; } = default!;

    [Inject]
    private IJSRuntime JSRuntime { get; set; } = default!;

    [Inject]
    private NavigationManager NavigationManager { get; set; } = default!;

    [Inject]
    private IDataService DataService { get; set; } = default!;

    /// <summary>
    /// Tax types offered in the dropdown, bound by Id and Nombre; replaced with an empty list when
    /// the API returns null.
    /// </summary>
    private List<RetencionDto> impuestos = new();
    /// <summary>
    /// Rows shown in the grid; LoadRetenciones replaces this list with a fresh one instead of
    /// editing it.
    /// </summary>
    private List<RetencionItem> retenciones = new();

    /// <summary>
    /// Set by the reference capture in RenderListado; stays null until the grid has been rendered,
    /// which does not happen while isLoading is true.
    /// </summary>
    private RadzenDataGrid<RetencionItem> grid0 = default!;

    /// <summary>
    /// Selected tax type id; 0 means nothing is selected, and AgregarClick rejects it.
    /// </summary>
    private long idImpuesto;
    /// <summary>
    /// Branch part of the withholding number; nullable because the numeric input can be cleared,
    /// and reset to 0 after each successful add.
    /// </summary>
    private decimal? sucRetencion = 0;
    private decimal? numRetencion = 0;
    /// <summary>
    /// Amount to add; pre-filled with the pending total minus the loaded total, clamped at 0.
    /// </summary>
    private decimal importeRetencion = 0;
    /// <summary>
    /// Total the withholdings must reach, read from local storage under "pago_retenciones_total".
    /// </summary>
    private decimal totalRetencionesPendiente = 0;
    /// <summary>
    /// Sum of Importe over the rows loaded from the server, recomputed on every LoadRetenciones
    /// call.
    /// </summary>
    private decimal totalRetenciones = 0;

    /// <summary>
    /// Payment id read from local storage; SiguienteClick sends the PUT only when it is positive.
    /// </summary>
    private long idRetencionesPago;

    /// <summary>
    /// Starts true so the first render shows the progress bar instead of the form and grid.
    /// </summary>
    private bool isLoading = true;
    private bool errorVisible = false;
    /// <summary>
    /// Controls whether the Next button is shown; set only by LoadRetenciones.
    /// </summary>
    private bool canContinue = false;
    /// <summary>
    /// Guards the one-time load in OnAfterRenderAsync.
    /// </summary>
    private bool _initialized = false;

    /// <summary>
    /// Sequence numbers restart at 0 inside every RenderFragment lambda, because each lambda gets
    /// its own builder. The tree has three parts: the page title, a full-width row holding the
    /// content, and a right-aligned row holding the buttons.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titulo => titulo.AddContent(0, L.T("cargarRetenciones.titulo"))));
        builder.CloseComponent();

        builder.OpenComponent<RadzenRow>(2);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(fila =>
        {
            fila.OpenComponent<RadzenColumn>(0);
            fila.AddAttribute(1, "Size", (int?)12);
            fila.AddAttribute(2, "ChildContent", (RenderFragment)RenderContenido);
            fila.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<RadzenRow>(4);
        builder.AddAttribute(5, "JustifyContent", JustifyContent.End);
        builder.AddAttribute(6, "Style", "margin-top: 10px");
        builder.AddAttribute(7, "ChildContent", (RenderFragment)RenderBotones);
        builder.CloseComponent();
    }

    /// <summary>
    /// Returns right after the progress bar while loading, so the form, the grid and the grid
    /// reference capture are only built once data has arrived.
    /// </summary>
    private void RenderContenido(RenderTreeBuilder b)
    {
        b.OpenComponent<RadzenText>(0);
        b.AddAttribute(1, "Text", L.T("cargarRetenciones.titulo"));
        b.AddAttribute(2, "TextStyle", TextStyle.H3);
        b.AddAttribute(3, "TagName", TagName.H1);
        b.CloseComponent();

        if (isLoading)
        {
            b.OpenComponent<RadzenProgressBar>(4);
            b.AddAttribute(5, "Mode", ProgressBarMode.Indeterminate);
            b.AddAttribute(6, "Style", "width: 100%; margin-top: 20px");
            b.CloseComponent();
            return;
        }

        // Two half-width cards on medium screens: the entry form on the left and the list of
        // loaded withholdings on the right.
        b.OpenComponent<RadzenRow>(7);
        b.AddAttribute(8, "ChildContent", (RenderFragment)(fila =>
        {
            fila.OpenComponent<RadzenColumn>(0);
            fila.AddAttribute(1, "SizeMD", (int?)6);
            fila.AddAttribute(2, "ChildContent", (RenderFragment)(columna =>
            {
                columna.OpenComponent<RadzenCard>(0);
                columna.AddAttribute(1, "Style", "height: 100%");
                columna.AddAttribute(2, "ChildContent", (RenderFragment)RenderFormulario);
                columna.CloseComponent();
            }));
            fila.CloseComponent();

            fila.OpenComponent<RadzenColumn>(3);
            fila.AddAttribute(4, "SizeMD", (int?)6);
            fila.AddAttribute(5, "Style", "text-align: center");
            fila.AddAttribute(6, "ChildContent", (RenderFragment)(columna =>
            {
                columna.OpenComponent<RadzenCard>(0);
                columna.AddAttribute(1, "Style", "height: 100%");
                columna.AddAttribute(2, "ChildContent", (RenderFragment)RenderListado);
                columna.CloseComponent();
            }));
            fila.CloseComponent();
        }));
        b.CloseComponent();
    }

    private void RenderFormulario(RenderTreeBuilder b)
    {
        b.OpenComponent<RadzenRow>(0);
        b.AddAttribute(1, "Style", "text-align: left; width: 100%; height: 59px");
        b.AddAttribute(2, "JustifyContent", JustifyContent.Center);
        b.AddAttribute(3, "ChildContent", (RenderFragment)(fila =>
        {
            fila.OpenComponent<RadzenText>(0);
            // The N2 format uses the current culture's separators, so 1234.5 renders as "1,234.50"
            // under an English culture.
            fila.AddAttribute(1, "Text", $"{L.T("cargarRetenciones.totalPagar")}: $ {totalRetencionesPendiente:N2}");
            fila.AddAttribute(2, "Style", "font-size: 32px");
            fila.CloseComponent();
        }));
        b.CloseComponent();

        b.OpenComponent<RadzenRow>(4);
        b.AddAttribute(5, "Style", "text-align: left; width: 100%; height: 59px");
        b.AddAttribute(6, "JustifyContent", JustifyContent.Center);
        b.AddAttribute(7, "ChildContent", (RenderFragment)(fila =>
        {
            fila.OpenComponent<RadzenAlert>(0);
            fila.AddAttribute(1, "Text", L.T("cargarRetenciones.reviseDatos"));
            fila.AddAttribute(2, "AlertStyle", AlertStyle.Warning);
            // Kept in the tree and toggled through Visible, so the layout of the following rows
            // stays the same when validation fails.
            fila.AddAttribute(3, "Visible", errorVisible);
            fila.AddAttribute(4, "Style", "margin-top: 0px; margin-bottom: 0px");
            fila.CloseComponent();
        }));
        b.CloseComponent();

        b.OpenComponent<RadzenRow>(8);
        b.AddAttribute(9, "Style", "width: 100%");
        b.AddAttribute(10, "JustifyContent", JustifyContent.Center);
        b.AddAttribute(11, "ChildContent", (RenderFragment)(fila =>
        {
            // Each field row gets its own region number (0, 1, 2), which RenderFilaCampo uses to
            // keep the identical inner sequence numbers of the three rows from colliding.
            RenderFilaCampo(fila, 0, L.T("cargarRetenciones.tipoRetencion"), RenderSelectorImpuesto);
            RenderFilaCampo(fila, 1, L.T("cargarRetenciones.nroRetencion"), RenderNumerosRetencion);
            RenderFilaCampo(fila, 2, L.T("cargarRetenciones.importeRetencion"), RenderImporteRetencion);
        }));
        b.CloseComponent();

        b.OpenComponent<RadzenRow>(12);
        b.AddAttribute(13, "JustifyContent", JustifyContent.Center);
        b.AddAttribute(14, "Style", "margin-top: 20px");
        b.AddAttribute(15, "ChildContent", (RenderFragment)(fila =>
        {
            fila.OpenComponent<RadzenButton>(0);
            fila.AddAttribute(1, "ButtonStyle", ButtonStyle.Warning);
            fila.AddAttribute(2, "Text", L.T("cargarRetenciones.agregarRetencion"));
            fila.AddAttribute(3, "Style", "border-radius: 10px");
            // Creating the callback with this as receiver makes Blazor re-render the component
            // after AgregarClick completes, which shows the updated totals and list.
            fila.AddAttribute(4, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, AgregarClick));
            fila.CloseComponent();
        }));
        b.CloseComponent();
    }

    /// <summary>
    /// OpenRegion starts a fresh sequence scope, so callers can reuse this helper with the same
    /// inner numbers. seq must be distinct among sibling calls.
    /// </summary>
    private void RenderFilaCampo(RenderTreeBuilder b, int seq, string etiqueta, RenderFragment campo)
    {
        b.OpenRegion(seq);
        b.OpenComponent<RadzenRow>(0);
        b.AddAttribute(1, "Style", "width: 90%; margin-top: 10px");
        b.AddAttribute(2, "ChildContent", (RenderFragment)(fila =>
        {
            fila.OpenComponent<RadzenColumn>(0);
            fila.AddAttribute(1, "Size", (int?)12);
            fila.AddAttribute(2, "SizeMD", (int?)6);
            fila.AddAttribute(3, "ChildContent", (RenderFragment)(columna =>
            {
                columna.OpenComponent<RadzenText>(0);
                columna.AddAttribute(1, "Text", etiqueta);
                columna.CloseComponent();
            }));
            fila.CloseComponent();

            fila.OpenComponent<RadzenColumn>(4);
            fila.AddAttribute(5, "Size", (int?)12);
            fila.AddAttribute(6, "SizeMD", (int?)6);
            fila.AddAttribute(7, "ChildContent", campo);
            fila.CloseComponent();
        }));
        b.CloseComponent();
        b.CloseRegion();
    }

    private void RenderSelectorImpuesto(RenderTreeBuilder b)
    {
        b.OpenComponent<RadzenDropDownDataGrid<long>>(0);
        b.AddAttribute(1, "ValueProperty", "Id");
        b.AddAttribute(2, "TextProperty", "Nombre");
        b.AddAttribute(3, "Data", impuestos);
        b.AddAttribute(4, "Style", "width: 100%");
        b.AddAttribute(5, "SearchTextPlaceholder", L.T("comun.buscar"));
        b.AddAttribute(6, "Value", idImpuesto);
        b.AddAttribute(7, "ValueChanged", EventCallback.Factory.Create<long>(this, value => { idImpuesto = value; }));
        b.AddAttribute(8, "ValueExpression", (Expression<Func<long>>)(() => idImpuesto));
        b.AddAttribute(9, "Columns", (RenderFragment)(columnas =>
        {
            columnas.OpenComponent<RadzenDropDownDataGridColumn>(0);
            columnas.AddAttribute(1, "Property", "Nombre");
            columnas.AddAttribute(2, "Title", L.T("cargarRetenciones.retencion"));
            columnas.CloseComponent();

            columnas.OpenComponent<RadzenDropDownDataGridColumn>(3);
            columnas.AddAttribute(4, "Property", "Porcentaje");
            columnas.AddAttribute(5, "Title", "%");
            // Porcentaje is shown with two decimals and a percent sign; 21 shows as "21.00%".
            columnas.AddAttribute(6, "FormatString", "{0:0.00}%");
            columnas.AddAttribute(7, "Width", "80px");
            columnas.AddAttribute(8, "TextAlign", TextAlign.End);
            columnas.CloseComponent();
        }));
        b.CloseComponent();
    }

    /// <summary>
    /// Splits the withholding number into a 5-digit branch part and an 8-digit number part, using 5
    /// and 7 of the 12 grid columns.
    /// </summary>
    private void RenderNumerosRetencion(RenderTreeBuilder b)
    {
        b.OpenComponent<RadzenRow>(0);
        b.AddAttribute(1, "ChildContent", (RenderFragment)(fila =>
        {
            fila.OpenComponent<RadzenColumn>(0);
            fila.AddAttribute(1, "Size", (int?)5);
            fila.AddAttribute(2, "ChildContent", (RenderFragment)(columna =>
                RenderNumero(columna, "00000", 99999m, sucRetencion, value => sucRetencion = value, () => sucRetencion)));
            fila.CloseComponent();

            fila.OpenComponent<RadzenColumn>(3);
            fila.AddAttribute(4, "Size", (int?)7);
            fila.AddAttribute(5, "ChildContent", (RenderFragment)(columna =>
                RenderNumero(columna, "00000000", 99999999m, numRetencion, value => numRetencion = value, () => numRetencion)));
            fila.CloseComponent();
        }));
        b.CloseComponent();
    }

    /// <summary>
    /// Shared numeric input: valor is the current value for this render, asignar writes the edited
    /// value back to the field, and expresion identifies that field for ValueExpression. Min is 0
    /// and Max is maximo, so the branch part goes up to 99999 and the number part up to 99999999.
    /// </summary>
    private void RenderNumero(RenderTreeBuilder b, string formato, decimal maximo, decimal? valor, Action<decimal?> asignar, Expression<Func<decimal?>> expresion)
    {
        b.OpenComponent<RadzenNumeric<decimal?>>(0);
        b.AddAttribute(1, "Style", "height: 35px; width: 100%");
        b.AddAttribute(2, "Format", formato);
        b.AddAttribute(3, "Min", (decimal?)0m);
        b.AddAttribute(4, "Max", (decimal?)maximo);
        b.AddAttribute(5, "Value", valor);
        b.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, asignar));
        b.AddAttribute(7, "ValueExpression", expresion);
        b.CloseComponent();
    }

    private void RenderImporteRetencion(RenderTreeBuilder b)
    {
        // Unlike the number inputs, this one sets no Min or Max; negative or zero amounts are
        // caught by the check in AgregarClick.
        b.OpenComponent<RadzenNumeric<decimal>>(0);
        b.AddAttribute(1, "Format", "$ #,##0.00");
        b.AddAttribute(2, "Value", importeRetencion);
        b.AddAttribute(3, "ValueChanged", EventCallback.Factory.Create<decimal>(this, value => { importeRetencion = value; }));
        b.AddAttribute(4, "ValueExpression", (Expression<Func<decimal>>)(() => importeRetencion));
        b.CloseComponent();
    }

    /// <summary>
    /// Header with the loaded total, then a grid with sorting, paging and filtering turned off, fed
    /// directly from retenciones.
    /// </summary>
    private void RenderListado(RenderTreeBuilder b)
    {
        b.OpenComponent<RadzenRow>(0);
        b.AddAttribute(1, "JustifyContent", JustifyContent.End);
        b.AddAttribute(2, "ChildContent", (RenderFragment)(fila =>
        {
            fila.OpenComponent<RadzenText>(0);
            fila.AddAttribute(1, "Text", $"{L.T("cargarRetenciones.totalRetenciones")}: $ {totalRetenciones:N2}");
            fila.AddAttribute(2, "Style", "font-size: 24px");
            fila.CloseComponent();
        }));
        b.CloseComponent();

        b.OpenComponent<RadzenDataGrid<RetencionItem>>(3);
        b.AddAttribute(4, "Data", retenciones);
        b.AddAttribute(5, "AllowSorting", false);
        b.AddAttribute(6, "AllowPaging", false);
        b.AddAttribute(7, "AllowFiltering", false);
        b.AddAttribute(8, "Style", "margin-top: 10px");
        b.AddAttribute(9, "EmptyText", L.T("comun.sinRegistros"));
        b.AddAttribute(10, "AllowVirtualization", true);
        b.AddAttribute(11, "Columns", (RenderFragment)RenderColumnasRetenciones);
        // Keeps a reference to the grid so the add and delete handlers can call Reload after the
        // list changes.
        b.AddComponentReferenceCapture(12, value => grid0 = (RadzenDataGrid<RetencionItem>)value);
        b.CloseComponent();
    }

    private void RenderColumnasRetenciones(RenderTreeBuilder b)
    {
        b.OpenComponent<RadzenDataGridColumn<RetencionItem>>(0);
        b.AddAttribute(1, "Property", "Nombre");
        b.AddAttribute(2, "Title", L.T("cargarRetenciones.retencion"));
        b.CloseComponent();

        b.OpenComponent<RadzenDataGridColumn<RetencionItem>>(3);
        b.AddAttribute(4, "Title", L.T("cargarRetenciones.numero"));
        b.AddAttribute(5, "Width", "140px");
        // Zero-pads both parts; SucRetencion 3 and NumRetencion 1234 display as "00003-00001234".
        b.AddAttribute(6, "Template", (RenderFragment<RetencionItem>)(ret => celda =>
            celda.AddContent(0, $"{ret.SucRetencion:00000}-{ret.NumRetencion:00000000}")));
        b.CloseComponent();

        b.OpenComponent<RadzenDataGridColumn<RetencionItem>>(7);
        b.AddAttribute(8, "Property", "Importe");
        b.AddAttribute(9, "Title", L.T("cargarRetenciones.importe"));
        b.AddAttribute(10, "FormatString", "$ {0:N2}");
        b.CloseComponent();

        b.OpenComponent<RadzenDataGridColumn<RetencionItem>>(11);
        b.AddAttribute(12, "Filterable", false);
        b.AddAttribute(13, "Sortable", false);
        b.AddAttribute(14, "Width", "70px");
        b.AddAttribute(15, "TextAlign", TextAlign.Center);
        b.AddAttribute(16, "Template", (RenderFragment<RetencionItem>)(ret => celda =>
        {
            celda.OpenComponent<RadzenButton>(0);
            celda.AddAttribute(1, "ButtonStyle", ButtonStyle.Danger);
            celda.AddAttribute(2, "Icon", "delete");
            celda.AddAttribute(3, "Size", ButtonSize.Medium);
            celda.AddAttribute(4, "Shade", Shade.Default);
            celda.AddAttribute(5, "Variant", Variant.Flat);
            // The lambda captures the row item, so each delete button removes its own row by Id.
            celda.AddAttribute(6, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => DeleteClick(args, ret)));
            celda.AddEventStopPropagationAttribute(7, "onclick", true);
            celda.CloseComponent();
        }));
        b.CloseComponent();
    }

    /// <summary>
    /// The Back button is always shown; the Next button only appears once canContinue is true.
    /// </summary>
    private void RenderBotones(RenderTreeBuilder b)
    {
        b.OpenComponent<RadzenButton>(0);
        b.AddAttribute(1, "Text", L.T("comun.volver"));
        b.AddAttribute(2, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, VolverClick));
        b.CloseComponent();

        b.OpenComponent<RadzenButton>(3);
        b.AddAttribute(4, "Text", L.T("comun.siguiente"));
        b.AddAttribute(5, "Visible", canContinue);
        b.AddAttribute(6, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, SiguienteClick));
        b.CloseComponent();
    }

    /// <summary>
    /// Local storage is read through JS interop, which is available once the component has
    /// rendered, so loading happens here rather than in OnInitializedAsync. StateHasChanged is
    /// needed because completing OnAfterRenderAsync does not trigger a render by itself.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender && !_initialized)
        {
            _initialized = true;
            await L.InitializeAsync();
            await LoadPageData();
            StateHasChanged();
        }
    }

    /// <summary>
    /// The pending total must be read before LoadRetenciones, because canContinue is computed there
    /// by comparing against it. If any step throws, an error notification is shown, and the fields
    /// keep whatever had been loaded up to that point. The finally block always clears isLoading,
    /// so the page leaves the loading state even on failure.
    /// </summary>
    private async Task LoadPageData()
    {
        try
        {
            isLoading = true;

            totalRetencionesPendiente = await LocalStorage.GetItemAsync<decimal>("pago_retenciones_total");
            idRetencionesPago = await LocalStorage.GetItemAsync<long>("pago_retenciones_id");

            impuestos = await DataService.GetAsync<List<RetencionDto>>("api/ordenes-pago/retenciones") ?? new();

            await LoadRetenciones();

            // Pre-fills the remaining balance; with a pending total of 1000 and 300 already
            // loaded, the field starts at 700. If more than the pending total is loaded, the field
            // starts at 0.
            importeRetencion = totalRetencionesPendiente - totalRetenciones;
            if (importeRetencion < 0) importeRetencion = 0;
        }
        catch (Exception)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("comun.error"),
                Detail = L.T("cargarRetenciones.errorCargarDatos")
            });
        }
        finally
        {
            isLoading = false;
        }
    }

    /// <summary>
    /// Rebuilds the rows from the server's list, mapping a null IdImpuesto or Importe to 0 and a
    /// null name to an empty string. canContinue uses exact decimal equality, so a total of 999.99
    /// against 1000.00 keeps the Next button hidden.
    /// </summary>
    private async Task LoadRetenciones()
    {
        var movimientos = await DataService.GetAsync<List<MovimientoImpuestoDto>>("api/ordenes-pago/movimientos-impuestos") ?? new();
        retenciones = movimientos.Select(m => new RetencionItem
        {
            Id = m.Id,
            IdImpuesto = m.IdImpuesto ?? 0,
            Nombre = m.NombreImpuesto ?? "",
            SucRetencion = m.SucRetencion,
            NumRetencion = m.NumRetencion,
            Importe = m.Importe ?? 0
        }).ToList();

        totalRetenciones = retenciones.Sum(r => r.Importe);
        canContinue = totalRetenciones == totalRetencionesPendiente;
    }

    /// <summary>
    /// Every required field must be set: a tax type, a positive amount, and non-zero branch and
    /// number parts. Otherwise the warning alert is shown and nothing is sent.
    /// </summary>
    private async Task AgregarClick(MouseEventArgs args)
    {
        if (idImpuesto == 0 || importeRetencion <= 0 || sucRetencion is null or 0 || numRetencion is null or 0)
        {
            errorVisible = true;
            return;
        }

        // Only one withholding per tax type is accepted, checked against the rows already loaded.
        // This path returns without touching errorVisible.
        if (retenciones.Any(r => r.IdImpuesto == idImpuesto))
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Warning,
                Summary = L.T("cargarRetenciones.duplicado"),
                Detail = L.T("cargarRetenciones.yaExisteRetencion")
            });
            return;
        }

        errorVisible = false;

        try
        {
            // Request body with neto fixed at 0m; property names come from the field names, or
            // "importe" where renamed.
            var nuevaRetencion = new
            {
                idImpuesto,
                sucRetencion,
                numRetencion,
                importe = importeRetencion,
                neto = 0m
            };

            // The response is not inspected; only an exception stops the steps that follow.
            await DataService.PostAsync<ApiResponse<decimal>>("api/ordenes-pago/movimientos-impuestos", nuevaRetencion);

            // Reloading from the server, rather than appending locally, makes the grid and totals
            // show what the API actually stored.
            await LoadRetenciones();

            if (grid0 is not null)
            {
                await grid0.Reload();
            }

            // Clears the number parts for the next entry but keeps the selected tax type.
            sucRetencion = 0;
            numRetencion = 0;

            // Recomputes the suggested amount; with a pending total of 1000 and 700 loaded after
            // the add, it becomes 300.
            importeRetencion = totalRetencionesPendiente - totalRetenciones;
            if (importeRetencion < 0) importeRetencion = 0;
        }
        catch (Exception)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("comun.error"),
                Detail = L.T("cargarRetenciones.errorGuardarRetencion")
            });
        }
    }

    /// <summary>
    /// Deletes by the row's server Id, then reloads the list and recomputes the suggested amount
    /// the same way as after an add. Any failure only shows a notification.
    /// </summary>
    private async Task DeleteClick(MouseEventArgs args, RetencionItem ret)
    {
        try
        {
            await DataService.DeleteAsync($"api/ordenes-pago/movimientos-impuestos/{ret.Id}");

            await LoadRetenciones();

            if (grid0 is not null)
            {
                await grid0.Reload();
            }

            importeRetencion = totalRetencionesPendiente - totalRetenciones;
            if (importeRetencion < 0) importeRetencion = 0;
        }
        catch (Exception)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("comun.error"),
                Detail = L.T("cargarRetenciones.errorEliminarRetencion")
            });
        }
    }

    /// <summary>
    /// Goes back in the browser history through JS interop, not through NavigationManager.
    /// </summary>
    private async Task VolverClick(MouseEventArgs args)
    {
        await JSRuntime.InvokeVoidAsync("window.history.back");
    }

    /// <summary>
    /// Sends the PUT with an empty JSON object as the body, sets "recibo_ready" to "1" in local
    /// storage, then navigates to /recibo. The navigation is in-app (forceLoad false) and adds a
    /// history entry (replace false). If the PUT or the storage write throws, the user stays on
    /// this page and sees an error notification.
    /// </summary>
    private async Task SiguienteClick(MouseEventArgs args)
    {
        try
        {
            if (idRetencionesPago > 0)
            {
                var body = new { };
                await DataService.PutAsync<ApiResponse>($"api/pagos/{idRetencionesPago}/marcar-realizado", body);
            }

            await LocalStorage.SetItemAsStringAsync("recibo_ready", "1");
            NavigationManager.NavigateTo("/recibo", false, false);
        }
        catch (Exception)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("comun.error"),
                Detail = L.T("cargarRetenciones.errorProcesar")
            });
        }
    }

    /// <summary>
    /// Item type for the tax dropdown; Id is the selected value, Nombre the shown text, and
    /// Porcentaje fills the percent column.
    /// </summary>
    public class RetencionDto
    {
        public long Id { get; set; }
        public string? Nombre { get; set; }
        public decimal? Porcentaje { get; set; }
    }

    /// <summary>
    /// Shape of each movement returned by the API; Porcentaje and Neto are received but not copied
    /// into RetencionItem.
    /// </summary>
    public class MovimientoImpuestoDto
    {
        public long Id { get; set; }
        public long? IdImpuesto { get; set; }
        public string? NombreImpuesto { get; set; }
        public decimal? Porcentaje { get; set; }
        public decimal? SucRetencion { get; set; }
        public decimal? NumRetencion { get; set; }
        public decimal? Importe { get; set; }
        public decimal? Neto { get; set; }
    }

    /// <summary>
    /// Grid row model with nullable server fields already replaced by defaults, except for the two
    /// number parts, which stay nullable.
    /// </summary>
    public class RetencionItem
    {
        public long Id { get; set; }
        public long IdImpuesto { get; set; }
        public string Nombre { get; set; } = "";
        public decimal? SucRetencion { get; set; }
        public decimal? NumRetencion { get; set; }
        public decimal Importe { get; set; }
    }
}
