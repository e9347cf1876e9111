/*
 * Wraps CompanyRepository and adds side effects: after an edit is saved, presence is updated from
 * the company data, and before a company is soft-deleted its employees are deleted through
 * PersonService.
 */
using Microsoft.EntityFrameworkCore;
using SyveTor.Data;
using SyveTor.Data.Repositories;
using SyveTor.Shared.Exceptions;
using SyveTor.Shared.TransferObjects;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SyveTor.Services;

public class CompanyService
{
    private readonly PersonService _personService;
    private readonly PresenceService _presenceService;
    private readonly CompanyRepository _repository;

    public CompanyService(IDbContextFactory<ApplicationDbContext> contextFactory, PresenceService presenceService, PersonService personService)
    {
        _presenceService = presenceService;
        _personService = personService;
        _repository = new CompanyRepository(contextFactory);
    }

    public Task<EditCompanyDto> CreateEditDto(int id, CancellationToken ct = default)
    {
        return _repository.CreateEditDto(id, ct);
    }

    public async Task<int> SaveEditDto(int id, EditCompanyDto data, string userName, CancellationToken ct = default)
    {
        // The id returned by the repository is used for the presence update, so a newly created
        // company is handled with its real id.
        int newId = await _repository.SaveEditDto(id, data, userName, ct);

        // update presence (if locked)
        await _presenceService.UpdateStateViaCompany(newId, data, ct);

        return newId;
    }

    public Task<bool> AnyAsync(int id, bool? isBlocked = null, bool? isDeleted = null, CancellationToken ct = default)
    {
        return _repository.AnyAsync(id, isBlocked, isDeleted, ct);
    }

    public async Task<int> SoftDeleteAsync(int id, string userName, bool deleteEmployees = false, CancellationToken ct = default)
    {
        // Unless deleteEmployees is set, a company that still has assigned persons is refused with
        // an exception.
        if (!deleteEmployees && await _repository.AnyEmployeesAsync(id, ct))
            throw new ServiceException("Die Firma kann nicht gelöscht werden, da es noch ihr zugewiesene Personen gibt.");


        // The ids are fetched whatever the flag is; with the flag unset, reaching this point means
        // the check above found no employees.
        var employeesIds = await _repository.GetEmployeeIdsAsync(id, ct);
        await _personService.DeleteRangeAsync(employeesIds, userName, ct);
        // The company is soft-deleted only after its employees, so an exception while deleting
        // employees leaves the company in place.
        return await _repository.SoftDeleteAsync(id, ct);
    }

    public Task<int> CountActiveCompanies(CancellationToken ct = default)
    {
        return _repository.CountActiveCompanies(ct);
    }
}
