/*
 * A Blazor page at /reacomodar-stock lets the user pick a deposit that is not marked as removed
 * and asks the server to recompute that deposit's stock. On initialization it sets up localization
 * and then loads the deposits into the list that feeds a dropdown. The dropdown writes the chosen
 * Id into depositoSeleccionado, and that field decides whether the button is enabled. A click asks
 * for confirmation, posts to the stock endpoint with the chosen Id, sets isProcessing around the
 * call so the button shows as busy, and reports the returned counts or an error through
 * notifications. The render tree is built by hand in C#.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages
{
    [Route("/reacomodar-stock")]
    public class ReacomodarStock : ComponentBase
    {
        [Inject] private ILocalizationService L { get; set; } = default!;
        [Inject] private NotificationService NotificationService { get; set; } = default!;
        [Inject] private DialogService DialogService { get; set; } = default!;
        [Inject] private IDataService DataService { get; set; } = default!;

        /// <summary>
        /// Filled by LoadDepositos. If that request fails, the list stays empty and the dropdown
        /// offers no options.
        /// </summary>
        private List<DepositoDto> depositos = new();
        /// <summary>
        /// Zero means no deposit is chosen. It disables the button and makes ReacomodarClick return
        /// early. The type is decimal to match DepositoDto.Id, which the dropdown reads through
        /// ValueProperty.
        /// </summary>
        private decimal depositoSeleccionado = 0;
        /// <summary>
        /// True only while the stock post is awaited. During that time the button is disabled and
        /// shows its busy text.
        /// </summary>
        private bool isProcessing = false;

        /// <summary>
        /// Every Open call must be matched by a Close call. Each sequence number is a fixed literal
        /// per call site, which Blazor relies on to diff renders, so don't compute or reuse them.
        /// Field values are read when the tree is built, so changes to the fields show only on the
        /// next render.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            // Each ChildContent lambda is a RenderFragment that runs when the child component
            // renders. The lambdas capture this, so they read the current fields at that moment.
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
            {
                title.AddContent(2, "Reacomodar Stock");
            }));
            builder.CloseComponent();

            builder.OpenComponent<RadzenStack>(4);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(page =>
            {
                page.OpenComponent<RadzenRow>(6);
                page.AddComponentParameter(7, "AlignItems", AlignItems.Center);
                page.AddAttribute(8, "ChildContent", (RenderFragment)(headerRow =>
                {
                    headerRow.OpenComponent<RadzenColumn>(9);
                    headerRow.AddComponentParameter(10, "Size", (int?)12);
                    headerRow.AddComponentParameter(11, "SizeMD", (int?)6);
                    headerRow.AddAttribute(12, "ChildContent", (RenderFragment)(headerColumn =>
                    {
                        headerColumn.OpenComponent<RadzenText>(13);
                        headerColumn.AddComponentParameter(14, "Text", "Reacomodar Stock según Movimientos");
                        headerColumn.AddComponentParameter(15, "TextStyle", TextStyle.H3);
                        headerColumn.AddComponentParameter(16, "TagName", TagName.H1);
                        headerColumn.AddComponentParameter(17, "style", "margin: 0");
                        headerColumn.CloseComponent();
                    }));
                    headerRow.CloseComponent();
                }));
                page.CloseComponent();

                page.OpenComponent<RadzenCard>(19);
                page.AddComponentParameter(20, "Style", "margin-top: 20px; max-width: 500px");
                page.AddAttribute(21, "ChildContent", (RenderFragment)(card =>
                {
                    card.OpenComponent<RadzenStack>(22);
                    card.AddComponentParameter(23, "Gap", "1rem");
                    card.AddAttribute(24, "ChildContent", (RenderFragment)(form =>
                    {
                        form.OpenComponent<RadzenRow>(25);
                        form.AddComponentParameter(26, "AlignItems", AlignItems.Center);
                        form.AddAttribute(27, "ChildContent", (RenderFragment)(depositoRow =>
                        {
                            depositoRow.OpenComponent<RadzenColumn>(28);
                            depositoRow.AddComponentParameter(29, "Size", (int?)12);
                            depositoRow.AddComponentParameter(30, "SizeMD", (int?)4);
                            depositoRow.AddAttribute(31, "ChildContent", (RenderFragment)(labelColumn =>
                            {
                                labelColumn.OpenComponent<RadzenLabel>(32);
                                // The label's Component value "deposito" matches the dropdown's
                                // Name, which ties the two together.
                                labelColumn.AddComponentParameter(33, "Text", L.T("puestaCeroStock.deposito"));
                                labelColumn.AddComponentParameter(34, "Component", "deposito");
                                labelColumn.CloseComponent();
                            }));
                            depositoRow.CloseComponent();

                            depositoRow.OpenComponent<RadzenColumn>(36);
                            depositoRow.AddComponentParameter(37, "Size", (int?)12);
                            depositoRow.AddComponentParameter(38, "SizeMD", (int?)8);
                            depositoRow.AddAttribute(39, "ChildContent", (RenderFragment)(dropDownColumn =>
                            {
                                dropDownColumn.OpenComponent<RadzenDropDown<decimal>>(40);
                                // The list reference is passed as is. LoadDepositos assigns a new
                                // list rather than filling the old one, so the loaded deposits
                                // reach the dropdown on the next render of this component.
                                dropDownColumn.AddComponentParameter(41, "Data", depositos);
                                dropDownColumn.AddComponentParameter(42, "TextProperty", "Nombre");
                                dropDownColumn.AddComponentParameter(43, "ValueProperty", "Id");
                                dropDownColumn.AddComponentParameter(44, "Placeholder", L.T("puestaCeroStock.seleccioneDeposito"));
                                dropDownColumn.AddComponentParameter(45, "Style", "width: 100%");
                                dropDownColumn.AddComponentParameter(46, "Name", "deposito");
                                dropDownColumn.AddComponentParameter(47, "Value", depositoSeleccionado);
                                // The callback is created with this as its receiver, so after it
                                // stores the value this component re-renders. That re-render
                                // updates the button's Disabled state.
                                dropDownColumn.AddComponentParameter(48, "ValueChanged",
                                    EventCallback.Factory.Create<decimal>(this, (decimal value) =>
                                    {
                                        depositoSeleccionado = value;
                                    }));
                                // ValueExpression points Radzen at the bound field, so the
                                // dropdown knows which member its value belongs to.
                                dropDownColumn.AddComponentParameter(49, "ValueExpression",
                                    (Expression<Func<decimal>>)(() => depositoSeleccionado));
                                dropDownColumn.CloseComponent();
                            }));
                            depositoRow.CloseComponent();
                        }));
                        form.CloseComponent();

                        form.OpenComponent<RadzenRow>(51);
                        form.AddComponentParameter(52, "Style", "margin-top: 20px");
                        form.AddAttribute(53, "ChildContent", (RenderFragment)(buttonRow =>
                        {
                            buttonRow.OpenComponent<RadzenColumn>(54);
                            buttonRow.AddComponentParameter(55, "Size", (int?)12);
                            buttonRow.AddAttribute(56, "ChildContent", (RenderFragment)(buttonColumn =>
                            {
                                buttonColumn.OpenComponent<RadzenButton>(57);
                                buttonColumn.AddComponentParameter(58, "Text", "Reacomodar Stock");
                                buttonColumn.AddComponentParameter(59, "Icon", "sync");
                                buttonColumn.AddComponentParameter(60, "ButtonStyle", ButtonStyle.Warning);
                                buttonColumn.AddComponentParameter(61, "Click",
                                    EventCallback.Factory.Create<MouseEventArgs>(this, ReacomodarClick));
                                // Disabled if no deposit is chosen or a request is running. For
                                // example, 0 or isProcessing true gives disabled, while 3 with
                                // isProcessing false gives enabled.
                                buttonColumn.AddComponentParameter(62, "Disabled", depositoSeleccionado == 0 || isProcessing);
                                buttonColumn.AddComponentParameter(63, "IsBusy", isProcessing);
                                buttonColumn.AddComponentParameter(64, "BusyText", L.T("comun.procesando"));
                                buttonColumn.CloseComponent();
                            }));
                            buttonRow.CloseComponent();
                        }));
                        form.CloseComponent();
                    }));
                    card.CloseComponent();
                }));
                page.CloseComponent();

                page.OpenComponent<RadzenAlert>(66);
                page.AddComponentParameter(67, "AlertStyle", AlertStyle.Info);
                page.AddComponentParameter(68, "Shade", Shade.Default);
                page.AddComponentParameter(69, "Visible", true);
                page.AddComponentParameter(70, "Style", "margin-top: 20px; max-width: 500px");
                page.AddAttribute(71, "ChildContent", (RenderFragment)(alert =>
                {
                    // The markup is inserted into the output without escaping, so the strong tag
                    // is rendered as bold text.
                    alert.AddMarkupContent(72,
                        "<strong>Información:</strong> Esta utilidad recalcula el stock de cada artículo en el depósito seleccionado\r\n" +
                        "        sumando las cantidades de todos los renglones con nostock=0. Los artículos sin renglones quedarán con stock en 0.\r\n    ");
                }));
                page.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Localization is awaited first, so the error text that LoadDepositos may show through L.T
        /// is already available.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await L.InitializeAsync();
            await LoadDepositos();
        }

        /// <summary>
        /// Only deposits with baja=false are requested. A null response becomes an empty list. Any
        /// exception is caught and shown as a notification, and depositos keeps its previous value.
        /// </summary>
        private async Task LoadDepositos()
        {
            try
            {
                var result = await DataService.GetAsync<List<DepositoDto>>(
                    "api/depositos?baja=false");

                depositos = result ?? new List<DepositoDto>();
            }
            catch
            {
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("comun.error"),
                    Detail = L.T("puestaCeroStock.errorCargarDepositos")
                });
            }
        }

        /// <summary>
        /// Runs the whole flow: check the selection, confirm, post, notify, then reset the busy
        /// state. Nothing is sent if the user cancels.
        /// </summary>
        private async Task ReacomodarClick()
        {
            // Applies the same rule as the button's Disabled state, inside the handler itself.
            if (depositoSeleccionado == 0)
                return;

            // The name is used only for messages. If the Id is not in the list, the text falls
            // back to "seleccionado", so the dialog reads "depósito 'seleccionado'".
            var depositoSeleccionadoObj = depositos
                .FirstOrDefault(d => d.Id == depositoSeleccionado);
            var nombreDeposito = depositoSeleccionadoObj?.Nombre ?? "seleccionado";

            // Confirm returns a nullable bool. Closing the dialog without choosing gives null.
            var confirm = await DialogService.Confirm(
                $"¿Está seguro que desea reacomodar el stock del depósito '{nombreDeposito}'? " +
                $"Se recalculará la existencia de cada artículo según la suma de sus movimientos.",
                "Confirmar reacomodar stock",
                new ConfirmOptions
                {
                    OkButtonText = "Sí, reacomodar",
                    CancelButtonText = L.T("comun.cancelar")
                });

            // Both null and false count as a cancel.
            if (confirm != true)
                return;

            try
            {
                // The render is forced before the await, so the button shows as busy and disabled
                // while the post runs.
                isProcessing = true;
                StateHasChanged();

                // The post has no body. The deposit Id travels in the path, for example
                // api/stock/reacomodar/3.
                var response = await DataService.PostAsync<ApiResponse<ReacomodarResultDto>>(
                    $"api/stock/reacomodar/{depositoSeleccionado}");

                // Success requires a response that is not null and has Success true. If Data is
                // null, the message still shows, reading "0 actualizados, 0 creados".
                if (response?.Success == true)
                {
                    var result = response.Data;
                    NotificationService.Notify(new NotificationMessage
                    {
                        Severity = NotificationSeverity.Success,
                        Summary = L.T("comun.exito"),
                        Detail = $"Stock reacomodado en '{nombreDeposito}': " +
                                 $"{result?.ArticulosActualizados ?? 0} actualizados, " +
                                 $"{result?.ArticulosCreados ?? 0} creados.",
                        Duration = 8000
                    });
                }
                else
                {
                    // Shows the server's Error text when one is given, otherwise a fixed message.
                    // This also covers a null response.
                    NotificationService.Notify(new NotificationMessage
                    {
                        Severity = NotificationSeverity.Error,
                        Summary = L.T("comun.error"),
                        Detail = response?.Error ?? "Error al completar la operación"
                    });
                }
            }
            catch
            {
                // Any exception from the post ends here. Its details are discarded and only the
                // fixed message is shown.
                NotificationService.Notify(new NotificationMessage
                {
                    Severity = NotificationSeverity.Error,
                    Summary = L.T("comun.error"),
                    Detail = "Error al completar la operación"
                });
            }
            finally
            {
                // Runs on success, failure and exception alike, so the button is enabled again and
                // the busy text goes away after every attempt.
                isProcessing = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Local shape for the deposits response. The names Id and Nombre are referenced as strings
        /// by the dropdown's ValueProperty and TextProperty. Renaming either property without
        /// updating those strings breaks the dropdown, and the compiler will not report it.
        /// </summary>
        public class DepositoDto
        {
            public decimal Id { get; set; }
            public string Nombre { get; set; }
            public bool? Baja { get; set; }
        }

        /// <summary>
        /// Result of the recompute. Both counts are read only to build the success message.
        /// </summary>
        public class ReacomodarResultDto
        {
            public int ArticulosActualizados { get; set; }
            public int ArticulosCreados { get; set; }
        }
    }
}
