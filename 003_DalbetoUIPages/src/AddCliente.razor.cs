/*
 * Blazor page at /add-cliente that collects a new cliente and posts it to the API. On init it
 * prepares localization, builds the three tipo options, then fetches four lookup lists in parallel
 * to fill the form's choices. Submitting sends createDto to api/clientes; success shows a
 * notification and goes to /clientes, failure shows an error message. The isLoading, isSaving and
 * errorVisible flags drive the UI, and each phase calls StateHasChanged before and after its
 * await.
 */
using Microsoft.AspNetCore.Components;
using Radzen;
using Radzen.Blazor;
using Dalbeto.Shared.Models.DTOs;

namespace Dalbeto.UI.Pages
{
    [Route("/add-cliente")]
    public partial class AddCliente
    {
        [Inject] private Services.ILocalizationService L { get; set; } = null!;
        [Inject] private NotificationService NotificationService { get; set; } = null!;
        [Inject] private DialogService DialogService { get; set; } = null!;
        [Inject] private NavigationManager NavigationManager { get; set; } = null!;
        [Inject] private Services.IDataService DataService { get; set; } = null!;

        /// <summary>
        /// TipoCliente starts at 1, the key of the first entry in tiposCliente.
        /// </summary>
        private ClienteCreateDto createDto = new() { 
            TipoCliente = 1 // Cliente por defecto
        };

        private List<LookupDto> provincias = new();
        private List<LookupDto> tiposDocumento = new();
        private List<LookupDto> tiposContribuyente = new();
        private List<LookupDto> listasPrecios = new();
        /// <summary>
        /// Keys 1, 2 and 3 are the values stored in createDto.TipoCliente; only the labels are
        /// localized.
        /// </summary>
        private List<KeyValuePair<decimal, string>> tiposCliente = new();

        private bool isLoading = true;
        private bool isSaving = false;
        private bool errorVisible = false;
        private string errorMessage = "";

        protected override async Task OnInitializedAsync()
        {
            // Awaited first so every L.T call below and in LoadData runs after localization is
            // initialized.
            await L.InitializeAsync();
            
            // Inicializar opciones de tipo de cliente
            tiposCliente = new List<KeyValuePair<decimal, string>>
            {
                new(1, L.T("clientes.tipoClienteCliente")),
                new(2, L.T("clientes.tipoClienteProveedor")),
                new(3, L.T("clientes.tipoClienteAmbos"))
            };
            
            await LoadData();
        }

        private async Task LoadData()
        {
            isLoading = true;
            // Renders the loading state before the requests finish.
            StateHasChanged();

            try
            {
                // Cargar datos de lookup con caché
                var provinciasTask = DataService.GetAsync<List<LookupDto>>("api/lookup/provincias");
                // The four requests are started without awaiting, so they run concurrently until
                // WhenAll.
                var tiposDocTask = DataService.GetAsync<List<LookupDto>>("api/lookup/tipos-documento");
                var tiposContribTask = DataService.GetAsync<List<LookupDto>>("api/lookup/tipos-contribuyente");
                var listasTask = DataService.GetAsync<List<LookupDto>>("api/lookup/listas-precios");
                
                // If any request throws, WhenAll rethrows and none of the four lists is
                // reassigned, so all keep their previous contents.
                await Task.WhenAll(provinciasTask, tiposDocTask, tiposContribTask, listasTask);
                
                // A null result becomes an empty list, so the lists are never null.
                provincias = await provinciasTask ?? new List<LookupDto>();
                tiposDocumento = await tiposDocTask ?? new List<LookupDto>();
                tiposContribuyente = await tiposContribTask ?? new List<LookupDto>();
                listasPrecios = await listasTask ?? new List<LookupDto>();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error loading data: {ex.Message}");
                errorVisible = true;
                errorMessage = L.T("clientes.errorCargarDatos");
            }

            // Reached after both success and failure, because the catch does not rethrow.
            isLoading = false;
            StateHasChanged();
        }

        private async Task HandleSubmit()
        {
            isSaving = true;
            // Hides the error from any earlier attempt before retrying.
            errorVisible = false;
            StateHasChanged();

            try
            {
                var response = await DataService.PostAsync<ApiResponse<ClienteDto>>("api/clientes", createDto);
                
                // Comparing with true treats a null response and Success false alike as failure.
                if (response?.Success == true)
                {
                    NotificationService.Notify(new NotificationMessage
                    {
                        Severity = NotificationSeverity.Success,
                        Summary = L.T("clientes.exito"),
                        Detail = L.T("clientes.clienteCreadoExito"),
                        Duration = 3000
                    });
                    
                    NavigationManager.NavigateTo("/clientes");
                }
                else
                {
                    errorVisible = true;
                    // The server's Error text is shown when present, otherwise the generic
                    // localized message.
                    errorMessage = response?.Error ?? L.T("clientes.errorCrearCliente");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error creating cliente: {ex.Message}");
                errorVisible = true;
                errorMessage = L.T("clientes.errorCrearCliente");
            }

            isSaving = false;
            StateHasChanged();
        }

        private void CancelClick()
        {
            // Returns to the list without posting createDto.
            NavigationManager.NavigateTo("/clientes");
        }
    }
}
