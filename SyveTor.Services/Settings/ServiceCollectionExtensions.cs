/*
 * Lets a settings model T be injected: it records T's scope with SettingsService, registers
 * SettingsService as scoped only if no registration exists yet, and resolves T on each request
 * through GetSettings<T>() of the current scope's SettingsService.
 */
using Microsoft.Extensions.DependencyInjection;
using SyveTor.Shared.Entities;

namespace SyveTor.Services.Settings;

public static class ServiceCollectionExtensions
{
    public static void Settings<T>(this IServiceCollection services, SettingsScope scope) where T : class, new()
    {
        SettingsService.RegisterModelForScope(typeof(T), scope);

        if (!IsServiceRegistered<SettingsService>(services))
        {
            services.AddScoped<SettingsService>();
        }

        services.AddTransient(s => s.GetRequiredService<SettingsService>().GetSettings<T>());
    }

    private static bool IsServiceRegistered<TService>(IServiceCollection services)
    {
        return services.Any(descriptor => descriptor.ServiceType == typeof(TService));
    }
}
