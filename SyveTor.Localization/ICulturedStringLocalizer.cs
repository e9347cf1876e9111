using System.Globalization;
using Microsoft.Extensions.Localization;

namespace SyveTor.Localization;

public interface ICulturedStringLocalizer : IStringLocalizer
{
    /// <summary>
    /// Returns the text for the given culture, or for the current UI culture when culture is null.
    /// </summary>
    LocalizedString this[string name, CultureInfo? culture] { get; }
}

/// <summary>
/// The typed form that components inject, one per resource class.
/// </summary>
public interface ICulturedStringLocalizer<out T> : ICulturedStringLocalizer, IStringLocalizer<T>
{
}
