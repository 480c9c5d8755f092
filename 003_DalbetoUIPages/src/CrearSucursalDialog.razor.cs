/*
 * Renders a Radzen dialog for creating a branch, built directly on a RenderTreeBuilder instead of
 * markup. The form has name and external id fields, an optional location section, and
 * Cancel/Create buttons. BuildRenderTree lays out the top level and hands the location fieldset to
 * ConstruirUbicacion. The Fila, Columna, CampoTexto and CampoNumerico helpers bind each input
 * two-way to a private property of the component. The incluirUbicacion flag, set by a checkbox,
 * decides whether the location inputs are rendered and whether their values reach the result.
 * Crear checks the two required fields and closes the dialog with a CrearSucursalDatos, while
 * Cancelar closes it with null.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages;

public class CrearSucursalDialog : ComponentBase
{
    /// <summary>
    /// Starts false, so a new dialog shows only the checkbox and sends no location unless the box
    /// is ticked.
    /// </summary>
    private bool incluirUbicacion { get; set; } = false;

    /// <summary>
    /// Each sequence number is fixed to its source position so Blazor's diff can match frames
    /// across renders. Every nested RenderFragment starts its own numbering at 0, so the children
    /// reuse 0 without clashing with the outer builder.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenStack>(0);
        builder.AddComponentParameter(1, "Gap", "0.75rem");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(contenido =>
        {
            contenido.OpenComponent<RadzenRow>(0);
            contenido.AddAttribute(1, "ChildContent", (RenderFragment)(fila =>
            {
                // The two columns start at 0 and 10 because Columna uses its base, base+1 and
                // base+2. The gap keeps the second column's numbers clear of the first's. Only
                // these two top-level fields pass a MaxLength (60), while the location text fields
                // pass none.
                Columna(fila, 0, 6, campo => CampoTexto(campo, "crearSucursalDialog.nombreSucursal",
                    "crearSucursalDialog.placeholderNombre", Nombre, v => Nombre = v, () => Nombre, 60));
                Columna(fila, 10, 6, campo => CampoTexto(campo, "crearSucursalDialog.idExterno",
                    "crearSucursalDialog.placeholderIdExterno", ExternalId, v => ExternalId = v, () => ExternalId, 60));
            }));
            contenido.CloseComponent();

            contenido.OpenComponent<RadzenFieldset>(2);
            contenido.AddComponentParameter(3, "Text", L.T("crearSucursalDialog.ubicacion"));
            contenido.AddComponentParameter(4, "Disabled", false);
            // The method group becomes a RenderFragment that runs on every render, so the
            // fieldset's content follows the current value of incluirUbicacion.
            contenido.AddAttribute(5, "ChildContent", (RenderFragment)ConstruirUbicacion);
            contenido.CloseComponent();

            contenido.OpenComponent<RadzenStack>(6);
            contenido.AddComponentParameter(7, "Orientation", Orientation.Horizontal);
            contenido.AddComponentParameter(8, "JustifyContent", JustifyContent.End);
            contenido.AddComponentParameter(9, "Gap", "0.5rem");
            contenido.AddAttribute(10, "ChildContent", (RenderFragment)(botones =>
            {
                botones.OpenComponent<RadzenButton>(0);
                botones.AddComponentParameter(1, "Text", L.T("crearSucursalDialog.cancelar"));
                botones.AddComponentParameter(2, "ButtonStyle", ButtonStyle.Light);
                // Creating the callback with this as receiver makes the component re-render after
                // the handler runs.
                botones.AddComponentParameter(3, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, Cancelar));
                botones.CloseComponent();

                botones.OpenComponent<RadzenButton>(4);
                botones.AddComponentParameter(5, "Text", L.T("crearSucursalDialog.crear"));
                botones.AddComponentParameter(6, "ButtonStyle", ButtonStyle.Primary);
                botones.AddComponentParameter(7, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, Crear));
                botones.CloseComponent();
            }));
            contenido.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void ConstruirUbicacion(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenStack>(0);
        builder.AddComponentParameter(1, "Gap", "0.5rem");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(opcion =>
        {
            // Because the ValueChanged callback is created with this as receiver, ticking the box
            // re-renders the component. The location inputs below then appear or disappear at
            // once.
            opcion.OpenComponent<RadzenCheckBox<bool>>(0);
            opcion.AddComponentParameter(1, "Name", "chkUbicacion");
            opcion.AddComponentParameter(2, "Value", incluirUbicacion);
            opcion.AddComponentParameter(3, "ValueChanged",
                EventCallback.Factory.Create<bool>(this, v => incluirUbicacion = v));
            opcion.AddComponentParameter(4, "ValueExpression", (Expression<Func<bool>>)(() => incluirUbicacion));
            opcion.CloseComponent();

            opcion.OpenComponent<RadzenLabel>(5);
            opcion.AddComponentParameter(6, "Text", L.T("crearSucursalDialog.incluirUbicacion"));
            // Points the label at the checkbox through the same "chkUbicacion" value passed as its
            // Name.
            opcion.AddComponentParameter(7, "Component", "chkUbicacion");
            opcion.AddComponentParameter(8, "Style", "margin-left: 8px");
            opcion.CloseComponent();
        }));
        builder.CloseComponent();

        // When unchecked, any location values typed earlier stay in their properties and reappear
        // if the box is ticked again, but Crear does not send them.
        if (!incluirUbicacion)
        {
            return;
        }

        // At this builder level, 0 to 2 belong to the checkbox stack, so the alert continues at 3
        // to 8. The rows below start at 10, 20, 30 and 40, each using base to base+2.
        builder.OpenComponent<RadzenAlert>(3);
        builder.AddComponentParameter(4, "AlertStyle", AlertStyle.Info);
        builder.AddComponentParameter(5, "Variant", Variant.Flat);
        builder.AddComponentParameter(6, "Size", AlertSize.Small);
        builder.AddComponentParameter(7, "Style", "margin-top: 0.5rem");
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(alerta =>
            alerta.AddContent(0, L.T("crearSucursalDialog.alertaCiudad"))));
        builder.CloseComponent();

        Fila(builder, 10, fila =>
        {
            Columna(fila, 0, 8, campo => CampoTexto(campo, "crearSucursalDialog.calle",
                "crearSucursalDialog.placeholderCalle", Calle, v => Calle = v, () => Calle));
            Columna(fila, 10, 4, campo => CampoTexto(campo, "crearSucursalDialog.numero",
                "crearSucursalDialog.placeholderNumero", Numero, v => Numero = v, () => Numero));
        });

        Fila(builder, 20, fila =>
        {
            Columna(fila, 0, 6, campo =>
            {
                campo.OpenComponent<RadzenLabel>(0);
                campo.AddComponentParameter(1, "Text", L.T("crearSucursalDialog.provincia"));
                campo.CloseComponent();

                // The dropdown's items are the fixed provincias list, and the selected string is
                // written straight into Provincia.
                campo.OpenComponent<RadzenDropDown<string>>(2);
                campo.AddComponentParameter(3, "Data", provincias);
                campo.AddComponentParameter(4, "Style", "width: 100%");
                campo.AddComponentParameter(5, "Placeholder", L.T("crearSucursalDialog.seleccioneProvincia"));
                campo.AddComponentParameter(6, "AllowClear", true);
                campo.AddComponentParameter(7, "Value", Provincia);
                campo.AddComponentParameter(8, "ValueChanged",
                    EventCallback.Factory.Create<string>(this, v => Provincia = v));
                campo.AddComponentParameter(9, "ValueExpression", (Expression<Func<string>>)(() => Provincia));
                campo.CloseComponent();
            });
            Columna(fila, 10, 6, campo => CampoTexto(campo, "crearSucursalDialog.ciudad",
                "crearSucursalDialog.placeholderCiudad", Ciudad, v => Ciudad = v, () => Ciudad));
        });

        Fila(builder, 30, fila =>
        {
            // Unlike CampoTexto, these placeholders are literal strings passed through as is, not
            // localization keys. They equal the initial values of Latitud and Longitud.
            Columna(fila, 0, 6, campo => CampoNumerico(campo, "crearSucursalDialog.latitud",
                "-34.6037", Latitud, v => Latitud = v, () => Latitud));
            Columna(fila, 10, 6, campo => CampoNumerico(campo, "crearSucursalDialog.longitud",
                "-58.3816", Longitud, v => Longitud = v, () => Longitud));
        });

        Fila(builder, 40, fila =>
        {
            // Passing null makes Columna skip the SizeMD parameter for this single full-row field.
            Columna(fila, 0, null, campo => CampoTexto(campo, "crearSucursalDialog.referencia",
                "crearSucursalDialog.placeholderReferencia", Referencia, v => Referencia = v, () => Referencia));
        });
    }

    /// <summary>
    /// Every row gets the same top margin. It uses secuencia, secuencia+1 and secuencia+2, so
    /// callers must space their bases at least three apart.
    /// </summary>
    private static void Fila(RenderTreeBuilder builder, int secuencia, RenderFragment contenido)
    {
        builder.OpenComponent<RadzenRow>(secuencia);
        builder.AddComponentParameter(secuencia + 1, "Style", "margin-top: 0.5rem");
        builder.AddAttribute(secuencia + 2, "ChildContent", contenido);
        builder.CloseComponent();
    }

    /// <summary>
    /// When sizeMd is null, the secuencia+1 frame is simply not emitted. ChildContent still uses
    /// secuencia+2, so its position stays the same whichever way a column is built.
    /// </summary>
    private static void Columna(RenderTreeBuilder builder, int secuencia, int? sizeMd, RenderFragment contenido)
    {
        builder.OpenComponent<RadzenColumn>(secuencia);
        if (sizeMd.HasValue)
        {
            builder.AddComponentParameter(secuencia + 1, "SizeMD", sizeMd);
        }
        builder.AddAttribute(secuencia + 2, "ChildContent", contenido);
        builder.CloseComponent();
    }

    /// <summary>
    /// Writes a label and a text box into the caller's column fragment, numbered from 0. Both the
    /// label and the placeholder are looked up through L.T. MaxLength is only set when given, and
    /// sequence 5 stays unused otherwise.
    /// </summary>
    private void CampoTexto(RenderTreeBuilder builder, string claveEtiqueta, string clavePlaceholder,
        string valor, Action<string> asignar, Expression<Func<string>> expresion, long? maxLength = null)
    {
        builder.OpenComponent<RadzenLabel>(0);
        builder.AddComponentParameter(1, "Text", L.T(claveEtiqueta));
        builder.CloseComponent();

        builder.OpenComponent<RadzenTextBox>(2);
        builder.AddComponentParameter(3, "Style", "width: 100%");
        builder.AddComponentParameter(4, "Placeholder", L.T(clavePlaceholder));
        if (maxLength.HasValue)
        {
            builder.AddComponentParameter(5, "MaxLength", maxLength);
        }
        builder.AddComponentParameter(6, "Value", valor);
        builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<string>(this, asignar));
        builder.AddComponentParameter(8, "ValueExpression", expresion);
        builder.CloseComponent();
    }

    /// <summary>
    /// Has the same shape as CampoTexto, but the placeholder is used verbatim. The "0.0000" format
    /// shows four decimal places, so a value of 1.5 is displayed as 1.5000.
    /// </summary>
    private void CampoNumerico(RenderTreeBuilder builder, string claveEtiqueta, string placeholder,
        double valor, Action<double> asignar, Expression<Func<double>> expresion)
    {
        builder.OpenComponent<RadzenLabel>(0);
        builder.AddComponentParameter(1, "Text", L.T(claveEtiqueta));
        builder.CloseComponent();

        builder.OpenComponent<RadzenNumeric<double>>(2);
        builder.AddComponentParameter(3, "Style", "width: 100%");
        builder.AddComponentParameter(4, "Placeholder", placeholder);
        builder.AddComponentParameter(5, "Format", "0.0000");
        builder.AddComponentParameter(6, "Value", valor);
        builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<double>(this, asignar));
        builder.AddComponentParameter(8, "ValueExpression", expresion);
        builder.CloseComponent();
    }

    /// <summary>
    /// If the awaited call yields, Blazor renders once before it finishes and again after the
    /// returned task completes.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await L.InitializeAsync();
    }
    private void Cancelar()
    {
        // Closing with null lets the code that opened the dialog tell a cancel apart from a
        // created branch.
        DialogService.Close(null);
    }

    private void Crear()
    {
        // The name is checked before the external id, so each click reports only the first missing
        // field. Whitespace-only text counts as missing, and the dialog stays open in both cases.
        if (string.IsNullOrWhiteSpace(Nombre))
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Warning,
                Summary = L.T("common.atencion"),
                Detail = L.T("crearSucursalDialog.ingreseNombre")
            });
            return;
        }

        if (string.IsNullOrWhiteSpace(ExternalId))
        {
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Warning,
                Summary = L.T("common.atencion"),
                Detail = L.T("crearSucursalDialog.ingreseIdExterno")
            });
            return;
        }

        // When the location is excluded, each text field becomes "" and both coordinates become 0,
        // whatever was typed. For example, if Calle holds "X" but the box is unchecked,
        // datos.Calle is "".
        var datos = new CrearSucursalDatos
        {
            Nombre = Nombre,
            ExternalId = ExternalId,
            Calle = incluirUbicacion ? Calle : "",
            Numero = incluirUbicacion ? Numero : "",
            Ciudad = incluirUbicacion ? Ciudad : "",
            Provincia = incluirUbicacion ? Provincia : "",
            Latitud = incluirUbicacion ? Latitud : 0,
            Longitud = incluirUbicacion ? Longitud : 0,
            Referencia = incluirUbicacion ? Referencia : ""
        };

        // The dialog's result is this object, which holds only values that passed the two checks
        // above.
        DialogService.Close(datos);
    }

    /// <summary>
    /// Filled by Blazor's injection before OnInitializedAsync runs. L supplies every visible text
    /// through T.
    /// </summary>
    [Inject] private ILocalizationService L { get; set; } = default!;
    [Inject] private NotificationService NotificationService { get; set; } = default!;
    [Inject] private DialogService DialogService { get; set; } = default!;

    private string Nombre { get; set; } = "";
    private string ExternalId { get; set; } = "";
    private string Calle { get; set; } = "";
    private string Numero { get; set; } = "";
    private string Ciudad { get; set; } = "";
    private string Provincia { get; set; } = "";
    /// <summary>
    /// The two coordinates start at the same values shown as placeholders by the numeric fields.
    /// </summary>
    private double Latitud { get; set; } = -34.6037;
    private double Longitud { get; set; } = -58.3816;
    private string Referencia { get; set; } = "";

    /// <summary>
    /// Fixed choices for the province dropdown, so Provincia is set only from this list or by
    /// clearing the dropdown.
    /// </summary>
    private List<string> provincias = new()
    {
        "Buenos Aires", "Ciudad Autonoma de Buenos Aires", "Catamarca", "Chaco", "Chubut",
        "Cordoba", "Corrientes", "Entre Rios", "Formosa", "Jujuy",
        "La Pampa", "La Rioja", "Mendoza", "Misiones", "Neuquen",
        "Rio Negro", "Salta", "San Juan", "San Luis", "Santa Cruz",
        "Santa Fe", "Santiago del Estero", "Tierra del Fuego", "Tucuman"
    };

    /// <summary>
    /// Result payload returned through DialogService.Close. Its defaults ("" and 0) match what
    /// Crear writes for the location fields when the location is excluded.
    /// </summary>
    public class CrearSucursalDatos
    {
        public string Nombre { get; set; } = "";
        public string ExternalId { get; set; } = "";
        public string Calle { get; set; } = "";
        public string Numero { get; set; } = "";
        public string Ciudad { get; set; } = "";
        public string Provincia { get; set; } = "";
        public double Latitud { get; set; }
        public double Longitud { get; set; }
        public string Referencia { get; set; } = "";
    }
}
