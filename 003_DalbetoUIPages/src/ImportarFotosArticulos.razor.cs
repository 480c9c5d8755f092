/*
 * A Blazor page that fetches articles without a photo from the API, optionally filtered by a name
 * prefix, and sends them in batches of ten to an import endpoint. It adds up the found, not found
 * and error counts and keeps a colored log of the results. IniciarClick loads the list, resets
 * every counter, sets isProcessing and awaits ProcesarBatches, which posts each batch, updates the
 * progress and waits two seconds before the next one. The render methods read the shared flags
 * isLoading, isProcessing and isFinished to switch between the filter form, the progress bar with
 * its cancel button, and the final summary. CancelarClick only signals the token source, which the
 * loop checks before each batch.
 */
namespace Dalbeto.UI.Pages;

using System.Linq.Expressions;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using Dalbeto.UI.Services;
using Dalbeto.Shared.Models.DTOs;

/// <summary>
/// The page is reached at this route, and both of its back buttons navigate to /utilidades-stock.
/// </summary>
[Route("/importar-fotos-articulos")]
public class ImportarFotosArticulos : ComponentBase
{
    [Inject] private ILocalizationService L { get; set; } = null!;
    [Inject] private NotificationService NotificationService { get; set; } = null!;
    [Inject] private NavigationManager NavigationManager { get; set; } = null!;
    [Inject] private IDataService DataService { get; set; } = null!;

    /// <summary>
    /// isLoading is true only while the article list request is outstanding, and it drives the busy
    /// state of the Iniciar button.
    /// </summary>
    private bool isLoading = false;
    /// <summary>
    /// isProcessing is true while the batch loop runs; it hides the filter form and shows the
    /// cancel button.
    /// </summary>
    private bool isProcessing = false;
    /// <summary>
    /// isFinished is set in the finally block of ProcesarBatches. Once it is true the filter form
    /// is no longer rendered, so the page offers no way to start a second run.
    /// </summary>
    private bool isFinished = false;
    /// <summary>
    /// Created at the start of each run and disposed and set to null when the run ends. Outside a
    /// run it is null, so CancelarClick does nothing.
    /// </summary>
    private CancellationTokenSource? cts;

    private string? prefijo;
    /// <summary>
    /// Holds the list returned by the API. ProcesarBatches slices it into batches, and it is posted
    /// back unchanged as the request body.
    /// </summary>
    private List<ArticuloSinFotoDto> articulos = new();
    private int totalArticulos;
    private int procesados;
    /// <summary>
    /// Ranges from 0 to 100 and is recalculated after each batch; the finally block forces it to
    /// 100 even when a run is cancelled or fails.
    /// </summary>
    private double progressPercent;
    /// <summary>
    /// These three totals come from the server's batch results. A failed batch request adds its
    /// whole size to totalErrores instead.
    /// </summary>
    private int totalEncontrados;
    private int totalNoEncontrados;
    private int totalErrores;

    /// <summary>
    /// Entries are only ever appended during a run and are cleared when a new list loads
    /// successfully.
    /// </summary>
    private List<LogEntry> log = new();

    /// <summary>
    /// Builds the page by hand, with hard-coded sequence numbers that Blazor uses to match elements
    /// between renders. The log card is added only once there is at least one entry.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Importar Fotos Artículos")));
        builder.CloseComponent();

