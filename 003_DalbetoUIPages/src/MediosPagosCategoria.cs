/*
 * Provides a routed Blazor page that lists, creates, edits and deletes payment-method categories
 * through the api/mediospagoscategorias endpoint. On initialization it awaits the localization
 * service, then loads the list into categorias, which a Radzen data grid displays. Selecting a row
 * copies it into the shared categoria form model and sets isEdit, while the add button clears
 * both. Submitting the form PUTs or POSTs depending on isEdit, then reloads the list and refreshes
 * the grid through the grid0 reference captured during rendering. Deletes need a confirmation
 * first, and failures show either as a notification or as the inline alert driven by errorVisible.
 */
#pragma warning disable 1591

namespace Dalbeto.UI.Pages
{
    #line hidden
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Components;
#nullable restore
#line 1 "_Imports.razor"
using System.Net.Http;

#line default
#line hidden
#nullable disable
#nullable restore
#line 2 "_Imports.razor"
using System.Net.Http.Json;

#line default
#line hidden
#nullable disable
#nullable restore
#line 3 "_Imports.razor"
using Microsoft.AspNetCore.Components.Forms;

#line default
#line hidden
#nullable disable
#nullable restore
#line 4 "_Imports.razor"
using Microsoft.AspNetCore.Components.Routing;

#line default
#line hidden
#nullable disable
#nullable restore
#line 5 "_Imports.razor"
using Microsoft.AspNetCore.Components.Web;

#line default
#line hidden
#nullable disable
#nullable restore
#line 6 "_Imports.razor"
using static Microsoft.AspNetCore.Components.Web.RenderMode;

#line default
#line hidden
#nullable disable
#nullable restore
#line 7 "_Imports.razor"
using Microsoft.AspNetCore.Components.Web.Virtualization;

#line default
#line hidden
#nullable disable
#nullable restore
#line 8 "_Imports.razor"
using Microsoft.JSInterop;

#line default
#line hidden
#nullable disable
#nullable restore
#line 9 "_Imports.razor"
using Dalbeto.UI;

#line default
#line hidden
#nullable disable
#nullable restore
#line 10 "_Imports.razor"

#line default
#line hidden
#nullable disable
#nullable restore
#line 11 "_Imports.razor"
using Radzen;

#line default
#line hidden
#nullable disable
#nullable restore
#line 12 "_Imports.razor"
using Radzen.Blazor;

#line default
#line hidden
#nullable disable
#nullable restore
#line 13 "_Imports.razor"

#line default
#line hidden
#nullable disable
#nullable restore
#line 15 "_Imports.razor"
using System;

#line default
#line hidden
#nullable disable
#nullable restore
#line 16 "_Imports.razor"

#line default
#line hidden
#nullable disable
#nullable restore
#line 17 "_Imports.razor"
using System.Threading.Tasks;

#line default
#line hidden
#nullable disable
#nullable restore
#line 18 "_Imports.razor"
using System.Collections.Generic;

#line default
#line hidden
#nullable disable
#nullable restore
#line 19 "_Imports.razor"

#line default
#line hidden
#nullable disable
#nullable restore
#line 21 "_Imports.razor"

#line default
#line hidden
#nullable disable
#nullable restore
#line 22 "_Imports.razor"

#line default
#line hidden
#nullable disable
#nullable restore
#line 23 "_Imports.razor"
using Dalbeto.Shared.Models.DTOs;

#line default
#line hidden
#nullable disable
#nullable restore
#line 1 "Pages\MediosPagosCategoria.razor"

#line default
#line hidden
#nullable disable
#nullable restore
#line 2 "Pages\MediosPagosCategoria.razor"
using Microsoft.Extensions.Logging;

#line default
#line hidden
#nullable disable
    [Microsoft.AspNetCore.Components.RouteAttribute("/medios-pagos-categoria")]
    public partial class MediosPagosCategoria : Microsoft.AspNetCore.Components.ComponentBase
    {
        #pragma warning disable 1998
        /// <summary>
        /// Builds the page UI as a tree of frames: each Open/Close pair brackets one component,
        /// AddComponentParameter and AddAttribute set its parameters, and nested RenderFragment
        /// lambdas supply child content. Blazor calls this on every render and diffs the result
        /// against the previous tree, so fields read here (categorias, isLoading, errorVisible,
        /// categoria) are read again whenever the component re-renders after an event handler or
        /// lifecycle step. The first integer in each builder call is a sequence number that must
        /// stay fixed and unique for its position, or diffing matches the wrong frames.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // PageTitle sets the browser document title to the localized page title; the same key
            // is reused for the visible heading below.
            __builder.OpenComponent<Microsoft.AspNetCore.Components.Web.PageTitle>(0);
            __builder.AddAttribute(1, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.AddContent(2, L.T("mediosPagosCategoria.titulo"));
            }
            ));
            __builder.CloseComponent();
            // The literal whitespace strings between components are kept as markup nodes and only
            // affect spacing in the output HTML.
            __builder.AddMarkupContent(3, "\r\n");
            // The outer vertical stack holds two rows: a header row with the title and the add
            // button, and a content row with the grid beside the edit form.
            __builder.OpenComponent<global::Radzen.Blazor.RadzenStack>(4);
            __builder.AddAttribute(5, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.OpenComponent<global::Radzen.Blazor.RadzenRow>(6);
                __builder2.AddComponentParameter(7, "AlignItems", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Radzen.AlignItems>(global::Radzen.AlignItems.Center));
                __builder2.AddAttribute(8, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.OpenComponent<global::Radzen.Blazor.RadzenColumn>(9);
                    // Size 12 with SizeMD 6 makes each header column span the full 12-column width
                    // on small screens and half of it from the medium breakpoint up, so the title
                    // and the button sit side by side only on wider screens.
                    __builder3.AddComponentParameter(10, "Size", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int?>(12));
                    __builder3.AddComponentParameter(11, "SizeMD", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int?>(6));
                    __builder3.AddAttribute(12, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.OpenComponent<global::Radzen.Blazor.RadzenText>(13);
                        // TypeCheck asserts at compile time that the argument has the parameter's
                        // type and passes the value through unchanged; it wraps most typed
                        // parameters in this method.
                        __builder4.AddComponentParameter(14, "Text", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(L.T("mediosPagosCategoria.titulo")));
                        __builder4.AddComponentParameter(15, "TextStyle", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Radzen.Blazor.TextStyle>(global::Radzen.Blazor.TextStyle.H3));
                        // TextStyle H3 sets the visual size, while TagName H1 makes the element an
                        // h1 in the document structure.
                        __builder4.AddComponentParameter(16, "TagName", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Radzen.Blazor.TagName>(global::Radzen.Blazor.TagName.H1));
                        __builder4.AddComponentParameter(17, "style", "margin: 0");
                        __builder4.CloseComponent();
                    }
                    ));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(18, "\r\n        ");
                    __builder3.OpenComponent<global::Radzen.Blazor.RadzenColumn>(19);
                    __builder3.AddComponentParameter(20, "Size", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int?>(12));
                    __builder3.AddComponentParameter(21, "SizeMD", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int?>(6));
                    __builder3.AddAttribute(22, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.OpenComponent<global::Radzen.Blazor.RadzenStack>(23);
                        __builder4.AddComponentParameter(24, "Orientation", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Radzen.Orientation>(global::Radzen.Orientation.Horizontal));
                        __builder4.AddComponentParameter(25, "AlignItems", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Radzen.AlignItems>(global::Radzen.AlignItems.Center));
                        // JustifyContent End pushes the add button to the right edge of its
                        // column.
                        __builder4.AddComponentParameter(26, "JustifyContent", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Radzen.JustifyContent>(global::Radzen.JustifyContent.End));
                        __builder4.AddComponentParameter(27, "Gap", "0.5rem");
                        __builder4.AddAttribute(28, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                            __builder5.OpenComponent<global::Radzen.Blazor.RadzenButton>(29);
                            __builder5.AddComponentParameter(30, "Icon", "add_circle_outline");
                            __builder5.AddComponentParameter(31, "Text", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(L.T("comun.agregar")));
                            // Clicking add calls AddButtonClick through an EventCallback bound to
                            // this component, so the page re-renders afterward and the form shows
                            // the fresh empty model.
                            __builder5.AddComponentParameter(32, "Click", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, AddButtonClick)));
                            __builder5.AddComponentParameter(33, "Variant", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Radzen.Variant>(global::Radzen.Variant.Flat));
                            __builder5.CloseComponent();
                        }
                        ));
                        __builder4.CloseComponent();
                    }
                    ));
                    __builder3.CloseComponent();
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(34, "\r\n    ");
                __builder2.OpenComponent<global::Radzen.Blazor.RadzenRow>(35);
                __builder2.AddAttribute(36, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.OpenComponent<global::Radzen.Blazor.RadzenColumn>(37);
                    // From the medium breakpoint up, the grid card and the form card each take six
                    // of the twelve columns.
                    __builder3.AddComponentParameter(38, "SizeMD", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int?>(6));
                    __builder3.AddAttribute(39, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.OpenComponent<global::Radzen.Blazor.RadzenCard>(40);
                        __builder4.AddComponentParameter(41, "style", "height: 100%");
                        __builder4.AddAttribute(42, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                            __builder5.OpenComponent<global::Radzen.Blazor.RadzenDataGrid<Dalbeto.Shared.Models.DTOs.MediosPagosCategoriaDto>>(43);
                            __builder5.AddComponentParameter(44, "ColumnWidth", "200px");
                            __builder5.AddComponentParameter(45, "AllowFiltering", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
                            // The grid filters, sorts and pages the in-memory categorias list
                            // itself; no filter or paging values are sent to the API.
                            __builder5.AddComponentParameter(46, "FilterMode", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Radzen.FilterMode>(global::Radzen.FilterMode.SimpleWithMenu));
                            __builder5.AddComponentParameter(47, "AllowPaging", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
                            __builder5.AddComponentParameter(48, "AllowSorting", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
                            __builder5.AddComponentParameter(49, "ShowPagingSummary", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
                            // These are the page sizes offered to the user; PageSize itself is not
                            // set here, so the grid's own default applies.
                            __builder5.AddComponentParameter(50, "PageSizeOptions", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<System.Int32>>(new int[] { 5, 10, 20, 30 }));
                            // Data reads categorias on every render. LoadData replaces the list
                            // with a new instance, and callers follow it with grid0.Reload so the
                            // grid reads the new list again.
                            __builder5.AddComponentParameter(51, "Data", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<Dalbeto.Shared.Models.DTOs.MediosPagosCategoriaDto>>(categorias));
                            // Selecting a row calls EditRow with that row's DTO, which puts the
                            // form into edit mode for that row.
                            __builder5.AddComponentParameter(52, "RowSelect", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Dalbeto.Shared.Models.DTOs.MediosPagosCategoriaDto>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Dalbeto.Shared.Models.DTOs.MediosPagosCategoriaDto>(this, EditRow)));
                            __builder5.AddComponentParameter(53, "PagingSummaryFormat", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(L.T("comun.paginaSummary")));
                            __builder5.AddComponentParameter(54, "PageSizeText", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(L.T("comun.itemsPorPagina")));
                            __builder5.AddComponentParameter(55, "EmptyText", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(L.T("comun.sinRegistros")));
                            __builder5.AddComponentParameter(56, "AllowVirtualization", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
                            // isLoading starts true, so the grid shows its loading state on the
                            // first render, before the fetch in OnInitializedAsync completes.
                            __builder5.AddComponentParameter(57, "IsLoading", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(isLoading));
                            __builder5.AddAttribute(58, "Columns", (Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                __builder6.OpenComponent<global::Radzen.Blazor.RadzenDataGridColumn<Dalbeto.Shared.Models.DTOs.MediosPagosCategoriaDto>>(59);
                                // The column binds by property name as a string, so renaming
                                // Nombre on MediosPagosCategoriaDto still compiles but breaks this
                                // column's display, sorting and filtering.
                                __builder6.AddComponentParameter(60, "Property", "Nombre");
                                __builder6.AddComponentParameter(61, "Title", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(L.T("comun.nombre")));
                                __builder6.CloseComponent();
                                __builder6.AddMarkupContent(62, "\r\n                        ");
                                __builder6.OpenComponent<global::Radzen.Blazor.RadzenDataGridColumn<Dalbeto.Shared.Models.DTOs.MediosPagosCategoriaDto>>(63);
                                // This column holds only the delete button, so it has no sorting
                                // or filtering and has a fixed 70px width with centered content.
                                __builder6.AddComponentParameter(64, "Filterable", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(false));
                                __builder6.AddComponentParameter(65, "Sortable", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(false));
                                __builder6.AddComponentParameter(66, "Width", "70px");
                                __builder6.AddComponentParameter(67, "TextAlign", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Radzen.TextAlign>(global::Radzen.TextAlign.Center));
                                // The template runs once per visible row with that row's DTO as
                                // categoriaItem; the click lambda captures it, so each button
                                // deletes its own row.
                                __builder6.AddAttribute(68, "Template", (Microsoft.AspNetCore.Components.RenderFragment<Dalbeto.Shared.Models.DTOs.MediosPagosCategoriaDto>)((categoriaItem) => (__builder7) => {
                                    __builder7.OpenComponent<global::Radzen.Blazor.RadzenButton>(69);
                                    __builder7.AddComponentParameter(70, "ButtonStyle", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Radzen.ButtonStyle>(global::Radzen.ButtonStyle.Danger));
                                    __builder7.AddComponentParameter(71, "Icon", "delete");
                                    __builder7.AddComponentParameter(72, "Size", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Radzen.ButtonSize>(global::Radzen.ButtonSize.Medium));
                                    __builder7.AddComponentParameter(73, "Shade", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Radzen.Shade>(global::Radzen.Shade.Lighter));
                                    __builder7.AddComponentParameter(74, "Variant", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Radzen.Variant>(global::Radzen.Variant.Flat));
                                    __builder7.AddComponentParameter(75, "Click", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (args) => GridDeleteButtonClick(args, categoriaItem))));
                                    // Stops the click from bubbling up to the row, whose selection
                                    // would otherwise also call EditRow and load the row into the
                                    // form while the delete dialog opens.
                                    __builder7.AddEventStopPropagationAttribute(76, "onclick", true);
                                    __builder7.CloseComponent();
                                }
                                ));
                                __builder6.CloseComponent();
                            }
                            ));
                            // Stores the rendered grid instance in grid0. Before the first render
                            // finishes grid0 is null, so GridDeleteButtonClick and FormSubmit
                            // check it before calling Reload.
                            __builder5.AddComponentReferenceCapture(77, (__value) => {
#nullable restore
#line 106 "Pages\MediosPagosCategoria.razor"
                                      grid0 = (global::Radzen.Blazor.RadzenDataGrid<Dalbeto.Shared.Models.DTOs.MediosPagosCategoriaDto>)__value;

#line default
#line hidden
#nullable disable
                            }
                            );
                            __builder5.CloseComponent();
                        }
                        ));
                        __builder4.CloseComponent();
                    }
                    ));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(78, "\r\n        ");
                    __builder3.OpenComponent<global::Radzen.Blazor.RadzenColumn>(79);
                    __builder3.AddComponentParameter(80, "SizeMD", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int?>(6));
                    __builder3.AddAttribute(81, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.OpenComponent<global::Radzen.Blazor.RadzenCard>(82);
                        __builder4.AddComponentParameter(83, "style", "height: 100%;margin-top:0px;");
                        __builder4.AddAttribute(84, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                            // The danger alert is visible only while errorVisible is true, that
                            // is, after a FormSubmit whose PUT or POST threw; the next submit
                            // hides it again before it tries.
                            __builder5.OpenComponent<global::Radzen.Blazor.RadzenAlert>(85);
                            __builder5.AddComponentParameter(86, "Shade", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Radzen.Shade>(global::Radzen.Shade.Lighter));
                            __builder5.AddComponentParameter(87, "Variant", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Radzen.Variant>(global::Radzen.Variant.Flat));
                            __builder5.AddComponentParameter(88, "Size", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Radzen.AlertSize>(global::Radzen.AlertSize.Small));
                            __builder5.AddComponentParameter(89, "AlertStyle", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Radzen.AlertStyle>(global::Radzen.AlertStyle.Danger));
                            __builder5.AddComponentParameter(90, "Visible", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(errorVisible));
                            __builder5.AddAttribute(91, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                                __builder6.AddContent(92, L.T("mediosPagosCategoria.errorGuardarDatos"));
                            }
                            ));
                            __builder5.CloseComponent();
                            __builder5.AddMarkupContent(93, "\r\n                ");
                            // The form's Data is the categoria field, so reassigning categoria in
                            // AddButtonClick, in EditRow or after a create gives the form a new
                            // model on the next render.
                            __builder5.OpenComponent<global::Radzen.Blazor.RadzenTemplateForm<MediosPagosCategoria.CategoriaFormModel>>(94);
                            __builder5.AddComponentParameter(95, "Data", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<MediosPagosCategoria.CategoriaFormModel>(categoria));
                            // categoria starts as a new model and every assignment to it on this
                            // page creates another one, so this stays true and the form stays
                            // shown; the textbox below reads categoria.Nombre and relies on that.
                            __builder5.AddComponentParameter(96, "Visible", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(categoria != null));
                            // FormSubmit runs when the form is submitted through the save button,
                            // whose ButtonType is Submit.
                            __builder5.AddComponentParameter(97, "Submit", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<MediosPagosCategoria.CategoriaFormModel>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MediosPagosCategoria.CategoriaFormModel>(this, FormSubmit)));
                            __builder5.AddAttribute(98, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment<Microsoft.AspNetCore.Components.Forms.EditContext>)((context) => (__builder6) => {
                                __builder6.OpenComponent<global::Radzen.Blazor.RadzenRow>(99);
                                __builder6.AddComponentParameter(100, "style", "margin-bottom: 1rem");
                                __builder6.AddAttribute(101, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder7) => {
                                    __builder7.OpenComponent<global::Radzen.Blazor.RadzenColumn>(102);
                                    __builder7.AddComponentParameter(103, "SizeMD", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int?>(3));
                                    __builder7.AddAttribute(104, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder8) => {
                                        __builder8.OpenComponent<global::Radzen.Blazor.RadzenLabel>(105);
                                        __builder8.AddComponentParameter(106, "Text", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(L.T("comun.nombre")));
                                        // Component "nombre" matches the Name of the textbox
                                        // below, which links this label to that input.
                                        __builder8.AddComponentParameter(107, "Component", "nombre");
                                        __builder8.AddComponentParameter(108, "style", "width: 100%");
                                        __builder8.CloseComponent();
                                    }
                                    ));
                                    __builder7.CloseComponent();
                                    __builder7.AddMarkupContent(109, "\r\n                        ");
                                    __builder7.OpenComponent<global::Radzen.Blazor.RadzenColumn>(110);
                                    __builder7.AddComponentParameter(111, "SizeMD", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int?>(9));
                                    __builder7.AddAttribute(112, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder8) => {
                                        __builder8.OpenComponent<global::Radzen.Blazor.RadzenTextBox>(113);
                                        __builder8.AddComponentParameter(114, "style", "display: block; width: 100%");
                                        __builder8.AddComponentParameter(115, "Name", "nombre");
                                        // Two-way binding: Value shows categoria.Nombre,
                                        // ValueChanged writes each edit back into the same model,
                                        // and ValueExpression identifies the bound field to the
                                        // form's EditContext.
                                        __builder8.AddComponentParameter(116, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(categoria.Nombre));
                                        __builder8.AddComponentParameter(117, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.String>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.String>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => categoria.Nombre = __value, categoria.Nombre))));
                                        __builder8.AddComponentParameter(118, "ValueExpression", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<Func<System.String>>>(() => categoria.Nombre));
                                        __builder8.CloseComponent();
                                    }
                                    ));
                                    __builder7.CloseComponent();
                                }
                                ));
                                __builder6.CloseComponent();
                                __builder6.AddMarkupContent(119, "\r\n                    ");
                                __builder6.OpenComponent<global::Radzen.Blazor.RadzenStack>(120);
                                __builder6.AddComponentParameter(121, "Orientation", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Radzen.Orientation>(global::Radzen.Orientation.Horizontal));
                                __builder6.AddComponentParameter(122, "AlignItems", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Radzen.AlignItems>(global::Radzen.AlignItems.Center));
                                __builder6.AddComponentParameter(123, "JustifyContent", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Radzen.JustifyContent>(global::Radzen.JustifyContent.End));
                                __builder6.AddComponentParameter(124, "Gap", "0.5rem");
                                __builder6.AddAttribute(125, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder7) => {
                                    __builder7.OpenComponent<global::Radzen.Blazor.RadzenButton>(126);
                                    __builder7.AddComponentParameter(127, "ButtonStyle", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Radzen.ButtonStyle>(global::Radzen.ButtonStyle.Primary));
                                    // ButtonType Submit makes this button submit the enclosing
                                    // form, so it needs no Click handler.
                                    __builder7.AddComponentParameter(128, "ButtonType", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Radzen.ButtonType>(global::Radzen.ButtonType.Submit));
                                    __builder7.AddComponentParameter(129, "Icon", "save");
                                    __builder7.AddComponentParameter(130, "Text", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(L.T("comun.guardar")));
                                    __builder7.AddComponentParameter(131, "Variant", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Radzen.Variant>(global::Radzen.Variant.Flat));
                                    __builder7.CloseComponent();
                                    __builder7.AddMarkupContent(132, "\r\n                        ");
                                    __builder7.OpenComponent<global::Radzen.Blazor.RadzenButton>(133);
                                    __builder7.AddComponentParameter(134, "ButtonStyle", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Radzen.ButtonStyle>(global::Radzen.ButtonStyle.Light));
                                    __builder7.AddComponentParameter(135, "Text", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(L.T("comun.cancelar")));
                                    __builder7.AddComponentParameter(136, "Variant", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Radzen.Variant>(global::Radzen.Variant.Flat));
                                    __builder7.AddComponentParameter(137, "Click", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CancelButtonClick)));
                                    // The cancel button is wired to CancelButtonClick but rendered
                                    // with Visible false, so it does not appear.
                                    __builder7.AddComponentParameter(138, "Visible", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(false));
                                    __builder7.CloseComponent();
                                }
                                ));
                                __builder6.CloseComponent();
                            }
                            ));
                            __builder5.CloseComponent();
                        }
                        ));
                        __builder4.CloseComponent();
                    }
                    ));
                    __builder3.CloseComponent();
                }
                ));
                __builder2.CloseComponent();
            }
            ));
            __builder.CloseComponent();
        }
        #pragma warning restore 1998
