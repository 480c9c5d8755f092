/*
 * Drives three account flows through bUnit-rendered pages, a running ApiServer and a scope from
 * AppHost. In the first, a new user registers, adds its first company, sees only that company,
 * enters with its operator and deletes the company. In the second, a permission switched off and
 * back on in Gpermisos decides whether the operator may open Estadisticas. In the third, the
 * purchase chosen on the trial page is kept in local storage for compra-licencia. Each step checks
 * the navigation address, the rendered markup or the server's Store, whose rows are read through
 * ApiServer.Store.Text and IdOf.
 */
using Blazored.LocalStorage;
using Bunit;
using Dalbeto.UI.Pages;
using Dalbeto.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Radzen.Blazor;
using Xunit;

namespace Dalbeto.Tests.Screens;

/// <summary>The pages the company, permission and licence screens lead to: /add-datos-comercio,
/// /gpermisos/{id} and /trial, each reached through its caller.</summary>
[Collection("App")]
public class AccountPagesTests
{
    /// <summary>
    /// Upper bound for each bUnit Until loop, which retries its assertion or action until it passes
    /// or this time runs out.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Address relative to the base, with no leading slash: the home page is "" and /login is
    /// "login".
    /// </summary>
    private static string Here(NavigationManager nav) => nav.ToBaseRelativePath(nav.Uri);

