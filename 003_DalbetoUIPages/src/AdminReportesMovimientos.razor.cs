/*
 * Renders an admin page that lists movement report definitions in a filterable, paged grid and
 * lets the user create, edit and delete them through an inline form. On initialization the
 * localization service is set up first, then LoadData fetches the list from
 * api/reportes-movimientos into the reportes field, which the grid binds to. Selecting a row or
 * pressing its edit button copies that row into formModel and shows the form; the new button shows
 * it empty. Saving posts or puts depending on esNuevo, and both save and delete finish by
 * reloading the list and refreshing the grid. The flags isLoading, isSaving, mostrarFormulario and
 * esNuevo are shared state that BuildRenderTree reads on every render.
 */
using global::System;
using global::System.Collections.Generic;
using global::System.Linq.Expressions;
using global::System.Threading.Tasks;
using global::Microsoft.AspNetCore.Components;
using global::Microsoft.AspNetCore.Components.Rendering;
using global::Microsoft.AspNetCore.Components.Web;
using global::Microsoft.JSInterop;
using global::Radzen;
using global::Radzen.Blazor;
using global::Dalbeto.Shared.Models.DTOs;
using global::Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages
{
    /// <summary>
    /// Route of this page. The back button returns to the dashboard.
    /// </summary>
    [Route("/admin-reportes-movimientos")]
    public class AdminReportesMovimientos : ComponentBase
    {
        /// <summary>
        /// Every visible text on the page comes from L.T with a key, re-evaluated on each render;
        /// OnInitializedAsync awaits InitializeAsync before anything else uses it for data.
        /// </summary>
        [Inject] private Dalbeto.UI.Services.ILocalizationService L { get; set; } = default!;
        [Inject] private NotificationService NotificationService { get; set; } = default!;
        [Inject] private DialogService DialogService { get; set; } = default!;
        [Inject] private NavigationManager NavigationManager { get; set; } = default!;
        /// <summary>
        /// All HTTP calls go through DataService with the relative path api/reportes-movimientos,
        /// with the record id appended for update and delete.
        /// </summary>
        [Inject] private Dalbeto.UI.Services.IDataService DataService { get; set; } = default!;

        /// <summary>
        /// Assigned by the component reference capture in BuildRenderTree, so it stays unset until
        /// the grid has rendered once; both callers check it for null before calling Reload.
        /// </summary>
        private RadzenDataGrid<ReporteMovimientoDto> grid = default!;
        /// <summary>
        /// Backing list for the grid's Data parameter; LoadData replaces it with a new list instead
        /// of mutating it, and never leaves it null.
        /// </summary>
        private List<ReporteMovimientoDto> reportes = new();
        /// <summary>
        /// Starts true so the first render, which Blazor can perform while OnInitializedAsync is
        /// still awaiting, shows the grid's loading indicator instead of the empty-text message.
        /// </summary>
        private bool isLoading = true;
        private bool isSaving = false;
        /// <summary>
        /// Decides whether the form card exists in the render tree at all; when false the text
        /// boxes are removed, not just hidden.
        /// </summary>
        private bool mostrarFormulario = false;
        /// <summary>
        /// Selects POST versus PUT in GuardarClick and switches the form header text and the ID
        /// badge.
        /// </summary>
        private bool esNuevo = false;
        
        /// <summary>
        /// Edit state of the form, kept apart from the grid's DTOs; NuevoClick, EditRow and
        /// CancelarClick each replace it with a new instance so values from one edit never carry
        /// into the next.
        /// </summary>
        private ReporteMovimientoFormModel formModel = new();

        // Modelo del formulario con todos los campos
        public class ReporteMovimientoFormModel
        {
            /// <summary>
            /// Zero for a new report; used only for the PUT and DELETE URLs and the badge, never in
            /// the request body.
            /// </summary>
            public long Id { get; set; }
            /// <summary>
            /// The string fields default to empty so the text boxes always bind a non-null value;
            /// EditRow keeps this by turning null DTO fields into "".
            /// </summary>
            public string Nombre { get; set; } = "";
            public string Descripcion { get; set; } = "";
            public string TiposMovimientos { get; set; } = "";
        }

        /// <summary>
        /// Builds the markup by hand; the integer passed to each builder call is a sequence number
        /// Blazor uses to match frames between renders, so each must stay unique and unchanged, and
        /// new elements need unused numbers rather than a renumbering of the rest.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(titulo =>
            {
                titulo.AddContent(2, L.T("reportesMovimientos.titulo"));
            }));
            builder.CloseComponent();

            // The outer stack holds three parts in order: the header row, the grid card, and the
            // form card that is added only while mostrarFormulario is true.
            builder.OpenComponent<RadzenStack>(3);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(pagina =>
            {
                // Encabezado con navegación y acciones
                pagina.OpenComponent<RadzenRow>(5);
                pagina.AddComponentParameter(6, "AlignItems", AlignItems.Center);
                pagina.AddAttribute(7, "ChildContent", (RenderFragment)(fila =>
                {
                    // Each header column spans the full width on small screens (Size 12) and half
                    // from medium screens up (SizeMD 6), so the title and the action buttons stack
                    // on narrow layouts.
                    fila.OpenComponent<RadzenColumn>(8);
                    fila.AddComponentParameter(9, "Size", 12);
                    fila.AddComponentParameter(10, "SizeMD", 6);
                    fila.AddAttribute(11, "ChildContent", (RenderFragment)(columna =>
                    {
                        columna.OpenComponent<RadzenStack>(12);
                        columna.AddComponentParameter(13, "Orientation", Orientation.Horizontal);
                        columna.AddComponentParameter(14, "AlignItems", AlignItems.Center);
                        columna.AddComponentParameter(15, "Gap", "0.5rem");
                        columna.AddAttribute(16, "ChildContent", (RenderFragment)(pila =>
                        {
                            pila.OpenComponent<RadzenButton>(17);
                            pila.AddComponentParameter(18, "Icon", "arrow_back");
                            pila.AddComponentParameter(19, "ButtonStyle", ButtonStyle.Light);
                            // Wrapping the handler with EventCallback.Factory and this as receiver
                            // makes the component re-render after Volver runs.
                            pila.AddComponentParameter(20, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(Volver)));
                            pila.AddComponentParameter(21, "title", L.T("botones.volver"));
                            pila.CloseComponent();

                            pila.OpenComponent<RadzenIcon>(22);
                            pila.AddComponentParameter(23, "Icon", "print");
                            pila.AddComponentParameter(24, "Style", "font-size: 28px; color: var(--rz-primary)");
                            pila.CloseComponent();

                            pila.OpenComponent<RadzenText>(25);
                            pila.AddComponentParameter(26, "Text", L.T("reportesMovimientos.titulo"));
                            pila.AddComponentParameter(27, "TextStyle", TextStyle.H3);
                            pila.AddComponentParameter(28, "TagName", TagName.H1);
                            pila.AddComponentParameter(29, "style", "margin: 0");
                            pila.CloseComponent();
                        }));
                        columna.CloseComponent();
                    }));
                    fila.CloseComponent();

                    fila.OpenComponent<RadzenColumn>(30);
                    fila.AddComponentParameter(31, "Size", 12);
                    fila.AddComponentParameter(32, "SizeMD", 6);
                    fila.AddAttribute(33, "ChildContent", (RenderFragment)(columna =>
                    {
                        columna.OpenComponent<RadzenStack>(34);
                        columna.AddComponentParameter(35, "Orientation", Orientation.Horizontal);
                        columna.AddComponentParameter(36, "AlignItems", AlignItems.Center);
                        columna.AddComponentParameter(37, "JustifyContent", JustifyContent.End);
                        columna.AddComponentParameter(38, "Gap", "0.5rem");
                        columna.AddAttribute(39, "ChildContent", (RenderFragment)(pila =>
                        {
                            pila.OpenComponent<RadzenButton>(40);
                            pila.AddComponentParameter(41, "Icon", "add");
                            pila.AddComponentParameter(42, "Text", L.T("botones.nuevo"));
                            pila.AddComponentParameter(43, "ButtonStyle", ButtonStyle.Success);
                            pila.AddComponentParameter(44, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(NuevoClick)));
                            pila.CloseComponent();

                            pila.OpenComponent<RadzenButton>(45);
                            pila.AddComponentParameter(46, "Icon", "refresh");
                            pila.AddComponentParameter(47, "Text", L.T("botones.actualizar"));
                            pila.AddComponentParameter(48, "ButtonStyle", ButtonStyle.Light);
                            // LoadData is passed as Func<Task>, so the callback awaits it and
                            // re-renders once when the load starts yielding and again when it
                            // finishes, showing then clearing the loading indicator.
                            pila.AddComponentParameter(49, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(LoadData)));
                            pila.CloseComponent();
                        }));
                        columna.CloseComponent();
                    }));
                    fila.CloseComponent();
                }));
                pagina.CloseComponent();

                // Listado de reportes
                pagina.OpenComponent<RadzenCard>(50);
                pagina.AddAttribute(51, "ChildContent", (RenderFragment)(tarjeta =>
                {
                    // Sorting, filtering and paging all run inside the grid over the in-memory
                    // reportes list; filtering ignores case, and the default page size of 15 is
                    // also one of the offered options.
                    tarjeta.OpenComponent<RadzenDataGrid<ReporteMovimientoDto>>(52);
                    // Because LoadData assigns a new list, the new reference reaches the grid on
                    // the next render.
                    tarjeta.AddComponentParameter(53, "Data", (IEnumerable<ReporteMovimientoDto>)reportes);
                    tarjeta.AddComponentParameter(54, "AllowFiltering", true);
                    tarjeta.AddComponentParameter(55, "FilterMode", FilterMode.Simple);
                    tarjeta.AddComponentParameter(56, "FilterCaseSensitivity", FilterCaseSensitivity.CaseInsensitive);
                    tarjeta.AddComponentParameter(57, "AllowPaging", true);
                    tarjeta.AddComponentParameter(58, "PageSize", 15);
                    tarjeta.AddComponentParameter(59, "AllowSorting", true);
                    tarjeta.AddComponentParameter(60, "ShowPagingSummary", true);
                    tarjeta.AddComponentParameter(61, "PageSizeOptions", (IEnumerable<int>)new[] { 10, 15, 25, 50 });
                    // Selecting a row anywhere opens it in the edit form, the same as its edit
                    // button does.
                    tarjeta.AddComponentParameter(62, "RowSelect", EventCallback.Factory.Create<ReporteMovimientoDto>(this, new Action<ReporteMovimientoDto>(EditRow)));
                    tarjeta.AddComponentParameter(63, "SelectionMode", DataGridSelectionMode.Single);
                    tarjeta.AddComponentParameter(64, "EmptyText", L.T("grid.sinRegistros"));
                    tarjeta.AddComponentParameter(65, "PageSizeText", L.T("grid.itemsPorPagina"));
                    tarjeta.AddComponentParameter(66, "PagingSummaryFormat", L.T("grid.paginaSummary"));
                    // Passes the current isLoading value, so the indicator follows LoadData's set
                    // and reset of that flag.
                    tarjeta.AddComponentParameter(67, "IsLoading", isLoading);
                    tarjeta.AddAttribute(68, "Columns", (RenderFragment)(columnas =>
                    {
                        columnas.OpenComponent<RadzenDataGridColumn<ReporteMovimientoDto>>(69);
                        // The Property strings must match ReporteMovimientoDto property names
                        // exactly; the grid uses them to read, sort and filter the column, and a
                        // misspelling is not caught at compile time.
                        columnas.AddComponentParameter(70, "Property", "Id");
                        columnas.AddComponentParameter(71, "Title", "ID");
                        columnas.AddComponentParameter(72, "Width", "80px");
                        columnas.CloseComponent();

                        columnas.OpenComponent<RadzenDataGridColumn<ReporteMovimientoDto>>(73);
                        columnas.AddComponentParameter(74, "Property", "Nombre");
                        columnas.AddComponentParameter(75, "Title", L.T("reportesMovimientos.nombre"));
                        columnas.AddComponentParameter(76, "Width", "200px");
                        columnas.CloseComponent();

                        columnas.OpenComponent<RadzenDataGridColumn<ReporteMovimientoDto>>(77);
                        columnas.AddComponentParameter(78, "Property", "Descripcion");
                        columnas.AddComponentParameter(79, "Title", L.T("reportesMovimientos.descripcion"));
                        columnas.CloseComponent();

                        columnas.OpenComponent<RadzenDataGridColumn<ReporteMovimientoDto>>(80);
                        columnas.AddComponentParameter(81, "Property", "TiposMovimientos");
                        columnas.AddComponentParameter(82, "Title", L.T("reportesMovimientos.tiposMovimientos"));
                        columnas.AddComponentParameter(83, "Width", "150px");
                        columnas.CloseComponent();

                        columnas.OpenComponent<RadzenDataGridColumn<ReporteMovimientoDto>>(84);
                        // The actions column has no Property to sort or filter on, so both are
                        // switched off explicitly.
                        columnas.AddComponentParameter(85, "Filterable", false);
                        columnas.AddComponentParameter(86, "Sortable", false);
                        columnas.AddComponentParameter(87, "Width", "100px");
                        columnas.AddComponentParameter(88, "TextAlign", TextAlign.Center);
                        // Template is a RenderFragment<T>: the grid calls it once per row with
                        // that row's DTO, and the lambdas below capture item so each button acts
                        // on its own row.
                        columnas.AddAttribute(89, "Template", (RenderFragment<ReporteMovimientoDto>)(item => acciones =>
                        {
                            acciones.OpenComponent<RadzenButton>(90);
                            acciones.AddComponentParameter(91, "ButtonStyle", ButtonStyle.Info);
                            acciones.AddComponentParameter(92, "Icon", "edit");
                            acciones.AddComponentParameter(93, "Size", ButtonSize.Small);
                            acciones.AddComponentParameter(94, "Shade", Shade.Default);
                            acciones.AddComponentParameter(95, "Variant", Variant.Flat);
                            acciones.AddComponentParameter(96, "title", L.T("botones.editar"));
                            acciones.AddComponentParameter(97, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, new Action<MouseEventArgs>(args => EditRow(item))));
                            // Stopping propagation of the click keeps it from reaching the row,
                            // where it would also fire RowSelect and open the edit form.
                            acciones.AddEventStopPropagationAttribute(98, "onclick", true);
                            acciones.CloseComponent();

                            acciones.OpenComponent<RadzenButton>(99);
                            acciones.AddComponentParameter(100, "ButtonStyle", ButtonStyle.Danger);
                            acciones.AddComponentParameter(101, "Icon", "delete");
                            acciones.AddComponentParameter(102, "Size", ButtonSize.Small);
                            acciones.AddComponentParameter(103, "Shade", Shade.Default);
                            acciones.AddComponentParameter(104, "Variant", Variant.Flat);
                            acciones.AddComponentParameter(105, "title", L.T("botones.eliminar"));
                            // The handler returns Task so the callback waits for the confirmation
                            // dialog and the delete before re-rendering.
                            acciones.AddComponentParameter(106, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<MouseEventArgs, Task>(args => EliminarClick(item))));
                            acciones.AddEventStopPropagationAttribute(107, "onclick", true);
                            acciones.CloseComponent();
                        }));
                        columnas.CloseComponent();
                    }));
                    // The capture runs while rendering, so grid holds the instance only after the
                    // first render; code that runs before that must not rely on it.
                    tarjeta.AddComponentReferenceCapture(108, valor => grid = (RadzenDataGrid<ReporteMovimientoDto>)valor);
                    tarjeta.CloseComponent();
                }));
                pagina.CloseComponent();

                // Formulario de alta y edición
                if (mostrarFormulario)
                {
                    // The form card appears below the grid only while mostrarFormulario is true.
                    pagina.OpenComponent<RadzenCard>(109);
                    pagina.AddAttribute(110, "ChildContent", (RenderFragment)(tarjeta =>
                    {
                        tarjeta.OpenComponent<RadzenStack>(111);
                        tarjeta.AddComponentParameter(112, "Gap", "1rem");
                        tarjeta.AddAttribute(113, "ChildContent", (RenderFragment)(formulario =>
                        {
                            formulario.OpenComponent<RadzenStack>(114);
                            formulario.AddComponentParameter(115, "Orientation", Orientation.Horizontal);
                            formulario.AddComponentParameter(116, "AlignItems", AlignItems.Center);
                            formulario.AddComponentParameter(117, "Gap", "1rem");
                            formulario.AddAttribute(118, "ChildContent", (RenderFragment)(cabecera =>
                            {
                                cabecera.OpenComponent<RadzenText>(119);
                                // Header text follows esNuevo, so the same card serves both
                                // creation and editing.
                                cabecera.AddComponentParameter(120, "Text", esNuevo ? L.T("reportesMovimientos.nuevo") : L.T("reportesMovimientos.editar"));
                                cabecera.AddComponentParameter(121, "TextStyle", TextStyle.H5);
                                cabecera.AddComponentParameter(122, "style", "margin: 0");
                                cabecera.CloseComponent();

                                if (!esNuevo)
                                {
                                    // The badge appears only when editing, showing the Id of the
                                    // record being changed; a new record has no Id yet.
                                    cabecera.OpenComponent<RadzenBadge>(123);
                                    cabecera.AddComponentParameter(124, "BadgeStyle", BadgeStyle.Secondary);
                                    cabecera.AddComponentParameter(125, "Text", $"ID: {formModel.Id}");
                                    cabecera.CloseComponent();
                                }
                            }));
                            formulario.CloseComponent();

                            formulario.OpenComponent<RadzenRow>(126);
                            formulario.AddAttribute(127, "ChildContent", (RenderFragment)(fila =>
                            {
                                fila.OpenComponent<RadzenColumn>(128);
                                fila.AddComponentParameter(129, "Size", 12);
                                fila.AddComponentParameter(130, "SizeMD", 6);
                                fila.AddAttribute(131, "ChildContent", (RenderFragment)(columna =>
                                {
                                    columna.OpenComponent<RadzenStack>(132);
                                    columna.AddComponentParameter(133, "Gap", "0.5rem");
                                    columna.AddAttribute(134, "ChildContent", (RenderFragment)(campo =>
                                    {
                                        campo.OpenComponent<RadzenLabel>(135);
                                        // The asterisk marks Nombre as the one field GuardarClick
                                        // requires.
                                        campo.AddComponentParameter(136, "Text", L.T("reportesMovimientos.nombre") + " *");
                                        campo.CloseComponent();

                                        campo.OpenComponent<RadzenTextBox>(137);
                                        campo.AddComponentParameter(138, "Style", "width: 100%");
                                        // MaxLength limits input in the browser to 50 characters
                                        // here and for the types field, and to 150 for the
                                        // description; GuardarClick does not check lengths itself.
                                        campo.AddComponentParameter(139, "MaxLength", (long?)50L);
                                        campo.AddComponentParameter(140, "Placeholder", L.T("reportesMovimientos.nombrePlaceholder"));
                                        // Value, ValueChanged and ValueExpression together do what
                                        // @bind-Value would: each committed change is written back
                                        // to formModel, and ValueExpression identifies the bound
                                        // field for form validation.
                                        campo.AddComponentParameter(141, "Value", formModel.Nombre);
                                        // The lambda reads the formModel field when it runs, so it
                                        // always writes to the current instance even after
                                        // NuevoClick or EditRow replace it.
                                        campo.AddComponentParameter(142, "ValueChanged", EventCallback.Factory.Create<string>(this, new Action<string>(valor => formModel.Nombre = valor)));
                                        campo.AddComponentParameter(143, "ValueExpression", (Expression<Func<string>>)(() => formModel.Nombre));
                                        campo.CloseComponent();
                                    }));
                                    columna.CloseComponent();
                                }));
                                fila.CloseComponent();

                                fila.OpenComponent<RadzenColumn>(144);
                                fila.AddComponentParameter(145, "Size", 12);
                                fila.AddComponentParameter(146, "SizeMD", 6);
                                fila.AddAttribute(147, "ChildContent", (RenderFragment)(columna =>
                                {
                                    columna.OpenComponent<RadzenStack>(148);
                                    columna.AddComponentParameter(149, "Gap", "0.5rem");
                                    columna.AddAttribute(150, "ChildContent", (RenderFragment)(campo =>
                                    {
                                        campo.OpenComponent<RadzenLabel>(151);
                                        campo.AddComponentParameter(152, "Text", L.T("reportesMovimientos.tiposMovimientos"));
                                        campo.CloseComponent();

                                        campo.OpenComponent<RadzenTextBox>(153);
                                        campo.AddComponentParameter(154, "Style", "width: 100%");
                                        campo.AddComponentParameter(155, "MaxLength", (long?)50L);
                                        campo.AddComponentParameter(156, "Placeholder", L.T("reportesMovimientos.tiposMovimientosPlaceholder"));
                                        campo.AddComponentParameter(157, "Value", formModel.TiposMovimientos);
                                        campo.AddComponentParameter(158, "ValueChanged", EventCallback.Factory.Create<string>(this, new Action<string>(valor => formModel.TiposMovimientos = valor)));
                                        campo.AddComponentParameter(159, "ValueExpression", (Expression<Func<string>>)(() => formModel.TiposMovimientos));
                                        campo.CloseComponent();
                                    }));
                                    columna.CloseComponent();
                                }));
                                fila.CloseComponent();
                            }));
                            formulario.CloseComponent();

                            // The description gets its own full-width row because it allows the
                            // longest text.
                            formulario.OpenComponent<RadzenRow>(160);
                            formulario.AddAttribute(161, "ChildContent", (RenderFragment)(fila =>
                            {
                                fila.OpenComponent<RadzenColumn>(162);
                                fila.AddComponentParameter(163, "Size", 12);
                                fila.AddAttribute(164, "ChildContent", (RenderFragment)(columna =>
                                {
                                    columna.OpenComponent<RadzenStack>(165);
                                    columna.AddComponentParameter(166, "Gap", "0.5rem");
                                    columna.AddAttribute(167, "ChildContent", (RenderFragment)(campo =>
                                    {
                                        campo.OpenComponent<RadzenLabel>(168);
                                        campo.AddComponentParameter(169, "Text", L.T("reportesMovimientos.descripcion"));
                                        campo.CloseComponent();

                                        campo.OpenComponent<RadzenTextBox>(170);
                                        campo.AddComponentParameter(171, "Style", "width: 100%");
                                        campo.AddComponentParameter(172, "MaxLength", (long?)150L);
                                        campo.AddComponentParameter(173, "Placeholder", L.T("reportesMovimientos.descripcionPlaceholder"));
                                        campo.AddComponentParameter(174, "Value", formModel.Descripcion);
                                        campo.AddComponentParameter(175, "ValueChanged", EventCallback.Factory.Create<string>(this, new Action<string>(valor => formModel.Descripcion = valor)));
                                        campo.AddComponentParameter(176, "ValueExpression", (Expression<Func<string>>)(() => formModel.Descripcion));
                                        campo.CloseComponent();
                                    }));
                                    columna.CloseComponent();
                                }));
                                fila.CloseComponent();
                            }));
                            formulario.CloseComponent();

                            formulario.OpenComponent<RadzenStack>(177);
                            formulario.AddComponentParameter(178, "Orientation", Orientation.Horizontal);
                            formulario.AddComponentParameter(179, "AlignItems", AlignItems.Center);
                            formulario.AddComponentParameter(180, "JustifyContent", JustifyContent.End);
                            formulario.AddComponentParameter(181, "Gap", "0.5rem");
                            formulario.AddAttribute(182, "ChildContent", (RenderFragment)(botones =>
                            {
                                botones.OpenComponent<RadzenButton>(183);
                                botones.AddComponentParameter(184, "Text", L.T("botones.cancelar"));
                                botones.AddComponentParameter(185, "ButtonStyle", ButtonStyle.Light);
                                botones.AddComponentParameter(186, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(CancelarClick)));
                                botones.CloseComponent();

                                botones.OpenComponent<RadzenButton>(187);
                                botones.AddComponentParameter(188, "Text", L.T("botones.guardar"));
                                botones.AddComponentParameter(189, "Icon", "save");
                                botones.AddComponentParameter(190, "ButtonStyle", ButtonStyle.Primary);
                                botones.AddComponentParameter(191, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(GuardarClick)));
                                // Shows the save button as busy while isSaving is true during the
                                // request.
                                botones.AddComponentParameter(192, "IsBusy", isSaving);
                                botones.CloseComponent();
                            }));
                            formulario.CloseComponent();
                        }));
                        tarjeta.CloseComponent();
                    }));
                    pagina.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Localization is initialized before the list is loaded; Blazor can render once when the
        /// first await yields, which is why isLoading starts as true.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await L.InitializeAsync();
            await LoadData();
        }

        /// <summary>
        /// Sets isLoading, awaits the GET and stores the result, using an empty list when the
        /// service returns null. On any exception it shows an error notification and leaves
        /// reportes as it was; the finally block resets isLoading on both paths. It does not
        /// rethrow, so callers continue after a failed load.
        /// </summary>
        private async Task LoadData()
        {
            try
            {
                isLoading = true;
                var result = await DataService.GetAsync<List<ReporteMovimientoDto>>("api/reportes-movimientos");
                reportes = result ?? new List<ReporteMovimientoDto>();
            }
            catch (Exception)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("common.error"),
                    Detail = L.T("reportesMovimientos.errorCargar")
                });
            }
            finally
            {
                isLoading = false;
            }
        }

        /// <summary>
        /// Opens an empty form for creation; if another row was being edited, its unsaved values
        /// are discarded.
        /// </summary>
        private void NuevoClick()
        {
            esNuevo = true;
            formModel = new ReporteMovimientoFormModel();
            mostrarFormulario = true;
        }

        /// <summary>
        /// Copies the row into a new form model so typing does not change the grid row until the
        /// save succeeds and the list is reloaded. For example, a DTO with Descripcion null shows
        /// an empty text box and is sent as "" if saved.
        /// </summary>
        private void EditRow(ReporteMovimientoDto item)
        {
            esNuevo = false;
            formModel = new ReporteMovimientoFormModel
            {
                Id = item.Id,
                Nombre = item.Nombre ?? "",
                Descripcion = item.Descripcion ?? "",
                TiposMovimientos = item.TiposMovimientos ?? ""
            };
            mostrarFormulario = true;
        }

        /// <summary>
        /// Closes the form and resets the model; nothing is sent and the grid data is not touched.
        /// </summary>
        private void CancelarClick()
        {
            mostrarFormulario = false;
            formModel = new ReporteMovimientoFormModel();
        }

        /// <summary>
        /// Validates Nombre, sends the request, notifies, closes the form and reloads. For example,
        /// a Nombre of three spaces fails IsNullOrWhiteSpace, a warning is shown and the method
        /// returns before isSaving is set, so the button never shows busy; a valid Nombre is sent
        /// as typed, without trimming.
        /// </summary>
        private async Task GuardarClick()
        {
            if (string.IsNullOrWhiteSpace(formModel.Nombre))
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Warning,
                    Summary = L.T("common.validacion"),
                    Detail = L.T("reportesMovimientos.nombreRequerido")
                });
                return;
            }

            try
            {
                // Set before the first await so the render that happens while the request is
                // pending shows the save button as busy.
                isSaving = true;

                // Anonymous body with camelCase names and no id; for an update the id travels only
                // in the URL.
                var payload = new
                {
                    nombre = formModel.Nombre,
                    descripcion = formModel.Descripcion,
                    tiposMovimientos = formModel.TiposMovimientos
                };

                // For example, editing the record with Id 7 sends PUT api/reportes-movimientos/7,
                // while a new record sends POST to the collection path.
                if (esNuevo)
                {
                    await DataService.PostAsync<object>("api/reportes-movimientos", payload);
                }
                else
                {
                    await DataService.PutAsync<object>($"api/reportes-movimientos/{formModel.Id}", payload);
                }

                // esNuevo still holds the mode of this save here, so the message matches the
                // operation that was performed.
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Success,
                    Summary = L.T("common.exito"),
                    Detail = esNuevo ? L.T("reportesMovimientos.creado") : L.T("reportesMovimientos.actualizado")
                });

                // The form is hidden before reloading; LoadData handles its own errors, so a
                // failed reload shows its own message and the form stays closed.
                mostrarFormulario = false;
                await LoadData();
                
                // Refreshes the grid after the new list has been assigned; the null check covers
                // the case where no grid reference has been captured.
                if (grid != null)
                {
                    await grid.Reload();
                }
            }
            catch (Exception)
            {
                // If the POST or PUT fails, the form stays open with the entered values, so the
                // user can correct them and save again.
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("common.error"),
                    Detail = L.T("reportesMovimientos.errorGuardar")
                });
            }
            finally
            {
                // Clears the busy state on every path through the try block.
                isSaving = false;
            }
        }

        /// <summary>
        /// Asks for confirmation first; nothing is deleted unless the user confirms.
        /// </summary>
        private async Task EliminarClick(ReporteMovimientoDto item)
        {
            try
            {
                var result = await DialogService.Confirm(
                    L.T("reportesMovimientos.confirmarEliminar"),
                    L.T("reportesMovimientos.eliminar"),
                    new ConfirmOptions
                    {
                        OkButtonText = L.T("botones.eliminar"),
                        CancelButtonText = L.T("botones.cancelar")
                    });

                // Confirm returns a nullable bool, and comparing with true makes both cancel
                // (false) and a dialog closed without a choice (null) skip the deletion.
                if (result == true)
                {
                    // Deletes by the row's Id in the URL, using the item captured by that row's
                    // template.
                    await DataService.DeleteAsync($"api/reportes-movimientos/{item.Id}");
                    
                    NotificationService.Notify(new NotificationMessage
                    {
                        Severity = NotificationSeverity.Success,
                        Summary = L.T("common.exito"),
                        Detail = L.T("reportesMovimientos.eliminado")
                    });

                    // Reloads so the deleted row disappears from the list and the grid shows the
                    // refreshed data.
                    await LoadData();
                    if (grid != null)
                    {
                        await grid.Reload();
                    }
                }
            }
            catch (Exception)
            {
                // Covers failures of both the confirmation and the delete request; the list keeps
                // its previous contents.
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("common.error"),
                    Detail = L.T("reportesMovimientos.errorEliminar")
                });
            }
        }

        private void Volver()
        {
            // forceLoad false navigates inside the app without reloading the page, and replace
            // false adds a history entry, so the browser's back button returns here.
            NavigationManager.NavigateTo("/", false, false);
        }
    }
}
