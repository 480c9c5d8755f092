/*
 * A Blazor dialog form that collects a client, a subscription plan, start and end dates and a
 * note, then hands them back to whoever opened it through DialogService. The render tree is built
 * by hand. Each Radzen input gets Value, ValueChanged and ValueExpression, so an edit writes into
 * a private field and the next render reads it back. Plans load once during initialization.
 * Clients load on demand as the user types into the client dropdown's filter. Saving closes the
 * dialog with a CrearSuscripcionDto and cancelling closes it with null, so the caller tells them
 * apart by checking for null.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using Dalbeto.UI.Services;
using Dalbeto.Shared.Models.DTOs;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace Dalbeto.UI.Pages
{
    public class AgregarSuscripcionDialog : ComponentBase
    {
        /// <summary>
        /// Mini-DTO para lookups de clientes (solo campos necesarios).
        /// </summary>
        public class ClienteLookup
        {
            /// <summary>
            /// The JSON keys are lowercase, while the property names Id and Nombre must match the
            /// ValueProperty and TextProperty strings given to the client dropdown. Because those
            /// are plain strings, renaming a property here breaks the dropdown without a compile
            /// error.
            /// </summary>
            [JsonPropertyName("id")]
            public long Id { get; set; }

            [JsonPropertyName("nombre")]
            public string Nombre { get; set; }
        }

        [Inject] private ILocalizationService L { get; set; }
        [Inject] private NotificationService NotificationService { get; set; }
        [Inject] private DialogService DialogService { get; set; }
        [Inject] private IDataService DataService { get; set; }

        /// <summary>
        /// Both stay null until the user picks an item, and GuardarClick refuses to save while
        /// either is null. AllowClear on the client dropdown can set idCliprov back to null.
        /// </summary>
        private long? idCliprov;
        private long? idPlan;
        /// <summary>
        /// The start date is non-nullable and defaults to today at midnight, so the DTO always
        /// carries a start date. A null fechaFin means no end date, which matches the "Sin fecha
        /// fin" placeholder.
        /// </summary>
        private DateTime fechaInicio = DateTime.Today;
        private DateTime? fechaFin;
        private string observacion;

        // Datos para dropdowns
        private List<ClienteLookup> clientes = new();
        private List<PlanSuscripcionDto> planes = new();

        /// <summary>
        /// Every rule is scoped under the suscripcion-dialog class set on the root div, so it only
        /// reaches datepickers inside this dialog. It is emitted as raw markup at the start of
        /// every render.
        /// </summary>
        private const string EstilosDialogo =
            "<style>\r\n" +
            "    .suscripcion-dialog .rz-datepicker {\r\n" +
            "        position: relative !important;\r\n" +
            "        display: flex !important;\r\n" +
            "        max-width: 200px !important;\r\n" +
            "        box-sizing: border-box !important;\r\n" +
            "    }\r\n\r\n" +
            "    .suscripcion-dialog .rz-datepicker .rz-inputtext {\r\n" +
            "        flex: 1 !important;\r\n" +
            "        min-width: 0 !important;\r\n" +
            "        width: auto !important;\r\n" +
            "    }\r\n\r\n" +
            "    .suscripcion-dialog .rz-datepicker .rz-datepicker-trigger {\r\n" +
            "        flex-shrink: 0 !important;\r\n" +
            "    }\r\n\r\n" +
            "    .suscripcion-dialog .rz-datepicker-popup-container {\r\n" +
            "        position: absolute !important;\r\n" +
            "        top: 100% !important;\r\n" +
            "        left: 0 !important;\r\n" +
            "        z-index: 9999 !important;\r\n" +
            "        max-width: 280px !important;\r\n" +
            "    }\r\n" +
            "</style>\r\n\r\n";

        private const string EstiloEtiqueta = "font-weight: 500; margin: 0 0 4px 0";

        /// <summary>
        /// Sequence numbers are literal constants that Blazor uses to diff renders. When editing,
        /// give new frames their own fixed numbers and never compute them or reuse one for a
        /// different frame.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, EstilosDialogo);
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "suscripcion-dialog");
            builder.AddAttribute(3, "style", "min-width: 400px;");

            // Cliente
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "style", "margin-bottom: 12px;");
            builder.AddMarkupContent(6, $"<p style=\"{EstiloEtiqueta}\">Cliente</p>\r\n        ");
            builder.OpenComponent<RadzenDropDown<long?>>(7);
            // Data receives the current list reference on each render. After BuscarClientes
            // assigns a new list, the following render passes that new list to the dropdown.
            builder.AddComponentParameter(8, "Data", clientes);
            builder.AddComponentParameter(9, "TextProperty", "Nombre");
            builder.AddComponentParameter(10, "ValueProperty", "Id");
            builder.AddComponentParameter(11, "Style", "width: 100%");
            builder.AddComponentParameter(12, "AllowFiltering", true);
            builder.AddComponentParameter(13, "AllowClear", true);
            builder.AddComponentParameter(14, "FilterCaseSensitivity", FilterCaseSensitivity.CaseInsensitive);
            builder.AddComponentParameter(15, "Placeholder", "Buscar cliente...");
            // With LoadData set, typing in the filter box calls BuscarClientes, so client
            // filtering happens on the server instead of over the local list.
            builder.AddComponentParameter(16, "LoadData", EventCallback.Factory.Create<LoadDataArgs>(this, BuscarClientes));
            builder.AddComponentParameter(17, "Value", idCliprov);
            builder.AddComponentParameter(18, "ValueChanged", EventCallback.Factory.Create<long?>(this, value => idCliprov = value));
            builder.AddComponentParameter(19, "ValueExpression", (Expression<Func<long?>>)(() => idCliprov));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(20, "\r\n    ");

            // Plan
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "style", "margin-bottom: 12px;");
            builder.AddMarkupContent(23, $"<p style=\"{EstiloEtiqueta}\">Plan</p>\r\n        ");
            builder.OpenComponent<RadzenDropDown<long?>>(24);
            // No LoadData is set here, so the dropdown filters the preloaded plans locally: a
            // case-insensitive Contains match on Nombre.
            builder.AddComponentParameter(25, "Data", planes);
            builder.AddComponentParameter(26, "TextProperty", "Nombre");
            builder.AddComponentParameter(27, "ValueProperty", "Id");
            builder.AddComponentParameter(28, "Style", "width: 100%");
            builder.AddComponentParameter(29, "AllowFiltering", true);
            builder.AddComponentParameter(30, "FilterCaseSensitivity", FilterCaseSensitivity.CaseInsensitive);
            builder.AddComponentParameter(31, "FilterOperator", StringFilterOperator.Contains);
            builder.AddComponentParameter(32, "Placeholder", "Seleccionar plan...");
            builder.AddComponentParameter(33, "Value", idPlan);
            builder.AddComponentParameter(34, "ValueChanged", EventCallback.Factory.Create<long?>(this, value => idPlan = value));
            builder.AddComponentParameter(35, "ValueExpression", (Expression<Func<long?>>)(() => idPlan));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(36, "\r\n    ");

            // Fecha inicio
            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "style", "margin-bottom: 12px;");
            builder.AddMarkupContent(39, $"<p style=\"{EstiloEtiqueta}\">Fecha Inicio</p>\r\n        ");
            // AllowInput is false, so the start date can only come from the picker popup and never
            // from typed text that would need parsing.
            builder.OpenComponent<RadzenDatePicker<DateTime>>(40);
            builder.AddComponentParameter(41, "DateFormat", "dd/MM/yyyy");
            builder.AddComponentParameter(42, "AllowInput", false);
            builder.AddComponentParameter(43, "Style", "display: block; max-width: 200px");
            builder.AddComponentParameter(44, "Value", (object)fechaInicio);
            builder.AddComponentParameter(45, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, value => fechaInicio = value));
            builder.AddComponentParameter(46, "ValueExpression", (Expression<Func<DateTime>>)(() => fechaInicio));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(47, "\r\n    ");

            // Fecha fin
            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "style", "margin-bottom: 12px;");
            builder.AddMarkupContent(50, $"<p style=\"{EstiloEtiqueta}\">Fecha Fin</p>\r\n        ");
            builder.OpenComponent<RadzenDatePicker<DateTime?>>(51);
            builder.AddComponentParameter(52, "DateFormat", "dd/MM/yyyy");
            builder.AddComponentParameter(53, "AllowInput", false);
            builder.AddComponentParameter(54, "Placeholder", "Sin fecha fin");
            builder.AddComponentParameter(55, "Style", "display: block; max-width: 200px");
            builder.AddComponentParameter(56, "Value", (object)fechaFin);
            builder.AddComponentParameter(57, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => fechaFin = value));
            builder.AddComponentParameter(58, "ValueExpression", (Expression<Func<DateTime?>>)(() => fechaFin));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(59, "\r\n    ");

            // Observación
            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "style", "margin-bottom: 12px;");
            builder.AddMarkupContent(62, $"<p style=\"{EstiloEtiqueta}\">Observación</p>\r\n        ");
            builder.OpenComponent<RadzenTextArea>(63);
            builder.AddComponentParameter(64, "Style", "width: 100%");
            builder.AddComponentParameter(65, "Rows", 2);
            builder.AddComponentParameter(66, "Value", observacion);
            builder.AddComponentParameter(67, "ValueChanged", EventCallback.Factory.Create<string>(this, value => observacion = value));
            builder.AddComponentParameter(68, "ValueExpression", (Expression<Func<string>>)(() => observacion));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(69, "\r\n    ");

            // Botones
            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "style", "display: flex; justify-content: flex-end; gap: 8px; margin-top: 16px;");
            builder.OpenComponent<RadzenButton>(72);
            builder.AddComponentParameter(73, "Text", "Guardar");
            builder.AddComponentParameter(74, "Icon", "save");
            builder.AddComponentParameter(75, "ButtonStyle", ButtonStyle.Primary);
            builder.AddComponentParameter(76, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, GuardarClick));
            builder.CloseComponent();
            builder.AddMarkupContent(77, "\r\n        ");
            builder.OpenComponent<RadzenButton>(78);
            builder.AddComponentParameter(79, "Text", "Cancelar");
            builder.AddComponentParameter(80, "ButtonStyle", ButtonStyle.Light);
            builder.AddComponentParameter(81, "Variant", Variant.Flat);
            builder.AddComponentParameter(82, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelarClick));
            builder.CloseComponent();
            builder.CloseElement();

            // Closes the root div opened at sequence 1; every OpenElement above has a matching
            // CloseElement.
            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            // This await sits outside the try, so an exception from it leaves the method before
            // plans are requested.
            await L.InitializeAsync();
            try
            {
                // If this request throws, the empty catch swallows the error and planes stays as
                // the empty list from its initializer. The plan dropdown then shows no options and
                // no message appears.
                var planesData = await DataService.GetAsync<List<PlanSuscripcionDto>>("api/suscripciones/planes");
                // A null response becomes an empty list, so the dropdown's Data is never null.
                planes = planesData ?? new List<PlanSuscripcionDto>();
            }
            catch { }
        }

        // Callback para buscar clientes desde el servidor
        private async Task BuscarClientes(LoadDataArgs args)
        {
            try
            {
                // A null filter becomes an empty string so the length check can run. For example,
                // "a" (length 1) returns early and keeps the previous results, while "ab" triggers
                // a request.
                var filter = args.Filter ?? "";
                if (filter.Length < 2)
                {
                    // No cargar todo al inicio — esperar a que escriba
                    return;
                }

                // EscapeDataString encodes spaces, ampersands and accents, so a search like "Pérez
                // & Hijos" stays a single search value instead of splitting the query string.
                // pageSize=20 limits the dropdown to at most twenty matches.
                var result = await DataService.GetPaginatedAsync<ClienteLookup>(
                    $"api/clientes?search={Uri.EscapeDataString(filter)}&pageSize=20");

                // A null result or null Data keeps the previous list, and the catch does the same
                // for a failed request, so the dropdown keeps showing the last good results.
                if (result?.Data != null)
                    clientes = result.Data;
            }
            catch { }
        }

        private void GuardarClick()
        {
            // Only the two IDs are checked here; the dates and note go into the DTO exactly as
            // entered.
            if (!idCliprov.HasValue || !idPlan.HasValue)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Warning,
                    Summary = "Atención",
                    Detail = "Debe seleccionar un cliente y un plan"
                });
                // Returning without Close keeps the dialog open with all entered values intact, so
                // the user can complete the missing selection.
                return;
            }

            var dto = new CrearSuscripcionDto
            {
                IdCliprov = idCliprov.Value,
                IdPlan = idPlan.Value,
                FechaInicio = fechaInicio,
                FechaFin = fechaFin,
                Observacion = observacion
            };

            // The DTO becomes the result of the caller's dialog open call; its non-null value is
            // what marks a save.
            DialogService.Close(dto);
        }

        private void CancelarClick()
        {
            // A null result tells the caller the user cancelled and nothing should be created.
            DialogService.Close(null);
        }
    }
}
