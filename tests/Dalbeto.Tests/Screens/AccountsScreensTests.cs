/*
 * Renders account, licence and subscription screens one at a time with bUnit against a running
 * ApiServer. It checks each screen through its markup, the NotificationService messages, the
 * navigation address or the server's Store. Most tests take a signed-in api, scope and screens
 * triple from AppHost.SignedInAsync and dispose all three at the end. The registration and
 * information-page tests start an api and scope themselves without signing in. Open renders any
 * screen type given as a Type with named parameters, so one Theory can cover several screens.
 */
using Blazored.LocalStorage;
using Bunit;
using Dalbeto.Shared.Models.DTOs;
using Dalbeto.UI.Pages;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Radzen;
using Xunit;

namespace Dalbeto.Tests.Screens;

[Collection("App")]
public class AccountsScreensTests
{
    /// <summary>
    /// Upper bound for each Until loop, which retries its assertion or action until it passes or
    /// this time runs out.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Builds the render tree by hand so that the screen can be a runtime Type. Each parameter is
    /// set by name, so a name that matches no parameter of the component makes the render fail.
    /// </summary>
    private static IRenderedComponent<IComponent> Open(BunitContext screens, Type screen, params (string Name, object Value)[] parameters) =>
        screens.Render(b =>
        {
            b.OpenComponent(0, screen);
            foreach (var (name, value) in parameters) b.AddComponentParameter(1, name, value);
            b.CloseComponent();
        });

    /// <summary>
    /// Resolves the Store from the server's own services, so asserts see what the screens actually
    /// sent.
    /// </summary>
    private static ApiServer.Store StoreOf(Microsoft.AspNetCore.Builder.WebApplication api) => api.Services.GetRequiredService<ApiServer.Store>();

    [Theory]
    [InlineData(typeof(Operadors), "Caja")]
    [InlineData(typeof(CategoriasUsuarios), "Administrador")]
    [InlineData(typeof(VistaPermisosEmpresas), "Comercio Demo")]
    public async Task The_list_shows_the_rows_the_back_end_holds(Type screen, string row)
    {
        var (api, scope, screens) = await AppHost.SignedInAsync();
        // The nested usings dispose in reverse order: screens first, then scope, then api.
        await using (api) using (scope) await using (screens)
        {
            var page = Open(screens, screen);

            // The row text comes from InlineData; each screen must list the seed row that the
            // server holds for it.
            page.Until(() => Assert.Contains(row, page.Markup), Wait);
            // A read answered from the local copy refreshes it in the background through the
            // scope's database; it has to end before the scope is disposed.
            await Task.Delay(1000);
        }
    }

    [Fact]
    public async Task CategoriasUsuarios_adds_a_category_on_the_back_end()
    {
        var (api, scope, screens) = await AppHost.SignedInAsync();
        await using (api) using (scope) await using (screens)
        {
            var page = Open(screens, typeof(CategoriasUsuarios));
            // The add button exists only once the page has loaded, so the click is retried inside
            // Until until it is found.
            page.Until(() => page.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("botones.agregar"))).Click(), Wait);

            page.Until(() => page.Find("input[name=nombre]").Change("Supervisor"), Wait);
            page.Act(() => page.Find("form").Submit());

