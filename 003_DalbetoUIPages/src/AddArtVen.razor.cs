/*
 * Dialog that links a seller to the article given by IdArticulo, with an optional commission
 * percentage. On start it loads the seller list from api/vendedores. FormSubmit first checks that
 * a seller was picked. It then posts the seller id and commission and closes the dialog with true
 * when the response reports success. Any other outcome raises an error notification and leaves the
 * dialog open. Cancelling closes it with null.
 */
using Microsoft.AspNetCore.Components;
using Radzen;
using Radzen.Blazor;
using System.Net.Http.Json;
using Dalbeto.Shared.Models.DTOs;

namespace Dalbeto.UI.Pages
{
    public partial class AddArtVen
    {
        /// <summary>
        /// Set by the caller that opens the dialog; it is inserted into the post URL.
        /// </summary>
        [Parameter]
        public long IdArticulo {  get; set; }

        /// <summary>
        /// Starts as an empty list so the markup has something to bind before the load finishes.
        /// </summary>
        private List<VendedorDto> vendedores = new();
        /// <summary>
        /// Stays null until a seller is chosen; FormSubmit rejects both null and 0.
        /// </summary>
        private long? idVendedor = null;
        /// <summary>
        /// Optional: if left empty it is posted as null.
        /// </summary>
        private decimal? porcComision = null;
        /// <summary>
        /// True only while the post is in progress, between the two StateHasChanged calls.
        /// </summary>
        private bool isSaving = false;

        // DTOs locales (simplificados)
        public class VendedorDto
        {
            public long Id { get; set; }
            public string? Nombre { get; set; }
        }
        public class ArtVenResultDto
        {
            public long Id { get; set; }
            public long IdVendedor { get; set; }
            public string? VendedorNombre { get; set; }
            public decimal? PorcComision { get; set; }
        }

        protected override async Task OnInitializedAsync()
        {
            // Awaited before the seller load.
            await L.InitializeAsync();
            
            // Cargar vendedores
            var vendedoresResult = await DataService.GetAsync<List<VendedorDto>>("api/vendedores");
            // A null response becomes an empty list, so the selector renders with no options.
            vendedores = vendedoresResult ?? new List<VendedorDto>();
        }

        async Task FormSubmit()
        {
            // An id of 0 counts as no selection, so the post never goes out with IdVendedor 0.
            if (!idVendedor.HasValue || idVendedor == 0)
            {
                NotificationService.Notify(new NotificationMessage 
                { 
                    Severity = NotificationSeverity.Warning, 
                    Summary = L.T("common.validacion"), 
                    Detail = "Debe seleccionar un vendedor" 
                });
                return;
            }

            try
            {
                isSaving = true;
                // Forces a render so the saving state shows before the post is awaited.
                StateHasChanged();

                // El vendedor se envía en el body, no en la URL
                var result = await DataService.PostAsync<ApiResponse<ArtVenResultDto>>(
                    $"api/articulos/{IdArticulo}/vendedores", 
                    new { IdVendedor = idVendedor.Value, PorcComision = porcComision });

                // A null response or one where Success is not true takes the else branch; its
                // Error text is shown, or a fixed message if Error is null.
                if (result?.Success == true)
                {
                    DialogService.Close(true);
                }
                else
                {
                    NotificationService.Notify(new NotificationMessage 
                    { 
                        Severity = NotificationSeverity.Error, 
                        Summary = L.T("common.error"), 
                        Detail = result?.Error ?? "Error al guardar" 
                    });
                }
            }
            catch (Exception ex)
            {
                // The exception's message is not shown; the user sees the same generic detail
                // text.
                NotificationService.Notify(new NotificationMessage 
                { 
                    Severity = NotificationSeverity.Error, 
                    Summary = L.T("common.error"), 
                    Detail = "Error al guardar" 
                });
            }
            finally
            {
                // Runs after success, failure or exception, so the saving flag is always cleared.
                isSaving = false;
                StateHasChanged();
            }
        }

        void CancelButtonClick()
        {
            // Closes with null, unlike the true passed on success.
            DialogService.Close(null);
        }

        // Servicios inyectados
        [Inject]
        private Dalbeto.UI.Services.ILocalizationService L { get; set; } = default!;
        [Inject]
        private NotificationService NotificationService { get; set; } = default!;
        [Inject]
        private DialogService DialogService { get; set; } = default!;
        [Inject]
        private Dalbeto.UI.Services.IDataService DataService { get; set; } = default!;

    }
}
