using Microsoft.EntityFrameworkCore;
using SyveTor.Localization;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Helpers;

using Language = SyveTor.Shared.Entities.Language;

namespace SyveTor.Services;

public partial class SeedService
{
    /// <summary>
    /// Adds each supported culture that has no language row yet.
    /// </summary>
    private async Task SeedLanguages(CancellationToken ct)
    {
        var known = await _context.Languages.Select(p => p.LocaleName).ToListAsync(ct);
        _context.Languages.AddRange(Language.GetSeedData().Where(p => !known.Contains(p.LocaleName)));
        await _context.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Adds each country of the seed list whose id is not in the table yet.
    /// </summary>
    private async Task SeedCountries(CancellationToken ct)
    {
        var known = await _context.Countries.Select(p => p.Id).ToListAsync(ct);
        _context.Countries.AddRange(Country.GetSeedData().Where(p => !known.Contains(p.Id)));
        await _context.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Languages no longer supported are switched off.
    /// </summary>
    public async Task UpdateLanguageDefinitions(CancellationToken ct)
    {
        var supported = Base.SupportedCultures.Select(p => p.Name).ToList();
        foreach (var language in await _context.Languages.Where(p => !supported.Contains(p.LocaleName)).ToListAsync(ct))
            language.IsActive = false;
        await _context.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Fills the Soundex codes of persons saved before the codes existed.
    /// </summary>
    public async Task UpdateSoundexFieldsAsync(CancellationToken ct)
    {
        var persons = await _context.Persons.IgnoreQueryFilters()
                                    .Where(p => p.FirstNameSoundex == "" || p.LastNameSoundex == "")
                                    .ToListAsync(ct);
        foreach (var person in persons)
        {
            person.FirstNameSoundex = Soundex.Generate(person.FirstName ?? "");
            person.LastNameSoundex  = Soundex.Generate(person.LastName ?? "");
        }
        await _context.SaveChangesAsync(ct);
    }
}
