/*
 * Manages the documents a person must sign for an attendee type. The service lists the needed
 * documents together with the person's current copies, assigns new copies, retracts copies by
 * backdating them, and deletes copies along with their signed file. Assigning and retracting both
 * require the attendee to have a PersonId. They catch any exception, log it and return it as a
 * failed Result, and they write activity log entries only on success. Validity dates come from
 * GetValidityDate, where a non-positive validity time means the copy never expires.
 */
using MapsterMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SyveTor.Data;
using SyveTor.Data.Repositories;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Exceptions;
using SyveTor.Shared.Results;
using SyveTor.Shared.TransferObjects;
using System.IO;

namespace SyveTor.Services;

public class PersonDocumentService
{
    private readonly ActivityLogService _activityLogService;
    private readonly DocumentRepository _documentRepository;
    private readonly DocumentService _documentService;
    private readonly EventRepository _eventRepository;
    private readonly ILogger<PersonDocumentService> _logger;

    public PersonDocumentService(IServiceProvider serviceProvider,
                                 IDbContextFactory<ApplicationDbContext> contextFactory,
                                 ILogger<PersonDocumentService> logger,
                                 IMapper mapper)
    {
        Repository = new PersonDocumentRepository(contextFactory,mapper);
        _eventRepository = new EventRepository(contextFactory);
        _documentRepository = new DocumentRepository(contextFactory);

        _activityLogService = serviceProvider.GetRequiredService<ActivityLogService>();
        _documentService = serviceProvider.GetRequiredService<DocumentService>();
        _logger = logger;
    }

    public PersonDocumentRepository Repository { get; }

    public async Task<IList<AssignPersonDocumentDto>> GetNeededAndAssignedDocuments(Attendee attendee, bool onlyNeeded = false)
    {
        IList<AssignPersonDocumentDto> docs = [];

        // The attendee type is read by EventId; when it is not positive, the empty list is
        // returned without querying documents.
        var attendeeTypeId = _eventRepository.GetAttendeeTypeId(attendee.EventId);

        if (attendeeTypeId <= 0)
            return docs;


        var neededDocs = await _documentRepository.GetNecessaryDocuments(attendeeTypeId, null);

        foreach (var d in neededDocs)
            docs.Add(new AssignPersonDocumentDto
            {
                Document = d,
                PersonDocument = await Repository.GetPersonDocumentAsync(attendee.PersonId.GetValueOrDefault(), d.Id)
            });

        // With onlyNeeded, documents are dropped if they never expire (ValidityTime 0 or less) and
        // have a signed copy, or if the signed copy is still valid after today. What remains are the documents that are
        // missing or expire today or earlier.
        if (onlyNeeded)
        {
            // Matches are first collected and then removed, because removing items from docs while
            // enumerating it with foreach would throw.
            var noNeedDocs = new List<AssignPersonDocumentDto>();

            foreach (var ad in docs)
                if ((ad.Document.ValidityTime > 0 && ad.PersonDocument?.ValidUntil > DateTime.Today) || (ad.Document.ValidityTime <= 0 && ad.PersonDocument != null))
                    noNeedDocs.Add(ad);

            foreach (var ad in noNeedDocs)
                docs.Remove(ad);
        }

        return docs;
    }

    public async Task<Result> ExpireDocument(Attendee attendee, int documentId, string source = "", string user = "")
    {
        try
        {
            if (!attendee.PersonId.HasValue)
                return Result.Fail("Dokument entziehen -> Für temporäre Datensätze können keine Dokumente entzogen werden.");

            // The edit DTO is then backdated to yesterday and marked Invalid, so it no longer
            // passes the ValidUntil > today test in GetNeededAndAssignedDocuments.
            var personDocument = await Repository.CreateEditDto(attendee.PersonId.GetValueOrDefault(), documentId, PersonDocumentState.Valid);

            personDocument.ValidUntil = DateTime.Today.AddDays(-1);
            personDocument.State = PersonDocumentState.Invalid;

            await Repository.SaveEditDto(personDocument.Id, personDocument);

            // Empty or blank source and user fall back to fixed defaults in the log text.
            var sourceInfo = string.IsNullOrWhiteSpace(source) ? "Manuell erfasst" : source;
            var userName = string.IsNullOrWhiteSpace(user) ? "Unknown" : user;

            await _activityLogService.AddPersonEntryAsync(attendee.PersonId.Value,
                                                          Activity.DocumentRetracted,
                                                          userName,
                                                          $"{sourceInfo}: {personDocument.DocumentName} entzogen für {attendee.FullName}");

            // A retraction is logged for both the person and the attendee, whereas an assignment
            // is logged only for the person.
            await _activityLogService.AddAttendeeEntryAsync(attendee.Id,
                                                            Activity.DocumentRetracted,
                                                            userName,
                                                            $"{sourceInfo}: {personDocument.DocumentName} entzogen für {attendee.FullName}");

            return Result.Success();
        }
        catch (Exception e)
        {
            _logger.LogError(e, nameof(ExpireDocument));

            return Result.Fail(e.Message);
        }
    }

