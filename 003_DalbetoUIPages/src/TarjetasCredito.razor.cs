/*
 * Renders a Blazor page at /tarjetas-credito that lists cards from an API in a Radzen grid beside
 * a one-field editor form, building the whole markup by hand in BuildRenderTree and its helper
 * fragments. OnInitializedAsync fetches the list through LoadData, and the search box refetches it
 * with a query string and sends the grid back to its first page. Selecting a row copies it into
 * the tarjeta field with isEdit set, and the add button puts a blank record there instead.
 * FormSubmit then posts or puts, reloads and clears tarjeta, while the delete button asks for
 * confirmation, deletes and reloads. The fields tarjetas, tarjeta, isEdit, isLoading and
 * errorVisible are the shared state that every render method reads.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Dalbeto.Shared.Models.DTOs;
using Radzen;
using Radzen.Blazor;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages
{
    [Route("/tarjetas-credito")]
    public class TarjetasCredito : ComponentBase
    {
        [Inject] private ILocalizationService L { get; set; } = default!;
        [Inject] private NotificationService NotificationService { get; set; } = default!;
        [Inject] private DialogService DialogService { get; set; } = default!;
        [Inject] private NavigationManager NavigationManager { get; set; } = default!;
        [Inject] private IDataService DataService { get; set; } = default!;

        /// <summary>
        /// Replaced wholesale by LoadData rather than mutated, and passed to the grid as Data on
        /// every render.
        /// </summary>
        private List<TarjetaDto> tarjetas = new();
        /// <summary>
        /// Starts true so the grid shows its loading state before the first fetch completes.
        /// </summary>
        private bool isLoading = true;
        private string search = "";
        /// <summary>
        /// Filled by the reference capture in BuildGrid, so it is null until the grid has rendered
        /// once.
        /// </summary>
        private RadzenDataGrid<TarjetaDto> grid0 = default!;
        /// <summary>
        /// Null means no form is rendered; AddButtonClick and EditRow set it, and a successful
        /// FormSubmit clears it.
        /// </summary>
        private TarjetaDto tarjeta = null!;
        /// <summary>
        /// Chooses between PUT and POST in FormSubmit and picks which success message is shown.
        /// </summary>
        private bool isEdit = false;
        /// <summary>
        /// Drives the error alert in the editor; cleared on every new selection and at the start of
        /// each submit attempt.
        /// </summary>
        private bool errorVisible;

        /// <summary>
        /// Each nested RenderFragment gets its own builder, so sequence numbers restart at 0 inside
        /// every fragment; they must stay fixed literals so the renderer's diff can match frames
        /// between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, L.T("tarjetasCredito.titulo"))));
            builder.CloseComponent();

            builder.OpenComponent<RadzenStack>(2);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)BuildPageContent);
            builder.CloseComponent();
        }

        private void BuildPageContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenRow>(0);
            builder.AddComponentParameter(1, "AlignItems", AlignItems.Center);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)BuildHeaderRow);
            builder.CloseComponent();

            builder.OpenComponent<RadzenTextBox>(3);
            builder.AddComponentParameter(4, "Placeholder", L.T("common.buscar"));
            builder.AddComponentParameter(5, "style", "display: block; width: 100%");
            // oninput fires on every keystroke, so each character typed triggers a new API request
            // through Search.
            builder.AddComponentParameter(6, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, Search));
            builder.CloseComponent();

            builder.OpenComponent<RadzenRow>(7);
            builder.AddAttribute(8, "ChildContent", (RenderFragment)BuildContentRow);
            builder.CloseComponent();
        }

        private void BuildHeaderRow(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenColumn>(0);
            builder.AddComponentParameter(1, "Size", (int?)12);
            builder.AddComponentParameter(2, "SizeMD", (int?)6);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<RadzenText>(0);
                column.AddComponentParameter(1, "Text", L.T("tarjetasCredito.titulo"));
                column.AddComponentParameter(2, "TextStyle", TextStyle.H3);
                column.AddComponentParameter(3, "TagName", TagName.H1);
                column.AddComponentParameter(4, "style", "margin: 0");
                column.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<RadzenColumn>(4);
            builder.AddComponentParameter(5, "Size", (int?)12);
            builder.AddComponentParameter(6, "SizeMD", (int?)6);
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<RadzenStack>(0);
                column.AddComponentParameter(1, "Orientation", Orientation.Horizontal);
                column.AddComponentParameter(2, "AlignItems", AlignItems.Center);
                column.AddComponentParameter(3, "JustifyContent", JustifyContent.End);
                column.AddComponentParameter(4, "Gap", "0.5rem");
                column.AddAttribute(5, "ChildContent", (RenderFragment)(stack =>
                {
                    stack.OpenComponent<RadzenButton>(0);
                    stack.AddComponentParameter(1, "Icon", "add_circle_outline");
                    stack.AddComponentParameter(2, "Text", L.T("botones.agregar"));
                    stack.AddComponentParameter(3, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, AddButtonClick));
                    stack.AddComponentParameter(4, "Variant", Variant.Flat);
                    stack.CloseComponent();
                }));
                column.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildContentRow(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenColumn>(0);
            builder.AddComponentParameter(1, "SizeMD", (int?)6);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<RadzenCard>(0);
                column.AddComponentParameter(1, "style", "height: 100%");
                column.AddAttribute(2, "ChildContent", (RenderFragment)BuildGrid);
                column.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<RadzenColumn>(3);
            builder.AddComponentParameter(4, "SizeMD", (int?)6);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<RadzenCard>(0);
                column.AddComponentParameter(1, "style", "height: 100%; margin-top: 0px;");
                column.AddAttribute(2, "ChildContent", (RenderFragment)BuildEditor);
                column.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildGrid(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenDataGrid<TarjetaDto>>(0);
            builder.AddComponentParameter(1, "ColumnWidth", "200px");
            // Column filtering is off; narrowing the list is done on the server through the search
            // box instead.
            builder.AddComponentParameter(2, "AllowFiltering", false);
            builder.AddComponentParameter(3, "FilterMode", FilterMode.SimpleWithMenu);
            builder.AddComponentParameter(4, "AllowPaging", true);
            builder.AddComponentParameter(5, "AllowSorting", true);
            builder.AddComponentParameter(6, "ShowPagingSummary", true);
            builder.AddComponentParameter(7, "PageSizeOptions", (IEnumerable<int>)new[] { 5, 10, 20, 30 });
            // LoadData assigns a new list, so the next render hands the grid the new reference.
            builder.AddComponentParameter(8, "Data", (IEnumerable<TarjetaDto>)tarjetas);
            // Selecting a row loads a copy of it into the editor via EditRow.
            builder.AddComponentParameter(9, "RowSelect", EventCallback.Factory.Create<TarjetaDto>(this, EditRow));
            builder.AddComponentParameter(10, "EmptyText", L.T("grid.sinRegistros"));
            builder.AddComponentParameter(11, "PagingSummaryFormat", L.T("grid.paginaSummary"));
            builder.AddComponentParameter(12, "PageSizeText", L.T("grid.itemsPorPagina"));
            builder.AddComponentParameter(13, "AllowVirtualization", true);
            builder.AddComponentParameter(14, "IsLoading", isLoading);
            builder.AddAttribute(15, "Columns", (RenderFragment)BuildGridColumns);
            // Stores the grid instance so Search can call GoToPage on it.
            builder.AddComponentReferenceCapture(16, value => grid0 = (RadzenDataGrid<TarjetaDto>)value);
            builder.CloseComponent();
        }

        private void BuildGridColumns(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenDataGridColumn<TarjetaDto>>(0);
            // Binds the column to the Nombre property by name, which also drives sorting on that
            // column.
            builder.AddComponentParameter(1, "Property", "Nombre");
            builder.AddComponentParameter(2, "Title", L.T("tarjetasCredito.tarjeta"));
            builder.CloseComponent();

            builder.OpenComponent<RadzenDataGridColumn<TarjetaDto>>(3);
            builder.AddComponentParameter(4, "Filterable", false);
            builder.AddComponentParameter(5, "Sortable", false);
            builder.AddComponentParameter(6, "Width", "70px");
            builder.AddComponentParameter(7, "TextAlign", TextAlign.Center);
            builder.AddAttribute(8, "Template", (RenderFragment<TarjetaDto>)(item => cell =>
            {
                cell.OpenComponent<RadzenButton>(0);
                cell.AddComponentParameter(1, "ButtonStyle", ButtonStyle.Danger);
                cell.AddComponentParameter(2, "Icon", "delete");
                cell.AddComponentParameter(3, "Size", ButtonSize.Medium);
                cell.AddComponentParameter(4, "Shade", Shade.Lighter);
                cell.AddComponentParameter(5, "Variant", Variant.Flat);
                // Each cell's lambda captures its own item, so the delete acts on the row the
                // button sits in.
                cell.AddComponentParameter(6, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => GridDeleteButtonClick(args, item)));
                // Keeps the click from bubbling to the row, which would otherwise also select it
                // and load it into the editor.
                cell.AddEventStopPropagationAttribute(7, "onclick", true);
                cell.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildEditor(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenAlert>(0);
            builder.AddComponentParameter(1, "Shade", Shade.Lighter);
            builder.AddComponentParameter(2, "Variant", Variant.Flat);
            builder.AddComponentParameter(3, "Size", AlertSize.Small);
            builder.AddComponentParameter(4, "AlertStyle", AlertStyle.Danger);
            builder.AddComponentParameter(5, "Visible", errorVisible);
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(alert => alert.AddContent(0, L.T("common.errorGuardar"))));
            builder.CloseComponent();

            // The form appears only after the add button or a row selection has set tarjeta.
            if (tarjeta != null)
            {
                builder.OpenComponent<RadzenTemplateForm<TarjetaDto>>(7);
                builder.AddComponentParameter(8, "Data", tarjeta);
                builder.AddComponentParameter(9, "Submit", EventCallback.Factory.Create<TarjetaDto>(this, FormSubmit));
                // The EditContext argument is ignored; the fields read and write tarjeta directly.
                builder.AddAttribute(10, "ChildContent", (RenderFragment<EditContext>)(context => BuildFormFields));
                builder.CloseComponent();
            }
        }

        private void BuildFormFields(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenRow>(0);
            builder.AddComponentParameter(1, "style", "margin-bottom: 1rem");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenColumn>(0);
                row.AddComponentParameter(1, "SizeMD", (int?)3);
                row.AddAttribute(2, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenLabel>(0);
                    column.AddComponentParameter(1, "Text", L.T("formularios.nombre"));
                    // The string "nombre" links this label, the textbox's Name and the validator's
                    // Component; all three must match.
                    column.AddComponentParameter(2, "Component", "nombre");
                    column.AddComponentParameter(3, "style", "width: 100%");
                    column.CloseComponent();
                }));
                row.CloseComponent();

                row.OpenComponent<RadzenColumn>(3);
                row.AddComponentParameter(4, "SizeMD", (int?)9);
                row.AddAttribute(5, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenTextBox>(0);
                    column.AddComponentParameter(1, "style", "display: block; width: 100%");
                    column.AddComponentParameter(2, "Name", "nombre");
                    column.AddComponentParameter(3, "Value", tarjeta.Nombre);
                    // Writes into the editor's copy, not into the grid row, because EditRow made a
                    // separate object.
                    column.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string>(this, value => tarjeta.Nombre = value));
                    // Lets the form's EditContext identify the field, which the required validator
                    // needs.
                    column.AddComponentParameter(5, "ValueExpression", (Expression<Func<string>>)(() => tarjeta.Nombre));
                    column.CloseComponent();

                    column.OpenComponent<RadzenRequiredValidator>(6);
                    column.AddComponentParameter(7, "Component", "nombre");
                    column.AddComponentParameter(8, "Text", L.T("validacion.nombreRequerido"));
                    column.CloseComponent();
                }));
                row.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<RadzenStack>(3);
            builder.AddComponentParameter(4, "Orientation", Orientation.Horizontal);
            builder.AddComponentParameter(5, "AlignItems", AlignItems.Center);
            builder.AddComponentParameter(6, "JustifyContent", JustifyContent.End);
            builder.AddComponentParameter(7, "Gap", "0.5rem");
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<RadzenButton>(0);
                stack.AddComponentParameter(1, "ButtonStyle", ButtonStyle.Primary);
                // A submit button makes the form validate first, so FormSubmit runs only when the
                // name passes the required check.
                stack.AddComponentParameter(2, "ButtonType", ButtonType.Submit);
                stack.AddComponentParameter(3, "Icon", "save");
                stack.AddComponentParameter(4, "Text", L.T("botones.guardar"));
                stack.AddComponentParameter(5, "Variant", Variant.Flat);
                stack.CloseComponent();
            }));
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            // Awaited before LoadData because LoadData's error notification reads its texts
            // through L.
            await L.InitializeAsync();
            await LoadData();
        }

        private async Task LoadData()
        {
            try
            {
                isLoading = true;
                // For example, a search of "visa oro" gives "api/tarjetas?search=visa%20oro"; an
                // empty search leaves the URL without a query.
                var url = "api/tarjetas";

                if (!string.IsNullOrEmpty(search))
                {
                    url += $"?search={Uri.EscapeDataString(search)}";
                }

                var result = await DataService.GetAsync<List<TarjetaDto>>(url);
                // A null result is treated as an empty list, so the grid shows its empty text
                // instead of failing.
                tarjetas = result ?? new List<TarjetaDto>();
            }
            catch (Exception)
            {
                NotificationService.Notify(new NotificationMessage 
                { 
                    Severity = NotificationSeverity.Error, 
                    Summary = L.T("common.error"), 
                    Detail = L.T("common.errorCargarDatos")
                });
            }
            finally
            {
                // Runs on success and failure alike, so the grid never stays stuck in its loading
                // state.
                isLoading = false;
            }
        }

        private async Task Search(ChangeEventArgs args)
        {
            // A null value becomes an empty string, which LoadData treats as no filter.
            search = args.Value?.ToString() ?? "";
            await LoadData();
            // Typing before the grid's first render would find grid0 still null.
            if (grid0 != null)
            {
                // Returns to the first page, since the old page index may lie beyond the end of
                // the new, shorter result.
                await grid0.GoToPage(0);
            }
        }

        void AddButtonClick()
        {
            isEdit = false;
            // A fresh record with isEdit false makes the next submit a POST.
            tarjeta = new TarjetaDto();
            errorVisible = false;
        }

        void EditRow(TarjetaDto args)
        {
            isEdit = true;
            // Copying means edits do not show in the grid until saved; discarding them just means
            // selecting another row.
            tarjeta = new TarjetaDto
            {
                Id = args.Id,
                Nombre = args.Nombre
            };
            errorVisible = false;
        }

        async Task FormSubmit()
        {
            try
            {
                // Hides a previous error before retrying, so the alert reflects only this attempt.
                errorVisible = false;

                if (isEdit)
                {
                    var updateDto = new TarjetaUpdateDto
                    {
                        Id = tarjeta.Id,
                        Nombre = tarjeta.Nombre
                    };
                    // The id goes both in the route and in the body; the response is not read.
                    await DataService.PutAsync<ApiResponse>($"api/tarjetas/{tarjeta.Id}", updateDto);
                }
                else
                {
                    var createDto = new TarjetaCreateDto
                    {
                        Nombre = tarjeta.Nombre
                    };
                    // The created record in the response is not used; LoadData below fetches it
                    // with the rest of the list.
                    await DataService.PostAsync<ApiResponse<TarjetaDto>>("api/tarjetas", createDto);
                }

                // Reload before clearing tarjeta, so the grid shows the saved change once the form
                // disappears.
                await LoadData();
                tarjeta = null!;

                // isEdit is still set from before the save, so the message matches the operation
                // just done.
                NotificationService.Notify(new NotificationMessage
                { 
                    Severity = NotificationSeverity.Success, 
                    Summary = L.T("common.exito"), 
                    Detail = isEdit ? L.T("tarjetasCredito.tarjetaActualizada") : L.T("tarjetasCredito.tarjetaCreada")
                });
            }
            catch (Exception)
            {
                // Any failure in the PUT or POST keeps the form and its input and shows the alert;
                // errors from LoadData are handled inside it and do not reach here.
                errorVisible = true;
            }
        }

        async Task GridDeleteButtonClick(Microsoft.AspNetCore.Components.Web.MouseEventArgs args, TarjetaDto item)
        {
            try
            {
                // Confirm yields a nullable bool, so comparing with true treats both cancel and
                // closing the dialog as no.
                if (await DialogService.Confirm(L.T("common.confirmarEliminar"), L.T("common.eliminarRegistro"), 
                                                new ConfirmOptions() { CancelButtonText = L.T("botones.cancelar"), OkButtonText = "OK" }) == true)
                {
                    // Deletes by id on the server, then refetches so the row disappears from the
                    // grid.
                    await DataService.DeleteAsync($"api/tarjetas/{item.Id}");
                    await LoadData();

                    NotificationService.Notify(new NotificationMessage
                    { 
                        Severity = NotificationSeverity.Success, 
                        Summary = L.T("common.exito"), 
                        Detail = L.T("tarjetasCredito.tarjetaEliminada")
                    });
                }
            }
            catch (Exception)
            {
                // Shown for any exception from the dialog or the delete call; the list is not
                // reloaded in this case.
                NotificationService.Notify(new NotificationMessage
                { 
                    Severity = NotificationSeverity.Error, 
                    Summary = L.T("common.error"), 
                    Detail = L.T("tarjetasCredito.errorEliminar")
                });
            }
        }
    }
}
