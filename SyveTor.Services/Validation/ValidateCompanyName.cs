/*
 * Answers whether a company name is unused, through a repository built on the injected context
 * factory.
 */
using Microsoft.EntityFrameworkCore;
using SyveTor.Data;
using SyveTor.Data.Repositories;

namespace SyveTor.Services.Validation;

public class ValidateCompanyName(IDbContextFactory<ApplicationDbContext> contextFactory)
{
    private readonly CompanyRepository _companyRepository = new(contextFactory);

    public async Task<bool> CompanyNameIsUnique(int companyId, string companyName)
    {
        // The repository reports whether the name is taken, so its answer is negated.
        return !await _companyRepository.IsNameTakenAsync(companyId, companyName);
    }
}
