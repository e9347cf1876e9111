/*
 * Reads and writes person records through Entity Framework Core, and each method creates and
 * disposes its own context from the injected factory, so no context or tracked entity is shared
 * between calls. Saving copies an edit DTO onto a tracked entity, saves it under the user name,
 * and then rebuilds the SearchField column with raw SQL. That rebuild has to run after the save,
 * because a new person's Id and stored names exist only then. Presence, booking and delete
 * operations run as set-based updates or deletes on the server without loading entities. Import
 * and self-registration lookups narrow a query by whichever fields are filled in, and return a
 * blank or prefilled DTO when nothing matches.
 */
using System.Globalization;
using Mapster;
using Microsoft.EntityFrameworkCore;
using SyveTor.Data.Helpers;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Filter;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Data.Repositories;

public class PersonRepository(IDbContextFactory<ApplicationDbContext> contextFactory)
{
    /// <summary>
    /// Projects the single person with this Id into an edit DTO; FirstAsync throws when no such
    /// person exists.
    /// </summary>
    public async Task<PersonEditDto> CreateEditDto(int id, CancellationToken ct = default)
    {
        await using var context = contextFactory.CreateDbContext();
        return await context.Persons
            .Include(p => p.Company)
            .Include(a => a.PersonPhoto)
            .Where(p => p.Id == id)
            .Select(p => new PersonEditDto(p))
            .FirstAsync(ct);
    }

    /// <summary>
    /// Returns the stored Id and also writes it back into data.Id, so the caller's DTO points at
    /// the saved row afterwards.
    /// </summary>
    public async Task<int> SaveEditDto(int id, PersonEditDto data, string userName, CancellationToken ct = default)
    {
        var person = new Person();
        await using var context = contextFactory.CreateDbContext();
        // An id above zero loads and updates that person, and throws if the person is missing.
        // Zero or less inserts the new Person that was added to the context, for example id 0
        // becomes a fresh row.
        if (id > 0)
        {
            person = await context.Persons.Where(p => p.Id == id).FirstAsync(ct);
        }
        else
        {
            context.Add(person);
        }

        // ReSharper disable once MergeIntoPattern
        if (data.CompanyId > 0)
        {
            // When no company has that Id, data.Company ends up null; the ! only silences the
            // nullable warning. A CompanyId of zero or less leaves data.Company as the caller set
            // it.
            data.Company = (await context.Companies
                .Where(p => p.Id == data.CompanyId)
                .FirstOrDefaultAsync(cancellationToken: ct))!;
        }

        // The person is tracked by this context, so the values copied here are what
        // SaveChangesAsync writes.
        PersonEditDto.CopyTo(data, person);

        await context.SaveChangesAsync(userName, ct);

        // Reads the freshly saved columns from the database, which is why it must follow the save.
        await UpdateSearchFieldAsync(context, person, ct);

        return data.Id = person.Id;
    }

    /// <summary>
    /// Runs as one UPDATE on the server; when no person has personId, nothing changes and no error
    /// is raised.
    /// </summary>
    public async Task UpdateBookingStatusAsync(int personId, int locationId, PresenceState state,
        DateTime bookingDateTime, CancellationToken ct = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(ct);

        await context.Persons.Where(p => p.Id == personId)
            .ExecuteUpdateAsync(calls => calls
                .SetProperty(p => p.Status, state)
                .SetProperty(p => p.LastPresenceUpdate, DateTime.Now)
                .SetProperty(p => p.LastBooking, bookingDateTime)
                .SetProperty(p => p.LastBookingLocationId, locationId), cancellationToken: ct);
    }

    /// <summary>
    /// When no person matches, the result is null even though the return type is not nullable.
    /// </summary>
    public async Task<PersonBlockStatus> GetBlockStatusAsync(int id, CancellationToken ct = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(ct);

        return (await context.Persons.Include(p => p.Company).Where(p => p.Id == id)
            .Select(p => new PersonBlockStatus(p)).FirstOrDefaultAsync(ct))!;
    }


    /// <summary>
    /// A null isDeleted ignores the deletion flag. For example, false is true only for a live
    /// person with this Id, and true is true only for a soft-deleted one.
    /// </summary>
    public async Task<bool> AnyAsync(int id, bool? isDeleted, CancellationToken ct = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(ct);
        
        var query = context.Persons.Include(p => p.Company).Where(p => p.Id == id);
        if (isDeleted.HasValue)
        {
            query = query.Where(p => p.IsDeleted == isDeleted);
        }

        return await query.AnyAsync(ct);
    }

