/*
 * Reads and changes company rows, with each querying method opening and disposing its own context
 * from the injected factory, so no tracked entities carry over between calls. Removal takes two
 * steps: SoftDeleteAsync flags a company, and DeleteOrphanedAsync later removes flagged companies
 * that no person references. ApplyFilter only composes a query and leaves running it to the
 * caller. The edit methods load a company into an EditCompanyDto and save one back, either
 * updating, reviving or creating a company.
 */
using Microsoft.EntityFrameworkCore;
using SyveTor.Data;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Exceptions;
using SyveTor.Shared.Filter;
using SyveTor.Shared.TransferObjects;
using System.Linq.Expressions;

namespace SyveTor.Data.Repositories;

public class CompanyRepository
{
	private readonly IDbContextFactory<ApplicationDbContext> _contextFactory;

	public CompanyRepository(IDbContextFactory<ApplicationDbContext> contextFactory)
	{
		_contextFactory = contextFactory;
	}

	/// <summary>
	/// A null flag skips that condition, so AnyAsync(5) is true for company 5 whether it is blocked
	/// or deleted.
	/// </summary>
	public async Task<bool> AnyAsync(int id,
		bool? isBlocked = null,
		bool? isDeleted = null,
		CancellationToken ct = default)
	{
		await using var context = _contextFactory.CreateDbContext();
		var query = context.Companies.Where(p => p.Id == id);

		if (isBlocked.HasValue)
			query = query.Where(p => p.IsBlocked == isBlocked);

		if (isDeleted.HasValue)
			query = query.Where(p => p.IsDeleted == isDeleted);

		return await query.AnyAsync(ct);
	}

	public async Task<bool> AnyAsync(string name, CancellationToken ct = default)
	{
		await using var context = _contextFactory.CreateDbContext();
		return await context.Companies.AnyAsync(p => p.Name == name, ct);
	}

	public async Task<bool> AnyEmployeesAsync(int id, CancellationToken ct = default)
	{
		await using var context = await _contextFactory.CreateDbContextAsync(ct);
		// Only persons not marked deleted count as employees.
		return await context.Persons.AnyAsync(p => p.CompanyId == id && p.IsDeleted == false, ct);
	}

	public async Task<bool> IsNameTakenAsync(int companyId, string companyName, CancellationToken ct = default)
	{
		await using var context = _contextFactory.CreateDbContext();
		// A name held only by this same company or only by deleted companies is not treated as
		// taken.
		return await context.Companies.AnyAsync(p => p.Name == companyName && p.Id != companyId && p.IsDeleted == false, ct);
	}

	public async Task<int> DeleteOrphanedAsync(CancellationToken ct = default)
	{
		await using var context = await _contextFactory.CreateDbContextAsync(ct);
		// companyIds stays an IQueryable, so Contains becomes a subquery inside the single delete
		// statement. It includes deleted persons, so a deleted company still referenced by any
		// person row is kept.
		var companyIds = context.Persons.Select(p => p.CompanyId).Distinct();
		return await context.Companies
			.Where(p => p.IsDeleted == true && !companyIds.Contains(p.Id))
			.ExecuteDeleteAsync(ct);
	}

	/// <summary>
	/// Returns the number of rows updated, which is 0 when no company has that id.
	/// </summary>
	public async Task<int> SoftDeleteAsync(int id, CancellationToken ct = default)
	{
		await using var context = await _contextFactory.CreateDbContextAsync(ct);
		return await context.Companies.Where(p => p.Id == id)
			.ExecuteUpdateAsync(p => p.SetProperty(x => x.IsDeleted, true), ct);
	}

	public async Task<int> CountActiveCompanies(CancellationToken ct)
	{
		await using var context = await _contextFactory.CreateDbContextAsync(ct);
		return await context.Companies
			.CountAsync(p => p.IsDeleted == false, ct);
	}

