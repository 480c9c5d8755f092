/*
 * Renders and runs an edit form for one rubro record, built directly with RenderTreeBuilder from
 * Radzen components. On initialization it loads the localized texts, loads the record named by the
 * id parameter into a local form model, and loads the group list for the dropdown. An image
 * reaches the model in one of two ways: a direct upload, or a URL picked in a search dialog that
 * the server then processes. Both store the raw path in the model and a resolved preview URL in a
 * separate field. Saving sends a PUT built from the model and closes the hosting dialog with true;
 * cancel closes it with false.
 */
using Radzen;
using Radzen.Blazor;
using Microsoft.AspNetCore.Components;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Text.Json;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Dalbeto.UI.Services;
using Dalbeto.Shared.Models.DTOs;

namespace Dalbeto.UI.Pages
{
    public class EditRubrosArticulo : ComponentBase
    {
        /// <summary>
        /// Every visible text and most notification texts go through L.T keys, so
        /// OnInitializedAsync initializes it before anything is loaded.
        /// </summary>
        [Inject]
        private ILocalizationService L { get; set; } = default!;

        [Inject]
        NotificationService NotificationService { get; set; } = default!;

        [Inject]
        DialogService DialogService { get; set; } = default!;

        [Inject]
        private IGlobalStateService GlobalState { get; set; } = default!;

        [Inject]
        private IDataService DataService { get; set; } = default!;

        /// <summary>
        /// Used both to GET the record and as the route of the PUT in FormSubmit; the PUT takes
        /// this value, not the model's Id.
        /// </summary>
        [Parameter]
        public long id { get; set; }

        /// <summary>
        /// Bound to the danger alert. FormSubmit resets it at the start of each save and sets it to
        /// true only when that save throws.
        /// </summary>
        private bool errorVisible;
        /// <summary>
        /// LoadData replaces this instance entirely. If loading fails or returns nothing, this
        /// initial instance stays, with zero ids and an empty name.
        /// </summary>
        private RubroFormModel rubrosArticulo = new RubroFormModel();
        private List<GrupoArticuloDto> gruposArticulos = new List<GrupoArticuloDto>();
        /// <summary>
        /// The preview path, kept apart from the model's Imagen. Imagen holds what is sent to the
        /// server, and this holds the URL that GetImageUrl resolves from it. It stays empty, so no
        /// image shows, until a load or an image selection sets it.
        /// </summary>
        private string rubroImagenUrl = "";
        /// <summary>
        /// Prefix that GetImageUrl puts before relative image paths.
        /// </summary>
        private const string CdnUrl = "https://cdn.catalogo.example";

        /// <summary>
        /// Flat form state bound by the inputs. An IdGrupo of 0 stands for no group, because
        /// LoadData maps a null group to 0.
        /// </summary>
        public class RubroFormModel
        {
            public long Id { get; set; }
            public long IdGrupo { get; set; }
            public string? Imagen { get; set; }
            public string Nombre { get; set; } = "";
        }

        /// <summary>
        /// Shape of the Data returned by the imagen-from-url endpoint; only Imagen is read.
        /// </summary>
        public class ImagenResultDto
        {
            public string? Imagen { get; set; }
        }

        // Property to check if IdGrupo has a value for disabling the dropdown
        private bool hasIdGrupoValue => rubrosArticulo.IdGrupo > 0;

        /// <summary>
        /// Sequence numbers are literal constants so Blazor's diff can match frames between
        /// renders. They increase within each fragment, gaps are allowed, and any new element needs
        /// its own number rather than a reused one. The tree is one column holding the error alert
        /// and the template form, which has name, group and image rows and then the action buttons.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenColumn>(0);
            builder.AddAttribute(1, "SizeMD", (int?)12);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<RadzenAlert>(3);
                column.AddAttribute(4, "Shade", Shade.Lighter);
                column.AddAttribute(5, "Variant", Variant.Flat);
                column.AddAttribute(6, "Size", AlertSize.Small);
                column.AddAttribute(7, "AlertStyle", AlertStyle.Danger);
                // The alert always shows the same save-error key, whatever exception FormSubmit
                // caught.
                column.AddAttribute(8, "Visible", errorVisible);
                column.AddAttribute(9, "ChildContent", (RenderFragment)(alert =>
                {
                    alert.AddContent(10, L.T("gruposArticulos.errorGuardar"));
                }));
                column.CloseComponent();

