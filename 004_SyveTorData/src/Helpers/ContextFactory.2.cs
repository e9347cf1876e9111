using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using SyveTor.Shared.AppSettings;
using System;

namespace SyveTor.Data.Helpers
{
    public partial class ContextFactory : IDbContextFactory<ApplicationDbContext>
    {
        public ContextFactory(IOptions<DbConfig> dbConfig)
        {
            // The options value is read once here, so later configuration reloads do not affect
            // contexts this factory creates.
            _dbConfig = dbConfig.Value;
        }

        public ApplicationDbContext CreateDbContext()
        {
            return BuildContext(_dbConfig);
        }

        public static ApplicationDbContext BuildContext(DbConfig config)
        {
            var options = DbContextOptionsFactory.CreateOptions(config);
            ApplicationDbContext context;
            switch (config.Provider)
            {
                case "mssql":
                case "sqlserver":
                    context = new ApplicationDbContext(options);
                    break;
                default:
                    // Any Provider value other than the two exact lowercase names above throws,
                    // including null, empty or differently cased text; options are built before
                    // this check, so option creation runs even for an unsupported provider.
                    throw new InvalidOperationException($"Unsupported database provider ({config.Provider}) defined in appsettings.");
            }

            return context;
        }
    }
}
