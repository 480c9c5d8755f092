/*
 * Renders a page where the user picks a date range, fetches the purchases digital VAT book and the
 * IVA Simple credit files from the API, and downloads each returned text as a file. The UI is
 * built in code rather than Razor markup: BuildRenderTree and ContenidoPagina compose small
 * RenderFragment helpers for rows, columns, text and buttons. GenerarArchivos fills the content
 * and count fields that the results section reads, then sets archivosGenerados to show that
 * section. The download handlers pass the stored strings to a browser function through JS interop
 * and make no new request.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using System.Net.Http.Json;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages;

[Route("/export-libro-iva-digital-compras")]
public class ExportLibroIvaDigitalCompras : ComponentBase
{
    [Inject] private IJSRuntime JSRuntime { get; set; } = null!;
    [Inject] private ILocalizationService L { get; set; } = null!;
    [Inject] private NotificationService NotificationService { get; set; } = null!;
    [Inject] private NavigationManager NavigationManager { get; set; } = null!;
    [Inject] private IDataService DataService { get; set; } = null!;

    /// <summary>
    /// The range defaults to the first day of the current month through the current moment. Only
    /// the date part reaches the API, because the query string formats both values as yyyy-MM-dd.
    /// </summary>
    private DateTime fechaDesde = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
    private DateTime fechaHasta = DateTime.Now;
    /// <summary>
    /// isLoading drives the generate button's busy state, and archivosGenerados decides whether the
    /// whole results section is rendered.
    /// </summary>
    private bool isLoading = false;
    private bool archivosGenerados = false;
    /// <summary>
    /// These keep the texts from the last successful call. A failed call leaves them unchanged, but
    /// they stay hidden because archivosGenerados is false.
    /// </summary>
    private string contenidoCbte = "";
    private string contenidoAlicuotas = "";
    private string contenidoCreditoFiscal = "";
    private string contenidoRestitucionCredito = "";
    /// <summary>
    /// These counts feed the summary. The two line counts also disable their CSV buttons when they
    /// are zero.
    /// </summary>
    private int cantidadComprobantes = 0;
    private int cantidadAlicuotas = 0;
    private int cantidadLineasCredito = 0;
    private int cantidadLineasRestitucion = 0;

    /// <summary>
    /// Sequence numbers only need to be fixed and unique within each builder call. Each helper
    /// fragment starts again at 0 because it writes into its own region.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titulo => titulo.AddContent(0, L.T("libroIvaDigitalCompras.titulo"))));
        builder.CloseComponent();

        builder.OpenComponent<RadzenStack>(2);
        builder.AddAttribute(3, "Gap", "1rem");
        builder.AddAttribute(4, "ChildContent", (RenderFragment)ContenidoPagina);
        builder.CloseComponent();
    }

    private void ContenidoPagina(RenderTreeBuilder builder)
    {
        // Each Fila wraps a single Columna, so every block takes a full-width row on narrow
        // screens.
        builder.AddContent(0, Fila(Columna(6, Encabezado()), AlignItems.Center));

        builder.AddContent(1, Fila(Columna(null, Texto(L.T("libroIvaDigitalCompras.descripcion"), TextStyle.Body1))));

        // The two date pickers share one row, so on medium screens they sit side by side at four
        // of twelve columns each.
        builder.AddContent(2, Fila(Juntar(
            Columna(4, Juntar(
                Texto(L.T("libroIvaDigitalCompras.fechaDesde"), TextStyle.Subtitle2, "margin-bottom: 0.25rem;"),
                SelectorFecha(fechaDesde, valor => fechaDesde = valor, () => fechaDesde))),
            Columna(4, Juntar(
                Texto(L.T("libroIvaDigitalCompras.fechaHasta"), TextStyle.Subtitle2, "margin-bottom: 0.25rem;"),
                SelectorFecha(fechaHasta, valor => fechaHasta = valor, () => fechaHasta)))),
            AlignItems.Center, "margin-top: 0.5rem; margin-bottom: 10px"));

        builder.AddContent(3, Fila(Columna(null, BotonGenerar()), estilo: "margin-top: 50px;"));

        // Everything below appears only after a run that reached the success branch of
        // GenerarArchivos.
        if (archivosGenerados)
        {
            builder.AddContent(4, Fila(Columna(null, Aviso(L.T("libroIvaDigitalCompras.archivosGenerados")))));

            builder.AddContent(5, Fila(Juntar(
                Columna(3, Juntar(
                    Texto(L.T("libroIvaDigitalCompras.cantidadComprobantes"), TextStyle.Subtitle2),
                    Texto(cantidadComprobantes.ToString(), null, "font-weight: bold; font-size: 1.2rem;"))),
                Columna(3, Juntar(
                    Texto(L.T("libroIvaDigitalCompras.cantidadAlicuotas"), TextStyle.Subtitle2),
                    Texto(cantidadAlicuotas.ToString(), null, "font-weight: bold; font-size: 1.2rem;")))),
                AlignItems.Center));

            // These TXT buttons pass no disabled flag, so they stay enabled even when a count is
            // zero and the content is empty.
            builder.AddContent(6, Grupo("Libro IVA Digital (TXT)", "margin-bottom: 1rem;", Fila(Juntar(
                Columna(3, BotonDescarga(L.T("libroIvaDigitalCompras.descargarCbte"), ButtonStyle.Success, () => DescargarArchivo("cbte"))),
                Columna(3, BotonDescarga(L.T("libroIvaDigitalCompras.descargarAlicuotas"), ButtonStyle.Success, () => DescargarArchivo("alicuotas")))),
                AlignItems.Stretch, separacion: "1rem")));

            // Unlike the TXT buttons, each CSV button is disabled when its line count is 0. For
            // example, a period with no restitution lines greys out the second button.
            builder.AddContent(7, Grupo("IVA Simple - Ajustes y Otros Conceptos (CSV)", null, Juntar(
                Fila(Juntar(
                    Columna(6, Texto($"Crédito Fiscal: {cantidadLineasCredito} líneas", TextStyle.Body2)),
                    Columna(6, Texto($"Restitución Crédito: {cantidadLineasRestitucion} líneas", TextStyle.Body2))),
                    AlignItems.Center, "margin-bottom: 0.5rem;"),
                Fila(Juntar(
                    Columna(3, BotonDescarga("Crédito Fiscal (CSV)", ButtonStyle.Info, () => DescargarCsv("credito"), cantidadLineasCredito == 0)),
                    Columna(3, BotonDescarga("Restitución Crédito (CSV)", ButtonStyle.Info, () => DescargarCsv("restitucion"), cantidadLineasRestitucion == 0))),
                    AlignItems.Stretch, separacion: "1rem"))));
        }
    }

    private RenderFragment Encabezado() => builder =>
    {
        builder.OpenComponent<RadzenText>(0);
        builder.AddAttribute(1, "Text", L.T("libroIvaDigitalCompras.titulo"));
        builder.AddAttribute(2, "TextStyle", TextStyle.H3);
        builder.AddAttribute(3, "TagName", TagName.H1);
        builder.AddAttribute(4, "style", "margin: 0");
        builder.CloseComponent();
    };

    private RenderFragment BotonGenerar() => builder =>
    {
        builder.OpenComponent<RadzenButton>(0);
        builder.AddAttribute(1, "Text", L.T("libroIvaDigitalCompras.generar"));
        builder.AddAttribute(2, "Icon", "download");
        builder.AddAttribute(3, "ButtonStyle", ButtonStyle.Primary);
        // Creating the callback with this as receiver makes Blazor re-render the component after
        // GenerarArchivos completes, in addition to its own StateHasChanged calls.
        builder.AddAttribute(4, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, GenerarArchivos));
        builder.AddAttribute(5, "IsBusy", isLoading);
        builder.AddAttribute(6, "BusyText", L.T("libroIvaDigitalCompras.generando"));
        builder.CloseComponent();
    };

    private RenderFragment SelectorFecha(DateTime valor, Action<DateTime> asignar, Expression<Func<DateTime>> expresion) => builder =>
    {
        builder.OpenComponent<RadzenDatePicker<DateTime>>(0);
        builder.AddAttribute(1, "Style", "max-width: 250px;");
        builder.AddAttribute(2, "DateFormat", "dd-MM-yyyy");
        builder.AddAttribute(3, "Value", valor);
        builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, asignar));
        builder.AddAttribute(5, "ValueExpression", expresion);
        builder.CloseComponent();
    };

    private RenderFragment BotonDescarga(string texto, ButtonStyle estiloBoton, Func<Task> accion, bool? deshabilitado = null) => builder =>
    {
        builder.OpenComponent<RadzenButton>(0);
        builder.AddAttribute(1, "Text", texto);
        builder.AddAttribute(2, "Icon", "download");
        builder.AddAttribute(3, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, accion));
        builder.AddAttribute(4, "ButtonStyle", estiloBoton);
        builder.AddAttribute(5, "Style", "width: 100%; height: 100%; min-height: 50px;");
        // Disabled is emitted only when a value is given, so a null argument leaves the button's
        // default state.
        if (deshabilitado.HasValue)
        {
            builder.AddAttribute(6, "Disabled", deshabilitado.Value);
        }
        builder.CloseComponent();
    };

    /// <summary>
    /// Each optional attribute keeps its own fixed sequence number whether or not it is emitted, so
    /// Blazor's diff still matches attributes between renders.
    /// </summary>
    private static RenderFragment Fila(RenderFragment contenido, AlignItems? alineacion = null, string? estilo = null, string? separacion = null) => builder =>
    {
        builder.OpenComponent<RadzenRow>(0);
        if (alineacion.HasValue)
        {
            builder.AddAttribute(1, "AlignItems", alineacion.Value);
        }
        if (estilo != null)
        {
            builder.AddAttribute(2, "Style", estilo);
        }
        if (separacion != null)
        {
            builder.AddAttribute(3, "Gap", separacion);
        }
        builder.AddAttribute(4, "ChildContent", contenido);
        builder.CloseComponent();
    };

    private static RenderFragment Columna(int? tamanoMd, RenderFragment contenido) => builder =>
    {
        builder.OpenComponent<RadzenColumn>(0);
        // Size 12 gives full width on small screens. SizeMD overrides it from the medium
        // breakpoint, and null keeps the column full width at every size.
        builder.AddAttribute(1, "Size", 12);
        if (tamanoMd.HasValue)
        {
            builder.AddAttribute(2, "SizeMD", tamanoMd.Value);
        }
        builder.AddAttribute(3, "ChildContent", contenido);
        builder.CloseComponent();
    };

    private static RenderFragment Texto(string texto, TextStyle? estiloTexto = null, string? estilo = null) => builder =>
    {
        builder.OpenComponent<RadzenText>(0);
        builder.AddAttribute(1, "Text", texto);
        if (estiloTexto.HasValue)
        {
            builder.AddAttribute(2, "TextStyle", estiloTexto.Value);
        }
        if (estilo != null)
        {
            builder.AddAttribute(3, "Style", estilo);
        }
        builder.CloseComponent();
    };

    private static RenderFragment Aviso(string texto) => builder =>
    {
        builder.OpenComponent<RadzenAlert>(0);
        builder.AddAttribute(1, "AlertStyle", AlertStyle.Success);
        builder.AddAttribute(2, "Shade", Shade.Darker);
        builder.AddAttribute(3, "AllowClose", false);
        // The alert body reuses Texto with no text style or inline style. AllowClose false keeps
        // the alert visible for as long as the results section shows.
        builder.AddAttribute(4, "ChildContent", Texto(texto));
        builder.CloseComponent();
    };

    private static RenderFragment Grupo(string titulo, string? estilo, RenderFragment contenido) => builder =>
    {
        builder.OpenComponent<RadzenFieldset>(0);
        builder.AddAttribute(1, "Text", titulo);
        if (estilo != null)
        {
            builder.AddAttribute(2, "Style", estilo);
        }
        builder.AddAttribute(3, "ChildContent", contenido);
        builder.CloseComponent();
    };

    private static RenderFragment Juntar(params RenderFragment[] partes) => builder =>
    {
        // The loop index serves as the sequence number. This stays stable because every call site
        // passes a fixed number of parts in a fixed order.
        for (var i = 0; i < partes.Length; i++)
        {
            builder.AddContent(i, partes[i]);
        }
    };

    protected override async Task OnInitializedAsync()
    {
        // Blazor renders once when this method first yields and again after it completes, so texts
        // from L.T are refreshed after initialization.
        await L.InitializeAsync();
    }

    private async Task GenerarArchivos()
    {
        try
        {
            // Clearing archivosGenerados and forcing a render here shows the busy button and hides
            // the previous results before the request starts.
            isLoading = true;
            archivosGenerados = false;
            StateHasChanged();

            // Both dates go out as yyyy-MM-dd. For example, a range from the 1st to the 20th of a
            // month sends exactly those two days, with no time part.
            var url = $"api/compras/libro-iva-digital?fechaDesde={fechaDesde:yyyy-MM-dd}&fechaHasta={fechaHasta:yyyy-MM-dd}";
            var response = await DataService.GetAsync<ApiResponse<LibroIvaDigitalComprasResponse>>(url);

            // A null response, a false Success or missing Data all fall through to the error
            // notification below.
            if (response?.Success == true && response.Data != null)
            {
                contenidoCbte = response.Data.ContenidoCbte ?? "";
                contenidoAlicuotas = response.Data.ContenidoAlicuotas ?? "";
                cantidadComprobantes = response.Data.CantidadComprobantes;
                cantidadAlicuotas = response.Data.CantidadAlicuotas;

                // Obtener los archivos de IVA Simple (Crédito Fiscal)
                var urlIvaSimple = $"api/compras/iva-simple-credito-fiscal?fechaDesde={fechaDesde:yyyy-MM-dd}&fechaHasta={fechaHasta:yyyy-MM-dd}";
                // The IVA Simple request runs only after the digital book request succeeds. If it
                // fails, the run still counts as successful.
                var responseIvaSimple = await DataService.GetAsync<ApiResponse<IvaSimpleCreditoFiscalResponse>>(urlIvaSimple);

                if (responseIvaSimple?.Success == true && responseIvaSimple.Data != null)
                {
                    contenidoCreditoFiscal = responseIvaSimple.Data.ContenidoCreditoFiscal ?? "";
                    contenidoRestitucionCredito = responseIvaSimple.Data.ContenidoRestitucionCredito ?? "";
                    cantidadLineasCredito = responseIvaSimple.Data.CantidadLineasCredito;
                    cantidadLineasRestitucion = responseIvaSimple.Data.CantidadLineasRestitucion;
                }
                else
                {
                    // Resetting the counts to 0 disables both CSV buttons, so files from an
                    // earlier period cannot be downloaded under the new range.
                    contenidoCreditoFiscal = "";
                    contenidoRestitucionCredito = "";
                    cantidadLineasCredito = 0;
                    cantidadLineasRestitucion = 0;
                }

                // This is set only after both calls finish, so the results section never renders
                // half-filled data.
                archivosGenerados = true;
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Success,
                    Summary = L.T("libroIvaDigitalCompras.exito"),
                    Detail = L.T("libroIvaDigitalCompras.archivosListos")
                });
                // Returning here skips the error notification below, while the finally block still
                // clears the busy state.
                return;
            }

            // The server's error text is shown when present. Otherwise the localized generic
            // message is used.
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("libroIvaDigitalCompras.error"),
                Detail = response?.Error ?? L.T("libroIvaDigitalCompras.errorGenerar")
            });
        }
        catch (Exception)
        {
            // The exception itself is not shown. Because archivosGenerados was cleared before the
            // request, the results stay hidden after a throw.
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("libroIvaDigitalCompras.error"),
                Detail = L.T("libroIvaDigitalCompras.errorGenerar")
            });
        }
        finally
        {
            // Running in finally guarantees that the button leaves its busy state on every path,
            // including a thrown exception.
            isLoading = false;
            StateHasChanged();
        }
    }

    private async Task DescargarArchivo(string tipo)
    {
        // Any tipo other than "cbte" selects the alícuotas text, and the same rule picks the file
        // name.
        var contenido = tipo == "cbte" ? contenidoCbte : contenidoAlicuotas;
        // The name uses only the year and month of fechaDesde, so a range spanning several months
        // is named after its start month.
        var nombreArchivo = tipo == "cbte" 
            ? $"LIBRO_IVA_DIGITAL_COMPRAS_CBTE_{fechaDesde:yyyyMM}.txt"
            : $"LIBRO_IVA_DIGITAL_COMPRAS_ALICUOTAS_{fechaDesde:yyyyMM}.txt";

        // downloadTextFile is the page's script js/descargas.js, which the app's index.html loads.
        await JSRuntime.InvokeVoidAsync("downloadTextFile", nombreArchivo, contenido);
    }

    private async Task DescargarCsv(string tipo)
    {
        // Any tipo other than "credito" selects the restitution CSV. The name follows the same
        // start-month rule as the TXT files.
        var contenido = tipo == "credito" ? contenidoCreditoFiscal : contenidoRestitucionCredito;
        var nombreArchivo = tipo == "credito" 
            ? $"IVA_SIMPLE_CREDITO_FISCAL_{fechaDesde:yyyyMM}.csv"
            : $"IVA_SIMPLE_RESTITUCION_CREDITO_{fechaDesde:yyyyMM}.csv";

        await JSRuntime.InvokeVoidAsync("downloadTextFile", nombreArchivo, contenido);
    }

    /// <summary>
    /// This holds the Data payload of the digital book endpoint. Null texts become empty strings
    /// when copied into the page fields.
    /// </summary>
    public class LibroIvaDigitalComprasResponse
    {
        public string? ContenidoCbte { get; set; }
        public string? ContenidoAlicuotas { get; set; }
        public int CantidadComprobantes { get; set; }
        public int CantidadAlicuotas { get; set; }
    }

    /// <summary>
    /// This holds the Data payload of the IVA Simple endpoint. Its line counts decide whether each
    /// CSV button is enabled.
    /// </summary>
    public class IvaSimpleCreditoFiscalResponse
    {
        public string? ContenidoCreditoFiscal { get; set; }
        public string? ContenidoRestitucionCredito { get; set; }
        public int CantidadLineasCredito { get; set; }
        public int CantidadLineasRestitucion { get; set; }
    }
}
