/*
 * Gives each test its own SQLite database file in the temp folder. The constructor builds the
 * model's schema in that file, and Dispose deletes it. Factory hands out contexts on the file, and
 * Add saves one entity in a short-lived context and returns that same object with the keys the
 * database gave it.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using SyveTor.Data;
using SyveTor.Data.Helpers;
using SyveTor.Shared.AppSettings;

namespace SyveTor.Tests.Data;

/// <summary>A fresh SQLite database file with the model's schema, reached through the program's ContextFactory.</summary>
public sealed class SqliteDb : IDisposable
{
    private readonly string _file = Path.Combine(Path.GetTempPath(), $"syvetor-test-{Guid.NewGuid():N}.db");

    public SqliteDb()
    {
        Config = new DbConfig { Provider = "sqlite", DefaultConnection = $"Data Source={_file}" };
        Factory = new ContextFactory(Options.Create(Config));
        using var context = Factory.CreateDbContext();
        context.Database.EnsureCreated();
    }

    public DbConfig Config { get; }
    public ContextFactory Factory { get; }

    public T Add<T>(T entity) where T : class
    {
        using var context = Factory.CreateDbContext();
        context.Add(entity);
        context.SaveChanges();
        return entity;
    }

    public void Dispose()
    {
        // Pooled connections can keep the file open, so the pools are cleared before the file is
        // deleted.
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        File.Delete(_file);
    }
}
