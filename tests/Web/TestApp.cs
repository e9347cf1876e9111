using FluentValidation.Results;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using SyveTor.Data;
using SyveTor.License;
using SyveTor.Services;
using SyveTor.Shared.Helpers;
using SyveTor.Shared.States;

namespace SyveTor.Tests.Web;

/// <summary>
/// The program as Startup joins it, on a fresh SQLite file, initialised by StateInitializer. Serve() also
/// runs its request pipeline on a free loopback port.
/// </summary>
public sealed class TestApp
{
    private static readonly Lazy<TestApp> Instance = new(() => new TestApp());
    private readonly WebApplication _app;
    private HttpClient? _client;

    /// <summary>One program a test run: settings models register once a process, as in the program.</summary>
    public static TestApp Shared => Instance.Value;

    private TestApp()
    {
        Directory.CreateDirectory(DocumentService.DocumentsDir);
        var builder = WebApplication.CreateBuilder();
        builder.Configuration.AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["ConnectionStrings:Provider"] = "sqlite",
            ["ConnectionStrings:DefaultConnection"] = $"Data Source={Path.Combine(TestEnvironment.Root, $"{Guid.NewGuid():N}.db")}",
            ["Jwt:Key"] = "a test key that is long enough for HMAC-SHA256 signing",
            ["Kestrel:EndPoints:Http:Url"] = "http://127.0.0.1:0",
        });
        Startup.ConfigureServices(builder.Services, builder.Configuration);
        // Tests drive the program's background services themselves.
        foreach (var hosted in builder.Services.Where(d => d.ServiceType == typeof(IHostedService) && d.ImplementationType?.Assembly == typeof(StateInitializer).Assembly).ToList())
            builder.Services.Remove(hosted);
        // The program's controllers are found from its entry assembly, which here is the test runner.
        builder.Services.AddControllers().AddApplicationPart(typeof(Startup).Assembly);
        _app = builder.Build();
        Startup.ConfigurePipeline(_app, AppHelpers.GetDataPath());
        using var scope = _app.Services.CreateScope();
        scope.ServiceProvider.GetRequiredService<StateInitializer>().InitState(CancellationToken.None).GetAwaiter().GetResult();
    }

    public IServiceProvider Services => _app.Services;

    public T Get<T>() where T : notnull => _app.Services.CreateScope().ServiceProvider.GetRequiredService<T>();

    /// <summary>The test's own licence: a valid, unlocked one, as no licence file is made.</summary>
    public void SetLicense() =>
        _app.Services.GetRequiredService<LicenseStateProvider>().SetLicense(new AppLicense(), new ValidationResult());

    public async Task<HttpClient> Serve()
    {
        if (_client is null)
        {
            await _app.StartAsync();
            var address = _app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
            _client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = new Uri(address) };
        }
        return _client;
    }

    public ApplicationDbContext Db() => Get<IDbContextFactory<ApplicationDbContext>>().CreateDbContext();

    public T Add<T>(T entity) where T : class
    {
        using var context = Db();
        context.Add(entity);
        context.SaveChanges();
        return entity;
    }
}