        builder.OpenComponent<RadzenStack>(3);
        builder.AddAttribute(4, "Gap", "1rem");
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(page =>
        {
            RenderCabecera(page);
            RenderPanel(page);
            if (log.Count > 0)
                RenderLog(page);
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders the title row with the icon and heading on one half and a back button on the other;
    /// on small screens each half takes the full width.
    /// </summary>
    private void RenderCabecera(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenRow>(10);
        builder.AddAttribute(11, "AlignItems", AlignItems.Center);
        builder.AddAttribute(12, "ChildContent", (RenderFragment)(row =>
        {
            row.OpenComponent<RadzenColumn>(13);
            row.AddAttribute(14, "Size", (int?)12);
            row.AddAttribute(15, "SizeMD", (int?)6);
            row.AddAttribute(16, "ChildContent", (RenderFragment)(col =>
            {
                col.OpenComponent<RadzenStack>(17);
                col.AddAttribute(18, "Orientation", Orientation.Horizontal);
                col.AddAttribute(19, "AlignItems", AlignItems.Center);
                col.AddAttribute(20, "Gap", "0.5rem");
                col.AddAttribute(21, "ChildContent", (RenderFragment)(titulo =>
                {
                    titulo.OpenComponent<RadzenIcon>(22);
                    titulo.AddAttribute(23, "Icon", "add_photo_alternate");
                    titulo.AddAttribute(24, "Style", "font-size: 28px; color: var(--rz-primary)");
                    titulo.CloseComponent();

                    titulo.OpenComponent<RadzenText>(25);
                    titulo.AddAttribute(26, "Text", "Importar Fotos Artículos");
                    titulo.AddAttribute(27, "TextStyle", TextStyle.H3);
                    titulo.AddAttribute(28, "TagName", TagName.H1);
                    titulo.AddAttribute(29, "style", "margin: 0");
                    titulo.CloseComponent();
                }));
                col.CloseComponent();
            }));
            row.CloseComponent();

            row.OpenComponent<RadzenColumn>(30);
            row.AddAttribute(31, "Size", (int?)12);
            row.AddAttribute(32, "SizeMD", (int?)6);
            row.AddAttribute(33, "ChildContent", (RenderFragment)(col =>
            {
                col.OpenComponent<RadzenStack>(34);
                col.AddAttribute(35, "Orientation", Orientation.Horizontal);
                col.AddAttribute(36, "JustifyContent", JustifyContent.End);
                col.AddAttribute(37, "ChildContent", (RenderFragment)(acciones =>
                {
                    acciones.OpenComponent<RadzenButton>(38);
                    acciones.AddAttribute(39, "Text", "Volver");
                    acciones.AddAttribute(40, "Icon", "arrow_back");
                    acciones.AddAttribute(41, "ButtonStyle", ButtonStyle.Light);
                    acciones.AddAttribute(42, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigationManager.NavigateTo("/utilidades-stock")));
                    acciones.CloseComponent();
                }));
                col.CloseComponent();
            }));
            row.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders the main card. Its sections depend on the flags: the filter form while idle,
    /// progress whenever there are articles, cancel during processing, and the summary once
    /// finished.
    /// </summary>
    private void RenderPanel(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenCard>(50);
        builder.AddAttribute(51, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<RadzenStack>(52);
            card.AddAttribute(53, "Gap", "1rem");
            card.AddAttribute(54, "ChildContent", (RenderFragment)(panel =>
            {
                panel.OpenComponent<RadzenText>(55);
                panel.AddAttribute(56, "TextStyle", TextStyle.Body1);
                panel.AddAttribute(57, "ChildContent", (RenderFragment)(texto => texto.AddContent(58,
                    "Busca automáticamente fotos de artículos por código de barras. " +
                    "Se procesarán los artículos activos que no tengan imagen y cuyo código sea un código de barras numérico (8+ dígitos). " +
                    "Los resultados se ordenan alfabéticamente por nombre.")));
                panel.CloseComponent();

                // The filter form shows only before a run starts, and disappears for good after
                // one ends because isFinished is then true.
                if (!isProcessing && !isFinished)
                {
                    panel.OpenComponent<RadzenStack>(60);
                    panel.AddAttribute(61, "Orientation", Orientation.Horizontal);
                    panel.AddAttribute(62, "AlignItems", AlignItems.End);
                    panel.AddAttribute(63, "Gap", "0.5rem");
                    panel.AddAttribute(64, "Wrap", FlexWrap.Wrap);
                    panel.AddAttribute(65, "ChildContent", (RenderFragment)(filtro =>
                    {
                        filtro.OpenComponent<RadzenStack>(66);
                        filtro.AddAttribute(67, "Gap", "0.25rem");
                        filtro.AddAttribute(68, "ChildContent", (RenderFragment)(campo =>
                        {
                            campo.OpenComponent<RadzenLabel>(69);
                            campo.AddAttribute(70, "Text", "Filtrar por nombre (prefijo)");
                            campo.AddAttribute(71, "Component", "prefijo");
                            campo.CloseComponent();

                            campo.OpenComponent<RadzenTextBox>(72);
                            campo.AddAttribute(73, "Placeholder", "Ej: A, AC, MAR...");
                            campo.AddAttribute(74, "Name", "prefijo");
                            campo.AddAttribute(75, "Style", "width: 200px");
                            // Pressing Enter in the box starts the run just like the button.
                            // IniciarClick ignores the call if a load or run is already in
                            // progress.
                            campo.AddAttribute(76, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, async (KeyboardEventArgs e) =>
                            {
                                if (e.Key == "Enter")
                                    await IniciarClick();
                            }));
                            campo.AddAttribute(77, "Value", prefijo);
                            campo.AddAttribute(78, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => prefijo = value));
                            campo.AddAttribute(79, "ValueExpression", (Expression<Func<string?>>)(() => prefijo));
                            // Immediate makes the text box push its value as the user types, so
                            // prefijo already holds the typed text when Enter is handled.
                            campo.AddAttribute(80, "Immediate", true);
                            campo.CloseComponent();
                        }));
                        filtro.CloseComponent();

                        filtro.OpenComponent<RadzenButton>(80);
                        filtro.AddAttribute(81, "Text", "Iniciar");
                        filtro.AddAttribute(82, "Icon", "play_arrow");
                        filtro.AddAttribute(83, "ButtonStyle", ButtonStyle.Primary);
                        filtro.AddAttribute(84, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, IniciarClick));
                        // The button shows its busy text only while the article list is loading,
                        // not during the batch run.
                        filtro.AddAttribute(85, "IsBusy", isLoading);
                        filtro.AddAttribute(86, "BusyText", "Cargando artículos...");
                        filtro.CloseComponent();
                    }));
                    panel.CloseComponent();
                }

                // Shown once a non-empty list has loaded. While idle it reports how many articles
                // were found, and the branches below switch the text for processing and finished.
                if (totalArticulos > 0)
                {
                    panel.OpenComponent<RadzenStack>(90);
                    panel.AddAttribute(91, "Gap", "0.5rem");
                    panel.AddAttribute(92, "ChildContent", (RenderFragment)(progreso =>
                    {
                        progreso.OpenComponent<RadzenText>(93);
                        progreso.AddAttribute(94, "TextStyle", TextStyle.Body2);
                        progreso.AddAttribute(95, "ChildContent", (RenderFragment)(estado =>
                        {
                            // isProcessing is checked first because, while a run is active,
                            // isFinished is still false from the reset in IniciarClick.
                            if (isProcessing)
                            {
                                estado.AddContent(96, "Procesando ");
                                estado.AddContent(97, procesados);
                                estado.AddContent(98, " de ");
                                estado.AddContent(99, totalArticulos);
                                estado.AddContent(100, " artículos...");
                                return;
                            }
                            if (isFinished)
                            {
                                estado.AddContent(101, "Proceso finalizado. ");
                                estado.AddContent(102, totalArticulos);
                                estado.AddContent(103, " artículos analizados.");
                                return;
                            }
                            estado.AddContent(104, "Se encontraron ");
                            estado.AddContent(105, totalArticulos);
                            estado.AddContent(106, " artículos sin foto con código de barras");
                            // The suffix repeats the trimmed prefix that was sent to the API. For
                            // example, a value of " mar " is shown as (filtro: "mar").
                            estado.AddContent(107, string.IsNullOrWhiteSpace(prefijo) ? "" : $" (filtro: \"{prefijo.Trim()}\")");
                            estado.AddContent(108, ".");
                        }));
                        progreso.CloseComponent();

                        progreso.OpenComponent<RadzenProgressBar>(109);
                        progreso.AddAttribute(110, "Value", progressPercent);
                        progreso.AddAttribute(111, "ShowValue", true);
                        progreso.AddAttribute(112, "Style", "height: 24px");
                        progreso.CloseComponent();
                    }));
                    panel.CloseComponent();
                }

                // Cancel only requests a stop. The current batch, including its two-second delay,
                // still completes before the loop sees the request.
                if (isProcessing)
                {
                    panel.OpenComponent<RadzenButton>(120);
                    panel.AddAttribute(121, "Text", "Cancelar");
                    panel.AddAttribute(122, "Icon", "stop");
                    panel.AddAttribute(123, "ButtonStyle", ButtonStyle.Warning);
                    panel.AddAttribute(124, "Variant", Variant.Outlined);
                    panel.AddAttribute(125, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelarClick));
                    panel.CloseComponent();
                }

                // The summary shows the totals added up across all batches, including errors
                // counted for batches whose request failed.
                if (isFinished)
                {
                    panel.OpenComponent<RadzenCard>(130);
                    panel.AddAttribute(131, "Style", "background: var(--rz-base-200); color: var(--rz-text-color);");
                    panel.AddAttribute(132, "ChildContent", (RenderFragment)(resumen =>
                    {
                        resumen.OpenComponent<RadzenStack>(133);
                        resumen.AddAttribute(134, "Gap", "0.25rem");
                        resumen.AddAttribute(135, "ChildContent", (RenderFragment)(lineas =>
                        {
                            lineas.OpenComponent<RadzenText>(136);
                            lineas.AddAttribute(137, "TextStyle", TextStyle.H6);
                            lineas.AddAttribute(138, "ChildContent", (RenderFragment)(t => t.AddContent(139, "Resumen")));
                            lineas.CloseComponent();

                            lineas.OpenComponent<RadzenText>(140);
                            lineas.AddAttribute(141, "TextStyle", TextStyle.Body2);
                            lineas.AddAttribute(142, "ChildContent", (RenderFragment)(t =>
                            {
                                t.AddContent(143, "Fotos importadas: ");
                                t.OpenElement(144, "b");
                                t.AddContent(145, totalEncontrados);
                                t.CloseElement();
                            }));
                            lineas.CloseComponent();

                            lineas.OpenComponent<RadzenText>(146);
                            lineas.AddAttribute(147, "TextStyle", TextStyle.Body2);
                            lineas.AddAttribute(148, "ChildContent", (RenderFragment)(t =>
                            {
                                t.AddContent(149, "No encontrados: ");
                                t.OpenElement(150, "b");
                                t.AddContent(151, totalNoEncontrados);
                                t.CloseElement();
                            }));
                            lineas.CloseComponent();

                            lineas.OpenComponent<RadzenText>(152);
                            lineas.AddAttribute(153, "TextStyle", TextStyle.Body2);
                            lineas.AddAttribute(154, "ChildContent", (RenderFragment)(t =>
                            {
                                t.AddContent(155, "Errores: ");
                                t.OpenElement(156, "b");
                                t.AddContent(157, totalErrores);
                                t.CloseElement();
                            }));
                            lineas.CloseComponent();
                        }));
                        resumen.CloseComponent();
                    }));
                    panel.CloseComponent();

                    panel.OpenComponent<RadzenButton>(160);
                    panel.AddAttribute(161, "Text", "Volver a utilidades");
                    panel.AddAttribute(162, "Icon", "arrow_back");
                    panel.AddAttribute(163, "ButtonStyle", ButtonStyle.Secondary);
                    panel.AddAttribute(164, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigationManager.NavigateTo("/utilidades-stock")));
                    panel.CloseComponent();
                }
            }));
            card.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders the log in a scrollable monospace box, one div per entry, colored by the entry's
    /// type through GetLogStyle.
    /// </summary>
    private void RenderLog(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenCard>(200);
        builder.AddAttribute(201, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<RadzenText>(202);
            card.AddAttribute(203, "TextStyle", TextStyle.H6);
            card.AddAttribute(204, "Style", "margin-bottom: 0.5rem");
            card.AddAttribute(205, "ChildContent", (RenderFragment)(t => t.AddContent(206, "Log")));
            card.CloseComponent();

            card.OpenElement(207, "div");
            card.AddAttribute(208, "style", "max-height: 400px; overflow-y: auto; font-family: monospace; font-size: 0.85rem; line-height: 1.6");
            foreach (var entrada in log)
            {
                card.OpenElement(209, "div");
                card.AddAttribute(210, "style", GetLogStyle(entrada.Tipo));
                card.AddContent(211, entrada.Texto);
                card.CloseElement();
            }
            card.CloseElement();
        }));
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        // Initializes the localization service before the page does any work; the page's own
        // labels are literal strings.
        await L.InitializeAsync();
    }