    [Fact]
    public async Task A_new_account_adds_its_company_once_named_sees_only_its_own_companies_and_enters_with_its_operator()
    {
        await using var api = await AppHost.StartApiAsync();
        var store = api.Services.GetRequiredService<ApiServer.Store>();
        using var scope = AppHost.Scope();
        await using var screens = AppHost.Screens(scope);
        var nav = screens.Services.GetRequiredService<NavigationManager>();

        var registro = screens.Render<Registro>();
        registro.Until(() => registro.Find("input[type=email]").Change("nueva@dalbeto.test"), Wait);
        registro.Act(() => registro.Find("button.btn-primary").Click());
        registro.Until(() => Assert.Contains(AppHost.T("auth.enviamosContrasena"), registro.Markup), Wait);
        // The test never chooses a password. It finds the new user in the Store and signs in with
        // the password stored there.
        var usuario = store.FindWhere("usuarios", u => ApiServer.Store.Text(u["email"]) == "nueva@dalbeto.test")!;
        var auth = scope.ServiceProvider.GetRequiredService<IAuthService>();
        Assert.True((await auth.Login("nueva@dalbeto.test", ApiServer.Store.Text(usuario["password"])!)).Success);

        var empresas = screens.Render<SelectEmpresa>();
        empresas.Until(() => Assert.Contains(AppHost.T("auth.noHayEmpresas"), empresas.Markup), Wait);
        await empresas.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("auth.agregarEmpresa"))).ClickAsync(new());
        Assert.Equal("add-datos-comercio", Here(nav));

        var alta = screens.Render<AddDatosComercio>();
        // The first submit has only the CUIT. The form must show the required-field message, stay
        // on the page and create no company for this user.
        alta.Until(() => alta.Find("input[name=cuit]").Change("20111111112"), Wait);
        alta.Act(() => alta.Find("form").Submit());
        alta.Until(() => Assert.Contains(AppHost.T("formularios.campoRequerido"), alta.Markup), Wait);
        Assert.Equal("add-datos-comercio", Here(nav));
        Assert.DoesNotContain(store.List("empresas"), e => ApiServer.Store.Text(e["usuario"]) == ApiServer.Store.Text(usuario["id"]));
        alta.Act(() => alta.Find("input[name=nombre]").Change("Almacén Nuevo"));
        alta.Act(() => alta.Find("input[name=cuit]").Change("20111111112"));
        alta.Act(() => alta.Find("form").Submit());
        // Once a name is given, the submit must lead back to select-empresa, and the Store must
        // hold the company tied to the new user's id.
        alta.Until(() => Assert.Equal("select-empresa", Here(nav)), Wait);
        var empresa = store.FindWhere("empresas", e => ApiServer.Store.Text(e["nombre"]) == "Almacén Nuevo")!;
        Assert.Equal(ApiServer.Store.Text(usuario["id"]), ApiServer.Store.Text(empresa["usuario"]));
        // The operator is looked up by the new company's id; its clave is typed on Ingresar
        // further on.
        var operador = store.FindWhere("operador", o => ApiServer.Store.Text(o["empresa"]) == ApiServer.Store.Text(empresa["id"]))!;

        // VistaPermisosEmpresas is rendered inside LayoutView with EmptyLayout and kept as
        // propias. The delete at the end is done on this same rendered list.
        var propias = screens.Render<LayoutView>(p => p.Add(x => x.Layout, typeof(Dalbeto.UI.Shared.EmptyLayout))
            .Add(x => x.ChildContent, b => { b.OpenComponent<VistaPermisosEmpresas>(0); b.CloseComponent(); }));
        propias.Until(() => Assert.Contains("Almacén Nuevo", propias.Markup), Wait);
        // Comercio Demo belongs to the seed account, so its absence shows that the list is limited
        // to the signed-in user's companies.
        Assert.DoesNotContain("Comercio Demo", propias.Markup);

        empresas = screens.Render<SelectEmpresa>();
        // The company item is found by its CUIT and clicked to select it. Seleccionar then has to
        // lead to login.
        empresas.Until(() => empresas.FindAll(".empresa-item").First(e => e.TextContent.Contains("20111111112")).Click(), Wait);
        await empresas.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("auth.seleccionar"))).ClickAsync(new());
        empresas.Until(() => Assert.Equal("login", Here(nav)), Wait);

        var ingresar = screens.Render<Ingresar>();
        ingresar.Until(() => ingresar.Find("input[type=password]").Change(ApiServer.Store.Text(operador["clave"])), Wait);
        ingresar.Act(() => ingresar.Find("button.rz-primary").Click());
        // An empty relative address means the operator key was accepted and the app went to the
        // home page.
        ingresar.Until(() => Assert.Equal("", Here(nav)), Wait);
        var global = scope.ServiceProvider.GetRequiredService<IGlobalStateService>();
        // The global state is reloaded from storage before checking that it now names the new
        // company and its operator.
        await global.LoadFromStorage();
        Assert.Equal(("Almacén Nuevo", ApiServer.Store.IdOf(operador)), (global.EmpresaNombre, (long?)global.OperadorId));

        var sync = scope.ServiceProvider.GetRequiredService<Dalbeto.Maui.Data.SyncManager>();
        // Polls for up to about 30 seconds until the background sync ends, so the delete below
        // doesn't run while it is still going.
        for (var i = 0; i < 300 && sync.IsSyncing; i++) await Task.Delay(100);

        // Deleting it there tells so through the layout's host of the notices, the only one.
        screens.JSInterop.Setup<bool>("confirm", _ => true).SetResult(true);
        propias.Act(() => propias.FindAll(".empresa-item").First(e => e.TextContent.Contains("Almacén Nuevo")).QuerySelector("button")!.Click());
        // The delete has reached the server once Get returns null for the company's id.
        propias.Until(() => Assert.Null(store.Get("empresas", (long)ApiServer.Store.IdOf(empresa)!)), Wait);
        // Exactly one notification element must appear, so the delete notice is shown once.
        Assert.Single(propias.FindAll(".rz-notification"));
    }

    [Fact]
    public async Task A_permission_switched_off_sends_the_categorys_operator_away_and_back_on_lets_it_in()
    {
        await using var api = await AppHost.StartApiAsync();
        var store = api.Services.GetRequiredService<ApiServer.Store>();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider); // operator 1234, category 2
        var global = scope.ServiceProvider.GetRequiredService<IGlobalStateService>();
        await global.LoadFromStorage(); // as the main layout does
        await AppHost.ForgetCachedAnswersAsync(scope);
        await using var screens = AppHost.Screens(scope);
        // Radzen charts call createChart through JS interop. Answering with a 600 × 400 rectangle
        // lets Estadisticas render under bUnit.
        screens.JSInterop.Setup<Radzen.Blazor.Rendering.Rect>("Radzen.createChart", _ => true).SetResult(new Radzen.Blazor.Rendering.Rect { Width = 600, Height = 400 });
        var nav = screens.Services.GetRequiredService<NavigationManager>();

        var categorias = screens.Render<CategoriasUsuarios>();
        categorias.Until(() => categorias.FindAll("td").First(td => td.TextContent.Contains("Administrador")).Click(), Wait);
        categorias.Until(() => categorias.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("categoriasUsuarios.nivelesAcceso"))).Click(), Wait);
        // The Administrador row leads to category 2, the signed-in operator's own, so the switch
        // below changes what this operator may do.
        Assert.Equal("gpermisos/2", Here(nav));

        var niveles = screens.Render<Gpermisos>(p => p.Add(g => g.Id, 2L));
        // Estado reads the permiso field of the row for category 2, group 2, number 1 as text. The
        // asserts expect "S" or "N"; it returns null if no such row exists.
        string? Estado() => ApiServer.Store.Text(store.FindWhere("permisos", r => ApiServer.Store.Text(r["categoria"]) == "2"
            && ApiServer.Store.Text(r["grupo"]) == "2" && ApiServer.Store.Text(r["numero"]) == "1")?["permiso"]);
        // Cambiar clicks the switch named permiso-2-1; the asserts below expect each click to flip
        // the row Estado reads.
        void Cambiar() => niveles.FindComponents<RadzenSwitch>().First(s => s.Instance.Name == "permiso-2-1").Find(".rz-switch").Click();
        IRenderedComponent<Estadisticas> Estadisticas()
        {
            // Navigating before rendering gives the page its own address. The check that follows
            // can then tell whether the page moved on to no-autorizado.
            nav.NavigateTo("/estadisticas");
            return screens.Render<Estadisticas>();
        }

        niveles.Until(() => Assert.Contains("Estadisticas", niveles.Markup), Wait);
        Cambiar();
        // Both the Store and the in-memory global state must follow the switch: off means "N" and
        // TienePermiso returns false.
        niveles.Until(() => Assert.Equal(("N", false), (Estado(), global.TienePermiso("Estadisticas"))), Wait);
        Estadisticas().Until(() => Assert.Equal("no-autorizado", Here(nav)), Wait);

        Cambiar();
        niveles.Until(() => Assert.Equal(("S", true), (Estado(), global.TienePermiso("Estadisticas"))), Wait);
        var estadisticas = Estadisticas();
        estadisticas.Until(() => Assert.Contains(AppHost.T("estadisticas.totalPeriodo"), estadisticas.Markup), Wait);
        Assert.Equal("estadisticas", Here(nav));
    }

    [Fact]
    public async Task The_trial_shows_the_licence_refusal_and_keeps_the_chosen_purchase_for_compra_licencia()
    {
        await using var api = await AppHost.StartApiAsync();
        using var scope = AppHost.Scope();
        await AppHost.SignInAsync(scope.ServiceProvider);
        await using var screens = AppHost.Screens(scope);
        var nav = screens.Services.GetRequiredService<NavigationManager>();
        var storage = scope.ServiceProvider.GetRequiredService<ILocalStorageService>();
        // Both keys are removed first, so the values read at the end can only have been written by
        // this page.
        await storage.RemoveItemAsync("licencia_cantidad");
        await storage.RemoveItemAsync("licencia_total");

        var trial = screens.Render<Trial>();
        trial.Until(() => Assert.Contains(AppHost.T("trial.licenciaNoPaga"), trial.Markup), Wait);
        // Two licences for three months. At 15000 for the first and 4500 for the second, a month
        // costs 19500, and three months make 58500, shown below as 58.500.
        trial.Until(() => trial.Find("input[name=cantidad]").Change("2"), Wait);
        trial.Act(() => trial.Find("input[name=meses]").Change("3"));
        // The total shows once the plans' prices have loaded.
        trial.Until(() => Assert.Contains("58.500", trial.Markup), Wait);
        trial.Until(() => trial.FindAll("button").First(b => b.TextContent.Contains(AppHost.T("compraLicencia.titulo"))).Click(), Wait);

        // The purchase button moves to compra-licencia, and the asserts below read what it left in
        // storage.
        trial.Until(() => Assert.Equal("compra-licencia", Here(nav)), Wait);
        // The seed's plans: 15000 for the first licence and 4500 for each further one, a month.
        Assert.Equal((15000m + 4500m) * 3, await storage.GetItemAsync<decimal>("licencia_total"));
        Assert.Equal(2m, await storage.GetItemAsync<decimal>("licencia_cantidad"));
        // The month count is stored under its own key as an int, apart from the decimal quantity
        // and total.
        Assert.Equal(3, await storage.GetItemAsync<int>("licencia_meses_pendientes"));
    }
}
