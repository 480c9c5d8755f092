using Microsoft.AspNetCore.Components;
using Radzen;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages;

/// <summary>
/// The access levels of a user category (Id): the permissions of each group (api/gpermisos,
/// api/lista-permisos), on unless the category's row in api/permisos denies them ("N"). A switch
/// saves at once (api/permisos/toggle answers the new state); an operator of the category reads
/// its denied permissions when it signs in, and the signed-in operator's own category changes its
/// permissions now.
/// </summary>
public partial class Gpermisos
{
    [Inject] private ILocalizationService L { get; set; } = default!;
    [Inject] private NotificationService NotificationService { get; set; } = default!;
    [Inject] private IDataService DataService { get; set; } = default!;
    [Inject] private IGlobalStateService GlobalState { get; set; } = default!;

    [Parameter] public long Id { get; set; }

    private string? categoria;
    private List<PermisoFila> grupos = new();
    private List<PermisoFila> lista = new();
    private HashSet<(long Grupo, long Numero)> denegados = new();

    protected override async Task OnInitializedAsync()
    {
        await L.InitializeAsync();
        categoria = (await DataService.GetAsync<List<CategoriaUsuarioDto>>("api/operadores/categorias"))?.FirstOrDefault(c => c.Id == Id)?.Nombre;
        grupos = await DataService.GetAsync<List<PermisoFila>>("api/gpermisos") ?? new();
        lista = await DataService.GetAsync<List<PermisoFila>>("api/lista-permisos") ?? new();
        denegados = (await DataService.GetAsync<List<PermisoFila>>($"api/permisos?categoria={Id}") ?? new())
            .Where(p => p.Permiso == "N").Select(p => (p.Grupo, p.Numero)).ToHashSet();
    }

    private async Task CambiarAsync(PermisoFila permiso)
    {
        var respuesta = await DataService.PostAsync<ApiResponse<string>>("api/permisos/toggle", new { categoriaId = Id, grupo = permiso.Grupo, numero = permiso.Numero });
        if (respuesta?.Success != true)
        {
            NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = L.T("common.error"), Detail = L.T("common.errorGuardar") });
            return;
        }
        var denegado = respuesta.Data == "N";
        if (denegado) denegados.Add((permiso.Grupo, permiso.Numero));
        else denegados.Remove((permiso.Grupo, permiso.Numero));
        if (Id == GlobalState.CategoriaId) await GlobalState.UpdatePermiso(permiso.Nombre ?? "", denegado);
    }

    /// <summary>A row of the group, permission and category-permission lists.</summary>
    public class PermisoFila
    {
        public long Grupo { get; set; }
        public long Numero { get; set; }
        public string? Nombre { get; set; }
        public string? Permiso { get; set; }
    }
}
