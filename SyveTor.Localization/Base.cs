/*
 * Lists the cultures the app supports and makes the first one, English, the default.
 */
namespace SyveTor.Localization;

using System.Globalization;

public static class Base
{
    public static CultureInfo[] SupportedCultures { get; } =
    {
        new CultureInfo("en"),
        new CultureInfo("de"),
        new CultureInfo("uk"),
        new CultureInfo("cs"),
        new CultureInfo("lt"),
        new CultureInfo("pl"),
        new CultureInfo("tr"),
        new CultureInfo("ja")
    };

    /// <summary>
    /// Reordering the array changes the default culture.
    /// </summary>
    public static CultureInfo DefaultCulture { get; } = SupportedCultures[0];
}
