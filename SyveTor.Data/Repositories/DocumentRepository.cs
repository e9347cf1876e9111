/*
 * Reads and writes document definitions and works out which documents an attendee or attendee type
 * still needs, using Entity Framework Core. Each public method creates its own context from the
 * injected factory and disposes it before returning, so no context or tracked entity is shared
 * between calls. Both GetNeededDocumentsAsync overloads run the query built by
 * InternalNeededDocuments once per document type and join the results, safety instructions first
 * and then covid checks. GetNeededAndAssignedDocuments first gets the active documents for the
 * attendee type from GetNecessaryDocuments, then looks up the person's matching valid record for
 * each one.
 */
using Microsoft.EntityFrameworkCore;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Exceptions;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Data.Repositories;

public class DocumentRepository
{
    private readonly IDbContextFactory<ApplicationDbContext> _contextFactory;
    public DocumentRepository(IDbContextFactory<ApplicationDbContext> contextFactory)
    {
        _contextFactory = contextFactory;
    }
    /// <summary>
    /// Ermittelt die benötigten Dokumente und verknüpft diese mit entsprechenden PersonDocument-Eintrag falls vorhanden
    /// </summary>
    public async Task<List<AssignPersonDocumentDto>> GetNeededAndAssignedDocuments(Attendee attendee)
    {
        var docs = new List<AssignPersonDocumentDto>();
        var attendeeTypeId = attendee.AttendeeTypeId;
        // An attendee type id of zero or less returns an empty list before any database access.
        if (attendeeTypeId <= 0) return docs;

        var neededDocs = await GetNecessaryDocuments(attendeeTypeId, null);
        if (neededDocs.Count == 0) return docs;

        await using var context = await _contextFactory.CreateDbContextAsync();
        foreach (var item in neededDocs)
        {
            // This runs one query per needed document. Among the person's valid records for that
            // document, it takes the one with the latest ValidUntil. PersonDocument stays null
            // when there is no such record, so the caller still sees the document as needed.
            var dto = new AssignPersonDocumentDto
            {
                Document = item,
                PersonDocument = await context.PersonDocument
                                              .OrderByDescending(a => a.ValidUntil)
                                              .FirstOrDefaultAsync(a => a.State== PersonDocumentState.Valid && a.PersonId == attendee.PersonId && a.DocumentId == item.Id)
            };
            docs.Add(dto);
        }
        return docs;
    }
    /// <summary>
    /// Ermittelt die für einen Teilnehmer oder eine Teilnehmerart benötigten Dokumente.
    /// </summary>
    /// <param name="attendee">Der Teilnehmer für den das Dokument überprüft werden soll</param>
    /// <param name="ct"><see cref="CancellationToken"/></param>
    /// <returns>Eine Liste der fehlenden Dokumente</returns>
    public async Task<List<Document>> GetNeededDocumentsAsync(Attendee attendee, CancellationToken ct = default)
    {
        // A null PersonId compares false here, so it does not return early. It reaches the query
        // as 0, and then no completed documents are subtracted.
        if (attendee.PersonId < 1) return [];
        await using var context = await _contextFactory.CreateDbContextAsync(ct);

        var docs = new List<Document>();
        // With needFiles set to true, only documents that have at least one file are returned. The
        // order of the two AddRange calls sets the order of the result.
        docs.AddRange(await InternalNeededDocuments(context, attendee, DocumentType.SignSafetyInstructions, true).ToListAsync(ct));
        docs.AddRange(await InternalNeededDocuments(context, attendee, DocumentType.CovidCheck, true).ToListAsync(ct));
        return docs;
    }
    /// <summary>
    /// Ermittelt die für einen Teilnehmer oder eine Teilnehmerart benötigten Dokumente.
    /// </summary>
    /// <param name="attendeeTypeId">ID der Teilnehmerart</param>
    /// <param name="personId">ID der Person</param>
    /// <param name="ct"><see cref="CancellationToken"/></param>
    /// <returns>Eine Liste der fehlenden Dokumente</returns>
    public async Task<List<Document>> GetNeededDocumentsAsync(int attendeeTypeId, int personId = 0, CancellationToken ct = default)
    {
        // With the default personId of 0, every document of the type is returned, including ones
        // the person has already completed.
        if (attendeeTypeId < 1) return [];
        await using var context = _contextFactory.CreateDbContext();

        var docs = new List<Document>();
        docs.AddRange(await InternalNeededDocuments(context, attendeeTypeId, personId, DocumentType.SignSafetyInstructions, true).ToListAsync(ct));
        docs.AddRange(await InternalNeededDocuments(context, attendeeTypeId, personId, DocumentType.CovidCheck, true).ToListAsync(ct));
        return docs;
    }
    public async Task<int> SaveEditDto(int id, EditDocumentDto data, CancellationToken ct = default)
    {
        var doc = new Document();

        await using var context = _contextFactory.CreateDbContext();

        // A positive id loads the existing row, and FirstAsync throws if it is missing. Otherwise
        // the new entity is added, so SaveChangesAsync inserts it and doc.Id is read afterwards to
        // return the key the insert produced.
        if (id > 0)
            doc = await context.Documents.FirstAsync(p => p.Id == id, ct);
        else
            context.Add(doc);

        EditDocumentDto.CopyTo(data, doc);

        await context.SaveChangesAsync(ct);
        return doc.Id;
    }

