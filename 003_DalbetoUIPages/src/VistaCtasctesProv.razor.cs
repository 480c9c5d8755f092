/*
 * Drives a supplier current-account page. It restores the date range and supplier from browser
 * localStorage and from the idProveedor query parameter, loads the supplier dropdown, and fetches
 * the movements and total balance for the selected supplier. Supplier, date and tab changes write
 * the choice back to localStorage and refetch through LoadCtasctes, which builds its URL from the
 * shared fields selectedProveedorId, fechaDesde, fechaHasta and selectedTabIndex. A row can be
 * deleted after confirmation, which reloads the list and the balance, or its related vouchers can
 * be shown in a dialog that is built in code with a RenderTreeBuilder.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;
using System.Net.Http.Json;
using System.Text.Json;
using System.Web;

namespace Dalbeto.UI.Pages
{
    public partial class VistaCtasctesProv
    {
        [Inject] private IJSRuntime JSRuntime { get; set; } = null!;
        [Inject] private ILocalizationService L { get; set; } = null!;

        [Inject] private NotificationService NotificationService { get; set; } = null!;
        [Inject] private DialogService DialogService { get; set; } = null!;
        [Inject] private NavigationManager NavigationManager { get; set; } = null!;
        [Inject] private IDataService DataService { get; set; } = null!;

        private RadzenDataGrid<VistaCtascteProvDto>? grid0;

        // Data properties
        private List<VistaProveedorDropdownDto> proveedores = new();
        /// <summary>
        /// Replaced as a whole on each successful load; a failed load keeps the previous rows.
        /// </summary>
        private List<VistaCtascteProvDto> ctasctes = new();

        // UI state
        private bool isLoading = false;

        /// <summary>
        /// These defaults apply when localStorage has no parseable value. Both dates are sent to
        /// the server as yyyy-MM-dd, so the time part of fechaHasta is dropped from the request.
        /// </summary>
        private DateTime fechaDesde = new DateTime(2000, 1, 1);
        private DateTime fechaHasta = DateTime.Now;

        // Filter parameters
        private long? selectedProveedorId = null;

        /// <summary>
        /// These keys keep the page's filters between visits: dates are stored as yyyy-MM-dd and
        /// the supplier as its numeric Id.
        /// </summary>
        private const string LocalStorageKeyDesde = "vistaCtasctesProv_fechaDesde";
        private const string LocalStorageKeyHasta = "vistaCtasctesProv_fechaHasta";
        private const string LocalStorageKeyProveedor = "vistaCtasctesProv_proveedorId";
        // Saldo
        private decimal saldo = 0;

        // Tab selection
        private int selectedTabIndex = 0;

        /// <summary>
        /// The restore steps run in a fixed order so the later source wins: stored dates, then the
        /// stored supplier, then the URL query. Only after that come the data loads that read those
        /// fields.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // Localization is initialized first because the error notifications raised by the
            // loads below call L.T.
            await L.InitializeAsync();

            // Any exception from the storage reads is swallowed, leaving the defaults. An empty
            // value, or one that fails DateTime.TryParse, is ignored field by field, so one bad
            // date does not discard the other.
            try
            {
                string? storedDesde = await JSRuntime.InvokeAsync<string?>("localStorage.getItem", LocalStorageKeyDesde);
                string? storedHasta = await JSRuntime.InvokeAsync<string?>("localStorage.getItem", LocalStorageKeyHasta);

                if (!string.IsNullOrEmpty(storedDesde) && DateTime.TryParse(storedDesde, out DateTime parsedDesde))
                {
                    fechaDesde = parsedDesde;
                }
                if (!string.IsNullOrEmpty(storedHasta) && DateTime.TryParse(storedHasta, out DateTime parsedHasta))
                {
                    fechaHasta = parsedHasta;
                }
            }
            catch { }

            // Restore the proveedor from localStorage (the URL query parameter overrides it)
            try
            {
                // This is kept in its own try, so a failure here does not depend on the date
                // restore above.
                string? storedProveedor = await JSRuntime.InvokeAsync<string?>("localStorage.getItem", LocalStorageKeyProveedor);

                if (!string.IsNullOrEmpty(storedProveedor) && long.TryParse(storedProveedor, out long proveedorId))
                    selectedProveedorId = proveedorId;
            }
            catch { }

            // A missing or non-numeric idProveedor makes TryParse return false, so the stored
            // supplier stays. A numeric one, such as ?idProveedor=42, replaces it with 42. The
            // query value is not written back to localStorage here.
            Uri uri = new Uri(NavigationManager.Uri);
            var query = System.Web.HttpUtility.ParseQueryString(uri.Query);

            if (long.TryParse(query["idProveedor"], out long paramProveedor))
                selectedProveedorId = paramProveedor;

            // Load data
            await LoadProveedores();

            // If a proveedor is pre-selected, load its account movements
            if (selectedProveedorId is not null && selectedProveedorId > 0)
            {
                // Both loads need a positive supplier Id; with zero or a negative value from
                // storage or the query, only the dropdown is loaded.
                await LoadCtasctes();
                await LoadSaldo();
            }
        }

        /// <summary>
        /// Loads the full supplier list for the dropdown; in this code it is called only during
        /// initialization.
        /// </summary>
        private async Task LoadProveedores()
        {
            try
            {
                // A null result becomes an empty list, so the dropdown never binds to null. On
                // failure the previous list stays and an error notification is shown.
                List<VistaProveedorDropdownDto>? result = await DataService.GetAsync<List<VistaProveedorDropdownDto>>("api/ordenes-pago/proveedores/dropdown");
                proveedores = result ?? new List<VistaProveedorDropdownDto>();
            }
            catch (Exception ex)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("common.error"),
                    Detail = L.T("ctasCtesProveedores.errorCargarProveedores")
                });
            }
        }

        /// <summary>
        /// The args value is not read; the handler works from selectedProveedorId.
        /// </summary>
        private async Task OnProveedorChange(object args)
        {
            // Save selected proveedor to localStorage
            try
            {
                if (selectedProveedorId is not null && selectedProveedorId > 0)
                    await JSRuntime.InvokeVoidAsync("localStorage.setItem", LocalStorageKeyProveedor, selectedProveedorId.Value.ToString());
                else
                    await JSRuntime.InvokeVoidAsync("localStorage.removeItem", LocalStorageKeyProveedor);
            }
            catch { }

            // A positive Id loads its movements and balance. Clearing the selection removes the
            // stored key and empties the grid and the balance, so rows of the previous supplier
            // are not left on screen.
            if (selectedProveedorId is not null && selectedProveedorId > 0)
            {
                await LoadCtasctes();
                await LoadSaldo();
            }
            else
            {
                ctasctes = new List<VistaCtascteProvDto>();
                saldo = 0;
            }
        }

        /// <summary>
        /// Both dates are stored on every change, whichever one triggered it.
        /// </summary>
        private async Task OnFechaChange(DateTime? args)
        {
            // Save dates to localStorage
            try
            {
                await JSRuntime.InvokeVoidAsync("localStorage.setItem", LocalStorageKeyDesde, fechaDesde.ToString("yyyy-MM-dd"));
                await JSRuntime.InvokeVoidAsync("localStorage.setItem", LocalStorageKeyHasta, fechaHasta.ToString("yyyy-MM-dd"));
            }
            catch { }

            // Only the movements are refetched, because the saldo-total request carries no dates.
            if (selectedProveedorId is not null && selectedProveedorId > 0)
            {
                await LoadCtasctes();
            }
        }

        /// <summary>
        /// Tab 1 adds estado=true to the movements request; every other index sends no estado
        /// filter. The balance is not refetched because its request does not depend on the tab.
        /// </summary>
        private async Task OnTabChange(int index)
        {
            selectedTabIndex = index;
            if (selectedProveedorId is not null && selectedProveedorId > 0)
            {
                await LoadCtasctes();
            }
        }

        private async Task LoadCtasctes()
        {
            try
            {
                isLoading = true;

                string estadoParam = selectedTabIndex == 1 ? "&estado=true" : "";
                // Example: supplier 42 on tab 1 requests
                // api/ordenes-pago/proveedor/42/ctasctes?fechaDesde=yyyy-MM-dd&fechaHasta=yyyy-MM-dd&estado=true,
                // with both dates filled from the fields. On tab 0 the same URL ends after
                // fechaHasta.
                string url = $"api/ordenes-pago/proveedor/{selectedProveedorId}/ctasctes?fechaDesde={fechaDesde:yyyy-MM-dd}&fechaHasta={fechaHasta:yyyy-MM-dd}{estadoParam}";
                List<VistaCtascteProvDto>? result = await DataService.GetAsync<List<VistaCtascteProvDto>>(url);
                ctasctes = result ?? new List<VistaCtascteProvDto>();
            }
            catch (Exception ex)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("common.error"),
                    Detail = L.T("ctasCtes.errorCargarCtasctes")
                });
            }
            finally
            {
                // The flag is reset in finally so the loading state clears on success and on
                // failure alike.
                isLoading = false;
            }
        }

        /// <summary>
        /// Fetches the supplier's total balance, which does not depend on the dates or the tab. A
        /// null response or any exception sets it to 0, and unlike the other loads no notification
        /// is shown.
        /// </summary>
        private async Task LoadSaldo()
        {
            try
            {
                ApiResponse<decimal>? response = await DataService.GetAsync<ApiResponse<decimal>>($"api/ordenes-pago/proveedor/{selectedProveedorId}/saldo-total");
                saldo = response?.Data ?? 0;
            }
            catch (Exception ex)
            {
                saldo = 0;
            }
        }

        /// <summary>
        /// Asks for confirmation first. A dismissed dialog returns null and, like false, deletes
        /// nothing.
        /// </summary>
        private async Task EliminarCtaCte(VistaCtascteProvDto item)
        {
            try
            {
                bool? confirmed = await DialogService.Confirm(
                    L.T("ctasCtes.confirmarEliminar"),
                    L.T("ctasCtes.eliminar"),
                    new ConfirmOptions
                    {
                        OkButtonText = L.T("common.ok"),
                        CancelButtonText = L.T("common.cancelar")
                    }
                );

                if (confirmed == true)
                {
                    // The grid and the balance are reloaded whatever DeleteAsync returned, and the
                    // notification is chosen from that return value afterwards. Exceptions from
                    // the dialog or the delete call reach the catch below; the reloads handle
                    // their own errors.
                    bool deleted = await DataService.DeleteAsync($"api/ctas-ctes/{item.Id}");

                    await LoadCtasctes();
                    await LoadSaldo();

                    NotificationService.Notify(new NotificationMessage
                    {
                        Severity = deleted ? NotificationSeverity.Success : NotificationSeverity.Error,
                        Summary = deleted ? L.T("common.exito") : L.T("common.error"),
                        Detail = deleted ? L.T("ctasCtes.ctaCteEliminada") : L.T("ctasCtes.errorEliminar")
                    });
                }
            }
            catch (Exception ex)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("common.error"),
                    Detail = L.T("ctasCtes.errorEliminar")
                });
            }
        }

        // Show related vouchers
        private async Task VerRelacionados(VistaCtascteProvDto item)
        {
            // Fetches the vouchers related to a row by its Id. An empty or null result shows an
            // info notification and opens no dialog.
            try
            {
                ApiResponse<List<CtacteRelacionadoDto>>? response = await DataService.GetAsync<ApiResponse<List<CtacteRelacionadoDto>>>($"api/ctas-ctes/relacionados/{item.Id}");
                List<CtacteRelacionadoDto> relacionados = response?.Data ?? new List<CtacteRelacionadoDto>();

                if (relacionados.Count == 0)
                {
                    NotificationService.Notify(new NotificationMessage
                    {
                        Severity = NotificationSeverity.Info,
                        Summary = L.T("common.info"),
                        Detail = L.T("ctasCtes.sinRelacionados")
                    });
                    return;
                }

                // The dialog body is a hand-built RenderFragment. It captures the relacionados
                // list in its closure and receives ds, the dialog service, which the close button
                // uses.
                await DialogService.OpenAsync($"{L.T("ctasCtes.comprobantesRelacionados")}", ds => builder =>
                {
                    // Sequence numbers are counted separately in each RenderFragment, so each
                    // nested builder restarts at 0. Within content, the grid uses 0 to 4 and the
                    // button row continues at 5 to 8, so no number repeats.
                    builder.OpenComponent<RadzenStack>(0);
                    builder.AddAttribute(1, "Gap", "1rem");
                    builder.AddAttribute(2, "Style", "min-width: 500px;");
                    builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
                    {
                        content.OpenComponent<RadzenDataGrid<CtacteRelacionadoDto>>(0);
                        content.AddAttribute(1, "Data", relacionados);
                        content.AddAttribute(2, "AllowPaging", false);
                        content.AddAttribute(3, "AllowSorting", false);
                        content.AddAttribute(4, "Columns", (RenderFragment)(columns =>
                        {
                            // Each property string must match a CtacteRelacionadoDto property
                            // name. The formats pad voucher numbers: Pv 3 shows as 0003 and Numero
                            // 1234 as 00001234. Importe 1234.5 shows as $ 1,234.50 under an en-US
                            // culture.
                            AddRelacionadoColumn(columns, "Fecha", L.T("ctasCtes.fecha"), "{0:d}", "100px");
                            AddRelacionadoColumn(columns, "Tipo", L.T("ctasCtes.tipo"), null, "80px");
                            AddRelacionadoColumn(columns, "Letra", L.T("ctasCtes.letra"), null, "60px");
                            AddRelacionadoColumn(columns, "Pv", L.T("ctasCtes.pv"), "{0:0000}", "70px");
                            AddRelacionadoColumn(columns, "Numero", L.T("ctasCtes.numero"), "{0:00000000}", "100px");
                            AddRelacionadoColumn(columns, "Importe", L.T("ctasCtes.importe"), "$ {0:N2}", "120px", TextAlign.Right);
                        }));
                        content.CloseComponent();

                        content.OpenComponent<RadzenStack>(5);
                        content.AddAttribute(6, "Orientation", Orientation.Horizontal);
                        content.AddAttribute(7, "JustifyContent", JustifyContent.End);
                        content.AddAttribute(8, "ChildContent", (RenderFragment)(buttons =>
                        {
                            buttons.OpenComponent<RadzenButton>(0);
                            buttons.AddAttribute(1, "Text", L.T("common.cerrar"));
                            // Closing through ds completes the awaited OpenAsync call.
                            buttons.AddAttribute(2, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => ds.Close()));
                            buttons.AddAttribute(3, "ButtonStyle", ButtonStyle.Light);
                            buttons.CloseComponent();
                        }));
                        content.CloseComponent();
                    }));
                    builder.CloseComponent();
                });
            }
            catch (Exception ex)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("common.error"),
                    Detail = L.T("ctasCtes.errorCargarRelacionados")
                });
            }
        }

        /// <summary>
        /// Adds one column to the related-vouchers grid. FormatString and TextAlign are optional;
        /// when one is absent its attribute is skipped, but its sequence number (3 or 5) stays
        /// reserved. That keeps each attribute on a fixed sequence number across calls.
        /// </summary>
        private static void AddRelacionadoColumn(RenderTreeBuilder builder, string property, string title, string? formatString, string width, TextAlign? textAlign = null)
        {
            builder.OpenComponent<RadzenDataGridColumn<CtacteRelacionadoDto>>(0);
            builder.AddAttribute(1, "Property", property);
            builder.AddAttribute(2, "Title", title);
            if (formatString is not null)
                builder.AddAttribute(3, "FormatString", formatString);
            builder.AddAttribute(4, "Width", width);
            if (textAlign is not null)
                builder.AddAttribute(5, "TextAlign", textAlign.Value);
            builder.CloseComponent();
        }

        // DTOs
        public class VistaProveedorDropdownDto
        {
            public long Id { get; set; }
            public string? Codigo { get; set; }
            public string? Nombre { get; set; }
            public string? DireccionCompleta { get; set; }
            public string? Telefono { get; set; }
            public string? DocumentoCompleto { get; set; }
            public decimal? Saldo { get; set; }
        }

        public class VistaCtascteProvDto
        {
            public long Id { get; set; }
            public long? IdCliprov { get; set; }
            public long? IdMovimiento { get; set; }
            public DateTime? Fecha { get; set; }
            public DateTime? FechaVencimiento { get; set; }
            public long? Cuota { get; set; }
            public decimal? Importe { get; set; }
            public string? Tipo { get; set; }
            public string? Letra { get; set; }
            public long? Pv { get; set; }
            public long? Numero { get; set; }
            /// <summary>
            /// Filled by the server; nothing on this page computes it.
            /// </summary>
            public decimal? SaldoAcumuladoTotal { get; set; }
            public string? Operador { get; set; }
            public long? IdRecibo { get; set; }
            public bool? Estado { get; set; }
        }

        // DTO for /api/ctas-ctes/relacionados/{ctasctes_id}
        public class CtacteRelacionadoDto
        {
            /// <summary>
            /// Only the properties named in the AddRelacionadoColumn calls are shown; Id gets no
            /// column.
            /// </summary>
            public long Id { get; set; }
            public DateTime? Fecha { get; set; }
            public string? Tipo { get; set; }
            public string? Letra { get; set; }
            public long? Pv { get; set; }
            public long? Numero { get; set; }
            public decimal? Importe { get; set; }
        }
    }
}
