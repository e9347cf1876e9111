/*
 * Builds the web host in a fixed order: CreateWebApplication loads configuration, sets up Serilog,
 * registers services, builds the app, wires the pipeline and fills the shared state once before
 * returning. rootPath is the content root, while dataPath holds the overriding appsettings.json,
 * the daily logs and the /public folder. Browser users sign in with the Identity cookie, and API
 * clients with a JWT bearer token that ApiTokenService rechecks each time it is validated.
 */
using System.Text;
using System.Text.Json.Serialization;
using FluentValidation;
using Mapster;
using MapsterMapper;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.FileProviders;
using Microsoft.IdentityModel.Tokens;
using Serilog;
using SyveTor.Components;
using Constants = SyveTor.Components.Pages.Constants;
using SyveTor.Data;
using SyveTor.Data.Helpers;
using SyveTor.Data.Repositories;
using SyveTor.Helpers;
using SyveTor.Middlewares;
using SyveTor.Services;
using SyveTor.Services.Authorization;
using SyveTor.Services.LdapAuthentication;
using SyveTor.Services.Logging;
using SyveTor.Services.MailSender;
using SyveTor.Services.Settings;
using SyveTor.Services.Validation;
using SyveTor.Shared.AppSettings;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Mapping;
using SyveTor.Shared.States;

namespace SyveTor;

/// <summary>
/// Builds the web application: configuration, logging, services, authentication and the request pipeline.
/// </summary>
public static class Startup
{
    public static void ConfigureAppConfiguration(IConfigurationBuilder builder, string dataPath)
    {
        // Later sources win: a key in the data folder's appsettings.json overrides the same key
        // beside the binaries, and environment variables override both. Either file may be absent.
        builder.AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json"), optional: true)
            .AddJsonFile(Path.Combine(dataPath, "appsettings.json"), optional: true)
            .AddEnvironmentVariables();
    }

    public static void ConfigureLogger(LoggerConfiguration logConfig, IConfiguration config, string dataPath)
    {
        // ReadFrom.Configuration runs after the default levels, so a Serilog section in the
        // configuration can replace them. Daily rolling inserts the day's date after the hyphen,
        // giving one file per day.
        logConfig.MinimumLevel.Information()
            .MinimumLevel.Override("Microsoft", Serilog.Events.LogEventLevel.Warning)
            .ReadFrom.Configuration(config)
            .WriteTo.Console()
            .WriteTo.File(Path.Combine(dataPath, "logs", "syvetor-.log"), rollingInterval: RollingInterval.Day);

        // The database sink is added only when ConnectionStrings holds a non-empty
        // DefaultConnection, so console and file logging work without a database.
        var dbConfig = config.GetSection("ConnectionStrings").Get<DbConfig>();
        if (!string.IsNullOrEmpty(dbConfig?.DefaultConnection))
            logConfig.WriteTo.EfCoreSink(dbConfig);
    }

