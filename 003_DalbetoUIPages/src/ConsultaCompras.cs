/*
 * A Blazor page lists purchase movements from the "api/compras" endpoint in a Radzen data grid and
 * offers actions to add, view, print and delete them. On start it initializes the localization
 * service, then loads the list into vistaMovimientos, and isLoading drives the grid's loading
 * indicator during that call. Selecting a row stores it in selectedMovimiento, and the print
 * button reads that field to ask the server for a report name and then opens the report in a new
 * browser window. Deleting asks for confirmation, calls the delete endpoint, reloads the list and
 * then clears the selection.
 */
namespace Dalbeto.UI.Pages
{
    using Radzen;
    using Radzen.Blazor;
    using System;
    using System.Net.Http;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Dalbeto.Shared.Models.DTOs;
    using Dalbeto.Shared.Models;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.JSInterop;
    using Dalbeto.UI.Services;

    /// <summary>
    /// The route makes the page reachable at /consulta-compras. AgregarClick and VerClick leave it
    /// for other routes through NavigationManager.
    /// </summary>
    [Microsoft.AspNetCore.Components.RouteAttribute("/consulta-compras")]
    public class ConsultaCompras : Microsoft.AspNetCore.Components.ComponentBase
    {
        /// <summary>
        /// Each integer first argument is a sequence number the renderer uses to match nodes
        /// between renders, so each must stay distinct and constant; insert new markup with fresh
        /// numbers instead of renumbering. Every visible label comes from L.T, so the localization
        /// service must be usable whenever a render runs.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // The browser tab title uses the same localized key as the H1 heading below, so
            // changing that key changes both.
            __builder.OpenComponent<Microsoft.AspNetCore.Components.Web.PageTitle>(0);
            __builder.AddAttribute(1, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.AddContent(2, L.T("consultaCompras.titulo"));
            }
            ));
            __builder.CloseComponent();
            __builder.AddMarkupContent(3, "\r\n");
            // The outer vertical stack holds two rows: a header with the title and action buttons,
            // then a row holding the grid.
            __builder.OpenComponent<Radzen.Blazor.RadzenStack>(4);
            __builder.AddAttribute(5, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.OpenComponent<Radzen.Blazor.RadzenRow>(6);
                __builder2.AddComponentParameter(7, "AlignItems", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Radzen.AlignItems>(Radzen.AlignItems.Center));
                __builder2.AddAttribute(8, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    // Each header column takes the full 12-unit width on small screens and half of
                    // it (6) from the medium breakpoint up, so the title and buttons stack on
                    // narrow screens and sit side by side on wider ones.
                    __builder3.OpenComponent<Radzen.Blazor.RadzenColumn>(9);
                    __builder3.AddComponentParameter(10, "Size", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int?>(12));
                    __builder3.AddComponentParameter(11, "SizeMD", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int?>(6));
                    __builder3.AddAttribute(12, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.OpenComponent<Radzen.Blazor.RadzenText>(13);
                        __builder4.AddComponentParameter(14, "Text", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(L.T("consultaCompras.titulo")));
                        __builder4.AddComponentParameter(15, "TextStyle", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Radzen.Blazor.TextStyle>(Radzen.Blazor.TextStyle.H3));
                        __builder4.AddComponentParameter(16, "TagName", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Radzen.Blazor.TagName>(Radzen.Blazor.TagName.H1));
                        // Removing the default heading margin keeps the H1 vertically aligned with
                        // the buttons, which the row centres with AlignItems.Center.
                        __builder4.AddComponentParameter(17, "style", "margin: 0");
                        __builder4.CloseComponent();
                    }
                    ));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(18, "\r\n        ");
                    __builder3.OpenComponent<Radzen.Blazor.RadzenColumn>(19);
                    __builder3.AddComponentParameter(20, "Size", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int?>(12));
                    __builder3.AddComponentParameter(21, "SizeMD", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int?>(6));
                    __builder3.AddAttribute(22, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        // The horizontal stack with JustifyContent.End pushes the print and add
                        // buttons to the right edge of their half of the row, with a 0.5rem gap
                        // between them.
                        __builder4.OpenComponent<Radzen.Blazor.RadzenStack>(23);
                        __builder4.AddComponentParameter(24, "Orientation", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Radzen.Orientation>(Radzen.Orientation.Horizontal));
                        __builder4.AddComponentParameter(25, "AlignItems", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Radzen.AlignItems>(Radzen.AlignItems.Center));
                        __builder4.AddComponentParameter(26, "JustifyContent", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Radzen.JustifyContent>(Radzen.JustifyContent.End));
                        __builder4.AddComponentParameter(27, "Gap", "0.5rem");
                        __builder4.AddAttribute(28, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                            // The print button calls ImprimirClick, which does nothing at all
                            // unless a grid row has been selected first, so a click with no
                            // selection gives the user no feedback.
                            __builder5.OpenComponent<Radzen.Blazor.RadzenButton>(29);
                            __builder5.AddComponentParameter(30, "Text", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(L.T("consultaCompras.imprimir")));
                            __builder5.AddComponentParameter(31, "Click", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ImprimirClick)));
                            __builder5.CloseComponent();
                            __builder5.AddMarkupContent(32, "\r\n                ");
                            // AgregarClick takes no arguments. The callback factory accepts a
                            // parameterless handler and drops the mouse event arguments.
                            __builder5.OpenComponent<Radzen.Blazor.RadzenButton>(33);
                            __builder5.AddComponentParameter(34, "Text", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(L.T("consultaCompras.agregar")));
                            __builder5.AddComponentParameter(35, "Click", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, AgregarClick)));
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
                __builder2.AddMarkupContent(36, "\r\n    ");
                __builder2.OpenComponent<Radzen.Blazor.RadzenRow>(37);
                __builder2.AddAttribute(38, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.OpenComponent<Radzen.Blazor.RadzenColumn>(39);
                    __builder3.AddComponentParameter(40, "SizeMD", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int?>(12));
                    __builder3.AddAttribute(41, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        // The grid is typed to VistaMovimientoDto. Each *Text parameter in the
                        // following lines replaces one built-in filter-menu label with a localized
                        // string from the "grid." keys.
                        __builder4.OpenComponent<Radzen.Blazor.RadzenDataGrid<Dalbeto.Shared.Models.DTOs.VistaMovimientoDto>>(42);
                        __builder4.AddComponentParameter(43, "OrOperatorText", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(L.T("grid.o")));
                        __builder4.AddComponentParameter(44, "AndOperatorText", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(L.T("grid.y")));
                        __builder4.AddComponentParameter(45, "ContainsText", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(L.T("grid.contiene")));
                        __builder4.AddComponentParameter(46, "EqualsText", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(L.T("grid.igual")));
                        __builder4.AddComponentParameter(47, "NotEqualsText", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(L.T("grid.noEsIgual")));
                        __builder4.AddComponentParameter(48, "StartsWithText", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(L.T("grid.comienzaCon")));
                        __builder4.AddComponentParameter(49, "EndsWithText", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(L.T("grid.terminaCon")));
                        __builder4.AddComponentParameter(50, "DoesNotContainText", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(L.T("grid.noContiene")));
                        __builder4.AddComponentParameter(51, "IsNullText", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(L.T("grid.nulo")));
                        __builder4.AddComponentParameter(52, "IsNotNullText", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(L.T("grid.noEsNulo")));
                        __builder4.AddComponentParameter(53, "IsEmptyText", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(L.T("grid.estaVacio")));
                        __builder4.AddComponentParameter(54, "IsNotEmptyText", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(L.T("grid.noEstaVacio")));
                        __builder4.AddComponentParameter(55, "ClearFilterText", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(L.T("grid.limpiar")));
                        __builder4.AddComponentParameter(56, "ApplyFilterText", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(L.T("grid.aplicar")));
                        __builder4.AddComponentParameter(57, "FilterText", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(L.T("grid.filtro")));
                        __builder4.AddComponentParameter(58, "LessThanText", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(L.T("grid.menorA")));
                        __builder4.AddComponentParameter(59, "LessThanOrEqualsText", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(L.T("grid.menorOIgual")));
                        __builder4.AddComponentParameter(60, "GreaterThanText", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(L.T("grid.mayorA")));
                        __builder4.AddComponentParameter(61, "GreaterThanOrEqualsText", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(L.T("grid.mayorOIgual")));
                        // Columns that set no Width of their own, such as the provider column
                        // below, use this 200px default.
                        __builder4.AddComponentParameter(62, "ColumnWidth", "200px");
                        __builder4.AddComponentParameter(63, "AllowFiltering", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                        // SimpleWithMenu gives each filterable column a filter input together with
                        // a menu for choosing the operator, and the operator labels come from the
                        // localized texts above.
                        __builder4.AddComponentParameter(64, "FilterMode", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Radzen.FilterMode>(Radzen.FilterMode.SimpleWithMenu));
                        __builder4.AddComponentParameter(65, "AllowPaging", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                        __builder4.AddComponentParameter(66, "AllowSorting", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                        __builder4.AddComponentParameter(67, "ShowPagingSummary", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                        // The page-size selector offers 5, 10, 20 or 30 rows. Filtering, sorting
                        // and paging run over the in-memory list, because Data receives the whole
                        // collection.
                        __builder4.AddComponentParameter(68, "PageSizeOptions", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<int>>(new[] { 5, 10, 20, 30 }));
                        // Data is bound to the field itself, so when LoadData assigns a new list
                        // the next render hands the new collection to the grid.
                        __builder4.AddComponentParameter(69, "Data", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<Dalbeto.Shared.Models.DTOs.VistaMovimientoDto>>(vistaMovimientos));
                        // Selecting a row only records it in selectedMovimiento. Nothing else
                        // happens until the print button is pressed.
                        __builder4.AddComponentParameter(70, "RowSelect", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Dalbeto.Shared.Models.DTOs.VistaMovimientoDto>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Dalbeto.Shared.Models.DTOs.VistaMovimientoDto>(this, DataGrid0RowSelect)));
                        // EmptyText is shown when the list is empty. That happens before the first
                        // load finishes, after a failed load, and when the endpoint returns null.
                        __builder4.AddComponentParameter(71, "EmptyText", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(L.T("consultaCompras.sinRegistros")));
                        __builder4.AddComponentParameter(72, "PageSizeText", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(L.T("grid.itemsPorPagina")));
                        __builder4.AddComponentParameter(73, "PagingSummaryFormat", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(L.T("grid.paginaSummary")));
                        __builder4.AddComponentParameter(74, "AllowVirtualization", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                        // isLoading starts true, so the first render, which can happen while
                        // OnInitializedAsync is still awaiting, shows the grid's loading state
                        // rather than the empty-list text.
                        __builder4.AddComponentParameter(75, "IsLoading", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(isLoading));
                        __builder4.AddAttribute(76, "Columns", (Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                            __builder5.OpenComponent<Radzen.Blazor.RadzenDataGridColumn<Dalbeto.Shared.Models.DTOs.VistaMovimientoDto>>(77);
                            // Fecha is shown as two-digit day, two-digit month and four-digit
                            // year, separated by slashes.
                            __builder5.AddComponentParameter(78, "Property", "Fecha");
                            __builder5.AddComponentParameter(79, "Title", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(L.T("consultaCompras.fecha")));
                            __builder5.AddComponentParameter(80, "FormatString", "{0:dd/MM/yyyy}");
                            __builder5.AddComponentParameter(81, "Width", "120px");
                            __builder5.CloseComponent();
                            __builder5.AddMarkupContent(82, "\r\n                    ");
                            __builder5.OpenComponent<Radzen.Blazor.RadzenDataGridColumn<Dalbeto.Shared.Models.DTOs.VistaMovimientoDto>>(83);
                            __builder5.AddComponentParameter(84, "Property", "NombreComprobante");
                            __builder5.AddComponentParameter(85, "Title", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(L.T("consultaCompras.comprobante")));
                            __builder5.AddComponentParameter(86, "Width", "150px");
                            __builder5.CloseComponent();
                            __builder5.AddMarkupContent(87, "\r\n                    ");
                            __builder5.OpenComponent<Radzen.Blazor.RadzenDataGridColumn<Dalbeto.Shared.Models.DTOs.VistaMovimientoDto>>(88);
                            __builder5.AddComponentParameter(89, "Property", "Letra");
                            __builder5.AddComponentParameter(90, "Title", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(L.T("consultaCompras.letra")));
                            __builder5.AddComponentParameter(91, "Width", "80px");
                            __builder5.CloseComponent();
                            __builder5.AddMarkupContent(92, "\r\n                    ");
                            __builder5.OpenComponent<Radzen.Blazor.RadzenDataGridColumn<Dalbeto.Shared.Models.DTOs.VistaMovimientoDto>>(93);
                            __builder5.AddComponentParameter(94, "Property", "Pv");
                            __builder5.AddComponentParameter(95, "Title", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(L.T("consultaCompras.pv")));
                            __builder5.AddComponentParameter(96, "Width", "80px");
                            // The template changes only how the cell is shown. Sorting and
                            // filtering still work on the raw Pv property value.
                            __builder5.AddAttribute(97, "Template", (Microsoft.AspNetCore.Components.RenderFragment<Dalbeto.Shared.Models.DTOs.VistaMovimientoDto>)((data) => (__builder6) => {
                                // The custom format pads to at least four digits without
                                // truncating: 3 becomes "0003", 12345 stays "12345".
                                __builder6.AddContent(98, $"{data.Pv:0000}");
                            }
                            ));
                            __builder5.CloseComponent();
                            __builder5.AddMarkupContent(99, "\r\n                    ");
                            __builder5.OpenComponent<Radzen.Blazor.RadzenDataGridColumn<Dalbeto.Shared.Models.DTOs.VistaMovimientoDto>>(100);
                            __builder5.AddComponentParameter(101, "Property", "Numero");
                            __builder5.AddComponentParameter(102, "Title", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(L.T("consultaCompras.numero")));
                            __builder5.AddComponentParameter(103, "Width", "100px");
                            __builder5.AddAttribute(104, "Template", (Microsoft.AspNetCore.Components.RenderFragment<Dalbeto.Shared.Models.DTOs.VistaMovimientoDto>)((data) => (__builder6) => {
                                // Numero is padded to eight digits, so 1234 is shown as
                                // "00001234". As with Pv, the filter still compares against the
                                // unpadded property value.
                                __builder6.AddContent(105, $"{data.Numero:00000000}");
                            }
                            ));
                            __builder5.CloseComponent();
                            __builder5.AddMarkupContent(106, "\r\n                    ");
                            __builder5.OpenComponent<Radzen.Blazor.RadzenDataGridColumn<Dalbeto.Shared.Models.DTOs.VistaMovimientoDto>>(107);
                            __builder5.AddComponentParameter(108, "Property", "Codigo");
                            __builder5.AddComponentParameter(109, "Title", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(L.T("consultaCompras.codigo")));
                            __builder5.AddComponentParameter(110, "Width", "120px");
                            __builder5.CloseComponent();
                            __builder5.AddMarkupContent(111, "\r\n                    ");
                            __builder5.OpenComponent<Radzen.Blazor.RadzenDataGridColumn<Dalbeto.Shared.Models.DTOs.VistaMovimientoDto>>(112);
                            __builder5.AddComponentParameter(113, "Property", "Nombre");
                            __builder5.AddComponentParameter(114, "Title", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(L.T("consultaCompras.proveedor")));
                            __builder5.CloseComponent();
                            __builder5.AddMarkupContent(115, "\r\n                    ");
                            __builder5.OpenComponent<Radzen.Blazor.RadzenDataGridColumn<Dalbeto.Shared.Models.DTOs.VistaMovimientoDto>>(116);
                            __builder5.AddComponentParameter(117, "Property", "Total");
                            __builder5.AddComponentParameter(118, "Title", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(L.T("consultaCompras.total")));
                            // N2 uses the current culture's group and decimal separators with two
                            // decimals. For example, 1234.5 shows as "$ 1,234.50" under an English
                            // culture, and the "$ " prefix is literal text.
                            __builder5.AddComponentParameter(119, "FormatString", "$ {0:N2}");
                            __builder5.AddComponentParameter(120, "Width", "120px");
                            __builder5.AddComponentParameter(121, "TextAlign", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Radzen.TextAlign>(Radzen.TextAlign.Right));
                            __builder5.CloseComponent();
                            __builder5.AddMarkupContent(122, "\r\n                    ");
                            __builder5.OpenComponent<Radzen.Blazor.RadzenDataGridColumn<Dalbeto.Shared.Models.DTOs.VistaMovimientoDto>>(123);
                            __builder5.AddComponentParameter(124, "Property", "Estado");
                            __builder5.AddComponentParameter(125, "Title", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(L.T("consultaCompras.estado")));
                            __builder5.AddComponentParameter(126, "Width", "100px");
                            __builder5.AddAttribute(127, "Template", (Microsoft.AspNetCore.Components.RenderFragment<Dalbeto.Shared.Models.DTOs.VistaMovimientoDto>)((item) => (__builder6) => {
                                // The string comparisons are exact and case-sensitive: only "P"
                                // gives the warning badge and only "C" the success badge. Any
                                // other value, including lowercase forms, falls to the neutral
                                // badge that shows the raw Estado text.
                                if (item.Estado == "P")
                                {
                                    __builder6.OpenComponent<Radzen.Blazor.RadzenBadge>(128);
                                    __builder6.AddComponentParameter(129, "Text", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(L.T("consultaCompras.pendiente")));
                                    __builder6.AddComponentParameter(130, "BadgeStyle", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Radzen.BadgeStyle>(Radzen.BadgeStyle.Warning));
                                    __builder6.CloseComponent();
                                }
                                else if (item.Estado == "C")
                                {
                                    __builder6.OpenComponent<Radzen.Blazor.RadzenBadge>(131);
                                    __builder6.AddComponentParameter(132, "Text", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(L.T("consultaCompras.pagado")));
                                    __builder6.AddComponentParameter(133, "BadgeStyle", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Radzen.BadgeStyle>(Radzen.BadgeStyle.Success));
                                    __builder6.CloseComponent();
                                }
                                else
                                {
                                    // This fallback shows the stored code as it is, so a new state
                                    // value appears without a translation until a branch is added
                                    // for it.
                                    __builder6.OpenComponent<Radzen.Blazor.RadzenBadge>(134);
                                    __builder6.AddComponentParameter(135, "Text", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(item.Estado));
                                    __builder6.AddComponentParameter(136, "BadgeStyle", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Radzen.BadgeStyle>(Radzen.BadgeStyle.Light));
                                    __builder6.CloseComponent();
                                }
                            }
                            ));
                            __builder5.CloseComponent();
                            __builder5.AddMarkupContent(137, "\r\n                    ");
                            __builder5.OpenComponent<Radzen.Blazor.RadzenDataGridColumn<Dalbeto.Shared.Models.DTOs.VistaMovimientoDto>>(138);
                            // The actions column binds no Property, so filtering and sorting are
                            // turned off, since there is no value for them to act on.
                            __builder5.AddComponentParameter(139, "Filterable", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
                            __builder5.AddComponentParameter(140, "Sortable", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
                            __builder5.AddComponentParameter(141, "Width", "120px");
                            __builder5.AddComponentParameter(142, "TextAlign", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Radzen.TextAlign>(Radzen.TextAlign.Center));
                            __builder5.AddComponentParameter(143, "Title", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(L.T("consultaCompras.acciones")));
                            __builder5.AddAttribute(144, "Template", (Microsoft.AspNetCore.Components.RenderFragment<Dalbeto.Shared.Models.DTOs.VistaMovimientoDto>)((item) => (__builder6) => {
                                __builder6.OpenComponent<Radzen.Blazor.RadzenButton>(145);
                                __builder6.AddComponentParameter(146, "Icon", "visibility");
                                __builder6.AddComponentParameter(147, "ButtonStyle", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Radzen.ButtonStyle>(Radzen.ButtonStyle.Info));
                                __builder6.AddComponentParameter(148, "Size", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Radzen.ButtonSize>(Radzen.ButtonSize.Small));
                                // The lambda captures this row's item, so each view button
                                // navigates to its own movement rather than to the selected row.
                                __builder6.AddComponentParameter(149, "Click", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (Microsoft.AspNetCore.Components.Web.MouseEventArgs args) => {
                                    VerClick(item);
                                }
                                )));
                                __builder6.AddComponentParameter(150, "title", L.T("consultaCompras.ver"));
                                __builder6.AddComponentParameter(151, "Style", "margin-right: 4px");
                                __builder6.CloseComponent();
                                __builder6.AddMarkupContent(152, "\r\n                            ");
                                __builder6.OpenComponent<Radzen.Blazor.RadzenButton>(153);
                                __builder6.AddComponentParameter(154, "Icon", "delete");
                                __builder6.AddComponentParameter(155, "ButtonStyle", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Radzen.ButtonStyle>(Radzen.ButtonStyle.Danger));
                                __builder6.AddComponentParameter(156, "Size", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Radzen.ButtonSize>(Radzen.ButtonSize.Small));
                                __builder6.AddComponentParameter(157, "Click", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (Microsoft.AspNetCore.Components.Web.MouseEventArgs args) => {
                                    // Returning the Task lets the callback await the whole
                                    // confirm-delete-reload sequence, so the component re-renders
                                    // after it finishes and shows the reloaded list.
                                    return EliminarClick(item);
                                }
                                )));
                                __builder6.AddComponentParameter(158, "title", L.T("consultaCompras.eliminar"));
                                __builder6.CloseComponent();
                            }
                            ));
                            __builder5.CloseComponent();
                        }
                        ));
                        // The reference capture assigns grid0 once the grid component exists.
                        // Before the first render the field is still null.
                        __builder4.AddComponentReferenceCapture(159, (__value) => {
                            grid0 = (Radzen.Blazor.RadzenDataGrid<Dalbeto.Shared.Models.DTOs.VistaMovimientoDto>)__value;
                        }
                        );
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

        /// <summary>
        /// The injected properties are set by dependency injection before OnInitializedAsync runs.
        /// The default! initializers only silence nullable warnings.
        /// </summary>
        [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
        /// <summary>
        /// L supplies every visible string through T(key). It needs InitializeAsync to have been
        /// awaited, which OnInitializedAsync does before anything else.
        /// </summary>
        [Inject] private ILocalizationService L { get; set; } = default!;
        [Inject] private NotificationService NotificationService { get; set; } = default!;
        [Inject] private DialogService DialogService { get; set; } = default!;
        [Inject] private NavigationManager NavigationManager { get; set; } = default!;
        [Inject] private IDataService DataService { get; set; } = default!;

        /// <summary>
        /// grid0 holds the grid instance captured during rendering.
        /// </summary>
        private RadzenDataGrid<VistaMovimientoDto> grid0;
        /// <summary>
        /// The list starts empty rather than null, so the grid has a valid Data collection before
        /// the first load completes.
        /// </summary>
        private List<VistaMovimientoDto> vistaMovimientos = new List<VistaMovimientoDto>();
        /// <summary>
        /// isLoading starts true so the first render shows the grid as loading. LoadData sets it
        /// again on every reload and always clears it in its finally block.
        /// </summary>
        private bool isLoading = true;
        /// <summary>
        /// selectedMovimiento stays null until a row is selected. EliminarClick resets it to null
        /// after a successful delete, and ImprimirClick only acts when it is not null.
        /// </summary>
        private VistaMovimientoDto? selectedMovimiento;

        /// <summary>
        /// Blazor renders once when this method first yields at an incomplete await, and again when
        /// it completes. Initializing the localization before loading makes the texts used by
        /// LoadData's error notification available.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await L.InitializeAsync();
            await LoadData();
        }

        /// <summary>
        /// LoadData replaces the grid's list with the server result and treats a null result as an
        /// empty list. On an exception it keeps the previous list and shows an error notification.
        /// It does not call StateHasChanged, so the refresh depends on its callers:
        /// OnInitializedAsync, and the event callback that awaits EliminarClick.
        /// </summary>
        private async Task LoadData()
        {
            try
            {
                isLoading = true;
                var result = await DataService.GetAsync<List<VistaMovimientoDto>>("api/compras");
                // The null fallback keeps vistaMovimientos non-null, which the grid's Data binding
                // relies on.
                vistaMovimientos = result ?? new List<VistaMovimientoDto>();
            }
            catch (Exception)
            {
                // The exception itself is discarded. The user sees only the localized summary and
                // detail, and the grid keeps whatever rows it had before.
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("consultaCompras.error"),
                    Detail = L.T("consultaCompras.errorCargarDatos")
                });
            }
            finally
            {
                // The finally block clears the loading flag on both success and failure, so a
                // failed request cannot leave the grid stuck in its loading state.
                isLoading = false;
            }
        }

        /// <summary>
        /// This handler is the only place that sets selectedMovimiento to a row, and the print
        /// action depends on it.
        /// </summary>
        private void DataGrid0RowSelect(VistaMovimientoDto args)
        {
            selectedMovimiento = args;
        }

        private void VerClick(VistaMovimientoDto item)
        {
            // Navigation uses the row's Id; for example, Id 42 leads to "/ver-movimiento/42".
            NavigationManager.NavigateTo($"/ver-movimiento/{item.Id}");
        }

        private void AgregarClick()
        {
            // The add action goes to the /compras page. This page does not reload its list before
            // leaving.
            NavigationManager.NavigateTo("/compras");
        }

        /// <summary>
        /// ImprimirClick needs a selected row. It asks "api/compras/{Id}/tipo-movimiento" for the
        /// movement's type information and opens a report page only when the response reports
        /// success, carries data and names a non-empty report. Each failed condition returns
        /// quietly, and only an exception produces a notification.
        /// </summary>
        private async Task ImprimirClick(MouseEventArgs args)
        {
            if (selectedMovimiento != null)
            {
                try
                {
                    var tipoInfoResponse = await DataService.GetAsync<ApiResponse<TipoMovimientoInfoDto>>($"api/compras/{selectedMovimiento.Id}/tipo-movimiento");
                    
                    // Comparing with "== true" through the null-conditional operator treats a null
                    // response the same as an unsuccessful one, so there is no separate null
                    // check.
                    if (tipoInfoResponse?.Success == true && tipoInfoResponse.Data != null)
                    {
                        var nombreReporte = tipoInfoResponse.Data.NombreReporte;
                        
                        if (!string.IsNullOrEmpty(nombreReporte))
                        {
                            // The report name is escaped as a query value. For example, a name
                            // "Ficha A" with Id 7 produces "/reporte.html?nombre=Ficha%20A&id=7".
                            var rutaReporte = $"/reporte.html?nombre={Uri.EscapeDataString(nombreReporte)}&id={selectedMovimiento.Id}";
                            // Calling the global "open" function through JS interop runs
                            // window.open with the "_blank" target, so the report loads in a new
                            // browser tab or window while this page stays in place.
                            await JSRuntime.InvokeVoidAsync("open", rutaReporte, "_blank");
                        }
                    }
                }
                catch (Exception)
                {
                    // This catch covers both the type-information request and the interop call.
                    // Either failure shows the same localized "errorObtenerTipoMov" detail.
                    NotificationService.Notify(new NotificationMessage
                    {
                        Severity = NotificationSeverity.Error,
                        Summary = L.T("consultaCompras.error"),
                        Detail = L.T("consultaCompras.errorObtenerTipoMov")
                    });
                }
            }
        }

        /// <summary>
        /// EliminarClick deletes a purchase only after the user confirms. On success it shows a
        /// notification, reloads the list and clears the selection. A false result from DeleteAsync
        /// and any thrown exception both show the same "errorEliminar" notification, so the user
        /// cannot tell the two apart.
        /// </summary>
        private async Task EliminarClick(VistaMovimientoDto item)
        {
            try
            {
                // The first argument is the dialog message and the second its title. The options
                // replace the default button texts with localized cancel and delete labels.
                var confirm = await DialogService.Confirm(L.T("consultaCompras.confirmarEliminar"), L.T("consultaCompras.confirmarEliminacion"), 
                    new ConfirmOptions() { CancelButtonText = L.T("consultaCompras.cancelar"), OkButtonText = L.T("consultaCompras.eliminar") });

                // Confirm yields a nullable bool. A dialog closed without choosing gives null, and
                // the "== true" test treats null like cancel, so nothing is deleted.
                if (confirm == true)
                {
                    // The same Id that VerClick uses builds the delete path; for example, Id 42
                    // gives "api/compras/42".
                    var success = await DataService.DeleteAsync($"api/compras/{item.Id}");
                    
                    if (success)
                    {
                        NotificationService.Notify(new NotificationMessage
                        {
                            Severity = NotificationSeverity.Success,
                            Summary = L.T("consultaCompras.exito"),
                            Detail = L.T("consultaCompras.compraEliminada")
                        });

                        // The list is reloaded from the server rather than the row being removed
                        // locally, so the grid reflects the server's state after the delete.
                        // LoadData handles its own errors, so a failed reload does not reach the
                        // catch below.
                        await LoadData();
                        // The selection is cleared after every successful delete, even when
                        // another row was selected, so a later print cannot ask for the report of
                        // a purchase that was just removed.
                        selectedMovimiento = null;
                    }
                    else
                    {
                        // This branch covers a delete call that returned without throwing but
                        // reported failure. The list is neither reloaded nor changed, and the
                        // selection is kept.
                        NotificationService.Notify(new NotificationMessage
                        {
                            Severity = NotificationSeverity.Error,
                            Summary = L.T("consultaCompras.error"),
                            Detail = L.T("consultaCompras.errorEliminar")
                        });
                    }
                }
            }
            catch (Exception)
            {
                // Exceptions from the dialog, the delete call or the notifications all end here
                // with the generic delete-error message, and the list and selection stay as they
                // were.
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("consultaCompras.error"),
                    Detail = L.T("consultaCompras.errorEliminar")
                });
            }
        }
    }
}
