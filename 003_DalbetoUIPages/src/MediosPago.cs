/*
 * Renders a page for managing payment methods as a hand-built Blazor render tree of Radzen
 * components, with a filterable, paged grid of entries beside a form for creating or editing one.
 * On initialization it prepares localization and then loads the entries and the category list from
 * the API at the same time. Selecting a grid row copies that entry into the form model and
 * switches to edit mode, while the add button clears the form back to create mode. Submitting
 * sends a PUT or a POST depending on that mode, and deleting goes through a confirmation dialog.
 * Both end by reloading the lists and refreshing the grid through its captured reference.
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

namespace Dalbeto.UI.Pages
{
    using Shared = global::Dalbeto.Shared;

    /// <summary>
    /// Routable page component. Its markup comes from BuildRenderTree and its helpers rather than
    /// from a template, so every element and parameter below is emitted by hand.
    /// </summary>
    [Route("/medios-pago")]
    public class MediosPago : ComponentBase
    {
        [Inject]
        private Services.ILocalizationService L { get; set; } = null!;

        [Inject]
        private NotificationService NotificationService { get; set; } = null!;

        [Inject]
        private DialogService DialogService { get; set; } = null!;

        [Inject]
        private NavigationManager NavigationManager { get; set; } = null!;

        [Inject]
        private Services.IDataService DataService { get; set; } = null!;

        /// <summary>
        /// Both lists start empty so the first render, which can happen before LoadData finishes,
        /// gives the grid and the dropdown a non-null collection. LoadData replaces them with new
        /// instances instead of filling them in place.
        /// </summary>
        private List<Shared.Models.DTOs.MediosPagoDto> mediosPago = new List<Shared.Models.DTOs.MediosPagoDto>();
        private List<Shared.Models.DTOs.MediosPagosCategoriaDto> categorias = new List<Shared.Models.DTOs.MediosPagosCategoriaDto>();

        /// <summary>
        /// Chooses the save path in FormSubmit. True sends a PUT for the selected Id, false sends a
        /// POST. Only EditRow sets it to true, and only AddButtonClick sets it back to false.
        /// </summary>
        private bool isEdit = false;
        /// <summary>
        /// Starts as true so the grid shows its loading state during the first render. LoadData
        /// sets it again at the start and clears it in its finally block, so it is cleared even
        /// when loading fails.
        /// </summary>
        private bool isLoading = true;
        /// <summary>
        /// Working copy that the form binds to. It is replaced rather than mutated when switching
        /// between add and edit, so typing in the form never changes the DTO shown in the grid
        /// until a save and reload.
        /// </summary>
        private MedioPagoFormModel medioPago = new MedioPagoFormModel();

        /// <summary>
        /// Filled by the reference capture in RenderGridCard after the grid first renders. It is
        /// null before that, which is why the delete and submit paths check it before calling
        /// Reload.
        /// </summary>
        private RadzenDataGrid<Shared.Models.DTOs.MediosPagoDto>? grid0;

        /// <summary>
        /// Builds the page as a title plus a stack that holds the header and one row. The row is
        /// split into two half-width columns on medium and larger screens, with the grid on the
        /// left and the form on the right.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            // PageTitle puts the localized title into the document head. The same key is used for
            // the visible heading in RenderHeader.
            builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(title =>
            {
                title.AddContent(2, L.T("mediosPago.titulo"));
            }));
            builder.CloseComponent();

            builder.OpenComponent<RadzenStack>(3);
            builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(stack =>
            {
                // RenderHeader writes into the stack's builder inline and wraps its output in its
                // own region, so its sequence numbers do not clash with the ones used here.
                RenderHeader(stack);

                stack.OpenComponent<RadzenRow>(5);
                stack.AddComponentParameter(6, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenComponent<RadzenColumn>(7);
                    row.AddComponentParameter(8, "SizeMD", (int?)6);
                    // The method group is converted to a RenderFragment, so RenderGridCard runs
                    // with its own builder and can number its frames from 0.
                    row.AddComponentParameter(9, "ChildContent", (RenderFragment)RenderGridCard);
                    row.CloseComponent();

                    row.OpenComponent<RadzenColumn>(10);
                    row.AddComponentParameter(11, "SizeMD", (int?)6);
                    row.AddComponentParameter(12, "ChildContent", (RenderFragment)RenderFormCard);
                    row.CloseComponent();
                }));
                stack.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Heading row with the title on the left and the add button aligned to the right. Each
        /// takes full width on small screens and half width from medium up.
        /// </summary>
        private void RenderHeader(RenderTreeBuilder builder)
        {
            // The region gives the frames inside a separate sequence-number scope. This lets them
            // start at 0 even though the caller's builder already uses low numbers around this
            // call.
            builder.OpenRegion(100);
            builder.OpenComponent<RadzenRow>(0);
            builder.AddComponentParameter(1, "AlignItems", AlignItems.Center);
            builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenColumn>(3);
                row.AddComponentParameter(4, "Size", (int?)12);
                row.AddComponentParameter(5, "SizeMD", (int?)6);
                row.AddComponentParameter(6, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenText>(7);
                    column.AddComponentParameter(8, "Text", L.T("mediosPago.titulo"));
                    column.AddComponentParameter(9, "TextStyle", TextStyle.H3);
                    column.AddComponentParameter(10, "TagName", TagName.H1);
                    column.AddComponentParameter(11, "style", "margin: 0");
                    column.CloseComponent();
                }));
                row.CloseComponent();

                row.OpenComponent<RadzenColumn>(12);
                row.AddComponentParameter(13, "Size", (int?)12);
                row.AddComponentParameter(14, "SizeMD", (int?)6);
                row.AddComponentParameter(15, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenStack>(16);
                    column.AddComponentParameter(17, "Orientation", Orientation.Horizontal);
                    column.AddComponentParameter(18, "AlignItems", AlignItems.Center);
                    column.AddComponentParameter(19, "JustifyContent", JustifyContent.End);
                    column.AddComponentParameter(20, "Gap", "0.5rem");
                    column.AddComponentParameter(21, "ChildContent", (RenderFragment)(buttons =>
                    {
                        buttons.OpenComponent<RadzenButton>(22);
                        buttons.AddComponentParameter(23, "Icon", "add_circle_outline");
                        buttons.AddComponentParameter(24, "Text", L.T("botones.agregar"));
                        // Using this component as the receiver makes Blazor re-render the page
                        // after AddButtonClick runs, so the emptied form shows at once.
                        buttons.AddComponentParameter(25, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, AddButtonClick));
                        buttons.AddComponentParameter(26, "Variant", Variant.Flat);
                        buttons.CloseComponent();
                    }));
                    column.CloseComponent();
                }));
                row.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Card holding the entries grid. Every operator and paging label is taken from the
        /// localization service, and the grid is bound directly to the current mediosPago list and
        /// isLoading flag.
        /// </summary>
        private void RenderGridCard(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenCard>(0);
            builder.AddComponentParameter(1, "style", "height: 100%");
            builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<RadzenDataGrid<Shared.Models.DTOs.MediosPagoDto>>(3);
                card.AddComponentParameter(4, "ColumnWidth", "200px");
                card.AddComponentParameter(5, "AllowFiltering", true);
                card.AddComponentParameter(6, "FilterMode", FilterMode.SimpleWithMenu);
                card.AddComponentParameter(7, "AllowPaging", true);
                card.AddComponentParameter(8, "AllowSorting", true);
                card.AddComponentParameter(9, "ShowPagingSummary", true);
                card.AddComponentParameter(10, "PageSizeOptions", (IEnumerable<int>)new int[] { 5, 10, 20, 30 });
                card.AddComponentParameter(11, "OrOperatorText", L.T("grid.o"));
                card.AddComponentParameter(12, "AndOperatorText", L.T("grid.y"));
                card.AddComponentParameter(13, "ContainsText", L.T("grid.contiene"));
                card.AddComponentParameter(14, "EqualsText", L.T("grid.igual"));
                card.AddComponentParameter(15, "NotEqualsText", L.T("grid.noEsIgual"));
                card.AddComponentParameter(16, "StartsWithText", L.T("grid.comienzaCon"));
                card.AddComponentParameter(17, "EndsWithText", L.T("grid.terminaCon"));
                card.AddComponentParameter(18, "DoesNotContainText", L.T("grid.noContiene"));
                card.AddComponentParameter(19, "IsNullText", L.T("grid.nulo"));
                card.AddComponentParameter(20, "IsNotNullText", L.T("grid.noEsNulo"));
                card.AddComponentParameter(21, "IsEmptyText", L.T("grid.estaVacio"));
                card.AddComponentParameter(22, "IsNotEmptyText", L.T("grid.noEstaVacio"));
                card.AddComponentParameter(23, "ClearFilterText", L.T("grid.limpiar"));
                card.AddComponentParameter(24, "ApplyFilterText", L.T("grid.aplicar"));
                card.AddComponentParameter(25, "FilterText", L.T("grid.filtro"));
                card.AddComponentParameter(26, "LessThanText", L.T("grid.menorA"));
                card.AddComponentParameter(27, "LessThanOrEqualsText", L.T("grid.menorOIgual"));
                card.AddComponentParameter(28, "GreaterThanText", L.T("grid.mayorA"));
                card.AddComponentParameter(29, "GreaterThanOrEqualsText", L.T("grid.mayorOIgual"));
                // This passes the list reference that exists at render time. After LoadData
                // assigns a new list, the next render hands the grid that new instance.
                card.AddComponentParameter(30, "Data", (IEnumerable<Shared.Models.DTOs.MediosPagoDto>)mediosPago);
                // Clicking a row loads that entry into the form through EditRow and switches the
                // page to edit mode.
                card.AddComponentParameter(31, "RowSelect", EventCallback.Factory.Create<Shared.Models.DTOs.MediosPagoDto>(this, EditRow));
                card.AddComponentParameter(32, "PagingSummaryFormat", L.T("grid.paginaSummary"));
                card.AddComponentParameter(33, "PageSizeText", L.T("grid.itemsPorPagina"));
                card.AddComponentParameter(34, "EmptyText", L.T("grid.sinRegistros"));
                card.AddComponentParameter(35, "AllowVirtualization", true);
                // The grid's loading indicator follows the page flag on each render, so it turns
                // off once LoadData's finally block has run and the page re-renders.
                card.AddComponentParameter(36, "IsLoading", isLoading);
                card.AddComponentParameter(37, "Columns", (RenderFragment)RenderGridColumns);
                // Stores the rendered grid instance so the delete and submit handlers can call
                // Reload on it after the data has changed.
                card.AddComponentReferenceCapture(38, reference => grid0 = (RadzenDataGrid<Shared.Models.DTOs.MediosPagoDto>)reference);
                card.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Defines the Nombre and CategoriaNombre columns plus an action column. The action column
        /// is not sortable or filterable and holds a per-row delete button.
        /// </summary>
        private void RenderGridColumns(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenDataGridColumn<Shared.Models.DTOs.MediosPagoDto>>(0);
            builder.AddComponentParameter(1, "Property", "Nombre");
            builder.AddComponentParameter(2, "Title", L.T("formularios.nombre"));
            builder.CloseComponent();

            builder.OpenComponent<RadzenDataGridColumn<Shared.Models.DTOs.MediosPagoDto>>(3);
            // The grid shows the category name carried on the DTO, not the IdCategoria the form
            // edits. The name only changes after a fresh load from the API.
            builder.AddComponentParameter(4, "Property", "CategoriaNombre");
            builder.AddComponentParameter(5, "Title", L.T("mediosPago.categoria"));
            builder.CloseComponent();

            builder.OpenComponent<RadzenDataGridColumn<Shared.Models.DTOs.MediosPagoDto>>(6);
            builder.AddComponentParameter(7, "Filterable", false);
            builder.AddComponentParameter(8, "Sortable", false);
            builder.AddComponentParameter(9, "Width", "70px");
            builder.AddComponentParameter(10, "TextAlign", TextAlign.Center);
            // The template is called once per row, and the row item it receives is captured by the
            // click lambda. Each button therefore deletes the entry of its own row.
            builder.AddComponentParameter(11, "Template", (RenderFragment<Shared.Models.DTOs.MediosPagoDto>)(medioPagoItem => cell =>
            {
                cell.OpenComponent<RadzenButton>(12);
                cell.AddComponentParameter(13, "ButtonStyle", ButtonStyle.Danger);
                cell.AddComponentParameter(14, "Icon", "delete");
                cell.AddComponentParameter(15, "Size", ButtonSize.Medium);
                cell.AddComponentParameter(16, "Shade", Shade.Darker);
                cell.AddComponentParameter(17, "Variant", Variant.Flat);
                cell.AddComponentParameter(18, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, async (args) => { await GridDeleteButtonClick(args, medioPagoItem); }));
                cell.AddEventStopPropagationAttribute(19, "onclick", true);
                cell.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Card with an error alert above the edit form. The alert's visibility comes from
        /// errorVisible, which FormSubmit controls.
        /// </summary>
        private void RenderFormCard(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenCard>(0);
            builder.AddComponentParameter(1, "style", "height: 100%;margin-top:0px;");
            builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<RadzenAlert>(3);
                card.AddComponentParameter(4, "Shade", Shade.Darker);
                card.AddComponentParameter(5, "Variant", Variant.Flat);
                card.AddComponentParameter(6, "Size", AlertSize.Small);
                card.AddComponentParameter(7, "AlertStyle", AlertStyle.Danger);
                // Shown only after a save attempt has thrown, and hidden again as soon as the next
                // submit starts.
                card.AddComponentParameter(8, "Visible", errorVisible);
                card.AddComponentParameter(9, "ChildContent", (RenderFragment)(alert =>
                {
                    alert.AddContent(10, L.T("mediosPago.errorGuardar"));
                }));
                card.CloseComponent();

                card.OpenComponent<RadzenTemplateForm<MedioPagoFormModel>>(11);
                card.AddComponentParameter(12, "Data", medioPago);
                card.AddComponentParameter(13, "Visible", medioPago != null);
                // Radzen calls Submit with the bound model. FormSubmit takes no arguments and
                // reads the medioPago field directly instead.
                card.AddComponentParameter(14, "Submit", EventCallback.Factory.Create<MedioPagoFormModel>(this, FormSubmit));
                // The EditContext handed to the child content is ignored. The lambda returns the
                // RenderFormFields method group as the fragment to render.
                card.AddComponentParameter(15, "ChildContent", (RenderFragment<EditContext>)(context => RenderFormFields));
                card.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Emits three labeled field rows bound to medioPago, then the save and cancel buttons.
        /// Each input pairs Value with a ValueChanged callback that writes back into the model, and
        /// with a ValueExpression that lets the form's EditContext identify the field.
        /// </summary>
        private void RenderFormFields(RenderTreeBuilder builder)
        {
            // The second argument is the region sequence for the row. Passing 0, 1 and 2 gives
            // each row its own numbering scope, and the button stack below uses 10 so it stays
            // distinct from them.
            RenderFormRow(builder, 0, L.T("formularios.nombre"), "nombre", field =>
            {
                field.OpenComponent<RadzenTextBox>(0);
                field.AddComponentParameter(1, "style", "display: block; width: 100%");
                // This Name matches the "nombre" component key passed as the label's target a few
                // lines up, which links the label to this input.
                field.AddComponentParameter(2, "Name", "nombre");
                field.AddComponentParameter(3, "Value", medioPago.Nombre);
                field.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string>(this, value => medioPago.Nombre = value));
                field.AddComponentParameter(5, "ValueExpression", (Expression<Func<string>>)(() => medioPago.Nombre));
                field.CloseComponent();
            });

            // Dropdown over the loaded categories that shows each Nombre and stores its Id.
            // Because AllowClear is set, IdCategoria can return to null, and a null category is
            // then sent as is in the create or update DTO.
            RenderFormRow(builder, 1, L.T("mediosPago.categoria"), "idCategoria", field =>
            {
                field.OpenComponent<RadzenDropDown<long?>>(0);
                field.AddComponentParameter(1, "Data", categorias);
                field.AddComponentParameter(2, "TextProperty", "Nombre");
                field.AddComponentParameter(3, "ValueProperty", "Id");
                field.AddComponentParameter(4, "AllowClear", true);
                field.AddComponentParameter(5, "Placeholder", L.T("mediosPago.seleccionarCategoria"));
                field.AddComponentParameter(6, "style", "display: block; width: 100%");
                field.AddComponentParameter(7, "Name", "idCategoria");
                field.AddComponentParameter(8, "Value", medioPago.IdCategoria);
                field.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<long?>(this, value => medioPago.IdCategoria = value));
                field.AddComponentParameter(10, "ValueExpression", (Expression<Func<long?>>)(() => medioPago.IdCategoria));
                field.CloseComponent();
            });

            RenderFormRow(builder, 2, L.T("mediosPago.imagen"), "imagen", field =>
            {
                // The preview appears only when Imagen is non-empty. Since ValueChanged updates
                // Imagen through a callback bound to this component, the page re-renders and the
                // preview follows the text box value.
                if (!string.IsNullOrEmpty(medioPago.Imagen))
                {
                    field.OpenComponent<RadzenImage>(0);
                    field.AddComponentParameter(1, "Style", "width: 150px; height: 120px; margin-bottom: 10px; object-fit: contain;");
                    field.AddComponentParameter(2, "Path", medioPago.Imagen);
                    field.CloseComponent();
                }
                field.OpenComponent<RadzenTextBox>(3);
                field.AddComponentParameter(4, "style", "display: block; width: 100%");
                field.AddComponentParameter(5, "Name", "imagen");
                field.AddComponentParameter(6, "Placeholder", L.T("mediosPago.urlImagen"));
                field.AddComponentParameter(7, "Value", medioPago.Imagen);
                field.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<string>(this, value => medioPago.Imagen = value));
                field.AddComponentParameter(9, "ValueExpression", (Expression<Func<string>>)(() => medioPago.Imagen));
                field.CloseComponent();
            });

            builder.OpenComponent<RadzenStack>(10);
            builder.AddComponentParameter(11, "Orientation", Orientation.Horizontal);
            builder.AddComponentParameter(12, "AlignItems", AlignItems.Center);
            builder.AddComponentParameter(13, "JustifyContent", JustifyContent.End);
            builder.AddComponentParameter(14, "Gap", "0.5rem");
            builder.AddComponentParameter(15, "ChildContent", (RenderFragment)(buttons =>
            {
                buttons.OpenComponent<RadzenButton>(16);
                buttons.AddComponentParameter(17, "ButtonStyle", ButtonStyle.Primary);
                // Type Submit makes this button submit the surrounding RadzenTemplateForm, which
                // raises its Submit callback and leads to FormSubmit.
                buttons.AddComponentParameter(18, "ButtonType", ButtonType.Submit);
                buttons.AddComponentParameter(19, "Icon", "save");
                buttons.AddComponentParameter(20, "Text", L.T("botones.guardar"));
                buttons.AddComponentParameter(21, "Variant", Variant.Flat);
                buttons.CloseComponent();

                buttons.OpenComponent<RadzenButton>(22);
                buttons.AddComponentParameter(23, "ButtonStyle", ButtonStyle.Light);
                buttons.AddComponentParameter(24, "Text", L.T("botones.cancelar"));
                buttons.AddComponentParameter(25, "Variant", Variant.Flat);
                buttons.AddComponentParameter(26, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelButtonClick));
                buttons.AddComponentParameter(27, "Visible", false);
                buttons.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Shared layout for one form field, with a label in a 3-of-12 column and the caller's
        /// field fragment in a 9-of-12 column. It is static because it only uses its arguments.
        /// </summary>
        private static void RenderFormRow(RenderTreeBuilder builder, int sequence, string labelText, string component, RenderFragment field)
        {
            // Wrapping each call in a region lets every row reuse the sequence numbers 0 through
            // 12 internally without colliding across the three calls.
            builder.OpenRegion(sequence);
            builder.OpenComponent<RadzenRow>(0);
            builder.AddComponentParameter(1, "style", "margin-bottom: 1rem");
            builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenColumn>(3);
                row.AddComponentParameter(4, "SizeMD", (int?)3);
                row.AddComponentParameter(5, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenLabel>(6);
                    column.AddComponentParameter(7, "Text", labelText);
                    // RadzenLabel links to the input whose Name equals this value, for example
                    // "idCategoria" for the dropdown.
                    column.AddComponentParameter(8, "Component", component);
                    column.AddComponentParameter(9, "style", "width: 100%");
                    column.CloseComponent();
                }));
                row.CloseComponent();

                row.OpenComponent<RadzenColumn>(10);
                row.AddComponentParameter(11, "SizeMD", (int?)9);
                row.AddComponentParameter(12, "ChildContent", field);
                row.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Localization is initialized before the first load so the texts requested afterwards,
        /// including the load-failure notification, come from an initialized service.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await L.InitializeAsync();
            await LoadData();
        }

        /// <summary>
        /// Fetches entries and categories, turns a null result into an empty list, and reports any
        /// failure as an error notification without rethrowing. Callers always continue after it
        /// returns.
        /// </summary>
        private async Task LoadData()
        {
            try
            {
                isLoading = true;

                // Cargar medios de pago y categorías en paralelo
                var mediosPagoTask = DataService.GetAsync<List<Shared.Models.DTOs.MediosPagoDto>>("api/mediospagos");
                var categoriasTask = DataService.GetAsync<List<Shared.Models.DTOs.MediosPagosCategoriaDto>>("api/mediospagoscategorias");

                // If either request throws, WhenAll throws and the two assignments below are
                // skipped. Both lists then keep their previous contents, so an earlier successful
                // load stays on screen.
                await Task.WhenAll(mediosPagoTask, categoriasTask);

                // Both tasks have completed by this point, so reading Result does not block. The
                // null fallback guarantees the grid and dropdown never receive null.
                mediosPago = mediosPagoTask.Result ?? new List<Shared.Models.DTOs.MediosPagoDto>();
                categorias = categoriasTask.Result ?? new List<Shared.Models.DTOs.MediosPagosCategoriaDto>();
            }
            catch (Exception)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("common.error"),
                    Detail = L.T("mediosPago.errorCargar")
                });
            }
            finally
            {
                isLoading = false;
            }
        }

        /// <summary>
        /// Switches to create mode with a blank model. Id stays 0, Nombre and Imagen are empty, and
        /// IdCategoria is null.
        /// </summary>
        void AddButtonClick(MouseEventArgs args)
        {
            isEdit = false;
            medioPago = new MedioPagoFormModel();
        }

        /// <summary>
        /// Copies the selected row into a new form model. Null Nombre or Imagen become empty
        /// strings, because the model's string properties are declared non-nullable with empty
        /// defaults.
        /// </summary>
        void EditRow(Shared.Models.DTOs.MediosPagoDto args)
        {
            isEdit = true;
            medioPago = new MedioPagoFormModel
            {
                Id = args.Id,
                IdCategoria = args.IdCategoria,
                Nombre = args.Nombre ?? "",
                Imagen = args.Imagen ?? ""
            };
        }

        /// <summary>
        /// Deletes one entry after the user confirms it, then reloads both lists and refreshes the
        /// grid. A failure at any step, including the dialog itself, ends in an error notification.
        /// </summary>
        async Task GridDeleteButtonClick(MouseEventArgs args, Shared.Models.DTOs.MediosPagoDto medioPagoItem)
        {
            try
            {
                var confirmResult = await DialogService.Confirm(
                    L.T("mediosPago.confirmarEliminar"), 
                    L.T("mediosPago.eliminarRegistro"),
                    new ConfirmOptions { 
                        OkButtonText = L.T("common.ok"), 
                        CancelButtonText = L.T("common.cancelar") 
                    });
                
                // Confirm returns a nullable bool, so comparing with true treats both a cancel
                // (false) and a dialog dismissed without a choice (null) as not confirmed.
                if (confirmResult == true)
                {
                    await DataService.DeleteAsync($"api/mediospagos/{medioPagoItem.Id}");
                    // A full reload replaces mediosPago with a new list that no longer contains
                    // the deleted entry. The grid reload that follows makes the grid redraw from
                    // that data.
                    await LoadData();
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
                    Detail = L.T("mediosPago.errorEliminar")
                });
            }
        }

        bool errorVisible;
        /// <summary>
        /// Saves the form through the API, with the path chosen by isEdit. For example, after
        /// editing the row with Id 7 this sends a PUT to api/mediospagos/7 with that Id in the
        /// body. In create mode it posts without an Id.
        /// </summary>
        async Task FormSubmit()
        {
            try
            {
                // Hides any earlier error before the new attempt, so the alert reflects only the
                // outcome of this submit.
                errorVisible = false;

                if (isEdit)
                {
                    var updateDto = new Shared.Models.DTOs.MediosPagoUpdateDto
                    {
                        Id = medioPago.Id,
                        IdCategoria = medioPago.IdCategoria,
                        Nombre = medioPago.Nombre,
                        Imagen = medioPago.Imagen
                    };
                    
                    // In edit mode the model and isEdit are left as they are after saving, so a
                    // second submit sends another PUT for the same Id.
                    await DataService.PutAsync<object>($"api/mediospagos/{medioPago.Id}", updateDto);
                }
                else
                {
                    var createDto = new Shared.Models.DTOs.MediosPagoCreateDto
                    {
                        IdCategoria = medioPago.IdCategoria,
                        Nombre = medioPago.Nombre,
                        Imagen = medioPago.Imagen
                    };
                    
                    await DataService.PostAsync<object>("api/mediospagos", createDto);
                    // The form is cleared only after the POST returns. If the POST throws, the
                    // user's input stays in place while the error alert is shown.
                    medioPago = new MedioPagoFormModel();
                }

                // Recargar toda la información para actualizar MediosPago con CategoriaNombre
                await LoadData();
                
                // LoadData has already swapped in new lists at this point. Reload makes the grid
                // redraw, and it is skipped if the grid has not been rendered yet.
                if (grid0 != null)
                {
                    await grid0.Reload();
                }
            }
            catch (Exception)
            {
                // Any exception from the PUT or POST, or from the grid reload, ends here and shows
                // the alert in the form card. Exceptions inside LoadData never reach this point,
                // because LoadData handles them itself with a notification.
                errorVisible = true;
            }
        }

        void CancelButtonClick(MouseEventArgs args)
        {
        }

        /// <summary>
        /// Mutable form-side copy of a payment method. Id is only read on the update path, and
        /// IdCategoria is nullable so the dropdown can be empty.
        /// </summary>
        public class MedioPagoFormModel
        {
            public long Id { get; set; }
            public long? IdCategoria { get; set; }
            public string Nombre { get; set; } = "";
            public string Imagen { get; set; } = "";
        }
    }
}