                column.OpenComponent<RadzenTemplateForm<RubroFormModel>>(12);
                column.AddAttribute(13, "Data", rubrosArticulo);
                column.AddAttribute(14, "Visible", rubrosArticulo != null);
                // FormSubmit takes no arguments, so it is wrapped as a Func<Task> and the
                // submitted model is ignored; it reads the component field instead.
                column.AddAttribute(15, "Submit", EventCallback.Factory.Create<RubroFormModel>(this, new Func<Task>(FormSubmit)));
                column.AddAttribute(16, "ChildContent", (RenderFragment<EditContext>)(context => form =>
                {
                    form.OpenComponent<RadzenRow>(17);
                    form.AddAttribute(18, "style", "margin-bottom: 1rem");
                    form.AddAttribute(19, "ChildContent", (RenderFragment)(row =>
                    {
                        row.OpenComponent<RadzenColumn>(20);
                        row.AddAttribute(21, "SizeMD", (int?)3);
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
                        row.AddAttribute(29, "SizeMD", (int?)9);
                        row.AddAttribute(30, "ChildContent", (RenderFragment)(cell =>
                        {
                            cell.OpenComponent<RadzenTextBox>(31);
                            cell.AddAttribute(32, "style", "display: block; width: 100%");
                            cell.AddAttribute(33, "Name", "nombre");
                            // Value, ValueChanged and ValueExpression together form the two-way
                            // binding. ValueExpression lets the form's EditContext identify the
                            // field being edited.
                            cell.AddAttribute(34, "Value", rubrosArticulo.Nombre);
                            cell.AddAttribute(35, "ValueChanged", EventCallback.Factory.Create<string>(this, value => rubrosArticulo.Nombre = value));
                            cell.AddAttribute(36, "ValueExpression", (Expression<Func<string>>)(() => rubrosArticulo.Nombre));
                            cell.CloseComponent();
                        }));
                        row.CloseComponent();
                    }));
                    form.CloseComponent();

                    form.OpenComponent<RadzenRow>(38);
                    form.AddAttribute(39, "style", "margin-bottom: 1rem");
                    form.AddAttribute(40, "ChildContent", (RenderFragment)(row =>
                    {
                        row.OpenComponent<RadzenColumn>(41);
                        row.AddAttribute(42, "SizeMD", (int?)3);
                        row.AddAttribute(43, "ChildContent", (RenderFragment)(cell =>
                        {
                            cell.OpenComponent<RadzenLabel>(44);
                            cell.AddAttribute(45, "Text", L.T("articulos.grupo"));
                            cell.AddAttribute(46, "Component", "GruposArticulo");
                            cell.AddAttribute(47, "style", "width: 100%");
                            cell.CloseComponent();
                        }));
                        row.CloseComponent();

                        row.OpenComponent<RadzenColumn>(49);
                        row.AddAttribute(50, "SizeMD", (int?)9);
                        row.AddAttribute(51, "ChildContent", (RenderFragment)(cell =>
                        {
                            cell.OpenComponent<RadzenDropDown<long>>(52);
                            cell.AddAttribute(53, "Data", gruposArticulos);
                            cell.AddAttribute(54, "TextProperty", "Nombre");
                            cell.AddAttribute(55, "ValueProperty", "Id");
                            cell.AddAttribute(56, "AllowClear", true);
                            // Disabled whenever the loaded model already has a group. A rubro
                            // loaded with group 5 shows that group locked, while one whose group
                            // was null, mapped to 0, can still pick one.
                            cell.AddAttribute(57, "Disabled", hasIdGrupoValue);
                            cell.AddAttribute(58, "Placeholder", L.T("gruposArticulos.seleccionarGrupo"));
                            cell.AddAttribute(59, "style", "display: block; width: 100%");
                            cell.AddAttribute(60, "Name", "id_grupo");
                            cell.AddAttribute(61, "AllowFiltering", false);
                            cell.AddAttribute(62, "Value", rubrosArticulo.IdGrupo);
                            // ValueProperty "Id" makes the dropdown values group Ids, so this
                            // writes the chosen Id straight into the model.
                            cell.AddAttribute(63, "ValueChanged", EventCallback.Factory.Create<long>(this, value => rubrosArticulo.IdGrupo = value));
                            cell.AddAttribute(64, "ValueExpression", (Expression<Func<long>>)(() => rubrosArticulo.IdGrupo));
                            cell.CloseComponent();
                        }));
                        row.CloseComponent();
                    }));
                    form.CloseComponent();

                    form.OpenComponent<RadzenRow>(66);
                    form.AddAttribute(67, "style", "margin-bottom: 1rem");
                    form.AddAttribute(68, "ChildContent", (RenderFragment)(row =>
                    {
                        row.OpenComponent<RadzenColumn>(69);
                        row.AddAttribute(70, "SizeMD", (int?)3);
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
                        row.AddAttribute(78, "SizeMD", (int?)9);
                        row.AddAttribute(79, "ChildContent", (RenderFragment)(cell =>
                        {
                            // The image appears only when the preview holds a real path; both the
                            // empty initial value and the placeholder literal skip it. Because its
                            // sequence numbers are fixed, showing or hiding this branch adds or
                            // removes those frames cleanly.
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
                                stack.OpenComponent<RadzenUpload>(88);
                                stack.AddAttribute(89, "Accept", "image/*");
                                // Upload completion parses the server reply, and upload failure
                                // only shows a notification.
                                stack.AddAttribute(90, "Complete", EventCallback.Factory.Create<UploadCompleteEventArgs>(this, Upload0Complete));
                                stack.AddAttribute(91, "Error", EventCallback.Factory.Create<UploadErrorEventArgs>(this, Upload0Error));
                                // The upload endpoint is built on every render from the current
                                // user and company ids in GlobalState.
                                stack.AddAttribute(92, "Url", $"upload/{GlobalState.UserId}/{GlobalState.EmpresaId}");
                                stack.AddAttribute(93, "ChooseText", L.T("gruposArticulos.seleccionarImagen"));
                                stack.CloseComponent();

                                stack.OpenComponent<RadzenButton>(95);
                                stack.AddAttribute(96, "ButtonStyle", ButtonStyle.Info);
                                stack.AddAttribute(97, "Variant", Variant.Flat);
                                stack.AddAttribute(98, "Shade", Shade.Lighter);
                                stack.AddAttribute(99, "Icon", "photo_camera");
                                // Opens the image search dialog instead of uploading a file.
                                stack.AddAttribute(100, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(BuscarImagenMlClick)));
                                stack.CloseComponent();
                            }));
                            cell.CloseComponent();
                        }));
                        row.CloseComponent();
                    }));
                    form.CloseComponent();

