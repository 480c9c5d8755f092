/*
 * Shows a vertical Radzen stack with one full-width, left-aligned button per entry in Domicilios,
 * labelled "code - address", followed by a Cancelar button. Clicking an address closes the
 * enclosing Radzen dialog with that entry's Codigo as the result. Cancelar closes it with null, so
 * whoever opened the dialog receives either a code or null.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Radzen;
using Dalbeto.Shared.Models.DTOs;

namespace Dalbeto.UI.Pages
{
    public class DomicilioSelectorDialog : ComponentBase
    {
        [Inject]
        private DialogService DialogService { get; set; }

        [Parameter]
        public List<CodigoDomicilioAfipDto> Domicilios { get; set; } = new();

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<Radzen.Blazor.RadzenStack>(0);
            __builder.AddComponentParameter(1, "Gap", "0.5rem");
            __builder.AddAttribute(2, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder2 =>
            {
                // Every address button reuses sequence numbers 3 to 8 on each pass, because
                // Blazor's diff keys sequence numbers to source position, not to list items.
                foreach (var dom in Domicilios)
                {
                    __builder2.OpenComponent<Radzen.Blazor.RadzenButton>(3);
                    __builder2.AddComponentParameter(4, "Text", $"{dom.Codigo} - {dom.Domicilio}");
                    __builder2.AddComponentParameter(5, "Style", "width: 100%; text-align: left; justify-content: flex-start");
                    __builder2.AddComponentParameter(6, "ButtonStyle", Radzen.ButtonStyle.Light);
                    __builder2.AddComponentParameter(7, "Variant", Radzen.Variant.Text);
                    // A C# foreach creates a fresh dom for each iteration, so each lambda closes
                    // the dialog with its own entry's code.
                    __builder2.AddComponentParameter(8, "Click", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => DialogService.Close(dom.Codigo)));
                    __builder2.CloseComponent();
                }

                __builder2.OpenComponent<Radzen.Blazor.RadzenButton>(9);
                __builder2.AddComponentParameter(10, "Text", "Cancelar");
                __builder2.AddComponentParameter(11, "ButtonStyle", Radzen.ButtonStyle.Light);
                __builder2.AddComponentParameter(12, "Variant", Radzen.Variant.Flat);
                // A null result lets the caller tell a cancellation apart from a chosen code.
                __builder2.AddComponentParameter(13, "Click", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => DialogService.Close(null)));
                __builder2.AddComponentParameter(14, "Style", "margin-top: 8px");
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
        }
    }
}
