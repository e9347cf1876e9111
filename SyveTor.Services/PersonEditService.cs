/*
 * Loads and saves person edit data through a repository built from the context factory, then
 * passes each save's result and submitted data to the presence service.
 */
using Microsoft.EntityFrameworkCore;
using SyveTor.Data.Repositories;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Services {
  public class PersonEditService {
    private readonly PersonRepository _personRepository;
    private readonly PresenceService _presenceService;

    public PersonEditService(IDbContextFactory<Data.ApplicationDbContext> contextFactory, PresenceService presenceService) {
      _presenceService = presenceService;
      _personRepository = new(contextFactory);
    }

    /// <summary>
    /// A personId of zero or less is treated as new: it returns an empty DTO carrying only
    /// companyId (default 0) without querying the repository.
    /// </summary>
    public async Task<PersonEditDto> Load(int personId, int companyId = 0) {
      if (personId <= 0) {
        return new PersonEditDto { CompanyId = companyId };
      }
      return await _personRepository.CreateEditDto(personId);
    }

    /// <summary>
    /// Throws before any write when the ids differ; the presence update runs only after the save
    /// returns.
    /// </summary>
    public async Task<int> Save(int id, PersonEditDto data, string userName) {
      if (id != data.Id) {
        throw new ArgumentException("The supplied Id does not match the data's Id.");
      }

      var result = await _personRepository.SaveEditDto(id, data, userName);
      _presenceService.UpdateStateViaPerson(result, data);

      return result;
    }
  }
}
