/*
 * Seeds initial data. SeedBaseData adds the default roles and the admin role claims through
 * RoleService, then seeds languages and countries, in that order. Seed<T> fills a table from a
 * data function only while that table is still empty.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

using SyveTor.Data;
using SyveTor.Services.Authorization;
using SyveTor.Shared.Entities;
using SyveTor.Shared.TransferObjects;

using Language = SyveTor.Shared.Entities.Language;

namespace SyveTor.Services;

public partial class SeedService
{
    private readonly ApplicationDbContext _context;
    private readonly RoleService _roleService;

    public SeedService(IServiceProvider serviceProvider)
    {
        _roleService = serviceProvider.GetRequiredService<RoleService>();
        _context = serviceProvider.GetRequiredService<ApplicationDbContext>();
    }

    public async Task SeedBaseData(CancellationToken ct)
    {
        await _roleService.AddDefaultRoles();
        await _roleService.AddDefaultAdminRoleClaims();
        await SeedLanguages(ct);
        await SeedCountries(ct);
    }

    /// <summary>
    /// Seedes the specified new elements to the database
    /// </summary>
    /// <param name="dataFunc">Liefert die zu seedenden Elemente.</param>
    public void Seed<T>(Func<IEnumerable<T>> dataFunc) where T : Entity
    {
        // The check covers the whole entity type: if the table already has any row, dataFunc is
        // never called. A partly seeded table is therefore not topped up.
        if (_context.Set<T>().Any())
        {
            return;
        }

        var newElements = dataFunc.Invoke();
        _context.AddRange(newElements);
        // Saves synchronously on the context taken from the service provider, so the new rows are
        // stored before Seed returns.
        _context.SaveChanges();
    }
}
