/*
 * Entry point that turns command-line verbs into either a server run or a backup run. It first
 * fills the shared static fields (version, service flag, root and data paths), and only then
 * dispatches. That order matters because the logger, configuration and database helpers below all
 * read _dataPath. Server mode hands control to the web application built by Startup. Backup mode
 * builds its own configuration, Serilog logger and database context outside any host, then calls
 * BackupService directly.
 */
using CommandLine;
using SyveTor.Data;
using SyveTor.Services;
using SyveTor.Data.Helpers;
using SyveTor.Helpers;
using SyveTor.Shared.AppSettings;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Serilog;
using Serilog.Extensions.Logging;
using SyveTor.Shared.Helpers;

namespace SyveTor;

public class Program
{
    static string _appVersion = "";
    static bool _isService;
    static string _rootPath = null!;
    static string _dataPath = null!;

    public static void Main(string[] args)
    {
        _appVersion = AppHelpers.AppVersion<Program>();

        var options = ParseArguments(args);

        _isService = Microsoft.Extensions.Hosting.WindowsServices.WindowsServiceHelpers.IsWindowsService();
        _rootPath = AppHelpers.GetRootPath(_isService);
        // When running as a Windows service, the shared data path is used even if the
        // local-data-path option was given.
        _dataPath = AppHelpers.GetDataPath(_isService || !options.UseLocalDataPath);

        Directory.CreateDirectory(DocumentService.DocumentsDir);

        // Backup is checked before server, so if both flags were set, the backup would finish
        // before the server starts.
        if (options.HasBackupOptions)
            RunBackup((BackupOptions)options);

        if (options.HasServerOptions)
            RunServer((ServerOptions)options);
    }

    private static Options ParseArguments(IEnumerable<string> args)
    {
        var options = new Options();
        Parser.Default.ParseArguments<ServerOptions, BackupOptions>(args)
            .WithParsed(o => options.SetOption(o))
            .WithNotParsed((errs) =>
            {
                // Any parse failure ends startup with this exception, so options is only returned
                // after a successful parse.
                throw new InvalidOperationException("Invalid commandline arguments supplied!");
            });

        return options;
    }

    static void RunServer(ServerOptions options)
    {
        using var app = Startup.CreateWebApplication(_rootPath, _dataPath);

        app.Logger.LogInformation("Starting SyveTor Server - version: {version}", _appVersion);
        app.Logger.LogInformation("Root path: '{path}'", _rootPath);
        app.Logger.LogInformation("Data path: '{path}'", _dataPath);
        app.Logger.LogInformation("Run as service: {service}", _isService);

        try
        {
            // Run blocks until the host shuts down. Exceptions escaping it are logged rather than
            // rethrown, so the process still exits normally.
            app.Run();
        }
        catch (System.Exception ex)
        {
            app.Logger.LogError(ex, "Unhandled exception in WebApplication!");
        }
    }

    static void RunBackup(BackupOptions options)
    {
        var config = BuildConfiguration();
        var logger = CreateDefaultLogger(config);
        var loggingFactory = new SerilogLoggerFactory(logger);

        using var context = BuildContext(config);
        var service = new BackupService(context, loggingFactory.CreateLogger<BackupService>());

        logger.Information("Data path: '" + _dataPath + "'");

        try
        {
            // Create makes a new backup tagged with the app version; otherwise the named
            // BackupFile is restored.
            if (options.Create)
                service.RunBackup(_appVersion);
            else
                service.RunRestore(options.BackupFile);
        }
        catch (System.Exception ex)
        {
            logger.Error(ex, "Unhandled exception in {mode}-Backup!", options.Create ? "Create" : "Restore");
        }
    }

    static Serilog.ILogger CreateDefaultLogger(IConfigurationRoot config)
    {
        var logconfig = new LoggerConfiguration();
        Startup.ConfigureLogger(logconfig, config, _dataPath);

        return logconfig.CreateLogger();
    }

    static IConfigurationRoot BuildConfiguration()
    {
        var builder = new ConfigurationBuilder();
        Startup.ConfigureAppConfiguration(builder, _dataPath);

        return builder.Build();
    }

    static ApplicationDbContext BuildContext(IConfigurationRoot config)
    {
        // A null result means the ConnectionStrings section is missing. An empty DefaultConnection
        // is rejected separately before any context is built.
        var settings = config.GetSection("ConnectionStrings").Get<DbConfig>();
        if (settings == null)
            throw new InvalidOperationException("No database configuration found in appsettings.");

        if (string.IsNullOrEmpty(settings.DefaultConnection))
            throw new InvalidOperationException("No connection string was found in appsettings.");

        return ContextFactory.BuildContext(settings);
    }
}
