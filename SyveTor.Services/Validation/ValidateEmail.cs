/*
 * Answers synchronously whether an e-mail address is unused, through a person repository built on
 * the injected context factory.
 */
using Microsoft.EntityFrameworkCore;
using SyveTor.Data;
using SyveTor.Data.Repositories;

namespace SyveTor.Services.Validation;

public class ValidateEmail(IDbContextFactory<ApplicationDbContext> contextFactory)
{
    private readonly PersonRepository _personRepository = new(contextFactory);

    public bool CheckIfUnique(int personId, string email)
    {
        // True means the address is free; the repository's taken result is negated.
        return !_personRepository.IsMailAddressTaken(personId, email);
    }
}
