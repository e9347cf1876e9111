/*
 * Reads the DefaultConnection connection string, returning an empty string when none is
 * configured.
 */
using Microsoft.Extensions.Configuration;

namespace SyveTor.Data.Helpers;

public static class ConnectionStringHelper
{
    public static string GetConnectionString(IConfiguration config)
    {
        return config.GetConnectionString("DefaultConnection") ?? "";
    }
}