    public async Task<Result> AssignDocument(Attendee attendee, int documentId, string source = "", string signatureData = "", string user = "", int languageId = 0)
    {
        try
        {
            if (!attendee.PersonId.HasValue)
                return Result.Fail("Dokument zuweisen -> Für temporäre Datensätze können keine Dokumente zugewiesen werden.");

            // The assign DTO holds the document's data for the given language. The attendee's ids
            // and the signature are copied onto it before it is saved.
            var data = await _documentRepository.CreateAssignDto(documentId, languageId);
            data.PersonId = attendee.PersonId.Value;
            data.AttendeeId = attendee.Id;
            data.EventId = attendee.EventId;
            data.SignatureData = signatureData;

            var personDocument = await InternalAssignDocument(data);

            var sourceInfo = string.IsNullOrWhiteSpace(source) ? "Manuell erfasst" : source;
            var userName = string.IsNullOrWhiteSpace(user) ? "Unknown" : user;

            // For a document that never expires, ValidUntil is DateTime.MaxValue, so the log text
            // shows that date.
            await _activityLogService.AddPersonEntryAsync(attendee.PersonId.Value,
                                                          Activity.Signed,
                                                          userName,
                                                          $"{sourceInfo}: {data.DocumentName} bis {personDocument.ValidUntil:d} für {attendee.FullName}");

            return Result.Success();
        }
        catch (Exception e)
        {
            _logger.LogError(e, nameof(AssignDocument));

            return Result.Fail(e.Message);
        }
    }

    /// <summary>
    /// A null attendee gets a ServiceException rather than a failed Result.
    /// </summary>
    public Task<List<Document>> GetSignDocumentsAsync(Attendee attendee, CancellationToken ct = default)
    {
        if (attendee is null)
            throw new ServiceException("Kein Teilnehmer angegeben.");

        return _documentRepository.GetNeededDocumentsAsync(attendee, ct);
    }

    public Task<List<Document>> GetSignDocumentsAsync(int attendeeTypeId, int personId, CancellationToken ct = default)
    {
        if (attendeeTypeId <= 0)
            throw new ServiceException("Kein Teilnehmer-Typ angegeben.");

        return _documentRepository.GetNeededDocumentsAsync(attendeeTypeId, personId, ct);
    }

    /// <summary>
    /// The signed file is deleted before the database row. If File.Delete throws, for example
    /// because the Signed folder is missing, the row is kept.
    /// </summary>
    public async Task<int> DeleteAsync(PersonDocument doc, CancellationToken ct = default)
    {
        if (doc.FileName != null)
            File.Delete(Path.Combine(DocumentService.DocumentsDir, "Signed", doc.FileName));

        return await Repository.DeleteAsync(doc.Id, ct);
    }

    #region Helper

    /// <summary>
    /// Builds a Valid copy stamped with the current time and saves it. The caller gets the saved
    /// DTO so it can log ValidUntil.
    /// </summary>
    private async Task<EditPersonDocumentDto> InternalAssignDocument(AssignDocumentDto data)
    {
        var entry = new EditPersonDocumentDto
        {
            PersonId = data.PersonId,
            DocumentId = data.DocumentId,
            Timestamp = DateTime.Now,
            State = PersonDocumentState.Valid,
            ValidUntil = GetValidityDate(data.ValidityTime)
        };

        // A PDF is generated only when there is signature data and the template is a .frx file.
        // Otherwise the copy is saved without a file.
        if (!string.IsNullOrWhiteSpace(data.SignatureData) && data.FileName != null && data.FileName.ToLower().EndsWith(".frx"))
        {
            if (string.IsNullOrWhiteSpace(data.FileName))
                throw new ServiceException("Für das abzuzeichnende Dokument, wurde keine Vorlagendatei hinterlegt.");

            entry.FileName = await _documentService.GeneratePdf(data);
        }

        await Repository.SaveEditDto(entry.Id, entry);

        return entry;
    }


    /// <summary>
    /// A validity time of 0 or less yields DateTime.MaxValue, meaning no expiry. A value of 30
    /// yields midnight 30 days after today.
    /// </summary>
    private static DateTime GetValidityDate(int validityTime)
    {
        if (validityTime <= 0)
            return DateTime.MaxValue;

        return DateTime.Today.AddDays(validityTime);
    }

    #endregion
}