    public async Task<int> DeleteAsync(int id, CancellationToken ct = default)
    {
        await using var context = _contextFactory.CreateDbContext();

        // ExecuteDeleteAsync sends a single delete statement without loading or tracking the
        // entity. It returns the number of rows removed, which is 0 for an unknown id.
        return await context.Documents
                            .Where(p => p.Id == id)
                            .ExecuteDeleteAsync(ct);
    }

    public async Task<bool> AnyAsync(DocumentType type, CancellationToken ct = default)
    {
        await using var context = _contextFactory.CreateDbContext();

        return await context.Documents.Where(p => p.Type == type).AnyAsync(ct);
    }

    public async Task<List<Document>> LoadAllAsync(CancellationToken ct = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(ct);

        return await context.Documents.ToListAsync(ct);
    }

    public async Task<List<Document>> GetNecessaryDocuments(int attendeeTypeId, DocumentType? documentType)
    {
        await using var context = await _contextFactory.CreateDbContextAsync();

        // When documentType is null, the comparison becomes p.Type == p.Type, so every type
        // matches. Only active documents linked to the attendee type remain.
        var query = context.Documents.Where(p => p.Type == (documentType ?? p.Type)
                             && p.AttendeeTypes.Any(t => t.Id == attendeeTypeId) && p.IsActive).Select(p => p);
        return await query.ToListAsync();
    }

    public async Task<AssignDocumentDto> CreateAssignDto(int id, int languageId, CancellationToken ct = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(ct);
        var query = context.Documents.Where(p => p.Id == id);

        var data = await query.Select(p => new AssignDocumentDto
        {
            DocumentId = p.Id,
            DocumentName = p.Name,
            ValidityTime = p.ValidityTime
        }).FirstOrDefaultAsync(ct);
        // A null result means no document has this id.
        if (data == null) throw new EntityNotFoundException(typeof(AssignDocumentDto),
                                                                  $"Das Dokument mit der ID '{id}' konnte nicht gefunden werden.");

        // This reuses the same filtered query, so the type is read in a second round trip.
        var type = await query.Select(p => p.Type).FirstAsync(ct);
        if (type != DocumentType.SignSafetyInstructions) return data; // nur für Personen Dokumente soll der Dateiname zusammengesetzt werden.

        // A file in the requested language is preferred. If languageId is zero or less, or the
        // document has no file in that language, the default language is used instead. Example:
        // languageId 3 with files only in the default language gives fileExists false, so the
        // default language file name is returned.
        var fileExists = languageId > 0 && await query.AnyAsync(p => p.Files.Any(f => f.LanguageId == languageId), ct);
        var defaultLanguageId = await context.Languages.GetDefaultLanguageIdAsync(ct);
        data.FileName = await context.DocumentFiles
                                    .Where(p => p.DocumentId == id
                                        && (fileExists ? p.LanguageId == languageId
                                        : p.LanguageId == defaultLanguageId))
                                    .Select(p => p.FileName)
                                    .FirstOrDefaultAsync(ct);
        // This catches both cases: no matching file row, and a stored empty file name.
        if (string.IsNullOrEmpty(data.FileName))
            throw new EntityNotFoundException(typeof(AssignDocumentDto),
                                                      $"Die Datei für das Dokument mit der ID '{id}' und Sprache '{languageId}' konnte nicht ermittelt werden.");
        return data;
    }

