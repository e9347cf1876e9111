/*
 * Typed wrapper that resolves the culture-aware localizer for its resource type and forwards
 * two-argument lookups to it.
 */
namespace SyveTor.Localization;

using System;
using System.Globalization;
using Microsoft.Extensions.Localization;

public class CulturedStringLocalizer<TResourceSource> : StringLocalizer<TResourceSource>, ICulturedStringLocalizer<TResourceSource>
{
    private readonly ICulturedStringLocalizer _localizer;

    public CulturedStringLocalizer(ICulturedStringLocalizerFactory factory)
        : base(factory)
    {
        // The base constructor builds its own localizer for the one-argument indexers, while this
        // second one serves only explicit-culture lookups.
        _localizer = factory.Create(typeof(TResourceSource));
    }

    public LocalizedString this[string name, CultureInfo culture]
    {
        get
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            return _localizer[name, culture];
        }
    }
}
