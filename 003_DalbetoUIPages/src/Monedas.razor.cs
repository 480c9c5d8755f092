/*
 * A routed Blazor page, written as a hand-built render tree, that lists currencies in one card and
 * edits the selected currency and its quotes in a second card. Data flows from DataService GET
 * calls into the monedas and cotizaciones lists, which the two grids bind to. Row selection, the
 * add button, uploads and dialogs change the shared fields isEdit, moneda, cotizaciones and
 * monedaImagenUrl, and the next render reflects them. Saves and deletes go through DataService and
 * are followed by a reload of the affected list and a Reload of the captured grid. When
 * GlobalState.IsMauiPlatform is true, the add button, delete column and edit form are left out,
 * and a read-only detail is shown instead.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Radzen;
using Radzen.Blazor;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages
{
    [Route("/moneda")]
    public class Monedas : ComponentBase
    {
        /// <summary>
        /// Besides its other uses, every visible text on the page comes from L.T with a key.
        /// OnInitializedAsync awaits L.InitializeAsync before anything else.
        /// </summary>
        [Inject] private ILocalizationService L { get; set; } = default!;
        [Inject] private IConfiguration Configuration { get; set; } = default!;
        [Inject] private IGlobalStateService GlobalState { get; set; } = default!;
        [Inject] private NotificationService NotificationService { get; set; } = default!;
        [Inject] private DialogService DialogService { get; set; } = default!;
        [Inject] private NavigationManager NavigationManager { get; set; } = default!;
        [Inject] private IDataService DataService { get; set; } = default!;
        /// <summary>
        /// Bound as the currency grid's Data. LoadData replaces the whole list, so it never holds
        /// stale entries mixed with new ones.
        /// </summary>
        private List<MonedaDto> monedas = new();
        /// <summary>
        /// Quotes for the currency in moneda. LoadCotizaciones refills it, and AddButtonClick
        /// clears it so an earlier currency's quotes are not shown beside a new blank form.
        /// </summary>
        private List<CotizacionDto> cotizaciones = new();
        /// <summary>
        /// Both grid references are filled by AddComponentReferenceCapture after the grids first
        /// render. Until then they are null, which is why every Reload call is guarded.
        /// </summary>
        private RadzenDataGrid<MonedaDto> grid0;
        private RadzenDataGrid<CotizacionDto> gridCotizaciones;
        /// <summary>
        /// False means the form creates a currency (POST). True means it updates moneda.Id (PUT),
        /// and it also switches on the image row and the quotes section.
        /// </summary>
        private bool isEdit = false;
        /// <summary>
        /// Starts true so the first render, which happens while OnInitializedAsync is still
        /// awaiting, shows the grid in its loading state.
        /// </summary>
        private bool isLoading = true;
        /// <summary>
        /// Drives the Visible flag of the error alert in RenderDetail. Only FormSubmit sets or
        /// clears it.
        /// </summary>
        private bool errorVisible;
        /// <summary>
        /// The object the template form edits. Handlers replace it with a new instance rather than
        /// mutating it, so each selection starts from fresh values.
        /// </summary>
        private MonedaFormModel moneda = new();
        /// <summary>
        /// Resolved URL for the image preview. An empty string hides the preview image and leaves
        /// only the upload control.
        /// </summary>
        private string monedaImagenUrl = "";

        /// <summary>
        /// Sequence numbers restart at 0 inside every RenderFragment lambda because each lambda
        /// writes into its own frame. Only the numbers within one builder call chain need to be
        /// stable and distinct.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, L.T("monedas.titulo"))));
            builder.CloseComponent();

            // The stack holds the header row first and the two-card content row below it.
            builder.OpenComponent<RadzenStack>(2);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(stack =>
            {
                RenderHeader(stack);
                RenderContent(stack);
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Sequence numbers 10 to 12 continue after the title (0 to 1) and stack (2 to 3) opened by
        /// BuildRenderTree. RenderContent picks up at 20 for the same reason.
        /// </summary>
        private void RenderHeader(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenRow>(10);
            builder.AddAttribute(11, "AlignItems", AlignItems.Center);
            builder.AddAttribute(12, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenColumn>(0);
                row.AddAttribute(1, "Size", (int?)12);
                row.AddAttribute(2, "SizeMD", (int?)6);
                row.AddAttribute(3, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenText>(0);
                    column.AddAttribute(1, "Text", L.T("monedas.titulo"));
                    column.AddAttribute(2, "TextStyle", TextStyle.H3);
                    column.AddAttribute(3, "TagName", TagName.H1);
                    column.AddAttribute(4, "style", "margin: 0");
                    column.CloseComponent();
                }));
                row.CloseComponent();

                row.OpenComponent<RadzenColumn>(4);
                row.AddAttribute(5, "Size", (int?)12);
                row.AddAttribute(6, "SizeMD", (int?)6);
                row.AddAttribute(7, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenStack>(0);
                    column.AddAttribute(1, "Orientation", Orientation.Horizontal);
                    column.AddAttribute(2, "AlignItems", AlignItems.Center);
                    column.AddAttribute(3, "JustifyContent", JustifyContent.End);
                    column.AddAttribute(4, "Gap", "0.5rem");
                    column.AddAttribute(5, "ChildContent", (RenderFragment)(buttons =>
                    {
                        // On MAUI no add button is rendered. Together with the hidden delete
                        // column and the read-only detail, this means the page cannot create or
                        // change currencies there.
                        if (!GlobalState.IsMauiPlatform)
                        {
                            buttons.OpenComponent<RadzenButton>(0);
                            buttons.AddAttribute(1, "Icon", "add_circle_outline");
                            buttons.AddAttribute(2, "Text", L.T("botones.agregar"));
                            // Resets the detail card to a blank create form. The column sizes
                            // above split the row in halves from the MD breakpoint and stack the
                            // halves full width below it.
                            buttons.AddAttribute(3, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, AddButtonClick));
                            buttons.AddAttribute(4, "Variant", Variant.Flat);
                            buttons.CloseComponent();
                        }
                    }));
                    column.CloseComponent();
                }));
                row.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Left card: the currency list. Right card: the detail. Both are half width from MD up and
        /// use height 100% so the cards line up.
        /// </summary>
        private void RenderContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenRow>(20);
            builder.AddAttribute(21, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenColumn>(0);
                row.AddAttribute(1, "SizeMD", (int?)6);
                row.AddAttribute(2, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenCard>(0);
                    column.AddAttribute(1, "style", "height: 100%");
                    column.AddAttribute(2, "ChildContent", (RenderFragment)RenderMonedasGrid);
                    column.CloseComponent();
                }));
                row.CloseComponent();

                row.OpenComponent<RadzenColumn>(3);
                row.AddAttribute(4, "SizeMD", (int?)6);
                row.AddAttribute(5, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenCard>(0);
                    column.AddAttribute(1, "style", "height: 100%;margin-top:0px;");
                    column.AddAttribute(2, "ChildContent", (RenderFragment)RenderDetail);
                    column.CloseComponent();
                }));
                row.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Filtering and paging are off and sorting is on. All rows are bound directly, and
        /// AllowVirtualization renders only those in view.
        /// </summary>
        private void RenderMonedasGrid(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenDataGrid<MonedaDto>>(0);
            builder.AddAttribute(1, "ColumnWidth", "200px");
            builder.AddAttribute(2, "AllowFiltering", false);
            builder.AddAttribute(3, "AllowPaging", false);
            builder.AddAttribute(4, "AllowSorting", true);
            builder.AddAttribute(5, "ShowPagingSummary", true);
            builder.AddAttribute(6, "PageSizeOptions", (IEnumerable<int>)new[] { 5, 10, 20, 30 });
            builder.AddAttribute(7, "Data", (IEnumerable<MonedaDto>)monedas);
            // Selecting a row calls OnMonedaRowSelect, which decides between the MAUI read-only
            // view and EditRow.
            builder.AddAttribute(8, "RowSelect", EventCallback.Factory.Create<MonedaDto>(this, OnMonedaRowSelect));
            builder.AddAttribute(9, "EmptyText", L.T("grid.sinRegistros"));
            builder.AddAttribute(10, "PageSizeText", L.T("grid.itemsPorPagina"));
            builder.AddAttribute(11, "PagingSummaryFormat", L.T("grid.paginaSummary"));
            builder.AddAttribute(12, "AllowVirtualization", true);
            // isLoading is read at render time, so the grid's loading state follows LoadData's
            // try/finally across renders.
            builder.AddAttribute(13, "IsLoading", isLoading);
            builder.AddAttribute(14, "Columns", (RenderFragment)(columns =>
            {
                columns.OpenComponent<RadzenDataGridColumn<MonedaDto>>(0);
                columns.AddAttribute(1, "Property", "Nombre");
                columns.AddAttribute(2, "Title", L.T("monedas.moneda"));
                columns.AddAttribute(3, "Width", "80%");
                columns.CloseComponent();

                if (!GlobalState.IsMauiPlatform)
                {
                    columns.OpenComponent<RadzenDataGridColumn<MonedaDto>>(4);
                    columns.AddAttribute(5, "Filterable", false);
                    columns.AddAttribute(6, "Sortable", false);
                    columns.AddAttribute(7, "Width", "20%");
                    columns.AddAttribute(8, "TextAlign", TextAlign.Center);
                    // The template lambda runs once per row and captures that row's MonedaDto, so
                    // each delete button targets its own currency.
                    columns.AddAttribute(9, "Template", (RenderFragment<MonedaDto>)(monedaItem => button =>
                        RenderDeleteButton(button, EventCallback.Factory.Create<MouseEventArgs>(this, args => GridDeleteButtonClick(args, monedaItem)))));
                    columns.CloseComponent();
                }
            }));
            // Stores the grid instance so later handlers can call grid0.Reload after the monedas
            // list is replaced.
            builder.AddComponentReferenceCapture(15, value => grid0 = (RadzenDataGrid<MonedaDto>)value);
            builder.CloseComponent();
        }

        /// <summary>
        /// Shared by both grids. The caller supplies the click callback, which already carries the
        /// row item it acts on.
        /// </summary>
        private void RenderDeleteButton(RenderTreeBuilder builder, EventCallback<MouseEventArgs> click)
        {
            builder.OpenComponent<RadzenButton>(0);
            builder.AddAttribute(1, "ButtonStyle", ButtonStyle.Danger);
            builder.AddAttribute(2, "Icon", "delete");
            builder.AddAttribute(3, "Size", ButtonSize.Medium);
            builder.AddAttribute(4, "Shade", Shade.Lighter);
            builder.AddAttribute(5, "Variant", Variant.Flat);
            builder.AddAttribute(6, "Click", click);
            // Marks onclick to stop propagating, so pressing delete does not also reach the row
            // and fire the grid's RowSelect, which would load that row into the detail.
            builder.AddEventStopPropagationAttribute(7, "onclick", true);
            builder.CloseComponent();
        }

        /// <summary>
        /// The error alert is always in the tree and is only toggled by errorVisible. The rest
        /// depends on the platform.
        /// </summary>
        private void RenderDetail(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenAlert>(0);
            builder.AddAttribute(1, "Shade", Shade.Lighter);
            builder.AddAttribute(2, "Variant", Variant.Flat);
            builder.AddAttribute(3, "Size", AlertSize.Small);
            builder.AddAttribute(4, "AlertStyle", AlertStyle.Danger);
            builder.AddAttribute(5, "Visible", errorVisible);
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(alert => alert.AddContent(0, L.T("monedas.errorGuardar"))));
            builder.CloseComponent();

            if (GlobalState.IsMauiPlatform)
            {
                // On MAUI nothing below the alert appears until a row is selected, because
                // OnMonedaRowSelect is what sets isEdit to true.
                if (isEdit && moneda != null)
                {
                    builder.OpenComponent<RadzenText>(10);
                    builder.AddAttribute(11, "Text", moneda.Nombre);
                    builder.AddAttribute(12, "TextStyle", TextStyle.H6);
                    builder.AddAttribute(13, "Style", "margin-bottom: 10px;");
                    builder.CloseComponent();

                    builder.OpenComponent<RadzenStack>(14);
                    builder.AddAttribute(15, "Orientation", Orientation.Horizontal);
                    builder.AddAttribute(16, "AlignItems", AlignItems.Center);
                    builder.AddAttribute(17, "JustifyContent", JustifyContent.SpaceBetween);
                    builder.AddAttribute(18, "Gap", "0.5rem");
                    builder.AddAttribute(19, "ChildContent", (RenderFragment)(stack =>
                    {
                        stack.OpenComponent<RadzenText>(0);
                        stack.AddAttribute(1, "Text", L.T("monedas.cotizaciones"));
                        stack.AddAttribute(2, "TextStyle", TextStyle.H6);
                        stack.CloseComponent();
                    }));
                    builder.CloseComponent();

                    // allowDelete false leaves out the delete column. Rows can still be selected,
                    // which opens the quote edit dialog.
                    RenderCotizacionesGrid(builder, false);
                }
            }
            else
            {
                // On other platforms the form is present from the start. With isEdit false it
                // first acts as a create form.
                builder.OpenComponent<RadzenTemplateForm<MonedaFormModel>>(40);
                builder.AddAttribute(41, "Data", moneda);
                builder.AddAttribute(42, "Visible", moneda != null);
                // The Submit callback runs FormSubmit when the save button, a Submit-type button
                // inside this form, is pressed.
                builder.AddAttribute(43, "Submit", EventCallback.Factory.Create<MonedaFormModel>(this, FormSubmit));
                // The EditContext argument is ignored. The method group RenderForm is returned as
                // the content fragment, and it reads moneda directly.
                builder.AddAttribute(44, "ChildContent", (RenderFragment<EditContext>)(context => RenderForm));
                builder.CloseComponent();
            }
        }

        private void RenderForm(RenderTreeBuilder builder)
        {
            // Offsets 0, 10 and 20 leave room for the three sequence numbers RenderLabeledRow uses
            // (sequence, +1, +2) before the next row. Name and sigla bind through setter lambdas,
            // so typing writes straight into the current moneda instance.
            RenderLabeledRow(builder, 0, L.T("formularios.nombre"), "nombre", field =>
                RenderTextBox(field, "nombre", moneda.Nombre, value => moneda.Nombre = value, () => moneda.Nombre));

            RenderLabeledRow(builder, 10, L.T("monedas.sigla"), "sigla", field =>
                RenderTextBox(field, "sigla", moneda.Sigla, value => moneda.Sigla = value, () => moneda.Sigla));

            // The image row and the quotes section only appear for an existing currency, since
            // both use moneda.Id: the upload handler PUTs to api/monedas/{Id} and the quote dialog
            // receives it as IdMoneda.
            if (isEdit)
            {
                RenderLabeledRow(builder, 20, L.T("formularios.imagen"), "imagen", field =>
                {
                    if (!string.IsNullOrEmpty(monedaImagenUrl))
                    {
                        field.OpenComponent<RadzenImage>(0);
                        field.AddAttribute(1, "Style", "width: 100px; height: 100px; object-fit: contain; margin-bottom: 10px; border: 1px solid #ddd; border-radius: 4px;");
                        field.AddAttribute(2, "Path", monedaImagenUrl);
                        field.CloseComponent();
                    }

                    field.OpenComponent<RadzenUpload>(3);
                    field.AddAttribute(4, "Accept", "image/*");
                    field.AddAttribute(5, "Complete", EventCallback.Factory.Create<UploadCompleteEventArgs>(this, UploadImagenComplete));
                    field.AddAttribute(6, "Error", EventCallback.Factory.Create<UploadErrorEventArgs>(this, UploadImagenError));
                    field.AddAttribute(7, "Url", $"{GetApiBaseUrl()}/upload/{GlobalState.UserId}/{GlobalState.EmpresaId}");
                    field.AddAttribute(8, "ChooseText", L.T("formularios.seleccionarImagen"));
                    field.AddAttribute(9, "Style", "width: 100%");
                    field.CloseComponent();
                });
            }

            if (isEdit)
            {
                builder.OpenComponent<RadzenStack>(30);
                builder.AddAttribute(31, "Orientation", Orientation.Horizontal);
                builder.AddAttribute(32, "AlignItems", AlignItems.Center);
                builder.AddAttribute(33, "JustifyContent", JustifyContent.SpaceBetween);
                builder.AddAttribute(34, "Gap", "0.5rem");
                builder.AddAttribute(35, "ChildContent", (RenderFragment)(stack =>
                {
                    stack.OpenComponent<RadzenText>(0);
                    stack.AddAttribute(1, "Text", L.T("monedas.cotizaciones"));
                    stack.AddAttribute(2, "TextStyle", TextStyle.H6);
                    stack.CloseComponent();

                    stack.OpenComponent<RadzenButton>(3);
                    stack.AddAttribute(4, "Icon", "add_circle_outline");
                    stack.AddAttribute(5, "Text", "");
                    // Opens the add-quote dialog for the currency being edited. The button has an
                    // icon and no text.
                    stack.AddAttribute(6, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, AddCotizacionClick));
                    stack.AddAttribute(7, "Variant", Variant.Flat);
                    stack.CloseComponent();
                }));
                builder.CloseComponent();

                // The delete column is enabled here because this branch only renders outside MAUI.
                RenderCotizacionesGrid(builder, true);
            }

            // Sequence 200 keeps the button bar after the grid's 100 to 108 range and the stack's
            // 30 to 35, so the numbers stay in increasing order within this builder.
            builder.OpenComponent<RadzenStack>(200);
            builder.AddAttribute(201, "Orientation", Orientation.Horizontal);
            builder.AddAttribute(202, "AlignItems", AlignItems.Center);
            builder.AddAttribute(203, "JustifyContent", JustifyContent.End);
            builder.AddAttribute(204, "Gap", "0.5rem");
            builder.AddAttribute(205, "Style", "margin-top: 15px");
            builder.AddAttribute(206, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<RadzenButton>(0);
                stack.AddAttribute(1, "ButtonStyle", ButtonStyle.Primary);
                // Submit type lets the enclosing template form handle the click and raise its
                // Submit callback.
                stack.AddAttribute(2, "ButtonType", ButtonType.Submit);
                stack.AddAttribute(3, "Icon", "save");
                stack.AddAttribute(4, "Text", L.T("botones.guardar"));
                stack.AddAttribute(5, "Variant", Variant.Flat);
                stack.CloseComponent();

                stack.OpenComponent<RadzenButton>(6);
                stack.AddAttribute(7, "ButtonStyle", ButtonStyle.Light);
                stack.AddAttribute(8, "Text", L.T("common.cancelar"));
                stack.AddAttribute(9, "Variant", Variant.Flat);
                stack.AddAttribute(10, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelButtonClick));
                stack.AddAttribute(11, "Visible", false);
                stack.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Lays out a label taking 3 of 12 columns and a field taking 9 from MD up. The component
        /// argument must equal the field's Name so the RadzenLabel points at that input.
        /// </summary>
        private void RenderLabeledRow(RenderTreeBuilder builder, int sequence, string label, string component, RenderFragment field)
        {
            builder.OpenComponent<RadzenRow>(sequence);
            // Offsets from the caller's sequence keep the row's attributes unique within the
            // shared builder.
            builder.AddAttribute(sequence + 1, "style", "margin-bottom: 1rem");
            builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenColumn>(0);
                row.AddAttribute(1, "SizeMD", (int?)3);
                row.AddAttribute(2, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenLabel>(0);
                    column.AddAttribute(1, "Text", label);
                    column.AddAttribute(2, "Component", component);
                    column.AddAttribute(3, "style", "width: 100%");
                    column.CloseComponent();
                }));
                row.CloseComponent();

                row.OpenComponent<RadzenColumn>(3);
                row.AddAttribute(4, "SizeMD", (int?)9);
                row.AddAttribute(5, "ChildContent", field);
                row.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Value, ValueChanged and ValueExpression together form a two-way binding. ValueExpression
        /// identifies the bound property (for example moneda.Nombre) to the form's EditContext.
        /// </summary>
        private void RenderTextBox(RenderTreeBuilder builder, string name, string value, Action<string> setValue, Expression<Func<string>> valueExpression)
        {
            builder.OpenComponent<RadzenTextBox>(0);
            builder.AddAttribute(1, "style", "display: block; width: 100%");
            builder.AddAttribute(2, "Name", name);
            builder.AddAttribute(3, "Value", value);
            builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            builder.AddAttribute(5, "ValueExpression", valueExpression);
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders into the caller's builder at 100 to 108 in both call sites, so those numbers
        /// must not clash with the caller's other frames.
        /// </summary>
        private void RenderCotizacionesGrid(RenderTreeBuilder builder, bool allowDelete)
        {
            builder.OpenComponent<RadzenDataGrid<CotizacionDto>>(100);
            builder.AddAttribute(101, "Data", (IEnumerable<CotizacionDto>)cotizaciones);
            builder.AddAttribute(102, "RowSelect", EventCallback.Factory.Create<CotizacionDto>(this, EditCotizacionRow));
            builder.AddAttribute(103, "Style", "margin-top: 10px");
            builder.AddAttribute(104, "EmptyText", L.T("monedas.sinCotizaciones"));
            builder.AddAttribute(105, "PageSizeText", L.T("grid.itemsPorPagina"));
            builder.AddAttribute(106, "AllowVirtualization", true);
            builder.AddAttribute(107, "Columns", (RenderFragment)(columns =>
            {
                columns.OpenComponent<RadzenDataGridColumn<CotizacionDto>>(0);
                columns.AddAttribute(1, "Property", "MonedaNombre");
                columns.AddAttribute(2, "Title", L.T("monedas.moneda"));
                columns.CloseComponent();

                columns.OpenComponent<RadzenDataGridColumn<CotizacionDto>>(3);
                columns.AddAttribute(4, "Property", "Cotizacion");
                columns.AddAttribute(5, "Title", L.T("monedas.cotizacion"));
                columns.AddAttribute(6, "TextAlign", TextAlign.End);
                // Formats with the current culture, e.g. 1234.5 renders as "$ 1,234.50" under
                // en-US.
                columns.AddAttribute(7, "FormatString", "$ {0:N2}");
                columns.CloseComponent();

                if (allowDelete)
                {
                    columns.OpenComponent<RadzenDataGridColumn<CotizacionDto>>(8);
                    columns.AddAttribute(9, "Filterable", false);
                    columns.AddAttribute(10, "Sortable", false);
                    columns.AddAttribute(11, "Width", "70px");
                    columns.AddAttribute(12, "TextAlign", TextAlign.Center);
                    // As in the currency grid, each row's template captures its own CotizacionDto
                    // for the delete callback.
                    columns.AddAttribute(13, "Template", (RenderFragment<CotizacionDto>)(cotizacionItem => button =>
                        RenderDeleteButton(button, EventCallback.Factory.Create<MouseEventArgs>(this, args => GridDeleteCotizacionClick(args, cotizacionItem)))));
                    columns.CloseComponent();
                }
            }));
            // Kept so quote handlers can call Reload after the cotizaciones list is replaced.
            builder.AddComponentReferenceCapture(108, value => gridCotizaciones = (RadzenDataGrid<CotizacionDto>)value);
            builder.CloseComponent();
        }

        /// <summary>
        /// Blazor renders once at the first incomplete await here, with empty lists and isLoading
        /// true. It renders again after this method completes.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await L.InitializeAsync();
            await LoadData();
        }

        /// <summary>
        /// Loads every currency. On failure the previous list is kept and a notification is shown,
        /// so callers never see an exception from this method.
        /// </summary>
        private async Task LoadData()
        {
            try
            {
                // Set at the start so a reload triggered by a delete or save also shows the grid
                // as loading until the finally block.
                isLoading = true;
                var result = await DataService.GetAsync<List<MonedaDto>>("api/monedas");
                // A null response becomes an empty list, so the grid shows its empty text instead
                // of failing on null Data.
                monedas = result ?? new List<MonedaDto>();
            }
            catch (Exception)
            {
                NotificationService.Notify(NotificationSeverity.Error,
                    L.T("common.error"),
                    L.T("monedas.errorCargar"));
            }
            finally
            {
                isLoading = false;
            }
        }

        /// <summary>
        /// Takes a decimal, so the long moneda.Id converts implicitly. InvariantCulture keeps the
        /// query value free of culture-specific separators, e.g. 42 is sent as monedaId=42.
        /// </summary>
        private async Task LoadCotizaciones(decimal monedaId)
        {
            try
            {
                var result = await DataService.GetAsync<List<CotizacionDto>>($"api/cotizaciones?monedaId={monedaId.ToString(System.Globalization.CultureInfo.InvariantCulture)}");
                // On error the previous quotes remain and only a notification is shown. As with
                // LoadData, nothing is thrown to the caller.
                cotizaciones = result ?? new List<CotizacionDto>();
            }
            catch (Exception)
            {
                NotificationService.Notify(NotificationSeverity.Error,
                    L.T("common.error"),
                    L.T("monedas.errorCargarCotizaciones"));
            }
        }

        /// <summary>
        /// Puts the form into create mode with a blank model, no quotes and no image preview.
        /// Nothing is sent to the server until the form is submitted.
        /// </summary>
        private void AddButtonClick(MouseEventArgs args)
        {
            isEdit = false;
            moneda = new MonedaFormModel();
            cotizaciones = new List<CotizacionDto>();
            monedaImagenUrl = "";
        }

        /// <summary>
        /// Both branches set isEdit and load the quotes. The MAUI branch does not copy Imagen or
        /// resolve an image URL, because its read-only view shows only the name and the quotes.
        /// </summary>
        private async Task OnMonedaRowSelect(MonedaDto args)
        {
            if (GlobalState.IsMauiPlatform)
            {
                isEdit = true;
                moneda = new MonedaFormModel
                {
                    Id = args.Id,
                    Nombre = args.Nombre ?? "",
                    Sigla = args.Sigla ?? "",
                };
                await LoadCotizaciones(args.Id);
                return;
            }
            // Outside MAUI, selection goes through EditRow, which also prepares the image preview.
            await EditRow(args);
        }

        /// <summary>
        /// Fills the form from the selected row, resolves the preview URL, then awaits the quote
        /// load. The form can render with the new name before its quotes arrive.
        /// </summary>
        private async Task EditRow(MonedaDto args)
        {
            isEdit = true;
            moneda = new MonedaFormModel
            {
                Id = args.Id,
                Nombre = args.Nombre ?? "",
                Sigla = args.Sigla ?? "",
                Imagen = args.Imagen ?? ""
            };
            monedaImagenUrl = GetImageUrl(args.Imagen);
            await LoadCotizaciones(args.Id);
        }

        /// <summary>
        /// Turns a stored image path into a displayable URL. Empty input, or the value
        /// "sinimagen.png", gives "" and therefore no preview. Anything starting with "http" (https
        /// included) is returned unchanged. Otherwise the path is prefixed with the configured
        /// public URL.
        /// </summary>
        private string GetImageUrl(string imagePath)
        {
            if (string.IsNullOrEmpty(imagePath) || imagePath == "sinimagen.png")
            {
                return "";
            }
            if (imagePath.StartsWith("http"))
            {
                return imagePath;
            }
            var publicUrl = Configuration["CloudflareR2:PublicUrl"] ?? "";
            // Replace collapses each pair of slashes once: "a//b.png" becomes "a/b.png", but
            // "a///b.png" becomes "a//b.png".
            var normalizedPath = imagePath.Replace("//", "/");
            if (!normalizedPath.StartsWith("/"))
            {
                normalizedPath = "/" + normalizedPath;
            }
            return publicUrl + normalizedPath;
        }

        private string GetApiBaseUrl()
        {
            return Configuration["ApiBaseUrl"] ?? "";
        }

        /// <summary>
        /// Runs after RadzenUpload finishes. It reads the returned URL and saves it to the currency
        /// immediately, without waiting for the form's save button.
        /// </summary>
        private async Task UploadImagenComplete(UploadCompleteEventArgs args)
        {
            try
            {
                // The JsonDocument is disposed when the try block ends. GetProperty throws if the
                // response has no "url" property, which lands in the catch and shows the image
                // error.
                using var doc = args.JsonResponse;
                var root = doc.RootElement;
                var imagenUrl = root.GetProperty("url").ToString();

                // moneda.Imagen keeps the value as returned. monedaImagenUrl gets the resolved
                // form, so a relative path is prefixed for display only.
                moneda.Imagen = imagenUrl;
                monedaImagenUrl = GetImageUrl(imagenUrl);

                // The PUT sends the name and sigla as they stand in the form at this moment, so
                // any unsaved edits in those fields are saved along with the image.
                var updateDto = new MonedaUpdateDto
                {
                    Id = moneda.Id,
                    Nombre = moneda.Nombre,
                    Sigla = moneda.Sigla,
                    Imagen = moneda.Imagen
                };
                await DataService.PutAsync<object>($"api/monedas/{moneda.Id}", updateDto);
                NotificationService.Notify(NotificationSeverity.Success,
                    L.T("common.exito"),
                    L.T("monedas.imagenGuardada"),
                    duration: 4000);
                StateHasChanged();
            }
            catch (Exception)
            {
                NotificationService.Notify(NotificationSeverity.Error,
                    L.T("common.error"),
                    L.T("monedas.errorGuardarImagen"));
            }
        }

        /// <summary>
        /// Called when the upload itself fails. moneda and the preview are left unchanged.
        /// </summary>
        private void UploadImagenError(UploadErrorEventArgs args)
        {
            NotificationService.Notify(NotificationSeverity.Error,
                L.T("common.error"),
                L.T("monedas.errorSubirImagen"));
        }

        /// <summary>
        /// Confirm returns a nullable bool, and only an explicit true deletes, so closing the
        /// dialog counts as cancel. After the delete the list is refetched and the grid reloaded. A
        /// failure in the delete call shows the delete error, while a failed reload reports through
        /// LoadData's own notification.
        /// </summary>
        private async Task GridDeleteButtonClick(MouseEventArgs args, MonedaDto monedaItem)
        {
            try
            {
                if (await DialogService.Confirm(L.T("monedas.confirmarEliminar"), L.T("monedas.eliminarRegistro"),
                    new ConfirmOptions { OkButtonText = L.T("common.ok"), CancelButtonText = L.T("common.cancelar") }) == true)
                {
                    await DataService.DeleteAsync($"api/monedas/{monedaItem.Id}");
                    await LoadData();
                    if (grid0 != null)
                    {
                        await grid0.Reload();
                    }
                }
            }
            catch (Exception)
            {
                NotificationService.Notify(NotificationSeverity.Error,
                    L.T("common.error"),
                    L.T("monedas.errorEliminar"));
            }
        }

        /// <summary>
        /// Reloads the quotes only when the dialog returns a non-null result. The (decimal) cast
        /// makes the boxed IdMoneda a decimal rather than a long.
        /// </summary>
        private async Task AddCotizacionClick(MouseEventArgs args)
        {
            // The dictionary key must match the parameter name on AddCotizacione. A null result
            // means the dialog closed without a value, and nothing is reloaded.
            var result = await DialogService.OpenAsync<AddCotizacione>(L.T("monedas.agregarCotizacion"),
                new Dictionary<string, object>
                {
                    { "IdMoneda", (decimal)moneda.Id }
                });
            if (result != null)
            {
                await LoadCotizaciones(moneda.Id);
                if (gridCotizaciones != null)
                {
                    await gridCotizaciones.Reload();
                }
            }
        }

        /// <summary>
        /// Opens the edit dialog for the selected quote by its Id. A non-null result triggers a
        /// refetch of the quotes for the current moneda.Id and a grid reload.
        /// </summary>
        private async Task EditCotizacionRow(CotizacionDto args)
        {
            var result = await DialogService.OpenAsync<EditCotizacion>(L.T("monedas.editarCotizacion"), new Dictionary<string, object> { { "Id", args.Id } });
            if (result != null)
            {
                await LoadCotizaciones(moneda.Id);
                if (gridCotizaciones != null)
                {
                    await gridCotizaciones.Reload();
                }
            }
        }

        /// <summary>
        /// Same confirm, delete and reload sequence as for currencies, scoped to the quotes of the
        /// currency currently in moneda.
        /// </summary>
        private async Task GridDeleteCotizacionClick(MouseEventArgs args, CotizacionDto cotizacionItem)
        {
            try
            {
                if (await DialogService.Confirm(L.T("monedas.confirmarEliminarCotizacion"), L.T("monedas.eliminarCotizacion"),
                    new ConfirmOptions { OkButtonText = L.T("common.ok"), CancelButtonText = L.T("common.cancelar") }) == true)
                {
                    await DataService.DeleteAsync($"api/cotizaciones/{cotizacionItem.Id}");
                    await LoadCotizaciones(moneda.Id);
                    if (gridCotizaciones != null)
                    {
                        await gridCotizaciones.Reload();
                    }
                }
            }
            catch (Exception)
            {
                NotificationService.Notify(NotificationSeverity.Error,
                    L.T("common.error"),
                    L.T("monedas.errorEliminarCotizacion"));
            }
        }

        /// <summary>
        /// Clears the error alert, then PUTs or POSTs depending on isEdit. Any exception from the
        /// save sets errorVisible instead of showing a notification. The currency list is refreshed
        /// after either kind of save.
        /// </summary>
        private async Task FormSubmit()
        {
            try
            {
                errorVisible = false;
                if (isEdit)
                {
                    var updateDto = new MonedaUpdateDto
                    {
                        Id = moneda.Id,
                        Nombre = moneda.Nombre,
                        Sigla = moneda.Sigla,
                        Imagen = moneda.Imagen
                    };
                    await DataService.PutAsync<object>($"api/monedas/{moneda.Id}", updateDto);
                }
                else
                {
                    // The create DTO has no Id or image. An image can only be attached later in
                    // edit mode, once the currency exists.
                    var createDto = new MonedaCreateDto
                    {
                        Nombre = moneda.Nombre,
                        Sigla = moneda.Sigla
                    };
                    await DataService.PostAsync<object>("api/monedas", createDto);
                    // After a successful create, the form is replaced with a blank model and
                    // isEdit stays false, so the form is ready for another new currency.
                    moneda = new MonedaFormModel();
                }
                // LoadData reports its own failures by notification, so a failed refresh after a
                // successful save does not show the error alert.
                await LoadData();
                if (grid0 != null)
                {
                    await grid0.Reload();
                }
            }
            catch (Exception)
            {
                errorVisible = true;
            }
        }

        private void CancelButtonClick(MouseEventArgs args)
        {
        }

        /// <summary>
        /// Backing model for the template form. Id stays 0 in create mode, and the string
        /// properties default to "" so the text boxes never bind to null.
        /// </summary>
        public class MonedaFormModel
        {
            public long Id { get; set; }
            public string Nombre { get; set; } = "";
            public string Sigla { get; set; } = "";
            public string Imagen { get; set; } = "";
        }
    }
}
