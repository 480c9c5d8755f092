/*
 * Renders a Radzen page through a hand-written render tree that applies one perception tax and one
 * VAT rate to articles in bulk. OnInitializedAsync prepares localization, then loads active taxes
 * and splits them into two catalog lists by letters in Tipo. Each dropdown writes its selection
 * into idPercepcion or idIva through a callback, and the radio list writes marcar. FinalizarClick
 * reads these three fields, posts them, and reports the outcome through notifications. Around the
 * post it toggles isProcessing, which drives the button's busy state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;

namespace Dalbeto.UI.Pages
{
    /// <summary>
    /// Página para especificar percepciones en artículos de forma masiva - Versión Web
    /// Permite asociar el impacto impositivo a todos los artículos habilitados y/o deshabilitados para venta
    /// </summary>
    [Route("/especificar-percepcion-articulos")]
    public class EspecificarPercepcionArticulos : ComponentBase
    {
        /// <summary>
        /// Every visible text comes from L.T(key), including the error notifications, so L must be
        /// initialized before any text or message is produced.
        /// </summary>
        [Inject] private UI.Services.ILocalizationService L { get; set; } = null!;
        [Inject] private NotificationService NotificationService { get; set; } = null!;
        /// <summary>
        /// Used twice: a GET that fills the tax catalogs and a POST that runs the bulk update on
        /// the server.
        /// </summary>
        [Inject] private UI.Services.IDataService DataService { get; set; } = null!;

        // Catálogos
        private List<ImpuestoDto> percepciones = [];
        /// <summary>
        /// Both catalog lists start empty and are replaced only by LoadData; if loading fails they
        /// stay empty and the dropdowns show no rows.
        /// </summary>
        private List<ImpuestoDto> tasasIva = [];

        // Selecciones
        private int marcar = 1; // 1=Marcar, 2=Desmarcar
        /// <summary>
        /// Zero means nothing selected; FinalizarClick refuses to post while either id is still
        /// zero.
        /// </summary>
        private long idPercepcion = 0;
        private long idIva = 0;
        /// <summary>
        /// Fed to the button's IsBusy on each render, so it only takes effect after a render is
        /// requested.
        /// </summary>
        private bool isProcessing = false;

        /// <summary>
        /// The sequence numbers are literal constants, and each helper uses its own range (10–20,
        /// 30–35, 40–69, 80–106, 110–116) so the diff can match frames between renders; keep new
        /// numbers literal and distinct.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            // The browser tab title uses the same localized key as the visible heading.
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(titulo => titulo.AddContent(2, L.T("especificarPercepcion.titulo"))));
            builder.CloseComponent();

            builder.OpenComponent<RadzenStack>(3);
            builder.AddAttribute(4, "Gap", "1rem");
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(contenido =>
            {
                // The call order sets the on-screen order: heading, form card, then the info
                // alert.
                RenderEncabezado(contenido);
                RenderFormulario(contenido);
                RenderDescripcion(contenido);
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Título de la página
        /// </summary>
        private void RenderEncabezado(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenRow>(10);
            builder.AddAttribute(11, "AlignItems", AlignItems.Center);
            builder.AddAttribute(12, "ChildContent", (RenderFragment)(fila =>
            {
                fila.OpenComponent<RadzenColumn>(13);
                fila.AddAttribute(14, "Size", 12);
                fila.AddAttribute(15, "ChildContent", (RenderFragment)(columna =>
                {
                    columna.OpenComponent<RadzenText>(16);
                    columna.AddAttribute(17, "Text", L.T("especificarPercepcion.titulo"));
                    columna.AddAttribute(18, "TextStyle", TextStyle.H3);
                    columna.AddAttribute(19, "TagName", TagName.H1);
                    columna.AddAttribute(20, "style", "margin: 0");
                    columna.CloseComponent();
                }));
                fila.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Tarjeta con la selección de impuestos, la opción marcar/desmarcar y el botón de proceso
        /// </summary>
        private void RenderFormulario(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenCard>(30);
            builder.AddAttribute(31, "Style", "max-width: 600px");
            builder.AddAttribute(32, "ChildContent", (RenderFragment)(tarjeta =>
            {
                tarjeta.OpenComponent<RadzenStack>(33);
                tarjeta.AddAttribute(34, "Gap", "1rem");
                tarjeta.AddAttribute(35, "ChildContent", (RenderFragment)(pila =>
                {
                    // Passes the current value for display, a setter the dropdown calls on change,
                    // and an expression naming the bound field; true adds the Tipo column for
                    // perceptions only.
                    RenderSelectorImpuesto(pila, "especificarPercepcion.percepcion", percepciones,
                        "especificarPercepcion.seleccionePercepcion", idPercepcion,
                        valor => idPercepcion = valor, () => idPercepcion, true);

                    RenderSelectorImpuesto(pila, "especificarPercepcion.tasaIva", tasasIva,
                        "especificarPercepcion.seleccioneTasaIva", idIva,
                        valor => idIva = valor, () => idIva, false);

                    RenderAcciones(pila);
                }));
                tarjeta.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Fila con etiqueta y desplegable de impuestos
        /// </summary>
        private void RenderSelectorImpuesto(RenderTreeBuilder builder, string etiqueta, List<ImpuestoDto> datos,
            string placeholder, long valor, Action<long> asignar, Expression<Func<long>> expresion, bool mostrarTipo)
        {
            // Builds a label and dropdown grid bound through the caller's value, setter and
            // expression. The callback is created with this as receiver, so Blazor re-renders this
            // page after a selection changes the field.
            builder.OpenComponent<RadzenRow>(40);
            builder.AddAttribute(41, "ChildContent", (RenderFragment)(fila =>
            {
                fila.OpenComponent<RadzenColumn>(42);
                fila.AddAttribute(43, "Size", 12);
                fila.AddAttribute(44, "ChildContent", (RenderFragment)(columna =>
                {
                    columna.OpenComponent<RadzenLabel>(45);
                    columna.AddAttribute(46, "Text", L.T(etiqueta));
                    columna.CloseComponent();

                    columna.OpenComponent<RadzenDropDownDataGrid<long>>(47);
                    // These are property names given as strings and must match ImpuestoDto;
                    // renaming a property there would not be caught by the compiler.
                    columna.AddAttribute(48, "ValueProperty", "Id");
                    columna.AddAttribute(49, "TextProperty", "Nombre");
                    // The list reference read at render time is used; because LoadData assigns new
                    // lists, the dropdown picks them up on the render that follows loading.
                    columna.AddAttribute(50, "Data", datos);
                    columna.AddAttribute(51, "AllowSorting", true);
                    columna.AddAttribute(52, "AllowPaging", true);
                    columna.AddAttribute(53, "AllowFiltering", false);
                    columna.AddAttribute(54, "Style", "width: 100%");
                    columna.AddAttribute(55, "Placeholder", L.T(placeholder));
                    columna.AddAttribute(56, "Value", valor);
                    columna.AddAttribute(57, "ValueChanged", EventCallback.Factory.Create<long>(this, asignar));
                    columna.AddAttribute(58, "ValueExpression", expresion);
                    columna.AddAttribute(59, "Columns", (RenderFragment)(columnas =>
                    {
                        columnas.OpenComponent<RadzenDropDownDataGridColumn>(60);
                        columnas.AddAttribute(61, "Property", "Nombre");
                        columnas.AddAttribute(62, "Title", L.T("comun.nombre"));
                        columnas.CloseComponent();

                        columnas.OpenComponent<RadzenDropDownDataGridColumn>(63);
                        columnas.AddAttribute(64, "Property", "Porcentaje");
                        columnas.AddAttribute(65, "Title", "%");
                        // Shows Porcentaje with two decimals, for example 21 becomes 21.00 with
                        // the current culture's separators.
                        columnas.AddAttribute(66, "FormatString", "{0:N2}");
                        columnas.CloseComponent();

                        // Controlled by the last argument: true for the perception selector, false
                        // for the VAT selector.
                        if (mostrarTipo)
                        {
                            columnas.OpenComponent<RadzenDropDownDataGridColumn>(67);
                            columnas.AddAttribute(68, "Property", "Tipo");
                            columnas.AddAttribute(69, "Title", L.T("comun.tipo"));
                            columnas.CloseComponent();
                        }
                    }));
                    columna.CloseComponent();
                }));
                fila.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Opción marcar/desmarcar y botón de proceso
        /// </summary>
        private void RenderAcciones(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenRow>(80);
            builder.AddAttribute(81, "Style", "margin-top: 20px");
            builder.AddAttribute(82, "ChildContent", (RenderFragment)(fila =>
            {
                fila.OpenComponent<RadzenColumn>(83);
                fila.AddAttribute(84, "Size", 6);
                fila.AddAttribute(85, "ChildContent", (RenderFragment)(columna =>
                {
                    // Two-way binding to marcar, with the same value/setter/expression pattern as
                    // the tax selectors.
                    columna.OpenComponent<RadzenRadioButtonList<int>>(86);
                    columna.AddAttribute(87, "Orientation", Orientation.Horizontal);
                    columna.AddAttribute(88, "Value", marcar);
                    columna.AddAttribute(89, "ValueChanged", EventCallback.Factory.Create<int>(this, valor => marcar = valor));
                    columna.AddAttribute(90, "ValueExpression", (Expression<Func<int>>)(() => marcar));
                    columna.AddAttribute(91, "Items", (RenderFragment)(opciones =>
                    {
                        opciones.OpenComponent<RadzenRadioButtonListItem<int>>(92);
                        opciones.AddAttribute(93, "Text", L.T("especificarPercepcion.marcar"));
                        opciones.AddAttribute(94, "Value", 1);
                        opciones.CloseComponent();

                        opciones.OpenComponent<RadzenRadioButtonListItem<int>>(95);
                        opciones.AddAttribute(96, "Text", L.T("especificarPercepcion.desmarcar"));
                        opciones.AddAttribute(97, "Value", 2);
                        opciones.CloseComponent();
                    }));
                    columna.CloseComponent();
                }));
                fila.CloseComponent();

                fila.OpenComponent<RadzenColumn>(98);
                fila.AddAttribute(99, "Size", 6);
                fila.AddAttribute(100, "Style", "text-align: right");
                fila.AddAttribute(101, "ChildContent", (RenderFragment)(columna =>
                {
                    columna.OpenComponent<RadzenButton>(102);
                    columna.AddAttribute(103, "Text", L.T("especificarPercepcion.especificarPercepciones"));
                    // FinalizarClick returns a Task, and the EventCallback awaits it, so the
                    // handler's StateHasChanged calls happen within the event.
                    columna.AddAttribute(104, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, FinalizarClick));
                    // While true, the button shows BusyText instead of its label during the POST.
                    columna.AddAttribute(105, "IsBusy", isProcessing);
                    columna.AddAttribute(106, "BusyText", L.T("comun.procesando"));
                    columna.CloseComponent();
                }));
                fila.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Aviso con la descripción del proceso
        /// </summary>
        private void RenderDescripcion(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenAlert>(110);
            builder.AddAttribute(111, "AlertStyle", AlertStyle.Info);
            builder.AddAttribute(112, "Shade", Shade.Darker);
            // Fixed to true, so the description is always shown below the form.
            builder.AddAttribute(113, "Visible", true);
            builder.AddAttribute(114, "Style", "max-width: 600px");
            builder.AddAttribute(115, "ChildContent", (RenderFragment)(aviso => aviso.AddContent(116, L.T("especificarPercepcion.descripcion"))));
            builder.CloseComponent();
        }

        /// <summary>
        /// The first render can happen before this method finishes, with empty catalogs; Blazor
        /// renders again once the awaited work completes.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // Comes before LoadData because LoadData's error notification needs localized texts.
            await L.InitializeAsync();
            // Only the taxes requested with baja=false are loaded.
            await LoadData();
        }

        /// <summary>
        /// Carga los datos necesarios
        /// </summary>
        private async Task LoadData()
        {
            // A null response becomes an empty list. Filtering uses case-sensitive substring
            // matching, so a Tipo of "PI" lands in both lists and a null Tipo in neither. Any
            // exception skips both assignments and leaves the previous lists in place.
            try
            {
                // Cargar impuestos del sistema
                var impuestos = await DataService.GetAsync<List<ImpuestoDto>>("api/impuestos?baja=false") ?? [];
                
                // Percepciones (tipo 'P')
                percepciones = impuestos.Where(i => i.Tipo != null && i.Tipo.Contains("P")).ToList();
                
                // Tasas de IVA (tipo 'I')
                tasasIva = impuestos.Where(i => i.Tipo != null && i.Tipo.Contains("I")).ToList();
            }
            catch (Exception)
            {
                // No Duration is set here, so the library's default display time applies.
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("comun.error"),
                    Detail = L.T("especificarPercepcion.errorCargarImpuestos")
                });
            }
        }

        /// <summary>
        /// Botón Finalizar: aplica la percepción y la tasa de IVA seleccionadas a todos los artículos
        /// </summary>
        private async Task FinalizarClick()
        {
            // Validaciones
            if (idPercepcion == 0 || idIva == 0)
            {
                // Validation runs before the try block, so a missing selection never touches
                // isProcessing or calls the server; the message stays 5000 ms.
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("especificarPercepcion.especificarPercepcion"),
                    Detail = L.T("especificarPercepcion.debeSeleccionarImpuestos"),
                    Duration = 5000
                });
                // Returning here leaves the selections unchanged so the user can complete them.
                return;
            }

            try
            {
                // Set before the await so the button turns busy while the POST is pending.
                isProcessing = true;
                // Requests a render now, because otherwise isProcessing would not show until the
                // handler yields.
                StateHasChanged();

                // Preparar datos para el backend
                var dto = new EspecificarPercepcionesDto
                {
                    IdPercepcion = (decimal)idPercepcion,
                    IdIva = (decimal)idIva,
                    Marcar = marcar == 1
                };

                // Llamar al backend para procesar masivamente
                var response = await DataService.PostAsync<Dalbeto.Shared.Models.DTOs.ApiResponse>(
                    "api/articulos/especificar-percepciones", dto);

                // Comparing with true treats a null response the same as Success false, sending
                // both to the error branch.
                if (response?.Success == true)
                {
                    NotificationService.Notify(new NotificationMessage
                    {
                        Severity = NotificationSeverity.Success,
                        Summary = L.T("especificarPercepcion.especificarPercepcion"),
                        Detail = L.T("especificarPercepcion.procesoExitoso"),
                        Duration = 5000
                    });
                }
                else
                {
                    // When the server supplies Error, that text is shown as is; otherwise the
                    // localized generic message is used, for example when response is null.
                    NotificationService.Notify(new NotificationMessage
                    {
                        Severity = NotificationSeverity.Error,
                        Summary = L.T("comun.error"),
                        Detail = response?.Error ?? L.T("especificarPercepcion.errorCompletarOperacion")
                    });
                }
            }
            catch (Exception)
            {
                // Network or serialization exceptions are reported with the generic message only;
                // the exception itself is discarded.
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("comun.error"),
                    Detail = L.T("especificarPercepcion.errorCompletarOperacion")
                });
            }
            finally
            {
                // Runs on success, on failure and after an exception, so the button never stays
                // busy.
                isProcessing = false;
                // A render is needed to show the cleared busy state and the restored button label.
                StateHasChanged();
            }
        }

        // ========================================================================
        // DTOs LOCALES
        // ========================================================================

        public class ImpuestoDto
        {
            /// <summary>
            /// Long like the selectors' value (Radzen compares the two types as they are), and
            /// FinalizarClick converts the selection with an exact cast, for example 42L becomes 42m.
            /// </summary>
            public long Id { get; set; }
            /// <summary>
            /// Displayed as the dropdown text and in the Nombre column.
            /// </summary>
            public string? Nombre { get; set; }
            /// <summary>
            /// Nullable, so a tax without a percentage shows an empty cell.
            /// </summary>
            public decimal? Porcentaje { get; set; }
            /// <summary>
            /// Starts as null despite the non-null declaration, so LoadData's null check is what
            /// keeps a tax with a missing Tipo out of both lists.
            /// </summary>
            public string Tipo { get; set; } = null!;
        }

        /// <summary>
        /// Request body for the bulk POST; FinalizarClick fills all three properties.
        /// </summary>
        public class EspecificarPercepcionesDto
        {
            /// <summary>
            /// Holds the selected perception id converted from long.
            /// </summary>
            public decimal IdPercepcion { get; set; }
            public decimal IdIva { get; set; }
            /// <summary>
            /// The default true is always overwritten, because FinalizarClick sets Marcar
            /// explicitly from marcar.
            /// </summary>
            public bool Marcar { get; set; } = true;
        }
    }
}
