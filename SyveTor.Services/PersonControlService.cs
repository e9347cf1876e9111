/*
 * Validates badge bookings at an access point. AddEntryAsync resolves the badge from the external
 * references, builds a control entry and fills it through InternalUpdateEntryAsync, which takes
 * either the attendee path or the person path. Attendee checks gather presence, location,
 * blocking, document, event period, event status and control task results into one
 * ResultCollection. Person checks cover only presence and blocking. The finished entry goes into
 * the shared PersonControlStateProvider after any earlier entry for the same badge and direction
 * is removed.
 */
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using SyveTor.Data;
using SyveTor.Data.Repositories;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Exceptions;
using SyveTor.Shared.Results;
using SyveTor.Shared.States;
using SyveTor.Shared.TransferObjects;

namespace SyveTor.Services;

public class PersonControlService
{
    /// <summary>
    /// Built on the scoped ApplicationDbContext from the service provider. The other repositories
    /// get the context factory.
    /// </summary>
    private PersonControlRepository Repository { get; }

    private BadgeRepository BadgeRepository { get; }
    private DocumentRepository DocumentRepository { get; }

    private PersonRepository PersonRepository { get; }
    private AttendeeRepository AttendeeRepository { get; }

    public PersonControlStateProvider State { get; }

    /// <summary>
    /// Both the DbContext and the state provider must be registered in the container, or
    /// GetRequiredService throws here.
    /// </summary>
    public PersonControlService(IServiceProvider serviceProvider, IDbContextFactory<ApplicationDbContext> contextFactory)
    {
        var context = serviceProvider.GetRequiredService<ApplicationDbContext>();

        Repository = new PersonControlRepository(context);
        BadgeRepository = new BadgeRepository(contextFactory);
        DocumentRepository = new DocumentRepository(contextFactory);
        PersonRepository = new PersonRepository(contextFactory);
        AttendeeRepository = new AttendeeRepository(contextFactory);
        State = serviceProvider.GetRequiredService<PersonControlStateProvider>();
    }


    public async Task AddEntryAsync(ExternalBookingDto externalBooking, CancellationToken token = default)
    {
        // A booking needs at least one of the two references; the badge lookup below searches by
        // either one.
        if (string.IsNullOrWhiteSpace(externalBooking.ExternalBadgeRef) && string.IsNullOrWhiteSpace(externalBooking.ExternalPersonRef))
            throw new ArgumentException("At least an ExtBadgeRef or an ExtPersonRef must be supplied.");

        var badge = await BadgeRepository.GetBadgeAsync(externalBooking.ExternalBadgeRef, externalBooking.ExternalPersonRef, token);

        if (badge == null)
            throw new EntityNotFoundException(typeof(Badge), "No badge with the given ExtBadgeRef or ExtPersonRef could be found.");

        // A badge must point to an attendee or a person, because InternalUpdateEntryAsync picks
        // its check path from these two ids.
        if (badge is { AttendeeId: null, PersonId: null })
            throw new Exception("The badge has no person assigned.");

        // Drops the earlier entry for this badge and direction so the new entry added at the end
        // replaces it.
        if (State.Any(badge.Id, externalBooking.Direction))
            State.RemoveEntry(badge.Id, externalBooking.Direction);

        var entry = new ControlEntryDto
        {
            Direction = externalBooking.Direction,
            BadgeId = badge.Id,
            ExternalPersonRef = externalBooking.ExternalPersonRef,
            Sender = externalBooking.Sender,
            Status = externalBooking.NotAllowed ? ControlEntryStatus.Failed : ControlEntryStatus.Validated,
            DateTime = DateTime.Now,
            LocationId = externalBooking.LocationId
        };

        // A sender comment becomes a result whose outcome matches NotAllowed: a failure when the
        // booking was refused, otherwise a success.
        if (!string.IsNullOrWhiteSpace(externalBooking.Comment))
        {
            if (externalBooking.NotAllowed)
                entry.ResultCollection.Add(Result.Fail(externalBooking.Comment));
            else
                entry.ResultCollection.Add(Result.Success(externalBooking.Comment));
        }


        // Runs before State.AddEntry, so the stored entry already carries the names, event data
        // and check results.
        await InternalUpdateEntryAsync(entry, externalBooking.LocationId, badge);

        State.AddEntry(entry, externalBooking.Direction);
    }

    /// <summary>
    /// Runs the same attendee checks as a booking, but builds no control entry and stores nothing
    /// in State.
    /// </summary>
    public async Task<ResultCollection> CheckAttendee(int attendeeId, int locationId, Direction direction, CancellationToken ct = default)
    {
        var attendee = await AttendeeRepository.LoadWithRelatedData(attendeeId);
        return await InternalCheckAttendee(attendee, locationId, direction, ct);   
    }

