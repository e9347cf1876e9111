/*
 * Wraps a layout repository built from the given context factory and passes most calls straight
 * through to it. A layout can be deleted only when the repository reports it as unused.
 */
using Microsoft.EntityFrameworkCore;

using SyveTor.Data;
using SyveTor.Data.Repositories;
using SyveTor.Shared.Exceptions;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Services;

public class PrintLayoutService
{
    private readonly PrintLayoutRepository _repository;

    public PrintLayoutService(IDbContextFactory<ApplicationDbContext> contextFactory) => _repository = new PrintLayoutRepository(contextFactory);

    /// <summary>
    /// Only positive ids are loaded from the repository; zero or negative ids get a blank DTO for
    /// creating a new layout.
    /// </summary>
    public async Task<PrintLayoutEditDto> CreateEditDto(int id, CancellationToken ct = default) => id > 0
        ? await _repository.CreateEditDto(id, ct)
        : new PrintLayoutEditDto();

    public Task<int> SaveEditDto(int id, PrintLayoutEditDto data, CancellationToken ct = default) => _repository.SaveEditDto(id, data, ct);

    public Task<string> GetFileNameAsync(int id, CancellationToken ct = default) => _repository.GetLayoutFileName(id, ct);

    public async Task<int> DeleteAsync(int id, CancellationToken ct = default)
    {
        // Deletion stops with a ServiceException while the layout is still in use, so the
        // repository delete is never reached.
        if (await _repository.IsInUseAsync(id, ct))
            throw new ServiceException($"Das Layout {{Id: {id}}} kann nicht gelöscht werden, da es noch in gebrauch ist.");
        return await _repository.DeleteAsync(id, ct);
    }
}
