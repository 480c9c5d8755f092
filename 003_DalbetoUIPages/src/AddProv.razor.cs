/*
 * Builds a Blazor dialog form, in code rather than markup, for creating a record that is posted to
 * api/clientes with its client type fixed to the entry whose Id is 2. On initialization it loads
 * the localizer, fills the client-type list locally, then fetches the province, document-type,
 * taxpayer-type and price-list lookups through IDataService. BuildRenderTree lays out the form and
 * delegates each labelled row to AddFieldRow, with TextField and LookupDropDownDataGrid producing
 * the editors; every editor writes straight into the shared proveedor model. Entering a CUIT or
 * DNI number can trigger a confirmed lookup against api/cuit, whose result overwrites name,
 * address, province and taxpayer fields. On submit, a CUIT-typed document is checked with the
 * mod-11 check digit before the DTO is posted and the dialog is closed with true.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using Dalbeto.UI.Services;
using Dalbeto.Shared.Models.DTOs;

namespace Dalbeto.UI.Pages
{
    /// <summary>
    /// Component opened through Radzen's DialogService; it closes itself with true after a
    /// successful post and with no result on cancel.
    /// </summary>
    public class AddProv : ComponentBase
    {
        /// <summary>
        /// Localizer used for every visible text; its InitializeAsync must complete before L.T is
        /// used to build tipoCliProvs.
        /// </summary>
        [Inject] private ILocalizationService L { get; set; } = null!;
        [Inject] private NotificationService NotificationService { get; set; } = null!;
        [Inject] private DialogService DialogService { get; set; } = null!;
        [Inject] private IJSRuntime JSRuntime { get; set; } = null!;
        /// <summary>
        /// Wraps the HTTP calls; GetAsync results may come back null, which the lookup loaders
        /// replace with empty lists.
        /// </summary>
        [Inject] private IDataService DataService { get; set; } = null!;

        /// <summary>
        /// Single model instance that all editors read from on render and write to through their
        /// ValueChanged callbacks; TipoCliente starts at 2 and its dropdown is disabled, so the
        /// posted value stays 2.
        /// </summary>
        private ProveedorFormModel proveedor = new() { TipoCliente = 2 };
        /// <summary>
        /// Drives the danger alert at the top; set true when the CUIT check fails or the post
        /// throws, and reset to false just before posting.
        /// </summary>
        private bool errorVisible = false;
        /// <summary>
        /// Lookup lists start empty so the dropdowns can render before LoadLookups finishes; each
        /// is replaced, not appended to.
        /// </summary>
        private List<LookupDto> provincias = new();
        private List<LookupDto> tiposDocumentos = new();
        private List<LookupDto> tiposContribuyentes = new();
        private List<LookupDto> listasPrecios = new();

        /// <summary>
        /// Built in OnInitializedAsync from localized names rather than fetched from the API.
        /// </summary>
        private List<LookupDto> tipoCliProvs = new(); 

        /// <summary>
        /// Emits one RadzenColumn holding the error alert and the template form; the form contains
        /// a single General tab plus a right-aligned stack with the save and cancel buttons.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenColumn>(0);
            builder.AddAttribute(1, "SizeMD", 12);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<RadzenAlert>(0);
                column.AddAttribute(1, "Shade", Shade.Lighter);
                column.AddAttribute(2, "Variant", Variant.Flat);
                column.AddAttribute(3, "Size", AlertSize.Small);
                column.AddAttribute(4, "AlertStyle", AlertStyle.Danger);
                // Read on every render, so changing errorVisible followed by a re-render shows or
                // hides the alert.
                column.AddAttribute(5, "Visible", errorVisible);
                column.AddAttribute(6, "ChildContent", (RenderFragment)(alert => alert.AddContent(0, L.T("proveedores.errorGuardar"))));
                column.CloseComponent();

                column.OpenComponent<RadzenTemplateForm<ProveedorFormModel>>(7);
                column.AddAttribute(8, "Data", proveedor);
                column.AddAttribute(9, "Visible", proveedor != null);
                // FormSubmit takes no parameter, so the factory wraps it to accept the submitted
                // model and ignore it; the data used comes from the proveedor field.
                column.AddAttribute(10, "Submit", EventCallback.Factory.Create<ProveedorFormModel>(this, FormSubmit));
                column.AddAttribute(11, "ChildContent", (RenderFragment<EditContext>)(context => form =>
                {
                    form.OpenComponent<RadzenTabs>(0);
                    form.AddAttribute(1, "Tabs", (RenderFragment)(tabs =>
                    {
                        tabs.OpenComponent<RadzenTabsItem>(0);
                        tabs.AddAttribute(1, "Text", L.T("proveedores.general"));
                        tabs.AddAttribute(2, "ChildContent", (RenderFragment)BuildGeneralTab);
                        tabs.CloseComponent();
                    }));
                    form.CloseComponent();

                    form.OpenComponent<RadzenStack>(2);
                    form.AddAttribute(3, "Orientation", Orientation.Horizontal);
                    form.AddAttribute(4, "AlignItems", AlignItems.Center);
                    form.AddAttribute(5, "JustifyContent", JustifyContent.End);
                    form.AddAttribute(6, "Gap", "0.5rem");
                    form.AddAttribute(7, "Style", "margin-top: 1rem; margin-bottom: 3rem;");
                    form.AddAttribute(8, "ChildContent", (RenderFragment)(stack =>
                    {
                        stack.OpenComponent<RadzenButton>(0);
                        stack.AddAttribute(1, "ButtonStyle", ButtonStyle.Primary);
                        // Being a Submit button, it triggers the form's Submit callback instead of
                        // having its own Click handler.
                        stack.AddAttribute(2, "ButtonType", ButtonType.Submit);
                        stack.AddAttribute(3, "Icon", "save");
                        stack.AddAttribute(4, "Text", L.T("botones.guardar"));
                        stack.AddAttribute(5, "Variant", Variant.Flat);
                        stack.CloseComponent();

                        stack.OpenComponent<RadzenButton>(6);
                        stack.AddAttribute(7, "ButtonStyle", ButtonStyle.Light);
                        stack.AddAttribute(8, "Text", L.T("botones.cancelar"));
                        stack.AddAttribute(9, "Variant", Variant.Flat);
                        stack.AddAttribute(10, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelButtonClick));
                        stack.CloseComponent();
                    }));
                    form.CloseComponent();
                }));
                column.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Adds one row per field with sequence numbers 0 to 12; each row is wrapped in a region by
        /// AddFieldRow, so the inner editors can reuse small sequence numbers without clashing.
        /// </summary>
        private void BuildGeneralTab(RenderTreeBuilder tab)
        {
            AddFieldRow(tab, 0, L.T("proveedores.tipoDeDocumento"), "TiposDocumento", 9, field =>
            {
                field.OpenComponent<RadzenDropDown<long?>>(0);
                field.AddAttribute(1, "Data", tiposDocumentos);
                field.AddAttribute(2, "TextProperty", "Nombre");
                field.AddAttribute(3, "ValueProperty", "Id");
                field.AddAttribute(4, "AllowClear", false);
                field.AddAttribute(5, "Placeholder", L.T("proveedores.seleccioneTipoDoc"));
                field.AddAttribute(6, "style", "display: block; width: 100%");
                field.AddAttribute(7, "Name", "id_tipo_doc");
                // Value, ValueChanged and ValueExpression together give two-way binding; the
                // expression lets the form's EditContext identify which model property the editor
                // belongs to.
                field.AddAttribute(8, "Value", proveedor.IdTipoDoc);
                field.AddAttribute(9, "ValueChanged", EventCallback.Factory.Create<long?>(this, value => proveedor.IdTipoDoc = value));
                field.AddAttribute(10, "ValueExpression", (Expression<Func<long?>>)(() => proveedor.IdTipoDoc));
                field.CloseComponent();
            });

            // NroDocumentoValueChanged reads proveedor.IdTipoDoc, so a document type has to be
            // chosen before a typed number can start a CUIT or DNI lookup.
            AddFieldRow(tab, 1, L.T("proveedores.nroDeDocumento"), "nro_documento", 9, field =>
            {
                field.OpenComponent<RadzenNumeric<long?>>(0);
                field.AddAttribute(1, "style", "display: block; width: 100%");
                field.AddAttribute(2, "Name", "nro_documento");
                // Format "0" shows the number as a plain integer without separators or decimals.
                field.AddAttribute(3, "Format", "0");
                // Change starts the online lookup, while ValueChanged keeps the model in sync;
                // both receive the same long? value.
                field.AddAttribute(4, "Change", EventCallback.Factory.Create<long?>(this, NroDocumentoValueChanged));
                field.AddAttribute(5, "Value", proveedor.NroDocumento);
                field.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create<long?>(this, value => proveedor.NroDocumento = value));
                field.AddAttribute(7, "ValueExpression", (Expression<Func<long?>>)(() => proveedor.NroDocumento));
                field.CloseComponent();
            });

            AddFieldRow(tab, 2, L.T("formularios.codigo"), "codigo", 9,
                TextField("codigo", proveedor.Codigo, value => proveedor.Codigo = value, () => proveedor.Codigo));

            AddFieldRow(tab, 3, L.T("formularios.nombre"), "nombre", 9, field =>
            {
                // The text box is added as nested content so the required validator can sit in the
                // same column; the validator finds the editor by the matching name "nombre".
                field.AddContent(0, TextField("nombre", proveedor.Nombre, value => proveedor.Nombre = value, () => proveedor.Nombre));
                field.OpenComponent<RadzenRequiredValidator>(1);
                field.AddAttribute(2, "Component", "nombre");
                field.AddAttribute(3, "Text", L.T("proveedores.nombreRequerido"));
                field.CloseComponent();
            });

            // Uses an editor width of 8 instead of 9 to leave room for the one-column map button
            // passed as side content.
            AddFieldRow(tab, 4, L.T("formularios.direccion"), "direccion", 8,
                TextField("direccion", proveedor.Direccion, value => proveedor.Direccion = value, () => proveedor.Direccion),
                side =>
                {
                    side.OpenComponent<RadzenButton>(0);
                    side.AddAttribute(1, "Icon", "location_on");
                    side.AddAttribute(2, "ButtonStyle", ButtonStyle.Info);
                    side.AddAttribute(3, "Variant", Variant.Flat);
                    side.AddAttribute(4, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, OpenMapLocationPicker));
                    side.AddAttribute(5, "Style", "width: 100%;");
                    side.AddAttribute(6, "Title", L.T("cliProv.seleccionarUbicacion"));
                    side.CloseComponent();
                });

            AddFieldRow(tab, 5, L.T("clientes.provincia"), "Provincia", 9,
                LookupDropDownDataGrid(provincias, L.T("clientes.seleccioneProvincia"), "id_provincia", false,
                    proveedor.IdProvincia, value => proveedor.IdProvincia = value, () => proveedor.IdProvincia));

            AddFieldRow(tab, 6, L.T("clientes.localidad"), "localidad", 9,
                TextField("localidad", proveedor.Localidad, value => proveedor.Localidad = value, () => proveedor.Localidad));

            AddFieldRow(tab, 7, L.T("clientes.codigoPostal"), "cp", 9,
                TextField("cp", proveedor.Cp, value => proveedor.Cp = value, () => proveedor.Cp));

            AddFieldRow(tab, 8, L.T("proveedores.tipoDeCliente"), "tipo_cliente", 9, field =>
            {
                field.OpenComponent<RadzenDropDown<long?>>(0);
                field.AddAttribute(1, "Data", tipoCliProvs);
                field.AddAttribute(2, "TextProperty", "Nombre");
                field.AddAttribute(3, "ValueProperty", "Id");
                field.AddAttribute(4, "style", "width: 100%");
                // Disabled so the user cannot change the client type set by the model initializer.
                field.AddAttribute(5, "Disabled", true);
                field.AddAttribute(6, "Value", proveedor.TipoCliente);
                field.AddAttribute(7, "ValueChanged", EventCallback.Factory.Create<long?>(this, value => proveedor.TipoCliente = value));
                field.AddAttribute(8, "ValueExpression", (Expression<Func<long?>>)(() => proveedor.TipoCliente));
                field.CloseComponent();
            });

            AddFieldRow(tab, 9, L.T("formularios.telefono"), "telefono", 9,
                TextField("telefono", proveedor.Telefono, value => proveedor.Telefono = value, () => proveedor.Telefono));

            AddFieldRow(tab, 10, L.T("formularios.email"), "email", 9,
                TextField("email", proveedor.Email, value => proveedor.Email = value, () => proveedor.Email));

            AddFieldRow(tab, 11, L.T("proveedores.tipoDeContribuyente"), "TiposContibuyente", 9,
                LookupDropDownDataGrid(tiposContribuyentes, L.T("proveedores.seleccioneContribuyente"), "id_contribuyente", null,
                    proveedor.IdContribuyente, value => proveedor.IdContribuyente = value, () => proveedor.IdContribuyente));

            AddFieldRow(tab, 12, L.T("clientes.listaPrecios"), "ListasPrecio", 9,
                LookupDropDownDataGrid(listasPrecios, L.T("proveedores.seleccioneLista"), "id_lista_precios", null,
                    proveedor.IdListaPrecios, value => proveedor.IdListaPrecios = value, () => proveedor.IdListaPrecios));
        }

        /// <summary>
        /// Renders a RadzenRow with a 3-wide label column, an editor column of editorSize and, only
        /// when sideContent is given, a 1-wide extra column; for example 3 + 8 + 1 fills the same
        /// 12 columns as 3 + 9.
        /// </summary>
        private static void AddFieldRow(RenderTreeBuilder builder, int sequence, string labelText, string component, int editorSize, RenderFragment editor, RenderFragment? sideContent = null)
        {
            // The region gives each row its own sequence-number scope, so the fixed numbers 0 to 8
            // inside it can repeat across rows without confusing Blazor's diffing.
            builder.OpenRegion(sequence);
            builder.OpenComponent<RadzenRow>(0);
            builder.AddAttribute(1, "style", "margin-bottom: 1rem");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenColumn>(0);
                row.AddAttribute(1, "SizeMD", 3);
                row.AddAttribute(2, "ChildContent", (RenderFragment)(labelColumn =>
                {
                    labelColumn.OpenComponent<RadzenLabel>(0);
                    labelColumn.AddAttribute(1, "Text", labelText);
                    // Links the label to the editor whose Name matches the component argument.
                    labelColumn.AddAttribute(2, "Component", component);
                    labelColumn.AddAttribute(3, "style", "width: 100%");
                    labelColumn.CloseComponent();
                }));
                row.CloseComponent();

                row.OpenComponent<RadzenColumn>(3);
                row.AddAttribute(4, "SizeMD", editorSize);
                row.AddAttribute(5, "ChildContent", editor);
                row.CloseComponent();

                if (sideContent != null)
                {
                    row.OpenComponent<RadzenColumn>(6);
                    row.AddAttribute(7, "SizeMD", 1);
                    row.AddAttribute(8, "ChildContent", sideContent);
                    row.CloseComponent();
                }
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Returns a fragment rather than rendering directly so it can be passed to AddFieldRow as
        /// the editor; value is captured at the time BuildGeneralTab runs, which is each render, so
        /// the box shows the current model value.
        /// </summary>
        private RenderFragment TextField(string name, string value, Action<string> setValue, Expression<Func<string>> valueExpression) => field =>
        {
            field.OpenComponent<RadzenTextBox>(0);
            field.AddAttribute(1, "style", "display: block; width: 100%");
            field.AddAttribute(2, "Name", name);
            field.AddAttribute(3, "Value", value);
            field.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            field.AddAttribute(5, "ValueExpression", valueExpression);
            field.CloseComponent();
        };

        /// <summary>
        /// Shared builder for the filterable, clearable lookup grids bound to Id and displayed by
        /// Nombre; allowSorting null means the AllowSorting attribute is not set at all.
        /// </summary>
        private RenderFragment LookupDropDownDataGrid(List<LookupDto> data, string placeholder, string name, bool? allowSorting, long? value, Action<long?> setValue, Expression<Func<long?>> valueExpression) => field =>
        {
            field.OpenComponent<RadzenDropDownDataGrid<long?>>(0);
            field.AddAttribute(1, "Data", data);
            field.AddAttribute(2, "TextProperty", "Nombre");
            field.AddAttribute(3, "ValueProperty", "Id");
            field.AddAttribute(4, "AllowClear", true);
            field.AddAttribute(5, "Placeholder", placeholder);
            field.AddAttribute(6, "style", "display: block; width: 100%");
            field.AddAttribute(7, "Name", name);
            field.AddAttribute(8, "AllowFiltering", true);
            // Skipping sequence number 9 when no sorting value is given is allowed because the
            // numbers only have to increase within the frame.
            if (allowSorting.HasValue)
            {
                field.AddAttribute(9, "AllowSorting", allowSorting.Value);
            }
            field.AddAttribute(10, "Value", value);
            field.AddAttribute(11, "ValueChanged", EventCallback.Factory.Create<long?>(this, setValue));
            field.AddAttribute(12, "ValueExpression", valueExpression);
            field.CloseComponent();
        };

        /// <summary>
        /// Localization has to be initialized first because the client-type names are produced by
        /// L.T; the lookups are loaded only after that.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await L.InitializeAsync(); 
            tipoCliProvs = new List<LookupDto>
            {
                new LookupDto { Id = 1, Nombre = L.T("clientes.tipoClienteCliente") },
                new LookupDto { Id = 2, Nombre = L.T("clientes.tipoClienteProveedor") },
                new LookupDto { Id = 3, Nombre = L.T("clientes.tipoClienteAmbos") },
            };
            
            await LoadLookups();
        }

        /// <summary>
        /// Loads the four lookups one after another into the matching fields; a null response
        /// becomes an empty list.
        /// </summary>
        private async Task LoadLookups()
        {
            try
            {
                var lookups = await DataService.GetAsync<List<LookupDto>>("api/lookup/provincias");
                provincias = lookups ?? new List<LookupDto>();

                lookups = await DataService.GetAsync<List<LookupDto>>("api/lookup/tipos-documento");
                tiposDocumentos = lookups ?? new List<LookupDto>();

                lookups = await DataService.GetAsync<List<LookupDto>>("api/lookup/tipos-contribuyente");
                tiposContribuyentes = lookups ?? new List<LookupDto>();

                lookups = await DataService.GetAsync<List<LookupDto>>("api/lookup/listas-precios");
                listasPrecios = lookups ?? new List<LookupDto>();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs when the form submits; the check digit is validated only when the selected document
        /// type's name, trimmed and uppercased, equals CUIT, and any other type is posted without
        /// checks.
        /// </summary>
        private async Task FormSubmit()
        {
            try
            {
                // Looks up the display name of the chosen type; with no selection or an unknown Id
                // the name is null and the CUIT branch is skipped.
                var tipoDoc = tiposDocumentos?.FirstOrDefault(t => t.Id == proveedor.IdTipoDoc)?.Nombre;
                if (tipoDoc?.Trim().ToUpperInvariant() == "CUIT")
                {
                    // A missing number becomes an empty string, which IsValidCuit treats as
                    // invalid.
                    var cuitInput = proveedor.NroDocumento.HasValue ? proveedor.NroDocumento.Value.ToString() : "";
                    if (IsValidCuit(cuitInput) == 1)
                    {
                        errorVisible = true;
                        NotificationService.Notify(new NotificationMessage
                        {
                            Severity = NotificationSeverity.Error,
                            Summary = L.T("cliProv.verifiqueCuit"),
                            Detail = L.T("cliProv.cuitInvalido"),
                            Duration = 5000
                        });
                        // Returning keeps the dialog open so the user can correct the number.
                        return;
                    }
                }
                errorVisible = false;
                // Copies every model field, including coordinates set from the map picker, into
                // the create DTO sent to the API.
                var clienteCreateDto = new ClienteCreateDto
                {
                    Codigo = proveedor.Codigo,
                    Nombre = proveedor.Nombre,
                    Direccion = proveedor.Direccion,
                    TipoCliente = proveedor.TipoCliente,
                    IdProvincia = proveedor.IdProvincia,
                    Localidad = proveedor.Localidad,
                    Cp = proveedor.Cp,
                    IdContribuyente = proveedor.IdContribuyente,
                    Telefono = proveedor.Telefono,
                    IdListaPrecios = proveedor.IdListaPrecios,
                    IdTipoDoc = proveedor.IdTipoDoc,
                    NroDocumento = proveedor.NroDocumento,
                    Email = proveedor.Email,
                    Latitud = proveedor.Latitud,
                    Longitud = proveedor.Longitud
                };
                
                await DataService.PostAsync<object>("api/clientes", clienteCreateDto);
                // Closing with true tells the code that opened the dialog that a record was
                // created.
                DialogService.Close(true);
            }
            catch (Exception)
            {
                // The dialog stays open and only the alert is shown; no notification is raised for
                // a failed post.
                errorVisible = true;
            }
        }

        private void CancelButtonClick(MouseEventArgs args)
        {
            DialogService.Close();
        }

        /// <summary>
        /// Opens the map picker prefilled with the current coordinates and address, plus the
        /// province name resolved from the selected Id, or null when none is selected.
        /// </summary>
        private async Task OpenMapLocationPicker()
        {
            string? provinciaName = null;
            if (proveedor.IdProvincia.HasValue && provincias != null)
            {
                var provincia = provincias.FirstOrDefault(p => p.Id == proveedor.IdProvincia);
                provinciaName = provincia?.Nombre;
            }

            var result = await DialogService.OpenAsync<Shared.MapLocationPicker>(L.T("cliProv.seleccionarUbicacion"), 
                new Dictionary<string, object> { 
                    { "Latitud", proveedor.Latitud },
                    { "Longitud", proveedor.Longitud },
                    { "Direccion", proveedor.Direccion },
                    { "Localidad", proveedor.Localidad },
                    { "Provincia", provinciaName }
                },
                new DialogOptions { Width = "800px", Height = "700px", Resizable = true, Draggable = true });

            // Only a picker instance returned as the dialog result updates the model, and only
            // latitude and longitude are copied back; closing the dialog any other way leaves the
            // coordinates unchanged.
            if (result is Shared.MapLocationPicker picker)
            {
                proveedor.Latitud = picker.Latitud;
                proveedor.Longitud = picker.Longitud;
                // Called explicitly because the coordinates change after an awaited dialog rather
                // than through a bound editor.
                StateHasChanged();
            }
        }

        /// <summary>
        /// Picks the lookup from the digit count and the selected document type: CUIT needs exactly
        /// 11 digits, for example 20123456786, while DNI needs 7 or 8, for example 12345678; every
        /// other combination does nothing.
        /// </summary>
        private async Task NroDocumentoValueChanged(long? valor)
        {
            if (!valor.HasValue) return;
            
            var cuit = valor.Value.ToString();
            
            var tipoDocumento = tiposDocumentos?.FirstOrDefault(t => t.Id == proveedor.IdTipoDoc)?.Nombre?.Trim().ToUpperInvariant();

            if (tipoDocumento == "CUIT" && cuit.Length == 11)
            {
                await ConsultarAfipPorCuit(valor.Value);
            }
            else if (tipoDocumento == "DNI" && cuit.Length >= 7 && cuit.Length <= 8)
            {
                await ConsultarAfipPorDni(valor.Value);
            }
        }

        /// <summary>
        /// Asks the user for confirmation first; only an explicit yes calls BuscarEnAfip, and a
        /// dismissed dialog (null) or a no does nothing.
        /// </summary>
        private async Task ConsultarAfipPorCuit(long cuit)
        {
            try
            {
                var response = await DialogService.Confirm(
                    L.T("cliProv.consultarInternet"), 
                    L.T("cliProv.consultarCliente"), 
                    new ConfirmOptions { OkButtonText = L.T("common.si"), CancelButtonText = L.T("common.cancelar") });

                if (response == true)
                {
                    await BuscarEnAfip(cuit);
                }
            }
            catch (Exception)
            {
                NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = L.T("common.error"), Detail = L.T("cliProv.errorConsultar") });
            }
        }

        /// <summary>
        /// After confirmation it builds a CUIL from the DNI for each prefix in turn and queries
        /// api/cuit, stopping at the first successful response with data.
        /// </summary>
        private async Task ConsultarAfipPorDni(long dni)
        {
            try
            {
                var response = await DialogService.Confirm(
                    L.T("cliProv.consultarInternetDni"), 
                    L.T("cliProv.consultarCliente"), 
                    new ConfirmOptions { OkButtonText = L.T("common.si"), CancelButtonText = L.T("common.cancelar") });

                if (response == true)
                {
                    // Tried in this fixed order; the first prefix that gives a valid CUIL and a
                    // successful response wins.
                    var prefijos = new[] { 20, 27, 23, 24 };
                    
                    foreach (var prefijo in prefijos)
                    {
                        var cuil = CalcularCuil(dni, prefijo);
                        // A prefix whose check digit cannot be formed yields null and is skipped
                        // without a request.
                        if (cuil.HasValue)
                        {
                            var result = await DataService.GetAsync<CuitResponse>($"api/cuit/{cuil.Value}");
                            
                            if (result?.Success == true && result.Data != null)
                            {
                                LlenarDatosDesdeAfip(result.Data);
                                NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Success, Summary = L.T("common.exito"), Detail = $"CUIL encontrado: {cuil.Value}" });
                                return;
                            }
                        }
                    }
                    
                    // Reached only when all four prefixes failed or were skipped.
                    NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Warning, Summary = L.T("common.atencion"), Detail = L.T("cliProv.dniNoEncontrado") });
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = L.T("common.error"), Detail = L.T("cliProv.errorConsultar") });
            }
        }

        /// <summary>
        /// Forms prefix plus the zero-padded 8-digit DNI and appends the mod-11 check digit; for
        /// example DNI 12345678 with prefix 20 gives base 2012345678, the weighted sum is 148, 148
        /// % 11 = 5, so the digit is 11 - 5 = 6 and the result is 20123456786.
        /// </summary>
        private long? CalcularCuil(long dni, int prefijo)
        {
            // Padding keeps the base at exactly 10 digits for 7-digit DNIs, for example 1234567
            // becomes 01234567.
            var dniPadded = dni.ToString().PadLeft(8, '0');
            var cuilBase = prefijo.ToString() + dniPadded;
            
            var coeficientes = new[] { 5, 4, 3, 2, 7, 6, 5, 4, 3, 2 };
            int suma = 0;
            
            for (int i = 0; i < 10; i++)
            {
                suma += (int.Parse(cuilBase[i].ToString()) * coeficientes[i]);
            }
            
            var resto = suma % 11;
            int digitoVerificador;
            
            // A remainder of 1 would need a check digit of 10, which is not a single digit, so
            // this prefix returns null.
            if (resto == 0)
                digitoVerificador = 0;
            else if (resto == 1)
                return null;
            else
                digitoVerificador = 11- resto;
            
            return long.Parse(cuilBase + digitoVerificador.ToString());
        }

        /// <summary>
        /// Queries api/cuit for an 11-digit number and fills the form on success; a failure
        /// response shows the server's Error text when present and a localized default otherwise.
        /// </summary>
        private async Task BuscarEnAfip(long cuit)
        {
            try
            {
                var result = await DataService.GetAsync<CuitResponse>($"api/cuit/{cuit}");
                
                if (result?.Success == true && result.Data != null)
                {
                    LlenarDatosDesdeAfip(result.Data);
                }
                else
                {
                    NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = L.T("common.error"), Detail = result?.Error ?? L.T("cliProv.errorAfip") });
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = L.T("common.error"), Detail = L.T("cliProv.errorConsultarCuit") });
            }
        }

        /// <summary>
        /// Overwrites the model with data from the response and re-renders; fields the response
        /// leaves null are set to null rather than kept.
        /// </summary>
        private void LlenarDatosDesdeAfip(Persona persona)
        {
            int idProv = 1;
            
            // Uses the company name when present, otherwise "apellido nombre"; when both parts are
            // null the interpolation gives a single space, which Trim reduces to an empty string.
            if (!string.IsNullOrEmpty(persona.razonSocial))
            {
                proveedor.Nombre = persona.razonSocial;
            }
            else
            {
                proveedor.Nombre = $"{persona.apellido} {persona.nombre}".Trim();
            }
            
            proveedor.Direccion = persona.domicilioFiscal?.direccion;
            proveedor.Localidad = persona.domicilioFiscal?.localidad;
            proveedor.Cp = persona.domicilioFiscal?.codPostal;
            // The response's province number is shifted by idProv and converted to a long?; for
            // example 0 becomes 1, and a missing domicile or province stays null.
            proveedor.IdProvincia = (long?)(persona.domicilioFiscal?.idProvincia + idProv);
            
            switch (persona.tipo_cont)
            {
                case "I":
                    proveedor.IdContribuyente = 2;
                    break;
                case "M":
                    proveedor.IdContribuyente = 3;
                    break;
                case "E":
                    proveedor.IdContribuyente = 4;
                    break;
                default:
                    proveedor.IdContribuyente = 4;
                    break;
            }
            
            // Needed because the lookup finishes after an await outside any bound editor's change
            // handling.
            StateHasChanged();
        }
        /// <summary>
        /// Returns 0 when the 11-digit string passes the mod-11 check and 1 otherwise; for example
        /// 20123456786 has weighted sum 148, remainder 5, expected digit 6, which matches the last
        /// digit, so it returns 0.
        /// </summary>
        private int IsValidCuit(string cuit)
        {
            // Anything that is not exactly 11 characters fails before any digit is parsed.
            if (string.IsNullOrEmpty(cuit) || cuit.Length != 11)
                return 1;

            int[] mult = { 5, 4, 3, 2, 7, 6, 5, 4, 3, 2 };
            int suma = 0;

            for (int i = 0; i < 10; i++)
            {
                suma += (int.Parse(cuit[i].ToString()) * mult[i]);
            }

            var resto = suma % 11;
            // Remainder 0 expects 0 and remainder 1 expects 9; otherwise the expected digit is 11
            // minus the remainder.
            var digitoVerificadorCalculado =
                resto == 1 ? 9 :
                resto == 0 ? 0 : 11 - resto;

            var digitoVerificadorReal = int.Parse(cuit[10].ToString());

            return digitoVerificadorCalculado == digitoVerificadorReal ? 0 : 1;
        }

        /// <summary>
        /// Bound form model; string properties start as empty strings so text boxes begin with
        /// empty values, though the lookup fill can later set some of them to null.
        /// </summary>
        public class ProveedorFormModel
        {
            public string Codigo { get; set; } = "";
            public string Nombre { get; set; } = "";
            public string Direccion { get; set; } = "";
            public long? TipoCliente { get; set; }
            public long? IdProvincia { get; set; }
            public string Localidad { get; set; } = "";
            public string Cp { get; set; } = "";
            public long? IdContribuyente { get; set; }
            public string Telefono { get; set; } = "";
            public long? IdListaPrecios { get; set; }
            public long? IdTipoDoc { get; set; }
            public long? NroDocumento { get; set; }
            public string Email { get; set; } = "";
            /// <summary>
            /// Set only by the map picker and posted unchanged with the DTO.
            /// </summary>
            public decimal? Latitud { get; set; }
            public decimal? Longitud { get; set; }
        }

        /// <summary>
        /// Shape of the api/cuit response read by both lookups; Success must be true and Data
        /// non-null for the form to be filled.
        /// </summary>
        public class CuitResponse
        {
            public bool Success { get; set; }
            public string? Error { get; set; }
            public Persona? Data { get; set; }
        }

        /// <summary>
        /// Person data read by LlenarDatosDesdeAfip; fechaInscripcion is carried but not copied
        /// into the form.
        /// </summary>
        public class Persona
        {
            public string? apellido { get; set; }
            public string? nombre { get; set; }
            public string? razonSocial { get; set; }
            public string? tipo_cont { get; set; }
            public DateTime? fechaInscripcion { get; set; }
            public DomicilioFiscal? domicilioFiscal { get; set; }
        }

        /// <summary>
        /// Fiscal domicile fields copied into address, locality, postal code and, after the offset,
        /// province.
        /// </summary>
        public class DomicilioFiscal
        {
            public string? direccion { get; set; }
            public string? localidad { get; set; }
            public string? codPostal { get; set; }
            public decimal? idProvincia { get; set; }
        }
    }
}
