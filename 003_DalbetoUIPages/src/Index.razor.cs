/*
 * Declares the state of a Blazor page component: its injected services, dashboard DTOs, note and
 * task lists with their search strings, a certificate-expiry alert flag with its date, and
 * references to two data grids and a scheduler.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Blazored.LocalStorage;
using Radzen;
using Radzen.Blazor;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;
using Dalbeto.UI.Extensions;

namespace Dalbeto.UI.Pages;

public partial class Index : ComponentBase
{
    /// <summary>
    /// Blazor fills each [Inject] property when it creates the component, before lifecycle methods
    /// run; null! only silences the nullable warning.
    /// </summary>
    [Inject] private ILocalizationService L { get; set; } = null!;
    [Inject] private IThemeService ThemeService { get; set; } = null!;
    [Inject] private DialogService DialogService { get; set; } = null!;
    [Inject] private NotificationService NotificationService { get; set; } = null!;
    [Inject] private NavigationManager NavigationManager { get; set; } = null!;
    [Inject] private IDataService DataService { get; set; } = null!;
    [Inject] private HttpService HttpService { get; set; } = null!;
    [Inject] private IGlobalStateService GlobalState { get; set; } = null!;
    [Inject] private ILocalStorageService LocalStorage { get; set; } = null!;
    [Inject] private IJSRuntime JS { get; set; } = null!;
    [Inject] private FocusHelper FocusHelper { get; set; } = null!;

    /// <summary>
    /// Collections and DTOs start as empty instances rather than null, so they can be read before
    /// any data arrives.
    /// </summary>
    private List<PuestoDto> puestos = new();
    private DashboardStatsDto stats = new();
    private DashboardResumenDto resumen = new();
    private CotizacionesExternasDto cotizaciones = new();

    private List<NotaDto> notas = new();
    private List<NotaDto> notasFiltradas = new();
    private List<TareaCalendarioDto> tareas = new();
    private List<TareaCalendarioDto> tareasFiltradas = new();
    private List<TareaCalendarioDto> tareasCalendario = new();
    private string searchNotas = "";
    private string searchTareas = "";

    /// <summary>
    /// Fill colours of the two donut charts, taken in order by their slices.
    /// </summary>
    private readonly string[] chartPalette = { "#4e79a7", "#f28e2b", "#e15759", "#76b7b2", "#59a14f", "#edc948", "#b07aa1", "#ff9da7" };

    /// <summary>
    /// Nullable so the page can hold no selection; it starts with none.
    /// </summary>
    private long? selectedPuesto = null;

    private bool mostrarAlertaCertificado = false;
    private DateTime? fechaVencimientoCertificado = null;

    // Referencias a grillas
    private RadzenDataGrid<NotaDto> notasGrid = null!;
    private RadzenDataGrid<TareaCalendarioDto> tareasGrid = null!;
    private RadzenScheduler<TareaCalendarioDto> scheduler = null!;
}
