using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using System.Net.Http.Json;
using Dalbeto.UI.Services;

namespace Dalbeto.UI.Pages;

[Route("/compra-licencia-success")]
[Layout(typeof(Dalbeto.UI.Shared.EmptyLayout))]
public class CompraLicenciaSuccess : ComponentBase
{
    [Inject]
    private ILocalizationService L { get; set; }

    [Inject]
    private NavigationManager NavigationManager { get; set; }

    /// <summary>
    /// Sequence numbers are fixed literals and unique across this method and both helpers, so the
    /// renderer's diff can match frames between renders. New elements need unused numbers, not
    /// reused ones.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        // AddAttribute takes an object, so the lambda is cast to RenderFragment to give PageTitle
        // a child-content delegate rather than an untyped value.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
            title.AddContent(2, L.T("compraLicenciaSuccess.titulo"))));
        builder.CloseComponent();

        builder.OpenComponent<RadzenStack>(4);
        builder.AddAttribute(5, "JustifyContent", JustifyContent.Center);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(page =>
        {
            page.OpenComponent<RadzenCard>(7);
            page.AddAttribute(8, "class", "rz-shadow-3 rz-border-radius-4");
            page.AddAttribute(9, "style", "padding: 0; overflow: hidden; background-color: var(--rz-base-background-color);");
            page.AddAttribute(10, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<RadzenRow>(11);
                card.AddAttribute(12, "Gap", "0");
                card.AddAttribute(13, "ChildContent", (RenderFragment)(row =>
                {
                    // Call order decides layout: the confirmation column comes first, so it sits
                    // on the left or on top.
                    BuildConfirmationColumn(row);
                    BuildLoginColumn(row);
                }));
                card.CloseComponent();
            }));
            page.CloseComponent();

            // The caption's numbers jump to 59 because 11 to 57 are used by the row content and
            // the two helpers.
            page.OpenComponent<RadzenText>(59);
            page.AddAttribute(60, "Text", L.T("compraLicencia.copyright"));
            page.AddAttribute(61, "TextStyle", TextStyle.Caption);
            page.AddAttribute(62, "TextAlign", TextAlign.Center);
            page.AddAttribute(63, "Style", "width: 100%; margin-top: 20px");
            page.AddAttribute(64, "TagName", TagName.P);
            page.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildConfirmationColumn(RenderTreeBuilder row)
    {
        row.OpenComponent<RadzenColumn>(14);
        // Size 12 gives the column the full width on the smallest screens. SizeSM 6 splits the row
        // into two equal halves from the small breakpoint up.
        row.AddAttribute(15, "Size", (int?)12);
        row.AddAttribute(16, "SizeSM", (int?)6);
        row.AddAttribute(17, "Class", "rz-background-color-success rz-p-12");
        row.AddAttribute(18, "style", "background-image: radial-gradient(circle at 4rem 4rem, var(--rz-success-lighter) 0%, var(--rz-success-lighter-darker) 80%); position: relative; padding-top: 24px; padding-right: 24px; padding-bottom: 24px; padding-left: 24px");
        row.AddAttribute(19, "ChildContent", (RenderFragment)(column =>
        {
            column.OpenComponent<RadzenStack>(20);
            column.AddAttribute(21, "Style", "display: block");
            column.AddAttribute(22, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<RadzenText>(23);
                stack.AddAttribute(24, "Text", L.T("compraLicenciaSuccess.compraRealizada"));
                stack.AddAttribute(25, "TextStyle", TextStyle.H5);
                stack.AddAttribute(26, "class", "mb-4");
                stack.AddAttribute(27, "TagName", TagName.H2);
                // White text with a transparent background keeps the heading readable on the
                // success gradient set on the column.
                stack.AddAttribute(28, "Style", "background-color: rgba(255, 255, 255, 0); color: #ffffff; margin-bottom: 0px");
                stack.CloseComponent();

                stack.OpenComponent<RadzenRow>(30);
                stack.AddAttribute(31, "ChildContent", (RenderFragment)(textRow =>
                {
                    textRow.OpenComponent<RadzenText>(32);
                    textRow.AddAttribute(33, "Text", L.T("compraLicenciaSuccess.licenciaActivadaCorrectamente"));
                    textRow.AddAttribute(34, "class", "mb-4");
                    textRow.AddAttribute(35, "TagName", TagName.Div);
                    textRow.AddAttribute(36, "Style", "font-size: 16px; color: #ffffff; margin-bottom: 0px");
                    textRow.CloseComponent();
                }));
                stack.CloseComponent();
            }));
            column.CloseComponent();
        }));
        row.CloseComponent();
    }

    private void BuildLoginColumn(RenderTreeBuilder row)
    {
        row.OpenComponent<RadzenColumn>(38);
        row.AddAttribute(39, "Size", (int?)12);
        row.AddAttribute(40, "SizeSM", (int?)6);
        row.AddAttribute(41, "class", "rz-p-12");
        row.AddAttribute(42, "ChildContent", (RenderFragment)(column =>
        {
            column.OpenComponent<RadzenAlert>(43);
            column.AddAttribute(44, "Shade", Shade.Dark);
            column.AddAttribute(45, "Variant", Variant.Flat);
            column.AddAttribute(46, "Size", AlertSize.Large);
            column.AddAttribute(47, "AlertStyle", AlertStyle.Success);
            column.AddAttribute(48, "ChildContent", (RenderFragment)(alert =>
                alert.AddContent(49, L.T("compraLicenciaSuccess.yaUtilizar"))));
            column.CloseComponent();

            column.OpenComponent<RadzenRow>(51);
            column.AddAttribute(52, "JustifyContent", JustifyContent.End);
            column.AddAttribute(53, "ChildContent", (RenderFragment)(buttonRow =>
            {
                buttonRow.OpenComponent<RadzenButton>(54);
                buttonRow.AddAttribute(55, "Text", L.T("compraLicenciaSuccess.ingresar"));
                buttonRow.AddAttribute(56, "Icon", "login");
                // Passing this as the receiver lets Blazor re-render this component after the
                // click handler runs.
                buttonRow.AddAttribute(57, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, IngresarClick));
                buttonRow.CloseComponent();
            }));
            column.CloseComponent();
        }));
        row.CloseComponent();
    }

    /// <summary>
    /// Blazor renders once while this await is still pending and again after it finishes. The first
    /// render can therefore show whatever L.T returns before initialization ends.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await L.InitializeAsync();
    }

    private void IngresarClick()
    {
        // With forceLoad false, navigation stays client-side inside the running app instead of
        // reloading the page from the server.
        NavigationManager.NavigateTo("/login", forceLoad: false);
    }
}
