/*
 * Builds a profile-editing page at /editar-usuario by writing its render tree by hand with
 * RenderTreeBuilder instead of markup. On start it loads localization, checks a permission through
 * GlobalState and redirects when that fails, then fetches the profile and three lookup lists from
 * one GET endpoint and copies the current values into an update DTO. Every input binds to that
 * DTO, and submitting sends it back with PUT, then goes back in browser history on success. The
 * async handlers and the render code share the isLoading, isSaving, errorVisible and errorMessage
 * fields, which choose between progress bar, form, busy button and error alert.
 */
using System.Collections;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages
{
    [Route("/editar-usuario")]
    public class EditarUsuario : ComponentBase
    {
        /// <summary>
        /// The framework assigns these injected services before OnInitializedAsync runs, so
        /// default! only silences nullable warnings.
        /// </summary>
        [Inject] private IGlobalStateService GlobalState { get; set; } = default!;
        [Inject] private ILocalizationService L { get; set; } = default!;
        [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
        [Inject] private NotificationService NotificationService { get; set; } = default!;
        [Inject] private NavigationManager NavigationManager { get; set; } = default!;
        [Inject] private IDataService DataService { get; set; } = default!;

        /// <summary>
        /// Stays null until LoadData succeeds, and BuildContent emits the form only when it is set,
        /// so a failed load leaves just the error alert on screen.
        /// </summary>
        private UsuarioPerfilDto? usuario;
        /// <summary>
        /// Model of the form: LoadData replaces it with a copy of the profile, the input
        /// ValueChanged callbacks write into it, and FormSubmit sends this same instance.
        /// </summary>
        private UsuarioPerfilUpdateDto updateDto = new();
        /// <summary>
        /// These lists start empty so the dropdowns have data on every render; LoadData swaps in
        /// the server's lists.
        /// </summary>
        private List<ProvinciaDto> provincias = new();
        private List<TipoDocumentoDto> tiposDocumento = new();
        private List<TipoContribuyenteDto> tiposContribuyente = new();
        
        /// <summary>
        /// Starts true so the first render, which happens while OnInitializedAsync is still
        /// awaiting, shows the progress bar instead of an empty form.
        /// </summary>
        private bool isLoading = true;
        private bool isSaving = false;
        private bool errorVisible = false;
        private string errorMessage = "";

        /// <summary>
        /// Sequence numbers are fixed per source position so the renderer can diff between renders;
        /// each nested RenderFragment has its own sequence space, which is why the inner builders
        /// restart at 0.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, L.T("perfil.titulo"))));
            builder.CloseComponent();

            builder.OpenComponent<RadzenStack>(2);
            builder.AddAttribute(3, "JustifyContent", JustifyContent.Center);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<RadzenRow>(0);
                stack.AddAttribute(1, "Gap", "0");
                stack.AddAttribute(2, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenComponent<RadzenColumn>(0);
                    // BuildContent is passed as a method group and runs again on every render, so
                    // it always reads the current flags and DTO values.
                    row.AddAttribute(1, "ChildContent", (RenderFragment)BuildContent);
                    row.CloseComponent();
                }));
                stack.CloseComponent();

                stack.OpenComponent<RadzenText>(3);
                stack.AddAttribute(4, "Text", "Callano Gestion Online v.1.0.0, Copyright C 2023");
                stack.AddAttribute(5, "TextStyle", TextStyle.Caption);
                stack.AddAttribute(6, "TextAlign", TextAlign.Center);
                stack.AddAttribute(7, "Style", "width: 100%; margin-top: 20px");
                stack.AddAttribute(8, "TagName", TagName.P);
                stack.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// The alert is always emitted first, with Visible bound to errorVisible, so an error can
        /// show above either the progress bar or the form.
        /// </summary>
        private void BuildContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenAlert>(0);
            builder.AddAttribute(1, "Shade", Shade.Default);
            builder.AddAttribute(2, "Variant", Variant.Flat);
            builder.AddAttribute(3, "Size", AlertSize.Small);
            builder.AddAttribute(4, "AlertStyle", AlertStyle.Danger);
            builder.AddAttribute(5, "Visible", errorVisible);
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(alert => alert.AddContent(0, errorMessage)));
            builder.CloseComponent();

            if (isLoading)
            {
                builder.OpenComponent<RadzenProgressBar>(7);
                builder.AddAttribute(8, "Value", 100d);
                builder.AddAttribute(9, "ShowValue", false);
                builder.AddAttribute(10, "Mode", ProgressBarMode.Indeterminate);
                builder.CloseComponent();
                // Returning here keeps the form out of the tree while data is still loading.
                return;
            }

            if (usuario != null)
            {
                builder.OpenComponent<RadzenTemplateForm<UsuarioPerfilUpdateDto>>(11);
                builder.AddAttribute(12, "Data", updateDto);
                // This Create overload takes a handler with no argument, so FormSubmit ignores the
                // DTO the form passes and uses the updateDto field, which is the same object given
                // as Data.
                builder.AddAttribute(13, "Submit", EventCallback.Factory.Create<UsuarioPerfilUpdateDto>(this, FormSubmit));
                // The EditContext parameter is not used; the fields bind straight to updateDto.
                builder.AddAttribute(14, "ChildContent", (RenderFragment<EditContext>)(context => form =>
                {
                    // Each row gets its own outer sequence, 0 through 8, and AddFieldRow wraps it
                    // in a region, so the rows' inner sequence numbers do not collide.
                    AddFieldRow(form, 0, "formularios.nombre", "nombre",
                        TextBox("nombre", updateDto.Nombre, value => updateDto.Nombre = value, () => updateDto.Nombre));
                    AddFieldRow(form, 1, "perfil.direccion", "direccion",
                        TextBox("direccion", updateDto.Direccion, value => updateDto.Direccion = value, () => updateDto.Direccion));
                    AddFieldRow(form, 2, "perfil.localidad", "localidad",
                        TextBox("localidad", updateDto.Localidad, value => updateDto.Localidad = value, () => updateDto.Localidad));
                    // Unlike the other two dropdowns, the selected value here comes from each
                    // province's Numero property, and that value is stored in IdProvincia.
                    AddFieldRow(form, 3, "formularios.provincia", "Provincia",
                        DropDown(provincias, "Numero", "Provincia?", "id_provincia", updateDto.IdProvincia, value => updateDto.IdProvincia = value, () => updateDto.IdProvincia));
                    AddFieldRow(form, 4, "perfil.telefono", "telefono",
                        TextBox("telefono", updateDto.Telefono, value => updateDto.Telefono = value, () => updateDto.Telefono));
                    AddFieldRow(form, 5, "perfil.tipoDocumento", "TiposDocumento",
                        DropDown(tiposDocumento, "Id", "Tipo de Documento?", "id_tipo_documento", updateDto.IdTipoDocumento, value => updateDto.IdTipoDocumento = value, () => updateDto.IdTipoDocumento));
                    AddFieldRow(form, 6, "perfil.tipoContribuyente", "TiposContibuyente",
                        DropDown(tiposContribuyente, "Id", "Tipo de Contribuyente?", "id_tipo_responsable", updateDto.IdTipoResponsable, value => updateDto.IdTipoResponsable = value, () => updateDto.IdTipoResponsable));
                    // The document number uses an inline RadzenNumeric<long?> because neither
                    // helper covers numeric inputs; it repeats the same Value, ValueChanged and
                    // ValueExpression binding.
                    AddFieldRow(form, 7, "perfil.nroDocumento", "nro_documento", numeric =>
                    {
                        numeric.OpenComponent<RadzenNumeric<long?>>(0);
                        numeric.AddAttribute(1, "style", "display: block; width: 100%");
                        numeric.AddAttribute(2, "Name", "nro_documento");
                        numeric.AddAttribute(3, "Value", updateDto.NroDocumento);
                        numeric.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<long?>(this, value => updateDto.NroDocumento = value));
                        numeric.AddAttribute(5, "ValueExpression", (Expression<Func<long?>>)(() => updateDto.NroDocumento));
                        numeric.CloseComponent();
                    });
                    // Clave is not filled from the loaded profile, so this box starts with
                    // whatever value the new DTO holds for it, and the placeholder text tells the
                    // user what leaving it empty means.
                    AddFieldRow(form, 8, "perfil.nuevaClave", "clave", password =>
                    {
                        password.OpenComponent<RadzenPassword>(0);
                        password.AddAttribute(1, "style", "display: block; width: 100%");
                        password.AddAttribute(2, "Name", "clave");
                        password.AddAttribute(3, "Placeholder", L.T("perfil.dejarVacio"));
                        password.AddAttribute(4, "Value", updateDto.Clave);
                        password.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create<string>(this, value => updateDto.Clave = value));
                        password.AddAttribute(6, "ValueExpression", (Expression<Func<string>>)(() => updateDto.Clave));
                        password.CloseComponent();
                    });

                    // Sequence 9 follows the nine field rows; because those rows are regions, the
                    // numbers 9 to 14 used here do not clash with theirs.
                    form.OpenComponent<RadzenStack>(9);
                    form.AddAttribute(10, "Orientation", Orientation.Horizontal);
                    form.AddAttribute(11, "AlignItems", AlignItems.Center);
                    form.AddAttribute(12, "JustifyContent", JustifyContent.End);
                    form.AddAttribute(13, "Gap", "0.5rem");
                    form.AddAttribute(14, "ChildContent", (RenderFragment)(buttons =>
                    {
                        buttons.OpenComponent<RadzenButton>(0);
                        buttons.AddAttribute(1, "ButtonStyle", ButtonStyle.Primary);
                        // A submit-type button triggers the form's Submit, and IsBusy follows
                        // isSaving so the button shows BusyText while the PUT is running.
                        buttons.AddAttribute(2, "ButtonType", ButtonType.Submit);
                        buttons.AddAttribute(3, "Icon", "save");
                        buttons.AddAttribute(4, "Text", L.T("botones.guardar"));
                        buttons.AddAttribute(5, "Variant", Variant.Flat);
                        buttons.AddAttribute(6, "IsBusy", isSaving);
                        buttons.AddAttribute(7, "BusyText", L.T("botones.guardando"));
                        buttons.CloseComponent();

                        buttons.OpenComponent<RadzenButton>(8);
                        buttons.AddAttribute(9, "ButtonStyle", ButtonStyle.Light);
                        buttons.AddAttribute(10, "Text", L.T("common.cancelar"));
                        buttons.AddAttribute(11, "Variant", Variant.Flat);
                        // Cancel is a plain button, not a submit, so it leaves without sending
                        // anything.
                        buttons.AddAttribute(12, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelButtonClick));
                        buttons.CloseComponent();
                    }));
                    form.CloseComponent();
                }));
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// OpenRegion(sequence) gives the row's internal sequence numbers their own scope, so
        /// callers can reuse this helper many times in one fragment. The label column takes 3 and
        /// the input column 9 of the 12 medium-grid columns.
        /// </summary>
        private void AddFieldRow(RenderTreeBuilder builder, int sequence, string labelKey, string component, RenderFragment input)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<RadzenRow>(0);
            builder.AddAttribute(1, "style", "margin-bottom: 1rem");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenColumn>(0);
                row.AddAttribute(1, "SizeMD", (int?)3);
                row.AddAttribute(2, "ChildContent", (RenderFragment)(column =>
                {
                    column.OpenComponent<RadzenLabel>(0);
                    column.AddAttribute(1, "Text", L.T(labelKey));
                    column.AddAttribute(2, "Component", component);
                    column.AddAttribute(3, "style", "width: 100%");
                    column.CloseComponent();
                }));
                row.CloseComponent();

                row.OpenComponent<RadzenColumn>(3);
                row.AddAttribute(4, "SizeMD", (int?)9);
                row.AddAttribute(5, "ChildContent", input);
                row.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        private RenderFragment TextBox(string name, string value, Action<string> setter, Expression<Func<string>> expression) => builder =>
        {
            builder.OpenComponent<RadzenTextBox>(0);
            builder.AddAttribute(1, "style", "display: block; width: 100%");
            builder.AddAttribute(2, "Name", name);
            builder.AddAttribute(3, "Value", value);
            builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<string>(this, setter));
            builder.AddAttribute(5, "ValueExpression", expression);
            builder.CloseComponent();
        };

        /// <summary>
        /// TextProperty is fixed to "Nombre", so each item passed in is shown by its Nombre
        /// property, while valueProperty picks the value that is stored. AllowClear lets the user
        /// set the value back to null.
        /// </summary>
        private RenderFragment DropDown(IEnumerable data, string valueProperty, string placeholder, string name, long? value, Action<long?> setter, Expression<Func<long?>> expression) => builder =>
        {
            builder.OpenComponent<RadzenDropDown<long?>>(0);
            builder.AddAttribute(1, "Data", data);
            builder.AddAttribute(2, "TextProperty", "Nombre");
            builder.AddAttribute(3, "ValueProperty", valueProperty);
            builder.AddAttribute(4, "AllowClear", true);
            builder.AddAttribute(5, "Placeholder", placeholder);
            builder.AddAttribute(6, "style", "display: block; width: 100%");
            builder.AddAttribute(7, "Name", name);
            builder.AddAttribute(8, "Value", value);
            builder.AddAttribute(9, "ValueChanged", EventCallback.Factory.Create<long?>(this, setter));
            builder.AddAttribute(10, "ValueExpression", expression);
            builder.CloseComponent();
        };

        /// <summary>
        /// Localization is initialized first so L.T returns text, and the permission check comes
        /// before LoadData so a user without permission is redirected without the GET being sent.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await L.InitializeAsync();

            if (!GlobalState.TienePermiso("Modificar configuraciones del sistema"))
            {
                NavigationManager.NavigateTo("/no-autorizado", false);
                return;
            }

            await LoadData();
        }

        private async Task LoadData()
        {
            try
            {
                isLoading = true;
                errorVisible = false;

                // One call returns the profile together with the province, document-type and
                // contributor-type lists.
                var response = await DataService.GetAsync<ApiResponse<PerfilDataDto>>("api/usuario-perfil");
                // A null response, Success not true, or null Data all count as failure, and
                // usuario then stays null.
                if (response?.Success == true && response.Data != null)
                {
                    usuario = response.Data.Usuario;
                    provincias = response.Data.Provincias;
                    tiposDocumento = response.Data.TiposDocumento;
                    tiposContribuyente = response.Data.TiposContribuyente;

                    // Inicializar el DTO de actualización con los valores actuales
                    if (usuario != null)
                    {
                        // A new instance is built rather than the old one being changed; Clave is
                        // left out of the copy, so it keeps the new DTO's value until the user
                        // types one.
                        updateDto = new UsuarioPerfilUpdateDto
                        {
                            Nombre = usuario.Nombre,
                            Direccion = usuario.Direccion,
                            Localidad = usuario.Localidad,
                            IdProvincia = usuario.IdProvincia,
                            Telefono = usuario.Telefono,
                            IdTipoDocumento = usuario.IdTipoDocumento,
                            NroDocumento = usuario.NroDocumento,
                            IdTipoResponsable = usuario.IdTipoResponsable
                        };
                    }
                }
                else
                {
                    errorVisible = true;
                    // The server's error text is preferred, and the localized message is used only
                    // when the response or its Error is null.
                    errorMessage = response?.Error ?? L.T("perfil.errorCargar");
                }
            }
            catch (Exception)
            {
                // Any exception, such as a network or deserialization error, shows the same
                // generic message, and its details are dropped.
                errorVisible = true;
                errorMessage = L.T("perfil.errorCargar");
            }
            finally
            {
                // Clearing isLoading in finally lets the next render move past the progress bar
                // whether the load succeeded or not.
                isLoading = false;
            }
        }

        /// <summary>
        /// isSaving is set before the first await, so the render that follows it shows the busy
        /// button during the PUT. On failure the page stays and updateDto keeps the user's edits,
        /// so the form can be submitted again.
        /// </summary>
        private async Task FormSubmit()
        {
            try
            {
                isSaving = true;
                errorVisible = false;

                var response = await DataService.PutAsync<ApiResponse>("api/usuario-perfil", updateDto);
                if (response?.Success == true)
                {
                    // The success toast lasts 4000 ms and is raised before navigating away.
                    NotificationService.Notify(new NotificationMessage
                    {
                        Severity = NotificationSeverity.Info,
                        Summary = L.T("common.info"),
                        Detail = L.T("perfil.datosModificados"),
                        Duration = 4000
                    });

                    // Going back in browser history returns to whatever page came before, rather
                    // than to a fixed route.
                    await JSRuntime.InvokeVoidAsync("window.history.back");
                }
                else
                {
                    errorVisible = true;
                    errorMessage = response?.Error ?? L.T("perfil.errorActualizar");
                }
            }
            catch (Exception)
            {
                errorVisible = true;
                errorMessage = L.T("perfil.errorActualizar");
            }
            finally
            {
                // Resetting isSaving in finally re-enables the save button after both success and
                // failure.
                isSaving = false;
            }
        }

        /// <summary>
        /// Cancel just goes back in history; the edits lived only in updateDto and are lost.
        /// </summary>
        private async Task CancelButtonClick()
        {
            await JSRuntime.InvokeVoidAsync("window.history.back");
        }
    }
}
