/*
 * Part of the article edit page that sets up the rich-text editor, offers a barcode lookup against
 * MercadoLibre, and starts the page after its first render. The `tinyMceConf` property builds a
 * new TinyMCE options dictionary each time it is read, so the skin and content CSS follow whatever
 * theme is active at that moment. When the code field loses focus, `OnCodigoBlur` filters out
 * unlikely codes and hands off to `BuscarEnMl`. That method stores the lookup result in
 * `mlResultado` and toggles `mlBuscando`, and `UsarDatosMl` later copies that result into
 * `updateDto`. `OnAfterRenderAsync` runs once, using `_initialized` as a guard, and checks the
 * edit permission before `LoadData` fetches anything.
 */
using Radzen;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Dalbeto.UI.Services;
using Dalbeto.Shared.Models.DTOs;
using System.Net.Http.Json;
using System.Text.Json;

namespace Dalbeto.UI.Pages;

public partial class EditArticulo
{
    /// <summary>
    /// Article identifier received as a component parameter of type long.
    /// </summary>
    [Parameter] public long Id { get; set; }
    /// <summary>
    /// Bound from the `returnPage` query-string key, and stays null when the URL does not carry
    /// that key.
    /// </summary>
    [SupplyParameterFromQuery(Name = "returnPage")] public int? ReturnPage { get; set; }
    /// <summary>
    /// Bound from the `dgPage` query-string key, and is likewise null when that key is absent from
    /// the URL.
    /// </summary>
    [SupplyParameterFromQuery(Name = "dgPage")] public int? DgPage { get; set; }

    /// <summary>
    /// A null `CurrentTheme` falls through `??` to false. `Contains` is an ordinal, case-sensitive
    /// match, so a theme name such as "material-dark" returns true but "Dark" does not.
    /// </summary>
    private bool IsDarkTheme => ThemeService.CurrentTheme?.Contains("dark") ?? false;

