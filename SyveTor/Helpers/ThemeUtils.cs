/*
 * Picks the theme stylesheet from the process-wide Color setting, e.g. 'Blue' gives
 * css/theme_blue.css when that file exists under wwwroot, else css/theme_default.css; the returned
 * path is web-relative.
 */
using SyveTor.Shared.Helpers;
using System.IO;

namespace SyveTor.Helpers;

public static class ThemeUtils
{
    public static string GetThemeFile()
    {
        var file = $"css/theme_{Color.ToLower()}.css";
        var themePath = Path.Combine(AppHelpers.GetRootPath(false), "wwwroot", file);
        if (!File.Exists(themePath))
        {
            file = "css/theme_default.css";
        }

        return file;
    }

    public static string Color { get;set; } = "Default";
}

public class ThemeConfig
{
    public string Color { get; set; } = "Default";
}
