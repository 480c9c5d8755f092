/*
 * Builds, in code rather than markup, a Radzen page that lists operators in a data grid and lets
 * the user add, edit and delete them through a side form. On start it awaits L.InitializeAsync and
 * checks the "Modificacion de Usuarios" permission. It then loads operators and user categories
 * through IDataService, and every successful save or delete reloads both lists and refreshes the
 * grid. Selecting a row copies it into the nested OperadorFormModel; while that model is non-null
 * the form is shown, and isEdit decides whether FormSubmit sends a PUT or a POST. On the MAUI
 * platform the add button, the delete column and the form are not rendered, so the page only lists
 * rows.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using Dalbeto.UI.Services;
using Dalbeto.Shared.Models.DTOs;

namespace Dalbeto.UI.Pages
{
    /// <summary>
    /// Served at /operadors; OnInitializedAsync navigates away before any data is fetched when the
    /// permission check fails.
    /// </summary>
    [Route("/operadors")]
    public class Operadors : ComponentBase
    {
        /// <summary>
        /// GlobalState drives the permission check and every IsMauiPlatform branch in the render
        /// tree, so the layout follows its value at each render.
        /// </summary>
        [Inject]
        private IGlobalStateService GlobalState { get; set; } = default!;
        [Inject]
        private ILocalizationService L { get; set; } = default!;
        [Inject]
        private NotificationService NotificationService { get; set; } = default!;
        [Inject]
        private DialogService DialogService { get; set; } = default!;
        [Inject]
        private NavigationManager NavigationManager { get; set; } = default!;
        [Inject]
        private IDataService DataService { get; set; } = default!;

        /// <summary>
        /// Both lists start empty, not null, so a render that runs before LoadData finishes binds
        /// the grid and dropdown to empty data. LoadData assigns new list instances instead of
        /// changing these.
        /// </summary>
        private List<OperadorDto> operadors = new();
        private List<CategoriaUsuarioDto> categoriasUsuarios = new();
        /// <summary>
        /// Set by the reference capture in BuildRenderTree once the grid has rendered. Until then
        /// it holds default!, which is why callers check it for null before calling Reload.
        /// </summary>
        private RadzenDataGrid<OperadorDto> grid0 = default!;
        /// <summary>
        /// Shows the danger alert above the form. It is set both when no category is chosen and
        /// when a save throws, and cleared at the start of each save that passes the category
        /// check.
        /// </summary>
        private bool errorVisible;
        /// <summary>
        /// Chooses PUT (true) or POST (false) in FormSubmit. The true default has no effect on its
        /// own because the form stays hidden while operador is null, and AddButtonClick sets it to
        /// false.
        /// </summary>
        private bool isEdit = true;
        /// <summary>
        /// Starts true so the grid shows its loading state from the first render; LoadData sets it
        /// back to false in its finally block.
        /// </summary>
        private bool isLoading = true;
        /// <summary>
        /// Switches the password box between masked and plain text; EditRow resets it to masked for
        /// each selected row.
        /// </summary>
        private bool mostrarClave;
        /// <summary>
        /// The model bound to the form: null hides the form, a new blank instance means add mode,
        /// and a copy of a grid row means edit mode.
        /// </summary>
        private OperadorFormModel? operador;

        /// <summary>
        /// Each OpenComponent and AddAttribute call carries a literal sequence number that Blazor's
        /// diff uses to match frames between renders. The numbers must stay unique, fixed literals,
        /// never computed or reused, including inside the conditional MAUI blocks whose frames are
        /// absent on some renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, L.T("operadores.titulo"))));
            builder.CloseComponent();

            builder.OpenComponent<RadzenStack>(3);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(stack =>
            {
                // Header row
                stack.OpenComponent<RadzenRow>(5);
                stack.AddAttribute(6, "AlignItems", AlignItems.Center);
                stack.AddAttribute(7, "ChildContent", (RenderFragment)(headerRow =>
                {
                    headerRow.OpenComponent<RadzenColumn>(8);
                    headerRow.AddAttribute(9, "Size", (int?)12);
                    headerRow.AddAttribute(10, "SizeMD", (int?)6);
                    headerRow.AddAttribute(11, "ChildContent", (RenderFragment)(titleColumn =>
                    {
                        titleColumn.OpenComponent<RadzenText>(12);
                        titleColumn.AddAttribute(13, "Text", L.T("operadores.titulo"));
                        titleColumn.AddAttribute(14, "TextStyle", TextStyle.H3);
                        titleColumn.AddAttribute(15, "TagName", TagName.H1);
                        titleColumn.AddAttribute(16, "style", "margin: 0");
                        titleColumn.CloseComponent();
                    }));
                    headerRow.CloseComponent();

                    headerRow.OpenComponent<RadzenColumn>(17);
                    headerRow.AddAttribute(18, "Size", (int?)12);
                    headerRow.AddAttribute(19, "SizeMD", (int?)6);
                    headerRow.AddAttribute(20, "ChildContent", (RenderFragment)(buttonsColumn =>
                    {
                        buttonsColumn.OpenComponent<RadzenStack>(21);
                        buttonsColumn.AddAttribute(22, "Orientation", Orientation.Horizontal);
                        buttonsColumn.AddAttribute(23, "AlignItems", AlignItems.Center);
                        buttonsColumn.AddAttribute(24, "JustifyContent", JustifyContent.End);
                        buttonsColumn.AddAttribute(25, "Gap", "0.5rem");
                        buttonsColumn.AddAttribute(26, "ChildContent", (RenderFragment)(buttons =>
                        {
                            // The add button exists only outside MAUI. Clicking it assigns a blank
                            // model to operador, which makes the form visible in add mode.
                            if (!GlobalState.IsMauiPlatform)
                            {
                                buttons.OpenComponent<RadzenButton>(27);
                                buttons.AddAttribute(28, "Icon", "add_circle_outline");
                                buttons.AddAttribute(29, "Text", L.T("botones.agregar"));
                                buttons.AddAttribute(30, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, AddButtonClick));
                                buttons.AddAttribute(31, "Variant", Variant.Flat);
                                buttons.CloseComponent();
                            }
                        }));
                        buttonsColumn.CloseComponent();
                    }));
                    headerRow.CloseComponent();
                }));
                stack.CloseComponent();

                // Content row
                stack.OpenComponent<RadzenRow>(32);
                stack.AddAttribute(33, "ChildContent", (RenderFragment)(contentRow =>
                {
                    contentRow.OpenComponent<RadzenColumn>(34);
                    // On MAUI the form column is not rendered, so the grid column takes the full
                    // 12-unit width instead of half of it.
                    contentRow.AddAttribute(35, "SizeMD", (int?)(GlobalState.IsMauiPlatform ? 12 : 6));
                    contentRow.AddAttribute(36, "ChildContent", (RenderFragment)(gridColumn =>
                    {
                        gridColumn.OpenComponent<RadzenCard>(37);
                        gridColumn.AddAttribute(38, "style", "height: 100%");
                        gridColumn.AddAttribute(39, "ChildContent", (RenderFragment)(gridCard =>
                        {
                            gridCard.OpenComponent<RadzenDataGrid<OperadorDto>>(40);
                            gridCard.AddAttribute(41, "ColumnWidth", "200px");
                            gridCard.AddAttribute(42, "AllowFiltering", false);
                            gridCard.AddAttribute(43, "FilterMode", FilterMode.SimpleWithMenu);
                            gridCard.AddAttribute(44, "AllowPaging", true);
                            gridCard.AddAttribute(45, "AllowSorting", true);
                            gridCard.AddAttribute(46, "ShowPagingSummary", true);
                            gridCard.AddAttribute(47, "PageSizeOptions", (IEnumerable<int>)new[] { 5, 10, 20, 30 });
                            // Passes the list reference held at render time. After LoadData
                            // assigns a new list, the next render hands that new instance to the
                            // grid.
                            gridCard.AddAttribute(48, "Data", (IEnumerable<OperadorDto>)operadors);
                            // EditRow is attached to row selection only outside MAUI. On MAUI no
                            // handler delegate is supplied, so selecting a row never builds a form
                            // model.
                            gridCard.AddAttribute(49, "RowSelect", EventCallback.Factory.Create<OperadorDto>(this, GlobalState.IsMauiPlatform ? null! : new Action<OperadorDto>(EditRow)));
                            gridCard.AddAttribute(50, "EmptyText", L.T("grid.sinRegistros"));
                            gridCard.AddAttribute(51, "PageSizeText", L.T("grid.itemsPorPagina"));
                            gridCard.AddAttribute(52, "PagingSummaryFormat", L.T("grid.paginaSummary"));
                            gridCard.AddAttribute(53, "AllowColumnReorder", false);
                            gridCard.AddAttribute(54, "AllowVirtualization", true);
                            gridCard.AddAttribute(55, "IsLoading", isLoading);
                            gridCard.AddAttribute(56, "Columns", (RenderFragment)(columns =>
                            {
                                columns.OpenComponent<RadzenDataGridColumn<OperadorDto>>(57);
                                // Property is a string that the grid resolves on OperadorDto by
                                // name. Renaming Nombre there breaks this column without a compile
                                // error.
                                columns.AddAttribute(58, "Property", "Nombre");
                                columns.AddAttribute(59, "Title", L.T("formularios.nombre"));
                                columns.CloseComponent();

                                if (!GlobalState.IsMauiPlatform)
                                {
                                    columns.OpenComponent<RadzenDataGridColumn<OperadorDto>>(60);
                                    columns.AddAttribute(61, "Filterable", false);
                                    columns.AddAttribute(62, "Sortable", false);
                                    columns.AddAttribute(63, "Width", "70px");
                                    columns.AddAttribute(64, "TextAlign", TextAlign.Center);
                                    // The template closure captures each row's OperadorDto, so
                                    // every delete button acts on its own row.
                                    columns.AddAttribute(65, "Template", (RenderFragment<OperadorDto>)(operadorItem => cell =>
                                    {
                                        cell.OpenComponent<RadzenButton>(66);
                                        cell.AddAttribute(67, "ButtonStyle", ButtonStyle.Danger);
                                        cell.AddAttribute(68, "Icon", "delete");
                                        cell.AddAttribute(69, "Size", ButtonSize.Medium);
                                        cell.AddAttribute(70, "Shade", Shade.Lighter);
                                        cell.AddAttribute(71, "Variant", Variant.Flat);
                                        cell.AddAttribute(72, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => GridDeleteButtonClick(args, operadorItem)));
                                        // Stops the button click from bubbling to the row, so
                                        // pressing delete does not also fire RowSelect and open
                                        // that row in the edit form.
                                        cell.AddEventStopPropagationAttribute(73, "onclick", true);
                                        cell.CloseComponent();
                                    }));
                                    columns.CloseComponent();
                                }
                            }));
                            // Stores the rendered grid instance in grid0 for the Reload calls made
                            // after saving and deleting.
                            gridCard.AddComponentReferenceCapture(74, value => grid0 = (RadzenDataGrid<OperadorDto>)value);
                            gridCard.CloseComponent();
                        }));
                        gridColumn.CloseComponent();
                    }));
                    contentRow.CloseComponent();

                    // The whole form column exists only outside MAUI, matching the missing add
                    // button and delete column there.
                    if (!GlobalState.IsMauiPlatform)
                    {
                        contentRow.OpenComponent<RadzenColumn>(75);
                        contentRow.AddAttribute(76, "SizeMD", (int?)6);
                        contentRow.AddAttribute(77, "ChildContent", (RenderFragment)(formColumn =>
                        {
                            formColumn.OpenComponent<RadzenCard>(78);
                            formColumn.AddAttribute(79, "style", "height: 100%; margin-top: 0px;");
                            formColumn.AddAttribute(80, "ChildContent", (RenderFragment)(formCard =>
                            {
                                formCard.OpenComponent<RadzenAlert>(81);
                                formCard.AddAttribute(82, "Shade", Shade.Lighter);
                                formCard.AddAttribute(83, "Variant", Variant.Flat);
                                formCard.AddAttribute(84, "Size", AlertSize.Small);
                                formCard.AddAttribute(85, "AlertStyle", AlertStyle.Danger);
                                // Bound to errorVisible. Its single message is shown both for a
                                // missing category and for a failed save.
                                formCard.AddAttribute(86, "Visible", errorVisible);
                                formCard.AddAttribute(87, "ChildContent", (RenderFragment)(alert => alert.AddContent(88, L.T("operadores.errorGuardar"))));
                                formCard.CloseComponent();

                                formCard.OpenComponent<RadzenTemplateForm<OperadorFormModel>>(89);
                                formCard.AddAttribute(90, "Data", operador);
                                // The form is visible only while operador is set. The field
                                // bindings below dereference operador with ! and rely on this
                                // condition.
                                formCard.AddAttribute(91, "Visible", operador != null);
                                // FormSubmit takes no argument and reads the operador field
                                // directly.
                                formCard.AddAttribute(92, "Submit", EventCallback.Factory.Create<OperadorFormModel>(this, FormSubmit));
                                formCard.AddAttribute(93, "ChildContent", (RenderFragment<EditContext>)(context => form =>
                                {
                                    // Nombre
                                    form.OpenComponent<RadzenRow>(94);
                                    form.AddAttribute(95, "style", "margin-bottom: 1rem");
                                    form.AddAttribute(96, "ChildContent", (RenderFragment)(nombreRow =>
                                    {
                                        nombreRow.OpenComponent<RadzenColumn>(97);
                                        nombreRow.AddAttribute(98, "SizeMD", (int?)3);
                                        nombreRow.AddAttribute(99, "ChildContent", (RenderFragment)(labelColumn =>
                                        {
                                            labelColumn.OpenComponent<RadzenLabel>(100);
                                            labelColumn.AddAttribute(101, "Text", L.T("formularios.nombre"));
                                            // Component "nombre" must match the text box Name and
                                            // the validator's Component below. These three equal
                                            // strings link the label, the input and the validation
                                            // message.
                                            labelColumn.AddAttribute(102, "Component", "nombre");
                                            labelColumn.AddAttribute(103, "style", "width: 100%");
                                            labelColumn.CloseComponent();
                                        }));
                                        nombreRow.CloseComponent();

                                        nombreRow.OpenComponent<RadzenColumn>(104);
                                        nombreRow.AddAttribute(105, "SizeMD", (int?)9);
                                        nombreRow.AddAttribute(106, "ChildContent", (RenderFragment)(inputColumn =>
                                        {
                                            inputColumn.OpenComponent<RadzenTextBox>(107);
                                            inputColumn.AddAttribute(108, "style", "display: block; width: 100%");
                                            inputColumn.AddAttribute(109, "Name", "nombre");
                                            inputColumn.AddAttribute(110, "Value", operador!.Nombre);
                                            inputColumn.AddAttribute(111, "ValueChanged", EventCallback.Factory.Create<string>(this, value => operador!.Nombre = value));
                                            // Identifies operador.Nombre to the form's
                                            // EditContext, so the field's validation state is
                                            // tracked against the right property.
                                            inputColumn.AddAttribute(112, "ValueExpression", (Expression<Func<string>>)(() => operador!.Nombre));
                                            inputColumn.CloseComponent();

                                            inputColumn.OpenComponent<RadzenRequiredValidator>(113);
                                            inputColumn.AddAttribute(114, "Text", L.T("formularios.requerido"));
                                            inputColumn.AddAttribute(115, "Component", "nombre");
                                            inputColumn.CloseComponent();
                                        }));
                                        nombreRow.CloseComponent();
                                    }));
                                    form.CloseComponent();

                                    // Clave
                                    form.OpenComponent<RadzenRow>(116);
                                    form.AddAttribute(117, "style", "margin-bottom: 1rem");
                                    form.AddAttribute(118, "ChildContent", (RenderFragment)(claveRow =>
                                    {
                                        claveRow.OpenComponent<RadzenColumn>(119);
                                        claveRow.AddAttribute(120, "SizeMD", (int?)3);
                                        claveRow.AddAttribute(121, "ChildContent", (RenderFragment)(labelColumn =>
                                        {
                                            labelColumn.OpenComponent<RadzenLabel>(122);
                                            labelColumn.AddAttribute(123, "Text", L.T("operadores.contrasena"));
                                            labelColumn.AddAttribute(124, "Component", "clave");
                                            labelColumn.AddAttribute(125, "style", "width: 100%");
                                            labelColumn.CloseComponent();
                                        }));
                                        claveRow.CloseComponent();

                                        claveRow.OpenComponent<RadzenColumn>(126);
                                        claveRow.AddAttribute(127, "SizeMD", (int?)9);
                                        claveRow.AddAttribute(128, "ChildContent", (RenderFragment)(inputColumn =>
                                        {
                                            inputColumn.OpenComponent<RadzenStack>(129);
                                            inputColumn.AddAttribute(130, "Orientation", Orientation.Horizontal);
                                            inputColumn.AddAttribute(131, "Gap", "0.5rem");
                                            inputColumn.AddAttribute(132, "Style", "width: 100%");
                                            inputColumn.AddAttribute(133, "ChildContent", (RenderFragment)(claveStack =>
                                            {
                                                claveStack.OpenComponent<RadzenTextBox>(134);
                                                claveStack.AddAttribute(135, "style", "display: block; flex: 1");
                                                claveStack.AddAttribute(136, "Name", "clave");
                                                // Switches the input between masked and plain text
                                                // according to mostrarClave; the eye button's icon
                                                // below follows the same flag.
                                                claveStack.AddAttribute(137, "type", mostrarClave ? "text" : "password");
                                                claveStack.AddAttribute(138, "Value", operador!.Clave);
                                                claveStack.AddAttribute(139, "ValueChanged", EventCallback.Factory.Create<string>(this, value => operador!.Clave = value));
                                                claveStack.AddAttribute(140, "ValueExpression", (Expression<Func<string>>)(() => operador!.Clave));
                                                claveStack.CloseComponent();

                                                claveStack.OpenComponent<RadzenButton>(141);
                                                claveStack.AddAttribute(142, "Icon", mostrarClave ? "visibility_off" : "visibility");
                                                claveStack.AddAttribute(143, "ButtonStyle", ButtonStyle.Light);
                                                claveStack.AddAttribute(144, "Variant", Variant.Flat);
                                                claveStack.AddAttribute(145, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleMostrarClave));
                                                claveStack.AddAttribute(146, "Size", ButtonSize.Medium);
                                                claveStack.AddAttribute(147, "Style", "min-width: 40px");
                                                claveStack.CloseComponent();
                                            }));
                                            inputColumn.CloseComponent();

                                            // The validator names "clave", the Name given to the
                                            // text box inside the stack, so nesting the box in the
                                            // stack does not break the link.
                                            inputColumn.OpenComponent<RadzenRequiredValidator>(148);
                                            inputColumn.AddAttribute(149, "Text", L.T("formularios.requerido"));
                                            inputColumn.AddAttribute(150, "Component", "clave");
                                            inputColumn.CloseComponent();
                                        }));
                                        claveRow.CloseComponent();
                                    }));
                                    form.CloseComponent();

                                    // Categoria
                                    form.OpenComponent<RadzenRow>(151);
                                    form.AddAttribute(152, "style", "margin-bottom: 1rem");
                                    form.AddAttribute(153, "ChildContent", (RenderFragment)(categoriaRow =>
                                    {
                                        categoriaRow.OpenComponent<RadzenColumn>(154);
                                        categoriaRow.AddAttribute(155, "SizeMD", (int?)3);
                                        categoriaRow.AddAttribute(156, "ChildContent", (RenderFragment)(labelColumn =>
                                        {
                                            labelColumn.OpenComponent<RadzenLabel>(157);
                                            labelColumn.AddAttribute(158, "Text", L.T("operadores.categoria"));
                                            labelColumn.AddAttribute(159, "style", "width: 100%");
                                            labelColumn.CloseComponent();
                                        }));
                                        categoriaRow.CloseComponent();

                                        categoriaRow.OpenComponent<RadzenColumn>(160);
                                        categoriaRow.AddAttribute(161, "SizeMD", (int?)9);
                                        categoriaRow.AddAttribute(162, "ChildContent", (RenderFragment)(inputColumn =>
                                        {
                                            // The value is a long category Id, and no required
                                            // validator is attached to this control. FormSubmit
                                            // therefore checks for the default value 0 itself.
                                            inputColumn.OpenComponent<RadzenDropDownDataGrid<long>>(163);
                                            // ValueProperty and TextProperty are resolved by name
                                            // on CategoriaUsuarioDto, so its Id and Nombre
                                            // properties must keep these names.
                                            inputColumn.AddAttribute(164, "ValueProperty", "Id");
                                            inputColumn.AddAttribute(165, "TextProperty", "Nombre");
                                            inputColumn.AddAttribute(166, "Data", (System.Collections.IEnumerable)categoriasUsuarios);
                                            inputColumn.AddAttribute(167, "Style", "width: 75%");
                                            inputColumn.AddAttribute(168, "SearchTextPlaceholder", L.T("formularios.buscar"));
                                            inputColumn.AddAttribute(169, "AllowVirtualization", true);
                                            inputColumn.AddAttribute(170, "Value", operador!.Categoria);
                                            inputColumn.AddAttribute(171, "ValueChanged", EventCallback.Factory.Create<long>(this, value => operador!.Categoria = value));
                                            inputColumn.AddAttribute(172, "ValueExpression", (Expression<Func<long>>)(() => operador!.Categoria));
                                            inputColumn.AddAttribute(173, "Columns", (RenderFragment)(dropDownColumns =>
                                            {
                                                dropDownColumns.OpenComponent<RadzenDropDownDataGridColumn>(174);
                                                dropDownColumns.AddAttribute(175, "Property", "Nombre");
                                                dropDownColumns.AddAttribute(176, "Title", L.T("operadores.categoria"));
                                                dropDownColumns.CloseComponent();
                                            }));
                                            inputColumn.CloseComponent();

                                            inputColumn.OpenComponent<RadzenButton>(177);
                                            inputColumn.AddAttribute(178, "Text", "...");
                                            // Leads to the categories page; any unsaved edits in
                                            // the form are lost when the page is left.
                                            inputColumn.AddAttribute(179, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, Button2Click));
                                            inputColumn.CloseComponent();
                                        }));
                                        categoriaRow.CloseComponent();
                                    }));
                                    form.CloseComponent();

                                    // Buttons
                                    form.OpenComponent<RadzenStack>(180);
                                    form.AddAttribute(181, "Orientation", Orientation.Horizontal);
                                    form.AddAttribute(182, "AlignItems", AlignItems.Center);
                                    form.AddAttribute(183, "JustifyContent", JustifyContent.End);
                                    form.AddAttribute(184, "Gap", "0.5rem");
                                    form.AddAttribute(185, "ChildContent", (RenderFragment)(formButtons =>
                                    {
                                        formButtons.OpenComponent<RadzenButton>(186);
                                        formButtons.AddAttribute(187, "ButtonStyle", ButtonStyle.Primary);
                                        // A submit-type button triggers the form's Submit
                                        // callback, FormSubmit, rather than a Click handler.
                                        formButtons.AddAttribute(188, "ButtonType", ButtonType.Submit);
                                        formButtons.AddAttribute(189, "Icon", "save");
                                        formButtons.AddAttribute(190, "Text", L.T("botones.guardar"));
                                        formButtons.AddAttribute(191, "Variant", Variant.Flat);
                                        formButtons.CloseComponent();

                                        formButtons.OpenComponent<RadzenButton>(192);
                                        formButtons.AddAttribute(193, "ButtonStyle", ButtonStyle.Light);
                                        formButtons.AddAttribute(194, "Text", L.T("common.cancelar"));
                                        formButtons.AddAttribute(195, "Variant", Variant.Flat);
                                        formButtons.AddAttribute(196, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelButtonClick));
                                        formButtons.AddAttribute(197, "Visible", false);
                                        formButtons.CloseComponent();
                                    }));
                                    form.CloseComponent();
                                }));
                                formCard.CloseComponent();
                            }));
                            formColumn.CloseComponent();
                        }));
                        contentRow.CloseComponent();
                    }
                }));
                stack.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// The permission check runs after L.InitializeAsync completes. A user without the
        /// permission is redirected and the method returns early, so LoadData is never called for
        /// that user.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await L.InitializeAsync();

            if (!GlobalState.TienePermiso("Modificacion de Usuarios"))
            {
                // With forceLoad false and replace false, navigation stays inside the app and adds
                // a history entry.
                NavigationManager.NavigateTo("/no-autorizado", false, false);
                return;
            }

            await LoadData();
        }

        /// <summary>
        /// Fetches operators and then categories in sequence, and a null response becomes an empty
        /// list so the bound data is never null. If the first call throws, the categories request
        /// is skipped and both fields keep their previous lists while a notification reports the
        /// failure.
        /// </summary>
        private async Task LoadData()
        {
            try
            {
                isLoading = true;

                // Load operadores
                var operadoresResult = await DataService.GetAsync<List<OperadorDto>>("api/operadores");
                operadors = operadoresResult ?? new List<OperadorDto>();

                // Load categorias
                var categoriasResult = await DataService.GetAsync<List<CategoriaUsuarioDto>>("api/operadores/categorias");
                categoriasUsuarios = categoriasResult ?? new List<CategoriaUsuarioDto>();
            }
            catch (Exception ex)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("common.error"),
                    Detail = L.T("operadores.errorCargar")
                });
            }
            finally
            {
                // Runs after both success and failure, so the grid never stays stuck in its
                // loading state.
                isLoading = false;
            }
        }

        /// <summary>
        /// Enters add mode with a blank model: empty Nombre and Clave, Categoria 0 and null ids. If
        /// the user submits without choosing a category, FormSubmit stops the save.
        /// </summary>
        void AddButtonClick(MouseEventArgs args)
        {
            isEdit = false;
            operador = new OperadorFormModel();
        }

        /// <summary>
        /// Copies the selected row into a new form model instead of binding the row itself, so
        /// typing in the form does not change the grid's data until a save reloads it. A null
        /// Nombre or Clave becomes an empty string, so the text boxes and required validators
        /// always receive a string.
        /// </summary>
        void EditRow(OperadorDto args)
        {
            isEdit = true;
            mostrarClave = false;
            operador = new OperadorFormModel
            {
                Id = args.Id,
                Nombre = args.Nombre ?? "",
                Clave = args.Clave ?? "",
                Categoria = args.Categoria,
                IdCliente = args.IdCliente,
                IdListaPrecios = args.IdListaPrecios,
                IdPv = args.IdPv,
                IdDeposito = args.IdDeposito,
                IdMoneda = args.IdMoneda,
                IdMovimientoAsociado = args.IdMovimientoAsociado,
                Tema = args.Tema,
                Baja = args.Baja
            };
        }

        /// <summary>
        /// Asks for confirmation first. Confirm returns a nullable bool and only an explicit true
        /// proceeds, so closing the dialog counts as a cancel. After the DELETE (for Id 7 the URL
        /// is api/operadores/7) both lists reload and the grid refreshes; a failing request shows
        /// an error notification.
        /// </summary>
        async Task GridDeleteButtonClick(MouseEventArgs args, OperadorDto operadorItem)
        {
            try
            {
                if (await DialogService.Confirm(L.T("operadores.confirmarEliminar"), L.T("operadores.eliminarRegistro"), new ConfirmOptions { CancelButtonText = L.T("common.cancelar"), OkButtonText = L.T("common.ok") }) == true)
                {
                    await DataService.DeleteAsync($"api/operadores/{operadorItem.Id}");
                    await LoadData();

                    // grid0 is null only if the grid has never rendered, in which case there is
                    // nothing to refresh.
                    if (grid0 != null)
                    {
                        await grid0.Reload();
                    }
                }
            }
            catch (Exception ex)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("common.error"),
                    Detail = L.T("operadores.errorEliminar")
                });
            }
        }

        /// <summary>
        /// Runs from the form's Submit callback. A missing model returns at once. Categoria 0 means
        /// no category was picked, so the alert is shown and no request is made.
        /// </summary>
        async Task FormSubmit()
        {
            if (operador == null) return;

            // Validate category selection
            if (operador.Categoria == 0)
            {
                errorVisible = true;
                return;
            }

            try
            {
                errorVisible = false;

                if (isEdit)
                {
                    // The update sends every form field, including Id and Baja. The id also goes
                    // in the route; for Id 7 the PUT targets api/operadores/7.
                    var updateDto = new OperadorUpdateDto
                    {
                        Id = operador.Id,
                        Nombre = operador.Nombre,
                        Clave = operador.Clave,
                        Categoria = operador.Categoria,
                        IdCliente = operador.IdCliente,
                        IdListaPrecios = operador.IdListaPrecios,
                        IdPv = operador.IdPv,
                        IdDeposito = operador.IdDeposito,
                        IdMoneda = operador.IdMoneda,
                        IdMovimientoAsociado = operador.IdMovimientoAsociado,
                        Tema = operador.Tema,
                        Baja = operador.Baja
                    };

                    await DataService.PutAsync<object>($"api/operadores/{operador.Id}", updateDto);
                }
                else
                {
                    // The create request leaves out Id and Baja. The other id fields pass through
                    // unchanged, which means null for a model built by AddButtonClick.
                    var createDto = new OperadorCreateDto
                    {
                        Nombre = operador.Nombre,
                        Clave = operador.Clave,
                        Categoria = operador.Categoria,
                        IdCliente = operador.IdCliente,
                        IdListaPrecios = operador.IdListaPrecios,
                        IdPv = operador.IdPv,
                        IdDeposito = operador.IdDeposito,
                        IdMoneda = operador.IdMoneda,
                        IdMovimientoAsociado = operador.IdMovimientoAsociado,
                        Tema = operador.Tema
                    };

                    await DataService.PostAsync<object>("api/operadores", createDto);
                    // Only a create closes the form. After an update operador stays set, so the
                    // edited values remain on screen in edit mode.
                    operador = null;
                }

                // Reloads both lists so the grid shows the saved row, then refreshes grid0 if it
                // exists.
                await LoadData();

                if (grid0 != null)
                {
                    await grid0.Reload();
                }
            }
            catch (Exception ex)
            {
                // A failed request shows the alert and leaves operador unchanged, so the user can
                // retry without retyping.
                errorVisible = true;
            }
        }

        /// <summary>
        /// Clearing operador hides the form and discards its edits without sending anything.
        /// </summary>
        void CancelButtonClick(MouseEventArgs args)
        {
            operador = null;
        }

        void Button2Click(MouseEventArgs args)
        {
            NavigationManager.NavigateTo("/categorias-usuarios", false, false);
        }

        /// <summary>
        /// Only flips the flag; the next render swaps the input type and the button icon.
        /// </summary>
        void ToggleMostrarClave(MouseEventArgs args)
        {
            mostrarClave = !mostrarClave;
        }

        /// <summary>
        /// Mutable model bound by the form. Nombre and Clave default to empty strings for the text
        /// boxes, and Categoria is a non-null long whose default 0 FormSubmit treats as no
        /// selection. The nullable ids, Tema and Baja have no inputs on this page; on edit they
        /// carry the row's values through, and on create they stay null.
        /// </summary>
        public class OperadorFormModel
        {
            public long Id { get; set; }
            public string Nombre { get; set; } = "";
            public string Clave { get; set; } = "";
            public long Categoria { get; set; }
            public long? IdCliente { get; set; }
            public long? IdListaPrecios { get; set; }
            public long? IdPv { get; set; }
            public long? IdDeposito { get; set; }
            public long? IdMoneda { get; set; }
            public long? IdMovimientoAsociado { get; set; }
            public string? Tema { get; set; }
            public bool? Baja { get; set; }
        }
    }
}