    public static WebApplication CreateWebApplication(string rootPath, string dataPath)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = rootPath });
        ConfigureAppConfiguration(builder.Configuration, dataPath);
        builder.Host.UseWindowsService();
        builder.Host.UseSerilog((context, logConfig) => ConfigureLogger(logConfig, context.Configuration, dataPath));
        // Enables static web assets of referenced projects and packages in every environment, not
        // only in Development.
        builder.WebHost.UseStaticWebAssets();
        ConfigureServices(builder.Services, builder.Configuration);

        var app = builder.Build();
        ConfigurePipeline(app, dataPath);

        // Blocks until StateInitializer has loaded the shared state, so the app is never returned
        // before that. The scope disposes the scoped services used here, and an exception
        // propagates out of CreateWebApplication.
        using (var scope = app.Services.CreateScope())
            scope.ServiceProvider.GetRequiredService<StateInitializer>().InitState(CancellationToken.None).GetAwaiter().GetResult();

        return app;
    }

    public static void ConfigureServices(IServiceCollection services, IConfiguration config)
    {
        services.Configure<DbConfig>(config.GetSection("ConnectionStrings"));
        services.Configure<LdapConfiguration>(config.GetSection("Ldap"));
        // Whatever resolves ApplicationDbContext, including Identity's stores, gets one context
        // per scope from this singleton factory, and that context is disposed with the scope.
        services.AddSingleton<IDbContextFactory<ApplicationDbContext>, ContextFactory>();
        services.AddScoped(sp => sp.GetRequiredService<IDbContextFactory<ApplicationDbContext>>().CreateDbContext());

        services.AddIdentity<ApplicationUser, ApplicationRole>()
            .AddEntityFrameworkStores<ApplicationDbContext>()
            .AddDefaultTokenProviders();
        services.ConfigureApplicationCookie(o =>
        {
            o.LoginPath = Constants.LOGIN_PAGE_ROUTE;
            o.LogoutPath = Constants.LOGOUT_PAGE_ROUTE;
            o.AccessDeniedPath = Constants.ACCESS_DENIED_PAGE_ROUTE;
        });
        // The bearer scheme sits beside Identity's cookie scheme and does not become the default.
        // ValidateLifetime is off, so a token never expires by time and stays usable until the
        // revocation check below refuses it.
        services.AddAuthentication().AddJwtBearer(JwtBearerDefaults.AuthenticationScheme, o =>
        {
            o.TokenValidationParameters = new TokenValidationParameters
            {
                ValidIssuer = ApiTokenService.ISSUER,
                ValidAudience = "Client",
                ValidateLifetime = false,
                IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(config["Jwt:Key"] ?? ""))
            };
            // A revoked or deleted API token is refused; each use is stamped.
            o.Events = new JwtBearerEvents
            {
                OnTokenValidated = async context =>
                {
                    var tokens = context.HttpContext.RequestServices.GetRequiredService<ApiTokenService>();
                    // The raw compact token text is what ApiTokenService checks and stamps.
                    var token = context.SecurityToken.UnsafeToString();
                    if (!await tokens.IsValidAsync(token))
                        context.Fail("The token was revoked.");
                    else
                        await tokens.UpdateUseAsync(token);
                }
            };
        });
        services.AddAuthorization(o => o.AddApplicationPolicies());
        services.AddCascadingAuthenticationState();
        services.AddHttpContextAccessor();
        services.AddMemoryCache();

        services.AddLocalization();
        services.AddCulturedLocalization();
        services.AddRazorComponents().AddInteractiveServerComponents();
        // The API answers with entities, whose navigations point back at each other.
        services.AddControllers().AddJsonOptions(o => o.JsonSerializerOptions.ReferenceHandler = ReferenceHandler.IgnoreCycles);

        // Registers every Mapster IRegister found in EventMappingRegister's assembly into the
        // global config. The same config object is the singleton that ServiceMapper uses, so
        // injected IMapper calls apply these mappings.
        TypeAdapterConfig.GlobalSettings.Scan(typeof(EventMappingRegister).Assembly);
        services.AddSingleton(TypeAdapterConfig.GlobalSettings);
        services.AddScoped<IMapper, ServiceMapper>();
        // Adds each FluentValidation validator in PersonValidator's assembly as a scoped
        // IValidator<T>.
        services.AddValidatorsFromAssemblyContaining<PersonValidator>();

        services.Settings<SystemSettings>(SettingsScope.System);
        services.Settings<AccessSettings>(SettingsScope.Access);
        services.Settings<SmtpSettings>(SettingsScope.Email);
        services.Settings<ImapSettings>(SettingsScope.Ics);
        services.Settings<PrintSettings>(SettingsScope.Print);
        services.Settings<M365Settings>(SettingsScope.M365);

        // These are registered before the namespace scan at the end, whose TryAddScoped skips
        // types already registered, so a type listed here keeps its lifetime. Singletons share one
        // state across all users, while GridStateProvider gets one instance per circuit.
        services.AddSingleton<LicenseStateProvider>();
        services.AddSingleton<AccessImportStateProvider>();
        services.AddSingleton<AccessExportStateProvider>();
        services.AddSingleton<CleanUpStateProvider>();
        services.AddSingleton<CountryStateProvider>();
        services.AddSingleton<DeviceStateProvider>();
        services.AddSingleton<FieldDefinitionStateProvider>();
        services.AddSingleton<PersonControlStateProvider>();
        services.AddSingleton<PresenceStateProvider>();
        services.AddScoped<GridStateProvider>();
        services.AddSingleton<PrintJobQueue>();
        services.AddAuthorizationServices();
        services.AddMailSenderService();
        // The scan below excludes IHostedService types, so these hosted services are not also
        // registered as scoped.
        services.AddHostedService<PrintJobBackgroundService>();
        services.AddHostedService<CleanUpHostedService>();
        services.AddHostedService<AccessImportHostedService>();
        services.AddHostedService<AccessExportBackgroundService>();
        services.AddSingleton<ImapIdleClient>();
        services.AddHostedService<MailReceiverHostedService>();

        // Every repository and service class of the data and service layers, one instance a scope.
        foreach (var type in new[] { typeof(PersonRepository).Assembly, typeof(PersonService).Assembly, typeof(Startup).Assembly }
                     .SelectMany(a => a.GetExportedTypes())
                     .Where(t => t is { IsClass: true, IsAbstract: false, IsGenericTypeDefinition: false }
                                 && t.Namespace is "SyveTor.Data.Repositories" or "SyveTor.Services" or "SyveTor.Services.Authorization"
                                     or "SyveTor.Services.LdapAuthentication" or "SyveTor.Services.MailSender" or "SyveTor.Services.Validation"
                                 && !typeof(IHostedService).IsAssignableFrom(t) && !typeof(Exception).IsAssignableFrom(t)))
            services.TryAddScoped(type);
    }

    /// <summary>
    /// Order matters here. Files are served before licensing and authentication run.
    /// LicenseMiddleware sees requests before the user is known, LoginMiddleware runs after
    /// authentication, and antiforgery follows authentication and authorization.
    /// </summary>
    public static void ConfigurePipeline(WebApplication app, string dataPath)
    {
        // CreateDirectory creates the folder if it is missing, because PhysicalFileProvider needs
        // an existing root.
        var publicPath = Directory.CreateDirectory(Path.Combine(dataPath, "public")).FullName;
        app.UseStaticFiles();
        // Serves dataPath/public under /public, so dataPath/public/logo.png is fetched as
        // /public/logo.png.
        app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(publicPath), RequestPath = "/public" });
        app.UseMiddleware<LicenseMiddleware>();
        app.UseAuthentication();
        app.UseAuthorization();
        app.UseMiddleware<LoginMiddleware<ApplicationUser>>();
        app.UseAntiforgery();
        app.MapControllers();
        app.MapRazorComponents<App>().AddInteractiveServerRenderMode();
    }
}
