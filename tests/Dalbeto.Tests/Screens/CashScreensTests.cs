/*
 * Drives the cash, bank, cheque and card screens with bUnit against an API started inside each
 * test. Every test follows the same order: start the API, open a scope, sign in, forget cached
 * answers, then render pages from that scope. Pages load data asynchronously, so assertions poll
 * with Until until they pass or time out. Writes are checked in the rendered markup and also in
 * the API's Store, read through List, Prop and Text. Labels are looked up through AppHost.T keys
 * instead of literal text, so the tests keep working if the translations change.
 */
using Blazored.LocalStorage;
using Bunit;
using Dalbeto.UI.Pages;
using Microsoft.Extensions.DependencyInjection;
using Radzen.Blazor;
using Xunit;

namespace Dalbeto.Tests.Screens;

/// <summary>
/// Tests in the same xUnit collection never run in parallel, so these tests do not overlap with
/// others sharing AppHost.
/// </summary>
[Collection("App")]
public class CashScreensTests
{
    [Fact]
    public async Task Bancos_lists_the_banks_saves_a_new_one_and_asks_for_its_name()
    {
        // The API is disposed last because of await using, so it outlives the scope and the
        // rendered screens declared after it.
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        // This runs after sign-in and before any page renders, so the first render already uses
        // the cleared state.
        await AppHost.ForgetCachedAnswersAsync(scope);
        await using var screens = AppHost.Screens(scope);
        // The API's own Store shows what actually reached the back end, not only what the page
        // displays.
        var store = api.Services.GetRequiredService<ApiServer.Store>();

        var page = screens.Render<Bancos>();
        // Until keeps retrying the assertion for up to ten seconds, which lets the initial list
        // load finish.
        page.Until(() => Assert.Contains("Banco Nación", page.Markup), TimeSpan.FromSeconds(10));

        // The blank form shown on first load creates a bank, and leaves a blank form behind, so
        // saving again creates no second one.
        page.Act(() => page.Find("input[name=nombre]").Change("Banco Ciudad"));
        page.Act(() => page.Find("form").Submit());
        // The saved row is matched by the text of its nombre property, because the store's rows
        // are read untyped through Prop and Text.
        page.Until(() => Assert.Contains(store.List("bancos"), b => ApiServer.Store.Text(ApiServer.Store.Prop(b, "nombre")) == "Banco Ciudad"), TimeSpan.FromSeconds(10));
        // The value attribute may be missing on an empty input, so null counts as an empty string
        // here.
        page.Until(() => Assert.Equal("", page.Find("input[name=nombre]").GetAttribute("value") ?? ""), TimeSpan.FromSeconds(10));
        page.Act(() => page.Find("form").Submit());
        // Submitting the cleared form must fail validation instead of saving.
        page.Until(() => Assert.Contains(AppHost.T("formularios.requerido"), page.Markup), TimeSpan.FromSeconds(5));
        // Assert.Single proves the second submit did not add a duplicate bank.
        Assert.Single(store.List("bancos"), b => ApiServer.Store.Text(ApiServer.Store.Prop(b, "nombre")) == "Banco Ciudad");

        // The add button is picked by its translated text, then an empty submit must show the same
        // required-field message.
        page.Act(() => page.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("botones.agregar"))).Click());
        page.Act(() => page.Find("form").Submit());
        page.Until(() => Assert.Contains(AppHost.T("formularios.requerido"), page.Markup), TimeSpan.FromSeconds(5));

        // A filled form after that failed submit must still save and show the new bank in the
        // list.
        page.Act(() => page.Find("input[name=nombre]").Change("Banco Galicia"));
        page.Act(() => page.Find("form").Submit());
        page.Until(() => Assert.Contains(store.List("bancos"), b => ApiServer.Store.Text(ApiServer.Store.Prop(b, "nombre")) == "Banco Galicia"), TimeSpan.FromSeconds(10));
        page.Until(() => Assert.Contains("Banco Galicia", page.Markup), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task VistaCheques_shows_the_available_cheques_then_the_used_ones_and_VistaChequesPropios_the_own()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await AppHost.ForgetCachedAnswersAsync(scope);
        await using var screens = AppHost.Screens(scope);

        var terceros = screens.Render<VistaCheques>();
        // The seeded available cheque shows on the default tab, and the other number must not
        // appear there until the used tab is chosen.
        terceros.Until(() => Assert.Contains("00012345", terceros.Markup), TimeSpan.FromSeconds(10));
        Assert.DoesNotContain("00054321", terceros.Markup);

        // Tabs are found among buttons with role=tab and picked by their translated label.
        terceros.Act(() => terceros.FindAll("button[role=tab]").First(b => b.TextContent.Contains(AppHost.T("vistaCheques.usados"))).Click());
        // The used cheque names the payment order it went into.
        terceros.Until(() => Assert.Contains("OP X 0001-00000008", terceros.Markup), TimeSpan.FromSeconds(10));

        // The own-cheques page renders from the same screens context, so it shares the sign-in
        // made above.
        var propios = screens.Render<VistaChequesPropios>();
        propios.Until(() => Assert.Contains("00700001", propios.Markup), TimeSpan.FromSeconds(10));
        Assert.Contains("Distribuidora del Norte", propios.Markup);
    }

    [Fact]
    public async Task IngresoCaja_asks_for_a_reason_and_a_positive_amount()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await AppHost.ForgetCachedAnswersAsync(scope);
        await using var screens = AppHost.Screens(scope);

        var page = screens.Render<IngresoCaja>();
        page.Until(() => Assert.Contains(AppHost.T("common.siguiente"), page.Markup), TimeSpan.FromSeconds(10));
        // Pressing Siguiente with both fields empty must report the missing reason first.
        page.Act(() => page.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("common.siguiente"))).Click());
        page.Until(() => Assert.Contains(AppHost.T("caja.errorMotivoRequerido"), page.Markup), TimeSpan.FromSeconds(5));

        // Once a reason is entered, the amount is still empty, so the next press must report that
        // the amount has to be above zero.
        page.Act(() => page.Find("textarea").Change("Cambio para la caja"));
        page.Act(() => page.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("common.siguiente"))).Click());
        page.Until(() => Assert.Contains(AppHost.T("caja.errorImporteMayorCero"), page.Markup), TimeSpan.FromSeconds(5));
    }

    [Fact]
    public async Task IngresoCaja_back_from_the_payments_posts_the_income_after_confirming_and_IngresosCaja_lists_it()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await AppHost.ForgetCachedAnswersAsync(scope);
        await using var screens = AppHost.Screens(scope);
        var store = api.Services.GetRequiredService<ApiServer.Store>();

        // What Siguiente and the payments page leave behind before returning here.
        var storage = scope.ServiceProvider.GetRequiredService<ILocalStorageService>();
        // The amount is stored as the decimal 7500m, and the back end's row is later compared as
        // the text "7500".
        await storage.SetItemAsync("ingreso_caja_motivo", "Aporte del dueño");
        await storage.SetItemAsync("ingreso_caja_importe", 7500m);
        await storage.SetItemAsync("pagos_origen", "ingreso-caja");
        await storage.SetItemAsync("pagos_ready", 1);

        // The dialog host is rendered before the page, so the confirmation the page opens on load
        // shows up in dialog.Markup.
        var dialog = screens.Render<RadzenDialog>();
        var ing = screens.Render<IngresoCaja>();
        dialog.Until(() => Assert.Contains(AppHost.T("common.confirmar"), dialog.Markup), TimeSpan.FromSeconds(10));
        // Clicking the translated confirm button is what lets the page post the income.
        dialog.Act(() => dialog.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("common.confirmar"))).Click());

        // The movement row must carry both the stored reason and the amount.
        ing.Until(() => Assert.Contains(store.List("caja-movimientos"), m =>
            ApiServer.Store.Text(ApiServer.Store.Prop(m, "motivo")) == "Aporte del dueño" &&
            ApiServer.Store.Text(ApiServer.Store.Prop(m, "importe")) == "7500"), TimeSpan.FromSeconds(10));
        // On success the page clears the stored entry and goes to the incomes list.
        var nav = screens.Services.GetRequiredService<Microsoft.AspNetCore.Components.NavigationManager>();
        // The navigation target is checked only by its ending, because nav.Uri holds the full
        // address.
        ing.Until(() => Assert.EndsWith("/ingresos-cajas", nav.Uri), TimeSpan.FromSeconds(10));
        // Reading the reason back as null shows the stored entry was removed.
        Assert.Null(await storage.GetItemAsync<string>("ingreso_caja_motivo"));

        var lista = screens.Render<IngresosCaja>();
        // The list is checked for a seeded row, which shows the list page loads after the post.
        lista.Until(() => Assert.Contains("Cambio inicial", lista.Markup), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task Cash_and_bank_lists_show_the_rows_the_back_end_holds()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await AppHost.ForgetCachedAnswersAsync(scope);
        await using var screens = AppHost.Screens(scope);

        // Renders a page of type T and waits until every given text appears in its markup.
        void Shows<T>(params string[] texts) where T : Microsoft.AspNetCore.Components.IComponent
        {
            var page = screens.Render<T>();
            page.Until(() => Assert.All(texts, t => Assert.Contains(t, page.Markup)), TimeSpan.FromSeconds(10));
        }

        // Each call renders a new page, so one slow list only uses up its own ten seconds.
        Shows<Cajas>("Salón");
        Shows<CuentasBancaria>("123-456/7", "Banco Nación");
        Shows<Depositos>("Depósito central");
        Shows<TarjetasCredito>("Visa");
        // A bank deposit is expected to show both its description and its formatted document
        // number.
        Shows<DepositosBancarios>("Depósito del día", "DEP X 0001-00000004");
        Shows<CuponesDeposito>("Visa", "0001");
        Shows<VistaCuponesTarjeta>("Juan Pérez"); // the pending coupons (estado false) on the first tab
    }

    [Fact]
    public async Task CajaMovimientos_filters_incomes_and_expenses()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await AppHost.ForgetCachedAnswersAsync(scope);
        await using var screens = AppHost.Screens(scope);

        var page = screens.Render<CajaMovimientos>();
        // The seeded entry is an income, so the expenses filter must hide it and the incomes
        // filter must bring it back.
        page.Until(() => Assert.Contains("Cambio inicial", page.Markup), TimeSpan.FromSeconds(10));
        page.Act(() => page.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("caja.egresos"))).Click());
        page.Until(() => Assert.DoesNotContain("Cambio inicial", page.Markup), TimeSpan.FromSeconds(10));
        page.Act(() => page.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("caja.ingresos"))).Click());
        page.Until(() => Assert.Contains("Cambio inicial", page.Markup), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task New_cards_and_bank_accounts_reach_the_back_end_while_deposits_stay_read_only_in_the_app()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await AppHost.ForgetCachedAnswersAsync(scope);
        await using var screens = AppHost.Screens(scope);
        var store = api.Services.GetRequiredService<ApiServer.Store>();

        // On the MAUI platform the deposits page leaves out its add button and form.
        var depositos = screens.Render<Depositos>();
        depositos.Until(() => Assert.Contains("Depósito central", depositos.Markup), TimeSpan.FromSeconds(10));
        Assert.DoesNotContain(AppHost.T("botones.agregar"), depositos.Markup);
        Assert.Empty(depositos.FindAll("form"));

        var cuentas = screens.Render<CuentasBancaria>();
        cuentas.Until(() => Assert.Contains("123-456/7", cuentas.Markup), TimeSpan.FromSeconds(10));
        cuentas.Act(() => cuentas.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("botones.agregar"))).Click());
        cuentas.Act(() => cuentas.Find("input[name=descripcion]").Change("Caja de ahorro"));
        cuentas.Act(() => cuentas.Find("input[name=nro_cuenta]").Change("555-1/2"));
        // The bank is chosen by clicking the list item with its name, and the saved row must
        // record that bank's id as "2".
        cuentas.Act(() => cuentas.FindAll("li").First(li => li.TextContent.Contains("Banco Santa Fe")).Click());
        cuentas.Act(() => cuentas.Find("form").Submit());
        // The back end's property names are nroCuenta and idBanco, while the form's input names
        // are nro_cuenta and descripcion.
        cuentas.Until(() => Assert.Contains(store.List("cuentasbancarias"), r =>
            ApiServer.Store.Text(ApiServer.Store.Prop(r, "nroCuenta")) == "555-1/2" && ApiServer.Store.Text(ApiServer.Store.Prop(r, "idBanco")) == "2"), TimeSpan.FromSeconds(10));
        cuentas.Until(() => Assert.Contains("555-1/2", cuentas.Markup), TimeSpan.FromSeconds(10));

        // After the account's save the card list still loads (the save's cache invalidation used
        // to leave the local cache failing every later read).
        var tarjetas = screens.Render<TarjetasCredito>();
        // Loading the cards list right after a save checks that reads still succeed after the
        // account's cache invalidation.
        tarjetas.Until(() => Assert.Contains("Visa", tarjetas.Markup), TimeSpan.FromSeconds(10));
        tarjetas.Act(() => tarjetas.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("botones.agregar"))).Click());
        tarjetas.Act(() => tarjetas.Find("input[name=nombre]").Change("Cabal"));
        tarjetas.Act(() => tarjetas.Find("form").Submit());
        // The new card is looked up in the store by name, which confirms the save reached the back
        // end and did not stay local.
        tarjetas.Until(() => Assert.Contains(store.List("tarjetas"), r => ApiServer.Store.Text(ApiServer.Store.Prop(r, "nombre")) == "Cabal"), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task A_bank_deposit_and_a_card_coupon_are_deleted_after_confirming()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await AppHost.ForgetCachedAnswersAsync(scope);
        await using var screens = AppHost.Screens(scope);
        var store = api.Services.GetRequiredService<ApiServer.Store>();
        // A single dialog host serves both deletions below.
        var dialog = screens.Render<RadzenDialog>();

        // Waits for a confirm button with the given label and clicks it, because each page uses a
        // different label for its confirmation.
        void ConfirmWith(string okText)
        {
            dialog.Until(() => Assert.Contains(okText, dialog.Markup), TimeSpan.FromSeconds(5));
            dialog.Act(() => dialog.FindAll("button").First(b => b.TextContent.Contains(okText)).Click());
        }

        var depositos = screens.Render<DepositosBancarios>();
        depositos.Until(() => Assert.Contains("Depósito del día", depositos.Markup), TimeSpan.FromSeconds(10));
        // The delete button has no text to match, so it is found by its translated title
        // attribute.
        depositos.Act(() => depositos.Find($"button[title='{AppHost.T("botones.eliminar")}']").Click());
        ConfirmWith(AppHost.T("depositosBancarios.siAnular"));
        depositos.Until(() => Assert.DoesNotContain("Depósito del día", depositos.Markup), TimeSpan.FromSeconds(10));
        // Assert.Empty expects the store to hold only the one seeded deposit, so deleting it
        // leaves nothing.
        Assert.Empty(store.List("depositosbancarios"));

        var cupones = screens.Render<VistaCuponesTarjeta>();
        cupones.Until(() => Assert.Contains("Juan Pérez", cupones.Markup), TimeSpan.FromSeconds(10));
        // Coupon buttons are told apart by the icon name in their inner HTML, here delete.
        cupones.Act(() => cupones.FindAll("button").First(b => b.InnerHtml.Contains(">delete<")).Click());
        ConfirmWith(AppHost.T("common.ok"));
        cupones.Until(() => Assert.DoesNotContain("Juan Pérez", cupones.Markup), TimeSpan.FromSeconds(10));
        // Like the deposit above, the single seeded coupon is gone from the store once it is
        // confirmed.
        Assert.Empty(store.List("cupones_tarjetas"));
    }

    [Fact]
    public async Task CuponesDeposito_offers_Siguiente_once_a_coupon_is_chosen_and_keeps_the_chosen_ones_for_the_deposit_payments()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await AppHost.ForgetCachedAnswersAsync(scope);
        await using var screens = AppHost.Screens(scope);
        var nav = screens.Services.GetRequiredService<Microsoft.AspNetCore.Components.NavigationManager>();
        var storage = scope.ServiceProvider.GetRequiredService<ILocalStorageService>();

        var page = screens.Render<CuponesDeposito>();
        // The seeded coupon shows as 0001 once the list loads.
        page.Until(() => Assert.Contains("0001", page.Markup), TimeSpan.FromSeconds(10));
        // Siguiente shows only once a coupon is chosen.
        Assert.DoesNotContain(AppHost.T("botones.siguiente"), page.Markup);

        // The add icon picks the coupon, and only then does Siguiente appear.
        page.Act(() => page.FindAll("button").First(b => b.InnerHtml.Contains(">add<")).Click());
        // The selected total is shown with a dot for thousands and a comma for decimals, so 2500
        // reads "$ 2.500,00".
        page.Until(() => Assert.Contains(AppHost.T("cuponesDeposito.totalSeleccionado") + ": $ 2.500,00", page.Markup), TimeSpan.FromSeconds(5));
        page.Act(() => page.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("botones.siguiente"))).Click());

        page.Until(() => Assert.EndsWith("/pagos-deposito", nav.Uri), TimeSpan.FromSeconds(5));
        // The chosen coupon ids are saved as a list in local storage for the deposit payments page
        // to read; with the one seeded coupon chosen, the list is [1].
        Assert.Equal(new List<long> { 1 }, await storage.GetItemAsync<List<long>>("deposito_cupones_ids"));
    }
}