#nullable restore
#line 1 "Pages\MediosPagosCategoria.razor"
       
    /// <summary>
    /// Reference to the rendered grid, assigned by the reference capture in BuildRenderTree; it is
    /// null until the first render finishes.
    /// </summary>
    private RadzenDataGrid<MediosPagosCategoriaDto> grid0;
    /// <summary>
    /// Rows shown by the grid. LoadData replaces the whole list and never leaves it null, because a
    /// null API result becomes an empty list.
    /// </summary>
    private List<MediosPagosCategoriaDto> categorias = new();
    /// <summary>
    /// FormSubmit PUTs when this is true and POSTs when it is false. Only EditRow and
    /// AddButtonClick set it, so it keeps its value across saves.
    /// </summary>
    private bool isEdit = false;
    /// <summary>
    /// True while a fetch is in progress; it starts true so the first render shows the grid's
    /// loading state.
    /// </summary>
    private bool isLoading = true;

    /// <summary>
    /// Model bound to the edit form. It holds a copy of the selected row's Id and Nombre rather
    /// than the DTO itself, so typing does not change the grid row until a save reloads the list.
    /// </summary>
    private CategoriaFormModel categoria = new();

    /// <summary>
    /// Awaits localization setup before loading, so any error notification from LoadData uses
    /// initialized text. Blazor can render the page while these awaits are still pending, which is
    /// when the loading state shows.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await L.InitializeAsync(); // Inicializar el servicio de localización
        await LoadData();
    }

    /// <summary>
    /// Fetches every category with a GET to api/mediospagoscategorias. A null result is stored as
    /// an empty list, so the grid shows its empty text. An exception leaves categorias unchanged
    /// and shows an error notification instead of propagating, so FormSubmit and
    /// GridDeleteButtonClick never see load failures. The finally block clears isLoading in both
    /// cases.
    /// </summary>
    private async Task LoadData()
    {
        try
        {
            // Set again here because LoadData also runs after saves and deletes, not only at
            // startup.
            isLoading = true;
            var result = await DataService.GetAsync<List<MediosPagosCategoriaDto>>("api/mediospagoscategorias");
            categorias = result ?? new List<MediosPagosCategoriaDto>();
        }
        catch (Exception ex)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("comun.error"),
                Detail = L.T("mediosPagosCategoria.errorCargarDatos")
            });
        }
        finally
        {
            isLoading = false;
        }
    }

    /// <summary>
    /// Switches the form to create mode with a blank model, so the next submit POSTs a new category
    /// even if a row was being edited.
    /// </summary>
    private void AddButtonClick(MouseEventArgs args)
    {
        isEdit = false;
        categoria = new CategoriaFormModel();
    }

    /// <summary>
    /// Copies the selected row into a new form model. For example, a row with Id 7 and a null
    /// Nombre becomes Id 7 with Nombre "", and the next submit PUTs to api/mediospagoscategorias/7.
    /// The copy keeps the textbox from editing the grid's row object directly.
    /// </summary>
    private void EditRow(MediosPagosCategoriaDto args)
    {
        isEdit = true;
        categoria = new CategoriaFormModel
        {
            Id = args.Id,
            Nombre = args.Nombre ?? ""
        };
    }

    /// <summary>
    /// Here the categoria parameter is the grid row and hides the categoria form field. The DELETE
    /// runs only after the dialog confirms, and then the list is reloaded and the grid refreshed.
    /// An exception from the dialog or the DELETE shows a delete-failure notification, while a
    /// failure during the reload shows LoadData's own notification.
    /// </summary>
    private async Task GridDeleteButtonClick(MouseEventArgs args, MediosPagosCategoriaDto categoria)
    {
        try
        {
            // Only an explicit true goes ahead; false or any other result skips the delete.
            if (await DialogService.Confirm(L.T("mediosPagosCategoria.confirmarEliminar"), L.T("mediosPagosCategoria.eliminarRegistro"), new ConfirmOptions() { CancelButtonText = L.T("comun.cancelar"), OkButtonText = L.T("comun.aceptar") }) == true)
            {
                // The row's Id goes into the path. The form model is left untouched, so if the
                // deleted row was loaded for editing, the form keeps its values and isEdit stays
                // true.
                await DataService.DeleteAsync($"api/mediospagoscategorias/{categoria.Id}");
                await LoadData();

                if (grid0 != null)
                {
                    await grid0.Reload();
                }
            }
        }
        catch (Exception ex)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("comun.error"),
                Detail = L.T("mediosPagosCategoria.errorEliminarCategoria")
            });
        }
    }

    /// <summary>
    /// Controls the inline alert above the form; only FormSubmit sets it.
    /// </summary>
    private bool errorVisible;

    /// <summary>
    /// Saves the form model. In edit mode it PUTs an update DTO with both Id and Nombre to the
    /// Id-specific URL; in create mode it POSTs a create DTO with only Nombre. Either way the list
    /// is then reloaded and the grid refreshed. If the PUT or POST throws, the inline alert appears
    /// and the form keeps the typed values, because the reset after a create is skipped.
    /// </summary>
    private async Task FormSubmit()
    {
        try
        {
            // Clears any earlier failure first, so a successful retry hides the alert.
            errorVisible = false;

            if (isEdit)
            {
                // Para edición usamos PUT y MediosPagosCategoriaUpdateDto
                var updateDto = new MediosPagosCategoriaUpdateDto
                {
                    Id = categoria.Id,
                    Nombre = categoria.Nombre
                };

                // The response is read as object and discarded. After an edit, isEdit and
                // categoria stay as they were, so the form keeps showing the edited category and
                // another save PUTs the same Id again.
                await DataService.PutAsync<object>($"api/mediospagoscategorias/{categoria.Id}", updateDto);
            }
            else
            {
                // Para creación usamos POST y MediosPagosCategoriaCreateDto
                var createDto = new MediosPagosCategoriaCreateDto
                {
                    Nombre = categoria.Nombre
                };

                await DataService.PostAsync<object>("api/mediospagoscategorias", createDto);
                categoria = new CategoriaFormModel();
            }

            // After a save the list is fetched again. A create leaves a blank form, so a second
            // save does not post the same category again.
            await LoadData();

            // grid0 is checked because the reference is set only after the grid has rendered.
            if (grid0 != null)
            {
                await grid0.Reload();
            }
        }
        catch (Exception ex)
        {
            // Only PUT or POST failures reach here, because LoadData handles its own exceptions; a
            // load failure after a successful save shows a notification rather than this alert.
            errorVisible = true;
        }
    }

    /// <summary>
    /// Handler for the hidden cancel button; it changes no state.
    /// </summary>
    private void CancelButtonClick(MouseEventArgs args)
    {

    }

    /// <summary>
    /// Editable copy of a category used by the form. Nombre defaults to an empty string, so a new
    /// model never gives the bound textbox a null value.
    /// </summary>
    public class CategoriaFormModel
    {
        /// <summary>
        /// Zero in a new model. FormSubmit reads it only in edit mode, where EditRow has already
        /// copied the row's Id into it.
        /// </summary>
        public long Id { get; set; }

        public string Nombre { get; set; } = "";
    }

#line default
#line hidden
#nullable disable
        /// <summary>
        /// Localization service. T returns the text shown for each key, and InitializeAsync is
        /// awaited in OnInitializedAsync before the first data load.
        /// </summary>
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private Dalbeto.UI.Services.ILocalizationService L { get; set; }
        /// <summary>
        /// Radzen notification service that shows load and delete failures.
        /// </summary>
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private NotificationService NotificationService { get; set; }
        /// <summary>
        /// Radzen dialog service that shows the delete confirmation.
        /// </summary>
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private DialogService DialogService { get; set; }
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private NavigationManager NavigationManager { get; set; }
        /// <summary>
        /// Service that makes the HTTP calls; every request on this page uses a relative path under
        /// api/mediospagoscategorias.
        /// </summary>
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private Dalbeto.UI.Services.IDataService DataService { get; set; }
    }
}
#pragma warning restore 1591