    /// <summary>
    /// Permanently removes every candidate chosen by DeleteOlderThanQuery and returns the number of
    /// rows deleted.
    /// </summary>
    public async Task<int> DeleteOlderThanAsync(int days, CancellationToken ct = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(ct);

        return await DeleteOlderThanQuery(context, days).ExecuteDeleteAsync(ct);
    }

    /// <summary>
    /// Uses the same candidates as the hard delete. Rows that are already soft-deleted match that
    /// query as well, so they are flagged again and included in the returned count.
    /// </summary>
    public async Task<int> SoftDeleteOlderThanAsync(int days, CancellationToken ct = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(ct);

        return await DeleteOlderThanQuery(context, days)
            .ExecuteUpdateAsync(p => p.SetProperty(x => x.IsDeleted, true), ct);
    }

    /// <summary>
    /// DateDiffMinute counts minute boundaries crossed from ImportDate to dateTime. An import at
    /// 10:00:30 with dateTime 10:01:10 gives 1, so the person is flagged. A null ImportDate makes
    /// the comparison not true, so that row is left alone.
    /// </summary>
    public async Task SoftDeleteOlderThanAsync(DateTime dateTime, string source, CancellationToken ct = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(ct);

        await context.Persons
            .Where(x => x.ExternalPersonRef != null && EF.Functions.DateDiffMinute(x.ImportDate, dateTime) > 0 &&
                        x.Source == source)
            .ExecuteUpdateAsync(p => p
                .SetProperty(x => x.IsDeleted, true), ct);
    }

    /// <summary>
    /// Builds an unsaved Attendee filled with the person's names. Single throws unless exactly one
    /// person has personId, and a person without a company gets an empty company name.
    /// </summary>
    public async Task<Attendee> CreateAttendeeAsync(int personId, int eventId, int typeId,
        CancellationToken ct = default)
    {
        var returnValue = new Attendee
        {
            EventId = eventId, AttendeeTypeId = typeId, PersonId = personId, Status = AttendanceState.Expected
        };
        await using var context = await contextFactory.CreateDbContextAsync(ct);

        var person = context.Persons.Include(p => p.Company).Single(p => p.Id == personId);
        returnValue.FirstName = person.FirstName;
        returnValue.LastName = person.LastName;
        returnValue.CompanyName = person.Company?.Name ?? string.Empty;
        return returnValue;
    }

    /// <summary>
    /// FirstAsync throws when the person does not exist.
    /// </summary>
    public async Task<PresenceState> GetStateAsync(int id, CancellationToken ct = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(ct);

        return await context.Persons.Where(p => p.Id == id).Select(p => p.Status).FirstAsync(ct);
    }

    public async Task<int> CountAttendeesAsync(int personId, CancellationToken ct = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(ct);

        return await context.Attendees.CountAsync(p => p.PersonId == personId, ct);
    }

    public async Task<bool> IsActiveContactPersonAsync(int personId, CancellationToken ct = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(ct);

        return await context.Events.AnyAsync(p => p.ContactPersonId == personId, ct);
    }

    /// <summary>
    /// Returns 0 when no person carries the external reference.
    /// </summary>
    public async Task<int> GetPersonIdAsync(string extPersonRef, CancellationToken ct = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(ct);

        return await context.Persons.Where(p => p.ExternalPersonRef == extPersonRef).Select(p => p.Id)
            .FirstOrDefaultAsync(ct);
    }

    /// <summary>
    /// First throws when the person is missing; Country and Company are loaded with the person.
    /// </summary>
    public async Task<Person> GetAsync(int id, CancellationToken ct = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(ct);

        var returnValue = context.Persons.Include(p => p.Country).Include(p => p.Company).Where(p => p.Id == id);
        return returnValue.First();
    }

