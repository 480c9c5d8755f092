using Microsoft.AspNetCore.Components;
using Radzen;
using Radzen.Blazor;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages;

[Route("/")]
public partial class Index : ComponentBase
{
    /// <summary>
    /// null means no position filter is selected.
    /// </summary>
    private long? selectedPuesto = null;

    /// <summary>
    /// Certificate expiry warning starts hidden.
    /// </summary>
    private bool mostrarAlertaCertificado = false;
    /// <summary>
    /// Stays null until an expiry date is known.
    /// </summary>
    private DateTime? fechaVencimientoCertificado = null;

    // Referencias a grillas
    private RadzenDataGrid<NotaDto> notasGrid = null!;
    /// <summary>
    /// Assigned by component refs after first render.
    /// </summary>
    private RadzenDataGrid<TareaCalendarioDto> tareasGrid = null!;
    private RadzenScheduler<TareaCalendarioDto> scheduler = null!;
}