    /// <summary>
    /// Loads the article list and then runs the whole import. The early return stops a second click
    /// or Enter press from starting an overlapping load or run.
    /// </summary>
    private async Task IniciarClick()
    {
        if (isLoading || isProcessing)
            return;
        isLoading = true;
        // Rendering here shows the busy button before the request is awaited.
        StateHasChanged();

        try
        {
            var url = "api/articulos/sin-foto";
            // The prefix is trimmed and URL-escaped. For example, "A&B " becomes ?prefijo=A%26B,
            // and a blank or whitespace-only value sends no filter at all.
            if (!string.IsNullOrWhiteSpace(prefijo))
                url += $"?prefijo={Uri.EscapeDataString(prefijo.Trim())}";

            var response = await DataService.GetAsync<ApiResponse<List<ArticuloSinFotoDto>>>(url);
            // A failed response, a missing list and an empty list are all handled the same way: an
            // info notification, using the server's error text when there is one, and no change to
            // the previous state.
            if (response?.Success != true || response.Data is null || response.Data.Count == 0)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Info,
                    Summary = "Info",
                    Detail = response?.Error ?? "No se encontraron artículos sin foto con código de barras"
                });
                isLoading = false;
                return;
            }

            // Every counter and the log are reset only after a non-empty list arrives, so an empty
            // result leaves the earlier figures on screen.
            articulos = response.Data;
            totalArticulos = articulos.Count;
            procesados = 0;
            progressPercent = 0;
            totalEncontrados = 0;
            totalNoEncontrados = 0;
            totalErrores = 0;
            log.Clear();
            isFinished = false;
            isLoading = false;
            // Setting isProcessing and rendering before the loop hides the form and shows the
            // progress text and cancel button for the whole run.
            isProcessing = true;
            StateHasChanged();

            // Awaited, so this handler does not return until every batch is done. ProcesarBatches
            // catches its own exceptions, so the catch below effectively covers the list request.
            await ProcesarBatches();
        }
        catch (Exception ex)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = "Error",
                Detail = $"Error al obtener artículos: {ex.Message}"
            });
            isLoading = false;
        }

        // The final render covers both paths, showing either the cleared busy state after an error
        // or the finished state after a run.
        StateHasChanged();
    }

    /// <summary>
    /// Posts the loaded articles in fixed-size batches, one after another, and updates the totals,
    /// log and progress after each. Any exception ends the loop, and the finally block always
    /// leaves the page in the finished state.
    /// </summary>
    private async Task ProcesarBatches()
    {
        cts = new CancellationTokenSource();
        // With 25 articles the loop runs at i = 0, 10 and 20, sending batches of 10, 10 and 5.
        const int batchSize = 10;

        try
        {
            for (int i = 0; i < totalArticulos; i += batchSize)
            {
                // Cancellation is checked only here, before each batch. A request that arrives
                // during the last batch therefore never logs the cancellation message.
                if (cts.Token.IsCancellationRequested)
                {
                    AddLog("Proceso cancelado por el usuario", "warn");
                    break;
                }

                var batch = articulos.Skip(i).Take(batchSize).ToList();

                var response = await DataService.PostAsync<ApiResponse<ImportarFotosResultDto>>(
                    "api/articulos/importar-fotos", batch);

                // On success, the server's counts are added to the totals and each detail line is
                // logged.
                if (response?.Success == true && response.Data is not null)
                {
                    var r = response.Data;
                    totalEncontrados += r.Encontrados;
                    totalNoEncontrados += r.NoEncontrados;
                    totalErrores += r.Errores;

                    foreach (var detalle in r.Detalle)
                    {
                        // The log type comes from case-sensitive substring checks on the server's
                        // message, in this order. A message containing both "importada" and
                        // "Error" is logged as ok, and anything matching neither is info.
                        var tipo = detalle.Resultado.Contains("importada") ? "ok"
                                 : detalle.Resultado.Contains("Error") ? "error"
                                 : "info";
                        AddLog($"[{detalle.Codigo}] {detalle.Resultado}", tipo);
                    }
                }
                else
                {
                    AddLog($"Error en batch: {response?.Error ?? "Error desconocido"}", "error");
                    // A failed batch request counts every article in that batch as an error,
                    // because no per-article result is available.
                    totalErrores += batch.Count;
                }

                // The count is capped at the total. For example, with i = 20 and 25 articles,
                // Math.Min(30, 25) gives 25, so progress shows 25 / 25 * 100 = 100.
                procesados = Math.Min(i + batchSize, totalArticulos);
                // The guard avoids dividing by zero, although the loop body only runs when
                // totalArticulos is greater than zero.
                progressPercent = totalArticulos > 0 ? (double)procesados / totalArticulos * 100 : 0;
                StateHasChanged();

                // The pause follows every batch, including the last, and is given no token, so
                // cancelling does not shorten it.
                await Task.Delay(2000);
            }
        }
        catch (Exception ex)
        {
            // An exception from a request stops the remaining batches. Only its message is logged,
            // and the totals keep what was added before it.
            AddLog($"Error: {ex.Message}", "error");
        }
        finally
        {
            // Runs after a normal end, a cancellation or an exception. It marks the run finished,
            // fills the bar and disposes the token source so that CancelarClick becomes a no-op.
            isProcessing = false;
            isFinished = true;
            progressPercent = 100;
            cts?.Dispose();
            cts = null;
            StateHasChanged();
        }
    }

    private void CancelarClick()
    {
        // Only signals the token; ProcesarBatches decides when to stop, at the top of its next
        // iteration.
        cts?.Cancel();
    }

    /// <summary>
    /// Appends an entry without rendering. The caller's StateHasChanged after each batch makes new
    /// entries visible.
    /// </summary>
    private void AddLog(string texto, string tipo)
    {
        log.Add(new LogEntry { Texto = texto, Tipo = tipo });
    }

    /// <summary>
    /// Maps a log type to a CSS color variable. Types with no case of their own, such as info, get
    /// the default text color.
    /// </summary>
    private string GetLogStyle(string tipo) => tipo switch
    {
        "ok" => "color: var(--rz-success)",
        "error" => "color: var(--rz-danger)",
        "warn" => "color: var(--rz-warning)",
        _ => "color: var(--rz-text-color)"
    };

    /// <summary>
    /// One log line. Tipo is one of the strings matched in GetLogStyle and defaults to info.
    /// </summary>
    private class LogEntry
    {
        public string Texto { get; set; } = "";
        public string Tipo { get; set; } = "info";
    }

    /// <summary>
    /// The shape of each article in the sin-foto response. The same objects are posted back in
    /// batches to the import endpoint.
    /// </summary>
    private class ArticuloSinFotoDto
    {
        public long Id { get; set; }
        public string? Codigo { get; set; }
        public string? Nombre { get; set; }
    }

    /// <summary>
    /// The import endpoint's result for one batch. Its counts are added to the page totals and its
    /// Detail lines are written to the log.
    /// </summary>
    private class ImportarFotosResultDto
    {
        public int Procesados { get; set; }
        public int Encontrados { get; set; }
        public int NoEncontrados { get; set; }
        public int Errores { get; set; }
        public List<ImportarFotoDetalleDto> Detalle { get; set; } = new();
    }

    /// <summary>
    /// One per-article result. Codigo and Resultado form the log line, and Resultado also decides
    /// the line's color.
    /// </summary>
    private class ImportarFotoDetalleDto
    {
        public long Id { get; set; }
        public string Codigo { get; set; } = "";
        public string Resultado { get; set; } = "";
        public string? ImagenUrl { get; set; }
    }
}