    /// <summary>
    /// A non-blank external reference is the only criterion used. Otherwise every filled-in field
    /// narrows the query (AND). When all of them are blank, no filter applies and the first person
    /// row is returned.
    /// </summary>
    public async Task<PersonEditDto?> FindOrCreateImportPersonAsync(ImportPersonDto importPerson,
        CancellationToken ct = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(ct);

        IQueryable<Person> queryResult = context.Persons.Include(p => p.Company).Include(a => a.PersonPhoto);
        if (!string.IsNullOrWhiteSpace(importPerson.ExternalPersonRef))
        {
            queryResult = queryResult.Where(a => a.ExternalPersonRef == importPerson.ExternalPersonRef);
        }
        else
        {
            if (!string.IsNullOrWhiteSpace(importPerson.FirstName))
            {
                queryResult = queryResult.Where(a => a.FirstName == importPerson.FirstName);
            }

            if (!string.IsNullOrWhiteSpace(importPerson.LastName))
            {
                queryResult = queryResult.Where(a => a.LastName == importPerson.LastName);
            }

            if (!string.IsNullOrWhiteSpace(importPerson.CompanyName))
            {
                // LIKE treats % and _ in the company name as wildcards, and persons without a
                // company cannot match.
                queryResult = queryResult.Where(a =>
                    EF.Functions.Like(a.Company!.Name, importPerson.CompanyName));
            }

            if (!string.IsNullOrWhiteSpace(importPerson.EmailAddress))
            {
                queryResult = queryResult.Where(a => a.EmailAddress == importPerson.EmailAddress);
            }
        }

        var result = await queryResult.Select(p => new PersonEditDto(p)).FirstOrDefaultAsync(ct);
        // A miss yields an empty DTO, so callers never receive null here.
        result ??= new PersonEditDto();

        return result;
    }

    /// <summary>
    /// Matches on first and last name. Without a company name, only persons with no company are
    /// considered, further narrowed by phone and email. With a company name, only the company is
    /// compared and phone and email are ignored.
    /// </summary>
    public async Task<PersonEditDto?> FindOrCreatePersonAsync(SelfRegisterModel selfRegisterPerson,
        CancellationToken ct = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(ct);

        IQueryable<Person> queryResult = context.Persons.Include(p => p.Company).Include(a => a.PersonPhoto);

        if (!string.IsNullOrWhiteSpace(selfRegisterPerson.FirstName))
            queryResult = queryResult.Where(a => a.FirstName == selfRegisterPerson.FirstName);

        if (!string.IsNullOrWhiteSpace(selfRegisterPerson.LastName))
            queryResult = queryResult.Where(a => a.LastName == selfRegisterPerson.LastName);

        if (string.IsNullOrWhiteSpace(selfRegisterPerson.CompanyName))
        {
            queryResult = queryResult.Where(a => a.CompanyId == null);
            if (!string.IsNullOrWhiteSpace(selfRegisterPerson.PhoneNumber))
                queryResult = queryResult.Where(a =>
                    a.PhoneNumber != null &&
                    EF.Functions.Like(a.PhoneNumber, selfRegisterPerson.PhoneNumber));
            // Lowering both sides makes the email comparison case-insensitive.
            if (!string.IsNullOrWhiteSpace(selfRegisterPerson.EmailAddress))
                queryResult = queryResult.Where(a =>
                    a.EmailAddress != null &&
                    a.EmailAddress.ToLower() == selfRegisterPerson.EmailAddress.ToLower());
        }
        else
        {
            queryResult = queryResult.Where(a =>
                a.Company != null &&
                EF.Functions.Like(a.Company.Name, selfRegisterPerson.CompanyName));
        }

        var result = await queryResult.Select(p => new PersonEditDto(p)).FirstOrDefaultAsync(ct);
        // A new DTO is title-cased in the current culture, so "mARIA" becomes "Maria" while an
        // all-capital "MARIA" is kept. A null LastName throws InvalidOperationException.
        if (result == null)
        {
            var companyId = 0;
            // companyId stays 0 when the name is null or no company matches it.
            if (selfRegisterPerson.CompanyName != null)
                companyId = await context.Companies
                    .Where(p => EF.Functions.Like(p.Name, selfRegisterPerson.CompanyName))
                    .Select(p => p.Id).FirstOrDefaultAsync(ct);

            result = new PersonEditDto
            {
                CompanyId = companyId,
                EmailAddress = selfRegisterPerson.EmailAddress?.ToLower(),
                FirstName = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(selfRegisterPerson.FirstName ?? ""),
                LastName = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(selfRegisterPerson.LastName ??
                                                                           throw new InvalidOperationException()),
                PhoneNumber = selfRegisterPerson.PhoneNumber
            };
        }
        else
        {
            // For an existing match, blank phone and email are filled from the registration, but
            // stored values are never overwritten.
            if (string.IsNullOrWhiteSpace(result.PhoneNumber) &&
                !string.IsNullOrWhiteSpace(selfRegisterPerson.PhoneNumber))
                result.PhoneNumber = selfRegisterPerson.PhoneNumber;
            if (string.IsNullOrWhiteSpace(result.EmailAddress) &&
                !string.IsNullOrWhiteSpace(selfRegisterPerson.EmailAddress))
                result.EmailAddress = selfRegisterPerson.EmailAddress;
        }

        // Attaches the matching company or, failing that, a new unsaved Company whose name is
        // title-cased.
        if (!string.IsNullOrWhiteSpace(selfRegisterPerson.CompanyName))
        {
            var company = context.Companies.FirstOrDefault(p =>
                EF.Functions.Like(p.Name, selfRegisterPerson.CompanyName));
            result.Company = company ?? new Company
            {
                Name = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(selfRegisterPerson.CompanyName)
            };
        }

        return result;
    }

