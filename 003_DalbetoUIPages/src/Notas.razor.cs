/*
 * Page at /notas that lists notes in a Radzen data grid with filtering, sorting and paging, plus
 * buttons to add, edit and delete them. OnInitializedAsync initializes the localization service
 * and then calls LoadData, which fills the notas field that the grid is bound to; isLoading drives
 * the grid's loading indicator. Adding and editing open NotaDialog and reload the list only when
 * the dialog closes with true. Deleting asks for confirmation, calls the API and reloads on
 * success. Load and delete failures are caught and shown as error notifications.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages
{
    /// <summary>
    /// The whole UI is emitted in code by BuildRenderTree below, and every visible label comes from
    /// L.T with a key.
    /// </summary>
    [Route("/notas")]
    public class Notas : ComponentBase
    {
        /// <summary>
        /// Localization lookups go through L.T(key); InitializeAsync is awaited once in
        /// OnInitializedAsync before the data is loaded.
        /// </summary>
        [Inject]
        private ILocalizationService L { get; set; } = null!;
        [Inject]
        private NotificationService NotificationService { get; set; } = null!;
        [Inject]
        private DialogService DialogService { get; set; } = null!;
        [Inject]
        private IDataService DataService { get; set; } = null!;

        /// <summary>
        /// Starts as an empty list, never null, so the grid always has data to bind. LoadData
        /// replaces it with a new list instead of editing it in place.
        /// </summary>
        private List<NotaDto> notas = new();
        /// <summary>
        /// Filled by the component reference capture once the grid has rendered; it stays null
        /// until then.
        /// </summary>
        private RadzenDataGrid<NotaDto>? grid;
        /// <summary>
        /// Starts true so the first render shows the grid in its loading state before the GET
        /// finishes.
        /// </summary>
        private bool isLoading = true;

        /// <summary>
        /// The integer sequence numbers are fixed literals that Blazor's diffing uses to match
        /// frames between renders. When editing, keep each one constant and unique within its
        /// builder. Each nested RenderFragment lambda gets its own builder.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
            {
                title.AddContent(2, L.T("notas.titulo"));
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\r\n");

            // Outer vertical stack holding two rows: a header with the title and the add button,
            // then the grid.
            builder.OpenComponent<RadzenStack>(4);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<RadzenRow>(6);
                stack.AddAttribute(7, "AlignItems", AlignItems.Center);
                stack.AddAttribute(8, "ChildContent", (RenderFragment)(headerRow =>
                {
                    headerRow.OpenComponent<RadzenColumn>(9);
                    // The column takes the full width (12) on small screens and half (6) from the
                    // md breakpoint up, so the title and the button sit side by side there.
                    headerRow.AddAttribute(10, "Size", (int?)12);
                    headerRow.AddAttribute(11, "SizeMD", (int?)6);
                    headerRow.AddAttribute(12, "ChildContent", (RenderFragment)(titleColumn =>
                    {
                        titleColumn.OpenComponent<RadzenText>(13);
                        titleColumn.AddAttribute(14, "Text", L.T("notas.misNotas"));
                        titleColumn.AddAttribute(15, "TextStyle", TextStyle.H3);
                        titleColumn.AddAttribute(16, "TagName", TagName.H1);
                        titleColumn.AddAttribute(17, "style", "margin: 0");
                        titleColumn.CloseComponent();
                    }));
                    headerRow.CloseComponent();
                    headerRow.AddMarkupContent(18, "\r\n        ");

                    headerRow.OpenComponent<RadzenColumn>(19);
                    headerRow.AddAttribute(20, "Size", (int?)12);
                    headerRow.AddAttribute(21, "SizeMD", (int?)6);
                    headerRow.AddAttribute(22, "ChildContent", (RenderFragment)(buttonColumn =>
                    {
                        buttonColumn.OpenComponent<RadzenStack>(23);
                        buttonColumn.AddAttribute(24, "Orientation", Orientation.Horizontal);
                        buttonColumn.AddAttribute(25, "AlignItems", AlignItems.Center);
                        buttonColumn.AddAttribute(26, "JustifyContent", JustifyContent.End);
                        buttonColumn.AddAttribute(27, "Gap", "0.5rem");
                        buttonColumn.AddAttribute(28, "ChildContent", (RenderFragment)(buttons =>
                        {
                            buttons.OpenComponent<RadzenButton>(29);
                            buttons.AddAttribute(30, "Text", L.T("notas.nuevaNota"));
                            buttons.AddAttribute(31, "Icon", "add");
                            // Passing this as the receiver makes Blazor re-render the page after
                            // AgregarClick runs, so a reloaded list shows up without an explicit
                            // StateHasChanged.
                            buttons.AddAttribute(32, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, AgregarClick));
                            buttons.CloseComponent();
                        }));
                        buttonColumn.CloseComponent();
                    }));
                    headerRow.CloseComponent();
                }));
                stack.CloseComponent();
                stack.AddMarkupContent(33, "\r\n    ");

                stack.OpenComponent<RadzenRow>(34);
                stack.AddAttribute(35, "ChildContent", (RenderFragment)(gridRow =>
                {
                    gridRow.OpenComponent<RadzenColumn>(36);
                    gridRow.AddAttribute(37, "SizeMD", (int?)12);
                    gridRow.AddAttribute(38, "ChildContent", (RenderFragment)(gridColumn =>
                    {
                        gridColumn.OpenComponent<RadzenDataGrid<NotaDto>>(39);
                        // These parameters replace the grid's built-in filter-menu and operator
                        // labels with localized text.
                        gridColumn.AddAttribute(40, "OrOperatorText", L.T("grid.o"));
                        gridColumn.AddAttribute(41, "AndOperatorText", L.T("grid.y"));
                        gridColumn.AddAttribute(42, "ContainsText", L.T("grid.contiene"));
                        gridColumn.AddAttribute(43, "EqualsText", L.T("grid.igual"));
                        gridColumn.AddAttribute(44, "NotEqualsText", L.T("grid.noEsIgual"));
                        gridColumn.AddAttribute(45, "StartsWithText", L.T("grid.comienzaCon"));
                        gridColumn.AddAttribute(46, "EndsWithText", L.T("grid.terminaCon"));
                        gridColumn.AddAttribute(47, "DoesNotContainText", L.T("grid.noContiene"));
                        gridColumn.AddAttribute(48, "IsNullText", L.T("grid.nulo"));
                        gridColumn.AddAttribute(49, "IsNotNullText", L.T("grid.noEsNulo"));
                        gridColumn.AddAttribute(50, "IsEmptyText", L.T("grid.estaVacio"));
                        gridColumn.AddAttribute(51, "IsNotEmptyText", L.T("grid.noEstaVacio"));
                        gridColumn.AddAttribute(52, "ClearFilterText", L.T("grid.limpiar"));
                        gridColumn.AddAttribute(53, "ApplyFilterText", L.T("grid.aplicar"));
                        gridColumn.AddAttribute(54, "FilterText", L.T("grid.filtro"));
                        gridColumn.AddAttribute(55, "LessThanText", L.T("grid.menorA"));
                        gridColumn.AddAttribute(56, "LessThanOrEqualsText", L.T("grid.menorOIgual"));
                        gridColumn.AddAttribute(57, "GreaterThanText", L.T("grid.mayorA"));
                        gridColumn.AddAttribute(58, "GreaterThanOrEqualsText", L.T("grid.mayorOIgual"));
                        gridColumn.AddAttribute(59, "ColumnWidth", "200px");
                        gridColumn.AddAttribute(60, "AllowFiltering", true);
                        gridColumn.AddAttribute(61, "FilterMode", FilterMode.SimpleWithMenu);
                        gridColumn.AddAttribute(62, "AllowPaging", true);
                        gridColumn.AddAttribute(63, "AllowSorting", true);
                        gridColumn.AddAttribute(64, "ShowPagingSummary", true);
                        // The cast gives the boxed value the IEnumerable<int> type the grid
                        // parameter expects; users can choose 5, 10, 20 or 30 rows per page.
                        gridColumn.AddAttribute(65, "PageSizeOptions", (IEnumerable<int>)new[] { 5, 10, 20, 30 });
                        // The grid gets the current list reference on each render. Because
                        // LoadData swaps the reference, the fresh list reaches the grid on the
                        // re-render that follows the handler.
                        gridColumn.AddAttribute(66, "Data", (IEnumerable<NotaDto>)notas);
                        gridColumn.AddAttribute(67, "EmptyText", L.T("notas.sinNotas"));
                        gridColumn.AddAttribute(68, "PageSizeText", L.T("grid.itemsPorPagina"));
                        gridColumn.AddAttribute(69, "PagingSummaryFormat", L.T("grid.paginaSummary"));
                        // Passed on each render, so the indicator follows the field as LoadData
                        // sets and clears it.
                        gridColumn.AddAttribute(70, "IsLoading", isLoading);
                        gridColumn.AddAttribute(71, "Columns", (RenderFragment)(columns =>
                        {
                            columns.OpenComponent<RadzenDataGridColumn<NotaDto>>(72);
                            // Property is a NotaDto property name given as a string. Renaming that
                            // property breaks sorting and filtering on this column at run time,
                            // not at compile time.
                            columns.AddAttribute(73, "Property", "Fecha");
                            columns.AddAttribute(74, "Title", L.T("formularios.fecha"));
                            // Shows the value as day/month/year with a 24-hour hour and minute.
                            columns.AddAttribute(75, "FormatString", "{0:dd/MM/yyyy HH:mm}");
                            columns.AddAttribute(76, "Width", "180px");
                            columns.CloseComponent();
                            columns.AddMarkupContent(77, "\r\n                    ");

                            columns.OpenComponent<RadzenDataGridColumn<NotaDto>>(78);
                            columns.AddAttribute(79, "Property", "Nota");
                            columns.AddAttribute(80, "Title", L.T("notas.nota"));
                            // Custom cell: pre-wrap keeps the note's line breaks, and the 100px
                            // max height with hidden overflow stops long notes from stretching the
                            // row. AddContent writes the note as text, not markup.
                            columns.AddAttribute(81, "Template", (RenderFragment<NotaDto>)(item => cell =>
                            {
                                cell.OpenElement(82, "div");
                                cell.AddAttribute(83, "style", "white-space: pre-wrap; max-height: 100px; overflow: hidden; text-overflow: ellipsis;");
                                cell.AddContent(84, item.Nota);
                                cell.CloseElement();
                            }));
                            columns.CloseComponent();
                            columns.AddMarkupContent(85, "\r\n                    ");

                            columns.OpenComponent<RadzenDataGridColumn<NotaDto>>(86);
                            // This column has no Property, so it turns off filtering and sorting
                            // and only hosts the per-row buttons.
                            columns.AddAttribute(87, "Filterable", false);
                            columns.AddAttribute(88, "Sortable", false);
                            columns.AddAttribute(89, "Width", "120px");
                            columns.AddAttribute(90, "TextAlign", TextAlign.Center);
                            columns.AddAttribute(91, "Title", L.T("notas.acciones"));
                            columns.AddAttribute(92, "Template", (RenderFragment<NotaDto>)(item => cell =>
                            {
                                cell.OpenComponent<RadzenButton>(93);
                                cell.AddAttribute(94, "Icon", "edit");
                                cell.AddAttribute(95, "ButtonStyle", ButtonStyle.Info);
                                cell.AddAttribute(96, "Size", ButtonSize.Small);
                                // The lambda captures this row's item, so each button acts on the
                                // note shown in its own row.
                                cell.AddAttribute(97, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => EditarClick(item)));
                                cell.AddAttribute(98, "title", L.T("botones.editar"));
                                cell.AddAttribute(99, "Style", "margin-right: 4px");
                                cell.CloseComponent();
                                cell.AddMarkupContent(100, "\r\n                            ");

                                cell.OpenComponent<RadzenButton>(101);
                                cell.AddAttribute(102, "Icon", "delete");
                                cell.AddAttribute(103, "ButtonStyle", ButtonStyle.Danger);
                                cell.AddAttribute(104, "Size", ButtonSize.Small);
                                // Delete goes through EliminarClick, which confirms with the user
                                // before calling the API.
                                cell.AddAttribute(105, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => EliminarClick(item)));
                                cell.AddAttribute(106, "title", L.T("botones.eliminar"));
                                cell.CloseComponent();
                            }));
                            columns.CloseComponent();
                        }));
                        // Stores the rendered grid instance in the grid field.
                        gridColumn.AddComponentReferenceCapture(107, value => grid = (RadzenDataGrid<NotaDto>)value);
                        gridColumn.CloseComponent();
                    }));
                    gridRow.CloseComponent();
                }));
                stack.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(108, "\r\n\r\n\r\n");
        }

        /// <summary>
        /// Localization is initialized first so later L.T calls, including those in LoadData's
        /// error notification, run against an initialized service.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await L.InitializeAsync();
            await LoadData();
        }

        /// <summary>
        /// Sets isLoading, awaits the GET and stores the result. Blazor re-renders when an async
        /// handler or OnInitializedAsync yields at an await, and again when it finishes, so the
        /// indicator is visible while the request runs.
        /// </summary>
        private async Task LoadData()
        {
            try
            {
                isLoading = true;
                var notasTemp = await DataService.GetAsync<List<NotaDto>>("api/notas");
                // A null response becomes an empty list, so the grid shows its empty text instead
                // of getting null data.
                notas = notasTemp ?? new List<NotaDto>();
            }
            catch (Exception)
            {
                // On any exception notas is left unchanged, so the grid keeps showing the last
                // list that loaded and the user gets an error toast.
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("common.error"),
                    Detail = L.T("notas.errorCargar")
                });
            }
            finally
            {
                // Runs on both success and failure, so the loading indicator is always cleared.
                isLoading = false;
            }
        }

        /// <summary>
        /// Opens NotaDialog with an empty parameter dictionary, meaning no NotaId is passed.
        /// </summary>
        private async Task AgregarClick()
        {
            var result = await DialogService.OpenAsync<NotaDialog>(L.T("notas.nuevaNota"), 
                new Dictionary<string, object>(), 
                new DialogOptions { Width = "600px", Height = "400px", Resizable = true, Draggable = true });

            // The dialog result is compared with true, so closing the dialog without an explicit
            // true result, for example with the close button, skips the reload.
            if (result == true)
            {
                await LoadData();
            }
        }

        /// <summary>
        /// Opens the same dialog as AgregarClick, but prefilled with the selected note.
        /// </summary>
        private async Task EditarClick(NotaDto item)
        {
            // These keys must match NotaDialog's parameter names. The dialog receives the id and
            // current text of the clicked row.
            var parameters = new Dictionary<string, object>
            {
                { "NotaId", item.Id },
                { "NotaTexto", item.Nota }
            };

            var result = await DialogService.OpenAsync<NotaDialog>(L.T("notas.editarNota"), 
                parameters, 
                new DialogOptions { Width = "600px", Height = "400px", Resizable = true, Draggable = true });

            if (result == true)
            {
                await LoadData();
            }
        }

        private async Task EliminarClick(NotaDto item)
        {
            try
            {
                // Confirm yields a nullable bool, which is null when the dialog is dismissed
                // without choosing, so only an explicit true continues to the delete.
                var confirmed = await DialogService.Confirm(L.T("notas.confirmarEliminar"), 
                    L.T("notas.confirmarEliminacion"), 
                    new ConfirmOptions { 
                        OkButtonText = L.T("botones.eliminar"), 
                        CancelButtonText = L.T("common.cancelar") 
                    });

                if (confirmed == true)
                {
                    // The id is put into the route. DeleteAsync reports the outcome as a bool, and
                    // false leaves the list untouched.
                    var success = await DataService.DeleteAsync($"api/notas/{item.Id}");
                    
                    if (success)
                    {
                        NotificationService.Notify(new NotificationMessage
                        {
                            Severity = NotificationSeverity.Success,
                            Summary = L.T("common.exito"),
                            Detail = L.T("notas.eliminadaCorrectamente")
                        });
                        
                        // Reloads so the deleted row disappears. If this reload fails, LoadData
                        // reports that error itself with its own notification.
                        await LoadData();
                    }
                    else
                    {
                        NotificationService.Notify(new NotificationMessage
                        {
                            Severity = NotificationSeverity.Error,
                            Summary = L.T("common.error"),
                            Detail = L.T("notas.errorEliminar")
                        });
                    }
                }
            }
            catch (Exception)
            {
                // Catches exceptions from the confirm dialog or the delete call. LoadData handles
                // its own exceptions, so they never reach this handler.
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("common.error"),
                    Detail = L.T("notas.errorEliminar")
                });
            }
        }
    }
}