    /// <summary>
    /// This property is expression-bodied, so every read builds a fresh dictionary. Because of
    /// that, `skin` and `content_css` take the theme that is current at read time rather than the
    /// one at construction. The `external_plugins` entries load two scripts from site-root paths,
    /// and the `divcolorpicker` and `fontawesomeicons` toolbar buttons come from those scripts. The
    /// `extended_valid_elements` value `div[*],span[*],i[*]` lets those three tags keep any
    /// attribute. That keeps the inline styles produced by the formats and templates below, as well
    /// as icon class names. `valid_children` allows block content such as tables and headings
    /// inside a div, which the column templates depend on.
    /// </summary>
    private Dictionary<string, object> tinyMceConf => new()
    {
        ["plugins"] = "table lists link image code fullscreen visualblocks template accordion preview insertdatetime nonbreaking anchor emoticons media charmap",
        ["external_plugins"] = new Dictionary<string, string>
        {
            ["divcolorpicker"] = "/tinymce-divcolor.js",
            ["fontawesomeicons"] = "/tinymce-fontawesome.js",
        },
        ["toolbar"] = "undo redo | blocks fontfamily fontsize | bold italic underline strikethrough | forecolor backcolor divcolorpicker | alignleft aligncenter alignright alignjustify | table | bullist numlist outdent indent | link image media | charmap emoticons fontawesomeicons | anchor insertdatetime | accordion template | styles | code fullscreen preview visualblocks | removeformat",
        ["style_formats"] = new object[]
        {
            new Dictionary<string, object>
            {
                // Each entry in this style group wraps the selected blocks in a div, because
                // `wrapper` is true, and applies an inline background color. For example, "Azul
                // 100" yields a div with `background-color` set to `#bbdefb`. "Negro" is the only
                // entry that also sets `color`, so text on the dark background is drawn white. The
                // "Bordes" group that follows uses the same wrapping approach for a 1px border, a
                // radius of 8, 16 or 24 pixels, and 12px padding.
                ["title"] = "Fondo columna",
                ["items"] = new object[]
                {
                    new Dictionary<string, object> { ["title"] = "Rojo 50",     ["block"] = "div", ["styles"] = new Dictionary<string, string> { ["background-color"] = "#ffebee" }, ["wrapper"] = true },
                    new Dictionary<string, object> { ["title"] = "Rojo 100",    ["block"] = "div", ["styles"] = new Dictionary<string, string> { ["background-color"] = "#ffcdd2" }, ["wrapper"] = true },
                    new Dictionary<string, object> { ["title"] = "Rojo 200",    ["block"] = "div", ["styles"] = new Dictionary<string, string> { ["background-color"] = "#ef9a9a" }, ["wrapper"] = true },
                    new Dictionary<string, object> { ["title"] = "Rojo 300",    ["block"] = "div", ["styles"] = new Dictionary<string, string> { ["background-color"] = "#e57373" }, ["wrapper"] = true },
                    new Dictionary<string, object> { ["title"] = "Rosa 50",     ["block"] = "div", ["styles"] = new Dictionary<string, string> { ["background-color"] = "#fce4ec" }, ["wrapper"] = true },
                    new Dictionary<string, object> { ["title"] = "Rosa 100",    ["block"] = "div", ["styles"] = new Dictionary<string, string> { ["background-color"] = "#f8bbd0" }, ["wrapper"] = true },
                    new Dictionary<string, object> { ["title"] = "Rosa 200",    ["block"] = "div", ["styles"] = new Dictionary<string, string> { ["background-color"] = "#f48fb1" }, ["wrapper"] = true },
                    new Dictionary<string, object> { ["title"] = "Violeta 50",  ["block"] = "div", ["styles"] = new Dictionary<string, string> { ["background-color"] = "#f3e5f5" }, ["wrapper"] = true },
                    new Dictionary<string, object> { ["title"] = "Violeta 100", ["block"] = "div", ["styles"] = new Dictionary<string, string> { ["background-color"] = "#e1bee7" }, ["wrapper"] = true },
                    new Dictionary<string, object> { ["title"] = "Violeta 200", ["block"] = "div", ["styles"] = new Dictionary<string, string> { ["background-color"] = "#ce93d8" }, ["wrapper"] = true },
                    new Dictionary<string, object> { ["title"] = "Azul 50",     ["block"] = "div", ["styles"] = new Dictionary<string, string> { ["background-color"] = "#e3f2fd" }, ["wrapper"] = true },
                    new Dictionary<string, object> { ["title"] = "Azul 100",    ["block"] = "div", ["styles"] = new Dictionary<string, string> { ["background-color"] = "#bbdefb" }, ["wrapper"] = true },
                    new Dictionary<string, object> { ["title"] = "Azul 200",    ["block"] = "div", ["styles"] = new Dictionary<string, string> { ["background-color"] = "#90caf9" }, ["wrapper"] = true },
                    new Dictionary<string, object> { ["title"] = "Azul 300",    ["block"] = "div", ["styles"] = new Dictionary<string, string> { ["background-color"] = "#64b5f6" }, ["wrapper"] = true },
                    new Dictionary<string, object> { ["title"] = "Celeste 50",  ["block"] = "div", ["styles"] = new Dictionary<string, string> { ["background-color"] = "#e0f7fa" }, ["wrapper"] = true },
                    new Dictionary<string, object> { ["title"] = "Celeste 100", ["block"] = "div", ["styles"] = new Dictionary<string, string> { ["background-color"] = "#b2ebf2" }, ["wrapper"] = true },
                    new Dictionary<string, object> { ["title"] = "Celeste 200", ["block"] = "div", ["styles"] = new Dictionary<string, string> { ["background-color"] = "#80deea" }, ["wrapper"] = true },
                    new Dictionary<string, object> { ["title"] = "Verde 50",    ["block"] = "div", ["styles"] = new Dictionary<string, string> { ["background-color"] = "#e8f5e9" }, ["wrapper"] = true },
                    new Dictionary<string, object> { ["title"] = "Verde 100",   ["block"] = "div", ["styles"] = new Dictionary<string, string> { ["background-color"] = "#c8e6c9" }, ["wrapper"] = true },
                    new Dictionary<string, object> { ["title"] = "Verde 200",   ["block"] = "div", ["styles"] = new Dictionary<string, string> { ["background-color"] = "#a5d6a7" }, ["wrapper"] = true },
                    new Dictionary<string, object> { ["title"] = "Verde 300",   ["block"] = "div", ["styles"] = new Dictionary<string, string> { ["background-color"] = "#81c784" }, ["wrapper"] = true },
                    new Dictionary<string, object> { ["title"] = "Amarillo 50",   ["block"] = "div", ["styles"] = new Dictionary<string, string> { ["background-color"] = "#fffde7" }, ["wrapper"] = true },
                    new Dictionary<string, object> { ["title"] = "Amarillo 100",  ["block"] = "div", ["styles"] = new Dictionary<string, string> { ["background-color"] = "#fff9c4" }, ["wrapper"] = true },
                    new Dictionary<string, object> { ["title"] = "Amarillo 200",  ["block"] = "div", ["styles"] = new Dictionary<string, string> { ["background-color"] = "#fff59d" }, ["wrapper"] = true },
                    new Dictionary<string, object> { ["title"] = "Naranja 50",    ["block"] = "div", ["styles"] = new Dictionary<string, string> { ["background-color"] = "#fff3e0" }, ["wrapper"] = true },
                    new Dictionary<string, object> { ["title"] = "Naranja 100",   ["block"] = "div", ["styles"] = new Dictionary<string, string> { ["background-color"] = "#ffe0b2" }, ["wrapper"] = true },
                    new Dictionary<string, object> { ["title"] = "Naranja 200",   ["block"] = "div", ["styles"] = new Dictionary<string, string> { ["background-color"] = "#ffcc80" }, ["wrapper"] = true },
                    new Dictionary<string, object> { ["title"] = "Naranja 300",   ["block"] = "div", ["styles"] = new Dictionary<string, string> { ["background-color"] = "#ffab40" }, ["wrapper"] = true },
                    new Dictionary<string, object> { ["title"] = "Marrón 50",    ["block"] = "div", ["styles"] = new Dictionary<string, string> { ["background-color"] = "#efebe9" }, ["wrapper"] = true },
                    new Dictionary<string, object> { ["title"] = "Marrón 100",   ["block"] = "div", ["styles"] = new Dictionary<string, string> { ["background-color"] = "#d7ccc8" }, ["wrapper"] = true },
                    new Dictionary<string, object> { ["title"] = "Gris 50",      ["block"] = "div", ["styles"] = new Dictionary<string, string> { ["background-color"] = "#fafafa" }, ["wrapper"] = true },
                    new Dictionary<string, object> { ["title"] = "Gris 100",     ["block"] = "div", ["styles"] = new Dictionary<string, string> { ["background-color"] = "#f5f5f5" }, ["wrapper"] = true },
                    new Dictionary<string, object> { ["title"] = "Gris 200",     ["block"] = "div", ["styles"] = new Dictionary<string, string> { ["background-color"] = "#eeeeee" }, ["wrapper"] = true },
                    new Dictionary<string, object> { ["title"] = "Gris 300",     ["block"] = "div", ["styles"] = new Dictionary<string, string> { ["background-color"] = "#e0e0e0" }, ["wrapper"] = true },
                    new Dictionary<string, object> { ["title"] = "Gris 400",     ["block"] = "div", ["styles"] = new Dictionary<string, string> { ["background-color"] = "#bdbdbd" }, ["wrapper"] = true },
                    new Dictionary<string, object> { ["title"] = "Blanco",       ["block"] = "div", ["styles"] = new Dictionary<string, string> { ["background-color"] = "#ffffff" }, ["wrapper"] = true },
                    new Dictionary<string, object> { ["title"] = "Negro",        ["block"] = "div", ["styles"] = new Dictionary<string, string> { ["background-color"] = "#212121", ["color"] = "#ffffff" }, ["wrapper"] = true },
                    new Dictionary<string, object> { ["title"] = "Sin fondo",    ["block"] = "div", ["styles"] = new Dictionary<string, string> { ["background-color"] = "" },        ["wrapper"] = true },
                }
            },
            new Dictionary<string, object>
            {
                ["title"] = "Bordes",
                ["items"] = new object[]
                {
                    new Dictionary<string, object> { ["title"] = "Redondeado 8px",  ["block"] = "div", ["styles"] = new Dictionary<string, string> { ["border"] = "1px solid #ddd", ["border-radius"] = "8px",  ["padding"] = "12px" }, ["wrapper"] = true },
                    new Dictionary<string, object> { ["title"] = "Redondeado 16px", ["block"] = "div", ["styles"] = new Dictionary<string, string> { ["border"] = "1px solid #ddd", ["border-radius"] = "16px", ["padding"] = "12px" }, ["wrapper"] = true },
                    new Dictionary<string, object> { ["title"] = "Redondeado 24px", ["block"] = "div", ["styles"] = new Dictionary<string, string> { ["border"] = "1px solid #ddd", ["border-radius"] = "24px", ["padding"] = "12px" }, ["wrapper"] = true },
                    new Dictionary<string, object> { ["title"] = "Sin borde",       ["block"] = "div", ["styles"] = new Dictionary<string, string> { ["border"] = "",         ["border-radius"] = "",     ["padding"] = "" },        ["wrapper"] = true },
                }
            },
        },
        ["height"] = 300,
        ["menubar"] = "edit view insert format table",
        ["table_toolbar"] = "tableprops tabledelete | tableinsertrowbefore tableinsertrowafter tabledeleterow | tableinsertcolbefore tableinsertcolafter tabledeletecol",
        ["block_formats"] = "Paragraph=p; Heading 1=h1; Heading 2=h2; Heading 3=h3; Heading 4=h4; Heading 5=h5; Heading 6=h6; Div=div; Pre=pre; Blockquote=blockquote",
        ["extended_valid_elements"] = "div[*],span[*],i[*]",
        ["valid_children"] = "+body[div],+div[p|h1|h2|h3|h4|h5|h6|div|ul|ol|li|table|img|span|a|br|strong|em|blockquote|pre]",
        ["templates"] = new[]
        {
            new Dictionary<string, string>
            {
                // These templates feed the `template` plugin. Each template's `content` is raw
                // HTML that is inserted as written, with accented letters written as HTML
                // entities. The table template repeats the same inline table styling that
                // `table_default_styles` and `content_style` apply further down. As a result, an
                // inserted table looks the same as one created from the toolbar. The column
                // templates use flex divs with `flex:1`, so two, three or four columns share the
                // width equally.
                ["title"] = "Ficha técnica",
                ["description"] = "Tabla con especificaciones del producto",
                ["content"] = "<h3>Ficha T&eacute;cnica</h3><table style='width:100%; border-collapse:separate; border-spacing:0; border:1px solid #ccc; border-radius:8px; overflow:hidden;'><tbody><tr><td style='border:1px solid #ccc; padding:8px; width:30%;'><strong>Caracter&iacute;stica</strong></td><td style='border:1px solid #ccc; padding:8px;'>Valor</td></tr><tr><td style='border:1px solid #ccc; padding:8px;'><strong>Caracter&iacute;stica</strong></td><td style='border:1px solid #ccc; padding:8px;'>Valor</td></tr></tbody></table>"
            },
            new Dictionary<string, string>
            {
                ["title"] = "Descripción con imagen",
                ["description"] = "Sección con imagen a la izquierda y texto a la derecha",
                ["content"] = "<div style='display:flex; gap:16px; align-items:flex-start;'><div style='flex:0 0 200px;'><p><img src='' alt='Imagen del producto' style='max-width:100%;' /></p></div><div style='flex:1;'><h3>T&iacute;tulo</h3><p>Descripci&oacute;n del producto aqu&iacute;.</p></div></div>"
            },
            new Dictionary<string, string>
            {
                ["title"] = "Lista de características",
                ["description"] = "Lista con viñetas para destacar características",
                ["content"] = "<h3>Caracter&iacute;sticas</h3><ul><li>Caracter&iacute;stica 1</li><li>Caracter&iacute;stica 2</li><li>Caracter&iacute;stica 3</li></ul>"
            },
            new Dictionary<string, string>
            {
                ["title"] = "Nota / Advertencia",
                ["description"] = "Caja destacada para notas o advertencias",
                ["content"] = "<div style='background:#fff3cd; border:1px solid #ffc107; border-radius:4px; padding:12px; margin:8px 0;'><strong>Nota:</strong> Texto de la nota aqu&iacute;.</div>"
            },
            new Dictionary<string, string>
            {
                ["title"] = "Dos columnas",
                ["description"] = "Contenido dividido en dos columnas iguales",
                ["content"] = "<div style='display:flex; gap:16px;'><div style='flex:1; border:1px solid #ddd; padding:12px; border-radius:4px;'><h4>Columna 1</h4><p>Contenido aqu&iacute;.</p></div><div style='flex:1; border:1px solid #ddd; padding:12px; border-radius:4px;'><h4>Columna 2</h4><p>Contenido aqu&iacute;.</p></div></div>"
            },
            new Dictionary<string, string>
            {
                ["title"] = "Tres columnas",
                ["description"] = "Contenido dividido en tres columnas iguales",
                ["content"] = "<div style='display:flex; gap:16px;'><div style='flex:1; border:1px solid #ddd; padding:12px; border-radius:4px;'><h4>Columna 1</h4><p>Contenido aqu&iacute;.</p></div><div style='flex:1; border:1px solid #ddd; padding:12px; border-radius:4px;'><h4>Columna 2</h4><p>Contenido aqu&iacute;.</p></div><div style='flex:1; border:1px solid #ddd; padding:12px; border-radius:4px;'><h4>Columna 3</h4><p>Contenido aqu&iacute;.</p></div></div>"
            },
            new Dictionary<string, string>
            {
                ["title"] = "Cuatro columnas",
                ["description"] = "Contenido dividido en cuatro columnas iguales",
                ["content"] = "<div style='display:flex; gap:16px;'><div style='flex:1; border:1px solid #ddd; padding:12px; border-radius:4px;'><h4>Columna 1</h4><p>Contenido aqu&iacute;.</p></div><div style='flex:1; border:1px solid #ddd; padding:12px; border-radius:4px;'><h4>Columna 2</h4><p>Contenido aqu&iacute;.</p></div><div style='flex:1; border:1px solid #ddd; padding:12px; border-radius:4px;'><h4>Columna 3</h4><p>Contenido aqu&iacute;.</p></div><div style='flex:1; border:1px solid #ddd; padding:12px; border-radius:4px;'><h4>Columna 4</h4><p>Contenido aqu&iacute;.</p></div></div>"
            },
        },
        ["table_default_styles"] = new Dictionary<string, string>
        {
            ["border-collapse"] = "separate",
            ["border-spacing"]  = "0",
            ["border"]          = "1px solid #ccc",
            ["border-radius"]   = "8px",
            ["overflow"]        = "hidden",
            ["width"]           = "100%",
        },
        ["table_default_attributes"] = new Dictionary<string, string>
        {
            ["border"] = "0",
        },
        ["content_style"] = "table { border-collapse: separate; border-spacing: 0; border: 1px solid #ccc; border-radius: 8px; overflow: hidden; } table td, table th { border: 1px solid #ccc; padding: 8px; } table tr:first-child td:first-child, table tr:first-child th:first-child { border-top-left-radius: 8px; } table tr:first-child td:last-child, table tr:first-child th:last-child { border-top-right-radius: 8px; } table tr:last-child td:first-child { border-bottom-left-radius: 8px; } table tr:last-child td:last-child { border-bottom-right-radius: 8px; }",
        ["branding"] = false,
        ["skin"] = IsDarkTheme ? "oxide-dark" : "oxide",
        ["content_css"] = (IsDarkTheme ? "dark" : "default") + ",https://cdnjs.cloudflare.com/ajax/libs/font-awesome/6.5.1/css/all.min.css",
    };

