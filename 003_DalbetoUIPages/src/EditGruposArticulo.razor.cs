/*
 * Renders an edit form for one article group, chosen by the id parameter, and saves it back
 * through the data service. The render tree is built by hand with RenderTreeBuilder. On
 * initialization the localization service is prepared, then LoadData fetches the group and copies
 * it into a mutable GrupoFormModel that the form inputs bind to. The image can be replaced by a
 * file upload, or by choosing a URL in a search dialog that the server turns into a stored image.
 * Both paths write the returned path into the model and into a display URL built by GetImageUrl.
 * Submitting sends a PUT and closes the hosting dialog with true, cancelling closes it with false,
 * and a save that throws shows an inline error alert.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using System.Linq.Expressions;
using System.Text.Json;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages
{
    /// <summary>
    /// Both save and cancel end by calling DialogService.Close with a bool, so the component is
    /// meant to be opened as a dialog whose caller reads that bool to know whether the group was
    /// saved.
    /// </summary>
    public class EditGruposArticulo : ComponentBase
    {
        /// <summary>
        /// Used in both the GET URL in LoadData and the PUT URL in FormSubmit; if it is left at its
        /// default of 0, both requests go to api/gruposarticulos/0.
        /// </summary>
        [Parameter]
        public long id { get; set; }

        [Inject] private ILocalizationService L { get; set; } = default!;
        [Inject] private NotificationService NotificationService { get; set; } = default!;
        [Inject] private DialogService DialogService { get; set; } = default!;
        [Inject] private IGlobalStateService GlobalState { get; set; } = default!;
        [Inject] private IDataService DataService { get; set; } = default!;

        /// <summary>
        /// Controls the danger alert at the top of the form. FormSubmit clears it at the start of
        /// each attempt and sets it only when the save throws.
        /// </summary>
        bool errorVisible;
        /// <summary>
        /// Starts as an empty model so the form has something to bind to before LoadData finishes.
        /// A successful load replaces the whole object rather than editing its fields.
        /// </summary>
        GrupoFormModel gruposArticulo = new GrupoFormModel();
        /// <summary>
        /// Display URL for the preview image. It stays empty until an image path has been resolved,
        /// and either an empty value or "sinimagen.png" hides the preview.
        /// </summary>
        string grupoImagenUrl = "";
        /// <summary>
        /// Prefix that GetImageUrl puts in front of relative image paths; absolute http paths are
        /// returned without it.
        /// </summary>
        private const string CdnUrl = "https://cdn.pos-images.example";

        /// <summary>
        /// The sequence numbers passed to each builder call are fixed literals so Blazor's diff can
        /// match frames between renders. Any new element needs new, unique, hard-coded numbers
        /// rather than computed ones.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenColumn>(0);
            builder.AddComponentParameter(1, "SizeMD", 12);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(columnBuilder =>
            {
                columnBuilder.OpenComponent<RadzenAlert>(3);
                columnBuilder.AddComponentParameter(4, "Shade", Shade.Lighter);
                columnBuilder.AddComponentParameter(5, "Variant", Variant.Flat);
                columnBuilder.AddComponentParameter(6, "Size", AlertSize.Small);
                columnBuilder.AddComponentParameter(7, "AlertStyle", AlertStyle.Danger);
                // Read on every render, so after FormSubmit sets errorVisible the next render of
                // the component shows the alert.
                columnBuilder.AddComponentParameter(8, "Visible", errorVisible);
                columnBuilder.AddAttribute(9, "ChildContent", (RenderFragment)(alertBuilder =>
                {
                    alertBuilder.AddContent(10, L.T("gruposArticulos.errorGuardar"));
                }));
                columnBuilder.CloseComponent();

                columnBuilder.OpenComponent<RadzenTemplateForm<GrupoFormModel>>(12);
                columnBuilder.AddComponentParameter(13, "Data", gruposArticulo);
                // The field is only ever assigned non-null models in this class, so the form is
                // shown from the first render onward.
                columnBuilder.AddComponentParameter(14, "Visible", gruposArticulo != null);
                // FormSubmit takes no arguments and reads the gruposArticulo field directly, so
                // the model the form passes to Submit is not used.
                columnBuilder.AddComponentParameter(15, "Submit", EventCallback.Factory.Create<GrupoFormModel>(this, new Func<Task>(FormSubmit)));
                columnBuilder.AddAttribute(16, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
                {
                    // Nombre
                    formBuilder.OpenComponent<RadzenRow>(17);
                    formBuilder.AddComponentParameter(18, "style", "margin-bottom: 1rem");
                    formBuilder.AddAttribute(19, "ChildContent", (RenderFragment)(rowBuilder =>
                    {
                        rowBuilder.OpenComponent<RadzenColumn>(20);
                        rowBuilder.AddComponentParameter(21, "SizeMD", 3);
                        rowBuilder.AddAttribute(22, "ChildContent", (RenderFragment)(labelBuilder =>
                        {
                            labelBuilder.OpenComponent<RadzenLabel>(23);
                            labelBuilder.AddComponentParameter(24, "Text", L.T("formularios.nombre"));
                            labelBuilder.AddComponentParameter(25, "Component", "nombre");
                            labelBuilder.AddComponentParameter(26, "style", "width: 100%");
                            labelBuilder.CloseComponent();
                        }));
                        rowBuilder.CloseComponent();

                        rowBuilder.OpenComponent<RadzenColumn>(28);
                        rowBuilder.AddComponentParameter(29, "SizeMD", 9);
                        rowBuilder.AddAttribute(30, "ChildContent", (RenderFragment)(inputBuilder =>
                        {
                            inputBuilder.OpenComponent<RadzenTextBox>(31);
                            inputBuilder.AddComponentParameter(32, "style", "display: block; width: 100%");
                            inputBuilder.AddComponentParameter(33, "Name", "nombre");
                            // Value, ValueChanged and ValueExpression together do what @bind-Value
                            // would do in markup. ValueExpression tells the form's EditContext
                            // which field the input edits, which validation uses.
                            inputBuilder.AddComponentParameter(34, "Value", gruposArticulo.Nombre);
                            inputBuilder.AddComponentParameter(35, "ValueChanged", EventCallback.Factory.Create<string>(this, value => gruposArticulo.Nombre = value));
                            inputBuilder.AddComponentParameter(36, "ValueExpression", (Expression<Func<string>>)(() => gruposArticulo.Nombre));
                            inputBuilder.CloseComponent();
                        }));
                        rowBuilder.CloseComponent();
                    }));
                    formBuilder.CloseComponent();

                    // Imagen
                    formBuilder.OpenComponent<RadzenRow>(38);
                    formBuilder.AddComponentParameter(39, "style", "margin-bottom: 1rem");
                    formBuilder.AddAttribute(40, "ChildContent", (RenderFragment)(rowBuilder =>
                    {
                        rowBuilder.OpenComponent<RadzenColumn>(41);
                        rowBuilder.AddComponentParameter(42, "SizeMD", 3);
                        rowBuilder.AddAttribute(43, "ChildContent", (RenderFragment)(labelBuilder =>
                        {
                            labelBuilder.OpenComponent<RadzenLabel>(44);
                            labelBuilder.AddComponentParameter(45, "Text", L.T("gruposArticulos.imagen"));
                            labelBuilder.AddComponentParameter(46, "Component", "imagen");
                            labelBuilder.AddComponentParameter(47, "style", "width: 100%");
                            labelBuilder.CloseComponent();
                        }));
                        rowBuilder.CloseComponent();

                        rowBuilder.OpenComponent<RadzenColumn>(49);
                        rowBuilder.AddComponentParameter(50, "SizeMD", 9);
                        rowBuilder.AddAttribute(51, "ChildContent", (RenderFragment)(imageBuilder =>
                        {
                            // GetImageUrl returns "sinimagen.png" when there is no image, and the
                            // field starts empty before loading. The preview is rendered only when
                            // neither of these holds.
                            if (!string.IsNullOrEmpty(grupoImagenUrl) && grupoImagenUrl != "sinimagen.png")
                            {
                                imageBuilder.OpenComponent<RadzenImage>(52);
                                imageBuilder.AddComponentParameter(53, "Style", "width: 191px; height: 160px; margin-bottom: 10px");
                                imageBuilder.AddComponentParameter(54, "Path", grupoImagenUrl);
                                imageBuilder.CloseComponent();
                            }

                            imageBuilder.OpenComponent<RadzenStack>(55);
                            imageBuilder.AddComponentParameter(56, "Orientation", Orientation.Horizontal);
                            imageBuilder.AddComponentParameter(57, "AlignItems", AlignItems.Center);
                            imageBuilder.AddComponentParameter(58, "Style", "margin-bottom: 10px");
                            imageBuilder.AddAttribute(59, "ChildContent", (RenderFragment)(stackBuilder =>
                            {
                                stackBuilder.OpenComponent<RadzenUpload>(60);
                                stackBuilder.AddComponentParameter(61, "Accept", "image/*");
                                // Complete and Error are wrapped as EventCallbacks bound to this
                                // component, so the handlers run in the component's context.
                                stackBuilder.AddComponentParameter(62, "Complete", EventCallback.Factory.Create<UploadCompleteEventArgs>(this, new Action<UploadCompleteEventArgs>(Upload0Complete)));
                                stackBuilder.AddComponentParameter(63, "Error", EventCallback.Factory.Create<UploadErrorEventArgs>(this, new Action<UploadErrorEventArgs>(Upload0Error)));
                                // The upload endpoint path includes the current user and company
                                // ids from global state. Upload0Complete expects its JSON reply to
                                // contain the stored path in a url or Url property.
                                stackBuilder.AddComponentParameter(64, "Url", $"upload/{GlobalState.UserId}/{GlobalState.EmpresaId}");
                                stackBuilder.AddComponentParameter(65, "ChooseText", L.T("gruposArticulos.seleccionarImagen"));
                                stackBuilder.CloseComponent();

                                stackBuilder.OpenComponent<RadzenButton>(67);
                                stackBuilder.AddComponentParameter(68, "ButtonStyle", ButtonStyle.Info);
                                stackBuilder.AddComponentParameter(69, "Variant", Variant.Flat);
                                stackBuilder.AddComponentParameter(70, "Shade", Shade.Lighter);
                                stackBuilder.AddComponentParameter(71, "Icon", "photo_camera");
                                // Opens the image search dialog; see BuscarImagenMlClick for how
                                // its chosen URL becomes the group's image.
                                stackBuilder.AddComponentParameter(72, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(BuscarImagenMlClick)));
                                stackBuilder.CloseComponent();
                            }));
                            imageBuilder.CloseComponent();
                        }));
                        rowBuilder.CloseComponent();
                    }));
                    formBuilder.CloseComponent();

                    // Destacado
                    formBuilder.OpenComponent<RadzenRow>(74);
                    formBuilder.AddComponentParameter(75, "style", "margin-bottom: 1rem");
                    formBuilder.AddAttribute(76, "ChildContent", (RenderFragment)(rowBuilder =>
                    {
                        rowBuilder.OpenComponent<RadzenColumn>(77);
                        rowBuilder.AddComponentParameter(78, "SizeMD", 3);
                        rowBuilder.AddAttribute(79, "ChildContent", (RenderFragment)(labelBuilder =>
                        {
                            labelBuilder.OpenComponent<RadzenLabel>(80);
                            labelBuilder.AddComponentParameter(81, "Text", L.T("gruposArticulos.destacado"));
                            labelBuilder.AddComponentParameter(82, "Component", "destacado");
                            labelBuilder.AddComponentParameter(83, "style", "width: 100%");
                            labelBuilder.CloseComponent();
                        }));
                        rowBuilder.CloseComponent();

                        rowBuilder.OpenComponent<RadzenColumn>(85);
                        rowBuilder.AddComponentParameter(86, "SizeMD", 9);
                        rowBuilder.AddAttribute(87, "ChildContent", (RenderFragment)(checkBuilder =>
                        {
                            checkBuilder.OpenComponent<RadzenCheckBox<bool>>(88);
                            checkBuilder.AddComponentParameter(89, "Name", "destacado");
                            // Same binding pattern as the name field, but over a bool for the
                            // featured flag.
                            checkBuilder.AddComponentParameter(90, "Value", gruposArticulo.Destacado);
                            checkBuilder.AddComponentParameter(91, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => gruposArticulo.Destacado = value));
                            checkBuilder.AddComponentParameter(92, "ValueExpression", (Expression<Func<bool>>)(() => gruposArticulo.Destacado));
                            checkBuilder.CloseComponent();
                        }));
                        rowBuilder.CloseComponent();
                    }));
                    formBuilder.CloseComponent();

                    // Internet
                    formBuilder.OpenComponent<RadzenRow>(94);
                    formBuilder.AddComponentParameter(95, "style", "margin-bottom: 1rem");
                    formBuilder.AddAttribute(96, "ChildContent", (RenderFragment)(rowBuilder =>
                    {
                        rowBuilder.OpenComponent<RadzenColumn>(97);
                        rowBuilder.AddComponentParameter(98, "SizeMD", 3);
                        rowBuilder.AddAttribute(99, "ChildContent", (RenderFragment)(labelBuilder =>
                        {
                            labelBuilder.OpenComponent<RadzenLabel>(100);
                            labelBuilder.AddComponentParameter(101, "Text", L.T("gruposArticulos.internet"));
                            labelBuilder.AddComponentParameter(102, "Component", "internet");
                            labelBuilder.AddComponentParameter(103, "style", "width: 100%");
                            labelBuilder.CloseComponent();
                        }));
                        rowBuilder.CloseComponent();

                        rowBuilder.OpenComponent<RadzenColumn>(105);
                        rowBuilder.AddComponentParameter(106, "SizeMD", 9);
                        rowBuilder.AddAttribute(107, "ChildContent", (RenderFragment)(checkBuilder =>
                        {
                            checkBuilder.OpenComponent<RadzenCheckBox<bool>>(108);
                            checkBuilder.AddComponentParameter(109, "Name", "internet");
                            checkBuilder.AddComponentParameter(110, "Value", gruposArticulo.Internet);
                            checkBuilder.AddComponentParameter(111, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => gruposArticulo.Internet = value));
                            checkBuilder.AddComponentParameter(112, "ValueExpression", (Expression<Func<bool>>)(() => gruposArticulo.Internet));
                            checkBuilder.CloseComponent();
                        }));
                        rowBuilder.CloseComponent();
                    }));
                    formBuilder.CloseComponent();

                    // Botones
                    formBuilder.OpenComponent<RadzenStack>(114);
                    formBuilder.AddComponentParameter(115, "Orientation", Orientation.Horizontal);
                    formBuilder.AddComponentParameter(116, "AlignItems", AlignItems.Center);
                    formBuilder.AddComponentParameter(117, "JustifyContent", JustifyContent.End);
                    formBuilder.AddComponentParameter(118, "Gap", "0.5rem");
                    formBuilder.AddAttribute(119, "ChildContent", (RenderFragment)(buttonsBuilder =>
                    {
                        buttonsBuilder.OpenComponent<RadzenButton>(120);
                        buttonsBuilder.AddComponentParameter(121, "ButtonStyle", ButtonStyle.Primary);
                        // Being a submit button, this routes through the template form's Submit
                        // callback, and so to FormSubmit, instead of a Click handler.
                        buttonsBuilder.AddComponentParameter(122, "ButtonType", ButtonType.Submit);
                        buttonsBuilder.AddComponentParameter(123, "Icon", "save");
                        buttonsBuilder.AddComponentParameter(124, "Text", L.T("botones.guardar"));
                        buttonsBuilder.AddComponentParameter(125, "Variant", Variant.Flat);
                        buttonsBuilder.CloseComponent();

                        buttonsBuilder.OpenComponent<RadzenButton>(127);
                        buttonsBuilder.AddComponentParameter(128, "ButtonStyle", ButtonStyle.Light);
                        buttonsBuilder.AddComponentParameter(129, "Text", L.T("common.cancelar"));
                        buttonsBuilder.AddComponentParameter(130, "Variant", Variant.Flat);
                        // Closes the dialog with false without sending anything, so edits made in
                        // the form are discarded.
                        buttonsBuilder.AddComponentParameter(131, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(CancelButtonClick)));
                        buttonsBuilder.CloseComponent();
                    }));
                    formBuilder.CloseComponent();
                }));
                columnBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Localization is initialized before LoadData, so the texts used by the load error
        /// notification are available when it is shown.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await L.InitializeAsync();
            await LoadData();
        }

        /// <summary>
        /// On a successful response with data, LoadData replaces the form model and computes the
        /// display URL. If Success is not true or Data is null, nothing changes, no message is
        /// shown and the form keeps the empty model. Only an exception produces the error
        /// notification.
        /// </summary>
        private async Task LoadData()
        {
            try
            {
                var response = await DataService.GetAsync<ApiResponse<GrupoArticuloDto>>($"api/gruposarticulos/{id}");
                if (response?.Success == true && response.Data != null)
                {
                    // The DTO's name and flags can be null, so they fall back to "" and false to
                    // fit the non-nullable form fields. Imagen is copied as is and may stay null.
                    gruposArticulo = new GrupoFormModel
                    {
                        Id = response.Data.Id,
                        Nombre = response.Data.Nombre ?? "",
                        Imagen = response.Data.Imagen,
                        Destacado = response.Data.Destacado ?? false,
                        Internet = response.Data.Internet ?? false
                    };

                    // Resolves the stored path into a displayable URL. For example, a null Imagen
                    // gives "sinimagen.png", which keeps the preview hidden.
                    grupoImagenUrl = GetImageUrl(gruposArticulo.Imagen);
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

        /// <summary>
        /// Reads the upload reply as JSON and looks for "url" first, then "Url"; the property
        /// lookup is case-sensitive. If neither exists or the value is empty, the image is left
        /// unchanged and no message is shown. A non-string value makes GetString throw, which ends
        /// in the error notification.
        /// </summary>
        private void Upload0Complete(UploadCompleteEventArgs args)
        {
            try
            {
                // The using declaration disposes the JsonDocument when the method ends, so root
                // and its elements must not be kept or used beyond this method.
                using var jsonDoc = args.JsonResponse;
                var root = jsonDoc.RootElement;
                string imagenPath = "";

                if (root.TryGetProperty("url", out var urlElement))
                {
                    imagenPath = urlElement.GetString() ?? "";
                }
                else if (root.TryGetProperty("Url", out var urlElement2))
                {
                    imagenPath = urlElement2.GetString() ?? "";
                }

                if (!string.IsNullOrEmpty(imagenPath))
                {
                    // The model keeps the raw server path, which is what FormSubmit sends, while
                    // grupoImagenUrl keeps the resolved URL that is only used for display.
                    gruposArticulo.Imagen = imagenPath;
                    grupoImagenUrl = GetImageUrl(imagenPath);
                    // Requests a re-render so the new preview appears.
                    StateHasChanged();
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
        /// Shows the localized upload error followed by the message the upload component reports,
        /// separated by a colon.
        /// </summary>
        private void Upload0Error(UploadErrorEventArgs args)
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = $"{L.T("gruposArticulos.errorSubirImagen")}: {args.Message}"
            });
        }

        /// <summary>
        /// GetImageUrl maps null, empty or "sinimagen.png" to "sinimagen.png" and returns anything
        /// starting with "http" unchanged. Otherwise it replaces each "//" with "/", adds a leading
        /// "/" if missing and prefixes CdnUrl. Example: "grupos//a.png" becomes "grupos/a.png",
        /// then "/grupos/a.png", then CdnUrl + "/grupos/a.png". Replace works on non-overlapping
        /// pairs, so "a///b" becomes "a//b".
        /// </summary>
        private string GetImageUrl(string? imagePath)
        {
            if (string.IsNullOrEmpty(imagePath) || imagePath == "sinimagen.png")
                return "sinimagen.png";

            if (imagePath.StartsWith("http"))
                return imagePath;

            var normalizedPath = imagePath.Replace("//", "/");
            if (!normalizedPath.StartsWith("/"))
                normalizedPath = "/" + normalizedPath;

            return $"{CdnUrl}{normalizedPath}";
        }

        /// <summary>
        /// Opens the BuscarImagenML dialog and waits for it to close. A string result is treated as
        /// the chosen image URL and sent to the server, which returns the path of the stored image.
        /// Any exception from the dialog or the POST shows a fixed error message.
        /// </summary>
        private async Task BuscarImagenMlClick()
        {
            try
            {
                var result = await DialogService.OpenAsync<BuscarImagenML>(
                    "Buscar imagen",
                    null,
                    new DialogOptions { Width = "700px", Height = "600px", Resizable = true, Draggable = true });

                // Closing the dialog without a string, or with an empty one, ends the method with
                // no request and no message.
                if (result is string urlImagen && !string.IsNullOrEmpty(urlImagen))
                {
                    var imageResult = await DataService.PostAsync<ApiResponse<ImagenResultDto>>(
                        "api/gruposarticulos/imagen-from-url",
                        new { Url = urlImagen });

                    // Only a successful response whose Data.Imagen is non-null changes the image.
                    // Any other response is ignored without feedback.
                    if (imageResult?.Success == true && imageResult.Data?.Imagen != null)
                    {
                        gruposArticulo.Imagen = imageResult.Data.Imagen;
                        grupoImagenUrl = GetImageUrl(imageResult.Data.Imagen);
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
                    Detail = "Error al procesar la imagen"
                });
            }
        }

        /// <summary>
        /// Copies the form model into an update DTO and sends it by PUT. The value PutAsync returns
        /// is not checked, so only an exception keeps the dialog open and shows the alert.
        /// Otherwise the dialog closes with true.
        /// </summary>
        async Task FormSubmit()
        {
            try
            {
                // Cleared first so an alert left from an earlier failed attempt disappears once
                // this attempt succeeds.
                errorVisible = false;

                var updateDto = new GrupoArticuloUpdateDto
                {
                    Id = gruposArticulo.Id,
                    Nombre = gruposArticulo.Nombre,
                    Imagen = gruposArticulo.Imagen,
                    Destacado = gruposArticulo.Destacado,
                    Internet = gruposArticulo.Internet
                };

                await DataService.PutAsync<object>($"api/gruposarticulos/{id}", updateDto);
                // Reached only if PutAsync did not throw, so the caller gets true only after the
                // request has completed.
                DialogService.Close(true);
            }
            catch (Exception)
            {
                // The dialog stays open with the user's edits intact, so the user can retry.
                errorVisible = true;
            }
        }

        void CancelButtonClick()
        {
            DialogService.Close(false);
        }

        /// <summary>
        /// Mutable target for the form bindings. Nombre and the two flags are non-nullable so the
        /// text box and checkboxes always have a value, while Imagen stays null when the group has
        /// no image.
        /// </summary>
        public class GrupoFormModel
        {
            public long Id { get; set; }
            public string Nombre { get; set; } = "";
            public string? Imagen { get; set; }
            public bool Destacado { get; set; }
            public bool Internet { get; set; }
        }

        /// <summary>
        /// Shape of the Data part of the imagen-from-url response; only Imagen is read, as the
        /// stored path of the new image.
        /// </summary>
        public class ImagenResultDto
        {
            public string? Imagen { get; set; }
        }
    }
}
