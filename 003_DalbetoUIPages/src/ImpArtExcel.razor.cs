/*
 * Imports article data from an uploaded spreadsheet in two server round trips. On start the page
 * loads supplier and price-list lookups. A chosen file is read fully into memory, and
 * ProcesarClick sends it base64-encoded, with the typed column letters turned into numbers, to get
 * parsed rows back into excelDataList. ImportarClick then checks the search and update options and
 * posts those rows in batches of 50, updating a "done / total" progress string between batches.
 * isProcessing is set true for the length of each server call, and ImportarClick has nothing to
 * send until a ProcesarClick has succeeded.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages;

[Route("/imp-art-excel")]
public partial class ImpArtExcel : ComponentBase
{
    [Inject] private ILocalizationService L { get; set; } = default!;
    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
    [Inject] private DialogService DialogService { get; set; } = default!;
    [Inject] private NotificationService NotificationService { get; set; } = default!;
    [Inject] private NavigationManager NavigationManager { get; set; } = default!;
    [Inject] private IDataService DataService { get; set; } = default!;

    // Estado del componente
    private string archivo = ""; // Nombre del archivo seleccionado (para display)
    /// <summary>
    /// Shows "processed / total" during ImportarClick, counting rows the server reports as
    /// processed.
    /// </summary>
    private string valorProgreso = ""; // Estado de la importación

    // Mapeo de columnas (letras como A, B, C, etc.)
    private string colCodigo = "";
    /// <summary>
    /// Each column field holds letters typed by the user; ProcesarClick turns them into 1-based
    /// numbers, sending 0 for blank or non-letter input.
    /// </summary>
    private string colDescripcion = "";
    private string colPrecio = "";
    private string colGrupo = "";
    private string colRubro = "";
    private string colIva = "";
    private string colMoneda = "";

    // Opciones de radio buttons
    private int buscar = 1; // 1=Código, 2=Descripción, 3=Master
    /// <summary>
    /// Update value 2 needs numLista, and value 3 in either option needs numProv, before
    /// ImportarClick sends anything; both values go to the server unchanged as MetodoBusqueda and
    /// TipoActualizacion.
    /// </summary>
    private int actualizar = 1; // 1=Costos, 2=Precios, 3=Master

    // Dropdowns
    private List<ProveedorLookupDto> proveedores = new();
    private List<ListaPrecioLookupDto> listasPrecios = new();
    /// <summary>
    /// Stays null until chosen; it is sent as IdProveedor even when the chosen options do not
    /// require it.
    /// </summary>
    private decimal? numProv = null;
    private decimal? numLista = null;

    // Estado de procesamiento
    private bool isProcessing = false;
    /// <summary>
    /// Reset to null at the start of each selection, so a read that fails leaves no old bytes for
    /// ProcesarClick to send.
    /// </summary>
    private byte[]? fileContent = null;
    private string? fileName = null;
    /// <summary>
    /// Replaced only when ProcesarClick gets a successful response with data; ImportarClick reads
    /// it in batches.
    /// </summary>
    private List<ExcelDataDto> excelDataList = new();
    /// <summary>
    /// SelectFile clicks the element behind this component.
    /// </summary>
    private InputFile? fileInputRef;

    protected override async Task OnInitializedAsync()
    {
        await L.InitializeAsync();
        await LoadData();
    }

    /// <summary>
    /// Makes the two requests one after the other; a null result becomes an empty list. An
    /// exception in the second call leaves proveedores filled and listasPrecios empty, with a
    /// single error notice for both.
    /// </summary>
    private async Task LoadData()
    {
        try
        {
            // Cargar lookups - Proveedores desde API
            var provList = await DataService.GetAsync<List<ProveedorLookupDto>>("api/ordenes-pago/proveedores/dropdown");
            proveedores = provList ?? new List<ProveedorLookupDto>();

            // Listas de precios
            var listas = await DataService.GetAsync<List<ListaPrecioLookupDto>>("api/lookup/listas-precios");
            listasPrecios = listas ?? new List<ListaPrecioLookupDto>();
        }
        catch (Exception)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = "Error",
                Detail = L.T("impArtExcel.errorCargarDatos")
            });
        }
    }

    private async Task SelectFile()
    {
        if (fileInputRef?.Element is { } element)
        {
            // Calls the click method with the element as its receiver, which opens the browser's
            // file picker from code.
            await JSRuntime.InvokeVoidAsync("HTMLElement.prototype.click.call", fileInputRef.Element);
        }
    }

    private async Task OnFileSelected(InputFileChangeEventArgs e)
    {
        try
        {
            var file = e.File;
            if (file != null)
            {
                // The name is shown before reading, so it stays on screen even if the read below
                // fails.
                fileName = file.Name;
                archivo = file.Name;
                fileContent = null;

                // A file over 10 MB throws here; the catch shows an error and fileContent stays
                // null.
                using var stream = file.OpenReadStream(maxAllowedSize: 10 * 1024 * 1024); // 10MB max
                using var ms = new MemoryStream();
                await stream.CopyToAsync(ms);
                fileContent = ms.ToArray();

                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Success,
                    Summary = "Archivo",
                    Detail = L.T("impArtExcel.archivoSeleccionado")
                });
            }
        }
        catch (Exception)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = "Error",
                Detail = L.T("impArtExcel.errorSeleccionar")
            });
        }
    }

    /// <summary>
    /// Sends the raw file plus column numbers to the server for parsing; the rows come back as text
    /// fields and are kept for the import step.
    /// </summary>
    private async Task ProcesarClick()
    {
        if (fileContent == null)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = "Error",
                Detail = L.T("impArtExcel.debeSeleccionar")
            });
            return;
        }

        try
        {
            isProcessing = true;
            // Renders before the await so the page reflects isProcessing while the request runs.
            StateHasChanged();

            var request = new ProcesarExcelRequest
            {
                FileContent = Convert.ToBase64String(fileContent),
                FileName = fileName,
                ColCodigo = ColumnLetterToNumber(colCodigo),
                ColDescripcion = ColumnLetterToNumber(colDescripcion),
                ColPrecio = ColumnLetterToNumber(colPrecio),
                ColGrupo = ColumnLetterToNumber(colGrupo),
                ColRubro = ColumnLetterToNumber(colRubro),
                ColIva = ColumnLetterToNumber(colIva),
                ColMoneda = ColumnLetterToNumber(colMoneda)
            };

            var response = await DataService.PostAsync<ApiResponse<List<ExcelDataDto>>>("api/import/procesar-excel-articulos", request);

            // Both Success and non-null Data are needed; on failure the server's Error text is
            // shown if present, and the earlier excelDataList is left as it was.
            if (response?.Success == true && response.Data != null)
            {
                excelDataList = response.Data;
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Success,
                    Summary = L.T("impArtExcel.procesado"),
                    Detail = string.Format(L.T("impArtExcel.procesadosRegistros"), excelDataList.Count)
                });
            }
            else
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = "Error",
                    Detail = response?.Error ?? L.T("impArtExcel.errorProcesar")
                });
            }
        }
        catch (Exception)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = "Error",
                Detail = L.T("impArtExcel.errorProcesar")
            });
        }
        finally
        {
            // Runs on success, failure and exception, so isProcessing never stays true after a
            // request.
            isProcessing = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Checks run in order: rows present, then price list for update mode 2, then supplier for mode
    /// 3, each stopping with its own message.
    /// </summary>
    private async Task ImportarClick()
    {
        if (excelDataList == null || !excelDataList.Any())
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = "Error",
                Detail = L.T("impArtExcel.debeProcesar")
            });
            return;
        }

        if (actualizar == 2 && numLista == null)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = "Error",
                Detail = L.T("impArtExcel.debeSeleccionarLista")
            });
            return;
        }

        if ((buscar == 3 || actualizar == 3) && numProv == null)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = "Error",
                Detail = L.T("impArtExcel.debeSeleccionarProveedor")
            });
            return;
        }

        try
        {
            isProcessing = true;

            // Dividir en lotes de 50
            int total = excelDataList.Count;
            int procesadosTotal = 0;
            int batchSize = 50;
            bool huboError = false;
            valorProgreso = $"0 / {total}";
            StateHasChanged();
            // Yields once so the queued render of "0 / total" can happen before the first request
            // blocks on the network.
            await Task.Delay(1);

            // With 120 rows, i takes 0, 50 and 100, giving batches of 50, 50 and 20 sent one after
            // another.
            for (int i = 0; i < total; i += batchSize)
            {
                var batch = excelDataList.Skip(i).Take(batchSize).ToList();

                var request = new ImportarArticulosRequest
                {
                    Data = batch,
                    MetodoBusqueda = buscar,
                    TipoActualizacion = actualizar,
                    IdProveedor = numProv,
                    IdListaPrecios = numLista
                };

                // Each batch waits for the previous one, so the server sees them in list order.
                var response = await DataService.PostAsync<ApiResponse<ImportarResultDto>>("api/import/importar-articulos", request);

                if (response?.Success == true)
                {
                    // Adds the server's Procesados count rather than the batch size, so the final
                    // value can be below total; missing Data counts as 0.
                    procesadosTotal += response.Data?.Procesados ?? 0;
                    valorProgreso = $"{procesadosTotal} / {total}";
                    StateHasChanged();
                    await Task.Delay(1);
                }
                else
                {
                    huboError = true;
                    NotificationService.Notify(new NotificationMessage
                    {
                        Severity = NotificationSeverity.Error,
                        Summary = "Error",
                        Detail = response?.Error ?? L.T("impArtExcel.errorImportar")
                    });
                    // Stops at the first failed batch; batches already accepted are not undone,
                    // and no success message follows.
                    break;
                }
            }

            if (!huboError)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Success,
                    Summary = L.T("impArtExcel.importacion"),
                    Detail = L.T("impArtExcel.importacionExitosa"),
                    Duration = 5000
                });
            }
        }
        catch (Exception)
        {
            // An exception partway through also skips the success message, and the progress text
            // keeps its last value.
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = "Error",
                Detail = L.T("impArtExcel.errorImportarArticulos")
            });
        }
        finally
        {
            isProcessing = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Reads a spreadsheet column name as a base-26 number with digits A=1 to Z=26, so A is 1, Z is
    /// 26 and AA is 27; blank input or any character outside A-Z after trimming and upper-casing
    /// gives 0.
    /// </summary>
    private static int ColumnLetterToNumber(string column)
    {
        if (string.IsNullOrWhiteSpace(column))
            return 0;

        column = column.Trim().ToUpperInvariant();
        int result = 0;
        foreach (char c in column)
        {
            if (c < 'A' || c > 'Z')
                return 0;
            // Tracing "AB": after A the result is 0*26+1 = 1, and after B it is 1*26+2 = 28.
            result = result * 26 + (c - 'A' + 1);
        }
        return result;
    }

    // DTOs
    public class ProveedorLookupDto
    {
        /// <summary>
        /// numProv is compared against this value.
        /// </summary>
        public decimal Id { get; set; }
        public string? Codigo { get; set; }
        public string? Nombre { get; set; }
    }

    public class ListaPrecioLookupDto
    {
        public decimal Id { get; set; }
        public string? Nombre { get; set; }
    }

    /// <summary>
    /// One parsed spreadsheet row; every value, including price and IVA, travels as text.
    /// </summary>
    public class ExcelDataDto
    {
        public string? Codigo { get; set; }
        public string? Descripcion { get; set; }
        public string? Precio { get; set; }
        public string? Grupo { get; set; }
        public string? Rubro { get; set; }
        public string? Iva { get; set; }
        public string? Moneda { get; set; }
    }

    /// <summary>
    /// FileContent holds the base64 form of the file bytes; a column left at 0 means the user gave
    /// no valid letter for it.
    /// </summary>
    public class ProcesarExcelRequest
    {
        public string FileContent { get; set; } = "";
        public string? FileName { get; set; }
        public int ColCodigo { get; set; }
        public int ColDescripcion { get; set; }
        public int ColPrecio { get; set; }
        public int ColGrupo { get; set; }
        public int ColRubro { get; set; }
        public int ColIva { get; set; }
        public int ColMoneda { get; set; }
    }

    /// <summary>
    /// Carries one batch of at most 50 rows together with the options and lookup ids.
    /// </summary>
    public class ImportarArticulosRequest
    {
        public List<ExcelDataDto>? Data { get; set; }
        public int MetodoBusqueda { get; set; }
        public int TipoActualizacion { get; set; }
        public decimal? IdProveedor { get; set; }
        public decimal? IdListaPrecios { get; set; }
    }

    public class ImportarResultDto
    {
        public int Total { get; set; }
        /// <summary>
        /// Added to the running count that drives valorProgreso.
        /// </summary>
        public int Procesados { get; set; }
    }
}
