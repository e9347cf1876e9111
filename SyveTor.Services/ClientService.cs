/*
 * Loads and saves client edit data through a ClientRepository that it builds from the injected
 * context factory, adding no logic of its own apart from the empty dto for new clients.
 */
using Microsoft.EntityFrameworkCore;
using SyveTor.Data;
using SyveTor.Data.Repositories;
using SyveTor.Shared.TransferObjects;
using System.Threading;
using System.Threading.Tasks;

namespace SyveTor.Services;

public class ClientService
{
    private readonly ClientRepository _repository;

    public ClientService(IDbContextFactory<ApplicationDbContext> contextFactory)
    {
        _repository = new ClientRepository(contextFactory);
    }

    /// <summary>
    /// An id of zero or less returns an empty dto for creating a new client.
    /// </summary>
    public async Task<EditClientDto> CreateEditDto(int id, CancellationToken ct = default)
    {
        if (id <= 0)
            return new EditClientDto();

        return await _repository.CreateEditDto(id, ct);
    }

    public Task<int> SaveEditDto(int id, EditClientDto data, CancellationToken ct = default)
    {
        // The id and dto go to the repository unchanged, and the returned int comes straight from
        // it.
        return _repository.SaveEditDto(id, data, ct);
    }
}
