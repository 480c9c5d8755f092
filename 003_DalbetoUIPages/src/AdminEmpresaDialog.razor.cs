/*
 * Shows a Radzen dialog that creates or edits a company attached to a user, building its whole
 * layout in C# render-tree code rather than markup. BuildRenderTree wraps a template form around
 * Empresa, and BuildFormulario lays out labeled editors through the static Fila, Columna and Campo
 * helpers and the generic Editor, whose setters write straight into Empresa's properties. On
 * submit, GuardarEmpresa posts a create DTO when IsNew is set or puts the edited object otherwise,
 * then closes the dialog with true. Cancel closes it with false. The status switch lives in
 * bajaSwitch and is copied into Empresa.Baja only on update.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages;

public class AdminEmpresaDialog : ComponentBase
{
    [Inject] private ILocalizationService L { get; set; } = default!;
    [Inject] private NotificationService NotificationService { get; set; } = default!;
    [Inject] private DialogService DialogService { get; set; } = default!;
    [Inject] private IDataService DataService { get; set; } = default!;

    /// <summary>
    /// Goes into the route of both the create and the update request.
    /// </summary>
    [Parameter] public long UsuarioId { get; set; }
    /// <summary>
    /// Decides whether the status row is shown and whether saving uses POST or PUT.
    /// </summary>
    [Parameter] public bool IsNew { get; set; }
    /// <summary>
    /// The form's model; every editor's setter assigns into this instance as the user types.
    /// </summary>
    [Parameter] public EmpresaUsuarioAdminDto Empresa { get; set; } = new();

    /// <summary>
    /// Feeds the save button's IsBusy; set at the start of GuardarEmpresa and cleared in its
    /// finally block.
    /// </summary>
    private bool isSaving;
    /// <summary>
    /// Working copy of the company's status, seeded from Empresa.Baja with null read as false.
    /// </summary>
    private bool bajaSwitch;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenTemplateForm<EmpresaUsuarioAdminDto>>(0);
        builder.AddComponentParameter(1, "Data", Empresa);
        builder.AddComponentParameter(2, "Submit", EventCallback.Factory.Create<EmpresaUsuarioAdminDto>(this, GuardarEmpresa));
        // The form's EditContext is ignored; the lambda just returns BuildFormulario as the
        // content fragment.
        builder.AddAttribute(3, "ChildContent", (RenderFragment<EditContext>)(context => BuildFormulario));
        builder.CloseComponent();
    }

    private void BuildFormulario(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenStack>(0);
        builder.AddComponentParameter(1, "Gap", "1rem");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(contenido =>
        {
            // Each label's Component value equals its editor's Name, so the label is tied to that
            // input.
            contenido.AddContent(0, Fila(
                Columna(Campo(L.T("formularios.nombre"), "nombre",
                    Editor<RadzenTextBox, string>("nombre", Empresa.Nombre, v => Empresa.Nombre = v, () => Empresa.Nombre))),
                Columna(Campo(L.T("empresa.razonSocial"), "razonSocial",
                    Editor<RadzenTextBox, string>("razonSocial", Empresa.RazonSocial, v => Empresa.RazonSocial = v, () => Empresa.RazonSocial)))));

            contenido.AddContent(1, Fila(
                Columna(Campo(L.T("empresa.cuit"), "cuit",
                    Editor<RadzenNumeric<long?>, long?>("cuit", Empresa.Cuit, v => Empresa.Cuit = v, () => Empresa.Cuit))),
                Columna(Campo(L.T("formularios.email"), "email",
                    Editor<RadzenTextBox, string>("email", Empresa.Email, v => Empresa.Email = v, () => Empresa.Email)))));

            contenido.AddContent(2, Fila(
                Columna(Campo(L.T("formularios.telefono"), "telefono",
                    Editor<RadzenTextBox, string>("telefono", Empresa.Telefono, v => Empresa.Telefono = v, () => Empresa.Telefono))),
                Columna(Campo(L.T("empresa.inicioActividad"), "inicioActividad",
                    Editor<RadzenDatePicker<DateTime?>, DateTime?>("inicioActividad", Empresa.InicioActividad, v => Empresa.InicioActividad = v, () => Empresa.InicioActividad, "dd/MM/yyyy")))));

            // Passing false to Columna keeps the address at full width on medium screens instead
            // of half.
            contenido.AddContent(3, Fila(
                Columna(Campo(L.T("formularios.direccion"), "direccion",
                    Editor<RadzenTextBox, string>("direccion", Empresa.Direccion, v => Empresa.Direccion = v, () => Empresa.Direccion)), false)));

            // New companies get no status row, because the create DTO built in GuardarEmpresa has
            // no Baja field.
            if (!IsNew)
            {
                // The label gets a null component because the switch is rendered without a Name to
                // point at.
                contenido.AddContent(4, Fila(Columna(Campo(L.T("common.estado"), null, BuildEstado))));
            }

            contenido.AddContent(5, BuildBotones);
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Wraps one or two column fragments in a RadzenRow; the second column is simply omitted when
    /// null.
    /// </summary>
    private static RenderFragment Fila(RenderFragment primera, RenderFragment? segunda = null) => builder =>
    {
        builder.OpenComponent<RadzenRow>(0);
        builder.AddComponentParameter(1, "Gap", "1rem");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(fila =>
        {
            fila.AddContent(0, primera);
            if (segunda != null)
            {
                fila.AddContent(1, segunda);
            }
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// Size 12 makes the column full width on small screens; with mitad it also gets SizeMD 6, so
    /// two columns (6 + 6 = 12) share a row from medium width up.
    /// </summary>
    private static RenderFragment Columna(RenderFragment contenido, bool mitad = true) => builder =>
    {
        builder.OpenComponent<RadzenColumn>(0);
        builder.AddComponentParameter(1, "Size", (int?)12);
        if (mitad)
        {
            builder.AddComponentParameter(2, "SizeMD", (int?)6);
        }
        builder.AddAttribute(3, "ChildContent", contenido);
        builder.CloseComponent();
    };

    /// <summary>
    /// Stacks a label above an editor fragment; the label's Component link is added only when a
    /// name is given.
    /// </summary>
    private static RenderFragment Campo(string etiqueta, string? componente, RenderFragment editor) => builder =>
    {
        builder.OpenComponent<RadzenStack>(0);
        builder.AddComponentParameter(1, "Gap", "0.5rem");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(campo =>
        {
            campo.OpenComponent<RadzenLabel>(0);
            campo.AddComponentParameter(1, "Text", etiqueta);
            if (componente != null)
            {
                campo.AddComponentParameter(2, "Component", componente);
            }
            campo.CloseComponent();
            campo.AddContent(3, editor);
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// Renders any component by setting its parameters by name, so TComponent must accept Name,
    /// Style, Value, ValueChanged and ValueExpression. The expression lets the surrounding form
    /// identify the bound field for validation.
    /// </summary>
    private RenderFragment Editor<TComponent, TValue>(string nombre, TValue valor, Action<TValue> asignar, Expression<Func<TValue>> expresion, string? formatoFecha = null)
        where TComponent : IComponent => builder =>
    {
        builder.OpenComponent<TComponent>(0);
        builder.AddComponentParameter(1, "Name", nombre);
        builder.AddComponentParameter(2, "Style", "width: 100%");
        // DateFormat is added only when supplied, so text boxes and numerics never receive it.
        if (formatoFecha != null)
        {
            builder.AddComponentParameter(3, "DateFormat", formatoFecha);
        }
        builder.AddComponentParameter(4, "Value", valor);
        builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<TValue>(this, asignar));
        builder.AddComponentParameter(6, "ValueExpression", expresion);
        builder.CloseComponent();
    };

    /// <summary>
    /// Binds a switch to bajaSwitch and shows the status text next to it: on reads as the "baja"
    /// text, off as "activo".
    /// </summary>
    private void BuildEstado(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenStack>(0);
        builder.AddComponentParameter(1, "Orientation", Orientation.Horizontal);
        builder.AddComponentParameter(2, "AlignItems", AlignItems.Center);
        builder.AddComponentParameter(3, "Gap", "0.5rem");
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(estado =>
        {
            estado.OpenComponent<RadzenSwitch>(0);
            estado.AddComponentParameter(1, "Value", bajaSwitch);
            estado.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<bool>(this, v => bajaSwitch = v));
            estado.AddComponentParameter(3, "ValueExpression", (Expression<Func<bool>>)(() => bajaSwitch));
            estado.CloseComponent();

            estado.OpenComponent<RadzenText>(4);
            estado.AddComponentParameter(5, "Text", bajaSwitch ? L.T("common.baja") : L.T("common.activo"));
            estado.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Cancel calls CancelarClick directly, while Save is a submit button that goes through the
    /// form's Submit callback to reach GuardarEmpresa.
    /// </summary>
    private void BuildBotones(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenStack>(0);
        builder.AddComponentParameter(1, "Orientation", Orientation.Horizontal);
        builder.AddComponentParameter(2, "AlignItems", AlignItems.Center);
        builder.AddComponentParameter(3, "JustifyContent", JustifyContent.End);
        builder.AddComponentParameter(4, "Gap", "0.5rem");
        builder.AddComponentParameter(5, "Style", "margin-top: 1rem");
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(botones =>
        {
            botones.OpenComponent<RadzenButton>(0);
            botones.AddComponentParameter(1, "ButtonStyle", ButtonStyle.Light);
            botones.AddComponentParameter(2, "Text", L.T("botones.cancelar"));
            botones.AddComponentParameter(3, "Icon", "cancel");
            botones.AddComponentParameter(4, "Variant", Variant.Flat);
            botones.AddComponentParameter(5, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CancelarClick));
            botones.CloseComponent();

            botones.OpenComponent<RadzenButton>(6);
            botones.AddComponentParameter(7, "ButtonStyle", ButtonStyle.Primary);
            botones.AddComponentParameter(8, "ButtonType", ButtonType.Submit);
            botones.AddComponentParameter(9, "Icon", "save");
            botones.AddComponentParameter(10, "Text", L.T("botones.guardar"));
            botones.AddComponentParameter(11, "Variant", Variant.Flat);
            botones.AddComponentParameter(12, "IsBusy", isSaving);
            botones.AddComponentParameter(13, "BusyText", L.T("botones.guardando"));
            botones.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        // Localization is initialized before the switch is seeded, so both happen on every dialog
        // open.
        await L.InitializeAsync();
        bajaSwitch = Empresa.Baja ?? false;
    }

    /// <summary>
    /// Sends the edited company to the API and closes the dialog on success; on any exception it
    /// leaves the dialog open so the user can retry.
    /// </summary>
    private async Task GuardarEmpresa()
    {
        try
        {
            isSaving = true;

            if (IsNew)
            {
                // Only the listed fields are copied, so a new company is sent without Id or Baja.
                var createDto = new EmpresaUsuarioAdminCreateDto
                {
                    Nombre = Empresa.Nombre,
                    RazonSocial = Empresa.RazonSocial,
                    Cuit = Empresa.Cuit,
                    Direccion = Empresa.Direccion,
                    Telefono = Empresa.Telefono,
                    InicioActividad = Empresa.InicioActividad,
                    Email = Empresa.Email,
                    TipoCont = Empresa.TipoCont,
                    IdProvincia = Empresa.IdProvincia
                };
                await DataService.PostAsync<ApiResponse<long>>($"api/admin/usuarios/{UsuarioId}/empresas", createDto);
            }
            else
            {
                // The switch value is written into the model just before the PUT, so the status is
                // sent along with the other edited fields.
                Empresa.Baja = bajaSwitch;
                await DataService.PutAsync<ApiResponse>($"api/admin/usuarios/{UsuarioId}/empresas/{Empresa.Id}", Empresa);
            }

            // Runs only if the request did not throw; the returned ApiResponse is not inspected
            // before closing with true.
            DialogService.Close(true);
        }
        catch (Exception)
        {
            // Every failure, whatever its cause, shows the same localized error message.
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("common.error"),
                Detail = L.T("administracion.errorGuardarEmpresa")
            });
        }
        finally
        {
            // Runs on success and failure alike, so the save button never stays stuck in its busy
            // state.
            isSaving = false;
        }
    }

    private void CancelarClick()
    {
        // Closing with false lets the caller tell a cancel from a successful save, which closes
        // with true.
        DialogService.Close(false);
    }
}
