/*
 * A Blazor page at /bancos lists bank records from the api/bancos endpoints in a Radzen data grid,
 * with a form beside it that creates or edits one record. The render tree is built by hand:
 * BuildRenderTree lays out a header, a search box and two half-width cards, and RenderHeader,
 * RenderGrid and RenderForm fill them in. Shared fields carry state between rendering and the
 * handlers. bancos feeds the grid, banco is the form model, isEdit picks POST or PUT on submit,
 * and search filters the list query. After each save or delete the list is fetched again and the
 * grid is reloaded.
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

[Route("/bancos")]
public class Bancos : ComponentBase
{
    /// <summary>
    /// Page texts, including notification and grid captions, are looked up by key through L.T
    /// rather than written inline.
    /// </summary>
    [Inject] private ILocalizationService L { get; set; } = null!;
    [Inject] private NotificationService NotificationService { get; set; } = null!;
    [Inject] private DialogService DialogService { get; set; } = null!;
    [Inject] private NavigationManager NavigationManager { get; set; } = null!;
    [Inject] private IDataService DataService { get; set; } = null!;

    /// <summary>
    /// Captured by RenderGrid when the grid renders, so it is null until the first render; Search
    /// and the save and delete handlers check it before paging or reloading.
    /// </summary>
    private RadzenDataGrid<BancoDto> grid0 = null!;
    private List<BancoDto> bancos = new();
    /// <summary>
    /// Chooses the submit path in FormSubmit: false sends a create, true an update of banco.Id.
    /// AddButtonClick and EditRow set it.
    /// </summary>
    private bool isEdit = false;
    /// <summary>
    /// Current text from the search box; when empty, LoadData requests the unfiltered list.
    /// </summary>
    private string search = "";
    /// <summary>
    /// Starts true so the grid shows its loading state during the first fetch in
    /// OnInitializedAsync.
    /// </summary>
    private bool isLoading = true;
    /// <summary>
    /// Bound to the template form. EditRow fills it with a copy of the selected row, so typing does
    /// not change the grid item until a save and reload.
    /// </summary>
    private BancoFormModel banco = new();
    /// <summary>
    /// Drives the danger alert above the form; FormSubmit sets it when a save throws and clears it
    /// at the start of the next submit.
    /// </summary>
    private bool errorVisible;

    /// <summary>
    /// Sequence numbers are the keys Blazor uses to match frames between renders, so each call site
    /// keeps a constant one; the gaps after 8, 47 and 89 correspond to the ranges used inside
    /// RenderHeader, RenderGrid and RenderForm.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, L.T("bancos.titulo"))));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n");
        builder.OpenComponent<RadzenStack>(4);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<RadzenRow>(6);
            stack.AddComponentParameter(7, "AlignItems", AlignItems.Center);
            stack.AddAttribute(8, "ChildContent", (RenderFragment)RenderHeader);
            stack.CloseComponent();
            stack.AddMarkupContent(34, "\r\n    ");
            stack.OpenComponent<RadzenTextBox>(35);
            stack.AddComponentParameter(36, "Placeholder", L.T("formularios.buscar"));
            stack.AddComponentParameter(37, "style", "display: block; width: 100%");
            // Bound to oninput rather than change, so Search runs, and the list is fetched again,
            // once per keystroke.
            stack.AddComponentParameter(38, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, Search));
            stack.CloseComponent();
            stack.AddMarkupContent(39, "\r\n    ");
            stack.OpenComponent<RadzenRow>(40);
            stack.AddAttribute(41, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenColumn>(42);
                row.AddComponentParameter(43, "SizeMD", 6);
                row.AddAttribute(44, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenCard>(45);
                    column.AddComponentParameter(46, "style", "height: 100%");
                    column.AddAttribute(47, "ChildContent", (RenderFragment)RenderGrid);
                    column.CloseComponent();
                }));
                row.CloseComponent();
                row.AddMarkupContent(83, "\r\n        ");
                row.OpenComponent<RadzenColumn>(84);
                row.AddComponentParameter(85, "SizeMD", 6);
                row.AddAttribute(86, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenCard>(87);
                    column.AddComponentParameter(88, "style", "height: 100%;margin-top:0px;");
                    column.AddAttribute(89, "ChildContent", (RenderFragment)RenderForm);
                    column.CloseComponent();
                }));
                row.CloseComponent();
            }));
            stack.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenColumn>(9);
        builder.AddComponentParameter(10, "Size", 12);
        builder.AddComponentParameter(11, "SizeMD", 6);
        builder.AddAttribute(12, "ChildContent", (RenderFragment)(column =>
        {
            column.OpenComponent<RadzenText>(13);
            column.AddComponentParameter(14, "Text", L.T("bancos.titulo"));
            column.AddComponentParameter(15, "TextStyle", TextStyle.H3);
            column.AddComponentParameter(16, "TagName", TagName.H1);
            column.AddComponentParameter(17, "style", "margin: 0");
            column.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(18, "\r\n        ");
        builder.OpenComponent<RadzenColumn>(19);
        builder.AddComponentParameter(20, "Size", 12);
        builder.AddComponentParameter(21, "SizeMD", 6);
        builder.AddAttribute(22, "ChildContent", (RenderFragment)(column =>
        {
            column.OpenComponent<RadzenStack>(23);
            column.AddComponentParameter(24, "Orientation", Orientation.Horizontal);
            column.AddComponentParameter(25, "AlignItems", AlignItems.Center);
            column.AddComponentParameter(26, "JustifyContent", JustifyContent.End);
            column.AddComponentParameter(27, "Gap", "0.5rem");
            column.AddAttribute(28, "ChildContent", (RenderFragment)(buttons =>
            {
                buttons.OpenComponent<RadzenButton>(29);
                buttons.AddComponentParameter(30, "Icon", "add_circle_outline");
                buttons.AddComponentParameter(31, "Text", L.T("botones.agregar"));
                // Clears the form to a blank model in create mode.
                buttons.AddComponentParameter(32, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, AddButtonClick));
                buttons.AddComponentParameter(33, "Variant", Variant.Flat);
                buttons.CloseComponent();
            }));
            column.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderGrid(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenDataGrid<BancoDto>>(48);
        builder.AddComponentParameter(49, "ColumnWidth", "200px");
        builder.AddComponentParameter(50, "AllowFiltering", false);
        builder.AddComponentParameter(51, "FilterMode", FilterMode.SimpleWithMenu);
        builder.AddComponentParameter(52, "AllowPaging", true);
        builder.AddComponentParameter(53, "AllowSorting", true);
        builder.AddComponentParameter(54, "ShowPagingSummary", true);
        builder.AddComponentParameter(55, "PageSizeOptions", (IEnumerable<int>)new[] { 5, 10, 20, 30 });
        // Passes the current list instance; LoadData replaces the list rather than mutating it, so
        // the new instance reaches the grid on the next render.
        builder.AddComponentParameter(56, "Data", (IEnumerable<BancoDto>)bancos);
        // Selecting a row loads a copy of it into the form in edit mode.
        builder.AddComponentParameter(57, "RowSelect", EventCallback.Factory.Create<BancoDto>(this, EditRow));
        builder.AddComponentParameter(58, "EmptyText", L.T("grid.sinRegistros"));
        builder.AddComponentParameter(59, "PagingSummaryFormat", L.T("grid.paginaSummary"));
        builder.AddComponentParameter(60, "PageSizeText", L.T("grid.itemsPorPagina"));
        builder.AddComponentParameter(61, "AllowVirtualization", true);
        builder.AddComponentParameter(62, "IsLoading", isLoading);
        builder.AddAttribute(63, "Columns", (RenderFragment)(columns =>
        {
            columns.OpenComponent<RadzenDataGridColumn<BancoDto>>(64);
            columns.AddComponentParameter(65, "Property", "Nombre");
            columns.AddComponentParameter(66, "Title", L.T("bancos.banco"));
            columns.CloseComponent();
            columns.AddMarkupContent(67, "\r\n                        ");
            columns.OpenComponent<RadzenDataGridColumn<BancoDto>>(68);
            columns.AddComponentParameter(69, "Filterable", false);
            columns.AddComponentParameter(70, "Sortable", false);
            columns.AddComponentParameter(71, "Width", "70px");
            columns.AddComponentParameter(72, "TextAlign", TextAlign.Center);
            columns.AddAttribute(73, "Template", (RenderFragment<BancoDto>)(bancoItem => cell =>
            {
                cell.OpenComponent<RadzenButton>(74);
                cell.AddComponentParameter(75, "ButtonStyle", ButtonStyle.Danger);
                cell.AddComponentParameter(76, "Icon", "delete");
                cell.AddComponentParameter(77, "Size", ButtonSize.Medium);
                cell.AddComponentParameter(78, "Shade", Shade.Lighter);
                cell.AddComponentParameter(79, "Variant", Variant.Flat);
                // The lambda captures the row item for each cell, so the delete handler receives
                // the record of the clicked row.
                cell.AddComponentParameter(80, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => GridDeleteButtonClick(args, bancoItem)));
                // Stops the click from bubbling to the row; otherwise RowSelect would also fire
                // and load the row into the form while it is being deleted.
                cell.AddEventStopPropagationAttribute(81, "onclick", true);
                cell.CloseComponent();
            }));
            columns.CloseComponent();
        }));
        builder.AddComponentReferenceCapture(82, value => grid0 = (RadzenDataGrid<BancoDto>)value);
        builder.CloseComponent();
    }

    private void RenderForm(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenAlert>(90);
        builder.AddComponentParameter(91, "Shade", Shade.Lighter);
        builder.AddComponentParameter(92, "Variant", Variant.Flat);
        builder.AddComponentParameter(93, "Size", AlertSize.Small);
        builder.AddComponentParameter(94, "AlertStyle", AlertStyle.Danger);
        // Hidden until a save fails in FormSubmit.
        builder.AddComponentParameter(95, "Visible", errorVisible);
        builder.AddAttribute(96, "ChildContent", (RenderFragment)(alert => alert.AddContent(97, L.T("bancos.errorGuardar"))));
        builder.CloseComponent();
        builder.AddMarkupContent(98, "\r\n                ");
        builder.OpenComponent<RadzenTemplateForm<BancoFormModel>>(99);
        builder.AddComponentParameter(100, "Data", banco);
        builder.AddComponentParameter(101, "Visible", banco != null);
        // Radzen calls Submit only when validation passes, so the required check on the name gates
        // FormSubmit.
        builder.AddComponentParameter(102, "Submit", EventCallback.Factory.Create<BancoFormModel>(this, FormSubmit));
        builder.AddAttribute(103, "ChildContent", (RenderFragment<EditContext>)(context => form =>
        {
            form.OpenComponent<RadzenRow>(104);
            form.AddComponentParameter(105, "style", "margin-bottom: 1rem");
            form.AddAttribute(106, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenColumn>(107);
                row.AddComponentParameter(108, "SizeMD", 3);
                row.AddAttribute(109, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenLabel>(110);
                    column.AddComponentParameter(111, "Text", L.T("formularios.nombre"));
                    // Component matches the textbox Name, which ties the label to that input.
                    column.AddComponentParameter(112, "Component", "nombre");
                    column.AddComponentParameter(113, "style", "width: 100%");
                    column.CloseComponent();
                }));
                row.CloseComponent();
                row.AddMarkupContent(114, "\r\n                        ");
                row.OpenComponent<RadzenColumn>(115);
                row.AddComponentParameter(116, "SizeMD", 9);
                row.AddAttribute(117, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenTextBox>(118);
                    column.AddComponentParameter(119, "style", "display: block; width: 100%");
                    column.AddComponentParameter(120, "Name", "nombre");
                    column.AddComponentParameter(121, "Value", banco.Nombre);
                    column.AddComponentParameter(122, "ValueChanged", EventCallback.Factory.Create<string>(this, value => banco.Nombre = value));
                    // Value, ValueChanged and ValueExpression together form a manual two-way
                    // binding; the expression lets the form's EditContext identify the Nombre
                    // field for validation.
                    column.AddComponentParameter(123, "ValueExpression", (Expression<Func<string>>)(() => banco.Nombre));
                    column.CloseComponent();
                    column.AddMarkupContent(124, "\r\n                            ");
                    column.OpenComponent<RadzenRequiredValidator>(125);
                    // Finds the field to check through the same name given to the textbox.
                    column.AddComponentParameter(126, "Component", "nombre");
                    column.AddComponentParameter(127, "Text", L.T("formularios.requerido"));
                    column.CloseComponent();
                }));
                row.CloseComponent();
            }));
            form.CloseComponent();
            form.AddMarkupContent(128, "\r\n                    ");
            form.OpenComponent<RadzenStack>(129);
            form.AddComponentParameter(130, "Orientation", Orientation.Horizontal);
            form.AddComponentParameter(131, "AlignItems", AlignItems.Center);
            form.AddComponentParameter(132, "JustifyContent", JustifyContent.End);
            form.AddComponentParameter(133, "Gap", "0.5rem");
            form.AddAttribute(134, "ChildContent", (RenderFragment)(buttons =>
            {
                buttons.OpenComponent<RadzenButton>(135);
                buttons.AddComponentParameter(136, "ButtonStyle", ButtonStyle.Primary);
                // As a submit button it triggers form validation and then Submit, rather than
                // using a Click handler.
                buttons.AddComponentParameter(137, "ButtonType", ButtonType.Submit);
                buttons.AddComponentParameter(138, "Icon", "save");
                buttons.AddComponentParameter(139, "Text", L.T("botones.guardar"));
                buttons.AddComponentParameter(140, "Variant", Variant.Flat);
                buttons.CloseComponent();
                buttons.AddMarkupContent(141, "\r\n                        ");
                buttons.OpenComponent<RadzenButton>(142);
                buttons.AddComponentParameter(143, "ButtonStyle", ButtonStyle.Light);
                buttons.AddComponentParameter(144, "Text", L.T("common.cancelar"));
                buttons.AddComponentParameter(145, "Variant", Variant.Flat);
                buttons.AddComponentParameter(146, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelButtonClick));
                buttons.AddComponentParameter(147, "Visible", false);
                buttons.CloseComponent();
            }));
            form.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        // Localization is initialized first because the first render and LoadData's error
        // notification both read strings through L.T.
        await L.InitializeAsync();
        await LoadData();
    }

    private async Task LoadData()
    {
        try
        {
            isLoading = true;
            // Example: search "Banco Río" gives api/bancos?search=Banco%20R%C3%ADo, because
            // EscapeDataString encodes the space and the UTF-8 bytes of í. An empty search
            // requests the plain endpoint.
            var endpoint = string.IsNullOrEmpty(search) ? "api/bancos" : $"api/bancos?search={Uri.EscapeDataString(search)}";
            var result = await DataService.GetAsync<List<BancoDto>>(endpoint);
            // A null response becomes an empty list, so the grid shows its EmptyText.
            bancos = result ?? new List<BancoDto>();
        }
        catch (Exception)
        {
            // On failure the previous list stays in the grid and only a notification is shown.
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("bancos.errorCargar")
            });
        }
        finally
        {
            // Runs on success and on failure, so the grid never stays in its loading state.
            isLoading = false;
        }
    }

    private async Task Search(ChangeEventArgs args)
    {
        // Interpolation turns a null value into an empty string, which makes LoadData fetch the
        // full list.
        search = $"{args.Value}";
        if (grid0 != null)
        {
            // Returns to the first page before the filtered list arrives, so a short result is not
            // shown from a page past its end.
            await grid0.GoToPage(0);
        }
        await LoadData();
    }

    private void AddButtonClick(MouseEventArgs args)
    {
        isEdit = false;
        // A fresh model with Id 0 and an empty name; its Id is not sent on create.
        banco = new BancoFormModel();
    }

    private void EditRow(BancoDto args)
    {
        isEdit = true;
        // Copies the row instead of binding it, and replaces a null name with an empty string so
        // the textbox and the required validator get a string.
        banco = new BancoFormModel
        {
            Id = args.Id,
            Nombre = args.Nombre ?? ""
        };
    }

    private async Task GridDeleteButtonClick(MouseEventArgs args, BancoDto bancoItem)
    {
        try
        {
            // Confirm returns a nullable bool; comparing with true treats a dismissed dialog
            // (null) the same as cancel.
            if (await DialogService.Confirm(L.T("bancos.confirmarEliminar"), L.T("bancos.eliminarRegistro"), new ConfirmOptions
                {
                    OkButtonText = L.T("common.ok"),
                    CancelButtonText = L.T("common.cancelar")
                }) == true)
            {
                // If the delete throws, control jumps to the catch and the list is not reloaded.
                await DataService.DeleteAsync($"api/bancos/{bancoItem.Id}");
                
                // LoadData catches its own errors, so a failed refresh shows the load message, not
                // the delete message.
                await LoadData();
                if (grid0 != null)
                {
                    // Makes the grid read its Data again after the list was replaced.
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
                Detail = L.T("bancos.errorEliminar")
            });
        }
    }

    /// <summary>
    /// Builds a create or update DTO from the form model according to isEdit and sends it. The new
    /// list is then loaded into the grid.
    /// </summary>
    private async Task FormSubmit()
    {
        try
        {
            // Hides the alert from an earlier failed attempt before trying again.
            errorVisible = false;
            
            if (isEdit)
            {
                var updateDto = new BancoUpdateDto
                {
                    Id = banco.Id,
                    Nombre = banco.Nombre
                };
                
                // Sends a PUT to api/bancos/{Id}; the Id goes both in the path and in the body.
                await DataService.PutAsync<object>($"api/bancos/{banco.Id}", updateDto);
            }
            else
            {
                var createDto = new BancoCreateDto
                {
                    Nombre = banco.Nombre
                };
                
                // The response is requested as object and not read; only whether the call throws
                // matters here.
                await DataService.PostAsync<object>("api/bancos", createDto);
                banco = new BancoFormModel();
            }

            // Refreshes the grid after a save. After an update the form keeps its model; after a
            // create it is blank again, so a second save creates no duplicate.
            await LoadData();
            if (grid0 != null)
            {
                await grid0.Reload();
            }
        }
        catch (Exception)
        {
            // Failures of the PUT or POST, or of the grid reload, land here. The form keeps the
            // entered values, so the user can retry; a failed list load is reported by LoadData
            // itself.
            errorVisible = true;
        }
    }

    private void CancelButtonClick(MouseEventArgs args)
    {
    }

    /// <summary>
    /// Form-side model separate from the create and update DTOs. Id is 0 in create mode and is
    /// copied only into BancoUpdateDto.
    /// </summary>
    public class BancoFormModel
    {
        public long Id { get; set; }
        public string Nombre { get; set; } = "";
    }
}
