/*
 * Reads, inserts, updates and deletes DocumentFile rows, matched either by key or by a document
 * and language pair. Each method creates its own database context from the factory and disposes it
 * before returning, so calls share no tracked state and need no particular order. Loads throw when
 * nothing matches, while deletes run directly in the database without loading entities.
 */
using Microsoft.EntityFrameworkCore;

using SyveTor.Data;
using SyveTor.Shared.Entities;

namespace SyveTor.Data.Repositories;

public class DocumentFileRepository
{
    private readonly IDbContextFactory<ApplicationDbContext> _contextFactory;

    public DocumentFileRepository(IDbContextFactory<ApplicationDbContext> contextFactory)
    {
        _contextFactory = contextFactory;
    }

    public async Task<DocumentFile> LoadAsync(int id, CancellationToken ct = default)
    {
        await using var context = _contextFactory.CreateDbContext();

        // FirstAsync throws rather than returning null when no row has this id.
        return await context.DocumentFiles.Where(p => p.Id == id).FirstAsync(ct);
    }

    public async Task<DocumentFile> LoadAsync(int documentId, int languageId, CancellationToken ct = default)
    {
        await using var context = _contextFactory.CreateDbContext();

        return await context.DocumentFiles.Where(p => p.DocumentId == documentId && p.LanguageId == languageId).FirstAsync(ct);
    }

    public async Task<bool> AnyAsync(int documentId, int languageId, CancellationToken ct = default)
    {
        await using var context = _contextFactory.CreateDbContext();

        return await context.DocumentFiles.Where(p => p.DocumentId == documentId && p.LanguageId == languageId).AnyAsync(ct);
    }

    /// <summary>
    /// An id above zero updates that existing row and throws if it is missing. Zero or less inserts
    /// a new row. Only DocumentId, FileName and LanguageId are copied, so data.Id is ignored.
    /// </summary>
    public async Task<int> SaveAsync(int id, DocumentFile data, CancellationToken ct = default)
    {
        var entity = new DocumentFile();
        await using var context = _contextFactory.CreateDbContext();
        if (id > 0)
        {
            entity = await context.DocumentFiles.Where(p => p.Id == id).FirstAsync(ct);
        }
        else
        {
            context.Add(entity);
        }

        entity.DocumentId = data.DocumentId;
        entity.FileName = data.FileName;
        entity.LanguageId = data.LanguageId;

        await context.SaveChangesAsync(ct);
        // For an insert, SaveChangesAsync fills in the generated key before it is read here.
        return entity.Id;
    }

    public async Task<int> DeleteAsync(int id, CancellationToken ct = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(ct);

        // Returns the number of rows removed, which is 0 when the id does not exist.
        return await context.DocumentFiles.Where(p => p.Id == id).ExecuteDeleteAsync(ct);
    }

    public async Task<(int, string)> DeleteAsync(int documentId, int languageId, CancellationToken ct = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(ct);

        // Id and FileName are read first because they cannot be read back once the row is deleted.
        var existingFile = await context.DocumentFiles.Where(p => p.DocumentId == documentId && p.LanguageId == languageId)
            .Select(p => new { p.Id, p.FileName }).FirstOrDefaultAsync(ct);
        var deleted = existingFile is not null;

        if (deleted)
        {
            // Every row matching the pair is deleted, though only the first row's values are
            // returned.
            await context.DocumentFiles.Where(p => p.DocumentId == documentId && p.LanguageId == languageId)
               .ExecuteDeleteAsync(ct);
        }

        // (0, "") signals that nothing matched and nothing was deleted.
        return (existingFile?.Id ?? 0, existingFile?.FileName ?? "");
    }
}