    private async Task InternalUpdateEntryAsync(ControlEntryDto entry, int locationId, Badge badge)
    {
        if (entry is null)
            throw new ArgumentNullException(nameof(entry));

        if (badge is null)
            throw new ArgumentNullException(nameof(badge));

        // Nullable comparisons against 0 are false for null, so the attendee id wins when it is
        // set and positive. The person id is used only otherwise.
        if (badge.AttendeeId > 0)
            await CheckAttendee(entry, badge.AttendeeId.Value, locationId, entry.Direction);
        else if (badge.PersonId > 0)
            await CheckPerson(entry, badge.PersonId.Value, entry.Direction);
        else
            throw new ValidationException($"Neither a Attendee nor a Person is assigned to the Badge {{{{id: {badge.Id}}}}}");
    }

    /// <summary>
    /// Copies the attendee's display and event data onto the entry, then appends the full attendee
    /// check results.
    /// </summary>
    private async Task CheckAttendee(ControlEntryDto entry, int attendeeId, int locationId, Direction direction)
    {
        var attendee = await AttendeeRepository.LoadWithRelatedData(attendeeId);

        entry.EventId = attendee.EventId;
        entry.CompanyName = attendee.CompanyName;
        entry.FirstName = attendee.FirstName;
        entry.LastName = attendee.LastName;
        // The null-conditional operators leave these fields null when the event or its contact
        // person was not loaded.
        entry.EventStartDate = attendee.Event?.StartDate;
        entry.EventEndDate = attendee.Event?.EndDate;
        entry.EventContactPerson = attendee.Event?.ContactPerson?.FullName;
        entry.ResultCollection.Add( await InternalCheckAttendee(attendee, locationId, direction));
    }

    private async Task<ResultCollection> InternalCheckAttendee(Attendee attendee, int locationId, Direction direction, CancellationToken ct = default)
    {
        var results = new ResultCollection();


        // A badge that was not loaded with the attendee is fetched by attendee id; without any
        // badge the check throws instead of returning a failure.
        if (attendee.Badge is null)
        {
            var badge = await BadgeRepository.GetBadgeByAttendee(attendee.Id);
            if (badge is not null)
                attendee.Badge = badge;
            else
                throw new ServiceException("Kein Ausweis zum Teilnehmer gefunden.");
        }

        if (attendee.Badge is null)
            throw new ServiceException("Kein Ausweis zum Teilnehmer gefunden.");

        // Checking in fails if the attendee is already present or the event's location differs
        // from the booking location. Checking out only requires the attendee to be present.
        if (direction == Direction.In)
        {
            if (attendee.Status == AttendanceState.Present)
                results.Add(Result.Fail("Die Person ist schon anwesend."));

            if (attendee.Event.LocationId != locationId)
                results.Add(Result.Fail("Der Buchungs-Standort passt nicht zum Termin."));
        }

        if (direction == Direction.Out && attendee.Status != AttendanceState.Present)
            results.Add(Result.Fail("Die Person ist nicht anwesend."));


        results.Add(await CheckRules(attendee, direction));
        results.Add(CheckTasks(attendee));

        return results;
    }

    private async Task<ResultCollection> CheckRules(Attendee attendee, Direction direction)
    {
        if (attendee is null)
            throw new ArgumentNullException(nameof(attendee));

        var results = new ResultCollection();

        // The blocking check runs only for attendees linked to a person record, and it expects
        // Person to be loaded with them.
        if (attendee.PersonId.HasValue)
        {
            if (attendee.Person is null)
                throw new ServiceException("PersonControlService -> CheckRules -> PersonId != null & Person = null");

            results.Add(CheckBlocked(attendee.Person, direction));
        }

        // Document, period and event status rules apply only to entries. An exit is judged only on
        // presence and blocking.
        if (direction == Direction.In)
        {
            results.Add((await CheckDocuments(attendee)).GetResult());

            if (attendee.Event is null)
                throw new ServiceException("PersonControlService -> CheckRules -> EventId != null & Event = null");

            results.Add(CheckPeriod(attendee.Event));
            results.Add(CheckCancelled(attendee.Event));
        }

        return results;
    }

    /// <summary>
    /// The person is checked before the company, so at most one of the two messages is returned.
    /// Being blocked fails an entry but only warns on any other direction, so a blocked person can
    /// still leave.
    /// </summary>
    private static Result CheckBlocked(Person person, Direction direction)
    {
        if (person is null)
            throw new ArgumentNullException(nameof(person));

        if (person.IsBlocked)
        {
            if (direction != Direction.In)
                return Result.Warning("Die Person ist gesperrt");

            return Result.Fail("Die Person ist gesperrt");
        }

        if (person.Company is { IsBlocked: true })
        {
            if (direction != Direction.In)
                return Result.Warning("Die Firma ist gesperrt");

            return Result.Fail("Die Firma ist gesperrt");
        }

        return Result.Success();
    }

    private static Result CheckPeriod(Event e)
    {
        if (e is null)
            throw new ArgumentNullException(nameof(e));

        // The start is compared by calendar date and the end by the current time. An event from
        // today 08:00 to today 17:00 therefore passes at 07:00 and fails at 17:00.
        if (!(e.StartDate.Date <= DateTime.Today & e.EndDate > DateTime.Now))
            return Result.Fail("Die Buchung liegt außerhalb des Termin-Zeitraums.");

        return Result.Success();
    }

