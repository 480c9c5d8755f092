/*
 * A Radzen dialog body that lets the user enter a floor name and hands it back to whoever opened
 * the dialog. The text box is bound two-way to Nombre, so each edit re-renders the dialog and
 * re-checks whether saving is allowed. Cancel closes the dialog with null and save closes it with
 * the current name. Labels come from the localization service, which is initialized when the
 * component starts.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages
{
    public class DisenadorMesasDialogPiso : ComponentBase
    {
        [Inject] private ILocalizationService L { get; set; } = default!;
        [Inject] private DialogService DialogService { get; set; } = default!;
        /// <summary>
        /// Pre-fills the text box when the caller passes a name. Also holds the value that save
        /// returns.
        /// </summary>
        [Parameter] public string Nombre { get; set; } = "";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenStack>(0);
            builder.AddComponentParameter(1, "Gap", "1rem");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<RadzenFormField>(3);
                stack.AddComponentParameter(4, "Text", L.T("disenadorMesasDialogPiso.nombrePiso"));
                stack.AddComponentParameter(5, "style", "width: 100%;");
                stack.AddAttribute(6, "ChildContent", (RenderFragment)(field =>
                {
                    field.OpenComponent<RadzenTextBox>(7);
                    field.AddComponentParameter(8, "style", "width: 100%;");
                    field.AddComponentParameter(9, "Value", Nombre);
                    // Writes each edit back into Nombre. That triggers a re-render, so the
                    // Disabled check on the save button sees the latest text.
                    field.AddComponentParameter(10, "ValueChanged",
                        EventCallback.Factory.Create<string>(this, (string value) => Nombre = value));
                    // Points Radzen at the bound property, as it does for any two-way binding.
                    field.AddComponentParameter(11, "ValueExpression", (Expression<Func<string>>)(() => Nombre));
                    field.CloseComponent();
                }));
                stack.CloseComponent();

                stack.OpenComponent<RadzenStack>(13);
                stack.AddComponentParameter(14, "Orientation", Orientation.Horizontal);
                stack.AddComponentParameter(15, "Gap", "0.5rem");
                stack.AddComponentParameter(16, "JustifyContent", JustifyContent.End);
                stack.AddAttribute(17, "ChildContent", (RenderFragment)(buttons =>
                {
                    buttons.OpenComponent<RadzenButton>(18);
                    buttons.AddComponentParameter(19, "Text", L.T("disenadorMesasDialogPiso.cancelar"));
                    buttons.AddComponentParameter(20, "Click",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => DialogService.Close(null)));
                    buttons.AddComponentParameter(21, "Variant", Variant.Flat);
                    buttons.CloseComponent();

                    buttons.OpenComponent<RadzenButton>(23);
                    buttons.AddComponentParameter(24, "Text", L.T("disenadorMesasDialogPiso.guardar"));
                    buttons.AddComponentParameter(25, "Click",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => DialogService.Close(Nombre)));
                    buttons.AddComponentParameter(26, "ButtonStyle", ButtonStyle.Primary);
                    // A name of only spaces, such as "   ", keeps save disabled. The text is not
                    // trimmed, so " A " is returned as typed.
                    buttons.AddComponentParameter(27, "Disabled", string.IsNullOrWhiteSpace(Nombre));
                    buttons.CloseComponent();
                }));
                stack.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Blazor may render once before this await finishes and renders again afterward, so the
        /// labels can update after the dialog first appears.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await L.InitializeAsync();
        }
    }
}