    /// <summary>
    /// Pass the person's own Id so their current address does not count; with 0, as for a new
    /// person, every live person is checked.
    /// </summary>
    public bool IsMailAddressTaken(int personId, string mailAddress)
    {
        using var context = contextFactory.CreateDbContext();
        // Soft-deleted persons are ignored, so their addresses may be reused. Returns true when
        // another live person already has the address.
        return context.Persons.Any(p => !p.IsDeleted && p.EmailAddress == mailAddress && p.Id != personId);
    }

    /// <summary>
    /// Deletes at most the one row with this Id and returns the affected count, 0 when it was
    /// already gone.
    /// </summary>
    public async Task<int> DeleteAsync(int id, CancellationToken ct = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(ct);

        return await context.Persons.Where(p => p.Id == id).ExecuteDeleteAsync(ct);
    }

    /// <summary>
    /// Mapster builds the PresenceDto projection into the SQL query, so only the mapped columns are
    /// read.
    /// </summary>
    public async Task<ICollection<PresenceDto>> GetAllPresentAsync(CancellationToken ct = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(ct);

        return await context.Persons.Where(p => !p.IsDeleted && p.Status == PresenceState.Present)
            .ProjectToType<PresenceDto>().ToListAsync(ct);
    }

    /// <summary>
    /// Returns null when the person does not exist, despite the non-nullable return type.
    /// </summary>
    public async Task<PresenceDto> GetPresenceDtoAsync(int personId, CancellationToken ct = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(ct);

        return (await context.Persons.Where(p => p.Id == personId).ProjectToType<PresenceDto>()
            .FirstOrDefaultAsync(ct))!;
    }

    /// <summary>
    /// {0} is sent as a SQL parameter. Each part is trimmed, so " A12 ", "Ann" and "Lee " give "A12
    /// Ann Lee"; SQL Server's CONCAT treats NULL parts as empty strings, which leaves a double
    /// space in their place.
    /// </summary>
    private async Task UpdateSearchFieldAsync(ApplicationDbContext context, Person person,
        CancellationToken ct = default)
    {
        await context.Database.ExecuteSqlRawAsync(
            @"UPDATE Persons SET SearchField = CONCAT(LTRIM(RTRIM(StrRefId)), ' ', LTRIM(RTRIM(FirstName)), ' ', LTRIM(RTRIM(LastName))) " +
            @"WHERE Id = {0} ", person.Id);
    }

    /// <summary>
    /// FirstAsync throws when the person is missing; free-field definitions are limited to active
    /// ones flagged as free fields.
    /// </summary>
    public async Task<(PersonDetailsDto dto, ActivityEntry activityEntry)> GetPersonDetails(int personId,
        CancellationToken ct = default)
    {
        await using var context = await contextFactory.CreateDbContextAsync(ct);

        var person = await context.Persons
            .Include(p => p.Company)
            .Include(a => a.PersonPhoto)
            .Where(p => p.Id == personId)
            .FirstAsync(ct);

        var freeFields = await context.PersonFreeFields
            .Where(p => p.IsActive && p.IsFreeField)
            .ToListAsync(ct);

        var value = new PersonDetailsDto(person);

        FreeFieldUtils.PopulateFreeFields(freeFields, person, value);

        // The latest block or unblock entry for this person (its message is the reason), or null when there is none.
        var activityEntry = context.ActivityLog
            .Where(p => p.ObjectType == ObjectType.Person && p.ObjectReferenceId == value.Id &&
                        (p.Action == Activity.Blocked || p.Action == Activity.Unblocked))
            .OrderByDescending(p => p.DateTime).FirstOrDefault();

        return (value, activityEntry!);
    }

