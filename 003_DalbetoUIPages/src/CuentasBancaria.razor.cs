/*
 * Builds by hand the Blazor render tree for the bank-account page: a header with an add button, a
 * grid listing accounts and a form for creating or editing one. On init it loads accounts and then
 * banks through DataService; each load replaces a list field that the next render passes to the
 * grid and the bank drop-down. Picking a grid row copies that DTO into the shared form model and
 * sets isEdit, and the add button resets both. Submitting posts or puts depending on isEdit, and
 * deleting asks for confirmation first. After either change the list is refetched and the captured
 * grid reference is reloaded.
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
/// Routable page component; because no Razor markup is compiled for it, all output comes from the
/// BuildRenderTree override below.
/// </summary>
[Route("/cuentas-bancaria")]
public class CuentasBancaria : ComponentBase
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
    /// Filled by the reference capture when the grid renders, so it stays null until the first
    /// render; the save and delete handlers check it before calling Reload.
    /// </summary>
    private RadzenDataGrid<CuentaBancariaDto>? grid0;
    /// <summary>
    /// Replaced with a new list object on each successful load, never edited in place; the grid
    /// sees the new rows because every render passes the current reference as Data.
    /// </summary>
    private List<CuentaBancariaDto> cuentasBancarias = new List<CuentaBancariaDto>();
    /// <summary>
    /// Stays an empty list until LoadBancos succeeds, in which case the drop-down shows no choices.
    /// </summary>
    private List<BancoDto> bancos = new List<BancoDto>();
    private bool errorVisible;
    /// <summary>
    /// Chooses the branch in FormSubmit: true sends a PUT for the current Id, false sends a POST.
    /// EditRow sets it and AddButtonClick clears it.
    /// </summary>
    private bool isEdit = false;
    /// <summary>
    /// Starts true so the first render shows the grid in its loading state while OnInitializedAsync
    /// is still awaiting data.
    /// </summary>
    private bool isLoading = true;
    /// <summary>
    /// Single form model shared by the bound inputs, EditRow, AddButtonClick and FormSubmit.
    /// Handlers replace the whole object rather than clearing its fields, so the next render binds
    /// the inputs to the new instance.
    /// </summary>
    private CuentaBancariaFormModel cuentasBancaria = new CuentaBancariaFormModel();

    /// <summary>
    /// Sequence numbers only have to be unique and stable inside one builder scope. Each nested
    /// RenderFragment lambda gets its own builder, which is why numbering restarts inside helpers
    /// such as RenderHeader.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, L.T("cuentasBancarias.titulo"))));
        builder.CloseComponent();

        builder.OpenComponent<RadzenStack>(3);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<RadzenRow>(5);
            stack.AddAttribute(6, "AlignItems", AlignItems.Center);
            // RenderHeader is passed as a method group, so it becomes the row's child fragment and
            // starts numbering again at 0.
            stack.AddAttribute(7, "ChildContent", (RenderFragment)RenderHeader);
            stack.CloseComponent();

            stack.OpenComponent<RadzenRow>(8);
            stack.AddAttribute(9, "ChildContent", (RenderFragment)(row =>
            {
                // Each helper numbers its frames from 0, so wrapping each call in its own region
                // with a distinct sequence keeps their frames from clashing in the diff.
                row.OpenRegion(10);
                RenderGridColumn(row);
                row.CloseRegion();

                row.OpenRegion(11);
                RenderFormColumn(row);
                row.CloseRegion();
            }));
            stack.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenColumn>(0);
        builder.AddAttribute(1, "Size", (int?)12);
        builder.AddAttribute(2, "SizeMD", (int?)6);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(column =>
        {
            column.OpenComponent<RadzenText>(4);
            column.AddAttribute(5, "Text", L.T("cuentasBancarias.titulo"));
            column.AddAttribute(6, "TextStyle", TextStyle.H3);
            column.AddAttribute(7, "TagName", TagName.H1);
            column.AddAttribute(8, "style", "margin: 0");
            column.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<RadzenColumn>(9);
        builder.AddAttribute(10, "Size", (int?)12);
        builder.AddAttribute(11, "SizeMD", (int?)6);
        builder.AddAttribute(12, "ChildContent", (RenderFragment)(column =>
        {
            column.OpenComponent<RadzenStack>(13);
            column.AddAttribute(14, "Orientation", Orientation.Horizontal);
            column.AddAttribute(15, "AlignItems", AlignItems.Center);
            column.AddAttribute(16, "JustifyContent", JustifyContent.End);
            column.AddAttribute(17, "Gap", "0.5rem");
            column.AddAttribute(18, "ChildContent", (RenderFragment)(buttons =>
            {
                buttons.OpenComponent<RadzenButton>(19);
                buttons.AddAttribute(20, "Icon", "add_circle_outline");
                buttons.AddAttribute(21, "Text", L.T("botones.agregar"));
                // Creating the callback with this as receiver makes the component re-render after
                // AddButtonClick returns, so the form shows the blank model.
                buttons.AddAttribute(22, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, AddButtonClick));
                buttons.AddAttribute(23, "Variant", Variant.Flat);
                buttons.CloseComponent();
            }));
            column.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderGridColumn(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenColumn>(0);
        builder.AddAttribute(1, "SizeMD", (int?)6);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(column =>
        {
            column.OpenComponent<RadzenCard>(3);
            column.AddAttribute(4, "style", "height: 100%");
            column.AddAttribute(5, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<RadzenDataGrid<CuentaBancariaDto>>(6);
                card.AddAttribute(7, "ColumnWidth", "200px");
                card.AddAttribute(8, "AllowFiltering", false);
                card.AddAttribute(9, "FilterMode", FilterMode.SimpleWithMenu);
                card.AddAttribute(10, "AllowPaging", true);
                card.AddAttribute(11, "AllowSorting", true);
                card.AddAttribute(12, "ShowPagingSummary", true);
                card.AddAttribute(13, "PageSizeOptions", (IEnumerable<int>)new int[] { 5, 10, 20, 30 });
                // The cast fixes the parameter to the grid's declared IEnumerable type. The
                // current list reference is read on each render, so a reload that replaces the
                // list is picked up.
                card.AddAttribute(14, "Data", (IEnumerable<CuentaBancariaDto>)cuentasBancarias);
                // Selecting a row sends its DTO to EditRow, which loads that row into the form in
                // edit mode.
                card.AddAttribute(15, "RowSelect", EventCallback.Factory.Create<CuentaBancariaDto>(this, EditRow));
                card.AddAttribute(16, "PageSizeText", L.T("grid.itemsPorPagina"));
                card.AddAttribute(17, "PagingSummaryFormat", L.T("grid.paginaSummary"));
                card.AddAttribute(18, "EmptyText", L.T("grid.sinRegistros"));
                card.AddAttribute(19, "AllowVirtualization", true);
                // Read at render time. It reflects the flag set by LoadData only on the render
                // that follows each load.
                card.AddAttribute(20, "IsLoading", isLoading);
                card.AddAttribute(21, "Columns", (RenderFragment)(columns =>
                {
                    columns.OpenComponent<RadzenDataGridColumn<CuentaBancariaDto>>(22);
                    columns.AddAttribute(23, "Property", "Descripcion");
                    columns.AddAttribute(24, "Title", L.T("cuentasBancarias.descripcion"));
                    columns.CloseComponent();

                    columns.OpenComponent<RadzenDataGridColumn<CuentaBancariaDto>>(25);
                    columns.AddAttribute(26, "Property", "NroCuenta");
                    columns.AddAttribute(27, "Title", L.T("cuentasBancarias.nroCuenta"));
                    columns.CloseComponent();

                    columns.OpenComponent<RadzenDataGridColumn<CuentaBancariaDto>>(28);
                    columns.AddAttribute(29, "Property", "BancoNombre");
                    columns.AddAttribute(30, "Title", L.T("cuentasBancarias.banco"));
                    columns.CloseComponent();

                    columns.OpenComponent<RadzenDataGridColumn<CuentaBancariaDto>>(31);
                    columns.AddAttribute(32, "Filterable", false);
                    columns.AddAttribute(33, "Sortable", false);
                    columns.AddAttribute(34, "Width", "70px");
                    columns.AddAttribute(35, "TextAlign", TextAlign.Center);
                    // The template runs once per row, and the lambda captures that row's DTO as
                    // cuentaItem so each delete button acts on its own account.
                    columns.AddAttribute(36, "Template", (RenderFragment<CuentaBancariaDto>)(cuentaItem => cell =>
                    {
                        cell.OpenComponent<RadzenButton>(37);
                        cell.AddAttribute(38, "ButtonStyle", ButtonStyle.Danger);
                        cell.AddAttribute(39, "Icon", "delete");
                        cell.AddAttribute(40, "Size", ButtonSize.Medium);
                        cell.AddAttribute(41, "Shade", Shade.Lighter);
                        cell.AddAttribute(42, "Variant", Variant.Flat);
                        // The lambda drops nothing: it forwards the mouse args and the captured
                        // row to the delete handler.
                        cell.AddAttribute(43, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => GridDeleteButtonClick(args, cuentaItem)));
                        // Stops the click from bubbling to the grid row, so pressing delete does
                        // not also select the row and load it into the form through EditRow.
                        cell.AddEventStopPropagationAttribute(44, "onclick", true);
                        cell.CloseComponent();
                    }));
                    columns.CloseComponent();
                }));
                // Stores the grid instance each time the component is rendered, so handlers can
                // call Reload on it after the data changes.
                card.AddComponentReferenceCapture(45, value => grid0 = (RadzenDataGrid<CuentaBancariaDto>)value);
                card.CloseComponent();
            }));
            column.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderFormColumn(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenColumn>(0);
        builder.AddAttribute(1, "SizeMD", (int?)6);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(column =>
        {
            column.OpenComponent<RadzenCard>(3);
            column.AddAttribute(4, "style", "height: 100%;margin-top:0px;");
            column.AddAttribute(5, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<RadzenAlert>(6);
                card.AddAttribute(7, "Shade", Shade.Lighter);
                card.AddAttribute(8, "Variant", Variant.Flat);
                card.AddAttribute(9, "Size", AlertSize.Small);
                card.AddAttribute(10, "AlertStyle", AlertStyle.Danger);
                card.AddAttribute(11, "Visible", errorVisible);
                // The alert only appears while errorVisible is true, which FormSubmit sets when a
                // save throws and clears at the start of the next attempt.
                card.AddAttribute(12, "ChildContent", (RenderFragment)(alert => alert.AddContent(13, L.T("cuentasBancarias.errorGuardar"))));
                card.CloseComponent();

                card.OpenComponent<RadzenTemplateForm<CuentaBancariaFormModel>>(14);
                card.AddAttribute(15, "Data", cuentasBancaria);
                card.AddAttribute(16, "Visible", cuentasBancaria != null);
                // The form invokes FormSubmit with its Data model. FormSubmit does not use that
                // argument and reads the cuentasBancaria field directly, which is the same object.
                card.AddAttribute(17, "Submit", EventCallback.Factory.Create<CuentaBancariaFormModel>(this, FormSubmit));
                card.AddAttribute(18, "ChildContent", (RenderFragment<EditContext>)(context => form =>
                {
                    // Each call passes the current value, a setter for ValueChanged and a lambda
                    // expression for ValueExpression. Together these are what Blazor two-way
                    // binding generates, and the expression identifies the field for the form's
                    // EditContext.
                    RenderTextFieldRow(form, 19, "cuentasBancarias.descripcion", "descripcion",
                        cuentasBancaria.Descripcion, value => cuentasBancaria.Descripcion = value, () => cuentasBancaria.Descripcion);
                    RenderTextFieldRow(form, 20, "cuentasBancarias.nroCuenta", "nro_cuenta",
                        cuentasBancaria.NroCuenta, value => cuentasBancaria.NroCuenta = value, () => cuentasBancaria.NroCuenta);
                    RenderTextFieldRow(form, 21, "cuentasBancarias.nroCbu", "nro_cbu",
                        cuentasBancaria.NroCbu, value => cuentasBancaria.NroCbu = value, () => cuentasBancaria.NroCbu);
                    RenderTextFieldRow(form, 22, "cuentasBancarias.aliasCbu", "alias_cbu",
                        cuentasBancaria.AliasCbu, value => cuentasBancaria.AliasCbu = value, () => cuentasBancaria.AliasCbu);

                    // RenderBancoRow numbers from 0, so it gets its own region after the four text
                    // rows (19 to 22).
                    form.OpenRegion(23);
                    RenderBancoRow(form);
                    form.CloseRegion();

                    form.OpenComponent<RadzenStack>(24);
                    form.AddAttribute(25, "Orientation", Orientation.Horizontal);
                    form.AddAttribute(26, "AlignItems", AlignItems.Center);
                    form.AddAttribute(27, "JustifyContent", JustifyContent.End);
                    form.AddAttribute(28, "Gap", "0.5rem");
                    form.AddAttribute(29, "ChildContent", (RenderFragment)(buttons =>
                    {
                        buttons.OpenComponent<RadzenButton>(30);
                        buttons.AddAttribute(31, "ButtonStyle", ButtonStyle.Primary);
                        buttons.AddAttribute(32, "ButtonType", ButtonType.Submit);
                        buttons.AddAttribute(33, "Icon", "save");
                        buttons.AddAttribute(34, "Text", L.T("botones.guardar"));
                        buttons.AddAttribute(35, "Variant", Variant.Flat);
                        buttons.CloseComponent();

                        buttons.OpenComponent<RadzenButton>(36);
                        buttons.AddAttribute(37, "ButtonStyle", ButtonStyle.Light);
                        buttons.AddAttribute(38, "Text", L.T("botones.cancelar"));
                        buttons.AddAttribute(39, "Variant", Variant.Flat);
                        // The handler is wired up, but the button is rendered with Visible false.
                        buttons.AddAttribute(40, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelButtonClick));
                        buttons.AddAttribute(41, "Visible", false);
                        buttons.CloseComponent();
                    }));
                    form.CloseComponent();
                }));
                card.CloseComponent();
            }));
            column.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders one label and text box row. The outer region at the caller's sequence lets several
    /// calls in the same form builder each reuse inner numbers 0 to 18 without collisions.
    /// </summary>
    private void RenderTextFieldRow(RenderTreeBuilder builder, int sequence, string labelKey, string name,
        string value, Action<string> setter, Expression<Func<string>> expression)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<RadzenRow>(0);
        builder.AddAttribute(1, "style", "margin-bottom: 1rem");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(row =>
        {
            // RenderLabelColumn writes frames 3 to 9 into this same row builder. The text-box
            // column therefore starts at 10 so the numbers do not overlap.
            RenderLabelColumn(row, L.T(labelKey), name);

            row.OpenComponent<RadzenColumn>(10);
            row.AddAttribute(11, "SizeMD", (int?)9);
            row.AddAttribute(12, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<RadzenTextBox>(13);
                column.AddAttribute(14, "style", "display: block; width: 100%");
                column.AddAttribute(15, "Name", name);
                column.AddAttribute(16, "Value", value);
                // Each keystroke commit runs the setter, which writes into the current form model.
                // The component then re-renders with the new value passed back in as Value.
                column.AddAttribute(17, "ValueChanged", EventCallback.Factory.Create<string>(this, setter));
                column.AddAttribute(18, "ValueExpression", expression);
                column.CloseComponent();
            }));
            row.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Same row layout as the text fields, but bound to the nullable bank id through a drop-down
    /// over the loaded banks.
    /// </summary>
    private void RenderBancoRow(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenRow>(0);
        builder.AddAttribute(1, "style", "margin-bottom: 1rem");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(row =>
        {
            RenderLabelColumn(row, L.T("cuentasBancarias.banco"), "Banco");

            row.OpenComponent<RadzenColumn>(10);
            row.AddAttribute(11, "SizeMD", (int?)9);
            row.AddAttribute(12, "ChildContent", (RenderFragment)(column =>
            {
                // The value type is long? so that clearing the selection (AllowClear) can store
                // null in IdBanco. A new model also starts at null, which shows the placeholder.
                column.OpenComponent<RadzenDropDown<long?>>(13);
                column.AddAttribute(14, "Data", bancos);
                column.AddAttribute(15, "TextProperty", "Nombre");
                // The drop-down reads Nombre for display and stores the Id of the chosen bank. For
                // example, choosing a bank with Id 3 sets IdBanco to 3.
                column.AddAttribute(16, "ValueProperty", "Id");
                column.AddAttribute(17, "AllowClear", true);
                column.AddAttribute(18, "Placeholder", L.T("cuentasBancarias.seleccionarBanco"));
                column.AddAttribute(19, "style", "display: block; width: 100%");
                column.AddAttribute(20, "Name", "id_banco");
                column.AddAttribute(21, "Value", cuentasBancaria.IdBanco);
                column.AddAttribute(22, "ValueChanged", EventCallback.Factory.Create<long?>(this, value => cuentasBancaria.IdBanco = value));
                column.AddAttribute(23, "ValueExpression", (Expression<Func<long?>>)(() => cuentasBancaria.IdBanco));
                column.CloseComponent();
            }));
            row.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Static because it uses only its arguments. The Component value links the label to the input
    /// whose Name matches, for example "nro_cuenta".
    /// </summary>
    private static void RenderLabelColumn(RenderTreeBuilder builder, string text, string component)
    {
        builder.OpenComponent<RadzenColumn>(3);
        builder.AddAttribute(4, "SizeMD", (int?)3);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(column =>
        {
            column.OpenComponent<RadzenLabel>(6);
            column.AddAttribute(7, "Text", text);
            column.AddAttribute(8, "Component", component);
            column.AddAttribute(9, "style", "width: 100%");
            column.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The three steps run one after another. Banks are requested only after the account call has
    /// finished, whether or not it failed, because LoadData catches its own exceptions.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await L.InitializeAsync();
        await LoadData();
        await LoadBancos();
    }

    /// <summary>
    /// On success the result replaces the list, with null mapped to an empty list. On any exception
    /// the previous list is kept and an error notification is shown. Either way the finally block
    /// clears isLoading.
    /// </summary>
    private async Task LoadData()
    {
        try
        {
            isLoading = true;
            var result = await DataService.GetAsync<List<CuentaBancariaDto>>("api/cuentasbancarias");
            cuentasBancarias = result ?? new List<CuentaBancariaDto>();
        }
        catch (Exception)
        {
            NotificationService.Notify(new NotificationMessage 
            { 
                Severity = NotificationSeverity.Error, 
                Summary = L.T("common.error"), 
                Detail = L.T("cuentasBancarias.errorCargar") 
            });
        }
        finally
        {
            isLoading = false;
        }
    }

    private async Task LoadBancos()
    {
        try
        {
            // A null result becomes an empty list. On failure the previous list is kept, which is
            // the initial empty list if the first load fails.
            var result = await DataService.GetAsync<List<BancoDto>>("api/bancos");
            bancos = result ?? new List<BancoDto>();
        }
        catch
        {
            // Silenciar error en carga de bancos para no afectar el CRUD principal
        }
    }

    /// <summary>
    /// Switches back to create mode with a fresh model: empty strings, IdBanco null and Id 0.
    /// </summary>
    private void AddButtonClick(Microsoft.AspNetCore.Components.Web.MouseEventArgs args)
    {
        isEdit = false;
        cuentasBancaria = new CuentaBancariaFormModel();
    }

    /// <summary>
    /// Copies the row into a new model instead of binding the grid's DTO directly, so typing in the
    /// form does not change the grid row until a save refetches the list. Null strings become "",
    /// so a row with NroCbu null shows an empty box.
    /// </summary>
    private void EditRow(CuentaBancariaDto args)
    {
        isEdit = true;
        cuentasBancaria = new CuentaBancariaFormModel 
        { 
            Id = args.Id,
            IdBanco = args.IdBanco,
            Descripcion = args.Descripcion ?? "",
            NroCuenta = args.NroCuenta ?? "",
            NroCbu = args.NroCbu ?? "",
            AliasCbu = args.AliasCbu ?? ""
        };
    }

    private async Task GridDeleteButtonClick(Microsoft.AspNetCore.Components.Web.MouseEventArgs args, CuentaBancariaDto cuenta)
    {
        try
        {
            // Confirm yields a nullable bool. Comparing with true treats both a cancel and a
            // dismissed dialog (null) as a no, so nothing is deleted in either case.
            if (await DialogService.Confirm(L.T("cuentasBancarias.confirmarEliminar"), L.T("cuentasBancarias.eliminarRegistro"), 
                new ConfirmOptions { CancelButtonText = L.T("common.cancelar"), OkButtonText = L.T("common.ok") }) == true)
            {
                // The URL carries only the id of the row captured by the template, for example
                // api/cuentasbancarias/42 for Id 42.
                await DataService.DeleteAsync($"api/cuentasbancarias/{cuenta.Id}");
                // Refetches before reloading the grid so that Reload works on the new list. A
                // failing refetch notifies on its own and does not reach the catch below.
                await LoadData();
                
                if (grid0 != null)
                {
                    await grid0.Reload();
                }
            }
        }
        catch (Exception)
        {
            // Covers failures of the dialog, the DELETE request or the grid reload. The form and
            // its mode are left as they were.
            NotificationService.Notify(new NotificationMessage 
            { 
                Severity = NotificationSeverity.Error, 
                Summary = L.T("common.error"), 
                Detail = L.T("cuentasBancarias.errorEliminar") 
            });
        }
    }

    /// <summary>
    /// Builds a create or update DTO from the current form model according to isEdit and sends it.
    /// It then refreshes the list and the grid. Any exception shows the inline alert instead of a
    /// notification.
    /// </summary>
    private async Task FormSubmit()
    {
        try
        {
            // Cleared first so an alert left over from an earlier failed save disappears once a
            // new attempt starts.
            errorVisible = false;

            if (isEdit)
            {
                // The update DTO carries Id in its body as well as in the URL, and both come from
                // the same model value.
                var updateDto = new CuentaBancariaUpdateDto
                {
                    Id = cuentasBancaria.Id,
                    IdBanco = cuentasBancaria.IdBanco,
                    Descripcion = cuentasBancaria.Descripcion,
                    NroCuenta = cuentasBancaria.NroCuenta,
                    NroCbu = cuentasBancaria.NroCbu,
                    AliasCbu = cuentasBancaria.AliasCbu
                };
                
                // The response is read as object and not used; only whether the call throws
                // matters.
                await DataService.PutAsync<object>($"api/cuentasbancarias/{cuentasBancaria.Id}", updateDto);
            }
            else
            {
                // The create DTO has no Id; the model's Id of 0 is not sent.
                var createDto = new CuentaBancariaCreateDto
                {
                    IdBanco = cuentasBancaria.IdBanco,
                    Descripcion = cuentasBancaria.Descripcion,
                    NroCuenta = cuentasBancaria.NroCuenta,
                    NroCbu = cuentasBancaria.NroCbu,
                    AliasCbu = cuentasBancaria.AliasCbu
                };
                
                await DataService.PostAsync<object>("api/cuentasbancarias", createDto);
                // Runs only after the POST returns without throwing. If the POST fails, the user's
                // input stays in the form for another try.
                cuentasBancaria = new CuentaBancariaFormModel();
            }

            // After an update the form model and mode are left unchanged; after a create the form
            // is blank again, so a second save creates no duplicate. The list is refetched.
            await LoadData();
            
            if (grid0 != null)
            {
                await grid0.Reload();
            }
        }
        catch (Exception)
        {
            // Failures of the request, the refetch or the grid reload all end here and only show
            // the alert. Mode and form model keep whatever values they had when the exception was
            // thrown.
            errorVisible = true;
        }
    }

    private void CancelButtonClick(Microsoft.AspNetCore.Components.Web.MouseEventArgs args)
    {
    }

    /// <summary>
    /// Form-side copy of an account. Non-null string defaults keep the bound text boxes from
    /// receiving null, and Id stays 0 until EditRow copies in a real row.
    /// </summary>
    public class CuentaBancariaFormModel
    {
        public long Id { get; set; }
        /// <summary>
        /// Nullable so a form can exist with no bank chosen; it is null both for a new model and
        /// after the drop-down is cleared.
        /// </summary>
        public long? IdBanco { get; set; }
        public string Descripcion { get; set; } = "";
        public string NroCuenta { get; set; } = "";
        public string NroCbu { get; set; } = "";
        public string AliasCbu { get; set; } = "";
    }
}
