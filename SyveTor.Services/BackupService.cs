/*
 * Creates and restores SQL Server backups of the injected context's database by running BACKUP or
 * RESTORE over that context's own connection. Before either command, IsRemoteServer compares the
 * client host with the server machine to choose the folder. A remote server uses its default
 * backup directory, read from the instance registry by GetDefaultBackupFolder. A local server uses
 * db/backups under the application data path. Both public methods open the connection when needed,
 * then log any exception and return normally.
 */
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SyveTor.Data;
using SyveTor.Shared.Helpers;
using System.Data;

namespace SyveTor.Services;

public class BackupService
{
    /// <summary>
    /// The connection is borrowed from this context. It is opened here when needed but never closed
    /// or disposed here.
    /// </summary>
    private readonly ApplicationDbContext _context;
    private readonly string _dataPath;
    private readonly ILogger<BackupService> _logger;
    
    public BackupService(ApplicationDbContext context, ILogger<BackupService> logger)
    {
        _context = context;
        _logger = logger;
        _dataPath = AppHelpers.GetDataPath();
    }
    
    public void RunBackup(string appVersion)
    {
        var conn = _context.Database.GetDbConnection();

        try
        {
            // Parsed only to put the server (DataSource) and database (InitialCatalog) into log
            // messages.
            var builder = new SqlConnectionStringBuilder(_context.Database.GetConnectionString());

            if (conn.State != ConnectionState.Open) conn.Open();
            
            string backupFilePath;
            
            // SQL Server writes the file itself, so on a remote server the path must be valid on
            // the server machine, not on this host.
            if (IsRemoteServer(conn))
            {
                _logger.LogWarning("The server '{Server}' is a remote server. " +
                                   "The Backup-Files will be created on this host.", builder.DataSource);
                
                // A null registry result becomes an InvalidOperationException, which the catch
                // below logs.
                backupFilePath = GetDefaultBackupFolder(conn) 
                    ?? throw new InvalidOperationException("Could not determine backup path on host");
            }
            else
            {
                backupFilePath = Path.Combine(_dataPath ,"db/backups");

                // The local folder is created on first use. RunRestore does not create it.
                if (!Directory.Exists(backupFilePath))
                {
                    Directory.CreateDirectory(backupFilePath);
                }
            }

            // For appVersion "1.2", the name is backup_1.2_ followed by the local date as yyMMdd,
            // a hyphen, HHmm and .bak.
            var backupFile = Path.Combine(backupFilePath, 
                $"backup_{appVersion}_{DateTime.Now:yyMMdd-HHmm}.bak");

            _logger.LogInformation($"Create Backup of database '{builder.InitialCatalog}' to '{backupFile}' on DB-Server '{builder.DataSource}'");

            using (var cmd = conn.CreateCommand())
            {
                // DB_NAME() targets whichever database the connection is using. The file path
                // travels as a parameter, not as SQL text.
                cmd.CommandText = "DECLARE @db as varchar(100); SET @db = DB_NAME(); " +
                    "BACKUP DATABASE @db TO DISK = @BackupFile";

                var backupFileParameter = cmd.CreateParameter();
                backupFileParameter.ParameterName = "BackupFile";
                backupFileParameter.DbType = DbType.String;
                backupFileParameter.Value = backupFile;
                cmd.Parameters.Add(backupFileParameter);
                cmd.ExecuteNonQuery();
            }
        }
        catch (Exception ex)
        {
            // Failures are only logged, so callers cannot tell from the return whether a backup
            // exists.
            _logger.LogError(ex, "Error while creating backup!");
        }
    }

    public void RunRestore(string backupFile)
    {
        var conn = _context.Database.GetDbConnection();

        try
        {
            var builder = new SqlConnectionStringBuilder(_context.Database.GetConnectionString());

            if (conn.State != ConnectionState.Open) conn.Open();
            
            string backupFilePath;
            
            if (IsRemoteServer(conn))
            {
                _logger.LogWarning("The server '{Server}' is a remote server. " +
                                   "Only Backup-Files located on this host can be used.", builder.DataSource);
                
                backupFilePath = GetDefaultBackupFolder(conn) 
                    ?? throw new InvalidOperationException("Could not determine backup path on host");
            }
            else
            {
                backupFilePath = Path.Combine(_dataPath, "db/backups");

            }

            // Path.Combine returns a rooted backupFile unchanged, while a plain file name is
            // resolved inside the chosen folder.
            backupFile = Path.Combine(backupFilePath, backupFile);

            _logger.LogInformation($"Restore Backup of database '{builder.InitialCatalog}' from '{backupFile}' on DB-Server '{builder.DataSource}'");

            using (var cmd = conn.CreateCommand())
            {
                // DB_NAME() is read before USE master, so @db still names the application database
                // when the restore runs from master.
                cmd.CommandText = "DECLARE @db as varchar(100); SET @db = DB_NAME(); USE master; " +
                    "RESTORE DATABASE @db FROM DISK = @BackupFile";

                var backupFileParameter = cmd.CreateParameter();
                backupFileParameter.ParameterName = "BackupFile";
                backupFileParameter.DbType = DbType.String;
                backupFileParameter.Value = backupFile;
                cmd.Parameters.Add(backupFileParameter);
                cmd.ExecuteNonQuery();
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error while restoring backup!");
        }
    }

    private static string? GetDefaultBackupFolder(IDbConnection conn)
    {
        // Reads the instance's BackupDirectory registry value via xp_instance_regread. Any result
        // that is not a string, such as a database null, yields null.
        var cmd = conn.CreateCommand();
        cmd.CommandText = @"DECLARE @BackupDirectory NVARCHAR(100)
            EXEC master..xp_instance_regread @rootkey = 'HKEY_LOCAL_MACHINE',
                @key = 'Software\Microsoft\MSSQLServer\MSSQLServer',
                @value_name = 'BackupDirectory', @BackupDirectory = @BackupDirectory OUTPUT;
            SELECT @BackupDirectory AS [SQL Server default backup Value]";

        return cmd.ExecuteScalar() as string;
    }
    
    private static bool IsRemoteServer(IDbConnection conn)
    {
        var cmd = conn.CreateCommand();
        // HOST_NAME() is the client's workstation name. It returns 0 when that name matches the
        // server's machine name and 1 otherwise.
        cmd.CommandText = "SELECT Case when HOST_NAME() = SERVERPROPERTY('MachineName') then 0 else 1 end";

        var val = cmd.ExecuteScalar();
        
        // Only an int result of 1 counts as remote. Any other result is treated as local.
        return val is int i && i == 1;
    }
}
