/*
 * Holds the database settings. The Provider text is compared case-insensitively to pick the
 * DbProvider: "MSSQL" gives SqlServer, "postgres" gives Postgres, and any other text gives
 * Invalid.
 */
namespace SyveTor.Shared.AppSettings
{
    public sealed class DbConfig
    {
        /// <summary>
        /// Derived from Provider. Invalid for invalid provider values.
        /// </summary>
        public DbProvider DbProvider => Provider.ToLowerInvariant() switch
        {
            "sqlserver" or "mssql" => DbProvider.SqlServer,
            "postgresql" or "postgres" => DbProvider.Postgres,
            _ => DbProvider.Invalid
        };

        public string DefaultConnection { get; set; } = "";

        public string Provider { get; set; } = "sqlserver";
    }

    public enum DbProvider
    {
        /// <summary>
        /// Invalid is 0, so a DbProvider that was never set reads as Invalid.
        /// </summary>
        Invalid = 0,
        SqlServer,
        Postgres
    }
}
