using FluentValidation.Results;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using SyveTor.License;
using SyveTor.Services;
using SyveTor.Shared.Helpers;
using SyveTor.Shared.States;

namespace SyveTor.Tests.Web;

/// <summary>
/// The program as Startup joins it, on a fresh SQLite file, initialised by StateInitializer. Serve() also
/// runs its request pipeline on a free loopback port.
/// </summary>
public sealed class TestApp : IAsyncDisposable
{
    private readonly WebApplication _app;

    public TestApp()
    {
        Directory.CreateDirectory(DocumentService.DocumentsDir);
        var builder = WebApplication.CreateBuilder();
        builder.Configuration.AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["ConnectionStrings:Provider"] = "sqlite",
            ["ConnectionStrings:DefaultConnection"] = $"Data Source={Path.Combine(TestEnvironment.Root, $"{Guid.NewGuid():N}.db")}",
            ["Jwt:Key"] = "a test key that is long enough for HMAC-SHA256 signing",
        });
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        Startup.ConfigureServices(builder.Services, builder.Configuration);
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
        await _app.StartAsync();
        var address = _app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
        return new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = new Uri(address) };
    }

    public async ValueTask DisposeAsync() => await _app.DisposeAsync();
}
