/*
 * Builds an ApplicationDbContext for EF Core design-time tools such as migrations, using the SQL
 * Server provider with a fixed connection string instead of app configuration.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace SyveTor.Data.Helpers;

public class DesignTimeDbContextFactory: IDesignTimeDbContextFactory<ApplicationDbContext>
{
    public ApplicationDbContext CreateDbContext(string[] args)
    {
        var builder = new DbContextOptionsBuilder<ApplicationDbContext>();
        builder.UseSqlServer("Data Source=blog.db");

        return new ApplicationDbContext(builder.Options);
    }
}
