using Microsoft.EntityFrameworkCore;
using SyveTor.Data;
using SyveTor.Shared.Entities;

namespace SyveTor.Services;

public class MergeService
{
    private readonly IDbContextFactory<ApplicationDbContext> _contextFactory;
    private readonly BlockService _blockService;

    public MergeService(
        IDbContextFactory<ApplicationDbContext> contextFactory,
        BlockService blockService)
    {
        _contextFactory = contextFactory;
        _blockService = blockService;
    }

    /// <summary>
    /// Fills only the fields that are empty on the target from the source, so the target's existing
    /// values always win. Text fields count whitespace as empty.
    /// </summary>
    private void MergePersonData(Person targetPerson, Person sourcePerson)
    {
        if (string.IsNullOrWhiteSpace(targetPerson.EmailAddress))
        {
            targetPerson.EmailAddress = sourcePerson.EmailAddress;
        }

        if (string.IsNullOrWhiteSpace(targetPerson.ExternalPersonRef))
        {
            targetPerson.ExternalPersonRef = sourcePerson.ExternalPersonRef;
        }

        if (string.IsNullOrWhiteSpace(targetPerson.Source))
        {
            targetPerson.Source = sourcePerson.Source;
        }

        if (!targetPerson.ImportDate.HasValue)
        {
            targetPerson.ImportDate = sourcePerson.ImportDate;
        }

        if (!targetPerson.CompanyId.HasValue)
        {
            targetPerson.CompanyId = sourcePerson.CompanyId;
        }
    }
}
