/*
 * Renders an edit page for one route sheet ("hoja de ruta"), identified by the numeric id in the
 * URL. It lets the user edit the observation text and move shuttle movements between an available
 * grid and an assigned grid. After the localization service has started, LoadData fetches the
 * sheet and both movement lists from the API. The selection state, the in-memory lists and the
 * captured grid references are shared by the builders and the handlers. FormSubmit sends the sheet
 * with the ids of the assigned movements in a PUT and returns to the list page on success.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages
{
    /// <summary>
    /// The ":long" constraint means only URLs whose last segment parses as a long reach this page,
    /// and that value is bound to HojaRutaId.
    /// </summary>
    [Route("/edit-hoja-ruta/{HojaRutaId:long}")]
    public class EditHojaRuta : ComponentBase
    {
        /// <summary>
        /// Filled from the route and used in all three API URLs and in the PUT, so the saved sheet
        /// is the one in the URL, not necessarily dto.Id.
        /// </summary>
        [Parameter]
        public long HojaRutaId { get; set; }

        /// <summary>
        /// Translation lookup used for every visible text. It must be initialized in
        /// OnInitializedAsync before LoadData runs, because LoadData's error path also calls L.T.
        /// </summary>
        [Inject]
        private ILocalizationService L { get; set; } = null!;

        [Inject]
        private NotificationService NotificationService { get; set; } = null!;

        [Inject]
        private NavigationManager NavigationManager { get; set; } = null!;

        [Inject]
        private IDataService DataService { get; set; } = null!;

        /// <summary>
        /// Starts as an empty instance so the header's "# {dto.Numero}" and the form bindings have
        /// a non-null object before loading finishes. LoadData replaces it only when the sheet
        /// loads successfully.
        /// </summary>
        private HojaRutaUpdateDto dto = new();
        /// <summary>
        /// Filled by the reference capture in BuildMovimientosGrid after the form first renders, so
        /// it stays unset while the spinner is shown. Used only to call Reload after moving items.
        /// </summary>
        private RadzenDataGrid<MovimientoShuttleDto> gridDisponibles = default!;
        private RadzenDataGrid<MovimientoShuttleDto> gridAsignados = default!;

        // Listas para DataGrids
        private List<MovimientoShuttleDto> disponibles = new();
        /// <summary>
        /// Both lists are changed in place by the assign/unassign handlers. The grids receive the
        /// same list reference each render, so those handlers call Reload to make them re-read the
        /// data.
        /// </summary>
        private List<MovimientoShuttleDto> asignados = new();

        // Selecciones múltiples para cajas de selección con checkboxes
        private IList<MovimientoShuttleDto> selectedDisponibles = new List<MovimientoShuttleDto>();
        /// <summary>
        /// These selections are always replaced with new lists rather than mutated, so every change
        /// gives the grid's Value parameter a new reference on the next render.
        /// </summary>
        private IList<MovimientoShuttleDto> selectedAsignados = new List<MovimientoShuttleDto>();
        
        /// <summary>
        /// Starts true, so the first render shows the spinner instead of the form until LoadData's
        /// finally block clears it.
        /// </summary>
        private bool isLoading = true;
        /// <summary>
        /// Shown on the save button through IsBusy while the PUT is in flight.
        /// </summary>
        private bool saving = false;
        /// <summary>
        /// Shared by load and save failures. It controls the danger alert's visibility, and
        /// errorMessage supplies its text.
        /// </summary>
        private bool errorVisible;
        private string errorMessage = "";
        /// <summary>
        /// Set only when the sheet itself loaded successfully. FormSubmit returns at once while it
        /// is false, so a failed load can never send the empty dto.
        /// </summary>
        private bool hojaCargada;

        /// <summary>
        /// The page is built by hand with RenderTreeBuilder. Each nested RenderFragment lambda
        /// writes to its own builder, and the fixed sequence numbers identify each frame's position
        /// so Blazor can diff renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
            {
                // The browser tab title and the H1 text below use the same localized key.
                title.AddContent(2, L.T("hojasRuta.editar"));
            }));
            builder.CloseComponent();

            builder.OpenComponent<RadzenStack>(3);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<RadzenRow>(5);
                stack.AddAttribute(6, "AlignItems", AlignItems.Center);
                stack.AddAttribute(7, "ChildContent", (RenderFragment)(headerRow =>
                {
                    headerRow.OpenComponent<RadzenColumn>(8);
                    headerRow.AddAttribute(9, "Size", 12);
                    headerRow.AddAttribute(10, "SizeMD", 6);
                    headerRow.AddAttribute(11, "ChildContent", (RenderFragment)(titleColumn =>
                    {
                        titleColumn.OpenComponent<RadzenText>(12);
                        titleColumn.AddAttribute(13, "Text", L.T("hojasRuta.editar"));
                        titleColumn.AddAttribute(14, "TextStyle", TextStyle.H3);
                        titleColumn.AddAttribute(15, "TagName", TagName.H1);
                        titleColumn.AddAttribute(16, "style", "margin: 0");
                        titleColumn.CloseComponent();
                    }));
                    headerRow.CloseComponent();

                    headerRow.OpenComponent<RadzenColumn>(17);
                    headerRow.AddAttribute(18, "Size", 12);
                    headerRow.AddAttribute(19, "SizeMD", 6);
                    headerRow.AddAttribute(20, "ChildContent", (RenderFragment)(actionsColumn =>
                    {
                        actionsColumn.OpenComponent<RadzenStack>(21);
                        actionsColumn.AddAttribute(22, "Orientation", Orientation.Horizontal);
                        actionsColumn.AddAttribute(23, "AlignItems", AlignItems.Center);
                        actionsColumn.AddAttribute(24, "JustifyContent", JustifyContent.End);
                        actionsColumn.AddAttribute(25, "Gap", "1rem");
                        actionsColumn.AddAttribute(26, "ChildContent", (RenderFragment)(actions =>
                        {
                            actions.OpenComponent<RadzenText>(27);
                            // Reads dto on every render, so it shows the dto's default Numero
                            // while loading and the loaded number afterwards.
                            actions.AddAttribute(28, "Text", $"# {dto.Numero}");
                            actions.AddAttribute(29, "TextStyle", TextStyle.H4);
                            actions.AddAttribute(30, "style", "margin: 0; font-weight: bold; color: var(--rz-primary);");
                            actions.CloseComponent();

                            actions.OpenComponent<RadzenButton>(31);
                            actions.AddAttribute(32, "Icon", "arrow_back");
                            actions.AddAttribute(33, "Text", L.T("botones.volver"));
                            // Goes back to the list without saving, like the form's cancel button.
                            actions.AddAttribute(34, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelButtonClick));
                            actions.AddAttribute(35, "Variant", Variant.Flat);
                            actions.AddAttribute(36, "ButtonStyle", ButtonStyle.Light);
                            actions.CloseComponent();
                        }));
                        actionsColumn.CloseComponent();
                    }));
                    headerRow.CloseComponent();
                }));
                stack.CloseComponent();

                stack.OpenComponent<RadzenCard>(37);
                stack.AddAttribute(38, "ChildContent", (RenderFragment)(card =>
                {
                    card.OpenComponent<RadzenAlert>(39);
                    card.AddAttribute(40, "Shade", Shade.Lighter);
                    card.AddAttribute(41, "Variant", Variant.Flat);
                    card.AddAttribute(42, "Size", AlertSize.Small);
                    card.AddAttribute(43, "AlertStyle", AlertStyle.Danger);
                    // The alert is always in the tree. Only its Visible flag changes, so a load
                    // error can appear above either the spinner or the form.
                    card.AddAttribute(44, "Visible", errorVisible);
                    card.AddAttribute(45, "ChildContent", (RenderFragment)(alert =>
                    {
                        alert.AddContent(46, errorMessage);
                    }));
                    card.CloseComponent();

                    // The spinner and the form are exclusive. The grids, and therefore the grid
                    // reference captures, exist only once isLoading is false.
                    if (isLoading)
                    {
                        card.OpenComponent<RadzenProgressBarCircular>(47);
                        card.AddAttribute(48, "ShowValue", false);
                        card.AddAttribute(49, "Mode", ProgressBarMode.Indeterminate);
                        card.AddAttribute(50, "Size", ProgressBarCircularSize.Large);
                        card.CloseComponent();
                    }
                    else
                    {
                        card.OpenComponent<RadzenTemplateForm<HojaRutaUpdateDto>>(51);
                        card.AddAttribute(52, "Data", dto);
                        card.AddAttribute(53, "Submit", EventCallback.Factory.Create<HojaRutaUpdateDto>(this, FormSubmit));
                        // The EditContext argument is not used. The fragment just delegates to
                        // BuildFormContent, whose sequence numbers start at 0 again because it
                        // writes into the form's own child builder.
                        card.AddAttribute(54, "ChildContent", (RenderFragment<EditContext>)(context => form => BuildFormContent(form)));
                        card.CloseComponent();
                    }
                }));
                stack.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Lays out three rows in this order: the observation text area, the two grids with the
        /// move buttons between them, and the save/cancel buttons.
        /// </summary>
        private void BuildFormContent(RenderTreeBuilder form)
        {
            form.OpenComponent<RadzenRow>(0);
            form.AddAttribute(1, "Style", "margin-bottom: 1rem");
            form.AddAttribute(2, "ChildContent", (RenderFragment)(observacionRow =>
            {
                observacionRow.OpenComponent<RadzenColumn>(3);
                observacionRow.AddAttribute(4, "SizeMD", 12);
                observacionRow.AddAttribute(5, "ChildContent", (RenderFragment)(observacionColumn =>
                {
                    observacionColumn.OpenComponent<RadzenLabel>(6);
                    observacionColumn.AddAttribute(7, "Text", L.T("hojasRuta.observacion"));
                    observacionColumn.AddAttribute(8, "Component", "observacion");
                    observacionColumn.AddAttribute(9, "Style", "width: 100%");
                    observacionColumn.CloseComponent();

                    observacionColumn.OpenComponent<RadzenTextArea>(10);
                    observacionColumn.AddAttribute(11, "Style", "width: 100%; height: 60px");
                    observacionColumn.AddAttribute(12, "Name", "observacion");
                    observacionColumn.AddAttribute(13, "Value", dto.Observacion);
                    // Two-way binding written by hand: ValueChanged stores the typed text in
                    // dto.Observacion, which FormSubmit later sends.
                    observacionColumn.AddAttribute(14, "ValueChanged", EventCallback.Factory.Create<string>(this, value => dto.Observacion = value));
                    // ValueExpression tells the surrounding EditContext which model field this
                    // input represents, which form validation needs to link messages to the field.
                    observacionColumn.AddAttribute(15, "ValueExpression", (Expression<Func<string>>)(() => dto.Observacion));
                    observacionColumn.CloseComponent();
                }));
                observacionRow.CloseComponent();
            }));
            form.CloseComponent();

            form.OpenComponent<RadzenRow>(16);
            form.AddAttribute(17, "Style", "margin-bottom: 1rem");
            form.AddAttribute(18, "ChildContent", (RenderFragment)(gridsRow =>
            {
                gridsRow.OpenComponent<RadzenColumn>(19);
                gridsRow.AddAttribute(20, "SizeMD", 5);
                gridsRow.AddAttribute(21, "Style", "overflow-x: auto;");
                gridsRow.AddAttribute(22, "ChildContent", (RenderFragment)(disponiblesColumn =>
                {
                    // The available grid gets its own list, selection, header and toggle
                    // delegates. The assigned grid below uses the same builder with the matching
                    // "asignados" delegates, so both grids stay identical apart from their data.
                    BuildMovimientosGrid(
                        disponiblesColumn,
                        disponibles,
                        selectedDisponibles,
                        value => selectedDisponibles = value,
                        BuildDisponiblesHeader,
                        item => selectedDisponibles?.Contains(item) ?? false,
                        ToggleDisponibleSelection,
                        grid => gridDisponibles = grid);
                }));
                gridsRow.CloseComponent();

                gridsRow.OpenComponent<RadzenColumn>(23);
                gridsRow.AddAttribute(24, "SizeMD", 1);
                gridsRow.AddAttribute(25, "Style", "display: flex; flex-direction: column; justify-content: center; align-items: center; gap: 10px;");
                gridsRow.AddAttribute(26, "ChildContent", (RenderFragment)(buttonsColumn =>
                {
                    // Moves the checked available rows to the assigned list.
                    buttonsColumn.OpenComponent<RadzenButton>(27);
                    buttonsColumn.AddAttribute(28, "Icon", "chevron_right");
                    buttonsColumn.AddAttribute(29, "ButtonStyle", ButtonStyle.Primary);
                    buttonsColumn.AddAttribute(30, "Variant", Variant.Text);
                    buttonsColumn.AddAttribute(31, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, AsignarSeleccionados));
                    // Evaluated on each render, so the arrow becomes enabled only after a
                    // re-render following a selection change, and is disabled again once
                    // AsignarSeleccionados clears the selection.
                    buttonsColumn.AddAttribute(32, "Disabled", selectedDisponibles == null || selectedDisponibles.Count == 0);
                    buttonsColumn.AddAttribute(33, "Title", L.T("hojasRuta.asignar"));
                    buttonsColumn.AddAttribute(34, "Size", ButtonSize.Large);
                    buttonsColumn.CloseComponent();

                    buttonsColumn.OpenComponent<RadzenButton>(35);
                    buttonsColumn.AddAttribute(36, "Icon", "chevron_left");
                    buttonsColumn.AddAttribute(37, "ButtonStyle", ButtonStyle.Secondary);
                    buttonsColumn.AddAttribute(38, "Variant", Variant.Text);
                    buttonsColumn.AddAttribute(39, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, DesasignarSeleccionados));
                    // Same rule for the assigned side: disabled while nothing is checked in the
                    // assigned grid.
                    buttonsColumn.AddAttribute(40, "Disabled", selectedAsignados == null || selectedAsignados.Count == 0);
                    buttonsColumn.AddAttribute(41, "Title", L.T("hojasRuta.desasignar"));
                    buttonsColumn.AddAttribute(42, "Size", ButtonSize.Large);
                    buttonsColumn.CloseComponent();
                }));
                gridsRow.CloseComponent();

                gridsRow.OpenComponent<RadzenColumn>(43);
                gridsRow.AddAttribute(44, "SizeMD", 5);
                gridsRow.AddAttribute(45, "Style", "overflow-x: auto;");
                gridsRow.AddAttribute(46, "ChildContent", (RenderFragment)(asignadosColumn =>
                {
                    BuildMovimientosGrid(
                        asignadosColumn,
                        asignados,
                        selectedAsignados,
                        value => selectedAsignados = value,
                        BuildAsignadosHeader,
                        item => selectedAsignados?.Contains(item) ?? false,
                        ToggleAsignadoSelection,
                        grid => gridAsignados = grid);
                }));
                gridsRow.CloseComponent();
            }));
            form.CloseComponent();

            form.OpenComponent<RadzenStack>(47);
            form.AddAttribute(48, "Orientation", Orientation.Horizontal);
            form.AddAttribute(49, "AlignItems", AlignItems.Center);
            form.AddAttribute(50, "JustifyContent", JustifyContent.End);
            form.AddAttribute(51, "Gap", "0.5rem");
            form.AddAttribute(52, "ChildContent", (RenderFragment)(formButtons =>
            {
                formButtons.OpenComponent<RadzenButton>(53);
                formButtons.AddAttribute(54, "ButtonStyle", ButtonStyle.Primary);
                // A submit-type button, so clicking it goes through the template form's Submit
                // callback (FormSubmit) rather than a Click handler.
                formButtons.AddAttribute(55, "ButtonType", ButtonType.Submit);
                formButtons.AddAttribute(56, "Icon", "save");
                formButtons.AddAttribute(57, "Text", L.T("botones.guardar"));
                formButtons.AddAttribute(58, "Variant", Variant.Flat);
                // Bound to the saving flag, which FormSubmit sets and re-renders before awaiting
                // the PUT, so the busy text appears during the request.
                formButtons.AddAttribute(59, "IsBusy", saving);
                formButtons.AddAttribute(60, "BusyText", L.T("botones.guardando"));
                formButtons.CloseComponent();

                formButtons.OpenComponent<RadzenButton>(61);
                formButtons.AddAttribute(62, "ButtonStyle", ButtonStyle.Light);
                formButtons.AddAttribute(63, "Text", L.T("common.cancelar"));
                formButtons.AddAttribute(64, "Variant", Variant.Flat);
                // Uses the same handler as the header's back button, leaving without saving. Moved
                // movements exist only in this page's lists, so they are lost.
                formButtons.AddAttribute(65, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelButtonClick));
                formButtons.CloseComponent();
            }));
            form.CloseComponent();
        }

        /// <summary>
        /// Builds one movement grid. The caller supplies the data list, the current selection and
        /// its setter, the header checkbox, the per-row selected test and toggle, and a callback
        /// that stores the grid reference. This keeps the selection logic outside the grid so the
        /// two grids don't share state.
        /// </summary>
        private void BuildMovimientosGrid(
            RenderTreeBuilder builder,
            List<MovimientoShuttleDto> data,
            IList<MovimientoShuttleDto> selected,
            Action<IList<MovimientoShuttleDto>> selectedChanged,
            RenderFragment headerTemplate,
            Func<MovimientoShuttleDto, bool> isSelected,
            Action<MovimientoShuttleDto, bool> toggleSelection,
            Action<RadzenDataGrid<MovimientoShuttleDto>> captureGrid)
        {
            builder.OpenComponent<RadzenDataGrid<MovimientoShuttleDto>>(0);
            builder.AddAttribute(1, "Data", data);
            // Multiple selection is bound through Value/ValueChanged below. Row clicks change the
            // selection through selectedChanged, and the checkbox column changes it through
            // toggleSelection. Both paths update the same field.
            builder.AddAttribute(2, "SelectionMode", DataGridSelectionMode.Multiple);
            builder.AddAttribute(3, "AllowFiltering", true);
            builder.AddAttribute(4, "FilterMode", FilterMode.SimpleWithMenu);
            builder.AddAttribute(5, "AllowSorting", true);
            builder.AddAttribute(6, "Style", "height: 400px; min-width: 600px;");
            builder.AddAttribute(7, "EmptyText", L.T("grid.sinRegistros"));
            builder.AddAttribute(8, "Density", Density.Compact);
            builder.AddAttribute(9, "AllowPaging", true);
            // Paging is done on the client over the in-memory list, 10 rows per page. Any header
            // select-all still acts on the whole list, not only the visible page.
            builder.AddAttribute(10, "PageSize", 10);
            builder.AddAttribute(11, "AllowColumnResize", true);
            builder.AddAttribute(12, "OrOperatorText", L.T("grid.o"));
            builder.AddAttribute(13, "AndOperatorText", L.T("grid.y"));
            builder.AddAttribute(14, "ContainsText", L.T("grid.contiene"));
            builder.AddAttribute(15, "EqualsText", L.T("grid.igual"));
            builder.AddAttribute(16, "NotEqualsText", L.T("grid.noEsIgual"));
            builder.AddAttribute(17, "StartsWithText", L.T("grid.comienzaCon"));
            builder.AddAttribute(18, "EndsWithText", L.T("grid.terminaCon"));
            builder.AddAttribute(19, "DoesNotContainText", L.T("grid.noContiene"));
            builder.AddAttribute(20, "IsNullText", L.T("grid.nulo"));
            builder.AddAttribute(21, "IsNotNullText", L.T("grid.noEsNulo"));
            builder.AddAttribute(22, "IsEmptyText", L.T("grid.estaVacio"));
            builder.AddAttribute(23, "IsNotEmptyText", L.T("grid.noEstaVacio"));
            builder.AddAttribute(24, "ClearFilterText", L.T("grid.limpiar"));
            builder.AddAttribute(25, "ApplyFilterText", L.T("grid.aplicar"));
            builder.AddAttribute(26, "FilterText", L.T("grid.filtro"));
            builder.AddAttribute(27, "LessThanText", L.T("grid.menorA"));
            builder.AddAttribute(28, "LessThanOrEqualsText", L.T("grid.menorOIgual"));
            builder.AddAttribute(29, "GreaterThanText", L.T("grid.mayorA"));
            builder.AddAttribute(30, "GreaterThanOrEqualsText", L.T("grid.mayorOIgual"));
            builder.AddAttribute(31, "PageSizeText", L.T("grid.itemsPorPagina"));
            // The paging summary format string comes from translations. Its placeholders are
            // filled by the grid, so a translation must keep the placeholders the grid expects.
            builder.AddAttribute(32, "PagingSummaryFormat", L.T("grid.paginaSummary"));
            builder.AddAttribute(33, "Value", selected);
            // Replaces the caller's selection field when the grid reports a new selection, for
            // example after a row click.
            builder.AddAttribute(34, "ValueChanged", EventCallback.Factory.Create<IList<MovimientoShuttleDto>>(this, selectedChanged));
            builder.AddAttribute(35, "Columns", (RenderFragment)(columns =>
            {
                columns.OpenComponent<RadzenDataGridColumn<MovimientoShuttleDto>>(36);
                columns.AddAttribute(37, "Width", "40px");
                columns.AddAttribute(38, "Sortable", false);
                columns.AddAttribute(39, "Filterable", false);
                // The header cell holds the select-all checkbox passed in by the caller
                // (BuildDisponiblesHeader or BuildAsignadosHeader).
                columns.AddAttribute(40, "HeaderTemplate", headerTemplate);
                columns.AddAttribute(41, "Template", (RenderFragment<MovimientoShuttleDto>)(item => cell =>
                {
                    cell.OpenComponent<RadzenCheckBox<bool>>(42);
                    // The checked state is computed from the caller's selection list on each
                    // render, not stored in the checkbox.
                    cell.AddAttribute(43, "Value", isSelected(item));
                    // Each row's checkbox captures its own item, so toggling it adds or removes
                    // exactly that movement from the matching selection.
                    cell.AddAttribute(44, "Change", EventCallback.Factory.Create<bool>(this, args => toggleSelection(item, args)));
                    cell.CloseComponent();
                }));
                columns.CloseComponent();

                columns.OpenComponent<RadzenDataGridColumn<MovimientoShuttleDto>>(45);
                columns.AddAttribute(46, "Property", "Fecha");
                columns.AddAttribute(47, "Title", L.T("hojasRuta.fecha"));
                // Dates show as two-digit day, month and year, separated by slashes.
                columns.AddAttribute(48, "FormatString", "{0:dd/MM/yy}");
                columns.AddAttribute(49, "Width", "80px");
                columns.CloseComponent();

                columns.OpenComponent<RadzenDataGridColumn<MovimientoShuttleDto>>(50);
                columns.AddAttribute(51, "Property", "TipoMov");
                columns.AddAttribute(52, "Title", L.T("hojasRuta.tipo"));
                columns.AddAttribute(53, "Width", "50px");
                columns.CloseComponent();

                columns.OpenComponent<RadzenDataGridColumn<MovimientoShuttleDto>>(54);
                columns.AddAttribute(55, "Property", "Letra");
                columns.AddAttribute(56, "Title", "L");
                columns.AddAttribute(57, "Width", "35px");
                columns.CloseComponent();

                columns.OpenComponent<RadzenDataGridColumn<MovimientoShuttleDto>>(58);
                columns.AddAttribute(59, "Title", L.T("hojasRuta.comprobante"));
                columns.AddAttribute(60, "Width", "110px");
                columns.AddAttribute(61, "Template", (RenderFragment<MovimientoShuttleDto>)(item => cell =>
                {
                    // Pads the point of sale to 4 digits and the number to 8. For example, Pv 3
                    // and Numero 1234 render as "0003-00001234".
                    cell.AddContent(62, $"{item.Pv:0000}-{item.Numero:00000000}");
                }));
                columns.CloseComponent();

                columns.OpenComponent<RadzenDataGridColumn<MovimientoShuttleDto>>(63);
                columns.AddAttribute(64, "Property", "Total");
                columns.AddAttribute(65, "Title", L.T("hojasRuta.total"));
                // Two decimals with group separators that depend on the current culture. Under
                // en-US, 1234.5 shows as "$ 1,234.50".
                columns.AddAttribute(66, "FormatString", "$ {0:N2}");
                columns.AddAttribute(67, "Width", "100px");
                columns.AddAttribute(68, "TextAlign", TextAlign.Right);
                columns.CloseComponent();

                columns.OpenComponent<RadzenDataGridColumn<MovimientoShuttleDto>>(69);
                columns.AddAttribute(70, "Property", "NombreCliente");
                columns.AddAttribute(71, "Title", L.T("hojasRuta.cliente"));
                columns.CloseComponent();
            }));
            // Registered after all attributes, as the builder requires. It hands the grid instance
            // to captureGrid, which stores it in gridDisponibles or gridAsignados for later Reload
            // calls.
            builder.AddComponentReferenceCapture(72, component => captureGrid((RadzenDataGrid<MovimientoShuttleDto>)component));
            builder.CloseComponent();
        }

        private void BuildDisponiblesHeader(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenCheckBox<bool>>(0);
            // Checked only when the selection count equals the list count and the list is not
            // empty. For example, 3 available with 3 selected is checked, 3 with 2 is unchecked,
            // and an empty list is always unchecked. A null selection or list gives a null
            // comparison, which counts as unchecked.
            builder.AddAttribute(1, "Value", selectedDisponibles?.Count == disponibles?.Count && disponibles?.Count > 0);
            builder.AddAttribute(2, "Change", EventCallback.Factory.Create<bool>(this, args => SelectAllDisponibles(args)));
            builder.CloseComponent();
        }

        private void BuildAsignadosHeader(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenCheckBox<bool>>(0);
            // Same rule applied to the assigned list and its selection.
            builder.AddAttribute(1, "Value", selectedAsignados?.Count == asignados?.Count && asignados?.Count > 0);
            builder.AddAttribute(2, "Change", EventCallback.Factory.Create<bool>(this, args => SelectAllAsignados(args)));
            builder.CloseComponent();
        }

        // Selección múltiple
        private void SelectAllDisponibles(bool selected)
        {
            if (selected)
            {
                // ToList makes a separate copy, so later in-place changes to disponibles do not
                // change the selection list, and the reverse is also true.
                selectedDisponibles = disponibles.ToList();
            }
            else
            {
                // Unchecking the header clears the whole selection, including rows on other pages.
                selectedDisponibles = new List<MovimientoShuttleDto>();
            }
        }

        private void SelectAllAsignados(bool selected)
        {
            if (selected)
            {
                selectedAsignados = asignados.ToList();
            }
            else
            {
                selectedAsignados = new List<MovimientoShuttleDto>();
            }
        }

        /// <summary>
        /// Called by a row checkbox. It rebuilds the selection rather than mutating it, so the
        /// grid's Value binding sees a new list.
        /// </summary>
        private void ToggleDisponibleSelection(MovimientoShuttleDto item, bool selected)
        {
            // Protects against a null selection, which the grid's ValueChanged could set. Without
            // it, Contains below would throw.
            if (selectedDisponibles == null)
            {
                selectedDisponibles = new List<MovimientoShuttleDto>();
            }
            
            // Adds only when the item is absent, so repeated checks of the same row create no
            // duplicates.
            if (selected && !selectedDisponibles.Contains(item))
            {
                selectedDisponibles = selectedDisponibles.Concat(new[] { item }).ToList();
            }
            else if (!selected && selectedDisponibles.Contains(item))
            {
                // Removal filters by Id, while presence is tested with Contains. Every entry whose
                // Id matches the unchecked item is dropped.
                selectedDisponibles = selectedDisponibles.Where(x => x.Id != item.Id).ToList();
            }
        }

        /// <summary>
        /// The assigned-grid twin of ToggleDisponibleSelection, with the same null guard, duplicate
        /// check and Id-based removal.
        /// </summary>
        private void ToggleAsignadoSelection(MovimientoShuttleDto item, bool selected)
        {
            if (selectedAsignados == null)
            {
                selectedAsignados = new List<MovimientoShuttleDto>();
            }
            
            if (selected && !selectedAsignados.Contains(item))
            {
                selectedAsignados = selectedAsignados.Concat(new[] { item }).ToList();
            }
            else if (!selected && selectedAsignados.Contains(item))
            {
                selectedAsignados = selectedAsignados.Where(x => x.Id != item.Id).ToList();
            }
        }

        /// <summary>
        /// The order matters: translations must be ready before LoadData, because its failure
        /// branches look up localized messages.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await L.InitializeAsync();
            await LoadData();
        }

        private async Task LoadData()
        {
            // The spinner is shown while the requests run. The finally block always turns it off,
            // even after an exception, so the form then renders with whatever data did load.
            isLoading = true;
            try
            {
                // Cargar datos de la Hoja de Ruta
                var response = await DataService.GetAsync<ApiResponse<HojaRutaDto>>($"api/hojasruta/{HojaRutaId}");
                // If the call fails or returns no Data, the dto keeps its previous values, an
                // error is shown and saving is blocked. The movement lists still load.
                if (response?.Success == true && response.Data != null)
                {
                    // A new update DTO is built from the fetched sheet with only the editable and
                    // identifying fields. MovimientosAsignados is filled later, at submit time.
                    dto = new HojaRutaUpdateDto
                    {
                        Id = response.Data.Id,
                        Fecha = response.Data.Fecha,
                        Pv = response.Data.Pv,
                        Numero = response.Data.Numero,
                        Observacion = response.Data.Observacion
                    };
                    hojaCargada = true;
                }
                else
                {
                    errorVisible = true;
                    errorMessage = L.T("hojasRuta.errorCargar");
                }

                // Cargar movimientos disponibles y asignados
                var disponiblesTask = DataService.GetAsync<List<MovimientoShuttleDto>>("api/hojasruta/movimientos-disponibles");
                // Both movement requests start before either is awaited, so they run at the same
                // time.
                var asignadosTask = DataService.GetAsync<List<MovimientoShuttleDto>>($"api/hojasruta/{HojaRutaId}/movimientos");
                
                // If either request throws, WhenAll rethrows and control goes to the catch.
                // Neither list is then replaced, so both keep their earlier (initially empty)
                // contents.
                await Task.WhenAll(disponiblesTask, asignadosTask);

                // A null result becomes an empty list, so the grids and the move handlers never
                // work on null data.
                disponibles = await disponiblesTask ?? new List<MovimientoShuttleDto>();
                asignados = await asignadosTask ?? new List<MovimientoShuttleDto>();
            }
            catch (Exception ex)
            {
                // Load errors are written only to the console. The user sees the generic localized
                // load message instead.
                Console.WriteLine("Error loading data: " + ex.Message);
                errorVisible = true;
                errorMessage = L.T("hojasRuta.errorCargar");
            }
            finally
            {
                isLoading = false;
            }
        }

        /// <summary>
        /// Moves every checked available movement to the end of the assigned list. The grids' data
        /// is their selection source, so Remove finds the same instances.
        /// </summary>
        private async Task AsignarSeleccionados()
        {
            // Does nothing when nothing is selected, matching the disabled arrow button.
            if (selectedDisponibles == null || !selectedDisponibles.Any()) return;

            // Works on a snapshot of the selection so the loop is unaffected when the field is
            // replaced below.
            var items = selectedDisponibles.ToList();
            foreach (var item in items)
            {
                disponibles.Remove(item);
                asignados.Add(item);
            }

            // Clears the selection after the move, so the arrow disables and no moved item stays
            // marked as selected in the other grid's context.
            selectedDisponibles = new List<MovimientoShuttleDto>();
            
            // Forzar actualización de los grids
            if (gridDisponibles != null)
            {
                // Both lists were changed in place, so their references are unchanged. Reload
                // makes each grid re-read its data, and the null checks cover the case where the
                // grids were never rendered.
                await gridDisponibles.Reload();
            }
            if (gridAsignados != null)
            {
                await gridAsignados.Reload();
            }
        }

        /// <summary>
        /// The reverse of AsignarSeleccionados: moves checked assigned movements to the end of the
        /// available list, then clears that selection and reloads both grids.
        /// </summary>
        private async Task DesasignarSeleccionados()
        {
            if (selectedAsignados == null || !selectedAsignados.Any()) return;

            var items = selectedAsignados.ToList();
            foreach (var item in items)
            {
                asignados.Remove(item);
                disponibles.Add(item);
            }

            selectedAsignados = new List<MovimientoShuttleDto>();
            
            // Forzar actualización de los grids
            if (gridDisponibles != null)
            {
                await gridDisponibles.Reload();
            }
            if (gridAsignados != null)
            {
                await gridAsignados.Reload();
            }
        }

        /// <summary>
        /// Runs as the template form's Submit callback.
        /// </summary>
        private async Task FormSubmit()
        {
            // Blocks saving when the sheet failed to load, because dto would then hold only
            // defaults.
            if (!hojaCargada) return;
            errorVisible = false;
            saving = true;
            // Renders immediately so the save button shows its busy state before the PUT is
            // awaited.
            StateHasChanged();

            try
            {
                // Convertimos la lista a IDs
                dto.MovimientosAsignados = asignados.Select(m => m.Id).ToList();

                // Enviamos actualización a la API
                var response = await DataService.PutAsync<ApiResponse<HojaRutaDto>>(
                    $"api/hojasruta/{HojaRutaId}", 
                    dto
                );

                // Success depends only on the response's Success flag. A null response, meaning no
                // content, counts as failure and goes to the else branch.
                if (response?.Success == true)
                {
                    NotificationService.Notify(new NotificationMessage
                    {
                        Severity = NotificationSeverity.Success,
                        Summary = L.T("common.exito"),
                        Detail = L.T("hojasRuta.guardadaExito")
                    });
                    // Client-side navigation back to the list (ForceLoad false), so the app is not
                    // reloaded.
                    NavigationManager.NavigateTo("/hojas-ruta", new NavigationOptions { ForceLoad = false });
                }
                else
                {
                    errorVisible = true;
                    // Prefers the API's own error text and uses the localized save-failure message
                    // only when none was returned.
                    errorMessage = response?.Error ?? L.T("hojasRuta.errorGuardar");
                }
            }
            catch (Exception ex)
            {
                errorVisible = true;
                errorMessage = L.T("hojasRuta.errorGuardar");
                Console.WriteLine("Error: " + ex.Message);
            }
            finally
            {
                // Always runs, so the save button leaves the busy state and the alert shows after
                // either outcome.
                saving = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Leaves for the list page without calling the API, so edits to the observation and the
        /// movement lists are discarded.
        /// </summary>
        private void CancelButtonClick()
        {
            NavigationManager.NavigateTo("/hojas-ruta", new NavigationOptions { ForceLoad = false });
        }
    }
}
