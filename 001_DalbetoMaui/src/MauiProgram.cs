/*
 * Builds the MAUI app. It first fixes the process culture to Argentine Spanish with a "$" currency
 * symbol. It then loads the packaged appsettings.json to override the static API and Electric
 * URLs. Finally it registers the Blazor WebView, a per-scope HttpClient bound to the API URL,
 * Radzen UI services, platform singletons, and authentication, data and local sync services. The
 * HttpClient factory reads AppSettings only when it is resolved, so the URL overrides must be
 * applied before anything resolves it.
 */
using System.Globalization;
using System.Net.Security;
using Blazored.LocalStorage;
using CommunityToolkit.Maui;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Radzen;
using Dalbeto.Maui.Data;
using Dalbeto.Maui.Services;
using Dalbeto.UI.Services;

namespace Dalbeto.Maui;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        // The es-AR culture keeps its own decimal and group separators; only the currency symbol
        // is replaced.
        var cultureInfo = new CultureInfo("es-AR")
        {
            NumberFormat = { CurrencySymbol = "$" }
        };
        // Setting both defaults makes number formatting and resource lookup use es-AR on threads
        // that have not set their own culture.
        CultureInfo.DefaultThreadCurrentCulture = cultureInfo;
        CultureInfo.DefaultThreadCurrentUICulture = cultureInfo;

        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .UseMauiCommunityToolkit()
            .ConfigureFonts(fonts =>
            {
                fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
            });

        // 1. CARGA DE CONFIGURACIÓN
        using var stream = FileSystem.OpenAppPackageFileAsync("wwwroot/appsettings.json").Result;
        var config = new ConfigurationBuilder().AddJsonStream(stream).Build();
        builder.Configuration.AddConfiguration(config);
        // A missing key keeps the value AppSettings already holds; if the JSON has no ApiBaseUrl,
        // the prior ApiBaseUrl stays.
        AppSettings.ApiBaseUrl = config["ApiBaseUrl"] ?? AppSettings.ApiBaseUrl;
        AppSettings.ElectricUrl = config["ElectricUrl"] ?? AppSettings.ElectricUrl;

        builder.Services.AddMauiBlazorWebView();

        // 2. REGISTRO DE HTTP CLIENT
        builder.Services.AddScoped(sp => {
            var handler = new HttpClientHandler {
                MaxConnectionsPerServer = 10
            };
            // The Uri constructor throws if ApiBaseUrl is not absolute, which surfaces when an
            // HttpClient is first resolved.
            var apiUri = new Uri(AppSettings.ApiBaseUrl);
            if (apiUri.IsLoopback) {
                handler.ServerCertificateCustomValidationCallback = (message, cert, chain, errors) =>
                    errors == SslPolicyErrors.None || (message.RequestUri != null && message.RequestUri.IsLoopback);
            }
            // Relative request paths resolve against apiUri, and each request gives up after 10
            // seconds.
            var httpClient = new HttpClient(handler) {
                BaseAddress = apiUri,
                Timeout = TimeSpan.FromSeconds(10) 
            };
            httpClient.DefaultRequestHeaders.UserAgent.ParseAdd("Callano On/Off Desktop");
            return httpClient;
        });

        // 3. SERVICIOS DE RADZEN
        builder.Services.AddScoped<DialogService>();
        builder.Services.AddScoped<NotificationService>();
        builder.Services.AddScoped<TooltipService>();
        builder.Services.AddScoped<ContextMenuService>();
        
        // 4. SERVICIOS DE MAUI
        builder.Services.AddSingleton<IConnectivityService, MauiConnectivityService>();
        // Platform services are singletons, shared by every scope.
        builder.Services.AddSingleton<IStorageService, MauiStorageService>();
        builder.Services.AddSingleton<ILocalStorageService, MauiLocalStorageService>();
        
        // 5. AUTENTICACIÓN Y DATOS
        builder.Services.AddScoped<MauiAuthenticationService>(sp => {
            var httpClient = sp.GetRequiredService<HttpClient>();
            var storage = sp.GetRequiredService<IStorageService>();
            var conn = sp.GetRequiredService<IConnectivityService>();
            // SyncManager and ElectricSyncService are requested optionally; both are registered
            // below, so they resolve to the current scope's instances.
            var syncMgr = sp.GetService<SyncManager>();
            return new MauiAuthenticationService(httpClient, storage, conn, syncMgr, sp.GetService<ElectricSyncService>());
        });
        // Both interfaces forward to the same scoped MauiAuthenticationService, so authentication
        // state and login calls share one object per scope.
        builder.Services.AddScoped<AuthenticationStateProvider>(sp => sp.GetRequiredService<MauiAuthenticationService>());
        builder.Services.AddScoped<IAuthService>(sp => sp.GetRequiredService<MauiAuthenticationService>());

        builder.Services.AddAuthorizationCore();
        builder.Services.AddScoped<IDataService, HybridDataService>();
        builder.Services.AddScoped<HttpService>();
        builder.Services.AddScoped<Dalbeto.UI.Extensions.FocusHelper>();
        builder.Services.AddScoped<ILookupCacheService, LookupCacheService>();
        builder.Services.AddScoped<MauiGlobalStateService>();
        builder.Services.AddScoped<IGlobalStateService>(sp => sp.GetRequiredService<MauiGlobalStateService>());
        builder.Services.AddScoped<MauiThemeService>();
        builder.Services.AddScoped<IThemeService>(sp => sp.GetRequiredService<MauiThemeService>());
        builder.Services.AddScoped<MauiLocalizationService>();
        builder.Services.AddScoped<ILocalizationService>(sp => sp.GetRequiredService<MauiLocalizationService>());

        // 6. INFRAESTRUCTURA LOCAL
        builder.Services.AddDbContext<LocalDbContext>();
        // SyncManager and ElectricSyncService are scoped, like LocalDbContext, so they live for
        // the same scope as the context they use.
        builder.Services.AddScoped<SyncManager>();
        builder.Services.AddScoped<ElectricSyncService>();

        return builder.Build();
    }
}
