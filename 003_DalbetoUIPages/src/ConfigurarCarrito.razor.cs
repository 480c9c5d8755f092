using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using Dalbeto.Shared.Dtos;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages;

[Route("/configurar-carrito")]
public partial class ConfigurarCarrito
{
    private DatosComercioDto datosComercio;
    /// <summary>
    /// Nullable and unset at start, so no palette is selected before one is chosen.
    /// </summary>
    private long? selectedPaletaId;
    private bool isProcessing = false;
    private bool isUploadingBanner = false;
    private bool isSavingMediosPago = false;

    // ── Seccion CRUD ──
    private bool isSavingSeccion = false;
    private bool mostrarNuevaSeccion = false;
    private int nuevaSeccionTipoVista = 0;

    // Edicion inline de una fila de seccion
    private long? seccionEditandoId = null;
    /// <summary>
    /// Edit buffers for the row whose id is held in seccionEditandoId, which starts as null.
    /// </summary>
    private int seccionEditOrden = 0;
    private int seccionEditTipoVista = 0;

    // ── Pagina CRUD ──
    private bool isSavingPagina = false;
    private bool mostrarNuevaPagina = false;

    /// <summary>
    /// Both start as null, so no page is in edit mode when the page first loads.
    /// </summary>
    private long? paginaEditandoId = null;
    private CarritoPaginaDto paginaEditando = null;
}