    /// <summary>
    /// Never selects hosts, blocked persons, anyone referenced by an attendee, or anyone who is an
    /// event contact. Beyond that, a person qualifies when already soft-deleted, or when not
    /// present and their last booking, import and creation are each at least `days` calendar-day
    /// boundaries old. With days 30, someone created 40 days ago who booked 10 days ago is kept.
    /// </summary>
    private static IQueryable<Person> DeleteOlderThanQuery(ApplicationDbContext ctx, int days)
    {
        var dateTime = DateTime.Now;
        // These are not executed here; they are composed into the final WHERE as subqueries, and
        // the captured dateTime is sent as one parameter.
        var attendees = ctx.Attendees.Select(p => p.PersonId);
        var organizers = ctx.Events.Select(p => p.ContactPersonId);

        return ctx.Persons.Where(p =>
            !p.CanHost && !p.IsBlocked && !attendees.Contains(p.Id) && !organizers.Contains(p.Id) &&
            (p.IsDeleted ||
             p.Status != PresenceState.Present &&
             (p.LastBooking == null || EF.Functions.DateDiffDay(p.LastBooking, dateTime) >= days) &&
             (p.ImportDate == null || EF.Functions.DateDiffDay(p.ImportDate, dateTime) >= days) &&
             EF.Functions.DateDiffDay(p.CreatedAt, dateTime) >=
             days));
    }

    /// <summary>
    /// Uses the same minute-boundary rule as the soft-delete by source, returning the matching
    /// entities instead of flagging them.
    /// </summary>
    public async Task<IEnumerable<Person>> GetAllExternalPersons(DateTime lastImport, string source)
    {
        await using var context = await contextFactory.CreateDbContextAsync();

        return await context.Persons.Where(p =>
            p.ExternalPersonRef != null && p.Source == source &&
            EF.Functions.DateDiffMinute(p.ImportDate, lastImport) > 0).ToListAsync();
    }

    /// <summary>
    /// Returns only persons of the company who are currently present.
    /// </summary>
    public async Task<List<int>> GetAllByCompanyAsync(int companyId, CancellationToken ct)
    {
        await using var context = await contextFactory.CreateDbContextAsync(ct);

        return await context.Persons.Where(p => p.CompanyId == companyId && p.Status == PresenceState.Present)
            .Select(p => p.Id)
            .ToListAsync(ct);
    }

    /// <summary>
    /// When no attendee has that Id, FirstOrDefaultAsync gives the default value.
    /// </summary>
    public async Task<int?> GetIdFromAttendeeAsync(int attendeeId, CancellationToken ct)
    {
        await using var context = await contextFactory.CreateDbContextAsync(ct);
        return await context.Attendees.Where(p => p.Id == attendeeId).Select(p => p.PersonId).FirstOrDefaultAsync(ct);
    }

    /// <summary>
    /// Counts every person that is not soft-deleted.
    /// </summary>
    public async Task<int> CountActivePersonsAsync(CancellationToken ct)
    {
        await using var context = await contextFactory.CreateDbContextAsync(ct);

        return await context.Persons.CountAsync(p => !p.IsDeleted, ct);
    }

    /// <summary>
    /// Only composes the query without running it, and each filter value that is null or blank adds
    /// no condition.
    /// </summary>
    public static IQueryable<Person> ApplyFilter(IQueryable<Person> query, PersonFilter filter)
    {
        if (!string.IsNullOrWhiteSpace(filter.FilterText))
        {
            var type = filter.FilterType;

            // Matches when the text occurs in any field whose flag is set. With Email|LastName and
            // "son", an email or a last name containing "son" qualifies, and a FilterType with no
            // flags matches nobody.
            query = query.Where(p =>
                (type.HasFlag(PersonFilterType.Email) &&
                 p.EmailAddress.Contains(filter.FilterText))
                || (type.HasFlag(PersonFilterType.Company) && p.Company!.Name.Contains(filter.FilterText))
                || (type.HasFlag(PersonFilterType.FirstName) && p.FirstName.Contains(filter.FilterText))
                || (type.HasFlag(PersonFilterType.LastName) && p.LastName.Contains(filter.FilterText)));
        }

        if (filter.IsBlocked.HasValue)
        {
            var blocked = filter.IsBlocked.Value;
            // A person counts as blocked when their own flag or their company's flag is set.
            query = query.Where(p => (p.IsBlocked || p.Company != null && p.Company.IsBlocked) == blocked);
        }

        if (filter.IsDeleted.HasValue)
        {
            query = query.Where(p => p.IsDeleted == filter.IsDeleted);
        }

        if (filter.CanHost.HasValue)
        {
            query = query.Where(p => p.CanHost == filter.CanHost);
        }

        return query;
    }
}
