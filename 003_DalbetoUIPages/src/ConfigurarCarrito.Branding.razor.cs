/*
 * Partial Blazor page component that manages the cart's branding: saved color palettes, banner
 * images, the cart logo and the merchant's cart settings. Each handler calls a REST endpoint under
 * api/datos-comercio/carrito through DataService. Local lists (paletas, bannerImages) are changed
 * only after the server reports success, and the UI is told to re-render. Palette handlers depend
 * on datosComercio being loaded and on the selected palette id, which is shared page state.
 * Failures are shown as Radzen notifications instead of being thrown, and the nested DTOs define
 * the shapes sent to and read from the server.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using Radzen;
using System.Net.Http.Json;
using System.Net.Http.Headers;
using System.Linq;
using Dalbeto.UI.Services;
using Dalbeto.Shared.Models.DTOs;

namespace Dalbeto.UI.Pages;

public partial class ConfigurarCarrito : ComponentBase
{
    /// <summary>
    /// Injected services; DataService performs every HTTP call here, while DialogService and
    /// NotificationService handle confirmation and feedback.
    /// </summary>
    [Inject] private IThemeService ThemeService { get; set; } = default!;
    [Inject] private ILocalizationService L { get; set; } = default!;
    [Inject] private IConfiguration Configuration { get; set; } = default!;
    [Inject] private IGlobalStateService GlobalState { get; set; } = default!;
    [Inject] private NotificationService NotificationService { get; set; } = default!;
    [Inject] private DialogService DialogService { get; set; } = default!;
    [Inject] private NavigationManager NavigationManager { get; set; } = default!;
    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
    [Inject] private IDataService DataService { get; set; } = default!;

    /// <summary>
    /// Null until the merchant data is loaded; the palette update and save handlers return early
    /// while it is null.
    /// </summary>
    private DatosComercioDto? datosComercio;
    private List<LookupDto> puestos = new();
    private List<LookupDto> listasPrecios = new();
    private List<LookupDto> depositos = new();
    private List<LookupDto> operadores = new();
    private List<LookupDto> monedas = new();
    private List<LookupDto> tiposMovimientos = new();
    private List<BannerImageDto> bannerImages = new();
    private List<CarritoColorDto> paletas = new();
    /// <summary>
    /// True while GuardarClick is running; its finally block resets it even after an exception.
    /// </summary>
    private bool isProcessing = false;
    /// <summary>
    /// True only during a banner upload, so the view can show progress; OnBannerFileSelected resets
    /// it in finally.
    /// </summary>
    private bool isUploadingBanner = false;

    // Medios de pago
    private List<MediosPagoItemDto> todosMediosPago = new();
    /// <summary>
    /// Ids of the chosen payment methods; as a set, selecting the same id twice keeps a single
    /// entry.
    /// </summary>
    private HashSet<long> mediosPagoSeleccionados = new();
    /// <summary>
    /// Loading flags start true, so their sections read as loading until they are explicitly
    /// cleared.
    /// </summary>
    private bool mediosPagoLoading = true;

    // Secciones destacadas
    private List<CarritoSeccionDto> secciones = new();
    private bool seccionesLoading = true;
    /// <summary>
    /// Input buffers for creating a new featured section; the order starts at 1.
    /// </summary>
    private string nuevaSeccionNombre = "";
    private int nuevaSeccionOrden = 1;
    private string seccionEditNombre = "";

    /// <summary>
    /// Options for a section's view type; the value field (0 or 1) is the integer stored in
    /// CarritoSeccionDto.TipoVista.
    /// </summary>
    private List<object> tiposVista = new()
    {
        new { label = "Carrusel", value = 0 },
        new { label = "Grilla", value = 1 }
    };

    // Páginas del menú
    private List<CarritoPaginaDto> paginas = new();
    private bool paginasLoading = true;

    /// <summary>
    /// Input buffers for creating a menu page and for editing a page's HTML.
    /// </summary>
    private string nuevaPaginaTitulo = "";
    private string nuevaPaginaDescripcion = "";
    private int nuevaPaginaOrden = 1;
    private string paginaEditHtml = "";

    /// <summary>
    /// Menu placement options; values 0 to 2 are the integers stored in
    /// CarritoPaginaDto.UbicacionMenu.
    /// </summary>
    private List<object> ubicacionesMenu = new()
    {
        new { label = "Ambos", value = 0 },
        new { label = "Horizontal", value = 1 },
        new { label = "Lateral", value = 2 }
    };

    /// <summary>
    /// Overwrites the selected saved palette with the colors currently being edited in
    /// datosComercio, after confirmation, then sends the palette to the server with PUT.
    /// </summary>
    private async Task ActualizarPaletaClick()
    {
        // Both the edited data and a selection are needed, because the colors come from one and
        // the target from the other.
        if (datosComercio == null || selectedPaletaId == null)
            return;

        // Looks the palette up by id in the loaded list; an id not present in the list ends the
        // method silently.
        var paleta = paletas.FirstOrDefault(p => p.Id == selectedPaletaId);
        if (paleta == null)
            return;

        var confirm = await DialogService.Confirm(
            $"Actualizar la paleta \"{paleta.Nombre}\" con los colores actuales?",
            "Confirmar",
            new ConfirmOptions { OkButtonText = "Si", CancelButtonText = "No" });

        // Confirm can return false or null (dialog dismissed); only an explicit true continues.
        if (confirm != true)
            return;

        // Every style property of CarritoColorDto (21 in all, apart from Id and Nombre) is copied
        // in place, so the list entry itself becomes the request body.
        paleta.EstiloCabecera = datosComercio.EstiloCabecera;
        paleta.EstiloCuerpo = datosComercio.EstiloCuerpo;
        paleta.EstiloPie = datosComercio.EstiloPie;
        paleta.EstiloBoton1 = datosComercio.EstiloBoton1;
        paleta.EstiloBoton2 = datosComercio.EstiloBoton2;
        paleta.EstiloBoton3 = datosComercio.EstiloBoton3;
        paleta.EstiloBoton4 = datosComercio.EstiloBoton4;

        paleta.MenuBackground = datosComercio.MenuBackground;
        paleta.MenuBackgroundColor = datosComercio.MenuBackgroundColor;
        paleta.MenuItemSelectedColor = datosComercio.MenuItemSelectedColor;
        paleta.MenuItemColor = datosComercio.MenuItemColor;
        paleta.MenuItemHoverColor = datosComercio.MenuItemHoverColor;
        paleta.MenuItemHoverBackgroundColor = datosComercio.MenuItemHoverBackgroundColor;
        paleta.MenuTopItemColor = datosComercio.MenuTopItemColor;
        paleta.MenuTopItemBackgroundColor = datosComercio.MenuTopItemBackgroundColor;
        paleta.MenuTopItemHoverColor = datosComercio.MenuTopItemHoverColor;
        paleta.MenuTopItemHoverBackgroundColor = datosComercio.MenuTopItemHoverBackgroundColor;
        paleta.MenuTopItemSelectedColor = datosComercio.MenuTopItemSelectedColor;

        paleta.EstiloDestacados = datosComercio.EstiloDestacados;
        paleta.EstiloOfertas = datosComercio.EstiloOfertas;
        paleta.EstiloTextoPie = datosComercio.EstiloTextoPie;

        try
        {
            // The palette id in the route selects which saved palette the server replaces.
            var response = await DataService.PutAsync<ApiResponse>(
                $"api/datos-comercio/carrito/paletas/{paleta.Id}",
                paleta);

            // Success notification only when the response reports Success; an exception shows the
            // error notification instead.
            if (response?.Success == true)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Success,
                    Summary = "Paleta actualizada",
                    Detail = $"Se actualizo la paleta \"{paleta.Nombre}\"",
                    Duration = 3000
                });
            }
        }
        catch (Exception)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = "Error",
                Detail = "Error al actualizar la paleta"
            });
        }
    }

    /// <summary>
    /// Deletes the selected palette on the server after confirmation, then removes it from the
    /// local list and clears the selection.
    /// </summary>
    private async Task EliminarPaletaClick()
    {
        if (selectedPaletaId == null)
            return;

        var paleta = paletas.FirstOrDefault(p => p.Id == selectedPaletaId);
        if (paleta == null)
            return;

        var confirm = await DialogService.Confirm(
            $"Eliminar la paleta \"{paleta.Nombre}\"?",
            "Confirmar",
            new ConfirmOptions { OkButtonText = "Si", CancelButtonText = "No" });

        if (confirm != true)
            return;

        try
        {
            var deleted = await DataService.DeleteAsync($"api/datos-comercio/carrito/paletas/{paleta.Id}");

            // The local list and selection change only when DeleteAsync reports true, so a failed
            // delete leaves the UI showing the palette.
            if (deleted)
            {
                paletas.Remove(paleta);
                // Clearing the id keeps it from pointing at a palette that is no longer in
                // paletas.
                selectedPaletaId = null;

                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Success,
                    Summary = "Paleta eliminada",
                    Duration = 3000
                });

                StateHasChanged();
            }
        }
        catch (Exception)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = "Error",
                Detail = "Error al eliminar la paleta"
            });
        }
    }

    /// <summary>
    /// Reads the chosen file, sends it as Base64 JSON to the banner image endpoint, and appends the
    /// returned banner to bannerImages.
    /// </summary>
    private async Task OnBannerFileSelected(InputFileChangeEventArgs e)
    {
        try
        {
            var file = e.File;
            if (file == null) return;

            // The flag is set and the page re-rendered before the file is read, so the upload
            // state shows during the copy and the request.
            isUploadingBanner = true;
            StateHasChanged();

            // Limit is 5 * 1024 * 1024 = 5,242,880 bytes; a larger file makes the read throw,
            // which lands in the catch and shows the upload error.
            using var stream = file.OpenReadStream(maxAllowedSize: 5 * 1024 * 1024);
            using var ms = new MemoryStream();
            await stream.CopyToAsync(ms);
            var bytes = ms.ToArray();

            // Base64 grows the payload by about a third; for example, a 3 MiB image becomes a 4
            // MiB string.
            var base64 = Convert.ToBase64String(bytes);

            var request = new UploadImageRequest
            {
                FileContent = base64,
                FileName = file.Name,
                ContentType = file.ContentType
            };

            var response = await DataService.PostAsync<ApiResponse<BannerImageDto>>(
                "api/datos-comercio/carrito/imagenes",
                request);

            // Appends only when the server returns a banner object, so a reported success with no
            // data leaves the list unchanged.
            if (response?.Success == true && response.Data != null)
            {
                bannerImages.Add(response.Data);
            }
        }
        catch (Exception ex)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("comun.error"),
                Detail = L.T("configurarCarrito.errorSubirImagen")
            });
        }
        finally
        {
            // Runs on success, failure and early-return paths after the flag was set, so the
            // progress state always clears.
            isUploadingBanner = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Deletes a banner by id after confirmation and removes every local entry with that id once
    /// the server confirms.
    /// </summary>
    private async Task DeleteBannerClick(long id)
    {
        var confirm = await DialogService.Confirm(
            "Eliminar este banner?",
            "Confirmar",
            new ConfirmOptions { OkButtonText = "Si", CancelButtonText = "No" });

        if (confirm != true) return;

        try
        {
            var deleted = await DataService.DeleteAsync($"api/datos-comercio/carrito/imagenes/{id}");
            if (deleted)
            {
                // RemoveAll matches on Id, so a duplicate entry with the same id is removed as
                // well.
                bannerImages.RemoveAll(b => b.Id == id);
                StateHasChanged();
            }
        }
        catch (Exception ex)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("comun.error"),
                Detail = "Error al eliminar el banner"
            });
        }
    }

    /// <summary>
    /// Uploads a logo in the same Base64 format as banners, but to a different endpoint that
    /// returns only a URL.
    /// </summary>
    private async Task OnLogoFileSelected(InputFileChangeEventArgs e)
    {
        try
        {
            var file = e.File;
            if (file == null) return;

            using var stream = file.OpenReadStream(maxAllowedSize: 5 * 1024 * 1024);
            using var ms = new MemoryStream();
            await stream.CopyToAsync(ms);
            var bytes = ms.ToArray();

            var base64 = Convert.ToBase64String(bytes);

            var dto = new UploadImageRequest
            {
                FileContent = base64,
                FileName = file.Name,
                ContentType = file.ContentType
            };

            var response = await DataService.PostAsync<ApiResponse<UploadImageResponse>>(
                "api/datos-comercio/carrito/upload-imagen",
                dto);

            if (response?.Success == true && response.Data != null)
            {
                // Stores the returned URL in ImagenCarrito, which makes it part of the data
                // GuardarClick sends with the rest of datosComercio.
                datosComercio!.ImagenCarrito = response.Data.Url;
                StateHasChanged();
            }
        }
        catch (Exception ex)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("comun.error"),
                Detail = L.T("configurarCarrito.errorSubirImagen")
            });
        }
    }

    /// <summary>
    /// Saves the whole datosComercio object with one PUT, sets the processing flag around the call
    /// and reports the outcome.
    /// </summary>
    private async Task GuardarClick()
    {
        if (datosComercio == null) return;

        try
        {
            isProcessing = true;
            StateHasChanged();

            // A site URL that is null, empty or shorter than 3 characters is replaced by a fixed
            // default: "" or "ab" is replaced, while "abc" is kept.
            if (string.IsNullOrEmpty(datosComercio.UrlSitio) || datosComercio.UrlSitio.Length < 3)
                datosComercio.UrlSitio = "https://tienda.example/";

            var response = await DataService.PutAsync<ApiResponse>(
                "api/datos-comercio/carrito",
                datosComercio);

            if (response?.Success == true)
            {
                // The alias is pushed to global state only after the server accepts the save, so
                // other views pick up the new value.
                await GlobalState.UpdateAliasWeb(datosComercio.AliasWeb);

                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Success,
                    Summary = L.T("comun.exito"),
                    Detail = L.T("configurarCarrito.datosGuardados"),
                    Duration = 3000
                });
            }
            else
            {
                // When the server returns an error message it is shown; otherwise a localized
                // generic message is used.
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("comun.error"),
                    Detail = response?.Error ?? L.T("configurarCarrito.errorGuardar")
                });
            }
        }
        catch (Exception ex)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("comun.error"),
                Detail = L.T("configurarCarrito.errorGuardarDatos")
            });
        }
        finally
        {
            // Reset in finally so the processing state clears even when the request throws.
            isProcessing = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Navigates back through the browser history via JS interop without sending anything, so edits
    /// still held in datosComercio are not saved.
    /// </summary>
    private async Task CancelarClick()
    {
        await JSRuntime.InvokeVoidAsync("window.history.back");
    }

    // DTOs
    public class DatosComercioDto
    {
        /// <summary>
        /// Merchant cart settings sent whole by GuardarClick; the style and menu color strings
        /// share names with CarritoColorDto, which is what lets ActualizarPaletaClick copy them one
        /// for one.
        /// </summary>
        public long Id { get; set; }
        public string? ImagenCarrito { get; set; }
        public string? UrlSitio { get; set; }
        public string? AliasWeb { get; set; }
        public string? WhatsappCarrito { get; set; }
        public string? WhatsappMensaje { get; set; }
        public long? IdPv { get; set; }
        public long? IdLista { get; set; }
        public long? IdDeposito { get; set; }
        public long? IdOperador { get; set; }
        public long? IdMoneda { get; set; }
        public long? IdTipoMov { get; set; }
        public string? Notas1 { get; set; }
        public string? Notas2 { get; set; }
        public string? Notas3 { get; set; }
        public string? EstiloCabecera { get; set; }
        public string? EstiloCuerpo { get; set; }
        public string? EstiloPie { get; set; }
        public string? EstiloBoton1 { get; set; }
        public string? EstiloBoton2 { get; set; }
        public string? EstiloBoton3 { get; set; }
        public string? EstiloBoton4 { get; set; }
        public string? MenuBackground { get; set; }
        public string? MenuBackgroundColor { get; set; }
        public string? MenuItemSelectedColor { get; set; }
        public string? MenuItemColor { get; set; }
        public string? MenuItemHoverColor { get; set; }
        public string? MenuItemHoverBackgroundColor { get; set; }
        public string? MenuTopItemColor { get; set; }
        public string? MenuTopItemBackgroundColor { get; set; }
        public string? MenuTopItemHoverColor { get; set; }
        public string? MenuTopItemHoverBackgroundColor { get; set; }
        public string? MenuTopItemSelectedColor { get; set; }
        public string? EstiloDestacados { get; set; }
        public string? EstiloOfertas { get; set; }
        public string? EstiloTextoPie { get; set; }
        /// <summary>
        /// Integer menu mode sent along with the rest of the settings on save.
        /// </summary>
        public int CarritoMenuModo { get; set; }
    }

    public class CarritoPaginaDto
    {
        /// <summary>
        /// A custom page shown in the cart menu, with its HTML body and position.
        /// </summary>
        public long Id { get; set; }
        public string? TituloMenu { get; set; }
        public string? Descripcion { get; set; }
        public string? Html { get; set; }
        public int Orden { get; set; }
        /// <summary>
        /// New instances start visible unless a value is assigned.
        /// </summary>
        public bool Visible { get; set; } = true;
        /// <summary>
        /// Uses the 0 to 2 values listed in ubicacionesMenu.
        /// </summary>
        public int UbicacionMenu { get; set; }
    }

    public class LookupDto
    {
        /// <summary>
        /// Generic id and name pair used by the lookup lists.
        /// </summary>
        public long Id { get; set; }
        public string? Nombre { get; set; }
    }

    public class UploadImageRequest
    {
        /// <summary>
        /// Base64 text of the file bytes, built by both upload handlers.
        /// </summary>
        public string? FileContent { get; set; }
        public string? FileName { get; set; }
        public string? ContentType { get; set; }
    }

    public class UploadImageResponse
    {
        /// <summary>
        /// Address of the uploaded image, assigned to ImagenCarrito after a logo upload.
        /// </summary>
        public string? Url { get; set; }
    }

    public class BannerImageDto
    {
        /// <summary>
        /// A stored banner; its Id is the one passed to DeleteBannerClick and used in the delete
        /// route.
        /// </summary>
        public long Id { get; set; }
        public string? Imagen { get; set; }
        public long? Tipo { get; set; }
    }

    public class MediosPagoItemDto
    {
        /// <summary>
        /// A payment method that can be chosen; its Id is what goes into mediosPagoSeleccionados.
        /// </summary>
        public long Id { get; set; }
        public string? Nombre { get; set; }
        public string? Imagen { get; set; }
        public long? IdCategoria { get; set; }
        public string? CategoriaNombre { get; set; }
    }

    public class CarritoMediosPagosResponseDto
    {
        /// <summary>
        /// Both lists start empty, so they stay non-null when a payload omits them.
        /// </summary>
        public List<MediosPagoItemDto> MediosPago { get; set; } = new();
        public List<long> Seleccionados { get; set; } = new();
    }

    public class CarritoSeccionDto
    {
        /// <summary>
        /// A featured section of the cart; TipoVista takes the 0 or 1 values from tiposVista.
        /// </summary>
        public long Id { get; set; }
        public string? Nombre { get; set; }
        public int Orden { get; set; }
        public int TipoVista { get; set; }
        /// <summary>
        /// New sections start visible unless a value is assigned.
        /// </summary>
        public bool Visible { get; set; } = true;
    }

    public class CarritoColorDto
    {
        /// <summary>
        /// A named, saved color set; its style properties match those of DatosComercioDto and are
        /// overwritten from them by ActualizarPaletaClick.
        /// </summary>
        public long Id { get; set; }
        public string? Nombre { get; set; }
        public string? EstiloCabecera { get; set; }
        public string? EstiloCuerpo { get; set; }
        public string? EstiloPie { get; set; }
        public string? EstiloBoton1 { get; set; }
        public string? EstiloBoton2 { get; set; }
        public string? EstiloBoton3 { get; set; }
        public string? EstiloBoton4 { get; set; }
        public string? MenuBackground { get; set; }
        public string? MenuBackgroundColor { get; set; }
        public string? MenuItemSelectedColor { get; set; }
        public string? MenuItemColor { get; set; }
        public string? MenuItemHoverColor { get; set; }
        public string? MenuItemHoverBackgroundColor { get; set; }
        public string? MenuTopItemColor { get; set; }
        public string? MenuTopItemBackgroundColor { get; set; }
        public string? MenuTopItemHoverColor { get; set; }
        public string? MenuTopItemHoverBackgroundColor { get; set; }
        public string? MenuTopItemSelectedColor { get; set; }
        public string? EstiloDestacados { get; set; }
        public string? EstiloOfertas { get; set; }
        public string? EstiloTextoPie { get; set; }
    }
}
