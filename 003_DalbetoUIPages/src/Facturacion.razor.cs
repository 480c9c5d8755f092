/*
 * Builds the left panel of the billing page as a Radzen card holding floor tabs and a scaled plan
 * of the selected floor's tables. When no floors exist, the card instead shows a message and a
 * button that leads to the table designer. Tab changes call OnPisoTabChange and write the index
 * back to pisoTabIndex. The plan reads state held elsewhere in the component: pisoSeleccionado,
 * mesasDelPiso, the occupied and waiter-call sets, and ObtenerReservaMesa. Each table is placed
 * and sized as a percentage of the floor's dimensions, so the plan scales with the panel; a click
 * selects a table and a double-click opens its reservation calendar.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using System;
using System.Globalization;
using System.Linq;

namespace Dalbeto.UI.Pages
{
    public partial class Facturacion : ComponentBase, IAsyncDisposable
    {
        // Panel izquierdo: pestañas de pisos (RadzenTabs) y plano de mesas del piso activo
        private void RenderPanelMesas(RenderTreeBuilder builder)
        {
            // This fragment becomes the card's ChildContent, so its body runs only when the card
            // renders its content.
            RenderFragment contenido = panel =>
            {
                if (mesasPisos != null && mesasPisos.Any())
                {
                    // Adds one tab item per floor, in mesasPisos order, so a tab index is also a
                    // position in that list.
                    RenderFragment pestanias = tabs =>
                    {
                        foreach (var piso in mesasPisos)
                        {
                            tabs.OpenComponent<RadzenTabsItem>(20);
                            tabs.AddComponentParameter(21, "Text", piso.Nombre);
                            tabs.CloseComponent();
                        }
                    };

                    panel.OpenComponent<RadzenTabs>(10);
                    // Change forwards the new index to OnPisoTabChange, while SelectedIndexChanged
                    // below only stores it in pisoTabIndex so the next render keeps the same tab
                    // selected.
                    panel.AddComponentParameter(11, "Change", EventCallback.Factory.Create<int>(this, OnPisoTabChange));
                    panel.AddComponentParameter(12, "Style", "margin: 0; margin-bottom: 5px");
                    panel.AddComponentParameter(13, "class", "tabs-mesas-compact");
                    panel.AddComponentParameter(14, "SelectedIndex", pisoTabIndex);
                    panel.AddComponentParameter(15, "SelectedIndexChanged", EventCallback.Factory.Create<int>(this, valor => pisoTabIndex = valor));
                    panel.AddAttribute(16, "Tabs", pestanias);
                    panel.CloseComponent();

                    // Ending the fragment here still leaves the tabs rendered, so a floor can be
                    // picked even while no floor is selected or its tables are not loaded.
                    if (pisoSeleccionado == null || mesasDelPiso == null)
                        return;

                    // A floor without stored dimensions is treated as 800 by 600 for every
                    // percentage below.
                    int anchoPiso = pisoSeleccionado.Ancho.GetValueOrDefault(800);
                    int altoPiso = pisoSeleccionado.Alto.GetValueOrDefault(600);

                    // Porcentaje relativo al tamaño del piso, siempre con punto decimal
                    string Porcentaje(double valor, int total) =>
                        (valor / total * 100d).ToString("F2", CultureInfo.InvariantCulture);

                    // An empty floor color falls back to a light grey.
                    string colorPiso = string.IsNullOrEmpty(pisoSeleccionado.Color) ? "#f5f5f5" : pisoSeleccionado.Color;

                    // El padding-bottom mantiene la proporción del piso
                    panel.OpenElement(30, "div");
                    // A CSS padding percentage is measured against the width, so 600 high on 800
                    // wide gives padding-bottom 75.00%, a box three quarters as tall as it is
                    // wide. The invariant culture keeps a dot as the decimal separator, which CSS
                    // needs.
                    panel.AddAttribute(31, "style",
                        $"position: relative; width: 100%; padding-bottom: {Porcentaje(altoPiso, anchoPiso)}%; " +
                        $"background-color: {colorPiso}; border: 1px solid #ccc; border-radius: 5px; overflow: hidden; margin-top: 5px;");

                    // This absolute layer fills the padded box and gives the tables a coordinate
                    // space matching the floor.
                    panel.OpenElement(32, "div");
                    panel.AddAttribute(33, "style", "position: absolute; top: 0; left: 0; right: 0; bottom: 0;");

                    foreach (var mesa in mesasDelPiso)
                    {
                        // Missing positions default to 0 and missing sizes to 80. For example, X =
                        // 400 on an 800-wide floor gives left 50.00%, and a width of 80 gives
                        // 10.00%.
                        string left = Porcentaje(mesa.PosicionX.GetValueOrDefault(), anchoPiso);
                        string top = Porcentaje(mesa.PosicionY.GetValueOrDefault(), altoPiso);
                        string width = Porcentaje(mesa.Ancho.GetValueOrDefault(80), anchoPiso);
                        string height = Porcentaje(mesa.Alto.GetValueOrDefault(80), altoPiso);

                        // Status is looked up by table Id in the sets, and the reservation is
                        // looked up separately for the badge below.
                        bool ocupada = mesasOcupadas.Contains(mesa.Id);
                        bool pideMozo = mesasPideMozo.Contains(mesa.Id);
                        var reserva = ObtenerReservaMesa(mesa.Id);
                        var rotacion = mesa.Rotacion.GetValueOrDefault();

                        // Prioridad de color: pide mozo (naranja) > ocupada (roja) > color propio > libre (verde)
                        string colorMesa = pideMozo ? "#FF9800"
                            : ocupada ? "#e53935"
                            : string.IsNullOrEmpty(mesa.Color) ? "#4CAF50"
                            : mesa.Color;
                        // Only the exact value "circular" gives a round table; any other shape
                        // gets slightly rounded corners.
                        string radio = mesa.Forma == "circular" ? "50%" : "5px";

                        // The rotation applies to the whole table box, including its number and
                        // capacity text.
                        string estiloMesa =
                            $"position: absolute; left: {left}%; top: {top}%; width: {width}%; height: {height}%; " +
                            $"background-color: {colorMesa}; " +
                            $"border-radius: {radio}; " +
                            "display: flex; flex-direction: column; align-items: center; justify-content: center; " +
                            "cursor: pointer; color: white; font-weight: bold; text-shadow: 1px 1px 2px rgba(0,0,0,0.5); " +
                            "box-shadow: 2px 2px 5px rgba(0,0,0,0.2); " +
                            $"transform: rotate({rotacion}deg); transition: box-shadow 0.2s;";

                        panel.OpenElement(40, "div");
                        panel.AddAttribute(41, "style", estiloMesa);
                        // The foreach variable is fresh on each iteration, so each handler acts on
                        // its own table.
                        panel.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SeleccionarMesa(mesa)));
                        panel.AddAttribute(43, "ondblclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AbrirCalendarioReservasMesa(mesa)));

                        panel.OpenElement(44, "span");
                        panel.AddAttribute(45, "style", "font-size: clamp(8px, 1.5vw, 14px);");
                        // First line shows the table number; the smaller second line shows
                        // capacity plus a localized suffix.
                        panel.AddContent(46, mesa.Numero);
                        panel.CloseElement();

                        panel.OpenElement(47, "span");
                        panel.AddAttribute(48, "style", "font-size: clamp(6px, 1vw, 10px);");
                        panel.AddContent(49, mesa.Capacidad.GetValueOrDefault());
                        panel.AddContent(50, " ");
                        panel.AddContent(51, L.T("facturacion.pers"));
                        panel.CloseElement();

                        // Las insignias contrarrestan la rotación de la mesa
                        if (pideMozo)
                        {
                            // The waiter-call badge sits just past the top-left corner, outside
                            // the table's edge.
                            panel.OpenElement(52, "div");
                            panel.AddAttribute(53, "style",
                                "position: absolute; top: -5px; left: -5px; background: #e65100; color: white; border-radius: 50%; width: 18px; height: 18px; font-size: 10px; display: flex; align-items: center; justify-content: center; transform: rotate(-" + rotacion.ToString() + "deg);");
                            panel.AddAttribute(54, "title", "Pide mozo");
                            panel.AddMarkupContent(55, "<span style=\"font-family: 'Material Icons'; font-size: 12px;\">notifications_active</span>");
                            panel.CloseElement();
                        }

                        // A reservation badge appears only when ObtenerReservaMesa returns one for
                        // this table.
                        if (reserva != null)
                        {
                            panel.OpenElement(56, "div");
                            panel.AddAttribute(57, "style",
                                "position: absolute; top: -5px; right: -5px; background: #ff9800; color: white; border-radius: 50%; width: 18px; height: 18px; font-size: 10px; display: flex; align-items: center; justify-content: center; transform: rotate(-" + rotacion.ToString() + "deg);");
                            // The tooltip shows the reservation's start as hours and minutes after
                            // a localized label.
                            panel.AddAttribute(58, "title", L.T("reservas.reservaProxima") + ": " + reserva.FechaInicio.ToString("HH:mm"));
                            panel.AddMarkupContent(59, "<span style=\"font-family: 'Material Icons'; font-size: 12px;\">event</span>");
                            panel.CloseElement();
                        }

                        // Closes this table's div; the two closes after the loop end the inner
                        // layer and then the outer proportional box, in that order.
                        panel.CloseElement();
                    }

                    panel.CloseElement();
                    panel.CloseElement();
                }
                else
                {
                    // Shown when mesasPisos is null or empty.
                    panel.OpenComponent<RadzenText>(60);
                    panel.AddComponentParameter(61, "Text", L.T("facturacion.noPisosConfigurados"));
                    panel.AddComponentParameter(62, "TextStyle", TextStyle.Body1);
                    panel.AddComponentParameter(63, "Style", "color: #999; text-align: center; padding: 20px;");
                    panel.CloseComponent();

                    panel.OpenComponent<RadzenButton>(64);
                    panel.AddComponentParameter(65, "Text", L.T("facturacion.configurarMesas"));
                    panel.AddComponentParameter(66, "Icon", "settings");
                    panel.AddComponentParameter(67, "ButtonStyle", ButtonStyle.Secondary);
                    // The button navigates to the table designer page.
                    panel.AddComponentParameter(68, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigationManager.NavigateTo("/disenador-mesas")));
                    panel.AddComponentParameter(69, "Style", "display: block; margin: 0 auto;");
                    panel.CloseComponent();
                }
            };

            // The card fills the panel's height and holds either the plan or the empty-state
            // content.
            builder.OpenComponent<RadzenCard>(0);
            builder.AddComponentParameter(1, "style", "height: 100%; padding: 8px");
            builder.AddComponentParameter(2, "Class", "panel1");
            builder.AddAttribute(3, "ChildContent", contenido);
            builder.CloseComponent();
        }
    }
}
