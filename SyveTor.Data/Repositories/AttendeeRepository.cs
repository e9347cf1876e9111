/*
 * Reads and updates attendee records for events through Entity Framework Core. Each method opens
 * its own short-lived context from the injected factory and disposes it before returning, so no
 * tracked entities carry over between calls and the methods need no particular call order. Reads
 * load an attendee with different sets of related entities, while status, print and invitation
 * changes run as set-based updates in the database without loading entities first. Lookups ending
 * in FirstAsync throw when nothing matches.
 */
using Microsoft.EntityFrameworkCore;
using SyveTor.Shared.Entities;
using SyveTor.Shared.TransferObjects;
namespace SyveTor.Data.Repositories
{
    public class AttendeeRepository
    {
        /// <summary>
        /// Because a new context comes from this factory on each call, concurrent calls never share
        /// one context.
        /// </summary>
        private readonly IDbContextFactory<ApplicationDbContext> _contextFactory;

        public AttendeeRepository(IDbContextFactory<ApplicationDbContext> contextFactory)
        {
            _contextFactory = contextFactory;
        }

        /// <summary>
        /// Builds the export model from the event the attendee belongs to, then adds that
        /// attendee's badge reference.
        /// </summary>
        public async Task<AddPermissionsDto> GetExportDataAsync(int attendeeId, CancellationToken ct = default)
        {
            await using var _context = await _contextFactory.CreateDbContextAsync(ct);

            // AsSplitQuery loads the accesses and attendees in separate SQL queries rather than
            // one joined result, and FirstAsync throws if no event contains the attendee.
            var model = await _context.Events
                .AsSplitQuery()
                .Include(p => p.Accesses)
                .Include(p => p.Attendees)
                .Where(p => p.Attendees.Any(a => a.Id == attendeeId))
                .Select(p => new AddPermissionsDto(p))
                .FirstAsync(ct);

            // The list is empty when the attendee has no badge or the badge is not reusable.
            model.BadgeReferences = await _context.Attendees
                .Include(p => p.Badge)
                .Where(p => p.Id == attendeeId && p.Badge != null && p.Badge.IsReusable)
                .Select(p => new BadgeReferenceDto()
                {
                    Reference = p.Badge.ExternalPersonRef,
                    FirstName = p.FirstName,
                    LastName = p.LastName,
                    Status = p.Status
                })
                .ToListAsync(ct);

            return model;
        }

        public async Task SetStatusAsync(int attendeeId, AttendanceState state, CancellationToken ct = default)
        {
            await using var _context = await _contextFactory.CreateDbContextAsync(ct);

            // ExecuteUpdateAsync writes straight to the database without change tracking.
            // RecentUpdate gets local time from DateTime.Now. An unknown id updates no rows and
            // raises no error.
            await _context.Attendees
                .Where(p => p.Id == attendeeId)
                .ExecuteUpdateAsync(p => p
                    .SetProperty(x => x.Status, state)
                    .SetProperty(x => x.RecentUpdate, DateTime.Now), cancellationToken: ct);
        }

        public async Task SetPrintStatusAsync(int attendeeId, bool isPrinted, CancellationToken ct = default)
        {
            await using var _context = await _contextFactory.CreateDbContextAsync(ct);

            // Same set-based update as SetStatusAsync, but RecentUpdate is left unchanged here.
            await _context.Attendees
                .Where(p => p.Id == attendeeId)
                .ExecuteUpdateAsync(p => p.SetProperty(x => x.IsPrinted, isPrinted), cancellationToken: ct);
        }

        public async Task SetInviteDateAsync(int attendeeId, DateTime inviteDate, CancellationToken ct = default)
        {
            await using var _context = await _contextFactory.CreateDbContextAsync(ct);

            // An unknown id updates no rows and raises no error.
            await _context.Attendees
                .Where(p => p.Id == attendeeId)
                .ExecuteUpdateAsync(p => p.SetProperty(x => x.InvitationDate, inviteDate), cancellationToken: ct);
        }

        public async Task<bool> AnyAsync(int id, CancellationToken ct = default)
        {
            await using var _context = await _contextFactory.CreateDbContextAsync(ct);

            return await _context.Attendees
                .AnyAsync(p => p.Id == id, ct);
        }

        /// <summary>
        /// Loads the attendee with its event and that event's contact person, its badge, and its
        /// person with company.
        /// </summary>
        public async Task<Attendee> LoadAsync(int attendeeId, CancellationToken ct = default)
        {
            await using var _context = await _contextFactory.CreateDbContextAsync(ct);

            return await _context.Attendees
                .Include(a => a.Event)
                .ThenInclude(a => a.ContactPerson)
                .Include(a => a.Badge)
                .Include(a => a.Person)
                .ThenInclude(a => a.Company)
                .Where(p => p.Id == attendeeId)
                .FirstAsync(ct);
        }