    public async Task<EditDocumentDto> CreateEditDto(int id, CancellationToken ct = default)
    {
        await using var context = await _contextFactory.CreateDbContextAsync(ct);

        // FirstAsync throws when the id does not exist, unlike CreateAssignDto, which throws
        // EntityNotFoundException.
        return await context.Documents
                            .Include(p => p.Files)
                                .ThenInclude(p => p.Language)
                            .Where(p => p.Id == id)
                            .Select(p => new EditDocumentDto(p))
                            .FirstAsync(ct);
    }
    /// <summary>
    /// Builds a composable query without running it; the caller executes it. Example: the type is
    /// linked to documents 1, 2 and 3, and the person has a valid record for 2 whose ValidUntil is
    /// still in the future. Then ids becomes {1, 3}, which is narrowed to docType and, with
    /// needFiles, to documents that have files.
    /// </summary>
    private IQueryable<Document> InternalNeededDocuments(ApplicationDbContext context, int attendeeTypeId, int personId, DocumentType docType, bool needFiles)
    {
        // Ermittelt erstmal die Ids der benötigten Dokumente
        var typeDocIds = context.Documents
                                .Include(p => p.AttendeeTypes)
                                .Where(p => p.AttendeeTypes.Any(t => t.Id == attendeeTypeId))
                                .Select(p => p.Id);
        var ids = typeDocIds;
        // Records whose ValidUntil is at or before the current local time count as not completed.
        // In that case the document stays in the result.
        if (personId > 0)
        {
            // Nun ermittelt man die Dokumente, für die im Bedingungszeitpunkt bereits aktuell vorhandene PersonDocument Datensätze existieren
            // und entfernt so die bereits durchgeführten Dokumentationen.
            var validDocIds = context.PersonDocument
                                    .Where(p => typeDocIds.Contains(p.DocumentId)
                                                && p.PersonId == personId
                                                && p.State == PersonDocumentState.Valid
                                                && p.ValidUntil > DateTime.Now)
                                    .Select(p => p.DocumentId);
            ids = typeDocIds.Except(validDocIds);
        }
        // Nun kann man die eigentlichen Dokumente ermitteln - ggf. auch die zugehörigen Dokument-Dateien
        var query = context.Documents
                           .Include(p => p.Files).ThenInclude(p => p.Language)
                           .Where(p => ids.Contains(p.Id) && p.Type == docType);

        if (needFiles)
        {
            query = query.Where(p => p.Files.Any());
        }
        return query;
    }

    /// <summary>
    /// A null PersonId is passed on as 0, which skips removing the documents the person has already
    /// completed.
    /// </summary>
    private IQueryable<Document> InternalNeededDocuments(ApplicationDbContext context, Attendee attendee, DocumentType docType, bool needFiles)
        => InternalNeededDocuments(context, attendee.AttendeeTypeId, attendee.PersonId ?? 0, docType, needFiles);
}
