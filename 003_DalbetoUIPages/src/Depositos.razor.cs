/*
 * Renders a page that lists `DepositoDto` records in a Radzen grid beside a form for adding or
 * editing one record's name, with a delete button on each row. The render tree is built by hand in
 * `BuildRenderTree`, and the data comes from `IDataService` under "api/depositos": it is loaded
 * once at start and again after every successful save or delete. The nullable `deposito` form
 * model is the main shared state, since a non-null value shows the form and null hides it, while
 * `isEdit` decides whether a submit sends PUT or POST. When `GlobalState.IsMauiPlatform` is true,
 * the add button, delete column and form content are left out and row selection is ignored, so the
 * page only lists records there.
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

namespace Dalbeto.UI.Pages;

/// <summary>
/// The page is served at "/depositos" and derives straight from `ComponentBase`, so all markup
/// comes from the `BuildRenderTree` override below rather than from a template.
/// </summary>
[Route("/depositos")]
public class Depositos : ComponentBase
{
    [Inject]
    private IGlobalStateService GlobalState { get; set; } = default!;

    [Inject]
    private ILocalizationService L { get; set; } = default!;

    [Inject]
    private NotificationService NotificationService { get; set; } = default!;

    [Inject]
    private DialogService DialogService { get; set; } = default!;

    [Inject]
    private IDataService DataService { get; set; } = default!;

    /// <summary>
    /// `LoadData` replaces this list outright instead of changing it in place, and the grid's
    /// `Data` parameter is read from the field on each render, so the next render after a load
    /// hands the grid the new list.
    /// </summary>
    private List<DepositoDto> depositos = new List<DepositoDto>();
    /// <summary>
    /// Filled in by the reference capture on the grid, so it stays null until the grid has rendered
    /// once; every caller checks for null before calling `Reload`.
    /// </summary>
    private RadzenDataGrid<DepositoDto>? grid0;
    /// <summary>
    /// Only `FormSubmit` reads this, and `deposito` can only become non-null through
    /// `AddButtonClick` (which sets false) or `EditRow` (which sets true), so the initial `true`
    /// never decides a submit.
    /// </summary>
    private bool isEdit = true;
    /// <summary>
    /// Controls the danger alert above the form; `FormSubmit` clears it at the start of each
    /// attempt and sets it when saving throws.
    /// </summary>
    private bool errorVisible;
    /// <summary>
    /// Starts true so the grid shows its loading state before the first fetch in
    /// `OnInitializedAsync` has finished.
    /// </summary>
    private bool isLoading = true;
    /// <summary>
    /// Holds the record being edited or created; null means no form is shown. It is always a fresh
    /// object, never the grid's own row, so typing does not change the list until a save and
    /// reload.
    /// </summary>
    private DepositoFormModel? deposito;

    /// <summary>
    /// The sequence numbers passed to the builder are constants the renderer uses to match elements
    /// between renders, so each must stay unique and fixed for its position even inside conditional
    /// branches. The layout is a header row (title and add button) above a content row split into a
    /// grid half and a form half.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        // Sets the browser document title to the same localized text used as the visible heading
        // below.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, L.T("depositos.titulo"))));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n");

        builder.OpenComponent<RadzenStack>(4);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(page =>
        {
            page.OpenComponent<RadzenRow>(6);
            page.AddComponentParameter(7, "AlignItems", AlignItems.Center);
            page.AddAttribute(8, "ChildContent", (RenderFragment)(header =>
            {
                header.OpenComponent<RadzenColumn>(9);
                header.AddComponentParameter(10, "Size", (int?)12);
                header.AddComponentParameter(11, "SizeMD", (int?)6);
                header.AddAttribute(12, "ChildContent", (RenderFragment)(titleColumn =>
                {
                    titleColumn.OpenComponent<RadzenText>(13);
                    titleColumn.AddComponentParameter(14, "Text", L.T("depositos.titulo"));
                    titleColumn.AddComponentParameter(15, "TextStyle", TextStyle.H3);
                    titleColumn.AddComponentParameter(16, "TagName", TagName.H1);
                    titleColumn.AddComponentParameter(17, "style", "margin: 0");
                    titleColumn.CloseComponent();
                }));
                header.CloseComponent();
                header.AddMarkupContent(18, "\r\n        ");

                header.OpenComponent<RadzenColumn>(19);
                header.AddComponentParameter(20, "Size", (int?)12);
                header.AddComponentParameter(21, "SizeMD", (int?)6);
                header.AddAttribute(22, "ChildContent", (RenderFragment)(buttonColumn =>
                {
                    buttonColumn.OpenComponent<RadzenStack>(23);
                    buttonColumn.AddComponentParameter(24, "Orientation", Orientation.Horizontal);
                    buttonColumn.AddComponentParameter(25, "AlignItems", AlignItems.Center);
                    buttonColumn.AddComponentParameter(26, "JustifyContent", JustifyContent.End);
                    buttonColumn.AddComponentParameter(27, "Gap", "0.5rem");
                    buttonColumn.AddAttribute(28, "ChildContent", (RenderFragment)(buttons =>
                    {
                        // The add button is emitted only outside MAUI, which makes
                        // `AddButtonClick` reachable only there.
                        if (!GlobalState.IsMauiPlatform)
                        {
                            buttons.OpenComponent<RadzenButton>(29);
                            buttons.AddComponentParameter(30, "Icon", "add_circle_outline");
                            buttons.AddComponentParameter(31, "Text", L.T("botones.agregar"));
                            buttons.AddComponentParameter(32, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, AddButtonClick));
                            buttons.AddComponentParameter(33, "Variant", Variant.Flat);
                            buttons.CloseComponent();
                        }
                    }));
                    buttonColumn.CloseComponent();
                }));
                header.CloseComponent();
            }));
            page.CloseComponent();
            page.AddMarkupContent(34, "\r\n    ");

            page.OpenComponent<RadzenRow>(35);
            page.AddAttribute(36, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<RadzenColumn>(37);
                content.AddComponentParameter(38, "SizeMD", (int?)6);
                content.AddAttribute(39, "ChildContent", (RenderFragment)(gridColumn =>
                {
                    gridColumn.OpenComponent<RadzenCard>(40);
                    gridColumn.AddComponentParameter(41, "style", "height: 100%");
                    gridColumn.AddAttribute(42, "ChildContent", (RenderFragment)(card =>
                    {
                        // Paging, sorting and filtering are all switched off and virtualization is
                        // on, so the whole loaded list is bound and only visible rows are
                        // materialized as the user scrolls.
                        card.OpenComponent<RadzenDataGrid<DepositoDto>>(43);
                        card.AddComponentParameter(44, "ColumnWidth", "200px");
                        card.AddComponentParameter(45, "AllowFiltering", false);
                        card.AddComponentParameter(46, "FilterMode", FilterMode.SimpleWithMenu);
                        card.AddComponentParameter(47, "AllowPaging", false);
                        card.AddComponentParameter(48, "AllowSorting", false);
                        card.AddComponentParameter(49, "ShowPagingSummary", true);
                        card.AddComponentParameter(50, "PageSizeOptions", (IEnumerable<int>)new[] { 5, 10, 20, 30 });
                        card.AddComponentParameter(51, "Data", (IEnumerable<DepositoDto>)depositos);
                        // Selecting a row calls `EditRow` with that row's DTO, which loads it into
                        // the form in edit mode.
                        card.AddComponentParameter(52, "RowSelect", EventCallback.Factory.Create<DepositoDto>(this, EditRow));
                        card.AddComponentParameter(53, "EmptyText", L.T("grid.sinRegistros"));
                        card.AddComponentParameter(54, "PagingSummaryFormat", L.T("grid.paginaSummary"));
                        card.AddComponentParameter(55, "PageSizeText", L.T("grid.itemsPorPagina"));
                        card.AddComponentParameter(56, "AllowVirtualization", true);
                        // Passed on every render; because `LoadData` flips `isLoading` around its
                        // await, the grid shows the loading state while a reload triggered by
                        // delete or save is in flight.
                        card.AddComponentParameter(57, "IsLoading", isLoading);
                        card.AddAttribute(58, "Columns", (RenderFragment)(columns =>
                        {
                            columns.OpenComponent<RadzenDataGridColumn<DepositoDto>>(59);
                            columns.AddComponentParameter(60, "Property", "Nombre");
                            columns.AddComponentParameter(61, "Title", L.T("formularios.nombre"));
                            columns.CloseComponent();

                            if (!GlobalState.IsMauiPlatform)
                            {
                                columns.OpenComponent<RadzenDataGridColumn<DepositoDto>>(62);
                                columns.AddComponentParameter(63, "Filterable", false);
                                columns.AddComponentParameter(64, "Sortable", false);
                                columns.AddComponentParameter(65, "Width", "70px");
                                columns.AddComponentParameter(66, "TextAlign", TextAlign.Center);
                                // The template builds one cell per row and closes over
                                // `depositoItem`, so each delete button passes its own row to
                                // `GridDeleteButtonClick`.
                                columns.AddAttribute(67, "Template", (RenderFragment<DepositoDto>)(depositoItem => cell =>
                                {
                                    cell.OpenComponent<RadzenButton>(68);
                                    cell.AddComponentParameter(69, "ButtonStyle", ButtonStyle.Danger);
                                    cell.AddComponentParameter(70, "Icon", "delete");
                                    cell.AddComponentParameter(71, "Size", ButtonSize.Medium);
                                    cell.AddComponentParameter(72, "Shade", Shade.Default);
                                    cell.AddComponentParameter(73, "Variant", Variant.Flat);
                                    cell.AddComponentParameter(74, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => GridDeleteButtonClick(args, depositoItem)));
                                    // Stopping propagation of the click keeps it from reaching the
                                    // grid row as well, which would otherwise also fire
                                    // `RowSelect` and open the row being deleted in the edit form.
                                    cell.AddEventStopPropagationAttribute(75, "onclick", true);
                                    cell.CloseComponent();
                                }));
                                columns.CloseComponent();
                            }
                        }));
                        // Captures the grid instance so the delete and save handlers can call
                        // `Reload` on it after refreshing `depositos`.
                        card.AddComponentReferenceCapture(76, value => grid0 = (RadzenDataGrid<DepositoDto>)value);
                        card.CloseComponent();
                    }));
                    gridColumn.CloseComponent();
                }));
                content.CloseComponent();
                content.AddMarkupContent(77, "\r\n        ");

                content.OpenComponent<RadzenColumn>(78);
                content.AddComponentParameter(79, "SizeMD", (int?)6);
                content.AddAttribute(80, "ChildContent", (RenderFragment)(formColumn =>
                {
                    // On MAUI the column itself is still emitted, keeping the two-column layout,
                    // but it has no content.
                    if (!GlobalState.IsMauiPlatform)
                    {
                        formColumn.OpenComponent<RadzenCard>(81);
                        formColumn.AddComponentParameter(82, "style", "height: 100%; margin-top: 0px;");
                        formColumn.AddAttribute(83, "ChildContent", (RenderFragment)(card =>
                        {
                            card.OpenComponent<RadzenAlert>(84);
                            card.AddComponentParameter(85, "Shade", Shade.Default);
                            card.AddComponentParameter(86, "Variant", Variant.Flat);
                            card.AddComponentParameter(87, "Size", AlertSize.Small);
                            card.AddComponentParameter(88, "AlertStyle", AlertStyle.Danger);
                            card.AddComponentParameter(89, "Visible", errorVisible);
                            // The alert text is a single fixed message for any save failure; no
                            // details from the exception are shown.
                            card.AddAttribute(90, "ChildContent", (RenderFragment)(alert => alert.AddContent(91, L.T("depositos.errorGuardar"))));
                            card.CloseComponent();
                            card.AddMarkupContent(92, "\r\n                    ");

                            card.OpenComponent<RadzenTemplateForm<DepositoFormModel>>(93);
                            // The form is bound to `deposito` and shown only while it is non-null,
                            // which is what `AddButtonClick`, `EditRow`, and the null assignment
                            // after a successful save use to open and close it.
                            card.AddComponentParameter(94, "Data", deposito);
                            card.AddComponentParameter(95, "Visible", deposito != null);
                            // The form invokes `FormSubmit` only after its validators pass, so the
                            // required check on "nombre" gates every POST and PUT.
                            card.AddComponentParameter(96, "Submit", EventCallback.Factory.Create<DepositoFormModel>(this, FormSubmit));
                            card.AddAttribute(97, "ChildContent", (RenderFragment<EditContext>)(context => form =>
                            {
                                form.OpenComponent<RadzenRow>(98);
                                form.AddComponentParameter(99, "style", "margin-bottom: 1rem");
                                form.AddAttribute(100, "ChildContent", (RenderFragment)(row =>
                                {
                                    row.OpenComponent<RadzenColumn>(101);
                                    row.AddComponentParameter(102, "SizeMD", (int?)3);
                                    row.AddAttribute(103, "ChildContent", (RenderFragment)(labelColumn =>
                                    {
                                        labelColumn.OpenComponent<RadzenLabel>(104);
                                        labelColumn.AddComponentParameter(105, "Text", L.T("formularios.nombre"));
                                        // The "nombre" component name ties this label to the text
                                        // box named "nombre" below, and the required validator
                                        // refers to the same name.
                                        labelColumn.AddComponentParameter(106, "Component", "nombre");
                                        labelColumn.AddComponentParameter(107, "style", "width: 100%");
                                        labelColumn.CloseComponent();
                                    }));
                                    row.CloseComponent();
                                    row.AddMarkupContent(108, "\r\n                            ");

                                    row.OpenComponent<RadzenColumn>(109);
                                    row.AddComponentParameter(110, "SizeMD", (int?)9);
                                    row.AddAttribute(111, "ChildContent", (RenderFragment)(inputColumn =>
                                    {
                                        inputColumn.OpenComponent<RadzenTextBox>(112);
                                        inputColumn.AddComponentParameter(113, "style", "display: block; width: 100%");
                                        inputColumn.AddComponentParameter(114, "Name", "nombre");
                                        // Value, `ValueChanged` and `ValueExpression` together act
                                        // as a hand-written two-way binding: typed text is written
                                        // back into `deposito.Nombre`, and the expression tells
                                        // the form's `EditContext` which field is being validated.
                                        inputColumn.AddComponentParameter(115, "Value", deposito!.Nombre);
                                        inputColumn.AddComponentParameter(116, "ValueChanged", EventCallback.Factory.Create<string>(this, value => deposito!.Nombre = value));
                                        inputColumn.AddComponentParameter(117, "ValueExpression", (Expression<Func<string>>)(() => deposito!.Nombre));
                                        inputColumn.CloseComponent();
                                        inputColumn.AddMarkupContent(118, "\r\n                                ");

                                        // Rejects an empty name; after Add the model starts with
                                        // `Nombre` set to "", so a save is blocked until something
                                        // is typed.
                                        inputColumn.OpenComponent<RadzenRequiredValidator>(119);
                                        inputColumn.AddComponentParameter(120, "Component", "nombre");
                                        inputColumn.AddComponentParameter(121, "Text", L.T("formularios.requerido"));
                                        inputColumn.CloseComponent();
                                    }));
                                    row.CloseComponent();
                                }));
                                form.CloseComponent();
                                form.AddMarkupContent(122, "\r\n                        ");

                                form.OpenComponent<RadzenStack>(123);
                                form.AddComponentParameter(124, "Orientation", Orientation.Horizontal);
                                form.AddComponentParameter(125, "AlignItems", AlignItems.Center);
                                form.AddComponentParameter(126, "JustifyContent", JustifyContent.End);
                                form.AddComponentParameter(127, "Gap", "0.5rem");
                                form.AddAttribute(128, "ChildContent", (RenderFragment)(actions =>
                                {
                                    actions.OpenComponent<RadzenButton>(129);
                                    actions.AddComponentParameter(130, "ButtonStyle", ButtonStyle.Primary);
                                    // Being a submit button, it has no click handler of its own;
                                    // pressing it submits the surrounding template form and runs
                                    // the validation path.
                                    actions.AddComponentParameter(131, "ButtonType", ButtonType.Submit);
                                    actions.AddComponentParameter(132, "Icon", "save");
                                    actions.AddComponentParameter(133, "Text", L.T("botones.guardar"));
                                    actions.AddComponentParameter(134, "Variant", Variant.Flat);
                                    actions.CloseComponent();
                                    actions.AddMarkupContent(135, "\r\n                            ");

                                    actions.OpenComponent<RadzenButton>(136);
                                    actions.AddComponentParameter(137, "ButtonStyle", ButtonStyle.Light);
                                    actions.AddComponentParameter(138, "Text", L.T("common.cancelar"));
                                    actions.AddComponentParameter(139, "Variant", Variant.Flat);
                                    actions.AddComponentParameter(140, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelButtonClick));
                                    actions.AddComponentParameter(141, "Visible", false);
                                    actions.CloseComponent();
                                }));
                                form.CloseComponent();
                            }));
                            card.CloseComponent();
                        }));
                        formColumn.CloseComponent();
                    }
                }));
                content.CloseComponent();
            }));
            page.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Localization is initialized before the data load, so the error notification texts that
    /// `LoadData` may show come from an initialized service.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await L.InitializeAsync();
        await LoadData();
    }

    /// <summary>
    /// Any exception from the fetch becomes an error notification and leaves the previous
    /// `depositos` list in place, while a null response becomes an empty list. The `finally` block
    /// always clears `isLoading`. Nothing here calls `StateHasChanged`; the re-render comes from
    /// the lifecycle method or event handler awaiting this call once it completes.
    /// </summary>
    private async Task LoadData()
    {
        try
        {
            isLoading = true;
            var response = await DataService.GetAsync<List<DepositoDto>>("api/depositos");
            depositos = response ?? new List<DepositoDto>();
        }
        catch (Exception)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("depositos.errorCargar")
            });
        }
        finally
        {
            isLoading = false;
        }
    }

    /// <summary>
    /// Opens an empty form in create mode: `Id` is 0, `Nombre` is "" and `Baja` is null, and
    /// `isEdit` false makes `FormSubmit` POST.
    /// </summary>
    void AddButtonClick(MouseEventArgs args)
    {
        isEdit = false;
        deposito = new DepositoFormModel();
    }

    /// <summary>
    /// Row selection still fires on MAUI, so this early return is what keeps the form from being
    /// opened there.
    /// </summary>
    void EditRow(DepositoDto args)
    {
        if (GlobalState.IsMauiPlatform) return;

        // Copies the row's fields into a new form model, turning a null `Nombre` into "" so the
        // text box and required validator get a string; `Baja` is carried over unchanged for the
        // later PUT.
        isEdit = true;
        deposito = new DepositoFormModel
        {
            Id = args.Id,
            Nombre = args.Nombre ?? "",
            Baja = args.Baja
        };
    }

    /// <summary>
    /// Asks for confirmation, then deletes by id and refreshes both the list and the grid. An
    /// exception from the dialog, the delete or the grid reload produces the "eliminar"
    /// notification; a failed list load is already caught inside `LoadData` and reports its own
    /// "cargar" message instead.
    /// </summary>
    async Task GridDeleteButtonClick(MouseEventArgs args, DepositoDto depositoItem)
    {
        try
        {
            var confirmResult = await DialogService.Confirm(
                L.T("depositos.confirmarEliminar"),
                L.T("depositos.eliminarRegistro"),
                new ConfirmOptions
                {
                    CancelButtonText = L.T("common.cancelar"),
                    OkButtonText = L.T("common.ok")
                });

            // `Confirm` returns a nullable bool, and null is treated the same as a refusal, so
            // only an explicit OK deletes.
            if (confirmResult ?? false)
            {
                // For a row with `Id` 7 this sends DELETE to "api/depositos/7".
                await DataService.DeleteAsync($"api/depositos/{depositoItem.Id}");
                await LoadData();
                if (grid0 != null)
                    await grid0.Reload();
            }
        }
        catch (Exception)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("depositos.errorEliminar")
            });
        }
    }

    /// <summary>
    /// Returns early when no form model is present, so a stray submit with no open form sends
    /// nothing.
    /// </summary>
    async Task FormSubmit()
    {
        if (deposito == null) return;

        try
        {
            errorVisible = false;
            // Edit mode sends a PUT to "api/depositos/{Id}" carrying `Id`, `Nombre` and `Baja`;
            // for example, editing `Id` 7 targets "api/depositos/7". Create mode POSTs to
            // "api/depositos" with only `Nombre`, so `Baja` is not part of a create request. The
            // typed response is awaited but not used in either branch.
            if (isEdit)
            {
                var updateDto = new DepositoUpdateDto
                {
                    Id = deposito.Id,
                    Nombre = deposito.Nombre,
                    Baja = deposito.Baja
                };
                await DataService.PutAsync<object>($"api/depositos/{deposito.Id}", updateDto);
            }
            else
            {
                var createDto = new DepositoCreateDto
                {
                    Nombre = deposito.Nombre
                };
                await DataService.PostAsync<object>("api/depositos", createDto);
            }

            // deposito is cleared after saving, which closes the form, so a further save has to
            // start again from Add or a row selection.
            deposito = null;
            // The list is reloaded only after the form is closed, and the grid is reloaded after
            // that so it shows the freshly assigned `depositos`.
            await LoadData();
            if (grid0 != null)
                await grid0.Reload();
        }
        catch (Exception)
        {
            // `deposito` is deliberately left set here, so the form stays open with the user's
            // input for another try, and the alert explains that the save failed.
            errorVisible = true;
        }
    }

    /// <summary>
    /// Closing the form only clears the model; `isEdit` and `errorVisible` keep their values until
    /// the next Add, row selection or submit sets them.
    /// </summary>
    void CancelButtonClick(MouseEventArgs args)
    {
        deposito = null;
    }

    /// <summary>
    /// A mutable model bound to the template form, separate from the DTOs. `Id` stays 0 for a new
    /// record and is only sent in the update DTO. `Baja` is nullable so it can carry the row's
    /// value through unchanged, and the form has no input for it.
    /// </summary>
    public class DepositoFormModel
    {
        public long Id { get; set; }
        public string Nombre { get; set; } = "";
        public bool? Baja { get; set; }
    }
}