    private static Result CheckCancelled(Event e)
    {
        if (e is null)
            throw new ArgumentNullException(nameof(e));

        if (e.Status == EventStatus.Cancelled)
            return Result.Fail("Der Termin wurde abgesagt.");

        // A completed event fails an entry just like a cancelled one.
        if (e.Status == EventStatus.Completed)
            return Result.Fail("Der Termin wurde als erledigt makiert.");

        return Result.Success();
    }

    /// <summary>
    /// The needed documents and the attendee's assigned copies come from the repository;
    /// CheckPersonDocuments reduces them to one status.
    /// </summary>
    public async Task<DocumentNeededStatusResult> CheckDocuments(Attendee attendee, CancellationToken ct = default)
    {
        var neededDocs = await DocumentRepository.GetNeededAndAssignedDocuments(attendee);
        return CheckPersonDocuments(neededDocs);
    }

    public async Task<ResultCollection> CheckPerson(int id, Direction direction, CancellationToken ct = default)
    {
        var person = await PersonRepository.GetAsync(id, ct);
        return Check(person, direction);
    }

    /// <summary>
    /// Person bookings fill only company and name data; they carry no event fields.
    /// </summary>
    private async Task CheckPerson(ControlEntryDto entry, int id, Direction direction)
    {
        var person = await PersonRepository.GetAsync(id);

        entry.CompanyName = person.Company?.Name;
        entry.FirstName = person.FirstName;
        entry.LastName = person.LastName;

        entry.ResultCollection.Add(Check(person, direction));
    }

    private DocumentNeededStatusResult CheckPersonDocuments(List<AssignPersonDocumentDto> neededDocs)
    {
        // An empty list returns None rather than Success, which keeps "nothing required" apart
        // from "all documents valid".
        if (!neededDocs.Any())
            return DocumentNeededStatusResult.None();


        DocumentNeededStatusResult? almostExpired = null;

        // Is every needed document availble
        foreach (var neededDoc in neededDocs)
        {
            // The first missing or expired document ends the loop with a failure, so later
            // documents are not reported.
            if (neededDoc.PersonDocument is null)
                return DocumentNeededStatusResult.Fail(DocumentNeededStatus.NotAssigned, $"{neededDoc.Document?.Name} nicht zugewiesen");

            // Whole days from today to ValidUntil, with partial days cut off. A copy valid until
            // today gives 0 and counts as expired; one valid until tomorrow gives 1.
            var validityTime = neededDoc.PersonDocument.ValidUntil.Subtract(DateTime.Today).Days;

            if (validityTime <= 0)
                return DocumentNeededStatusResult.Fail(DocumentNeededStatus.Expired, $"{neededDoc.Document?.Name} abgelaufen ({neededDoc.PersonDocument.ValidUntil:dd.MM.yy})");

            // With WarningTime 14 and ValidUntil in 10 days, the document is almost expired. Only
            // the first such document is kept, and it is returned only if no document fails.
            if (neededDoc.Document?.WarningTime > 0 && validityTime <= neededDoc.Document.WarningTime)
                almostExpired ??= DocumentNeededStatusResult.AlmostExpired($"{neededDoc.Document?.Name} ist fast abgelaufen ({neededDoc.PersonDocument.ValidUntil:dd.MM.yy})");
        }

        return almostExpired ?? DocumentNeededStatusResult.Success();
    }

    private ResultCollection CheckTasks(Attendee attendee)
    {
        if (attendee is null)
            throw new ArgumentNullException(nameof(attendee));

        var results = new ResultCollection();
        // Behat: Zugangskontrolle prüfen > checkt die Aufgaben der Termin-Besucherart

        var attendeeTypeId = attendee.Event?.AttendeeTypeId ?? Repository.GetAttendeeTypeId(attendee.EventId);

        foreach (var task in Repository.GetControlTasks(attendeeTypeId))
        {
            // Tasks add results only when a Person is loaded, so attendees without one get an
            // empty collection.
            if (attendee.Person is not null)
            {
                var result = Check(attendee.Person, task);
                results.Add(result);
            }
        }

        return results;
    }

    /// <summary>
    /// Uses the person's own presence status rather than an attendance status. Any direction other
    /// than In is treated as an exit.
    /// </summary>
    private ResultCollection Check(Person person, Direction direction)
    {
        var results = new ResultCollection();

        if (direction == Direction.In && person.Status == PresenceState.Present)
            results.Add(Result.Fail("Die Person ist schon anwesend."));

        if (direction != Direction.In && person.Status != PresenceState.Present)
            results.Add(Result.Fail("Die Person ist nicht anwesend."));


        results.Add(CheckRules(person, direction));
        results.Add(CheckTasks(person));
        return results;
    }

    private ResultCollection CheckRules(Person person, Direction direction)
    {
        if (person is null)
            throw new ArgumentNullException(nameof(person));

        var results = new ResultCollection();

        results.Add(CheckBlocked(person, direction));

        return results;
    }

    private ResultCollection CheckTasks(Person person)
    {
        if (person is null)
            throw new ArgumentNullException(nameof(person));

        return new ResultCollection();
    }

    private Result Check(Person person, ControlTask task)
    {
        return Result.Fail("Not implemented");
    }
}
