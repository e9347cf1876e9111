/*
 * Registers the cultured localization services in the container and optionally configures
 * LocalizationOptions, returning the same collection for chaining.
 */
using SyveTor.Localization;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;

namespace SyveTor.Helpers;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddCulturedLocalization(this IServiceCollection services, Action<LocalizationOptions> setupAction = null)
    {
        services.AddOptions();
        // TryAdd leaves any earlier registration in place; the factory is a singleton, and the
        // open generic localizer is transient and resolved per requested type.
        services.TryAddSingleton<ICulturedStringLocalizerFactory, CulturedResourceManagerStringLocalizerFactory>();
        services.TryAddTransient(typeof(ICulturedStringLocalizer<>), typeof(CulturedStringLocalizer<>));
        if (setupAction != null)
            services.Configure(setupAction);

        return services;
    }
}
