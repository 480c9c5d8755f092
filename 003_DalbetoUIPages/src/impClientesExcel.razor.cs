/*
 * Lets a user pick a customer spreadsheet in the browser and map each customer field to a column
 * number. The server then parses the file into rows for a preview, and those rows are sent back in
 * batches to be imported. The page is built directly with RenderTreeBuilder. What it shows comes
 * from private fields, which the event handlers change before calling StateHasChanged. The steps
 * must run in order: OnFileSelected fills fileContent, ProcesarClick posts it with the column
 * mapping and stores the returned rows in excelDataList, and only then does ImportarClick have
 * data to send. The isProcessing flag is shared by both server calls.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using System.Linq.Expressions;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;
using System.Threading.Tasks;

namespace Dalbeto.UI.Pages
{
    /// <summary>
    /// The component takes no parameters, so all of its state lives in its fields and starts fresh
    /// on each new instance of the page.
    /// </summary>
    [Route("/imp-clientes-excel")]
    public class ImpClientesExcel : ComponentBase
    {
        /// <summary>
        /// L is initialized once in OnInitializedAsync before any data is loaded. DataService
        /// carries the lookup GET and both import POSTs.
        /// </summary>
        [Inject] ILocalizationService L { get; set; } = default!;
        [Inject] IJSRuntime JSRuntime { get; set; } = default!;
        [Inject] DialogService DialogService { get; set; } = default!;
        [Inject] NotificationService NotificationService { get; set; } = default!;
        [Inject] NavigationManager NavigationManager { get; set; } = default!;
        [Inject] IDataService DataService { get; set; } = default!;

        /// <summary>
        /// Name of the chosen file as shown next to the upload button. While it is empty the
        /// Procesar button stays disabled.
        /// </summary>
        private string archivo = "";

        /// <summary>
        /// Spreadsheet column numbers for each customer field, bound to the numeric inputs and
        /// copied one-to-one into ProcesarExcelClientesRequest. Per the page's own instructions 0
        /// means the field is not imported, and every one starts at 0, so nothing is mapped until
        /// the user enters numbers.
        /// </summary>
        private int colCodigo = 0;
        private int colTipoDocumento = 0;
        private int colNroDocumento = 0;
        private int colNombre = 0;
        private int colDireccion = 0;
        private int colTelefono = 0;
        private int colProvincia = 0;
        private int colLocalidad = 0;
        private int colTipoContribuyente = 0;
        private int colListaPrecios = 0;
        private int colEmail = 0;

        /// <summary>
        /// Progress text of the form "done / total" shown beside Procesar. Only ImportarClick
        /// writes it, so it keeps the last import's figure until the next import starts.
        /// </summary>
        private string valorProgreso = "";
        /// <summary>
        /// True while either server call is in flight. Once the page re-renders it disables both
        /// Procesar and Importar and drives the Importar button's busy text.
        /// </summary>
        private bool isProcessing = false;

        /// <summary>
        /// Raw bytes and name of the selected file, filled by OnFileSelected. fileContent is null
        /// until a file has been read, which ProcesarClick checks before doing anything.
        /// </summary>
        private byte[]? fileContent;
        private string? fileName;
        /// <summary>
        /// Captured during rendering so SelectFile can click the hidden input's underlying element.
        /// </summary>
        private InputFile? fileInputRef;

        /// <summary>
        /// Options for the customer type dropdown, loaded once by LoadData. The list stays empty if
        /// that load fails.
        /// </summary>
        private List<TipoClienteLookupDto> tiposCliente = new();
        /// <summary>
        /// Sent as MetodoBusqueda: 1 means by code and 2 means by name, matching the radio button
        /// values. Defaults to 1.
        /// </summary>
        private int buscar = 1;
        /// <summary>
        /// Holds the lookup's Codigo string, because the dropdown's ValueProperty is Codigo.
        /// ImportarClick parses it to long and falls back to 1 when it is not numeric, so "7"
        /// becomes 7 while "A3" becomes 1.
        /// </summary>
        private string tipoClienteLegacyIdStr = "1";
        /// <summary>
        /// Rows returned by the server after processing. When it is non-empty the preview grid
        /// appears and Importar is enabled.
        /// </summary>
        private List<ExcelClienteDataDto> excelDataList = new();

        /// <summary>
        /// Shape of each entry from the customer type lookup. Nombre is what the dropdown displays
        /// and Codigo is the value it selects.
        /// </summary>
        public class TipoClienteLookupDto
        {
            public long Id { get; set; }
            public string Nombre { get; set; }
            public string Codigo { get; set; }
        }

        /// <summary>
        /// One customer row as parsed by the server, shown in the grid and sent back unchanged
        /// during import. The grid binds to these property names by string, so renaming a property
        /// also needs the matching entry in columnasGrilla.
        /// </summary>
        public class ExcelClienteDataDto
        {
            public string Codigo { get; set; }
            public string TipoDocumento { get; set; }
            public string NroDocumento { get; set; }
            public string Nombre { get; set; }
            public string Direccion { get; set; }
            public string Telefono { get; set; }
            public string Provincia { get; set; }
            public string Localidad { get; set; }
            public string TipoContribuyente { get; set; }
            public string ListaPrecios { get; set; }
            public string Email { get; set; }
        }

        /// <summary>
        /// Body of the processing call: the whole file as a Base64 string plus the column number
        /// chosen for each field.
        /// </summary>
        public class ProcesarExcelClientesRequest
        {
            public string FileContent { get; set; }
            public string FileName { get; set; }
            public int ColCodigo { get; set; }
            public int ColTipoDocumento { get; set; }
            public int ColNroDocumento { get; set; }
            public int ColNombre { get; set; }
            public int ColDireccion { get; set; }
            public int ColTelefono { get; set; }
            public int ColProvincia { get; set; }
            public int ColLocalidad { get; set; }
            public int ColTipoContribuyente { get; set; }
            public int ColListaPrecios { get; set; }
            public int ColEmail { get; set; }
        }

        /// <summary>
        /// Body of each import call. It carries one batch of at most 50 rows, plus the search
        /// method and customer type that apply to every row in it.
        /// </summary>
        public class ImportarClientesRequest
        {
            public List<ExcelClienteDataDto> Data { get; set; }
            public int MetodoBusqueda { get; set; }
            public long TipoClienteLegacyId { get; set; }
        }

        /// <summary>
        /// Per-batch result. Only Procesados is read, and it is added to the running progress
        /// count.
        /// </summary>
        public class ImportarResultDto
        {
            public int Total { get; set; }
            public int Procesados { get; set; }
        }

        /// <summary>
        /// Builds the page from top to bottom: title, file picker, column mapping inputs, Procesar
        /// with its progress text, the preview grid when rows exist, the search options and
        /// Importar. Sequence numbers are fixed literals so the diffing can match frames between
        /// renders, and they must stay unique within each builder scope.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Importar Clientes desde Excel")));
            builder.CloseComponent();

            builder.OpenComponent<RadzenRow>(3);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenColumn>(5);
                row.AddComponentParameter(6, "Size", (int?)12);
                row.AddAttribute(7, "ChildContent", (RenderFragment)(col =>
                {
                    col.OpenComponent<RadzenText>(8);
                    col.AddComponentParameter(9, "Text", "Importar Clientes desde Excel");
                    col.AddComponentParameter(10, "TextStyle", TextStyle.H3);
                    col.AddComponentParameter(11, "TagName", TagName.H1);
                    col.CloseComponent();
                }));
                row.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<RadzenRow>(12);
            builder.AddComponentParameter(13, "Style", "margin-top: 20px");
            builder.AddAttribute(14, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenStack>(15);
                row.AddComponentParameter(16, "Orientation", Orientation.Horizontal);
                row.AddComponentParameter(17, "Gap", "10px");
                row.AddAttribute(18, "ChildContent", (RenderFragment)(stack =>
                {
                    // The native file input is hidden and opened through SelectFile. The accept
                    // value limits the picker to .xls and .xlsx.
                    stack.OpenComponent<InputFile>(19);
                    stack.AddComponentParameter(20, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnFileSelected));
                    stack.AddComponentParameter(21, "accept", ".xls,.xlsx");
                    stack.AddComponentParameter(22, "style", "display: none");
                    // Stores the component instance on each render, so fileInputRef is set before
                    // the user can press the button.
                    stack.AddComponentReferenceCapture(23, value => fileInputRef = (InputFile)value);
                    stack.CloseComponent();

                    stack.OpenComponent<RadzenButton>(24);
                    stack.AddComponentParameter(25, "Text", "Seleccionar Archivo");
                    stack.AddComponentParameter(26, "Icon", "upload_file");
                    stack.AddComponentParameter(27, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, SelectFile));
                    stack.CloseComponent();

                    // Shows archivo, which OnFileSelected sets to the chosen file's name.
                    stack.OpenComponent<RadzenText>(28);
                    stack.AddComponentParameter(29, "Text", archivo);
                    stack.AddComponentParameter(30, "Style", "margin-top: 10px");
                    stack.CloseComponent();
                }));
                row.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<RadzenRow>(31);
            builder.AddComponentParameter(32, "Style", "margin-top: 20px");
            builder.AddAttribute(33, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenText>(34);
                row.AddComponentParameter(35, "Text", "Columnas del Excel (número de columna, 0 = no importar)");
                row.AddComponentParameter(36, "TextStyle", TextStyle.H5);
                row.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<RadzenRow>(37);
            builder.AddAttribute(38, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenText>(39);
                row.AddComponentParameter(40, "Text", "Indique el número de columna en el Excel para cada campo. Use 0 para omitir un campo.");
                row.AddComponentParameter(41, "TextStyle", TextStyle.Caption);
                row.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<RadzenRow>(42);
            builder.AddComponentParameter(43, "Style", "margin-top: 10px");
            builder.AddComponentParameter(44, "Gap", "10px");
            builder.AddAttribute(45, "ChildContent", (RenderFragment)(row =>
            {
                // Each call wraps its controls in a region, so the helper's inner sequence numbers
                // restart at 0 without clashing with the 46 to 60 passed here. The lambda writes
                // the field and the expression names it for binding.
                RenderColumnaNumerica(row, 46, "Código", colCodigo, v => colCodigo = v, () => colCodigo);
                RenderColumnaNumerica(row, 47, "Tipo Documento", colTipoDocumento, v => colTipoDocumento = v, () => colTipoDocumento);
                RenderColumnaNumerica(row, 48, "Nro. Documento", colNroDocumento, v => colNroDocumento = v, () => colNroDocumento);
                RenderColumnaNumerica(row, 49, "Nombre", colNombre, v => colNombre = v, () => colNombre);
                RenderColumnaNumerica(row, 50, "Dirección", colDireccion, v => colDireccion = v, () => colDireccion);
            }));
            builder.CloseComponent();

            builder.OpenComponent<RadzenRow>(51);
            builder.AddComponentParameter(52, "Style", "margin-top: 10px");
            builder.AddComponentParameter(53, "Gap", "10px");
            builder.AddAttribute(54, "ChildContent", (RenderFragment)(row =>
            {
                RenderColumnaNumerica(row, 55, "Teléfono", colTelefono, v => colTelefono = v, () => colTelefono);
                RenderColumnaNumerica(row, 56, "Provincia", colProvincia, v => colProvincia = v, () => colProvincia);
                RenderColumnaNumerica(row, 57, "Localidad", colLocalidad, v => colLocalidad = v, () => colLocalidad);
                RenderColumnaNumerica(row, 58, "Tipo Contribuyente", colTipoContribuyente, v => colTipoContribuyente = v, () => colTipoContribuyente);
                RenderColumnaNumerica(row, 59, "Lista de Precios", colListaPrecios, v => colListaPrecios = v, () => colListaPrecios);
                RenderColumnaNumerica(row, 60, "Email", colEmail, v => colEmail = v, () => colEmail);
            }));
            builder.CloseComponent();

            builder.OpenComponent<RadzenRow>(61);
            builder.AddComponentParameter(62, "Style", "margin-top: 20px; margin-bottom: 20px");
            builder.AddAttribute(63, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenColumn>(64);
                row.AddAttribute(65, "ChildContent", (RenderFragment)(col =>
                {
                    col.OpenComponent<RadzenButton>(66);
                    col.AddComponentParameter(67, "Text", "Procesar");
                    col.AddComponentParameter(68, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, ProcesarClick));
                    // Disabled until a file name exists and while any request runs. ProcesarClick
                    // still checks fileContent itself.
                    col.AddComponentParameter(69, "Disabled", string.IsNullOrEmpty(archivo) || isProcessing);
                    col.CloseComponent();
                }));
                row.CloseComponent();

                row.OpenComponent<RadzenColumn>(70);
                row.AddAttribute(71, "ChildContent", (RenderFragment)(col =>
                {
                    col.OpenComponent<RadzenText>(72);
                    col.AddComponentParameter(73, "Text", valorProgreso);
                    col.AddComponentParameter(74, "TextAlign", TextAlign.End);
                    col.AddComponentParameter(75, "Style", "margin-top: 10px");
                    col.CloseComponent();
                }));
                row.CloseComponent();
            }));
            builder.CloseComponent();

            // The grid is emitted only when rows exist. Because it always uses sequence 76, it is
            // inserted or removed as a unit.
            if (excelDataList != null && excelDataList.Any())
            {
                builder.OpenComponent<RadzenDataGrid<ExcelClienteDataDto>>(76);
                builder.AddComponentParameter(77, "Data", (IEnumerable<ExcelClienteDataDto>)excelDataList);
                builder.AddComponentParameter(78, "AllowPaging", true);
                builder.AddComponentParameter(79, "PageSize", 20);
                builder.AddAttribute(80, "Columns", (RenderFragment)(columns =>
                {
                    // Radzen looks up each Propiedad on ExcelClienteDataDto by name, so it must
                    // equal a property name exactly. Titulo is the header text.
                    var columnasGrilla = new (string Propiedad, string Titulo)[]
                    {
                        ("Codigo", "Código"),
                        ("TipoDocumento", "Tipo Doc."),
                        ("NroDocumento", "Nro. Documento"),
                        ("Nombre", "Nombre"),
                        ("Direccion", "Dirección"),
                        ("Telefono", "Teléfono"),
                        ("Provincia", "Provincia"),
                        ("Localidad", "Localidad"),
                        ("TipoContribuyente", "Tipo Contrib."),
                        ("ListaPrecios", "Lista Precios"),
                        ("Email", "Email")
                    };

                    // Every column uses the same sequence numbers, which is the usual pattern for
                    // frames produced in a loop.
                    foreach (var columna in columnasGrilla)
                    {
                        columns.OpenComponent<RadzenDataGridColumn<ExcelClienteDataDto>>(81);
                        columns.AddComponentParameter(82, "Property", columna.Propiedad);
                        columns.AddComponentParameter(83, "Title", columna.Titulo);
                        columns.CloseComponent();
                    }
                }));
                builder.CloseComponent();
            }

            builder.OpenComponent<RadzenRow>(84);
            builder.AddComponentParameter(85, "Style", "margin-top: 20px");
            builder.AddAttribute(86, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenColumn>(87);
                row.AddComponentParameter(88, "SizeMD", (int?)6);
                row.AddAttribute(89, "ChildContent", (RenderFragment)(col =>
                {
                    col.OpenComponent<RadzenText>(90);
                    col.AddComponentParameter(91, "Text", "Método de búsqueda");
                    col.CloseComponent();

                    // Two-way binding updates buscar directly. The item values 1 and 2 are what
                    // the import requests send.
                    col.OpenComponent<RadzenRadioButtonList<int>>(92);
                    col.AddComponentParameter(93, "Orientation", Orientation.Vertical);
                    col.AddComponentParameter(94, "Style", "margin-top: 5px");
                    col.AddComponentParameter(95, "Value", buscar);
                    col.AddComponentParameter(96, "ValueChanged", EventCallback.Factory.Create<int>(this, v => buscar = v));
                    col.AddComponentParameter(97, "ValueExpression", (Expression<Func<int>>)(() => buscar));
                    col.AddAttribute(98, "Items", (RenderFragment)(items =>
                    {
                        items.OpenComponent<RadzenRadioButtonListItem<int>>(99);
                        items.AddComponentParameter(100, "Text", "Por código");
                        items.AddComponentParameter(101, "Value", 1);
                        items.CloseComponent();

                        items.OpenComponent<RadzenRadioButtonListItem<int>>(102);
                        items.AddComponentParameter(103, "Text", "Por nombre");
                        items.AddComponentParameter(104, "Value", 2);
                        items.CloseComponent();
                    }));
                    col.CloseComponent();
                }));
                row.CloseComponent();

                row.OpenComponent<RadzenColumn>(105);
                row.AddComponentParameter(106, "SizeMD", (int?)6);
                row.AddAttribute(107, "ChildContent", (RenderFragment)(col =>
                {
                    col.OpenComponent<RadzenText>(108);
                    col.AddComponentParameter(109, "Text", "Tipo de Cliente");
                    col.AddComponentParameter(110, "Style", "margin-bottom: 5px");
                    col.CloseComponent();

                    // Values are Codigo strings from tiposCliente. The preset "1" appears selected
                    // only if some entry's Codigo equals "1".
                    col.OpenComponent<RadzenDropDown<string>>(111);
                    col.AddComponentParameter(112, "Data", tiposCliente);
                    col.AddComponentParameter(113, "TextProperty", "Nombre");
                    col.AddComponentParameter(114, "ValueProperty", "Codigo");
                    col.AddComponentParameter(115, "Style", "width: 100%");
                    col.AddComponentParameter(116, "Value", tipoClienteLegacyIdStr);
                    col.AddComponentParameter(117, "ValueChanged", EventCallback.Factory.Create<string>(this, v => tipoClienteLegacyIdStr = v));
                    col.AddComponentParameter(118, "ValueExpression", (Expression<Func<string>>)(() => tipoClienteLegacyIdStr));
                    col.CloseComponent();
                }));
                row.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<RadzenRow>(119);
            builder.AddComponentParameter(120, "JustifyContent", JustifyContent.End);
            builder.AddComponentParameter(121, "Style", "margin-top: 20px");
            builder.AddAttribute(122, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenButton>(123);
                row.AddComponentParameter(124, "Text", "Importar");
                row.AddComponentParameter(125, "ButtonStyle", ButtonStyle.Secondary);
                row.AddComponentParameter(126, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, ImportarClick));
                // Enabled only after ProcesarClick has filled excelDataList, and only while
                // nothing is running.
                row.AddComponentParameter(127, "Disabled", excelDataList == null || !excelDataList.Any() || isProcessing);
                row.AddComponentParameter(128, "IsBusy", isProcessing);
                row.AddComponentParameter(129, "BusyText", "Importando...");
                row.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders one labelled numeric input for a column mapping field. valor is the current
        /// value to display. asignar writes changes back to the owning field through an
        /// EventCallback on this component, so the page re-renders after each edit, and expresion
        /// names the field for the binding. OpenRegion gives the inner frames their own sequence
        /// space, so one parent can call this helper many times with different outer numbers.
        /// </summary>
        private void RenderColumnaNumerica(RenderTreeBuilder builder, int sequence, string titulo, int valor, Action<int> asignar, Expression<Func<int>> expresion)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<RadzenColumn>(0);
            builder.AddComponentParameter(1, "SizeMD", (int?)2);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(col =>
            {
                col.OpenComponent<RadzenText>(3);
                col.AddComponentParameter(4, "Text", titulo);
                col.CloseComponent();

                col.OpenComponent<RadzenNumeric<int>>(5);
                col.AddComponentParameter(6, "Style", "width: 100%");
                col.AddComponentParameter(7, "Value", valor);
                col.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<int>(this, asignar));
                col.AddComponentParameter(9, "ValueExpression", expresion);
                col.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Localization is initialized first, then the customer types are loaded. The page renders
        /// once before these awaits finish and again afterwards, so the dropdown starts out empty.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await L.InitializeAsync();
            await LoadData();
        }

        /// <summary>
        /// Fetches the customer type list, turning a null response into an empty list. An exception
        /// leaves the list as it was and shows an error notification instead of propagating.
        /// </summary>
        private async Task LoadData()
        {
            try
            {
                var tiposClienteResult = await DataService.GetAsync<List<TipoClienteLookupDto>>("api/lookup/tipos-cliente");
                tiposCliente = tiposClienteResult ?? new List<TipoClienteLookupDto>();
            }
            catch (Exception)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = "Error",
                    Detail = "Error al cargar datos"
                });
            }
        }


        /// <summary>
        /// Opens the browser's file dialog by calling the DOM click method on the hidden input
        /// through JS interop. Nothing happens if the reference or its element is not yet
        /// available.
        /// </summary>
        private async Task SelectFile()
        {
            if (fileInputRef?.Element != null)
            {
                await JSRuntime.InvokeVoidAsync("HTMLElement.prototype.click.call", fileInputRef.Element);
            }
        }

        /// <summary>
        /// Reads the whole chosen file into memory so it can later be sent as Base64.
        /// </summary>
        private async Task OnFileSelected(InputFileChangeEventArgs e)
        {
            try
            {
                var file = e.File;
                if (file != null)
                {
                    // Both names are set before reading, so the displayed name changes even if the
                    // read then fails.
                    fileName = file.Name;
                    archivo = file.Name;
                    // OpenReadStream refuses files over 10485760 bytes, which is 10 × 1024 × 1024,
                    // or 10 MiB. A larger file throws and ends in the error notification below.
                    using var stream = file.OpenReadStream(maxAllowedSize: 10485760);
                    using var ms = new MemoryStream();
                    await stream.CopyToAsync(ms);
                    fileContent = ms.ToArray();
                    NotificationService.Notify(new NotificationMessage
                    {
                        Severity = NotificationSeverity.Success,
                        Summary = "Archivo",
                        Detail = "Archivo seleccionado correctamente"
                    });
                }
            }
            catch (Exception ex)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = "Error",
                    Detail = "Error al seleccionar el archivo"
                });
            }
        }

        /// <summary>
        /// Sends the file and the column mapping to the server, which returns the parsed rows for
        /// preview. If fileContent is null it stops with an error before any request is made.
        /// </summary>
        private async Task ProcesarClick()
        {
            if (fileContent == null)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = "Error",
                    Detail = "Debe seleccionar un archivo Excel"
                });
                return;
            }

            try
            {
                // The flag is set and rendered before the await so the buttons show as disabled
                // while the request is in flight.
                isProcessing = true;
                StateHasChanged();

                // Base64 turns every 3 bytes into 4 characters, so a 9 MB file becomes about 12 MB
                // of text in the request.
                var request = new ProcesarExcelClientesRequest
                {
                    FileContent = Convert.ToBase64String(fileContent),
                    FileName = fileName ?? "",
                    ColCodigo = colCodigo,
                    ColTipoDocumento = colTipoDocumento,
                    ColNroDocumento = colNroDocumento,
                    ColNombre = colNombre,
                    ColDireccion = colDireccion,
                    ColTelefono = colTelefono,
                    ColProvincia = colProvincia,
                    ColLocalidad = colLocalidad,
                    ColTipoContribuyente = colTipoContribuyente,
                    ColListaPrecios = colListaPrecios,
                    ColEmail = colEmail
                };

                var result = await DataService.PostAsync<ApiResponse<List<ExcelClienteDataDto>>>("api/import/procesar-excel-clientes", request);

                // On success the previous preview is replaced entirely. On failure excelDataList
                // keeps whatever rows it had, and the server's error text is shown when one was
                // sent.
                if (result?.Success == true && result.Data != null)
                {
                    excelDataList = result.Data;
                    NotificationService.Notify(new NotificationMessage
                    {
                        Severity = NotificationSeverity.Success,
                        Summary = "Procesado",
                        Detail = $"Se procesaron {excelDataList.Count} registros"
                    });
                }
                else
                {
                    NotificationService.Notify(new NotificationMessage
                    {
                        Severity = NotificationSeverity.Error,
                        Summary = "Error",
                        Detail = result?.Error ?? "Error al procesar el archivo"
                    });
                }
            }
            catch (Exception ex)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = "Error",
                    Detail = "Error al procesar el archivo"
                });
            }
            finally
            {
                // Runs after both success and exceptions, so the buttons are re-enabled after any
                // attempt that got past the null check.
                isProcessing = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Sends the previewed rows to the server in consecutive batches of 50 and updates the
        /// progress text after each one. excelDataList is not cleared afterwards, so pressing
        /// Importar again sends the same rows again.
        /// </summary>
        private async Task ImportarClick()
        {
            if (excelDataList == null || !excelDataList.Any())
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = "Error",
                    Detail = "Debe procesar un archivo primero"
                });
                return;
            }

            try
            {
                isProcessing = true;
                // Example: with 120 rows the loop runs for i = 0, 50 and 100, sending batches of
                // 50, 50 and 20.
                int total = excelDataList.Count;
                int procesadosTotal = 0;
                int batchSize = 50;
                bool huboError = false;

                // Task.Delay(1) after StateHasChanged yields control, so the progress text and
                // busy state can render before the next request starts.
                valorProgreso = $"0 / {total}";
                StateHasChanged();
                await Task.Delay(1);

                for (int i = 0; i < total; i += batchSize)
                {
                    // Skip and Take copy the slice into a new list, so the request holds exactly
                    // this batch.
                    var batch = excelDataList.Skip(i).Take(batchSize).ToList();

                    // The customer type is parsed again for each batch, and a non-numeric value
                    // falls back to 1.
                    var request = new ImportarClientesRequest
                    {
                        Data = batch,
                        MetodoBusqueda = buscar,
                        TipoClienteLegacyId = long.TryParse(tipoClienteLegacyIdStr, out var parsedId) ? parsedId : 1
                    };

                    var result = await DataService.PostAsync<ApiResponse<ImportarResultDto>>("api/import/importar-clientes", request);

                    if (result?.Success == true)
                    {
                        // Progress counts what the server reports as processed, not the batch
                        // size. If the server reports 118 processed out of 120 sent, the text ends
                        // at 118 / 120 while still reporting success.
                        procesadosTotal += (result.Data?.Procesados ?? 0);
                        valorProgreso = $"{procesadosTotal} / {total}";
                        StateHasChanged();
                        await Task.Delay(1);
                    }
                    else
                    {
                        // The first failed batch stops the loop and suppresses the success
                        // message. Batches already sent are not undone here.
                        huboError = true;
                        NotificationService.Notify(new NotificationMessage
                        {
                            Severity = NotificationSeverity.Error,
                            Summary = "Error",
                            Detail = result?.Error ?? "Error al importar"
                        });
                        break;
                    }
                }

                // Reached only when the loop ended without a failed result. An exception skips it
                // and shows the generic error instead.
                if (!huboError)
                {
                    NotificationService.Notify(new NotificationMessage
                    {
                        Severity = NotificationSeverity.Success,
                        Summary = "Importación",
                        Detail = "Importación completada exitosamente",
                        Duration = 5000
                    });
                }
            }
            catch (Exception ex)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = "Error",
                    Detail = "Error al importar clientes"
                });
            }
            finally
            {
                // Always clears the busy state so Importar is usable again. valorProgreso keeps
                // its last value.
                isProcessing = false;
                StateHasChanged();
            }
        }
    }
}
