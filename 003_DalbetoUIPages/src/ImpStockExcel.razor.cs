/*
 * Imports stock quantities from a spreadsheet into a chosen deposit. The page loads active
 * deposits, reads the picked file fully into memory, and on import posts it as base64 with the
 * deposit id. The count of applied rows in the reply, or its error, is shown as a notification.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Radzen;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages;

/// <summary>
/// Stock quantities from a spreadsheet into a deposit, as /imp-art-excel loads costs: column A the
/// article's code, column B its quantity. The server answers how many rows it applied.
/// </summary>
[Route("/imp-stock-excel")]
public partial class ImpStockExcel : ComponentBase
{
    [Inject] private ILocalizationService L { get; set; } = default!;
    [Inject] private NotificationService NotificationService { get; set; } = default!;
    [Inject] private IDataService DataService { get; set; } = default!;

    private List<DepositoDto> depositos = new();
    /// <summary>
    /// idDeposito is 0 until a deposit is chosen and is sent as it stands.
    /// </summary>
    private long idDeposito;
    private byte[]? fileContent;
    private bool isProcessing;

    protected override async Task OnInitializedAsync()
    {
        await L.InitializeAsync();
        depositos = await DataService.GetAsync<List<DepositoDto>>("api/depositos?baja=false") ?? new();
    }

    private async Task OnFileSelected(InputFileChangeEventArgs e)
    {
        using var ms = new MemoryStream();
        // Reading is capped at 10 MB (10 * 1024 * 1024 = 10,485,760 bytes); a larger file makes
        // the stream read throw.
        await e.File.OpenReadStream(maxAllowedSize: 10 * 1024 * 1024).CopyToAsync(ms);
        // Each new selection replaces the previous content.
        fileContent = ms.ToArray();
    }

    private async Task ImportarClick()
    {
        isProcessing = true;
        var response = await DataService.PostAsync<ApiResponse<int>>("api/import/importar-stock",
            new { fileContent = Convert.ToBase64String(fileContent!), idDeposito });
        isProcessing = false;
        // A null response counts as a failure and shows the fallback text; on success the count in
        // Data is formatted into the message.
        NotificationService.Notify(response?.Success == true
            ? new NotificationMessage { Severity = NotificationSeverity.Success, Summary = L.T("menu.importarStockExcel"), Detail = string.Format(L.T("impStockExcel.hecho"), response.Data) }
            : new NotificationMessage { Severity = NotificationSeverity.Error, Summary = L.T("comun.error"), Detail = response?.Error ?? L.T("impStockExcel.error") });
    }
}