    // Integration connectivity flags
    private bool hayIntegraciones => mlConectado || wcConectado || psConectado || tnConectado || sfConectado || waConectado || pyConectado;

    // ML search
    private async Task OnCodigoBlur()
    {
        // Reads the code straight from `updateDto`, so the check sees the value as it stands after
        // the blur.
        var codigo = updateDto.Codigo;
        // Blank codes and codes shorter than 8 characters exit without a lookup. For example,
        // "1234567" stops here.
        if (string.IsNullOrWhiteSpace(codigo) || codigo.Length < 8) return;
        // Every character must pass `char.IsDigit`, which accepts any Unicode decimal digit, not
        // only ASCII. A code such as "ABC12345" passes the length test but stops here, while
        // "7791234567890" continues to the lookup.
        if (!codigo.All(char.IsDigit)) return;
        await BuscarEnMl();
    }

    private async Task BuscarEnMl()
    {
        // Only blankness is rechecked here, so calling this method directly skips the length and
        // digit filter applied in `OnCodigoBlur`.
        var codigo = updateDto.Codigo;
        if (string.IsNullOrWhiteSpace(codigo)) return;

        // The busy flag is set and any previous result is cleared before the await, so a stale
        // result cannot remain on screen during a new lookup.
        mlBuscando = true;
        mlResultado = null;
        // Forces a render now, so the busy state is shown while the request below is still
        // pending.
        StateHasChanged();

        try
        {
            // `Uri.EscapeDataString` encodes the code so that characters such as & or spaces
            // cannot break the query string.
            var apiResult = await DataService.GetAsync<ApiResponse<BusquedaMlResultDto>>($"api/articulos/buscar-ml?codigo={Uri.EscapeDataString(codigo)}");
            // A null response, a `Success` value other than true, or a null `Data` all fall
            // through to the notification.
            if (apiResult?.Success == true && apiResult.Data != null)
            {
                mlResultado = apiResult.Data;
                // Returning from inside the `try` still runs the `finally` block, so the busy flag
                // is reset on the success path too.
                return;
            }
            // Reached only when the request completed without yielding data. If the request
            // throws, the empty `catch` absorbs it and no notification is shown.
            NotificationService.Notify(new NotificationMessage
            {
                Severity = NotificationSeverity.Info,
                Summary = "No encontrado en MercadoLibre"
            });
        }
        catch { }
        finally
        {
            // Runs on all three paths (found, not found, and exception), so `mlBuscando` cannot
            // stay true after a lookup.
            mlBuscando = false;
            // A second render is needed here to show either the result or the cleared busy state.
            StateHasChanged();
        }
    }

