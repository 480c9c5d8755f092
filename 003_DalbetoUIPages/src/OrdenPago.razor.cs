/*
 * A Blazor page at /ordenpago with two modes, chosen by the local storage flag "ordenpago_ready".
 * Without that flag the page sets up a new payment order. It checks the server page data, calls an
 * initialize endpoint, clears earlier order keys and loads the supplier list. Then "Siguiente"
 * stores the chosen supplier and reason and moves on to "/ordenpago-ctacte". With the flag equal
 * to "1", LoadPageData restores supplier and reason and ProcessOrdenPago reads amounts, cheque ids
 * and cash options from storage, confirms the next formatted number, posts the order and, on
 * success, clears every key, opens the report and returns to the list. The render tree is built by
 * hand, and only a themed full-screen spinner is shown while isLoading is true.
 */
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages
{
    [Route("/ordenpago")]
    public class OrdenPago : ComponentBase
    {
        /// <summary>
        /// The framework assigns these injected services before OnInitializedAsync runs, so
        /// `default!` only silences nullable warnings and the properties are never actually null
        /// when used.
        /// </summary>
        [Inject] private IThemeService ThemeService { get; set; } = default!;
        /// <summary>
        /// Every visible text goes through `L.T`, which is why OnInitializedAsync awaits
        /// `L.InitializeAsync` before anything else, notifications included.
        /// </summary>
        [Inject] private ILocalizationService L { get; set; } = default!;
        [Inject] private ILocalStorageService LocalStorage { get; set; } = default!;
        [Inject] private NotificationService NotificationService { get; set; } = default!;
        [Inject] private DialogService DialogService { get; set; } = default!;
        [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
        [Inject] private NavigationManager NavigationManager { get; set; } = default!;
        [Inject] private IDataService DataService { get; set; } = default!;

        /// <summary>
        /// Backs the supplier grid. It stays empty on the ready path until a failure or a declined
        /// confirmation reloads it, and a null API response is replaced by an empty list.
        /// </summary>
        private List<VistaProveedorDropdownDto> proveedores = new();
        /// <summary>
        /// Two-way bound to the text area and restored from "ordenpago_motivo" on the ready path.
        /// SiguienteClick rejects it when empty or whitespace only.
        /// </summary>
        private string motivo = "";
        /// <summary>
        /// Starts true so the first render, which happens as soon as OnInitializedAsync first
        /// awaits, shows the spinner instead of an empty form. The finally block of LoadPageData
        /// sets it back to false.
        /// </summary>
        private bool isLoading = true;
        /// <summary>
        /// Feeds the IsBusy parameter of the "Siguiente" button and stays true for the whole of
        /// ProcessOrdenPago.
        /// </summary>
        private bool isSaving = false;
        /// <summary>
        /// Only SiguienteClick changes it: true after a failed validation, false after a passing
        /// one.
        /// </summary>
        private bool errorVisible = false;
        /// <summary>
        /// Null means nothing is selected. SiguienteClick also treats 0 as no selection.
        /// </summary>
        private decimal? idProveedor;

        /// <summary>
        /// Each sequence number passed to the builder must stay constant for its source position
        /// and must not repeat, because the renderer diffs trees by these numbers. New elements
        /// need fresh numbers; existing ones should not be renumbered.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            // The title is emitted before the loading check, so the browser tab shows it during
            // the spinner as well.
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, L.T("ordenPago.titulo"))));
            builder.CloseComponent();

            // The early return keeps the whole form out of the tree until loading finishes, so no
            // input can be used while storage and API calls are still running.
            if (isLoading)
            {
                // Finds the theme entry whose Value equals the current theme and falls back to the
                // first entry when none matches.
                var theme = DalbetoThemeOptions.Themes.FirstOrDefault(t => t.Value == ThemeService.CurrentTheme) ?? DalbetoThemeOptions.Themes[0];

                // The CSS is assembled from fixed markup pieces with theme colors placed in
                // between. The colors go through AddContent, so they are encoded as text rather
                // than inserted as raw markup.
                builder.OpenElement(3, "style");
                builder.AddMarkupContent(4, ".loading-container { position: fixed; top: 0; left: 0; right: 0; bottom: 0; display: flex; align-items: center; justify-content: center; background: ");
                builder.AddContent(5, theme.Content);
                builder.AddMarkupContent(6, "; z-index: 9999; } .loading-content { text-align: center; } .loading-spinner { width: 40px; height: 40px; margin: 0 auto; } .loading-spinner circle { fill: none; stroke: ");
                builder.AddContent(7, theme.Primary);
                builder.AddMarkupContent(8, "; stroke-width: 3px; transform-origin: 50% 50%; transform: rotate(-90deg); } .loading-spinner circle:last-child { stroke: ");
                builder.AddContent(9, theme.Secondary);
                // With a circle radius of 40%, the circumference is 2 × π × 40% = π × 80%, so the
                // dash covers the full ring. The keyframe moves the offset to that full length at
                // 50% and back, so the arc empties and refills every 1.5s.
                builder.AddMarkupContent(10, "; stroke-dasharray: calc(3.141 * 80%); stroke-dashoffset: 0; animation: loading-progress 1.5s ease-in-out infinite; } @keyframes loading-progress { 50% { stroke-dashoffset: calc(3.141 * 80%); } } .loading-text { margin-top: 20px; font-family: -apple-system, BlinkMacSystemFont, 'Segoe UI', Roboto, Oxygen, Ubuntu, Cantarell, sans-serif; font-size: 14px; color: ");
                builder.AddContent(11, theme.ContentText);
                builder.AddMarkupContent(12, "; }");
                builder.CloseElement();

                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "loading-container");
                builder.OpenElement(15, "div");
                builder.AddAttribute(16, "class", "loading-content");
                // Two identical circles: the first draws a static ring in the primary color, and
                // the last-child rule turns the second into the animated arc in the secondary
                // color.
                builder.AddMarkupContent(17, "<svg class=\"loading-spinner\"><circle r=\"40%\" cx=\"50%\" cy=\"50%\"></circle><circle r=\"40%\" cx=\"50%\" cy=\"50%\"></circle></svg>");
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "loading-text");
                builder.AddContent(20, L.T("common.cargando"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                return;
            }

            // The form is a single full-width column: title, validation alert, heading, supplier
            // row, reason row and buttons.
            builder.OpenComponent<RadzenRow>(21);
            builder.AddAttribute(22, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenColumn>(23);
                row.AddAttribute(24, "SizeMD", 12);
                row.AddAttribute(25, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenText>(26);
                    column.AddAttribute(27, "Text", L.T("ordenPago.agregando"));
                    column.AddAttribute(28, "TextStyle", TextStyle.H3);
                    column.AddAttribute(29, "TagName", TagName.H1);
                    column.CloseComponent();

                    column.OpenComponent<RadzenAlert>(31);
                    column.AddAttribute(32, "Shade", Shade.Darker);
                    column.AddAttribute(33, "Variant", Variant.Flat);
                    column.AddAttribute(34, "Size", AlertSize.Small);
                    column.AddAttribute(35, "AlertStyle", AlertStyle.Danger);
                    // The alert stays in the tree but is hidden until SiguienteClick finds the
                    // supplier or the reason missing.
                    column.AddAttribute(36, "Visible", errorVisible);
                    column.AddAttribute(37, "ChildContent", (RenderFragment)(alert => alert.AddContent(38, L.T("ordenPago.errorCampos"))));
                    column.CloseComponent();

                    column.OpenComponent<RadzenText>(40);
                    column.AddAttribute(41, "TextStyle", TextStyle.H6);
                    column.AddAttribute(42, "Class", "rz-display-flex rz-align-items-center rz-m-0");
                    column.AddAttribute(43, "ChildContent", (RenderFragment)(heading =>
                    {
                        heading.OpenComponent<RadzenIcon>(44);
                        heading.AddAttribute(45, "Icon", "account_box");
                        heading.AddAttribute(46, "class", "rz-mr-1");
                        heading.CloseComponent();
                        heading.OpenElement(47, "b");
                        heading.AddContent(48, L.T("ordenPago.ingreseConcepto"));
                        heading.CloseElement();
                    }));
                    column.CloseComponent();

                    column.OpenComponent<RadzenRow>(50);
                    column.AddAttribute(51, "style", "margin-bottom: 1rem; margin-top: 20px");
                    column.AddAttribute(52, "ChildContent", (RenderFragment)(proveedorRow =>
                    {
                        proveedorRow.OpenComponent<RadzenColumn>(53);
                        proveedorRow.AddAttribute(54, "SizeMD", 3);
                        proveedorRow.AddAttribute(55, "ChildContent", (RenderFragment)(labelColumn =>
                        {
                            labelColumn.OpenComponent<RadzenText>(56);
                            labelColumn.AddAttribute(57, "TextStyle", TextStyle.H6);
                            labelColumn.AddAttribute(58, "Class", "rz-display-flex rz-align-items-center rz-m-0");
                            labelColumn.AddAttribute(59, "ChildContent", (RenderFragment)(label =>
                            {
                                label.OpenElement(60, "b");
                                label.AddContent(61, L.T("ordenPago.proveedor"));
                                label.AddContent(62, " :");
                                label.CloseElement();
                            }));
                            labelColumn.CloseComponent();
                        }));
                        proveedorRow.CloseComponent();

                        proveedorRow.OpenComponent<RadzenColumn>(64);
                        proveedorRow.AddAttribute(65, "SizeMD", 9);
                        proveedorRow.AddAttribute(66, "ChildContent", (RenderFragment)(inputColumn =>
                        {
                            // The grid's value type is decimal?, matching idProveedor. "Id" is
                            // taken as the value and "Nombre" as the displayed text, so these
                            // strings must match property names of VistaProveedorDropdownDto.
                            inputColumn.OpenComponent<RadzenDropDownDataGrid<decimal?>>(67);
                            inputColumn.AddAttribute(68, "ValueProperty", "Id");
                            inputColumn.AddAttribute(69, "TextProperty", "Nombre");
                            // When proveedores is empty, for example after a failed load, the grid
                            // shows the EmptyText message.
                            inputColumn.AddAttribute(70, "Data", (IEnumerable)proveedores);
                            inputColumn.AddAttribute(71, "AllowSorting", true);
                            inputColumn.AddAttribute(72, "AllowPaging", true);
                            inputColumn.AddAttribute(73, "AllowFiltering", true);
                            inputColumn.AddAttribute(74, "FilterCaseSensitivity", FilterCaseSensitivity.CaseInsensitive);
                            inputColumn.AddAttribute(75, "Style", "width: 100%");
                            inputColumn.AddAttribute(76, "Placeholder", L.T("ordenPago.seleccioneProveedor"));
                            inputColumn.AddAttribute(77, "AllowVirtualization", true);
                            inputColumn.AddAttribute(78, "PageSize", 20);
                            inputColumn.AddAttribute(79, "EmptyText", L.T("grid.sinRegistros"));
                            inputColumn.AddAttribute(80, "Value", idProveedor);
                            // Creating the callback with `this` as receiver makes the page
                            // re-render after each selection, while the handler only stores the
                            // new id.
                            inputColumn.AddAttribute(81, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, value => idProveedor = value));
                            // Gives the bound field as an expression alongside Value and
                            // ValueChanged, the trio that Blazor two-way binding parameters use.
                            inputColumn.AddAttribute(82, "ValueExpression", (System.Linq.Expressions.Expression<Func<decimal?>>)(() => idProveedor));
                            inputColumn.AddAttribute(83, "Columns", (RenderFragment)(columns =>
                            {
                                columns.OpenComponent<RadzenDropDownDataGridColumn>(84);
                                columns.AddAttribute(85, "Property", "Codigo");
                                columns.AddAttribute(86, "Title", L.T("clientes.codigo"));
                                columns.AddAttribute(87, "Width", "10em");
                                columns.CloseComponent();

                                // This column has no Title, unlike the other columns.
                                columns.OpenComponent<RadzenDropDownDataGridColumn>(89);
                                columns.AddAttribute(90, "Property", "Nombre");
                                columns.AddAttribute(91, "Width", "25em");
                                columns.CloseComponent();

                                columns.OpenComponent<RadzenDropDownDataGridColumn>(93);
                                columns.AddAttribute(94, "Property", "DireccionCompleta");
                                columns.AddAttribute(95, "Title", L.T("clientes.direccion"));
                                columns.AddAttribute(96, "Width", "20em");
                                columns.CloseComponent();

                                columns.OpenComponent<RadzenDropDownDataGridColumn>(98);
                                columns.AddAttribute(99, "Property", "Telefono");
                                columns.AddAttribute(100, "Title", L.T("clientes.telefono"));
                                columns.AddAttribute(101, "Width", "10em");
                                columns.CloseComponent();

                                columns.OpenComponent<RadzenDropDownDataGridColumn>(103);
                                columns.AddAttribute(104, "Property", "DocumentoCompleto");
                                columns.AddAttribute(105, "Title", L.T("clientes.documento"));
                                columns.AddAttribute(106, "Width", "20em");
                                columns.CloseComponent();

                                columns.OpenComponent<RadzenDropDownDataGridColumn>(108);
                                columns.AddAttribute(109, "Property", "Saldo");
                                columns.AddAttribute(110, "Title", L.T("ordenPago.saldo"));
                                columns.AddAttribute(111, "Width", "10em");
                                // Uses the current culture's number format. For example, a Saldo
                                // of 1234.5 shows as "1,234.50" under en-US.
                                columns.AddAttribute(112, "FormatString", "{0:N2}");
                                columns.CloseComponent();
                            }));
                            inputColumn.CloseComponent();
                        }));
                        proveedorRow.CloseComponent();
                    }));
                    column.CloseComponent();

                    column.OpenComponent<RadzenRow>(114);
                    column.AddAttribute(115, "style", "margin-bottom: 1rem; margin-top: 20px");
                    column.AddAttribute(116, "ChildContent", (RenderFragment)(motivoRow =>
                    {
                        motivoRow.OpenComponent<RadzenColumn>(117);
                        motivoRow.AddAttribute(118, "SizeMD", 3);
                        motivoRow.AddAttribute(119, "ChildContent", (RenderFragment)(labelColumn =>
                        {
                            labelColumn.OpenComponent<RadzenText>(120);
                            labelColumn.AddAttribute(121, "TextStyle", TextStyle.H6);
                            labelColumn.AddAttribute(122, "Class", "rz-display-flex rz-align-items-center rz-m-0");
                            labelColumn.AddAttribute(123, "ChildContent", (RenderFragment)(label =>
                            {
                                label.OpenElement(124, "b");
                                label.AddContent(125, L.T("ordenPago.motivo"));
                                label.AddContent(126, " :");
                                label.CloseElement();
                            }));
                            labelColumn.CloseComponent();
                        }));
                        motivoRow.CloseComponent();

                        motivoRow.OpenComponent<RadzenColumn>(128);
                        motivoRow.AddAttribute(129, "SizeMD", 9);
                        motivoRow.AddAttribute(130, "ChildContent", (RenderFragment)(inputColumn =>
                        {
                            // The text area writes each change back into motivo through the same
                            // receiver-based callback pattern used for the supplier grid.
                            inputColumn.OpenComponent<RadzenTextArea>(131);
                            inputColumn.AddAttribute(132, "Style", "width: 100%; height: 149px");
                            inputColumn.AddAttribute(133, "Value", motivo);
                            inputColumn.AddAttribute(134, "ValueChanged", EventCallback.Factory.Create<string>(this, value => motivo = value));
                            inputColumn.AddAttribute(135, "ValueExpression", (System.Linq.Expressions.Expression<Func<string>>)(() => motivo));
                            inputColumn.CloseComponent();
                        }));
                        motivoRow.CloseComponent();
                    }));
                    column.CloseComponent();

                    column.OpenComponent<RadzenStack>(137);
                    column.AddAttribute(138, "Orientation", Orientation.Horizontal);
                    column.AddAttribute(139, "AlignItems", AlignItems.Center);
                    column.AddAttribute(140, "JustifyContent", JustifyContent.End);
                    column.AddAttribute(141, "Gap", "0.5rem");
                    column.AddAttribute(142, "ChildContent", (RenderFragment)(buttons =>
                    {
                        buttons.OpenComponent<RadzenButton>(143);
                        buttons.AddAttribute(144, "ButtonStyle", ButtonStyle.Primary);
                        buttons.AddAttribute(145, "ButtonType", ButtonType.Submit);
                        buttons.AddAttribute(146, "Icon", "save");
                        buttons.AddAttribute(147, "Text", L.T("botones.siguiente"));
                        buttons.AddAttribute(148, "Variant", Variant.Flat);
                        // Validation and the move to the next step happen only in SiguienteClick.
                        buttons.AddAttribute(149, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, SiguienteClick));
                        // While isSaving is true the button shows BusyText instead of its normal
                        // label.
                        buttons.AddAttribute(150, "IsBusy", isSaving);
                        buttons.AddAttribute(151, "BusyText", L.T("common.procesando"));
                        buttons.CloseComponent();

                        buttons.OpenComponent<RadzenButton>(153);
                        buttons.AddAttribute(154, "ButtonStyle", ButtonStyle.Light);
                        buttons.AddAttribute(155, "Text", L.T("botones.cancelar"));
                        buttons.AddAttribute(156, "Variant", Variant.Flat);
                        // Cancel discards all stored order keys, not only those this form wrote,
                        // before going back.
                        buttons.AddAttribute(157, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelarClick));
                        buttons.CloseComponent();
                    }));
                    column.CloseComponent();
                }));
                row.CloseComponent();
            }));
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            // Localization must be ready before LoadPageData, because both its notifications and
            // the confirmation dialog use L.T.
            await L.InitializeAsync();
            await LoadPageData();
        }

        /// <summary>
        /// Chooses between the two modes and always ends with isLoading false. Its catch also
        /// receives anything ProcessOrdenPago lets escape, including failures of the supplier
        /// reloads inside ProcessOrdenPago's own catch block.
        /// </summary>
        private async Task LoadPageData()
        {
            try
            {
                isLoading = true;

                // Compared as a raw string with "1". A missing key or any other value takes the
                // setup branch.
                var readyFlag = await LocalStorage.GetItemAsStringAsync("ordenpago_ready");
                if (readyFlag == "1")
                {
                    // Read back as a decimal to mirror SiguienteClick, which stores the id with
                    // the JSON-based SetItemAsync. The reason uses the raw-string pair on both
                    // sides.
                    idProveedor = await LocalStorage.GetItemAsync<decimal>("ordenpago_id_proveedor");
                    motivo = await LocalStorage.GetItemAsStringAsync("ordenpago_motivo") ?? "";
                    // Runs the submission inside this try, so isLoading is cleared by the finally
                    // below only after the whole confirm-and-post sequence has finished.
                    await ProcessOrdenPago();
                }
                else
                {
                    // Here only Success is checked and the data is discarded. A missing response
                    // or Success other than true leads to the warning and a redirect.
                    var pageResponse = await DataService.GetAsync<ApiResponse<OrdenPagoPageDataDto>>("api/ordenes-pago/page-data");
                    if (pageResponse?.Success != true)
                    {
                        NotificationService.Notify(new NotificationMessage
                        {
                            Severity = NotificationSeverity.Warning,
                            Summary = L.T("common.atencion"),
                            Detail = L.T("ordenPago.puestoNoConfigurado"),
                            Duration = 6000
                        });
                        NavigationManager.NavigateTo("/ordenes-pago");
                        // The finally block still runs on this return, so isLoading becomes false
                        // even though the page is being left.
                        return;
                    }

                    // The response of the initialize call is not inspected. Only an exception
                    // would stop the setup.
                    await DataService.PostAsync<ApiResponse>("api/ordenes-pago/inicializar", new { });

                    // Removes the ready flag, supplier, reason and both amounts. The cheque and
                    // cash keys are left in place here and are only cleared by ClearLocalStorage.
                    await LocalStorage.RemoveItemAsync("ordenpago_ready");
                    await LocalStorage.RemoveItemAsync("ordenpago_id_proveedor");
                    await LocalStorage.RemoveItemAsync("ordenpago_motivo");
                    await LocalStorage.RemoveItemAsync("ordenpago_neto");
                    await LocalStorage.RemoveItemAsync("ordenpago_total");

                    var proveedoresResponse = await DataService.GetAsync<List<VistaProveedorDropdownDto>>("api/ordenes-pago/proveedores");
                    // A null supplier response leaves an empty list rather than null, so the
                    // grid's data source is never null.
                    proveedores = proveedoresResponse ?? new();
                }
            }
            catch (Exception)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("common.error"),
                    Detail = L.T("common.errorCargarDatos")
                });
            }
            finally
            {
                isLoading = false;
            }
        }

        /// <summary>
        /// Example: motivo "   " or idProveedor 0 both fail the check. The alert then appears and
        /// nothing is stored.
        /// </summary>
        private async Task SiguienteClick(MouseEventArgs args)
        {
            if (string.IsNullOrWhiteSpace(motivo) || idProveedor == null || idProveedor == 0)
            {
                errorVisible = true;
                return;
            }

            errorVisible = false;

            // The key names and serialization style here must match what LoadPageData reads back
            // on the ready path.
            await LocalStorage.SetItemAsync("ordenpago_id_proveedor", idProveedor.Value);
            await LocalStorage.SetItemAsStringAsync("ordenpago_motivo", motivo);

            // The ready flag is not set here, so returning to this page without it starts a fresh
            // setup.
            NavigationManager.NavigateTo("/ordenpago-ctacte");
        }

        /// <summary>
        /// Submits the order from stored values. Success clears everything and leaves the page. A
        /// server error, a declined confirmation or an exception removes only the ready flag and
        /// reloads suppliers, so the form comes back with the restored supplier and reason.
        /// </summary>
        private async Task ProcessOrdenPago()
        {
            try
            {
                isSaving = true;

                // Get data from local storage
                decimal importeNeto = await LocalStorage.GetItemAsync<decimal>("ordenpago_neto");
                // GetItemAsync deserializes JSON, so these keys must hold values of the matching
                // type. A missing cheque list becomes an empty list.
                decimal importeTotal = await LocalStorage.GetItemAsync<decimal>("ordenpago_total");
                var chequesIds = await LocalStorage.GetItemAsync<List<long>>("ordenpago_cheques_terceros_ids") ?? new List<long>();
                // This key uses the "pago_" prefix rather than "ordenpago_". ClearLocalStorage
                // removes it under the same name.
                long idEntregado = await LocalStorage.GetItemAsync<long>("pago_cheques_terceros_id");
                decimal importeEfectivo = await LocalStorage.GetItemAsync<decimal>("ordenpago_vuelto_importe");
                string opcionEfectivo = await LocalStorage.GetItemAsStringAsync("ordenpago_vuelto_opcion") ?? "";

                // The request is built before confirmation but posted only when the user accepts.
                // It carries the restored idProveedor and motivo fields.
                var request = new
                {
                    IdProveedor = idProveedor,
                    ImporteTotal = importeTotal,
                    ImporteNeto = importeNeto,
                    Motivo = motivo,
                    ChequesTercerosIds = chequesIds,
                    IdChequeTerceroEntregado = idEntregado,
                    ImporteEfectivo = importeEfectivo,
                    OpcionEfectivo = opcionEfectivo
                };

                // Page data is fetched again only to show the number the order is expected to get.
                // Missing data yields 0 for both parts.
                var pageResponse = await DataService.GetAsync<ApiResponse<OrdenPagoPageDataDto>>("api/ordenes-pago/page-data");
                var pv = pageResponse?.Data?.Pv ?? 0;
                var numero = pageResponse?.Data?.ProximoNumero ?? 0;
                // Both parts are cast to long and zero-padded. For example, Pv 3 and ProximoNumero
                // 1542 give "0003-00001542".
                var numeroFormateado = $"{(long)pv:0000}-{(long)numero:00000000}";

                // Confirm returns a nullable bool. Only an explicit true proceeds, so closing the
                // dialog is handled like Cancel.
                var confirmResult = await DialogService.Confirm(
                    $"{L.T("ordenPago.confirmarConNumero")} {numeroFormateado}?",
                    L.T("ordenPago.titulo"),
                    new ConfirmOptions { OkButtonText = L.T("common.ok"), CancelButtonText = L.T("botones.cancelar") });

                if (confirmResult == true)
                {

                    var response = await DataService.PostAsync<ApiResponse<OrdenPagoCreatedDto>>("api/ordenes-pago", request);
                    // Success also requires Data, because the message, the report and the redirect
                    // all read from it.
                    if (response?.Success == true && response.Data != null)
                    {
                        NotificationService.Notify(new NotificationMessage
                        {
                            Severity = NotificationSeverity.Success,
                            Summary = L.T("ordenPago.titulo"),
                            Detail = L.T("ordenPago.exito") + " " + response.Data.Numero,
                            Duration = 5000
                        });

                        // Storage is cleared before opening the report and navigating, so the
                        // order's stored state is already gone if the later steps fail.
                        await ClearLocalStorage();

                        // Open report
                        if (!string.IsNullOrEmpty(response.Data.NombreReporte))
                        {
                            // The report name is URL-escaped and the decimal Id is cast to long.
                            // For example, Id 57 gives "&id=57".
                            var reportUrl = $"/reporte.html?nombre={Uri.EscapeDataString(response.Data.NombreReporte)}&id={(long)response.Data.Id}";
                            // "open" resolves to window.open, and "_blank" opens the report in a
                            // new tab or window.
                            await JSRuntime.InvokeVoidAsync("open", reportUrl, "_blank");
                        }

                        NavigationManager.NavigateTo("/ordenes-pago");
                    }
                    else
                    {
                        // The server's Error text is shown when present, otherwise the localized
                        // creation-failure message.
                        NotificationService.Notify(new NotificationMessage
                        {
                            Severity = NotificationSeverity.Error,
                            Summary = L.T("common.error"),
                            Detail = response?.Error ?? L.T("ordenPago.errorCrear")
                        });
                        // Only the ready flag is removed, so supplier, reason, amounts and cheque
                        // keys survive. The user can press "Siguiente" again without re-entering
                        // data.
                        await LocalStorage.RemoveItemAsync("ordenpago_ready");

                        // Clearing isLoading here has no effect until this method returns, since
                        // LoadPageData's finally does the same. The supplier list loads before the
                        // form first appears.
                        isLoading = false;
                        var proveedoresResponse = await DataService.GetAsync<List<VistaProveedorDropdownDto>>("api/ordenes-pago/proveedores");
                        proveedores = proveedoresResponse ?? new();
                    }
                }
                else
                { 
                    // Declining the confirmation takes the same recovery path as a server error,
                    // but without a notification.
                    await LocalStorage.RemoveItemAsync("ordenpago_ready");

                    isLoading = false;
                    var proveedoresResponse = await DataService.GetAsync<List<VistaProveedorDropdownDto>>("api/ordenes-pago/proveedores");
                    proveedores = proveedoresResponse ?? new();
                }
            }
            catch (Exception)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("common.error"),
                    Detail = L.T("ordenPago.errorProcesar")
                });
                // The recovery calls in this catch are not guarded. If they throw, LoadPageData's
                // catch shows its own generic error as well.
                await LocalStorage.RemoveItemAsync("ordenpago_ready");

                isLoading = false;
                var proveedoresResponse = await DataService.GetAsync<List<VistaProveedorDropdownDto>>("api/ordenes-pago/proveedores");
                proveedores = proveedoresResponse ?? new();
            }
            finally
            {
                // Reset on every path, including after a successful redirect.
                isSaving = false;
            }

        }

        /// <summary>
        /// Removes all ten keys used by the payment-order flow, including
        /// "pago_cheques_terceros_total", which this page never reads. The ready branch's setup
        /// only removes five of them.
        /// </summary>
        private async Task ClearLocalStorage()
        {
            await LocalStorage.RemoveItemAsync("ordenpago_ready");
            await LocalStorage.RemoveItemAsync("ordenpago_id_proveedor");
            await LocalStorage.RemoveItemAsync("ordenpago_motivo");
            await LocalStorage.RemoveItemAsync("ordenpago_neto");
            await LocalStorage.RemoveItemAsync("ordenpago_total");
            await LocalStorage.RemoveItemAsync("ordenpago_cheques_terceros_ids");
            await LocalStorage.RemoveItemAsync("pago_cheques_terceros_id");
            await LocalStorage.RemoveItemAsync("pago_cheques_terceros_total");
            await LocalStorage.RemoveItemAsync("ordenpago_vuelto_importe");
            await LocalStorage.RemoveItemAsync("ordenpago_vuelto_opcion");
        }

        private async Task CancelarClick(MouseEventArgs args)
        {
            await ClearLocalStorage();
            // The dotted identifier is resolved from window, so this runs window.history.back()
            // and returns to whatever page was visited before.
            await JSRuntime.InvokeVoidAsync("window.history.back");
        }

        /// <summary>
        /// Property names must stay in step with the grid's "Id", "Nombre" and column Property
        /// strings, because the grid looks them up by name.
        /// </summary>
        public class VistaProveedorDropdownDto
        {
            public decimal Id { get; set; }
            public string? Codigo { get; set; }
            public string? Nombre { get; set; }
            public string? DireccionCompleta { get; set; }
            public string? Telefono { get; set; }
            public string? DocumentoCompleto { get; set; }
            public decimal? Saldo { get; set; }
        }

        // Simple DTOs
        public class OrdenPagoPageDataDto
        {
            /// <summary>
            /// LoadPageData only checks Success on the response carrying this type, and
            /// ProcessOrdenPago only reads Pv and ProximoNumero from it.
            /// </summary>
            public decimal IdPuesto { get; set; }
            public decimal? Pv { get; set; }
            public decimal? AgrupadorCaja { get; set; }
            public decimal? IdCaja { get; set; }
            public decimal? NumeroCaja { get; set; }
            public decimal? ProximoNumero { get; set; }
        }

        public class OrdenPagoCreatedDto
        {
            /// <summary>
            /// Id builds the report URL, Numero is appended to the success message, and an empty or
            /// null NombreReporte skips opening the report.
            /// </summary>
            public decimal Id { get; set; }
            public decimal Numero { get; set; }
            public string? NombreReporte { get; set; }
        }
    }
}
