/*
 * Extends the resource-manager string localizer with a lookup that takes an explicit culture
 * instead of only the current one, reusing the base class's lookup and reporting misses.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace SyveTor.Localization;

public class CulturedResourceManagerStringLocalizer : ResourceManagerStringLocalizer, ICulturedStringLocalizer
{
    private readonly string _resourceBaseName;

    public CulturedResourceManagerStringLocalizer(
        ResourceManager resourceManager,
        Assembly resourceAssembly,
        string baseName,
        IResourceNamesCache resourceNamesCache,
        ILogger logger) : base(resourceManager, resourceAssembly, baseName, resourceNamesCache, logger)
    {
        _resourceBaseName = baseName;
    }

    public virtual LocalizedString this[string name, CultureInfo? culture]
    {
        get
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            var value = GetStringSafely(name, culture);

            // A missing entry yields the key itself as the value with ResourceNotFound set, so
            // callers see the name rather than null.
            return new LocalizedString(name, value ?? name, value == null, _resourceBaseName);
        }
    }
}
