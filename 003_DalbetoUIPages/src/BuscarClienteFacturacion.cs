/*
 * Shows a searchable client list inside a Radzen dialog and returns the chosen client. On
 * initialization it waits for localization, then loads every client. Each keystroke in the text
 * box stores the search text and reloads from the data service with that text as a query
 * parameter. Selecting a grid row closes the dialog with that client's Id, and Cancel closes it
 * with null. Overlapping loads share a version counter, so only the newest request updates the
 * list and the loading flag.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Dalbeto.UI.Services;
using System.Threading.Tasks;

namespace Dalbeto.UI.Pages
{
    public class BuscarClienteFacturacion : ComponentBase
    {
        [Inject] private ILocalizationService L { get; set; } = null!;
        [Inject] private DialogService DialogService { get; set; } = null!;
        [Inject] private IDataService DataService { get; set; } = null!;

        private List<ClienteDto> clientes = new();
        private string searchText = "";
        private bool isLoading = true;
        /// <summary>
        /// Each load increments this and checks it again after its await. If "a" then "ab" are
        /// typed and load 1 finishes after load 2, load 1 sees 1 != 2 and is ignored.
        /// </summary>
        private int loadVersion;

        /// <summary>
        /// The render tree is built by hand with fixed sequence numbers. Blazor's diffing needs
        /// these to stay stable between renders, so any new element needs its own unused numbers.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenStack>(0);
            builder.AddComponentParameter(1, "Gap", "1rem");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<RadzenTextBox>(3);
                content.AddComponentParameter(4, "Placeholder", L.T("clientes.buscarCliente"));
                content.AddComponentParameter(5, "Style", "width: 100%");
                // oninput fires on every keystroke, so each character sent to the server triggers
                // a request; Search sets searchText itself rather than relying on ValueChanged.
                content.AddComponentParameter(6, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, Search));
                content.AddComponentParameter(7, "Value", searchText);
                content.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<string>(this, value => searchText = value));
                content.AddComponentParameter(9, "ValueExpression", (Expression<Func<string>>)(() => searchText));
                content.CloseComponent();
                content.AddMarkupContent(10, "\r\n\r\n    ");

                content.OpenComponent<RadzenDataGrid<ClienteDto>>(11);
                // LoadClientes swaps in a new list rather than changing this one, so the grid gets
                // a fresh reference after each load.
                content.AddComponentParameter(12, "Data", (IEnumerable<ClienteDto>)clientes);
                content.AddComponentParameter(13, "AllowSorting", true);
                content.AddComponentParameter(14, "AllowPaging", true);
                content.AddComponentParameter(15, "PageSize", 10);
                content.AddComponentParameter(16, "Style", "height: 350px");
                content.AddComponentParameter(17, "RowSelect", EventCallback.Factory.Create<ClienteDto>(this, ClienteRowSelect));
                content.AddComponentParameter(18, "AllowVirtualization", true);
                content.AddComponentParameter(19, "IsLoading", isLoading);
                content.AddAttribute(20, "Columns", (RenderFragment)(columns =>
                {
                    columns.OpenComponent<RadzenDataGridColumn<ClienteDto>>(21);
                    // These strings name ClienteDto properties, so renaming a property means
                    // updating the matching column here.
                    columns.AddComponentParameter(22, "Property", "Codigo");
                    columns.AddComponentParameter(23, "Title", L.T("clientes.codigo"));
                    columns.AddComponentParameter(24, "Width", "100px");
                    columns.CloseComponent();
                    columns.AddMarkupContent(25, "\r\n            ");

                    columns.OpenComponent<RadzenDataGridColumn<ClienteDto>>(26);
                    columns.AddComponentParameter(27, "Property", "Nombre");
                    columns.AddComponentParameter(28, "Title", L.T("formularios.nombre"));
                    columns.CloseComponent();
                    columns.AddMarkupContent(29, "\r\n            ");

                    columns.OpenComponent<RadzenDataGridColumn<ClienteDto>>(30);
                    columns.AddComponentParameter(31, "Property", "DocumentoCompleto");
                    columns.AddComponentParameter(32, "Title", L.T("clientes.documento"));
                    columns.AddComponentParameter(33, "Width", "150px");
                    columns.CloseComponent();
                }));
                content.CloseComponent();
                content.AddMarkupContent(34, "\r\n\r\n    ");

                content.OpenComponent<RadzenStack>(35);
                content.AddComponentParameter(36, "Orientation", Orientation.Horizontal);
                content.AddComponentParameter(37, "JustifyContent", JustifyContent.End);
                content.AddAttribute(38, "ChildContent", (RenderFragment)(buttons =>
                {
                    buttons.OpenComponent<RadzenButton>(39);
                    buttons.AddComponentParameter(40, "Text", L.T("botones.cancelar"));
                    buttons.AddComponentParameter(41, "ButtonStyle", ButtonStyle.Light);
                    buttons.AddComponentParameter(42, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelarClick));
                    buttons.CloseComponent();
                }));
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            // Localization is awaited before the load starts so the translated titles and
            // placeholder are ready; the component can still render in between with isLoading
            // true.
            await L.InitializeAsync();
            await LoadClientes();
        }

        private async Task LoadClientes()
        {
            // Captures this call's version so it can later tell whether a newer search has
            // started.
            int version = ++loadVersion;
            try
            {
                isLoading = true;

                // Si hay texto de búsqueda, usar el endpoint de búsqueda
                string endpoint = string.IsNullOrEmpty(searchText)
                    ? "api/clientes"
                    : $"api/clientes?search={Uri.EscapeDataString(searchText)}";

                // Empty text requests the full list; otherwise the text is escaped, so "Ana & Co"
                // is sent as "Ana%20%26%20Co".
                var resultado = await DataService.GetAsync<List<ClienteDto>>(endpoint);
                // A newer load has begun, so this response is dropped to keep an older result from
                // overwriting a newer one.
                if (version != loadVersion)
                {
                    return;
                }
                // A null response is shown as an empty grid instead of failing during render.
                clientes = resultado ?? new List<ClienteDto>();
            }
            finally
            {
                // Runs even when GetAsync throws. Only the newest load clears the flag, so a stale
                // finish cannot hide the spinner while a later request is still pending.
                if (version == loadVersion)
                {
                    isLoading = false;
                }
            }
        }

        private async Task Search(ChangeEventArgs args)
        {
            // A null input value becomes an empty string, which selects the unfiltered endpoint.
            searchText = args.Value?.ToString() ?? "";
            await LoadClientes();
        }

        private void ClienteRowSelect(ClienteDto cliente)
        {
            // Only the Id, a decimal, is returned as the dialog result, not the whole DTO.
            DialogService.Close(cliente.Id);
        }

        private void CancelarClick()
        {
            // A null result lets the caller tell a cancel apart from a selection.
            DialogService.Close(null);
        }

        /// <summary>
        /// Rows returned by the clients endpoint; the grid shows only Codigo, Nombre and
        /// DocumentoCompleto.
        /// </summary>
        public class ClienteDto
        {
            public decimal Id { get; set; }
            public string? Codigo { get; set; }
            public string? Nombre { get; set; }
            public string? DireccionCompleta { get; set; }
            public string? Telefono { get; set; }
            public string? DocumentoCompleto { get; set; }
        }
    }
}
