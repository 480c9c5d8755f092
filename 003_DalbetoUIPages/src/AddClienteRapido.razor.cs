/*
 * A Blazor dialog form that creates or edits a client's name and phone. When id is positive, the
 * client is fetched after the first render and copied into the form model. Submitting sends a PUT
 * for an edit or a POST for a new client. A successful response carrying data closes the dialog
 * with that client; otherwise an error text is shown. Cancel closes the dialog with null.
 */
using Microsoft.AspNetCore.Components;
using Radzen;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages
{
    public partial class AddClienteRapido
    {
        [Inject] private ILocalizationService L { get; set; } = default!;
        [Inject] private NotificationService NotificationService { get; set; } = default!;
        [Inject] private DialogService DialogService { get; set; } = default!;
        [Inject] private IDataService DataService { get; set; } = default!;

        // Parámetros
        [Parameter] public long? id { get; set; }

        // Cliente
        private ClienteFormDto cliente = new();
        private string mensajeError = "";
        private bool errorVisible = false;
        private bool guardando = false;
        private bool _dataLoaded;

        /// <summary>
        /// Null, zero or negative id means creation; for example, id 5 edits client 5, while id 0
        /// creates a new one.
        /// </summary>
        private bool esEdicion => id.HasValue && id.Value > 0;

        protected override async Task OnInitializedAsync()
        {
            // Translations must be ready before L.T is used for the notification and error texts.
            await L.InitializeAsync();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Cargar datos solo una vez después del renderizado inicial
            if (firstRender && !_dataLoaded && esEdicion)
            {
                // Changes made after a render do not repaint on their own, so StateHasChanged is
                // called on both paths. _dataLoaded is set in both paths, so a failed load is not
                // retried.
                try
                {
                    var clienteData = await DataService.GetAsync<ClienteDto>($"api/reservas/clientes/{id}");
                    
                    if (clienteData != null)
                    {
                        // The form's Nombre is non-nullable, so a null name from the API becomes
                        // an empty string.
                        cliente.Nombre = clienteData.Nombre ?? "";
                        cliente.Telefono = clienteData.Telefono;
                    }
                    
                    _dataLoaded = true;
                    StateHasChanged();
                }
                catch (Exception ex)
                {
                    // A load failure is only logged to the console, and the form stays empty.
                    Console.WriteLine("Error cargando cliente: " + ex.Message);
                    _dataLoaded = true;
                    StateHasChanged();
                }
            }
        }

        private async Task FormSubmit()
        {
            errorVisible = false;
            guardando = true;

            try
            {
                // Only Nombre and Telefono go in the body; for an edit, the id travels in the URL.
                var request = new
                {
                    Nombre = cliente.Nombre,
                    Telefono = cliente.Telefono
                };
                
                ApiResponse<ClienteDto>? response;
                if (esEdicion)
                {
                    response = await DataService.PutAsync<ApiResponse<ClienteDto>>(
                        $"api/reservas/clientes/{id}",
                        request);
                }
                else
                {
                    response = await DataService.PostAsync<ApiResponse<ClienteDto>>(
                        "api/reservas/clientes",
                        request);
                }

                // A true Success flag with null Data still counts as failure and takes the error
                // branch.
                if (response?.Success == true && response.Data != null)
                {
                    NotificationService.Notify(new NotificationMessage
                    {
                        Severity = NotificationSeverity.Success,
                        Summary = esEdicion ? L.T("reservas.clienteActualizado") : L.T("reservas.clienteCreado"),
                        Duration = 3000
                    });
                    
                    // Retornamos el objeto cliente creado/actualizado
                    DialogService.Close(response.Data);
                }
                else
                {
                    // Falls back to the generic translated text when the API sends no message.
                    mensajeError = response?.Message ?? L.T("reservas.errorGuardar");
                    errorVisible = true;
                }
            }
            catch (Exception ex)
            {
                mensajeError = L.T("reservas.errorGuardar") + ": " + ex.Message;
                errorVisible = true;
            }
            finally
            {
                // Runs on success, failure and exception alike, so the saving flag never stays
                // set.
                guardando = false;
            }
        }

        private void CancelButtonClick()
        {
            // Closes with a null result, unlike the client object returned after a successful
            // save.
            DialogService.Close(null);
        }
        
        // --- DTOs ANIDADOS ---

        // 1. Modelo para el Formulario
        public class ClienteFormDto
        {
            public string Nombre { get; set; } = "";
            public string? Telefono { get; set; }
        }

        // 2. Modelo para la respuesta del API
        public class ApiResponse<T>
        {
            public bool Success { get; set; }
            public string? Message { get; set; }
            public T? Data { get; set; }
        }

        // 3. Modelo de respuesta de datos
        public class ClienteDto
        {
            public long Id { get; set; }
            public string? Nombre { get; set; }
            public string? Telefono { get; set; }
        }
    }
}
