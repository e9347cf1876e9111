/*
 * Manages person records on top of a repository and an activity log: it loads and saves edit DTOs,
 * imports externally referenced people, and soft-deletes people after checking they are neither
 * present nor an active contact person. SaveEditDto and SoftDeleteAsync write an activity log
 * entry. The import path saves through the repository directly and logs nothing. Most query
 * members forward straight to the repository, which is built over the same context factory the
 * service uses for soft deletion.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.EntityFrameworkCore;
using SyveTor.Data;
using SyveTor.Data.Repositories;
using SyveTor.Shared;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Exceptions;
using SyveTor.Shared.TransferObjects;
using System.Collections.Generic;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SyveTor.Services
{
    public class PersonService
    {
        private readonly IDbContextFactory<ApplicationDbContext> _contextFactory;
        private readonly ActivityLogService _activityLogService;
        private readonly PersonRepository _personRepository;
        private readonly Settings<AccessSettings> _accessSettings;

        public PersonService(IServiceProvider serviceProvider, 
            IDbContextFactory<ApplicationDbContext> contextFactory,
            Settings<AccessSettings> accessSettings)
        {
            _contextFactory = contextFactory;
            _accessSettings = accessSettings;
            _personRepository = new PersonRepository(contextFactory);
            // GetRequiredService throws at construction if ActivityLogService is not registered,
            // so the service fails early rather than on its first save or delete.
            _activityLogService = serviceProvider.GetRequiredService<ActivityLogService>();
        }

        public async Task<PersonEditDto> LoadEditDto(int personId, int companyId = 0)
        {
            // A zero or negative id means a new person: the result is a blank DTO carrying only
            // the company id, with no database access. For example, LoadEditDto(0, 5) yields
            // CompanyId 5.
            if (personId <= 0)
            {
                return new PersonEditDto()
                {
                    CompanyId = companyId,
                };
            }

            return await _personRepository.CreateEditDto(personId);
        }

        public async Task<int> SaveEditDto(int id, PersonEditDto data, string? userName = null, CancellationToken ct = default)
        {
            if (string.IsNullOrWhiteSpace(userName))
            {
                // Blank or whitespace names become "Unknown", so both the repository and the log
                // always receive a name.
                userName = "Unknown";
            }

            var personId = await _personRepository.SaveEditDto(id, data, userName, ct);

            // The action is Create only when id is exactly 0. Any other id, including a negative
            // one, is logged as Edit. The entry is keyed by data.Id, not by the returned personId.
            await _activityLogService.AddPersonEntryAsync(data.Id,
                id == 0 ? Activity.Create : Activity.Edit,
                userName,
                string.Empty,
                ct);

            return personId;
        }

        public async Task<int> ImportExternalPersonAsync(PersonSaltoDto data, CancellationToken ct = default(CancellationToken))
        {
            // A missing reference becomes an empty string, which GetPersonIdByRefAsync maps to 0
            // without a query, so the import then loads a blank DTO and creates a new person.
            int id = await GetPersonIdByRefAsync(data.ExternalPersonRef ?? "", ct);

            var personData = await LoadEditDto(id);
            personData.Title = string.IsNullOrWhiteSpace(data.Title) ? null : data.Title;
            personData.FirstName = data.FirstName;
            personData.LastName = data.LastName;
            personData.Source = "SALTO Import";
            personData.ImportDate = DateTime.Now;
            personData.ExternalPersonRef = data.ExternalPersonRef;
            // An existing person keeps its stored CanHost value. Only a newly created person takes
            // ImportedCanHost from the access settings.
            personData.CanHost = id > 0 ? personData.CanHost : _accessSettings.Value.ImportedCanHost;
            personData.IsDeleted = false;
            // The repository result replaces id and is returned as the person's id, as
            // SaveEditDto here returns it too.
            id = await _personRepository.SaveEditDto(id, personData, "Importer", ct);

            return id;
        }

        public async Task SoftDeleteAsync(int id, string? userName, CancellationToken ct = default)
        {
            // Both checks run before anything is written. If either throws a ServiceException,
            // neither a log entry nor a deletion happens.
            var presenceState = await _personRepository.GetStateAsync(id, ct);
            if (presenceState == PresenceState.Present)
            {
                throw new ServiceException($"Die Person {{Id: {id}}} kann nicht gelöscht werden, da sie anwesend ist.");
            }

            if (await IsActiveContactPersonAsync(id, ct))
            {
                throw new ServiceException("Die Person kann nicht gelöscht werden, da diese noch als Ansprechpartner für aktive Termine gesetzt ist.");
            }

            // The log entry is written in its own call before the soft delete is issued.
            await _activityLogService.AddPersonEntryAsync(id,
                Activity.Delete,
                userName, string.Empty,
                ct);

            // A fresh context is created for this one operation and disposed asynchronously
            // afterwards.
            await using (var dbContext = await _contextFactory.CreateDbContextAsync(ct))
            {
                await dbContext.SoftDeletePersonAsync(id, ct);
            }
        }

        public async Task<IEnumerable<int>> DeleteRangeAsync(IEnumerable<int> persons, string? userName, CancellationToken ct = default)
        {
            ICollection<int> deletedIds = new List<int>();
            // Ids of zero or below are skipped. For example, [3, 0, 7] soft-deletes 3 and 7 and
            // returns [3, 7]. An exception from SoftDeleteAsync stops the loop and propagates, so
            // ids handled before it stay deleted and no list is returned. A duplicate id is
            // processed and listed again.
            foreach (var id in persons)
            {
                if (id > 0)
                {
                    await SoftDeleteAsync(id, userName, ct);
                    deletedIds.Add(id);
                }
            }

            return deletedIds;
        }

        public Task<bool> AnyAsync(int id, CancellationToken ct = default) => _personRepository.AnyAsync(id, false, ct);
        public Task<Person> GetAsync(int id, CancellationToken ct = default) => _personRepository.GetAsync(id, ct);
        public Task<int> DeleteOlderThanAsync(int days, CancellationToken ct = default)
            => _personRepository.DeleteOlderThanAsync(days, ct);
        public Task SoftDeleteOlderThanAsync(DateTime dateTime, string source, CancellationToken ct = default)
            => _personRepository.SoftDeleteOlderThanAsync(dateTime, source, ct);

        public Task<int> GetPersonIdByRefAsync(string extPersonRef, CancellationToken ct = default)
        {
            // A null or empty reference returns 0 synchronously, the same id LoadEditDto treats as
            // a new person. A whitespace-only reference still goes to the repository.
            if (string.IsNullOrEmpty(extPersonRef))
            {
                return Task.FromResult(0);
            }

            return _personRepository.GetPersonIdAsync(extPersonRef, ct);
        }

        public Task<bool> IsActiveContactPersonAsync(int personId, CancellationToken ct = default)
            => _personRepository.IsActiveContactPersonAsync(personId, ct);

        public Task<PersonEditDto> FindOrCreatePersonAsync(SelfRegisterModel selfRegisterPerson)
            => _personRepository.FindOrCreatePersonAsync(selfRegisterPerson);

        public Task<(PersonDetailsDto PersonData, ActivityEntry? ActivityData)> GetPersonDetails(int personId, CancellationToken ct = default)
            => _personRepository.GetPersonDetails(personId, ct);


        public Task<int?> GetPersonIdByAttendeeIdAsync(int attendeeId, CancellationToken ct = default)
            => _personRepository.GetIdFromAttendeeAsync(attendeeId, ct);

        public Task<int> CountActivePersons(CancellationToken ct = default) => _personRepository.CountActivePersonsAsync(ct); 
    }
}
