/*
 * Holds the TinyMCE editor options for the cart configuration page, as a dictionary of option
 * names to values. The options set the plugin list, two external plugins loaded from scripts at
 * the site root, and the toolbar and menu layout. They also define style formats for column
 * backgrounds and borders, a set of HTML page templates, and default table styling. The property
 * is rebuilt on every read, so the skin and content CSS follow whatever IsDarkTheme holds at that
 * moment.
 */
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Radzen;
using System.Text.Json;
using Radzen.Blazor;
using Dalbeto.UI.Shared;

namespace Dalbeto.UI.Pages;

public partial class ConfigurarCarrito
{
    /// <summary>
    /// Style format items with wrapper set to true wrap the selection in a div with the listed
    /// inline styles. The entries with empty values clear those properties instead.
    /// extended_valid_elements keeps every attribute on div, span and i, and valid_children lets
    /// body hold divs and divs hold the listed blocks, so styled wrappers and icon tags are kept.
    /// table_default_styles and content_style use the same border, radius and overflow values, so
    /// new tables look the same in the editor as the templates do.
    /// </summary>
    private Dictionary<string, object> tinyMceConf => new Dictionary<string, object>
    {
        { "plugins", "table lists link image code fullscreen visualblocks template accordion preview insertdatetime nonbreaking anchor emoticons media charmap" },
        { "external_plugins", new Dictionary<string, string>
            {
                { "divcolorpicker", "/tinymce-divcolor.js" },
                { "fontawesomeicons", "/tinymce-fontawesome.js" }
            }
        },
        { "toolbar", "undo redo | blocks fontfamily fontsize | bold italic underline strikethrough | forecolor backcolor divcolorpicker | alignleft aligncenter alignright alignjustify | table | bullist numlist outdent indent | link image media | charmap emoticons fontawesomeicons | anchor insertdatetime | accordion template | styles | code fullscreen preview visualblocks | removeformat" },
        { "style_formats", new object[] {
            new Dictionary<string, object>
            {
                { "title", "Fondo columna" },
                { "items", new object[] {
                    new Dictionary<string, object>{
                        { "title", "Rojo 50" },
                        { "block", "div" },
                        { "styles", new Dictionary<string, string> { { "background-color", "#ffebee" } } },
                        { "wrapper", true }
                    },
                    new Dictionary<string, object>{
                        { "title", "Rojo 100" },
                        { "block", "div" },
                        { "styles", new Dictionary<string, string> { { "background-color", "#ffcdd2" } } },
                        { "wrapper", true }
                    },
                    new Dictionary<string, object>{
                        { "title", "Rojo 200" },
                        { "block", "div" },
                        { "styles", new Dictionary<string, string> { { "background-color", "#ef9a9a" } } },
                        { "wrapper", true }
                    },
                    new Dictionary<string, object>{
                        { "title", "Rojo 300" },
                        { "block", "div" },
                        { "styles", new Dictionary<string, string> { { "background-color", "#e57373" } } },
                        { "wrapper", true }
                    },
                    new Dictionary<string, object>{
                        { "title", "Rosa 50" },
                        { "block", "div" },
                        { "styles", new Dictionary<string, string> { { "background-color", "#fce4ec" } } },
                        { "wrapper", true }
                    },
                    new Dictionary<string, object>{
                        { "title", "Rosa 100" },
                        { "block", "div" },
                        { "styles", new Dictionary<string, string> { { "background-color", "#f8bbd0" } } },
                        { "wrapper", true }
                    },
                    new Dictionary<string, object>{
                        { "title", "Rosa 200" },
                        { "block", "div" },
                        { "styles", new Dictionary<string, string> { { "background-color", "#f48fb1" } } },
                        { "wrapper", true }
                    },
                    new Dictionary<string, object>{
                        { "title", "Violeta 50" },
                        { "block", "div" },
                        { "styles", new Dictionary<string, string> { { "background-color", "#f3e5f5" } } },
                        { "wrapper", true }
                    },
                    new Dictionary<string, object>{
                        { "title", "Violeta 100" },
                        { "block", "div" },
                        { "styles", new Dictionary<string, string> { { "background-color", "#e1bee7" } } },
                        { "wrapper", true }
                    },
                    new Dictionary<string, object>{
                        { "title", "Violeta 200" },
                        { "block", "div" },
                        { "styles", new Dictionary<string, string> { { "background-color", "#ce93d8" } } },
                        { "wrapper", true }
                    },
                    new Dictionary<string, object>{
                        { "title", "Azul 50" },
                        { "block", "div" },
                        { "styles", new Dictionary<string, string> { { "background-color", "#e3f2fd" } } },
                        { "wrapper", true }
                    },
                    new Dictionary<string, object>{
                        { "title", "Azul 100" },
                        { "block", "div" },
                        { "styles", new Dictionary<string, string> { { "background-color", "#bbdefb" } } },
                        { "wrapper", true }
                    },
                    new Dictionary<string, object>{
                        { "title", "Azul 200" },
                        { "block", "div" },
                        { "styles", new Dictionary<string, string> { { "background-color", "#90caf9" } } },
                        { "wrapper", true }
                    },
                    new Dictionary<string, object>{
                        { "title", "Azul 300" },
                        { "block", "div" },
                        { "styles", new Dictionary<string, string> { { "background-color", "#64b5f6" } } },
                        { "wrapper", true }
                    },
                    new Dictionary<string, object>{
                        { "title", "Celeste 50" },
                        { "block", "div" },
                        { "styles", new Dictionary<string, string> { { "background-color", "#e0f7fa" } } },
                        { "wrapper", true }
                    },
                    new Dictionary<string, object>{
                        { "title", "Celeste 100" },
                        { "block", "div" },
                        { "styles", new Dictionary<string, string> { { "background-color", "#b2ebf2" } } },
                        { "wrapper", true }
                    },
                    new Dictionary<string, object>{
                        { "title", "Celeste 200" },
                        { "block", "div" },
                        { "styles", new Dictionary<string, string> { { "background-color", "#80deea" } } },
                        { "wrapper", true }
                    },
                    new Dictionary<string, object>{
                        { "title", "Verde 50" },
                        { "block", "div" },
                        { "styles", new Dictionary<string, string> { { "background-color", "#e8f5e9" } } },
                        { "wrapper", true }
                    },
                    new Dictionary<string, object>{
                        { "title", "Verde 100" },
                        { "block", "div" },
                        { "styles", new Dictionary<string, string> { { "background-color", "#c8e6c9" } } },
                        { "wrapper", true }
                    },
                    new Dictionary<string, object>{
                        { "title", "Verde 200" },
                        { "block", "div" },
                        { "styles", new Dictionary<string, string> { { "background-color", "#a5d6a7" } } },
                        { "wrapper", true }
                    },
                    new Dictionary<string, object>{
                        { "title", "Verde 300" },
                        { "block", "div" },
                        { "styles", new Dictionary<string, string> { { "background-color", "#81c784" } } },
                        { "wrapper", true }
                    },
                    new Dictionary<string, object>{
                        { "title", "Amarillo 50" },
                        { "block", "div" },
                        { "styles", new Dictionary<string, string> { { "background-color", "#fffde7" } } },
                        { "wrapper", true }
                    },
                    new Dictionary<string, object>{
                        { "title", "Amarillo 100" },
                        { "block", "div" },
                        { "styles", new Dictionary<string, string> { { "background-color", "#fff9c4" } } },
                        { "wrapper", true }
                    },
                    new Dictionary<string, object>{
                        { "title", "Amarillo 200" },
                        { "block", "div" },
                        { "styles", new Dictionary<string, string> { { "background-color", "#fff59d" } } },
                        { "wrapper", true }
                    },
                    new Dictionary<string, object>{
                        { "title", "Naranja 50" },
                        { "block", "div" },
                        { "styles", new Dictionary<string, string> { { "background-color", "#fff3e0" } } },
                        { "wrapper", true }
                    },
                    new Dictionary<string, object>{
                        { "title", "Naranja 100" },
                        { "block", "div" },
                        { "styles", new Dictionary<string, string> { { "background-color", "#ffe0b2" } } },
                        { "wrapper", true }
                    },
                    new Dictionary<string, object>{
                        { "title", "Naranja 200" },
                        { "block", "div" },
                        { "styles", new Dictionary<string, string> { { "background-color", "#ffcc80" } } },
                        { "wrapper", true }
                    },
                    new Dictionary<string, object>{
                        { "title", "Naranja 300" },
                        { "block", "div" },
                        { "styles", new Dictionary<string, string> { { "background-color", "#ffab40" } } },
                        { "wrapper", true }
                    },
                    new Dictionary<string, object>{
                        { "title", "Marrón 50" },
                        { "block", "div" },
                        { "styles", new Dictionary<string, string> { { "background-color", "#efebe9" } } },
                        { "wrapper", true }
                    },
                    new Dictionary<string, object>{
                        { "title", "Marrón 100" },
                        { "block", "div" },
                        { "styles", new Dictionary<string, string> { { "background-color", "#d7ccc8" } } },
                        { "wrapper", true }
                    },
                    new Dictionary<string, object>{
                        { "title", "Gris 50" },
                        { "block", "div" },
                        { "styles", new Dictionary<string, string> { { "background-color", "#fafafa" } } },
                        { "wrapper", true }
                    },
                    new Dictionary<string, object>{
                        { "title", "Gris 100" },
                        { "block", "div" },
                        { "styles", new Dictionary<string, string> { { "background-color", "#f5f5f5" } } },
                        { "wrapper", true }
                    },
                    new Dictionary<string, object>{
                        { "title", "Gris 200" },
                        { "block", "div" },
                        { "styles", new Dictionary<string, string> { { "background-color", "#eeeeee" } } },
                        { "wrapper", true }
                    },
                    new Dictionary<string, object>{
                        { "title", "Gris 300" },
                        { "block", "div" },
                        { "styles", new Dictionary<string, string> { { "background-color", "#e0e0e0" } } },
                        { "wrapper", true }
                    },
                    new Dictionary<string, object>{
                        { "title", "Gris 400" },
                        { "block", "div" },
                        { "styles", new Dictionary<string, string> { { "background-color", "#bdbdbd" } } },
                        { "wrapper", true }
                    },
                    new Dictionary<string, object>{
                        { "title", "Blanco" },
                        { "block", "div" },
                        { "styles", new Dictionary<string, string> { { "background-color", "#ffffff" } } },
                        { "wrapper", true }
                    },
                    new Dictionary<string, object>{
                        { "title", "Negro" },
                        { "block", "div" },
                        { "styles", new Dictionary<string, string> { { "background-color", "#212121" }, { "color", "#ffffff" } } },
                        { "wrapper", true }
                    },
                    new Dictionary<string, object>{
                        { "title", "Sin fondo" },
                        { "block", "div" },
                        { "styles", new Dictionary<string, string> { { "background-color", "" } } },
                        { "wrapper", true }
                    }
                } }
            },
            new Dictionary<string, object>
            {
                { "title", "Bordes" },
                { "items", new object[] {
                    new Dictionary<string, object>{
                        { "title", "Redondeado 8px" },
                        { "block", "div" },
                        { "styles", new Dictionary<string, string> { { "border", "1px solid #ddd" }, { "border-radius", "8px" }, { "padding", "12px" } } },
                        { "wrapper", true }
                    },
                    new Dictionary<string, object>{
                        { "title", "Redondeado 16px" },
                        { "block", "div" },
                        { "styles", new Dictionary<string, string> { { "border", "1px solid #ddd" }, { "border-radius", "16px" }, { "padding", "12px" } } },
                        { "wrapper", true }
                    },
                    new Dictionary<string, object>{
                        { "title", "Redondeado 24px" },
                        { "block", "div" },
                        { "styles", new Dictionary<string, string> { { "border", "1px solid #ddd" }, { "border-radius", "24px" }, { "padding", "12px" } } },
                        { "wrapper", true }
                    },
                    new Dictionary<string, object>{
                        { "title", "Sin borde" },
                        { "block", "div" },
                        { "styles", new Dictionary<string, string> { { "border", "" }, { "border-radius", "" }, { "padding", "" } } },
                        { "wrapper", true }
                    }
                } }
            }
        } },
        { "height", 300 },
        { "menubar", "edit view insert format table" },
        { "table_toolbar", "tableprops tabledelete | tableinsertrowbefore tableinsertrowafter tabledeleterow | tableinsertcolbefore tableinsertcolafter tabledeletecol" },
        { "block_formats", "Paragraph=p; Heading 1=h1; Heading 2=h2; Heading 3=h3; Heading 4=h4; Heading 5=h5; Heading 6=h6; Div=div; Pre=pre; Blockquote=blockquote" },
        { "extended_valid_elements", "div[*],span[*],i[*]" },
        { "valid_children", "+body[div],+div[p|h1|h2|h3|h4|h5|h6|div|ul|ol|li|table|img|span|a|br|strong|em|blockquote|pre]" },
        // Templates predeterminadas para el editor
        { "templates", new[] {
            new Dictionary<string, string> {
                { "title", "Ficha técnica" },
                { "description", "Tabla con especificaciones del producto" },
                { "content", "<h3>Ficha T&eacute;cnica</h3><table style='width:100%; border-collapse:separate; border-spacing:0; border:1px solid #ccc; border-radius:8px; overflow:hidden;'><tbody><tr><td style='border:1px solid #ccc; padding:8px; width:30%;'><strong>Caracter&iacute;stica</strong></td><td style='border:1px solid #ccc; padding:8px;'>Valor</td></tr><tr><td style='border:1px solid #ccc; padding:8px;'><strong>Caracter&iacute;stica</strong></td><td style='border:1px solid #ccc; padding:8px;'>Valor</td></tr></tbody></table>" }
            },
            new Dictionary<string, string> {
                { "title", "Descripción con imagen" },
                { "description", "Sección con imagen a la izquierda y texto a la derecha" },
                { "content", "<div style='display:flex; gap:16px; align-items:flex-start;'><div style='flex:0 0 200px;'><p><img src='' alt='Imagen del producto' style='max-width:100%;' /></p></div><div style='flex:1;'><h3>T&iacute;tulo</h3><p>Descripci&oacute;n del producto aqu&iacute;.</p></div></div>" }
            },
            new Dictionary<string, string> {
                { "title", "Lista de características" },
                { "description", "Lista con viñetas para destacar características" },
                { "content", "<h3>Caracter&iacute;sticas</h3><ul><li>Caracter&iacute;stica 1</li><li>Caracter&iacute;stica 2</li><li>Caracter&iacute;stica 3</li></ul>" }
            },
            new Dictionary<string, string> {
                { "title", "Nota / Advertencia" },
                { "description", "Caja destacada para notas o advertencias" },
                { "content", "<div style='background:#fff3cd; border:1px solid #ffc107; border-radius:4px; padding:12px; margin:8px 0;'><strong>Nota:</strong> Texto de la nota aqu&iacute;.</div>" }
            },
            new Dictionary<string, string> {
                { "title", "Dos columnas" },
                { "description", "Contenido dividido en dos columnas iguales" },
                { "content", "<div style='display:flex; gap:16px;'><div style='flex:1; border:1px solid #ddd; padding:12px; border-radius:4px;'><h4>Columna 1</h4><p>Contenido aqu&iacute;.</p></div><div style='flex:1; border:1px solid #ddd; padding:12px; border-radius:4px;'><h4>Columna 2</h4><p>Contenido aqu&iacute;.</p></div></div>" }
            },
            new Dictionary<string, string> {
                { "title", "Tres columnas" },
                { "description", "Contenido dividido en tres columnas iguales" },
                { "content", "<div style='display:flex; gap:16px;'><div style='flex:1; border:1px solid #ddd; padding:12px; border-radius:4px;'><h4>Columna 1</h4><p>Contenido aqu&iacute;.</p></div><div style='flex:1; border:1px solid #ddd; padding:12px; border-radius:4px;'><h4>Columna 2</h4><p>Contenido aqu&iacute;.</p></div><div style='flex:1; border:1px solid #ddd; padding:12px; border-radius:4px;'><h4>Columna 3</h4><p>Contenido aqu&iacute;.</p></div></div>" }
            },
            new Dictionary<string, string> {
                { "title", "Cuatro columnas" },
                { "description", "Contenido dividido en cuatro columnas iguales" },
                { "content", "<div style='display:flex; gap:16px;'><div style='flex:1; border:1px solid #ddd; padding:12px; border-radius:4px;'><h4>Columna 1</h4><p>Contenido aqu&iacute;.</p></div><div style='flex:1; border:1px solid #ddd; padding:12px; border-radius:4px;'><h4>Columna 2</h4><p>Contenido aqu&iacute;.</p></div><div style='flex:1; border:1px solid #ddd; padding:12px; border-radius:4px;'><h4>Columna 3</h4><p>Contenido aqu&iacute;.</p></div><div style='flex:1; border:1px solid #ddd; padding:12px; border-radius:4px;'><h4>Columna 4</h4><p>Contenido aqu&iacute;.</p></div></div>" }
            },
            new Dictionary<string, string> {
                { "title", "Cómo Comprar" },
                { "description", "Instructivo paso a paso de cómo comprar en la tienda" },
                { "content", "<table style='margin:0 auto; border-collapse:separate; border-spacing:0; border:0; border-radius:8px; overflow:hidden; max-width:1186px; width:90%;' border='0'><colgroup><col style='width:100%'></colgroup><tbody><tr><td style='border-width:0; padding:16px;'><h1 style='text-align:center;'>C&oacute;mo Comprar</h1></td></tr><tr><td style='border-width:0; padding:16px;'><h3><strong>A continuaci&oacute;n te sugerimos todas las instrucciones para realizar tu compra en nuestra tienda:</strong></h3><ol><li><h3>Eleg&iacute; el producto que deseas comprar.</h3></li><li><h3>Hac&eacute; clic en el bot&oacute;n de &quot;Agregar al carrito&quot;.</h3></li><li><h3>Pod&eacute;s seguir agregando otros productos o hacer clic en &quot;Iniciar Compra&quot;.</h3></li><li><h3>Complet&aacute; tus datos de contacto y hac&eacute; clic en &quot;Continuar&quot;.</h3></li><li><h3>Ingres&aacute; la direcci&oacute;n de env&iacute;o y hac&eacute; clic en &quot;Continuar&quot;.</h3></li><li><h3>Seleccion&aacute; el m&eacute;todo de env&iacute;o y hac&eacute; clic en &quot;Continuar&quot;.</h3></li><li><h3>Eleg&iacute; el medio de pago:</h3><ul><li><h3>Seleccion&aacute; la forma de pago que prefieras (tarjetas, transferencia, etc.).</h3></li><li><h3>Hac&eacute; clic en &quot;Continuar&quot;.</h3></li></ul></li><li><h3>En la p&aacute;gina de Confirmaci&oacute;n revis&aacute; la informaci&oacute;n y hac&eacute; clic en &quot;Continuar&quot;.</h3></li><li><h3>Complet&aacute; los datos de pago. Despu&eacute;s de confirmar recibir&aacute;s un correo de nuestra parte.</h3></li><li><h3>Una vez acreditado el pago, haremos el env&iacute;o de los productos.</h3></li></ol></td></tr></tbody></table>" }
            },
            new Dictionary<string, string> {
                { "title", "Preguntas Frecuentes" },
                { "description", "Página de preguntas frecuentes con formato FAQ" },
                { "content", "<table style='border-collapse:separate; border-spacing:0; border:0; border-radius:8px; overflow:hidden; width:100%;' border='0'><colgroup><col style='width:100%'></colgroup><tbody><tr><td style='border-width:0; padding:16px;'><h1 style='text-align:center;'>Preguntas Frecuentes</h1></td></tr></tbody></table><table style='margin:0 auto; border-collapse:separate; border-spacing:0; border:0; border-radius:8px; overflow:hidden; max-width:1186px; width:90%;' border='0'><colgroup><col style='width:100%'></colgroup><tbody><tr><td style='border-width:0; padding:16px;'><h3><strong>&iquest;Qu&eacute; formas de pago aceptan?</strong></h3><h3>Disponemos de los siguientes medios de pago: tarjetas de cr&eacute;dito, d&eacute;bito, transferencia bancaria y efectivo.</h3><h3><strong>&iquest;Cu&aacute;l es el costo de env&iacute;o?</strong></h3><h3>El costo de env&iacute;o se calcula en base al total de la compra y ubicaci&oacute;n, y se muestra antes de confirmar la compra.</h3><h3><strong>&iquest;C&oacute;mo se realizan los env&iacute;os?</strong></h3><h3>Trabajamos con servicios de log&iacute;stica confiables para enviar a todo el pa&iacute;s.</h3><h3><strong>&iquest;D&oacute;nde puedo recibir mi pedido?</strong></h3><h3>Realizamos env&iacute;os a todo el pa&iacute;s.</h3><h3><strong>&iquest;Cu&aacute;nto tarda en llegar el pedido?</strong></h3><h3>El tiempo de entrega depende del tipo de env&iacute;o seleccionado. En general entre 3 y 5 d&iacute;as h&aacute;biles luego de acreditado el pago.</h3><h3><strong>&iquest;Cu&aacute;l es el plazo para realizar un cambio?</strong></h3><h3>Pod&eacute;s solicitar un cambio hasta 15 d&iacute;as luego de realizada la compra.</h3><h3><strong>&iquest;Qu&eacute; hago si el producto no llega en buen estado?</strong></h3><h3>Ponete en contacto con nosotros por WhatsApp o email.</h3></td></tr></tbody></table>" }
            },
            new Dictionary<string, string> {
                { "title", "Política de Devolución" },
                { "description", "Página con política de devoluciones y cambios" },
                { "content", "<table style='border-collapse:separate; border-spacing:0; border:0; border-radius:8px; overflow:hidden; width:100%;' border='0'><colgroup><col style='width:100%'></colgroup><tbody><tr><td style='border-width:0; padding:16px;'><h1 style='text-align:center;'>Pol&iacute;tica de Devoluci&oacute;n</h1></td></tr></tbody></table><table style='margin:0 auto; border-collapse:separate; border-spacing:0; border:0; border-radius:8px; overflow:hidden; max-width:1186px; width:90%;' border='0'><colgroup><col style='width:100%'></colgroup><tbody><tr><td style='border-width:0; padding:16px;'><h1>Todo lo que Necesit&aacute;s Saber</h1><p>La pol&iacute;tica de devoluci&oacute;n brinda confianza al consumidor y asegura una experiencia de compra satisfactoria.</p><h2>Cambios por Talle</h2><p>Realizamos cambios <strong>una &uacute;nica vez</strong> por el talle de la prenda adquirida.</p><ol><li><strong>Contactanos</strong>: Escribinos por WhatsApp para consultar sobre el cambio.</li><li><strong>Condiciones</strong>: La prenda debe ser devuelta en <strong>&oacute;ptimas condiciones</strong>, sin signos de uso y con etiquetas originales.</li></ol><h2>Costos de Env&iacute;o</h2><p>El costo del env&iacute;o para la devoluci&oacute;n corre <strong>por cuenta del cliente</strong>.</p><h2>Importancia de la Pol&iacute;tica</h2><ul><li><strong>Genera confianza</strong>: Los consumidores se sienten m&aacute;s seguros al saber que pueden devolver productos.</li><li><strong>Fomenta la lealtad</strong>: Un buen servicio convierte a un comprador ocasional en un cliente recurrente.</li><li><strong>Reduce incertidumbres</strong>: Reglas claras minimizan conflictos y malentendidos.</li></ul><p>No dudes en contactarnos para cualquier consulta. &iexcl;Tu satisfacci&oacute;n es nuestra prioridad!</p></td></tr></tbody></table>" }
            },
            new Dictionary<string, string> {
                { "title", "Formulario de Contacto" },
                { "description", "Página con formulario de contacto que envía email a la empresa" },
                { "content", "<table style='border-collapse:separate; border-spacing:0; border:0; border-radius:8px; overflow:hidden; width:100%;' border='0'><colgroup><col style='width:100%'></colgroup><tbody><tr><td style='border-width:0; padding:16px;'><h1 style='text-align:center;'>Contacto</h1><p style='text-align:center; color:#666;'>Complet&aacute; el formulario y nos pondremos en contacto a la brevedad.</p></td></tr></tbody></table><!-- FORMULARIO_CONTACTO -->" }
            },
            new Dictionary<string, string> {
                { "title", "Quiénes Somos" },
                { "description", "Página institucional sobre la empresa" },
                { "content", "<table style='border-collapse:separate; border-spacing:0; border:0; border-radius:8px; overflow:hidden; width:100%;' border='0'><colgroup><col style='width:100%'></colgroup><tbody><tr><td style='border-width:0; padding:16px;'><h1 style='text-align:center;'>Qui&eacute;nes Somos</h1></td></tr></tbody></table><table style='margin:0 auto; border-collapse:separate; border-spacing:0; border:0; border-radius:8px; overflow:hidden; max-width:1186px; width:90%;' border='0'><colgroup><col style='width:100%'></colgroup><tbody><tr><td style='border-width:0; padding:16px;'><h1>Nuestra Empresa</h1><p>Somos un comercio con una larga trayectoria, dedicados a ofrecer los mejores productos con <strong>pasi&oacute;n y compromiso con la calidad</strong>.</p><h2>Nuestra Historia</h2><p>A lo largo de los a&ntilde;os hemos acompa&ntilde;ado a generaciones de clientes que conf&iacute;an en nosotros. Nuestra experiencia refleja <strong>constancia y dedicaci&oacute;n</strong> en cada detalle.</p><h2>Nuestra Filosof&iacute;a</h2><p>Creemos que cada producto es m&aacute;s que una simple compra: es una experiencia &uacute;nica que conecta con nuestros clientes.</p><h2>Qu&eacute; Ofrecemos</h2><ul><li><strong>Productos seleccionados</strong> cuidadosamente para ofrecer variedad y calidad.</li><li>Atenci&oacute;n personalizada, basada en la confianza y el respeto.</li><li>Un espacio donde cada cliente encuentra lo que refleja su estilo.</li></ul><h2>Te Invitamos a Conocernos</h2><p>Ven&iacute; a vivir la experiencia de un comercio fiel a sus valores y a su comunidad. Descubr&iacute; el compromiso que nos distingue.</p></td></tr></tbody></table>" }
            },
        } },
        // Estilos por defecto para tablas: bordes redondeados, overflow hidden
        { "table_default_styles", new Dictionary<string, string>
            {
                { "border-collapse", "separate" },
                { "border-spacing", "0" },
                { "border", "1px solid #ccc" },
                { "border-radius", "8px" },
                { "overflow", "hidden" },
                { "width", "100%" }
            }
        },
        { "table_default_attributes", new Dictionary<string, string>
            {
                { "border", "0" }
            }
        },
        { "content_style", "table { border-collapse: separate; border-spacing: 0; border: 1px solid #ccc; border-radius: 8px; overflow: hidden; } table td, table th { border: 1px solid #ccc; padding: 8px; } table tr:first-child td:first-child, table tr:first-child th:first-child { border-top-left-radius: 8px; } table tr:first-child td:last-child, table tr:first-child th:last-child { border-top-right-radius: 8px; } table tr:last-child td:first-child { border-bottom-left-radius: 8px; } table tr:last-child td:last-child { border-bottom-right-radius: 8px; }" },
        { "branding", false },
        { "skin", IsDarkTheme ? "oxide-dark" : "oxide" },
        { "content_css", (IsDarkTheme ? "dark" : "default") + ",https://cdnjs.cloudflare.com/ajax/libs/font-awesome/6.5.1/css/all.min.css" }
    };
}
