/*
 * Builds, entirely in code through a render tree, a Radzen form for entering a new client/provider
 * record and posting it to the API. OnInitializedAsync first loads five lookup lists in parallel;
 * until they arrive only a loading text is drawn, then every input is bound to the shared cliProv
 * instance through AddValueBinding. Typing a document number can trigger a confirmed lookup
 * against the api/cuit endpoint, either directly for a CUIT or by deriving candidate CUILs from a
 * DNI, and a hit overwrites name, address, province and taxpayer type. The map button opens a
 * picker dialog whose coordinates are copied back. On submit the CUIT check digit and client type
 * are validated, the record is posted, and the dialog is closed with it on success.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using Dalbeto.UI.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Dalbeto.UI.Shared;

namespace Dalbeto.UI.Pages
{
    /// <summary>
    /// Reachable at /add-cli-prov; both save and cancel end by calling DialogService.Close, handing
    /// the record or null to whatever opened the dialog.
    /// </summary>
    [Route("/add-cli-prov")]
    public class AddCliProv : ComponentBase
    {
        [Inject] private ILocalizationService L { get; set; } = default!;
        [Inject] private NotificationService NotificationService { get; set; } = default!;
        [Inject] private DialogService DialogService { get; set; } = default!;
        [Inject] private NavigationManager NavigationManager { get; set; } = default!;
        
        [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
        [Inject] private IDataService DataService { get; set; } = default!;

        // ── VISTA ──────────────────────────────────────────────────

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, L.T("cliProv.titulo"))));
            builder.CloseComponent();

            // All three lists are assigned together with the other two lookups after Task.WhenAll,
            // so if that loading throws they all stay null and this branch keeps rendering the
            // loading text.
            if (cliProv == null || tiposDocumentosForidTipoDoc == null || tipoCliprovs == null)
            {
                builder.OpenComponent<RadzenText>(2);
                builder.AddComponentParameter(3, "Text", L.T("app.cargando"));
                builder.CloseComponent();
                return;
            }

            builder.OpenComponent<RadzenColumn>(4);
            builder.AddComponentParameter(5, "SizeMD", (int?)12);
            // Each RenderFragment lambda gets its own builder region, so sequence numbers restart
            // at 0 inside it without clashing with the outer frames.
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<RadzenAlert>(0);
                column.AddComponentParameter(1, "Shade", Shade.Lighter);
                column.AddComponentParameter(2, "Variant", Variant.Flat);
                column.AddComponentParameter(3, "Size", AlertSize.Small);
                column.AddComponentParameter(4, "AlertStyle", AlertStyle.Danger);
                // errorVisible is set by a failed lookup load, a failed validation or a failed
                // save; the alert shows one fixed message for all of them.
                column.AddComponentParameter(5, "Visible", errorVisible);
                column.AddAttribute(6, "ChildContent", (RenderFragment)(alert => alert.AddContent(0, L.T("cliProv.errorGuardar"))));
                column.CloseComponent();

                column.OpenComponent<RadzenTemplateForm<CliProvDto>>(7);
                column.AddComponentParameter(8, "Data", cliProv);
                column.AddComponentParameter(9, "Visible", cliProv != null);
                column.AddComponentParameter(10, "Submit", EventCallback.Factory.Create<CliProvDto>(this, FormSubmit));
                // The EditContext argument is ignored; BuildFormContent is converted to a
                // RenderFragment as a method group and draws the whole form body.
                column.AddAttribute(11, "ChildContent", (RenderFragment<EditContext>)(context => BuildFormContent));
                column.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Rows are given outer sequence numbers in steps of 10 because each
        /// RenderFieldRow/RenderRow call uses sequence, sequence+1 and sequence+2; the button stack
        /// then takes 130 through 136.
        /// </summary>
        private void BuildFormContent(RenderTreeBuilder form)
        {
            RenderFieldRow(form, 0, "formularios.tipoDocumento", "TiposDocumento", field =>
            {
                field.OpenComponent<RadzenDropDown<decimal?>>(0);
                field.AddComponentParameter(1, "Data", tiposDocumentosForidTipoDoc);
                field.AddComponentParameter(2, "TextProperty", "Nombre");
                field.AddComponentParameter(3, "ValueProperty", "Id");
                field.AddComponentParameter(4, "AllowClear", false);
                field.AddComponentParameter(5, "Placeholder", L.T("cliProv.seleccionarTipoDoc"));
                field.AddComponentParameter(6, "style", "display: block; width: 100%");
                field.AddComponentParameter(7, "Name", "IdTipoDoc");
                field.AddComponentParameter(8, "autocomplete", "false");
                field.AddComponentParameter(9, "Disabled", false);
                field.AddComponentParameter(10, "AllowFiltering", true);
                field.AddComponentParameter(11, "spellcheck", "false");
                // Occupies sequences 12 to 14 for Value, ValueChanged and ValueExpression, right
                // after the last explicit parameter at 11.
                AddValueBinding(field, 12, cliProv.IdTipoDoc, value => cliProv.IdTipoDoc = value, () => cliProv.IdTipoDoc);
                field.CloseComponent();
            });

            RenderFieldRow(form, 10, "formularios.nroDocumento", "nro_documento", field =>
            {
                field.OpenComponent<RadzenNumeric<decimal?>>(0);
                field.AddComponentParameter(1, "style", "display: block; width: 100%");
                field.AddComponentParameter(2, "Name", "NroDocumento");
                field.AddComponentParameter(3, "Format", "0");
                // Change fires when the user commits a number, routing it to
                // NroDocumentoValueChanged, which may start the CUIT or DNI lookup.
                field.AddComponentParameter(4, "Change", EventCallback.Factory.Create<decimal?>(this, NroDocumentoValueChanged));
                AddValueBinding(field, 5, cliProv.NroDocumento, value => cliProv.NroDocumento = value, () => cliProv.NroDocumento);
                field.CloseComponent();
            });

            RenderFieldRow(form, 20, "formularios.codigo", "codigo",
                field => RenderTextBox(field, "Codigo", cliProv.Codigo, value => cliProv.Codigo = value, () => cliProv.Codigo));

            RenderFieldRow(form, 30, "formularios.nombre", "nombre",
                field => RenderTextBox(field, "Nombre", cliProv.Nombre, value => cliProv.Nombre = value, () => cliProv.Nombre));

            // The address row is built by hand instead of with RenderFieldRow so it can split the
            // field area into an 8-wide text box and a 1-wide map button; with the 3-wide label
            // this adds up to 12 columns.
            RenderRow(form, 40, row =>
            {
                RenderLabelColumn(row, 0, "formularios.direccion", "direccion");
                RenderColumn(row, 4, 8,
                    field => RenderTextBox(field, "Direccion", cliProv.Direccion, value => cliProv.Direccion = value, () => cliProv.Direccion));
                // The button column starts at sequence 8 because the text box column before it
                // uses 4, 5 and 6.
                RenderColumn(row, 8, 1, button =>
                {
                    button.OpenComponent<RadzenButton>(0);
                    button.AddComponentParameter(1, "Icon", "location_on");
                    button.AddComponentParameter(2, "ButtonStyle", ButtonStyle.Info);
                    button.AddComponentParameter(3, "Variant", Variant.Flat);
                    button.AddComponentParameter(4, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, OpenMapLocationPicker));
                    button.AddComponentParameter(5, "Style", "width: 100%;");
                    button.AddComponentParameter(6, "Title", L.T("cliProv.seleccionarUbicacion"));
                    button.CloseComponent();
                });
            });

            RenderFieldRow(form, 50, "formularios.provincia", "Provincia", field =>
            {
                // The province id chosen here can also be overwritten by LlenarDatosDesdeAfip, and
                // its name is read back by OpenMapLocationPicker.
                field.OpenComponent<RadzenDropDownDataGrid<decimal?>>(0);
                field.AddComponentParameter(1, "Data", provinciaForidProvincia);
                field.AddComponentParameter(2, "TextProperty", "Nombre");
                field.AddComponentParameter(3, "ValueProperty", "Id");
                field.AddComponentParameter(4, "AllowClear", true);
                field.AddComponentParameter(5, "Placeholder", L.T("cliProv.seleccionarProvincia"));
                field.AddComponentParameter(6, "style", "width: 100%");
                field.AddComponentParameter(7, "Name", "IdProvincia");
                field.AddComponentParameter(8, "Disabled", false);
                field.AddComponentParameter(9, "Multiple", false);
                AddValueBinding(field, 10, cliProv.IdProvincia, value => cliProv.IdProvincia = value, () => cliProv.IdProvincia);
                field.CloseComponent();
            });

            RenderFieldRow(form, 60, "formularios.localidad", "localidad",
                field => RenderTextBox(field, "Localidad", cliProv.Localidad, value => cliProv.Localidad = value, () => cliProv.Localidad));

            RenderFieldRow(form, 70, "formularios.cp", "cp",
                field => RenderTextBox(field, "Cp", cliProv.Cp, value => cliProv.Cp = value, () => cliProv.Cp));

            RenderFieldRow(form, 80, "cliProv.tipoCliente", "tipo_cliente", field =>
            {
                field.OpenComponent<RadzenDropDown<decimal?>>(0);
                field.AddComponentParameter(1, "ValueProperty", "Id");
                field.AddComponentParameter(2, "TextProperty", "Nombre");
                // No Placeholder or AllowClear is set here, yet FormSubmit refuses to save while
                // TipoCliente is null, so this is the one dropdown the user must fill.
                field.AddComponentParameter(3, "Data", tipoCliprovs);
                field.AddComponentParameter(4, "style", "width: 100%");
                AddValueBinding(field, 5, cliProv.TipoCliente, value => cliProv.TipoCliente = value, () => cliProv.TipoCliente);
                field.CloseComponent();
            });

            RenderFieldRow(form, 90, "formularios.telefono", "telefono",
                field => RenderTextBox(field, "Telefono", cliProv.Telefono, value => cliProv.Telefono = value, () => cliProv.Telefono));

            RenderFieldRow(form, 100, "formularios.email", "email",
                field => RenderTextBox(field, "Email", cliProv.Email, value => cliProv.Email = value, () => cliProv.Email));

            RenderFieldRow(form, 110, "formularios.tipoContribuyente", "TiposContibuyente", field =>
            {
                field.OpenComponent<RadzenDropDown<decimal?>>(0);
                field.AddComponentParameter(1, "Data", tiposContibuyentesForidContribuyente);
                field.AddComponentParameter(2, "TextProperty", "Nombre");
                field.AddComponentParameter(3, "ValueProperty", "Id");
                field.AddComponentParameter(4, "AllowClear", true);
                field.AddComponentParameter(5, "Placeholder", L.T("cliProv.seleccionarContribuyente"));
                field.AddComponentParameter(6, "style", "display: block; width: 100%");
                field.AddComponentParameter(7, "Name", "IdContribuyente");
                field.AddComponentParameter(8, "Disabled", false);
                field.AddComponentParameter(9, "autocomplete", "false");
                AddValueBinding(field, 10, cliProv.IdContribuyente, value => cliProv.IdContribuyente = value, () => cliProv.IdContribuyente);
                field.CloseComponent();
            });

            RenderFieldRow(form, 120, "formularios.listaPrecios", "ListasPrecio", field =>
            {
                field.OpenComponent<RadzenDropDown<decimal?>>(0);
                field.AddComponentParameter(1, "Data", listasPreciosForidListaPrecios);
                field.AddComponentParameter(2, "TextProperty", "Nombre");
                field.AddComponentParameter(3, "ValueProperty", "Id");
                field.AddComponentParameter(4, "AllowClear", true);
                field.AddComponentParameter(5, "Placeholder", L.T("cliProv.seleccionarListaPrecios"));
                field.AddComponentParameter(6, "style", "display: block; width: 100%");
                field.AddComponentParameter(7, "Name", "IdListaPrecios");
                field.AddComponentParameter(8, "Disabled", false);
                field.AddComponentParameter(9, "autocomplete", "false");
                AddValueBinding(field, 10, cliProv.IdListaPrecios, value => cliProv.IdListaPrecios = value, () => cliProv.IdListaPrecios);
                field.CloseComponent();
            });

            form.OpenComponent<RadzenStack>(130);
            form.AddComponentParameter(131, "Orientation", Orientation.Horizontal);
            form.AddComponentParameter(132, "AlignItems", AlignItems.Center);
            form.AddComponentParameter(133, "JustifyContent", JustifyContent.End);
            form.AddComponentParameter(134, "Gap", "0.5rem");
            form.AddComponentParameter(135, "Style", "margin-top: 1rem; margin-bottom: 3rem;");
            form.AddAttribute(136, "ChildContent", (RenderFragment)(buttons =>
            {
                buttons.OpenComponent<RadzenButton>(0);
                buttons.AddComponentParameter(1, "ButtonStyle", ButtonStyle.Primary);
                // Submit type, so clicking it goes through the template form's Submit callback to
                // FormSubmit rather than through a Click handler.
                buttons.AddComponentParameter(2, "ButtonType", ButtonType.Submit);
                buttons.AddComponentParameter(3, "Icon", "save");
                buttons.AddComponentParameter(4, "Text", L.T("botones.guardar"));
                buttons.AddComponentParameter(5, "Variant", Variant.Flat);
                buttons.CloseComponent();

                buttons.OpenComponent<RadzenButton>(6);
                buttons.AddComponentParameter(7, "ButtonStyle", ButtonStyle.Light);
                buttons.AddComponentParameter(8, "Text", L.T("common.cancelar"));
                buttons.AddComponentParameter(9, "Variant", Variant.Flat);
                buttons.AddComponentParameter(10, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelButtonClick));
                buttons.CloseComponent();
            }));
            form.CloseComponent();
        }

        /// <summary>
        /// Draws one label plus field row: a 3-wide label column at sequence 0 and a 9-wide field
        /// column at sequence 4, filling the 12-column grid. The component string is passed to the
        /// label so it can point at the input with that Name.
        /// </summary>
        private void RenderFieldRow(RenderTreeBuilder builder, int sequence, string labelKey, string component, RenderFragment field)
        {
            RenderRow(builder, sequence, row =>
            {
                RenderLabelColumn(row, 0, labelKey, component);
                RenderColumn(row, 4, 9, field);
            });
        }

        /// <summary>
        /// Uses three consecutive sequence numbers from the one given, so callers must leave at
        /// least that gap between rows.
        /// </summary>
        private static void RenderRow(RenderTreeBuilder builder, int sequence, RenderFragment content)
        {
            builder.OpenComponent<RadzenRow>(sequence);
            builder.AddComponentParameter(sequence + 1, "style", "margin-bottom: 1rem");
            builder.AddAttribute(sequence + 2, "ChildContent", content);
            builder.CloseComponent();
        }

        /// <summary>
        /// Sets only the medium-breakpoint size, so on narrower screens the columns fall back to
        /// Radzen's default layout.
        /// </summary>
        private static void RenderColumn(RenderTreeBuilder builder, int sequence, int size, RenderFragment content)
        {
            builder.OpenComponent<RadzenColumn>(sequence);
            builder.AddComponentParameter(sequence + 1, "SizeMD", (int?)size);
            builder.AddAttribute(sequence + 2, "ChildContent", content);
            builder.CloseComponent();
        }

        private void RenderLabelColumn(RenderTreeBuilder builder, int sequence, string labelKey, string component)
        {
            RenderColumn(builder, sequence, 3, label =>
            {
                label.OpenComponent<RadzenLabel>(0);
                label.AddComponentParameter(1, "Text", L.T(labelKey));
                label.AddComponentParameter(2, "Component", component);
                label.AddComponentParameter(3, "style", "width: 100%");
                label.CloseComponent();
            });
        }

        /// <summary>
        /// The text box is always opened at sequence 0, which works because every caller invokes it
        /// inside its own column fragment.
        /// </summary>
        private void RenderTextBox(RenderTreeBuilder builder, string name, string? value, Action<string?> setValue, Expression<Func<string?>> valueExpression)
        {
            builder.OpenComponent<RadzenTextBox>(0);
            builder.AddComponentParameter(1, "style", "display: block; width: 100%");
            builder.AddComponentParameter(2, "Name", name);
            AddValueBinding(builder, 3, value, setValue, valueExpression);
            builder.CloseComponent();
        }

        private void AddValueBinding<TValue>(RenderTreeBuilder builder, int sequence, TValue value, Action<TValue> setValue, Expression<Func<TValue>> valueExpression)
        {
            builder.AddComponentParameter(sequence, "Value", value);
            builder.AddComponentParameter(sequence + 1, "ValueChanged", EventCallback.Factory.Create<TValue>(this, setValue));
            builder.AddComponentParameter(sequence + 2, "ValueExpression", valueExpression);
        }

        protected override async Task OnInitializedAsync()
        {
            await L.InitializeAsync();
            // A fresh, empty record is created on every initialization, so nothing from an earlier
            // visit to the page carries over.
            cliProv = new CliProvDto();
            try
            {
                // Cargar todos los lookups en paralelo
                var tiposDocTask = DataService.GetAsync<List<LookupDto>>("api/lookup/tipos-documento");
                var tiposCliTask = DataService.GetAsync<List<LookupDto>>("api/lookup/tipos-cliente");
                var provTask = DataService.GetAsync<List<LookupDto>>("api/lookup/provincias");
                var tiposContTask = DataService.GetAsync<List<LookupDto>>("api/lookup/tipos-contribuyente");
                var listasTask = DataService.GetAsync<List<LookupDto>>("api/lookup/listas-precios");

                // If any request fails, the awaited WhenAll rethrows, none of the five assignments
                // below runs, and control jumps to the catch.
                await Task.WhenAll(tiposDocTask, tiposCliTask, provTask, tiposContTask, listasTask);

                // Reading Result does not block here because WhenAll has already completed; a null
                // payload becomes an empty list so the loading guard in BuildRenderTree can still
                // pass.
                tiposDocumentosForidTipoDoc = tiposDocTask.Result ?? new List<LookupDto>();
                tipoCliprovs = tiposCliTask.Result ?? new List<LookupDto>();
                provinciaForidProvincia = provTask.Result ?? new List<LookupDto>();
                tiposContibuyentesForidContribuyente = tiposContTask.Result ?? new List<LookupDto>();
                listasPreciosForidListaPrecios = listasTask.Result ?? new List<LookupDto>();
            }
            catch (Exception ex)
            {
                // The failure is only written to the console and flagged; the user sees the alert
                // state, not the exception text.
                Console.WriteLine($"Error cargando datos: {ex.Message}");
                errorVisible = true;
            }
        }

        protected bool errorVisible;
        /// <summary>
        /// The single record every binding, the AFIP fill and the map picker write into, and the
        /// object posted and returned on a successful save.
        /// </summary>
        protected CliProvDto cliProv;
        /// <summary>
        /// The five lookup lists are filled in OnInitializedAsync and read both by the dropdowns
        /// and by the name lookups in FormSubmit, NroDocumentoValueChanged and
        /// OpenMapLocationPicker.
        /// </summary>
        protected List<LookupDto> tiposContibuyentesForidContribuyente;
        protected List<LookupDto> listasPreciosForidListaPrecios;
        protected List<LookupDto> provinciaForidProvincia;
        protected List<LookupDto> tiposDocumentosForidTipoDoc;
        protected List<LookupDto> tipoCliprovs;
        /// <summary>
        /// Runs the checks in order (CUIT digit only when the selected document type is CUIT, then
        /// client type) and stops at the first failure with a notification. Only then does it post,
        /// so an invalid record never reaches the API.
        /// </summary>
        protected async Task FormSubmit()
        {
            // Obtener nombre desde la lista en memoria (sin queries extra)
            var tipoDocNombre = tiposDocumentosForidTipoDoc?.FirstOrDefault(t => t.Id == cliProv.IdTipoDoc)?.Nombre?.Trim().ToUpperInvariant();

            // Validación CUIT
            if (tipoDocNombre == "CUIT")
            {
                // The decimal is truncated to a whole number before formatting, so 20123456786.9
                // is checked as "20123456786"; no number gives an empty string, which IsValidCuit
                // rejects.
                var nroDoc = cliProv.NroDocumento.HasValue ? ((long)cliProv.NroDocumento.Value).ToString() : "";
                int resultadoValidacion = IsValidCuit(nroDoc);
                if (resultadoValidacion == 1)
                {
                    errorVisible = true;
                    NotificationService.Notify(new NotificationMessage
                    {
                        Severity = NotificationSeverity.Error,
                        Summary = L.T("cliProv.verifiqueCuit"),
                        Detail = L.T("cliProv.cuitInvalido"),
                        Duration = 5000
                    });
                    return;
                }
            }

            // Only the client type is required here; every other field may be empty when posted.
            if (cliProv.TipoCliente == null)
            {
                errorVisible = true;
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("cliProv.verifiqueCliente"),
                    Detail = L.T("cliProv.tipoClienteInvalido"),
                    Duration = 5000
                });
                return;
            }

            // Guardar via API
            try
            {
                var response = await DataService.PostAsync<ApiResponse<CliProvDto>>(
                    "api/cliprovs", cliProv);
                
                // A null response, Success false and a thrown exception all end the same way, with
                // the alert shown and the dialog left open for another attempt.
                if (response?.Success == true)
                {
                    // The saved record is passed to Close so the code that opened this dialog
                    // receives it as the dialog result.
                    DialogService.Close(cliProv);
                }
                else
                {
                    errorVisible = true;
                }
            }
            catch (Exception)
            {
                errorVisible = true;
            }
        }

        protected async Task CancelButtonClick()
        {
            // Closing with null lets the opener tell a cancel apart from a save, which returns the
            // record.
            DialogService.Close(null);
        }

        // ── MAPA ───────────────────────────────────────────────────

        protected async Task OpenMapLocationPicker()
        {
            // Obtener nombre de la provincia
            string? nombreProvincia = null;
            // The province name is looked up only when an id is selected and the lookup list
            // exists; otherwise the picker gets null for it.
            if (cliProv.IdProvincia.HasValue && provinciaForidProvincia != null)
            {
                nombreProvincia = provinciaForidProvincia
                    .FirstOrDefault(p => p.Id == cliProv.IdProvincia)?.Nombre;
            }

            // The current coordinates and address parts are passed as named component parameters,
            // so the dictionary keys must match the picker's parameter names.
            var result = await DialogService.OpenAsync<Dalbeto.UI.Shared.MapLocationPicker>(
                L.T("cliProv.seleccionarUbicacion"),
                new Dictionary<string, object>
                {
                    { "Latitud", cliProv.Latitud },
                    { "Longitud", cliProv.Longitud },
                    { "Direccion", cliProv.Direccion },
                    { "Localidad", cliProv.Localidad },
                    { "Provincia", nombreProvincia }
                },
                new DialogOptions { Width = "800px", Height = "700px", Resizable = true, Draggable = true }
            );

            if (result != null)
            {
                // Coordinates are copied only when the dialog result is the picker component
                // itself; any other non-null result is ignored, and the address text is never
                // changed here.
                var picker = result as Dalbeto.UI.Shared.MapLocationPicker;
                if (picker != null)
                {
                    cliProv.Latitud = picker.Latitud;
                    cliProv.Longitud = picker.Longitud;
                    // Forces a re-render so the form reflects the new coordinates.
                    StateHasChanged();
                }
            }
        }

        // ── AFIP ───────────────────────────────────────────────────

        protected async Task NroDocumentoValueChanged(decimal? valor)
        {
            // Clearing the field passes null and does nothing, so previously filled data is kept.
            if (valor == null) return;
            
            // Truncated and formatted without padding so its digit count can be checked:
            // 20123456786 has 11 digits and qualifies for CUIT, 12345678 has 8 and qualifies for
            // DNI, while 123456 (6 digits) triggers no lookup.
            var nroDocStr = ((long)valor.Value).ToString();
            var tipoDocNombre = tiposDocumentosForidTipoDoc?.FirstOrDefault(t => t.Id == cliProv.IdTipoDoc)?.Nombre?.Trim().ToUpperInvariant();

            if (tipoDocNombre == "CUIT" && nroDocStr.Length == 11)
            {
                // The lookup runs only after the user confirms, and it depends on the document
                // type being chosen before the number is entered.
                await ConsultarAfipPorCuit((long)valor.Value);
            }
            else if (tipoDocNombre == "DNI" && nroDocStr.Length >= 7 && nroDocStr.Length <= 8)
            {
                await ConsultarAfipPorDni((long)valor.Value);
            }
        }

        private async Task ConsultarAfipPorCuit(long cuit)
        {
            try
            {
                // Confirm yields a nullable bool; dismissing the dialog gives null, which is
                // treated the same as cancelling.
                var confirmado = await DialogService.Confirm(
                    L.T("cliProv.consultarInternet"),
                    L.T("cliProv.consultarCliente"),
                    new ConfirmOptions { CancelButtonText = L.T("common.cancelar"), OkButtonText = L.T("common.si") });

                if (confirmado == true)
                {
                    // BuscarEnAfip handles its own errors, so this catch mainly covers failures of
                    // the confirmation dialog itself.
                    await BuscarEnAfip(cuit);
                }
            }
            catch (Exception)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("common.error"),
                    Detail = L.T("cliProv.errorConsultar")
                });
            }
        }

        private async Task ConsultarAfipPorDni(long dni)
        {
            try
            {
                var confirmado = await DialogService.Confirm(
                    L.T("cliProv.consultarInternetDni"),
                    L.T("cliProv.consultarCliente"),
                    new ConfirmOptions { CancelButtonText = L.T("common.cancelar"), OkButtonText = L.T("common.si") });

                if (confirmado == true)
                {
                    // Candidate prefixes are tried in this order, one request at a time; the first
                    // successful answer wins, so at most four requests are made per DNI.
                    var prefijos = new[] { 20, 27, 23, 24 };
                    
                    foreach (var prefijo in prefijos)
                    {
                        var cuil = CalcularCuil(dni, prefijo);
                        // A prefix whose check digit cannot be formed is skipped without a
                        // request.
                        if (cuil == null) continue;

                        var response = await DataService.GetAsync<CuitResponse>($"api/cuit/{cuil.Value}");

                        if (response?.Success == true && response.Data != null)
                        {
                            // The found CUIL is shown in the notification but is not written into
                            // NroDocumento; only the fields filled by LlenarDatosDesdeAfip change.
                            await LlenarDatosDesdeAfip(response.Data);
                            NotificationService.Notify(new NotificationMessage
                            {
                                Severity = NotificationSeverity.Success,
                                Summary = L.T("common.exito"),
                                Detail = $"CUIL encontrado: {cuil.Value}"
                            });
                            return;
                        }
                    }

                    // Reached only when every candidate was skipped or answered without success,
                    // not when a request throws.
                    NotificationService.Notify(new NotificationMessage
                    {
                        Severity = NotificationSeverity.Warning,
                        Summary = L.T("common.atencion"),
                        Detail = L.T("cliProv.dniNoEncontrado")
                    });
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error: {ex.Message}");
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("common.error"),
                    Detail = L.T("cliProv.errorConsultar")
                });
            }
        }

        /// <summary>
        /// Forms a CUIL by padding the DNI to 8 digits, prefixing the 2-digit code and appending a
        /// mod-11 check digit with weights 5,4,3,2,7,6,5,4,3,2. Example: DNI 12345678 with prefix
        /// 20 gives base 2012345678, weighted sum 148, remainder 5, check digit 6, result
        /// 20123456786.
        /// </summary>
        private long? CalcularCuil(long dni, int prefijo)
        {
            // Padding keeps the base at exactly 10 digits, matching the 10 weights, for DNIs of 7
            // or 8 digits as filtered by NroDocumentoValueChanged.
            var dniStr = dni.ToString().PadLeft(8, '0');
            var prefijoStr = prefijo.ToString();
            var cuilBase = prefijoStr + dniStr;

            int[] multiplicadores = { 5, 4, 3, 2, 7, 6, 5, 4, 3, 2 };
            int suma = 0;

            for (int i = 0; i < 10; i++)
            {
                suma += int.Parse(cuilBase[i].ToString()) * multiplicadores[i];
            }

            int resto = suma % 11;
            int digitoVerificador;

            // Remainder 0 gives digit 0 and remainder 1 gives no valid number, so null is returned
            // and the caller moves on to the next prefix.
            if (resto == 0)
                digitoVerificador = 0;
            else if (resto == 1)
                return null;
            else
                digitoVerificador = 11 - resto;

            return long.Parse(cuilBase + digitoVerificador);
        }

        private async Task BuscarEnAfip(long cuit)
        {
            try
            {
                // The CUIT is sent as a path segment; the response's Success flag and Data both
                // have to be set for the form to be filled.
                var response = await DataService.GetAsync<CuitResponse>($"api/cuit/{cuit}");

                if (response?.Success == true && response.Data != null)
                {
                    await LlenarDatosDesdeAfip(response.Data);
                }
                else
                {
                    NotificationService.Notify(new NotificationMessage
                    {
                        Severity = NotificationSeverity.Error,
                        Summary = L.T("common.error"),
                        Detail = response?.Error ?? L.T("cliProv.errorAfip")
                    });
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error: {ex.Message}");
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("common.error"),
                    Detail = L.T("cliProv.errorConsultarCuit")
                });
            }
        }

        /// <summary>
        /// Overwrites the form with the service data and re-renders; it is synchronous and returns
        /// a completed task only so callers can await it.
        /// </summary>
        private Task LlenarDatosDesdeAfip(Persona persona)
        {
            const int PROVINCIA_OFFSET = 1;
            const int TIPO_RESPONSABLE_INSCRIPTO = 2;
            const int TIPO_MONOTRIBUTISTA = 3;
            const int TIPO_EXENTO = 4;

            if (!string.IsNullOrEmpty(persona.razonSocial))
            {
                // A company name takes precedence; for a person the surname and given name are
                // joined, and if both are missing the trim leaves an empty string.
                cliProv.Nombre = persona.razonSocial;
            }
            else
            {
                cliProv.Nombre = $"{persona.apellido} {persona.nombre}".Trim();
            }

            // These assignments run even when the service sends no fiscal address, in which case
            // direccion, localidad and postal code are cleared to null.
            cliProv.Direccion = persona.domicilioFiscal?.direccion;
            cliProv.Localidad = persona.domicilioFiscal?.localidad;
            cliProv.Cp = persona.domicilioFiscal?.codPostal;
            // The service's province id is shifted by one to match the local lookup ids, so 5
            // becomes 6; a missing id stays null because nullable addition yields null.
            cliProv.IdProvincia = persona.domicilioFiscal?.idProvincia + PROVINCIA_OFFSET;

            // Only I, M and E are recognised; any other code, including null, falls to the default
            // and is stored as the same id as E.
            switch (persona.tipo_cont)
            {
                case "I":
                    cliProv.IdContribuyente = TIPO_RESPONSABLE_INSCRIPTO;
                    break;
                case "M":
                    cliProv.IdContribuyente = TIPO_MONOTRIBUTISTA;
                    break;
                case "E":
                    cliProv.IdContribuyente = TIPO_EXENTO;
                    break;
                default:
                    cliProv.IdContribuyente = TIPO_EXENTO;
                    break;
            }

            // Needed because this can run after the awaited network call in a dialog-driven flow,
            // and the bound inputs read from cliProv only on re-render.
            StateHasChanged();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns 0 for a valid CUIT and 1 for anything else. It needs exactly 11 characters and
        /// checks the last one against the same weighted mod-11 sum used by CalcularCuil. Example:
        /// "20123456786" sums to 148, remainder 5, expected digit 6, matching the last character,
        /// so 0.
        /// </summary>
        private int IsValidCuit(string cuit)
        {
            if (string.IsNullOrEmpty(cuit) || cuit.Length != 11)
                return 1;

            int[] multiplicadores = { 5, 4, 3, 2, 7, 6, 5, 4, 3, 2 };
            int suma = 0;

            for (int i = 0; i < 10; i++)
            {
                suma += int.Parse(cuit[i].ToString()) * multiplicadores[i];
            }

            int resto = suma % 11;
            int digitoVerificador;

            switch (resto)
            {
                // Unlike CalcularCuil, which rejects remainder 1, this accepts such a number when
                // its last digit is 9.
                case 1: digitoVerificador = 9; break;
                case 0: digitoVerificador = 0; break;
                default: digitoVerificador = 11 - resto; break;
            }

            return (int.Parse(cuit[10].ToString()) == digitoVerificador) ? 0 : 1;
        }

        // ── DTOs ──────────────────────────────────────────────────
        
        public class CliProvDto
        {
            /// <summary>
            /// Field names here are what the form inputs bind to and what FormSubmit posts to
            /// api/cliprovs. Ids are decimal, and the nullable ones start empty on a new record.
            /// </summary>
            public decimal Id { get; set; }
            public decimal? IdTipoDoc { get; set; }
            public decimal? NroDocumento { get; set; }
            public string? Codigo { get; set; }
            public string? Nombre { get; set; }
            public string? Direccion { get; set; }
            public decimal? IdProvincia { get; set; }
            public string? Localidad { get; set; }
            public string? Cp { get; set; }
            public decimal? TipoCliente { get; set; }
            public string? Telefono { get; set; }
            public string? Email { get; set; }
            public decimal? IdContribuyente { get; set; }
            public decimal? IdListaPrecios { get; set; }
            public decimal? Latitud { get; set; }
            public decimal? Longitud { get; set; }
        }

        public class LookupDto
        {
            /// <summary>
            /// Dropdowns locate these members by the strings "Id" and "Nombre" in ValueProperty and
            /// TextProperty, so renaming them silently breaks those controls.
            /// </summary>
            public decimal Id { get; set; }
            public string? Nombre { get; set; }
        }

        public class ApiResponse<T>
        {
            /// <summary>
            /// Only Success is checked after a save; Error and Data are not read by this page.
            /// </summary>
            public bool Success { get; set; }
            public string? Error { get; set; }
            public T? Data { get; set; }
        }

        public class CuitResponse
        {
            /// <summary>
            /// Same shape as ApiResponse but typed to Persona; both Success and a non-null Data are
            /// needed before the form is filled.
            /// </summary>
            public bool Success { get; set; }
            public string? Error { get; set; }
            public Persona? Data { get; set; }
        }

        public class Persona
        {
            /// <summary>
            /// Name fields are used only when razonSocial is empty, tipo_cont selects the taxpayer
            /// type, and fechaInscripcion is not read on this page.
            /// </summary>
            public string? apellido { get; set; }
            public string? nombre { get; set; }
            public string? razonSocial { get; set; }
            public string? tipo_cont { get; set; }
            public DateTime? fechaInscripcion { get; set; }
            public DomicilioFiscal? domicilioFiscal { get; set; }
        }

        public class DomicilioFiscal
        {
            public string? direccion { get; set; }
            public string? localidad { get; set; }
            public string? codPostal { get; set; }
            /// <summary>
            /// Offset by one in LlenarDatosDesdeAfip before being stored as the local province id.
            /// </summary>
            public decimal? idProvincia { get; set; }
        }
    }
}