	/// <summary>
	/// Deleted companies are excluded whatever the filter says.
	/// </summary>
	public IQueryable<Company> ApplyFilter(
		IQueryable<Company> query,
		CompanyFilter filter)
	{
		if (!string.IsNullOrWhiteSpace(filter.FilterText))
		{
			var type = filter.FilterType;

			// The set flags combine with OR. With Name|City and text "ber", a company matches when
			// either its name or its city contains "ber".
			query = query.Where(p =>
				type.HasFlag(CompanyFilterType.Name) && p.Name.Contains(filter.FilterText) ||
				type.HasFlag(CompanyFilterType.Address) && p.Address.Contains(filter.FilterText) ||
				type.HasFlag(CompanyFilterType.ZipCode) && p.ZipCode.Contains(filter.FilterText) ||
				type.HasFlag(CompanyFilterType.City) && p.City.Contains(filter.FilterText));
		}

		// IsBlocked
		if (filter.IsBlocked.HasValue)
			query = query.Where(p => p.IsBlocked == filter.IsBlocked);

		// IsDeleted
		return query.Where(p => !p.IsDeleted);
	}

	public async Task<IEnumerable<int>> GetEmployeeIdsAsync(int id, CancellationToken ct)
	{
		await using var context = await _contextFactory.CreateDbContextAsync(ct);
		var query = context.Persons.Where(p => p.CompanyId == id && !p.IsDeleted);
		return await query.Select(p => p.Id).ToListAsync(ct);
	}

	public async Task<bool> AnyActivePersonAsync(int id, CancellationToken ct = default)
	{
		await using var context = _contextFactory.CreateDbContext();
		var personIds = context.Persons.Where(p => p.CompanyId == id).Select(p => p.Id);
		// Person ids are not filtered by IsDeleted, so attendances by deleted employees also
		// count. A null PersonId compares as 0.
		return await context.Events.AnyAsync(p => p.Attendees.Any(a => personIds.Contains(a.PersonId ?? 0)), ct);
	}

	public async Task<EditCompanyDto> CreateEditDto(int id, CancellationToken ct = default)
	{
        // An id of zero or below yields an empty DTO for a new company. Otherwise FirstAsync
        // throws when no row has the id.
        if (id <= 0) return new EditCompanyDto();
        await using var context = _contextFactory.CreateDbContext();
        return await context.Companies
			.Where(p => p.Id == id)
			.Select(p => new EditCompanyDto(p))
			.FirstAsync(ct);
    }

	public async Task<EditCompanyDto> CreateEditDto(string companyName, CancellationToken ct = default)
	{
        await using var context = _contextFactory.CreateDbContext();
        return await context.Companies
			.Where(p => p.Name == companyName)
			.Select(p => new EditCompanyDto(p))
            .FirstAsync(ct);
    }

	public async Task<int> SaveEditDto(int id, EditCompanyDto data, string userName, CancellationToken ct = default)
	{
		await using var context = _contextFactory.CreateDbContext();
		// A positive id must exist or EntityNotFoundException is thrown. Otherwise an existing row
		// with the same name, deleted or not, is reused. If there is none, a new company is added.
		Company? company = new Company();

		if (id > 0)
		{
			if (!await context.Companies.AnyAsync(p => p.Id == id, ct))
				throw new EntityNotFoundException(typeof(Company), "The entity could not be found");
			company = await context.Companies.FirstAsync(p => p.Id == id, ct);
		}
		else if (await context.Companies.AnyAsync(p => p.Name == data.Name, ct))
		{
            // Not new but deleted entity in database restored, so use it
            company = await context.Companies.FirstAsync(p => p.Name == data.Name, ct);
			company.IsDeleted = false;
			data.Id = company.Id; // Needed to pass id back to client
		}
		else
		{
			context.Add(company);
		}

		// The values are copied after the target is chosen, so all three cases receive the DTO
		// values. Id is read after saving, so a key assigned by the database on insert is the one
		// returned.
		EditCompanyDto.CopyTo(data, company);
		await context.SaveChangesAsync(userName, ct);
		return company.Id;
    }
}