            // Passes only once the server's categorias_usuarios list holds a row named Supervisor.
            page.Until(() => Assert.Contains(StoreOf(api).List("categorias_usuarios"), c => ApiServer.Store.Text(c["nombre"]) == "Supervisor"), Wait);
        }
    }

    [Fact]
    public async Task EditarUsuario_shows_the_profile_and_saves_it_on_the_user()
    {
        var (api, scope, screens) = await AppHost.SignedInAsync();
        await using (api) using (scope) await using (screens)
        {
            var page = Open(screens, typeof(EditarUsuario));
            page.Until(() => Assert.Contains("Usuario Demo", page.Markup), Wait);

            page.Until(() => page.Find("input[name=nombre]").Change("Usuaria Demo"), Wait);
            page.Act(() => page.Find("form").Submit());

            // User 1 is the seeded demo user. Its name must change while its password stays
            // demo1234, so saving the profile must leave the password as it was.
            page.Until(() => Assert.Equal("Usuaria Demo", ApiServer.Store.Text(StoreOf(api).Get("usuarios", 1)!["nombre"])), Wait);
            Assert.Equal("demo1234", ApiServer.Store.Text(StoreOf(api).Get("usuarios", 1)!["password"]));
        }
    }

    // Registration and password reset: an empty email is refused on the page; otherwise the
    // stand-in decides by the users it holds.
    [Theory]
    [InlineData(typeof(Registro), "", "auth.debeIngresarEmail")]
    [InlineData(typeof(Registro), "nuevo@dalbeto.test", "auth.enviamosContrasena")]
    [InlineData(typeof(Registro), "demo@dalbeto.test", "El email ya está registrado")]
    [InlineData(typeof(Olvido), "", "auth.debeIngresarEmail")]
    [InlineData(typeof(Olvido), "demo@dalbeto.test", "auth.contrasenaEnviada")]
    [InlineData(typeof(Olvido), "nadie@dalbeto.test", "No hay un usuario con ese email")]
    public async Task Registro_and_Olvido_answer_through_the_back_end(Type screen, string email, string message)
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await using var screens = AppHost.Screens(scope);
        // Neither screen is signed in here; they answer the email alone.
        var page = Open(screens, screen);

        page.Until(() => page.Find("input[type=email]").Change(email), Wait);
        page.Act(() => page.Find("button.btn-primary").Click());

        // message is a key or a literal server text, and both go through AppHost.T before the
        // markup is searched.
        page.Until(() => Assert.Contains(AppHost.T(message), page.Markup), Wait);
        // Only a successful registration has to add the user to the Store.
        if (screen == typeof(Registro) && message == "auth.enviamosContrasena")
            Assert.Contains(StoreOf(api).List("usuarios"), u => ApiServer.Store.Text(u["email"]) == email);
    }

    [Fact]
    public async Task CompraLicencia_stays_unpaid()
    {
        var (api, scope, screens) = await AppHost.SignedInAsync();
        await using (api) using (scope) await using (screens)
        {
            var storage = scope.ServiceProvider.GetRequiredService<ILocalStorageService>();
            // One licence for 10000 is put in storage as a chosen purchase, the form the trial
            // page leaves it in. With it, CompraLicencia stays open instead of going back to
            // trial.
            await storage.SetItemAsync("licencia_cantidad", 1m);
            await storage.SetItemAsync("licencia_total", 10000m);
            var nav = screens.Services.GetRequiredService<NavigationManager>();
            var page = Open(screens, typeof(CompraLicencia));

            page.Until(() => page.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("compraLicencia.pagarMercadoPago"))).Click(), Wait);

            // After paying, the page must show the pending text and no activation message, and the
            // address must still be the home page.
            page.Until(() => Assert.Contains("Pago pendiente: no hay licencia paga", page.Markup), Wait);
            Assert.DoesNotContain(AppHost.T("compraLicencia.licenciaActivada"), page.Markup);
            Assert.Equal("", nav.ToBaseRelativePath(nav.Uri));
        }
    }

    [Fact]
    public async Task CompraLicencia_without_a_chosen_purchase_goes_back_to_the_trial()
    {
        var (api, scope, screens) = await AppHost.SignedInAsync();
        await using (api) using (scope) await using (screens)
        {
            var storage = scope.ServiceProvider.GetRequiredService<ILocalStorageService>();
            await storage.RemoveItemAsync("licencia_cantidad");
            await storage.RemoveItemAsync("licencia_total");
            var nav = screens.Services.GetRequiredService<NavigationManager>();

            // The redirect to trial has already happened when the render returns, so the address
            // is checked at once.
            Open(screens, typeof(CompraLicencia));

            Assert.Equal("trial", nav.ToBaseRelativePath(nav.Uri));
        }
    }

    [Fact]
    public async Task The_subscription_dialogs_offer_the_plans_and_ask_for_client_and_plan()
    {
        var (api, scope, screens) = await AppHost.SignedInAsync();
        await using (api) using (scope) await using (screens)
        {
            var notices = scope.ServiceProvider.GetRequiredService<NotificationService>();
            var agregar = Open(screens, typeof(AgregarSuscripcionDialog));
            agregar.Until(() => Assert.Contains("Plan anual", agregar.Markup), Wait);

            agregar.Act(() => agregar.FindAll("button").First(b => b.TextContent.Contains("Guardar")).Click());

            // ToArray copies the messages on each retry before searching them.
            agregar.Until(() => Assert.Contains(notices.Messages.ToArray(), m => m.Detail == "Debe seleccionar un cliente y un plan"), Wait);

            // IdPlanActual 2 must load the edit dialog with Plan mensual in its markup.
            var editar = Open(screens, typeof(EditarSuscripcionDialog), ("IdPlanActual", 2L));
            editar.Until(() => Assert.Contains("Plan mensual", editar.Markup), Wait);
        }
    }

    [Fact]
    public async Task The_company_and_branch_dialogs_save_or_ask_for_the_name()
    {
        var (api, scope, screens) = await AppHost.SignedInAsync();
        await using (api) using (scope) await using (screens)
        {
            var notices = scope.ServiceProvider.GetRequiredService<NotificationService>();
            // The dialog opens as new for user 1 with an empty EmpresaUsuarioAdminDto. After
            // saving, the Store must hold the named company with usuario 1.
            var empresa = Open(screens, typeof(AdminEmpresaDialog), ("UsuarioId", 1L), ("IsNew", true), ("Empresa", new EmpresaUsuarioAdminDto()));
            empresa.Until(() => empresa.Find("input[name=nombre]").Change("Sucursal Norte"), Wait);
            empresa.Act(() => empresa.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("botones.guardar"))).Click());
            empresa.Until(() => Assert.Contains(StoreOf(api).List("empresas"),
                e => ApiServer.Store.Text(e["nombre"]) == "Sucursal Norte" && ApiServer.Store.Text(e["usuario"]) == "1"), Wait);

            var sucursal = Open(screens, typeof(CrearSucursalDialog));
            // Pressing crear with no name must raise the ingreseNombre notice.
            sucursal.Until(() => sucursal.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("crearSucursalDialog.crear"))).Click(), Wait);
            sucursal.Until(() => Assert.Contains(notices.Messages.ToArray(), m => m.Detail == AppHost.T("crearSucursalDialog.ingreseNombre")), Wait);
        }
    }

    // The pages Mercado Pago returns to, and the features page, only inform; their button leads on.
    [Theory]
    [InlineData(typeof(CompraLicenciaSuccess), "compraLicenciaSuccess.ingresar", "login")]
    [InlineData(typeof(CompraLicenciaPending), "compraLicenciaPending.reintentar", "login")]
    [InlineData(typeof(CompraLicenciaFailure), "compraLicenciaFailure.reintentar", "trial")]
    [InlineData(typeof(MpPendiente), "mercadoPago.pendiente.retryButton", "login")]
    [InlineData(typeof(Funcionalidades), "nav.ingresar", "login")]
    public async Task An_information_page_leads_on(Type screen, string button, string target)
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await using var screens = AppHost.Screens(scope);
        var nav = screens.Services.GetRequiredService<NavigationManager>();
        var page = Open(screens, screen);

        // The button is found by its translated text, and Until retries the click until the page
        // has rendered it.
        page.Until(() => page.FindAll("button").First(b => b.TextContent.Contains(AppHost.T(button))).Click(), Wait);

        // target is the relative address each page's button must lead to.
        Assert.Equal(target, nav.ToBaseRelativePath(nav.Uri));
    }
}
