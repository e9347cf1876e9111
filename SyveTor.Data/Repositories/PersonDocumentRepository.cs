/*
 * Loads, saves and deletes the records that link a person to a document, translating between the
 * entity and EditPersonDocumentDto with Mapster. Each method creates and disposes its own context
 * from the factory. The edit dto is read by projection and written back by mapping it onto a
 * loaded or newly added entity, after which the key is copied onto the dto. The lookups by person
 * and document sort by ValidUntil, newest first.
 */
using SyveTor.Shared.TransferObjects;
using Mapster;
using MapsterMapper;
using Microsoft.EntityFrameworkCore;
using SyveTor.Shared.Entities;

namespace SyveTor.Data.Repositories;

public class PersonDocumentRepository
{
    private readonly IDbContextFactory<ApplicationDbContext> _contextFactory;
    private readonly IMapper _mapper;

    public PersonDocumentRepository(IDbContextFactory<ApplicationDbContext> dbContextFactory, IMapper mapper)
    {
        _contextFactory = dbContextFactory;
        _mapper = mapper;
    }

   public async Task<EditPersonDocumentDto> CreateEditDto(int id, CancellationToken ct=default)
   {
      await using var context = await _contextFactory.CreateDbContextAsync(ct);
      // ProjectToType builds the select in the database query; FirstAsync throws when the id does
      // not exist.
      return await context.PersonDocument.Where(p => p.Id == id).Include(p => p.Document).ProjectToType<EditPersonDocumentDto>().FirstAsync(ct);
   }

   /// <summary>
   /// Matches the person, document and state, which defaults to Plan; with several matches and no
   /// ordering, which one comes back is not fixed. Throws when none match.
   /// </summary>
   public async Task<EditPersonDocumentDto> CreateEditDto(int personId,int documentId, PersonDocumentState state=PersonDocumentState.Plan, CancellationToken ct = default)
   {
      await using var context = await _contextFactory.CreateDbContextAsync(ct);
      return await context.PersonDocument.Where(p => p.PersonId == personId && p.DocumentId == documentId && p.State == state).Include(p => p.Document).ProjectToType<EditPersonDocumentDto>().FirstAsync(ct);
   }

   /// <summary>
   /// A positive id updates the existing row, any other id inserts a new one; the key is written
   /// back into data.Id and also returned.
   /// </summary>
   public async Task<int> SaveEditDto(int id, EditPersonDocumentDto data, CancellationToken ct = default)
   {
      PersonDocument entity = new();
      await using var context = await _contextFactory.CreateDbContextAsync(ct);
      if (id > 0)
      {
         entity = await context.PersonDocument.Where(p => p.Id == id).FirstAsync(ct);
      }
      else
      {
         // Added before mapping; the values mapped afterwards are still inserted because the
         // entity is in the Added state.
         context.Add(entity);
      }

      // Maps onto the existing instance instead of creating one, so the tracked entity itself
      // changes.
      _mapper.Map(data, entity);

      await context.SaveChangesAsync(ct);
      return data.Id = entity.Id;
   }

    /// <summary>
    /// Returns the link with the latest ValidUntil for the pair, or null if there is none;
    /// includeRelationalData also loads Document.
    /// </summary>
    public async Task<PersonDocument?> GetPersonDocumentAsync(int personId, int documentId, bool includeRelationalData = false, CancellationToken ct = default)
    {
      await using var context = await _contextFactory.CreateDbContextAsync(ct);
      IQueryable<PersonDocument> query = context.PersonDocument;
      if (includeRelationalData)
      {
         query = query.Include(p => p.Document);
        }

      return await query.Where(a => a.PersonId == personId && a.DocumentId == documentId).OrderByDescending(a => a.ValidUntil)
         .FirstOrDefaultAsync(ct);
    }


    public async Task<List<PersonDocument>> GetDocumentsForPersonAsync(int personId, CancellationToken ct = default)
    {
      await using var context = await _contextFactory.CreateDbContextAsync(ct);
      // Sorted by DocumentId and then by newest ValidUntil, so each document's entries sit
      // together with the latest first.
      return await context.PersonDocument
            .Include(p => p.Document)
            .Where(p => p.PersonId == personId)
            .OrderBy(p => p.DocumentId)
            .ThenByDescending(p => p.ValidUntil).ToListAsync(ct);
    }

    public async Task<List<PersonDocument>> GetExpiredDocumentsAsync(int expiredDays, CancellationToken ct = default)
    {
      await using var context = await _contextFactory.CreateDbContextAsync(ct);

      // With expiredDays 30 this returns records whose ValidUntil lies more than 30 days before
      // the local time now; a negative value moves the cut-off into the future.
      return context.PersonDocument.Where(p => p.ValidUntil < DateTime.Now.AddDays(expiredDays * -1)).Distinct().ToList();
   }

    public async Task<int> DeleteAsync(int id, CancellationToken ct = default)
    {
      await using var context = await _contextFactory.CreateDbContextAsync(ct);
      // A single DELETE without loading the entity; returns 0 when the id is not found.
      return await context.PersonDocument.Where(p => p.Id == id).ExecuteDeleteAsync(ct);
    }

}
