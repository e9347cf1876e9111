/*
 * Builds culture-aware localizers for resource types and caches them, so each resource base name
 * maps to one localizer sharing a single resource-names cache and the injected logger factory.
 * Create derives the base name from the type, then reuses or creates the cached entry.
 */
using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Resources;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace SyveTor.Localization;

public class CulturedResourceManagerStringLocalizerFactory : ResourceManagerStringLocalizerFactory, ICulturedStringLocalizerFactory
{
    private readonly ILoggerFactory _loggerFactory;
    /// <summary>
    /// One cache instance shared by every localizer this factory creates.
    /// </summary>
    private readonly IResourceNamesCache _resourceNamesCache = new ResourceNamesCache();

    private readonly ConcurrentDictionary<string, CulturedResourceManagerStringLocalizer> _localizerCache =
        new ConcurrentDictionary<string, CulturedResourceManagerStringLocalizer>();

    public CulturedResourceManagerStringLocalizerFactory(
        IOptions<LocalizationOptions> localizationOptions,
        ILoggerFactory loggerFactory) : base(localizationOptions, loggerFactory)
    {
        _loggerFactory = loggerFactory;
    }

    public ICulturedStringLocalizer Create(Type resourceSource)
    {
        if (resourceSource == null)
        {
            throw new ArgumentNullException(nameof(resourceSource));
        }

        var typeInfo = resourceSource.GetTypeInfo();
        var baseName = GetResourcePrefix(typeInfo);
        var assembly = typeInfo.Assembly;

        // Keyed by base name alone, so a later type from another assembly with the same prefix
        // gets the first assembly's localizer. Under a race the delegate may run twice, but only
        // one result is kept.
        return _localizerCache.GetOrAdd(baseName, _ => CreateCulturedResourceManagerStringLocalizer(assembly, baseName));
    }

    protected CulturedResourceManagerStringLocalizer CreateCulturedResourceManagerStringLocalizer(
        Assembly assembly,
        string baseName)
    {
        return new CulturedResourceManagerStringLocalizer(
            new ResourceManager(baseName, assembly),
            assembly,
            baseName,
            _resourceNamesCache,
            _loggerFactory.CreateLogger<ResourceManagerStringLocalizer>());
    }
}