    /// <summary>
    /// Does nothing when there is no pending result, which covers a repeated call after the result
    /// has already been applied.
    /// </summary>
    private void UsarDatosMl()
    {
        if (mlResultado == null) return;
        // `Nombre` keeps its current value when the lookup returned no name.
        updateDto.Nombre = mlResultado.Nombre ?? updateDto.Nombre;
        // `Imagen` and `Observacion` are overwritten unconditionally, so a null image URL or
        // description from the lookup replaces existing values with null.
        updateDto.Imagen = mlResultado.ImagenUrl;
        updateDto.Observacion = mlResultado.Descripcion;
        // Clearing the result after the copy means the data can only be applied once per lookup.
        mlResultado = null;
    }

    /// <summary>
    /// Work happens only on the first render and only while `_initialized` is false. Both
    /// conditions must hold, so later renders never repeat the permission check or the load.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender && !_initialized)
        {
            // The flag is set before the first await, so an overlapping call arriving while
            // `InitializeAsync` is pending cannot enter this block a second time.
            _initialized = true;
            // Awaited before the permission check, so that call finishes before any redirect or
            // load decision is made.
            await L.InitializeAsync();
            
            // The permission name has to match this exact string. If the check fails, the method
            // returns before `LoadData` runs, so no article data is fetched for an unauthorized
            // user.
            if (!GlobalState.TienePermiso("Modificacion de Articulos"))
            {
                // Client-side navigation, since `forceLoad` is false. Because `replace` is false,
                // the edit URL stays in the browser history.
                NavigationManager.NavigateTo("/no-autorizado", false, false);
                return;
            }

            // Data loading starts only after the permission check passes, and after the first
            // render, so the page has already rendered once without the loaded data.
            await LoadData();
            // Blazor does not re-render automatically after `OnAfterRenderAsync` finishes. Without
            // this call, the data loaded above would not appear until some other event triggered a
            // render.
            StateHasChanged();
        }
    }
}
