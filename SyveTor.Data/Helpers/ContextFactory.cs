using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using SyveTor.Shared.AppSettings;

namespace SyveTor.Data.Helpers;

public class ContextFactory : IDbContextFactory<ApplicationDbContext>
{
    private readonly DbConfig _dbConfig;
    public ContextFactory(IOptions<DbConfig> dbConfig)
    {
        _dbConfig = dbConfig.Value;
    }
    public ApplicationDbContext CreateDbContext() => BuildContext(_dbConfig);

    /// <summary>
    /// Options are built before the provider check, so an unknown provider still goes through
    /// option creation first.
    /// </summary>
    public static ApplicationDbContext BuildContext(DbConfig config)
    {
        var options = DbContextOptionsFactory.CreateOptions(config);

        switch (config.Provider)
        {
            // "mssql" and "sqlserver" are accepted aliases, "sqlite" stands in for SQL Server; any other value, including null,
            // throws instead of returning a context.
            case "mssql":
            case "sqlserver":
            case "sqlite":
                return new ApplicationDbContext(options);
            default:
                throw new InvalidOperationException(
                    $"Unsupported database provider ({config.Provider}) defined in appsettings.");
        }
    }
}
