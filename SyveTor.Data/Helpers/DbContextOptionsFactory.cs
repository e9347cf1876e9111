using EntityFrameworkCore.Triggered;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Query;
using SyveTor.Data.Triggers;
using SyveTor.Shared.AppSettings;
using System.Diagnostics;

namespace SyveTor.Data.Helpers;
// ReSharper disable once InconsistentNaming
// ReSharper disable once StringLiteralTypo
#pragma warning disable SQL007

public static class DbContextOptionsFactory
{
    /// <summary>
    /// Builds standalone options for creating a context by hand; it shares the private method with
    /// CreateOptionsAction so both paths configure identically.
    /// </summary>
    public static DbContextOptions CreateOptions(DbConfig configuration)
    {
        var builder = new DbContextOptionsBuilder();

        CreateOptions(builder, configuration);

        return builder.Options;
    }

    /// <summary>
    /// Deferred form for registration callbacks that supply their own builder.
    /// </summary>
    public static Action<DbContextOptionsBuilder> CreateOptionsAction(DbConfig configuration)
    {
        return builder => CreateOptions(builder, configuration);
    }

    private static void CreateOptions(DbContextOptionsBuilder builder, DbConfig config)
    {
        // Provider names match case-insensitively, so "SqlServer" and "MSSQL" both select SQL
        // Server.
        var provider = config.Provider.ToLowerInvariant();

        // Any other provider value leaves no database provider set, and EF Core fails when the
        // context is first used.
        if (provider is "sqlserver" or "mssql")
        {
            builder.UseSqlServer(config.DefaultConnection, m =>
            {

                // Migrations are looked up in SyveTor.Data no matter which assembly registers the
                // context.
                m.MigrationsAssembly("SyveTor.Data");
                // Collection includes run as separate SQL statements by default; a single query
                // can opt back with AsSingleQuery.
                m.UseQuerySplittingBehavior(QuerySplittingBehavior.SplitQuery);
            });
        }
        else if (provider is "sqlite")
        {
            builder.UseSqlite(config.DefaultConnection, m => m.MigrationsAssembly("SyveTor.Data").UseQuerySplittingBehavior(QuerySplittingBehavior.SplitQuery));
            builder.ReplaceService<IMethodCallTranslatorProvider, SqliteDateDiffTranslatorProvider>();
            builder.AddInterceptors(new SqliteDateCommandInterceptor());
        }

        // Saving a person fills its Soundex fields.
        builder.UseTriggers(o => o.AddTrigger<PersonAfterSaveTrigger>());

        // Debug-Infos nur im Debug-Build aktivieren
        builder.AddDebugInfos();
    }

    // Dank Conditional-Attribut wird der Aufruf in Release-Builds gar nicht kompiliert und auch der Code (w) => {...} nicht ausgeführt.
    [Conditional("DEBUG")]
    private static void AddDebugInfos(this DbContextOptionsBuilder builder)
    {
        // Sensitive data logging writes parameter values into logs.
        builder.ConfigureWarnings(w =>
        {
            // z.B. N+1: werfe Exception bei mehreren Include-Collection-Navigationen
            w.Throw(RelationalEventId.MultipleCollectionIncludeWarning);
        })
        .EnableDetailedErrors()
        .EnableSensitiveDataLogging();
    }
}
