/*
 * A Blazor page that lists user categories in a Radzen data grid and edits them in a form beside
 * it, with the whole UI built by hand in BuildRenderTree. OnInitializedAsync first initializes the
 * localization service and then loads the list from api/operadores/categorias into categorias,
 * which the grid binds to. Selecting a row copies that category into the shared categoria form
 * model and sets isEdit. Submitting the form sends a POST or a PUT depending on isEdit, then
 * reloads both the list and the captured grid. Deleting asks for confirmation first. Load and
 * delete failures show a notification, while a failed save shows an inline alert through
 * errorVisible.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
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
    /// Client-side route for this page; the component's other parameters come only from the
    /// injected services below.
    /// </summary>
    [Route("/categorias-usuarios")]
    public class CategoriasUsuarios : ComponentBase
    {
        /// <summary>
        /// Every visible string, including grid operator labels and dialog buttons, is resolved
        /// through L.T at render time. Blazor renders once while OnInitializedAsync is still
        /// awaiting, so T can be called before InitializeAsync has finished.
        /// </summary>
        [Inject] private ILocalizationService L { get; set; } = default!;
        [Inject] private NotificationService NotificationService { get; set; } = default!;
        [Inject] private DialogService DialogService { get; set; } = default!;
        [Inject] private NavigationManager NavigationManager { get; set; } = default!;
        [Inject] private IDataService DataService { get; set; } = default!;

        /// <summary>
        /// Filled by the component reference capture in BuildGrid, so it stays null until the grid
        /// has rendered once; each Reload call checks for null first.
        /// </summary>
        private RadzenDataGrid<CategoriaUsuarioDto>? grid0;
        /// <summary>
        /// Set to true only when FormSubmit catches an exception, and cleared at the start of every
        /// submit. It drives the Visible flag of the red alert above the form.
        /// </summary>
        private bool errorVisible;

        /// <summary>
        /// LoadData replaces this list rather than changing it in place, and its null fallback
        /// means the grid's Data is never null.
        /// </summary>
        private List<CategoriaUsuarioDto> categorias = new();
        /// <summary>
        /// Chooses between PUT and POST in FormSubmit. Together with categoria.Id it also decides
        /// whether the access-levels button is shown.
        /// </summary>
        private bool isEdit = false;
        /// <summary>
        /// Starts as true so the grid shows its loading indicator on the first render, before
        /// LoadData has returned.
        /// </summary>
        private bool isLoading = true;
        /// <summary>
        /// The single model behind the form. AddButtonClick, EditRow and a successful create each
        /// replace it with a new instance instead of changing it in place.
        /// </summary>
        private CategoriaFormModel categoria = new();

        /// <summary>
        /// Sequence numbers are fixed literals so the renderer can match frames between renders.
        /// Each helper uses its own range (0-3 here, 10-36, 40-61, 100-152, 200-255), so the ranges
        /// never overlap.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // PageTitle sets the browser tab title to the same localized text as the H1 in the
            // header.
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
            {
                title.AddContent(2, L.T("categoriasUsuarios.titulo"));
            }));
            builder.CloseComponent();

            builder.OpenComponent<RadzenStack>(3);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(stack =>
            {
                BuildHeader(stack);
                BuildContent(stack);
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Header row with the page title and the add button. Each column takes full width on small
        /// screens (Size 12) and half width from the md breakpoint up (SizeMD 6).
        /// </summary>
        private void BuildHeader(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenRow>(10);
            builder.AddAttribute(11, "AlignItems", AlignItems.Center);
            builder.AddAttribute(12, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenColumn>(13);
                row.AddAttribute(14, "Size", 12);
                row.AddAttribute(15, "SizeMD", 6);
                row.AddAttribute(16, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenText>(17);
                    column.AddAttribute(18, "Text", L.T("categoriasUsuarios.titulo"));
                    column.AddAttribute(19, "TextStyle", TextStyle.H3);
                    column.AddAttribute(20, "TagName", TagName.H1);
                    column.AddAttribute(21, "style", "margin: 0");
                    column.CloseComponent();
                }));
                row.CloseComponent();

                row.OpenComponent<RadzenColumn>(22);
                row.AddAttribute(23, "Size", 12);
                row.AddAttribute(24, "SizeMD", 6);
                row.AddAttribute(25, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenStack>(26);
                    column.AddAttribute(27, "Orientation", Orientation.Horizontal);
                    column.AddAttribute(28, "AlignItems", AlignItems.Center);
                    column.AddAttribute(29, "JustifyContent", JustifyContent.End);
                    column.AddAttribute(30, "Gap", "0.5rem");
                    column.AddAttribute(31, "ChildContent", (RenderFragment)(buttons =>
                    {
                        buttons.OpenComponent<RadzenButton>(32);
                        buttons.AddAttribute(33, "Icon", "add_circle_outline");
                        buttons.AddAttribute(34, "Text", L.T("botones.agregar"));
                        // Passing this as the receiver makes the component re-render after
                        // AddButtonClick, so the form shows the blank model.
                        buttons.AddAttribute(35, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, AddButtonClick));
                        buttons.AddAttribute(36, "Variant", Variant.Flat);
                        buttons.CloseComponent();
                    }));
                    column.CloseComponent();
                }));
                row.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Two half-width cards: the grid on the left, and on the right the save-error alert above
        /// the edit form.
        /// </summary>
        private void BuildContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenRow>(40);
            builder.AddAttribute(41, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenColumn>(42);
                row.AddAttribute(43, "SizeMD", 6);
                row.AddAttribute(44, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenCard>(45);
                    column.AddAttribute(46, "style", "height: 100%");
                    // The BuildGrid method group is cast to a RenderFragment, so the grid renders
                    // inside the card's child content.
                    column.AddAttribute(47, "ChildContent", (RenderFragment)BuildGrid);
                    column.CloseComponent();
                }));
                row.CloseComponent();

                row.OpenComponent<RadzenColumn>(48);
                row.AddAttribute(49, "SizeMD", 6);
                row.AddAttribute(50, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenCard>(51);
                    column.AddAttribute(52, "style", "height: 100%;margin-top:0px;");
                    column.AddAttribute(53, "ChildContent", (RenderFragment)(card =>
                    {
                        card.OpenComponent<RadzenAlert>(54);
                        card.AddAttribute(55, "Shade", Shade.Default);
                        card.AddAttribute(56, "Variant", Variant.Flat);
                        card.AddAttribute(57, "Size", AlertSize.Small);
                        card.AddAttribute(58, "AlertStyle", AlertStyle.Danger);
                        // errorVisible is read when the tree is built, so the alert appears on the
                        // first render after a failed FormSubmit.
                        card.AddAttribute(59, "Visible", errorVisible);
                        card.AddAttribute(60, "ChildContent", (RenderFragment)(alert =>
                        {
                            alert.AddContent(61, L.T("categoriasUsuarios.errorGuardar"));
                        }));
                        card.CloseComponent();

                        BuildForm(card);
                    }));
                    column.CloseComponent();
                }));
                row.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Configures the grid with paging, sorting, menu filtering and virtualization, and gives
        /// every filter operator a localized label.
        /// </summary>
        private void BuildGrid(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenDataGrid<CategoriaUsuarioDto>>(100);
            builder.AddAttribute(101, "ColumnWidth", "200px");
            builder.AddAttribute(102, "AllowFiltering", true);
            builder.AddAttribute(103, "FilterMode", FilterMode.SimpleWithMenu);
            builder.AddAttribute(104, "AllowPaging", true);
            builder.AddAttribute(105, "AllowSorting", true);
            builder.AddAttribute(106, "ShowPagingSummary", true);
            // Page sizes the user can pick from; the cast is needed because AddAttribute takes an
            // object.
            builder.AddAttribute(107, "PageSizeOptions", (IEnumerable<int>)new[] { 5, 10, 20, 30 });
            // Each render passes the current categorias reference, so after LoadData swaps the
            // list, the next render gives the grid the new data.
            builder.AddAttribute(108, "Data", (IEnumerable<CategoriaUsuarioDto>)categorias);
            // Selecting a row calls EditRow, which moves the form into edit mode for that row.
            builder.AddAttribute(109, "RowSelect", EventCallback.Factory.Create<CategoriaUsuarioDto>(this, EditRow));
            builder.AddAttribute(110, "EmptyText", L.T("grid.sinRegistros"));
            builder.AddAttribute(111, "PagingSummaryFormat", L.T("grid.paginaSummary"));
            builder.AddAttribute(112, "PageSizeText", L.T("grid.itemsPorPagina"));
            builder.AddAttribute(113, "AllowVirtualization", true);
            builder.AddAttribute(114, "IsLoading", isLoading);
            builder.AddAttribute(115, "OrOperatorText", L.T("grid.o"));
            builder.AddAttribute(116, "AndOperatorText", L.T("grid.y"));
            builder.AddAttribute(117, "ContainsText", L.T("grid.contiene"));
            builder.AddAttribute(118, "EqualsText", L.T("grid.igual"));
            builder.AddAttribute(119, "NotEqualsText", L.T("grid.noEsIgual"));
            builder.AddAttribute(120, "StartsWithText", L.T("grid.comienzaCon"));
            builder.AddAttribute(121, "EndsWithText", L.T("grid.terminaCon"));
            builder.AddAttribute(122, "DoesNotContainText", L.T("grid.noContiene"));
            builder.AddAttribute(123, "IsNullText", L.T("grid.nulo"));
            builder.AddAttribute(124, "IsNotNullText", L.T("grid.noEsNulo"));
            builder.AddAttribute(125, "IsEmptyText", L.T("grid.estaVacio"));
            builder.AddAttribute(126, "IsNotEmptyText", L.T("grid.noEstaVacio"));
            builder.AddAttribute(127, "ClearFilterText", L.T("grid.limpiar"));
            builder.AddAttribute(128, "ApplyFilterText", L.T("grid.aplicar"));
            builder.AddAttribute(129, "FilterText", L.T("grid.filtro"));
            builder.AddAttribute(130, "LessThanText", L.T("grid.menorA"));
            builder.AddAttribute(131, "LessThanOrEqualsText", L.T("grid.menorOIgual"));
            builder.AddAttribute(132, "GreaterThanText", L.T("grid.mayorA"));
            builder.AddAttribute(133, "GreaterThanOrEqualsText", L.T("grid.mayorOIgual"));
            builder.AddAttribute(134, "Columns", (RenderFragment)(columns =>
            {
                columns.OpenComponent<RadzenDataGridColumn<CategoriaUsuarioDto>>(135);
                // Radzen resolves Nombre by name on CategoriaUsuarioDto for display, sorting and
                // filtering. Renaming the DTO property would silently break this column.
                columns.AddAttribute(136, "Property", "Nombre");
                columns.AddAttribute(137, "Title", L.T("categoriasUsuarios.categoria"));
                columns.CloseComponent();

                columns.OpenComponent<RadzenDataGridColumn<CategoriaUsuarioDto>>(138);
                columns.AddAttribute(139, "Filterable", false);
                columns.AddAttribute(140, "Sortable", false);
                columns.AddAttribute(141, "Width", "70px");
                columns.AddAttribute(142, "TextAlign", TextAlign.Center);
                // The template runs once per row. Its lambda captures categoriaItem, so each
                // delete button passes its own row to GridDeleteButtonClick.
                columns.AddAttribute(143, "Template", (RenderFragment<CategoriaUsuarioDto>)(categoriaItem => template =>
                {
                    template.OpenComponent<RadzenButton>(144);
                    template.AddAttribute(145, "ButtonStyle", ButtonStyle.Danger);
                    template.AddAttribute(146, "Icon", "delete");
                    template.AddAttribute(147, "Size", ButtonSize.Medium);
                    template.AddAttribute(148, "Shade", Shade.Default);
                    template.AddAttribute(149, "Variant", Variant.Flat);
                    template.AddAttribute(150, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => GridDeleteButtonClick(args, categoriaItem)));
                    // Stops the click from bubbling up to the row, so pressing delete does not
                    // also trigger RowSelect and load the row into the form.
                    template.AddEventStopPropagationAttribute(151, "onclick", true);
                    template.CloseComponent();
                }));
                columns.CloseComponent();
            }));
            // Stores the grid instance in grid0 after render, so the handlers can call Reload on
            // it.
            builder.AddComponentReferenceCapture(152, value => grid0 = (RadzenDataGrid<CategoriaUsuarioDto>)value);
            builder.CloseComponent();
        }

        /// <summary>
        /// Edit form bound to categoria, with a name field, an access-levels button and the
        /// save/cancel buttons.
        /// </summary>
        private void BuildForm(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenTemplateForm<CategoriaFormModel>>(200);
            // Because the handlers replace categoria with a new object, the form receives the new
            // instance as its Data on the next render.
            builder.AddAttribute(201, "Data", categoria);
            builder.AddAttribute(202, "Visible", categoria != null);
            builder.AddAttribute(203, "Submit", EventCallback.Factory.Create<CategoriaFormModel>(this, FormSubmit));
            builder.AddAttribute(204, "ChildContent", (RenderFragment<EditContext>)(context => form =>
            {
                form.OpenComponent<RadzenRow>(205);
                form.AddAttribute(206, "style", "margin-bottom: 1rem");
                form.AddAttribute(207, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenComponent<RadzenColumn>(208);
                    row.AddAttribute(209, "SizeMD", 3);
                    row.AddAttribute(210, "ChildContent", (RenderFragment)(column =>
                    {
                        column.OpenComponent<RadzenLabel>(211);
                        column.AddAttribute(212, "Text", L.T("categoriasUsuarios.categoria"));
                        column.AddAttribute(213, "Component", "nombre");
                        column.AddAttribute(214, "style", "width: 100%; margin-top: 7px");
                        column.CloseComponent();
                    }));
                    row.CloseComponent();

                    row.OpenComponent<RadzenColumn>(215);
                    row.AddAttribute(216, "SizeMD", 9);
                    row.AddAttribute(217, "ChildContent", (RenderFragment)(column =>
                    {
                        column.OpenComponent<RadzenTextBox>(218);
                        column.AddAttribute(219, "style", "display: block; width: 100%");
                        column.AddAttribute(220, "Name", "nombre");
                        // Two-way binding written out by hand: Value supplies the text, and
                        // ValueChanged writes edits back into categoria.Nombre.
                        column.AddAttribute(221, "Value", categoria.Nombre);
                        column.AddAttribute(222, "ValueChanged", EventCallback.Factory.Create<string>(this, value => categoria.Nombre = value));
                        // ValueExpression gives the form's EditContext the field identity of
                        // categoria.Nombre.
                        column.AddAttribute(223, "ValueExpression", (Expression<Func<string>>)(() => categoria.Nombre));
                        column.CloseComponent();
                    }));
                    row.CloseComponent();
                }));
                form.CloseComponent();

                form.OpenComponent<RadzenRow>(224);
                form.AddAttribute(225, "style", "margin-bottom: 1rem");
                form.AddAttribute(226, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenComponent<RadzenColumn>(227);
                    row.AddAttribute(228, "SizeMD", 3);
                    row.CloseComponent();

                    row.OpenComponent<RadzenColumn>(229);
                    row.AddAttribute(230, "SizeMD", 9);
                    row.AddAttribute(231, "Style", "float: none");
                    row.AddAttribute(232, "ChildContent", (RenderFragment)(column =>
                    {
                        column.OpenComponent<RadzenButton>(233);
                        column.AddAttribute(234, "Text", L.T("categoriasUsuarios.nivelesAcceso"));
                        column.AddAttribute(235, "Style", "float: right");
                        column.AddAttribute(236, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, NivelesAccesoClick));
                        // Shown only while editing a saved category. A blank model from
                        // AddButtonClick has the default Id of 0, so the button stays hidden for
                        // it.
                        column.AddAttribute(237, "Visible", isEdit && categoria.Id > 0);
                        column.CloseComponent();
                    }));
                    row.CloseComponent();
                }));
                form.CloseComponent();

                form.OpenComponent<RadzenStack>(238);
                form.AddAttribute(239, "Orientation", Orientation.Horizontal);
                form.AddAttribute(240, "AlignItems", AlignItems.Center);
                form.AddAttribute(241, "JustifyContent", JustifyContent.End);
                form.AddAttribute(242, "Gap", "0.5rem");
                form.AddAttribute(243, "ChildContent", (RenderFragment)(buttons =>
                {
                    buttons.OpenComponent<RadzenButton>(244);
                    buttons.AddAttribute(245, "ButtonStyle", ButtonStyle.Primary);
                    // A submit-type button fires the template form's Submit callback, which is
                    // FormSubmit.
                    buttons.AddAttribute(246, "ButtonType", ButtonType.Submit);
                    buttons.AddAttribute(247, "Icon", "save");
                    buttons.AddAttribute(248, "Text", L.T("botones.guardar"));
                    buttons.AddAttribute(249, "Variant", Variant.Flat);
                    buttons.CloseComponent();

                    buttons.OpenComponent<RadzenButton>(250);
                    buttons.AddAttribute(251, "ButtonStyle", ButtonStyle.Light);
                    buttons.AddAttribute(252, "Text", L.T("common.cancelar"));
                    buttons.AddAttribute(253, "Variant", Variant.Flat);
                    buttons.AddAttribute(254, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelButtonClick));
                    buttons.AddAttribute(255, "Visible", false);
                    buttons.CloseComponent();
                }));
                form.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Localization is initialized before the data load, so the error texts LoadData may use in
        /// a notification come from an initialized service.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await L.InitializeAsync();
            await LoadData();
        }

        /// <summary>
        /// Fetches the full category list and swaps it into categorias. On failure it keeps the
        /// previous list and shows a notification instead of throwing, so callers such as
        /// FormSubmit never see a load error.
        /// </summary>
        private async Task LoadData()
        {
            try
            {
                isLoading = true;
                var result = await DataService.GetAsync<List<CategoriaUsuarioDto>>("api/operadores/categorias");
                // A null response becomes an empty list, so the grid shows its empty text instead
                // of receiving null.
                categorias = result ?? new();
            }
            catch (Exception)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("common.error"),
                    Detail = L.T("categoriasUsuarios.errorCargar")
                });
            }
            finally
            {
                // Runs after both success and failure, so the loading indicator never stays on.
                isLoading = false;
            }
        }

        /// <summary>
        /// Switches to create mode with a fresh model whose Id is 0 and whose Nombre is "".
        /// </summary>
        private void AddButtonClick(MouseEventArgs args)
        {
            isEdit = false;
            categoria = new CategoriaFormModel();
        }

        /// <summary>
        /// Copies the selected row into a new form model instead of binding the row itself. Typing
        /// in the text box therefore doesn't change the grid row until a save and reload. A null
        /// Nombre becomes "".
        /// </summary>
        private void EditRow(CategoriaUsuarioDto args)
        {
            isEdit = true;
            categoria = new CategoriaFormModel
            {
                Id = args.Id,
                Nombre = args.Nombre ?? ""
            };
        }

        /// <summary>
        /// Deletes one category after the user confirms, then reloads the list and the grid. The
        /// form is not touched, so a category being edited stays in the form even if it was the one
        /// deleted.
        /// </summary>
        private async Task GridDeleteButtonClick(MouseEventArgs args, CategoriaUsuarioDto categoriaItem)
        {
            try
            {
                var confirmResult = await DialogService.Confirm(
                    L.T("categoriasUsuarios.confirmarEliminar"),
                    L.T("categoriasUsuarios.eliminarRegistro"),
                    new ConfirmOptions { CancelButtonText = L.T("common.cancelar"), OkButtonText = L.T("common.ok") });

                // Radzen's Confirm returns a nullable bool, and closing the dialog without
                // choosing yields null. Comparing with true treats that case as a cancel.
                if (confirmResult == true)
                {
                    await DataService.DeleteAsync($"api/operadores/categorias/{categoriaItem.Id}");
                    await LoadData();

                    if (grid0 is not null)
                    {
                        // Makes the grid re-apply its paging, sorting and filters to the reloaded
                        // data.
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
                    Detail = L.T("categoriasUsuarios.errorEliminar")
                });
            }
        }

        private async Task FormSubmit()
        {
            try
            {
                // Hidden before each attempt, so a successful save clears the alert left by an
                // earlier failure.
                errorVisible = false;

                // After an update isEdit and categoria are left unchanged, so the form keeps the
                // submitted values; after a create the form is blank again.
                if (isEdit)
                {
                    var updateDto = new CategoriaUsuarioUpdateDto
                    {
                        Id = categoria.Id,
                        Nombre = categoria.Nombre
                    };
                    // The Id goes both in the URL and in the body of the update DTO.
                    await DataService.PutAsync<object>($"api/operadores/categorias/{categoria.Id}", updateDto);
                }
                else
                {
                    var createDto = new CategoriaUsuarioCreateDto
                    {
                        Nombre = categoria.Nombre
                    };
                    await DataService.PostAsync<object>("api/operadores/categorias", createDto);
                    // Clears the form after a create. isEdit is already false, so the next submit
                    // creates another category.
                    categoria = new CategoriaFormModel();
                }

                // Runs after both update and create. LoadData handles its own errors, so a failed
                // reload shows a notification, not the save alert.
                await LoadData();

                if (grid0 is not null)
                {
                    await grid0.Reload();
                }
            }
            catch (Exception)
            {
                // Any exception from the PUT, the POST or the grid reload lands here. The entered
                // values stay in the form so the user can try again.
                errorVisible = true;
            }
        }

        private void CancelButtonClick(MouseEventArgs args)
        {
        }

        /// <summary>
        /// Client-side navigation to the permissions page for the category being edited, without
        /// forcing a reload or replacing the history entry.
        /// </summary>
        private void NivelesAccesoClick(MouseEventArgs args)
        {
            NavigationManager.NavigateTo($"/gpermisos/{categoria.Id}", false, false);
        }

        /// <summary>
        /// Mutable model behind the form. Id keeps its default of 0 until a saved category is
        /// loaded through EditRow, and Nombre starts as "" so the text box and the DTOs never get
        /// null from a new model.
        /// </summary>
        public class CategoriaFormModel
        {
            public long Id { get; set; }
            public string Nombre { get; set; } = "";
        }
    }
}
