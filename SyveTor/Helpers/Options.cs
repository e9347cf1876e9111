/*
 * Defines the command-line verbs for CommandLineParser and a struct that collects whichever verb
 * was parsed. "run-server" is the default verb, so a call with no verb lands in ServerOptions.
 * SetOption stores a parsed object by its runtime type. The derived properties then answer
 * questions about whichever options were set. UseLocalDataPath has no option attribute on either
 * class, so the parser never fills it and only code can set it.
 */
using CommandLine;

namespace SyveTor.Helpers;

[Verb("run-server", isDefault: true, aliases: new[] { "server", "run" })]
internal sealed class ServerOptions : IOption
{
    [Option("as-service", Required = false, Default = false, HelpText = "Run the server in service-mode. (Only for Debugging)", Hidden = true)]
    public bool Service { get; init; }

    public bool UseLocalDataPath { get; set; }
}

[Verb("backup")]
internal sealed class BackupOptions : IOption
{
    /// <summary>
    /// Restore and create sit in different option sets, so the parser rejects a command line that
    /// gives both.
    /// </summary>
    [Option("restore", Default = false, SetName = "restore", HelpText = "Restore database backup")]
    public bool Restore { get; init; }

    [Option("create", Default = false, SetName = "create", HelpText = "Create database backup")]
    public bool Create { get; init; }

    /// <summary>
    /// Belongs to the restore set only, so combining --file with --create is rejected.
    /// </summary>
    [Option('f', "file", SetName = "restore", HelpText = "Absolute path to backup file to restore")]
    public string BackupFile { get; init; } = string.Empty;

    public bool UseLocalDataPath { get; set; }
}

internal struct Options
{
    public ServerOptions? ServerOptions { get; private set; }

    public BackupOptions? BackupOptions { get; private set; }

    public readonly bool HasServerOptions => ServerOptions is not null;

    public readonly bool HasBackupOptions => BackupOptions is not null;

    public readonly bool RunAsService => ServerOptions?.Service ?? false;

    public readonly bool UseLocalDataPath => (ServerOptions?.UseLocalDataPath ?? false) || (BackupOptions?.UseLocalDataPath ?? false);

    /// <summary>
    /// Types other than the two option classes fall through and are ignored; being a struct, only
    /// this instance is changed, not earlier copies.
    /// </summary>
    public void SetOption<T>(T options)
    {
        switch (options)
        {
            case ServerOptions so:
                ServerOptions = so;
                break;
            case BackupOptions bo:
                BackupOptions = bo;
                break;
        }
    }

    /// <summary>
    /// Yields null when no server verb was parsed.
    /// </summary>
    public static implicit operator ServerOptions?(Options o)
    {
        return o.ServerOptions!;
    }

    public static implicit operator BackupOptions?(Options o)
    {
        return o.BackupOptions!;
    }
}
