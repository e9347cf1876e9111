
namespace SyveTor.Shared.Helpers;

/// <summary>
/// Paths and version of the running program. The data folder is SYVETOR_DATA when that variable is
/// set, else the shared application-data folder, or a folder beside the program.
/// </summary>
public static class AppHelpers
{
    public static string AppVersion<T>() => typeof(T).Assembly.GetName().Version?.ToString() ?? string.Empty;

    public static string GetRootPath(bool isService) =>
        isService ? AppContext.BaseDirectory : Directory.GetCurrentDirectory();

    public static string GetDataPath(bool shared = true)
    {
        var path = Environment.GetEnvironmentVariable("SYVETOR_DATA");
        if (string.IsNullOrEmpty(path))
            path = shared
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SyveTor")
                : Path.Combine(AppContext.BaseDirectory, "data");
        return Path.GetFullPath(path);
    }

    public static string ServerPublicPath => Path.Combine(GetDataPath(), "public");
    public static string ServerTempPath => Path.Combine(ServerPublicPath, "temp");
    public static string ClientTempPath => "public/temp";
    public static string ServerFilesPath => Path.Combine(GetDataPath(), "Files");
    public static string ServerTemplatesPath => Path.Combine(GetDataPath(), "Templates");
}
