/*
 * A Blazor dialog form, built by hand with Radzen components, that creates a rubro under an
 * article group. On start it initializes localization, copies the IdGrupo parameter into the form
 * model and fetches the groups for the dropdown. The image can come from a file upload whose JSON
 * reply carries a path, or from a search dialog whose chosen URL is posted to the server. Either
 * way the stored path goes into the model and a display URL from GetImageUrl goes into the
 * preview. Submit posts a create DTO and closes the dialog with true, cancel closes it with false,
 * and a failed save shows the danger alert.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using System.Linq.Expressions;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;
using System.Text.Json;

namespace Dalbeto.UI.Pages;

public class AddRubrosArticulo : ComponentBase
{
    /// <summary>
    /// Cleared at the start of every submit and set only when the save call throws; it drives the
    /// Visible attribute of the danger alert.
    /// </summary>
    private bool errorVisible;
    /// <summary>
    /// Single model that every input binds to and the only source of the DTO built in FormSubmit.
    /// </summary>
    private RubroFormModel rubrosArticulo = new RubroFormModel();
    /// <summary>
    /// Empty until LoadGrupos finishes, and stays empty if that call fails or returns null.
    /// </summary>
    private List<GrupoArticuloDto> gruposArticulos = new List<GrupoArticuloDto>();
    /// <summary>
    /// Display URL for the preview; an empty value or "sinimagen.png" hides the RadzenImage.
    /// </summary>
    private string rubroImagenUrl = "";
    /// <summary>
    /// Base prefixed to relative image paths in GetImageUrl.
    /// </summary>
    private const string CdnUrl = "https://media.example";

    [Inject] private ILocalizationService L { get; set; } = default!;
    [Inject] private NotificationService NotificationService { get; set; } = default!;
    [Inject] private DialogService DialogService { get; set; } = default!;
    [Inject] private IGlobalStateService GlobalState { get; set; } = default!;
    [Inject] private IDataService DataService { get; set; } = default!;

    /// <summary>
    /// Read once in OnInitializedAsync to seed the model; any value above zero also disables the
    /// group dropdown, so the rubro is fixed to that group.
    /// </summary>
    [Parameter]
    public long IdGrupo { get; set; }

    // Helper para verificar si IdGrupo tiene valor
    private bool hasIdGrupoValue => IdGrupo > 0;

    /// <summary>
    /// Each sequence number is a literal tied to its call site so the diff can match frames between
    /// renders; new entries need their own unused literal rather than a computed value.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenColumn>(0);
        builder.AddAttribute(1, "SizeMD", 12);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(column =>
        {
            column.OpenComponent<RadzenAlert>(3);
            column.AddAttribute(4, "Shade", Shade.Lighter);
            column.AddAttribute(5, "Variant", Variant.Flat);
            column.AddAttribute(6, "Size", AlertSize.Small);
            column.AddAttribute(7, "AlertStyle", AlertStyle.Danger);
            // Re-evaluated on each render, so the alert appears on the render that follows
            // FormSubmit setting errorVisible to true.
            column.AddAttribute(8, "Visible", errorVisible);
            column.AddAttribute(9, "ChildContent", (RenderFragment)(alert =>
            {
                alert.AddContent(10, L.T("gruposArticulos.errorGuardar"));
            }));
            column.CloseComponent();

            column.OpenComponent<RadzenTemplateForm<RubroFormModel>>(12);
            column.AddAttribute(13, "Data", rubrosArticulo);
            column.AddAttribute(14, "Visible", rubrosArticulo != null);
            // Submit is raised through the template form, which hands the model to FormSubmit;
            // FormSubmit reads the field directly rather than the argument.
            column.AddAttribute(15, "Submit", EventCallback.Factory.Create<RubroFormModel>(this, FormSubmit));
            // The lambda receives the form's EditContext, which this markup does not use.
            column.AddAttribute(16, "ChildContent", (RenderFragment<EditContext>)(context => form =>
            {
                // Nombre
                form.OpenComponent<RadzenRow>(17);
                form.AddAttribute(18, "style", "margin-bottom: 1rem");
                form.AddAttribute(19, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenComponent<RadzenColumn>(20);
                    row.AddAttribute(21, "SizeMD", 3);
                    row.AddAttribute(22, "ChildContent", (RenderFragment)(cell =>
                    {
                        cell.OpenComponent<RadzenLabel>(23);
                        cell.AddAttribute(24, "Text", L.T("formularios.nombre"));
                        cell.AddAttribute(25, "Component", "nombre");
                        cell.AddAttribute(26, "style", "width: 100%");
                        cell.CloseComponent();
                    }));
                    row.CloseComponent();

                    row.OpenComponent<RadzenColumn>(28);
                    row.AddAttribute(29, "SizeMD", 9);
                    row.AddAttribute(30, "ChildContent", (RenderFragment)(cell =>
                    {
                        cell.OpenComponent<RadzenTextBox>(31);
                        cell.AddAttribute(32, "style", "display: block; width: 100%");
                        cell.AddAttribute(33, "Name", "nombre");
                        cell.AddAttribute(34, "Value", rubrosArticulo.Nombre);
                        // ValueChanged writes the typed text back into the model, and
                        // ValueExpression tells the EditContext which field this input represents.
                        cell.AddAttribute(35, "ValueChanged", EventCallback.Factory.Create<string>(this, value => rubrosArticulo.Nombre = value));
                        cell.AddAttribute(36, "ValueExpression", (Expression<Func<string>>)(() => rubrosArticulo.Nombre));
                        cell.CloseComponent();
                    }));
                    row.CloseComponent();
                }));
                form.CloseComponent();

                // Grupo
                form.OpenComponent<RadzenRow>(38);
                form.AddAttribute(39, "style", "margin-bottom: 1rem");
                form.AddAttribute(40, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenComponent<RadzenColumn>(41);
                    row.AddAttribute(42, "SizeMD", 3);
                    row.AddAttribute(43, "ChildContent", (RenderFragment)(cell =>
                    {
                        cell.OpenComponent<RadzenLabel>(44);
                        cell.AddAttribute(45, "Text", L.T("gruposArticulos.titulo"));
                        cell.AddAttribute(46, "Component", "GruposArticulo");
                        cell.AddAttribute(47, "style", "width: 100%");
                        cell.CloseComponent();
                    }));
                    row.CloseComponent();

                    row.OpenComponent<RadzenColumn>(49);
                    row.AddAttribute(50, "SizeMD", 9);
                    row.AddAttribute(51, "ChildContent", (RenderFragment)(cell =>
                    {
                        // Values are longs taken from each DTO's Id property, and the Nombre
                        // property supplies the visible text. AllowClear is false, so the user can
                        // change the selection but cannot blank it.
                        cell.OpenComponent<RadzenDropDown<long>>(52);
                        cell.AddAttribute(53, "Data", gruposArticulos);
                        cell.AddAttribute(54, "TextProperty", "Nombre");
                        cell.AddAttribute(55, "ValueProperty", "Id");
                        cell.AddAttribute(56, "AllowFiltering", true);
                        // True whenever a group id above zero came in as a parameter, which keeps
                        // the seeded IdGrupo from being changed.
                        cell.AddAttribute(57, "Disabled", hasIdGrupoValue);
                        cell.AddAttribute(58, "Placeholder", L.T("gruposArticulos.seleccionarGrupo"));
                        cell.AddAttribute(59, "style", "display: block; width: 100%");
                        cell.AddAttribute(60, "Name", "id_grupo");
                        cell.AddAttribute(61, "AllowClear", false);
                        cell.AddAttribute(62, "Value", rubrosArticulo.IdGrupo);
                        cell.AddAttribute(63, "ValueChanged", EventCallback.Factory.Create<long>(this, value => rubrosArticulo.IdGrupo = value));
                        cell.AddAttribute(64, "ValueExpression", (Expression<Func<long>>)(() => rubrosArticulo.IdGrupo));
                        cell.CloseComponent();
                    }));
                    row.CloseComponent();
                }));
                form.CloseComponent();

                // Imagen
                form.OpenComponent<RadzenRow>(66);
                form.AddAttribute(67, "style", "margin-bottom: 1rem");
                form.AddAttribute(68, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenComponent<RadzenColumn>(69);
                    row.AddAttribute(70, "SizeMD", 3);
                    row.AddAttribute(71, "ChildContent", (RenderFragment)(cell =>
                    {
                        cell.OpenComponent<RadzenLabel>(72);
                        cell.AddAttribute(73, "Text", L.T("gruposArticulos.imagen"));
                        cell.AddAttribute(74, "Component", "imagen");
                        cell.AddAttribute(75, "style", "width: 100%");
                        cell.CloseComponent();
                    }));
                    row.CloseComponent();

                    row.OpenComponent<RadzenColumn>(77);
                    row.AddAttribute(78, "SizeMD", 9);
                    row.AddAttribute(79, "ChildContent", (RenderFragment)(cell =>
                    {
                        // Shows a preview only for a real image; the placeholder name counts as no
                        // image.
                        if (!string.IsNullOrEmpty(rubroImagenUrl) && rubroImagenUrl != "sinimagen.png")
                        {
                            cell.OpenComponent<RadzenImage>(80);
                            cell.AddAttribute(81, "Style", "width: 191px; height: 160px; margin-bottom: 10px");
                            cell.AddAttribute(82, "Path", rubroImagenUrl);
                            cell.CloseComponent();
                        }

                        cell.OpenComponent<RadzenStack>(83);
                        cell.AddAttribute(84, "Orientation", Orientation.Horizontal);
                        cell.AddAttribute(85, "AlignItems", AlignItems.Center);
                        cell.AddAttribute(86, "Style", "margin-bottom: 10px");
                        cell.AddAttribute(87, "ChildContent", (RenderFragment)(stack =>
                        {
                            // Sends the chosen file to a relative upload route built from the
                            // current user and company ids; the reply is handled by
                            // Upload0Complete, and failures by Upload0Error.
                            stack.OpenComponent<RadzenUpload>(88);
                            stack.AddAttribute(89, "Accept", "image/*");
                            stack.AddAttribute(90, "Complete", EventCallback.Factory.Create<UploadCompleteEventArgs>(this, Upload0Complete));
                            stack.AddAttribute(91, "Error", EventCallback.Factory.Create<UploadErrorEventArgs>(this, Upload0Error));
                            stack.AddAttribute(92, "Url", $"upload/{GlobalState.UserId}/{GlobalState.EmpresaId}");
                            stack.AddAttribute(93, "ChooseText", L.T("gruposArticulos.seleccionarImagen"));
                            stack.CloseComponent();

                            stack.OpenComponent<RadzenButton>(95);
                            stack.AddAttribute(96, "ButtonStyle", ButtonStyle.Info);
                            stack.AddAttribute(97, "Variant", Variant.Flat);
                            stack.AddAttribute(98, "Shade", Shade.Lighter);
                            stack.AddAttribute(99, "Icon", "photo_camera");
                            // Opens the image search dialog handled by BuscarImagenMlClick.
                            stack.AddAttribute(100, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, BuscarImagenMlClick));
                            stack.CloseComponent();
                        }));
                        cell.CloseComponent();
                    }));
                    row.CloseComponent();
                }));
                form.CloseComponent();

                // Botones
                form.OpenComponent<RadzenStack>(102);
                form.AddAttribute(103, "Orientation", Orientation.Horizontal);
                form.AddAttribute(104, "AlignItems", AlignItems.Center);
                form.AddAttribute(105, "JustifyContent", JustifyContent.End);
                form.AddAttribute(106, "Gap", "0.5rem");
                form.AddAttribute(107, "ChildContent", (RenderFragment)(stack =>
                {
                    stack.OpenComponent<RadzenButton>(108);
                    stack.AddAttribute(109, "ButtonStyle", ButtonStyle.Primary);
                    // A submit-type button, so clicking it raises the form's Submit callback and
                    // not a Click handler.
                    stack.AddAttribute(110, "ButtonType", ButtonType.Submit);
                    stack.AddAttribute(111, "Icon", "save");
                    stack.AddAttribute(112, "Text", L.T("botones.guardar"));
                    stack.AddAttribute(113, "Variant", Variant.Flat);
                    stack.CloseComponent();

                    stack.OpenComponent<RadzenButton>(115);
                    stack.AddAttribute(116, "ButtonStyle", ButtonStyle.Light);
                    stack.AddAttribute(117, "Text", L.T("common.cancelar"));
                    stack.AddAttribute(118, "Variant", Variant.Flat);
                    stack.AddAttribute(119, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelButtonClick));
                    stack.CloseComponent();
                }));
                form.CloseComponent();
            }));
            column.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Blazor renders once when the first await yields and again when this task completes. The
    /// dropdown therefore starts empty and fills after LoadGrupos returns.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await L.InitializeAsync();
        rubrosArticulo.IdGrupo = IdGrupo;
        await LoadGrupos();
    }

    /// <summary>
    /// A null response becomes an empty list. Any exception is swallowed without a notification, so
    /// the dropdown simply shows no groups.
    /// </summary>
    private async Task LoadGrupos()
    {
        try
        {
            var response = await DataService.GetAsync<List<GrupoArticuloDto>>("api/gruposarticulos");
            gruposArticulos = response ?? new List<GrupoArticuloDto>();
        }
        catch
        {
            // Error loading groups
        }
    }

    /// <summary>
    /// Reads the lowercase "url" property first and falls back to "Url". If neither exists or the
    /// value is empty, nothing changes and no message is shown. For {"url":"img/a.png"}, the model
    /// gets "img/a.png" and the preview gets CdnUrl + "/img/a.png". Any parsing exception triggers
    /// an error notification.
    /// </summary>
    private void Upload0Complete(UploadCompleteEventArgs args)
    {
        try
        {
            // The using block disposes the response JsonDocument once the path has been read.
            using (var jsonDoc = args.JsonResponse)
            {
                var root = jsonDoc.RootElement;
                string imagenPath = "";

                // Intentar primero "url" (minúscula) que es lo que devuelve el endpoint /upload
                if (root.TryGetProperty("url", out var urlProperty))
                {
                    imagenPath = urlProperty.GetString() ?? "";
                }
                // Intentar mayúsculas
                else if (root.TryGetProperty("Url", out var urlPropertyUpper))
                {
                    imagenPath = urlPropertyUpper.GetString() ?? "";
                }

                if (!string.IsNullOrEmpty(imagenPath))
                {
                    // The raw path goes to the model and is what gets saved, while the CDN form is
                    // used only for display.
                    rubrosArticulo.Imagen = imagenPath;
                    rubroImagenUrl = GetImageUrl(imagenPath);
                    StateHasChanged();
                }
            }
        }
        catch (Exception)
        {
            NotificationService.Notify(new NotificationMessage 
            { 
                Severity = NotificationSeverity.Error, 
                Summary = L.T("common.error"), 
                Detail = L.T("gruposArticulos.errorProcesarImagen")
            });
        }
    }

    /// <summary>
    /// Appends the upload component's message to the localized text so the user sees the reason for
    /// the failure.
    /// </summary>
    private void Upload0Error(UploadErrorEventArgs args)
    {
        NotificationService.Notify(new NotificationMessage 
        { 
            Severity = NotificationSeverity.Error, 
            Summary = L.T("common.error"), 
            Detail = L.T("gruposArticulos.errorSubirImagen") + ": " + args.Message
        });
    }

    /// <summary>
    /// Opens BuscarImagenML and takes its close result as a string. A null result or one of another
    /// type becomes null and nothing happens. The chosen URL is posted so the server stores the
    /// image and returns its own path in Data.Imagen. If Success is not true or Imagen is null, the
    /// current image stays as it was without a message. Only exceptions are reported, using a fixed
    /// Spanish message.
    /// </summary>
    private async Task BuscarImagenMlClick()
    {
        try
        {
            var result = await DialogService.OpenAsync<BuscarImagenML>(
                "Buscar imagen", 
                null, 
                new DialogOptions 
                { 
                    Width = "700px", 
                    Height = "600px",
                    Resizable = true,
                    Draggable = true
                }) as string;

            if (result != null && !string.IsNullOrEmpty(result))
            {
                // Llamar al endpoint para guardar la imagen desde URL
                var response = await DataService.PostAsync<ApiResponse<ImagenResultDto>>("api/gruposarticulos/imagen-from-url", new { ImagenUrl = result });
                
                if (response?.Success == true)
                {
                    if (response.Data?.Imagen != null)
                    {
                        // As with uploads, the server path is kept in the model and the preview
                        // gets the URL from GetImageUrl.
                        rubrosArticulo.Imagen = response.Data.Imagen;
                        rubroImagenUrl = GetImageUrl(response.Data.Imagen);
                        StateHasChanged();
                    }
                }
            }
        }
        catch (Exception)
        {
            NotificationService.Notify(new NotificationMessage 
            { 
                Severity = NotificationSeverity.Error, 
                Summary = L.T("common.error"), 
                Detail = "Error al procesar la imagen"
            });
        }
    }

    /// <summary>
    /// Maps a stored path to something the image component can load. Empty or the placeholder name
    /// returns "sinimagen.png", and any value starting with "http" is returned as is. Other values
    /// have each "//" pair collapsed and a leading slash ensured, so "img//a.png" becomes CdnUrl +
    /// "/img/a.png". The collapse runs in one pass, so "a///b" becomes "a//b".
    /// </summary>
    private string GetImageUrl(string imagePath)
    {
        if (string.IsNullOrEmpty(imagePath) || imagePath == "sinimagen.png")
        {
            return "sinimagen.png";
        }
        
        if (imagePath.StartsWith("http"))
        {
            return imagePath;
        }
        
        // Asegurarse de que no haya dobles barras
        string cleanPath = imagePath.Replace("//", "/");
        if (!cleanPath.StartsWith("/"))
        {
            cleanPath = "/" + cleanPath;
        }
        
        return CdnUrl + cleanPath;
    }

    /// <summary>
    /// Shape of the Data payload returned by the image-from-url endpoint; a null Imagen means there
    /// is nothing to apply.
    /// </summary>
    public class ImagenResultDto
    {
        public string? Imagen { get; set; }
    }

    /// <summary>
    /// Copies the three model fields into a RubroArticuloCreateDto and posts it, ignoring the
    /// response body. Only an exception from PostAsync counts as a failure: the alert is shown and
    /// the dialog stays open for another try. Otherwise the dialog closes and returns true to the
    /// caller.
    /// </summary>
    private async Task FormSubmit()
    {
        try
        {
            // Reset first so a previous failure's alert hides when the next attempt succeeds or is
            // re-rendered.
            errorVisible = false;
            var request = new RubroArticuloCreateDto
            {
                IdGrupo = rubrosArticulo.IdGrupo,
                Nombre = rubrosArticulo.Nombre,
                Imagen = rubrosArticulo.Imagen
            };

            await DataService.PostAsync<object>("api/gruposarticulos/rubros", request);
            DialogService.Close(true);
        }
        catch (Exception)
        {
            errorVisible = true;
        }
    }

    /// <summary>
    /// Closes with false so the caller can tell that nothing was saved.
    /// </summary>
    private void CancelButtonClick()
    {
        DialogService.Close(false);
    }

    // Modelo interno para el formulario
    public class RubroFormModel
    {
        /// <summary>
        /// Starts as zero unless a parameter seeded it or the user picked a group.
        /// </summary>
        public long IdGrupo { get; set; }
        /// <summary>
        /// Defaults to an empty string so the textbox binding never receives null.
        /// </summary>
        public string Nombre { get; set; } = "";
        /// <summary>
        /// Stays null until an upload or search sets it, and is sent as null when no image was
        /// chosen.
        /// </summary>
        public string? Imagen { get; set; }
    }
}
