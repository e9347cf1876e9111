/*
 * Records check-in and check-out bookings for badges, attendees and external persons. The public
 * entry points resolve a badge and pass it to the private badge overload. That overload asks
 * PersonControlService to validate the movement, writes the new status through the repositories,
 * keeps PresenceService's view in step and updates the loaded badge entities. It then logs the
 * activity under the user captured at construction and may queue an access export job.
 * CreateBookingsAsync runs this over pending control entries and then removes the successful ones
 * from the shared control state.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using SyveTor.Data;
using SyveTor.Data.Repositories;
using SyveTor.Shared.Entities;
using SyveTor.Shared.Exceptions;
using SyveTor.Shared.Results;
using SyveTor.Shared.TransferObjects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Extensions.Logging;
namespace SyveTor.Services;

public class BookingService
{
    private readonly ILogger<BookingService> _logger;
    private readonly ActivityLogService _activityLogService;
    private readonly AttendeeRepository _attendeeRepository;
    private readonly BadgeRepository _badgeRepository;
    private readonly BadgeService _badgeService;
    private readonly PersonControlService _controlService;
    private readonly JobService _jobService;
    private readonly PersonRepository _personRepository;
    private readonly PresenceService _presenceService;
    private readonly Shared.Entities.Settings<AccessSettings> _settingsContainer;
    /// <summary>
    /// Read once in the constructor from HttpContextService; every activity entry written by this
    /// instance is attributed to this name.
    /// </summary>
    private readonly string? _userName;

    /// <summary>
    /// Repositories are built directly over the context factory, while the other services are
    /// resolved from the provider, so they are shared with the rest of the container scope.
    /// </summary>
    public BookingService(IServiceProvider serviceProvider, IDbContextFactory<ApplicationDbContext> contextFactory, ILogger<BookingService> logger)
    {
        _logger = logger;
        _attendeeRepository = new AttendeeRepository(contextFactory);
        _personRepository = new PersonRepository(contextFactory);
        _badgeRepository = new BadgeRepository(contextFactory);

        _controlService = serviceProvider.GetRequiredService<PersonControlService>();
        _presenceService = serviceProvider.GetRequiredService<PresenceService>();
        _activityLogService = serviceProvider.GetRequiredService<ActivityLogService>();
        _badgeService = serviceProvider.GetRequiredService<BadgeService>();
        _jobService = serviceProvider.GetRequiredService<JobService>();
        _settingsContainer = serviceProvider.GetRequiredService<Shared.Entities.Settings<AccessSettings>>();

        var httpContextService = serviceProvider.GetRequiredService<HttpContextService>();
        _userName = httpContextService.GetCurrentUser();
    }

    /// <summary>
    /// Diese Methode bucht die supplied ControlEntries, die im ControlState für die angegebene Richtung gespeichert sind.
    /// </summary>
    public async Task<ResultCollection> CreateBookingsAsync(IEnumerable<ControlEntryDto> controlEntries, int locationId, Direction direction, CancellationToken ct = default)
    {
        // Each booking's results are added to this collection, so all matching entries' results
        // are returned.
        var collection = new ResultCollection();
        // Removal is deferred until every booking has run. Entries whose booking failed are never
        // removed and stay in the control state.
        IList<ControlEntryDto> toDelete = new List<ControlEntryDto>();

        foreach (var entry in controlEntries)
        {
            // Entries for the other direction are skipped and left in the control state untouched.
            if (entry.Direction != direction)
                continue;

            // This aborts the whole batch before the removal loop, so entries already booked
            // earlier in the loop stay in the control state.
            if (!entry.BadgeId.HasValue)
                throw new InvalidDataException($"No badge for controlentry id = {entry.Id} found!");

            var entryResults = await CreateBookingAsync(entry.BadgeId.Value, locationId, entry.Direction, ct);
            collection.Add(entryResults);
            if (entryResults.IsSuccess) toDelete.Add(entry);
        }

        foreach (var control in toDelete)
            _controlService.State.RemoveEntry(control, direction);

        return collection;
    }

    public async Task<ResultCollection> CreateBookingAsync(int badgeId, int locationId, Direction direction, CancellationToken ct = default)
    {
        var badge = await _badgeRepository.GetBadge(badgeId, true, false);
        if (badge == null)
            throw new InvalidDataException($"No badge with id = {badgeId} found!");

        return await CreateBookingAsync(badge, locationId, direction);
    }

    /// <summary>
    /// Diese Methode erstellt eine Buchung für die supplied Attendee ID. Takes into account if a badge for the attendee exists or not.
    /// </summary>
    public async Task<ResultCollection> CreateAttendeeBookingAsync(int attendeeId, int locationId, Direction? direction = null, CancellationToken ct = default)
    {
        // An unknown attendee yields a failed result rather than an exception, after trying to
        // drop any leftover presence entry and ignoring errors from that attempt. For a known
        // attendee with no direction given, the booking toggles: Present books Out, any other
        // status books In.
        if (!await _attendeeRepository.AnyAsync(attendeeId, ct))
        {
            try
            {
                _presenceService.RemoveAttendeeEntry(attendeeId); // delete from presence view
            }
            catch { }

            var collection = new ResultCollection();
            collection.Add(Result.Fail($"Der Teilnehmer mit der ID: '{attendeeId}' existiert nicht."));
            return collection;
        }

        var attendee = await _attendeeRepository.LoadAsync(attendeeId, ct);
        // Returns the attendee's badge id, creating the badge if needed; a non-positive id is
        // treated as failure below.
        int badgeId = await _badgeService.EnsureBadgeExists(attendee);

        if (badgeId <= 0)
            throw new ServiceException($"Badge was not created for {attendeeId}");

        // Badge has been created now (or already existed), because we are making a booking!
        // Let's check for the direction of the booking.
        direction ??= attendee.Status == AttendanceState.Present ? Direction.Out : Direction.In;

        // Now that we have a badge, we can finally create a booking.
        return await CreateBookingAsync(badgeId, locationId, direction.Value, ct);
    }

    /// <summary>
    /// With a badge, the person goes through the normal checked path. Without one, only leaving is
    /// allowed: the person is set Absent directly, with no control check, activity entry or export
    /// job, and an empty collection is returned. Entering without a badge throws.
    /// </summary>
    public async Task<ResultCollection> CreatePersonBookingAsync(int personId, int locationId, Direction direction, CancellationToken ct = default)
    {

        int badgeId = await _badgeRepository.GetBadgeIdByPerson(personId);
        if (badgeId > 0)
            return await CreateBookingAsync(badgeId, locationId, direction, ct);

        if (direction == Direction.Out)
        {
            await BookPersonAsync(personId, locationId, PresenceState.Absent, ct);
            return new ResultCollection();
        }

        throw new ServiceException($"Badge was not created for Person {personId}");
    }

    public async Task<ResultCollection> AttendeeCanBeBookedAsync(int attendeeId, int locationId, Direction direction, CancellationToken ct = default)
    {
        // If CheckAttendee throws, results is still this empty collection, so the caller receives
        // only the failure message.
        ResultCollection results = new();

        try
        {
            results = await _controlService.CheckAttendee(attendeeId, locationId, direction, ct);

        }
        catch (Exception ex)
        {
            // The exception is logged with an empty message template; its text reaches the caller
            // through the failed result.
            _logger.LogError(ex, "");
            results.Add(Result.Fail(ex.Message));
        }

        return results;
    }

    /// <summary>
    /// This method updates the appropriate state record (Attendee/Person) for the booking.
    /// </summary>
    private async Task<ResultCollection> CreateBookingAsync(Badge badge, int locationId, Direction direction)
    {
        if (badge == null) throw new ArgumentNullException(nameof(badge));

        var results = new ResultCollection();

        // Checks for entering and leaving
        if (badge.AttendeeId.HasValue)
        {
            // Event Booking
            results.Add(await _controlService.CheckAttendee(badge.AttendeeId.Value, locationId, direction));
            // A failed check returns before any status, presence or activity change is made.
            if (!results.IsSuccess)
                return results;
        }
        else if (badge.PersonId.HasValue)
        {
            // External Person Booking
            results.Add(await _controlService.CheckPerson(badge.PersonId.Value, direction));
            if (!results.IsSuccess)
                return results;
        }
        else
        {
            // A badge must belong to an attendee or a person; with neither, nothing is booked.
            throw new InvalidOperationException($"While creating a booking, the supplied badge {{id: {badge.Id}}} had no Person or Attendee assigned!");
        }

        // Entering
        if (direction == Direction.In)
        {
            if (badge.AttendeeId.HasValue)
            {
                // Writes here use CancellationToken.None, so once the checks pass, no caller token
                // can stop the status update partway.
                await BookAttendeeAsync(badge.AttendeeId.Value, AttendanceState.Present, CancellationToken.None);
                // Mirrors the stored status onto the loaded entity, which requires badge.Attendee
                // to have been loaded. AddAccessExportJob reads this in-memory status to choose
                // between grant and revoke.
                badge.Attendee!.LastBooking = DateTime.Now;
                badge.Attendee.Status = AttendanceState.Present;
            }
            else if (badge.PersonId.HasValue)
            {
                await BookPersonAsync(badge.PersonId.Value, locationId, PresenceState.Present, CancellationToken.None);
                // Same mirroring for persons; badge.Person must be loaded.
                badge.Person!.LastBooking = DateTime.Now;
                badge.Person.Status = PresenceState.Present;
            }
            else
            {
                throw new ServiceException("The supplied badge has no person or attendee attached!");
            }
        }
        // Leaving
        else if (direction == Direction.Out)
        {
            if (badge.AttendeeId.HasValue)
            {
                await BookAttendeeAsync(badge.AttendeeId.Value, AttendanceState.CheckedOut, CancellationToken.None);
                badge.Attendee!.LastBooking = DateTime.Now;
                badge.Attendee.Status = AttendanceState.CheckedOut;
            }
            else if (badge.PersonId.HasValue)
            {
                await BookPersonAsync(badge.PersonId.Value, locationId, PresenceState.Absent, CancellationToken.None);
                badge.Person!.LastBooking = DateTime.Now;
                badge.Person.Status = PresenceState.Absent;
            }
            else
            {
                throw new ServiceException("The supplied badge has no person or attendee attached!");
            }
        }

        // Create the ACTIVITY!
        var activity = direction == Direction.In ? Activity.CheckIn : Activity.CheckOut;
        // The activity is logged only after the status change succeeded.
        await _activityLogService.AddBadgeEntryAsync(badge.Id, activity, _userName!);

        // Runs last so it sees the status just set on the badge entity.
        await AddAccessExportJob(badge);

        return results;
    }

    private async Task AddAccessExportJob(Badge badge, CancellationToken ct = default)
    {
        // Only attendee badges with an external person reference are exported, and only when
        // export is active and access is limited to present attendees. For example, after a
        // check-in the status is Present, so a grant job keyed by attendee id is queued. After a
        // check-out it is CheckedOut, so a revoke job keyed by badge id is queued.
        if (_settingsContainer.Value.ExportActive && _settingsContainer.Value.PermissionOnlyPresent && badge.AttendeeId != null && badge.ExternalPersonRef != null)
        {
            if (badge.Attendee?.Status == AttendanceState.Present)
                await _jobService.AddAccessExportJob(badge.AttendeeId.GetValueOrDefault(), ct);
            else
                await _jobService.AddRevokeAccessExportJob(badge.Id, ct);
        }
    }

    private async Task BookPersonAsync(int personId, int locationId, PresenceState newState, CancellationToken ct)
    {
        // Person status is stored together with the location and the current local time, before
        // the presence view is updated.
        await _personRepository.UpdateBookingStatusAsync(personId, locationId, newState, DateTime.Now, ct);

        // States other than Absent and Present change only the stored status, not the presence
        // view.
        if (newState == PresenceState.Absent)
        {
            // change to Out, remove from presence view
            _presenceService.RemovePersonEntry(personId);
        }
        else if (newState == PresenceState.Present)
        {
            await _presenceService.AddPersonEntry(personId);
        }
    }

    private async Task BookAttendeeAsync(int attendeeId, AttendanceState newState, CancellationToken ct)
    {
        // Unlike persons, attendee status is stored without a location.
        await _attendeeRepository.UpdateBookingsStatusAsync(attendeeId, newState, DateTime.Now, ct);

        if (newState == AttendanceState.CheckedOut)
        {
            // change to NotBooked, remove from presence view
            _presenceService.RemoveAttendeeEntry(attendeeId);
        }
        else if (newState == AttendanceState.Present)
        {
            // when redirected to In, add to list
            await _presenceService.AddAttendeeEntry(attendeeId);
        }
    }
}