        /// <summary>
        /// Looks up by person and event rather than by attendee id, and returns the first match if
        /// more than one exists.
        /// </summary>
        public async Task<Attendee> LoadAsync(int personId, int eventId, CancellationToken ct = default)
        {
            await using var _context = await _contextFactory.CreateDbContextAsync(ct);

            return await _context.Attendees
                .Include(a => a.Event)
                .Include(a => a.Badge)
                .Include(a => a.Person)
                .ThenInclude(a => a.Company)
                .Where(p => p.PersonId == personId && p.EventId == eventId)
                .FirstAsync(ct);
        }

        /// <summary>
        /// Returns attendees in the given state across all events, with event, badge and person but
        /// without the person's company.
        /// </summary>
        public async Task<IList<Attendee>> LoadAllAsync(AttendanceState state, CancellationToken ct = default)
        {
            await using var _context = await _contextFactory.CreateDbContextAsync(ct);

            return await _context.Attendees
                .Include(a => a.Event)
                .Include(a => a.Badge)
                .Include(a => a.Person)
                .Where(p => p.Status == state)
                .ToListAsync(ct);
        }

        /// <summary>
        /// Throws when no badge has this id. The result is null when the badge has no attendee.
        /// </summary>
        public async Task<Attendee> LoadByBadgeIdAsync(int badgeId, CancellationToken ct = default)
        {
            await using var _context = await _contextFactory.CreateDbContextAsync(ct);

            return await _context.Badges
                .Include(p => p.Attendee)
                .Where(p => p.Id == badgeId)
                .Select(p => p.Attendee)
                .FirstAsync(ct);
        }

        public async Task UpdateBookingsStatusAsync(int attendeeId, AttendanceState state, DateTime bookingDateTime, CancellationToken ct = default)
        {
            await using var _context = await _contextFactory.CreateDbContextAsync(ct);

            // PersonId is an int?, so a missing attendee comes back as null instead of 0.
            var personId = await _context.Attendees
                .Where(p => p.Id == attendeeId)
                .Select(p => p.PersonId)
                .FirstOrDefaultAsync(ct);

            // Without a person there are no related bookings to change, so the method ends
            // quietly.
            if (!personId.HasValue)
                return;

            // Changes every non-demo booking of the same person whose event span contains
            // bookingDateTime, with both ends inclusive. A booking exactly at Event.EndDate still
            // matches.
            await _context.Attendees
                .Where(p => p.PersonId == personId
                    && p.Event.StartDate <= bookingDateTime
                    && p.Event.EndDate >= bookingDateTime
                    && p.IsDemo == false)
                .ExecuteUpdateAsync(p => p.SetProperty(a => a.Status, state), cancellationToken: ct);
        }

        /// <summary>
        /// Event is included twice so that both its ContactPerson and its Accesses are loaded.
        /// </summary>
        public async Task<Attendee> LoadWithRelatedData(int id, CancellationToken ct = default)
        {
            await using var _context = await _contextFactory.CreateDbContextAsync(ct);

            return await _context.Attendees
                .Where(p => p.Id == id)
                .Include(a => a.Badge)
                .Include(a => a.Person)
                .ThenInclude(a => a.Company)
                .Include(a => a.Event)
                .ThenInclude(a => a.ContactPerson)
                .Include(a => a.Event)
                .ThenInclude(a => a.Accesses)
                .FirstAsync(ct);
        }

        /// <summary>
        /// Deletes only the non-reusable badges of each attendee. The attendees are removed
        /// afterwards, so reusable badges stay in place.
        /// </summary>
        public async Task DeleteRangeAsync(IList<Attendee> attendees, CancellationToken ct = default)
        {
            await using var _context = await _contextFactory.CreateDbContextAsync(ct);

            foreach (var attendee in attendees)
            {
                // Each ExecuteDeleteAsync runs at once, separately from the later
                // SaveChangesAsync, so these badge deletions are not undone if saving the
                // attendees fails.
                await _context.Badges
                    .Where(a => !a.IsReusable && a.AttendeeId == attendee.Id)
                    .ExecuteDeleteAsync(ct);
            }

            // The passed entities are attached to this fresh context as Deleted, and
            // SaveChangesAsync issues the deletes by key.
            _context.RemoveRange(attendees);
            await _context.SaveChangesAsync(ct);
        }
    }
}
