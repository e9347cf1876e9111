/*
 * Gives attendee-type editing screens their data. Edit DTOs are loaded and saved through
 * AttendeeTypeRepository, select lists are filtered by location, and the documents and accesses
 * are listed for assignment. The repositories share the context factory, and GetAllAccesses opens
 * its own short-lived context.
 */
using Microsoft.EntityFrameworkCore;
using SyveTor.Data;
using SyveTor.Data.Repositories;
using SyveTor.Shared.Entities;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Services;

public class AttendeeTypeService
{
    /// <summary>
    /// Kept for GetAllAccesses, which queries the Access set directly instead of going through a
    /// repository.
    /// </summary>
    private readonly IDbContextFactory<ApplicationDbContext> _contextFactory;
    private readonly DocumentRepository _documentRepository;
    private readonly AttendeeTypeRepository _repository;
    
    public AttendeeTypeService(IDbContextFactory<ApplicationDbContext> contextFactory)
    {
        _contextFactory = contextFactory;
        _repository = new AttendeeTypeRepository(contextFactory);
        _documentRepository = new DocumentRepository(contextFactory);
    }
    
    public async Task<AttendeeTypeEditDto> CreateEditDto(int id, CancellationToken ct = default)
    {
        // Any positive id loads the existing type. Zero or a negative id, for example 0 for a new
        // entry, yields an empty DTO to fill in.
        if (id > 0)
        {
            return await _repository.CreateEditDto(id, ct);
        }

        return new AttendeeTypeEditDto();
    }

    public Task<int> SaveEditDto(int id, AttendeeTypeEditDto data, CancellationToken ct = default)
    {
        return _repository.SaveEditDto(id, data, ct);
    }

    public Task<List<SelectAttendeeTypeDto>> GetSelectAsync(int locationId, CancellationToken ct = default)
    {
        return _repository.GetSelectAsync(locationId, ct);
    }

    public async Task<List<Document>> GetAllDocuments()
    {
        return await _documentRepository.LoadAllAsync();
    }
    
    public async Task<List<SelectAccessDto>> GetAllAccesses()
    {
        // Each call creates its own context. The finally block disposes it even when the query
        // throws.
        var context = await _contextFactory.CreateDbContextAsync();

        try
        {
            // GetSelectionListAsync is called on the Access set and builds the select list from
            // it.
            return await context.Access.GetSelectionListAsync();
        }
        finally
        {
            await context.DisposeAsync();
        }
    }
}
