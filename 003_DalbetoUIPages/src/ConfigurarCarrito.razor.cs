/*
 * Backs a settings page for an online cart: it loads the store's cart settings, lookup lists,
 * palettes, sections, pages and payment methods, and then saves each kind of change through its
 * own endpoint under api/datos-comercio/carrito. OnInitializedAsync fills the page state in a
 * fixed order, and each later action sends one request and changes the local lists only after the
 * server accepts it. Sections and pages share the generic helpers Crear, Guardar and Eliminar,
 * which post, put or delete under one base route and report the outcome through Avisar. Palette
 * colours and the menu mode live on datosComercio, so they take effect only when that object is
 * saved.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages;

public partial class ConfigurarCarrito
{
    /// <summary>
    /// Id of the palette chosen in the list; null until the user picks one, and it is set to the
    /// new palette's id after GuardarComoPaletaClick succeeds.
    /// </summary>
    private long? selectedPaletaId;
    private bool isSavingMediosPago = false;

    // ── Seccion CRUD ──
    private bool isSavingSeccion = false;
    /// <summary>
    /// Shows or hides the new-section form; it is closed only after a create succeeds, so the typed
    /// values stay for a retry.
    /// </summary>
    private bool mostrarNuevaSeccion = false;
    private int nuevaSeccionTipoVista = 0;

    // Edicion inline de una fila de seccion
    private long? seccionEditandoId = null;
    private int seccionEditOrden = 0;
    private int seccionEditTipoVista = 0;

    // ── Pagina CRUD ──
    private bool isSavingPagina = false;
    private bool mostrarNuevaPagina = false;

    /// <summary>
    /// The page being edited, or null; paginaEditando holds a detached copy of that page rather
    /// than the grid's own object.
    /// </summary>
    private long? paginaEditandoId = null;
    private CarritoPaginaDto paginaEditando = null;

    /// <summary>
    /// The menu mode switch: 1 is the menu with pages, 0 the classic one. It is saved with the
    /// rest of datosComercio by GuardarClick.
    /// </summary>
    private bool menuModoNuevo
    {
        // Any stored value other than 1 reads as the classic menu, and the setter does nothing
        // while datosComercio is not loaded.
        get => datosComercio?.CarritoMenuModo == 1;
        set { if (datosComercio != null) datosComercio.CarritoMenuModo = value ? 1 : 0; }
    }

    /// <summary>
    /// Stored images are paths under the CDN; a full address is shown as it is.
    /// </summary>
    private string? GetImageUrl(string? imagen)
    {
        if (string.IsNullOrEmpty(imagen)) return null;
        // Full http, https and data: addresses pass through unchanged.
        if (imagen.StartsWith("http://") || imagen.StartsWith("https://") || imagen.StartsWith("data:")) return imagen;
        // Trimming both sides leaves exactly one slash at the join: a CdnUrl ending in "/" plus
        // "/logos/a.png" gives the CdnUrl without its trailing slash, then "/logos/a.png".
        return $"{CdnUrl.TrimEnd('/')}/{imagen.TrimStart('/')}";
    }

    protected override async Task OnInitializedAsync()
    {
        // Translations must be ready first, because the error notice below and the dialogs use
        // L.T.
        await L.InitializeAsync();

        // These loads share one try, so a failure in any of them skips those after it, leaving
        // datosComercio, bannerImages or paletas unloaded, and shows one error notice.
        try
        {
            puestos = await CargarLookup("api/puestos");
            listasPrecios = await CargarLookup("api/lookup/listas-precios");
            depositos = await CargarLookup("api/depositos");
            operadores = await CargarLookup("api/operadores");
            monedas = await CargarLookup("api/monedas");
            tiposMovimientos = await CargarLookup("api/tiposmovimientos");

            var datos = await DataService.GetAsync<ApiResponse<DatosComercioDto>>("api/datos-comercio/carrito");
            datosComercio = datos?.Data;

            bannerImages = (await DataService.GetAsync<ApiResponse<List<BannerImageDto>>>("api/datos-comercio/carrito/imagenes"))?.Data ?? new();
            paletas = (await DataService.GetAsync<ApiResponse<List<CarritoColorDto>>>("api/datos-comercio/carrito/paletas"))?.Data ?? new();
        }
        catch (Exception)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("comun.error"),
                Detail = L.T("configurarCarrito.errorCargar")
            });
        }

        // Sections, pages and payment methods load outside the try above, each with its own error
        // handling, so they still load when the settings failed.
        await CargarSecciones();
        await CargarPaginas();
        await CargarMediosPago();
    }

    /// <summary>
    /// A null result becomes an empty list, so a dropdown bound to it never receives null.
    /// </summary>
    private async Task<List<LookupDto>> CargarLookup(string endpoint) =>
        await DataService.GetAsync<List<LookupDto>>(endpoint) ?? new List<LookupDto>();

    private async Task CargarSecciones()
    {
        try
        {
            var response = await DataService.GetAsync<ApiResponse<List<CarritoSeccionDto>>>("api/datos-comercio/carrito/secciones");
            // A missing response or missing Data is treated as no sections rather than an error.
            secciones = response?.Data ?? new();
        }
        catch (Exception)
        {
            secciones = new();
        }
        finally
        {
            // Runs on success and on failure, so the loading indicator always clears.
            seccionesLoading = false;
        }
    }

    private async Task CargarPaginas()
    {
        try
        {
            var response = await DataService.GetAsync<ApiResponse<List<CarritoPaginaDto>>>("api/datos-comercio/carrito/paginas");
            paginas = response?.Data ?? new();
        }
        catch (Exception)
        {
            paginas = new();
        }
        finally
        {
            paginasLoading = false;
        }
    }

    private async Task CargarMediosPago()
    {
        try
        {
            var response = await DataService.GetAsync<ApiResponse<CarritoMediosPagosResponseDto>>("api/datos-comercio/carrito/medios-pago");
            todosMediosPago = response?.Data?.MediosPago ?? new();
            // The selected ids go into a set, so repeated ids from the server count once and
            // OnMedioPagoToggle can add or remove them directly.
            mediosPagoSeleccionados = new HashSet<long>(response?.Data?.Seleccionados ?? new());
        }
        catch (Exception)
        {
            todosMediosPago = new();
        }
        finally
        {
            mediosPagoLoading = false;
        }
    }

    /// <summary>
    /// Error notices use the translated generic error title; for any other severity the detail text
    /// is used as the title as well. Each notice lasts 3000 ms.
    /// </summary>
    private void Avisar(NotificationSeverity severity, string detail) =>
        NotificationService.Notify(new NotificationMessage
        {
            Severity = severity,
            Summary = severity == NotificationSeverity.Error ? L.T("comun.error") : detail,
            Detail = detail,
            Duration = 3000
        });

    // ── Paletas ──

    private void OnPaletaSelected()
    {
        // Selecting only re-renders; colours change only when AplicarPaletaClick is invoked.
        StateHasChanged();
    }

    /// <summary>
    /// Copies the selected palette's colours onto the form; they are saved with Guardar. The
    /// reverse of ActualizarPaletaClick.
    /// </summary>
    private void AplicarPaletaClick()
    {
        // When selectedPaletaId is null or matches no palette, nothing is found and the method
        // returns without changing the form.
        var paleta = paletas.FirstOrDefault(p => p.Id == selectedPaletaId);
        if (datosComercio == null || paleta == null) return;

        // This field list mirrors the one GuardarComoPaletaClick copies out of datosComercio; a
        // colour added to one must be added to the other or it will not round-trip through a
        // palette.
        datosComercio.EstiloCabecera = paleta.EstiloCabecera;
        datosComercio.EstiloCuerpo = paleta.EstiloCuerpo;
        datosComercio.EstiloPie = paleta.EstiloPie;
        datosComercio.EstiloBoton1 = paleta.EstiloBoton1;
        datosComercio.EstiloBoton2 = paleta.EstiloBoton2;
        datosComercio.EstiloBoton3 = paleta.EstiloBoton3;
        datosComercio.EstiloBoton4 = paleta.EstiloBoton4;

        datosComercio.MenuBackground = paleta.MenuBackground;
        datosComercio.MenuBackgroundColor = paleta.MenuBackgroundColor;
        datosComercio.MenuItemSelectedColor = paleta.MenuItemSelectedColor;
        datosComercio.MenuItemColor = paleta.MenuItemColor;
        datosComercio.MenuItemHoverColor = paleta.MenuItemHoverColor;
        datosComercio.MenuItemHoverBackgroundColor = paleta.MenuItemHoverBackgroundColor;
        datosComercio.MenuTopItemColor = paleta.MenuTopItemColor;
        datosComercio.MenuTopItemBackgroundColor = paleta.MenuTopItemBackgroundColor;
        datosComercio.MenuTopItemHoverColor = paleta.MenuTopItemHoverColor;
        datosComercio.MenuTopItemHoverBackgroundColor = paleta.MenuTopItemHoverBackgroundColor;
        datosComercio.MenuTopItemSelectedColor = paleta.MenuTopItemSelectedColor;

        datosComercio.EstiloDestacados = paleta.EstiloDestacados;
        datosComercio.EstiloOfertas = paleta.EstiloOfertas;
        datosComercio.EstiloTextoPie = paleta.EstiloTextoPie;

        StateHasChanged();
    }

    /// <summary>
    /// Asks for a name and saves the form's current colours as a new palette.
    /// </summary>
    private async Task GuardarComoPaletaClick()
    {
        if (datosComercio == null) return;

        string nombre = "";
        // The dialog body is built in code: a text box whose ValueChanged writes into the captured
        // nombre, and a button that closes the dialog with true. Closing it any other way gives a
        // result that is not true.
        var ok = await DialogService.OpenAsync("Guardar como paleta", ds => builder =>
        {
            builder.OpenComponent<RadzenTextBox>(0);
            builder.AddComponentParameter(1, "Placeholder", "Nombre de la paleta");
            builder.AddComponentParameter(2, "Style", "width: 100%");
            builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<string>(this, v => nombre = v));
            builder.CloseComponent();
            builder.OpenComponent<RadzenButton>(4);
            builder.AddComponentParameter(5, "Text", L.T("comun.guardar"));
            builder.AddComponentParameter(6, "Style", "margin-top: 12px");
            builder.AddComponentParameter(7, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => ds.Close(true)));
            builder.CloseComponent();
        });

        // Only the dialog's own save button yields true; any other close leaves without saving.
        if (ok is not true) return;
        if (string.IsNullOrWhiteSpace(nombre))
        {
            Avisar(NotificationSeverity.Warning, "Ingrese el nombre de la paleta");
            return;
        }

        var paleta = new CarritoColorDto
        {
            Nombre = nombre.Trim(),
            EstiloCabecera = datosComercio.EstiloCabecera,
            EstiloCuerpo = datosComercio.EstiloCuerpo,
            EstiloPie = datosComercio.EstiloPie,
            EstiloBoton1 = datosComercio.EstiloBoton1,
            EstiloBoton2 = datosComercio.EstiloBoton2,
            EstiloBoton3 = datosComercio.EstiloBoton3,
            EstiloBoton4 = datosComercio.EstiloBoton4,
            MenuBackground = datosComercio.MenuBackground,
            MenuBackgroundColor = datosComercio.MenuBackgroundColor,
            MenuItemSelectedColor = datosComercio.MenuItemSelectedColor,
            MenuItemColor = datosComercio.MenuItemColor,
            MenuItemHoverColor = datosComercio.MenuItemHoverColor,
            MenuItemHoverBackgroundColor = datosComercio.MenuItemHoverBackgroundColor,
            MenuTopItemColor = datosComercio.MenuTopItemColor,
            MenuTopItemBackgroundColor = datosComercio.MenuTopItemBackgroundColor,
            MenuTopItemHoverColor = datosComercio.MenuTopItemHoverColor,
            MenuTopItemHoverBackgroundColor = datosComercio.MenuTopItemHoverBackgroundColor,
            MenuTopItemSelectedColor = datosComercio.MenuTopItemSelectedColor,
            EstiloDestacados = datosComercio.EstiloDestacados,
            EstiloOfertas = datosComercio.EstiloOfertas,
            EstiloTextoPie = datosComercio.EstiloTextoPie
        };

        try
        {
            var response = await DataService.PostAsync<ApiResponse<CarritoColorDto>>("api/datos-comercio/carrito/paletas", paleta);
            // The server's copy is added because it carries the assigned Id, which becomes the
            // selection.
            if (response?.Success == true && response.Data != null)
            {
                paletas.Add(response.Data);
                selectedPaletaId = response.Data.Id;
                Avisar(NotificationSeverity.Success, $"Se guardo la paleta \"{paleta.Nombre}\"");
            }
        }
        catch (Exception)
        {
            Avisar(NotificationSeverity.Error, "Error al guardar la paleta");
        }
    }

    // ── Secciones ──

    private async Task CrearSeccionClick()
    {
        // The name check runs before isSavingSeccion is set, so a rejected name never shows the
        // saving state.
        if (string.IsNullOrWhiteSpace(nuevaSeccionNombre))
        {
            Avisar(NotificationSeverity.Warning, "Ingrese el nombre de la sección");
            return;
        }

        try
        {
            isSavingSeccion = true;
            // New sections are always created visible; visibility is changed afterwards with
            // ToggleVisibleSeccion.
            var seccion = new CarritoSeccionDto
            {
                Nombre = nuevaSeccionNombre.Trim(),
                Orden = nuevaSeccionOrden,
                TipoVista = nuevaSeccionTipoVista,
                Visible = true
            };
            // Crear returns null on any failure, so the pattern match adds only the server's copy,
            // which has its Id.
            if (await Crear("secciones", seccion, "Sección creada", "Error al crear la sección") is { } creada)
            {
                secciones.Add(creada);
                mostrarNuevaSeccion = false;
            }
        }
        finally
        {
            isSavingSeccion = false;
        }
    }

    private void EditarSeccion(CarritoSeccionDto seccion)
    {
        seccionEditandoId = seccion.Id;
        // A null name becomes empty so the text box binding gets a string.
        seccionEditNombre = seccion.Nombre ?? "";
        seccionEditOrden = seccion.Orden;
        seccionEditTipoVista = seccion.TipoVista;
    }

    private void CancelarSeccionEdit()
    {
        seccionEditandoId = null;
    }

    private async Task GuardarSeccionEdit(long id)
    {
        // If the row was removed meanwhile, the save is dropped silently.
        var seccion = secciones.FirstOrDefault(s => s.Id == id);
        if (seccion == null) return;
        if (string.IsNullOrWhiteSpace(seccionEditNombre))
        {
            Avisar(NotificationSeverity.Warning, "Ingrese el nombre de la sección");
            return;
        }

        // The whole DTO is sent, with the row's current Visible, so the update does not clear that
        // flag.
        var cambios = new CarritoSeccionDto
        {
            Id = id,
            Nombre = seccionEditNombre.Trim(),
            Orden = seccionEditOrden,
            TipoVista = seccionEditTipoVista,
            Visible = seccion.Visible
        };
        // The grid row is changed only after the server accepts, so a failed save leaves the saved
        // values shown and keeps the editor open.
        if (await GuardarSeccion(cambios))
        {
            seccion.Nombre = cambios.Nombre;
            seccion.Orden = cambios.Orden;
            seccion.TipoVista = cambios.TipoVista;
            seccionEditandoId = null;
        }
    }

    private async Task ToggleVisibleSeccion(CarritoSeccionDto seccion)
    {
        // Unlike ToggleVisiblePagina, this sends a flipped copy and changes the row only on
        // success.
        var cambios = new CarritoSeccionDto
        {
            Id = seccion.Id,
            Nombre = seccion.Nombre,
            Orden = seccion.Orden,
            TipoVista = seccion.TipoVista,
            Visible = !seccion.Visible
        };
        if (await GuardarSeccion(cambios))
            seccion.Visible = cambios.Visible;
    }

    private Task<bool> GuardarSeccion(CarritoSeccionDto seccion) =>
        Guardar($"secciones/{seccion.Id}", seccion, "Error al guardar la sección");

    private async Task EliminarSeccionClick(long id)
    {
        // Eliminar returns false both when the user declines and when the delete fails, and in
        // both cases the list is left as it was.
        if (!await Eliminar($"secciones/{id}", "Eliminar esta sección?", "Error al eliminar la sección")) return;
        secciones.RemoveAll(s => s.Id == id);
        StateHasChanged();
    }

    // ── Páginas ──

    private async Task CrearPaginaClick()
    {
        if (string.IsNullOrWhiteSpace(nuevaPaginaTitulo))
        {
            Avisar(NotificationSeverity.Warning, "Ingrese el título del menú");
            return;
        }

        try
        {
            isSavingPagina = true;
            // A new page starts with empty Html; the content is written later through the page
            // editor. The description is sent as typed, without trimming.
            var pagina = new CarritoPaginaDto
            {
                TituloMenu = nuevaPaginaTitulo.Trim(),
                Descripcion = nuevaPaginaDescripcion,
                Orden = nuevaPaginaOrden,
                Html = "",
                Visible = true
            };
            if (await Crear("paginas", pagina, "Página creada", "Error al crear la página") is { } creada)
            {
                paginas.Add(creada);
                mostrarNuevaPagina = false;
            }
        }
        finally
        {
            isSavingPagina = false;
        }
    }

    /// <summary>
    /// Edits a copy, so the grid keeps the saved values until GuardarPaginaEdit succeeds.
    /// </summary>
    private void EditarPagina(CarritoPaginaDto pagina)
    {
        paginaEditandoId = pagina.Id;
        paginaEditando = new CarritoPaginaDto
        {
            Id = pagina.Id,
            TituloMenu = pagina.TituloMenu,
            Descripcion = pagina.Descripcion,
            Html = pagina.Html,
            Orden = pagina.Orden,
            Visible = pagina.Visible,
            UbicacionMenu = pagina.UbicacionMenu
        };
        // The HTML editor binds to paginaEditHtml rather than the copy; GuardarPaginaEdit copies
        // it back before sending.
        paginaEditHtml = pagina.Html ?? "";
    }

    private void CancelarPaginaEdit()
    {
        paginaEditandoId = null;
        paginaEditando = null;
    }

    private async Task GuardarPaginaEdit()
    {
        if (paginaEditando == null) return;
        if (string.IsNullOrWhiteSpace(paginaEditando.TituloMenu))
        {
            Avisar(NotificationSeverity.Warning, "Ingrese el título del menú");
            return;
        }

        // Moves the editor's HTML into the copy before the put; without it the page would be sent
        // with the HTML it had when editing began.
        paginaEditando.Html = paginaEditHtml;
        if (await GuardarPagina(paginaEditando))
        {
            // The edited copy replaces the grid's object by Id; this must run before
            // CancelarPaginaEdit, which sets paginaEditando to null.
            var index = paginas.FindIndex(p => p.Id == paginaEditando.Id);
            if (index >= 0) paginas[index] = paginaEditando;
            Avisar(NotificationSeverity.Success, "Página guardada");
            CancelarPaginaEdit();
        }
    }

    private async Task ToggleVisiblePagina(CarritoPaginaDto pagina)
    {
        // The flag is flipped first so the grid shows the new state during the request, then
        // flipped back when the save fails. The whole page, Html included, is sent.
        pagina.Visible = !pagina.Visible;
        if (!await GuardarPagina(pagina))
            pagina.Visible = !pagina.Visible;
    }

    private Task<bool> GuardarPagina(CarritoPaginaDto pagina) =>
        Guardar($"paginas/{pagina.Id}", pagina, "Error al guardar la página");

    private async Task EliminarPaginaClick(long id)
    {
        if (!await Eliminar($"paginas/{id}", "Eliminar esta página?", "Error al eliminar la página")) return;
        paginas.RemoveAll(p => p.Id == id);
        // Closes the editor when the deleted page was open, so a later save cannot target a page
        // that no longer exists.
        if (paginaEditandoId == id) CancelarPaginaEdit();
        StateHasChanged();
    }

    // ── Alta, cambio y baja de secciones y páginas ──

    /// <summary>Posts a new item; on success says so and gives back the one the server kept.</summary>
    private async Task<T?> Crear<T>(string ruta, T item, string exito, string error) where T : class
    {
        try
        {
            var response = await DataService.PostAsync<ApiResponse<T>>($"api/datos-comercio/carrito/{ruta}", item);
            // Success counts only when the server both reports it and returns the item; a
            // successful reply without Data is treated as a failure.
            if (response?.Success == true && response.Data != null)
            {
                Avisar(NotificationSeverity.Success, exito);
                return response.Data;
            }
            // The server's own error text is preferred; the caller's message is the fallback.
            Avisar(NotificationSeverity.Error, response?.Error ?? error);
        }
        catch (Exception)
        {
            Avisar(NotificationSeverity.Error, error);
        }
        return null;
    }

    private async Task<bool> Guardar<T>(string ruta, T item, string error)
    {
        try
        {
            // The put expects a plain ApiResponse with no data, so the caller keeps its own object
            // and updates the grid itself.
            var response = await DataService.PutAsync<ApiResponse>($"api/datos-comercio/carrito/{ruta}", item);
            if (response?.Success == true) return true;
            Avisar(NotificationSeverity.Error, response?.Error ?? error);
        }
        catch (Exception)
        {
            Avisar(NotificationSeverity.Error, error);
        }
        return false;
    }

    /// <summary>Deletes after the user confirms; true when the server removed it.</summary>
    private async Task<bool> Eliminar(string ruta, string pregunta, string error)
    {
        // Confirm can return null when the dialog is dismissed, and that is treated the same as
        // No.
        var confirm = await DialogService.Confirm(pregunta, "Confirmar", new ConfirmOptions { OkButtonText = "Si", CancelButtonText = "No" });
        if (confirm != true) return false;
        try
        {
            // The result of DeleteAsync is passed back as is; only an exception produces a notice
            // here.
            return await DataService.DeleteAsync($"api/datos-comercio/carrito/{ruta}");
        }
        catch (Exception)
        {
            Avisar(NotificationSeverity.Error, error);
            return false;
        }
    }

    // ── Medios de pago ──

    private void OnMedioPagoToggle(long id, bool seleccionado)
    {
        // The set makes these calls idempotent: adding a present id or removing an absent one
        // changes nothing. Changes stay local until GuardarMediosPagoClick.
        if (seleccionado)
            mediosPagoSeleccionados.Add(id);
        else
            mediosPagoSeleccionados.Remove(id);
    }

    private async Task GuardarMediosPagoClick()
    {
        try
        {
            isSavingMediosPago = true;
            // The whole current selection is sent in one request, not the individual toggles.
            var response = await DataService.PutAsync<ApiResponse>(
                "api/datos-comercio/carrito/medios-pago",
                new { Seleccionados = mediosPagoSeleccionados.ToList() });
            if (response?.Success == true)
                Avisar(NotificationSeverity.Success, "Medios de pago guardados");
            else
                Avisar(NotificationSeverity.Error, response?.Error ?? "Error al guardar los medios de pago");
        }
        catch (Exception)
        {
            Avisar(NotificationSeverity.Error, "Error al guardar los medios de pago");
        }
        finally
        {
            // Clears the saving state whether the put succeeded, failed or threw.
            isSavingMediosPago = false;
        }
    }
}
