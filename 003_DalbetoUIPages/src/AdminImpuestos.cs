/*
 * Shows tax records in three tabbed grids, split by their Tipo code ("I", "R", "P"), with an edit
 * form beside them, and builds the whole UI in code through BuildRenderTree. OnInitializedAsync
 * prepares localization and the type list, then LoadData fetches taxes and provinces and
 * FiltrarImpuestos splits the taxes into the per-tab lists. Selecting a row copies it into the
 * shared form model `impuesto` and sets `isEdit`. The add button instead starts a blank model
 * whose type comes from the selected tab. Saving or deleting calls the API, reloads the data,
 * refreshes the captured grids and resets the form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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

namespace Dalbeto.UI.Pages;

/// <summary>
/// The page has no markup; everything it shows is emitted by BuildRenderTree and the Build* helpers
/// below.
/// </summary>
[Route("/admin-impuestos")]
public class AdminImpuestos : ComponentBase
{
    [Inject] private ILocalizationService L { get; set; }
    [Inject] private NotificationService NotificationService { get; set; }
    [Inject] private DialogService DialogService { get; set; }
    [Inject] private NavigationManager NavigationManager { get; set; }
    [Inject] private IDataService DataService { get; set; }

    /// <summary>
    /// Filled by AddComponentReferenceCapture in BuildPestana and null until that grid has
    /// rendered, which is why ReloadGrids checks each one.
    /// </summary>
    private RadzenDataGrid<ImpuestoDto> gridIva;
    private RadzenDataGrid<ImpuestoDto> gridRetenciones;
    private RadzenDataGrid<ImpuestoDto> gridPercepciones;

    /// <summary>
    /// Full list from the API; the three lists below are rebuilt from it by FiltrarImpuestos. A
    /// successful LoadData assigns a new list instance, and that instance is also the key of
    /// RadzenTabs.
    /// </summary>
    private List<ImpuestoDto> impuestos = new();
    private List<ImpuestoDto> impuestosIva = new();
    private List<ImpuestoDto> impuestosRetenciones = new();
    private List<ImpuestoDto> impuestosPercepciones = new();
    private List<LookupDto> provincias = new();
    private List<TipoImpuestoItem> tiposImpuesto = new();

    /// <summary>
    /// Starts true so the grids show their loading state before the first load finishes; LoadData
    /// resets it to false in its finally block.
    /// </summary>
    private bool isLoading = true;
    /// <summary>
    /// Chooses PUT (true) or POST (false) in FormSubmit; EditRow sets it, while AddButtonClick and
    /// a successful save clear it.
    /// </summary>
    private bool isEdit;
    /// <summary>
    /// Drives the alert above the form; set by a blank name or a failed save, and cleared when a
    /// save attempt starts.
    /// </summary>
    private bool errorVisible;
    /// <summary>
    /// Tab position 0..2, turned into a type code by TipoDePestanaActual for new records.
    /// </summary>
    private int selectedTabIndex;
    /// <summary>
    /// The single object the form edits. It is replaced with a fresh instance on add, row select
    /// and after a save, never edited in place from grid rows.
    /// </summary>
    private ImpuestoFormModel impuesto = new();

    /// <summary>
    /// Header and body each sit in their own region, so the sequence numbers inside BuildEncabezado
    /// and BuildCuerpo can restart at 0 without clashing.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, L.T("adminImpuestos.titulo"))));
        builder.CloseComponent();

        builder.OpenComponent<RadzenStack>(2);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(page =>
        {
            page.OpenRegion(0);
            BuildEncabezado(page);
            page.CloseRegion();

            page.OpenRegion(1);
            BuildCuerpo(page);
            page.CloseRegion();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Two columns that each take the full row on small screens (Size 12) and half from MD up
    /// (SizeMD 6): back button and title on the left, add button on the right.
    /// </summary>
    private void BuildEncabezado(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenRow>(0);
        builder.AddComponentParameter(1, "AlignItems", AlignItems.Center);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(row =>
        {
            BuildColumn(row, 0, 12, 6, column =>
            {
                column.OpenComponent<RadzenStack>(0);
                column.AddComponentParameter(1, "Orientation", Orientation.Horizontal);
                column.AddComponentParameter(2, "AlignItems", AlignItems.Center);
                column.AddComponentParameter(3, "Gap", "0.5rem");
                column.AddAttribute(4, "ChildContent", (RenderFragment)(stack =>
                {
                    stack.OpenComponent<RadzenButton>(0);
                    stack.AddComponentParameter(1, "Icon", "arrow_back");
                    stack.AddComponentParameter(2, "ButtonStyle", ButtonStyle.Light);
                    stack.AddComponentParameter(3, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, VolverClick));
                    stack.AddComponentParameter(4, "Size", ButtonSize.Small);
                    stack.CloseComponent();

                    stack.OpenComponent<RadzenText>(5);
                    stack.AddComponentParameter(6, "Text", L.T("adminImpuestos.titulo"));
                    stack.AddComponentParameter(7, "TextStyle", TextStyle.H3);
                    stack.AddComponentParameter(8, "TagName", TagName.H1);
                    stack.AddComponentParameter(9, "style", "margin: 0");
                    stack.CloseComponent();
                }));
                column.CloseComponent();
            });

            BuildColumn(row, 1, 12, 6, column =>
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
            });
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Grid card takes 7 of 12 MD columns and the form card 5. Size is passed as null, so no
    /// small-screen Size parameter is set.
    /// </summary>
    private void BuildCuerpo(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenRow>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(row =>
        {
            BuildColumn(row, 0, null, 7, column =>
            {
                column.OpenComponent<RadzenCard>(0);
                column.AddComponentParameter(1, "style", "height: 100%");
                column.AddAttribute(2, "ChildContent", (RenderFragment)BuildPestanas);
                column.CloseComponent();
            });

            BuildColumn(row, 1, null, 5, column =>
            {
                column.OpenComponent<RadzenCard>(0);
                column.AddComponentParameter(1, "style", "height: 100%;margin-top:0px;");
                column.AddAttribute(2, "ChildContent", (RenderFragment)BuildFormulario);
                column.CloseComponent();
            });
        }));
        builder.CloseComponent();
    }

    private void BuildPestanas(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenTabs>(0);
        // Keyed by the loaded list: RadzenTabs draws the selected tab's content before its items
        // take their new content, so a load that only re-rendered it would leave the grids empty.
        builder.SetKey(impuestos);
        // Both Change and SelectedIndexChanged store the index, so AddButtonClick and the reset
        // after a save read the tab currently shown.
        builder.AddComponentParameter(1, "Change", EventCallback.Factory.Create<int>(this, OnTabChange));
        builder.AddComponentParameter(2, "SelectedIndex", selectedTabIndex);
        builder.AddComponentParameter(3, "SelectedIndexChanged", EventCallback.Factory.Create<int>(this, value => selectedTabIndex = value));
        builder.AddAttribute(4, "Tabs", (RenderFragment)(tabs =>
        {
            // Tab order 0, 1, 2 must match the mapping in TipoDePestanaActual. Only the IVA tab
            // passes false, so it shows CodAfip while the other two show MinimoImponible.
            BuildPestana(tabs, 0, L.T("adminImpuestos.tipoI"), impuestosIva, false, grid => gridIva = grid);
            BuildPestana(tabs, 1, L.T("adminImpuestos.tipoR"), impuestosRetenciones, true, grid => gridRetenciones = grid);
            BuildPestana(tabs, 2, L.T("adminImpuestos.tipoP"), impuestosPercepciones, true, grid => gridPercepciones = grid);
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Emits one tab with its own grid inside a region keyed by `sequence`, and hands the rendered
    /// grid instance to `capturar` so the matching field can hold it.
    /// </summary>
    private void BuildPestana(RenderTreeBuilder builder, int sequence, string texto, List<ImpuestoDto> datos, bool conMinimoImponible, Action<RadzenDataGrid<ImpuestoDto>> capturar)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<RadzenTabsItem>(0);
        builder.AddComponentParameter(1, "Text", texto);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<RadzenDataGrid<ImpuestoDto>>(0);
            item.AddComponentParameter(1, "ColumnWidth", "200px");
            item.AddComponentParameter(2, "AllowFiltering", false);
            item.AddComponentParameter(3, "AllowPaging", true);
            item.AddComponentParameter(4, "AllowSorting", true);
            item.AddComponentParameter(5, "ShowPagingSummary", true);
            // Ten rows per page at first, switchable to 20 or 50; paging works together with
            // virtualization set further down.
            item.AddComponentParameter(6, "PageSizeOptions", new[] { 10, 20, 50 });
            item.AddComponentParameter(7, "Data", datos);
            // Clicking a row runs EditRow with that row's DTO, which loads it into the side form.
            item.AddComponentParameter(8, "RowSelect", EventCallback.Factory.Create<ImpuestoDto>(this, EditRow));
            item.AddComponentParameter(9, "EmptyText", L.T("grid.sinRegistros"));
            item.AddComponentParameter(10, "PageSizeText", L.T("grid.itemsPorPagina"));
            item.AddComponentParameter(11, "PagingSummaryFormat", L.T("grid.paginaSummary"));
            item.AddComponentParameter(12, "AllowVirtualization", true);
            // Reads the field at render time, so the grid shows its loading state while LoadData
            // runs.
            item.AddComponentParameter(13, "IsLoading", isLoading);
            item.AddAttribute(14, "Columns", (RenderFragment)(columns => BuildColumnas(columns, conMinimoImponible)));
            item.AddComponentReferenceCapture(15, reference => capturar((RadzenDataGrid<ImpuestoDto>)reference));
            item.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// The two conditional branches use separate sequence ranges (10s and 20s), so the renderer
    /// never treats a MinimoImponible column and a CodAfip column as the same frame.
    /// </summary>
    private void BuildColumnas(RenderTreeBuilder builder, bool conMinimoImponible)
    {
        builder.OpenComponent<RadzenDataGridColumn<ImpuestoDto>>(0);
        builder.AddComponentParameter(1, "Property", "Nombre");
        builder.AddComponentParameter(2, "Title", L.T("adminImpuestos.nombre"));
        builder.CloseComponent();

        builder.OpenComponent<RadzenDataGridColumn<ImpuestoDto>>(3);
        builder.AddComponentParameter(4, "Property", "Porcentaje");
        builder.AddComponentParameter(5, "Title", L.T("adminImpuestos.porcentaje"));
        builder.AddComponentParameter(6, "Width", "100px");
        // For example, Porcentaje 21 renders as "21.00 %", with the decimal separator taken from
        // the current culture.
        builder.AddComponentParameter(7, "FormatString", "{0:0.00} %");
        builder.AddComponentParameter(8, "TextAlign", TextAlign.End);
        builder.CloseComponent();

        if (conMinimoImponible)
        {
            builder.OpenComponent<RadzenDataGridColumn<ImpuestoDto>>(10);
            builder.AddComponentParameter(11, "Property", "MinimoImponible");
            builder.AddComponentParameter(12, "Title", L.T("adminImpuestos.minimoImponible"));
            builder.AddComponentParameter(13, "Width", "120px");
            // For example, 1500 renders as "1,500.00" under an en-US culture; separators follow
            // the current culture.
            builder.AddComponentParameter(14, "FormatString", "{0:N2}");
            builder.AddComponentParameter(15, "TextAlign", TextAlign.End);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<RadzenDataGridColumn<ImpuestoDto>>(20);
            builder.AddComponentParameter(21, "Property", "CodAfip");
            builder.AddComponentParameter(22, "Title", L.T("adminImpuestos.codAfip"));
            builder.AddComponentParameter(23, "Width", "100px");
            builder.AddComponentParameter(24, "TextAlign", TextAlign.Center);
            builder.CloseComponent();
        }

        builder.OpenComponent<RadzenDataGridColumn<ImpuestoDto>>(30);
        builder.AddComponentParameter(31, "Filterable", false);
        builder.AddComponentParameter(32, "Sortable", false);
        builder.AddComponentParameter(33, "Width", "70px");
        builder.AddComponentParameter(34, "TextAlign", TextAlign.Center);
        // The per-row delete button captures `imp` so GridDeleteButtonClick receives the row that
        // was clicked.
        builder.AddAttribute(35, "Template", (RenderFragment<ImpuestoDto>)(imp => boton =>
        {
            boton.OpenComponent<RadzenButton>(0);
            boton.AddComponentParameter(1, "ButtonStyle", ButtonStyle.Danger);
            boton.AddComponentParameter(2, "Icon", "delete");
            boton.AddComponentParameter(3, "Size", ButtonSize.Medium);
            boton.AddComponentParameter(4, "Shade", Shade.Lighter);
            boton.AddComponentParameter(5, "Variant", Variant.Flat);
            boton.AddComponentParameter(6, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => GridDeleteButtonClick(args, imp)));
            // Stops the click from reaching the row, so deleting does not also fire RowSelect and
            // load the row into the form.
            boton.AddEventStopPropagationAttribute(7, "onclick", true);
            boton.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Error alert followed by the form bound to `impuesto`; a submit that passes the form's checks
    /// goes to FormSubmit.
    /// </summary>
    private void BuildFormulario(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenAlert>(0);
        builder.AddComponentParameter(1, "Shade", Shade.Lighter);
        builder.AddComponentParameter(2, "Variant", Variant.Flat);
        builder.AddComponentParameter(3, "Size", AlertSize.Small);
        builder.AddComponentParameter(4, "AlertStyle", AlertStyle.Danger);
        builder.AddComponentParameter(5, "Visible", errorVisible);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(alert => alert.AddContent(0, L.T("adminImpuestos.errorGuardar"))));
        builder.CloseComponent();

        builder.OpenComponent<RadzenTemplateForm<ImpuestoFormModel>>(10);
        builder.AddComponentParameter(11, "Data", impuesto);
        builder.AddComponentParameter(12, "Visible", impuesto != null);
        builder.AddComponentParameter(13, "Submit", EventCallback.Factory.Create<ImpuestoFormModel>(this, FormSubmit));
        // The EditContext argument is not used; the fragment only emits the field rows and the
        // save button.
        builder.AddAttribute(14, "ChildContent", (RenderFragment<EditContext>)(context => BuildCamposFormulario));
        builder.CloseComponent();
    }

    /// <summary>
    /// Six field rows use region sequences 0 to 5 and the button row uses 6. Each editor binds
    /// Value, ValueChanged and ValueExpression to the same `impuesto` property, and ValueExpression
    /// tells the form which field the editor belongs to.
    /// </summary>
    private void BuildCamposFormulario(RenderTreeBuilder builder)
    {
        BuildFilaFormulario(builder, 0, "adminImpuestos.nombre", "nombre", campo =>
        {
            campo.OpenComponent<RadzenTextBox>(0);
            campo.AddComponentParameter(1, "style", "display: block; width: 100%");
            campo.AddComponentParameter(2, "Name", "nombre");
            campo.AddComponentParameter(3, "Value", impuesto.Nombre);
            campo.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string>(this, value => impuesto.Nombre = value));
            campo.AddComponentParameter(5, "ValueExpression", (Expression<Func<string>>)(() => impuesto.Nombre));
            campo.CloseComponent();
        });

        BuildFilaFormulario(builder, 1, "adminImpuestos.tipo", "tipo", campo =>
        {
            // Offers tiposImpuesto and stores its Codigo. Changing it moves an existing record to
            // another tab only after the save and reload have run.
            campo.OpenComponent<RadzenDropDown<string>>(0);
            campo.AddComponentParameter(1, "Data", tiposImpuesto);
            campo.AddComponentParameter(2, "TextProperty", "Nombre");
            campo.AddComponentParameter(3, "ValueProperty", "Codigo");
            campo.AddComponentParameter(4, "Style", "width: 100%;");
            campo.AddComponentParameter(5, "Value", impuesto.Tipo);
            campo.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<string>(this, value => impuesto.Tipo = value));
            campo.AddComponentParameter(7, "ValueExpression", (Expression<Func<string>>)(() => impuesto.Tipo));
            campo.CloseComponent();
        });

        // Porcentaje shows two decimals and MinimoImponible uses N2; CodAfip is passed a null
        // format, so BuildNumerico sets no Format for it.
        BuildFilaFormulario(builder, 2, "adminImpuestos.porcentaje", "porcentaje", campo =>
            BuildNumerico(campo, "porcentaje", "0.00", impuesto.Porcentaje, value => impuesto.Porcentaje = value, () => impuesto.Porcentaje));

        BuildFilaFormulario(builder, 3, "adminImpuestos.minimoImponible", "minimoImponible", campo =>
            BuildNumerico(campo, "minimoImponible", "N2", impuesto.MinimoImponible, value => impuesto.MinimoImponible = value, () => impuesto.MinimoImponible));

        BuildFilaFormulario(builder, 4, "adminImpuestos.codAfip", "codAfip", campo =>
            BuildNumerico(campo, "codAfip", null, impuesto.CodAfip, value => impuesto.CodAfip = value, () => impuesto.CodAfip));

        BuildFilaFormulario(builder, 5, "adminImpuestos.provincia", "provincia", campo =>
        {
            // AllowClear lets the user set IdProvincia back to null, and "(Todas)" is shown
            // whenever it is null.
            campo.OpenComponent<RadzenDropDown<long?>>(0);
            campo.AddComponentParameter(1, "ValueProperty", "Id");
            campo.AddComponentParameter(2, "TextProperty", "Nombre");
            campo.AddComponentParameter(3, "Data", provincias);
            campo.AddComponentParameter(4, "Style", "width: 100%;");
            campo.AddComponentParameter(5, "AllowClear", true);
            campo.AddComponentParameter(6, "Placeholder", "(Todas)");
            campo.AddComponentParameter(7, "Value", impuesto.IdProvincia);
            campo.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<long?>(this, value => impuesto.IdProvincia = value));
            campo.AddComponentParameter(9, "ValueExpression", (Expression<Func<long?>>)(() => impuesto.IdProvincia));
            campo.CloseComponent();
        });

        // The save button has type Submit, so clicking it submits the surrounding form rather than
        // calling a handler directly.
        builder.OpenRegion(6);
        builder.OpenComponent<RadzenStack>(0);
        builder.AddComponentParameter(1, "Orientation", Orientation.Horizontal);
        builder.AddComponentParameter(2, "AlignItems", AlignItems.Center);
        builder.AddComponentParameter(3, "JustifyContent", JustifyContent.End);
        builder.AddComponentParameter(4, "Gap", "0.5rem");
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<RadzenButton>(0);
            stack.AddComponentParameter(1, "ButtonStyle", ButtonStyle.Primary);
            stack.AddComponentParameter(2, "ButtonType", ButtonType.Submit);
            stack.AddComponentParameter(3, "Icon", "save");
            stack.AddComponentParameter(4, "Text", L.T("botones.guardar"));
            stack.AddComponentParameter(5, "Variant", Variant.Flat);
            stack.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Label takes 4 MD columns and the editor 8. `componente` is passed as the label's Component
    /// and matches the Name given to the text and numeric editors.
    /// </summary>
    private void BuildFilaFormulario(RenderTreeBuilder builder, int sequence, string claveTexto, string componente, RenderFragment editor)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<RadzenRow>(0);
        builder.AddComponentParameter(1, "style", "margin-bottom: 1rem");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(row =>
        {
            BuildColumn(row, 0, null, 4, etiqueta =>
            {
                etiqueta.OpenComponent<RadzenLabel>(0);
                etiqueta.AddComponentParameter(1, "Text", L.T(claveTexto));
                etiqueta.AddComponentParameter(2, "Component", componente);
                etiqueta.AddComponentParameter(3, "style", "width: 100%");
                etiqueta.CloseComponent();
            });
            BuildColumn(row, 1, null, 8, editor);
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Format is added only when given, so for CodAfip sequence 3 is skipped and the control uses
    /// its default formatting. `asignar` becomes an EventCallback&lt;decimal?&gt; so the value
    /// written back re-renders this page.
    /// </summary>
    private void BuildNumerico(RenderTreeBuilder builder, string nombre, string formato, decimal? valor, Action<decimal?> asignar, Expression<Func<decimal?>> expresion)
    {
        builder.OpenComponent<RadzenNumeric<decimal?>>(0);
        builder.AddComponentParameter(1, "style", "display: block; width: 100%");
        builder.AddComponentParameter(2, "Name", nombre);
        if (formato != null)
        {
            builder.AddComponentParameter(3, "Format", formato);
        }
        builder.AddComponentParameter(4, "Value", valor);
        builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create(this, asignar));
        builder.AddComponentParameter(6, "ValueExpression", expresion);
        builder.CloseComponent();
    }

    /// <summary>
    /// Size is added only when it has a value, so a null leaves the column without a small-screen
    /// size; SizeMD is always set.
    /// </summary>
    private static void BuildColumn(RenderTreeBuilder builder, int sequence, int? size, int sizeMD, RenderFragment content)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<RadzenColumn>(0);
        if (size.HasValue)
        {
            builder.AddComponentParameter(1, "Size", size);
        }
        builder.AddComponentParameter(2, "SizeMD", (int?)sizeMD);
        builder.AddAttribute(3, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Localization is awaited before the type list is built, so the dropdown names are taken from
    /// the loaded texts. The codes "I", "R", "P" match the ones FiltrarImpuestos looks for.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await L.InitializeAsync();
        tiposImpuesto = new List<TipoImpuestoItem>
        {
            new TipoImpuestoItem { Codigo = "I", Nombre = L.T("adminImpuestos.tipoI") },
            new TipoImpuestoItem { Codigo = "R", Nombre = L.T("adminImpuestos.tipoR") },
            new TipoImpuestoItem { Codigo = "P", Nombre = L.T("adminImpuestos.tipoP") },
        };
        await LoadData();
    }

    private void VolverClick()
    {
        NavigationManager.NavigateTo("/");
    }

    /// <summary>
    /// Both requests start before either is awaited, so they run at the same time. A null result
    /// becomes an empty list.
    /// </summary>
    private async Task LoadData()
    {
        try
        {
            isLoading = true;
            var impuestosTask = DataService.GetAsync<List<ImpuestoDto>>("api/impuestos");
            var provinciasTask = DataService.GetAsync<List<LookupDto>>("api/lookup/provincias");
            // If either request throws, the await rethrows before the assignments below, so
            // neither list changes and the catch shows the load error.
            await Task.WhenAll(impuestosTask, provinciasTask);
            impuestos = impuestosTask.Result ?? new List<ImpuestoDto>();
            provincias = provinciasTask.Result ?? new List<LookupDto>();
            FiltrarImpuestos();
        }
        catch (Exception)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("adminImpuestos.errorCargar")
            });
        }
        finally
        {
            // Runs after success and failure alike, so the grids leave their loading state in both
            // cases.
            isLoading = false;
        }
    }

    /// <summary>
    /// Matching is exact and case-sensitive, so a record with Tipo "i", null or any code other than
    /// "I", "R" or "P" appears in no tab.
    /// </summary>
    private void FiltrarImpuestos()
    {
        impuestosIva = impuestos.Where(i => i.Tipo == "I").ToList();
        impuestosRetenciones = impuestos.Where(i => i.Tipo == "R").ToList();
        impuestosPercepciones = impuestos.Where(i => i.Tipo == "P").ToList();
    }

    private void OnTabChange(int index)
    {
        selectedTabIndex = index;
    }

    /// <summary>
    /// An index outside 0..2 falls back to "I".
    /// </summary>
    private string TipoDePestanaActual()
    {
        return selectedTabIndex switch
        {
            0 => "I",
            1 => "R",
            2 => "P",
            _ => "I"
        };
    }

    /// <summary>
    /// Starts a blank record of the shown tab's type; for example, with the Retenciones tab (index
    /// 1) selected, Tipo becomes "R".
    /// </summary>
    private void AddButtonClick(MouseEventArgs args)
    {
        isEdit = false;
        impuesto = new ImpuestoFormModel { Tipo = TipoDePestanaActual() };
    }

    /// <summary>
    /// Copies the row into a new form model, so typing in the form does not change the grid row
    /// before a save. A null Nombre becomes "" and a null Tipo becomes "I".
    /// </summary>
    private void EditRow(ImpuestoDto args)
    {
        isEdit = true;
        impuesto = new ImpuestoFormModel
        {
            Id = args.Id,
            Nombre = args.Nombre ?? "",
            Porcentaje = args.Porcentaje,
            Tipo = args.Tipo ?? "I",
            MinimoImponible = args.MinimoImponible,
            CodAfip = args.CodAfip,
            IdProvincia = args.IdProvincia
        };
    }

    /// <summary>
    /// Only an explicit true from the dialog continues; a cancel or a dialog closed any other way
    /// leaves the data untouched.
    /// </summary>
    private async Task GridDeleteButtonClick(MouseEventArgs args, ImpuestoDto imp)
    {
        try
        {
            var confirmado = await DialogService.Confirm(
                L.T("adminImpuestos.confirmarEliminar"),
                L.T("botones.eliminar"),
                new ConfirmOptions
                {
                    OkButtonText = L.T("botones.aceptar"),
                    CancelButtonText = L.T("botones.cancelar")
                });

            if (confirmado == true)
            {
                // If DeleteAsync throws, the reload and the success notice are skipped and the
                // catch reports the delete error.
                await DataService.DeleteAsync($"api/impuestos/{imp.Id}");
                // LoadData catches its own errors, so a failed reload after a successful delete
                // shows the load error and then the success notice.
                await LoadData();
                await ReloadGrids();
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Success,
                    Summary = L.T("common.exito"),
                    Detail = L.T("adminImpuestos.impuestoEliminado")
                });
            }
        }
        catch (Exception)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("adminImpuestos.errorEliminar")
            });
        }
    }

    /// <summary>
    /// Refreshes each grid that has been captured and skips those still null; grids are reloaded
    /// one after another.
    /// </summary>
    private async Task ReloadGrids()
    {
        if (gridIva != null)
        {
            await gridIva.Reload();
        }
        if (gridRetenciones != null)
        {
            await gridRetenciones.Reload();
        }
        if (gridPercepciones != null)
        {
            await gridPercepciones.Reload();
        }
    }

    /// <summary>
    /// A blank or whitespace-only name stops the save before any request and shows both a warning
    /// notice and the form alert.
    /// </summary>
    private async Task FormSubmit()
    {
        if (string.IsNullOrWhiteSpace(impuesto.Nombre))
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Warning,
                Summary = L.T("common.validacion"),
                Detail = L.T("adminImpuestos.nombre") + " es requerido"
            });
            errorVisible = true;
            return;
        }

        try
        {
            // Clears an alert left over from an earlier attempt before the new request is made.
            errorVisible = false;

            // Edits send PUT to the record's Id with an update DTO that includes Id. New records
            // send POST with a create DTO that has no Id.
            if (isEdit)
            {
                var actualizacion = new ImpuestoUpdateDto
                {
                    Id = impuesto.Id,
                    Nombre = impuesto.Nombre,
                    Porcentaje = impuesto.Porcentaje,
                    Tipo = impuesto.Tipo,
                    MinimoImponible = impuesto.MinimoImponible,
                    CodAfip = impuesto.CodAfip,
                    IdProvincia = impuesto.IdProvincia
                };
                await DataService.PutAsync<object>($"api/impuestos/{impuesto.Id}", actualizacion);
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Success,
                    Summary = L.T("common.exito"),
                    Detail = L.T("adminImpuestos.impuestoActualizado")
                });
            }
            else
            {
                var alta = new ImpuestoCreateDto
                {
                    Nombre = impuesto.Nombre,
                    Porcentaje = impuesto.Porcentaje,
                    Tipo = impuesto.Tipo,
                    MinimoImponible = impuesto.MinimoImponible,
                    CodAfip = impuesto.CodAfip,
                    IdProvincia = impuesto.IdProvincia
                };
                await DataService.PostAsync<object>("api/impuestos", alta);
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Success,
                    Summary = L.T("common.exito"),
                    Detail = L.T("adminImpuestos.impuestoCreado")
                });
            }

            // The form is reset only after the save and the reload. On failure the catch leaves
            // the entered values in place so the user can retry.
            await LoadData();
            await ReloadGrids();
            // Leaves edit mode with a blank record whose type follows the tab currently shown.
            impuesto = new ImpuestoFormModel { Tipo = TipoDePestanaActual() };
            isEdit = false;
        }
        catch (Exception)
        {
            errorVisible = true;
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("adminImpuestos.errorGuardar")
            });
        }
    }

    /// <summary>
    /// Form-side copy of a tax. The numeric fields are nullable so the inputs can be left empty,
    /// and Id stays 0 for a new record because the create DTO does not carry it.
    /// </summary>
    public class ImpuestoFormModel
    {
        public long Id { get; set; }
        public decimal? Porcentaje { get; set; }
        public decimal? MinimoImponible { get; set; }
        public decimal? CodAfip { get; set; }
        public long? IdProvincia { get; set; }
        public string Nombre { get; set; } = "";
        public string Tipo { get; set; } = "I";
    }

    /// <summary>
    /// Item for the type dropdown: Codigo is the stored value and Nombre the localized text shown.
    /// </summary>
    public class TipoImpuestoItem
    {
        public string Codigo { get; set; } = "";
        public string Nombre { get; set; } = "";
    }
}
