using System.Text.Json.Serialization;

namespace Dalbeto.Shared.Models.DTOs;

/// <summary>Tour guiado: conjunto de pasos sobre una ruta.</summary>
public class TourDto
{
    public long Id { get; set; }
    public string Ruta { get; set; } = "";
    public string Titulo { get; set; } = "";
    public string? Descripcion { get; set; }
    /// <summary>
    /// Version defaults to 1. Seen state is per version, so TourVistoDto must send the same Version
    /// as this tour.
    /// </summary>
    public int Version { get; set; } = 1;
    /// <summary>Si debe mostrarse solo al entrar a la pagina (vs. solo a pedido).</summary>
    public bool Autoplay { get; set; }
    /// <summary>El usuario ya completo o salteo esta version del tour.</summary>
    public bool YaVisto { get; set; }
    /// <summary>
    /// Pasos starts empty, so a route with no steps serializes as [].
    /// </summary>
    public List<TourPasoDto> Pasos { get; set; } = new();
}

/// <summary>Un paso del tour: al elemento de la pagina que marca <c>Selector</c>, con su globo.</summary>
public class TourPasoDto
{
    public long Id { get; set; }
    /// <summary>
    /// Orden, not list position, sets the step sequence.
    /// </summary>
    public int Orden { get; set; }
    /// <summary>Selector CSS del elemento de la pagina a destacar ("" = paso introductorio centrado).</summary>
    public string Selector { get; set; }
    public string Titulo { get; set; } = "";
    public string Texto { get; set; } = "";
    /// <summary>top | bottom | left | right | auto.</summary>
    public string Posicion { get; set; } = "auto";
    /// <summary>Permiso requerido: si el usuario no lo tiene, el paso se saltea.</summary>
    public string? Permiso { get; set; }
    /// <summary>Condicion extra ("existe:&lt;sel&gt;" / "no-existe:&lt;sel&gt;"): si no se cumple, el paso se saltea.</summary>
    public string? Condicion { get; set; }
    /// <summary>El paso avanza cuando el usuario hace click en el elemento destacado (y no con el boton "Siguiente").</summary>
    public bool EsperaClick { get; set; }
    /// <summary>Solo para EsperaClick: si el elemento no aparece, mostrar el globo igual (informativo) en vez de saltear.</summary>
    public bool MostrarSiFalta { get; set; }
    /// <summary>Paso optativo (no aplica a EsperaClick): el boton se rotula "Omitir" en lugar de "Siguiente".</summary>
    public bool Opcional { get; set; } = true;
}

/// <summary>Marca un tour como visto por el usuario logueado (completado o salteado). /api/tour_visto.</summary>
public class TourVistoDto
{
    public long IdTour { get; set; }
    /// <summary>
    /// An omitted Version is taken as 1.
    /// </summary>
    public int Version { get; set; } = 1;
    /// <summary>true = completo todos los pasos; false = lo salteo.</summary>
    public bool Completado { get; set; }
}

/// <summary>Preferencia de modo de tours (automatico / manual) del usuario logueado.</summary>
public class TourPreferenciaDto
{
    /// <summary>true = mostrar el tour propio de cada pagina al entrar; false = solo a pedido. null (al guardar) = no cambia nada.</summary>
    public bool? ModoAutomatico { get; set; }
}
