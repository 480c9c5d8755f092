/*
 * Renders a page that lists RubrosArticuloDto records in a paged, filterable grid on the left and
 * an add/edit form on the right, optionally narrowed to one group taken from the route. LoadData
 * fills rubrosArticulos, which the grid reads as its Data. When GrupoId is positive it also fills
 * grupoNombre. It runs after L.InitializeAsync on init and again each time parameters are set.
 * Selecting a row copies it into the shared rubro model and sets isEdit, while the add button
 * swaps in a blank model; FormSubmit then sends a PUT or POST based on isEdit, reloads the list
 * and refreshes the grid through its captured reference. Deleting asks for confirmation first,
 * then calls the API and reloads the same way.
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

namespace Dalbeto.UI.Pages;

/// <summary>
/// Both routes render this page: without a segment GrupoId stays 0 and every record is listed; the
/// long constraint means a path like /rubros-articulos/abc matches neither route.
/// </summary>
[Route("/rubros-articulos")]
[Route("/rubros-articulos/{GrupoId:long}")]
public class RubrosArticulos : ComponentBase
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
    private IDataService DataService { get; set; } = default!;
    /// <summary>
    /// Set from the route segment; any value above 0 switches LoadData to the group-filtered
    /// endpoints and preselects that group for new records.
    /// </summary>
    [Parameter]
    public long GrupoId { get; set; }
    /// <summary>
    /// Backing list for the grid's Data; LoadData replaces the whole list rather than editing it,
    /// so the next render hands the grid the new reference.
    /// </summary>
    List<RubrosArticuloDto> rubrosArticulos = new List<RubrosArticuloDto>();
    /// <summary>
    /// Chooses between update (true, set by EditRow) and create (false, set by AddButtonClick) in
    /// FormSubmit.
    /// </summary>
    bool isEdit = false;
    /// <summary>
    /// Starts true so the grid shows its loading state before the first LoadData finishes.
    /// </summary>
    bool isLoading = true;
    /// <summary>
    /// The record bound to the form; it is replaced with a fresh object on add, on row select and
    /// after a successful create, never shared with a grid row.
    /// </summary>
    RubroFormModel rubro = new RubroFormModel();
    string grupoNombre = "";
    /// <summary>
    /// Filled by the reference capture during rendering, so it is null until the grid has rendered
    /// once; callers check it before Reload.
    /// </summary>
    RadzenDataGrid<RubrosArticuloDto>? grid0;

    /// <summary>
    /// Builds the markup by hand; each sequence number is a fixed constant per call site so
    /// Blazor's diff can match frames between renders, which means numbers must not be computed or
    /// reused across different branches.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        // The browser tab title and the visible heading both use the same key,
        // rubrosArticulos.titulo.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, L.T("rubrosArticulos.titulo"))));
        builder.CloseComponent();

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
                header.AddAttribute(12, "ChildContent", (RenderFragment)(titles =>
                {
                    titles.OpenComponent<RadzenText>(13);
                    titles.AddComponentParameter(14, "Text", L.T("rubrosArticulos.titulo"));
                    titles.AddComponentParameter(15, "TextStyle", TextStyle.H3);
                    titles.AddComponentParameter(16, "TagName", TagName.H1);
                    titles.AddComponentParameter(17, "style", "margin: 0");
                    titles.CloseComponent();

                    titles.OpenComponent<RadzenText>(19);
                    // Subtitle showing the selected group's name; it is only set by LoadData when
                    // GrupoId is positive.
                    titles.AddComponentParameter(20, "Text", grupoNombre);
                    titles.AddComponentParameter(21, "TextStyle", TextStyle.H5);
                    titles.AddComponentParameter(22, "TagName", TagName.H2);
                    titles.AddComponentParameter(23, "style", "margin: 0");
                    titles.CloseComponent();
                }));
                header.CloseComponent();

                header.OpenComponent<RadzenColumn>(25);
                header.AddComponentParameter(26, "Size", (int?)12);
                header.AddComponentParameter(27, "SizeMD", (int?)6);
                header.AddAttribute(28, "ChildContent", (RenderFragment)(actions =>
                {
                    actions.OpenComponent<RadzenStack>(29);
                    actions.AddComponentParameter(30, "Orientation", Orientation.Horizontal);
                    actions.AddComponentParameter(31, "AlignItems", AlignItems.Center);
                    actions.AddComponentParameter(32, "JustifyContent", JustifyContent.End);
                    actions.AddComponentParameter(33, "Gap", "0.5rem");
                    actions.AddAttribute(34, "ChildContent", (RenderFragment)(buttons =>
                    {
                        buttons.OpenComponent<RadzenButton>(35);
                        buttons.AddComponentParameter(36, "Icon", "add_circle_outline");
                        buttons.AddComponentParameter(37, "Text", L.T("botones.agregar"));
                        // Only resets the form to a blank create model; nothing is sent to the API
                        // until the form is submitted.
                        buttons.AddComponentParameter(38, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, AddButtonClick));
                        buttons.AddComponentParameter(39, "Variant", Variant.Flat);
                        buttons.CloseComponent();
                    }));
                    actions.CloseComponent();
                }));
                header.CloseComponent();
            }));
            page.CloseComponent();

            page.OpenComponent<RadzenRow>(41);
            page.AddAttribute(42, "ChildContent", (RenderFragment)(body =>
            {
                body.OpenComponent<RadzenColumn>(43);
                body.AddComponentParameter(44, "SizeMD", (int?)6);
                body.AddAttribute(45, "ChildContent", (RenderFragment)(left =>
                {
                    left.OpenComponent<RadzenCard>(46);
                    left.AddComponentParameter(47, "style", "height: 100%");
                    left.AddAttribute(48, "ChildContent", (RenderFragment)(card =>
                    {
                        card.OpenComponent<RadzenDataGrid<RubrosArticuloDto>>(49);
                        card.AddComponentParameter(50, "ColumnWidth", "200px");
                        card.AddComponentParameter(51, "AllowFiltering", true);
                        card.AddComponentParameter(52, "FilterMode", FilterMode.SimpleWithMenu);
                        card.AddComponentParameter(53, "AllowPaging", true);
                        card.AddComponentParameter(54, "AllowSorting", true);
                        card.AddComponentParameter(55, "ShowPagingSummary", true);
                        // Page size choices offered in the pager; the cast is needed because
                        // AddComponentParameter takes an object and the grid parameter is typed as
                        // IEnumerable<int>.
                        card.AddComponentParameter(56, "PageSizeOptions", (IEnumerable<int>)new[] { 5, 10, 20, 30 });
                        card.AddComponentParameter(57, "Data", (IEnumerable<RubrosArticuloDto>)rubrosArticulos);
                        // Clicking anywhere on a row loads that record into the form for editing
                        // through EditRow.
                        card.AddComponentParameter(58, "RowSelect", EventCallback.Factory.Create<RubrosArticuloDto>(this, EditRow));
                        card.AddComponentParameter(59, "EmptyText", L.T("grid.sinRegistros"));
                        card.AddComponentParameter(60, "PagingSummaryFormat", L.T("grid.paginaSummary"));
                        card.AddComponentParameter(61, "PageSizeText", L.T("grid.itemsPorPagina"));
                        card.AddComponentParameter(62, "AllowVirtualization", true);
                        // Drives the grid's loading indicator; LoadData sets it true on entry and
                        // false in its finally block, so it clears even when loading fails.
                        card.AddComponentParameter(63, "IsLoading", isLoading);
                        card.AddAttribute(64, "Columns", (RenderFragment)(columns =>
                        {
                            columns.OpenComponent<RadzenDataGridColumn<RubrosArticuloDto>>(65);
                            columns.AddComponentParameter(66, "Width", "50px");
                            // Naming the property lets the grid sort and filter this column by the
                            // Imagen value while the template shows it as an image.
                            columns.AddComponentParameter(67, "Property", "Imagen");
                            columns.AddAttribute(68, "Template", (RenderFragment<RubrosArticuloDto>)(rubroItem => cell =>
                            {
                                cell.OpenComponent<RadzenImage>(69);
                                cell.AddComponentParameter(70, "Path", rubroItem.Imagen);
                                cell.AddComponentParameter(71, "class", "rz-gravatar");
                                cell.CloseComponent();
                            }));
                            columns.CloseComponent();

                            columns.OpenComponent<RadzenDataGridColumn<RubrosArticuloDto>>(73);
                            columns.AddComponentParameter(74, "Property", "Nombre");
                            columns.AddComponentParameter(75, "Title", L.T("formularios.nombre"));
                            columns.CloseComponent();

                            columns.OpenComponent<RadzenDataGridColumn<RubrosArticuloDto>>(77);
                            columns.AddComponentParameter(78, "Filterable", false);
                            columns.AddComponentParameter(79, "Sortable", false);
                            columns.AddComponentParameter(80, "Width", "70px");
                            columns.AddComponentParameter(81, "TextAlign", TextAlign.Center);
                            columns.AddAttribute(82, "Template", (RenderFragment<RubrosArticuloDto>)(rubroItem => cell =>
                            {
                                cell.OpenComponent<RadzenButton>(83);
                                cell.AddComponentParameter(84, "ButtonStyle", ButtonStyle.Danger);
                                cell.AddComponentParameter(85, "Icon", "delete");
                                cell.AddComponentParameter(86, "Size", ButtonSize.Medium);
                                cell.AddComponentParameter(87, "Shade", Shade.Default);
                                cell.AddComponentParameter(88, "Variant", Variant.Flat);
                                // The lambda captures the row's rubroItem, so each delete button
                                // knows which record it belongs to without reading the grid
                                // selection.
                                cell.AddComponentParameter(89, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => GridDeleteButtonClick(args, rubroItem)));
                                // Stops the click from bubbling to the row, otherwise pressing
                                // delete would also fire RowSelect and load the row into the edit
                                // form.
                                cell.AddEventStopPropagationAttribute(90, "onclick", true);
                                cell.CloseComponent();
                            }));
                            columns.CloseComponent();
                        }));
                        // Stores the grid instance so GridDeleteButtonClick and FormSubmit can
                        // call Reload after the data changes.
                        card.AddComponentReferenceCapture(91, value => grid0 = (RadzenDataGrid<RubrosArticuloDto>)value);
                        card.CloseComponent();
                    }));
                    left.CloseComponent();
                }));
                body.CloseComponent();

                body.OpenComponent<RadzenColumn>(93);
                body.AddComponentParameter(94, "SizeMD", (int?)6);
                body.AddAttribute(95, "ChildContent", (RenderFragment)(right =>
                {
                    right.OpenComponent<RadzenCard>(96);
                    right.AddComponentParameter(97, "style", "height: 100%;margin-top:0px;");
                    right.AddAttribute(98, "ChildContent", (RenderFragment)(card =>
                    {
                        card.OpenComponent<RadzenAlert>(99);
                        card.AddComponentParameter(100, "Shade", Shade.Default);
                        card.AddComponentParameter(101, "Variant", Variant.Flat);
                        card.AddComponentParameter(102, "Size", AlertSize.Small);
                        card.AddComponentParameter(103, "AlertStyle", AlertStyle.Danger);
                        // Shown only after FormSubmit catches an exception, and hidden again at
                        // the start of the next submit.
                        card.AddComponentParameter(104, "Visible", errorVisible);
                        card.AddAttribute(105, "ChildContent", (RenderFragment)(alert => alert.AddContent(106, L.T("common.errorGuardar"))));
                        card.CloseComponent();

                        card.OpenComponent<RadzenTemplateForm<RubroFormModel>>(108);
                        // The form edits rubro in place; because rubro is swapped for new objects
                        // elsewhere, each render passes the current instance.
                        card.AddComponentParameter(109, "Data", rubro);
                        card.AddComponentParameter(110, "Visible", rubro != null);
                        // Invoked by the Submit-type button below; FormSubmit decides between
                        // create and update from isEdit.
                        card.AddComponentParameter(111, "Submit", EventCallback.Factory.Create<RubroFormModel>(this, FormSubmit));
                        card.AddAttribute(112, "ChildContent", (RenderFragment<EditContext>)(context => form =>
                        {
                            form.OpenComponent<RadzenRow>(113);
                            form.AddComponentParameter(114, "style", "margin-bottom: 1rem");
                            form.AddAttribute(115, "ChildContent", (RenderFragment)(row =>
                            {
                                row.OpenComponent<RadzenColumn>(116);
                                row.AddComponentParameter(117, "SizeMD", (int?)3);
                                row.AddAttribute(118, "ChildContent", (RenderFragment)(col =>
                                {
                                    col.OpenComponent<RadzenLabel>(119);
                                    col.AddComponentParameter(120, "Text", L.T("formularios.nombre"));
                                    col.AddComponentParameter(121, "Component", "nombre");
                                    col.AddComponentParameter(122, "style", "width: 100%");
                                    col.CloseComponent();
                                }));
                                row.CloseComponent();

                                row.OpenComponent<RadzenColumn>(124);
                                row.AddComponentParameter(125, "SizeMD", (int?)9);
                                row.AddAttribute(126, "ChildContent", (RenderFragment)(col =>
                                {
                                    col.OpenComponent<RadzenTextBox>(127);
                                    col.AddComponentParameter(128, "style", "display: block; width: 100%");
                                    col.AddComponentParameter(129, "Name", "nombre");
                                    // Manual two-way binding: Value reads the model, ValueChanged
                                    // writes the typed text back, and ValueExpression tells the
                                    // form which field this input belongs to so validation can
                                    // locate it.
                                    col.AddComponentParameter(130, "Value", rubro.Nombre);
                                    col.AddComponentParameter(131, "ValueChanged", EventCallback.Factory.Create<string>(this, value => rubro.Nombre = value));
                                    col.AddComponentParameter(132, "ValueExpression", (Expression<Func<string>>)(() => rubro.Nombre));
                                    col.CloseComponent();
                                }));
                                row.CloseComponent();
                            }));
                            form.CloseComponent();

                            form.OpenComponent<RadzenRow>(134);
                            form.AddComponentParameter(135, "style", "margin-bottom: 1rem");
                            form.AddAttribute(136, "ChildContent", (RenderFragment)(row =>
                            {
                                row.OpenComponent<RadzenColumn>(137);
                                row.AddComponentParameter(138, "SizeMD", (int?)3);
                                row.AddAttribute(139, "ChildContent", (RenderFragment)(col =>
                                {
                                    col.OpenComponent<RadzenLabel>(140);
                                    col.AddComponentParameter(141, "Text", L.T("common.imagen"));
                                    col.AddComponentParameter(142, "Component", "imagen");
                                    col.AddComponentParameter(143, "style", "width: 100%");
                                    col.CloseComponent();
                                }));
                                row.CloseComponent();

                                row.OpenComponent<RadzenColumn>(145);
                                row.AddComponentParameter(146, "SizeMD", (int?)9);
                                row.AddAttribute(147, "ChildContent", (RenderFragment)(col =>
                                {
                                    // The preview appears only for a non-empty value that is not
                                    // the literal file name sinimagen.png; either case shows just
                                    // the text box.
                                    if (!string.IsNullOrEmpty(rubro.Imagen) && rubro.Imagen != "sinimagen.png")
                                    {
                                        col.OpenComponent<RadzenImage>(148);
                                        col.AddComponentParameter(149, "Style", "width: 150px; height: 120px; margin-bottom: 10px; object-fit: contain;");
                                        col.AddComponentParameter(150, "Path", rubro.Imagen);
                                        col.CloseComponent();
                                    }
                                    col.OpenComponent<RadzenTextBox>(151);
                                    col.AddComponentParameter(152, "style", "display: block; width: 100%");
                                    col.AddComponentParameter(153, "Name", "imagen");
                                    col.AddComponentParameter(154, "Placeholder", L.T("common.urlImagen"));
                                    col.AddComponentParameter(155, "Value", rubro.Imagen);
                                    col.AddComponentParameter(156, "ValueChanged", EventCallback.Factory.Create<string>(this, value => rubro.Imagen = value));
                                    col.AddComponentParameter(157, "ValueExpression", (Expression<Func<string>>)(() => rubro.Imagen));
                                    col.CloseComponent();
                                }));
                                row.CloseComponent();
                            }));
                            form.CloseComponent();

                            form.OpenComponent<RadzenStack>(159);
                            form.AddComponentParameter(160, "Orientation", Orientation.Horizontal);
                            form.AddComponentParameter(161, "AlignItems", AlignItems.Center);
                            form.AddComponentParameter(162, "JustifyContent", JustifyContent.End);
                            form.AddComponentParameter(163, "Gap", "0.5rem");
                            form.AddAttribute(164, "ChildContent", (RenderFragment)(buttons =>
                            {
                                buttons.OpenComponent<RadzenButton>(165);
                                buttons.AddComponentParameter(166, "ButtonStyle", ButtonStyle.Primary);
                                // ButtonType.Submit makes this button trigger the form's Submit
                                // callback rather than using a Click handler.
                                buttons.AddComponentParameter(167, "ButtonType", ButtonType.Submit);
                                buttons.AddComponentParameter(168, "Icon", "save");
                                buttons.AddComponentParameter(169, "Text", L.T("botones.guardar"));
                                buttons.AddComponentParameter(170, "Variant", Variant.Flat);
                                buttons.CloseComponent();

                                buttons.OpenComponent<RadzenButton>(172);
                                buttons.AddComponentParameter(173, "ButtonStyle", ButtonStyle.Light);
                                buttons.AddComponentParameter(174, "Text", L.T("botones.cancelar"));
                                buttons.AddComponentParameter(175, "Variant", Variant.Flat);
                                buttons.AddComponentParameter(176, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelButtonClick));
                                buttons.AddComponentParameter(177, "Visible", false);
                                buttons.CloseComponent();
                            }));
                            form.CloseComponent();
                        }));
                        card.CloseComponent();
                    }));
                    right.CloseComponent();
                }));
                body.CloseComponent();
            }));
            page.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// L.InitializeAsync is awaited first so the keys read while loading and rendering are ready
    /// before the first data call.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await L.InitializeAsync();
        await LoadData();
    }
    /// <summary>
    /// Runs again when GrupoId changes through navigation, so moving between groups refetches the
    /// list for the new group.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        await LoadData();
    }
    /// <summary>
    /// Fetches the grid data from the API; errors are caught here and reported as a notification,
    /// so callers such as FormSubmit and the delete handler never see a loading failure.
    /// </summary>
    private async Task LoadData()
    {
        try
        {
            isLoading = true;
            // Example: GrupoId 7 fetches api/gruposarticulos/7 for the subtitle and
            // api/rubrosarticulos?grupoId=7 for the list; GrupoId 0 fetches api/rubrosarticulos
            // with no filter.
            if (GrupoId > 0)
            {
                var grupoResult = await DataService.GetAsync<ApiResponse<GrupoArticuloDto>>($"api/gruposarticulos/{GrupoId}");
                // A null response, or one with no Data or Nombre, leaves an empty subtitle instead
                // of failing.
                grupoNombre = grupoResult?.Data?.Nombre ?? "";

                var result = await DataService.GetAsync<List<RubrosArticuloDto>>($"api/rubrosarticulos?grupoId={GrupoId}");
                // A null list result is replaced with an empty list so the grid always receives a
                // non-null collection and shows its empty text.
                rubrosArticulos = result ?? new List<RubrosArticuloDto>();
            }
            else
            {
                var result = await DataService.GetAsync<List<RubrosArticuloDto>>("api/rubrosarticulos");
                rubrosArticulos = result ?? new List<RubrosArticuloDto>();
            }
        }
        catch (Exception)
        {
            // On failure the previous contents of rubrosArticulos remain in place, and only a
            // generic load error is shown.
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
    /// Prepares a create: isEdit goes false and a new model is assigned so any edit in progress is
    /// discarded.
    /// </summary>
    void AddButtonClick(MouseEventArgs args)
    {
        isEdit = false;
        // Example: on /rubros-articulos/7 the new record defaults to group 7; on /rubros-articulos
        // GrupoId is 0, so IdGrupo stays null.
        rubro = new RubroFormModel { IdGrupo = GrupoId > 0 ? GrupoId : null };
    }
    /// <summary>
    /// Prepares an update of the selected row by copying its values into a new form model.
    /// </summary>
    void EditRow(RubrosArticuloDto args)
    {
        isEdit = true;
        // Copying rather than binding the row itself means typing in the form does not change the
        // grid until a save reloads the list; null Nombre or Imagen become empty strings for the
        // text boxes.
        rubro = new RubroFormModel
        {
            Id = args.Id,
            IdGrupo = args.IdGrupo,
            Nombre = args.Nombre ?? "",
            Imagen = args.Imagen ?? ""
        };
    }
    /// <summary>
    /// Deletes one row after user confirmation, then refreshes both the list and the grid.
    /// </summary>
    async Task GridDeleteButtonClick(MouseEventArgs args, RubrosArticuloDto rubroItem)
    {
        try
        {
            // Confirm yields a nullable bool; comparing with true treats a dismissed dialog (null)
            // the same as cancel.
            if (await DialogService.Confirm(L.T("common.confirmarEliminar"), L.T("common.eliminarRegistro"), new ConfirmOptions() { CancelButtonText = L.T("botones.cancelar"), OkButtonText = "OK" }) == true)
            {
                // The record is addressed by its Id in the path; if this call throws, LoadData is
                // skipped and the delete error notification is shown.
                await DataService.DeleteAsync($"api/rubrosarticulos/{rubroItem.Id}");
                // LoadData swallows its own errors, so the catch below only reports failures from
                // the dialog, the delete call or the grid reload.
                await LoadData();
                // grid0 can still be null if the grid has not been rendered yet, so Reload is only
                // called when the reference exists.
                if (grid0 != null)
                {
                    await grid0.Reload();
                }
            }
        }
        catch (Exception)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("rubrosArticulos.errorEliminar")
            });
        }
    }
    /// <summary>
    /// Flag for the save error alert above the form; FormSubmit is the only code that changes it.
    /// </summary>
    bool errorVisible;
    /// <summary>
    /// Saves the form: PUT to api/rubrosarticulos/{Id} when editing, POST to api/rubrosarticulos
    /// when creating, then reloads the list and the grid.
    /// </summary>
    async Task FormSubmit()
    {
        try
        {
            // Clears any previous error before trying again, so a successful retry hides the
            // alert.
            errorVisible = false;
            // After an update the form keeps the same record and isEdit stays true, so saving
            // again sends another update for that Id.
            if (isEdit)
            {
                var updateDto = new RubrosArticuloUpdateDto
                {
                    Id = rubro.Id,
                    IdGrupo = rubro.IdGrupo,
                    Nombre = rubro.Nombre,
                    Imagen = rubro.Imagen
                };
                // The Id appears both in the URL and in the body; the update DTO carries every
                // editable field, not only the changed ones.
                await DataService.PutAsync<object>($"api/rubrosarticulos/{rubro.Id}", updateDto);
            }
            else
            {
                var createDto = new RubrosArticuloCreateDto
                {
                    IdGrupo = rubro.IdGrupo,
                    Nombre = rubro.Nombre,
                    Imagen = rubro.Imagen
                };
                await DataService.PostAsync<object>("api/rubrosarticulos", createDto);
                // After a successful create the form is cleared for the next entry, keeping the
                // route's group as the default; if PostAsync throws, this line is skipped and the
                // typed values stay in the form.
                rubro = new RubroFormModel { IdGrupo = GrupoId > 0 ? GrupoId : null };
            }
            
            // The list is refetched rather than patched locally so the grid shows whatever the
            // server stored, including a newly assigned Id.
            await LoadData();
            if (grid0 != null)
            {
                await grid0.Reload();
            }
        }
        catch (Exception)
        {
            // Any exception from the save or the grid reload is shown only through the in-form
            // alert, not as a notification.
            errorVisible = true;
        }
    }
    void CancelButtonClick(MouseEventArgs args)
    {
    }
    /// <summary>
    /// Form-side copy of a record; strings default to empty so the text boxes never receive null,
    /// and IdGrupo is nullable so a record can be created without a group.
    /// </summary>
    public class RubroFormModel
    {
        public long Id { get; set; }
        public long? IdGrupo { get; set; }
        public string Nombre { get; set; } = "";
        public string Imagen { get; set; } = "";
    }
}
