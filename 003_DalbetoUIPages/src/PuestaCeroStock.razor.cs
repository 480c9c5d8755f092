/*
 * Page for setting a selected depósito's stock to zero. OnInitializedAsync prepares localization
 * and loads the depósito list with the query baja=false. BuildRenderTree shows that list in a
 * dropdown bound to depositoSeleccionado, with a button and a fixed warning alert. Clicking the
 * button asks for confirmation, posts the reset request for the selected Id and reports the
 * outcome as a notification. The click handler and the renderer share isProcessing, which disables
 * the button and shows a busy state while the request runs.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages;

[Route("/puesta-cero-stock")]
public class PuestaCeroStock : ComponentBase
{
    /// <summary>
    /// Every visible string comes from L.T with a key, so the render tree and the notifications all
    /// depend on this service.
    /// </summary>
    [Inject] private ILocalizationService L { get; set; } = null!;
    [Inject] private NotificationService NotificationService { get; set; } = null!;
    [Inject] private DialogService DialogService { get; set; } = null!;
    [Inject] private IDataService DataService { get; set; } = null!;

    /// <summary>
    /// Starts empty so the dropdown can render before loading finishes; LoadDepositos replaces the
    /// whole list rather than adding to it.
    /// </summary>
    private List<DepositoDto> depositos = new();
    /// <summary>
    /// Zero means no depósito is chosen: the button is disabled and PuestaCeroClick returns early.
    /// It is decimal to match DepositoDto.Id, which the dropdown uses as its value.
    /// </summary>
    private decimal depositoSeleccionado = 0;
    /// <summary>
    /// True only while the reset POST is running; it drives the button's Disabled and IsBusy
    /// parameters.
    /// </summary>
    private bool isProcessing = false;

    /// <summary>
    /// Hand-written render tree: each nested RenderFragment lambda builds one child's content. The
    /// sequence numbers are fixed literals that Blazor's diffing matches between renders, so they
    /// must stay unique and unchanged when parts are moved.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titulo =>
        {
            titulo.AddContent(2, L.T("puestaCeroStock.titulo"));
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n\r\n");

        builder.OpenComponent<RadzenStack>(4);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(pagina =>
        {
            pagina.OpenComponent<RadzenRow>(6);
            pagina.AddComponentParameter(7, "AlignItems", AlignItems.Center);
            pagina.AddAttribute(8, "ChildContent", (RenderFragment)(encabezado =>
            {
                encabezado.OpenComponent<RadzenColumn>(9);
                encabezado.AddComponentParameter(10, "Size", (int?)12);
                encabezado.AddComponentParameter(11, "SizeMD", (int?)6);
                encabezado.AddAttribute(12, "ChildContent", (RenderFragment)(columna =>
                {
                    columna.OpenComponent<RadzenText>(13);
                    columna.AddComponentParameter(14, "Text", L.T("puestaCeroStock.titulo"));
                    columna.AddComponentParameter(15, "TextStyle", TextStyle.H3);
                    columna.AddComponentParameter(16, "TagName", TagName.H1);
                    columna.AddComponentParameter(17, "style", "margin: 0");
                    columna.CloseComponent();
                }));
                encabezado.CloseComponent();
            }));
            pagina.CloseComponent();
            pagina.AddMarkupContent(18, "\r\n\r\n    ");

            pagina.OpenComponent<RadzenCard>(19);
            pagina.AddComponentParameter(20, "Style", "margin-top: 20px; max-width: 500px");
            pagina.AddAttribute(21, "ChildContent", (RenderFragment)(tarjeta =>
            {
                tarjeta.OpenComponent<RadzenStack>(22);
                tarjeta.AddComponentParameter(23, "Gap", "1rem");
                tarjeta.AddAttribute(24, "ChildContent", (RenderFragment)(contenido =>
                {
                    contenido.OpenComponent<RadzenRow>(25);
                    contenido.AddComponentParameter(26, "AlignItems", AlignItems.Center);
                    contenido.AddAttribute(27, "ChildContent", (RenderFragment)(fila =>
                    {
                        fila.OpenComponent<RadzenColumn>(28);
                        fila.AddComponentParameter(29, "Size", (int?)12);
                        fila.AddComponentParameter(30, "SizeMD", (int?)4);
                        fila.AddAttribute(31, "ChildContent", (RenderFragment)(columna =>
                        {
                            columna.OpenComponent<RadzenLabel>(32);
                            columna.AddComponentParameter(33, "Text", L.T("puestaCeroStock.deposito"));
                            columna.AddComponentParameter(34, "Component", "deposito");
                            columna.CloseComponent();
                        }));
                        fila.CloseComponent();
                        fila.AddMarkupContent(35, "\r\n                ");

                        fila.OpenComponent<RadzenColumn>(36);
                        fila.AddComponentParameter(37, "Size", (int?)12);
                        fila.AddComponentParameter(38, "SizeMD", (int?)8);
                        fila.AddAttribute(39, "ChildContent", (RenderFragment)(columna =>
                        {
                            // The type argument decimal must match the type of the Id property
                            // named in ValueProperty, or binding the selected value fails.
                            columna.OpenComponent<RadzenDropDown<decimal>>(40);
                            columna.AddComponentParameter(41, "Data", depositos);
                            // TextProperty and ValueProperty are looked up by name on the items in
                            // depositos, so renaming Nombre or Id on DepositoDto breaks the
                            // dropdown.
                            columna.AddComponentParameter(42, "TextProperty", "Nombre");
                            columna.AddComponentParameter(43, "ValueProperty", "Id");
                            columna.AddComponentParameter(44, "Placeholder", L.T("puestaCeroStock.seleccioneDeposito"));
                            columna.AddComponentParameter(45, "Style", "width: 100%");
                            columna.AddComponentParameter(46, "Name", "deposito");
                            columna.AddComponentParameter(47, "Value", depositoSeleccionado);
                            // Created with this as receiver, so the assignment is followed by a
                            // re-render of this page, and the button's Disabled value is evaluated
                            // again with the new selection.
                            columna.AddComponentParameter(48, "ValueChanged", EventCallback.Factory.Create<decimal>(this, valor => depositoSeleccionado = valor));
                            // Identifies the bound field for Blazor's two-way binding pattern
                            // together with Value and ValueChanged.
                            columna.AddComponentParameter(49, "ValueExpression", (Expression<Func<decimal>>)(() => depositoSeleccionado));
                            columna.CloseComponent();
                        }));
                        fila.CloseComponent();
                    }));
                    contenido.CloseComponent();
                    contenido.AddMarkupContent(50, "\r\n\r\n            ");

                    contenido.OpenComponent<RadzenRow>(51);
                    contenido.AddComponentParameter(52, "Style", "margin-top: 20px");
                    contenido.AddAttribute(53, "ChildContent", (RenderFragment)(fila =>
                    {
                        fila.OpenComponent<RadzenColumn>(54);
                        fila.AddComponentParameter(55, "Size", (int?)12);
                        fila.AddAttribute(56, "ChildContent", (RenderFragment)(columna =>
                        {
                            columna.OpenComponent<RadzenButton>(57);
                            columna.AddComponentParameter(58, "Text", L.T("puestaCeroStock.ponerCeroStock"));
                            columna.AddComponentParameter(59, "Icon", "delete_sweep");
                            columna.AddComponentParameter(60, "ButtonStyle", ButtonStyle.Warning);
                            columna.AddComponentParameter(61, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, PuestaCeroClick));
                            // For example, with depositoSeleccionado = 3 and isProcessing = false
                            // the button is enabled; if either is 0 or true it is disabled.
                            columna.AddComponentParameter(62, "Disabled", depositoSeleccionado == 0 || isProcessing);
                            columna.AddComponentParameter(63, "IsBusy", isProcessing);
                            columna.AddComponentParameter(64, "BusyText", L.T("comun.procesando"));
                            columna.CloseComponent();
                        }));
                        fila.CloseComponent();
                    }));
                    contenido.CloseComponent();
                }));
                tarjeta.CloseComponent();
            }));
            pagina.CloseComponent();
            pagina.AddMarkupContent(65, "\r\n\r\n    ");

            pagina.OpenComponent<RadzenAlert>(66);
            pagina.AddComponentParameter(67, "AlertStyle", AlertStyle.Warning);
            pagina.AddComponentParameter(68, "Shade", Shade.Darker);
            // The alert is always visible, whatever the selection or processing state.
            pagina.AddComponentParameter(69, "Visible", true);
            pagina.AddComponentParameter(70, "Style", "margin-top: 20px; max-width: 500px");
            pagina.AddAttribute(71, "ChildContent", (RenderFragment)(alerta =>
            {
                alerta.OpenElement(72, "strong");
                alerta.AddContent(73, L.T("puestaCeroStock.advertencia"));
                alerta.AddContent(74, ":");
                alerta.CloseElement();
                alerta.AddContent(75, " ");
                alerta.AddContent(76, L.T("puestaCeroStock.descripcionAdvertencia"));
            }));
            pagina.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Localization is initialized before loading, so the error text in LoadDepositos can be looked
    /// up.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await L.InitializeAsync();
        await LoadDepositos();
    }

    private async Task LoadDepositos()
    {
        try
        {
            // A null result becomes an empty list, so the dropdown never gets null Data.
            var result = await DataService.GetAsync<List<DepositoDto>>("api/depositos?baja=false");
            depositos = result ?? new List<DepositoDto>();
        }
        catch (Exception)
        {
            // The exception is swallowed and only a notification is shown; depositos keeps its
            // previous contents, which is the empty list on first load.
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("comun.error"),
                Detail = L.T("puestaCeroStock.errorCargarDepositos")
            });
        }
    }

    /// <summary>
    /// Guards against no selection, asks for confirmation, then posts the reset and reports success
    /// or failure; isProcessing is restored in every case after the confirmation.
    /// </summary>
    private async Task PuestaCeroClick()
    {
        // Repeats the button's Disabled rule in case the handler is invoked anyway.
        if (depositoSeleccionado == 0)
        {
            return;
        }

        // If the Id is not in the loaded list, nombreDeposito falls back to a localized generic
        // label, so the messages still read correctly.
        var depositoSeleccionadoObj = depositos.FirstOrDefault(d => d.Id == depositoSeleccionado);
        var nombreDeposito = depositoSeleccionadoObj?.Nombre ?? L.T("puestaCeroStock.seleccionado");

        // The localized confirmation text is expected to contain a {0} placeholder, which
        // string.Format fills with the depósito name.
        var confirm = await DialogService.Confirm(
            string.Format(L.T("puestaCeroStock.mensajeConfirmacion"), nombreDeposito),
            L.T("puestaCeroStock.confirmarPuestaCero"),
            new ConfirmOptions
            {
                CancelButtonText = L.T("comun.cancelar"),
                OkButtonText = L.T("puestaCeroStock.siPonerCero")
            }
        );

        // Confirm returns a nullable bool; both false and null (dialog dismissed) cancel the
        // operation.
        if (confirm != true)
        {
            return;
        }

        try
        {
            isProcessing = true;
            // Forces a render before the await, so the button shows its busy state while the
            // request is in flight.
            StateHasChanged();

            // No body is sent; the depósito Id goes in the path, for example Id 5 gives
            // api/stock/puesta-cero/5.
            var resultado = await DataService.PostAsync<ApiResponse>($"api/stock/puesta-cero/{depositoSeleccionado}", null);

            // Comparing with true also covers a null response, which falls into the error branch.
            if (resultado?.Success == true)
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Success,
                    Summary = L.T("comun.exito"),
                    Detail = string.Format(L.T("puestaCeroStock.stockPuestoACero"), nombreDeposito),
                    Duration = 5000
                });
            }
            else
            {
                // Shows the error text from the response when there is one, otherwise a generic
                // localized failure message.
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("comun.error"),
                    Detail = resultado?.Error ?? L.T("puestaCeroStock.errorCompletarOperacion")
                });
            }
        }
        catch (Exception)
        {
            // Network or deserialization failures end here and show the same generic message as a
            // failed response without error text.
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Error,
                Summary = L.T("comun.error"),
                Detail = L.T("puestaCeroStock.errorCompletarOperacion")
            });
        }
        finally
        {
            // Runs after success, failure or exception, so the button cannot stay stuck in the
            // busy state.
            isProcessing = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Shape of each item returned by the depósitos endpoint; only Id and Nombre are read on this
    /// page.
    /// </summary>
    public class DepositoDto
    {
        public decimal Id { get; set; }
        public string Nombre { get; set; }
        public bool? Baja { get; set; }
    }
}
