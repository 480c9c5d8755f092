/*
 * Runs a routed Blazor page, with a hand-written render tree, for editing one client record chosen
 * by the numeric Id in the URL. OnInitializedAsync fetches the record, its lookup lists, the tax
 * catalog and the seller catalog, plus the record's existing tax and seller assignments, all at
 * the same time. BuildRenderTree shows a loading or error text until the record and the lookups it
 * checks are present, then a tabbed form. The tax and seller tabs change the server as each toggle
 * button is clicked, and keep the local assignment lists in step. Only the general fields wait for
 * Save, which checks a CUIT check digit before it sends the record.
 */
#pragma warning disable 1591

namespace Dalbeto.UI.Pages
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading.Tasks;
    using Radzen;
    using Radzen.Blazor;
    using System.Net.Http;
    using Microsoft.JSInterop;
    using Dalbeto.UI;
    using Dalbeto.UI.Extensions;
    using Dalbeto.UI.Services;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Forms;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;

    /// <summary>
    /// The long constraint means only a numeric last segment matches this route, and that value is
    /// bound to the Id parameter.
    /// </summary>
    [Route("/edit-cli/{Id:long}")]
    public class EditCli : ComponentBase
    {
        [Inject]
        private ILocalizationService L { get; set; } = default!;

        [Inject]
        private NotificationService NotificationService { get; set; } = default!;

        [Inject]
        private DialogService DialogService { get; set; } = default!;

        [Inject]
        private NavigationManager NavigationManager { get; set; } = default!;

        [Inject]
        private IJSRuntime JSRuntime { get; set; } = default!;

        /// <summary>
        /// Every read and write on this page goes through this service with relative "api/..."
        /// paths: one GET per list at start, then PUT, POST or DELETE per toggle or save.
        /// </summary>
        [Inject]
        private IDataService DataService { get; set; } = default!;

        /// <summary>
        /// These are filled by the reference captures in the two tab renderers and stay null until
        /// a grid has rendered. The toggle handlers null-check them before reloading.
        /// </summary>
        protected RadzenDataGrid<ImpuestoDto>? lista_impuestos;
        protected RadzenDataGrid<VendedorDto>? lista_vendedores;

        /// <summary>
        /// This flag has two uses. Before the editor exists it picks between the loading text and
        /// the load-error text. Inside the editor it shows the danger alert after a failed save or
        /// an invalid CUIT. Nothing shown here resets it to false.
        /// </summary>
        protected bool errorVisible;
        /// <summary>
        /// The record being edited and bound to the form. It stays null while loading, or when the
        /// fetch failed or returned Success false, and in those cases the editor is never built.
        /// </summary>
        protected CliProvDto? cliProv;
        protected List<ImpuestoDto> impuestos = new List<ImpuestoDto>();
        protected List<VendedorDto> vendedores = new List<VendedorDto>();
        /// <summary>
        /// The lookup lists stay null until loading succeeds, and then become at least empty lists.
        /// BuildRenderTree uses three of them, together with cliProv, as its "ready" test.
        /// </summary>
        protected List<LookupDto>? tiposContibuyentesForidContribuyente;
        protected List<LookupDto>? listasPreciosForidListaPrecios;
        protected List<LookupDto>? provinciaForidProvincia;
        protected List<LookupDto>? tiposDocumentosForidTipoDoc;
        protected List<LookupDto>? tipoCliprovs;
        /// <summary>
        /// Cached tax rows for this record. GetEstado and GridPressButtonClick read and update it,
        /// so the buttons in the taxes tab show this list rather than a fresh server read.
        /// </summary>
        protected List<CliprovRetDto> cliprovRets = new List<CliprovRetDto>();
        /// <summary>
        /// Cached seller links for this record. A seller counts as assigned only if a row with its
        /// id exists here. The seller toggle adds or removes rows to match the server.
        /// </summary>
        protected List<CliprovVenDto> cliprovVens = new List<CliprovVenDto>();

        /// <summary>
        /// Bound from the route. It builds every record-specific API path and becomes IdCliprov on
        /// new assignment rows.
        /// </summary>
        [Parameter] public long Id { get; set; }

        /// <summary>
        /// Always emits the page title, then either a single text line or the full editor. Because
        /// the component re-renders after OnInitializedAsync finishes, the first pass usually shows
        /// the loading text.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, L.T("clientes.editarCliente"))));
            builder.CloseComponent();

            // The editor dereferences cliProv without null checks, so it must not render until the
            // record exists. The other two lookup lists are not tested here because they are
            // assigned in the same step as the three that are.
            if (cliProv == null || tiposDocumentosForidTipoDoc == null || tipoCliprovs == null || provinciaForidProvincia == null)
            {
                builder.OpenComponent<RadzenText>(3);
                // If loading has not finished, errorVisible is still false, so this shows the
                // loading key. If the load failed, or the record came back unsuccessful, it shows
                // the error key.
                builder.AddComponentParameter(4, "Text", errorVisible ? L.T("clientes.errorCargarDatos") : L.T("app.cargando"));
                builder.CloseComponent();
                return;
            }

            builder.OpenComponent<RadzenColumn>(5);
            builder.AddComponentParameter(6, "SizeMD", (int?)12);
            builder.AddAttribute(7, "ChildContent", (RenderFragment)RenderEditor);
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds the save-error alert above a template form bound to cliProv. The form's
        /// ChildContent ignores its EditContext and always renders RenderFormContent.
        /// </summary>
        private void RenderEditor(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenAlert>(8);
            builder.AddComponentParameter(9, "Shade", Shade.Darker);
            builder.AddComponentParameter(10, "Variant", Variant.Flat);
            builder.AddComponentParameter(11, "Size", AlertSize.Small);
            builder.AddComponentParameter(12, "AlertStyle", AlertStyle.Danger);
            builder.AddComponentParameter(13, "Visible", errorVisible);
            builder.AddAttribute(14, "ChildContent", (RenderFragment)(alert => alert.AddContent(15, L.T("clientes.errorGuardar"))));
            builder.CloseComponent();

            builder.OpenComponent<RadzenTemplateForm<CliProvDto>>(17);
            builder.AddComponentParameter(18, "Data", cliProv);
            builder.AddComponentParameter(19, "Visible", cliProv != null);
            // The Func<Task> overload lets the form's typed Submit event run FormSubmit, which
            // reads cliProv directly rather than the submitted model.
            builder.AddComponentParameter(20, "Submit", EventCallback.Factory.Create<CliProvDto>(this, new Func<Task>(FormSubmit)));
            builder.AddAttribute(21, "ChildContent", (RenderFragment<EditContext>)(context => RenderFormContent));
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders three tabs (general, taxes, sellers) followed by the Save and Cancel buttons.
        /// Sequence numbers in this builder rise in large steps (24, 343, 379, 415) to leave room
        /// for the literal ranges used by the tab content methods.
        /// </summary>
        private void RenderFormContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenTabs>(22);
            builder.AddAttribute(23, "Tabs", (RenderFragment)(tabs =>
            {
                tabs.OpenComponent<RadzenTabsItem>(24);
                tabs.AddComponentParameter(25, "Text", L.T("clientes.general"));
                tabs.AddAttribute(26, "ChildContent", (RenderFragment)RenderGeneralTab);
                tabs.CloseComponent();

                tabs.OpenComponent<RadzenTabsItem>(343);
                tabs.AddComponentParameter(344, "Text", L.T("percepciones.titulo"));
                tabs.AddAttribute(345, "ChildContent", (RenderFragment)RenderPercepcionesTab);
                tabs.CloseComponent();

                tabs.OpenComponent<RadzenTabsItem>(379);
                tabs.AddComponentParameter(380, "Text", L.T("vendedores.titulo"));
                tabs.AddAttribute(381, "ChildContent", (RenderFragment)RenderVendedoresTab);
                tabs.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<RadzenStack>(415);
            builder.AddComponentParameter(416, "Orientation", Orientation.Horizontal);
            builder.AddComponentParameter(417, "AlignItems", AlignItems.Center);
            builder.AddComponentParameter(418, "JustifyContent", JustifyContent.End);
            builder.AddComponentParameter(419, "Gap", "0.5rem");
            builder.AddComponentParameter(420, "Style", "margin-top: 1rem; margin-bottom: 3rem;");
            builder.AddAttribute(421, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<RadzenButton>(422);
                stack.AddComponentParameter(423, "ButtonStyle", ButtonStyle.Primary);
                // A Submit-type button, so clicking it goes through the template form's Submit
                // handling instead of calling FormSubmit directly.
                stack.AddComponentParameter(424, "ButtonType", ButtonType.Submit);
                stack.AddComponentParameter(425, "Icon", "save");
                stack.AddComponentParameter(426, "Text", L.T("botones.guardar"));
                stack.AddComponentParameter(427, "Variant", Variant.Flat);
                stack.CloseComponent();

                stack.OpenComponent<RadzenButton>(429);
                stack.AddComponentParameter(430, "ButtonStyle", ButtonStyle.Light);
                stack.AddComponentParameter(431, "Text", L.T("botones.cancelar"));
                stack.AddComponentParameter(432, "Variant", Variant.Flat);
                stack.AddComponentParameter(433, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(CancelButtonClick)));
                stack.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders one labelled row per field of cliProv, in a fixed order. The sequence values
        /// passed to AddFieldRow (27, 48, 101…316) increase and leave gaps, so each row's three
        /// frames (sequence to sequence+2) stay distinct. New rows should keep that ascending,
        /// non-overlapping pattern.
        /// </summary>
        private void RenderGeneralTab(RenderTreeBuilder builder)
        {
            AddFieldRow(builder, 27, "clientes.codigo", "codigo",
                TextBoxInput("Codigo", () => cliProv.Codigo, value => cliProv.Codigo = value, () => cliProv.Codigo));

            AddFieldRow(builder, 48, "clientes.nombre", "nombre",
                TextBoxInput("Nombre", () => cliProv.Nombre, value => cliProv.Nombre = value, () => cliProv.Nombre));

            // The address row is built by hand rather than through AddFieldRow. It splits the
            // 9-wide input area into an 8-wide text box and a 1-wide map button, next to the same
            // 3-wide label column.
            builder.OpenComponent<RadzenRow>(69);
            builder.AddComponentParameter(70, "style", "margin-bottom: 1rem");
            builder.AddAttribute(71, "ChildContent", (RenderFragment)(row =>
            {
                AddLabelColumn(row, "clientes.direccion", "direccion");

                row.OpenComponent<RadzenColumn>(80);
                row.AddComponentParameter(81, "SizeMD", (int?)8);
                row.AddAttribute(82, "ChildContent",
                    TextBoxInput("Direccion", () => cliProv.Direccion, value => cliProv.Direccion = value, () => cliProv.Direccion));
                row.CloseComponent();

                row.OpenComponent<RadzenColumn>(90);
                row.AddComponentParameter(91, "SizeMD", (int?)1);
                row.AddAttribute(92, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenButton>(93);
                    column.AddComponentParameter(94, "Icon", "location_on");
                    column.AddComponentParameter(95, "ButtonStyle", ButtonStyle.Info);
                    column.AddComponentParameter(96, "Variant", Variant.Flat);
                    // Opens the map dialog, whose result can overwrite cliProv's latitude and
                    // longitude. The address text itself is only passed to the dialog.
                    column.AddComponentParameter(97, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(OpenMapLocationPicker)));
                    column.AddComponentParameter(98, "Style", "width: 100%;");
                    column.AddComponentParameter(99, "Title", L.T("clientes.seleccionarEnMapa"));
                    column.CloseComponent();
                }));
                row.CloseComponent();
            }));
            builder.CloseComponent();

            // Each dropdown below binds a nullable decimal Id from the matching LookupDto list and
            // shows its Nombre. ValueChanged writes straight into cliProv, so edits take effect in
            // the model at once, not at submit.
            AddFieldRow(builder, 101, "clientes.provincia", "Provincia", input =>
            {
                input.OpenComponent<RadzenDropDownDataGrid<decimal?>>(0);
                input.AddComponentParameter(1, "Data", provinciaForidProvincia);
                input.AddComponentParameter(2, "TextProperty", "Nombre");
                input.AddComponentParameter(3, "ValueProperty", "Id");
                input.AddComponentParameter(4, "AllowClear", true);
                input.AddComponentParameter(5, "Placeholder", L.T("clientes.seleccioneProvincia"));
                input.AddComponentParameter(6, "style", "display: block; width: 100%");
                input.AddComponentParameter(7, "Name", "IdProvincia");
                input.AddComponentParameter(8, "AllowFiltering", true);
                input.AddComponentParameter(9, "Disabled", false);
                input.AddComponentParameter(10, "Value", cliProv.IdProvincia);
                input.AddComponentParameter(11, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, (decimal? value) => cliProv.IdProvincia = value));
                // The ValueExpression points at the same cliProv property that ValueChanged
                // writes, so the form's edit context tracks the field that is really being edited.
                input.AddComponentParameter(12, "ValueExpression", (Expression<Func<decimal?>>)(() => cliProv.IdProvincia));
                input.CloseComponent();
            });

            AddFieldRow(builder, 129, "clientes.localidad", "localidad",
                TextBoxInput("Localidad", () => cliProv.Localidad, value => cliProv.Localidad = value, () => cliProv.Localidad));

            AddFieldRow(builder, 150, "clientes.codigoPostal", "cp",
                TextBoxInput("Cp", () => cliProv.Cp, value => cliProv.Cp = value, () => cliProv.Cp));

            AddFieldRow(builder, 171, "clientes.email", "email",
                TextBoxInput("Email", () => cliProv.Email, value => cliProv.Email = value, () => cliProv.Email));

            AddFieldRow(builder, 192, "clientes.tipoCliente", "tipo_cliente", input =>
            {
                input.OpenComponent<RadzenDropDown<decimal?>>(0);
                input.AddComponentParameter(1, "ValueProperty", "Id");
                input.AddComponentParameter(2, "TextProperty", "Nombre");
                input.AddComponentParameter(3, "Data", tipoCliprovs);
                input.AddComponentParameter(4, "Style", "width: 100%");
                input.AddComponentParameter(5, "AllowClear", true);
                input.AddComponentParameter(6, "Value", cliProv.TipoCliente);
                input.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, (decimal? value) => cliProv.TipoCliente = value));
                input.AddComponentParameter(8, "ValueExpression", (Expression<Func<decimal?>>)(() => cliProv.TipoCliente));
                input.CloseComponent();
            });

            AddFieldRow(builder, 216, "clientes.tipoDocumento", "TiposDocumento", input =>
            {
                input.OpenComponent<RadzenDropDown<decimal?>>(0);
                input.AddComponentParameter(1, "Data", tiposDocumentosForidTipoDoc);
                input.AddComponentParameter(2, "TextProperty", "Nombre");
                input.AddComponentParameter(3, "ValueProperty", "Id");
                // Unlike the other dropdowns, the document type cannot be cleared. It can still be
                // null if the record arrived without one, and in that case FormSubmit finds no
                // type name and skips the CUIT check.
                input.AddComponentParameter(4, "AllowClear", false);
                input.AddComponentParameter(5, "Placeholder", L.T("clientes.seleccioneTipoDoc"));
                input.AddComponentParameter(6, "style", "display: block; width: 100%");
                input.AddComponentParameter(7, "Name", "IdTipoDoc");
                input.AddComponentParameter(8, "ReadOnly", false);
                input.AddComponentParameter(9, "Disabled", false);
                input.AddComponentParameter(10, "AllowFiltering", true);
                input.AddComponentParameter(11, "Value", cliProv.IdTipoDoc);
                input.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, (decimal? value) => cliProv.IdTipoDoc = value));
                input.AddComponentParameter(13, "ValueExpression", (Expression<Func<decimal?>>)(() => cliProv.IdTipoDoc));
                input.CloseComponent();
            });

            AddFieldRow(builder, 245, "clientes.nroDocumento", "nro_documento", input =>
            {
                // Format "0" shows the document number with no decimal places. FormSubmit
                // truncates it to a long before it validates a CUIT.
                input.OpenComponent<RadzenNumeric<decimal?>>(0);
                input.AddComponentParameter(1, "style", "display: block; width: 100%");
                input.AddComponentParameter(2, "Name", "NroDocumento");
                input.AddComponentParameter(3, "Format", "0");
                input.AddComponentParameter(4, "Value", cliProv.NroDocumento);
                input.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, (decimal? value) => cliProv.NroDocumento = value));
                input.AddComponentParameter(6, "ValueExpression", (Expression<Func<decimal?>>)(() => cliProv.NroDocumento));
                input.CloseComponent();
            });

            AddFieldRow(builder, 267, "clientes.telefono", "telefono",
                TextBoxInput("Telefono", () => cliProv.Telefono, value => cliProv.Telefono = value, () => cliProv.Telefono));

            AddFieldRow(builder, 288, "clientes.tipoContribuyente", "TiposContibuyente", input =>
            {
                input.OpenComponent<RadzenDropDownDataGrid<decimal?>>(0);
                input.AddComponentParameter(1, "Data", tiposContibuyentesForidContribuyente);
                input.AddComponentParameter(2, "TextProperty", "Nombre");
                input.AddComponentParameter(3, "ValueProperty", "Id");
                input.AddComponentParameter(4, "AllowClear", true);
                input.AddComponentParameter(5, "Placeholder", L.T("clientes.seleccioneContribuyente"));
                input.AddComponentParameter(6, "style", "display: block; width: 100%");
                input.AddComponentParameter(7, "Name", "IdContribuyente");
                input.AddComponentParameter(8, "AllowFiltering", true);
                input.AddComponentParameter(9, "AllowSorting", true);
                input.AddComponentParameter(10, "Value", cliProv.IdContribuyente);
                input.AddComponentParameter(11, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, (decimal? value) => cliProv.IdContribuyente = value));
                input.AddComponentParameter(12, "ValueExpression", (Expression<Func<decimal?>>)(() => cliProv.IdContribuyente));
                input.CloseComponent();
            });

            AddFieldRow(builder, 316, "clientes.listaPrecios", "ListasPrecio", input =>
            {
                input.OpenComponent<RadzenDropDownDataGrid<decimal?>>(0);
                input.AddComponentParameter(1, "Data", listasPreciosForidListaPrecios);
                input.AddComponentParameter(2, "TextProperty", "Nombre");
                input.AddComponentParameter(3, "ValueProperty", "Id");
                input.AddComponentParameter(4, "AllowClear", true);
                input.AddComponentParameter(5, "Placeholder", L.T("clientes.seleccioneLista"));
                input.AddComponentParameter(6, "style", "display: block; width: 100%");
                input.AddComponentParameter(7, "Name", "IdListaPrecios");
                input.AddComponentParameter(8, "AllowFiltering", true);
                input.AddComponentParameter(9, "Value", cliProv.IdListaPrecios);
                input.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, (decimal? value) => cliProv.IdListaPrecios = value));
                input.AddComponentParameter(11, "ValueExpression", (Expression<Func<decimal?>>)(() => cliProv.IdListaPrecios));
                input.CloseComponent();
            });
        }

        /// <summary>
        /// Wraps a label column (3 wide) and an input column (9 wide) in one row. The row uses
        /// sequence to sequence+2 in the caller's builder. The inner literals (0–2 via
        /// AddLabelColumn, then 10–12) belong to the row's own ChildContent fragment, so every row
        /// can reuse them.
        /// </summary>
        private void AddFieldRow(RenderTreeBuilder builder, int sequence, string labelKey, string component, RenderFragment input)
        {
            builder.OpenComponent<RadzenRow>(sequence);
            builder.AddComponentParameter(sequence + 1, "style", "margin-bottom: 1rem");
            builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(row =>
            {
                AddLabelColumn(row, labelKey, component);

                row.OpenComponent<RadzenColumn>(10);
                row.AddComponentParameter(11, "SizeMD", (int?)9);
                row.AddAttribute(12, "ChildContent", input);
                row.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Emits a 3-wide column holding a label whose text is looked up through L.T(labelKey), and
        /// whose Component parameter is set to the given name.
        /// </summary>
        private void AddLabelColumn(RenderTreeBuilder row, string labelKey, string component)
        {
            row.OpenComponent<RadzenColumn>(0);
            row.AddComponentParameter(1, "SizeMD", (int?)3);
            row.AddAttribute(2, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<RadzenLabel>(3);
                column.AddComponentParameter(4, "Text", L.T(labelKey));
                column.AddComponentParameter(5, "Component", component);
                column.AddComponentParameter(6, "style", "width: 100%");
                column.CloseComponent();
            }));
            row.CloseComponent();
        }

        /// <summary>
        /// Returns a fragment rather than rendering at once. Because getValue is called inside the
        /// fragment, each render reads the current property value, not the value from when the
        /// fragment was created.
        /// </summary>
        private RenderFragment TextBoxInput(string name, Func<string?> getValue, Action<string?> setValue, Expression<Func<string?>> valueExpression)
        {
            return input =>
            {
                input.OpenComponent<RadzenTextBox>(0);
                input.AddComponentParameter(1, "style", "display: block; width: 100%");
                input.AddComponentParameter(2, "Name", name);
                input.AddComponentParameter(3, "Value", getValue());
                // The Action<string> wrapper adapts the nullable setter to the string callback the
                // text box raises, and ties the callback to this component so it re-renders after
                // the change.
                input.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string>(this, new Action<string>(value => setValue(value))));
                input.AddComponentParameter(5, "ValueExpression", valueExpression);
                input.CloseComponent();
            };
        }

        /// <summary>
        /// Lists every tax returned by the catalog request. The second column's template asks
        /// GetEstado for each row and draws a green "S" or red "N" button, and both buttons call
        /// the same toggle handler.
        /// </summary>
        private void RenderPercepcionesTab(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenDataGrid<ImpuestoDto>>(346);
            builder.AddComponentParameter(347, "Data", (IEnumerable<ImpuestoDto>)impuestos);
            builder.AddComponentParameter(348, "EmptyText", L.T("grid.sinRegistros"));
            builder.AddComponentParameter(349, "RowSelect", EventCallback.Factory.Create<ImpuestoDto>(this, new Action<ImpuestoDto>(ImpuestosRowSelect)));
            builder.AddAttribute(350, "Columns", (RenderFragment)(columns =>
            {
                columns.OpenComponent<RadzenDataGridColumn<ImpuestoDto>>(351);
                columns.AddComponentParameter(352, "Property", "Nombre");
                columns.AddComponentParameter(353, "Title", L.T("clientes.percepcion"));
                columns.CloseComponent();

                columns.OpenComponent<RadzenDataGridColumn<ImpuestoDto>>(355);
                columns.AddComponentParameter(356, "Property", "Id");
                columns.AddComponentParameter(357, "Title", L.T("clientes.sn"));
                columns.AddAttribute(358, "Template", (RenderFragment<ImpuestoDto>)(data => cell =>
                {
                    // Two branches with separate sequence starts (359 and 368). AddToggleButton
                    // uses nine consecutive numbers, so 359–367 and 368–376 never overlap, and
                    // both stay below the capture at 377.
                    if (GetEstado(data.Id) == "S")
                    {
                        AddToggleButton(cell, 359, ButtonStyle.Success, "info", "S", args => GridPressButtonClick(args, data));
                        return;
                    }
                    AddToggleButton(cell, 368, ButtonStyle.Danger, "disabled_by_default", "N", args => GridPressButtonClick(args, data));
                }));
                columns.CloseComponent();
            }));
            // Keeps the grid instance so GridPressButtonClick can call Reload after changing
            // cliprovRets.
            builder.AddComponentReferenceCapture(377, value => lista_impuestos = (RadzenDataGrid<ImpuestoDto>)value);
            builder.CloseComponent();
        }

        /// <summary>
        /// Same layout as the taxes tab, but whether a seller is assigned comes from whether a link
        /// row exists (GetEstadoVendedor). The button text is "SI" or "NO".
        /// </summary>
        private void RenderVendedoresTab(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenDataGrid<VendedorDto>>(382);
            builder.AddComponentParameter(383, "Data", (IEnumerable<VendedorDto>)vendedores);
            builder.AddComponentParameter(384, "EmptyText", L.T("vendedores.sinVendedores"));
            builder.AddComponentParameter(385, "RowSelect", EventCallback.Factory.Create<VendedorDto>(this, new Action<VendedorDto>(VendedoresRowSelect)));
            builder.AddAttribute(386, "Columns", (RenderFragment)(columns =>
            {
                columns.OpenComponent<RadzenDataGridColumn<VendedorDto>>(387);
                columns.AddComponentParameter(388, "Property", "Nombre");
                columns.AddComponentParameter(389, "Title", L.T("vendedores.vendedor"));
                columns.CloseComponent();

                columns.OpenComponent<RadzenDataGridColumn<VendedorDto>>(391);
                columns.AddComponentParameter(392, "Property", "Id");
                columns.AddComponentParameter(393, "Title", L.T("vendedores.asignado"));
                columns.AddAttribute(394, "Template", (RenderFragment<VendedorDto>)(data => cell =>
                {
                    if (GetEstadoVendedor(data.Id))
                    {
                        AddToggleButton(cell, 395, ButtonStyle.Success, "check", "SI", args => GridVendedorButtonClick(args, data));
                        return;
                    }
                    AddToggleButton(cell, 404, ButtonStyle.Danger, "close", "NO", args => GridVendedorButtonClick(args, data));
                }));
                columns.CloseComponent();
            }));
            builder.AddComponentReferenceCapture(413, value => lista_vendedores = (RadzenDataGrid<VendedorDto>)value);
            builder.CloseComponent();
        }

        /// <summary>
        /// Emits one flat button using sequence to sequence+8. Callers must leave at least nine
        /// numbers between branches.
        /// </summary>
        private void AddToggleButton(RenderTreeBuilder builder, int sequence, ButtonStyle buttonStyle, string icon, string text, Func<MouseEventArgs, Task> click)
        {
            builder.OpenComponent<RadzenButton>(sequence);
            builder.AddComponentParameter(sequence + 1, "ButtonStyle", buttonStyle);
            builder.AddComponentParameter(sequence + 2, "Variant", Variant.Flat);
            builder.AddComponentParameter(sequence + 3, "Shade", Shade.Darker);
            builder.AddComponentParameter(sequence + 4, "Icon", icon);
            builder.AddComponentParameter(sequence + 5, "class", "m-1");
            builder.AddComponentParameter(sequence + 6, "Text", text);
            builder.AddComponentParameter(sequence + 7, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, click));
            // Adds a stop-propagation flag for onclick on this button, so the click is kept apart
            // from the grid's own row-click handling.
            builder.AddEventStopPropagationAttribute(sequence + 8, "onclick", true);
            builder.CloseComponent();
        }

        /// <summary>
        /// The ten requests are built from the route Id. A thrown exception or an unsuccessful
        /// record response sets errorVisible, and then BuildRenderTree shows the error text.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // Awaited outside the try block, so a failure here is not caught by the handler below.
            // It runs before any request is started.
            await L.InitializeAsync();

            try
            {
                var cliProvTask = DataService.GetAsync<ApiResponse<CliProvDto>>($"api/cliprovs/{Id}");
                var tiposDocTask = DataService.GetAsync<List<LookupDto>>("api/lookup/tipos-documento");
                var tiposCliTask = DataService.GetAsync<List<LookupDto>>("api/lookup/tipos-cliente");
                var provTask = DataService.GetAsync<List<LookupDto>>("api/lookup/provincias");
                var tiposContTask = DataService.GetAsync<List<LookupDto>>("api/lookup/tipos-contribuyente");
                var listasTask = DataService.GetAsync<List<LookupDto>>("api/lookup/listas-precios");
                var impuestosTask = DataService.GetAsync<List<ImpuestoDto>>("api/lookup/impuestos?tipo=P");
                var vendedoresTask = DataService.GetAsync<List<VendedorDto>>("api/lookup/vendedores");
                var cliprovRetsTask = DataService.GetAsync<List<CliprovRetDto>>($"api/cliprovs/{Id}/retenciones");
                var cliprovVensTask = DataService.GetAsync<List<CliprovVenDto>>($"api/cliprovs/{Id}/vendedores");

                // All ten requests were started above before any is awaited, so they run
                // concurrently. WhenAll rethrows if any of them fails. In that case none of the
                // results below are assigned, the lookup lists stay null, and the page shows the
                // error text instead of the editor.
                await Task.WhenAll(cliProvTask, tiposDocTask, tiposCliTask, provTask,
                    tiposContTask, listasTask, impuestosTask, vendedoresTask, cliprovRetsTask, cliprovVensTask);

                var cliProvResponse = cliProvTask.Result;
                // A failed or empty response leaves cliProv null, so the editor is not built and
                // the error text is shown.
                if (cliProvResponse?.Success == true)
                {
                    cliProv = cliProvResponse.Data;
                }
                else
                {
                    errorVisible = true;
                }

                // A null result becomes an empty list, so dropdowns and grids always get a
                // non-null source, and the ready test in BuildRenderTree passes even when a lookup
                // returned no body.
                tiposDocumentosForidTipoDoc = tiposDocTask.Result ?? new List<LookupDto>();
                tipoCliprovs = tiposCliTask.Result ?? new List<LookupDto>();
                provinciaForidProvincia = provTask.Result ?? new List<LookupDto>();
                tiposContibuyentesForidContribuyente = tiposContTask.Result ?? new List<LookupDto>();
                listasPreciosForidListaPrecios = listasTask.Result ?? new List<LookupDto>();
                impuestos = impuestosTask.Result ?? new List<ImpuestoDto>();
                vendedores = vendedoresTask.Result ?? new List<VendedorDto>();
                cliprovRets = cliprovRetsTask.Result ?? new List<CliprovRetDto>();
                cliprovVens = cliprovVensTask.Result ?? new List<CliprovVenDto>();

            }
            catch (Exception ex)
            {
                // The error goes only to the console. Users see it only through errorVisible
                // switching the page to the error text.
                Console.WriteLine("Error cargando datos: " + ex.Message);
                errorVisible = true;
            }
        }

        /// <summary>
        /// Returns the SeCobra flag of the first cached tax row with this tax id. It returns "N"
        /// when there is no row or the flag is null. For example, with a row {IdImpuesto 3, SeCobra
        /// "S"}, GetEstado(3) gives "S" and GetEstado(4) gives "N". Only an exact "S" draws the
        /// green button.
        /// </summary>
        public string GetEstado(decimal id_impuesto)
        {
            var encontrado = cliprovRets.FirstOrDefault(r => r.IdImpuesto == id_impuesto);
            return encontrado?.SeCobra ?? "N";
        }

        protected void ImpuestosRowSelect(ImpuestoDto args)
        {
        }

        /// <summary>
        /// Toggles one tax for this record. If a cached row exists, it flips the flag and PUTs the
        /// row. If not, it POSTs a new row with SeCobra "S" and caches what the server returns.
        /// Finally it reloads the grid so the template re-evaluates GetEstado.
        /// </summary>
        protected async Task GridPressButtonClick(MouseEventArgs args, ImpuestoDto elimpuesto)
        {
            var existing = cliprovRets.FirstOrDefault(r => r.IdImpuesto == elimpuesto.Id);

            if (existing != null)
            {
                var anterior = existing.SeCobra;
                // The flag is flipped before the PUT because the row object itself is the request
                // body. Any value other than "S", null included, becomes "S".
                existing.SeCobra = existing.SeCobra == "S" ? "N" : "S";
                ApiResponse? putResponse = null;
                try
                {
                    putResponse = await DataService.PutAsync<ApiResponse>(
                        $"api/cliprovs/{Id}/retenciones/{(long)elimpuesto.Id}",
                        existing);
                }
                finally
                {
                    // The cached flag goes back to its previous value unless the API confirms the
                    // change, a thrown request included.
                    if (putResponse?.Success != true)
                        existing.SeCobra = anterior;
                }
            }
            else
            {
                // No cached row means the tax was shown as "N", so the first click creates the row
                // with "S" already set.
                var newRet = new CliprovRetDto
                {
                    IdCliprov = Id,
                    IdImpuesto = elimpuesto.Id,
                    SeCobra = "S"
                };
                var response = await DataService.PostAsync<ApiResponse<CliprovRetDto>>(
                    $"api/cliprovs/{Id}/retenciones",
                    newRet);
                // The server's copy is cached only on success with data. Otherwise the list is
                // unchanged and the button stays "N". An exception from PostAsync propagates and
                // skips the reload.
                if (response?.Success == true && response.Data != null)
                {
                    cliprovRets.Add(response.Data);
                }
            }

            // Reload makes the grid redraw its cell templates, so the changed state of cliprovRets
            // shows up in the S/N buttons.
            if (lista_impuestos != null)
            {
                await lista_impuestos.Reload();
            }
        }

        /// <summary>
        /// True if any cached link row has this seller id. Duplicate rows would still count as one
        /// assignment here.
        /// </summary>
        public bool GetEstadoVendedor(decimal id_vendedor)
        {
            return cliprovVens.Any(v => v.IdVendedor == id_vendedor);
        }

        protected void VendedoresRowSelect(VendedorDto args)
        {
        }

        /// <summary>
        /// Toggles one seller. An existing link is DELETEd and removed from the cache. A missing
        /// one is POSTed and cached only if the response succeeds with data. Afterwards the grid is
        /// reloaded.
        /// </summary>
        protected async Task GridVendedorButtonClick(MouseEventArgs args, VendedorDto elvendedor)
        {
            var existingVendedor = cliprovVens.FirstOrDefault(v => v.IdVendedor == elvendedor.Id);

            if (existingVendedor != null)
            {
                // The local row is removed once DeleteAsync completes without throwing. If it
                // throws, the cache keeps the row and the reload below is skipped.
                await DataService.DeleteAsync($"api/cliprovs/{Id}/vendedores/{(long)elvendedor.Id}");
                cliprovVens.Remove(existingVendedor);
            }
            else
            {
                var newVen = new CliprovVenDto
                {
                    IdCliprov = Id,
                    IdVendedor = elvendedor.Id
                };
                var response = await DataService.PostAsync<ApiResponse<CliprovVenDto>>(
                    $"api/cliprovs/{Id}/vendedores",
                    newVen);
                if (response?.Success == true && response.Data != null)
                {
                    cliprovVens.Add(response.Data);
                }
            }

            if (lista_vendedores != null)
            {
                await lista_vendedores.Reload();
            }
        }

        /// <summary>
        /// Checks the CUIT digit only when the chosen document type's name, after trimming and
        /// upper-casing, is "CUIT". The record is then PUT in full. On success the dialog is closed
        /// with the edited record. On any failure the alert is shown and the page stays open.
        /// </summary>
        protected async Task FormSubmit()
        {
            // The name comes from the cached lookup, not from the record. A null IdTipoDoc, or an
            // id missing from the list, gives null and skips the CUIT check.
            var tipoDocNombre = tiposDocumentosForidTipoDoc?.FirstOrDefault(t => t.Id == cliProv.IdTipoDoc)?.Nombre?.Trim().ToUpperInvariant();

            if (tipoDocNombre == "CUIT")
            {
                // The decimal is truncated to a long, so leading zeros disappear. For example,
                // 1234567890 becomes a 10-character string, which IsValidCuit rejects on length. A
                // null number becomes "" and is rejected the same way.
                var nroDocumento = cliProv.NroDocumento.HasValue ? ((long)cliProv.NroDocumento.Value).ToString() : "";
                if (IsValidCuit(nroDocumento) == 1) // 1 cuando es invalido
                {
                    errorVisible = true;
                    NotificationService.Notify(new NotificationMessage
                    {
                        Severity = NotificationSeverity.Error,
                        Summary = L.T("clientes.verifiqueCuit"),
                        Detail = L.T("clientes.cuitInvalido"),
                        Duration = 5000
                    });
                    return;
                }
            }

            try
            {
                // cliProv is sent as it stands, including any latitude and longitude set from the
                // map picker. Tax and seller changes were already saved by their own toggles.
                var response = await DataService.PutAsync<ApiResponse>($"api/cliprovs/{Id}", cliProv);
                if (response?.Success == true)
                {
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

        /// <summary>
        /// Closes the dialog with null as its result, which is distinct from the cliProv value
        /// passed on a successful save.
        /// </summary>
        protected async Task CancelButtonClick()
        {
            DialogService.Close(null);
        }

        /// <summary>
        /// Looks up the province name for the selected IdProvincia to pass to the map dialog along
        /// with the current coordinates and address. If the dialog returns a picker instance, its
        /// Latitud and Longitud are copied into cliProv.
        /// </summary>
        protected async Task OpenMapLocationPicker()
        {
            var provinciaNombre = (string)null;
            if (cliProv.IdProvincia.HasValue && provinciaForidProvincia != null)
            {
                // If the id is not in the list, the name stays null and the dialog gets a null
                // Provincia.
                provinciaNombre = provinciaForidProvincia.FirstOrDefault(p => p.Id == cliProv.IdProvincia)?.Nombre;
            }

            var result = await DialogService.OpenAsync<Dalbeto.UI.Shared.MapLocationPicker>(
                L.T("clientes.seleccionarUbicacion"), new Dictionary<string, object>
                {
                    { "Latitud", cliProv.Latitud },
                    { "Longitud", cliProv.Longitud },
                    { "Direccion", cliProv.Direccion },
                    { "Localidad", cliProv.Localidad },
                    { "Provincia", provinciaNombre }
                }, new DialogOptions
                {
                    Width = "800px",
                    Height = "700px",
                    Resizable = true,
                    Draggable = true
                });

            // Any other result, null included, leaves the coordinates unchanged. StateHasChanged
            // re-renders the page so it reflects the new values.
            if (result is Dalbeto.UI.Shared.MapLocationPicker picker)
            {
                cliProv.Latitud = picker.Latitud;
                cliProv.Longitud = picker.Longitud;
                StateHasChanged();
            }
        }

        /// <summary>
        /// The editable record. Every field except Id is nullable, so a partly filled record can
        /// load, bind to the inputs and be sent back.
        /// </summary>
        public class CliProvDto
        {
            public decimal Id { get; set; }
            public string? Codigo { get; set; }
            public string? Nombre { get; set; }
            public string? Direccion { get; set; }
            public decimal? IdProvincia { get; set; }
            public string? Localidad { get; set; }
            public string? Cp { get; set; }
            public string? Email { get; set; }
            public decimal? TipoCliente { get; set; }
            public decimal? IdTipoDoc { get; set; }
            public decimal? NroDocumento { get; set; }
            public string? Telefono { get; set; }
            public decimal? IdContribuyente { get; set; }
            public decimal? IdListaPrecios { get; set; }
            public decimal? Latitud { get; set; }
            public decimal? Longitud { get; set; }
        }

        /// <summary>
        /// One row shared by the document-type, client-type, province, taxpayer-type and price-list
        /// lookups. Dropdowns bind Id as the value and Nombre as the text.
        /// </summary>
        public class LookupDto
        {
            public decimal Id { get; set; }
            public string? Nombre { get; set; }
        }

        public class ImpuestoDto
        {
            public decimal Id { get; set; }
            public string? Nombre { get; set; }
        }

        public class VendedorDto
        {
            public decimal Id { get; set; }
            public string? Nombre { get; set; }
        }

        /// <summary>
        /// One tax row for this record. IdImpuesto matches ImpuestoDto.Id, and SeCobra is read as
        /// "S" or anything else.
        /// </summary>
        public class CliprovRetDto
        {
            public decimal Id { get; set; }
            public decimal IdCliprov { get; set; }
            public decimal IdImpuesto { get; set; }
            public string? SeCobra { get; set; }
        }

        /// <summary>
        /// One seller link for this record. Its existence alone means the seller is assigned.
        /// </summary>
        public class CliprovVenDto
        {
            public decimal Id { get; set; }
            public decimal IdCliprov { get; set; }
            public decimal IdVendedor { get; set; }
        }

        /// <summary>
        /// Response shape for the PUTs on this page. Only Success is checked.
        /// </summary>
        public class ApiResponse
        {
            public bool Success { get; set; }
            public string? Error { get; set; }
        }

        /// <summary>
        /// Typed response for the record GET and the POSTs. Callers use Data only when Success is
        /// true, and the POSTs also require Data to be non-null.
        /// </summary>
        public class ApiResponse<T>
        {
            public bool Success { get; set; }
            public T Data { get; set; }
            public string? Error { get; set; }
        }

        /// <summary>
        /// Returns 0 when the CUIT check digit matches and 1 otherwise, the reverse of a usual
        /// boolean.
        /// </summary>
        private int IsValidCuit(string cuit)
        {
            // Only exactly 11 characters are checked. Ten weighted digits plus one check digit.
            if (string.IsNullOrEmpty(cuit) || cuit.Length != 11)
                return 1;

            // Each of the first ten digits is multiplied by its weight and the products are
            // summed. For "20123456786": 2·5+0·4+1·3+2·2+3·7+4·6+5·5+6·4+7·3+8·2 = 148.
            int[] mult = { 5, 4, 3, 2, 7, 6, 5, 4, 3, 2 };
            int total = 0;

            for (int i = 0; i < 10; i++)
            {
                total += int.Parse(cuit[i].ToString()) * mult[i];
            }

            // Derives the expected digit from the remainder. 148 % 11 = 5, so the digit is 11 − 5
            // = 6. A remainder of 0 gives 0, and a remainder of 1 gives 9.
            int mod = total % 11;
            int digito = mod == 1 ? 9 : (mod == 0 ? 0 : 11 - mod);

            // Compares the eleventh character with the derived digit. For "20123456786" the last
            // digit is 6, so this returns 0 and the save goes ahead.
            return int.Parse(cuit[10].ToString()) == digito ? 0 : 1;
        }
    }
}