                    form.OpenComponent<RadzenStack>(102);
                    form.AddAttribute(103, "Orientation", Orientation.Horizontal);
                    form.AddAttribute(104, "AlignItems", AlignItems.Center);
                    form.AddAttribute(105, "JustifyContent", JustifyContent.End);
                    form.AddAttribute(106, "Gap", "0.5rem");
                    form.AddAttribute(107, "ChildContent", (RenderFragment)(buttons =>
                    {
                        buttons.OpenComponent<RadzenButton>(108);
                        buttons.AddAttribute(109, "ButtonStyle", ButtonStyle.Primary);
                        // As a Submit-type button, it triggers the form's Submit callback rather
                        // than a Click handler of its own.
                        buttons.AddAttribute(110, "ButtonType", ButtonType.Submit);
                        buttons.AddAttribute(111, "Icon", "save");
                        buttons.AddAttribute(112, "Text", L.T("botones.guardar"));
                        buttons.AddAttribute(113, "Variant", Variant.Flat);
                        buttons.CloseComponent();

                        buttons.OpenComponent<RadzenButton>(115);
                        buttons.AddAttribute(116, "ButtonStyle", ButtonStyle.Light);
                        buttons.AddAttribute(117, "Text", L.T("common.cancelar"));
                        buttons.AddAttribute(118, "Variant", Variant.Flat);
                        // Leaves the record untouched and closes the dialog with false.
                        buttons.AddAttribute(119, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(CancelButtonClick)));
                        buttons.CloseComponent();
                    }));
                    form.CloseComponent();
                }));
                column.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// The calls run strictly one after another. Localization comes first so later texts
        /// resolve, and the group request starts only after the record load has finished or failed.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await L.InitializeAsync();
            await LoadData();
            await LoadGrupos();
        }

        private async Task LoadData()
        {
            try
            {
                var response = await DataService.GetAsync<ApiResponse<RubroArticuloDto>>($"api/gruposarticulos/rubros/{id}");
                // An unsuccessful or empty response leaves the model as it was and shows no
                // message; only an exception produces a notification.
                if (response?.Success == true && response.Data != null)
                {
                    // A null group becomes 0 and a null name becomes an empty string, so the bound
                    // inputs never receive null. Imagen is kept raw.
                    rubrosArticulo = new RubroFormModel
                    {
                        Id = response.Data.Id,
                        IdGrupo = response.Data.IdGrupo ?? 0,
                        Nombre = response.Data.Nombre ?? "",
                        Imagen = response.Data.Imagen
                    };
                    // Builds the preview from the stored path, e.g. "img/a.png" becomes CdnUrl +
                    // "/img/a.png".
                    rubroImagenUrl = GetImageUrl(rubrosArticulo.Imagen);
                }
            }
            catch (Exception)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("common.error"),
                    Detail = L.T("gruposArticulos.errorCargar")
                });
            }
        }

        private async Task LoadGrupos()
        {
            try
            {
                // A null result becomes an empty list. Exceptions are swallowed and leave the
                // previous list in place, so the dropdown simply has no options.
                var gruposList = await DataService.GetAsync<List<GrupoArticuloDto>>("api/gruposarticulos");
                gruposArticulos = gruposList ?? new List<GrupoArticuloDto>();
            }
            catch
            {
                // Silently handle errors when loading groups
            }
        }

        /// <summary>
        /// Reads the upload endpoint's JSON reply and takes the "url" property, falling back to
        /// "Url"; the first match wins. For {"url":"img/a.png"}, Imagen becomes "img/a.png" and the
        /// preview becomes CdnUrl + "/img/a.png". A missing or empty property changes nothing and
        /// shows no message.
        /// </summary>
        private void Upload0Complete(UploadCompleteEventArgs args)
        {
            try
            {
                // Parse JSON response
                using var jsonDoc = args.JsonResponse;
                // The document is disposed when the method ends, so neither root nor its elements
                // may be kept beyond this handler.
                var root = jsonDoc.RootElement;
                
                string imagePath = "";
                if (root.TryGetProperty("url", out JsonElement urlElement))
                {
                    // GetString throws if the property is not a JSON string, which sends control
                    // to the catch block; a JSON null becomes an empty string.
                    imagePath = urlElement.GetString() ?? "";
                }
                else if (root.TryGetProperty("Url", out JsonElement urlElementCap))
                {
                    imagePath = urlElementCap.GetString() ?? "";
                }
                
                if (!string.IsNullOrEmpty(imagePath))
                {
                    // Set the image path in the form
                    rubrosArticulo.Imagen = imagePath;
                    // Update the preview
                    rubroImagenUrl = GetImageUrl(imagePath);
                    // Requests a re-render so the new preview appears.
                    StateHasChanged();
                }
            }
            catch (Exception)
            {
                // Any parsing failure ends here; the model and the preview keep their earlier
                // values.
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("common.error"),
                    Detail = L.T("gruposArticulos.errorProcesarImagen")
                });
            }
        }

        private void Upload0Error(UploadErrorEventArgs args)
        {
            // The upload component's own error message is appended after the localized text.
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("gruposArticulos.errorSubirImagen") + ": " + args.Message
            });
        }

        /// <summary>
        /// Opens the search dialog, takes the URL it closes with and asks the server to download
        /// it. The server's stored path then replaces the model's image and the preview.
        /// </summary>
        private async Task BuscarImagenMlClick()
        {
            try
            {
                // OpenAsync completes only when the dialog closes, and it returns whatever value
                // the dialog closed with.
                var url = await DialogService.OpenAsync<BuscarImagenML>("Buscar imagen",
                       null,
                       new DialogOptions() { Width = "700px", Height = "600px", Resizable = true, Draggable = true });
                
                // Si se seleccionó una imagen
                var selectedUrl = url as string;
                // The "as string" cast yields null for a cancelled dialog or a non-string result,
                // and a null or empty result skips the request entirely.
                if (selectedUrl != null && !string.IsNullOrEmpty(selectedUrl))
                {
                    // Enviar la URL al servidor para que la descargue y procese
                    var result = await DataService.PostAsync<ApiResponse<ImagenResultDto>>("api/gruposarticulos/imagen-from-url", new { Url = selectedUrl });
                    
                    // An unsuccessful result, or one without Imagen, is ignored silently; only
                    // exceptions notify.
                    if (result?.Success == true)
                    {
                        if (result.Data?.Imagen != null)
                        {
                            // Set the image path in the form
                            rubrosArticulo.Imagen = result.Data.Imagen;
                            
                            // Update the preview
                            rubroImagenUrl = GetImageUrl(result.Data.Imagen);
                            StateHasChanged();
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Unlike the other notifications, this detail is a fixed text, not a localized
                // key.
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("common.error"),
                    Detail = "Error al procesar la imagen"
                });
            }
        }

        /// <summary>
        /// Turns a stored image path into a displayable URL. Null, empty or the placeholder literal
        /// all return the placeholder; absolute URLs pass through unchanged; relative paths get a
        /// leading slash and the CDN prefix.
        /// </summary>
        private string GetImageUrl(string? imagePath)
        {
            if (string.IsNullOrEmpty(imagePath) || imagePath == "sinimagen.png")
            {
                // Returning the placeholder here is what lets the check in BuildRenderTree hide
                // the image.
                return "sinimagen.png";
            }

            // If it's already a full URL, return it as is
            if (imagePath.StartsWith("http"))
            {
                return imagePath;
            }

            // Convert relative path to full CDN URL
            // Just remove double slashes if they exist
            var normalizedPath = imagePath.Replace("//", "/");
            if (!normalizedPath.StartsWith("/"))
            {
                // Ensures exactly one slash sits between CdnUrl and the path: "img/a.png" becomes
                // "/img/a.png".
                normalizedPath = "/" + normalizedPath;
            }
            
            return $"{CdnUrl}{normalizedPath}";
        }

        async Task FormSubmit()
        {
            try
            {
                // Hides any alert left from an earlier failed save before this attempt.
                errorVisible = false;
                // Built from the component's model, not from the form callback's argument.
                var updateRequest = new RubroArticuloUpdateDto
                {
                    Id = rubrosArticulo.Id,
                    IdGrupo = rubrosArticulo.IdGrupo,
                    Nombre = rubrosArticulo.Nombre,
                    Imagen = rubrosArticulo.Imagen
                };
                
                // The response is ignored. Any exception thrown by the call lands in the catch
                // block, which keeps the dialog open and shows the alert.
                await DataService.PutAsync<object>($"api/gruposarticulos/rubros/{id}", updateRequest);
                // Reached only after PutAsync returns without throwing, so the opener receives
                // true only for a completed save.
                DialogService.Close(true);
            }
            catch (Exception)
            {
                errorVisible = true;
            }
        }

        void CancelButtonClick()
        {
            // Closes with false and sends nothing, so edits made in the form are dropped.
            DialogService.Close(false);
        }
    }
}
